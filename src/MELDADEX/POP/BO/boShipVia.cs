/*
 * Manages one ship-via record: a DataTable shaped by GetSchema holds the row, and a borShipVia
 * wrapper over the row at CurrentRecordID is exposed as Current. InitRec adds a new row, Load
 * reads rows through aoShipVia.Load, and InitCopy loads rows and re-marks the first one as new.
 * Each of these calls Clear first and ends with Goto on the last row. Save and Delete require a
 * current row, run the row's CheckModify or CheckDelete, then pass this object to aoShipVia.
 */
using System;
using System.Data;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class boShipVia: boBase
    {
        /// <summary>
        /// -1 stands for no current row; only Goto and Clear change it.
        /// </summary>
        int CurrentRecordID = -1;
        /// <summary>
        /// Null when CurrentRecordID is -1; Save and Delete test this to decide whether to act.
        /// </summary>
        borShipVia borItem = null;

        internal boShipVia(BusinessRule br)
            : base(br)
        { }

        public int CurrentIndex
        {
            get { return CurrentRecordID; }
        }

        public borShipVia Current
        {
            get
            {
                return borItem;
            }
        }

        /// <summary>
        /// Accepts 0 to RecordCount - 1; anything else, including -1 on an empty table, returns
        /// false and leaves Current as it was.
        /// </summary>
        private bool Goto(int idx)
        {
            if ((idx >= 0) && (idx < RecordCount))
            {
                borItem = new borShipVia(CurrentTable.Rows[idx], this);
                CurrentRecordID = idx;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The new row gets the schema defaults, and its code is upper-cased by the setter before
        /// the row is added, e.g. "ups" is stored as "UPS".
        /// </summary>
        public bool InitRec(string code)
        {
            this.Clear();

            DataTable dt = CurrentTable;
            DataRow dr = dt.NewRow();
            borShipVia bor = new borShipVia(dr, this);

            bor.Code = code;

            dt.Rows.Add(bor.Row);

            return this.Goto(this.RecordCount - 1);
        }

        /// <summary>
        /// Loads a stored ship-via and turns its first row into a pending insert, so Save creates a
        /// copy instead of changing the stored one.
        /// </summary>
        public bool InitCopy(int ID)
        {
            this.Clear();

            aoShipVia.Load(this, ID);

            // Needs at least one loaded row; otherwise Rows[0] throws.
            DataRow dr = CurrentTable.Rows[0];

            // DataRow.SetAdded expects an Unchanged row, which a just-loaded row normally is.
            dr.SetAdded();

            return this.Goto(this.RecordCount - 1);
        }

        public bool Load(int ID)
        {
            this.Clear();

            aoShipVia.Load(this, ID);

            // With no rows loaded the target index is -1, so this returns false and Current stays
            // null.
            return this.Goto(this.RecordCount - 1);
        }

        public bool Save()
        {
            if (borItem == null)
            {
                return false;
            }

            // A blank Code throws ValidationException here, before anything reaches
            // aoShipVia.Update.
            borItem.CheckModify();

            aoShipVia.Update(this);

            return true;
        }

        public bool Delete()
        {
            if (borItem == null)
            {
                return false;
            }

            borItem.CheckDelete();

            aoShipVia.Delete(this);

            // Clearing after the delete leaves Current null, so a repeated Delete returns false.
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

            DataSet dsTmp = new DataSet("ShipVia");
            DataTable dtTmp = new DataTable("ShipVia");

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
                    "ShipViaKey",
                    new DataColumn[] { dc },
                    true);

            // The true argument makes this constraint on ID the primary key.
            dtTmp.Constraints.Add(pk);

            //-- From here down we are just modifying the properties of
            //-- the column so that all new rows are initiated with the
            //-- right/default values.

            dc.AllowDBNull = false;
            dc.Unique = true;
            // New rows are numbered from 0 upward in steps of 1, the DataColumn defaults.
            dc.AutoIncrement = true;

            //-- DBTimeStamp
            dc = new DataColumn("DBTimeStamp",
                System.Type.GetType("System.Byte[]"),
                null,
                System.Data.MappingType.Element);
            // Nullable with no default, so new rows leave it empty; ReadOnly blocks writes once a
            // row is in the table.
            dc.ReadOnly = true;

            dtTmp.Columns.Add(dc);

            //-- Code
            dc = new DataColumn("Code",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);

            // The text and flag columns are non-null with defaults, so a row from NewRow is valid
            // before any field is set.
            dc = new DataColumn("ExtCode",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);


            dc = new DataColumn("Name",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);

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

        public class borShipVia : borBase
        {
            /// <summary>
            /// Kept so CheckModify can reach the session's message texts through BRule.
            /// </summary>
            boShipVia bo;

            internal borShipVia(DataRow dr, boShipVia bo)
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
                    // Upper-cases with the current culture; null is passed through unchanged.
                    Row["Code"] = value == null ? null : value.ToUpper();
                }
            }
            public string ExtCode
            {
                get { return (string)Row["ExtCode"]; }
                set { Row["ExtCode"] = value; }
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
                // "MSG_NOT_BLANK" with "Code", and "Code" is passed as the field name.
                if (Code == string.Empty)
                    throw new ValidationException(
                        ((SessionRMS)this.bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Code"],
                        "Code");



            }
        }
    }
}
