/*
 * Holds one offline inventory adjustment for a store item and can fill part of it from the
 * database. The BusinessRule given to the constructor is shared by Load and Validation: its
 * session supplies the connection string and the store settings. Load fetches a record by ID and
 * copies the first row into the object. Validation checks the in-memory values and reports failure
 * only by throwing.
 */
namespace MELDADEX.POP.BO
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.APP.Resources;
    using MELDADEX.RMSPOP.Common;
    using MELDADEX.RMSPOP.DB;

    public class borOfflineInventory : IOfflineInventory
    {
        int _ID;
        int _StoreID;
        int _ItemID;
        int _DetailID;
        int _CashierID;
        int _ReasonCodeID;
        double _Quantity;
        decimal _Cost;
        string _Comment;
        int _PurchaseOrderID;
        int _Type;
        DateTime _Date;

        public string ItemLookupCode;
        public string Description;
        public string ReasonCode;
        public double FinalItemQuantity;
        /// <summary>
        /// Starts empty with four columns: an int ID and three serial number strings. Nothing in
        /// this class adds rows, so callers fill it.
        /// </summary>
        public DataTable _SerialStatus;
        public string _DisplaySerial;

        /// <summary>
        /// Its Session is cast to SessionRMS for the connection string and the store's reason code
        /// rule, so that cast must succeed. Its DbRms provides the offline inventory query.
        /// </summary>
        BusinessRule _br;

        public borOfflineInventory(BusinessRule br)
        {
            _br = br;

            _SerialStatus = new DataTable();
            _SerialStatus.Columns.Add("ID", typeof(int));
            _SerialStatus.Columns.Add("SerialNumber", typeof(string));
            _SerialStatus.Columns.Add("SerialNumber2", typeof(string));
            _SerialStatus.Columns.Add("SerialNumber3", typeof(string));
        }

        public int ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }

        public int Type
        {
            get { return this._Type; }
            set { this._Type = value; }
        }
        public int StoreID
        {
            get { return this._StoreID; }
            set { this._StoreID = value; }
        }
        public int ItemID
        {
            get { return this._ItemID; }
            set { this._ItemID = value; }
        }
        public int DetailID
        {
            get { return this._DetailID; }
            set { this._DetailID = value; }
        }
        public int CashierID
        {
            get { return this._CashierID; }
            set { this._CashierID = value; }
        }
        public int ReasonCodeID
        {
            get { return this._ReasonCodeID; }
            set { this._ReasonCodeID = value; }
        }
        public double Quantity
        {
            get { return this._Quantity; }
            set { this._Quantity = value; }
        }
        public decimal Cost
        {
            get { return this._Cost; }
            set { this._Cost = value; }
        }
        public string Comment
        {
            get { return this._Comment; }
            set { this._Comment = value; }
        }
        public int PurchaseOrderID
        {
            get { return this._PurchaseOrderID; }
            set { this._PurchaseOrderID = value; }
        }
        public DateTime Date
        {
            get { return this._Date; }
            set { this._Date = value; }
        }
        public string SyncGuid { get; set; }

        public void Load(int ID)
        {
            // The query is given this open connection and returns a disconnected DataSet, so
            // closing the connection right after the fetch still leaves the rows readable.
            using (SqlConnection cn = new SqlConnection(
                ((SessionRMS)_br.Session).ConnectionString))
            {
                cn.Open();

                try
                {
                    DataSet dsInventory = _br.DbRms.DO.CommandOfflineInv.
                        SelectOfflineInv(cn, ID);

                    cn.Close();

                    // Only the first row of the first table is used. If no row matches, the object
                    // keeps its current values and no error is raised.
                    if (dsInventory.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = dsInventory.Tables[0].Rows[0];
                        Assign(row);
                    }
                }
                catch (Exception)
                {
                    throw;
                   
                }
            }
        }

        /// <summary>
        /// Copies six columns and leaves StoreID, ItemID, Cost and the other properties as they
        /// were. Convert.ToString turns a DBNull column into an empty string, while a DBNull ID or
        /// Quantity makes Convert throw.
        /// </summary>
        private void Assign(DataRow row)
        {
            this.ID = Convert.ToInt32(row["ID"]);
            this.ItemLookupCode = Convert.ToString(row["ItemLookupCode"]);
            this.Description = Convert.ToString(row["Description"]);
            this.ReasonCode = Convert.ToString(row["ReasonCode"]);
            this.Comment = Convert.ToString(row["Comment"]);
            this.Quantity = Convert.ToDouble(row["Quantity"]);
        }

        /// <summary>
        /// Returns true or throws ValidationException, so it never returns false. A Quantity of 0
        /// or -2 fails and 0.5 passes. The reason code check applies only when the store setting
        /// requires one, and a ReasonCodeID of 0 counts as missing.
        /// </summary>
        public bool Validation()
        {
            if (Quantity <= 0)
                throw new ValidationException(AppResource.OFFLINEINV_BLANK_QUANTITY);
            if (((SessionRMS)this._br.Session).Store
                .ReasonCode_ReasonCodeRequiredOnManualInventoryAdjustments
                && ReasonCodeID == 0)
                throw new ValidationException(
                    AppResource.OFFINV_REASON_CODE);

            return true;
        }
    }
}
