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
                SqlCommand cmd = new SqlCommand("SELECT * FROM [POA_Supplier] WHERE [ID] = @ID", cn);
                cmd.Parameters.AddWithValue("@ID", rec.ID);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                rec.TaxExempt = dt.Rows.Count > 0 && (int)dt.Rows[0]["TaxGroupID"] != 0;
                if (dt.Rows.Count > 0) {
                    DataRow row = dt.Rows[0];
                    rec.GroupID = (int)row["GroupID"];
                    rec.PurchaserID = (int)row["PurchaserID"];
                    rec.ShipViaID = (int)row["ShipViaID"];
                    rec.PayTermID = (int)row["PayTermID"];
                    rec.MinOrderValue = (decimal)row["MinOrderValue"];
                    rec.Inactive = (bool)row["Inactive"];
                }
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

            /// <summary>A ship-via by ID (mode 0) or code; ID 0 when there is none.</summary>
            public recShipVia GetShipVia(object key, int mode, bool inactive, SqlConnection cn) {
                DataRow row = Lookup("SELECT [ID], [Code], [Name] FROM [POA_ShipVia]", key, mode, inactive, cn);
                return row == null ? new recShipVia() : new recShipVia { ID = (int)row["ID"], Code = (string)row["Code"], Name = (string)row["Name"] };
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

            /// <summary>
            /// The GL accounts by position: ID, AccountType, SubType, AccountNo, Description. An account's sub-type is the
            /// department it is set up for (0: all). A null connection reads on one of the session's own.
            /// </summary>
            public DataSet GLAccountList(SqlConnection cn) {
                SqlCommand cmd = new SqlCommand("SELECT [ID], [AccountType], [DepartmentID] AS [SubType], [AccountNo], [Description] FROM [POE_Accounting] ORDER BY [AccountType], [DepartmentID]",
                    cn ?? new SqlConnection(owner.session.ConnectionString));
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            /// <summary>The matrix class (ItemClass.ID) an item belongs to, or 0. A null connection opens one of the session.</summary>
            public int MatrixFindClassID(SqlConnection cn, int itemId) {
                const string sql = "SELECT [ItemClassID] FROM [ItemClassComponent] WHERE [ItemID] = @ItemID";
                object id = cn == null
                    ? MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar(owner.session.ConnectionString, CommandType.Text, sql, new SqlParameter("@ItemID", itemId))
                    : MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar(cn, CommandType.Text, sql, new SqlParameter("@ItemID", itemId));
                return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
            }

            /// <summary>The ID of a dimension title of the advanced matrix (POA_MatrixTitle), or 0.</summary>
            public int MatrixFindTitleID(SqlConnection cn, string title) {
                object id = MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar(cn, CommandType.Text, "SELECT [ID] FROM [POA_MatrixTitle] WHERE [Title] = @Title",
                    new SqlParameter("@Title", title ?? string.Empty));
                return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
            }

            /// <summary>"Detail": the details of one dimension (1-3) of a class, in the order its components were added; repeats included.</summary>
            public DataSet MatrixListDetail(SqlConnection cn, int classId, int dimension) {
                SqlCommand cmd = new SqlCommand(string.Format("SELECT [Detail{0}] AS [Detail] FROM [ItemClassComponent] WHERE [ItemClassID] = @ClassID ORDER BY [ID]", dimension), cn);
                cmd.Parameters.AddWithValue("@ClassID", classId);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            /// <summary>
            /// "Detail": the details of one dimension (1-3) of a class in the order of its title's list (POA_MatrixDetail),
            /// those the class uses only, then the class's details the list lacks, in the order the components were added.
            /// </summary>
            public DataSet MatrixListDetail(SqlConnection cn, int classId, int titleId, int dimension) {
                SqlCommand cmd = new SqlCommand(string.Format(@"SELECT [Detail] FROM (
                    SELECT D.[Detail], 0 AS [Part], D.[SortOrder] AS [Seq] FROM [POA_MatrixDetail] D WHERE D.[TitleID] = @TitleID
                        AND EXISTS (SELECT 1 FROM [ItemClassComponent] C WHERE C.[ItemClassID] = @ClassID AND C.[Detail{0}] = D.[Detail])
                    UNION ALL
                    SELECT C.[Detail{0}], 1, C.[ID] FROM [ItemClassComponent] C WHERE C.[ItemClassID] = @ClassID) X
                    ORDER BY [Part], [Seq]", dimension), cn);
                cmd.Parameters.AddWithValue("@ClassID", classId);
                cmd.Parameters.AddWithValue("@TitleID", titleId);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            /// <summary>The items of a class: ItemID, Detail1..3, ItemLookupCode, Description, Cost, Price, Quantity (in stock).</summary>
            public DataSet MatrixListItem(SqlConnection cn, int classId) {
                SqlCommand cmd = new SqlCommand(@"SELECT C.[ItemID], C.[Detail1], C.[Detail2], C.[Detail3], I.[ItemLookupCode], I.[Description], I.[Cost], I.[Price], I.[Quantity]
                    FROM [ItemClassComponent] C INNER JOIN [Item] I ON I.[ID] = C.[ItemID] WHERE C.[ItemClassID] = @ClassID ORDER BY C.[ID]", cn);
                cmd.Parameters.AddWithValue("@ClassID", classId);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            /// <summary>The matrix classes whose items are on the order's item lines (EntryType 1, LineType 0).</summary>
            public int[] MatrixListOrderClass(int orderId) {
                DataSet ds = MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(owner.session.ConnectionString, CommandType.Text,
                    @"SELECT DISTINCT C.[ItemClassID] FROM [POD_OrderEntry] E INNER JOIN [ItemClassComponent] C ON C.[ItemID] = E.[EntryID]
                    WHERE E.[OrderID] = @OrderID AND E.[LineType] = 0 AND E.[EntryType] = 1 ORDER BY C.[ItemClassID]", new SqlParameter("@OrderID", orderId));
                int[] classes = new int[ds.Tables[0].Rows.Count];
                for (int i = 0; i < classes.Length; i++)
                    classes[i] = (int)ds.Tables[0].Rows[i][0];
                return classes;
            }

            /// <summary>
            /// ID, PONumber: the RMS orders that no module order is linked to yet (POD_Order.RmsID), fully received ones
            /// (status RecvPOStatus.Complete: no line short of its ordered quantity) or open ones (RecvPOStatus.Open).
            /// </summary>
            public DataSet RmsOrderImportList(SqlConnection cn, int status) {
                return RmsOrderList(cn, @"SELECT PO.[ID], PO.[PONumber] FROM [PurchaseOrder] PO
                    WHERE NOT EXISTS (SELECT 1 FROM [POD_Order] O WHERE O.[RmsID] = PO.[ID])
                    AND (CASE WHEN EXISTS (SELECT 1 FROM [PurchaseOrderEntry] E WHERE E.[PurchaseOrderID] = PO.[ID] AND E.[QuantityReceivedToDate] < E.[QuantityOrdered])
                        THEN 0 ELSE 1 END) = @Status
                    ORDER BY PO.[ID]", new SqlParameter("@Status", status));
            }

            /// <summary>ID, PONumber: the RMS orders of those POType values that no module order is linked to yet.</summary>
            public DataSet RmsOrderImportListForPOTypes(SqlConnection cn, int[] poTypes) {
                List<string> names = new List<string>();
                List<SqlParameter> values = new List<SqlParameter>();
                for (int i = 0; i < poTypes.Length; i++) {
                    names.Add("@POType" + i);
                    values.Add(new SqlParameter("@POType" + i, poTypes[i]));
                }
                return RmsOrderList(cn, string.Format(@"SELECT PO.[ID], PO.[PONumber] FROM [PurchaseOrder] PO
                    WHERE PO.[POType] IN ({0}) AND NOT EXISTS (SELECT 1 FROM [POD_Order] O WHERE O.[RmsID] = PO.[ID])
                    ORDER BY PO.[ID]", names.Count == 0 ? "NULL" : string.Join(", ", names)), values.ToArray());
            }

            /// <summary>ID, PONumber, RMSID: the module orders with a line whose received quantity differs from its RMS line's.</summary>
            public DataSet RmsOrderUpdateList(SqlConnection cn) {
                return RmsOrderList(cn, @"SELECT O.[ID], O.[Number] AS [PONumber], O.[RmsID] AS [RMSID] FROM [POD_Order] O
                    WHERE O.[RmsID] <> 0 AND EXISTS (SELECT 1 FROM [POD_OrderEntry] E INNER JOIN [PurchaseOrderEntry] PE ON PE.[ID] = E.[RmsID]
                        WHERE E.[OrderID] = O.[ID] AND E.[QtyReceived] <> PE.[QuantityReceivedToDate])
                    ORDER BY O.[ID]");
            }

            /// <summary>ID, Number: the module orders whose RMS order no longer exists.</summary>
            public DataSet RmsOrderDeleteList(SqlConnection cn) {
                return RmsOrderList(cn, @"SELECT O.[ID], O.[Number] FROM [POD_Order] O
                    WHERE O.[RmsID] <> 0 AND NOT EXISTS (SELECT 1 FROM [PurchaseOrder] PO WHERE PO.[ID] = O.[RmsID])
                    ORDER BY O.[ID]");
            }

            /// <summary>
            /// ID (the RMS order), OrderID (the module order), PONumber: the linked orders that changed in RMS (the order or
            /// one of its lines) since the module last took them over (POD_OrderUpdateHistory).
            /// </summary>
            public DataSet GetOrdersForUpdate(SqlConnection cn) {
                return RmsOrderList(cn, @"SELECT PO.[ID], O.[ID] AS [OrderID], PO.[PONumber] FROM [PurchaseOrder] PO
                    INNER JOIN [POD_Order] O ON O.[RmsID] = PO.[ID] INNER JOIN [POD_OrderUpdateHistory] H ON H.[RmsID] = PO.[ID]
                    WHERE PO.[LastUpdated] > H.[LastUpdated]
                    OR EXISTS (SELECT 1 FROM [PurchaseOrderEntry] E WHERE E.[PurchaseOrderID] = PO.[ID] AND E.[LastUpdated] > H.[LastUpdated])
                    ORDER BY PO.[ID]");
            }

            /// <summary>Deletes the module order's lines whose RMS line (RmsID) no longer exists.</summary>
            public void DeleteUnLinkedEntries(SqlConnection cn, int orderId) {
                RmsOrderExec(cn, @"DELETE FROM [POD_OrderEntry] WHERE [OrderID] = @OrderID AND [RmsID] <> 0
                    AND NOT EXISTS (SELECT 1 FROM [PurchaseOrderEntry] PE WHERE PE.[ID] = [POD_OrderEntry].[RmsID])", new SqlParameter("@OrderID", orderId));
            }

            /// <summary>Brings the RMS order's LastUpdated up to that of its latest changed line.</summary>
            public void MarkOrderLastUpdated(SqlConnection cn, int rmsId) {
                RmsOrderExec(cn, @"UPDATE [PurchaseOrder] SET [LastUpdated] = (SELECT MAX(E.[LastUpdated]) FROM [PurchaseOrderEntry] E WHERE E.[PurchaseOrderID] = @ID)
                    WHERE [ID] = @ID AND EXISTS (SELECT 1 FROM [PurchaseOrderEntry] E WHERE E.[PurchaseOrderID] = @ID AND E.[LastUpdated] > [PurchaseOrder].[LastUpdated])",
                    new SqlParameter("@ID", rmsId));
            }

            /// <summary>Gives every linked order without an update history row one at its RMS order's LastUpdated, so the next run syncs later changes.</summary>
            public void PrepareUpdateOrderHistory(SqlConnection cn) {
                RmsOrderExec(cn, @"INSERT INTO [POD_OrderUpdateHistory] ([RmsID], [LastUpdated])
                    SELECT PO.[ID], PO.[LastUpdated] FROM [PurchaseOrder] PO INNER JOIN [POD_Order] O ON O.[RmsID] = PO.[ID]
                    WHERE NOT EXISTS (SELECT 1 FROM [POD_OrderUpdateHistory] H WHERE H.[RmsID] = PO.[ID])");
            }

            /// <summary>The sync jobs hand over BRule.CN, which may be null or closed: then the session's connection string serves.</summary>
            private DataSet RmsOrderList(SqlConnection cn, string sql, params SqlParameter[] parameters) {
                if (cn == null)
                    return MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(owner.session.ConnectionString, CommandType.Text, sql, parameters);
                SqlCommand cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddRange(parameters);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }

            private void RmsOrderExec(SqlConnection cn, string sql, params SqlParameter[] parameters) {
                bool own = cn == null || cn.State != ConnectionState.Open;
                SqlConnection connection = own ? new SqlConnection(owner.session.ConnectionString) : cn;
                try {
                    if (own)
                        connection.Open();
                    SqlCommand cmd = new SqlCommand(sql, connection);
                    cmd.Parameters.AddRange(parameters);
                    cmd.ExecuteNonQuery();
                }
                finally {
                    if (own)
                        connection.Dispose();
                }
            }
        }

        #endregion
    }
}
