/*
 * Data-access classes of the purchase module that run SQL Server commands for orders, RMS purchase
 * orders, receipts, invoices, items, suppliers, stock and configuration rows. The connection, and
 * in most cases the transaction, belong to the caller. Document rows travel in DataSets whose
 * tables the Load methods fill by name; the Update methods hand those tables to doTable header
 * first, then lines, then serials or taxes. Posting steps (invoiced quantities, item cost and
 * stock, serials, transfer logs) are single commands that the business layer strings together
 * inside one transaction. The item update wizard turns the filled "New" columns of its grid into
 * UPDATE statements on Item and SupplierList. Only GetUniqueNumberWithTr commits anything itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Models;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>Purchase orders: POD_Order, POD_OrderEntry and their serials (DbApp.DO.Order).</summary>
    public class doOrder {

        /// <summary>
        /// Columns of POD_Order handed to doTable for writing. The columns that Load joins in, such
        /// as SupplierCode or PurchaserName, are not among them. The bool is true here and on the
        /// entry and serial tables.
        /// </summary>
        private static readonly doTable orderTable = new doTable("POD_Order", true,
            "StoreID", "LinkID", "RmsID", "LastUpdated", "DocType", "DocSource", "DocOption", "Number", "Status", "DelStatus", "InvStatus",
            "AllocationID", "POType", "SupplierID", "SupplierTaxID", "DateCreated", "OrderDate", "RequiredDate", "DatePlaced", "LocationType",
            "LocationID", "Reference", "AddrTo", "ShipToID", "ShipTo", "PurchaserID", "Requisitioner", "ShipViaID", "FOBPoint", "Freight",
            "PayTermID", "CurrencyID", "ExchangeRate", "InvDiscMode", "InvDiscValue", "Comment", "ExternalDocNo", "SupplierDocNo",
            "SupplierDelNo", "SupplierDelDate", "SupplierInvNo", "SupplierInvDate", "SupplierInvAmt", "PostingComment", "TotalAmount",
            "TotalTax", "OtherStoreID");

        /// <summary>
        /// LineType, EntryType and EntryID decide what a line is. Load joins EntryID to Item,
        /// POA_Charge or ItemClass depending on EntryType, and TestInvoiceStatus looks only at
        /// LineType 0 lines.
        /// </summary>
        private static readonly doTable entryTable = new doTable("POD_OrderEntry", true,
            "OrderID", "LineType", "StoreID", "LinkID", "RmsID", "LastUpdated", "LineNumber", "DepartmentID", "CategoryID", "EntryType",
            "EntryID", "ItemType", "OrderNumber", "Description", "UOMID", "Quantity", "QtyReceived", "QtyToReceive", "QtyInvoiced",
            "QtyToInvoice", "QtyPerUOM", "MPQ", "UnitCost", "UnitAmount", "LineDiscRate", "BIDPrice", "UnitCostRMS", "ExtendedCost",
            "ItemTaxID", "TaxRate", "LinkedEntryID", "ParentEntryID", "InventoryOfflineID", "Comment", "NewPrice");

        /// <summary>
        /// Serial rows point at POD_OrderEntry through EntryID, not at the order. Load, Delete and
        /// DeleteOrderEntry therefore reach them through a join or subquery on the entry table.
        /// </summary>
        private static readonly doTable serialTable = new doTable("POD_OrderSerial", true,
            "EntryID", "SerialID", "StoreID", "SerialNumber1", "SerialNumber2", "SerialNumber3", "InventoryOfflineID", "DateCreated");

        /// <summary>Fills Order (with the names of its supplier, purchaser, ship-via, pay term, currency and customer),
        /// OrderEntry (with item, department, category, unit and tax codes and the item's stock figures; matrix header
        /// lines left out when hideMatrixHeader) and SerialEntry.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn, bool hideMatrixHeader) {
            // Every lookup is a LEFT JOIN, so an order whose supplier, purchaser, ship-via, pay
            // term, currency or customer is 0 or missing still returns its row, with NULL in those
            // code and name columns. LocationCode comes from Customer.AccountNumber whatever the
            // order's LocationType is.
            SqlCommand cmd = new SqlCommand(@"SELECT O.*, S.[Code] AS [SupplierCode], S.[SupplierName], P.[Code] AS [PurchaserCode],
                P.[Name] AS [PurchaserName], V.[Code] AS [ShipViaCode], V.[Name] AS [ShipViaName], T.[Code] AS [PayTermCode],
                T.[Name] AS [PayTermName], C.[Code] AS [CurrencyCode], CU.[AccountNumber] AS [LocationCode]
                FROM [POD_Order] O LEFT JOIN [Supplier] S ON S.[ID] = O.[SupplierID] LEFT JOIN [POA_Purchaser] P ON P.[ID] = O.[PurchaserID]
                LEFT JOIN [POA_ShipVia] V ON V.[ID] = O.[ShipViaID] LEFT JOIN [POA_PayTerm] T ON T.[ID] = O.[PayTermID]
                LEFT JOIN [Currency] C ON C.[ID] = O.[CurrencyID] LEFT JOIN [Customer] CU ON CU.[ID] = O.[LocationID]
                WHERE O.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["Order"], cmd);

            // EntryCode comes from one of three tables, chosen by EntryType: a charge line reads
            // POA_Charge.Code, a matrix header reads ItemClass.ItemLookupCode, and any other line
            // reads the Item's lookup code. Each join repeats the EntryType test, so an EntryID is
            // never matched against the wrong table. For lines that are not items, the stock
            // figures fall back to 0 through ISNULL.
            cmd = new SqlCommand(@"SELECT E.*, D.[Code] AS [DepartmentCode], D.[Name] AS [DepartmentName], CA.[Code] AS [CategoryCode],
                CA.[Name] AS [CategoryName], CASE E.[EntryType] WHEN @Charge THEN CH.[Code] WHEN @Matrix THEN IC.[ItemLookupCode] ELSE I.[ItemLookupCode] END AS [EntryCode],
                U.[Code] AS [UOMCode], X.[Code] AS [ItemTaxCode], ISNULL(I.[RestockLevel], 0) AS [ItemRestockLevel], ISNULL(I.[ReorderPoint], 0) AS [ItemReorderPoint],
                ISNULL(I.[Quantity], 0) AS [ItemQtyOnHand], ISNULL(I.[QuantityCommitted], 0) AS [ItemQtyCommitted], I.[ExtendedDescription], I.[SubDescription1],
                I.[SubDescription2], I.[SubDescription3], I.[Price], I.[Inactive]
                FROM [POD_OrderEntry] E LEFT JOIN [Item] I ON I.[ID] = E.[EntryID] AND E.[EntryType] NOT IN (@Charge, @Matrix)
                LEFT JOIN [POA_Charge] CH ON CH.[ID] = E.[EntryID] AND E.[EntryType] = @Charge
                LEFT JOIN [ItemClass] IC ON IC.[ID] = E.[EntryID] AND E.[EntryType] = @Matrix
                LEFT JOIN [Department] D ON D.[ID] = E.[DepartmentID] LEFT JOIN [Category] CA ON CA.[ID] = E.[CategoryID]
                LEFT JOIN [POA_UOM] U ON U.[ID] = E.[UOMID] LEFT JOIN [ItemTax] X ON X.[ID] = E.[ItemTaxID]
                WHERE E.[OrderID] = @ID AND (@HideMatrixHeader = 0 OR E.[EntryType] <> @Matrix)", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            // The enum values go in as parameters rather than literals, so the CASE, the join
            // tests and the filter all follow OrderEntryType.
            cmd.Parameters.AddWithValue("@Charge", (int)OrderEntryType.Charge);
            cmd.Parameters.AddWithValue("@Matrix", (int)OrderEntryType.Matrix);
            // With true, matrix header lines are dropped. With false, the first half of the OR
            // holds for every line, so all of them load.
            cmd.Parameters.AddWithValue("@HideMatrixHeader", hideMatrixHeader);
            doTable.Fill(ds.Tables["OrderEntry"], cmd);

            // Serials are found through their entry's OrderID, so only serials of this order's
            // lines are read.
            cmd = new SqlCommand(@"SELECT S.* FROM [POD_OrderSerial] S INNER JOIN [POD_OrderEntry] E ON E.[ID] = S.[EntryID]
                WHERE E.[OrderID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["SerialEntry"], cmd);
        }

        /// <summary>Inserts, updates and deletes the order, entry and serial rows; new rows take their identities.</summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            // The order of the tuples puts the header before its lines and the lines before their
            // serials.
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Order", orderTable), Tuple.Create("OrderEntry", entryTable),
                Tuple.Create("SerialEntry", serialTable));
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            // The three deletes run as one batch in the caller's transaction, children first: the
            // serials of the order's lines, then the lines, then the header. No row is left
            // pointing at a parent that is already gone.
            SqlCommand cmd = new SqlCommand(@"DELETE FROM [POD_OrderSerial] WHERE [EntryID] IN (SELECT [ID] FROM [POD_OrderEntry] WHERE [OrderID] = @ID);
                DELETE FROM [POD_OrderEntry] WHERE [OrderID] = @ID; DELETE FROM [POD_Order] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>ID of the order with that number, or 0.</summary>
        public int CheckOrderNo(string number, SqlConnection cn, SqlTransaction tr) {
            // ExecuteScalar gives null when no order has the number, and Convert.ToInt32(null)
            // gives 0. If two orders share a number, the first row the server returns wins.
            SqlCommand cmd = new SqlCommand("SELECT [ID] FROM [POD_Order] WHERE [Number] = @Number", cn, tr);
            cmd.Parameters.AddWithValue("@Number", number);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>Tables[0]: the offline stock rows (InventoryOffline) that refer to the RMS purchase order.</summary>
        public DataSet CheckPurchaseID(SqlConnection cn, int purchaseId) {
            // Only the IDs are selected. An empty Tables[0] means no offline row refers to that
            // RMS order.
            SqlCommand cmd = new SqlCommand("SELECT [ID] FROM [InventoryOffline] WHERE [PurchaseOrderID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", purchaseId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>The order's remembered view-in-local-currency choice; null when none is stored.</summary>
        public bool? GetOption_ViewLocalCurrency(SqlConnection cn, int orderId) {
            SqlCommand cmd = new SqlCommand("SELECT [ViewLocalCurrency] FROM [POD_Order] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", orderId);
            object value = cmd.ExecuteScalar();
            // A missing order (null from ExecuteScalar) and a stored NULL both come back as null.
            // Any other value goes through Convert.ToBoolean.
            return value == null || value is DBNull ? (bool?)null : Convert.ToBoolean(value);
        }

        public void MemorizeViewLocalCurrency(SqlConnection cn, int orderId, bool viewLocalCurrency) {
            // ViewLocalCurrency is not in the column list of orderTable. This method writes it
            // with an UPDATE of its own, on the connection alone.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_Order] SET [ViewLocalCurrency] = @ViewLocalCurrency WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ViewLocalCurrency", viewLocalCurrency);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>The sync GUIDs of the order, of its RMS order, of its lines and of their RMS lines (Guid.Empty where none is stored).</summary>
        public Tuple<Guid, Guid, IEnumerable<Guid>, IEnumerable<Guid>> GetOrderSyncGuid(string connectionString, int orderId) {
            // Two SELECTs in one batch give two tables. Tables[0] holds the order with the
            // SyncGuid of its RMS order, which is NULL when RmsID matches no PurchaseOrder.
            // Tables[1] holds one row per line with the SyncGuid of its RMS line.
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, @"SELECT O.[SyncGuid], P.[SyncGuid] FROM [POD_Order] O
                LEFT JOIN [PurchaseOrder] P ON P.[ID] = O.[RmsID] WHERE O.[ID] = @ID;
                SELECT E.[SyncGuid], P.[SyncGuid] FROM [POD_OrderEntry] E LEFT JOIN [PurchaseOrderEntry] P ON P.[ID] = E.[RmsID] WHERE E.[OrderID] = @ID",
                new SqlParameter("@ID", orderId));
            // Anything that is not a Guid, such as the DBNull from a LEFT JOIN that found nothing,
            // maps to Guid.Empty.
            Func<object, Guid> guid = value => value is Guid ? (Guid)value : Guid.Empty;
            // No order row means the ID is unknown. Both order GUIDs then come back empty, and the
            // line lists are empty too, because Tables[1] is filtered by the same OrderID.
            DataRow order = ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            List<Guid> entries = new List<Guid>(), rmsEntries = new List<Guid>();
            // Both lists are filled in the same loop, so index i of each refers to the same order
            // line. The query has no ORDER BY, so the line order is whatever the server returns.
            foreach (DataRow row in ds.Tables[1].Rows) {
                entries.Add(guid(row[0]));
                rmsEntries.Add(guid(row[1]));
            }
            return Tuple.Create(order == null ? Guid.Empty : guid(order[0]), order == null ? Guid.Empty : guid(order[1]),
                (IEnumerable<Guid>)entries, (IEnumerable<Guid>)rmsEntries);
        }

        /// <summary>Writes the log entry to InventoryTransferLog and sets its ID.</summary>
        public void CreateInventoryTransferLogEntry(SqlConnection cn, InventoryTransferLog log, SqlTransaction tr) {
            // The INSERT and SELECT SCOPE_IDENTITY run as one batch in the same scope. The
            // identity read is therefore the one this insert created, not one from a trigger or
            // another session.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [InventoryTransferLog] ([Type], [ReferenceID], [ReferenceEntryID], [ItemID], [DetailID],
                [Quantity], [ComputedQuantity], [Cost], [DateTransferred], [StoreID], [CashierID], [ReasonCodeID])
                VALUES (@Type, @ReferenceID, @ReferenceEntryID, @ItemID, @DetailID, @Quantity, @ComputedQuantity, @Cost, @DateTransferred,
                @StoreID, @CashierID, @ReasonCodeID); SELECT CAST(SCOPE_IDENTITY() AS int)", cn, tr);
            cmd.Parameters.AddWithValue("@Type", log.Type);
            cmd.Parameters.AddWithValue("@ReferenceID", log.ReferenceID);
            cmd.Parameters.AddWithValue("@ReferenceEntryID", log.ReferenceEntryID);
            cmd.Parameters.AddWithValue("@ItemID", log.ItemID);
            cmd.Parameters.AddWithValue("@DetailID", log.DetailID);
            cmd.Parameters.AddWithValue("@Quantity", log.Quantity);
            cmd.Parameters.AddWithValue("@ComputedQuantity", log.ComputedQuantity);
            cmd.Parameters.AddWithValue("@Cost", log.Cost);
            cmd.Parameters.AddWithValue("@DateTransferred", log.DateTransferred);
            cmd.Parameters.AddWithValue("@StoreID", log.StoreID);
            cmd.Parameters.AddWithValue("@CashierID", log.CashierID);
            cmd.Parameters.AddWithValue("@ReasonCodeID", log.ReasonCodeID);
            // The cast to int holds because the batch itself casts SCOPE_IDENTITY to int. If the
            // insert fails, ExecuteScalar throws and log.ID is left as it was.
            log.ID = (int)cmd.ExecuteScalar();
        }

        /// <summary>The other store's order linked to the RMS order (PurchaseOrder.OtherPOID), 0 when none.</summary>
        public int GetOtherPOID(int rmsId, SqlConnection cn, SqlTransaction tr) {
            // An RMS order that does not exist gives null and so 0. A stored NULL in OtherPOID
            // reaches Convert.ToInt32 as DBNull, which throws.
            SqlCommand cmd = new SqlCommand("SELECT [OtherPOID] FROM [PurchaseOrder] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>Whether the store already has a message of that type about the RMS order.</summary>
        public bool SelectFromHQMessage(int storeId, int rmsId, int type, SqlConnection cn, SqlTransaction tr) {
            // Counts the rows rather than fetching one, so any number of matching messages gives
            // true.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [HQMessage] WHERE [StoreID] = @StoreID AND [PurchaseOrderID] = @ID AND [Type] = @Type", cn, tr);
            cmd.Parameters.AddWithValue("@StoreID", storeId);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            cmd.Parameters.AddWithValue("@Type", type);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>Whether the store already has a message of that type and status about the RMS order.</summary>
        public bool SelectFromHQMessage2(int storeId, int type, int status, int rmsId, SqlConnection cn, SqlTransaction tr) {
            // Same test as SelectFromHQMessage with Status added. The parameter order differs:
            // type and status come before the RMS order ID.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [HQMessage] WHERE [StoreID] = @StoreID AND [Type] = @Type AND [Status] = @Status " +
                "AND [PurchaseOrderID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@StoreID", storeId);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.Parameters.AddWithValue("@Status", status);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        public void InsertIntoHQMessage(int status, int type, int storeId, int otherStoreId, int rmsId, SqlConnection cn, SqlTransaction tr) {
            // Inserts without checking for an existing message. The two SelectFromHQMessage
            // methods can test for one first, inside the same transaction.
            SqlCommand cmd = new SqlCommand("INSERT INTO [HQMessage] ([Status], [Type], [StoreID], [OtherStoreID], [PurchaseOrderID]) " +
                "VALUES (@Status, @Type, @StoreID, @OtherStoreID, @ID)", cn, tr);
            cmd.Parameters.AddWithValue("@Status", status);
            cmd.Parameters.AddWithValue("@Type", type);
            cmd.Parameters.AddWithValue("@StoreID", storeId);
            cmd.Parameters.AddWithValue("@OtherStoreID", otherStoreId);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Serials of an order: SerialNumber1..3, serial ID, order entry ID.</summary>
        public IEnumerable<Tuple<string, string, string, int, int>> LoadSerialByOrderID(string connectionString, int orderId) {
            // The condition is a fixed text chosen here and pasted into the WHERE of ReadSerials.
            // The ID still travels as a parameter.
            return ReadSerials(connectionString, "E.[OrderID] = @ID", orderId);
        }

        /// <summary>Serials of an order entry: SerialNumber1..3, serial ID, order entry ID.</summary>
        public IEnumerable<Tuple<string, string, string, int, int>> LoadSerialByID(string connectionString, int orderEntryId) {
            return ReadSerials(connectionString, "S.[EntryID] = @ID", orderEntryId);
        }

        private static List<Tuple<string, string, string, int, int>> ReadSerials(string connectionString, string condition, int id) {
            // Rows are ordered by the serial row's ID. The direct casts throw if any of the three
            // serial numbers, SerialID or EntryID is NULL.
            DataSet ds = SqlHelper.ExecuteDataset(connectionString, CommandType.Text, "SELECT S.[SerialNumber1], S.[SerialNumber2], " +
                "S.[SerialNumber3], S.[SerialID], S.[EntryID] FROM [POD_OrderSerial] S INNER JOIN [POD_OrderEntry] E ON E.[ID] = S.[EntryID] " +
                "WHERE " + condition + " ORDER BY S.[ID]", new SqlParameter("@ID", id));
            List<Tuple<string, string, string, int, int>> list = new List<Tuple<string, string, string, int, int>>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(Tuple.Create((string)row[0], (string)row[1], (string)row[2], (int)row[3], (int)row[4]));
            return list;
        }

        public void DeleteOrder(SqlConnection cn, int orderId) {
            // Only the POD_Order row goes. Lines and serials stay unless DeleteOrderEntry is
            // called for the same order. This method and the three after it take no transaction.
            SqlCommand cmd = new SqlCommand("DELETE FROM [POD_Order] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Deletes the lines of an order and their serials.</summary>
        public void DeleteOrderEntry(SqlConnection cn, int orderId) {
            // Serials are removed first because their rows are found through POD_OrderEntry. If
            // the lines were deleted first, the subquery would match nothing and the serials would
            // stay.
            SqlCommand cmd = new SqlCommand(@"DELETE FROM [POD_OrderSerial] WHERE [EntryID] IN (SELECT [ID] FROM [POD_OrderEntry] WHERE [OrderID] = @ID);
                DELETE FROM [POD_OrderEntry] WHERE [OrderID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
        }

        public void UpdateOrder(SqlConnection cn, int orderId, int status) {
            // Sets the status alone; LastUpdated and InvStatus keep their values.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_Order] SET [Status] = @Status WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@Status", status);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
        }

        public void UpdateOrderEntry(SqlConnection cn, int entryId, double qtyReceived) {
            // Overwrites QtyReceived with the total given instead of adding to it, unlike
            // SetInvoicedQty, which adds.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_OrderEntry] SET [QtyReceived] = @QtyReceived WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@QtyReceived", qtyReceived);
            cmd.Parameters.AddWithValue("@ID", entryId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Adds an invoiced quantity (negative for a credit note) to an order line.</summary>
        public void SetInvoicedQty(int orderEntryId, double qty, DateTime lastUpdated, SqlTransaction tr) {
            // The addition happens in SQL, so several postings in the same transaction build on
            // each other: 5 invoiced plus a qty of -2 from a credit note leaves 3. The command
            // runs on tr.Connection, so tr must not be null.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_OrderEntry] SET [QtyInvoiced] = [QtyInvoiced] + @Qty, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Qty", qty);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", orderEntryId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>A closed order whose item lines are invoiced as far as they were received is closed for invoicing
        /// (InvStatus 2, as the order's own close sets it).</summary>
        public void TestInvoiceStatus(int orderId, DateTime lastUpdated, SqlTransaction tr) {
            // The row changes only if the order has Status 5 and no LineType 0 line has
            // QtyInvoiced different from QtyReceived. For example, an order with 10 received and
            // 10 invoiced on every item line is closed. One line at 8 of 10 leaves InvStatus
            // unchanged, and nothing reports that. Lines of other types are not looked at.
            SqlCommand cmd = new SqlCommand(@"UPDATE [POD_Order] SET [InvStatus] = 2, [LastUpdated] = @LastUpdated WHERE [ID] = @ID AND [Status] = 5
                AND NOT EXISTS (SELECT 1 FROM [POD_OrderEntry] WHERE [OrderID] = @ID AND [LineType] = 0 AND [QtyInvoiced] <> [QtyReceived])", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
        }

        public void UpdateUnitCost(int orderEntryId, decimal unitCost, DateTime lastUpdated, SqlTransaction tr) {
            // Changes only UnitCost and LastUpdated of one line, in the caller's transaction.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_OrderEntry] SET [UnitCost] = @UnitCost, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@UnitCost", unitCost);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", orderEntryId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>RMS PurchaseOrder and PurchaseOrderEntry (DbApp.DO.RmsOrder).</summary>
    public class doRmsOrder {

        /// <summary>
        /// "To=AddrTo" names both the table's [To] column and the AddrTo column that Load adds as
        /// its alias; TO is a reserved word in SQL. The bool is false here, unlike the module's own
        /// order tables.
        /// </summary>
        private static readonly doTable orderTable = new doTable("PurchaseOrder", false,
            "StoreID", "LastUpdated", "POType", "WorksheetID", "PONumber", "POTitle", "Status", "SupplierID", "DateCreated", "RequiredDate",
            "DatePlaced", "IsPlaced", "To=AddrTo", "ShipTo", "ConfirmingTo", "Requisitioner", "ShipVia", "FOBPoint", "Freight", "Terms",
            "CurrencyID", "ExchangeRate", "Remarks", "OtherStoreID", "OtherPOID", "OriginPOID", "InventoryLocation", "BatchNumber", "TaxRate",
            "Shipping", "CostDistributionMethod");

        /// <summary>
        /// Lines point at the RMS order through PurchaseOrderID. CalcStat subtracts
        /// QuantityReceivedToDate from QuantityOrdered to get the open quantity.
        /// </summary>
        private static readonly doTable entryTable = new doTable("PurchaseOrderEntry", false,
            "PurchaseOrderID", "StoreID", "LastUpdated", "ItemID", "ItemDescription", "OrderNumber", "QuantityOrdered", "QuantityReceived",
            "QuantityReceivedToDate", "LastQuantityReceived", "LastReceivedDate", "Price", "TaxRate", "InventoryOfflineID");

        /// <summary>Fills Order ([To] as AddrTo) and OrderEntry from PurchaseOrder and PurchaseOrderEntry.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn, SqlTransaction tr) {
            // Both reads join the caller's transaction, so an RMS order written earlier in that
            // transaction is visible before it commits.
            SqlCommand cmd = new SqlCommand("SELECT *, [To] AS [AddrTo] FROM [PurchaseOrder] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["Order"], cmd);
            cmd = new SqlCommand("SELECT * FROM [PurchaseOrderEntry] WHERE [PurchaseOrderID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["OrderEntry"], cmd);
        }

        /// <summary>Inserts, updates and deletes the RMS order and its lines; new rows take their identities.</summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            // Two tables only: header, then lines.
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Order", orderTable), Tuple.Create("OrderEntry", entryTable));
        }

        /// <summary>Deletes the RMS order and its lines.</summary>
        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            // Lines go before the header, in one batch on the caller's transaction.
            SqlCommand cmd = new SqlCommand("DELETE FROM [PurchaseOrderEntry] WHERE [PurchaseOrderID] = @ID; DELETE FROM [PurchaseOrder] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Records the RMS order's LastUpdated as the one the module has taken over.</summary>
        public void UpdatePOD_OrderUpdateHistory(SqlConnection cn, int rmsId, SqlTransaction tr) {
            // Deleting first and then inserting from PurchaseOrder keeps exactly one history row
            // per RmsID. An RMS order that does not exist leaves no row at all, because the INSERT
            // then selects nothing.
            SqlCommand cmd = new SqlCommand(@"DELETE FROM [POD_OrderUpdateHistory] WHERE [RmsID] = @RmsID;
                INSERT INTO [POD_OrderUpdateHistory] ([RmsID], [LastUpdated]) SELECT [ID], [LastUpdated] FROM [PurchaseOrder] WHERE [ID] = @RmsID", cn, tr);
            cmd.Parameters.AddWithValue("@RmsID", rmsId);
            cmd.ExecuteNonQuery();
        }

        public void UpdateItemQtyCommited(SqlTransaction tr, double delta, int itemId) {
            // Adds delta, which may be negative, to QuantityCommitted in SQL. The change builds on
            // the stored value, not on a value read earlier. An unknown item changes no row.
            SqlHelper.ExecuteNonQuery(tr, CommandType.Text, "UPDATE [Item] SET [QuantityCommitted] = [QuantityCommitted] + @Delta WHERE [ID] = @ItemID",
                new SqlParameter("@Delta", delta), new SqlParameter("@ItemID", itemId));
        }

        /// <summary>The order's OriginPOID, 0 when it has none.</summary>
        public int SelectOrderDetails(SqlTransaction tr, int rmsId) {
            // Reads inside the transaction. A missing order gives 0, and a NULL OriginPOID makes
            // Convert.ToInt32 throw on DBNull.
            SqlCommand cmd = new SqlCommand("SELECT [OriginPOID] FROM [PurchaseOrder] WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        public void UpdatePrigianPoid(SqlTransaction tr, int originId, int rmsId) {
            // The origin ID comes before the RMS order ID in the argument list. The update changes
            // only that one column.
            SqlCommand cmd = new SqlCommand("UPDATE [PurchaseOrder] SET [OriginPOID] = @OriginPOID WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@OriginPOID", originId);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Records the serial received on the RMS order line (PurchaseOrderSerial).</summary>
        public void AddSerial(recInventoryTransfer rec, SqlTransaction tr) {
            // The RMS order and line come from the transfer's ReferenceID and ReferenceEntryID.
            // SerialID must already be set, for example by AddAddInvTransfer, which writes a newly
            // created serial's ID back into rec.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [PurchaseOrderSerial] ([PurchaseOrderID], [PurchaseOrderEntryID], [SerialID], [StoreID])
                VALUES (@PurchaseOrderID, @PurchaseOrderEntryID, @SerialID, @StoreID)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@PurchaseOrderID", rec.ReferenceID);
            cmd.Parameters.AddWithValue("@PurchaseOrderEntryID", rec.ReferenceEntryID);
            cmd.Parameters.AddWithValue("@SerialID", rec.SerialID);
            cmd.Parameters.AddWithValue("@StoreID", rec.StoreID);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Puts back the RMS order's LastUpdated (a module save rewrote it).</summary>
        public void UpdateLatsuPdated(SqlConnection cn, int rmsId, DateTime lastUpdated) {
            // The command has no transaction, so it takes effect on its own, separately from the
            // save that changed LastUpdated.
            SqlCommand cmd = new SqlCommand("UPDATE [PurchaseOrder] SET [LastUpdated] = @LastUpdated WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Receipts: POD_Receipt, POD_ReceiptEntry and their serials (DbApp.DO.Receipt).</summary>
    public class doReceipt {

        /// <summary>
        /// Receipt header columns. OrderID ties the receipt to its order, and OrderNo gives its
        /// sequence among that order's receipts, which GetMaxOrderNo reads.
        /// </summary>
        private static readonly doTable receiptTable = new doTable("POD_Receipt", true,
            "StoreID", "LinkID", "DocType", "DocOption", "Number", "Status", "OrderID", "OrderNo", "SupplierID", "UserID", "DatePosted",
            "OrderDate", "RequiredDate", "LocationType", "LocationID", "Reference", "AddrTo", "ShipTo", "PurchaserID", "Requisitioner",
            "ShipViaID", "FOBPoint", "Freight", "CurrencyID", "ExchangeRate", "InvDiscValue", "ExternalDocNo", "SupplierDocNo",
            "SupplierDelNo", "SupplierDelDate", "PostingComment", "TotalAmount", "Comment", "TotalTax");

        /// <summary>
        /// QtyInvoiced and UnitCostInv are what the invoice posting changes (SetInvoicedQty,
        /// SetInvoicedCost), and TestReceiptStatus compares QtyInvoiced with Quantity. OrderEntryID
        /// points back to the order line, which CopyOrderSerial joins on.
        /// </summary>
        private static readonly doTable entryTable = new doTable("POD_ReceiptEntry", true,
            "ReceiptID", "StoreID", "LinkID", "LineNumber", "EntryType", "EntryID", "ItemType", "OrderNumber", "Description", "UOMID",
            "Quantity", "QtyInvoiced", "QtyPerUOM", "UnitCost", "LineDiscRate", "BIDPrice", "ExtendedCost", "UnitCostRMS", "UnitCostInv",
            "ItemTaxID", "OrderEntryID", "InventoryOfflineID", "Comment", "Correction", "TaxRate");

        /// <summary>
        /// Same columns as the order's serial table, which lets CopyOrderSerial carry a row across
        /// column by column.
        /// </summary>
        private static readonly doTable serialTable = new doTable("POD_ReceiptSerial", true,
            "EntryID", "SerialID", "StoreID", "SerialNumber1", "SerialNumber2", "SerialNumber3", "InventoryOfflineID", "DateCreated");

        /// <summary>Fills Receipt (with the codes and names of its supplier, purchaser, ship-via, currency and customer),
        /// ReceiptEntry (with item and unit codes and the item's descriptions) and SerialEntry.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn) {
            // Unlike the order's Load, the customer join also requires LocationType to be
            // Customer. For a receipt to any other kind of location, LocationCode stays NULL.
            SqlCommand cmd = new SqlCommand(@"SELECT R.*, S.[Code] AS [SupplierCode], S.[SupplierName], P.[Code] AS [PurchaserCode],
                P.[Name] AS [PurchaserName], V.[Code] AS [ShipViaCode], V.[Name] AS [ShipViaName], C.[Code] AS [CurrencyCode],
                CU.[AccountNumber] AS [LocationCode]
                FROM [POD_Receipt] R LEFT JOIN [Supplier] S ON S.[ID] = R.[SupplierID] LEFT JOIN [POA_Purchaser] P ON P.[ID] = R.[PurchaserID]
                LEFT JOIN [POA_ShipVia] V ON V.[ID] = R.[ShipViaID] LEFT JOIN [Currency] C ON C.[ID] = R.[CurrencyID]
                LEFT JOIN [Customer] CU ON CU.[ID] = R.[LocationID] AND R.[LocationType] = @Customer
                WHERE R.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.Parameters.AddWithValue("@Customer", (int)OrderLocationType.Customer);
            doTable.Fill(ds.Tables["Receipt"], cmd);

            // The Item join is tied to EntryType, so only item lines get an EntryCode and
            // descriptions. UOMCode is joined for every line.
            cmd = new SqlCommand(@"SELECT E.*, I.[ItemLookupCode] AS [EntryCode], U.[Code] AS [UOMCode], I.[ExtendedDescription],
                I.[SubDescription1], I.[SubDescription2], I.[SubDescription3]
                FROM [POD_ReceiptEntry] E LEFT JOIN [Item] I ON I.[ID] = E.[EntryID] AND E.[EntryType] = @Item
                LEFT JOIN [POA_UOM] U ON U.[ID] = E.[UOMID]
                WHERE E.[ReceiptID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.Parameters.AddWithValue("@Item", (int)OrderEntryType.Item);
            doTable.Fill(ds.Tables["ReceiptEntry"], cmd);

            cmd = new SqlCommand(@"SELECT S.* FROM [POD_ReceiptSerial] S INNER JOIN [POD_ReceiptEntry] E ON E.[ID] = S.[EntryID]
                WHERE E.[ReceiptID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["SerialEntry"], cmd);
        }

        /// <summary>Inserts, updates and deletes the receipt, entry and serial rows; new rows take their identities.</summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Receipt", receiptTable), Tuple.Create("ReceiptEntry", entryTable),
                Tuple.Create("SerialEntry", serialTable));
        }

        /// <summary>Highest receipt sequence of an order, or DBNull.</summary>
        public object GetMaxOrderNo(int orderId, SqlConnection cn, SqlTransaction tr = null) {
            // MAX over no rows gives a single NULL, so an order without receipts returns
            // DBNull.Value, not null. Receipts numbered 1 and 2 give 2. The transaction is
            // optional and defaults to none.
            SqlCommand cmd = new SqlCommand("SELECT MAX([OrderNo]) FROM [POD_Receipt] WHERE [OrderID] = @OrderID", cn, tr);
            cmd.Parameters.AddWithValue("@OrderID", orderId);
            return cmd.ExecuteScalar();
        }

        public void SetReceiptStatus(int id, ReceiptStatus status, SqlTransaction tr) {
            // The enum is stored as its integer value. The current status is not checked first.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_Receipt] SET [Status] = @Status WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Status", (int)status);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies the order's serial row (POD_OrderSerial.ID serialEntryId) to the receipt's line of that order line, with the
        /// RMS serial posted for it, which the order's serial row takes too.
        /// </summary>
        public void CopyOrderSerial(int serialEntryId, int receiptId, int serialId, SqlTransaction tr) {
            // The INSERT finds the receipt line whose OrderEntryID equals the serial's entry,
            // limited to this receipt. If the receipt has no such line, nothing is inserted, but
            // the UPDATE of the order serial's SerialID still runs. If the receipt held two lines
            // for the same order line, the serial would be copied to each of them.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [POD_ReceiptSerial] ([EntryID], [SerialID], [StoreID], [SerialNumber1], [SerialNumber2],
                [SerialNumber3], [InventoryOfflineID], [DateCreated])
                SELECT E.[ID], @SerialID, S.[StoreID], S.[SerialNumber1], S.[SerialNumber2], S.[SerialNumber3], S.[InventoryOfflineID], S.[DateCreated]
                FROM [POD_OrderSerial] S INNER JOIN [POD_ReceiptEntry] E ON E.[OrderEntryID] = S.[EntryID] AND E.[ReceiptID] = @ReceiptID
                WHERE S.[ID] = @ID;
                UPDATE [POD_OrderSerial] SET [SerialID] = @SerialID WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", serialEntryId);
            cmd.Parameters.AddWithValue("@ReceiptID", receiptId);
            cmd.Parameters.AddWithValue("@SerialID", serialId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Inserts a POD_Receipt row from values keyed by parameter name ("@Column"), with its order sequence and number; returns its ID.</summary>
        public int InsertReceipt(SqlConnection cn, Hashtable values, int orderNo, string number) {
            // InsertCommand leaves {0} and {1} in the text; string.Format here adds OrderNo and
            // Number to the column and value lists. The values table must not also hold @OrderNo
            // or @Number, or the parameter would be declared twice.
            SqlCommand cmd = InsertCommand("POD_Receipt", values, cn);
            cmd.Parameters.AddWithValue("@OrderNo", orderNo);
            cmd.Parameters.AddWithValue("@Number", number);
            cmd.CommandText = string.Format(cmd.CommandText, ", [OrderNo], [Number]", ", @OrderNo, @Number");
            // The batch ends with SELECT CAST(SCOPE_IDENTITY() AS int), so the scalar is the new
            // receipt's ID.
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>Inserts a POD_ReceiptEntry row of the receipt from an order line's values keyed by parameter name, for the quantity received.</summary>
        public void InsertReceiptEntry(SqlConnection cn, Hashtable values, int receiptId, double quantity) {
            // Cloned so that setting @Quantity leaves the caller's table as it was. The clone is
            // shallow, which is enough because values are replaced here, not changed in place.
            Hashtable entry = (Hashtable)values.Clone();
            entry["@Quantity"] = quantity;
            SqlCommand cmd = InsertCommand("POD_ReceiptEntry", entry, cn);
            cmd.Parameters.AddWithValue("@ReceiptID", receiptId);
            // The server computes ExtendedCost from the line's own parameters: @Quantity ×
            // @UnitCost × (100 − @LineDiscRate) / 100, cast to money. For example, 4 at 2.50 with
            // 10 % discount gives 4 × 2.50 × 90 / 100 = 9.00. The values must therefore include
            // @UnitCost and @LineDiscRate, or the batch fails on an undeclared variable.
            cmd.CommandText = string.Format(cmd.CommandText, ", [ReceiptID], [ExtendedCost]", ", @ReceiptID, CAST(@Quantity * @UnitCost * (100 - @LineDiscRate) / 100 AS money)");
            cmd.ExecuteNonQuery();
        }

        /// <summary>An INSERT of the values' columns; {0} and {1} take further columns and values. Returns the new ID.</summary>
        private static SqlCommand InsertCommand(string table, Hashtable values, SqlConnection cn) {
            // Each key is a parameter name beginning with '@'; TrimStart turns it into the column
            // name, so keys must match the table's columns exactly. Hashtable order is not fixed,
            // but names and parameters are built in the same loop, so the column and value lists
            // stay in step.
            List<string> names = new List<string>();
            SqlCommand cmd = new SqlCommand("", cn);
            foreach (DictionaryEntry value in values) {
                names.Add(((string)value.Key).TrimStart('@'));
                cmd.Parameters.AddWithValue((string)value.Key, value.Value);
            }
            // {0} and {1} sit at the end of the column and value lists. The caller must
            // string.Format the text before running it, since the braces are not valid SQL. Column
            // names come from the keys and are bracketed, not passed as parameters.
            cmd.CommandText = "INSERT INTO [" + table + "] ([" + string.Join("], [", names) + "]{0}) VALUES (@" + string.Join(", @", names) +
                "{1}); SELECT CAST(SCOPE_IDENTITY() AS int)";
            return cmd;
        }

        /// <summary>False when the row changed since it was read (timestamp).</summary>
        public bool SetInvoicedQty(int id, double qty, object dbTimeStamp, SqlTransaction tr) {
            // The DBTimeStamp given is the value read with the line, as GetToInvEntries returns
            // it. If the row has changed since, the WHERE matches nothing and the method returns
            // false without adding anything.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_ReceiptEntry] SET [QtyInvoiced] = [QtyInvoiced] + @Qty WHERE [ID] = @ID AND [DBTimeStamp] = @DBTimeStamp", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Qty", qty);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.Parameters.AddWithValue("@DBTimeStamp", dbTimeStamp);
            return cmd.ExecuteNonQuery() == 1;
        }

        /// <summary>Sets a receipt line's invoiced cost; false when the line no longer holds the cost it was read with.</summary>
        public bool SetInvoicedCost(int id, decimal cost, decimal unitCost, SqlTransaction tr) {
            // The stored UnitCostInv must equal the cost the line was read with. For example, a
            // line read at 10.00 that someone else changed to 10.50 gives 0 rows and false, and
            // 10.50 stays.
            SqlCommand cmd = new SqlCommand("UPDATE [POD_ReceiptEntry] SET [UnitCostInv] = @Cost WHERE [ID] = @ID AND [UnitCostInv] = @UnitCost", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Cost", cost);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.Parameters.AddWithValue("@UnitCost", unitCost);
            return cmd.ExecuteNonQuery() == 1;
        }

        /// <summary>A completed receipt (Status 1) whose item lines are all invoiced is closed for invoicing (Status 2).</summary>
        public void TestReceiptStatus(int id, SqlTransaction tr) {
            // Only EntryType 1 lines count. A receipt at Status 1 with 10 received and 10 invoiced
            // on each such line goes to 2. Any line still short, or a receipt at another status,
            // leaves it unchanged, with no error.
            SqlCommand cmd = new SqlCommand(@"UPDATE [POD_Receipt] SET [Status] = 2 WHERE [ID] = @ID AND [Status] = 1
                AND NOT EXISTS (SELECT 1 FROM [POD_ReceiptEntry] WHERE [ReceiptID] = @ID AND [EntryType] = 1 AND [QtyInvoiced] <> [Quantity])", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Invoices: POD_Invoice, POD_InvoiceEntry, POD_InvoiceTax (DbApp.DO.Invoice).</summary>
    public class doInvoice {

        /// <summary>
        /// POD_Invoice columns. The bool is false here and on the invoice's two other tables.
        /// </summary>
        private static readonly doTable invoiceTable = new doTable("POD_Invoice", false, "StoreID", "LastUpdated", "DocType", "DocOption", "Number", "Status", "OrderID",
            "OrderNo", "SupplierID", "SupplierTaxID", "UserID", "DateCreated", "DatePosted", "Reference", "AddrTo", "ShipTo", "PurchaserID",
            "PayTermID", "CurrencyID", "ExchangeRate", "InvDiscMode", "InvDiscValue", "ExternalDocNo", "SupplierInvNo", "SupplierInvDate",
            "SupplierInvAmt", "Comment", "TotalAmount", "TotalTax");
        /// <summary>
        /// An invoice line can refer to an order line (OrderID, OrderEntryID), a receipt line
        /// (ReceiptID, ReceiptEntryID) and another invoice line (InvoiceEntryID). GetToInvEntries
        /// follows the receipt link.
        /// </summary>
        private static readonly doTable entryTable = new doTable("POD_InvoiceEntry", false, "StoreID", "InvoiceID", "LineType", "LastUpdated", "LineNumber", "EntryType", "EntryID",
            "ItemType", "OrderNumber", "Description", "UOMID", "Quantity", "QtyPerUOM", "UnitCost", "LineDiscRate", "BIDPrice", "UnitCharge",
            "UnitCostRMS", "UnitCostInv", "ExtendedCost", "ItemTaxID", "OrderType", "OrderID", "OrderEntryID", "ReceiptID", "ReceiptEntryID",
            "InvoiceEntryID", "Comment");
        /// <summary>
        /// Tax rows belong to the invoice through InvoiceID, so Update writes new ones only after
        /// the header.
        /// </summary>
        private static readonly doTable taxTable = new doTable("POD_InvoiceTax", false, "InvoiceID", "TaxID", "TaxAmount", "TaxBaseAmt", "Modified");

        /// <summary>Fills Invoice, InvoiceEntry and TaxEntry with the invoice and the codes and receipt figures its lines show.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn) {
            // Header with supplier, purchaser, pay term and currency codes. The LEFT JOINs keep
            // the invoice row when any of them is missing.
            Fill(ds, "Invoice", @"SELECT I.*, S.[Code] AS SupplierCode, S.[SupplierName] AS SupplierName, P.[Code] AS PurchaserCode,
                P.[Name] AS PurchaserName, T.[Code] AS PayTermCode, T.[Name] AS PayTermName, C.[Code] AS CurrencyCode
                FROM [POD_Invoice] I LEFT JOIN [Supplier] S ON S.[ID] = I.[SupplierID] LEFT JOIN [POA_Purchaser] P ON P.[ID] = I.[PurchaserID]
                LEFT JOIN [POA_PayTerm] T ON T.[ID] = I.[PayTermID] LEFT JOIN [Currency] C ON C.[ID] = I.[CurrencyID] WHERE I.[ID] = @ID", id, cn);
            // EntryType 3 lines show the charge code and EntryType 1 lines the item's code and
            // descriptions. The receipt figures come from the receipt line each invoice line
            // points to, and fall back to 0 through ISNULL for lines without one. QtyRecNotInv is
            // received minus already invoiced: a receipt line of 10 with 4 invoiced shows 6.
            Fill(ds, "InvoiceEntry", @"SELECT E.*, CASE WHEN E.[EntryType] = 3 THEN H.[Code] ELSE IT.[ItemLookupCode] END AS EntryCode,
                U.[Code] AS UOMCode, X.[Code] AS ItemTaxCode, R.[Number] AS ReceiptNumberCode, ISNULL(RE.[Quantity], 0) AS QtyReceived,
                ISNULL(RE.[Quantity] - RE.[QtyInvoiced], 0) AS QtyRecNotInv, ISNULL(RE.[UnitCostRMS], 0) AS UnitCostRMSRec,
                IT.[ExtendedDescription], IT.[SubDescription1], IT.[SubDescription2], IT.[SubDescription3]
                FROM [POD_InvoiceEntry] E LEFT JOIN [Item] IT ON IT.[ID] = E.[EntryID] AND E.[EntryType] = 1
                LEFT JOIN [POA_Charge] H ON H.[ID] = E.[EntryID] AND E.[EntryType] = 3 LEFT JOIN [POA_UOM] U ON U.[ID] = E.[UOMID]
                LEFT JOIN [ItemTax] X ON X.[ID] = E.[ItemTaxID] LEFT JOIN [POD_Receipt] R ON R.[ID] = E.[ReceiptID]
                LEFT JOIN [POD_ReceiptEntry] RE ON RE.[ID] = E.[ReceiptEntryID] WHERE E.[InvoiceID] = @ID", id, cn);
            Fill(ds, "TaxEntry", "SELECT * FROM [POD_InvoiceTax] WHERE [InvoiceID] = @ID", id, cn);
        }

        private static void Fill(DataSet ds, string table, string sql, int id, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(sql, cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables[table], cmd);
        }

        /// <summary>
        /// Writes the changed rows in one transaction: deleted lines and taxes first, then the header (a new one takes its
        /// identity, which the dataset's cascade hands to its lines and taxes), then new and changed lines and taxes.
        /// The rows keep their state; the caller accepts the changes after the commit.
        /// </summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            DataTable inv = ds.Tables["Invoice"], entry = ds.Tables["InvoiceEntry"], tax = ds.Tables["TaxEntry"];
            entryTable.Update(entry, DataViewRowState.Deleted, cn, tr);
            taxTable.Update(tax, DataViewRowState.Deleted, cn, tr);
            invoiceTable.Update(inv, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted, cn, tr);
            entryTable.Update(entry, DataViewRowState.Added | DataViewRowState.ModifiedCurrent, cn, tr);
            taxTable.Update(tax, DataViewRowState.Added | DataViewRowState.ModifiedCurrent, cn, tr);
        }

        /// <summary>Removes an invoice with its lines and taxes.</summary>
        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            // Lines and taxes go before the header, in one batch on the caller's transaction.
            SqlCommand cmd = new SqlCommand("DELETE FROM [POD_InvoiceEntry] WHERE [InvoiceID] = @ID; DELETE FROM [POD_InvoiceTax] WHERE [InvoiceID] = @ID; " +
                "DELETE FROM [POD_Invoice] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>ID of the invoice with that number, or 0.</summary>
        public int CheckInvoiceNo(string number, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("SELECT [ID] FROM [POD_Invoice] WHERE [Number] = @Number", cn, tr);
            cmd.Parameters.AddWithValue("@Number", number);
            object id = cmd.ExecuteScalar();
            // A missing row (null) and a NULL ID (DBNull) are both turned into 0 explicitly.
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        /// <summary>The invoice's SyncGuid, or Guid.Empty.</summary>
        public Guid GetInvoiceSyncGuid(string connectionString, int invoiceId) {
            // Opens and disposes its own connection, so the read runs outside any transaction the
            // caller holds. Under SQL Server's default isolation, it does not see that
            // transaction's uncommitted rows.
            using (SqlConnection cn = new SqlConnection(connectionString)) {
                cn.Open();
                SqlCommand cmd = new SqlCommand("SELECT [SyncGuid] FROM [POD_Invoice] WHERE [ID] = @ID", cn);
                cmd.Parameters.AddWithValue("@ID", invoiceId);
                object guid = cmd.ExecuteScalar();
                // A missing invoice and a NULL SyncGuid both give Guid.Empty.
                return guid == null || guid == DBNull.Value ? Guid.Empty : (Guid)guid;
            }
        }

        /// <summary>Tables[0]: the receipt lines the invoice's lines point to (ID, ReceiptID, OrderID, EntryID, OrderEntryID,
        /// QtyPerUOM, Quantity, QtyInvoiced, UnitCostInv, DBTimeStamp).</summary>
        public DataSet GetToInvEntries(int invoiceId, SqlConnection cn) {
            // Because of the IN subquery, each referenced receipt line comes back once, even when
            // several invoice lines point to it. OrderID is taken from the receipt header.
            // DBTimeStamp is the value that SetInvoicedQty later compares.
            SqlCommand cmd = new SqlCommand(@"SELECT RE.[ID], RE.[ReceiptID], R.[OrderID], RE.[EntryID], RE.[OrderEntryID], RE.[QtyPerUOM],
                RE.[Quantity], RE.[QtyInvoiced], RE.[UnitCostInv], RE.[DBTimeStamp] FROM [POD_ReceiptEntry] RE
                INNER JOIN [POD_Receipt] R ON R.[ID] = RE.[ReceiptID]
                WHERE RE.[ID] IN (SELECT [ReceiptEntryID] FROM [POD_InvoiceEntry] WHERE [InvoiceID] = @ID)", cn);
            cmd.Parameters.AddWithValue("@ID", invoiceId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }

    /// <summary>RMS item stock, cost and price, run in the caller's transaction (DbApp.DO.RmsInventory).</summary>
    public class doRmsInventory {

        /// <summary>The item's stock and cost; null when there is no such item.</summary>
        public recInventoryCost GetItemCost(int itemId, SqlTransaction tr) {
            // Reads inside the caller's transaction, so changes made earlier in it, for example by
            // SetItemQty or SetItemCost, are visible.
            SqlCommand cmd = new SqlCommand("SELECT [ID], [Quantity], [Cost], [LastUpdated] FROM [Item] WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", itemId);
            using (SqlDataReader reader = cmd.ExecuteReader()) {
                // No row means no such item; null is returned and the caller has to test for it.
                if (!reader.Read())
                    return null;
                // Each cast expects a non-NULL value of the column's type: double for Quantity,
                // decimal for Cost and DateTime for LastUpdated.
                return new recInventoryCost { ID = (int)reader["ID"], Quantity = (double)reader["Quantity"], Cost = (decimal)reader["Cost"],
                    LastUpdated = (DateTime)reader["LastUpdated"] };
            }
        }

        /// <summary>Sets the item's cost and last cost.</summary>
        public void SetItemCost(int itemId, decimal cost, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            // Cost, LastCost and LastUpdated are written together, without comparing them to the
            // item's current values.
            SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Cost] = @Cost, [LastCost] = @LastCost, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Cost", cost);
            cmd.Parameters.AddWithValue("@LastCost", lastCost);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets the item's average cost. The last cost stays: the invoice posting passes a cost difference as the second
        /// value and sets the last cost itself (SetItemLastCost).
        /// </summary>
        public void SetItemAvgCost(int itemId, decimal cost, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Cost] = @Cost, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Cost", cost);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Items sold as a part of this one (Item.ParentItem) take its cost divided by their ParentQuantity.</summary>
        public void SetChildItemCost(int itemId, decimal cost, DateTime lastUpdated, SqlTransaction tr) {
            // Each child's cost is the given cost divided by its own ParentQuantity, cast to
            // money: a cost of 12.00 with ParentQuantity 6 gives 2.00. Children with
            // ParentQuantity 0 are skipped, which avoids a division by zero. The parent item
            // itself is not changed.
            SqlCommand cmd = new SqlCommand(@"UPDATE [Item] SET [Cost] = CAST(@Cost / [ParentQuantity] AS money), [LastUpdated] = @LastUpdated
                WHERE [ParentItem] = @ID AND [ParentQuantity] <> 0", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Cost", cost);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        public void SetItemLastCost(int itemId, decimal lastCost, DateTime lastUpdated, SqlTransaction tr) {
            // Only LastCost and LastUpdated change; Cost stays as it was.
            SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [LastCost] = @LastCost, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@LastCost", lastCost);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Sets the item's price to newPrice (the price the order line asked for; price is the one it showed).</summary>
        public void SetItemPrice(int itemId, double? newPrice, double price, DateTime lastUpdated, byte[] dbTimeStamp, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Price] = @Price, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            // newPrice.Value throws InvalidOperationException when newPrice has no value, so a
            // value must be passed. The double is converted to decimal for the price column.
            cmd.Parameters.AddWithValue("@Price", (decimal)newPrice.Value);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Adds delta to the item's quantity on hand.</summary>
        public void SetItemQty(int itemId, double delta, DateTime lastUpdated, SqlTransaction tr) {
            // delta is added in SQL, so 12 on hand with a delta of −3 leaves 9. An unknown item
            // changes no row and raises no error.
            SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Quantity] = [Quantity] + @Delta, [LastUpdated] = @LastUpdated WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Delta", delta);
            cmd.Parameters.AddWithValue("@LastUpdated", lastUpdated);
            cmd.Parameters.AddWithValue("@ID", itemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Adds delta (negative: stock going out on a credit) to the item's quantity on hand.</summary>
        public void SetItemQty_TO(int itemId, double delta, DateTime lastUpdated, SqlTransaction tr) {
            // Runs the same update as SetItemQty; the delta is passed on unchanged.
            SetItemQty(itemId, delta, lastUpdated, tr);
        }

        /// <summary>Sets the supplier's cost of the item (SupplierList); false when the supplier has no row for it.</summary>
        public bool SetSupplierCost(int itemId, int supplierId, decimal cost, SqlTransaction tr) {
            // The test is > 0, so more than one matching row counts as success too.
            SqlCommand cmd = new SqlCommand("UPDATE [SupplierList] SET [Cost] = @Cost WHERE [ItemID] = @ItemID AND [SupplierID] = @SupplierID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Cost", cost);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>Sets the item's purchase tax (POA_Item.TaxGroupID, an ItemTax ID), adding its purchase row when it has none.</summary>
        public void SetPurchaseTaxGroupID(SqlTransaction tr, int itemId, int taxGroupId) {
            SqlCommand cmd = new SqlCommand("UPDATE [POA_Item] SET [TaxGroupID] = @TaxGroupID WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@TaxGroupID", taxGroupId);
            cmd.Parameters.AddWithValue("@ID", itemId);
            // UPDATE first and INSERT only when no row matched keeps one POA_Item row per item.
            // The insert sets only ID and TaxGroupID. Both statements use the same two parameters
            // on the same command.
            if (cmd.ExecuteNonQuery() == 0) {
                cmd.CommandText = "INSERT INTO [POA_Item] ([ID], [TaxGroupID]) VALUES (@ID, @TaxGroupID)";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A serial the store holds already (SerialID set) takes the transfer's status; returns the rows changed, 0 for a
        /// transfer without a serial or whose serial does not exist yet.
        /// </summary>
        public int UpdateSerialStatus(recInventoryTransfer rec, SqlTransaction tr) {
            // SerialID 0 means the transfer has no known serial, so nothing is sent to the server.
            if (rec.SerialID == 0)
                return 0;
            // Moves the serial to the transfer's store as well as setting its status. The count
            // returned is 0 when no Serial row has that ID.
            SqlCommand cmd = new SqlCommand("UPDATE [Serial] SET [Status] = @Status, [StoreID] = @StoreID WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Status", (int)rec.SerialStatus);
            cmd.Parameters.AddWithValue("@StoreID", rec.StoreID);
            cmd.Parameters.AddWithValue("@ID", rec.SerialID);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the transfer to InventoryTransferLog (DetailID: the serial) and sets its ID. A serial unit with numbers that
        /// the store does not hold yet gets its Serial row first (SerialID).
        /// </summary>
        public void AddAddInvTransfer(recInventoryTransfer rec, SqlTransaction tr) {
            SqlCommand cmd;
            // A new Serial row is made only for a serial item that has no SerialID yet and at
            // least one of its three numbers filled. A serial item with all numbers empty is
            // logged with DetailID 0.
            if (rec.ItemType == ItemType.Serial && rec.SerialID == 0 && !(string.IsNullOrEmpty(rec.SerialNumber) &&
                string.IsNullOrEmpty(rec.SerialNumber2) && string.IsNullOrEmpty(rec.SerialNumber3))) {
                cmd = new SqlCommand(@"INSERT INTO [Serial] ([ItemID], [SerialNumber], [SerialNumber2], [SerialNumber3], [StoreID], [Status])
                    VALUES (@ItemID, @SerialNumber, @SerialNumber2, @SerialNumber3, @StoreID, @Status); SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
                cmd.Parameters.AddWithValue("@ItemID", rec.ItemID);
                // Null numbers are stored as empty strings, not NULL.
                cmd.Parameters.AddWithValue("@SerialNumber", rec.SerialNumber ?? string.Empty);
                cmd.Parameters.AddWithValue("@SerialNumber2", rec.SerialNumber2 ?? string.Empty);
                cmd.Parameters.AddWithValue("@SerialNumber3", rec.SerialNumber3 ?? string.Empty);
                cmd.Parameters.AddWithValue("@StoreID", rec.StoreID);
                cmd.Parameters.AddWithValue("@Status", (int)rec.SerialStatus);
                // The new ID goes back into rec. The log below then uses it as DetailID, and later
                // calls with the same rec, such as AddSerial or UpdateSerialStatus, see it.
                rec.SerialID = (int)cmd.ExecuteScalar();
            }
            // Unlike CreateInventoryTransferLogEntry, this insert also writes BatchNumber, and it
            // casts rec.Type to int.
            cmd = new SqlCommand(@"INSERT INTO [InventoryTransferLog] ([Type], [ReferenceID], [ReferenceEntryID], [ItemID], [DetailID], [Quantity],
                [ComputedQuantity], [Cost], [DateTransferred], [StoreID], [BatchNumber], [CashierID], [ReasonCodeID])
                VALUES (@Type, @ReferenceID, @ReferenceEntryID, @ItemID, @DetailID, @Quantity, @ComputedQuantity, @Cost, @DateTransferred,
                @StoreID, @BatchNumber, @CashierID, @ReasonCodeID); SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Type", (int)rec.Type);
            cmd.Parameters.AddWithValue("@ReferenceID", rec.ReferenceID);
            cmd.Parameters.AddWithValue("@ReferenceEntryID", rec.ReferenceEntryID);
            cmd.Parameters.AddWithValue("@ItemID", rec.ItemID);
            cmd.Parameters.AddWithValue("@DetailID", rec.SerialID);
            cmd.Parameters.AddWithValue("@Quantity", rec.Quantity);
            cmd.Parameters.AddWithValue("@ComputedQuantity", rec.ComputedQuantity);
            cmd.Parameters.AddWithValue("@Cost", rec.Cost);
            cmd.Parameters.AddWithValue("@DateTransferred", rec.DateTransferred);
            cmd.Parameters.AddWithValue("@StoreID", rec.StoreID);
            cmd.Parameters.AddWithValue("@BatchNumber", rec.BatchNumber);
            cmd.Parameters.AddWithValue("@CashierID", rec.CashierID);
            cmd.Parameters.AddWithValue("@ReasonCodeID", rec.ReasonCodeID);
            rec.ID = (int)cmd.ExecuteScalar();
        }
    }

    /// <summary>RMS Supplier with the module's purchase row and discounts (DbApp.DO.Supplier).</summary>
    public class doSupplier {

        /// <summary>
        /// RMS Supplier columns that the module writes, custom fields included. CurrencyCode, which
        /// Load joins in, is not among them.
        /// </summary>
        private static readonly doTable supplier = new doTable("Supplier", true, "LastUpdated", "Code", "AccountNumber", "SupplierName", "ContactName",
            "Address1", "Address2", "City", "Zip", "State", "Country", "PhoneNumber", "FaxNumber", "EmailAddress", "WebPageAddress", "TaxNumber",
            "CurrencyID", "Terms", "Notes", "CustomText1", "CustomText2", "CustomText3", "CustomText4", "CustomText5", "CustomNumber1", "CustomNumber2",
            "CustomNumber3", "CustomNumber4", "CustomNumber5", "CustomDate1", "CustomDate2", "CustomDate3", "CustomDate4", "CustomDate5");
        /// <summary>
        /// The POA_Supplier row has the same ID as its Supplier row (Load and GetOrderParam join on
        /// it), so ID is listed and written like any other column.
        /// </summary>
        private static readonly doTable purchase = new doTable("POA_Supplier", true, "ID", "ExtCode", "GroupID", "TaxGroupID", "PurchaserID",
            "ShipViaID", "PayTermID", "MinOrderValue", "Inactive");
        /// <summary>
        /// A discount applies to a department, a category or an item, through EntryType and
        /// EntryID. It can be narrowed by unit, minimum quantity and a date range.
        /// </summary>
        private static readonly doTable discount = new doTable("POA_SupplierDiscount", true, "SupplierID", "EntryType", "EntryID", "UOMID",
            "MinQuantity", "StartingDate", "EndingDate", "Discount");

        /// <summary>Tables Supplier and PSupplier, with the codes and names they refer to; SupplierDiscount too in mode 1 (boSupplierEditMode.Discount).</summary>
        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            // One command object serves all three reads. Only its text changes, so @ID stays bound
            // to the same supplier.
            SqlCommand cmd = new SqlCommand("SELECT S.*, C.[Code] AS [CurrencyCode] FROM [Supplier] S LEFT JOIN [Currency] C ON C.[ID] = S.[CurrencyID] WHERE S.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["Supplier"], cmd);
            cmd.CommandText = @"SELECT P.*, U.[Code] AS [PurchaserCode], U.[Name] AS [PurchaserName], V.[Code] AS [ShipViaCode], V.[Name] AS [ShipViaName],
                T.[Code] AS [PayTermCode], T.[Name] AS [PayTermName] FROM [POA_Supplier] P LEFT JOIN [POA_Purchaser] U ON U.[ID] = P.[PurchaserID]
                LEFT JOIN [POA_ShipVia] V ON V.[ID] = P.[ShipViaID] LEFT JOIN [POA_PayTerm] T ON T.[ID] = P.[PayTermID] WHERE P.[ID] = @ID";
            doTable.Fill(ds.Tables["PSupplier"], cmd);
            // Any mode other than 1 leaves SupplierDiscount unfilled.
            if (mode != 1)
                return;
            // EntryType: SupplierDiscountEntryType (1 department, 2 category, 3 item).
            cmd.CommandText = @"SELECT S.*, CASE S.[EntryType] WHEN 1 THEN D.[Code] WHEN 2 THEN C.[Code] ELSE I.[ItemLookupCode] END AS [EntryCode],
                CASE S.[EntryType] WHEN 1 THEN D.[Name] WHEN 2 THEN C.[Name] ELSE I.[Description] END AS [EntryName], U.[Code] AS [UOMCode]
                FROM [POA_SupplierDiscount] S LEFT JOIN [Department] D ON S.[EntryType] = 1 AND D.[ID] = S.[EntryID]
                LEFT JOIN [Category] C ON S.[EntryType] = 2 AND C.[ID] = S.[EntryID] LEFT JOIN [Item] I ON S.[EntryType] = 3 AND I.[ID] = S.[EntryID]
                LEFT JOIN [POA_UOM] U ON U.[ID] = S.[UOMID] WHERE S.[SupplierID] = @ID";
            doTable.Fill(ds.Tables["SupplierDiscount"], cmd);
        }

        /// <summary>The supplier first, so that a new ID reaches its purchase and discount rows.</summary>
        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Supplier", supplier), Tuple.Create("PSupplier", purchase), Tuple.Create("SupplierDiscount", discount));
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            // Discounts first, then the purchase row, then the RMS supplier: each row goes before
            // the row it refers to.
            SqlCommand cmd = new SqlCommand("DELETE FROM [POA_SupplierDiscount] WHERE [SupplierID] = @ID; DELETE FROM [POA_Supplier] WHERE [ID] = @ID; " +
                "DELETE FROM [Supplier] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>The suppliers of the items that have that reorder number: ID, Code, SupplierName, ItemID, ReorderNumber.</summary>
        public DataSet GetSupplierByReorderNum(SqlConnection cn, string reorderNumber) {
            // A reorder number shared by several items or suppliers gives one row per SupplierList
            // match, sorted by supplier code. No match gives an empty Tables[0].
            SqlCommand cmd = new SqlCommand(@"SELECT S.[ID], S.[Code], S.[SupplierName], L.[ItemID], L.[ReorderNumber] FROM [SupplierList] L
                INNER JOIN [Supplier] S ON S.[ID] = L.[SupplierID] WHERE L.[ReorderNumber] = @ReorderNumber ORDER BY S.[Code]", cn);
            cmd.Parameters.AddWithValue("@ReorderNumber", reorderNumber);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>Tables[0]: CurrencyID (int), MinOrderValue (decimal): the supplier's minimum order in its own currency.</summary>
        public DataSet GetOrderParam(int supplierId, SqlConnection cn) {
            // Because of the INNER JOIN, a supplier without a POA_Supplier row gives no row at
            // all, not a row with a zero minimum.
            SqlCommand cmd = new SqlCommand(@"SELECT S.[CurrencyID], P.[MinOrderValue] FROM [POA_Supplier] P
                INNER JOIN [Supplier] S ON S.[ID] = P.[ID] WHERE P.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", supplierId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Tables[0]: EntryType, UOMID, MinQuantity, Discount: the supplier's discounts in force on that date for the
        /// item itself (EntryType 3), its category (2) or its department (1).
        /// </summary>
        public DataSet GetDiscounts(int supplierId, int itemId, DateTime date, SqlConnection cn) {
            // The Item join on @ItemID supplies the item's CategoryID and DepartmentID to the
            // WHERE, so an unknown item returns nothing. A NULL start or end date leaves that side
            // open: a discount starting on the 1st with no end applies on every later date.
            SqlCommand cmd = new SqlCommand(@"SELECT D.[EntryType], D.[UOMID], D.[MinQuantity], D.[Discount]
                FROM [POA_SupplierDiscount] D INNER JOIN [Item] I ON I.[ID] = @ItemID
                WHERE D.[SupplierID] = @SupplierID
                AND ((D.[EntryType] = 3 AND D.[EntryID] = I.[ID]) OR (D.[EntryType] = 2 AND D.[EntryID] = I.[CategoryID])
                    OR (D.[EntryType] = 1 AND D.[EntryID] = I.[DepartmentID]))
                AND (D.[StartingDate] IS NULL OR D.[StartingDate] <= @Date) AND (D.[EndingDate] IS NULL OR D.[EndingDate] >= @Date)", cn);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            // date.Date drops the time of day, so a discount whose EndingDate has no time part
            // still applies all through its last day.
            cmd.Parameters.AddWithValue("@Date", date.Date);
            DataSet ds = new DataSet();
            // The table is named Discount, so it can be reached as Tables["Discount"] as well as
            // Tables[0].
            new SqlDataAdapter(cmd).Fill(ds, "Discount");
            return ds;
        }
    }

    /// <summary>POA_Purchaser (DbApp.DO.Purchaser).</summary>
    public class doPurchaser : doTable {
        /// <summary>
        /// These small classes only fix the table name, the bool and the column list given to
        /// doTable. Code is the first column of each, ExtCode the second for all but the batch
        /// table.
        /// </summary>
        public doPurchaser() : base("POA_Purchaser", true, "Code", "ExtCode", "Name", "EmailAddress", "Telephone", "Inactive") { }
    }

    /// <summary>POA_PayTerm (DbApp.DO.PayTerm).</summary>
    public class doPayTerm : doTable {
        public doPayTerm() : base("POA_PayTerm", true, "Code", "ExtCode", "Name", "Inactive") { }
    }

    /// <summary>POA_ShipVia (DbApp.DO.ShipVia).</summary>
    public class doShipVia : doTable {
        public doShipVia() : base("POA_ShipVia", true, "Code", "ExtCode", "Name", "Inactive") { }
    }

    /// <summary>POA_Charge (DbApp.DO.Charge).</summary>
    public class doCharge : doTable {
        public doCharge() : base("POA_Charge", true, "Code", "ExtCode", "Description", "ExtendedDescription", "TaxGroupID", "Priority", "Assignment", "Inactive") { }
    }

    /// <summary>POH_ReqBatch (DbApp.DO.Batch).</summary>
    public class doBatch : doTable {
        /// <summary>
        /// POH_ReqBatch is the only one of these tables passed with false.
        /// </summary>
        public doBatch() : base("POH_ReqBatch", false, "Code", "Name", "Inactive") { }
    }

    /// <summary>RMS Item with the module's POA_Item row (DbApp.DO.Item).</summary>
    /// <remarks>Modes (boItemEditMode): -1 both, 0 item (the POA_Item row), 1 cost (Item.Cost), 2 base unit (POA_Item.UnitOfMeasure).</remarks>
    public class doItem {

        /// <summary>Tables[0]: SupplierID, CurrencyID of each SupplierList row of the item.</summary>
        public DataSet GetItemSuppliers(int itemId, SqlConnection cn) {
            // The INNER JOIN on Supplier drops SupplierList rows whose supplier is missing.
            SqlCommand cmd = new SqlCommand(@"SELECT SL.[SupplierID], S.[CurrencyID] FROM [SupplierList] SL
                INNER JOIN [Supplier] S ON S.[ID] = SL.[SupplierID] WHERE SL.[ItemID] = @ItemID", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// One column list shared by the SELECT, the INSERT and both UPDATEs below, so they stay in
        /// step. Update splits it back into bare names for the parameters.
        /// </summary>
        private const string PItemColumns = "[TaxGroupID], [UnitOfMeasure], [PurchaseUOM], [PurchUOMID1], [PurchUOMID2], [PurchUOMID3], [PurchQtyUOM1], [PurchQtyUOM2], [PurchQtyUOM3]";

        /// <summary>
        /// Fills "Item" with the RMS item and, in every mode but cost, "PItem" with its POA_Item row: a new row with the
        /// defaults of the DataSet when the item has none yet, so that Update inserts it.
        /// </summary>
        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("SELECT [ID], [ItemLookupCode], [Description], [Cost] FROM [Item] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            // An unknown item leaves Item empty, and the method returns before touching PItem, so
            // the caller sees an empty Item table.
            new SqlDataAdapter(cmd).Fill(ds.Tables["Item"]);
            // Cost mode (1) needs only the Item row.
            if (mode == 1 || ds.Tables["Item"].Rows.Count == 0)
                return;

            cmd = new SqlCommand("SELECT [ID], " + PItemColumns + " FROM [POA_Item] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            DataTable pitem = ds.Tables["PItem"];
            new SqlDataAdapter(cmd).Fill(pitem);
            // A new row with only ID set keeps the other columns at the DataSet's defaults (with
            // boItem's schema, 0 for the unit and tax IDs and 1 for the quantities). It also has
            // RowState Added, which makes Update insert it.
            if (pitem.Rows.Count == 0) {
                DataRow row = pitem.NewRow();
                row["ID"] = id;
                pitem.Rows.Add(row);
            }
        }

        /// <summary>Writes the cost of the changed Item rows (modes -1, 1) and the PItem rows (modes -1, 0, 2; mode 2 only the base unit of a stored row).</summary>
        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            if (mode == -1 || mode == 1) {
                // Only rows changed since load are written. Their Cost is sent, and LastUpdated
                // comes from GETDATE() on the server.
                foreach (DataRow row in ds.Tables["Item"].Select(null, null, DataViewRowState.ModifiedCurrent)) {
                    SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Cost] = @Cost, [LastUpdated] = GETDATE() WHERE [ID] = @ID", cn, tr);
                    cmd.Parameters.AddWithValue("@Cost", row["Cost"]);
                    cmd.Parameters.AddWithValue("@ID", row["ID"]);
                    cmd.ExecuteNonQuery();
                }
            }
            // Cost mode stops here and leaves PItem unwritten.
            if (mode == 1)
                return;

            // "[TaxGroupID], [UnitOfMeasure], …" becomes TaxGroupID, UnitOfMeasure, …: the
            // brackets are removed and the text is split on ", ".
            string[] names = PItemColumns.Replace("[", "").Replace("]", "").Split(new[] { ", " }, StringSplitOptions.None);
            foreach (DataRow row in ds.Tables["PItem"].Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent)) {
                SqlCommand cmd = new SqlCommand(null, cn, tr);
                // An Added row, such as Load creates for an item without a POA_Item row, is
                // inserted with every column in any mode. Mode 2 updates only UnitOfMeasure of a
                // stored row. Modes -1 and 0 update all nine columns.
                if (row.RowState == DataRowState.Added)
                    cmd.CommandText = "INSERT INTO [POA_Item] ([ID], " + PItemColumns + ") VALUES (@ID, @" + string.Join(", @", names) + ")";
                else if (mode == 2)
                    cmd.CommandText = "UPDATE [POA_Item] SET [UnitOfMeasure] = @UnitOfMeasure WHERE [ID] = @ID";
                else
                    cmd.CommandText = "UPDATE [POA_Item] SET " + string.Join(", ", Array.ConvertAll(names, n => "[" + n + "] = @" + n)) + " WHERE [ID] = @ID";
                cmd.Parameters.AddWithValue("@ID", row["ID"]);
                // All nine parameters are added in every case, even when the text uses only
                // @UnitOfMeasure. SQL Server accepts parameters that the text does not use.
                foreach (string name in names)
                    cmd.Parameters.AddWithValue("@" + name, row[name]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Stock, committed and open purchase quantities of the item (open: ordered, not received, on purchase orders neither closed nor void).</summary>
        public recItemStat CalcStat(int itemId, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(@"SELECT I.[ID], I.[Quantity], I.[QuantityCommitted],
                CAST(ISNULL((SELECT SUM(PE.[QuantityOrdered] - PE.[QuantityReceivedToDate]) FROM [PurchaseOrderEntry] PE
                    INNER JOIN [PurchaseOrder] PO ON PO.[ID] = PE.[PurchaseOrderID]
                    WHERE PE.[ItemID] = I.[ID] AND PO.[POType] = 0 AND PO.[Status] NOT IN (5, 8) AND PE.[QuantityOrdered] > PE.[QuantityReceivedToDate]), 0) AS float) AS [QtyPurchOpen]
                FROM [Item] I WHERE I.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", itemId);
            DataTable dt = new DataTable();
            new SqlDataAdapter(cmd).Fill(dt);

            recItemStat rec = new recItemStat();
            // An unknown item gives a record with default values, not null.
            if (dt.Rows.Count > 0) {
                DataRow row = dt.Rows[0];
                rec.ID = (int)row["ID"];
                rec.QtyStock = (double)row["Quantity"];
                rec.QtyCommitted = (double)row["QuantityCommitted"];
                rec.QtyPurchOpen = (double)row["QtyPurchOpen"];
            }
            return rec;
        }

        /// <summary>
        /// Tables[0]: MinQuantity, UOMID, UnitCost, CurrencyID: the supplier's price breaks of the item in force on
        /// that date, in local currency (CurrencyID 0) or in the currency asked for.
        /// </summary>
        public DataSet GetPrices(int itemId, int supplierId, int currencyId, DateTime date, SqlConnection cn) {
            // Prices stored with CurrencyID 0 come back alongside those in the requested currency.
            // Choosing among them by quantity break and currency is left to the caller.
            SqlCommand cmd = new SqlCommand(@"SELECT [MinQuantity], [UOMID], [UnitCost], [CurrencyID] FROM [POA_ItemPrice]
                WHERE [ItemID] = @ItemID AND [SupplierID] = @SupplierID AND ([CurrencyID] = 0 OR [CurrencyID] = @CurrencyID)
                AND ([StartingDate] IS NULL OR [StartingDate] <= @Date) AND ([EndingDate] IS NULL OR [EndingDate] >= @Date)", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            cmd.Parameters.AddWithValue("@CurrencyID", currencyId);
            cmd.Parameters.AddWithValue("@Date", date.Date);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Price");
            return ds;
        }

        /// <summary>The item's bin location ("" when the item is not found).</summary>
        public string GetBinLocationFromItemId(string connectionString, int itemId) {
            object bin = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "SELECT [BinLocation] FROM [Item] WHERE [ID] = @ID", new SqlParameter("@ID", itemId));
            // ExecuteScalar gives null when no item matches, which becomes "". A NULL BinLocation
            // arrives as DBNull and fails the string cast.
            return bin == null ? "" : (string)bin;
        }

        /// <summary>With unit dose on, a dose item is a child of its pack (Item.ParentItem); its costs follow the pack.</summary>
        public bool IsUnidoseItem(int itemId, SqlTransaction tr, bool unidoseEnabled) {
            // With unit dose off, the server is not queried at all.
            if (!unidoseEnabled)
                return false;
            // Any ParentItem other than 0 marks the item as a child. The check runs in the
            // caller's transaction.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [Item] WHERE [ID] = @ID AND [ParentItem] <> 0", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", itemId);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }
    }

    /// <summary>Advanced item update wizard (DbApp.DO.ItemUpdatewzd): one grid row per item, named by the
    /// layout's column names; each "New ..." column starts empty and a task writes the ones it owns that the
    /// user filled, all rows in the caller's transaction.</summary>
    public class doItemUpdatewzd {

        /// <summary>The grid's query; LoadItem adds the filter's WHERE.</summary>
        public string strdoUpdateItemWzdQuery = "SELECT [Item].[ID] AS [ID], [Item].[ItemLookupCode] AS [Item Lookup Code], [Item].[ItemType] AS [Item Type], " +
            "[Item].[Description] AS [Description], CAST(NULL AS nvarchar(30)) AS [New Description], " +
            "[Item].[ExtendedDescription] AS [Extended Description], CAST(NULL AS nvarchar(max)) AS [New Extended Description], " +
            "[Item].[SubDescription1] AS [Subdescription1], CAST(NULL AS nvarchar(30)) AS [New SubDescription1], " +
            "[Item].[SubDescription2] AS [SubDescription2], CAST(NULL AS nvarchar(30)) AS [New SubDescription2], " +
            "[Item].[SubDescription3] AS [SubDescription3], CAST(NULL AS nvarchar(30)) AS [New SubDescription3], " +
            "[Item].[Price] AS [Price], CAST(NULL AS money) AS [New Price], [Item].[PriceA] AS [PriceA], CAST(NULL AS money) AS [New PriceA], " +
            "[Item].[PriceB] AS [PriceB], CAST(NULL AS money) AS [New PriceB], [Item].[PriceC] AS [PriceC], CAST(NULL AS money) AS [New PriceC], " +
            "[Item].[Cost] AS [Cost], CAST(NULL AS money) AS [New Cost], [Item].[ReplacementCost] AS [Replacement Cost], CAST(NULL AS money) AS [New Replacement Cost], " +
            "[Item].[MSRP] AS [MSRP], CAST(NULL AS money) AS [New MSRP], [Item].[LowerBound] AS [Price Lower Bound], CAST(NULL AS money) AS [New Price Lower Bound], " +
            "[Item].[UpperBound] AS [Price Upper Bound], CAST(NULL AS money) AS [New Price Upper Bound], " +
            "CAST(CASE WHEN [Item].[Cost] = 0 THEN 0 ELSE ([Item].[Price] - [Item].[Cost]) * 100 / [Item].[Cost] END AS float) AS [% Cost], CAST(NULL AS float) AS [New % Cost], " +
            "CAST(CASE WHEN [Item].[Price] = 0 THEN 0 ELSE ([Item].[Price] - [Item].[Cost]) * 100 / [Item].[Price] END AS float) AS [% Price], CAST(NULL AS float) AS [New % Price], " +
            "CAST(CASE WHEN ISNULL([SupplierList].[Cost], 0) = 0 THEN 0 ELSE ([Item].[Price] - [SupplierList].[Cost]) * 100 / [SupplierList].[Cost] END AS float) AS [% Cost-Supplier], CAST(NULL AS float) AS [New % Cost-Supplier], " +
            "CAST(CASE WHEN [Item].[Price] = 0 THEN 0 ELSE ([Item].[Price] - ISNULL([SupplierList].[Cost], 0)) * 100 / [Item].[Price] END AS float) AS [% Price-Supplier], CAST(NULL AS float) AS [New % Price-Supplier], " +
            "[Item].[DepartmentID] AS [Department ID], [Department].[Code] AS [Department Code], [Department].[Name] AS [Department], CAST(NULL AS nvarchar(17)) AS [NewDepartmentCode], " +
            "[Item].[CategoryID] AS [Category ID], [Category].[Code] AS [Category Code], [Category].[Name] AS [Category], CAST(NULL AS nvarchar(17)) AS [NewCategoryCode], " +
            "[Item].[SupplierID] AS [Supplier ID], [Supplier].[Code] AS [SupplierCode], [Supplier].[SupplierName] AS [SupplierName], " +
            "[Supplier].[ContactName] AS [ContactName], [Supplier].[AccountNumber] AS [AccountNumber], " +
            "[SupplierList].[ReorderNumber] AS [Reorder Number], CAST(NULL AS nvarchar(25)) AS [NewReorderNumber], " +
            "[SupplierList].[Cost] AS [Supplier Cost], CAST(NULL AS money) AS [NewSupplierCost], " +
            "[SupplierList].[MinimumOrder] AS [MinimumOrder], CAST(NULL AS float) AS [NewMinimumOrder], " +
            "[SupplierList].[MasterPackQuantity] AS [MPQ], CAST(NULL AS int) AS [NewMPQ], " +
            "CAST(NULL AS int) AS [NewSupplierID], CAST(NULL AS bit) AS [NewIsSupplierPrimary], CAST(NULL AS bit) AS [IsNewSupplier], CAST(NULL AS money) AS [New Supplier Cost], " +
            "[Item].[RestockLevel] AS [Restock Level], CAST(NULL AS float) AS [New Restock Level], [Item].[ReorderPoint] AS [Reorder Point], CAST(NULL AS float) AS [New Reorder Point], " +
            "[Item].[Quantity] AS [Quantity], CAST(NULL AS float) AS [NewQuantity], CAST(NULL AS nvarchar(17)) AS [ReasonCode], " +
            "[ItemTax].[Code] AS [ItemTax], CAST(NULL AS nvarchar(4)) AS [NewItemTaxCode], " +
            "[Item].[BinLocation] AS [BinLocation], CAST(NULL AS nvarchar(20)) AS [NewBinLocation], " +
            "[Item].[BuydownPrice] AS [BuydownPrice], CAST(NULL AS money) AS [NewBuydownPrice], [Item].[BuydownQuantity] AS [BuydownQuantity], CAST(NULL AS float) AS [NewBuydownQuantity], " +
            "CAST(CASE WHEN [Item].[Inactive] = 0 THEN 'True' ELSE 'False' END AS nvarchar(5)) AS [ActiveString], CAST(NULL AS nvarchar(5)) AS [InactiveString], " +
            "[Item].[DoNotOrder] AS [MayNotBePlacedOnPurchaseOrder], CAST(NULL AS bit) AS [NewMayNotBePlacedOnPurchaseOrder], " +
            "[Item].[FoodStampable] AS [AcceptFoodStampsForItems], CAST(NULL AS bit) AS [NewAcceptFoodStampsForItems], " +
            "[Item].[NotDiscountable] AS [ItemIsNotDiscountableAtPOS], CAST(NULL AS bit) AS [NewItemIsNotDiscountableAtPOS], " +
            "[Item].[QuantityEntryNotAllowed] AS [QuantityEntryAtPOSNotAllowed], CAST(NULL AS bit) AS [NewQuantityEntryAtPOSNotAllowed], " +
            "[Item].[PriceMustBeEntered] AS [PriceMustBeEnteredAtPOS], CAST(NULL AS bit) AS [NewPriceMustBeEnteredAtPOS], " +
            "[Item].[Taxable] AS [ItemIsTaxable], CAST(NULL AS bit) AS [NewItemIsTaxable], [Item].[WebItem] AS [ItemIsAvailableOnWebsite], CAST(NULL AS bit) AS [NewItemIsAvailableOnWebsite], " +
            "[Item].[QuantityDiscountID] AS [QuantityDiscount], CAST(NULL AS int) AS [NewQuantityDiscountID], " +
            "[Item].[SalePrice] AS [SalePrice], CAST(NULL AS money) AS [New Sales Price], [Item].[SaleType] AS [Sales Type], CAST(NULL AS int) AS [New Sales Type], " +
            "[Item].[SaleStartDate] AS [SaleStartDate], CAST(NULL AS datetime) AS [New Sale Start Date], [Item].[SaleEndDate] AS [SaleEndDate], CAST(NULL AS datetime) AS [New Sale End Date], " +
            "[Item].[SaleScheduleID] AS [Sale Schedule], CAST(NULL AS int) AS [New Sale Schedule], " +
            "[Item].[BlockSalesType] AS [BlockSalesType], CAST(NULL AS int) AS [NewBlockSalesType], [Item].[BlockSalesReasonID] AS [BlockSalesReason], CAST(NULL AS int) AS [NewBlockSalesReason], " +
            "[Item].[BlockSalesScheduleID] AS [BlockSalesScheduleID], CAST(NULL AS int) AS [NewBlockSalesScheduleID], " +
            "[Item].[BlockSalesBeforeDate] AS [BlockSalesBeforeDate], CAST(NULL AS datetime) AS [NewBlockSalesBeforeDate], [Item].[BlockSalesAfterDate] AS [BlockSalesAfterDate], CAST(NULL AS datetime) AS [NewBlockSalesAfterDate], " +
            "[TagAlong].[ItemLookupCode] AS [TagAlongItemILC], CAST(NULL AS nvarchar(25)) AS [NewTagAlongItemILC], [Item].[TagAlongQuantity] AS [TagAlongQuantity], CAST(NULL AS float) AS [NewTagAlongQuantity], " +
            "[Parent].[ItemLookupCode] AS [ParentItemILC], CAST(NULL AS nvarchar(25)) AS [NewParentItemILC], [Item].[ParentQuantity] AS [ParentQuantity], CAST(NULL AS float) AS [NewParentQuantity], " +
            "[Item].[BarcodeFormat] AS [BarcodeFormatID], CAST(NULL AS smallint) AS [NewBarcodeFormatID], [Item].[UnitOfMeasure] AS [UnitOfMeasure], CAST(NULL AS nvarchar(4)) AS [NewUnitOfMeasure], " +
            "[Item].[MessageID] AS [ItemMessageID], CAST(NULL AS int) AS [NewItemMessageID], [Item].[CommissionMode] AS [CommissionMode], CAST(NULL AS int) AS [NewCommissionMode], " +
            "CAST(NULL AS money) AS [NewCommissionAmount], CAST(NULL AS real) AS [NewCommissionPercentSale], CAST(NULL AS real) AS [NewCommissionPercentProfit], CAST(NULL AS money) AS [NewCommissionMaximum] " +
            "FROM [Item] LEFT JOIN [Department] ON [Department].[ID] = [Item].[DepartmentID] LEFT JOIN [Category] ON [Category].[ID] = [Item].[CategoryID] " +
            "LEFT JOIN [Supplier] ON [Supplier].[ID] = [Item].[SupplierID] " +
            "LEFT JOIN [SupplierList] ON [SupplierList].[ItemID] = [Item].[ID] AND [SupplierList].[SupplierID] = [Item].[SupplierID] " +
            "LEFT JOIN [ItemTax] ON [ItemTax].[ID] = [Item].[TaxID] LEFT JOIN [Item] [TagAlong] ON [TagAlong].[ID] = [Item].[TagAlongItem] " +
            "LEFT JOIN [Item] [Parent] ON [Parent].[ID] = [Item].[ParentItem]";

        /// <summary>Rows changed; the connection may come closed and is then opened for the call.</summary>
        public int UpdateLayoutField(SqlConnection cn, string xml, int userId) {
            SqlCommand cmd = new SqlCommand("UPDATE [POP_ItemWzdLayout] SET [Layout] = @Layout WHERE [UserID] = @UserID", cn);
            cmd.Parameters.AddWithValue("@Layout", xml);
            cmd.Parameters.AddWithValue("@UserID", userId);
            // Returns 0 when the user has no layout row yet; InsertLayoutField adds one.
            return Execute(cmd);
        }

        public int InsertLayoutField(SqlConnection cn, string xml, int userId) {
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_ItemWzdLayout] ([UserID], [Layout]) VALUES (@UserID, @Layout)", cn);
            cmd.Parameters.AddWithValue("@UserID", userId);
            cmd.Parameters.AddWithValue("@Layout", xml);
            return Execute(cmd);
        }

        private static int Execute(SqlCommand cmd) {
            // A connection passed in closed is opened here and closed again afterwards. One
            // already open is left open, so the caller's connection ends in the state it started
            // in.
            bool open = cmd.Connection.State == ConnectionState.Closed;
            if (open) cmd.Connection.Open();
            try {
                return cmd.ExecuteNonQuery();
            } finally {
                if (open) cmd.Connection.Close();
            }
        }

        /// <summary>The user's layout XML, "" when none.</summary>
        public string GetLayoutField(SqlConnection cn, int userId) {
            SqlCommand cmd = new SqlCommand("SELECT [Layout] FROM [POP_ItemWzdLayout] WHERE [UserID] = @UserID", cn);
            cmd.Parameters.AddWithValue("@UserID", userId);
            DataTable dt = new DataTable("ItemWzdLayout");
            new SqlDataAdapter(cmd).Fill(dt);
            // A user with no row gets "". A NULL Layout gives "" as well, because DBNull's
            // ToString is empty.
            return dt.Rows.Count > 0 ? dt.Rows[0]["Layout"].ToString() : "";
        }

        /// <summary>Table Item: the grid rows of the items the filter selects, by item lookup code.</summary>
        public DataSet LoadItem(rrFilterQuery query, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(strdoUpdateItemWzdQuery, cn);
            // query.Where is appended as SQL text, with its values bound as parameters. The filter
            // has to use the table names of the grid query, such as [Item], [Supplier] or
            // [SupplierList].
            if (query != null && query.Where.Length > 0) {
                cmd.CommandText += " WHERE " + query.Where;
                foreach (KeyValuePair<string, object> p in query.Parameters)
                    cmd.Parameters.AddWithValue(p.Key, p.Value);
            }
            cmd.CommandText += " ORDER BY [Item].[ItemLookupCode]";
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Item");
            return ds;
        }

        /// <summary>The grid's rows in a set of their own (a table belongs to one set only).</summary>
        public DataSet UpdateDataset(DataTable dt) {
            // Copy keeps each row's state (Added, Modified, Deleted) along with its data. The copy
            // belongs to no set yet, so it can be added to the new one.
            DataSet ds = new DataSet();
            ds.Tables.Add(dt.Copy());
            return ds;
        }

        /// <summary>Every task over the rows: writes all the New columns the user filled.</summary>
        public void UpdateDetails(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            // The tasks run one after another on the same rows, so a row with several New columns
            // filled is written once by each task that owns one of them. A ValidationException in
            // any task stops the remaining tasks; whether the earlier writes stay is decided by
            // the caller's transaction.
            UpdateDetailsForTask110(ds, cn, tr); UpdateDetailsForTask120(ds, cn, tr); UpdateDetailsForTask130(ds, cn, tr);
            UpdateDetailsForTask140(ds, cn, tr); UpdateDetailsForTask150(ds, cn, tr); UpdateDetailsForTask160(ds, cn, tr);
            UpdateDetailsForTask170(ds, cn, tr); UpdateDetailsForTask180(ds, cn, tr); UpdateDetailsForTask200(ds, cn, tr);
            UpdateDetailsForTask210(ds, cn, tr); UpdateDetailsForTask1010(ds, cn, tr); UpdateDetailsForTask1030(ds, cn, tr);
            UpdateDetailsForTask1040(ds, cn, tr); UpdateDetailsForTask1060(ds, cn, tr); UpdateDetailsForTask1070(ds, cn, tr);
            UpdateDetailsForTask1080(ds, cn, tr); UpdateDetailsForTask1120(ds, cn, tr); UpdateDetailsForTask1130(ds, cn, tr);
            UpdateDetailsForTask1150(ds, cn, tr); UpdateDetailsForTask1180(ds, cn, tr); UpdateDetailsForTask1190(ds, cn, tr);
            UpdateDetailsForTask1200(ds, cn, tr); UpdateDetailsForTask1220(ds, cn, tr); UpdateDetailsForTask1230(ds, cn, tr);
            UpdateDetailsForTask1240(ds, cn, tr); UpdateDetailsForTask1260(ds, cn, tr); UpdateDetailsForTask5000(ds, cn, tr);
            UpdateDetailsForTask5020(ds, cn, tr); UpdateDetailsForTask5030(ds, cn, tr); UpdateDetailsForTask5040(ds, cn, tr);
            UpdateDetailsForTask5050(ds, cn, tr); UpdateDetailsForTask5070(ds, cn, tr); UpdateDetailsForTask5080(ds, cn, tr);
            UpdateDetailsForTask5090(ds, cn, tr);
        }

        /// <summary>The item's ID, 0 when no item has the code.</summary>
        public int GetItemIDBaseOnItemLookupCode(SqlConnection cn, string itemLookupCode) {
            // Scalar turns DBNull into null, and ExecuteScalar gives null for no row, so ?? 0
            // covers both cases.
            return Convert.ToInt32(Scalar(cn, null, "SELECT [ID] FROM [Item] WHERE [ItemLookupCode] = @Code", itemLookupCode) ?? 0);
        }

        /// <summary>IDs of the suppliers in the item's supplier list.</summary>
        public List<int> GetItemSupplierList(SqlConnection cn, int itemId) {
            SqlCommand cmd = new SqlCommand("SELECT [SupplierID] FROM [SupplierList] WHERE [ItemID] = @ItemID ORDER BY [SupplierID]", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            List<int> list = new List<int>();
            // Runs without a transaction; the connection must already be open for ExecuteReader.
            using (SqlDataReader dr = cmd.ExecuteReader()) {
                while (dr.Read()) list.Add(Convert.ToInt32(dr[0]));
            }
            return list;
        }

        /// <summary>The supplier's ID, 0 when no supplier has the code.</summary>
        public int GetSupplierID(SqlConnection cn, string supplierCode) {
            return Convert.ToInt32(Scalar(cn, null, "SELECT [ID] FROM [Supplier] WHERE [Code] = @Code", supplierCode) ?? 0);
        }

        /// <summary>Columns ID, Code, SupplierName of the suppliers with that name, by code.</summary>
        public DataTable GetSupplierBasedOnName(SqlConnection cn, string supplierName) {
            // Names are matched exactly. Several suppliers with the same name all come back,
            // ordered by code.
            SqlCommand cmd = new SqlCommand("SELECT [ID], [Code], [SupplierName] FROM [Supplier] WHERE [SupplierName] = @SupplierName ORDER BY [Code]", cn);
            cmd.Parameters.AddWithValue("@SupplierName", supplierName);
            DataTable dt = new DataTable("Supplier");
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        #region Tasks
        // Each task writes, for every grid row, the New columns it owns that hold a value (pairs of grid
        // column, table column); a code the user typed is turned into its ID first and an unknown one throws,
        // so the caller's transaction rolls the whole task back.

        /// <summary>Price.</summary>
        public void UpdateDetailsForTask110(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "New Price", "Price"); }
        /// <summary>Price levels A, B, C.</summary>
        public void UpdateDetailsForTask120(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "New PriceA", "PriceA", "New PriceB", "PriceB", "New PriceC", "PriceC"); }
        /// <summary>Cost and replacement cost.</summary>
        public void UpdateDetailsForTask130(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "New Cost", "Cost", "New Replacement Cost", "ReplacementCost"); }
        /// <summary>Cost and reorder number at the row's supplier.</summary>
        public void UpdateDetailsForTask140(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateSupplierItems(ds, tr, "NewSupplierCost", "Cost", "NewReorderNumber", "ReorderNumber"); }
        /// <summary>Price from the item cost and a markup on cost (% Cost).</summary>
        public void UpdateDetailsForTask150(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdatePriceByMargin(ds, tr, "New % Cost", false, false); }
        /// <summary>Price from the item cost and a margin on price (% Price).</summary>
        public void UpdateDetailsForTask160(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdatePriceByMargin(ds, tr, "New % Price", true, false); }
        /// <summary>Price from the supplier's cost and a markup on cost.</summary>
        public void UpdateDetailsForTask170(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdatePriceByMargin(ds, tr, "New % Cost-Supplier", false, true); }
        /// <summary>Price from the supplier's cost and a margin on price.</summary>
        public void UpdateDetailsForTask180(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdatePriceByMargin(ds, tr, "New % Price-Supplier", true, true); }
        /// <summary>MSRP and the price bounds.</summary>
        public void UpdateDetailsForTask200(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "New MSRP", "MSRP", "New Price Lower Bound", "LowerBound", "New Price Upper Bound", "UpperBound");
        }
        /// <summary>Sale price, type, dates and schedule.</summary>
        public void UpdateDetailsForTask210(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "New Sales Price", "SalePrice", "New Sales Type", "SaleType", "New Sale Start Date", "SaleStartDate",
                "New Sale End Date", "SaleEndDate", "New Sale Schedule", "SaleScheduleID");
        }
        /// <summary>Descriptions.</summary>
        public void UpdateDetailsForTask1010(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "New Description", "Description", "New Extended Description", "ExtendedDescription",
                "New SubDescription1", "SubDescription1", "New SubDescription2", "SubDescription2", "New SubDescription3", "SubDescription3");
        }
        /// <summary>Department and category, by code.</summary>
        public void UpdateDetailsForTask1030(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewDepartmentCode", "DepartmentID", "NewCategoryCode", "CategoryID");
        }
        /// <summary>Item tax, by code.</summary>
        public void UpdateDetailsForTask1040(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewItemTaxCode", "TaxID");
        }
        /// <summary>Restock level and reorder point.</summary>
        public void UpdateDetailsForTask1060(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "New Restock Level", "RestockLevel", "New Reorder Point", "ReorderPoint"); }
        /// <summary>Quantity on hand, with a stock adjustment logged for the difference and its reason.</summary>
        public void UpdateDetailsForTask1070(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            foreach (DataRow row in Rows(ds, "NewQuantity")) {
                // A grid without a ReasonCode value logs reason 0. A code that matches no
                // ReasonCode row throws, and the item's quantity is not changed.
                object reason = Has(row, "ReasonCode") ? Scalar(tr.Connection, tr, "SELECT [ID] FROM [ReasonCode] WHERE [Code] = @Code", row["ReasonCode"]) : 0;
                if (reason == null) throw new ValidationException(Convert.ToString(row["ReasonCode"]), "ReasonCode");
                // The log row is inserted before the UPDATE, so @Quantity − [Quantity] still uses
                // the old quantity: 12 on hand and a new quantity of 10 logs −2. With the two
                // statements swapped, the logged difference would always be 0.
                SqlCommand cmd = new SqlCommand("INSERT INTO [InventoryTransferLog] ([Type], [ItemID], [Quantity], [ComputedQuantity], [Cost], [ReasonCodeID], [DateTransferred]) " +
                    "SELECT @Type, [ID], @Quantity - [Quantity], @Quantity - [Quantity], [Cost], @ReasonCodeID, GETDATE() FROM [Item] WHERE [ID] = @ItemID; " +
                    "UPDATE [Item] SET [Quantity] = @Quantity, [LastUpdated] = GETDATE() WHERE [ID] = @ItemID", tr.Connection, tr);
                cmd.Parameters.AddWithValue("@Type", (int)InventoryTransferType.StockAdjust);
                cmd.Parameters.AddWithValue("@Quantity", Convert.ToDouble(row["NewQuantity"]));
                cmd.Parameters.AddWithValue("@ReasonCodeID", Convert.ToInt32(reason));
                cmd.Parameters.AddWithValue("@ItemID", row["ID"]);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>Bin location.</summary>
        public void UpdateDetailsForTask1080(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewBinLocation", "BinLocation"); }
        /// <summary>Buydown price and quantity.</summary>
        public void UpdateDetailsForTask1120(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewBuydownPrice", "BuydownPrice", "NewBuydownQuantity", "BuydownQuantity"); }
        /// <summary>Active or inactive: InactiveString "True" makes the item inactive.</summary>
        public void UpdateDetailsForTask1130(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            // Convert.ToBoolean accepts "True" and "False" in any letter case; any other non-empty
            // text throws FormatException.
            foreach (DataRow row in Rows(ds, "InactiveString"))
                if (Convert.ToString(row["InactiveString"]).Length > 0)
                    UpdateRow(tr, row, "Item", new Dictionary<string, object> { { "Inactive", Convert.ToBoolean(row["InactiveString"]) } });
        }
        /// <summary>May not be placed on a purchase order.</summary>
        public void UpdateDetailsForTask1150(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewMayNotBePlacedOnPurchaseOrder", "DoNotOrder"); }
        /// <summary>Food stamps accepted.</summary>
        public void UpdateDetailsForTask1180(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewAcceptFoodStampsForItems", "FoodStampable"); }
        /// <summary>Not discountable at the POS.</summary>
        public void UpdateDetailsForTask1190(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewItemIsNotDiscountableAtPOS", "NotDiscountable"); }
        /// <summary>No quantity entry at the POS.</summary>
        public void UpdateDetailsForTask1200(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewQuantityEntryAtPOSNotAllowed", "QuantityEntryNotAllowed"); }
        /// <summary>Price must be entered at the POS.</summary>
        public void UpdateDetailsForTask1220(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewPriceMustBeEnteredAtPOS", "PriceMustBeEntered"); }
        /// <summary>Taxable.</summary>
        public void UpdateDetailsForTask1230(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewItemIsTaxable", "Taxable"); }
        /// <summary>Available on the web site.</summary>
        public void UpdateDetailsForTask1240(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewItemIsAvailableOnWebsite", "WebItem"); }
        /// <summary>Quantity discount.</summary>
        public void UpdateDetailsForTask1260(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewQuantityDiscountID", "QuantityDiscountID"); }
        /// <summary>Sales blocking: type, reason, schedule and dates.</summary>
        public void UpdateDetailsForTask5000(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewBlockSalesType", "BlockSalesType", "NewBlockSalesReason", "BlockSalesReasonID", "NewBlockSalesScheduleID", "BlockSalesScheduleID",
                "NewBlockSalesBeforeDate", "BlockSalesBeforeDate", "NewBlockSalesAfterDate", "BlockSalesAfterDate");
        }
        /// <summary>Minimum order and master pack quantity at the row's supplier.</summary>
        public void UpdateDetailsForTask5020(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateSupplierItems(ds, tr, "NewMinimumOrder", "MinimumOrder", "NewMPQ", "MasterPackQuantity"); }
        /// <summary>Tag-along item, by lookup code, and its quantity.</summary>
        public void UpdateDetailsForTask5030(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewTagAlongItemILC", "TagAlongItem", "NewTagAlongQuantity", "TagAlongQuantity");
        }
        /// <summary>Parent item, by lookup code, and the quantity taken from it.</summary>
        public void UpdateDetailsForTask5040(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewParentItemILC", "ParentItem", "NewParentQuantity", "ParentQuantity");
        }
        /// <summary>Adds a supplier to the item's list (IsNewSupplier, with New Supplier Cost) and makes it the
        /// primary supplier when NewIsSupplierPrimary.</summary>
        public void UpdateDetailsForTask5050(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            foreach (DataRow row in Rows(ds, "NewSupplierID")) {
                // A SupplierList row is added only when IsNewSupplier is true; otherwise the
                // supplier is assumed to be listed already. Without New Supplier Cost, the cost is
                // 0.
                if (Has(row, "IsNewSupplier") && Convert.ToBoolean(row["IsNewSupplier"])) {
                    SqlCommand cmd = new SqlCommand("INSERT INTO [SupplierList] ([ItemID], [SupplierID], [Cost]) VALUES (@ItemID, @SupplierID, @Cost)", tr.Connection, tr);
                    cmd.Parameters.AddWithValue("@ItemID", row["ID"]);
                    cmd.Parameters.AddWithValue("@SupplierID", row["NewSupplierID"]);
                    cmd.Parameters.AddWithValue("@Cost", Has(row, "New Supplier Cost") ? Convert.ToDecimal(row["New Supplier Cost"]) : 0m);
                    cmd.ExecuteNonQuery();
                }
                // Making the supplier primary does not depend on the insert, so a supplier already
                // listed can become primary without a new row.
                if (Has(row, "NewIsSupplierPrimary") && Convert.ToBoolean(row["NewIsSupplierPrimary"]))
                    UpdateRow(tr, row, "Item", new Dictionary<string, object> { { "SupplierID", row["NewSupplierID"] } });
            }
        }
        /// <summary>Barcode format and unit of measure.</summary>
        public void UpdateDetailsForTask5070(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewBarcodeFormatID", "BarcodeFormat", "NewUnitOfMeasure", "UnitOfMeasure"); }
        /// <summary>Item message.</summary>
        public void UpdateDetailsForTask5080(DataSet ds, SqlConnection cn, SqlTransaction tr) { UpdateItems(ds, tr, "NewItemMessageID", "MessageID"); }
        /// <summary>Commission mode and its amount, percentages and maximum.</summary>
        public void UpdateDetailsForTask5090(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            UpdateItems(ds, tr, "NewCommissionMode", "CommissionMode", "NewCommissionAmount", "CommissionAmount", "NewCommissionPercentSale", "CommissionPercentSale",
                "NewCommissionPercentProfit", "CommissionPercentProfit", "NewCommissionMaximum", "CommissionMaximum");
        }

        /// <summary>The grid columns holding a code, and the query giving the ID written in its place.</summary>
        private static readonly Dictionary<string, string> CodeLookups = new Dictionary<string, string> {
            { "NewDepartmentCode", "SELECT [ID] FROM [Department] WHERE [Code] = @Code" },
            { "NewCategoryCode", "SELECT [ID] FROM [Category] WHERE [Code] = @Code" },
            { "NewItemTaxCode", "SELECT [ID] FROM [ItemTax] WHERE [Code] = @Code" },
            { "NewTagAlongItemILC", "SELECT [ID] FROM [Item] WHERE [ItemLookupCode] = @Code" },
            { "NewParentItemILC", "SELECT [ID] FROM [Item] WHERE [ItemLookupCode] = @Code" }
        };

        /// <summary>Item columns from (grid column, Item column) pairs.</summary>
        private static void UpdateItems(DataSet ds, SqlTransaction tr, params string[] columns) {
            // Every grid row is visited. A row with none of the task's columns filled yields an
            // empty dictionary, which UpdateRow skips.
            foreach (DataRow row in Rows(ds, null)) {
                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int i = 0; i < columns.Length; i += 2) {
                    if (!Has(row, columns[i])) continue;
                    string lookup;
                    // A code column is replaced by the ID its lookup returns; other columns are
                    // written as entered. For example, a NewDepartmentCode of D1 is turned into
                    // the ID of Department D1 and written to DepartmentID.
                    object value = CodeLookups.TryGetValue(columns[i], out lookup) ? Scalar(tr.Connection, tr, lookup, row[columns[i]]) : row[columns[i]];
                    // For a plain column, the value cannot be null here because Has has already
                    // rejected DBNull, so only a failed lookup throws.
                    if (value == null) throw new ValidationException(Convert.ToString(row[columns[i]]), columns[i]);
                    values[columns[i + 1]] = value;
                }
                UpdateRow(tr, row, "Item", values);
            }
        }

        /// <summary>SupplierList columns of the item at the row's supplier (Supplier ID).</summary>
        private static void UpdateSupplierItems(DataSet ds, SqlTransaction tr, params string[] columns) {
            // Unlike UpdateItems, no code is looked up: values go to SupplierList as entered.
            foreach (DataRow row in Rows(ds, null)) {
                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int i = 0; i < columns.Length; i += 2)
                    if (Has(row, columns[i])) values[columns[i + 1]] = row[columns[i]];
                UpdateRow(tr, row, "SupplierList", values);
            }
        }

        /// <summary>Price = cost × (1 + m/100) for a markup on cost, cost / (1 − m/100) for a margin on price
        /// (below 100), to the cent; the cost is the item's or its cost at the row's supplier.</summary>
        private static void UpdatePriceByMargin(DataSet ds, SqlTransaction tr, string column, bool onPrice, bool supplierCost) {
            foreach (DataRow row in Rows(ds, column)) {
                // Example: a markup of 25 on a cost of 8.00 gives 8.00 × 1.25 = 10.00, and a
                // margin of 20 on the same cost gives 8.00 / 0.80 = 10.00.
                decimal margin = Convert.ToDecimal(row[column]);
                // A margin of 100 would divide by zero and one above 100 would give a negative
                // price, so both are refused before any read.
                if (onPrice && margin >= 100) throw new ValidationException(Convert.ToString(margin), column);
                // For the supplier cost, the row's Supplier ID is bound as @Code and the item ID
                // as @ItemID. A missing cost counts as 0, which makes the price 0.
                object cost = supplierCost
                    ? Scalar(tr.Connection, tr, "SELECT [Cost] FROM [SupplierList] WHERE [ItemID] = @ItemID AND [SupplierID] = @Code", row["Supplier ID"], row["ID"])
                    : Scalar(tr.Connection, tr, "SELECT [Cost] FROM [Item] WHERE [ID] = @Code", row["ID"]);
                decimal price = onPrice ? Convert.ToDecimal(cost ?? 0m) / (1 - margin / 100) : Convert.ToDecimal(cost ?? 0m) * (1 + margin / 100);
                // Rounded away from zero: 10.125 becomes 10.13, not the 10.12 that banker's
                // rounding would give.
                UpdateRow(tr, row, "Item", new Dictionary<string, object> { { "Price", Math.Round(price, 2, MidpointRounding.AwayFromZero) } });
            }
        }

        /// <summary>UPDATE of the row's Item (by ID) or of its SupplierList row (by ID and Supplier ID).</summary>
        private static void UpdateRow(SqlTransaction tr, DataRow row, string table, Dictionary<string, object> values) {
            // Nothing filled means no statement is sent.
            if (values.Count == 0) return;
            SqlCommand cmd = new SqlCommand("", tr.Connection, tr);
            List<string> sets = new List<string>();
            // Keys come from the task's fixed column pairs, never from cell values; only the
            // values travel as parameters.
            foreach (KeyValuePair<string, object> v in values) {
                sets.Add("[" + v.Key + "] = @" + v.Key);
                cmd.Parameters.AddWithValue("@" + v.Key, v.Value);
            }
            cmd.Parameters.AddWithValue("@ItemID", row["ID"]);
            // Item rows also get LastUpdated from the server clock; SupplierList rows get no such
            // stamp here.
            if (table == "Item") {
                cmd.CommandText = "UPDATE [Item] SET " + string.Join(", ", sets) + ", [LastUpdated] = GETDATE() WHERE [ID] = @ItemID";
            } else {
                cmd.CommandText = "UPDATE [SupplierList] SET " + string.Join(", ", sets) + " WHERE [ItemID] = @ItemID AND [SupplierID] = @SupplierID";
                // The supplier comes from the row's Supplier ID, the item's primary supplier at
                // load time, not from NewSupplierID.
                cmd.Parameters.AddWithValue("@SupplierID", row["Supplier ID"]);
            }
            cmd.ExecuteNonQuery();
        }

        /// <summary>The grid rows, those with a value in column when one is named.</summary>
        private static IEnumerable<DataRow> Rows(DataSet ds, string column) {
            // Deleted rows are skipped, since reading their current values would throw.
            foreach (DataRow row in ds.Tables[0].Rows)
                if (row.RowState != DataRowState.Deleted && (column == null || Has(row, column))) yield return row;
        }

        private static bool Has(DataRow row, string column) {
            // A column missing from the grid counts as empty, so a layout without it skips that
            // field instead of failing.
            return row.Table.Columns.Contains(column) && !(row[column] is DBNull);
        }

        /// <summary>First value of a query on @Code (and @ItemID), null when no row.</summary>
        private static object Scalar(SqlConnection cn, SqlTransaction tr, string sql, object code, object itemId = null) {
            SqlCommand cmd = new SqlCommand(sql, cn, tr);
            cmd.Parameters.AddWithValue("@Code", code);
            if (itemId != null) cmd.Parameters.AddWithValue("@ItemID", itemId);
            object value = cmd.ExecuteScalar();
            // DBNull becomes null, so callers test one value for both a missing row and a NULL
            // column; a missing row already comes back as null from ExecuteScalar.
            return value is DBNull ? null : value;
        }
        #endregion
    }

    /// <summary>BACKUP DATABASE on the server (DbApp.DO.BackupDatabase).</summary>
    public class doBackupDatabase {

        public int BackupDatabase(SqlConnection cn, string database, string filePath) {
            // The database name and path are passed as parameters, which BACKUP DATABASE accepts
            // as variables. The path is on the SQL Server machine's disk.
            SqlCommand cmd = new SqlCommand("BACKUP DATABASE @Database TO DISK = @Path", cn);
            cmd.Parameters.AddWithValue("@Database", database);
            cmd.Parameters.AddWithValue("@Path", filePath);
            // ExecuteNonQuery returns -1 for a statement that affects no rows, such as a backup.
            return cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Back-office options, masks, rounding row and unique numbers (DbApp.DO.CommandBBConfig).</summary>
    public class doCommandBBConfig {

        /// <summary>Three non-null strings of the item, for the number mask.</summary>
        public SqlDataReader GetItemInfo(SqlConnection cn, int itemId) {
            // ISNULL gives empty codes for an item without a category or department. The caller
            // owns the returned reader and has to close it before the connection can run another
            // command.
            SqlCommand cmd = new SqlCommand("SELECT ISNULL([Category].[Code], ''), ISNULL([Department].[Code], ''), [Item].[ItemLookupCode] FROM [Item] " +
                "LEFT JOIN [Category] ON [Category].[ID] = [Item].[CategoryID] LEFT JOIN [Department] ON [Department].[ID] = [Item].[DepartmentID] " +
                "WHERE [Item].[ID] = @ItemID", cn);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            return cmd.ExecuteReader();
        }

        /// <summary>A new number from the identity of POP_UniqueNumber (numeric, as SCOPE_IDENTITY gives it).</summary>
        public object GetUniqueNumberSimple(SqlConnection cn) {
            // Runs without a transaction and without a cast; the caller converts the value.
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_UniqueNumber] DEFAULT VALUES; SELECT SCOPE_IDENTITY()", cn);
            return cmd.ExecuteScalar();
        }

        public int GetUniqueNumberWithTr(SqlConnection cn) {
            // Commits its own transaction right away, so the number stays taken whatever the
            // caller does next. The connection must be open and must not already have a
            // transaction.
            SqlTransaction tr = cn.BeginTransaction();
            SqlCommand cmd = new SqlCommand("INSERT INTO [POP_UniqueNumber] DEFAULT VALUES; SELECT SCOPE_IDENTITY()", cn, tr);
            int number = Convert.ToInt32(cmd.ExecuteScalar());
            tr.Commit();
            return number;
        }

        /// <summary>Column Data: the rounding text.</summary>
        public DataTable GetFBConfig(SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("SELECT [Data] FROM [POP_FBConfig] WHERE [Type] = @Type", cn);
            // Type 100 is the row this class reads and writes; doCommandPOToInvoiceConfig keeps
            // its options in the same table under Type 101.
            cmd.Parameters.AddWithValue("@Type", 100);
            DataTable dt = new DataTable("FBConfig");
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        /// <summary>Column Options: the options XML.</summary>
        public SqlDataReader SelectConfig(SqlConnection cn) {
            // No WHERE: every row of RRBB_Configuration comes back.
            return new SqlCommand("SELECT [Options] FROM [RRBB_Configuration]", cn).ExecuteReader();
        }

        public void UpdateMask(SqlTransaction tr, string mask, string separator, long startNo, string constant1, string constant2, string constant3, int type) {
            // Changes the mask row of that Type. With no such row nothing changes, and InsertMask
            // adds one.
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
            // Adds a row without checking for an existing one of the same Type.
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
            // A result of 0 means the Type 100 row does not exist yet; InsertFBConfig can add it
            // in the same transaction.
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

        /// <summary>
        /// Rows of this class share POP_FBConfig with the rounding row (Type 100) and are told
        /// apart by Type.
        /// </summary>
        private const int ConfigType = 101;

        public int UpdateConfig(SqlConnection cn, string options) {
            // Returns the rows changed; 0 means no Type 101 row exists yet, which InsertConfig
            // adds. Neither method takes a transaction.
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
            // Data is aliased to Options, so this reader has the same column name as the other
            // SelectConfig methods.
            SqlCommand cmd = new SqlCommand("SELECT [Data] AS [Options] FROM [POP_FBConfig] WHERE [Type] = @Type", cn);
            cmd.Parameters.AddWithValue("@Type", ConfigType);
            return cmd.ExecuteReader();
        }
    }

    /// <summary>Unit-dose options row: RRUD_Configuration, which receipts read too (DbApp.DO.UnidoseConfig).</summary>
    public class doUnidoseConfig {

        public int UpdateConfig(SqlConnection cn, string options) {
            // No WHERE: every row of RRUD_Configuration gets the options, and 0 rows changed means
            // the table is empty.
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
