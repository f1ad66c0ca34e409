/*
 * Keeps an editable table of serial number rows for one serialized item and writes it back to the
 * serial number edit it came from. Load copies the edit's serial table into Storage and records
 * the item, the sign, the quantity needed and the starting booked count. Add and Delete change
 * rows and the booked count, and a ranged Add builds numbered serials from prefixes. Save first
 * checks for duplicates in memory and in the database when stock is added and the store requires
 * unique serials, then hands the table back. The nested borSerialNumber wraps one DataRow and maps
 * its columns to properties.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    public class boSerialNumber : boBase
    {
        /// <summary>
        /// Longest length allowed for each serial part; ValidateSerialNumbers rejects a range when
        /// any generated part is longer.
        /// </summary>
        private const int SN_LENGTH = 50;
        private bool _boSerialPositive;             //- Positive sign, when adding stock
        private double _boSerialQuantity;           //- Quantity needed
        /// <summary>
        /// Starts as the row count at Load, goes up by one in each single Add and down by one in
        /// each successful Delete.
        /// </summary>
        private double _boSerialQuantityUsed;       //- Quantity accounted for
        private recItemPO _boItem;
        /// <summary>
        /// Only the value 3 is tested; it changes the boolean flag sent to the database
        /// availability check.
        /// </summary>
        private int _boSerialAction;                //- Inventory Action

        /// <summary>
        /// Stays null until Load succeeds, and Save returns false while it is null.
        /// </summary>
        private biSerialNumberEdit _biSerial = null;

        internal boSerialNumber(BusinessRule br)
            : base(br) { }

        public bool Positive
        {
            get
            {
                return _boSerialPositive;
            }
        }
        public double QtyNeeded
        {
            get
            {
                return _boSerialQuantity;
            }
        }
        public double QtyBooked
        {
            get
            {
                return _boSerialQuantityUsed;
            }
        }
        public recItemPO Item
        {
            get
            {
                return _boItem;
            }
        }

        /// <summary>
        /// Clears all fields in this instance.
        /// </summary>
        public override void Clear()
        {
            // Only the edit link is reset here, so Save does nothing until Load succeeds again;
            // the item and the counters keep their old values.
            _biSerial = null;
            base.Clear();
        }

        ///<summary>
        ///	Loads the serial numbers of the specified serial number edit.
        ///	</summary>
        ///	<param name="sne">The serial number edit holding the item and its serial numbers.</param>
        ///	<param name="Action">The inventory action.</param>
        ///	<returns>
        ///	A boolean value indicating whether the serial numbers were loaded.
        ///	</returns>
        public bool Load(biSerialNumberEdit sne, int Action)
        {
            // Clear runs first, so a failed Load leaves Save disabled.
            Clear();
            recItemPO itm = sne.Item;

            // Returns false without setting Storage when there is no item, the item is not a
            // serial type, or it has no serial parts.
            if (itm == null || itm.ItemType != ItemType.Serial || itm.SerialNumberCount == 0)
                return false;

            DataSet ds = new DataSet();
            ds.Tables.Add(sne.GetSerial());
            Storage = ds;

            _boSerialAction = Action;
            _boSerialPositive = sne.Positive;
            _boSerialQuantity = sne.Quantity;
            // The booked count starts as the number of rows already present in the loaded table.
            _boSerialQuantityUsed = RecordCount;
            _boItem = itm;
            _biSerial = sne;

            return true;
        }

        public bool Save()
        {
            if (_biSerial == null)
                return false;
            
            // The duplicate check throws a ValidationException on the first clash, so SaveSerial
            // is never reached in that case.
            if(Positive)
            {
                if (((SessionRMS)BRule.Session).Store.SerialNumberUnique)
                {
                    this.SerialNumberDuplicateCheck();
                }
            }
            
            // The edited table goes back to the edit object, including rows marked Deleted.
            _biSerial.SaveSerial(CurrentTable);

            return true;
        }

        public int Add(string serial1, string serial2, string serial3, int serialID, int offlineID)
        {
            // The part count comes from the loaded item, or is 0 when none is loaded; with 0,
            // LoadSerial writes nothing and the row keeps its column defaults.
            borSerialNumber bor = new borSerialNumber(CurrentTable.NewRow(), this, _boItem != null ? _boItem.SerialNumberCount : 0);
            bor.LoadSerial(serial1, serial2, serial3, serialID, offlineID);
            CurrentTable.Rows.Add(bor.Row);
            // The booked count goes up for every row added, even when no serial part was written.
            _boSerialQuantityUsed++;
            // Returns the auto-increment ID of the new row, which is negative when the column was
            // set up by BuildSerialTable or GetSchema.
            return bor.ID;
        }

        public int Add(string serial1, string serial2, string serial3)
        {
            // Passes 0 as both the serial ID and the offline ID.
            return Add(serial1, serial2, serial3, 0, 0); 
        }

        /// <summary>
        /// Adds number rows built from prefixes; a part with a start above 0 gets a counter
        /// zero-padded to the width of its largest value. Example: prefix AB, start 8, number 3
        /// gives the largest value 10, width 2, and the rows AB08, AB09 and AB10.
        /// </summary>
        public int Add(string serial1, string serial2, string serial3, int start1, int start2, int start3, int number)
        {
            // A count of zero or less adds nothing and returns 0.
            if (number <= 0)
                return 0;

            string[] format = new string[3];
            // The pad width is the digit count of start + number - 1; Math.Abs keeps a minus sign
            // out of the width when that sum is negative.
            format[0] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start1 + number - 1)).Length);
            format[1] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start2 + number - 1)).Length);
            format[2] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start3 + number - 1)).Length);

            int result = 0;
            int id;
            string[] val = new string[3];
            for (int i = 0; i < number; i++)
            {
                // Needs a loaded item, because _boItem is read on every pass; parts past the
                // item's count stay null and LoadSerial never writes them.
                if (_boItem.SerialNumberCount > 0)
                {
                    if (serial1.Length > 0)
                    {
                        // A start of 0 or less repeats the plain prefix on every row.
                        if (start1 > 0)
                            val[0] = serial1 + (start1 + i).ToString(format[0]);
                        else
                            val[0] = serial1;
                    }
                    else
                        val[0] = string.Empty;
                }

                if (_boItem.SerialNumberCount > 1)
                {
                    if (serial2.Length > 0)
                    {
                        if (start2 > 0)
                            val[1] = serial2 + (start2 + i).ToString(format[1]);
                        else
                            val[1] = serial2;
                    }
                    else
                        val[1] = string.Empty;
                }

                if (_boItem.SerialNumberCount > 2)
                {
                    if (serial3.Length > 0)
                    {
                        if (start3 > 0)
                            val[2] = serial3 + (start3 + i).ToString(format[2]);
                        else
                            val[2] = serial3;
                    }
                    else
                        val[2] = string.Empty;
                }

                // Each generated combination is added through the single-row Add, which also
                // raises the booked count.
                id = Add(val[0], val[1], val[2]);

                // Returns the ID of the last row that got a nonzero ID, or 0 if none did.
                if(id != 0)
                    result = id;
            }

            return result;
        }

        /// <summary>
        /// Builds the same values as the ranged Add without adding rows, and only checks their
        /// lengths; a count of zero or less counts as valid.
        /// </summary>
        public bool ValidateSerialNumbers(string serial1, string serial2, string serial3, int start1, int start2, int start3, int number)
        {
            if (number <= 0)
                return true;

            string[] format = new string[3];
            format[0] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start1 + number - 1)).Length);
            format[1] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start2 + number - 1)).Length);
            format[2] = new string(System.Convert.ToChar("0"), string.Format("{0}", Math.Abs(start3 + number - 1)).Length);

            // Starts with empty strings, so parts past the item's count pass the length test.
            string[] val = new string[] { string.Empty, string.Empty, string.Empty };
            for (int i = 0; i < number; i++)
            {
                if (_boItem.SerialNumberCount > 0)
                {
                    if (serial1.Length > 0)
                    {
                        if (start1 > 0)
                            val[0] = serial1 + (start1 + i).ToString(format[0]);
                        else
                            val[0] = serial1;
                    }
                    else
                        val[0] = string.Empty;
                }

                if (_boItem.SerialNumberCount > 1)
                {
                    if (serial2.Length > 0)
                    {
                        if (start2 > 0)
                            val[1] = serial2 + (start2 + i).ToString(format[1]);
                        else
                            val[1] = serial2;
                    }
                    else
                        val[1] = string.Empty;
                }

                if (_boItem.SerialNumberCount > 2)
                {
                    if (serial3.Length > 0)
                    {
                        if (start3 > 0)
                            val[2] = serial3 + (start3 + i).ToString(format[2]);
                        else
                            val[2] = serial3;
                    }
                    else
                        val[2] = string.Empty;
                }

                // One overlong part fails the whole range. Example: a 48-character prefix with
                // start 1 and number 100 gets width 3, which makes 51 characters, so the method
                // returns false.
                if (val[0].Length > SN_LENGTH || val[1].Length > SN_LENGTH || val[2].Length > SN_LENGTH)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the specified row from Serial Numbers. If new row it will be Removed, otherwise row will be marked Deleted.
        /// </summary>
        /// <param name="ID">The ID of the serial number row</param>
        public void Delete(int ID)
        {
            // Find searches the ID primary key; an unknown ID changes nothing, not even the booked
            // count.
            if (CurrentTable.Rows.Find(ID) is DataRow dr)
            {
                // A row added since Load is removed outright; any other row is marked Deleted and
                // stays in the table in that state.
                if (dr.RowState == DataRowState.Added)
                    CurrentTable.Rows.Remove(dr);
                else
                    dr.Delete();
                _boSerialQuantityUsed--;
            }
        }

        /// <summary>
        /// Checks for duplicate serial number
        /// </summary>
        /// <returns></returns>
        private bool SerialNumberDuplicateCheck()
        {
            // This one connection is passed to every database availability check below.
            SqlConnection dbConnection = new SqlConnection(BRule.DbRms.Session.ConnectionString);
            // One wrapper, made with no row, is moved from row to row through ReplaceRow.
            borSerialNumber bor = new borSerialNumber(null, this, _boItem.SerialNumberCount);
            // The view sorts current rows by all three parts and leaves out deleted rows, so
            // identical triples sit next to each other.
            DataView dv = new DataView(CurrentTable, "", "SerialNumber1,SerialNumber2,SerialNumber3", DataViewRowState.CurrentRows);
            string[] sn = new string[3];

            for (int i = 0; i < dv.Count; i++)
            {
                bor.ReplaceRow(dv[i].Row);

                // Each row is compared only with the one before it, so equal rows are caught when
                // they are adjacent; the first row has nothing to compare with.
                if (i > 0 && bor.SerialNumber1 == sn[0] && bor.SerialNumber2 == sn[1] && bor.SerialNumber3 == sn[2])
                    throw new ValidationException("Duplicate serial number not allowed.", bor.ID.ToString());
                else
                {
                    sn[0] = bor.SerialNumber1;
                    sn[1] = bor.SerialNumber2;
                    sn[2] = bor.SerialNumber3;
                }
            }

            // Second pass: each in-memory serial is checked against the database, and any nonzero
            // result throws.
            for (int i = 0; i < dv.Count; i++)
            {
                bor.ReplaceRow(dv[i].Row);

                // Action 3 sends false as the flag and every other action sends true; what the
                // flag means is up to the gateway call.
                if (_boSerialAction == 3)
                {
                    if (BRule.DbRms.GW.SerialNumberCheckAvailable(((recBase)_boItem).ID, bor.SerialNumber1, bor.SerialNumber2, bor.SerialNumber3, false, dbConnection, null) != 0)
                        throw new ValidationException("Duplicate serial number not allowed.", bor.ID.ToString());
                }
                else
                {
                    if (BRule.DbRms.GW.SerialNumberCheckAvailable(((recBase)_boItem).ID, bor.SerialNumber1, bor.SerialNumber2, bor.SerialNumber3, true, dbConnection, null) != 0)
                        throw new ValidationException("Duplicate serial number not allowed.", bor.ID.ToString());
                }
            }

            // Returns false whenever it does not throw, and Save ignores the result.
            return false;
        }

        public override DataSet GetSchema()
        {
            DataSet ds = new DataSet("SerialNumber");
            DataTable dt = BuildSerialTable();

            // Changes the seed from -1 to -2; with a step of -2 the new IDs are -2, -4, -6 and so
            // on.
            dt.Columns["ID"].AutoIncrementSeed = -2;
            // Gives EntryID a default, because the base table allows no null and sets no default
            // there.
            dt.Columns["EntryID"].DefaultValue = 0;

            ds.Tables.Add(dt);

            // The default view of the SerialEntry table sorts by the three serial parts.
            ds.DefaultViewManager.DataViewSettings["SerialEntry"].Sort = "SerialNumber1, SerialNumber2, SerialNumber3";

            return ds;
        }

        /// <summary>
        /// The generated IDs go -1, -3, -5 and so on; the true in the UniqueConstraint makes ID the
        /// primary key that Delete's Find uses.
        /// </summary>
        internal static DataTable BuildSerialTable()
        {
            DataColumn col;
            DataTable dt = new DataTable("SerialEntry");

            col = new DataColumn("ID", typeof(int));
            dt.Columns.Add(col);
            dt.Constraints.Add(new UniqueConstraint("SerialEntryKey", new DataColumn[] { col }, true));
            col.AutoIncrement = true;
            col.AutoIncrementSeed = -1;
            col.AutoIncrementStep = -2;
            col.AllowDBNull = false;
            col.ReadOnly = true;
            col.Unique = true;

            col = new DataColumn("EntryID", typeof(int));
            col.AllowDBNull = false;
            dt.Columns.Add(col);

            col = new DataColumn("SerialID", typeof(int));
            col.AllowDBNull = false;
            col.DefaultValue = 0;
            dt.Columns.Add(col);

            col = new DataColumn("StoreID", typeof(int));
            col.AllowDBNull = false;
            col.DefaultValue = 0;
            dt.Columns.Add(col);

            col = new DataColumn("SerialNumber1", typeof(String));
            col.AllowDBNull = false;
            col.DefaultValue = String.Empty;
            dt.Columns.Add(col);

            col = new DataColumn("SerialNumber2", typeof(String));
            col.AllowDBNull = false;
            col.DefaultValue = String.Empty;
            dt.Columns.Add(col);

            col = new DataColumn("SerialNumber3", typeof(String));
            col.AllowDBNull = false;
            col.DefaultValue = String.Empty;
            dt.Columns.Add(col);

            col = new DataColumn("InventoryOfflineID", typeof(int));
            col.AllowDBNull = false;
            col.DefaultValue = 0;
            dt.Columns.Add(col);

            col = new DataColumn("DateCreated", typeof(DateTime));
            // DateTime.Now is read once when the table is built, so every row that uses the
            // default gets that same time.
            col.DefaultValue = DateTime.Now;
            dt.Columns.Add(col);

            col = new DataColumn("DBTimeStamp", typeof(byte[]));
            col.ReadOnly = true;
            dt.Columns.Add(col);

            return dt;
        }

        /// <summary>
        /// Wraps one row of the serial table; the part count decides how many serial columns
        /// LoadSerial and UpdateSerial write.
        /// </summary>
        public class borSerialNumber : borBase, IOrderSerialNumber
        {
            private boBase _boBase;
            /// <summary>
            /// Number of serial parts to write; with 0, LoadSerial and UpdateSerial return without
            /// changing the row.
            /// </summary>
            private int _iSNcount;      //- How many new SNs exist?

            internal borSerialNumber(DataRow dr, boBase bo, int sncount)
                : base(dr)
            {
                _boBase = bo;
                _iSNcount = sncount;
            }

            #region Internal Variables and Functions

            /// <summary>
            /// Passes straight to the base class, so one wrapper can be reused across rows.
            /// </summary>
            internal override void ReplaceRow(DataRow dr)
            {
                base.ReplaceRow(dr);
            }

            #endregion

            #region Public Properties

            public boBase BO
            {
                get { return _boBase; }
            }

            public int ID
            {
                get { return (int)Row["ID"]; }
            }

            /// <summary>
            /// Returns the creation date of this row.
            /// </summary>
            public DateTime DateCreated
            {
                get { return (DateTime)Row["DateCreated"]; }
            }

            /// <summary>
            /// Property <c>EntryID</c> represents value of "EntryID" column of Serial (DataBase) table.
            /// </summary>
            public int EntryID
            {
                get { return (int)Row["EntryID"]; }
                internal set { Row["EntryID"] = value; }
            }

            /// <summary>
            /// Property <c>SerialID</c> represents value of "SerialID" column of Serial (DataBase) table.
            /// </summary>
            public int SerialID
            {
                get { return (int)Row["SerialID"]; }
                internal set { Row["SerialID"] = value; }
            }

            /// <summary>
            /// Property <c>StoreID</c> represents value of "StoreID" column of Serial (DataBase) table.
            /// </summary>
            public int StoreID
            {
                get { return (int)Row["StoreID"]; }
                set { Row["StoreID"] = value; }
            }

            /// <summary>
            /// Property <c>InventoryOfflineID</c> represents value of "InventoryOfflineID" column of Serial (DataBase) table.
            /// </summary>
            public int InventoryOfflineID
            {
                get { return (int)Row["InventoryOfflineID"]; }
            }

            /// <summary>
            /// Write-only internal setter, while the InventoryOfflineID getter above stays
            /// read-only to callers.
            /// </summary>
            internal int InventoryOfflineIdWriter
            {
                set { Row["InventoryOfflineID"] = value; }
            }

            /// <summary>
            /// Property <c>SerialNumber1</c> represents value of "SerialNumber1" column of Serial (DataBase) table.
            /// </summary>
            internal string SerialNumber1
            {
                get { return (string)Row["SerialNumber1"]; }
                set { Row["SerialNumber1"] = value; }
            }

            /// <summary>
            /// Property <c>SerialNumber2</c> represents value of "SerialNumber2" column of Serial (DataBase) table.
            /// </summary>
            internal string SerialNumber2
            {
                get { return (string)Row["SerialNumber2"]; }
                set { Row["SerialNumber2"] = value; }
            }

            /// <summary>
            /// Property <c>SerialNumber3</c> represents value of "SerialNumber3" column of Serial (DataBase) table.
            /// </summary>
            internal string SerialNumber3
            {
                get { return (string)Row["SerialNumber3"]; }
                set { Row["SerialNumber3"] = value; }
            }

            /// <summary>
            /// Rows of this class always report a source of 0 through the interface.
            /// </summary>
            int IOrderSerialNumber.Source
            {
                get { return 0; }
            }

            string IOrderSerialNumber.SerialNumber1
            {
                get { return SerialNumber1; }
            }

            string IOrderSerialNumber.SerialNumber2
            {
                get { return SerialNumber2; }
            }

            string IOrderSerialNumber.SerialNumber3
            {
                get { return SerialNumber3; }
            }

            /// <summary>
            /// Kept on the wrapper object, not in the row, so it is lost when ReplaceRow moves the
            /// wrapper to another row.
            /// </summary>
            public int Status { get; set; }

            /// <summary>
            /// Indexes 0 to 2 map to the three serial parts; any other index returns null.
            /// </summary>
            public string this[int index]
            {
                get
                {
                    switch (index)
                    {
                        case 0: return SerialNumber1;
                        case 1: return SerialNumber2;
                        case 2: return SerialNumber3;
                        default: return null;
                    }
                }
            }

            #endregion

            #region Functions

            public void LoadSerial(string serial1, string serial2, string serial3, int serialID, int offlineID)
            {
                if (_iSNcount == 0)
                    return;

                // BeginEdit and EndEdit group the writes into one row edit.
                Row.BeginEdit();
                SerialID = serialID;
                // StoreID always comes from the application configuration, not from the caller.
                StoreID = ApplicationSession.Configuration.StoreID; 
                InventoryOfflineIdWriter = offlineID;
                SerialNumber1 = serial1;

                // Parts past the count are left untouched, so a new row keeps the empty-string
                // default for them.
                if (_iSNcount > 1)
                    SerialNumber2 = serial2;

                if (_iSNcount > 2)
                    SerialNumber3 = serial3;

                // Fills EntryID when the table has no default for it, because that column does not
                // allow null.
                if (Row["EntryID"] == DBNull.Value)
                    Row["EntryID"] = 0;

                Row.EndEdit();
            }

            public void UpdateSerial(string serial1, string serial2, string serial3)
            {
                if (_iSNcount == 0)
                    return;

                // A row that already has a nonzero SerialID cannot be changed, and a localized
                // validation message is thrown instead.
                if (SerialID != 0)
                    throw new ValidationException(((SessionRMS)BO.BRule.Session).TextRms["MSG_NOT_CHANGE", new object[] { "Serial Number" }], null);

                Row.BeginEdit();
                SerialNumber1 = serial1;

                if (_iSNcount > 1)
                    SerialNumber2 = serial2;

                if (_iSNcount > 2)
                    SerialNumber3 = serial3;

                Row.EndEdit();
            }

            /// <summary>
            /// Copies by column position; in the BuildSerialTable order, positions 2 to 6 are
            /// SerialID, StoreID and the three serial parts, so both rows must use that layout.
            /// </summary>
            internal void CopyFrom(DataRow s_row)
            {
                Row.BeginEdit();
                Row[2] = s_row[2];
                Row[3] = s_row[3];
                Row[4] = s_row[4];
                Row[5] = s_row[5];
                Row[6] = s_row[6];
                Row.EndEdit();
            }

            internal void DoNothing()
            {
            }
            #endregion
        }
    }
}
