/*
 * Manages an invoice's item lines, the InvoiceEntry rows reached through the ItemEntry relation.
 * It follows the same Init, Save and Delete cycle as the charge lines, keeping the table, the tax
 * calculator and the header's entry count in step. It adds queries over the table by line number,
 * receipt and receipt entry. GetLineTotal splits calculated amounts between stock items and all
 * other lines.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using System;
    using System.Data;


    partial class boInvoice
    {
        public class bocInvoiceItems : bocBase
        {
            #region Constructor
            boInvoice.borInvoice _par;
            boInvoice.borInvoiceItemEntry _empty;

            internal bocInvoiceItems(boInvoice.borInvoice parent)
            {
                _par = parent;
                _empty = new boInvoice.borInvoiceItemEntry(null, parent);
            }


            #endregion

            #region Datasource

            private DataTable dt
            {
                get { return _par.Business.Storage.Tables["InvoiceEntry"]; }
            }

            internal override DataRow[] Rows
            {
                get { return _par.Row.GetChildRows("ItemEntry"); }
            }
            
            internal override borBase CreateRecord(DataRow dr)
            {
                return new boInvoice.borInvoiceItemEntry(dr, _par);
            }

            boInvoice.borInvoiceItemEntry _current;
            public boInvoice.borInvoiceItemEntry Current
            {
                get { return this._current; }
            }


            /// <summary>
            /// Creates a line as Init does, with ix as its line number, and adds it to the table at
            /// once. Unlike Save it runs no checks, does not feed the calculator and does not count
            /// the line.
            /// </summary>
            internal bool LoadCurrent(int ix)
            {
                bool functionReturnValue = false;
                bool goodIndex = Init(ix);
                if (goodIndex)
                {
                    this.dt.Rows.Add(this._current.Row);
                    functionReturnValue = true;
                }
                else
                {
                    functionReturnValue = false;
                }
                return functionReturnValue;
            }

            /// <summary>
            /// New item lines start as Text entries with no code; always returns true.
            /// </summary>
            public bool Init(int lineNumber)
            {
                boInvoice.borInvoiceItemEntry br = new boInvoice.borInvoiceItemEntry(this.dt.NewRow(), _par);
                br.invID = _par.ID;
                br.lineType = OrderLineType.Item;
                br.entryType = OrderEntryType.Text;
                br.LineNumber = lineNumber;
                this._current = br;
                return this._current != null;
            }
            #endregion

            #region Record Method

            public bool Load(int ID)
            {
                if (this._current != null && this._current.ID == ID) return true;
                // As for charge lines, an ID that Find cannot match gives null, and Load then
                // returns false.
                return this.Load(this.dt.Rows.Find(ID));
            }

            public bool Load(DataRow dr)
            {
                if (dr == null) return false;
                if (this._current != null && this._current.ID == (int)dr["ID"]) return true;
                this._current = new boInvoice.borInvoiceItemEntry(dr, _par);
                return this._current != null;
            }

            /// <summary>
            /// Selects a line from a DataRowView such as a grid row; null returns false.
            /// </summary>
            public bool Load(DataRowView drv)
            {
                if (drv == null) return false;
                return Load(drv.Row);
            }

            /// <summary>
            /// On the first Save of a detached line: check it, add it, feed the calculator with
            /// change reporting, notify and count it. A line already in the table returns true
            /// untouched.
            /// </summary>
            public bool Save()
            {
                if (this._current == null) return false;
                if (this._current.Row.RowState != DataRowState.Detached) return true;

                //--- new
                this._current.CheckModify();
                this.dt.Rows.Add(this._current.Row);
                this._current.RecalculateAmounts(true);
                this._current.ClearTaxChanged();
                this._par.entryCount++;
                return true;
            }

            public bool Delete()
            {
                if (this._current == null) return false;
                if (this._current.Row.RowState == DataRowState.Detached) return true;

                this._current.CheckDelete();
                // Read before the row is deleted, while its values can still be read.
                int id = (int)this._current.ID;
                this._current.Row.Delete();
                this._current = null;
                //--- remove tax entry  
                this._par.TaxCalc.RemoveLine(id);
                this._par.NotifyChanged(Text.RECORD_AMT);
                this._par.entryCount--;
                return true;
            }
            #endregion

            /// <summary>
            /// Rebuild path: feeds each item line to the calculator without change reporting,
            /// accepts its row and counts it in entryCount.
            /// </summary>
            internal void ApplyTaxesToItems()
            {
                foreach (boInvoice.borInvoiceItemEntry dr in this)
                {
                    dr.RecalculateAmounts(false);
                    dr.Row.AcceptChanges();
                    this._par.entryCount++;
                }
            }

            internal void RecalculateItems(int mode)
            {
                foreach (boInvoice.borInvoiceItemEntry br in this)
                {
                    br.Recalculate(mode);
                }
            }

            public int MaxLineNumber
            {
                get
                {
                    object maxLineNumber = dt.Compute("MAX(LineNumber)", string.Format("InvoiceID = {0} AND LineType = {1}", this._par.ID, (int)OrderLineType.Item));
                    return Convert.IsDBNull(maxLineNumber) ? 0 : Convert.ToInt32(maxLineNumber);
                }
            }

            /// <summary>
            /// Highest item line number on lines from the given receipt, or -1 when no line comes
            /// from it.
            /// </summary>
            public int GetReceiptLineNumber(int ID)
            {
                object max = dt.Compute("MAX(LineNumber)", string.Format("InvoiceID = {0} AND LineType = {1} AND ReceiptID = {2} ", this._par.ID, (int)OrderLineType.Item, ID));
                return Convert.IsDBNull(max) ? -1 : Convert.ToInt32(max);
            }

            /// <summary>
            /// Total item quantity already on this invoice for one receipt entry, 0 when there is
            /// none. Example: two lines of 4 and 6 for the same entry give 10.
            /// </summary>
            public double CaclReceiptEntryQty(int ID)
            {
                object max = dt.Compute("SUM(Quantity)", string.Format("InvoiceID = {0} AND LineType = {1} AND ReceiptEntryID = {2} ", this._par.ID, (int)OrderLineType.Item, ID));
                return Convert.IsDBNull(max) ? 0.0 : Convert.ToDouble(max);
            }

            #region TaxCalculator

            /// <summary>
            /// Sums calculator line amounts over the item lines. Mode 1 returns stock items (Item
            /// entries that are not services), mode 2 all other lines, and any other mode both.
            /// Example: a stock line of 100 and a service line of 30 give 100, 30 or 130.
            /// </summary>
            internal Decimal GetLineTotal(int mode)
            {
                Decimal itemTotal = 0M;
                Decimal otherTotal = 0M;

                foreach (boInvoice.borInvoiceItemEntry item in this)
                {
                    horTaxSourceEntryBase taxEntry =
                        this._par.TaxCalc.GetEntry(item.ID);

                    // A line the calculator does not hold counts in neither total.
                    if (taxEntry == null)
                        continue;

                    if (item.EntryType == OrderEntryType.Item && item.ItemType != ItemType.Service)
                        itemTotal += taxEntry.LineAmount;
                    else
                        otherTotal += taxEntry.LineAmount;
                }

                switch (mode)
                {
                    case 1:
                        return itemTotal;
                    case 2:
                        return otherTotal;
                    default:
                        return itemTotal + otherTotal;
                }
            }
            #endregion
        }
    }

}
