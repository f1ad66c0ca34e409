/*
 * Handles the lines of a purchase order that live in DataTable rows: item lines get supplier cost,
 * discount and tax defaults and work out their receive and invoice quantities when posted, and
 * charge lines are created, loaded, copied, saved and deleted through a collection that tracks one
 * current entry. Each charge edit checks its input, updates the row inside a BeginEdit/EndEdit
 * pair, recalculates amounts and then reports the changed columns. Charge collection calls must
 * follow the order Init, Load or Copy first, then Save or Delete, because those two act only on
 * the entry that is current at the time.
 */
using System;
using System.Linq;
using System.Data;
using MELDADEX.POP.BO;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
    public partial class boOrder : boBase
    {

        #region borOrderItemEntry
        public partial class borOrderItemEntry : borOrderEntry
        {
            #region ApplyItemDefaults
            

            /// <summary>
            /// Fills in defaults for an item line, with caller choosing what is refreshed: 0
            /// refreshes tax and price, 1 refreshes price only, 2 refreshes tax only. A BID-priced
            /// line never has its price fetched. For example, caller 1 on a BID-priced line
            /// refreshes neither, yet amounts are still recalculated.
            /// </summary>
            internal void ApplyItemDefaults(int caller)
            {
                if (!IsItemEntry) return;

                // The supplier lookup is initialized with the freshly loaded item, so the cost and
                // discount found below are based on the current supplier, currency, rate and order
                // date.
                recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(EntryID, true, false);
                ItemSupplier.Initialize(EntryID, Parent.SupplierID, Parent.CurrencyID, 
                    Parent.ExchangeRate, Parent.OrderDate, item);

                Row.BeginEdit();

                bool UpdateTax = (caller == 0 || caller == 2);
                if (UpdateTax)
                {
                    // A tax ID of 0 on the item record means it has no tax of its own, so the
                    // line's current tax ID is kept.
                    int TaxID = (item.TaxID == 0 ? ItemTaxID : item.TaxID);
                    ApplyItemTax(TaxID, true);

                    // The supplier's reorder number becomes the order number, and it is cleared
                    // when this supplier has no matching supplier item.
                    if (ItemSupplier.SupplierItem != null)
                        OrderNumber = ItemSupplier.SupplierItem.ReorderNumber;
                    else
                        OrderNumber = string.Empty;
                }

                bool RetrievePrice = ((caller == 0 || caller == 1) && !BIDPrice);

                if (RetrievePrice)
                {
                    UnitCostInternal = ItemSupplier.FindCost(UOMID, Quantity, QtyPerUOM, Parent.BO.ViewInLocalCurrency);
                    LineDiscRateInternal = ItemSupplier.FindDiscount(UOMID, Quantity, QtyPerUOM);
                }

                // Runs for every caller, so amounts stay in step even when neither tax nor price
                // changed.
                RecalculateAmounts(false);

                Row.EndEdit();
            }

            #endregion

            /// <summary>
            /// Refreshes cost and discount from the cached item without reloading it. It makes no
            /// edit bracket and no recalculation, so the caller must recalculate amounts itself.
            /// </summary>
            internal void RefreshItemCost()
            {
                if (!(IsItemEntry && !BIDPrice))
                    return;

                ItemSupplier.Initialize(EntryID, Parent.SupplierID, Parent.CurrencyID, Parent.ExchangeRate, Parent.OrderDate, cachedItem);
                UnitCostInternal = ItemSupplier.FindCost(UOMID, Quantity, QtyPerUOM, Parent.BO.ViewInLocalCurrency);
                LineDiscRateInternal = ItemSupplier.FindDiscount(UOMID, Quantity, QtyPerUOM);
            }

            #region Order Processors
            /// <summary>
            /// Prepares an item line for posting. The outstanding quantity is first recorded as a
            /// received entry, and then the quantities to receive and invoice are set. For example,
            /// with Quantity 10 and QtyReceived 4, the outstanding quantity is 6.
            /// </summary>
            internal void Post2(boOrderPostMode mode)
            {
                UpdateReceivedEntry(Quantity - QtyReceived);
                Row.BeginEdit();

                // A line counts as a delivery only when the mode is not invoice-only and some
                // quantity is still unreceived.
                bool IsDelivery = (mode != boOrderPostMode.Invoice && Quantity > QtyReceived);

                if (IsDelivery)
                {
                    LTQtyRecvNow = (Quantity - QtyReceived);

                    // Serial-number handling: with no serial tracking everything outstanding is
                    // received. With tracking on and the serial-number button not clicked, nothing
                    // is received. Once the button is clicked, everything outstanding is received.
                    // Any other combination leaves the quantity to receive as it was.
                    if (SerialNumberEntry == null || SerialNumberEntry == 0)
                        iQtyToReceive = Quantity - QtyReceived;
                    else if (SerialNumberEntry == 1 && SNCellButtonClicked == 0)
                        iQtyToReceive = 0;
                    else if (SNCellButtonClicked == 1)
                        iQtyToReceive = Quantity - QtyReceived;
                }

                // Invoice quantity is everything received so far, including this receipt, minus
                // what has already been invoiced. For example, 6 to receive + 4 received − 3
                // invoiced = 7.
                if (mode != boOrderPostMode.Delivery)
                    QtyToInvoiceInternal = (QtyToReceive + QtyReceived) - QtyInvoiced;

                RecalculateAmounts(false);
                Row.EndEdit();
            }

            protected override void OnQuantityReceivedUpdated()
            {
                UpdateReceivedEntry(QtyToReceive);
            }

            /// <summary>
            /// Adds or updates the received entry for this line, matched by line ID, so each line
            /// has at most one entry. The discount is the unit cost times the rate as a percentage,
            /// for example 20.00 at 5 gives 1.00.
            /// </summary>
            private void UpdateReceivedEntry(double qty)
            {
                ReceivedEntry entry = Parent.ReceivedEntries.FirstOrDefault(o => o.ID == ID);

                if (entry == null)
                {
                    entry = new ReceivedEntry()
                    {
                        ID = ID,
                        QtyReceived = qty,
                        QtyRTD = QtyReceived,
                        UnitCost = UnitCost,
                        LineDiscRate = LineDiscRate,
                        LineDiscount = (UnitCost * (decimal)LineDiscRate / 100)
                    };

                    Parent.ReceivedEntries.Add(entry);
                }
                else
                {
                    entry.QtyReceived = qty;
                    entry.QtyRTD = QtyReceived;
                    entry.UnitCost = UnitCost;
                    entry.LineDiscRate = LineDiscRate;
                    entry.LineDiscount = (UnitCost * (decimal)LineDiscRate / 100);
                }
            }

            /// <summary>
            /// Sets the raw quantity to receive inside an edit bracket. Unlike the
            /// quantity-received hook, it does not update the received entry or recalculate
            /// amounts.
            /// </summary>
            internal void SetQtyToReceive2(double qty, bool receiveConfirm)
            {
                Row.BeginEdit();
                iQtyToReceive = qty;
                Row.EndEdit();
            }
            #endregion

            #region Field

            public string TableName { get { return "ItemEntry"; } }

            /// <summary>
            /// Raises a change notice for the given columns of the item-entry table, then signals
            /// that the extended amount changed.
            /// </summary>
            private void UpdateTableFields(params string[] args)
            {
                Parent.BO.RaiseColumnChanges(TableName, args);
                NotifyExtAmountChanged();
            }

            #endregion

        }
        #endregion

        #region bocOrderCharges
        /// <summary>
        /// Gives access to an order's charge lines, which are the OrderEntry rows linked to the
        /// order row through the ChargeEntry relation. One entry at a time is held as current, and
        /// the edit methods act on it.
        /// </summary>
        public class bocOrderCharges : bocBase
        {
            private borOrder parentOrder;
            /// <summary>
            /// Set by Init, Load and Copy and cleared by Delete. Save and Delete act on this entry
            /// only.
            /// </summary>
            private borOrderChargeEntry currentEntry;

            internal bocOrderCharges(borOrder parent)
            {
                this.parentOrder = parent;
            }

            /// <summary>
            /// Charge lines share the general OrderEntry table, so new rows are created there and
            /// looked up there by key.
            /// </summary>
            private DataTable dt { get { return parentOrder.BO.Storage.Tables["OrderEntry"]; } }

            internal override DataRow[] Rows
            {
                get { return parentOrder.Row.GetChildRows("ChargeEntry"); }
            }

            internal override borBase CreateRecord(DataRow dr)
            {
                return new borOrderChargeEntry(dr, parentOrder);
            }

            public borOrderChargeEntry Current { get { return currentEntry; } }

            /// <summary>
            /// Makes the charge line of this order with the given line number current; false when there is none.
            /// </summary>
            internal bool FindByLineNumber(int lineNumber)
            {
                // Returns the result of loading the first row with a matching line number. Later
                // duplicates are never reached.
                foreach (DataRow row in Rows)
                    if ((int)row["LineNumber"] == lineNumber)
                        return Load((int)row["ID"]);
                return false;
            }

            /// <summary>
            /// Unlike Init alone, this attaches the new row to the table at once, so a later Save
            /// sees it as already stored and returns true without further checks.
            /// </summary>
            internal bool TryAddEntry(int lineNumber)
            {
                if (!Init(lineNumber))
                    return false;

                dt.Rows.Add(currentEntry.Row);

                return true;
            }

            /// <summary>
            /// Builds a detached row for a store-level value charge on this order. Because entry is
            /// always non-null, the result is always true.
            /// </summary>
            public bool Init(int lineNumber)
            {
                borOrderChargeEntry entry = new borOrderChargeEntry(dt.NewRow(), parentOrder);
                entry.OrderIDInternal = this.parentOrder.ID;
                entry.StoreIDInternal = this.parentOrder.StoreID;
                entry.LineTypeInternal = OrderLineType.Store;
                entry.EntryTypeInternal = OrderEntryType.Value;
                entry.LineNumber = lineNumber;

                this.currentEntry = entry;
                return (this.currentEntry != null);
            }

            public bool Load(int ID)
            {
                // Reloading the entry that is already current is skipped, so the wrapper and any
                // unsaved state on it are kept.
                if (currentEntry != null && currentEntry.ID == ID)
                    return true;

                // Rows.Find searches by the table's primary key, so the table must have one.
                DataRow dr = dt.Rows.Find(ID);

                if (dr == null)
                    return false;

                borOrderChargeEntry entry = new borOrderChargeEntry(dr, parentOrder);

                // Rejects rows of another order or of a different line type, and leaves the
                // current entry unchanged.
                if (entry.OrderID != parentOrder.ID || entry.LineType != OrderLineType.Store)
                    return false;

                currentEntry = entry;

                return (currentEntry != null);
            }

            /// <summary>
            /// Makes a detached copy of a stored charge row the current entry. When replace is
            /// false the first column is cleared so the copy is treated as new, and when it is true
            /// the original must first pass the delete check.
            /// </summary>
            public bool Copy(int ID, bool replace)
            {
                DataRow dr = dt.Rows.Find(ID);

                if (dr == null)
                    return false;

                borOrderChargeEntry entry = new borOrderChargeEntry(dr, parentOrder);

                if (entry.OrderID != parentOrder.ID || entry.LineType != OrderLineType.Store)
                    return false;

                if (replace)
                    entry.CheckDelete();

                object[] objs = dr.ItemArray;
                if (!replace) objs[0] = null;  //replace is false, create new

                dr = dt.NewRow();
                dr.ItemArray = objs;
                currentEntry = new borOrderChargeEntry(dr, parentOrder);

                return (currentEntry != null);
            }

            /// <summary>
            /// Saves only an entry whose row is still detached, which means one from Init or Copy.
            /// A row already in the table returns true with no modify check.
            /// </summary>
            public bool Save(bool confirmed)
            {
                if (currentEntry == null)
                    return false;

                if (currentEntry.Row.RowState != DataRowState.Detached)
                    return true;

                currentEntry.CheckModify();

                // If the order currently refuses entry changes, an unconfirmed save is cancelled
                // by throwing, and the row is not added.
                if (!confirmed && !parentOrder.IsOrderEntryOK) throw new CancellException(null);

                dt.Rows.Add(currentEntry.Row);
                // Amounts are recalculated only after the row is in the table, and then the
                // extended-amount change is announced.
                currentEntry.RecalculateAmounts(true);
                currentEntry.NotifyExtAmountChanged();

                return true;
            }

            /// <summary>
            /// A detached current entry was never added, so there is nothing to remove and true is
            /// returned.
            /// </summary>
            public bool Delete(bool confirmed)
            {
                if (currentEntry == null)
                    return false;

                if (currentEntry.Row.RowState == DataRowState.Detached)
                    return true;

                currentEntry.CheckDelete();

                if (!confirmed && !parentOrder.IsOrderEntryOK) throw new CancellException(null);
                int ID = currentEntry.ID;

                // Only rows with a positive ID are recorded for deletion from storage. Rows with
                // other IDs are only removed from the table.
                if (ID > 0)
                    parentOrder.AddToDeletedPOD_OrderEntries(ID);

                currentEntry.Row.Delete();
                currentEntry = null;
                // The line is removed from the tax calculator and the order's ExtAmount is
                // refreshed, so totals no longer count it.
                parentOrder.TaxCalc.RemoveLine(ID);
                parentOrder.RefreshFields(new string[] { "ExtAmount" });

                return true;
            }

        #region private
            /// <summary>
            /// Recalculates each charge line and then marks its row unchanged, which discards any
            /// pending edit state for that row.
            /// </summary>
            internal void AcceptAll()
            {
                foreach (borOrderChargeEntry entry in this)
                {
                    entry.RecalculateAmounts(false);
                    entry.Row.AcceptChanges();
                }
            }

            /// <summary>
            /// Applies one tax ID to every charge line, replacing each line's own tax.
            /// </summary>
            internal void RecalculateAll(int taxId)
            {
                foreach (borOrderChargeEntry entry in this)
                    entry.ApplyTaxID(taxId);
            }

            /// <summary>
            /// Text lines carry no quantities or amounts, so they are skipped during posting.
            /// </summary>
            internal void PostAll(boOrderPostMode mode)
            {
                foreach (borOrderChargeEntry entry in this)
                {
                    if (entry.EntryType == OrderEntryType.Text)
                        continue;

                    entry.ApplyPostMode(mode);
                }
            }

            /// <summary>
            /// Adds up the line amounts the tax calculator holds for each charge line. A line with
            /// no tax entry adds nothing, so an order with no charges sums to 0.
            /// </summary>
            internal decimal SumLineAmounts()
            {
                decimal total = 0;
                foreach (borOrderChargeEntry entry in this)
                {
                    horTaxSourceEntryBase tax = parentOrder.TaxCalc.GetEntry(entry.ID);
                    if (tax != null)
                        total += tax.LineAmount;
                }

                return total;
            }
        #endregion

        }
        #endregion

        #region borOrderChargeEntry
        public partial class borOrderChargeEntry : borOrderEntry
        {
            private const string ChargeEntryTableName = "ChargeEntry";

            internal borOrderChargeEntry(DataRow dr, borOrder parent)
                : base(dr, parent)
            {

            }

            /// <summary>
            /// Only passes the row on to the base class and adds no behaviour of its own.
            /// </summary>
            internal override void ReplaceRow(DataRow dr)
            {
                base.ReplaceRow(dr);
            }

            #region Public

            /// <summary>
            /// Changing the type clears the line's code, quantity, cost and tax before the new type
            /// is stored, so no code from the old type is left behind.
            /// </summary>
            public void SetEntryType(OrderEntryType val)
            {
                CheckQtyInvoicedZero("EntryType");

                ResetLine();
                base.EntryTypeInternal = val;
                SaveTableFields(new string[] { "EntryCode" });
            }

            /// <summary>
            /// An empty code resets the line. Otherwise the code is looked up according to the
            /// entry type, and unknown codes or any type other than item or value are rejected.
            /// </summary>
            public void SetEntryCode(string val)
            {
                CheckQtyInvoicedZero("EntryCode");

                if (val == null || val.Length == 0)
                {
                    ResetLine();
                    return;
                }

                switch (EntryType)
                {
                    case OrderEntryType.Item:
                        recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(val, false, false);

                        if (item == null || item.ID == 0)
                            throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Code", val), "EntryCode");

                        ApplyItem(item);
                        break;
                    case OrderEntryType.Value:
                        recCharge charge = Parent.BO.BRule.DbApp.Record.GetCharge(val, 1, false, null);

                        if (charge == null || charge.ID == 0)
                            throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Charge", "Code", val), "EntryCode");

                        ApplyCharge(charge);
                        break;
                    default:
                        throw new ValidationException(string.Format("{0} can't be changed.", "Code"), "EntryCode");
                }
            }

            /// <summary>
            /// Returns false without throwing when the line is not an item line, and throws when
            /// the item ID is unknown.
            /// </summary>
            public bool SetItemID(int ID)
            {
                if (EntryType != OrderEntryType.Item) return false;

                CheckQtyInvoicedZero("EntryCode");

                recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(ID, false, false);

                if (item == null || item.ID == 0)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "ID", ID), "EntryCode");

                ApplyItem(item);
                SaveTableFields(new string[] { "EntryCode" });

                return true;
            }

            /// <summary>
            /// Returns false without throwing when the line is not a value line. The charge lookup
            /// here passes 0, whereas the code lookup passes 1.
            /// </summary>
            public bool SetChargeID(int ID)
            {
                if (EntryType != OrderEntryType.Value) return false;

                CheckQtyInvoicedZero("EntryCode");

                recCharge charge = Parent.BO.BRule.DbApp.Record.GetCharge(ID, 0, false, null);

                if (charge == null || charge.ID == 0)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Charge", "ID", ID), "EntryCode");

                ApplyCharge(charge);
                SaveTableFields(new string[] { "EntryCode" });

                return true;
            }

            /// <summary>
            /// Only marketing items may be used as charge lines. Applying one sets the quantity to
            /// 1 and uses the item's tax.
            /// </summary>
            private void ApplyItem(recItemPO item)
            {
                if (item.ItemType != ItemType.Marketing)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Type", item.ItemType), "EntryCode");

                Row.BeginEdit();

                this.EntryIDInternal = item.ID;
                this.EntryCodeInternal = item.ItemLookupCode;
                this.Description = item.Description;
                this.QuantityInternal = 1;

                base.ApplyItemTax(item.TaxID, true);
                this.RecalculateAmounts(true);

                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount", "Quantity", "Description", "ItemTaxCode" });
            }

            /// <summary>
            /// Same as applying an item, but it uses the charge's code, name and tax, with no
            /// restriction on type.
            /// </summary>
            private void ApplyCharge(recCharge charge)
            {
                Row.BeginEdit();

                this.EntryIDInternal = charge.ID;
                this.EntryCodeInternal = charge.Code;
                this.Description = charge.Name;
                this.QuantityInternal = 1;

                ApplyItemTax(charge.TaxID, true);
                this.RecalculateAmounts(true);

                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount", "Quantity", "Description", "ItemTaxCode" });
            }

            /// <summary>
            /// Clears the entry ID, code, quantity, unit cost and tax, and then recalculates so the
            /// line amounts fall to their empty values.
            /// </summary>
            private void ResetLine()
            {
                Row.BeginEdit();

                this.EntryIDInternal = 0;
                this.EntryCodeInternal = null;
                this.QuantityInternal = 0;
                this.UnitCostInternal = 0;
                ApplyItemTax(0, false);
                this.RecalculateAmounts(true);

                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount", "Quantity", "UnitCost", "ItemTaxCode" });
            }

            /// <summary>
            /// The quantity must be at least 0 and at least the amount already invoiced. A lower
            /// quantity pulls the quantity to invoice down with it. For example, with 2 invoiced
            /// and 5 to invoice, setting 3 makes the quantity to invoice 3, while setting 1 throws.
            /// </summary>
            public void SetQuantity(double val)
            {
                ValidateNotTextEntry("Quantity");

                if (val < 0)
                    throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "Quantity");

                if (val < QtyInvoiced)
                    throw new ValidationException(string.Format("{0} can't be less than {1}.", "Quantity", "Qty. Invoiced"), "Quantity");

                Row.BeginEdit();

                if (val < QtyToInvoice)
                    this.QtyToInvoiceInternal = val;

                this.QuantityInternal = val;
                RecalculateAmounts(true);

                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount" });
            }

            public void SetUnitCost(decimal val)
            {
                ValidateNotTextEntry("UnitCost");

                Row.BeginEdit();
                base.UnitCostInternal = val;
                this.RecalculateAmounts(true);
                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount" });
            }

            /// <summary>
            /// An empty code sets tax ID 0, which clears the tax. Codes are uppercased before the
            /// lookup.
            /// </summary>
            public void SetItemTaxCode(string val)
            {
                ValidateNotTextEntry("ItemTaxCode");

                int TaxID = 0;
                if (val != null && val.Length > 0)
                {
                    horItemTax tax = Parent.BO.BRule.Shared.ItemTax[val.ToUpper()];

                    if (tax == null || tax.ID == 0)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "Code", val), "ItemTaxCode");

                    TaxID = tax.ID;
                }

                ApplyTaxID2(TaxID);
            }

            /// <summary>
            /// Tax ID 0 is accepted without a lookup and clears the tax. Any other ID must match a
            /// valid tax.
            /// </summary>
            public void SetItemTaxID(int val)
            {
                ValidateNotTextEntry("ItemTaxCode");

                if (val != 0)
                {
                    horItemTax tax = Parent.BO.BRule.Shared.ItemTax[val];
                    if (tax == null || !tax.Valid)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "ID", val), "ItemTaxCode");
                }

                ApplyTaxID2(val);
            }

            /// <summary>
            /// Applies the tax and recalculates inside one edit bracket, then reports the
            /// extended-amount change.
            /// </summary>
            private void ApplyTaxID2(int val)
            {
                Row.BeginEdit();
                base.ApplyItemTax(val, false);
                this.RecalculateAmounts(true);
                Row.EndEdit();

                SaveTableFields(new string[] { "ExtAmount" });
            }

            /// <summary>
            /// Only value (charge) lines are guarded. Their code or type may change only while
            /// nothing has been invoiced, and other entry types always pass.
            /// </summary>
            private void CheckQtyInvoicedZero(string field)
            {
                if (!IsValueEntry) return;
                if (this.QtyInvoiced == 0) return;

                throw new ValidationException(string.Format("{0} has to be 0.", "Qty. Invoiced"), field);
            }
            #endregion

        }
        #endregion
    }
}
