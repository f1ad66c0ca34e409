/*
 * Turns the receivable lines of a purchase document into inventory transfer records and per-item
 * cost tallies. It then writes stock quantities, item costs, prices, supplier costs and serial
 * links inside a caller's transaction. ProcessReceipt must run first: it clears and refills the
 * three shared collections, and PostInventoryTransfers later reads them, so both calls need the
 * same instance for one receipt. Quantities are signed by document type, serial items expand to
 * one transfer per unit, and CostEntry keeps a running weighted average of positive receipts per
 * item. IsUnidoseEnabled is a standalone lookup of one XML configuration flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using MELDADEX.POP.BO;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Models;
using MELDADEX.APP.Core.Shared;

/// <summary>
/// Holds state between ProcessReceipt and PostInventoryTransfers. Two receipts processed on one
/// instance overwrite each other's state, because each ProcessReceipt call clears it.
/// </summary>
internal class OrderReceiptProcessor : BusinessRuleHost
{
    /// <summary>
    /// Supplier of the order being processed; PostInventoryTransfers reads it again when it writes
    /// supplier costs and purchase tax groups.
    /// </summary>
    private int _supplierID;
    /// <summary>
    /// Taken once per ProcessReceipt and stamped on every transfer and on every cost, price and
    /// quantity write, so all rows of one receipt share the same time.
    /// </summary>
    private DateTime _createdDate;
    /// <summary>
    /// Holds one entry per non-serial line and one per serial unit, in order-line order, and
    /// PostInventoryTransfers posts them in that order.
    /// </summary>
    private List<recInventoryTransfer> _inventoryTransfers = new List<recInventoryTransfer>();
    /// <summary>
    /// Maps item ID to CostEntry for every received item, summing all lines of the same item. The
    /// Hashtable indexer returns null for a missing key, which is how the first line of an item is
    /// detected.
    /// </summary>
    private Hashtable _mapItemCostLogs = new Hashtable();
    /// <summary>
    /// Uses the same keying, but only for lines that qualify for a supplier cost update.
    /// </summary>
    private Hashtable _mapSuppliersCost = new Hashtable();

    internal OrderReceiptProcessor(BusinessRule businessRule)
        : base(businessRule) { }

    /// <summary>
    /// Exposes the per-item tallies after ProcessReceipt; enumeration follows Hashtable order, not
    /// order-line order.
    /// </summary>
    internal IEnumerable<CostEntry> CostEntries
    {
        get { return _mapItemCostLogs.Values.Cast<CostEntry>(); }
    }

    /// <summary>
    /// Builds transfers and cost tallies in memory without writing them; the connection is used
    /// only to read the supplier and check serial availability. A validation error throws partway
    /// through, leaving the collections partly filled and earlier lines already marked as received.
    /// </summary>
    public void ProcessReceipt(boOrder.borOrder order, SqlConnection connection)
    {
        bool supplierCurrencyIsSameAsOrder;
        recSupplier supplier;
        double quantityFactor;
        bool itemIsAvailableForReceiving;
        recInventoryTransfer receiptInventoryDetail, inventoryDetail;
        CostEntry receiptItemModel;
        double qtyPerUOM;
        decimal unitBaseCost;
        double? newPrice;
        double price;
        byte[] timeStamp;
        decimal baseUnitCost;
        bool isBidPrice;
        int serialsQuantity = 0;

        _supplierID = order.SupplierID;
        _createdDate = DateTime.Now;
        _inventoryTransfers.Clear();
        _mapItemCostLogs.Clear();
        _mapSuppliersCost.Clear();

        // The supplier is read only to compare its currency with the order's.
        supplier = BusinessRule.DbRms.Record.GetSupplier(_supplierID, 0, connection);

        // Supplier costs are updated only when the store option is on and the supplier and order
        // share a currency, so no conversion is needed.
        supplierCurrencyIsSameAsOrder =
            (supplier.CurrencyID == order.CurrencyID) &&
            (((SessionRMS)BusinessRule.Session).Store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder);

        // Template copied into every transfer below, so store, cashier, reference and date are set
        // only once.
        receiptInventoryDetail = new recInventoryTransfer();
        receiptInventoryDetail.Type = InventoryTransferType.Purchase;
        receiptInventoryDetail.ReferenceID = order.RmsID;
        receiptInventoryDetail.DateTransferred = _createdDate;
        receiptInventoryDetail.StoreID = ((SessionRMS)BusinessRule.Session).Store.ID;
        receiptInventoryDetail.BatchNumber = 0;
        receiptInventoryDetail.CashierID = BusinessRule.Login.User.ID;
        receiptInventoryDetail.ReasonCodeID = 0;

        foreach (boOrder.borOrderItemEntry orderItemEntry in order.Items)
        {
            // Lines with nothing to receive, non-item entries and service charges are skipped
            // entirely.
            itemIsAvailableForReceiving = (orderItemEntry.QtyToReceive != 0) && 
                (orderItemEntry.EntryType == OrderEntryType.Item) && 
                orderItemEntry.ItemType != ItemType.ServiceCharge;

            if (!itemIsAvailableForReceiving)
                continue;

            orderItemEntry.LastQuantityReceived = orderItemEntry.QtyToReceive;
            // Takes its own clock reading, which can differ slightly from _createdDate.
            orderItemEntry.LastReceivedDate= DateTime.Now;

            var entryID = orderItemEntry.EntryID;
            qtyPerUOM = orderItemEntry.QtyPerUOM;
            serialsQuantity = 0;

            unitBaseCost = orderItemEntry.UnitCostRMS;
            newPrice = orderItemEntry.NewPrice;
            price = orderItemEntry.Price;
            timeStamp = orderItemEntry.DBTimeStamp;
            // Order cost per base unit, for example UnitCost 24.00 with QtyPerUOM 12 gives 2.00,
            // rounded to CostDigits; only the supplier tally uses it.
            baseUnitCost = Math.Round((orderItemEntry.UnitCost / (decimal)qtyPerUOM),
                                        CurrencyDecimals.CostDigits);
            isBidPrice = orderItemEntry.BIDPrice;

            // Signed base-unit quantity: receiving 3 packs of 12 gives 36 on a purchase order or
            // direct invoice, and -36 on any other document type.
            if ((order.DocType == PurchaseOrderType.PurchaseOrder ||
                    order.DocType == PurchaseOrderType.DirectInvoice))
            {
                quantityFactor = orderItemEntry.QtyToReceive* qtyPerUOM;
            }
            else
            {
                quantityFactor = -orderItemEntry.QtyToReceive*qtyPerUOM;
            }

            // A negative factor skips the duplicate-serial checks and the supplier cost update,
            // and it changes only TotalQuantity in the tallies.
            bool isValidQuantity = quantityFactor > 0;

            if (orderItemEntry.ItemType == ItemType.Serial)
            {
                foreach (boSerialNumber.borSerialNumber Serial in orderItemEntry.Serials)
                {
                    inventoryDetail = new recInventoryTransfer(receiptInventoryDetail);
                    inventoryDetail.ItemID = orderItemEntry.EntryID;
                    inventoryDetail.ItemType = orderItemEntry.ItemType;
                    inventoryDetail.ReferenceEntryID = orderItemEntry.RmsID;
                    // Gives -1 only for a credit invoice from the virtual store. A credit invoice
                    // from another source keeps 1 here, and PostInventoryTransfers later forces it
                    // to -1.
                    inventoryDetail.Quantity = ((order.DocType != PurchaseOrderType.CreditInvoice) ||
                                  (order.DocSource != OrderSourceType.VirtualStore)
                                     ? 1
                                     : -1);
                    inventoryDetail.Cost = unitBaseCost;
                    inventoryDetail.SerialID = Serial.SerialID;
                    inventoryDetail.SerialEntryID = Serial.ID;
                    inventoryDetail.SerialNumber = Serial.SerialNumber1;
                    inventoryDetail.SerialNumber2 = Serial.SerialNumber2;
                    inventoryDetail.SerialNumber3 = Serial.SerialNumber3;
                    if (order.DocType == PurchaseOrderType.CreditInvoice)
                        inventoryDetail.SerialStatus = SerialNumberStatus.POCredited;
                    else
                        inventoryDetail.SerialStatus = SerialNumberStatus.NA;
                    inventoryDetail.InventoryOfflineID = Serial.InventoryOfflineID;

                    // Duplicate serials are checked only for incoming stock and only when the
                    // store requires unique serial numbers. A nonzero result rejects the whole
                    // receipt.
                    if (isValidQuantity && ((SessionRMS)BusinessRule.Session).Store.SerialNumberUnique)
                    {
                        if (BusinessRule.DbRms.GW.SerialNumberCheckAvailable(inventoryDetail.ItemID, inventoryDetail.SerialNumber, inventoryDetail.SerialNumber2, inventoryDetail.SerialNumber3, true, connection) != 0)
                        {
                            throw new ValidationException(string.Format("Item {0} - Duplicate serial number {1}, {2}, {3}.",
                                orderItemEntry.EntryCode, inventoryDetail.SerialNumber, inventoryDetail.SerialNumber2, inventoryDetail.SerialNumber3));
                        }
                    }

                    _inventoryTransfers.Add(inventoryDetail);
                    serialsQuantity++;
                }

                // When no serials were entered and the store does not require them, placeholder
                // rows without serial numbers are generated, one per unit.
                if (serialsQuantity == 0 && !((SessionRMS)BusinessRule.Session).Store.SerialNumber_RequireSerialNumberWhenReceivingInventory)
                {
                    // Counts against QtyToReceive, not the base quantity. For example, 3 packs
                    // give 3 rows, and a negative QtyToReceive gives none.
                    while (serialsQuantity < orderItemEntry.QtyToReceive)
                    {
                        inventoryDetail = new recInventoryTransfer(receiptInventoryDetail);
                        inventoryDetail.ItemID = orderItemEntry.EntryID;
                        inventoryDetail.ItemType = orderItemEntry.ItemType;
                        inventoryDetail.ReferenceEntryID = orderItemEntry.RmsID;
                        inventoryDetail.ComputedQuantity = orderItemEntry.Quantity;
                        inventoryDetail.Quantity = 1;
                        inventoryDetail.Cost = unitBaseCost;
                        inventoryDetail.SerialNumber = null;
                        inventoryDetail.SerialNumber2 = null;
                        inventoryDetail.SerialNumber3 = null;

                        if (order.DocType == PurchaseOrderType.CreditInvoice)
                            inventoryDetail.SerialStatus = SerialNumberStatus.POCredited;
                        else
                            inventoryDetail.SerialStatus = SerialNumberStatus.NA;
                        inventoryDetail.InventoryOfflineID = orderItemEntry.InventoryOfflineID;

                        if (isValidQuantity && ((SessionRMS)BusinessRule.Session).Store.SerialNumberUnique)
                        {
                            if (BusinessRule.DbRms.GW.SerialNumberCheckAvailable(inventoryDetail.ItemID, inventoryDetail.SerialNumber, inventoryDetail.SerialNumber2, inventoryDetail.SerialNumber3, true, connection) != 0)
                            {
                                throw new ValidationException(string.Format("Item {0} - Duplicate serial number {1}, {2}, {3}.",
                                    orderItemEntry.EntryCode, inventoryDetail.SerialNumber, inventoryDetail.SerialNumber2, inventoryDetail.SerialNumber3));
                            }
                        }

                        _inventoryTransfers.Add(inventoryDetail);
                        serialsQuantity++;
                    }
                }

                // The serial row count must equal the base quantity. With QtyToReceive 3 and
                // QtyPerUOM 1, 3 rows pass; with QtyPerUOM 2, 6 rows are required.
                if (Math.Abs(quantityFactor) != serialsQuantity)
                {
                    // The flag is set on the order before the throw, so it stays set after the
                    // exception.
                    order.serialNumCountNotEqualToQnt = true;
                    throw new ValidationException(string.Format(
                        "Item {0} - Number of serial numbers are not equal to quantity transferred.",
                        orderItemEntry.EntryCode));
                }
            }
            else
            {
                // A non-serial line gives one transfer that carries the full signed base quantity.
                inventoryDetail = new recInventoryTransfer(receiptInventoryDetail);
                inventoryDetail.ItemID = orderItemEntry.EntryID;
                inventoryDetail.ItemType = orderItemEntry.ItemType;
                inventoryDetail.ReferenceEntryID = orderItemEntry.RmsID;
                inventoryDetail.Quantity = quantityFactor;
                inventoryDetail.Cost = unitBaseCost;
                inventoryDetail.InventoryOfflineID = orderItemEntry.InventoryOfflineID;
                _inventoryTransfers.Add(inventoryDetail);
            }

            // Tallies are per item, so several lines for the same item add into one entry.
            receiptItemModel = (CostEntry)_mapItemCostLogs[entryID];
            if (receiptItemModel == null)
            {
                receiptItemModel = new CostEntry();
                receiptItemModel.ItemId = entryID;
                receiptItemModel.TaxGroupId = orderItemEntry.ItemTaxID;
                receiptItemModel.NewPrice = newPrice;
                receiptItemModel.Price = price;
                receiptItemModel.TimeStamp = timeStamp;
                receiptItemModel.LandedCost = orderItemEntry.LandedCost;
                receiptItemModel.UnitCost = unitBaseCost;
                // The first line of an item fixes the price, new price, timestamp, landed cost and
                // tax group. Later lines only replace UnitCost with their own and add quantity.
                receiptItemModel.UpdateCost(((SessionRMS)BusinessRule.Session).Store.CostUpdateMethod, quantityFactor, unitBaseCost);
                _mapItemCostLogs.Add(receiptItemModel.ItemId, receiptItemModel);
            }
            else
            {
                receiptItemModel.UnitCost = unitBaseCost;
                receiptItemModel.UpdateCost(((SessionRMS)BusinessRule.Session).Store.CostUpdateMethod, quantityFactor, unitBaseCost);
            }

            // The supplier tally uses baseUnitCost, the order cost per base unit, not UnitCostRMS;
            // bid-priced lines and outgoing quantities are excluded.
            if (isValidQuantity && supplierCurrencyIsSameAsOrder && !isBidPrice)
            {
                receiptItemModel = (CostEntry)_mapSuppliersCost[entryID];
                if (receiptItemModel == null)
                {
                    receiptItemModel = new CostEntry();
                    receiptItemModel.ItemId = entryID;
                    receiptItemModel.TaxGroupId = orderItemEntry.ItemTaxID;
                    receiptItemModel.LandedCost = orderItemEntry.LandedCost;
                    receiptItemModel.UpdateCost(((SessionRMS)BusinessRule.Session).Store.CostUpdateMethod, quantityFactor, baseUnitCost);
                    _mapSuppliersCost.Add(receiptItemModel.ItemId, receiptItemModel);
                }
                else
                    receiptItemModel.UpdateCost(((SessionRMS)BusinessRule.Session).Store.CostUpdateMethod, quantityFactor, baseUnitCost);
            }
        }
    }

    /// <summary>
    /// Returns false whenever the flag cannot be read: an empty Options value, a missing
    /// EnableUnidose element (nodelist[0] is null and the exception is caught), text that is not a
    /// boolean, or a failing query.
    /// </summary>
    public bool IsUnidoseEnabled(SqlTransaction command)
    {
        bool isEnable = false;

        try
        {
            string Options = Convert.ToString(
                SqlHelper.ExecuteScalar(
                command,
                CommandType.Text,
                "select Options from dbo.RRUD_Configuration"));

            if (Options.Trim().Length == 0)
                return false;

            // Resolvers are cleared on both the reader and the document, so loading cannot resolve
            // external entities or DTDs.
            XmlTextReader reader = new XmlTextReader(new StringReader(Options));
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(reader);
            XmlNodeList nodelist = doc.GetElementsByTagName("EnableUnidose");
            // Only the first EnableUnidose element counts.
            string settingValue = nodelist[0].InnerText;

            isEnable = Convert.ToBoolean(settingValue);
        }
        catch (Exception)
        {
            isEnable = false;
        }

        return isEnable;
    }

    /// <summary>
    /// Must follow ProcessReceipt on the same instance, and every write uses the given transaction.
    /// It works in three passes: item costs and prices per tally, then supplier costs, then stock
    /// quantities, transfer rows and serial links per transfer. Returns one log entry for each
    /// transfer row added.
    /// </summary>
    public IEnumerable<IInventoryTransferLog> PostInventoryTransfers(int receiptID, SqlTransaction SqlTransaction, boOrder.borOrder receipt, OrderSourceType docSource)
    {
        recInventoryCost itemLogModel;
        decimal unitCost;
        decimal itemCost;

        var logger = new List<IInventoryTransferLog>();

        foreach (CostEntry receiptItemModel in _mapItemCostLogs.Values)
        {
            // Only tallies with a positive received quantity get cost updates. The price write and
            // the transfer cost copy below still run for every tally.
            if (receiptItemModel.Quantity > 0)
            {
                unitCost = Math.Round(receiptItemModel.AverageCost, CurrencyDecimals.CostDigits);

                // With landed cost enabled, the line's landed cost replaces the averaged receipt
                // cost entirely.
                itemCost = unitCost;
                //Use Landed Cost
                if (((SessionRMS)BusinessRule.Session).Store.UseLandedCost)
                {
                    itemCost = receiptItemModel.LandedCost;
                }

                // From here AverageCost holds the receipt cost, which the UpdateAverage branch may
                // replace with a stock-weighted value.
                receiptItemModel.AverageCost = itemCost;

                switch (((SessionRMS)BusinessRule.Session).Store.CostUpdateMethod)
                {
                    case CostUpdateMethodEnum.None:
                        // DO nothing.
                        break;
                    // Reset writes the receipt cost to the item and to its child items.
                    case CostUpdateMethodEnum.Reset:
                        BusinessRule.DbApp.DO.RmsInventory.SetItemCost(receiptItemModel.ItemId, itemCost, itemCost, _createdDate, SqlTransaction);
                        BusinessRule.DbApp.DO.RmsInventory.SetChildItemCost(receiptItemModel.ItemId, itemCost, _createdDate, SqlTransaction);
                        break;
                    case CostUpdateMethodEnum.UpdateAverage:
                        {
                            itemLogModel = BusinessRule.DbApp.DO.RmsInventory.GetItemCost(receiptItemModel.ItemId, SqlTransaction);
                            // Items with no stored cost row, or a row for another ID, get no cost
                            // write.
                            if ((itemLogModel != null) && (itemLogModel.ID == receiptItemModel.ItemId))
                            {
                                if (itemLogModel.Quantity > 0)
                                {
                                    // Stock-weighted average. For example, 10 in stock at 2.00
                                    // plus 5 received at 3.20 gives (20 + 16) / 15 = 2.40. When
                                    // nothing is on hand, the receipt cost is used as is.
                                    receiptItemModel.AverageCost = Math.Round(((itemLogModel.Cost * (decimal)itemLogModel.Quantity) + (itemCost * (decimal)receiptItemModel.Quantity)) / (decimal)(itemLogModel.Quantity + receiptItemModel.Quantity), CurrencyDecimals.CostDigits);
                                }
                                else
                                {
                                    receiptItemModel.AverageCost = itemCost;
                                }

                                // With FullInvoicing the new average goes to the item and its
                                // children. Without it, the stored cost is written back unchanged,
                                // and itemCost is passed only as the second value.
                                if (base.BusinessRule.Session.Config.FullInvoicing)
                                {
                                    BusinessRule.DbApp.DO.RmsInventory.SetItemAvgCost(itemLogModel.ID, receiptItemModel.AverageCost, itemCost, _createdDate, SqlTransaction);
                                    BusinessRule.DbApp.DO.RmsInventory.SetChildItemCost(itemLogModel.ID, receiptItemModel.AverageCost, _createdDate, SqlTransaction);
                                }
                                else
                                {
                                    BusinessRule.DbApp.DO.RmsInventory.SetItemCost(itemLogModel.ID, itemLogModel.Cost, itemCost, _createdDate, SqlTransaction);
                                    BusinessRule.DbApp.DO.RmsInventory.SetChildItemCost(itemLogModel.ID, itemLogModel.Cost, _createdDate, SqlTransaction);
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // A new price is written for any tally that has one, regardless of quantity, together
            // with the timestamp captured from the item's first line.
            if (receiptItemModel.NewPrice.HasValue)
            {
                BusinessRule.DbApp.DO.RmsInventory.SetItemPrice(receiptItemModel.ItemId, receiptItemModel.NewPrice, receiptItemModel.Price, _createdDate, receiptItemModel.TimeStamp, SqlTransaction);
            }

            // Credit invoices keep the transfer costs set by ProcessReceipt. Otherwise the final
            // average is copied onto the item's first transfer.
            if (receipt.DocType != PurchaseOrderType.CreditInvoice)
            {
                SetItemCost(receiptItemModel.ItemId, receiptItemModel.AverageCost);
            }
        }

        //Multi-currency base value for Supplier Current Cost
        if (((SessionRMS)BusinessRule.Session).Store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder)
        {
            // For each qualifying item, the cost written is the matching tally's UnitCost, which
            // is the last line's RMS unit cost, and it replaces the supplier entry's own average.
            // The inner loop stops at the first match, and item IDs are unique keys in both maps.
            foreach (CostEntry supplierModel in _mapSuppliersCost.Values)
            {
                foreach (CostEntry receiptItemModel in _mapItemCostLogs.Values)
                {
                    if (supplierModel.ItemId == receiptItemModel.ItemId)
                    {
                        supplierModel.AverageCost = Math.Round(receiptItemModel.UnitCost, CurrencyDecimals.CostDigits);

                        //Assign TAG
                        supplierModel.TaxGroupId = receiptItemModel.TaxGroupId;

                        // The exchange rate is applied only when the receipt has a currency ID and
                        // a nonzero rate. For example, 10.00 at a rate of 1.25 becomes 12.50
                        // before the final rounding.
                        if (receipt.CurrencyID != 0)
                        {
                            if ((decimal)receipt.Currency.ExchangeRate != decimal.Zero)
                            {
                                supplierModel.AverageCost *= (decimal)receipt.Currency.ExchangeRate;
                            }
                        }

                        if (BusinessRule.DbApp.DO.RmsInventory.SetSupplierCost(supplierModel.ItemId, _supplierID, Math.Round(supplierModel.AverageCost, CurrencyDecimals.CostDigits), SqlTransaction))
                        {
                            // The purchase tax group changes only after a successful supplier cost
                            // write, and only with positive supplier and tax group IDs.
                            if ((((_supplierID > 0) && (supplierModel.TaxGroupId > 0))))
                            {
                                BusinessRule.DbApp.DO.RmsInventory.SetPurchaseTaxGroupID(SqlTransaction, supplierModel.ItemId, supplierModel.TaxGroupId);
                            }
                        }
                        break;
                    }
                }
            }
        }

        foreach (recInventoryTransfer inventoryTransfer in _inventoryTransfers)
        {
            // Virtual-store credit invoices post no stock change. Other credit invoices always
            // reduce stock: quantity 1 is sent as -1, and a negative value is kept as is.
            if (docSource != OrderSourceType.VirtualStore || receipt.DocType != PurchaseOrderType.CreditInvoice)
            {
                if (receipt.DocType == PurchaseOrderType.CreditInvoice)
                {
                    BusinessRule.DbApp.DO.RmsInventory.SetItemQty_TO(inventoryTransfer.ItemID,
                                                                    ((inventoryTransfer.Quantity > 0) ? (inventoryTransfer.Quantity * -1) : inventoryTransfer.Quantity), _createdDate, SqlTransaction);
                }
                else
                {
                    BusinessRule.DbApp.DO.RmsInventory.SetItemQty(inventoryTransfer.ItemID, inventoryTransfer.Quantity, _createdDate, SqlTransaction);
                }
            }

            // True for the placeholder rows that ProcessReceipt generates without serial numbers.
            var serialNumbersAllNull = (inventoryTransfer.SerialNumber == null) && (inventoryTransfer.SerialNumber2 == null) && (inventoryTransfer.SerialNumber3 == null);

            // This condition is the exact opposite of the serial credit branch below, so each
            // transfer gets at most one transfer row: a serial credit invoice not from the virtual
            // store goes there, and all others come here.
            if (((inventoryTransfer.ItemType != ItemType.Serial) || (((receipt.DocType != PurchaseOrderType.CreditInvoice)) || (docSource == OrderSourceType.VirtualStore))))
            {
                // A transfer row and log entry are added only when UpdateSerialStatus returns
                // zero.
                if (BusinessRule.DbApp.DO.RmsInventory.UpdateSerialStatus(inventoryTransfer, SqlTransaction) == 0)
                {
                    BusinessRule.DbApp.DO.RmsInventory.AddAddInvTransfer(inventoryTransfer, SqlTransaction);
                    logger.Add(AssignInventoryLog(inventoryTransfer));
                }
            }

            if (inventoryTransfer.ItemType == ItemType.Serial)
            {
                // Null serial numbers become empty strings before the serial transfer, link and
                // copy writes below.
                if (serialNumbersAllNull)
                    inventoryTransfer.SerialNumber = inventoryTransfer.SerialNumber2 = inventoryTransfer.SerialNumber3 = "";

                if ((receipt.DocType == PurchaseOrderType.CreditInvoice) &&
                    !(docSource == OrderSourceType.VirtualStore))
                {
                    // The quantity is forced to -1 whatever sign ProcessReceipt gave, for example
                    // the 1 of a regular credit invoice.
                    inventoryTransfer.Quantity = -1;

                    BusinessRule.DbApp.DO.RmsInventory.AddAddInvTransfer(inventoryTransfer, SqlTransaction);
                    logger.Add(AssignInventoryLog(inventoryTransfer));
                }

                // An order serial link is written only when the transfer refers to an order entry.
                if (inventoryTransfer.ReferenceEntryID != 0)
                    BusinessRule.DbApp.DO.RmsOrder.AddSerial(inventoryTransfer, SqlTransaction);

                BusinessRule.DbApp.DO.Receipt.CopyOrderSerial(inventoryTransfer.SerialEntryID, receiptID, inventoryTransfer.SerialID, SqlTransaction);

                // Keeps the in-memory SerialEntry row's SerialID matching the transfer; when no
                // row matches, nothing changes.
                var serialEntry = receipt.BO.Storage.Tables["SerialEntry"].Select($"ID={inventoryTransfer.SerialEntryID}");

                if (serialEntry.Length > 0)
                {
                    serialEntry[0]["SerialID"] = inventoryTransfer.SerialID;
                }
            }
        }

        return logger;
    }

    /// <summary>
    /// Copies a posted transfer into a log entry, so ID is read after the add call. DetailID takes
    /// the SerialID, and StoreID comes from the application configuration rather than the
    /// transfer's own StoreID.
    /// </summary>
    private IInventoryTransferLog AssignInventoryLog(recInventoryTransfer inventoryTransfer)
    {
        return new InventoryTransferLog()
        {
            ID = inventoryTransfer.ID,
            CashierID = inventoryTransfer.CashierID,
            ComputedQuantity = inventoryTransfer.ComputedQuantity,
            Cost = inventoryTransfer.Cost,
            DateTransferred = inventoryTransfer.DateTransferred,
            DetailID = inventoryTransfer.SerialID,
            ItemID = inventoryTransfer.ItemID,
            Type = Convert.ToInt16(inventoryTransfer.Type),
            Quantity = inventoryTransfer.Quantity,
            ReasonCodeID = inventoryTransfer.ReasonCodeID,
            ReferenceEntryID = inventoryTransfer.ReferenceEntryID,
            ReferenceID = inventoryTransfer.ReferenceID,
            StoreID = ApplicationSession.Configuration.StoreID
        };
    }

    /// <summary>
    /// Changes only the first transfer of the item, so further serial rows or repeated lines keep
    /// the cost from ProcessReceipt. When the item has no transfer, nothing changes.
    /// </summary>
    private void SetItemCost(int itemId, decimal unitCost)
    {
        recInventoryTransfer item = _inventoryTransfers.FirstOrDefault(x => (x.ItemID == itemId));

        if (item != null)
        {
            item.Cost = unitCost;
        }
    }

    /// <summary>
    /// Running cost tally for one item, filled by ProcessReceipt and read by
    /// PostInventoryTransfers.
    /// </summary>
    internal class CostEntry
    {
        public int ItemId;
        public double TotalQuantity;
        public double Quantity;
        public decimal AverageCost;
        public double? NewPrice;
        public double Price;
        public byte[] TimeStamp;
        public decimal LandedCost;
        public decimal UnitCost;

        public int TaxGroupId { get; set; }

        /// <summary>
        /// Computes the same weighted average as UpdateCost, but has no Reset option.
        /// </summary>
        public void UpdateAverageCost(double quantity, decimal cost)
        {
            // TotalQuantity sums signed quantities, while Quantity and AverageCost change only for
            // positive ones, so returns never move the average.
            TotalQuantity += quantity;
            if (quantity > 0)
            {
                if (Quantity > 0)
                {
                    // Weighted by quantity: 4 at 2.50 and then 6 at 3.00 give (18 + 10) / 10 =
                    // 2.80.
                    AverageCost = (cost * (decimal)quantity + AverageCost * (decimal)Quantity) / (decimal)(quantity + Quantity);
                }
                else
                {
                    AverageCost = cost;
                }
                Quantity += quantity;
            }
        }

        /// <summary>
        /// Called once per order line, with the store's cost method deciding how a new positive
        /// quantity changes AverageCost.
        /// </summary>
        public void UpdateCost(CostUpdateMethodEnum method, double quantity, decimal cost)
        {
            TotalQuantity += quantity;
            if (quantity > 0)
            {
                // With Reset, the latest positive line's cost wins: 4 at 2.50 and then 6 at 3.00
                // leave 3.00, where the other methods give 2.80.
                if (method == CostUpdateMethodEnum.Reset)
                {
                    AverageCost = cost;
                }
                else if (Quantity > 0)
                {
                    AverageCost = (cost * (decimal)quantity + AverageCost * (decimal)Quantity) / (decimal)(quantity + Quantity);
                }
                else
                {
                    AverageCost = cost;
                }
                Quantity += quantity;
            }
        }
    }
}
