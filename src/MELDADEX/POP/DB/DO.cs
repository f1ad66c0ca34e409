using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Models;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>Purchase orders: POD_Order, POD_OrderEntry and their serials (DbApp.DO.Order).</summary>
    public class doOrder {

        public void Load(DataSet ds, int id, SqlConnection cn, bool hideMatrixHeader) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        /// <summary>ID of the order with that number, or 0.</summary>
        public int CheckOrderNo(string number, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public DataSet CheckPurchaseID(SqlConnection cn, int purchaseId) {
            throw new NotImplementedException();
        }

        public bool? GetOption_ViewLocalCurrency(SqlConnection cn, int orderId) {
            throw new NotImplementedException();
        }

        public void MemorizeViewLocalCurrency(SqlConnection cn, int orderId, bool viewLocalCurrency) {
            throw new NotImplementedException();
        }

        public Tuple<Guid, Guid, IEnumerable<Guid>, IEnumerable<Guid>> GetOrderSyncGuid(string connectionString, int orderId) {
            throw new NotImplementedException();
        }

        public void CreateInventoryTransferLogEntry(SqlConnection cn, InventoryTransferLog log, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public int GetOtherPOID(int rmsId, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public bool SelectFromHQMessage(int storeId, int rmsId, int type, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public bool SelectFromHQMessage2(int storeId, int type, int status, int rmsId, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void InsertIntoHQMessage(int status, int type, int storeId, int otherStoreId, int rmsId, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        /// <summary>Serials of an order: SerialNumber1..3, serial ID, order entry ID.</summary>
        public IEnumerable<Tuple<string, string, string, int, int>> LoadSerialByOrderID(string connectionString, int orderId) {
            throw new NotImplementedException();
        }

        /// <summary>Serials of an order entry: SerialNumber1..3, serial ID, order entry ID.</summary>
        public IEnumerable<Tuple<string, string, string, int, int>> LoadSerialByID(string connectionString, int orderEntryId) {
            throw new NotImplementedException();
        }

        public void DeleteOrder(SqlConnection cn, int orderId) {
            throw new NotImplementedException();
        }

        public void DeleteOrderEntry(SqlConnection cn, int orderId) {
            throw new NotImplementedException();
        }

        public void UpdateOrder(SqlConnection cn, int orderId, int status) {
            throw new NotImplementedException();
        }

        public void UpdateOrderEntry(SqlConnection cn, int entryId, double qtyReceived) {
            throw new NotImplementedException();
        }

        public void SetInvoicedQty(int orderEntryId, double qty, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void TestInvoiceStatus(int orderId, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void UpdateUnitCost(int orderEntryId, decimal unitCost, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>RMS PurchaseOrder and PurchaseOrderEntry (DbApp.DO.RmsOrder).</summary>
    public class doRmsOrder {

        public void Load(DataSet ds, int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void UpdatePOD_OrderUpdateHistory(SqlConnection cn, int rmsId, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void UpdateItemQtyCommited(SqlTransaction tr, double delta, int itemId) {
            throw new NotImplementedException();
        }

        public int SelectOrderDetails(SqlTransaction tr, int rmsId) {
            throw new NotImplementedException();
        }

        public void UpdatePrigianPoid(SqlTransaction tr, int originId, int rmsId) {
            throw new NotImplementedException();
        }

        public void AddSerial(recInventoryTransfer rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void UpdateLatsuPdated(SqlConnection cn, int orderId, DateTime lastUpdated) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Receipts: POD_Receipt, POD_ReceiptEntry and their serials (DbApp.DO.Receipt).</summary>
    public class doReceipt {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        /// <summary>Highest receipt sequence of an order, or DBNull.</summary>
        public object GetMaxOrderNo(int orderId, SqlConnection cn, SqlTransaction tr = null) {
            throw new NotImplementedException();
        }

        public void SetReceiptStatus(int id, ReceiptStatus status, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void CopyOrderSerial(int serialEntryId, int receiptId, int serialId, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public int InsertReceipt(SqlConnection cn, Hashtable values, int orderNo, string number) {
            throw new NotImplementedException();
        }

        public void InsertReceiptEntry(SqlConnection cn, Hashtable values, int receiptId, double quantity) {
            throw new NotImplementedException();
        }

        /// <summary>False when the row changed since it was read (timestamp).</summary>
        public bool SetInvoicedQty(int id, double qty, object dbTimeStamp, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public bool SetInvoicedCost(int id, decimal cost, decimal unitCost, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void TestReceiptStatus(int id, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Invoices: POD_Invoice, POD_InvoiceEntry, POD_InvoiceTax (DbApp.DO.Invoice).</summary>
    public class doInvoice {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        /// <summary>ID of the invoice with that number, or 0.</summary>
        public int CheckInvoiceNo(string number, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public Guid GetInvoiceSyncGuid(string connectionString, int invoiceId) {
            throw new NotImplementedException();
        }

        public DataSet GetToInvEntries(int invoiceId, SqlConnection cn) {
            throw new NotImplementedException();
        }
    }

    /// <summary>RMS item stock, cost and price, run in the caller's transaction (DbApp.DO.RmsInventory).</summary>
    public class doRmsInventory {

        public recInventoryCost GetItemCost(int itemId, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemCost(int itemId, decimal cost, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemAvgCost(int itemId, decimal cost, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetChildItemCost(int itemId, decimal cost, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemLastCost(int itemId, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemPrice(int itemId, double? newPrice, double price, DateTime lastUpdated, byte[] dbTimeStamp, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemQty(int itemId, double delta, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetItemQty_TO(int itemId, double delta, DateTime lastUpdated, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public bool SetSupplierCost(int itemId, int supplierId, decimal cost, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void SetPurchaseTaxGroupID(SqlTransaction tr, int itemId, int taxGroupId) {
            throw new NotImplementedException();
        }

        /// <summary>Rows changed; 0 when the serial does not exist yet.</summary>
        public int UpdateSerialStatus(recInventoryTransfer rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void AddAddInvTransfer(recInventoryTransfer rec, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// One table keyed by ID, held in a DataTable of the same column names: Load, Update and Delete as the master-data
    /// objects call them. select reads the table as T, with the joined columns named in joined, which are not written.
    /// </summary>
    public class doTable {
        private readonly string table, select;
        private readonly bool identity;
        private readonly string[] joined;

        internal doTable(string table, string select, bool identity, params string[] joined) {
            this.table = table;
            this.select = select ?? "SELECT T.* FROM [" + table + "] T";
            this.identity = identity;
            this.joined = joined;
        }

        public void Load(DataSet ds, int id, SqlConnection cn) {
            Fill(ds.Tables[0], "T.[ID]", id, cn);
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            Update(ds.Tables[0], cn, tr);
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            Delete("ID", id, tr);
        }

        /// <summary>Adds to dt the rows whose column (T.[...]) holds id; all rows when column is null.</summary>
        internal void Fill(DataTable dt, string column, int id, SqlConnection cn, string orderBy = null) {
            SqlCommand cmd = new SqlCommand(select + (column == null ? "" : " WHERE " + column + " = @ID") + (orderBy == null ? "" : " ORDER BY " + orderBy), cn);
            cmd.Parameters.AddWithValue("@ID", id);
            new SqlDataAdapter(cmd).Fill(dt);
        }

        internal void Delete(string column, int id, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("DELETE FROM [" + table + "] WHERE [" + column + "] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the added, changed and deleted rows of dt; LastUpdated takes the server's time. A new identity comes
        /// back into the row's ID, and from there through the DataSet's cascading relations into its child rows.
        /// </summary>
        internal void Update(DataTable dt, SqlConnection cn, SqlTransaction tr) {
            List<string> cols = new List<string>();
            foreach (DataColumn c in dt.Columns)
                if (c.ColumnName != "DBTimeStamp" && Array.IndexOf(joined, c.ColumnName) < 0 && !(identity && c.ColumnName == "ID")) cols.Add(c.ColumnName);
            Func<string, string> value = c => c == "LastUpdated" ? "GETDATE()" : "@" + c;

            SqlDataAdapter da = new SqlDataAdapter();
            da.InsertCommand = Command(string.Format("INSERT INTO [{0}] ([{1}]) VALUES ({2})", table, string.Join("], [", cols), string.Join(", ", cols.ConvertAll(c => value(c))))
                + (identity ? "; SELECT CAST(SCOPE_IDENTITY() AS int) AS [ID]" : ""), cols, cn, tr);
            da.InsertCommand.UpdatedRowSource = identity ? UpdateRowSource.FirstReturnedRecord : UpdateRowSource.None;
            cols.Remove("ID");
            da.UpdateCommand = Command(string.Format("UPDATE [{0}] SET {1} WHERE [ID] = @Original_ID", table, string.Join(", ", cols.ConvertAll(c => "[" + c + "] = " + value(c)))), cols, cn, tr);
            da.DeleteCommand = Command("DELETE FROM [" + table + "] WHERE [ID] = @Original_ID", new List<string>(), cn, tr);
            da.Update(dt);
        }

        private static SqlCommand Command(string sql, List<string> cols, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand(sql, cn, tr);
            foreach (string c in cols)
                if (c != "LastUpdated") cmd.Parameters.Add(new SqlParameter("@" + c, null) { SourceColumn = c });
            if (sql.Contains("@Original_ID")) cmd.Parameters.Add(new SqlParameter("@Original_ID", null) { SourceColumn = "ID", SourceVersion = DataRowVersion.Original });
            cmd.UpdatedRowSource = UpdateRowSource.None;
            return cmd;
        }
    }

    /// <summary>RMS Supplier with the module's purchase row and discounts (DbApp.DO.Supplier).</summary>
    public class doSupplier {

        private readonly doTable supplier = new doTable("Supplier",
            "SELECT T.*, C.[Code] AS [CurrencyCode] FROM [Supplier] T LEFT JOIN [Currency] C ON C.[ID] = T.[CurrencyID]", true, "CurrencyCode");

        private readonly doTable purchase = new doTable("POA_Supplier",
            @"SELECT T.*, P.[Code] AS [PurchaserCode], P.[Name] AS [PurchaserName], V.[Code] AS [ShipViaCode], V.[Name] AS [ShipViaName],
                PT.[Code] AS [PayTermCode], PT.[Name] AS [PayTermName] FROM [POA_Supplier] T LEFT JOIN [POA_Purchaser] P ON P.[ID] = T.[PurchaserID]
                LEFT JOIN [POA_ShipVia] V ON V.[ID] = T.[ShipViaID] LEFT JOIN [POA_PayTerm] PT ON PT.[ID] = T.[PayTermID]",
            false, "PurchaserCode", "PurchaserName", "ShipViaCode", "ShipViaName", "PayTermCode", "PayTermName");

        // EntryType: SupplierDiscountEntryType (1 department, 2 category, 3 item).
        private readonly doTable discount = new doTable("POA_SupplierDiscount",
            @"SELECT T.*, CASE T.[EntryType] WHEN 1 THEN D.[Code] WHEN 2 THEN C.[Code] ELSE I.[ItemLookupCode] END AS [EntryCode],
                CASE T.[EntryType] WHEN 1 THEN D.[Name] WHEN 2 THEN C.[Name] ELSE I.[Description] END AS [EntryName], U.[Code] AS [UOMCode]
                FROM [POA_SupplierDiscount] T LEFT JOIN [Department] D ON T.[EntryType] = 1 AND D.[ID] = T.[EntryID]
                LEFT JOIN [Category] C ON T.[EntryType] = 2 AND C.[ID] = T.[EntryID] LEFT JOIN [Item] I ON T.[EntryType] = 3 AND I.[ID] = T.[EntryID]
                LEFT JOIN [POA_UOM] U ON U.[ID] = T.[UOMID]",
            true, "EntryCode", "EntryName", "UOMCode");

        /// <summary>Tables Supplier and PSupplier; SupplierDiscount too in mode 1 (boSupplierEditMode.Discount).</summary>
        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            supplier.Fill(ds.Tables["Supplier"], "T.[ID]", id, cn);
            purchase.Fill(ds.Tables["PSupplier"], "T.[ID]", id, cn);
            if (mode == 1)
                discount.Fill(ds.Tables["SupplierDiscount"], "T.[SupplierID]", id, cn);
        }

        /// <summary>The supplier first, so that a new ID reaches its purchase and discount rows.</summary>
        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            supplier.Update(ds.Tables["Supplier"], cn, tr);
            purchase.Update(ds.Tables["PSupplier"], cn, tr);
            discount.Update(ds.Tables["SupplierDiscount"], cn, tr);
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            discount.Delete("SupplierID", id, tr);
            purchase.Delete(id, cn, tr);
            supplier.Delete(id, cn, tr);
        }

        /// <summary>The suppliers of the items that have that reorder number: ID, Code, SupplierName, ItemID, ReorderNumber.</summary>
        public DataSet GetSupplierByReorderNum(SqlConnection cn, string reorderNumber) {
            SqlCommand cmd = new SqlCommand(@"SELECT S.[ID], S.[Code], S.[SupplierName], L.[ItemID], L.[ReorderNumber] FROM [SupplierList] L
                INNER JOIN [Supplier] S ON S.[ID] = L.[SupplierID] WHERE L.[ReorderNumber] = @ReorderNumber ORDER BY S.[Code]", cn);
            cmd.Parameters.AddWithValue("@ReorderNumber", reorderNumber);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>Tables[0]: CurrencyID (int), MinOrderValue (decimal): the supplier's minimum order in its own currency.</summary>
        public DataSet GetOrderParam(int supplierId, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(@"SELECT S.[CurrencyID], P.[MinOrderValue] FROM [POA_Supplier] P
                INNER JOIN [Supplier] S ON S.[ID] = P.[ID] WHERE P.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", supplierId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Tables[0]: EntryType, UOMID, MinQuantity, Discount: the supplier's discount rules for the item, its department
        /// or its category that run on that date.
        /// </summary>
        public DataSet GetDiscounts(int supplierId, int itemId, DateTime date, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(@"SELECT D.[EntryType], D.[UOMID], D.[MinQuantity], D.[Discount] FROM [POA_SupplierDiscount] D
                INNER JOIN [Item] I ON I.[ID] = @ItemID
                WHERE D.[SupplierID] = @SupplierID AND (D.[StartingDate] IS NULL OR D.[StartingDate] <= @Date) AND (D.[EndingDate] IS NULL OR D.[EndingDate] >= @Date)
                AND (D.[EntryType] = 1 AND D.[EntryID] = I.[DepartmentID] OR D.[EntryType] = 2 AND D.[EntryID] = I.[CategoryID] OR D.[EntryType] = 3 AND D.[EntryID] = I.[ID])", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            cmd.Parameters.AddWithValue("@Date", date);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }

    /// <summary>POA_Purchaser (DbApp.DO.Purchaser).</summary>
    public class doPurchaser : doTable {
        public doPurchaser() : base("POA_Purchaser", null, true) { }
    }

    /// <summary>POA_PayTerm (DbApp.DO.PayTerm).</summary>
    public class doPayTerm : doTable {
        public doPayTerm() : base("POA_PayTerm", null, true) { }
    }

    /// <summary>POA_ShipVia (DbApp.DO.ShipVia).</summary>
    public class doShipVia : doTable {
        public doShipVia() : base("POA_ShipVia", null, true) { }
    }

    /// <summary>POA_Charge (DbApp.DO.Charge).</summary>
    public class doCharge : doTable {
        public doCharge() : base("POA_Charge", null, true) { }
    }

    /// <summary>POH_ReqBatch (DbApp.DO.Batch).</summary>
    public class doBatch : doTable {
        public doBatch() : base("POH_ReqBatch", null, true) { }
    }

    /// <summary>RMS Item with the module's POA_Item row (DbApp.DO.Item).</summary>
    public class doItem {

        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public recItemStat CalcStat(int itemId, SqlConnection cn) {
            throw new NotImplementedException();
        }

        /// <summary>Tables[0]: MinQuantity, UOMID, UnitCost, CurrencyID.</summary>
        public DataSet GetPrices(int itemId, int supplierId, int currencyId, DateTime date, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public string GetBinLocationFromItemId(string connectionString, int itemId) {
            throw new NotImplementedException();
        }

        public bool IsUnidoseItem(int itemId, SqlTransaction tr, bool unidoseEnabled) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Advanced item update wizard (DbApp.DO.ItemUpdatewzd).</summary>
    public class doItemUpdatewzd {

        public string strdoUpdateItemWzdQuery;

        public int UpdateLayoutField(SqlConnection cn, string xml, int userId) {
            throw new NotImplementedException();
        }

        public int InsertLayoutField(SqlConnection cn, string xml, int userId) {
            throw new NotImplementedException();
        }

        /// <summary>The user's layout XML, "" when none.</summary>
        public string GetLayoutField(SqlConnection cn, int userId) {
            SqlCommand cmd = new SqlCommand("SELECT [Layout] FROM [POP_ItemWzdLayout] WHERE [UserID] = @UserID", cn);
            cmd.Parameters.AddWithValue("@UserID", userId);
            DataTable dt = new DataTable("ItemWzdLayout");
            new SqlDataAdapter(cmd).Fill(dt);
            return dt.Rows.Count > 0 ? dt.Rows[0]["Layout"].ToString() : "";
        }

        public DataSet LoadItem(rrFilterQuery query, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public DataSet UpdateDataset(DataTable dt) {
            throw new NotImplementedException();
        }

        public void UpdateDetails(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public int GetItemIDBaseOnItemLookupCode(SqlConnection cn, string itemLookupCode) {
            throw new NotImplementedException();
        }

        public List<int> GetItemSupplierList(SqlConnection cn, int itemId) {
            throw new NotImplementedException();
        }

        public int GetSupplierID(SqlConnection cn, string supplierCode) {
            throw new NotImplementedException();
        }

        /// <summary>Columns ID, Code, SupplierName.</summary>
        public DataTable GetSupplierBasedOnName(SqlConnection cn, string supplierName) {
            throw new NotImplementedException();
        }

        public void UpdateDetailsForTask110(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask120(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask130(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask140(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask150(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask160(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask170(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask180(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask200(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask210(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1010(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1030(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1040(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1060(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1070(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1080(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1120(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1130(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1150(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1180(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1190(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1200(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1220(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1230(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1240(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask1260(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5000(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5020(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5030(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5040(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5050(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5070(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5080(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
        public void UpdateDetailsForTask5090(DataSet ds, SqlConnection cn, SqlTransaction tr) { throw new NotImplementedException(); }
    }

    /// <summary>BACKUP DATABASE on the server (DbApp.DO.BackupDatabase).</summary>
    public class doBackupDatabase {

        public int BackupDatabase(SqlConnection cn, string database, string filePath) {
            SqlCommand cmd = new SqlCommand("BACKUP DATABASE @Database TO DISK = @Path", cn);
            cmd.Parameters.AddWithValue("@Database", database);
            cmd.Parameters.AddWithValue("@Path", filePath);
            return cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Back-office options, masks, rounding row and unique numbers (DbApp.DO.CommandBBConfig).</summary>
    public class doCommandBBConfig {

        /// <summary>Three non-null strings of the item, for the number mask.</summary>
        public SqlDataReader GetItemInfo(SqlConnection cn, int itemId) {
            SqlCommand cmd = new SqlCommand("SELECT ISNULL([Category].[Code], ''), ISNULL([Department].[Code], ''), [Item].[ItemLookupCode] FROM [Item] " +
                "LEFT JOIN [Category] ON [Category].[ID] = [Item].[CategoryID] LEFT JOIN [Department] ON [Department].[ID] = [Item].[DepartmentID] " +
                "WHERE [Item].[ID] = @ItemID", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            return cmd.ExecuteReader();
        }

        /// <summary>A new number from the identity of POP_UniqueNumber (numeric, as SCOPE_IDENTITY gives it).</summary>
        public object GetUniqueNumberSimple(SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_UniqueNumber] DEFAULT VALUES; SELECT SCOPE_IDENTITY()", cn);
            return cmd.ExecuteScalar();
        }

        public int GetUniqueNumberWithTr(SqlConnection cn) {
            SqlTransaction tr = cn.BeginTransaction();
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_UniqueNumber] DEFAULT VALUES; SELECT SCOPE_IDENTITY()", cn, tr);
            int number = Convert.ToInt32(cmd.ExecuteScalar());
            tr.Commit();
            return number;
        }

        /// <summary>Column Data: the rounding text.</summary>
        public DataTable GetFBConfig(SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("SELECT [Data] FROM [POP_FBConfig] WHERE [Type] = @Type", cn);
            cmd.Parameters.AddWithValue("@Type", 100);
            DataTable dt = new DataTable("FBConfig");
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        /// <summary>Column Options: the options XML.</summary>
        public SqlDataReader SelectConfig(SqlConnection cn) {
            return new SqlCommand("SELECT [Options] FROM [RRBB_Configuration]", cn).ExecuteReader();
        }

        public void UpdateMask(SqlTransaction tr, string mask, string separator, long startNo, string constant1, string constant2, string constant3, int type) {
            SqlCommand cmd = new SqlCommand("UPDATE [POP_Mask] SET [Mask] = @Mask, [Seperator] = @Seperator, [StartNumber] = @StartNumber, " +
                "[Constant1] = @Constant1, [Constant2] = @Constant2, [Constant3] = @Constant3 WHERE [Type] = @Type", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Mask", mask);
            cmd.Parameters.AddWithValue("@Seperator", separator);
            cmd.Parameters.AddWithValue("@StartNumber", startNo);
            cmd.Parameters.AddWithValue("@Constant1", constant1);
            cmd.Parameters.AddWithValue("@Constant2", constant2);
            cmd.Parameters.AddWithValue("@Constant3", constant3);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.ExecuteNonQuery();
        }

        public void InsertMask(SqlTransaction tr, string mask, string separator, long startNo, string constant1, string constant2, string constant3, int type) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_Mask] ([Type], [Mask], [Seperator], [StartNumber], [Constant1], [Constant2], [Constant3]) " +
                "VALUES (@Type, @Mask, @Seperator, @StartNumber, @Constant1, @Constant2, @Constant3)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.Parameters.AddWithValue("@Mask", mask);
            cmd.Parameters.AddWithValue("@Seperator", separator);
            cmd.Parameters.AddWithValue("@StartNumber", startNo);
            cmd.Parameters.AddWithValue("@Constant1", constant1);
            cmd.Parameters.AddWithValue("@Constant2", constant2);
            cmd.Parameters.AddWithValue("@Constant3", constant3);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Rows changed in the rounding row (Type 100).</summary>
        public int UpdateCFBConfig(SqlTransaction tr, string data) {
            SqlCommand cmd = new SqlCommand("UPDATE [POP_FBConfig] SET [Data] = @Data WHERE [Type] = @Type", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Data", data);
            cmd.Parameters.AddWithValue("@Type", 100);
            return cmd.ExecuteNonQuery();
        }

        public void InsertFBConfig(SqlTransaction tr, int type, string data) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_FBConfig] ([Type], [Data]) VALUES (@Type, @Data)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.Parameters.AddWithValue("@Data", data);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>PO-to-invoice options row: POP_FBConfig Type 101 (DbApp.DO.CommandPOToInvoiceConfig).</summary>
    public class doCommandPOToInvoiceConfig {

        private const int ConfigType = 101;

        public int UpdateConfig(SqlConnection cn, string options) {
            SqlCommand cmd = new SqlCommand("UPDATE [POP_FBConfig] SET [Data] = @Data WHERE [Type] = @Type", cn);
            cmd.Parameters.AddWithValue("@Data", options);
            cmd.Parameters.AddWithValue("@Type", ConfigType);
            return cmd.ExecuteNonQuery();
        }

        public void InsertConfig(SqlConnection cn, string options) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_FBConfig] ([Type], [Data]) VALUES (@Type, @Data)", cn);
            cmd.Parameters.AddWithValue("@Type", ConfigType);
            cmd.Parameters.AddWithValue("@Data", options);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Column Options.</summary>
        public SqlDataReader SelectConfig(SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("SELECT [Data] AS [Options] FROM [POP_FBConfig] WHERE [Type] = @Type", cn);
            cmd.Parameters.AddWithValue("@Type", ConfigType);
            return cmd.ExecuteReader();
        }
    }

    /// <summary>Unit-dose options row: RRUD_Configuration, which receipts read too (DbApp.DO.UnidoseConfig).</summary>
    public class doUnidoseConfig {

        public int UpdateConfig(SqlConnection cn, string options) {
            SqlCommand cmd = new SqlCommand("UPDATE [RRUD_Configuration] SET [Options] = @Options", cn);
            cmd.Parameters.AddWithValue("@Options", options);
            return cmd.ExecuteNonQuery();
        }

        public void InsertConfig(SqlConnection cn, string options) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [RRUD_Configuration] ([Options]) VALUES (@Options)", cn);
            cmd.Parameters.AddWithValue("@Options", options);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Column Options.</summary>
        public SqlDataReader SelectConfig(SqlConnection cn) {
            return new SqlCommand("SELECT [Options] FROM [RRUD_Configuration]", cn).ExecuteReader();
        }
    }
}
