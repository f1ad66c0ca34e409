/*
 * Keeps the invoice's TaxEntry rows in step with the shared tax calculator. bocInvoiceTaxes
 * enumerates the header's TaxEntry child rows as borInvoiceTaxEntry wrappers. While a header is
 * being wrapped, ApplyTaxTotals pushes the stored rows into the calculator; before saving,
 * SyncTaxEntries writes the calculator's totals back into rows.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using System;
    using System.Collections;
    using System.Data;

    partial class boInvoice
    {
        public class bocInvoiceTaxes : bocBase
        {
            #region Constructor

            boInvoice.borInvoice _par;

            internal bocInvoiceTaxes(boInvoice.borInvoice parent)
            {
                this._par = parent;
            }

            #endregion

            #region Datasource

            private DataTable dt
            {
                get { return _par.Business.Storage.Tables["TaxEntry"]; }
            }

            internal override DataRow[] Rows
            {
                get { return _par.Row.GetChildRows("TaxEntry"); }
            }

            internal override borBase CreateRecord(DataRow dr)
            {
                return new boInvoice.borInvoiceTaxEntry(dr, _par);
            }
            #endregion

            #region Record Methods

            /// <summary>
            /// Called by RecalculateTaxes after all lines are fed, so every tax in use already has
            /// a total. For a posted invoice the stored amounts become the computed figures, and
            /// rows unknown to the calculator are kept; for any other status such rows are deleted.
            /// Rows marked Modified are set as manual at any status.
            /// </summary>
            internal void ApplyTaxTotals()
            {
                bool isComplete = this._par.Status == InvoiceStatus.Posted;

                foreach (boInvoice.borInvoiceTaxEntry br in this)
                {
                    horTaxTotalEntry tc = this._par.TaxCalc[br.TaxId];
                    if (tc != null)
                    {
                        if (isComplete)
                            tc.SetComputed(br.TaxAmount, br.TaxBaseAmt);
                        if (br.Modified)
                            tc.SetManual(br.TaxAmount, br.TaxBaseAmt);
                    }
                    else if (!isComplete)
                    {
                        // Delete on an Added row removes it from the table at once; on a stored
                        // row it marks the row for deletion in storage.
                        br.Row.Delete();
                    }
                }

            }

            /// <summary>
            /// Only Open invoices write tax rows, and with includeAll false they keep rows just for
            /// manually set totals. At any other status the rows stay as they are and the method
            /// returns true.
            /// </summary>
            public bool Save()
            {
                if (this._par.Status == InvoiceStatus.Open)
                    return SyncTaxEntries(false);
                return true;
            }

            /// <summary>
            /// For each calculator total, reuses the row for that tax or creates one, or deletes
            /// the row when it is no longer needed; always returns true. Example with includeAll
            /// false: totals for tax 5 (manual) and tax 7 (computed) plus a stored row for 7 give a
            /// new row for 5 with Modified true, and the row for 7 is deleted.
            /// </summary>
            internal bool SyncTaxEntries(bool includeAll)
            {
                Hashtable rows = new Hashtable();
                foreach (boInvoice.borInvoiceTaxEntry item in this)
                    rows.Add(item.TaxId, item.Row);

                // One wrapper is reused for every total by swapping its row.
                boInvoice.borInvoiceTaxEntry bor = new boInvoice.borInvoiceTaxEntry(null, _par);
                foreach (horTaxTotalEntry total in this._par.TaxCalc)
                {
                    if (rows.Contains(total.ID))
                        bor.ReplaceRow(rows[total.ID] as DataRow);
                    else
                        bor.ReplaceRow(null);

                    // A row is kept for a manual total, and with includeAll for any non-empty
                    // total as well.
                    if (total.Manual || (includeAll && !total.Empty))
                    {
                        if (!bor.Loaded)
                        {
                            bor.ReplaceRow(this.dt.NewRow());
                            // A new row takes the header's current ID, which the foreign key
                            // requires to exist.
                            bor.invID = _par.ID;
                            bor.taxID = total.ID;
                            this.dt.Rows.Add(bor.Row);
                        }
                        // The three values are written as one edit.
                        bor.Row.BeginEdit();
                        bor.taxAmount = total.Amount;
                        bor.taxBaseAmt = total.BaseAmt;
                        bor.taxAddl = total.Manual;
                        bor.Row.EndEdit();
                    }
                    else if (bor.Loaded)
                    {
                        bor.Row.Delete();
                    }
                }
                return true;
            }

            #endregion
        }

        /// <summary>
        /// Wraps one TaxEntry row; in this code its internal setters are written only by
        /// SyncTaxEntries.
        /// </summary>
        public class borInvoiceTaxEntry : borBase
        {
            boInvoice.borInvoice _par;

            internal borInvoiceTaxEntry(DataRow dr, boInvoice.borInvoice parent)
                : base(dr)
            {
                this._par = parent;
            }

            public boInvoice.borInvoice Parent
            {
                get { return _par; }
            }

            internal DataTable dt
            {
                get { return _par.Business.Storage.Tables["TaxEntry"]; }
            }

            public Int32 ID
            {
                get { return (Int32)Row["ID"]; }
            }

            internal Int32 invID
            {
                get { return (Int32)Row["InvoiceID"]; }
                set { Row["InvoiceID"] = (Int32)value; }
            }
            public Int32 InvoiceID
            {
                get { return this.invID; }
            }

            internal Int32 taxID
            {
                get { return (Int32)Row["TaxID"]; }
                set { Row["TaxID"] = (Int32)value; }
            }

            public Int32 TaxId
            {
                get { return this.taxID; }
            }

            internal Decimal taxAmount
            {
                get { return (Decimal)Row["TaxAmount"]; }
                set { Row["TaxAmount"] = (Decimal)value; }
            }

            public Decimal TaxAmount
            {
                get { return this.taxAmount; }
            }

            internal Decimal taxBaseAmt
            {
                get { return (Decimal)Row["TaxBaseAmt"]; }
                set { Row["TaxBaseAmt"] = (Decimal)value; }
            }

            public Decimal TaxBaseAmt
            {
                get { return this.taxBaseAmt; }
            }

            /// <summary>
            /// Reads and writes the Modified column.
            /// </summary>
            internal Boolean taxAddl
            {
                get { return (Boolean)Row["Modified"]; }
                set { Row["Modified"] = (Boolean)value; }
            }

            public Boolean Modified
            {
                get { return this.taxAddl; }
            }
        }
    }
}
