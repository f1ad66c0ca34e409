using System;
using System.Data;

namespace MELDADEX.POP.BO
{
    /// <summary> The Business Logic Wrapper (BoPayTerm) for the PayTerm data table in the database.
    /// </summary>
  public class boPayTerm : boBase
  {

    #region Constructor

    internal boPayTerm(BusinessRule br) : base(br)
    {}

    #endregion

    /// <summary>
    /// -1 means no current row. Clear resets it to -1, and only SetCurrentRow moves it.
    /// </summary>
    private int _currentIndex = -1;
    private boPayTerm.borPayTerm _current = null;


    #region Public Properties


        public int CurrentIndex
        {
            get { return _currentIndex; }
        }

    public borPayTerm Current 
    {
      get { return _current; }
    }


        #endregion

        #region Public Methods

        private bool SetCurrentRow(int irow)
        {
            if (irow >= 0 && irow < this.RecordCount)
            {
                _current = new boPayTerm.borPayTerm(this.CurrentTable.Rows[irow], this);
                _currentIndex = irow;
                return true;
            }
            return false;
        }

    /// <summary> Loads a blank record with the given code.
    /// It calls SetCurrentRow method to Load the PayTerm Row.
    /// </summary>
    /// <returns>Returns true if the corresponding record is loaded </returns> 
    public bool InitRec(string code)
    {
      this.Clear();
      DataTable dt = this.CurrentTable;
      DataRow dr = dt.NewRow();
      borPayTerm row = new borPayTerm(dr, this);
      // The setter upper-cases the code. No blank check runs here, so an empty code is caught only
      // by CheckModify during Save.
      row.Code = code;
      dt.Rows.Add(row.Row);
      return (this.SetCurrentRow(this.RecordCount - 1));
    }

    /// <summary> Initialise record for copy operation.
    /// </summary>
    /// <returns>Returns true if the corresponding record is loaded </returns> 
    public bool InitCopy(int ID)
    {
      this.Clear();
      // Rows[0] throws IndexOutOfRangeException if no record matches the ID.
      aoPayTerm.Load(this, ID);
      DataRow dr = this.CurrentTable.Rows[0];
      // Marking the loaded row as Added makes a later save insert it as a new record. It still
      // holds the source record's ID and code until they are changed. SetAdded throws unless the
      // row is Unchanged.
      dr.SetAdded();
      return (this.SetCurrentRow(this.RecordCount - 1));
    }

        /// <summary> Loads a record in to the table.
        /// </summary>
        /// <param name="ID">Record ID</param>
        /// <returns>Returns true if successful</returns>
        public bool Load(int ID)
        {
            this.Clear();
            aoPayTerm.Load(this, ID);
            return (this.SetCurrentRow(this.RecordCount - 1));
        }

        /// <summary>
        /// Saves the data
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
                // Validation runs before persistence, so an empty code throws before the data
                // layer is reached.
                _current.CheckModify();
                aoPayTerm.Update(this);
                isSaved = true;
            }
            return isSaved;
        }

        /// <summary> Deletes the current record.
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
                _current.CheckDelete();
                aoPayTerm.Delete(this);
                // Clearing afterwards leaves Current null, so a second Delete returns false
                // without touching the database.
                this.Clear();
                isDeleted = true;
            }
            return isDeleted;
        }

        public override void  Clear()
        {
            _currentIndex = -1;
            _current = null;
            base.Clear();
        }

    /// <summary>
    /// Schema of the Table  
    /// </summary> 
    public override DataSet  GetSchema()
    {
      // Define columns for PayTerm table.
      DataSet ds = new DataSet("PayTerm");
      DataTable dtPayTerm = new DataTable("PayTerm");

      // No seed or step is set, so new IDs follow the DataColumn defaults.
      DataColumn col = new DataColumn("ID", System.Type.GetType("System.Int32"), null, System.Data.MappingType.Element);
      dtPayTerm.Columns.Add(col);
      dtPayTerm.Constraints.Add(new UniqueConstraint("PayTermKey", new DataColumn[] { col }, true));
      col.AllowDBNull = false;
      col.Unique = true;
      col.AutoIncrement = true;

      col = new DataColumn("DBTimeStamp", System.Type.GetType("System.Byte[]"), null, System.Data.MappingType.Element);
      col.ReadOnly = true;
      dtPayTerm.Columns.Add(col);

      // Not marked Unique, so duplicate codes are not caught in this table.
      col = new DataColumn("Code", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = string.Empty;
      dtPayTerm.Columns.Add(col);

      col = new DataColumn("ExtCode", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = string.Empty;
      dtPayTerm.Columns.Add(col);

      col = new DataColumn("Name", System.Type.GetType("System.String"), null, System.Data.MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = string.Empty;
      dtPayTerm.Columns.Add(col);

      col = new DataColumn("Inactive", System.Type.GetType("System.Boolean"), null, System.Data.MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = false;
      dtPayTerm.Columns.Add(col);

      ds.Tables.Add(dtPayTerm);
      return ds;

    }
    #endregion

        /// <summary>
        /// Business Logic wrapper row class inherited from borBase for the PayTerm table
        /// </summary>
        public class borPayTerm : borBase
        {
            private boPayTerm bo;

            #region Constructor

            internal borPayTerm(DataRow dr, boPayTerm bo)
                : base(dr)
            {
                this.bo = bo;
            }
            #endregion

            #region Field Handling

            /// <summary>
            /// PayTerm Identifier
            /// </summary>
            public int ID
            {
                get { return (int)this.Row["ID"]; }
                set { this.Row["ID"] = value; }
            }


            /// <summary>
            /// PayTerm Code
            /// </summary>
            public string Code
            {
                get { return (string)this.Row["Code"]; }
                // Null is passed through without upper-casing. Other values are upper-cased with
                // the current culture.
                set { this.Row["Code"] = (value != null) ? value.ToUpper() : value; }
            }


            /// <summary>
            /// External PayTerm Code
            /// </summary>
            public string ExtCode
            {
                get { return (string)this.Row["ExtCode"]; }
                set { this.Row["ExtCode"] = value; }
            }

            /// <summary>
            /// PayTerm Name
            /// </summary>
            public string Name
            {
                get { return (string)this.Row["Name"]; }
                set { this.Row["Name"] = value; }
            }

            /// <summary>
            /// Indicates that the pay term is active or inactive.
            /// </summary>
            public bool Inactive
            {
                get { return (bool)this.Row["Inactive"]; }
                set { this.Row["Inactive"] = value; }
            }

            #endregion

            #region Validation methods

            public override void CheckModify()
            {
                base.CheckModify();
                // Only an empty string is rejected. A code of only spaces passes.
                if (this.Code == string.Empty)
                    throw new MELDADEX.RMSPOP.Common.ValidationException(((MELDADEX.RMSPOP.Common.SessionRMS)bo.BRule.Session).TextRms["MSG_NOT_BLANK", "Code"],
                       "Code");
            }

            #endregion

        }

    }
}
