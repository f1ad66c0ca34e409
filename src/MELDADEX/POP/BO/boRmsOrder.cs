/*
 * Copies a purchase or transfer order between the program's own order object (boOrder.borOrder)
 * and a two-table store order kept in a DataSet: one header row in "Order" and its line rows in
 * "OrderEntry". GetSchema builds that DataSet. SaveFromOrder writes the header and lines from the
 * order, and bocRmsOrderItems.SaveItem creates or updates each line. FillOrder runs the other way,
 * rebuilding the order's header, entries and statuses from the store rows. The field current ties
 * these together: LoadRow or SaveFromOrder must set it before FillOrder or SyncItemsToOrder is
 * called, and SyncItemsToOrder uses the Keys map left by the latest SaveFromOrder to write new
 * line IDs back into the order entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using System.Data.SqlClient;

namespace MELDADEX.POP.BO
{
    public partial class boRmsOrder : boBase
    {

        #region borRmsOrder

        /// <summary>
        /// Typed view of one "Order" header row. It owns the line collection for that row and the
        /// Keys map of the lines created while saving it.
        /// </summary>
        public class borRmsOrder : borBase
        {
            /// <summary>
            /// Owning business object, reached by the lines through BO to get at its Storage
            /// tables.
            /// </summary>
            private boRmsOrder bo;
            /// <summary>
            /// Line collection bound to this header; its rows are this header row's children under
            /// the "OrderEntry" relation.
            /// </summary>
            private bocRmsOrderItems items;
            /// <summary>
            /// Maps an order entry's ID to the RmsPurchaseOrderItem newly added for it by SaveItem.
            /// It starts empty for each wrapper, so it only holds lines created through this
            /// instance.
            /// </summary>
            private Hashtable keys;

            /// <summary>
            /// The wrapper builds no row of its own; it reads and writes the given DataRow in
            /// place, so every property change lands directly in the shared DataSet.
            /// </summary>
            internal borRmsOrder(DataRow dr, boRmsOrder bo) : base(dr)
            {
                this.bo = bo;
                items = new bocRmsOrderItems(this);
                keys = new Hashtable();
            }

            public boRmsOrder BO => this.bo;
            public bocRmsOrderItems Items => items;
            public Hashtable Keys => keys;
            /// <summary>
            /// ID is read-only because the schema marks the column ReadOnly and AutoIncrement, so
            /// its value is assigned by the table when the row is created.
            /// </summary>
            public int ID => (int)Row["ID"];
            public int StoreID { get => (int)Row["StoreID"]; set => Row["StoreID"] = value; }
            public DateTime LastUpdated { get => (DateTime)Row["LastUpdated"]; set => Row["LastUpdated"] = value; }
            /// <summary>
            /// Enum properties are kept as int in the row and cast both ways. An int with no
            /// matching enum member still reads back without error.
            /// </summary>
            public PurchOrderType POType { get => (PurchOrderType)(int)Row["POType"]; set => Row["POType"] = (int)value; }
            public int WorksheetID { get => (int)Row["WorksheetID"]; set => Row["WorksheetID"] = value; }
            public string PONumber { get => (string)Row["PONumber"]; set => Row["PONumber"] = value; }
            public string POTitle { get => (string)Row["POTitle"]; set => Row["POTitle"] = value; }
            public POAndTransferOrderStatus Status { get => (POAndTransferOrderStatus)(int)Row["Status"]; set => Row["Status"] = (int)value; }
            public int SupplierID { get => (int)Row["SupplierID"]; set => Row["SupplierID"] = value; }
            public DateTime DateCreated { get => (DateTime)Row["DateCreated"]; set => Row["DateCreated"] = value; }
            /// <summary>
            /// RequiredDate and DatePlaced are the only nullable header columns. Call the IsXNull
            /// check before reading the typed property, because casting DBNull to DateTime throws
            /// InvalidCastException.
            /// </summary>
            public bool IsRequiredDateNull() { return Row.IsNull("RequiredDate"); }
            public DateTime RequiredDate => (DateTime)Row["RequiredDate"];
            public void SetRequiredDate(DateTime val) { Row["RequiredDate"] = val; }
            public void SetRequiredDateNull() { Row["RequiredDate"] = System.Convert.DBNull; }
            public bool IsDatePlacedNull() { return Row.IsNull("DatePlaced"); }
            public DateTime DatePlaced => (DateTime)Row["DatePlaced"];
            /// <summary>
            /// DatePlaced is set through a separate method; SetDatePlacedNull is the explicit way
            /// to store DBNull.
            /// </summary>
            public void SetDatePlaced(DateTime? val) { Row["DatePlaced"] = val; }
            public void SetDatePlacedNull() { Row["DatePlaced"] = System.Convert.DBNull; }
            /// <summary>
            /// SaveFromOrder derives IsPlaced from the order's placed date and delivery status, so
            /// it is not set on its own.
            /// </summary>
            public bool IsPlaced { get => (bool)Row["IsPlaced"]; set => Row["IsPlaced"] = value; }
            public string AddrTo { get => (string)Row["AddrTo"]; set => Row["AddrTo"] = value; }
            public string ShipTo { get => (string)Row["ShipTo"]; set => Row["ShipTo"] = value; }
            public string ConfirmingTo { get => (string)Row["ConfirmingTo"]; set => Row["ConfirmingTo"] = value; }
            public string Requisitioner { get => (string)Row["Requisitioner"]; set => Row["Requisitioner"] = value; }
            public string ShipVia { get => (string)Row["ShipVia"]; set => Row["ShipVia"] = value; }
            public string FOBPoint { get => (string)Row["FOBPoint"]; set => Row["FOBPoint"] = value; }
            public string Freight { get => (string)Row["Freight"]; set => Row["Freight"] = value; }
            public string Terms { get => (string)Row["Terms"]; set => Row["Terms"] = value; }
            public string Remarks { get => (string)Row["Remarks"]; set => Row["Remarks"] = value; }
            public int CurrencyID { get => (int)Row["CurrencyID"]; set => Row["CurrencyID"] = value; }
            public double ExchangeRate { get => (double)Row["ExchangeRate"]; set => Row["ExchangeRate"] = value; }
            public int OtherStoreID { get => (int)Row["OtherStoreID"]; set => Row["OtherStoreID"] = value; }
            public int OtherPOID { get => (int)Row["OtherPOID"]; set => Row["OtherPOID"] = value; }
            public int OriginPOID { get => (int)Row["OriginPOID"]; set => Row["OriginPOID"] = value; }
            public int InventoryLocation { get => (int)Row["InventoryLocation"]; set => Row["InventoryLocation"] = value; }
            public int BatchNumber { get => (int)Row["BatchNumber"]; set => Row["BatchNumber"] = value; }
            public float TaxRate { get => (float)Row["TaxRate"]; set => Row["TaxRate"] = value; }
            public decimal Shipping { get => (decimal)Row["Shipping"]; set => Row["Shipping"] = value; }
            /// <summary>
            /// Stored as int with a schema default of -1. The getter casts the boxed value straight
            /// to the enum.
            /// </summary>
            public CostDistributionMethod CostDistributionMethod { get => (CostDistributionMethod)Row["CostDistributionMethod"]; set => Row["CostDistributionMethod"] = (int)value; }

        }

        #endregion

        #region borRmsOrder_BO

        /// <summary>
        /// Constructed with the business rule that supplies Session (for the store ID) and DbRul
        /// (for supplier and item lookups).
        /// </summary>
        internal boRmsOrder(BusinessRule br) : base(br) { }
        public boRmsOrder.borRmsOrder Current => this.current;
        /// <summary>
        /// Header wrapper that FillOrder and SyncItemsToOrder work on. It stays null until LoadRow
        /// succeeds or SaveFromOrder finishes, and it is reset by Clear.
        /// </summary>
        private borRmsOrder current = null;
        /// <summary>
        /// Drops the current wrapper before the base clears the data, so later calls cannot reach a
        /// row that no longer belongs to the tables.
        /// </summary>
        public override void Clear()
        {
            current = null;
            base.Clear();
        }

        /// <summary>
        /// Wraps row index of CurrentTable as current when 0 &lt;= index &lt; RecordCount. For an
        /// out-of-range index, such as -1 or RecordCount itself, it returns false and leaves
        /// current as it was.
        /// </summary>
        internal bool LoadRow(int index)
        {
            bool loaded = false;
            if (index >= 0 && index < RecordCount)
            {
                current = new borRmsOrder(CurrentTable.Rows[index], this);
                loaded = true;
            }
            return loaded;
        }

        /// <summary>
        /// Writes an order into the store tables. Only the first row of CurrentTable is used as the
        /// header, and one is added if the table is empty. Header fields are copied only when
        /// something differs. Each RMS entry is then saved as a line, store lines that no entry
        /// claimed are deleted, and the result becomes current.
        /// </summary>
        internal void SaveFromOrder(boOrder.borOrder order, bool forceSave)
        {
            // Any rows after the first are never touched here; the method treats the table as
            // holding a single order.
            DataRow dr = null;
            if (RecordCount > 0)
                dr = CurrentTable.Rows[0];
            
            // A freshly added row has only schema defaults, so forceSave is turned on and every
            // header field and every line gets written.
            if (dr == null)
            {
                dr = CurrentTable.NewRow();
                CurrentTable.Rows.Add(dr);
                forceSave = true;
            }
            borRmsOrder br = new borRmsOrder(dr, this);
            // The header is rewritten when forced, when the order row is Added or Modified, or
            // when tax rate or shipping differ. The tax rate is compared as float, so for example
            // a double of 0.07 matches a stored float of 0.07f after the cast.
            if (forceSave || order.Row.RowState != DataRowState.Unchanged || br.TaxRate != (float)order.TaxRate || br.Shipping != order.Shipping)
            {
                br.Row.BeginEdit();
                br.StoreID = ((SessionRMS)BRule.Session).Store.ID;
                // AccessoryOrder and Transfer2 both become TransferIn, Order becomes PurchaseOrder
                // and Transfer becomes TransferOut. Any other DocType leaves POType as it was,
                // which is 0 on a new row.
                if (order.DocType == PurchaseOrderType.AccessoryOrder)
                    br.POType = PurchOrderType.TransferIn;
                else
                {
                    if (order.DocType == PurchaseOrderType.Order)
                        br.POType = PurchOrderType.PurchaseOrder;
                    else
                    {
                        if (order.DocType == PurchaseOrderType.Transfer)
                            br.POType = PurchOrderType.TransferOut;
                        else
                        {
                            if (order.DocType == PurchaseOrderType.Transfer2)
                                br.POType = PurchOrderType.TransferIn;
                        }
                    }
                }
                br.PONumber = order.Number;
                br.POTitle = order.Reference;
                br.Status = order.OrderStatus;
                br.SupplierID = order.SupplierID;
                br.DateCreated = order.DateCreated;
                br.SetRequiredDate(order.RequiredDate);
                // The placed date is copied null-for-null, so clearing it on the order clears it
                // in the store row as well.
                if (order.IsDatePlacedNull())
                    br.SetDatePlacedNull();
                else
                    br.SetDatePlaced(order.DatePlaced);
                // An order counts as placed when it has a placed date or when its delivery has
                // moved past Pending, even without a date.
                br.IsPlaced = !order.IsDatePlacedNull() || order.DeliveryStatus != POAndTransferOrderDeliveryStatus.Pending;
                br.AddrTo = order.AddrTo;
                br.ShipTo = order.ShipTo;
                br.ConfirmingTo = order.PurchaserCode;
                br.Requisitioner = order.Requisitioner;
                br.FOBPoint = order.FOBPoint;
                br.Freight = order.Freight;
                br.Remarks = order.Comment;
                br.CurrencyID = order.CurrencyID;
                br.ExchangeRate = order.ExchangeRate;
                br.TaxRate = (float)order.TaxRate;
                br.Shipping = order.Shipping;
                br.OtherStoreID = order.OtherStoreId;
                br.ShipVia = order.ShipViaName;
                br.Terms = order.PayTermName;
                br.CostDistributionMethod = order.CostDistributionMethod;
                br.Row.EndEdit();
            }
            // IDs of the lines kept for this save. ArrayList.Contains compares the boxed ints by
            // value, so membership works on the line IDs. Entries of any other type are skipped
            // and add no ID.
            ArrayList savedIds = new ArrayList();
            foreach (boOrder.borOrderItemEntry entry in order.Items)
                if (entry.EntryType == OrderEntryType.RMSItem)
                    savedIds.Add(br.Items.SaveItem(entry, forceSave));
            // Any existing child line whose ID was not returned by SaveItem is marked Deleted.
            // This removes store lines whose entry was dropped from the order. If the order has no
            // RMS entries at all, every line is deleted.
            foreach (RmsPurchaseOrderItem rmsItem in br.Items)
            {
                if (!savedIds.Contains(rmsItem.Id))
                    rmsItem.Row.Delete();
            }
            // The new wrapper, with the Keys filled during this save, replaces current;
            // SyncItemsToOrder depends on that.
            current = br;
        }


        /// <summary>
        /// Same steps and field mapping as the overload without a transaction. The only difference
        /// is that each line is saved through the SaveItem overload that takes the caller's
        /// transaction and connection.
        /// </summary>
        internal void SaveFromOrder(boOrder.borOrder order, bool forceSave, SqlTransaction transaction, SqlConnection connection)
        {
            DataRow dr = null;
            if (RecordCount > 0)
                dr = CurrentTable.Rows[0];
            if (dr == null)
            {
                dr = CurrentTable.NewRow();
                CurrentTable.Rows.Add(dr);
                forceSave = true;
            }
            borRmsOrder br = new borRmsOrder(dr, this);
            // Same test as in the other overload: forced, order row changed, or tax rate or
            // shipping differ.
            if (forceSave || order.Row.RowState != DataRowState.Unchanged || !(br.TaxRate == (float) order.TaxRate) || br.Shipping != order.Shipping)
            {
                br.Row.BeginEdit();
                br.StoreID = ((SessionRMS) BRule.Session).Store.ID;
                if (order.DocType == PurchaseOrderType.AccessoryOrder)
                    br.POType = PurchOrderType.TransferIn;
                else if (order.DocType == PurchaseOrderType.Order)
                    br.POType = PurchOrderType.PurchaseOrder;
                else if (order.DocType == PurchaseOrderType.Transfer)
                    br.POType = PurchOrderType.TransferOut;
                else if (order.DocType == PurchaseOrderType.Transfer2)
                    br.POType = PurchOrderType.TransferIn;
                br.PONumber = order.Number;
                br.POTitle = order.Reference;
                br.Status = order.OrderStatus;
                br.SupplierID = order.SupplierID;
                br.DateCreated = order.DateCreated;
                br.SetRequiredDate(order.RequiredDate);
                if (order.IsDatePlacedNull())
                    br.SetDatePlacedNull();
                else
                    br.SetDatePlaced(order.DatePlaced);
                br.IsPlaced = !order.IsDatePlacedNull() || order.DeliveryStatus != POAndTransferOrderDeliveryStatus.Pending;
                br.AddrTo = order.AddrTo;
                br.ShipTo = order.ShipTo;
                br.ConfirmingTo = order.PurchaserCode;
                br.Requisitioner = order.Requisitioner;
                br.FOBPoint = order.FOBPoint;
                br.Freight = order.Freight;
                br.Remarks = order.Comment;
                br.CurrencyID = order.CurrencyID;
                br.ExchangeRate = order.ExchangeRate;
                br.TaxRate = (float) order.TaxRate;
                br.Shipping = order.Shipping;
                br.OtherStoreID = order.OtherStoreId;
                br.ShipVia = order.ShipViaName;
                br.Terms = order.PayTermName;
                br.CostDistributionMethod = order.CostDistributionMethod;
                br.Row.EndEdit();
            }
            // Lines go through the transaction-aware SaveItem; the returned IDs decide which
            // existing lines survive.
            ArrayList savedIds = new ArrayList();
            foreach (boOrder.borOrderItemEntry orderItemEntry in order.Items)
                if (orderItemEntry.EntryType == OrderEntryType.RMSItem)
                    savedIds.Add(br.Items.SaveItem(orderItemEntry, forceSave, transaction, connection));
            
            // As in the other overload, any child line not returned by SaveItem is marked Deleted.
            foreach (RmsPurchaseOrderItem item in br.Items)
            {
                if (!savedIds.Contains(item.Id))
                    item.Row.Delete();
            }
            current = br;
        }

        /// <summary>
        /// Rebuilds an order from current: header fields, document type, source, dates, then one
        /// entry per store line with an item, and finally the delivery and order statuses. Nothing
        /// happens if either the order or current is null. RMSEntries records how much quantity
        /// each line received beyond what the order already knew.
        /// </summary>
        internal void FillOrder(boOrder.borOrder order)
        {
            boRmsOrder.borRmsOrder rmsOrder = current;
            // A null order or an unloaded current makes the method return without changing
            // anything.
            bool missing = order == null || rmsOrder == null;
            if (!missing)
            {
                // The supplier record is fetched only to copy its TaxExempt flag onto the order
                // further down.
                recSupplierPO supplier = BRule.DbRul.Record.GetSupplier(rmsOrder.SupplierID, 0);
                order.Row.BeginEdit();
                // Store types without a case leave DocType_ unchanged. Issued and POS variants
                // fold into the same document type as their base type.
                switch (rmsOrder.POType)
                {
                    case PurchOrderType.TransferOut:
                    case PurchOrderType.TransferOutIssued:
                    case PurchOrderType.PosTransferOut:
                        order.DocType_ = PurchaseOrderType.Transfer;
                        break;
                    case PurchOrderType.TransferIn:
                    case PurchOrderType.TransferInIssued:
                    case PurchOrderType.PosTransferIn:
                        order.DocType_ = PurchaseOrderType.Transfer2;
                        break;
                    case PurchOrderType.PurchaseOrder:
                    case PurchOrderType.PurchaseOrderIssued:
                        order.DocType_ = PurchaseOrderType.Order;
                        break;
                }

                // Received in the store reads as Completed on the order; every other status is
                // copied as it is.
                order.OrderStatus = rmsOrder.Status == POAndTransferOrderStatus.Received ? POAndTransferOrderStatus.Completed : rmsOrder.Status;
                order.iOtherStoreId = rmsOrder.OtherStoreID;
                // An order with no store link yet is marked as IMS-sourced, and the POS check
                // below can still override that.
                if (order.RmsID == 0)
                    order.DocSource_ = OrderSourceType.IMS;
                // POS transfer types always mark the order as POS-sourced, whatever its link.
                if (rmsOrder.POType == PurchOrderType.PosTransferOut || rmsOrder.POType == PurchOrderType.PosTransferIn)
                    order.DocSource_ = OrderSourceType.POS;
                order.RmsID_ = rmsOrder.ID;
                order.Number_ = rmsOrder.PONumber;
                order.Reference = rmsOrder.POTitle;
                order.SupplierID_ = rmsOrder.SupplierID;
                order.CurrencyID_ = rmsOrder.CurrencyID;
                order.ExchangeRate_ = rmsOrder.ExchangeRate;
                order.DateCreatedRaw = rmsOrder.DateCreated;
                order.OrderDate_ = rmsOrder.DateCreated;
                // A missing required date falls back to the creation date, so the order always has
                // a required date.
                if (rmsOrder.IsRequiredDateNull())
                    order.iRequiredDate = rmsOrder.DateCreated;
                else
                    order.iRequiredDate = rmsOrder.RequiredDate;
                if (rmsOrder.IsDatePlacedNull())
                    order.SetDatePlacedNull();
                else
                    order.SetDatePlaced(rmsOrder.DatePlaced);
                order.AddrTo = rmsOrder.AddrTo;
                order.ShipTo = rmsOrder.ShipTo;
                order.Comment = rmsOrder.Remarks;
                order.SupplierTaxExempt_ = supplier.TaxExempt;
                order.Row.EndEdit();
                // Replaced on every fill and keyed by store line ID. Dictionary.Add throws on a
                // duplicate key, which cannot happen here because line IDs are the table's primary
                // key.
                order.RMSEntries = new Dictionary<int, double>(order.Items.Count);
                foreach (RmsPurchaseOrderItem item in rmsOrder.Items)
                {
                    // Lines with ItemId 0 are skipped: they get no entry and no RMSEntries value.
                    if (item.ItemId != 0)
                    {
                        recItemPO itemRecord = BRule.DbRul.Record.GetItem(item.ItemId, true, false);
                        // Finds the order entry already linked to this line by searching the
                        // order's OrderEntry table for RMSID = line ID. Only the first match is
                        // used, and it is made current through Items.Load.
                        DataRow[] rows = order.BO.Storage.Tables["OrderEntry"].Select($"RMSID={item.Id}");
                        boOrder.borOrderItemEntry OrderItem = null;
                        if (rows != null && rows.Length != 0)
                        {
                            int ID = System.Convert.ToInt32(rows[0]["ID"]);
                            if (order.Items.Load(ID))
                                OrderItem = order.Items.Current;
                        }
                        // An existing entry is updated in place. A line with no linked entry gets
                        // a new entry added below.
                        if (OrderItem != null)
                        {
                            // The delta is computed before CopyToOrderItem overwrites QtyReceived.
                            // For example, 10 received to date against 6 on the entry records 4.
                            order.RMSEntries.Add(item.Id, item.QuantityReceivedToDate - OrderItem.QtyReceived);
                            OrderItem.Row.BeginEdit();
                            item.CopyToOrderItem(OrderItem);
                            // Tax is applied only when order.BO.Current's delivery status is not
                            // NothingReceived, POOrderType is 0, and there is quantity to invoice.
                            // The delivery status is read before the status switch below sets it
                            // for this fill.
                            bool applyTax = order.BO.Current.DeliveryStatus != POAndTransferOrderDeliveryStatus.NothingReceived
                                && order.POOrderType == 0
                                && OrderItem.QtyToInvoice > 0;
                            if (applyTax)
                                OrderItem.ApplyItemTax(itemRecord.TaxID, true);
                            OrderItem.RecalculateAmounts(false);
                            OrderItem.Row.EndEdit();
                        }
                        else
                        {
                            // TryAddRow(0) adds an entry and makes it Items.Current. If it fails,
                            // the line is skipped and gets no RMSEntries value.
                            if (order.Items.TryAddRow(0))
                            {
                                // A new entry has nothing received yet, so the whole to-date
                                // quantity counts as newly received. For example, 5 to date
                                // records 5.
                                order.RMSEntries.Add(item.Id, item.QuantityReceivedToDate);
                                OrderItem = order.Items.Current;
                                OrderItem.Row.BeginEdit();
                                item.CopyToOrderItem(OrderItem);
                                // Same test as for existing entries, with one more rule:
                                // POS-sourced orders never get item tax on new entries.
                                bool applyTax = order.DocSource != OrderSourceType.POS
                                    && order.BO.Current.DeliveryStatus != POAndTransferOrderDeliveryStatus.NothingReceived
                                    && order.POOrderType == 0
                                    && OrderItem.QtyToInvoice > 0;
                                if (applyTax)
                                    OrderItem.ApplyItemTax(itemRecord.TaxID, true);
                                OrderItem.RecalculateAmounts(false);
                                OrderItem.Row.EndEdit();
                            }
                        }
                    }
                }
                // Sets the order's delivery and order statuses from the store status. Received and
                // any other status without a case leave both as they are.
                switch (rmsOrder.Status)
                {
                    case POAndTransferOrderStatus.PartiallyReceived:
                        order.DeliveryStatus_ = POAndTransferOrderDeliveryStatus.PartiallyReceived;
                        order.OrderStatus_ = POAndTransferOrderStatus.PartiallyReceived;
                        break;
                    case POAndTransferOrderStatus.Completed:
                        // Totals are recalculated only for Completed orders. They are then copied
                        // into the stored total and tax fields.
                        order.CalcTotalV2();
                        order.TotalAmount_ = order.TotalAmount;
                        order.TotalTax_ = order.TotalTax;
                        order.DeliveryStatus_ = POAndTransferOrderDeliveryStatus.FullyReceived;
                        order.OrderStatus_ = POAndTransferOrderStatus.Completed;
                        break;
                    case POAndTransferOrderStatus.Closed:
                        // A closed order is closed for delivery too, as aoOrder's close paths set it.
                        order.DeliveryStatus_ = POAndTransferOrderDeliveryStatus.Closed;
                        order.OrderStatus_ = POAndTransferOrderStatus.Closed;
                        break;
                    // Pending delivery keeps an order status of PartiallyReceived or Closed if the
                    // order already reads as one of those; otherwise the order status becomes
                    // Pending.
                    case POAndTransferOrderStatus.Pending:
                        order.DeliveryStatus_ = POAndTransferOrderDeliveryStatus.Pending;
                        if (order.OrderStatus == POAndTransferOrderStatus.PartiallyReceived)
                        {
                            order.OrderStatus_ = POAndTransferOrderStatus.PartiallyReceived;
                            break;
                        }
                        if (order.OrderStatus == POAndTransferOrderStatus.Closed)
                        {
                            order.OrderStatus_ = POAndTransferOrderStatus.Closed;
                            break;
                        }
                        order.OrderStatus_ = POAndTransferOrderStatus.Pending;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes new line IDs back into the order after a save. Call it after SaveFromOrder,
        /// because current must be set and its Keys hold only the lines created by that save. It
        /// throws NullReferenceException if current is null.
        /// </summary>
        internal void SyncItemsToOrder(boOrder.borOrder order)
        {
            // Each key is an order entry ID and each value the line created for it. Linking the
            // entry's RmsID lets the next SaveItem find that line by key and not add a second one.
            foreach (DictionaryEntry dictionaryEntry in current.Keys)
                order.Items.SetRmsID((int)dictionaryEntry.Key, ((RmsPurchaseOrderItem)dictionaryEntry.Value).Id);
            // Links the order to the header row; it is written only when the value differs.
            if (order.RmsID != current.ID)
                order.RmsID_ = current.ID;
        }
        #endregion

        /// <summary>
        /// Builds the two-table DataSet that these wrappers read: an "Order" header table and an
        /// "OrderEntry" line table, joined by PurchaseOrderID with cascading updates and deletes.
        /// Column names and types must match the casts in the property getters, or those casts
        /// throw.
        /// </summary>
        public override DataSet GetSchema()
        {
            DataSet schemaDataSet = new DataSet("PurchOrder");
            DataTable orderTable = new DataTable("Order");
            DataColumn colOrderID = new DataColumn("ID", typeof(int));
            orderTable.Columns.Add(colOrderID);
            // The unique constraint is created with isPrimaryKey true, so ID becomes the primary
            // key. The header ID auto-increments with the default seed 0 and step 1.
            orderTable.Constraints.Add(new UniqueConstraint("OrderKey", new DataColumn[1]
            {
                colOrderID
            }, true));
            colOrderID.AutoIncrement = true;
            colOrderID.AllowDBNull = false;
            colOrderID.ReadOnly = true;
            colOrderID.Unique = true;
            DataColumn colStoreID = new DataColumn("StoreID", typeof(int));
            colStoreID.AllowDBNull = false;
            colStoreID.DefaultValue = 0;
            orderTable.Columns.Add(colStoreID);
            DataColumn colLastUpdated = new DataColumn("LastUpdated", typeof(DateTime));
            colLastUpdated.AllowDBNull = false;
            // DateTime.Now is evaluated once when the schema is built, so every new row gets that
            // same timestamp, not the time the row was added.
            colLastUpdated.DefaultValue = DateTime.Now;
            orderTable.Columns.Add(colLastUpdated);
            DataColumn colPOType = new DataColumn("POType", typeof(int));
            colPOType.AllowDBNull = false;
            colPOType.DefaultValue = 0;
            orderTable.Columns.Add(colPOType);
            DataColumn colWorksheetID = new DataColumn("WorksheetID", typeof(int));
            colWorksheetID.AllowDBNull = false;
            colWorksheetID.DefaultValue = 0;
            orderTable.Columns.Add(colWorksheetID);
            DataColumn colPONumber = new DataColumn("PONumber", typeof(string));
            colPONumber.AllowDBNull = false;
            colPONumber.DefaultValue = string.Empty;
            orderTable.Columns.Add(colPONumber);
            DataColumn colPOTitle = new DataColumn("POTitle", typeof(string));
            colPOTitle.AllowDBNull = false;
            colPOTitle.DefaultValue = string.Empty;
            orderTable.Columns.Add(colPOTitle);
            DataColumn colStatus = new DataColumn("Status", typeof(int));
            colStatus.AllowDBNull = false;
            colStatus.DefaultValue = 0;
            orderTable.Columns.Add(colStatus);
            DataColumn colSupplierID = new DataColumn("SupplierID", typeof(int));
            colSupplierID.AllowDBNull = false;
            colSupplierID.DefaultValue = 0;
            orderTable.Columns.Add(colSupplierID);
            DataColumn colDateCreated = new DataColumn("DateCreated", typeof(DateTime));
            colDateCreated.AllowDBNull = false;
            colDateCreated.DefaultValue = DateTime.Now;
            orderTable.Columns.Add(colDateCreated);
            // RequiredDate and DatePlaced keep AllowDBNull true and have no default, so new rows
            // hold DBNull for them.
            DataColumn colRequiredDate = new DataColumn("RequiredDate", typeof(DateTime));
            orderTable.Columns.Add(colRequiredDate);
            DataColumn colDatePlaced = new DataColumn("DatePlaced", typeof(DateTime));
            orderTable.Columns.Add(colDatePlaced);
            DataColumn colIsPlaced = new DataColumn("IsPlaced", typeof(bool));
            colIsPlaced.AllowDBNull = false;
            colIsPlaced.DefaultValue = false;
            orderTable.Columns.Add(colIsPlaced);
            DataColumn colAddrTo = new DataColumn("AddrTo", typeof(string));
            colAddrTo.AllowDBNull = false;
            colAddrTo.DefaultValue = string.Empty;
            orderTable.Columns.Add(colAddrTo);
            DataColumn colShipTo = new DataColumn("ShipTo", typeof(string));
            colShipTo.AllowDBNull = false;
            colShipTo.DefaultValue = string.Empty;
            orderTable.Columns.Add(colShipTo);
            DataColumn colConfirmingTo = new DataColumn("ConfirmingTo", typeof(string));
            colConfirmingTo.AllowDBNull = false;
            colConfirmingTo.DefaultValue = string.Empty;
            orderTable.Columns.Add(colConfirmingTo);
            DataColumn colRequisitioner = new DataColumn("Requisitioner", typeof(string));
            colRequisitioner.AllowDBNull = false;
            colRequisitioner.DefaultValue = string.Empty;
            orderTable.Columns.Add(colRequisitioner);
            DataColumn colShipVia = new DataColumn("ShipVia", typeof(string));
            colShipVia.AllowDBNull = false;
            colShipVia.DefaultValue = string.Empty;
            orderTable.Columns.Add(colShipVia);
            DataColumn colFOBPoint = new DataColumn("FOBPoint", typeof(string));
            colFOBPoint.AllowDBNull = false;
            colFOBPoint.DefaultValue = string.Empty;
            orderTable.Columns.Add(colFOBPoint);
            DataColumn colFreight = new DataColumn("Freight", typeof(string));
            colFreight.AllowDBNull = false;
            colFreight.DefaultValue = string.Empty;
            orderTable.Columns.Add(colFreight);
            DataColumn colTerms = new DataColumn("Terms", typeof(string));
            colTerms.AllowDBNull = false;
            colTerms.DefaultValue = string.Empty;
            orderTable.Columns.Add(colTerms);
            DataColumn colCurrencyID = new DataColumn("CurrencyID", typeof(int));
            colCurrencyID.AllowDBNull = false;
            colCurrencyID.DefaultValue = 0;
            orderTable.Columns.Add(colCurrencyID);
            DataColumn colExchangeRate = new DataColumn("ExchangeRate", typeof(double));
            colExchangeRate.AllowDBNull = false;
            // Defaults for new header rows: ExchangeRate 1, TaxRate 1, Shipping 1 and
            // CostDistributionMethod -1. The int literals are converted to each column's type.
            colExchangeRate.DefaultValue = 1;
            orderTable.Columns.Add(colExchangeRate);
            DataColumn colRemarks = new DataColumn("Remarks", typeof(string), null);
            colRemarks.AllowDBNull = false;
            colRemarks.DefaultValue = string.Empty;
            orderTable.Columns.Add(colRemarks);
            DataColumn colOtherStoreID = new DataColumn("OtherStoreID", typeof(int));
            colOtherStoreID.AllowDBNull = false;
            colOtherStoreID.DefaultValue = 0;
            orderTable.Columns.Add(colOtherStoreID);
            DataColumn colOtherPOID = new DataColumn("OtherPOID", typeof(int));
            colOtherPOID.AllowDBNull = false;
            colOtherPOID.DefaultValue = 0;
            orderTable.Columns.Add(colOtherPOID);
            DataColumn colOriginPOID = new DataColumn("OriginPOID", typeof(int));
            colOriginPOID.AllowDBNull = false;
            colOriginPOID.DefaultValue = 0;
            orderTable.Columns.Add(colOriginPOID);
            DataColumn colInventoryLocation = new DataColumn("InventoryLocation", typeof(int));
            colInventoryLocation.AllowDBNull = false;
            colInventoryLocation.DefaultValue = 0;
            orderTable.Columns.Add(colInventoryLocation);
            DataColumn colBatchNumber = new DataColumn("BatchNumber", typeof(int));
            colBatchNumber.AllowDBNull = false;
            colBatchNumber.DefaultValue = 0;
            orderTable.Columns.Add(colBatchNumber);
            DataColumn colTaxRate = new DataColumn("TaxRate", typeof(float));
            colTaxRate.AllowDBNull = false;
            // A new row's tax rate of 1 is what the first SaveFromOrder compares against, but that
            // save is forced anyway.
            colTaxRate.DefaultValue = 1;
            orderTable.Columns.Add(colTaxRate);
            DataColumn colShipping = new DataColumn("Shipping", typeof(Decimal));
            colShipping.AllowDBNull = false;
            colShipping.DefaultValue = 1;
            orderTable.Columns.Add(colShipping);
            DataColumn colCostDistributionMethod = new DataColumn("CostDistributionMethod", typeof(int));
            colCostDistributionMethod.AllowDBNull = false;
            colCostDistributionMethod.DefaultValue = -1;
            orderTable.Columns.Add(colCostDistributionMethod);
            // Line table. Its ID is also the primary key, which is what lets SaveItem look lines
            // up with Rows.Find.
            DataTable entryTable = new DataTable("OrderEntry");
            DataColumn colEntryID = new DataColumn("ID", typeof(int));
            entryTable.Columns.Add(colEntryID);
            entryTable.Constraints.Add(new UniqueConstraint("OrderEntryKey", new DataColumn[1]
            {
                colEntryID
            }, true));
            colEntryID.AutoIncrement = true;
            // New line rows get IDs -1, -2, -3 and so on. NewRow assigns the value, so SaveItem
            // can return a new line's ID before the row is added to the table.
            colEntryID.AutoIncrementSeed = -1;
            colEntryID.AutoIncrementStep = -1;
            colEntryID.AllowDBNull = false;
            colEntryID.ReadOnly = true;
            colEntryID.Unique = true;
            var colEntryPurchaseOrderID = new DataColumn("PurchaseOrderID", typeof(int));
            colEntryPurchaseOrderID.AllowDBNull = false;
            entryTable.Columns.Add(colEntryPurchaseOrderID);
            DataColumn colEntryLastUpdated = new DataColumn("LastUpdated", typeof(DateTime));
            colEntryLastUpdated.AllowDBNull = false;
            colEntryLastUpdated.DefaultValue = DateTime.Now;
            entryTable.Columns.Add(colEntryLastUpdated);
            DataColumn colEntryStoreID = new DataColumn("StoreID", typeof(int));
            colEntryStoreID.AllowDBNull = false;
            colEntryStoreID.DefaultValue = 0;
            entryTable.Columns.Add(colEntryStoreID);
            DataColumn colEntryItemID = new DataColumn("ItemID", typeof(int));
            colEntryItemID.AllowDBNull = false;
            colEntryItemID.DefaultValue = 0;
            entryTable.Columns.Add(colEntryItemID);
            DataColumn colEntryItemDescription = new DataColumn("ItemDescription", typeof(string));
            colEntryItemDescription.AllowDBNull = false;
            colEntryItemDescription.DefaultValue = string.Empty;
            entryTable.Columns.Add(colEntryItemDescription);
            // OrderNumber is the only nullable text column; the line wrapper maps DBNull to an
            // empty string and back.
            DataColumn colEntryOrderNumber = new DataColumn("OrderNumber", typeof(string));
            entryTable.Columns.Add(colEntryOrderNumber);
            DataColumn colEntryQuantityOrdered = new DataColumn("QuantityOrdered", typeof(double));
            colEntryQuantityOrdered.AllowDBNull = false;
            colEntryQuantityOrdered.DefaultValue = 0;
            entryTable.Columns.Add(colEntryQuantityOrdered);
            DataColumn colEntryQuantityReceived = new DataColumn("QuantityReceived", typeof(double));
            colEntryQuantityReceived.AllowDBNull = false;
            colEntryQuantityReceived.DefaultValue = 0;
            entryTable.Columns.Add(colEntryQuantityReceived);
            DataColumn colEntryQuantityReceivedToDate = new DataColumn("QuantityReceivedToDate", typeof(double));
            colEntryQuantityReceivedToDate.AllowDBNull = false;
            colEntryQuantityReceivedToDate.DefaultValue = 0;
            entryTable.Columns.Add(colEntryQuantityReceivedToDate);
            DataColumn colEntryLastQuantityReceived = new DataColumn("LastQuantityReceived", typeof(double));
            colEntryLastQuantityReceived.AllowDBNull = false;
            colEntryLastQuantityReceived.DefaultValue = 0;
            entryTable.Columns.Add(colEntryLastQuantityReceived);
            // LastReceivedDate is null until CopyFromOrderItem sees the received quantity rise.
            DataColumn colEntryLastReceivedDate = new DataColumn("LastReceivedDate", typeof(DateTime));
            colEntryLastReceivedDate.AllowDBNull = true;
            entryTable.Columns.Add(colEntryLastReceivedDate);
            DataColumn colEntryPrice = new DataColumn("Price", typeof(Decimal));
            colEntryPrice.AllowDBNull = false;
            colEntryPrice.DefaultValue = 0;
            entryTable.Columns.Add(colEntryPrice);
            DataColumn colEntryTaxRate = new DataColumn("TaxRate", typeof(double));
            colEntryTaxRate.AllowDBNull = false;
            colEntryTaxRate.DefaultValue = 0;
            entryTable.Columns.Add(colEntryTaxRate);
            DataColumn colEntryInventoryOfflineID = new DataColumn("InventoryOfflineID", typeof(int));
            colEntryInventoryOfflineID.AllowDBNull = false;
            colEntryInventoryOfflineID.DefaultValue = 0;
            entryTable.Columns.Add(colEntryInventoryOfflineID);
            schemaDataSet.Tables.Add(orderTable);
            schemaDataSet.Tables.Add(entryTable);
            // Changing or deleting a header row cascades to its lines. AcceptRejectRule None means
            // AcceptChanges or RejectChanges on the header does not cascade.
            ForeignKeyConstraint foreignKeyConstraint = new ForeignKeyConstraint("OrderOrderEntry", new DataColumn[1]
            {
                colOrderID
            }, new DataColumn[1] {colEntryPurchaseOrderID})
            {
                // Because the constraint is added to the line table, each line's PurchaseOrderID
                // must match an existing header ID when the line is added.
                AcceptRejectRule = AcceptRejectRule.None,
                DeleteRule = Rule.Cascade,
                UpdateRule = Rule.Cascade
            };
            entryTable.Constraints.Add(foreignKeyConstraint);
            // The relation is made with createConstraints false because the foreign key above
            // already exists. Its name "OrderEntry" is what bocRmsOrderItems.Rows passes to
            // GetChildRows.
            schemaDataSet.Relations.Add(new DataRelation("OrderEntry", new DataColumn[1]
            {
                colOrderID
            }, new DataColumn[1] {colEntryPurchaseOrderID}, false));
            return schemaDataSet;
        }


        #region RmsPurchaseOrderItem

        internal partial class RmsPurchaseOrderItem : borBase
        {
            
            /// <summary>
            /// Header the line belongs to; CopyFromOrderItem takes PurchaseOrderId and StoreId from
            /// it.
            /// </summary>
            private borRmsOrder parentOrder;
            internal RmsPurchaseOrderItem(DataRow row, borRmsOrder order) : base(row) => parentOrder = order;
            public int Id => (int)Row["ID"];
            public int PurchaseOrderId { get => (int)Row["PurchaseOrderID"]; set => Row["PurchaseOrderID"] = value; }
            public int StoreId { get => (int)Row["StoreID"]; set => Row["StoreID"] = value; }
            public DateTime LastUpdated { get => (DateTime)Row["LastUpdated"]; set => Row["LastUpdated"] = value; }
            public int ItemId { get => (int)Row["ItemID"]; set => Row["ItemID"] = value; }
            public string ItemDescription { get => (string)Row["ItemDescription"]; set => Row["ItemDescription"] = value; }
            /// <summary>
            /// Reads DBNull as an empty string and writes null as DBNull, so the column round-trips
            /// null without a cast error.
            /// </summary>
            public string OrderNumber { get => !Row.IsNull("OrderNumber") ? (string)Row["OrderNumber"] : string.Empty; set => Row["OrderNumber"] = value != null ? value : System.Convert.DBNull; }
            public double QuantityOrdered { get => (double)Row["QuantityOrdered"]; set => Row["QuantityOrdered"] = value; }
            public double QuantityReceived { get => (double)Row["QuantityReceived"]; set => Row["QuantityReceived"] = value; }
            public double QuantityReceivedToDate { get => (double)Row["QuantityReceivedToDate"]; set => Row["QuantityReceivedToDate"] = value; }
            /// <summary>
            /// Nullable in both directions: DBNull reads as null, and a null value is written back
            /// to the row.
            /// </summary>
            public DateTime? LastReceivedDate { get => Row.IsNull("lastreceivedDate") ? (DateTime?)null : (DateTime)Row["lastreceivedDate"]; set => Row["lastreceivedDate"] = value; }
            public double LastQuantityReceived { get => (double)Row["LastQuantityReceived"]; set => Row["LastQuantityReceived"] = value; }
            public decimal Price { get => (decimal)Row["Price"]; set => Row["Price"] = value; }
            public double TaxRate { get => (double)Row["TaxRate"]; set => Row["TaxRate"] = value; }
            public int InventoryOfflineId { get => (int)Row["InventoryOfflineID"]; set => Row["InventoryOfflineID"] = value; }

            /// <summary>
            /// Fills an order entry from this line, the reverse of CopyFromOrderItem.
            /// </summary>
            internal void CopyToOrderItem(boOrder.borOrderItemEntry item)
            {
                // Storing the line ID on the entry lets a later SaveItem find this same row
                // through Rows.Find.
                item.RmsID = Id;
                // Marking the entry as RMSItem makes SaveFromOrder pick it up again on the next
                // save.
                item.EntryTypeInternal = OrderEntryType.RMSItem;
                item.EntryIDInternal = ItemId;
                item.Description = ItemDescription;
                item.OrderNumber = OrderNumber;
                item.Quantity = QuantityOrdered;
                item.StoreID = StoreId;
                // The line's price is its unit cost (the entry's Price is the item's sales price).
                // It is rounded to the configured currency digits on the way to the order. The
                // stored value is not changed.
                item.UnitCost = System.Math.Round(Price, CurrencyDecimals.CurrencyDigits);
                item.InventoryOfflineIDInternal = InventoryOfflineId;
                // The quantity to receive comes from QuantityReceived. The to-date total becomes
                // the entry's received quantity, after FillOrder has taken the delta for RMSEntries.
                item.iQtyToReceive = QuantityReceived;
                item.QtyReceived = QuantityReceivedToDate;
            }

            /// <summary>
            /// Fills this store line from an order entry.
            /// </summary>
            internal void CopyFromOrderItem(boOrder.borOrderItemEntry item)
            {
                // The reverse of CopyToOrderItem; the line's price is its unit cost.
                PurchaseOrderId = parentOrder.ID;
                // The line takes its store from the header, not from the entry.
                StoreId = parentOrder.StoreID;
                LastUpdated = DateTime.Now;
                ItemId = item.EntryID;
                ItemDescription = item.Description;
                OrderNumber = item.OrderNumber;
                QuantityOrdered = item.Quantity;
                QuantityReceived = item.QtyToReceive;
                // The last receipt is the rise in the received quantity over the row's.
                if (item.QtyReceived > QuantityReceivedToDate)
                {
                    // For example, a row with 6 received to date and an entry with 10 records a
                    // last receipt of 4, stamped now. If the entry shows 6 or less, the
                    // last-receipt fields keep their old values.
                    LastQuantityReceived = item.QtyReceived - QuantityReceivedToDate;
                    LastReceivedDate = DateTime.Now;
                }
                // The to-date total always follows the entry, even when it goes down.
                QuantityReceivedToDate = item.QtyReceived;
                Price = item.UnitCost;
                TaxRate = item.ItemTaxRate;
                InventoryOfflineId = item.InventoryOfflineID;
            }

            /// <summary>
            /// Fills this store line from an order entry within the caller's transaction.
            /// </summary>
            internal void CopyFromOrderItem(boOrder.borOrderItemEntry item, SqlTransaction transaction, SqlConnection connection)
            {
                // Runs the same copy as the overload without a transaction; the transaction and
                // connection are not used by it.
                CopyFromOrderItem(item);
            }
        }

        #endregion

        #region bocRmsOrderItems

        /// <summary>
        /// Line collection of one header. It enumerates that header's child rows and creates or
        /// updates lines from order entries.
        /// </summary>
        public class bocRmsOrderItems : bocBase
        {
            private boRmsOrder.borRmsOrder parent;
            internal bocRmsOrderItems(borRmsOrder parent) => this.parent = parent;
            /// <summary>
            /// The shared line table in the business object's Storage. It is used for key lookups
            /// and for adding rows; Rows below gives only this header's lines.
            /// </summary>
            private DataTable Table => parent.BO.Storage.Tables["OrderEntry"];
            /// <summary>
            /// Children of the parent header through the "OrderEntry" relation, so lines of other
            /// headers are never enumerated.
            /// </summary>
            internal override DataRow[] Rows => parent.Row.GetChildRows("OrderEntry");
            internal override borBase CreateRecord(DataRow row) => new RmsPurchaseOrderItem(row, parent);

            /// <summary>
            /// Creates or updates the line for one order entry and returns its ID. An entry with
            /// RmsID 0, or one whose RmsID is not found, gets a new detached row and a forced
            /// write. Otherwise the found row is rewritten only when forced or when the entry row
            /// has changed.
            /// </summary>
            internal int SaveItem(boOrder.borOrderItemEntry item, bool forceSave)
            {
                DataRow dr = null;
                // RmsID 0 is taken to mean the entry has no line yet, so no lookup is made.
                if (item.RmsID != 0)
                    dr = Table.Rows.Find(item.RmsID);
                    
                // A new row must be filled even when the caller did not force a save, or it would
                // be added with defaults only.
                if (dr == null)
                {
                    dr = Table.NewRow();
                    forceSave = true;
                }
                RmsPurchaseOrderItem rmsItem = new RmsPurchaseOrderItem(dr, parent);
                // An unchanged entry on an existing line is left alone, and only its ID is
                // returned.
                if (forceSave || item.Row.RowState != DataRowState.Unchanged)
                {
                    rmsItem.Row.BeginEdit();
                    rmsItem.CopyFromOrderItem(item);
                    rmsItem.Row.EndEdit();
                    // A row still Detached after the edit is a new one. It is added to the table,
                    // and its entry ID is recorded in Keys for SyncItemsToOrder. Hashtable.Add
                    // throws ArgumentException if that entry ID is already a key.
                    if (rmsItem.Row.RowState == DataRowState.Detached)
                    {
                        Table.Rows.Add(rmsItem.Row);
                        // Keys lives on the parent header wrapper, so the IDs collected here are
                        // the ones SyncItemsToOrder reads from current.
                        parent.Keys.Add(item.ID, rmsItem);
                    }
                }
                // A new row is always added, since a row not found forces the change branch. An unchanged
                // existing line just returns its current ID.
                return rmsItem.Id;
            }
            /// <summary>
            /// Same lookup, creation and Keys rules as the overload without a transaction. The copy
            /// is made through the CopyFromOrderItem overload that takes the caller's transaction
            /// and connection.
            /// </summary>
            internal int SaveItem(boOrder.borOrderItemEntry item, bool forceSave, SqlTransaction transaction, SqlConnection connection)
            {
                DataRow dr = null;
                if (item.RmsID != 0)
                    dr = Table.Rows.Find(item.RmsID);
                    
                if (dr == null)
                {
                    dr = Table.NewRow();
                    forceSave = true;
                }
                RmsPurchaseOrderItem rmsItem = new RmsPurchaseOrderItem(dr, parent);
                if (forceSave || item.Row.RowState != DataRowState.Unchanged)
                {
                    rmsItem.Row.BeginEdit();
                    rmsItem.CopyFromOrderItem(item, transaction, connection);
                    rmsItem.Row.EndEdit();
                    if (rmsItem.Row.RowState == DataRowState.Detached)
                    {
                        Table.Rows.Add(rmsItem.Row);
                        parent.Keys.Add(item.ID, rmsItem);
                    }
                }
                return rmsItem.Id;
            }
        }
        #endregion
    }
}
