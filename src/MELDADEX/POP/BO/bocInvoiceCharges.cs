/*
 * Manages an invoice's charge lines, the InvoiceEntry rows reached through the ChargeEntry
 * relation. Init builds a new line detached, and the line enters the table, the tax calculator and
 * the header's entry count only on its first Save; Delete undoes all three. During a header
 * rebuild the collection also feeds every charge into the calculator, and it sums their calculated
 * amounts for Shipping and PreparePost.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using System.Data;


    partial class boInvoice
    {
        public class bocInvoiceCharges : bocBase
        {
            #region Constructor

            boInvoice.borInvoice _br;
            internal bocInvoiceCharges(boInvoice.borInvoice parent)
            {
                this._br = parent;
            }
            #endregion

            #region Datasource

            private DataTable dt
            {
                get { return _br.Business.Storage.Tables["InvoiceEntry"]; }
            }

            internal override DataRow[] Rows
            {
                get { return _br.Row.GetChildRows("ChargeEntry"); }
            }

            internal override borBase CreateRecord(DataRow dr)
            {
                return new boInvoice.borInvoiceChargeEntry(dr, this._br);
            }

            boInvoice.borInvoiceChargeEntry _current;
            public boInvoice.borInvoiceChargeEntry Current
            {
                get { return this._current; }
            }

            /// <summary>
            /// Prepares a detached charge line with the header's ID, the Charge line type and the
            /// Value entry type. Nothing is added to the table yet, and the result is always true.
            /// </summary>
            public bool Init(int lineNumber)
            {
                DataRow dr = dt.NewRow();
                boInvoice.borInvoiceChargeEntry br = new boInvoice.borInvoiceChargeEntry(dr, _br);
                br.invID = _br.ID;
                br.lineType = OrderLineType.Charge;
                br.entryType = OrderEntryType.Value;
                br.LineNumber = lineNumber;
                this._current = br;
                return this._current != null;
            }
            #endregion

            #region Record Method

            /// <summary>
            /// Makes an existing charge line current, as bocInvoiceItems.Load does for item lines.
            /// </summary>
            public bool Load(int ID)
            {
                // Reuses the current wrapper when it already holds this ID.
                if (this._current != null && this._current.ID == ID) return true;
                // Find uses the line table's primary key and returns null for an unknown ID, which
                // Load(DataRow) turns into false.
                return this.Load(this.dt.Rows.Find(ID));
            }

            public bool Load(DataRow dr)
            {
                if (dr == null) return false;
                if (this._current != null && this._current.ID == (int)dr["ID"]) return true;
                this._current = new boInvoice.borInvoiceChargeEntry(dr, _br);
                return true;
            }

            /// <summary>
            /// Adds a detached line on its first call. For a line already in the table it returns
            /// true without checks; edits to such a line are applied by its setters as they happen.
            /// </summary>
            public bool Save()
            {
                if (this._current == null) return false;
                if (this._current.Row.RowState != DataRowState.Detached) return true;

                //--- new
                this._current.CheckModify();
                this.dt.Rows.Add(this._current.Row);
                // Fed to the calculator only now, because RecalculateAmounts skips the calculator
                // while the row is detached.
                this._current.RecalculateAmounts(true);
                // Raises the invoice amount change if the calculator reported one.
                this._current.ClearTaxChanged();
                this._br.entryCount++;
                return true;
            }

            public bool Delete()
            {
                if (this._current == null) return false;
                // A line that was never saved has nothing to remove, so the call returns true.
                if (this._current.Row.RowState == DataRowState.Detached) return true;

                this._current.CheckDelete();
                // The ID is read before Delete, after which the row's values can no longer be
                // read; the calculator entry is then removed by that ID.
                int id = this._current.ID;
                this._current.Row.Delete();
                this._current = null;
                //--- remove tax entry
                this._br.TaxCalc.RemoveLine(id);
                this._br.NotifyChanged(Text.RECORD_AMT);
                this._br.entryCount--;
                return true;
            }
            #endregion

            /// <summary>
            /// Used by RecalculateTaxes: feeds each charge without change reporting, accepts its
            /// row so it counts as unchanged, and counts it in entryCount.
            /// </summary>
            internal void ApplyTaxesToCharges()
            {
                foreach (boInvoice.borInvoiceChargeEntry dr in this)
                {
                    dr.RecalculateAmounts(false);
                    dr.Row.AcceptChanges();
                    this._br.entryCount++;
                }
            }

            internal void RecalculateCharges(int mode)
            {
                foreach (boInvoice.borInvoiceChargeEntry br in this)
                {
                    br.Recalculate(mode);
                }
            }

            /// <summary>
            /// Sums the calculator's line amounts over the charge lines; a line with no calculator
            /// entry adds nothing. Example: charges of 25 and 15 give 40.
            /// </summary>
            internal decimal GetChargeTotal()
            {
                decimal result = 0M;
                foreach (boInvoice.borInvoiceChargeEntry br in this)
                {
                    horTaxSourceEntryBase taxEntry = this._br.TaxCalc.GetEntry(br.ID);
                    if (taxEntry != null)
                    {
                        result += taxEntry.LineAmount;
                    }
                }
                return result;
            }
        }
    }

}
