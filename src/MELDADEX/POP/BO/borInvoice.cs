/*
 * Wraps the invoice header together with its item, charge and tax collections and ties them to the
 * business object's shared tax calculator. Constructing a wrapper rebuilds that calculator from
 * the rows, so every MoveTo resets the totals and the entry count. Header setters look codes up
 * through the business rules, and supplier changes are refused unless the invoice is Open.
 * Currency and discount changes are pushed into the calculator, and totals are read back from it
 * rather than from the row. Before posting, ValidateExchangeRate and ValidateBeforePost ask
 * questions through RaiseConfirmAction, and a Cancel answer throws CancellException.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.POP.DB;
    using MELDADEX.RMSPOP.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;

    partial class boInvoice
    {
        public class borInvoice : borInvoiceBase, IInvoice
        {
            boInvoice.bocInvoiceItems _items;
            boInvoice.bocInvoiceCharges _charges;
            boInvoice.bocInvoiceTaxes _taxes;
            /// <summary>
            /// The header's currency from the shared cache, or null when CurrencyID is 0.
            /// </summary>
            horCurrency _currency;
            /// <summary>
            /// Counts entry lines. Save adds one, Delete removes one, and RecalculateTaxes counts
            /// every existing line again from 0. IsEmpty reads it.
            /// </summary>
            internal int entryCount;
            /// <summary>
            /// Cached supplier record, loaded on demand by Supplier and replaced by ApplySupplier.
            /// </summary>
            recSupplierPO _supplier;
            /// <summary>
            /// Built on the first read of ItemsEntry and then kept for the life of this wrapper.
            /// </summary>
            IEnumerable<IInvoiceItemEntry> _itemsEntry;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            bool _viewInLocalCurrency = true;

            #region Constructor

            /// <summary>
            /// The collections are built before RecalculateTaxes, which enumerates them. The
            /// rebuild resets the shared calculator, accepts every line row and recounts
            /// entryCount.
            /// </summary>
            internal borInvoice(DataRow dr, boInvoice bo)
                : base(dr, bo)
            {
                // The stored ExchangeRate is kept rather than replaced by the currency's current
                // rate; ValidateExchangeRate and UpdateExchRate are what adopt a newer rate.
                this._currency = (CurrencyID == 0) ? null : this.Business.BRule.Shared.Currency[CurrencyID];
                this._items = new boInvoice.bocInvoiceItems(this);
                this._charges = new boInvoice.bocInvoiceCharges(this);
                this._taxes = new boInvoice.bocInvoiceTaxes(this);
                RecalculateTaxes();
            }
            #endregion

            #region Datasource

            public recSupplierPO Supplier
            {
                get
                {
                    // Loaded on first access; with SupplierID 0 it stays null.
                    if (this._supplier == null && SupplierID != 0)
                        this._supplier = this.Business.BRule.DbRul.Record.GetSupplier(SupplierID, 0);
                    return this._supplier;
                }
            }

            public IInvoiceHeader Header
            {
                // Returns the business object's Current header, which need not be this wrapper.
                get { return this.Business.Current; }
            }

            public boInvoice.bocInvoiceItems Items
            {
                get { return this._items; }
            }

            public boInvoice.bocInvoiceCharges Charges
            {
                get { return this._charges; }
            }

            public boInvoice.bocInvoiceTaxes Taxes
            {
                get { return this._taxes; }
            }

            public horCurrency Currency
            {
                get { return this._currency; }
            }

            public hoTaxCalculator TaxCalc
            {
                get { return this.Business._taxCalc; }
            }

            /// <summary>
            /// Every line of the invoice, items and charges alike.
            /// </summary>
            internal DataRow[] ChildEntryRows
            {
                get { return this.Row.GetChildRows("InvoiceEntry"); }
            }

            public decimal TotalAmtTax
            {
                get { return TaxCalc.TotalAmtTax; }
            }

            /// <summary>
            /// The calculator's total, not the TotalAmount column.
            /// </summary>
            public new decimal TotalAmount
            {
                get { return TaxCalc.TotalAmount; }
            }

            public new decimal TotalTax
            {
                get { return TaxCalc.TotalTax; }
            }

            public decimal DiscountAmt
            {
                get { return TaxCalc.DiscountAmount; }
            }

            /// <summary>
            /// Sum of the calculated charge line amounts.
            /// </summary>
            public decimal Shipping
            {
                get { return Charges.GetChargeTotal(); }
            }

            public bool ViewInLocalCurrency
            {
                get { return this._viewInLocalCurrency; }
                set { this._viewInLocalCurrency = value; }
            }
            #endregion

            #region Supplier

            /// <summary>
            /// An empty code clears the supplier through SetSupplierID(0); an unknown code throws a
            /// ValidationException that names the SupplierCode field.
            /// </summary>
            public void SetSupplierCode(string val)
            {
                CheckEditable("SupplierCode");
                if (val == null || val.Length == 0)
                {
                    SetSupplierID(0);
                    return;
                }
                recSupplierPO rec = this.Business.BRule.DbRul.Record.GetSupplier(val, 2);
                if (rec == null || rec.ID == 0)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Supplier", "Code", val), "SupplierCode");
                ApplySupplier(rec);
            }

            /// <summary>
            /// Always returns true or throws. ID 0 is allowed and clears the supplier, provided the
            /// lookup still returns a record.
            /// </summary>
            public bool SetSupplierID(int val)
            {
                CheckEditable("SupplierCode");
                recSupplierPO rec = this.Business.BRule.DbRul.Record.GetSupplier(val, 0);
                if (rec == null || (val != 0 && rec.ID == 0))
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Supplier", "ID", val), "SupplierCode");
                ApplySupplier(rec);
                NotifyChanged("SupplierCode");
                return true;
            }

            /// <summary>
            /// Copies the supplier's fields into the row in one edit, then replaces the currency:
            /// it first resets to no currency at rate 1 and adopts the supplier's currency only
            /// when that currency is valid. Example: a supplier with no currency leaves CurrencyID
            /// 0 and rate 1.
            /// </summary>
            private void ApplySupplier(recSupplierPO rec)
            {
                // Runs before any write, so a refused change leaves the row untouched.
                CheckSupplierChange(rec.ID);
                this._supplier = rec;
                this.Row.BeginEdit();
                this.RawSupplierId = rec.ID;
                this.supplierCode = rec.Code;
                this.supplierName = rec.Name;
                this.supplierTaxExempt = rec.TaxExempt;
                AddrTo = Format.Address(rec.Name, rec.Contact, rec.Address);

                // Reset first, so a supplier without a valid currency never keeps the previous
                // supplier's currency or rate.
                this._currency = null;
                this.RawCurrencyId = 0;
                this.RawCurrencyCode = null;
                this.exchRate = 1d;
                if (rec.CurrencyID != 0)
                {
                    horCurrency currency = this.Business.BRule.Shared.Currency[rec.CurrencyID];
                    if (currency != null && currency.Valid)
                    {
                        this._currency = currency;
                        this.RawCurrencyId = currency.ID;
                        this.RawCurrencyCode = currency.Code;
                        this.exchRate = currency.ExchangeRate;
                    }
                }

                if (!string.IsNullOrEmpty(rec.Terms))
                {
                    // Item2 of the extracted term is used as the pay term code; when nothing is
                    // extracted the pay term is cleared.
                    Tuple<int, string, string> term = this.Business.BRule.DbRul.Record.ExtractPaymentTerm(rec.Terms);
                    if (term != null)
                        SetPayTermCode(term.Item2);
                    else
                        SetPayTermCode(string.Empty);
                }
                else
                {
                    SetPayTermCode(string.Empty);
                }
                NotifyChanged("PayTermCode");

                this.Row.EndEdit();
                // The new rate reaches the calculator only after the row edit has ended.
                TaxCalc.SetScaleFactorAndRecalculate(this.exchRate, false);
                NotifyChanged("AddrTo", "CurrencyCode", "ExchangeRate");
            }

            /// <summary>
            /// The supplier can change freely while the invoice has no lines. Once it has lines,
            /// clearing the supplier throws MSG_NOT_BLANK and switching to another one throws
            /// MSG_NOT_CHANGE, while setting the same supplier again passes. Example: with supplier
            /// 12 and one line, 12 passes and 15 throws.
            /// </summary>
            private void CheckSupplierChange(int supplierId)
            {
                if (IsEmpty)
                    return;
                SessionRMS session = (SessionRMS)this.Business.BRule.Session;
                if (supplierId == 0)
                    throw new ValidationException(session.TextRms["MSG_NOT_BLANK", "Supplier Code"], "SupplierCode");
                if (this.RawSupplierId != 0 && this.RawSupplierId != supplierId)
                    throw new ValidationException(session.TextRms["MSG_NOT_CHANGE", "Supplier Code"], "SupplierCode");
            }
            #endregion

            #region Header Methods

            /// <summary>
            /// Only a new or copied header row (Added) takes a number; otherwise the call is
            /// ignored. The value is stored in upper case, so ab12 becomes AB12.
            /// </summary>
            public void SetNumber(string val)
            {
                if (this.Row.RowState != DataRowState.Added)
                    return;
                this.number = val.ToUpper();
            }

            /// <summary>
            /// Empty input clears the ID, code and name; otherwise the code must exist, or a
            /// ValidationException names PurchaserCode.
            /// </summary>
            public void SetPurchaserCode(string val)
            {
                if (val == null || val.Length == 0)
                {
                    this.Row.BeginEdit();
                    this.RawPurchaserId = 0;
                    this.RawPurchaserCode = null;
                    this.purchaserName = null;
                    this.Row.EndEdit();
                }
                else
                {
                    recPurchaser rec = this.Business.BRule.DbApp.Record.GetPurchaser(val, 2, false, (SqlConnection)null);
                    if (rec == null || rec.ID == 0)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Purchaser", "Code", val), "PurchaserCode");
                    this.Row.BeginEdit();
                    this.RawPurchaserId = rec.ID;
                    this.RawPurchaserCode = rec.Code;
                    this.purchaserName = rec.Name;
                    this.Row.EndEdit();
                }
                NotifyChanged("PurchaserName");
            }

            /// <summary>
            /// Takes the record as given, without a lookup, and returns true.
            /// </summary>
            public bool SetPurchaserObj(recPurchaser rec)
            {
                this.Row.BeginEdit();
                this.RawPurchaserId = rec.ID;
                this.RawPurchaserCode = rec.Code;
                this.purchaserName = rec.Name;
                this.Row.EndEdit();
                NotifyChanged("PurchaserCode", "PurchaserName");
                return true;
            }

            /// <summary>
            /// Works like SetPurchaserCode, for pay terms; ApplySupplier also calls it while its
            /// own row edit is open.
            /// </summary>
            public void SetPayTermCode(string val)
            {
                if (val == null || val.Length == 0)
                {
                    this.Row.BeginEdit();
                    this.payTermID = 0;
                    this.RawPayTermCode = null;
                    this.payTermName = null;
                    this.Row.EndEdit();
                }
                else
                {
                    recPayTerm rec = this.Business.BRule.DbApp.Record.GetPayTerm(val, 2, false, (SqlConnection)null);
                    if (rec == null || rec.ID == 0)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Pay Term", "Code", val), "PayTermCode");
                    this.Row.BeginEdit();
                    this.payTermID = rec.ID;
                    this.RawPayTermCode = rec.Code;
                    this.payTermName = rec.Name;
                    this.Row.EndEdit();
                }
                NotifyChanged("PayTermName");
            }

            public bool SetPayTermObj(recPayTerm rec)
            {
                this.Row.BeginEdit();
                this.payTermID = rec.ID;
                this.RawPayTermCode = rec.Code;
                this.payTermName = rec.Name;
                this.Row.EndEdit();
                NotifyChanged("PayTermCode", "PayTermName");
                return true;
            }

            public void SetDatePosted(DateTime val)
            {
                this.RawDatePosted = val;
            }

            /// <summary>
            /// Setting the mode also zeroes the discount value before the calculator recomputes, so
            /// the value is entered again for the new mode.
            /// </summary>
            public void SetInvDiscMode(InvoiceDiscountMode val)
            {
                this.invDiscMode = val;
                this.invDiscValue = 0d;
                TaxCalc.SetDiscountAndRecalculate(this.invDiscMode, this.invDiscValue);
                NotifyChanged(Text.RECORD_AMT, "InvDiscValue");
            }

            /// <summary>
            /// Keeps the current mode and recomputes the discount with the new value.
            /// </summary>
            public void SetInvDiscValue(double val)
            {
                this.invDiscValue = val;
                TaxCalc.SetDiscountAndRecalculate(this.invDiscMode, this.invDiscValue);
                NotifyChanged(Text.RECORD_AMT);
            }
            #endregion

            #region Validation

            /// <summary>
            /// Guards supplier changes: any status other than Open throws, naming the field being
            /// edited.
            /// </summary>
            private void CheckEditable(string fld)
            {
                if (Status == InvoiceStatus.Open)
                    return;
                throw new ValidationException(string.Format("Invoice Status must be {0}.", "Open"), fld);
            }

            public bool IsValid
            {
                get { return SupplierID != 0; }
            }

            /// <summary>
            /// CheckSupplierChange lets any supplier change through while this is true.
            /// </summary>
            public bool IsEmpty
            {
                get { return this.entryCount == 0; }
            }

            internal void RequireSupplier(string fld)
            {
                if (SupplierID != 0)
                    return;
                throw new ValidationException(((SessionRMS)this.Business.BRule.Session).TextRms["MSG_NOT_BLANK", "Supplier Code"], fld);
            }

            /// <summary>
            /// Adds the supplier requirement to the base checks; Save and Post call it before
            /// writing.
            /// </summary>
            public override void CheckModify()
            {
                base.CheckModify();
                RequireSupplier(null);
            }

            public override void CheckDelete()
            {
                base.CheckDelete();
            }
            #endregion

            #region Totals

            /// <summary>
            /// The order matters: the calculator is reset, the item and charge lines are fed, and
            /// then the stored tax rows are matched to the totals those lines created. An Open
            /// invoice is then recomputed with its rate and discount; any other status takes the
            /// stored TotalTax and TotalAmount, so posted figures show as stored.
            /// </summary>
            internal void RecalculateTaxes()
            {
                TaxCalc.ResetTotals();
                // Reset here because the Apply methods count each line again.
                this.entryCount = 0;
                this._items.ApplyTaxesToItems();
                this._charges.ApplyTaxesToCharges();
                this._taxes.ApplyTaxTotals();
                if (Status == InvoiceStatus.Open)
                {
                    TaxCalc.SetScaleFactorAndRecalculate(this.exchRate, true);
                    TaxCalc.SetDiscountAndRecalculate(this.invDiscMode, this.invDiscValue);
                }
                else
                {
                    TaxCalc.SetTotals(this.totalTax, this.totalAmount, this.invDiscMode, this.invDiscValue, this.exchRate);
                }
            }

            /// <summary>
            /// Only an Open invoice is recomputed; at any other status the totals stay as they are.
            /// </summary>
            public void CalcTotal()
            {
                if (Status == InvoiceStatus.Open)
                    TaxCalc.RecalculateAll();
            }

            /// <summary>
            /// Sets each item line's UnitCharge and UnitCostRMS (local currency, per base unit, net
            /// of discounts, with its share of the charges) before posting.
            /// </summary>
            internal void PreparePost()
            {
                // The charges are shared over the stock item lines by their amount: with items of 100
                // and 300 and charges of 40, the first line bears 10.
                decimal itemTotal = this._items.GetLineTotal(1);
                decimal charges = this._charges.GetChargeTotal();
                foreach (boInvoice.borInvoiceItemEntry item in this._items)
                {
                    horTaxSourceEntryBase entry = TaxCalc.GetEntry(item.ID);
                    decimal unitCharge = 0M;
                    decimal unitAmount = 0M;
                    // A line the calculator does not hold, or one with quantity 0, ends with both
                    // costs at 0.
                    if (entry != null && item.Quantity != 0)
                    {
                        // Service items and non-item lines get no share of the charges, and when
                        // itemTotal is 0 no line gets one.
                        if (itemTotal != 0 && item.EntryType == OrderEntryType.Item && item.ItemType != ItemType.Service)
                            unitCharge = charges * entry.LineAmount / itemTotal / (decimal)item.Quantity;
                        unitAmount = entry.UnitAmount;
                    }
                    decimal pack = (decimal)item.qtyPerUOM;
                    // Converted with the header's rate, divided by the units per line unit and
                    // rounded to cost digits. Example: at rate 1, 2 per unit with 4 units per line
                    // unit gives 0.5.
                    item.unitCharge = Math.Round(this.Business.BRule.Shared.Currency.ExchangeAmtFCtoLC((decimal)this.exchRate, unitCharge) / pack, CurrencyDecimals.CostDigits);
                    item.unitRMSCost = Math.Round(this.Business.BRule.Shared.Currency.ExchangeAmtFCtoLC((decimal)this.exchRate, unitAmount + unitCharge) / pack, CurrencyDecimals.CostDigits);
                }
            }

            /// <summary>
            /// Credits are checked with the calculator's positive-adjustment code and all other
            /// documents with the negative one. Codes 1 to 3 throw, and code 5 asks for
            /// confirmation and throws CancellException on Cancel; any other code passes.
            /// </summary>
            internal void ValidateBeforePost()
            {
                boConfirmActionEventArgs args;
                int check;
                if (this.Business.Current.DocType == InvoiceType.Credit)
                    check = TaxCalc.GetPositiveAdjustmentCode();
                else
                    check = TaxCalc.GetNegativeAdjustmentCode();

                switch (check)
                {
                    case 1:
                        throw new ValidationException("Invoice Amount must not be negative.");
                    case 2:
                        throw new ValidationException("There is nothing to post.");
                    case 3:
                        throw new ValidationException("Invoice Discount Amount must not exceed Line Total.");
                    case 5:
                        args = new boConfirmActionEventArgs("IH-TB", "Tax Base Amount is not equal to Line Total. Continue?", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.Cancel);
                        this.Business.RaiseConfirmAction(args);
                        if (args.Result == System.Windows.Forms.DialogResult.Cancel)
                            throw new CancellException((string)null);
                        break;
                }

                // When the InvoiceCheckTotal setting is on, a supplier amount that differs from
                // the total with tax asks for confirmation, with Cancel as the default answer.
                if (this.Business.BRule.Session.Config.InvoiceCheckTotal && SupplierInvAmt != TotalAmtTax)
                {
                    args = new boConfirmActionEventArgs("IH-SA", "Supplier Invoice Amount is not equal to Line Total. Continue?", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.Cancel);
                    this.Business.RaiseConfirmAction(args);
                    if (args.Result == System.Windows.Forms.DialogResult.Cancel)
                        throw new CancellException((string)null);
                }
            }

            /// <summary>
            /// Throws unless the invoice is Open. When a currency's current rate differs from the
            /// header's, the user is asked whether to adopt it: Cancel throws CancellException, No
            /// keeps the old rate, and Yes refreshes the shared currencies and recomputes with the
            /// currency's rate.
            /// </summary>
            internal void ValidateExchangeRate()
            {
                if (Status != InvoiceStatus.Open)
                    throw new ValidationException("Invalid Status.", "Status");
                if (Currency == null)
                    return;
                if (ExchangeRate == Currency.ExchangeRate)
                    return;

                boConfirmActionEventArgs args = new boConfirmActionEventArgs("IH-CR", "Do you want to update Order to use new currency exchange rate?", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.DialogResult.Yes);
                this.Business.RaiseConfirmAction(args);
                if (args.Result == System.Windows.Forms.DialogResult.Cancel)
                    throw new CancellException("ExchangeRate");
                if (args.Result != System.Windows.Forms.DialogResult.Yes)
                    return;

                this.Business.BRule.Shared.Currency.Refresh(false);
                this.exchRate = this._currency.ExchangeRate;
                TaxCalc.SetScaleFactorAndRecalculate(this.exchRate, true);
            }

            /// <summary>
            /// Adopts the currency's rate without asking and does nothing when the header has no
            /// currency.
            /// </summary>
            public void UpdateExchRate()
            {
                if (this._currency == null)
                    return;
                this.Business.BRule.Shared.Currency.Refresh(false);
                this.exchRate = this._currency.ExchangeRate;
                TaxCalc.SetScaleFactorAndRecalculate(this.exchRate, false);
                NotifyChanged("ExchangeRate");
            }
            #endregion

            /// <summary>
            /// Raises column changes for the given fields under the Invoice table name.
            /// </summary>
            internal void NotifyChanged(params string[] fields)
            {
                this.Business.RaiseColumnChanges(TableName, fields);
            }

            public string TableName
            {
                get { return "Invoice"; }
            }

            /// <summary>
            /// Wraps every row of the InvoiceEntry table, items and charges alike, as plain
            /// borInvoiceEntry objects whose parent is Current. The list is built on the first read
            /// and returned by later reads.
            /// </summary>
            public IEnumerable<IInvoiceItemEntry> ItemsEntry
            {
                get
                {
                    if (this._itemsEntry != null)
                        return this._itemsEntry;

                    List<IInvoiceItemEntry> list = new List<IInvoiceItemEntry>();
                    foreach (DataRow row in this.Business.Storage.Tables["InvoiceEntry"].Rows)
                    {
                        boInvoice.borInvoiceEntry entry = new boInvoice.borInvoiceEntry(row, this.Business.Current);
                        list.Add(entry);
                    }
                    this._itemsEntry = list;
                    return this._itemsEntry;
                }
            }
        }
    }
}
