/*
 * Base wrapper for one invoice line, used directly by ItemsEntry and extended by the item and
 * charge line types. It maps the InvoiceEntry columns to typed properties, mostly internal setters
 * paired with public getters. It also holds the two calculations every line shares: the discounted
 * unit amount and the extended cost, which RecalculateAmounts feeds to the invoice's tax
 * calculator. The taxChanged flag carries a change the calculator reported from RecalculateAmounts
 * to ClearTaxChanged, which turns it into one invoice amount notification.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using System;
    using System.Data;

    partial class boInvoice
    {
        public partial class borInvoiceEntry : borBase, IInvoiceItemEntry
        {
            #region Constructor

            boInvoice.borInvoice _parent;
            /// <summary>
            /// Set when the calculator reports a change for this line; ClearTaxChanged clears it
            /// and raises a notification.
            /// </summary>
            internal bool taxChanged;
            internal borInvoiceEntry(DataRow dr, boInvoice.borInvoice parent)
                : base(dr)
            {
                _parent = parent;
            }
            #endregion

            public boInvoice.borInvoice Parent
            {
                get { return _parent; }
            }

            internal DataTable dt
            {
                get { return _parent.Business.Storage.Tables["InvoiceEntry"]; }
            }

            public Int32 ID
            {
                get { return (Int32)this.Row["ID"]; }
            }

            public DateTime LastUpdated
            {
                get { return (DateTime)this.Row["LastUpdated"]; }
            }

            public Int32 StoreID
            {
                get { return (Int32)this.Row["StoreID"]; }
                set { this.Row["StoreID"] = value; }
            }

            internal int storeID
            {
                set { this.Row["StoreID"] = value; }
            }

            internal Int32 invID
            {
                get { return (Int32)this.Row["InvoiceID"]; }
                set { this.Row["InvoiceID"] = value; }
            }

            internal OrderLineType lineType
            {
                get { return (OrderLineType)(int)this.Row["LineType"]; }
                set { this.Row["LineType"] = (int)value; }
            }

            public OrderLineType LineType
            {
                get { return this.lineType; }
            }

            /// <summary>
            /// Settable directly; Init assigns it and MaxLineNumber reads the maximum.
            /// </summary>
            public Int32 LineNumber
            {
                get { return (Int32)this.Row["LineNumber"]; }
                set { this.Row["LineNumber"] = value; }
            }

            internal OrderEntryType entryType
            {
                get { return (OrderEntryType)(int)this.Row["EntryType"]; }
                set { this.Row["EntryType"] = (int)value; }
            }

            public OrderEntryType EntryType
            {
                get { return this.entryType; }
            }

            /// <summary>
            /// 0 means no code; IsValueEntry, IsItemEntry and CheckModify test it.
            /// </summary>
            internal Int32 entryID
            {
                get { return (Int32)this.Row["EntryID"]; }
                set { this.Row["EntryID"] = value; }
            }

            /// <summary>
            /// Null is stored as DBNull, and DBNull reads as an empty string.
            /// </summary>
            internal string entryCode
            {
                get { return (this.Row.IsNull("EntryCode")) ? string.Empty : (string)this.Row["EntryCode"]; }
                set { this.Row["EntryCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string EntryCode
            {
                get { return this.entryCode; }
            }

            /// <summary>
            /// The column is Int16, so the value is cast through short in both directions.
            /// </summary>
            internal ItemType itemType
            {
                get { return (ItemType)(short)this.Row["ItemType"]; }
                set { this.Row["ItemType"] = (short)(int)value; }
            }

            /// <summary>
            /// Reports Standard for any line that is not an Item entry, whatever the column holds.
            /// </summary>
            public ItemType ItemType
            {
                get { return (EntryType == OrderEntryType.Item) ? itemType : ItemType.Standard; }
            }

            internal Int32 itemTaxID
            {
                get { return (Int32)this.Row["ItemTaxID"]; }
                set { this.Row["ItemTaxID"] = value; }
            }

            /// <summary>
            /// Null when the line has no tax (ID 0), as ApplyTaxCode writes it.
            /// </summary>
            internal string itemTaxCode
            {
                get { return (this.Row.IsNull("ItemTaxCode")) ? string.Empty : (string)this.Row["ItemTaxCode"]; }
                set { this.Row["ItemTaxCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string OrderNumber
            {
                get { return (string)this.Row["OrderNumber"]; }
                set { this.Row["OrderNumber"] = value; }
            }

            public string Description
            {
                get { return (string)this.Row["Description"]; }
                set { this.Row["Description"] = value; }
            }

            internal Int32 uomID
            {
                get { return (Int32)this.Row["UOMID"]; }
                set { this.Row["UOMID"] = value; }
            }

            internal string uomCode
            {
                get { return (this.Row.IsNull("UOMCode")) ? string.Empty : (string)this.Row["UOMCode"]; }
                set { this.Row["UOMCode"] = (value == null) ? Convert.DBNull : value; }
            }

            internal Double quantity
            {
                get { return (Double)this.Row["Quantity"]; }
                set { this.Row["Quantity"] = value; }
            }

            public Double Quantity
            {
                get { return quantity; }
            }

            internal Double qtyReceived
            {
                get { return (Double)this.Row["QtyReceived"]; }
                set { this.Row["QtyReceived"] = value; }
            }

            internal Double qtyRecNotInv
            {
                get { return (Double)this.Row["QtyRecNotInv"]; }
                set { this.Row["QtyRecNotInv"] = value; }
            }

            /// <summary>
            /// Units per line unit, 1 by default; PreparePost divides by it.
            /// </summary>
            internal Double qtyPerUOM
            {
                get { return (Double)this.Row["QtyPerUOM"]; }
                set { this.Row["QtyPerUOM"] = value; }
            }

            internal Decimal unitCost
            {
                get { return (Decimal)this.Row["UnitCost"]; }
                set { this.Row["UnitCost"] = value; }
            }

            public Decimal UnitCost
            {
                get { return this.unitCost; }
            }

            internal Double lineDiscRate
            {
                get { return (Double)this.Row["LineDiscRate"]; }
                set { this.Row["LineDiscRate"] = value; }
            }

            /// <summary>
            /// Charge share per base unit, written by PreparePost.
            /// </summary>
            internal Decimal unitCharge
            {
                get { return (Decimal)this.Row["UnitCharge"]; }
                set { this.Row["UnitCharge"] = value; }
            }

            /// <summary>
            /// Unit cost per base unit including the charge share, written by PreparePost.
            /// </summary>
            internal Decimal unitRMSCost
            {
                get { return (Decimal)this.Row["UnitCostRMS"]; }
                set { this.Row["UnitCostRMS"] = value; }
            }

            internal Decimal unitInvCost
            {
                get { return (Decimal)this.Row["UnitCostInv"]; }
                set { this.Row["UnitCostInv"] = value; }
            }

            public Decimal UnitCostRMSRec
            {
                get { return (Decimal)this.Row["UnitCostRMSRec"]; }
            }

            internal Decimal extendCost
            {
                get { return (Decimal)this.Row["ExtendedCost"]; }
                set { this.Row["ExtendedCost"] = value; }
            }

            internal PurchaseOrderType orderType
            {
                get { return (PurchaseOrderType)(int)this.Row["OrderType"]; }
                set { this.Row["OrderType"] = (int)value; }
            }

            public PurchaseOrderType OrderType
            {
                get { return this.orderType; }
            }

            internal Int32 poID
            {
                get { return (Int32)this.Row["OrderID"]; }
                set { this.Row["OrderID"] = value; }
            }

            public Int32 OrderID
            {
                get { return this.poID; }
            }

            internal Int32 poEntryID
            {
                get { return (Int32)this.Row["OrderEntryID"]; }
                set { this.Row["OrderEntryID"] = value; }
            }

            public Int32 OrderEntryID
            {
                get { return this.poEntryID; }
            }

            internal Int32 receiptID
            {
                get { return (Int32)this.Row["ReceiptID"]; }
                set { this.Row["ReceiptID"] = value; }
            }

            public Int32 ReceiptID
            {
                get { return this.receiptID; }
            }

            internal Int32 receiptEntryID
            {
                get { return (Int32)this.Row["ReceiptEntryID"]; }
                set { this.Row["ReceiptEntryID"] = value; }
            }

            public Int32 ReceiptEntryID
            {
                get { return this.receiptEntryID; }
            }

            internal string receiptNumber
            {
                get { return (this.Row.IsNull("ReceiptNumberCode")) ? string.Empty : (string)this.Row["ReceiptNumberCode"]; }
                set { this.Row["ReceiptNumberCode"] = (value == null) ? Convert.DBNull : value; }
            }

            internal Int32 invEntryID
            {
                get { return (Int32)this.Row["InvoiceEntryID"]; }
                set { this.Row["InvoiceEntryID"] = value; }
            }

            public Int32 InvoiceEntryID
            {
                get { return this.invEntryID; }
            }

            public string Comment
            {
                get { return (string)this.Row["Comment"]; }
                set { this.Row["Comment"] = value; }
            }

            public Boolean BIDPrice
            {
                get { return (bool)this.Row["BIDPrice"]; }
            }

            /// <summary>
            /// Write-only setter for the BIDPrice column.
            /// </summary>
            internal bool bidPirce
            {
                set { this.Row["BIDPrice"] = value; }
            }

            public string ExtendedDescription
            {
                get { return (this.Row.IsNull("ExtendedDescription")) ? null : (string)this.Row["ExtendedDescription"]; }
            }

            public string SubDescription1
            {
                get { return (this.Row.IsNull("SubDescription1")) ? null : (string)this.Row["SubDescription1"]; }
            }

            public string SubDescription2 
            {
                get { return (this.Row.IsNull("SubDescription2")) ? null : (string)this.Row["SubDescription2"]; }
            }

            public string SubDescription3 
            {
                get { return (this.Row.IsNull("SubDescription3")) ? null : (string)this.Row["SubDescription3"]; }
            }



            //---

            internal bool IsChrgTaxable
            {
                // True for an invoice line with no order, or for a credit line tied to a PO; false
                // otherwise.
                get
                {
                    return (Parent.DocType == InvoiceType.Invoice && orderType == PurchaseOrderType.None) ||
                        (Parent.DocType == InvoiceType.Credit && orderType == PurchaseOrderType.PO);
                }
            }

            /// <summary>
            /// Unit cost less the line discount percent, rounded to cost digits. Example: a cost of
            /// 10 at rate 15 gives 10 - 1.5 = 8.5, and rate 0 returns the cost rounded.
            /// </summary>
            public Decimal UnitAmount
            {
                get
                {
                    Decimal _unitCost = this.UnitCost;
                    decimal discountRate = System.Convert.ToDecimal(this.lineDiscRate);
                    if (discountRate != decimal.Zero)
                    {
                        _unitCost -= ((_unitCost * discountRate) / 100M);
                    }
                    return Math.Round(_unitCost, CurrencyDecimals.CostDigits);
                }
            }

            /// <summary>
            /// Applies only to entry types from Item onward in enum order; lines below that are
            /// left as they are.
            /// </summary>
            internal void RecalculateAmounts(bool withTax)
            {
                if (this.EntryType >= OrderEntryType.Item)
                {
                    double extnLineQuantity = Quantity;
                    decimal unitAmount = UnitAmount;

                    // The extended cost is the unit amount times the quantity, rounded to display
                    // digits: 8.5 times 3 gives 25.5.
                    this.extendCost = Math.Round(unitAmount * (decimal)extnLineQuantity, CurrencyDecimals.DisplayDigits);

                    // Detached and posted lines stop here and leave the calculator alone, so a new
                    // line enters it only when Save adds its row and calls this again.
                    if ((this.Row.RowState == DataRowState.Detached) || Parent.Status == InvoiceStatus.Posted)
                        return;

                    int taxID = this.itemTaxID;

                    // Only Item entries on item lines are flagged; service items on charge lines
                    // and Value entries are not.
                    bool isItemChrg = EntryType == OrderEntryType.Item && this.lineType == OrderLineType.Item;

                    decimal unitCost = UnitCost;
                    double lineDiscRate = this.lineDiscRate;

                    // With withTax the calculator reports whether totals changed, and a change
                    // sets taxChanged. Without it, as during a rebuild, the line is set with no
                    // report.
                    if (withTax)
                    {
                        if (Parent.TaxCalc.UpdateLineWithDiscountAndReport(this.ID, taxID, extnLineQuantity, extnLineQuantity, unitCost, unitAmount, lineDiscRate, isItemChrg))
                            taxChanged = true;
                        return;
                    }
                    Parent.TaxCalc.SetLineWithDiscount(this.ID, taxID, extnLineQuantity, extnLineQuantity, unitCost, unitAmount, lineDiscRate, isItemChrg);
                }
            }

            /// <summary>
            /// Turns a pending change into one invoice amount notification and does nothing when
            /// there is none.
            /// </summary>
            internal void ClearTaxChanged()
            {
                if (!taxChanged)
                    return;
                taxChanged = false;
                Parent.NotifyChanged(Text.RECORD_AMT);
            }

            /// <summary>
            /// empty true asks for a default tax, which a tax-exempt supplier drops to 0, while
            /// false keeps the ID as chosen. Example: default tax 3 for an exempt supplier stores 0
            /// and a null code.
            /// </summary>
            internal void ApplyTaxCode(Int32 ID, bool empty)
            {
                int taxID = ID;
                if (taxID != 0 && empty && this.Parent.supplierTaxExempt)
                    taxID = 0;
                this.itemTaxID = taxID;
                // The code comes from the shared tax list, looked up by ID.
                this.itemTaxCode = taxID == 0 ? null : Parent.Business.BRule.Shared.ItemTax[taxID].Code;
            }
        }
    }

}
