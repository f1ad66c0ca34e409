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

        private static readonly doTable orderTable = new doTable("POD_Order", true,
            "StoreID", "LinkID", "RmsID", "LastUpdated", "DocType", "DocSource", "DocOption", "Number", "Status", "DelStatus", "InvStatus",
            "AllocationID", "POType", "SupplierID", "SupplierTaxID", "DateCreated", "OrderDate", "RequiredDate", "DatePlaced", "LocationType",
            "LocationID", "Reference", "AddrTo", "ShipToID", "ShipTo", "PurchaserID", "Requisitioner", "ShipViaID", "FOBPoint", "Freight",
            "PayTermID", "CurrencyID", "ExchangeRate", "InvDiscMode", "InvDiscValue", "Comment", "ExternalDocNo", "SupplierDocNo",
            "SupplierDelNo", "SupplierDelDate", "SupplierInvNo", "SupplierInvDate", "SupplierInvAmt", "PostingComment", "TotalAmount",
            "TotalTax", "OtherStoreID");

        private static readonly doTable entryTable = new doTable("POD_OrderEntry", true,
            "OrderID", "LineType", "StoreID", "LinkID", "RmsID", "LastUpdated", "LineNumber", "DepartmentID", "CategoryID", "EntryType",
            "EntryID", "ItemType", "OrderNumber", "Description", "UOMID", "Quantity", "QtyReceived", "QtyToReceive", "QtyInvoiced",
            "QtyToInvoice", "QtyPerUOM", "MPQ", "UnitCost", "UnitAmount", "LineDiscRate", "BIDPrice", "UnitCostRMS", "ExtendedCost",
            "ItemTaxID", "TaxRate", "LinkedEntryID", "ParentEntryID", "InventoryOfflineID", "Comment", "NewPrice");

        private static readonly doTable serialTable = new doTable("POD_OrderSerial", true,
            "EntryID", "SerialID", "StoreID", "SerialNumber1", "SerialNumber2", "SerialNumber3", "InventoryOfflineID", "DateCreated");

        /// <summary>Fills Order (with the names of its supplier, purchaser, ship-via, pay term, currency and customer),
        /// OrderEntry (with item, department, category, unit and tax codes and the item's stock figures; matrix header
        /// lines left out when hideMatrixHeader) and SerialEntry.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn, bool hideMatrixHeader) {
            SqlCommand cmd = new SqlCommand(@"SELECT O.*, S.[Code] AS [SupplierCode], S.[SupplierName], P.[Code] AS [PurchaserCode],
                P.[Name] AS [PurchaserName], V.[Code] AS [ShipViaCode], V.[Name] AS [ShipViaName], T.[Code] AS [PayTermCode],
                T.[Name] AS [PayTermName], C.[Code] AS [CurrencyCode], CU.[AccountNumber] AS [LocationCode]
                FROM [POD_Order] O LEFT JOIN [Supplier] S ON S.[ID] = O.[SupplierID] LEFT JOIN [POA_Purchaser] P ON P.[ID] = O.[PurchaserID]
                LEFT JOIN [POA_ShipVia] V ON V.[ID] = O.[ShipViaID] LEFT JOIN [POA_PayTerm] T ON T.[ID] = O.[PayTermID]
                LEFT JOIN [Currency] C ON C.[ID] = O.[CurrencyID] LEFT JOIN [Customer] CU ON CU.[ID] = O.[LocationID]
                WHERE O.[ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["Order"], cmd);

            cmd = new SqlCommand(@"SELECT E.*, D.[Code] AS [DepartmentCode], D.[Name] AS [DepartmentName], CA.[Code] AS [CategoryCode],
                CA.[Name] AS [CategoryName], CASE E.[EntryType] WHEN @Charge THEN CH.[Code] WHEN @Matrix THEN IC.[ItemLookupCode] ELSE I.[ItemLookupCode] END AS [EntryCode],
                U.[Code] AS [UOMCode], X.[Code] AS [ItemTaxCode], I.[RestockLevel] AS [ItemRestockLevel], I.[ReorderPoint] AS [ItemReorderPoint],
                I.[Quantity] AS [ItemQtyOnHand], I.[QuantityCommitted] AS [ItemQtyCommitted], I.[ExtendedDescription], I.[SubDescription1],
                I.[SubDescription2], I.[SubDescription3], I.[Price], I.[Inactive]
                FROM [POD_OrderEntry] E LEFT JOIN [Item] I ON I.[ID] = E.[EntryID] AND E.[EntryType] NOT IN (@Charge, @Matrix)
                LEFT JOIN [POA_Charge] CH ON CH.[ID] = E.[EntryID] AND E.[EntryType] = @Charge
                LEFT JOIN [ItemClass] IC ON IC.[ID] = E.[EntryID] AND E.[EntryType] = @Matrix
                LEFT JOIN [Department] D ON D.[ID] = E.[DepartmentID] LEFT JOIN [Category] CA ON CA.[ID] = E.[CategoryID]
                LEFT JOIN [POA_UOM] U ON U.[ID] = E.[UOMID] LEFT JOIN [ItemTax] X ON X.[ID] = E.[ItemTaxID]
                WHERE E.[OrderID] = @ID AND (@HideMatrixHeader = 0 OR E.[EntryType] <> @Matrix)", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.Parameters.AddWithValue("@Charge", (int)OrderEntryType.Charge);
            cmd.Parameters.AddWithValue("@Matrix", (int)OrderEntryType.Matrix);
            cmd.Parameters.AddWithValue("@HideMatrixHeader", hideMatrixHeader);
            doTable.Fill(ds.Tables["OrderEntry"], cmd);

            cmd = new SqlCommand(@"SELECT S.* FROM [POD_OrderSerial] S INNER JOIN [POD_OrderEntry] E ON E.[ID] = S.[EntryID]
                WHERE E.[OrderID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["SerialEntry"], cmd);
        }

        /// <summary>Inserts, updates and deletes the order, entry and serial rows; new rows take their identities.</summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Order", orderTable), Tuple.Create("OrderEntry", entryTable),
                Tuple.Create("SerialEntry", serialTable));
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand(@"DELETE FROM [POD_OrderSerial] WHERE [EntryID] IN (SELECT [ID] FROM [POD_OrderEntry] WHERE [OrderID] = @ID);
                DELETE FROM [POD_OrderEntry] WHERE [OrderID] = @ID; DELETE FROM [POD_Order] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>ID of the order with that number, or 0.</summary>
        public int CheckOrderNo(string number, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("SELECT [ID] FROM [POD_Order] WHERE [Number] = @Number", cn, tr);
            cmd.Parameters.AddWithValue("@Number", number);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>Tables[0]: the offline stock rows (InventoryOffline) that refer to the RMS purchase order.</summary>
        public DataSet CheckPurchaseID(SqlConnection cn, int purchaseId) {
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
            return value == null || value is DBNull ? (bool?)null : Convert.ToBoolean(value);
        }

        public void MemorizeViewLocalCurrency(SqlConnection cn, int orderId, bool viewLocalCurrency) {
            SqlCommand cmd = new SqlCommand("UPDATE [POD_Order] SET [ViewLocalCurrency] = @ViewLocalCurrency WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ViewLocalCurrency", viewLocalCurrency);
            cmd.Parameters.AddWithValue("@ID", orderId);
            cmd.ExecuteNonQuery();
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

        private static readonly doTable orderTable = new doTable("PurchaseOrder", false,
            "StoreID", "LastUpdated", "POType", "WorksheetID", "PONumber", "POTitle", "Status", "SupplierID", "DateCreated", "RequiredDate",
            "DatePlaced", "IsPlaced", "To=AddrTo", "ShipTo", "ConfirmingTo", "Requisitioner", "ShipVia", "FOBPoint", "Freight", "Terms",
            "CurrencyID", "ExchangeRate", "Remarks", "OtherStoreID", "OtherPOID", "OriginPOID", "InventoryLocation", "BatchNumber", "TaxRate",
            "Shipping", "CostDistributionMethod");

        private static readonly doTable entryTable = new doTable("PurchaseOrderEntry", false,
            "PurchaseOrderID", "StoreID", "LastUpdated", "ItemID", "ItemDescription", "OrderNumber", "QuantityOrdered", "QuantityReceived",
            "QuantityReceivedToDate", "LastQuantityReceived", "LastReceivedDate", "Price", "TaxRate", "InventoryOfflineID");

        /// <summary>Fills Order ([To] as AddrTo) and OrderEntry from PurchaseOrder and PurchaseOrderEntry.</summary>
        public void Load(DataSet ds, int id, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("SELECT *, [To] AS [AddrTo] FROM [PurchaseOrder] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["Order"], cmd);
            cmd = new SqlCommand("SELECT * FROM [PurchaseOrderEntry] WHERE [PurchaseOrderID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            doTable.Fill(ds.Tables["OrderEntry"], cmd);
        }

        /// <summary>Inserts, updates and deletes the RMS order and its lines; new rows take their identities.</summary>
        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            doTable.UpdateAll(ds, cn, tr, Tuple.Create("Order", orderTable), Tuple.Create("OrderEntry", entryTable));
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand("DELETE FROM [PurchaseOrderEntry] WHERE [PurchaseOrderID] = @ID; DELETE FROM [PurchaseOrder] WHERE [ID] = @ID", cn, tr);
            cmd.Parameters.AddWithValue("@ID", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Records the RMS order's LastUpdated as the one the module has taken over.</summary>
        public void UpdatePOD_OrderUpdateHistory(SqlConnection cn, int rmsId, SqlTransaction tr) {
            SqlCommand cmd = new SqlCommand(@"DELETE FROM [POD_OrderUpdateHistory] WHERE [RmsID] = @RmsID;
                INSERT INTO [POD_OrderUpdateHistory] ([RmsID], [LastUpdated]) SELECT [ID], [LastUpdated] FROM [PurchaseOrder] WHERE [ID] = @RmsID", cn, tr);
            cmd.Parameters.AddWithValue("@RmsID", rmsId);
            cmd.ExecuteNonQuery();
        }

        public void UpdateItemQtyCommited(SqlTransaction tr, double delta, int itemId) {
            throw new NotImplementedException();
        }

        /// <summary>The order's OriginPOID, 0 when it has none.</summary>
        public int SelectOrderDetails(SqlTransaction tr, int rmsId) {
            SqlCommand cmd = new SqlCommand("SELECT [OriginPOID] FROM [PurchaseOrder] WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        public void UpdatePrigianPoid(SqlTransaction tr, int originId, int rmsId) {
            SqlCommand cmd = new SqlCommand("UPDATE [PurchaseOrder] SET [OriginPOID] = @OriginPOID WHERE [ID] = @ID", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@OriginPOID", originId);
            cmd.Parameters.AddWithValue("@ID", rmsId);
            cmd.ExecuteNonQuery();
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

    /// <summary>RMS Supplier with the module's purchase row and discounts (DbApp.DO.Supplier).</summary>
    public class doSupplier {

        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public DataSet GetSupplierByReorderNum(SqlConnection cn, string reorderNumber) {
            throw new NotImplementedException();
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
        /// Tables[0]: EntryType, UOMID, MinQuantity, Discount: the supplier's discounts in force on that date for the
        /// item itself (EntryType 3), its category (2) or its department (1).
        /// </summary>
        public DataSet GetDiscounts(int supplierId, int itemId, DateTime date, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand(@"SELECT D.[EntryType], D.[UOMID], D.[MinQuantity], D.[Discount]
                FROM [POA_SupplierDiscount] D INNER JOIN [Item] I ON I.[ID] = @ItemID
                WHERE D.[SupplierID] = @SupplierID
                AND ((D.[EntryType] = 3 AND D.[EntryID] = I.[ID]) OR (D.[EntryType] = 2 AND D.[EntryID] = I.[CategoryID])
                    OR (D.[EntryType] = 1 AND D.[EntryID] = I.[DepartmentID]))
                AND (D.[StartingDate] IS NULL OR D.[StartingDate] <= @Date) AND (D.[EndingDate] IS NULL OR D.[EndingDate] >= @Date)", cn);
            cmd.Parameters.AddWithValue("@SupplierID", supplierId);
            cmd.Parameters.AddWithValue("@ItemID", itemId);
            cmd.Parameters.AddWithValue("@Date", date.Date);
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds, "Discount");
            return ds;
        }
    }

    /// <summary>POA_Purchaser (DbApp.DO.Purchaser).</summary>
    public class doPurchaser {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>POA_PayTerm (DbApp.DO.PayTerm).</summary>
    public class doPayTerm {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>POA_ShipVia (DbApp.DO.ShipVia).</summary>
    public class doShipVia {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>POA_Charge (DbApp.DO.Charge).</summary>
    public class doCharge {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>POH_ReqBatch (DbApp.DO.Batch).</summary>
    public class doBatch {

        public void Load(DataSet ds, int id, SqlConnection cn) {
            throw new NotImplementedException();
        }

        public void Update(DataSet ds, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }

        public void Delete(int id, SqlConnection cn, SqlTransaction tr) {
            throw new NotImplementedException();
        }
    }

    /// <summary>RMS Item with the module's POA_Item row (DbApp.DO.Item).</summary>
    /// <remarks>Modes (boItemEditMode): -1 both, 0 item (the POA_Item row), 1 cost (Item.Cost), 2 base unit (POA_Item.UnitOfMeasure).</remarks>
    public class doItem {

        private const string PItemColumns = "[TaxGroupID], [UnitOfMeasure], [PurchaseUOM], [PurchUOMID1], [PurchUOMID2], [PurchUOMID3], [PurchQtyUOM1], [PurchQtyUOM2], [PurchQtyUOM3]";

        /// <summary>
        /// Fills "Item" with the RMS item and, in every mode but cost, "PItem" with its POA_Item row: a new row with the
        /// defaults of the DataSet when the item has none yet, so that Update inserts it.
        /// </summary>
        public void Load(DataSet ds, int id, int mode, SqlConnection cn) {
            SqlCommand cmd = new SqlCommand("SELECT [ID], [ItemLookupCode], [Description], [Cost] FROM [Item] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            new SqlDataAdapter(cmd).Fill(ds.Tables["Item"]);
            if (mode == 1 || ds.Tables["Item"].Rows.Count == 0)
                return;

            cmd = new SqlCommand("SELECT [ID], " + PItemColumns + " FROM [POA_Item] WHERE [ID] = @ID", cn);
            cmd.Parameters.AddWithValue("@ID", id);
            DataTable pitem = ds.Tables["PItem"];
            new SqlDataAdapter(cmd).Fill(pitem);
            if (pitem.Rows.Count == 0) {
                DataRow row = pitem.NewRow();
                row["ID"] = id;
                pitem.Rows.Add(row);
            }
        }

        /// <summary>Writes the cost of the changed Item rows (modes -1, 1) and the PItem rows (modes -1, 0, 2; mode 2 only the base unit of a stored row).</summary>
        public void Update(DataSet ds, int mode, SqlConnection cn, SqlTransaction tr) {
            if (mode == -1 || mode == 1) {
                foreach (DataRow row in ds.Tables["Item"].Select(null, null, DataViewRowState.ModifiedCurrent)) {
                    SqlCommand cmd = new SqlCommand("UPDATE [Item] SET [Cost] = @Cost, [LastUpdated] = GETDATE() WHERE [ID] = @ID", cn, tr);
                    cmd.Parameters.AddWithValue("@Cost", row["Cost"]);
                    cmd.Parameters.AddWithValue("@ID", row["ID"]);
                    cmd.ExecuteNonQuery();
                }
            }
            if (mode == 1)
                return;

            string[] names = PItemColumns.Replace("[", "").Replace("]", "").Split(new[] { ", " }, StringSplitOptions.None);
            foreach (DataRow row in ds.Tables["PItem"].Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent)) {
                SqlCommand cmd = new SqlCommand(null, cn, tr);
                if (row.RowState == DataRowState.Added)
                    cmd.CommandText = "INSERT INTO [POA_Item] ([ID], " + PItemColumns + ") VALUES (@ID, @" + string.Join(", @", names) + ")";
                else if (mode == 2)
                    cmd.CommandText = "UPDATE [POA_Item] SET [UnitOfMeasure] = @UnitOfMeasure WHERE [ID] = @ID";
                else
                    cmd.CommandText = "UPDATE [POA_Item] SET " + string.Join(", ", Array.ConvertAll(names, n => "[" + n + "] = @" + n)) + " WHERE [ID] = @ID";
                cmd.Parameters.AddWithValue("@ID", row["ID"]);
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
