/*
 * Manages one purchaser record the same way as the other record classes here. A DataTable shaped
 * by GetSchema holds the row, and a borPurchaser wrapper over the row at CurrentRecordID is
 * exposed as Current. InitRec creates a new row. Load fills the table through aoPurchaser.Load,
 * and InitCopy does the same but re-marks the loaded row as new. Each of these three clears first
 * and then moves to the last row with Goto. Save validates and calls aoPurchaser.Update; Delete
 * checks, calls aoPurchaser.Delete and clears. Unlike the batch table, this schema adds read-only
 * DBTimeStamp and LastUpdated columns and contact fields.
 */
using System;
using System.Data;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class boPurchaser : boBase
    {
        /// <summary>
        /// Index of the current row, or -1 after Clear and before the first successful Goto.
        /// </summary>
        int CurrentRecordID = -1;
        /// <summary>
        /// Wrapper for the row at CurrentRecordID; it is null exactly when that index is -1.
        /// </summary>
        borPurchaser borItem = null;

        internal boPurchaser(BusinessRule br)
            : base(br)
        { }

        public int CurrentIndex
        {
            get { return CurrentRecordID; }
        }

        public borPurchaser Current
        {
            get
            {
                return borItem;
            }
        }

        /// <summary>
        /// Out-of-range indexes leave the cursor untouched and return false; a valid index builds a
        /// new wrapper, so an older Current object still refers to its previous row.
        /// </summary>
        private bool Goto(int idx)
        {
            if ((idx >= 0) && (idx < RecordCount))
            {
                borItem = new borPurchaser(CurrentTable.Rows[idx], this);
                CurrentRecordID = idx;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The code goes through the Code setter so it is stored upper-cased, e.g. "p01" becomes
        /// "P01"; every other column starts from its schema default.
        /// </summary>
        public bool InitRec(string code )
        {
            this.Clear();

            DataTable dt = CurrentTable;
            DataRow dr = dt.NewRow();
            borPurchaser bor = new borPurchaser(dr, this);

            bor.Code = code;

            dt.Rows.Add(bor.Row);

            // The row just added is the last one; with one row that is index 0.
            return this.Goto(this.RecordCount - 1);
        }

        /// <summary>
        /// Used to start a new purchaser from an existing one: after loading, the first row is
        /// flagged Added so Update treats it as an insert, not a change.
        /// </summary>
        public bool InitCopy(int id)
        {
            this.Clear();

            aoPurchaser.Load(this, id);

            // Requires the load to have produced a row; an empty table makes Rows[0] throw.
            DataRow dr = CurrentTable.Rows[0];

            // DataRow.SetAdded needs the row to be Unchanged, which a row that has just been
            // loaded normally is.
            dr.SetAdded();

            return this.Goto(this.RecordCount - 1);
        }

        public bool Load(int ID)
        {
            this.Clear();

            aoPurchaser.Load(this, ID);

            // Returns false with Current null when no row was loaded, because Goto(-1) fails.
            return this.Goto(this.RecordCount - 1);
        }

        /// <summary>
        /// Returns false only when there is no current row; validation failures surface as
        /// ValidationException rather than false.
        /// </summary>
        public bool Save()
        {
            if (borItem == null)
            {
                return false;
            }

            // Runs before the update, so an empty Code is rejected without reaching
            // aoPurchaser.Update.
            borItem.CheckModify();

            aoPurchaser.Update(this);

            return true;
        }

        public bool Delete()
        {
            if (borItem == null)
            {
                return false;
            }

            borItem.CheckDelete();

            aoPurchaser.Delete(this);

            // Resets the cursor so Current is null once the record is deleted.
            this.Clear();

            return true;
        }

        /// <summary>
        /// The cursor fields are reset here as well as the base state, so Current is null until the
        /// next Goto.
        /// </summary>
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

            DataSet dsTmp = new DataSet("Purchaser");
            DataTable dtTmp = new DataTable("Purchaser");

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
                    "PurchaserKey",
                    new DataColumn[] { dc },
                    true);

            // The true argument makes this constraint on ID the table's primary key.
            dtTmp.Constraints.Add(pk);

            //-- From here down we are just modifying the properties of
            //-- the column so that all new rows are initiated with the
            //-- right/default values.

            dc.AllowDBNull = false;
            dc.Unique = true;
            // New rows are numbered from 0 upward by 1, the DataColumn defaults for seed and step.
            dc.AutoIncrement = true;

            //-- DBTimeStamp
            dc = new DataColumn("DBTimeStamp",
                System.Type.GetType("System.Byte[]"),
                null,
                System.Data.MappingType.Element);
            // No default and nulls are allowed, so new rows leave it empty; ReadOnly blocks writes
            // through the row once the row is in the table.
            dc.ReadOnly = true;

            dtTmp.Columns.Add(dc);

            //-- LastUpdated
            dc = new DataColumn("LastUpdated",
                System.Type.GetType("System.DateTime"),
                null,
                System.Data.MappingType.Element);

            dc.ReadOnly = true;
            dc.AllowDBNull = false;
            // DateTime.Now is read once when GetSchema runs, so every new row gets that moment
            // rather than its own creation time.
            dc.DefaultValue = DateTime.Now;

            dtTmp.Columns.Add(dc);

            //-- Code
            dc = new DataColumn("Code",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);

            //-- ExtCode
            dc = new DataColumn("ExtCode",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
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



            // Like the other text columns it is non-null with an empty default, so a fresh row
            // never holds DBNull here.
            dc = new DataColumn("EmailAddress",
                System.Type.GetType("System.String"),
                null,
                System.Data.MappingType.Element);
            dc.AllowDBNull = false;
            dc.DefaultValue = string.Empty;

            dtTmp.Columns.Add(dc);


            //-- Telephone
            dc = new DataColumn("Telephone",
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

        public class borPurchaser : borBase
        {
            /// <summary>
            /// Lets CheckModify reach the session through BRule for the localized message.
            /// </summary>
            boPurchaser bo;

            internal borPurchaser(DataRow dr, boPurchaser bo)
                : base(dr)
            { this.bo = bo; }


            public int ID
            {
                get { return (int)Row["ID"]; }
                set { Row["ID"] = value; }
            }
            /// <summary>
            /// Getter only, matching the read-only column, so callers cannot set it through this
            /// wrapper.
            /// </summary>
            public DateTime LastUpdated
            {
                get { return (DateTime)Row["LastUpdated"]; }
            }
            public string Code
            {
                get { return (string)Row["Code"]; }
                set
                {
                    // Upper-cases with the current culture; null is stored unchanged.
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
            public string EmailAddress
            {
                get { return (string)Row["EmailAddress"]; }
                set { Row["EmailAddress"] = value; }
            }
            public string Telephone
            {
                get { return (string)Row["Telephone"]; }
                set { Row["Telephone"] = value; }
            }
            public bool Inactive
            {
                get { return (bool)Row["Inactive"]; }
                set { Row["Inactive"] = value; }
            }

            public override void CheckModify()
            {
                base.CheckModify();

                // Only an exactly empty Code fails; the text comes from TextRms under
                // "MSG_NOT_BLANK" with "Code", and "Code" is also passed as the field name.
                if (Code == string.Empty)
                    throw new ValidationException(
                        ((SessionRMS)this.bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Code"],
                        "Code");
            }
        }
    }
}
