/*
 * Edits one item line of the invoice. Only an Item entry with a code can have its cost, discount,
 * tax or BID flag changed. Each amount edit recomputes the line inside one row edit, feeds the tax
 * calculator and then raises column changes under ItemEntry. The item record is loaded on demand
 * and dropped when the wrapper's row is replaced.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.POP.DB;
    using MELDADEX.RMSPOP.Common;
    using System;
    using System.Data;

    partial class boInvoice
    {
        public class borInvoiceItemEntry : boInvoice.borInvoiceEntry
        {
            internal borInvoiceItemEntry(DataRow dr, boInvoice.borInvoice parent)
                : base(dr, parent)
            {
            }

            #region Datasource

            /// <summary>
            /// Clears the cached item so the next read of Item loads the item of the new row.
            /// </summary>
            internal override void ReplaceRow(DataRow dr)
            {
                base.ReplaceRow(dr);
                _item = null;
            }


            recItemPO _item;

            /// <summary>
            /// Loaded on first read for an item line with a code; null for any other line.
            /// </summary>
            public recItemPO Item
            {
                get
                {
                    if (_item == null && IsItemEntry)
                        _item = Parent.Business.BRule.DbRul.Record.GetItem(entryID, true, false);
                    return _item;
                }
            }
            /// <summary>
            /// True when the line quantity applies with the sign of its receipt, false when it is
            /// reversed.
            /// </summary>
            internal bool PositiveApplication
            {
                // A credit note takes back what an invoice gave: its quantities count against the receipt reversed.
                get { return Parent.DocType != InvoiceType.Credit; }
            }
            #endregion

            /// <summary>
            /// Any value is written, and the line is recomputed with change reporting.
            /// </summary>
            public void SetUnitCost(Decimal val)
            {
                this.EntryCanEdit("UnitCost");
                Row.BeginEdit();
                unitCost = val;
                RecalculateAmounts(true);
                Row.EndEdit();
                AfterEntryEdit(Text.RECORD_AMT);
            }

            /// <summary>
            /// The rate is a percent, as UnitAmount applies it: 15 lowers a cost of 10 to 8.5.
            /// </summary>
            public void SetLineDiscRate(Double val)
            {
                this.EntryCanEdit("LineDiscRate");
                Row.BeginEdit();
                lineDiscRate = val;
                RecalculateAmounts(true);
                Row.EndEdit();
                AfterEntryEdit(Text.RECORD_AMT);
            }

            /// <summary>
            /// set Item tax Code and get Item tax ID
            /// </summary>

            public void SetItemTaxCode(string val)
            {
                this.EntryCanEdit("ItemTaxCode");
                int itemTaxID = 0;
                if ((val != null) && (val.Length > 0))
                {
                    horItemTax itemTax = Parent.Business.BRule.Shared.ItemTax[val.ToUpper()];
                    if ((itemTax == null) || (itemTax.ID == 0))
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "Code", val), "ItemTaxCode");
                    itemTaxID = itemTax.ID;
                }
                ApplyTax(itemTaxID);
            }

            /// <summary>
            /// 0 removes the tax; any other ID must name a valid tax.
            /// </summary>
            public void SetItemTaxID(int val)
            {
                this.EntryCanEdit("ItemTaxCode");
                if (val != 0)
                {
                    horItemTax item = Parent.Business.BRule.Shared.ItemTax[val];
                    if (item == null || !item.Valid)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "ID", val), "ItemTaxCode");
                }
                ApplyTax(val);
            }

            /// <summary>
            /// Passes false, so the chosen tax stays even for a tax-exempt supplier.
            /// </summary>
            private void ApplyTax(int val)
            {
                this.Row.BeginEdit();
                base.ApplyTaxCode(val, false);           
                this.RecalculateAmounts(true);
                this.Row.EndEdit();
                AfterEntryEdit(Text.RECORD_AMT);            
            }

            /// <summary>
            /// Writes only the flag, with no recalculation and no change notification.
            /// </summary>
            public void SetBIDPrice(bool val)
            {
                this.EntryCanEdit("BIDPrice");
                Row.BeginEdit();
                bidPirce = val;
                Row.EndEdit();
            }

            #region Validation

            /// <summary>
            /// Item edits need an Item entry with a code; anything else throws, naming the field.
            /// </summary>
            private void EntryCanEdit(string fld)
            {
                if (!IsItemEntry)
                    throw new ValidationException("Entry Type must be Item.", fld);
            }

            /// <summary>
            /// Any line other than Text must hold a code before it is saved.
            /// </summary>
            public override void CheckModify()
            {
                base.CheckModify();
                if (EntryType != OrderEntryType.Text && entryID == 0)
                    throw new ValidationException(((SessionRMS)Parent.Business.BRule.Session).TextRms["MSG_NOT_BLANK", "Entry Code"], "EntryCode");

            }

            public override void CheckDelete()
            {
                base.CheckDelete();
            }

            public bool IsItemEntry
            {
                get
                {
                    return (EntryType == OrderEntryType.Item && entryID != 0);
                }
            }

            #endregion

            internal void Recalculate(int mode)
            {
            }

            public string TableName
            {
                get { return "ItemEntry"; }
            }

            /// <summary>
            /// Raises column changes for ItemEntry, then the invoice amount change if the
            /// calculator reported one.
            /// </summary>
            private void AfterEntryEdit(params string[] fields)
            {
                Parent.Business.RaiseColumnChanges(TableName, fields);
                ClearTaxChanged();
            }

        }
    }
}
