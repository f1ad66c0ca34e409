/*
 * Turns the item lines of a purchase order being received into buffered inventory transfer records
 * and per-item totals for cost, quantity, price and supplier cost, then writes them inside the
 * caller's SQL transaction. CopyOrder must run first: it clears and refills the shared buffers,
 * supplier ID and timestamp that PostBuffer reads. PostBuffer updates item costs under the store's
 * cost method, then quantities, prices and supplier costs, and writes the transfer records last so
 * they carry the final cost. It returns a log entry for each transfer row it adds. GetUnidoseFlag
 * reads one boolean option from stored configuration XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Models;
using MELDADEX.POP.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using System.Xml;
using System.Data;

namespace MELDADEX.POP.BO
{
    internal class ioOrderPostBuffer : ioBase
    {
        /// <summary>
        /// Running totals for one item: the net signed quantity across all lines, and a weighted
        /// average cost built only from incoming quantities, which QtyCost counts.
        /// </summary>
        private class iorItemCost
        {
            public int ID;
            public double Quantity;
            public double QtyCost;
            public decimal Cost;
            public double? NewPrice;
            public double Price;
            public byte[] DBTimeStamp;
            public decimal LandedCost;
            public int TaxID { get; set; }

            /// <summary>
            /// Adds a signed quantity to the net total, and only positive quantities move the
            /// average cost. Example: AddCost(10, 2.00) sets Cost 2.00 and QtyCost 10. AddCost(5,
            /// 3.50) then gives (3.50*5 + 2.00*10)/15 = 2.50 with QtyCost 15. AddCost(-3, x) only
            /// lowers Quantity to 12.
            /// </summary>
            public void AddCost(double quantity, decimal unitcost)
            {
                this.Quantity += quantity;
                if (quantity > 0.0)
                {
                    // The first positive quantity takes the unit cost as is, which also avoids
                    // dividing by zero.
                    if (this.QtyCost > 0.0)
                        this.Cost = (unitcost * (decimal)quantity + this.Cost * (decimal)this.QtyCost) / (decimal)(quantity + this.QtyCost);
                    else
                        this.Cost = unitcost;
                    this.QtyCost += quantity;
                }
            }
        }

        /// <summary>
        /// Transfer records waiting to be written by PostBuffer: one per non-serial line, or one
        /// per serial unit.
        /// </summary>
        private List<recInventoryTransfer> invbuffer = new List<recInventoryTransfer>();
        /// <summary>
        /// Maps each item entry ID to an iorItemCost holding the RMS unit cost totals that feed the
        /// item cost, quantity and price updates.
        /// </summary>
        private Hashtable itemcost = new Hashtable();
        /// <summary>
        /// Maps each item entry ID to an iorItemCost holding supplier unit cost totals. It is
        /// filled only for incoming lines, and only when the supplier cost may be updated.
        /// </summary>
        private Hashtable vendcost = new Hashtable();
        private int supplierID;
        /// <summary>
        /// A shared timestamp stamped on every transfer record and passed to each cost, quantity
        /// and price write in PostBuffer.
        /// </summary>
        private DateTime lastupdated;

        internal ioOrderPostBuffer(BusinessRule br)
          : base(br)
        {
        }

        /// <summary>
        /// Rebuilds all buffers from the order and discards any previous contents. Lines with zero
        /// quantity to receive, non-item entries and service items are skipped. Each item line's
        /// LastQuantityReceived and LastReceivedDate are set on the order entry itself.
        /// </summary>
        public void CopyOrder(boOrder.borOrder order, SqlConnection cn)
        {
            this.supplierID = order.SupplierID;
            this.lastupdated = DateTime.Now;
            this.invbuffer.Clear();
            this.itemcost.Clear();
            this.vendcost.Clear();
            // Supplier cost is updated only when the supplier's currency matches the order
            // currency and the store lets purchase orders update supplier cost and tax rate.
            bool updateSupplierCost = this.BRule.DbRms.Record.GetSupplier(supplierID, 0, cn).CurrencyID == order.CurrencyID && ((SessionRMS)this.BRule.Session).Store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder;
            // A template copied into every transfer record, so they all share the type, order
            // reference, date, store and cashier.
            recInventoryTransfer physInventoryTransfer = new recInventoryTransfer();
            physInventoryTransfer.Type = InventoryTransferType.Receive;
            physInventoryTransfer.ReferenceID = order.RmsID;
            physInventoryTransfer.DateTransferred = this.lastupdated;
            physInventoryTransfer.StoreID = ((SessionRMS)this.BRule.Session).Store.ID;
            physInventoryTransfer.BatchNumber = 0;
            physInventoryTransfer.CashierID = this.BRule.Login.User.ID;
            physInventoryTransfer.ReasonCodeID = 0;

            recInventoryTransfer rec;
            ioOrderPostBuffer.iorItemCost ioRec;
            foreach (boOrder.borOrderItemEntry borOrderItemEntry in order.Items)
            {
                if (borOrderItemEntry.QtyToReceive != 0.0)
                {
                    if (borOrderItemEntry.EntryType == OrderEntryType.Item && borOrderItemEntry.ItemType != ItemType.Service)
                    {
                        borOrderItemEntry.LastQuantityReceived = borOrderItemEntry.QtyToReceive;
                        borOrderItemEntry.LastReceivedDate = new DateTime?(DateTime.Now);
                        int entryID = borOrderItemEntry.EntryID;
                        double qtyPerUOM = borOrderItemEntry.QtyPerUOM;
                        double serialCount = 0.0;
                        decimal iUnitCostRMS = borOrderItemEntry.iUnitCostRMS;
                        double? newPrice = borOrderItemEntry.NewPrice;
                        double price = borOrderItemEntry.Price;
                        byte[] dbTimeStamp = borOrderItemEntry.DBTimeStamp;
                        // Supplier cost per base unit is the line's per-UOM unit cost divided by
                        // units per UOM. For example, 24.00 per case of 12 gives 2.00.
                        decimal supplierUnitCost = Math.Round(borOrderItemEntry.UnitCost / (decimal)qtyPerUOM, Rounding.COST);
                        bool bidprice = borOrderItemEntry.BIDPrice;
                        double quantity;
                        // Standard purchases and backorders give a positive quantity, and every
                        // other document type gives a negative one. Quantity is in base units: 3
                        // cases of 12 give 36, or -36 otherwise.
                        if (order.DocType == PurchaseOrderType.StandardPurchase || order.DocType == PurchaseOrderType.Backorder)
                            quantity = borOrderItemEntry.QtyToReceive * qtyPerUOM;
                        else
                            quantity = -borOrderItemEntry.QtyToReceive * qtyPerUOM;
                        bool isIncoming = quantity > 0.0;
                        // Serial items get one transfer record of quantity 1 per unit, so each
                        // serial number is tracked separately.
                        if (borOrderItemEntry.ItemType == ItemType.Serial)
                        {
                            foreach (boSerialNumber.borSerialNumber borSerialNumber in borOrderItemEntry.Serials)
                            {
                                rec = new recInventoryTransfer(physInventoryTransfer);
                                rec.ItemID = borOrderItemEntry.EntryID;
                                rec.ItemType = borOrderItemEntry.ItemType;
                                rec.ReferenceEntryID = borOrderItemEntry.RmsID;
                                rec.Quantity = 1.0;
                                rec.Cost = iUnitCostRMS;
                                rec.SerialID = borSerialNumber.SerialID;
                                rec.SerialEntryID = borSerialNumber.ID;
                                rec.SerialNumber = borSerialNumber.iSerialNumber1;
                                rec.SerialNumber2 = borSerialNumber.iSerialNumber2;
                                rec.SerialNumber3 = borSerialNumber.iSerialNumber3;
                                if (order.DocType == PurchaseOrderType.InvoiceIn)
                                    rec.SerialStatus = SerialNumberStatus.InvoiceIn;
                                else
                                    rec.SerialStatus = SerialNumberStatus.InInventory;
                                rec.InventoryOfflineID = borSerialNumber.InventoryOfflineID;
                                // When stock comes in and the store requires unique serial
                                // numbers, any non-zero result from the availability check throws
                                // a ValidationException.
                                if (isIncoming && ((SessionRMS)this.BRule.Session).Store.SerialNumberUnique && this.BRule.DbRms.GW.SerialNumberCheckAvailable(rec.ItemID, rec.SerialNumber, rec.SerialNumber2, rec.SerialNumber3, true, cn) != 0)
                                    throw new ValidationException(string.Format("Item {0} - Duplicate serial number {1}, {2}, {3}.", (object)borOrderItemEntry.EntryCode, (object)rec.SerialNumber, (object)rec.SerialNumber2, (object)rec.SerialNumber3));
                                this.invbuffer.Add(rec);
                                ++serialCount;
                            }
                            // If no serials were entered and none are required, placeholder
                            // records without serial numbers are added up to the quantity to
                            // receive. This is counted in order units, not base units.
                            if (serialCount == 0.0 && !((SessionRMS)this.BRule.Session).Store.SerialNumber_RequireSerialNumberWhenReceivingInventory)
                            {
                                while (serialCount < borOrderItemEntry.QtyToReceive)
                                {
                                    rec = new recInventoryTransfer(physInventoryTransfer);
                                    rec.ItemID = borOrderItemEntry.EntryID;
                                    rec.ItemType = borOrderItemEntry.ItemType;
                                    rec.ReferenceEntryID = borOrderItemEntry.RmsID;
                                    rec.ComputedQuantity = borOrderItemEntry.Quantity;
                                    rec.Quantity = 1.0;
                                    rec.Cost = iUnitCostRMS;
                                    rec.SerialNumber = null;
                                    rec.SerialNumber2 = null;
                                    rec.SerialNumber3 = null;
                                    if (order.DocType == PurchaseOrderType.InvoiceIn)
                                        rec.SerialStatus = SerialNumberStatus.InvoiceIn;
                                    else
                                        rec.SerialStatus = SerialNumberStatus.InInventory;
                                    rec.InventoryOfflineID = borOrderItemEntry.InventoryOfflineID;
                                    if (isIncoming && ((SessionRMS)this.BRule.Session).Store.SerialNumberUnique && this.BRule.DbRms.GW.SerialNumberCheckAvailable(rec.ItemID, rec.SerialNumber, rec.SerialNumber2, rec.SerialNumber3, true, cn) != 0)
                                        throw new ValidationException(string.Format("Item {0} - Duplicate serial number {1}, {2}, {3}.", (object)borOrderItemEntry.EntryCode, (object)rec.SerialNumber, (object)rec.SerialNumber2, (object)rec.SerialNumber3));
                                    this.invbuffer.Add(rec);
                                    ++serialCount;
                                }
                            }
                            // The record count must equal the base-unit quantity, so 2 cases of 6
                            // need 12 serials. The order is flagged before the exception so
                            // callers can see why it failed.
                            if (Math.Abs(quantity) != serialCount)
                            {
                                order.serialNumCountNotEqualToQnt = true;
                                throw new ValidationException(string.Format("Item {0} - Number of serial numbers are not equal to quantity transferred.", (object)borOrderItemEntry.EntryCode));
                            }
                        }
                        else
                        {
                            // Non-serial items get a single record carrying the signed base-unit
                            // quantity.
                            rec = new recInventoryTransfer(physInventoryTransfer);
                            rec.ItemID = borOrderItemEntry.EntryID;
                            rec.ItemType = borOrderItemEntry.ItemType;
                            rec.ReferenceEntryID = borOrderItemEntry.RmsID;
                            rec.Quantity = quantity;
                            rec.Cost = iUnitCostRMS;
                            rec.InventoryOfflineID = borOrderItemEntry.InventoryOfflineID;
                            this.invbuffer.Add(rec);
                        }
                        // Lines for the same item are merged, so each item gets one cost and
                        // quantity update. The first line's tax, price, timestamp and landed cost
                        // are kept.
                        ioRec = (ioOrderPostBuffer.iorItemCost)this.itemcost[(object)entryID];
                        if (ioRec == null)
                        {
                            ioRec = new ioOrderPostBuffer.iorItemCost();
                            ioRec.ID = entryID;
                            ioRec.TaxID = borOrderItemEntry.ItemTaxID;
                            ioRec.NewPrice = newPrice;
                            ioRec.Price = price;
                            ioRec.DBTimeStamp = dbTimeStamp;
                            ioRec.LandedCost = borOrderItemEntry.LandedCost;
                            ioRec.AddCost(quantity, iUnitCostRMS);
                            this.itemcost.Add((object)ioRec.ID, (object)ioRec);
                        }
                        else
                            ioRec.AddCost(quantity, iUnitCostRMS);
                        // Only incoming lines with BIDPrice false feed the supplier cost, and they
                        // use the per-base-unit supplier cost rather than the RMS cost.
                        if (isIncoming & updateSupplierCost && !bidprice)
                        {
                            ioRec = (ioOrderPostBuffer.iorItemCost)this.vendcost[(object)entryID];
                            if (ioRec == null)
                            {
                                ioRec = new ioOrderPostBuffer.iorItemCost();
                                ioRec.ID = entryID;
                                ioRec.TaxID = borOrderItemEntry.iItemTaxID;
                                ioRec.LandedCost = borOrderItemEntry.LandedCost;
                                ioRec.AddCost(quantity, supplierUnitCost);
                                this.vendcost.Add((object)ioRec.ID, (object)ioRec);
                            }
                            else
                                ioRec.AddCost(quantity, supplierUnitCost);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the EnableUnidose option from the XML stored in dbo.RRUD_Configuration.Options.
        /// An empty value, a missing element, unparseable XML or text that is not a boolean all
        /// yield false through the catch.
        /// </summary>
        public bool GetUnidoseFlag(SqlTransaction cn)
        {
            try
            {
                string xmlCfgDat = Convert.ToString(SqlHelper.ExecuteScalar(cn, CommandType.Text, "select Options from dbo.RRUD_Configuration"));
                if (xmlCfgDat.Trim().Length == 0)
                    return false;
                XmlTextReader xmlTextReader = new XmlTextReader((TextReader)new System.IO.StringReader(xmlCfgDat));
                // Neither the reader nor the document has a resolver, so external resources
                // referenced by the stored XML are not resolved.
                xmlTextReader.XmlResolver = null;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load((XmlReader)xmlTextReader);
                return Convert.ToBoolean(xmlDocument.GetElementsByTagName("EnableUnidose")[0].InnerText);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes everything buffered by the last CopyOrder inside the caller's transaction and
        /// returns log entries for the transfer rows added. Item costs, quantities and prices are
        /// written first, then supplier costs, then transfers, because the first step rewrites the
        /// buffered transfers' Cost.
        /// </summary>
        public IEnumerable<IInventoryTransferLog> PostBuffer(int ReceiptID, SqlTransaction tr, boOrder.borOrder order, OrderSourceType DocSource)
        {
            var receiptItems = new List<IInventoryTransferLog>();
            //update corresponding receipt items (if any) with the new cost
            Action<int, decimal> updateReceiptItemCost = (itemID, costToUpdate) => 
            {
                // Only the first buffered record for the item is updated, and items with no
                // buffered record are ignored.
                var receiptItem = invbuffer.FirstOrDefault(x => x.ItemID == itemID);
                if (receiptItem != null)
                    receiptItem.Cost = costToUpdate;
            };

            foreach (iorItemCost iorItemCost in this.itemcost.Values)
            {
                // Cost is recomputed only when some quantity came in, so returns alone leave the
                // stored cost untouched.
                if (iorItemCost.QtyCost > 0.0)
                {
                    //let's round it and save it back to the cache, just incase the cache is used further on
                    decimal costToWrite = Math.Round(iorItemCost.Cost, Rounding.COST);

                    // With landed cost on, the first line's landed cost replaces the averaged
                    // receipt cost.
                    if (((SessionRMS)this.BRule.Session).Store.UseLandedCost)
                    {
                        costToWrite = iorItemCost.LandedCost;
                    }
                    iorItemCost.Cost = costToWrite;

                    // Cost update methods other than these two write no item cost.
                    switch (((SessionRMS)this.BRule.Session).Store.CostUpdateMethod)
                    {
                        case CostUpdateMethodEnum.AlwaysReplaced:
                            // Both cost arguments get the new receipt cost, overwriting whatever
                            // was stored.
                            this.BRule.DbApp.DO.RmsInventory.SetItemCost(iorItemCost.ID, costToWrite, costToWrite, this.lastupdated, tr);
                            break;
                        case CostUpdateMethodEnum.AveragedAutomatically:
                            // Averaging needs the current stock and cost. If no matching row comes
                            // back for this item, no cost is written and the receipt cost stays as
                            // set above.
                            recInventoryCost inventoryCost = this.BRule.DbApp.DO.RmsInventory.GetItemCost(iorItemCost.ID, tr);
                            if (inventoryCost != null && ((recBase)inventoryCost).ID == iorItemCost.ID)
                            {
                                // The average is weighted by stock on hand: 20 units at 5.00 plus
                                // 10 received at 8.00 gives (100 + 80) / 30 = 6.00. Zero or
                                // negative stock takes the receipt cost instead.
                                if (inventoryCost.Quantity > 0.0)
                                    iorItemCost.Cost = Math.Round((inventoryCost.Cost * (decimal)inventoryCost.Quantity + costToWrite * (decimal)iorItemCost.QtyCost) / (decimal)(inventoryCost.Quantity + iorItemCost.QtyCost), Rounding.COST);
                                else
                                    iorItemCost.Cost = costToWrite;
                                // Under full invoicing the averaged cost is stored. Otherwise the
                                // existing cost is kept and only the receipt cost is passed as the
                                // second value.
                                if (this.BRule.Session.Config.FullInvoicing)
                                    this.BRule.DbApp.DO.RmsInventory.SetItemAvgCost(((recBase)inventoryCost).ID, iorItemCost.Cost, costToWrite, this.lastupdated, tr);
                                else
                                    this.BRule.DbApp.DO.RmsInventory.SetItemCost(((recBase)inventoryCost).ID, inventoryCost.Cost, costToWrite, this.lastupdated, tr);
                            }
                            break;
                    }
                }
                // Stock quantity is adjusted by the net signed quantity, except for orders from
                // the application server.
                if (DocSource != OrderSourceType.ApplicationServer)
                    this.BRule.DbApp.DO.RmsInventory.SetItemQty(iorItemCost.ID, iorItemCost.Quantity, this.lastupdated, tr);
                // Price changes are written only for items whose line carried a new price, and the
                // line's timestamp is passed along with them.
                if (iorItemCost.NewPrice.HasValue)
                    this.BRule.DbApp.DO.RmsInventory.SetItemPrice(iorItemCost.ID, iorItemCost.NewPrice, iorItemCost.Price, this.lastupdated, iorItemCost.DBTimeStamp, tr);

                // Incoming invoices keep the RMS unit cost on their transfer records.
                if (order.DocType != PurchaseOrderType.InvoiceIn)
                {
                    //possibly, new cost information was generated from the code above. Anyway - the value returned from updating the cost is our most up-to-date (and rounded) value, so update the receipt item's cost
                    updateReceiptItemCost(iorItemCost.ID, iorItemCost.Cost);
                }
            }
            foreach (iorItemCost iorItemCost in this.vendcost.Values)
            {
                // Supplier cost is rounded to price precision, not cost precision.
                bool supplierCostSet = this.BRule.DbApp.DO.RmsInventory.SetSupplierCost(iorItemCost.ID, this.supplierID, Math.Round(iorItemCost.Cost, Rounding.PRICE), tr);
                // The purchase tax group is set only when there is a supplier, its cost write
                // succeeded and the line had a tax ID.
                if (this.supplierID > 0 & supplierCostSet && iorItemCost.TaxID > 0)
                    this.BRule.DbApp.DO.RmsInventory.SetPurchaseTaxGroupID(tr, iorItemCost.ID, iorItemCost.TaxID);
            }
            foreach (recInventoryTransfer rec in this.invbuffer)
            {
                // This is checked before the serial fields are blanked below, so it still picks
                // out placeholders created without serials.
                bool serialNumberEmpty = rec.SerialNumber == null && rec.SerialNumber2 == null && rec.SerialNumber3 == null;
                // Every record goes through UpdateSerialStatus, except serial items on an incoming
                // invoice that is not from the application server. A new transfer row is added and
                // logged only when that call returns 0.
                if (rec.ItemType != ItemType.Serial || order.DocType != PurchaseOrderType.InvoiceIn || DocSource == OrderSourceType.ApplicationServer)
                {
                    if (this.BRule.DbApp.DO.RmsInventory.UpdateSerialStatus(rec, tr) == 0)
                    {
                        this.BRule.DbApp.DO.RmsInventory.AddAddInvTransfer(rec, tr);
                        receiptItems.Add(GetInventoryTransferLogEntry(rec));
                    }
                }
                if (rec.ItemType == ItemType.Serial)
                {
                    // Placeholders get empty strings instead of nulls before the serial writes
                    // below.
                    if (serialNumberEmpty)
                        rec.SerialNumber = rec.SerialNumber2 = rec.SerialNumber3 = "";
                    // Serial items on an incoming invoice not from the application server get one
                    // transfer row with quantity -1 instead.
                    if (order.DocType == PurchaseOrderType.InvoiceIn && DocSource != OrderSourceType.ApplicationServer)
                    {
                        rec.Quantity = -1.0;
                        this.BRule.DbApp.DO.RmsInventory.AddAddInvTransfer(rec, tr);
                        receiptItems.Add(GetInventoryTransferLogEntry(rec));
                    }
                    // Records with no order line reference skip linking the serial to the order.
                    if (rec.ReferenceEntryID != 0)
                        this.BRule.DbApp.DO.RmsOrder.AddSerial(rec, tr);
                    // Each serial is also copied onto the given receipt.
                    this.BRule.DbApp.DO.Receipt.CopyOrderSerial(rec.SerialEntryID, ReceiptID, rec.SerialID, tr);
                    // Writes the record's SerialID back into the matching SerialEntry row of the
                    // order's in-memory data. A missing row is skipped.
                    DataRow[] dataRowArray = order.BO.Storage.Tables["SerialEntry"].Select(string.Format("ID={0}", (object)rec.SerialEntryID));
                    if (dataRowArray.Length != 0)
                        dataRowArray[0]["SerialID"] = (object)rec.SerialID;
                }
            }
            return receiptItems;
        }

        /// <summary>
        /// Maps a transfer record to the log shape that PostBuffer returns. SerialID becomes
        /// DetailID, the type is stored as a short, and StoreID comes from the application
        /// configuration rather than the record.
        /// </summary>
        private IInventoryTransferLog GetInventoryTransferLogEntry(recInventoryTransfer rec)
        {
            var receiptItem = new MELDADEX.APP.Core.Shared.Models.InventoryTransferLog
            {
                ID = ((recBase)rec).ID,
                CashierID = rec.CashierID,
                ComputedQuantity = rec.ComputedQuantity,
                Cost = rec.Cost,
                DateTransferred = rec.DateTransferred,
                DetailID = rec.SerialID,
                ItemID = rec.ItemID,
                Type = Convert.ToInt16(rec.Type),
                Quantity = rec.Quantity,
                ReasonCodeID = rec.ReasonCodeID,
                ReferenceEntryID = rec.ReferenceEntryID,
                ReferenceID = rec.ReferenceID,
                StoreID = ApplicationSession.Configuration.StoreID
            };
            return receiptItem;
        }
    }
}
