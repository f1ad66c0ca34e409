using MELDADEX.POP.DB;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Business Object class for Base UOM (unit of measurement).
    /// </summary>
    public class boBaseUom : boBase
    {
        /// <summary>
        /// Every unit, as LoadData read them for the screen's grid (SaveData and DeleteData take its rows back).
        /// </summary>
        public DataSet dsSelectUOM;
        /// <summary>
        /// -1 means no current row. Clear resets it to -1, and only SetCurrentRow moves it.
        /// </summary>
        private int _currentIndex = -1;
        private boBaseUom.borBaseUom _current = null;
        private doBaseUom _do = null;

        #region Constructor

        internal boBaseUom(BusinessRule br)
            : base(br)
        { }

        #endregion

        #region Public Properties

        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

        public boBaseUom.borBaseUom Current
        {
            get { return _current; }
        }

        internal doBaseUom DataAccess
        {
            get
            {
                // Created on first use and kept for the life of this object.
                if (_do == null)
                    _do = new doBaseUom();

                return _do;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clear the data tables in this object
        /// </summary>
        public override void Clear()
        {
            _currentIndex = -1;
            _current = null;
            base.Clear();
        }

        /// <summary>
        /// An out-of-range index changes nothing and returns false. After Clear, an empty table
        /// therefore leaves Current null.
        /// </summary>
        private bool SetCurrentRow(int irow)
        {
            if (irow >= 0 && irow < this.RecordCount)
            {
                _current = new boBaseUom.borBaseUom(CurrentTable.Rows[irow], this);
                _currentIndex = irow;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initialises a new record
        /// </summary>
        /// <param name="code">Unit of measure code</param>
        /// <returns>Returns true if successful</returns>
        public bool InitRec(string code)
        {
            // Clearing first makes the new row the only row, so it lands at index 0.
            this.Clear();
            DataTable dtBaseUom = CurrentTable;
            borBaseUom borBaseUom = new boBaseUom.borBaseUom(dtBaseUom.NewRow(), this);
            // The code is checked and upper-cased before the row joins the table. A null or empty
            // code throws here and leaves the table empty.
            borBaseUom.SetCode(code);
            dtBaseUom.Rows.Add(borBaseUom.Row);
            return (this.SetCurrentRow(this.RecordCount - 1));
        }

        /// <summary>
        /// Loads a record in to the table.
        /// </summary>
        /// <param name="ID">Record ID</param>
        /// <returns>Returns true if successful</returns>
        public bool Load(int ID)
    {
      this.Clear();
      aoBaseUom.Load(this, ID);
      // Positions on the last loaded row. If no record matches the ID, the table stays empty, this
      // returns false and Current stays null.
      return (this.SetCurrentRow(this.RecordCount - 1));
    }

    /// <summary>
    /// Loads all records.
    /// </summary>
    /// <returns>Returns true if successful</returns>
    public bool LoadData()
    {
      this.Clear();
      aoBaseUom.LoadData(this);
      this.Storage.Merge(dsSelectUOM);
      // Loads every unit and makes the last one current. An empty list returns false.
      return (this.SetCurrentRow(this.RecordCount - 1));
    }

        public DataTable LoadTender()
        {
            DataSet ds = new DataSet();
            // Resets the current row, but the table returned comes from the set the data layer
            // hands back, not from CurrentTable.
            this.Clear();
            ds = aoBaseUom.LoadTender(this);
            return ds.Tables[0];
        }

    /// <summary>
    /// Saves the data.
    /// </summary>
    /// <returns>Returns true</returns>
    public bool Save()
    {
      // Returns true whenever the update returns. Failures reach the caller only as exceptions.
      aoBaseUom.Update(this);

      return true;
    }

        /// <exclude/>
        public bool SaveData(DataSet dsUOM, SqlTransaction tran)
        {
            // The caller's transaction is passed through. This method neither commits nor rolls it
            // back.
            aoBaseUom.Save(this, dsUOM, tran);
            return true;
        }

        public bool DeleteData(DataTable dt, SqlTransaction tran)
        {
            aoBaseUom.Delete(this, dt, tran);
            return true;
        }

    /// <summary>
    /// Check if this is referenced by any other object
    /// </summary>
    public bool CheckRelation(int ID)
    {
      try
      {
        aoBaseUom.checkRelation(this, ID);
        return true;
      }
      catch (System.Exception err)
      {
        throw err;
      }
    }

        /// <summary>
        /// Schema of the UOM table
        /// </summary> 
        public override DataSet GetSchema()
        {
            // Define columns for UOM table.
            DataSet ds = new DataSet("UOM");
            DataTable dtUOM = new DataTable("UOM");

            // ID is the primary key. Seed -1 and step -1 give new rows -1, -2, -3 and so on until
            // the database supplies their keys.
            DataColumn col = new DataColumn("ID", System.Type.GetType("System.Int32"), null, System.Data.MappingType.Element);
            dtUOM.Columns.Add(col);
            dtUOM.Constraints.Add(new UniqueConstraint("TableKey", new DataColumn[] { col }, true));
            col.AllowDBNull = false;
            col.Unique = true;
            col.AutoIncrement = true;
            col.AutoIncrementSeed = -1;
            col.AutoIncrementStep = -1;


            // Read-only, so the value can't be changed once the row is in the table.
            col = new DataColumn("DBTimeStamp", System.Type.GetType("System.Byte[]"), null, System.Data.MappingType.Element);
            col.ReadOnly = true;
            dtUOM.Columns.Add(col);

            // Unique, so adding a second row with an existing code throws ConstraintException. A
            // fresh row starts with an empty code, which CheckModify rejects.
            col = new DataColumn("Code", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
            col.AllowDBNull = false;
            col.DefaultValue = string.Empty;
            col.Unique = true;
            dtUOM.Columns.Add(col);

            col = new DataColumn("ExtCode", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
            col.AllowDBNull = false;
            col.DefaultValue = string.Empty;
            dtUOM.Columns.Add(col);

            col = new DataColumn("Name", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
            col.AllowDBNull = false;
            col.DefaultValue = string.Empty;
            dtUOM.Columns.Add(col);

            col = new DataColumn("Inactive", System.Type.GetType("System.Boolean"), null, System.Data.MappingType.Element);
            col.AllowDBNull = false;
            col.DefaultValue = false;
            dtUOM.Columns.Add(col);

            ds.Tables.Add(dtUOM);
            return ds;

        }

        #endregion

        /// <summary>
        /// Business Object row class for Base UOM
        /// </summary>
        public class borBaseUom : borBase
        {
            private boBaseUom bo;

            #region Constructor

            internal borBaseUom(DataRow dr, boBaseUom bo)
                : base(dr)
            {
                this.bo = bo;
            }

            #endregion

            #region Field Handling

            internal int IdValue
            {
                get { return (int)this.Row["ID"]; }
                set { this.Row["ID"] = value; }
            }

            /// <summary>
            /// Row Identifier.
            /// </summary>
            public int ID
            {
                get { return this.IdValue; }
            }


            internal string CodeValue
            {
                get { return (string)this.Row["Code"]; }
                set { this.Row["Code"] = value; }
            }

            /// <summary>
            /// Code for the Uom.- Mandatory, Unique
            /// </summary>
            public string Code
            {
                // Read-only here, so every code goes through SetCode and is validated and
                // upper-cased.
                get { return this.CodeValue; }
            }

            /// <summary>
            /// External Code.
            /// </summary>
            public string ExtCode
            {
                get { return (string)this.Row["ExtCode"]; }
                set { this.Row["ExtCode"] = value; }
            }

            /// <summary>
            /// Name of the Uom.- Mandatory
            /// </summary>
            public string Name
            {
                get { return (string)this.Row["Name"]; }
                set { this.Row["Name"] = value; }
            }

            /// <summary>
            /// Indicates whether the row is Inactive or Not.- Mandatory. Set to false by default.
            /// </summary>
            public bool Inactive
            {
                get { return (bool)this.Row["Inactive"]; }
                set { this.Row["Inactive"] = value; }
            }

            #endregion

            #region Set Field Values

            public void SetCode(string val)
            {
                // Null and empty strings get separate messages. A code of only spaces passes both
                // checks.
                if (val == null)
                    throw new MELDADEX.RMSPOP.Common.ValidationException(((MELDADEX.RMSPOP.Common.SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_NULL", "Unit Of Measure Code"],
                       "Code");
                if (val == string.Empty)
                    throw new MELDADEX.RMSPOP.Common.ValidationException(((MELDADEX.RMSPOP.Common.SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Unit Of Measure Code"],
                       "Code");
                // ToUpper uses the current culture, so "kg" is stored as "KG".
                this.CodeValue = val.ToUpper();
                                
            }

            #endregion

            #region Validation methods

            public override void CheckModify()
            {
                base.CheckModify();
                // Catches rows whose code was never set and still holds the column default of an
                // empty string.
                if (this.Code == string.Empty)
                    throw new MELDADEX.RMSPOP.Common.ValidationException(((MELDADEX.RMSPOP.Common.SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Code"], "Code");

            }

            #endregion

        }

    }
}
