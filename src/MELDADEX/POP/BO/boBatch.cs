/*
 * Keeps one batch record as the working row of a DataTable built from GetSchema, and exposes that
 * row through the borBatch wrapper in Current. InitRec, Load and InitCopy each start with Clear,
 * fill the table (a new row, or rows read by aoBatch.Load), then move the cursor to the last row
 * through Goto. Save and Delete act only when a current row exists. They run the row's CheckModify
 * or CheckDelete before handing this whole object to aoBatch, and Delete ends by clearing the
 * cursor.
 */
using System;
using System.Data;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class boBatch : boBase
    {
        /// <summary>
        /// -1 means there is no current row; Goto sets the index and Clear puts it back to -1.
        /// </summary>
        int CurrentRecordID = -1;
        /// <summary>
        /// Null whenever CurrentRecordID is -1; Save and Delete use this null to mean there is
        /// nothing to act on.
        /// </summary>
        borBatch borItem = null;

        internal boBatch(BusinessRule br)
            : base(br)
        { }

        public int CurrentIndex
        {
            get { return CurrentRecordID; }
        }

        public borBatch Current
        {
            get
            {
                return borItem;
            }
        }

        /// <summary>
        /// Moves only to an index inside the table; otherwise both fields keep their values, e.g.
        /// Goto(-1) on an empty table returns false.
        /// </summary>
        private bool Goto(int idx)
        {
            if ((idx >= 0) && (idx < RecordCount))
            {
                borItem = new borBatch(CurrentTable.Rows[idx], this);
                CurrentRecordID = idx;
                return true;
            }
            return false;
        }

        /// <summary>
        /// NewRow takes the schema defaults (empty Code and Name, Inactive false, an
        /// auto-incremented ID), and the code is set through the wrapper so it is upper-cased
        /// before the row joins the table.
        /// </summary>
        public bool InitRec(string code)
        {
            this.Clear();

            DataTable dt = CurrentTable;
            DataRow dr = dt.NewRow();
            borBatch bor = new borBatch(dr, this);

            bor.Code = code;

            dt.Rows.Add(bor.Row);

            // The added row is last, so with one row RecordCount is 1 and Goto(0) makes it
            // Current.
            return this.Goto(this.RecordCount - 1);
        }

        /// <summary>
        /// Loads a stored batch, then re-marks it as Added so that the next Save passes it to
        /// aoBatch.Update as a new row.
        /// </summary>
        public bool InitCopy(int id)
        {
            this.Clear();

            aoBatch.Load(this, id);

            // Assumes the load put at least one row in the table; Rows[0] throws
            // IndexOutOfRangeException otherwise.
            DataRow dr = CurrentTable.Rows[0];

            dr.SetAdded();

            return this.Goto(this.RecordCount - 1);
        }

        public bool Load(int ID)
        {
            this.Clear();

            aoBatch.Load(this, ID);

            // If nothing was loaded, the index is -1, Goto returns false and Current stays null.
            return this.Goto(this.RecordCount - 1);
        }

        public bool Save()
        {
            if (borItem == null)
            {
                return false;
            }

            // Validation runs first, so a blank Code throws ValidationException before
            // aoBatch.Update is reached.
            borItem.CheckModify();

            aoBatch.Update(this);

            return true;
        }

        public bool Delete()
        {
            if (borItem == null)
            {
                return false;
            }

            borItem.CheckDelete();

            aoBatch.Delete(this);

            // After a delete Current is null, so a second Delete returns false.
            this.Clear();

            return true;
        }

        public override void Clear()
        {
            CurrentRecordID = -1;
            borItem = null;

            base.Clear();
        }

        public override DataSet GetSchema()
        {
            DataColumn dc;

            //-- Create a new DataSet and a table and give them names to 
            //-- make sure that we return a good DataSet

            DataSet dsTmp = new DataSet("Batch");
            DataTable dtTmp = new DataTable("Batch");

            //-- Create a column for each of the fields in the database

            //-- ID

            dc = new DataColumn("ID",
                System.Type.GetType("System.Int32"),
                null,
                System.Data.MappingType.Element);

            dtTmp.Columns.Add(dc);

            //-- Set this up as the primary key
            System.Data.UniqueConstraint pk =
                new System.Data.UniqueConstraint(
                    "BatchKey",
                    new DataColumn[] { dc },
                    true);

            // The true argument makes this unique constraint on ID the table's primary key.
            dtTmp.Constraints.Add(pk);

            //-- From here down we are just modifying the properties of
            //-- the column so that all new rows are initiated with the
            //-- right/default values.

            dc.AllowDBNull = false;
            dc.Unique = true;
            // New rows get IDs counting up from 0 in steps of 1, the DataColumn defaults for seed
            // and step.
            dc.AutoIncrement = true;

            //-- Code
            dc = new DataColumn("Code",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            // Non-null columns get defaults so a row from NewRow is valid before any field is set.
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);

         
            //-- Name
            dc = new DataColumn("Name",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);

            //-- Inactive
            dc = new DataColumn("Inactive",
                System.Type.GetType("System.Boolean"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = false;

            dtTmp.Columns.Add(dc);

            //-- Return the table into the DataSet

            dsTmp.Tables.Add(dtTmp);

            return dsTmp;
        }

        public class borBatch : borBase
        {
            /// <summary>
            /// Kept so CheckModify can reach the session's message texts through BRule.
            /// </summary>
            boBatch bo;

            internal borBatch(DataRow dr, boBatch bo)
                : base(dr)
            { this.bo = bo; }


            public int ID
            {
                get { return (int)Row["ID"]; }
                set { Row["ID"] = value; }
            }
            public string Code
            {
                get { return (string)Row["Code"]; }
                set
                {
                    // Upper-cases with the current culture, e.g. "ab12" becomes "AB12"; null is
                    // passed through unchanged.
                    Row["Code"] = value == null ? null : value.ToUpper();
                }
            }
            public string Name
            {
                get { return (string)Row["Name"]; }
                set { Row["Name"] = value; }
            }
           
            public bool Inactive
            {
                get { return (bool)Row["Inactive"]; }
                set { Row["Inactive"] = value; }
            }

            
            public override void CheckModify()
            {
                base.CheckModify();

                // Only the empty string fails this test; the message is read from TextRms under
                // "MSG_NOT_BLANK" with "Code", and the field name travels with the exception.
                if (Code == string.Empty)
                    throw new ValidationException(
                        ((SessionRMS)this.bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Code"],
                        "Code");



            }
        }
    }
}
