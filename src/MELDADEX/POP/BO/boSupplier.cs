/*
 * Holds one supplier record at a time, with its purchase settings and its discount entries, in a
 * three-table DataSet whose layout GetSchema defines. Load, InitRec and InitCopy each first Clear
 * the object, then fill or add rows through aoSupplier or the table itself, then call r_SetCurrent
 * to wrap the last row as Current. Save and Delete work on that Current record and pass the whole
 * object to aoSupplier. The nested row classes wrap DataRows: borSupplier owns one
 * borSupplierPurch and, in discount mode, a bocSupplierDiscounts collection of borSupplierDiscount
 * rows. _EditMode is shared by all of them and decides which parts get built and checked.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.DB;
using MELDADEX.APP.Resources;
namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Business object for suppliers; CurrentTable, RecordCount and Storage come from boBase, and
    /// the record wrappers below read this object's edit mode and lookup data through their BO
    /// property.
    /// </summary>
    public class boSupplier: boBase
    {
        /// <summary>
        /// Set only by r_SetCurrent; Save uses it to choose what to check, and each borSupplier
        /// constructor reads it to decide whether to build a discount collection.
        /// </summary>
        private boSupplierEditMode	_EditMode;
        /// <summary>
        /// Row index of Current inside CurrentTable, or -1 while no record is selected.
        /// </summary>
        private int					_Index		= -1;
        private borSupplier			_Sup		= null;
        /// <summary>
        /// Built on first use by BaseUOM; Clear does not reset it, so the loaded list is reused for
        /// later records.
        /// </summary>
        private hoBaseUOM			_hoBaseUOM	= null;

        internal boSupplier(BusinessRule br) : base(br){}

        public int					CurrentIndex	{get{return _Index;}}
        public borSupplier			Current			{get{return _Sup;}}

        /// <summary>
        /// Loads the unit-of-measure list once and caches it; SetUnitofMeasure on discount rows
        /// checks IDs and looks up codes here.
        /// </summary>
        public hoBaseUOM	BaseUOM
        {
            get
            {
                if(_hoBaseUOM == null)
                {
                    _hoBaseUOM = new hoBaseUOM(BRule);
                    _hoBaseUOM.Load();
                }
                return _hoBaseUOM;
            }
        }
        /// <summary>
        /// Drops the current record and index before the base class clears its own state; the edit
        /// mode and the cached UOM list are kept.
        /// </summary>
        public override void Clear()
        {
            _Index	= -1;
            _Sup	= null;
            base.Clear();
        }

        /// <summary>
        /// Selects row idx of CurrentTable as the current record and returns false, changing
        /// nothing, when idx is out of range. With no rows, RecordCount-1 is -1 and the call fails.
        /// </summary>
        private bool r_SetCurrent(int idx, boSupplierEditMode em)
        {
            if(idx >= 0 && idx < RecordCount)
            {
                // Must come before the borSupplier is built, because its constructor reads
                // _EditMode to decide whether to create the Discounts collection.
                _EditMode			= em;
                _Sup				= new borSupplier(CurrentTable.Rows[idx], this);
                _Index				= idx;
                return true;
            }
            else
                return	false;
        }

        //--------- Method ---------/
        public DataSet	Load_SupplierByRONum(string ReorderNumber)
        {
            // Passes the reorder number straight to aoSupplier and returns its result; Current,
            // CurrentIndex and the edit mode are not touched.
            DataSet ds = new DataSet();

            ds = aoSupplier.Load_SupplierByRONum(this, ReorderNumber);

            return ds;
        }

        /// <summary>
        /// Fills the tables through aoSupplier for the given ID, then makes the last Supplier row
        /// current. If nothing was loaded, RecordCount-1 is -1 and the method returns false.
        /// </summary>
        public bool Load(int ID, boSupplierEditMode em)
        {
            Clear();
            aoSupplier.Load(this, ID, em);
            return r_SetCurrent(RecordCount-1, em);
        }
        /// <summary>
        /// Starts a new unsaved supplier with only its code set; every other column takes its
        /// schema default.
        /// </summary>
        public bool InitRec(string code, boSupplierEditMode em)
        {
            Clear();
            DataTable	tb = CurrentTable;

            DataRow	r = tb.NewRow();
            // The Code setter upper-cases the value, so "abc" is stored as "ABC". This wrapper is
            // only used to fill the row; r_SetCurrent builds a new wrapper for it once it is in
            // the table.
            borSupplier	b = new borSupplier(r, this);
            b.Code		= code;

            tb.Rows.Add(b.Row);

            // The new row is the last one, so it becomes current and gets its own purchase wrapper
            // and, in discount mode, its discount collection.
            return r_SetCurrent(RecordCount-1, em);
        }

        /// <summary>
        /// Loads an existing supplier and turns the loaded rows into new rows, so the next Save
        /// sends them to aoSupplier.Update as additions rather than edits.
        /// </summary>
        public bool InitCopy(int id, boSupplierEditMode em)
        {
            Clear();
            aoSupplier.Load(this, id, em);
            // Takes row 0, so at least one row must have been loaded for id or this line throws.
            DataRow	r = CurrentTable.Rows[0];
            // Mark this as a new row, with its purchase and discount rows.
            r.SetAdded();
            // Walks every child relation of the Supplier table, which covers both the purchase and
            // the discount relations that GetSchema adds.
            foreach(DataRelation rel in CurrentTable.ChildRelations) foreach(DataRow c in r.GetChildRows(rel)) c.SetAdded();
            return r_SetCurrent(RecordCount-1, em);
        }

        /// <summary>
        /// Returns false only when no record is current; otherwise it returns true after
        /// aoSupplier.Update, and any validation error comes out as an exception.
        /// </summary>
        public bool Save()
        {
            if(Current == null)
                return	false;

            // Only supplier mode checks the supplier row and syncs the purchase row; in discount
            // mode the data goes straight to Update.
            if(_EditMode == boSupplierEditMode.Supplier)
            {
            	// Runs before SavePurchase, so a record that fails the check leaves the purchase
            	// row neither added nor removed.
            	Current.CheckModify();

                // Check for empty Purchase row and remove if true.
                Current.SavePurchase();
            }

            // Updates everything held in this object for the current edit mode, as aoSupplier
            // decides.
            aoSupplier.Update(this, _EditMode);

            return	true;
        }


        /// <summary>
        /// Returns false only when no record is current; CheckDelete may throw, and in that case
        /// nothing is sent to aoSupplier.
        /// </summary>
        public bool Delete()
        {
            if(Current == null)
                return	false;

            Current.CheckDelete();

            aoSupplier.Delete(this);
            // The record is gone after the delete, so Current becomes null and CurrentIndex -1.
            Clear();

            return	true;
        }

        /// <summary>
        /// Builds an empty DataSet with the Supplier, PSupplier and SupplierDiscount tables, the
        /// keys that tie the two child tables to Supplier.ID, and the relations that the record
        /// classes look up by name.
        /// </summary>
        public override DataSet GetSchema()
        {
            DataColumn	col;
            DataTable	tb;

            DataColumn	cSID;
            DataColumn	colSupplierID;
            DataColumn	colEntryType;
            DataColumn	colStartingDate;
            DataColumn	colUOMID;
            DataColumn	colMinQuantity;

            DataSet	aSet	= new DataSet("Supplier");

            tb	= new DataTable("Supplier");

            col				= new DataColumn("ID", typeof(Int32), null, MappingType.Element);
            tb.Columns.Add(col);
            // The true flag makes this unique constraint the table's primary key, which Rows.Find
            // and the foreign keys below rely on.
            tb.Constraints.Add(new UniqueConstraint("SupplierKey", new DataColumn[]{col}, true));
            col.AllowDBNull		= false;
            col.Unique			= true;
            col.AutoIncrement	= true;

            // Read-only so edits made through the wrappers never change it; it is only filled when
            // data is loaded.
            col				= new DataColumn("DBTimeStamp", typeof(Byte[]), null, MappingType.Element);
            col.ReadOnly	= true;
            tb.Columns.Add(col);

            // DateTime.Now is read once, when GetSchema runs, so every new row gets that same
            // moment and not the time the row was made.
            col				= new DataColumn("LastUpdated", typeof(DateTime), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);


            col				= new DataColumn("Code", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            tb.Columns.Add(col);

            // Non-null string columns default to empty, so a new row is valid without them and
            // their getters can cast straight to string.
            col				= new DataColumn("AccountNumber", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("SupplierName", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("ContactName", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Address1", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Address2", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("City", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Zip", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("State", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Country", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("PhoneNumber", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("FaxNumber", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("EmailAddress", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("WebPageAddress", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("TaxNumber", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            // Zero is the default ID here; CurrencyCode below is nullable, which is why its getter
            // maps null to empty.
            col				= new DataColumn("CurrencyID", typeof(Int32), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = 0;
            tb.Columns.Add(col);

            // No AllowDBNull=false, so this column may hold DBNull; the same holds for Notes.
            col				= new DataColumn("CurrencyCode", typeof(string), null, MappingType.Element);
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Terms", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("Notes", typeof(string), null, MappingType.Element);
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomText1", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomText2", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomText3", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomText4", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomText5", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            tb.Columns.Add(col);

            // The five custom numbers default to 1, not 0.
            col				= new DataColumn("CustomNumber1", typeof(Double), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = (double)1;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomNumber2", typeof(Double), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = (double)1;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomNumber3", typeof(Double), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = (double)1;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomNumber4", typeof(Double), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = (double)1;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomNumber5", typeof(Double), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = (double)1;
            tb.Columns.Add(col);

            // The custom dates are nullable; their defaults are also read once when GetSchema
            // runs.
            col				= new DataColumn("CustomDate1", typeof(DateTime), null, MappingType.Element);
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomDate2", typeof(DateTime), null, MappingType.Element);
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomDate3", typeof(DateTime), null, MappingType.Element);
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomDate4", typeof(DateTime), null, MappingType.Element);
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);

            col				= new DataColumn("CustomDate5", typeof(DateTime), null, MappingType.Element);
            col.DefaultValue = DateTime.Now;
            tb.Columns.Add(col);


            // Supplier Purchase Table
            DataTable pTb  = new DataTable("PSupplier");

            // Not auto-increment: a purchase row takes the ID of its supplier, so each supplier
            // has at most one purchase row, and LoadChildRows copies that ID in.
            DataColumn p_col				= new DataColumn("ID", typeof(Int32), null, MappingType.Element);
            pTb.Columns.Add(p_col);
            pTb.Constraints.Add(new UniqueConstraint("PSupplierKey", new DataColumn[]{p_col}, true));
            p_col.AllowDBNull		= false;
            p_col.Unique			= true;

            col				= new DataColumn("DBTimeStamp", typeof(Byte[]), null, MappingType.Element);
            col.ReadOnly	= true;
            pTb.Columns.Add(col);

            col				= new DataColumn("ExtCode", typeof(string), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = string.Empty;
            pTb.Columns.Add(col);

            col				= new DataColumn("GroupID", typeof(Int32), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = 0;
            pTb.Columns.Add(col);

            col				= new DataColumn("TaxGroupID", typeof(Int32), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = 0;
            pTb.Columns.Add(col);

            // The ID columns are required with default 0, while the code and name columns beside
            // them are nullable.
            col				= new DataColumn("PurchaserID", typeof(Int32));
            col.AllowDBNull	        = false;
            col.DefaultValue = 0;
            pTb.Columns.Add(col);

            col				= new DataColumn("PurchaserCode", typeof(string));
            pTb.Columns.Add(col);

            col				= new DataColumn("PurchaserName", typeof(string));
            pTb.Columns.Add(col);

            col				= new DataColumn("ShipViaID", typeof(Int32));
            col.AllowDBNull		= false;
            col.DefaultValue = 0;
            pTb.Columns.Add(col);

            col				= new DataColumn("ShipViaCode", typeof(string));
            pTb.Columns.Add(col);

            col				= new DataColumn("ShipViaName", typeof(string));
            pTb.Columns.Add(col);

            col				= new DataColumn("PayTermID", typeof(Int32), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = 0;
            pTb.Columns.Add(col);

            col				= new DataColumn("PayTermCode", typeof(string));
            pTb.Columns.Add(col);

            col				= new DataColumn("PayTermName", typeof(string));
            pTb.Columns.Add(col);

            // MinOrderValue, Inactive and the required IDs above are the columns IsEmpty compares
            // with their defaults.
            col				= new DataColumn("MinOrderValue", typeof(decimal), null, MappingType.Element);
            col.AllowDBNull	= false;
            col.DefaultValue = 0.0m;
            pTb.Columns.Add(col);

            col				= new DataColumn("Inactive", typeof(bool), null, MappingType.Element);
            col.AllowDBNull		= false;
            col.DefaultValue = false;
            pTb.Columns.Add(col);

            // Supplier Discount Table
            DataTable	sTb  = new DataTable("SupplierDiscount");

            // New discount rows get IDs -1, -2, -3 and so on, which never meet the positive keys
            // of loaded rows; the column is read-only, so only this counter sets it.
            cSID				= new DataColumn("ID", typeof(Int32), null, MappingType.Element);
            sTb.Columns.Add(cSID);
            sTb.Constraints.Add(new UniqueConstraint("SupplierDiscountKey", new DataColumn[]{cSID}, true));
            cSID.AllowDBNull	= false;
            cSID.ReadOnly		= true;
            cSID.Unique			= true;
            cSID.AutoIncrement	= true;
            cSID.AutoIncrementSeed =-1;
            cSID.AutoIncrementStep =-1;

            col				= new DataColumn("DBTimeStamp", typeof(Byte[]), null, MappingType.Element);
            col.ReadOnly	= true;
            sTb.Columns.Add(col);

            // Links each discount row to Supplier.ID through the SupplierSupplierDiscount key and
            // the SupplierDiscount relation.
            colSupplierID				= new DataColumn("SupplierID", typeof(Int32), null, MappingType.Element);
            colSupplierID.AllowDBNull	= false;
            colSupplierID.DefaultValue = 0;
            sTb.Columns.Add(colSupplierID);

            colEntryType				= new DataColumn("EntryType", typeof(Int32));
            colEntryType.AllowDBNull	= false;
            colEntryType.DefaultValue = 0;
            sTb.Columns.Add(colEntryType);

            cSID				= new DataColumn("EntryID", typeof(Int32), null, MappingType.Element);
            cSID.AllowDBNull	= false;
            cSID.DefaultValue = 0;
            sTb.Columns.Add(cSID);

            col				= new DataColumn("EntryCode", typeof(string));
            sTb.Columns.Add(col);

            col				= new DataColumn("EntryName", typeof(string));
            sTb.Columns.Add(col);

            colUOMID				= new DataColumn("UOMID", typeof(Int32));
            colUOMID.AllowDBNull	= false;
            colUOMID.DefaultValue = 0;
            sTb.Columns.Add(colUOMID);

            col				= new DataColumn("UOMCode", typeof(string));
            sTb.Columns.Add(col);

            // Default 0, so a new discount row holds a zero minimum quantity until one is set.
            colMinQuantity				= new DataColumn("MinQuantity", typeof(Double));
            colMinQuantity.AllowDBNull	= false;
            colMinQuantity.DefaultValue = 0;
            sTb.Columns.Add(colMinQuantity);

            // Nullable, like EndingDate; borSupplierDiscount offers IsStartingDateNull and
            // SetStartingDateNull for it.
            colStartingDate				= new DataColumn("StartingDate", typeof(DateTime));
            sTb.Columns.Add(colStartingDate);

            col				= new DataColumn("EndingDate", typeof(DateTime));
            sTb.Columns.Add(col);

            col				= new DataColumn("Discount", typeof(Double));
            col.AllowDBNull	= false;
            col.DefaultValue = 0;
            sTb.Columns.Add(col);

            // The tables must be in the DataSet before the foreign keys and relations below can
            // join them.
            aSet.Tables.Add(tb);
            aSet.Tables.Add(pTb);
            aSet.Tables.Add(sTb);

            ForeignKeyConstraint	fk;

            // Parent is Supplier.ID and child is PSupplier.ID, which makes the purchase row a
            // one-to-one extension of the supplier.
            fk = new ForeignKeyConstraint("SupplierPurchaseSupplier",
                new DataColumn[]{tb.Columns["ID"]},
                new DataColumn[]{pTb.Columns["ID"]});
            pTb.Constraints.Add(fk);
            // AcceptRejectRule.None keeps AcceptChanges and RejectChanges on the supplier row from
            // spreading to its children, while the Cascade rules make deleting a supplier row
            // delete its children and a new supplier ID flow into them.
            fk.AcceptRejectRule	= AcceptRejectRule.None;
            fk.DeleteRule		= Rule.Cascade;
            fk.UpdateRule		= Rule.Cascade;

            // The same cascade rules as above, from Supplier.ID to SupplierDiscount.SupplierID.
            fk = new ForeignKeyConstraint("SupplierSupplierDiscount",
                new DataColumn[]{tb.Columns["ID"]},
                new DataColumn[]{colSupplierID});
            sTb.Constraints.Add(fk);
            fk.AcceptRejectRule	= AcceptRejectRule.None;
            fk.DeleteRule		= Rule.Cascade;
            fk.UpdateRule		= Rule.Cascade;

            {
                UniqueConstraint	pk;
                pk = new UniqueConstraint(new DataColumn[]{colSupplierID, colEntryType, cSID, colStartingDate, colUOMID, colMinQuantity});
            }

            // createConstraints is false because the foreign keys above already exist.
            // LoadChildRows and bocSupplierDiscounts.Rows look these relation names up.
            aSet.Relations.Add(new DataRelation("SupplierPurchase",
                new DataColumn[]{tb.Columns["ID"]},
                new DataColumn[]{pTb.Columns["ID"]},
                false));
            aSet.Relations.Add(new DataRelation("SupplierDiscount",
                new DataColumn[]{tb.Columns["ID"]},
                new DataColumn[]{colSupplierID},
                false));

            // Sorts the default view of discounts by supplier, type, entry code, start date, UOM
            // code and minimum quantity.
            aSet.DefaultViewManager.DataViewSettings["SupplierDiscount"].Sort = "SupplierID, EntryType, EntryCode, StartingDate, UOMCode, MinQuantity";
            return	aSet;
        }

        /// <summary>
        /// Throws a ValidationException when the code is null or empty, and after that when the
        /// name is; if both are given it returns false.
        /// </summary>
        public bool checkValidation(string code, string Supp_Name)
        {
            bool bErr = false;
            try
            {
                if(string.IsNullOrEmpty(code))
                    throw new ValidationException(AppResource.REASONCODE_MSG_CODE_BLANK);

                if(string.IsNullOrEmpty(Supp_Name))
                    throw new ValidationException(AppResource.MSG_SUPPLIERNAME_BLANK);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            
            return bErr;
        }


        /// <summary>
        /// Wraps one Supplier row; the getters cast cells straight to their types, which works
        /// because the schema keeps those columns non-null.
        /// </summary>
        public class borSupplier: borBase
        {
            private boSupplier						_BO;
            private boSupplier.borSupplierPurch		_Purchase;
            private boSupplier.bocSupplierDiscounts _Discounts;

            /// <summary>
            /// Every supplier wrapper gets a purchase wrapper, but Discounts stays null unless the
            /// owning object is in Discount edit mode.
            /// </summary>
            internal borSupplier(DataRow dr, boSupplier bo) : base(dr)
            {
                _BO			= bo;
                LoadChildRows();
                if(bo._EditMode == boSupplierEditMode.Discount)
                    _Discounts	= new bocSupplierDiscounts(this);
            }

            public Int32		ID
            {	get { return	(Int32)Row["ID"];	}
                set { Row["ID"] = 0;			}
            }	//Auto-Inc. PK

            public DateTime     LastUpdated
            {
                get { return (DateTime)Row["LastUpdated"]; }
                set { Row["LastUpdated"] = value; }
            }

            /// <summary>
            /// Upper-cases any non-null code before it is stored.
            /// </summary>
            public string		Code
            {	get { return	(string)Row["Code"];			}
                set { Row["Code"] = value != null? value.ToUpper() : value ;			}
            }

            public string		AccountNumber
            {	get { return	(string)Row["AccountNumber"];}
                set { Row["AccountNumber"] = value;			}
            }

            public string        SupplierName
            {	get { return	(string)Row["SupplierName"];	}
                set { Row["SupplierName"] = value;			}
            }

            public string		ContactName
            {
                get { return	(string)Row["ContactName"];}
                set { Row["ContactName"] = value;			}
            }

            public string		Address1
            {
                get { return	(string)Row["Address1"];}
                set { Row["Address1"] = value;			}
            }

            public string		Address2
            {
                get { return	(string)Row["Address2"];}
                set { Row["Address2"] = value;			}
            }

            public string		City
            {
                get { return	(string)Row["City"];}
                set { Row["City"] = value;			}
            }

            public string		Zip
            {
                get { return	(string)Row["Zip"];}
                set { Row["Zip"] = value;			}
            }

            public string		State
            {
                get { return	(string)Row["State"];}
                set { Row["State"] = value;			}
            }

            public string		Country
            {
                get { return	(string)Row["Country"];}
                set { Row["Country"] = value;			}
            }

            public string		PhoneNumber
            {
                get { return	(string)Row["PhoneNumber"];}
                set { Row["PhoneNumber"] = value;			}
            }

            public string		FaxNumber
            {
                get { return	(string)Row["FaxNumber"];}
                set { Row["FaxNumber"] = value;			}
            }

            public string		EmailAddress
            {
                get { return	(string)Row["EmailAddress"];}
                set { Row["EmailAddress"] = value;			}
            }

            public string		WebPageAddress
            {
                get { return	(string)Row["WebPageAddress"];}
                set { Row["WebPageAddress"] = value;			}
            }

            public string		TaxNumber
            {
                get { return	(string)Row["TaxNumber"];}
                set { Row["TaxNumber"] = value;			}
            }

            public Int32		CurrencyID
            {	get { return	(Int32)Row["CurrencyID"];}
                set { Row["CurrencyID"] = value;			}
            }

            /// <summary>
            /// DBNull in this nullable column reads back as an empty string.
            /// </summary>
            public string		CurrencyCode
            {	get { return	(Row.IsNull("CurrencyCode"))? string.Empty : (string)Row["CurrencyCode"];			}
                set { Row["CurrencyCode"] = value;			}
            }

            public string		Terms
            {	get { return	(string)Row["Terms"];	}
                set { Row["Terms"] = value;				}
            }

            public string		Notes
            {	get { return	(Row.IsNull("Notes"))? string.Empty : (string)Row["Notes"];	}
                set { Row["Notes"] = value;				}
            }

            public string		CustomText1
            {
                get { return	(string)Row["CustomText1"];			}
                set { Row["CustomText1"] = value;					}
            }

            public string		CustomText2
            {
                get { return	(string)Row["CustomText2"];			}
                set { Row["CustomText2"] = value;					}
            }

            public string		CustomText3
            {
                get { return	(string)Row["CustomText3"];			}
                set { Row["CustomText3"] = value;					}
            }

            public string		CustomText4
            {
                get { return	(string)Row["CustomText4"];			}
                set { Row["CustomText4"] = value;					}
            }

            public string		CustomText5
            {
                get { return	(string)Row["CustomText5"];			}
                set { Row["CustomText5"] = value;					}
            }

            public double		CustomNumber1
            {
                get { return	(double)Row["CustomNumber1"];			}
                set { Row["CustomNumber1"] = value;						}
            }

            public double		CustomNumber2
            {
                get { return	(double)Row["CustomNumber2"];			}
                set { Row["CustomNumber2"] = value;						}
            }

            public double		CustomNumber3
            {
                get { return	(double)Row["CustomNumber3"];			}
                set { Row["CustomNumber3"] = value;						}
            }

            public double		CustomNumber4
            {
                get { return	(double)Row["CustomNumber4"];			}
                set { Row["CustomNumber4"] = value;						}
            }

            public double		CustomNumber5
            {
                get { return	(double)Row["CustomNumber5"];			}
                set { Row["CustomNumber5"] = value;						}
            }

            /// <summary>
            /// Call this before reading CustomDate1: casting a DBNull cell to DateTime? throws an
            /// InvalidCastException. The same holds for the other four custom dates.
            /// </summary>
            public bool	IsCustomDate1Null()	{return this.Row.IsNull("CustomDate1");	}
            public DateTime?		CustomDate1
            {
                get { return	(DateTime?)Row["CustomDate1"];					}
                // A null value is stored as DBNull, so the cell can be cleared back to empty.
                set { Row["CustomDate1"] = (value.HasValue) ? (object)value : Convert.DBNull;		}
            }

            public bool	IsCustomDate2Null()	{return this.Row.IsNull("CustomDate2");	}
            public DateTime?		CustomDate2
            {
                get { return	(DateTime?)Row["CustomDate2"];					}
                set { Row["CustomDate2"] = (value.HasValue) ? (object)value : Convert.DBNull;		}
            }

            public bool	IsCustomDate3Null()	{return this.Row.IsNull("CustomDate3");	}
            public DateTime?		CustomDate3
            {
                get { return	(DateTime?)Row["CustomDate3"];					}
                set { Row["CustomDate3"] = (value.HasValue) ? (object)value : Convert.DBNull;		}
            }

            public bool	IsCustomDate4Null()	{return this.Row.IsNull("CustomDate4");	}
            public DateTime?		CustomDate4
            {
                get { return	(DateTime?)Row["CustomDate4"];					}
                set { Row["CustomDate4"] = (value.HasValue) ? (object)value : Convert.DBNull;		}
            }

            public bool	IsCustomDate5Null()	{return this.Row.IsNull("CustomDate5");	}
            public DateTime?		CustomDate5
            {
                get { return	(DateTime?)Row["CustomDate5"];					}
                set { Row["CustomDate5"] = (value.HasValue) ? (object)value : Convert.DBNull;		}
            }

            public boSupplier			BO			{get{return _BO;}}

            public boSupplier.borSupplierPurch		Purchase	{get{return _Purchase;}}

            public bocSupplierDiscounts				Discounts	{get{return _Discounts;}}

            /// <summary>
            /// Builds a new lookup record from the current ID, code and name on each read.
            /// </summary>
            public recLookup Lookup
            {get{ return new recLookup(this.ID, this.Code, this.SupplierName);}}

            /// <summary>
            /// Points _Purchase at this supplier's purchase row, or at a new detached one if it has
            /// none.
            /// </summary>
            internal void LoadChildRows()
            {
                DataRow[] aRows	= Row.GetChildRows(Row.Table.ChildRelations["SupplierPurchase"]);

                // With no child row yet, a PSupplier row is made but not added to its table;
                // SavePurchase adds it later, and only if it holds data.
                if(aRows.Length == 0)
                {
                    DataRow	r	= Row.Table.DataSet.Tables["PSupplier"].NewRow();
                    // Column 0 is ID in both tables, so the new row takes the supplier's ID as the
                    // foreign key needs.
                    r[0]		= Row[0];
                    _Purchase	= new boSupplier.borSupplierPurch(r, this);
                }
                else
                {
                    _Purchase	= new boSupplier.borSupplierPurch(aRows[0], this);
                }
            }
        

            /// <summary>
            /// Keeps the PSupplier table in step with the purchase wrapper: an empty row is taken
            /// out of the table and a filled one is put in.
            /// </summary>
            internal void SavePurchase()
            {
                // Check for Supplier Purchase consistency.
                if(_Purchase == null)
                    return;
            
                // Empty means every required column still holds its default; a detached empty row
                // is never added, so nothing is left to do for it.
                if(_Purchase.IsEmpty)
                {
                    if(_Purchase.Row.RowState != DataRowState.Detached)
                    {
                        _Purchase.Row.Delete();	
                        // Rebuilds _Purchase from the rows that remain, which gives a fresh
                        // detached row once the deleted one no longer counts as a child.
                        LoadChildRows();
                    }
                }
                else
                {
                    // Need add this record into the recordset.
                    // The EnforceConstraints = false is used to adding the RI, because the current row is still in Detached state.
                    if(!(_Purchase.Row.RowState == DataRowState.Detached))
                        return;

                    Row.Table.DataSet.EnforceConstraints = false;
                    Row.Table.DataSet.Tables["PSupplier"].Rows.Add(_Purchase.Row);
                }
            }
        }
        /// <summary>
        /// Wraps the single PSupplier row of one supplier; it shares that supplier's ID.
        /// </summary>
        public class borSupplierPurch: borBase
        {
            private borSupplier		_Parent;

            internal borSupplierPurch(DataRow dr, borSupplier parent) : base(dr)
            {
                _Parent	= parent;
            }

            public Int32		ID
            {	get { return	(Int32)Row["ID"];			}
            }

            public string		ExtCode
            {	get { return	(string)Row["ExtCode"];		}
                set { Row["ExtCode"] = value;				}
            }

            public decimal		MinOrderValue
            {	get { return	(decimal)Row["MinOrderValue"];}
                set { Row["MinOrderValue"] = value;			}
            }

            public bool			Inactive
            {	get { return	(bool)Row["Inactive"];		}
                set { Row["Inactive"] = value;				}
            }

            internal Int32		TaxGroupId
            {	get { return	(Int32)Row["TaxGroupID"];	}
                set { Row["TaxGroupID"] = value;				}
            }

            /// <summary>
            /// TaxGroupID doubles as the tax-exempt flag: any nonzero value reads as true, and
            /// setting true writes 1, false writes 0.
            /// </summary>
            public bool			TaxExempt
            {	get { return	TaxGroupId != 0;			}
                set { Row["TaxGroupID"] = value? 1 : 0;		}
            }

            /// <summary>
            /// True when every non-nullable column after ID and DBTimeStamp still equals its schema
            /// default. Setting TaxExempt to true, for instance, puts 1 in TaxGroupID against a
            /// default of 0 and makes the row non-empty.
            /// </summary>
            public bool			IsEmpty
            {	get
                {
                    object			dft;
                    IComparable		icmp;

                    // Skip the first two columns, ID and DBTimeStamp.
                    for(int i=2; i<Row.Table.Columns.Count; i++)
                    {
                        // Nullable fields are not checked.
                        if(Row.Table.Columns[i].AllowDBNull)
                            continue;

                        // Change the value into the same type of underlying column value.
                        dft		= Convert.ChangeType(Row.Table.Columns[i].DefaultValue, Row.Table.Columns[i].DataType);
                        // Default values such as string.Empty, 0, 0.0m and false are all
                        // IComparable after conversion; one that is not makes the row count as
                        // non-empty.
                        icmp	= dft as IComparable;
                        if(icmp == null)
                            return	false;

                        // Equals compares the boxed values, so an int 0 cell matches the converted
                        // default 0, and 0.0m matches a stored 0m.
                        if(!icmp.Equals(Row[i]))	// Return false if the column does not equal to the default value.
                            return	false;
                    }
                    // Reached only when no required column differed from its default.
                    return	true;
                }
            }
        }
        /// <summary>
        /// Discount entries of one supplier; holds one entry at a time in _Current, which Init or
        /// Load set and Save or Delete act on.
        /// </summary>
        public class bocSupplierDiscounts : bocBase
        {
            private borSupplier			_Parent;
            private borSupplierDiscount	_Current;

            internal bocSupplierDiscounts(borSupplier parent)
            {
                _Parent = parent;
            }

            /// <summary>
            /// Discounts of all suppliers share this table. Rows narrows them to this supplier
            /// through the relation.
            /// </summary>
            private DataTable		r_Table{get{return _Parent.BO.Storage.Tables["SupplierDiscount"];}}

            public borSupplierDiscount	Current{get{return _Current;}}

            /// <summary>
            /// Asks the relation for the child rows, so only this supplier's discounts are
            /// returned, Added rows among them.
            /// </summary>
            internal override DataRow[]	Rows{get{return _Parent.Row.GetChildRows("SupplierDiscount");}}
        
            /// <summary>
            /// Wraps each row with the same parent supplier, so lookups inside the record can reach
            /// the business rules.
            /// </summary>
            internal override borBase	CreateRecord(DataRow r)
            {
                return new borSupplierDiscount(r, _Parent);
            }

            /// <summary>
            /// Starts a new entry on a detached row that is given the supplier's ID and the entry
            /// type; it joins the table only when Save is called.
            /// </summary>
            public bool Init(SupplierDiscountEntryType etype)
            {
                borSupplierDiscount r = new borSupplierDiscount(r_Table.NewRow(), _Parent);
                r.r_SupplierID = _Parent.ID;
                r.r_EntryType = etype;
                _Current = r;
                return _Current != null;
            }

            /// <summary>
            /// Makes the entry with the given ID current and returns false if the ID is not found
            /// or the row belongs to another supplier. For example, Load(-2) on supplier 5 finds
            /// the new row -2 but fails if its SupplierID is 7, leaving Current as it was.
            /// </summary>
            public bool Load(int ID)
            {
                bool bLoadOK;
                DataRow		r;
                // Returns early when that entry is already current, without searching again.
                if(_Current != null && _Current.ID == ID)
                    return	true;

                // Find searches the table's primary key, the ID column, across all suppliers'
                // discounts.
                r = r_Table.Rows.Find(ID);
                if(r == null)
                {
                    bLoadOK = false;
                }
                else
                {
                    borSupplierDiscount c = new borSupplierDiscount(r, _Parent);

                    if(c.SupplierID != _Parent.ID)
                    {
                        bLoadOK = false;
                    }
                    else
                    {
                        _Current = c;
                        bLoadOK = _Current != null;
                    }
                }
                return bLoadOK;
            }

            /// <summary>
            /// Returns false only without a current entry; validation runs only for an entry that
            /// Init created and that is not yet in the table.
            /// </summary>
            public bool	Save()
            {
                if(_Current == null)
                    return	false;

                // A row already in the table has had its edits written straight into it, so there
                // is nothing to add.
                if(!(_Current.Row.RowState == DataRowState.Detached))
                    return true;

                // Runs before Rows.Add, so an entry with no type or no entry ID never reaches the
                // table.
                _Current.CheckModify();
                r_Table.Rows.Add(_Current.Row);

                return true;
            }

            /// <summary>
            /// Returns false without a current entry; an entry never added to the table is just
            /// left as it is and reported as deleted.
            /// </summary>
            public bool Delete()
            {
                if(_Current == null)
                    return	false;

                if(_Current.Row.RowState == DataRowState.Detached)
                    return true;

                _Current.CheckDelete();
                // DataRow.Delete removes an Added row at once and marks a loaded row as Deleted
                // for the next update.
                _Current.Row.Delete();

                _Current = null;
                return true;
            }
        }

        /// <summary>
        /// Wraps one SupplierDiscount row; entry and UOM fields can be written only through the Set
        /// methods and internal members, so code, name and IDs stay in step.
        /// </summary>
        public class borSupplierDiscount: borBase
        {
            private borSupplier		_Parent;

            internal borSupplierDiscount(DataRow dr, borSupplier parent) : base(dr)
            {
                _Parent = parent;
            }

            public borSupplier	Parent{get{return _Parent;}}

            public Int32		ID
            {	get { return	(Int32)Row["ID"];		}
            }

            /// <summary>
            /// The internal r_ members write the cells; the public properties further down only
            /// read through them.
            /// </summary>
            internal Int32		r_SupplierID
            {	get { return	(Int32)Row["SupplierID"];}
                set { Row["SupplierID"] = value;			}
            }

            internal SupplierDiscountEntryType		r_EntryType
            {	get { return	(SupplierDiscountEntryType)(Int32)Row["EntryType"];	}
                set { Row["EntryType"] = (Int32)value;				}
            }

            internal Int32		r_EntryID
            {	get { return	(Int32)Row["EntryID"];	}
                set { Row["EntryID"] = value;			}
            }

            /// <summary>
            /// Nullable text columns map DBNull to empty on read and null to DBNull on write;
            /// r_EntryName and r_UOMCode work the same way.
            /// </summary>
            internal string		r_EntryCode
            {	get { return	(Row.IsNull("EntryCode"))? string.Empty : (string)Row["EntryCode"];	}
                set { Row["EntryCode"] = (value != null)? (object)value : Convert.DBNull; }
            }

            internal string		r_EntryName
            {	get { return	(Row.IsNull("EntryName"))? string.Empty : (string)Row["EntryName"];	}
                set { Row["EntryName"] = (value != null)? (object)value : Convert.DBNull; }
            }

            internal Int32		r_UOMID
            {	get { return	(Int32)Row["UOMID"];		}
                set { Row["UOMID"] = value;				}
            }
            internal string		r_UOMCode
            {	get { return	(Row.IsNull("UOMCode"))? string.Empty : (string)Row["UOMCode"];	}
                set { Row["UOMCode"] = (value != null)? (object)value : Convert.DBNull; }
            }

            public Int32		SupplierID
            {	get { return	this.r_SupplierID;		}
            }

            public SupplierDiscountEntryType		EntryType
            {	get { return	this.r_EntryType;	}
            }

            public Int32		EntryID
            {	get { return	this.r_EntryID;	}
            }

            public string		EntryCode
            {	get { return	this.r_EntryCode;	}
            }

            public string		EntryName
            {	get { return	this.r_EntryName;	}
            }

            public Int32		UOMID
            {	get { return	this.r_UOMID;		}
            }
            public string		UOMCode
            {	get { return	this.r_UOMCode;	}
            }

            public Double		MinQuantity
            {	get { return	(double)Row["MinQuantity"]; }
                set { Row["MinQuantity"] = value;		}
            }

            public Double		Discount
            {	get { return	(double)Row["Discount"];	}
                set { Row["Discount"] = value;			}
            }

            /// <summary>
            /// StartingDate and EndingDate throw when read while null, so check the IsNull method
            /// first.
            /// </summary>
            public bool		IsStartingDateNull()										{return Row.IsNull("StartingDate");}
            public DateTime		StartingDate					{get{return (DateTime)Row["StartingDate"];}}
            public void			SetStartingDate(DateTime val)								{Row["StartingDate"] = val;}
            public void			SetStartingDateNull()										{Row["StartingDate"] = Convert.DBNull;}

            public bool		IsEndingDateNull()											{return Row.IsNull("EndingDate");}
            public DateTime		EndingDate						{get{return (DateTime)Row["EndingDate"];	}}
            public void			SetEndingDate(DateTime val)									{Row["EndingDate"] = val; }
            public void			SetEndingDateNull()											{Row["EndingDate"] = Convert.DBNull; }

            /// <summary>
            /// Clears the entry ID, code, name and UOM before setting the new type, since a code
            /// picked for one type does not belong to another.
            /// </summary>
            public void			SetEntryType(SupplierDiscountEntryType val)
            {
                r_clearEntry();
                r_EntryType	= val;
            }

            /// <summary>
            /// An ID of 0 clears the entry. For the Item type the item is fetched again by ID and
            /// rejected if not found; other types copy the lookup as it is given.
            /// </summary>
            public void			SetEntryCode(recLookup val)
            {
                if(val.ID == 0)
                {
                    r_clearEntry();
                    return;
                }

                if(EntryType == SupplierDiscountEntryType.Item)
                {
                    recItemPO l = _Parent.BO.BRule.DbRul.Record.GetItem(val.ID, false, false);
                    // A missing item comes back as null or with ID 0; either one raises a
                    // ValidationException tied to the EntryCode field.
                    if(l == null || l.ID == 0)		// Check for not found
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Code", val), "EntryCode");
                    // The cast picks the ILookupable overload, which copies ID, code and name;
                    // without it the call would go to the recItemPO overload.
                    r_setEntry((ILookupable)l);
                    r_setEntry(l);
                }
                else
                {
                    // No check against the database for department or category lookups; the given
                    // ID, code and name are stored directly.
                    r_setEntry(val);
                }
            }

            /// <summary>
            /// Looks the code up for the current entry type and stores the found ID, code and name;
            /// a null or empty code clears the entry instead.
            /// </summary>
            public void			SetEntryCode(string val)
            {
                if(val == null || val.Length == 0)
                {
                    r_clearEntry();
                    return;
                }

                // For any entry type other than these three, no case matches and the row is left
                // unchanged.
                switch(EntryType)
                {
                    case SupplierDiscountEntryType.Dept:
                        {
                            // A missing department comes back as null or with ID 0 and raises a
                            // ValidationException on EntryCode, as the category and item cases do.
                            recLookup l = _Parent.BO.BRule.DbRms.Record.GetDepartment(val, 2, null);
                            if(l == null || l.ID == 0)		// Check for not found
                                throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Department", "Code", val), "EntryCode");
                            r_setEntry(l);
                        }
                        break;
                    case SupplierDiscountEntryType.Cat:
                        {
                            recLookup l = _Parent.BO.BRule.DbRms.Record.GetCategory(val, 2, null);
                            if(l == null || l.ID == 0)		// Check for not found
                                throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Category", "Code", val), "EntryCode");
                            r_setEntry(l);
                        }
                        break;
                    case SupplierDiscountEntryType.Item:
                        {
                            recItemPO l = _Parent.BO.BRule.DbRul.Record.GetItem(val, false, false);
                            if(l == null || l.ID == 0)		// Check for not found
                                throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Code", val), "EntryCode");
                            r_setEntry((ILookupable)l);
                            r_setEntry(l);
                        }
                        break;
                }
            }

            public void checkValidation()
            {
            }

            /// <summary>
            /// Resets all five entry and UOM cells between BeginEdit and EndEdit, so the row sees
            /// one edit instead of five.
            /// </summary>
            private void r_clearEntry()
            {
                Row.BeginEdit();
                r_EntryID		= 0;
                r_EntryCode	= null;
                r_EntryName	= null;
                r_UOMID		= 0;
                r_UOMCode		= null;
                Row.EndEdit();
            }
        
            /// <summary>
            /// Copies only ID, code and name from the lookup; the UOM cells keep their values.
            /// </summary>
            private void r_setEntry(ILookupable l)
            {
                Row.BeginEdit();
                r_EntryID		= l.ID;
                r_EntryCode	= l.Code;
                r_EntryName	= l.Name;
                Row.EndEdit();
            }
        
            private void r_setEntry(recItemPO l)
            {
            
            }
        
            // the UOM functions --------------------------------------------------
        
            public void			SetUnitofMeasure(int val)
            {
                // Zero means no unit and is always accepted; any other ID must be valid in the
                // cached BaseUOM list, and the check runs before the row is edited, so a bad ID
                // leaves the row unchanged.
                if(val != 0 && !_Parent.BO.BaseUOM.Valid(val))
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "UOM", "ID", val), "UOMCode");
                Row.BeginEdit();
                r_UOMID		= val;
                // The UOM code comes from the cached list for a nonzero ID, and goes to DBNull for
                // zero.
                if(r_UOMID != 0)
                    r_UOMCode		= _Parent.BO.BaseUOM[r_UOMID].Code;
                else
                    r_UOMCode		= null;
                Row.EndEdit();
            }

            /// <summary>
            /// Runs the base checks first, then requires an entry type and then an entry ID; only
            /// the first missing one is reported, with its field name.
            /// </summary>
            public override void	CheckModify()
            {
                base.CheckModify();
                // An entry type of 0 means none was set, as on a row from Init with a zero type or
                // after SetEntryType(0).
                if(this.r_EntryType == 0)
                    throw new ValidationException(((SessionRMS)_Parent.BO.BRule.Session).TextRms["MSG_NOT_BLANK", "Type"], "Type");
                else if(this.r_EntryID == 0)
                    throw new ValidationException(((SessionRMS)_Parent.BO.BRule.Session).TextRms["MSG_NOT_BLANK", "Entry Code"], "EntryCode");
            }
        }
    }
}
