using MELDADEX.POP.DB;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.BO
{
    /// <summary> The business object wrapper for the GlAccount data table in the database.
    /// GlAccounting accounts are  the "basic" accounts for a POP System.  They define the
    /// main General Ledger accounts.
    /// </summary>
    public class boGlAccount : boBase
    {
        /// <summary>
        /// Every account, as LoadData read them for the screen's list.
        /// </summary>
        public DataSet dsSelectGLAcc;
        /// <summary>
        /// -1 means no current row. Clear resets it to -1, and only SetCurrentRow moves it.
        /// </summary>
        private int _currentIndex = -1;
        private boGlAccount.borGlAccount _current = null;
        private doGlAccount _do = null;

        #region Constructor
        internal boGlAccount(BusinessRule  br) : base(br)
        {}
        #endregion

        #region Public Properties

        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

        public borGlAccount Current
        {
            get { return _current; }
        }

        /// <exclude/> To access underlying data object
        internal doGlAccount DataAccess
        {
            get
            {
                // Created on first use and kept for the life of this object.
                if (_do == null)
                    _do = new doGlAccount();

                return _do;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Initialises the DataTable maintained by this class.
        /// </summary>
        public override void Clear()
        {
            _currentIndex = -1;
            _current = null;
            base.Clear();
        }

        private bool SetCurrentRow(int irow)
        {
            if (irow>= 0 && irow < this.RecordCount)
            {
                _current = new boGlAccount.borGlAccount(CurrentTable.Rows[irow], this);
                _currentIndex = irow;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Loads a blank to the object. The values to the fields must be assigned  by 
        /// the corresponding properties. 
        /// </summary>
        /// <returns>Returns true if successful</returns>
        public bool InitRec()
        {
            // The new row holds only column defaults: AccountType 0, DepartmentID 0, empty
            // AccountNo and Description, and a null DepartmentCode. Save rejects it until
            // AccountNo is set.
            this.Clear();
            DataTable dtAccount = CurrentTable;
            DataRow drAccount = dtAccount.NewRow();
            borGlAccount borGl = new borGlAccount(drAccount, this);
            dtAccount.Rows.Add(borGl.Row);
            return (this.SetCurrentRow(this.RecordCount - 1));
        }


        /// <summary> Loads a record.
        /// It calls SetCurrentRow method to Load the GlAccount Row.
        /// </summary>
        /// <param name="ID">Record ID, primary key </param>
        /// <returns>Return true if the corresponding record is loaded</returns> 
        public bool Load(int ID)
        {
            this.Clear();
            aoGlAccount.Load(this, ID);
            // Positions on the last loaded row. If no record matches the ID, this returns false
            // and Current stays null.
            return (this.SetCurrentRow(this.RecordCount - 1));
        }


        /// <summary> Loads all the records in the table.
        /// It calls SetCurrentRow method to Load the last row.
        /// </summary>
        /// <returns>Return true if all the  records are loaded</returns> 
        public bool LoadData()
        {
            this.Clear();
            aoGlAccount.LoadGLAccountData(this);
            this.Storage.Merge(dsSelectGLAcc);
            return (this.SetCurrentRow(this.RecordCount - 1));
        }

            /// <exclude/>
      public bool SaveGLAcc(SqlTransaction tran)
      {
        bool isSaved;
        try
        {
          // With no current row, nothing is written and false is returned. This path does not call
          // CheckModify, and the caller's transaction is neither committed nor rolled back here.
          if (_current == null)
          {
            isSaved = false;
          }
          else
          {
            aoGlAccount.SaveGLAcc(this, tran);
            isSaved = true;
          }
        }
        catch (System.Exception err)
        {
          throw err;
        }
        return isSaved;
      }

    
    /// <summary> Saves a record.
    /// </summary>
    /// <returns>Return true if the corresponding record is saved</returns> 
    public bool Save()
    {
      bool isSaved;
      if (_current == null)
      {
        isSaved = false;
      }
      else
      {
        // Validation runs before persistence, so a blank account number throws before the data
        // layer is reached.
        _current.CheckModify();
        aoGlAccount.Update(this);
        isSaved = true;
      }
      return isSaved;
    }



    /// <summary> Deletes a record.
    /// </summary>
    /// <returns>Return true if the corresponding record is deleted</returns> 
    public bool Delete()
    {
      bool isDeleted;
      if (_current == null)
      {
        isDeleted = false;
      }
      else
      {
        // CheckDelete may throw before anything is removed.
        _current.CheckDelete();
        aoGlAccount.Delete(this);
        // Clearing afterwards leaves Current null, so a second Delete returns false without
        // touching the database.
        this.Clear();
        isDeleted = true;
      }
      return isDeleted;
    }

        /// <summary>
    /// Schema of the GlAccount table
    /// </summary>
    /// <exclude/> 
    public override DataSet GetSchema()
    {
      DataSet schemaGlAccount = new DataSet("GlAccount");
      DataTable dataTableGlAccount = new DataTable("GlAccount");

            // ID is the primary key. Seed -1 and step -1 give new rows -1, -2, -3 and so on until
            // the database supplies their keys.
            DataColumn col = new DataColumn("ID", System.Type.GetType("System.Int32"), null, System.Data.MappingType.Element);
      dataTableGlAccount.Columns.Add(col);
      dataTableGlAccount.Constraints.Add(new UniqueConstraint("TableKey", new DataColumn[] { col }, true));
      col.AllowDBNull = false;
      col.Unique = true;
      col.AutoIncrement = true;
      col.AutoIncrementSeed = -1;
      col.AutoIncrementStep = -1;

      // Stored as Int32 and cast to NominalAccountType on read. The default of 0 is the enum
      // member with value 0, if one exists.
      col = new DataColumn("AccountType", System.Type.GetType("System.Int32"));
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dataTableGlAccount.Columns.Add(col);

      col = new DataColumn("DepartmentID", System.Type.GetType("System.Int32"));
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dataTableGlAccount.Columns.Add(col);

      // The only column that accepts DBNull. The row class reports DBNull as an empty string.
      col = new DataColumn("DepartmentCode", System.Type.GetType("System.String"));
      dataTableGlAccount.Columns.Add(col);

      col = new DataColumn("AccountNo", System.Type.GetType("System.String"));
      col.AllowDBNull = false;
      col.DefaultValue = string.Empty;
      dataTableGlAccount.Columns.Add(col);

      col = new DataColumn("Description", System.Type.GetType("System.String"));
      col.AllowDBNull = false;
            col.DefaultValue = string.Empty;
      dataTableGlAccount.Columns.Add(col);

      schemaGlAccount.Tables.Add(dataTableGlAccount);
      return schemaGlAccount;

        }

           #endregion 

           /// <summary>
           /// Business Logic wrapper row class inherited from borBase for the GlAccount table
           /// </summary>
        public class borGlAccount : borBase
        {
            private boGlAccount bo;

            #region Constructor

            /// <summary>
            /// Constructor for the Row class for GlAccount
            /// </summary>
            /// <param name="dr">DataRow from DataTable</param>
            /// <param name="bo">Reference to business object</param>
            internal borGlAccount(DataRow dr, boGlAccount bo)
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
        /// Row Identifier
        /// </summary>
        public int ID
        {
            get { return this.IdValue; }
            set { this.Row["ID"] = value; }
        }

        /// <summary>The account type of the row</summary>
        public NominalAccountType AccountType
        {
            get { return (NominalAccountType)((int)this.Row["AccountType"]); }
            set { this.Row["AccountType"] = value; }
        }

        /// <summary>
        /// GlAccount Department Id
        /// </summary>
        internal int DepartmentIdValue
        {
            get { return (int)this.Row["DepartmentID"]; }
            set { this.Row["DepartmentID"] = value; }
        }

        /// <summary>
        /// GlDept Id
        /// </summary>
        public int DepartmentID
        {
            get { return this.DepartmentIdValue; }
        }

        /// <summary>
        /// Field - GlAccount Department Code
        /// </summary>
        internal string DepartmentCodeValue
        {
            get 
            {
                // A missing department code is returned as an empty string rather than DBNull.
                if (this.Row.IsNull("DepartmentCode"))
                    return string.Empty;
                else
                return (string)this.Row["DepartmentCode"]; }
            // A null value is stored as DBNull, matching the nullable column.
            set { this.Row["DepartmentCode"] = (value != null) ? value : (object)System.Convert.DBNull; }
        }

        /// <summary>
        /// GlDept Code
        /// </summary>
        public string DepartmentCode
        {
            get { return this.DepartmentCodeValue; }
        }

        /// <summary>
        /// GlAccount No. Major Field
        /// </summary>       
        public string AccountNo
        {
            get { return (string)this.Row["AccountNo"]; }
            set { this.Row["AccountNo"] = value; }
        }

        /// <summary>
        /// GlAccount Description
        /// </summary>
        public string Description
        {
            get { return (string)this.Row["Description"]; }
            set { this.Row["Description"] = value; }
        }

        #endregion

        #region Field Validation

        public override void CheckModify()
        {
            base.CheckModify();
            // Only an empty string is rejected. Whitespace-only account numbers pass.
            if (this.AccountNo == string.Empty)
                throw new MELDADEX.RMSPOP.Common.ValidationException(((MELDADEX.RMSPOP.Common.SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_BLANK", "GLAccount No."], "AccountNo");
        }

        #endregion



      }
   }
}
