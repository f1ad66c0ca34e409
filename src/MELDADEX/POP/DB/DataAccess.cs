using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.DB {
    /// <summary>Data access of the module's own tables (BRule.DbApp).</summary>
    public class DataAccess {

        private SessionApp session;
        private int appNo;
        private DbConfig config;
        private DbRecord record;
        private DbObjects dataObjects;
        private DbGateway gateway;

        public DataAccess(SessionApp session, int appNo) {
            this.session = session;
            this.appNo = appNo;
            this.config = new DbConfig(this);
            this.record = new DbRecord(this);
            this.dataObjects = new DbObjects(this);
            this.gateway = new DbGateway(this);
        }

        public DbConfig Config {
            get { return this.config; }
        }

        public DbRecord Record {
            get { return this.record; }
        }

        public DbObjects DO {
            get { return this.dataObjects; }
        }

        public DbGateway GW {
            get { return this.gateway; }
        }

        #region "class Const"

        public class Const {
            public const int DB_VERSION = 1;
        }

        #endregion

        #region "class DbConfig"

        /// <summary>The module's configuration row.</summary>
        public class DbConfig {
            private DataAccess owner;

            internal DbConfig(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>Reads the module's configuration, handed to Session.Config.Copy.</summary>
            public object ReadConfig() {
                DataSet ds = MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(owner.session.ConnectionString, CommandType.Text, "SELECT * FROM [POP_Config]");
                return ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            }
        }

        #endregion

        #region "class DbRecord"

        /// <summary>Single-record lookups.</summary>
        public class DbRecord {
            private DataAccess owner;

            internal DbRecord(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>Adds the module's purchase fields (POA_Item) to an RMS item; an item without a row keeps the defaults.</summary>
            public void FillItemPurch(recItemPO rec, SqlConnection cn) {
                SqlCommand cmd = new SqlCommand("SELECT * FROM [POA_Item] WHERE [ID] = @ID", cn);
                cmd.Parameters.AddWithValue("@ID", rec.ID);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    rec.UnitOfMeasure = (int)row["UnitOfMeasure"];
                    rec.PurchaseUOM = (int)row["PurchaseUOM"];
                    for (int i = 0; i < 3; i++) {
                        rec.PurchUOMID[i] = (int)row["PurchUOMID" + (i + 1)];
                        rec.PurchUOMQty[i] = (double)row["PurchQtyUOM" + (i + 1)];
                    }
                }
            }

            /// <summary>Adds the module's purchase fields (POA_Supplier) to an RMS supplier: a tax group marks it tax exempt.</summary>
            public void FillSupplierPurch(recSupplierPO rec, SqlConnection cn) {
                SqlCommand cmd = new SqlCommand("SELECT [TaxGroupID] FROM [POA_Supplier] WHERE [ID] = @ID", cn);
                cmd.Parameters.AddWithValue("@ID", rec.ID);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                rec.TaxExempt = dt.Rows.Count > 0 && (int)dt.Rows[0]["TaxGroupID"] != 0;
            }

            /// <summary>A charge by ID (mode 0) or code; ID 0 when there is none (or it is inactive and inactive is false).</summary>
            public recCharge GetCharge(object key, int mode, bool inactive, SqlConnection cn) {
                DataRow row = Lookup("SELECT [ID], [Code], [Description] AS [Name], [TaxGroupID] FROM [POA_Charge]", key, mode, inactive, cn);
                return row == null ? new recCharge() : new recCharge { ID = (int)row["ID"], Code = (string)row["Code"], Name = (string)row["Name"], TaxID = (int)row["TaxGroupID"] };
            }

            /// <summary>A pay term by ID (mode 0) or code; ID 0 when there is none.</summary>
            public recPayTerm GetPayTerm(object key, int mode, bool inactive = false, SqlConnection cn = null) {
                DataRow row = Lookup("SELECT [ID], [Code], [Name] FROM [POA_PayTerm]", key, mode, inactive, cn);
                return row == null ? new recPayTerm() : new recPayTerm { ID = (int)row["ID"], Code = (string)row["Code"], Name = (string)row["Name"] };
            }

            /// <summary>A purchaser by ID (mode 0) or code; ID 0 when there is none.</summary>
            public recPurchaser GetPurchaser(object key, int mode, bool inactive = false, SqlConnection cn = null) {
                DataRow row = Lookup("SELECT [ID], [Code], [Name] FROM [POA_Purchaser]", key, mode, inactive, cn);
                return row == null ? new recPurchaser() : new recPurchaser { ID = (int)row["ID"], Code = (string)row["Code"], Name = (string)row["Name"] };
            }

            /// <summary>The first row of a master table by ID (mode 0) or Code; a null connection opens one of the session.</summary>
            private DataRow Lookup(string select, object key, int mode, bool inactive, SqlConnection cn) {
                string sql = select + (mode == 0 ? " WHERE [ID] = @Key" : " WHERE [Code] = @Key") + (inactive ? "" : " AND [Inactive] = 0");
                DataSet ds = cn == null
                    ? MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(owner.session.ConnectionString, CommandType.Text, sql, new SqlParameter("@Key", key))
                    : ExecuteDataset(cn, sql, new SqlParameter("@Key", key));
                return ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            }

            private static DataSet ExecuteDataset(SqlConnection cn, string sql, SqlParameter parameter) {
                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.Add(parameter);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            public recShipVia GetShipVia(object key, int mode, bool inactive, SqlConnection cn) {
                throw new NotImplementedException();
            }

            /// <summary>The item's SupplierList row for that supplier, with the supplier's currency; ID 0 when there is none.</summary>
            public recSupplierItemPO GetSupplierItem(int itemId, int supplierId, SqlConnection cn) {
                SqlCommand cmd = new SqlCommand(@"SELECT SL.*, S.[CurrencyID] FROM [SupplierList] SL
                    INNER JOIN [Supplier] S ON S.[ID] = SL.[SupplierID] WHERE SL.[ItemID] = @ItemID AND SL.[SupplierID] = @SupplierID", cn);
                cmd.Parameters.AddWithValue("@ItemID", itemId);
                cmd.Parameters.AddWithValue("@SupplierID", supplierId);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);

                recSupplierItemPO rec = new recSupplierItemPO();
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    rec.ID = (int)row["ID"];
                    rec.ItemID = (int)row["ItemID"];
                    rec.SupplierID = (int)row["SupplierID"];
                    rec.Cost = (decimal)row["Cost"];
                    rec.TaxRate = (double)row["TaxRate"];
                    rec.ReorderNumber = (string)row["ReorderNumber"];
                    rec.MasterPackQuantity = (int)row["MasterPackQuantity"];
                    rec.MinimumOrder = (double)row["MinimumOrder"];
                    rec.CurrencyID = (int)row["CurrencyID"];
                }
                return rec;
            }
        }

        #endregion

        #region "class DbObjects"

        /// <summary>The data objects that load and save the module's DataSets.</summary>
        public class DbObjects {
            private DataAccess owner;

            internal DbObjects(DataAccess owner) {
                this.owner = owner;
                this.Order = new doOrder();
                this.RmsOrder = new doRmsOrder();
                this.Receipt = new doReceipt();
                this.Invoice = new doInvoice();
                this.RmsInventory = new doRmsInventory();
                this.Supplier = new doSupplier();
                this.Purchaser = new doPurchaser();
                this.PayTerm = new doPayTerm();
                this.ShipVia = new doShipVia();
                this.Charge = new doCharge();
                this.Batch = new doBatch();
                this.Item = new doItem();
                this.ItemUpdatewzd = new doItemUpdatewzd();
                this.BackupDatabase = new doBackupDatabase();
                this.CommandBBConfig = new doCommandBBConfig();
                this.CommandPOToInvoiceConfig = new doCommandPOToInvoiceConfig();
                this.UnidoseConfig = new doUnidoseConfig();
            }

            public doOrder Order { get; private set; }
            public doRmsOrder RmsOrder { get; private set; }
            public doReceipt Receipt { get; private set; }
            public doInvoice Invoice { get; private set; }
            public doRmsInventory RmsInventory { get; private set; }
            public doSupplier Supplier { get; private set; }
            public doPurchaser Purchaser { get; private set; }
            public doPayTerm PayTerm { get; private set; }
            public doShipVia ShipVia { get; private set; }
            public doCharge Charge { get; private set; }
            public doBatch Batch { get; private set; }
            public doItem Item { get; private set; }
            public doItemUpdatewzd ItemUpdatewzd { get; private set; }
            public doBackupDatabase BackupDatabase { get; private set; }
            public doCommandBBConfig CommandBBConfig { get; private set; }
            public doCommandPOToInvoiceConfig CommandPOToInvoiceConfig { get; private set; }
            public doUnidoseConfig UnidoseConfig { get; private set; }
        }

        #endregion

        #region "class DbGateway"

        /// <summary>Lists read for jobs, matrices and the GL setup.</summary>
        public class DbGateway {
            private DataAccess owner;

            internal DbGateway(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>The GL account setup: ID, AccountType (NominalAccountType), DepartmentID, AccountNo, Description.
            /// A null connection opens one of the session.</summary>
            public DataSet GLAccountList(SqlConnection cn) {
                const string sql = "SELECT [ID], [AccountType], [DepartmentID], [AccountNo], [Description] FROM [POE_Accounting] ORDER BY [AccountType], [ID]";
                if (cn == null)
                    return MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(owner.session.ConnectionString, CommandType.Text, sql);
                DataSet ds = new DataSet();
                new SqlDataAdapter(new SqlCommand(sql, cn)).Fill(ds);
                return ds;
            }

            public int MatrixFindClassID(SqlConnection cn, int itemId) {
                throw new NotImplementedException();
            }

            public int MatrixFindTitleID(SqlConnection cn, string title) {
                throw new NotImplementedException();
            }

            public DataSet MatrixListDetail(SqlConnection cn, int classId, int dimension) {
                throw new NotImplementedException();
            }

            public DataSet MatrixListDetail(SqlConnection cn, int classId, int titleId, int dimension) {
                throw new NotImplementedException();
            }

            public DataSet MatrixListItem(SqlConnection cn, int classId) {
                throw new NotImplementedException();
            }

            public int[] MatrixListOrderClass(int orderId) {
                throw new NotImplementedException();
            }

            public DataSet RmsOrderImportList(SqlConnection cn, int status) {
                throw new NotImplementedException();
            }

            public DataSet RmsOrderImportListForPOTypes(SqlConnection cn, int[] poTypes) {
                throw new NotImplementedException();
            }

            public DataSet RmsOrderUpdateList(SqlConnection cn) {
                throw new NotImplementedException();
            }

            public DataSet RmsOrderDeleteList(SqlConnection cn) {
                throw new NotImplementedException();
            }

            public DataSet GetOrdersForUpdate(SqlConnection cn) {
                throw new NotImplementedException();
            }

            public void DeleteUnLinkedEntries(SqlConnection cn, int rmsId) {
                throw new NotImplementedException();
            }

            public void MarkOrderLastUpdated(SqlConnection cn, int orderId) {
                throw new NotImplementedException();
            }

            public void PrepareUpdateOrderHistory(SqlConnection cn) {
                throw new NotImplementedException();
            }
        }

        #endregion
    }
}
