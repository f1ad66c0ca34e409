/*
 * Builds one finance-export invoice from a posted purchase invoice and writes it with its ledger
 * and tax lines. The expected order is Copy, then any AdjustStock calls, then Prepare, then Post.
 * Copy fills the header, tax rows and material, freight and remainder amounts, converting to local
 * currency for foreign-currency invoices. Prepare turns the amounts into balanced ledger lines
 * through the parent hoGLAccount, and Post inserts everything in the caller's transaction.
 */
namespace MELDADEX.POP.BO
{
    using System;
    using System.Collections;
    using System.Data.SqlClient;
    using MELDADEX.POP.DB;
    using MELDADEX.RMSPOP.Common;

    /// <summary>
    /// Übergeordnetes POP Rechnungs-Business-Objekt.
    /// </summary>
    public class horInvoice : recFinInvoice
    {
        #region Members

        /// <summary>
        /// Parent that supplies the account numbers, the business rule for currency and texts, and
        /// the finance data object used by Post.
        /// </summary>
        private hoGLAccount bobase;

        private ArrayList listTaxes;
        private ArrayList listDetails;
        /// <summary>
        /// Item lines that are not service charges, in local currency.
        /// </summary>
        decimal materialPurAmt;
        /// <summary>
        /// What remains of the total after items and freight, reduced by stock adjustments.
        /// </summary>
        decimal materialRecAmt;
        decimal stockAdjustment;

        #endregion

        #region Constructor

        internal horInvoice(hoGLAccount parent)
        {
            this.bobase = parent;
            this.listTaxes = new ArrayList();
            this.listDetails = new ArrayList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Call once per instance: the tax, material and freight totals are added to here and not
        /// cleared first.
        /// </summary>
        public void Copy(boInvoice.borInvoice invoice)
        {
            // as local var (to avoid 'too many rounding') - actual loc value stays until finalizer
            bool lc = (invoice.CurrencyID == 0);

            this.ID = invoice.ID;
            // default
            this.Status = (int) FinInvoiceStatus.posted;
            // type
            this.DocType = (int)(invoice.DocType == MELDADEX.APP.Core.Shared.Contracts.InvoiceType.Invoice ? FinDocType.Invoice : FinDocType.CreditNote);
            this.DocDate = invoice.DatePosted;
            this.Number = invoice.Number;
            this.Reference = invoice.Reference;
            this.Description = string.Empty;
            this.SupplierNo = invoice.SupplierCode;
            this.SupplierInvNo = invoice.SupplierInvNo;
            this.SupplierInvDate = invoice.SupplierInvDate;
            this.PayTermCode = invoice.PayTermCode;
            this.CurrencyCode = invoice.CurrencyCode;
            // Set before any ToLC call below, since ToLC reads this exchange rate.
            this.ExchangeRate = invoice.ExchangeRate;
            this.SupplierAmount = invoice.TotalAmtTax;

            decimal amt = 0;
            this.listTaxes.Clear();
            foreach (horTaxTotalEntry tax in invoice.TaxCalc)
            {
                // no amount ?
                if (tax.Amount == 0) continue;

                recFinInvoiceTax taxRow = new recFinInvoiceTax();
                taxRow.ID = this.ID;
                taxRow.TaxID = tax.ID;
                taxRow.Code = tax.Code;
                // - amounts (fc)
                if (lc)
                {
                    taxRow.TaxBaseAmt = tax.BaseAmt;
                    taxRow.TaxAmount = tax.Amount;
                }
                else
                {
                    taxRow.TaxBaseAmt = this.ToLC(tax.BaseAmt);
                    taxRow.TaxAmount = this.ToLC(tax.Amount);
                }

                this.listTaxes.Add(taxRow);
                this.TaxAmount += taxRow.TaxAmount;
                // amt sums the unconverted amounts so the check below compares against
                // invoice.TotalTax without conversion rounding.
                amt += tax.Amount;
            }
            // check amounts
            if (amt != invoice.TotalTax) throw new ValidationException(this.bobase.BRule.Session.TextRms["ERR_INTERNAL"]);

            // 2012.07983 calc local currency amounts
            decimal total = lc ? invoice.TotalAmount : this.ToLC(invoice.TotalAmount);

            // Only lines of entry type Item that are not service charges count as material
            // purchase; lines without a tax-calculation entry are skipped.
            foreach (boInvoice.borInvoiceItemEntry item in invoice.Items)
            {
                // check existing taxes
                horTaxSourceEntryBase tax = invoice.TaxCalc.GetEntry(item.ID);
                // valid source of tax calc ?
                if (tax == null) continue;

                // exclude service based positions -> 2012.071013
                if ((item.EntryType == MELDADEX.APP.Core.Shared.Contracts.OrderEntryType.Item) && (item.ItemType != MELDADEX.APP.Core.Shared.Contracts.ItemType.ServiceCharge))
                    this.materialPurAmt += (lc ? tax.LineAmount : this.ToLC(tax.LineAmount));
            }

            foreach (boInvoice.borInvoiceChargeEntry item in invoice.Charges)
            {
                // check existing taxes
                horTaxSourceEntryBase tax = invoice.TaxCalc.GetEntry(item.ID);
                // valid source of tax calc ?
                if (tax == null) continue;

                this.FreightAmount += (lc ? tax.LineAmount : this.ToLC(tax.LineAmount));
            }

            // adjustment calc is left, with add in following method call
            this.materialRecAmt = total - this.materialPurAmt - this.FreightAmount;
            // For example total 1000, material items 600 and freight 50 give materialRecAmt 350
            // and PurchaseAmount 950, the total less freight.
            this.PurchaseAmount = this.materialRecAmt + this.materialPurAmt;

            this.DiscountAmount = lc ? invoice.DiscountAmt : this.ToLC(invoice.DiscountAmt);
            this.stockAdjustment = 0;
        }

        // determines route to local currency
        private decimal ToLC(decimal ExValue)
        {
            // Converts a foreign amount with the invoice's exchange rate and rounds to the display
            // digits, so each converted value is rounded separately.
            return Math.Round(this.bobase.BRule.Shared.Currency.ExchangeAmtFCtoLC((decimal)this.ExchangeRate, ExValue), CurrencyDecimals.DisplayDigits);
        }

        /// <summary>
        /// Moves val from the remainder to the stock adjustment, leaving PurchaseAmount unchanged;
        /// e.g. 100 turns 350 and 0 into 250 and 100.
        /// </summary>
        public void AdjustStock(decimal val)
        {
            this.stockAdjustment += val;
            this.materialRecAmt -= val;
        }

        public void Prepare()
        {
            // Clearing lets Prepare be repeated after further AdjustStock calls without duplicate
            // lines.
            this.listDetails.Clear();
            // -> after all "specific account nos" check in parent

            this.Prepare(NominalAccountType.Accounts_Payable, -(this.PurchaseAmount + this.FreightAmount + this.TaxAmount));
            // The payable line above is a credit equal to the sum of the debits here, since
            // materialRecAmt plus stockAdjustment plus materialPurAmt equals PurchaseAmount.
            this.Prepare(NominalAccountType.Purchase, this.materialRecAmt);
            this.Prepare(NominalAccountType.Purchase_Stock, this.materialPurAmt);
            this.Prepare(NominalAccountType.Stock, this.stockAdjustment);
            this.Prepare(NominalAccountType.Purchase_Freight, this.FreightAmount);
            this.Prepare(NominalAccountType.Purchase_Tax, this.TaxAmount);
        }

        private void Prepare(NominalAccountType type, decimal val)
        {
            // skip zero amounts
            if (val == 0) return;

            // BuildDetail picks the account number and, from the sign, the debit or credit side.
            this.listDetails.Add(
                this.bobase.BuildDetail(this.ID, type, val)
                );
        }

        /// <summary>
        /// Needs FinanceApp from LoadAccounts; the header is inserted before its detail and tax
        /// rows, all within tr.
        /// </summary>
        public void Post(SqlTransaction tr)
        {
            this.bobase.FinanceApp.InsertInvoice(this, tr);
            foreach (recFinInvoiceDetail row in this.listDetails)
                this.bobase.FinanceApp.InsertInvoiceDetail(row, tr);
            foreach (recFinInvoiceTax row in this.listTaxes)
                this.bobase.FinanceApp.InsertInvoiceTax(row, tr);
        }

        #endregion
    }
}
