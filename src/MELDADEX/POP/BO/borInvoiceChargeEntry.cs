/*
 * Edits one charge line, which holds a charge code (Value entry), a service item or plain text.
 * Setting a code looks the charge or item up, then fills the ID, code, description, quantity 1 and
 * default tax and feeds the new amounts to the tax calculator, all in one row edit; clearing the
 * code zeroes the line. Quantity, cost and tax can change only once the line holds a code. After
 * an edit the line raises column changes under ChargeEntry, followed by an invoice amount change
 * when the calculator reported one.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.POP.DB;
    using MELDADEX.RMSPOP.Common;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    partial class boInvoice
    {
        public class borInvoiceChargeEntry : boInvoice.borInvoiceEntry
        {
            internal borInvoiceChargeEntry(DataRow dr, boInvoice.borInvoice parent)
                : base(dr, parent)
            {
            }

            internal override void ReplaceRow(DataRow dr)
            {
                base.ReplaceRow(dr);
            }

            #region Entry Methods

            /// <summary>
            /// Changing the type first empties the line, so a code of the old type never stays
            /// under the new type.
            /// </summary>
            public void SetEntryType(OrderEntryType val)
            {
                this.EditEntry("EntryType");
                SetEmpty();
                this.entryType = val;
                this.AfterEditEntry("EntryCode");
            }

            /// <summary>
            /// An empty value clears the line. Otherwise the code is looked up according to the
            /// entry type, and a Text line throws because it takes no code.
            /// </summary>
            public void SetEntryCode(string val)
            {
                this.EditEntry("EntryCode");
                if (val == null || val.Length == 0)
                {
                    SetEmpty();
                }
                else
                {
                    switch (EntryType)
                    {
                        case OrderEntryType.Item:
                            recItemPO item = Parent.Business.BRule.DbRul.Record.GetItem(val, false, false);
                            if (item == null || item.ID == 0)
                                throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Code", val), "EntryCode");
                            SetItem(item);
                            break;
                        case OrderEntryType.Value:
                            recCharge charge = Parent.Business.BRule.DbApp.Record.GetCharge(val, 1, false, (SqlConnection)null);
                            if (charge == null || charge.ID == 0)
                                throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Charge", "Code", val), "EntryCode");
                            SetCharge(charge);
                            break;
                        default:
                            throw new ValidationException(string.Format("{0} can't be changed.", "Code"), "EntryCode");
                    }
                }
            }

            /// <summary>
            /// Returns false without any change unless the line is an Item entry; an unknown ID
            /// throws.
            /// </summary>
            public bool SetItemID(Int32 ID)
            {
                if (EntryType != OrderEntryType.Item) return false;
                this.EditEntry("EntryCode");
                recItemPO item = Parent.Business.BRule.DbRul.Record.GetItem(ID, false, false);
                if (item == null || item.ID == 0)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "ID", ID), "EntryCode");
                SetItem(item);
                this.AfterEditEntry("EntryCode");
                return true;
            }

            /// <summary>
            /// Returns false without any change unless the line is a Value entry; an unknown ID
            /// throws.
            /// </summary>
            public bool SetChargeID(Int32 ID)
            {
                if (EntryType != OrderEntryType.Value) return false;
                this.EditEntry("EntryCode");
                recCharge charge = Parent.Business.BRule.DbApp.Record.GetCharge(ID, 0, false, (SqlConnection)null);
                if (charge == null || charge.ID == 0)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Charge", "ID", ID), "EntryCode");
                SetCharge(charge);
                this.AfterEditEntry("EntryCode");
                return true;
            }

            /// <summary>
            /// Charge lines accept only service items; any other item type throws before the row is
            /// touched.
            /// </summary>
            private void SetItem(recItemPO Item)
            {
                if (Item.ItemType != ItemType.Service)
                    throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Type", Item.ItemType), "EntryCode");
                Row.BeginEdit();
                entryID = Item.ID;
                entryCode = Item.ItemLookupCode;
                Description = Item.Description;
                quantity = 1;
                // true asks for the default tax, which drops to none when the supplier is tax
                // exempt.
                ApplyTaxCode(Item.TaxID, true);
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT, "Quantity", "Description", "ItemTaxCode");
            }

            private void SetCharge(recCharge Charge)
            {
                Row.BeginEdit();
                entryID = Charge.ID;
                entryCode = Charge.Code;
                Description = Charge.Name;
                quantity = 1;
                ApplyTaxCode(Charge.TaxID, true);
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT, "Quantity", "Description", "ItemTaxCode");
            }


            /// <summary>
            /// Zeroes the code, quantity, cost and tax and recomputes, so the calculator line drops
            /// to 0; Description is left as it was.
            /// </summary>
            private void SetEmpty()
            {
                Row.BeginEdit();
                entryID = 0;
                entryCode = null;
                quantity = 0;
                unitCost = 0;
                ApplyTaxCode(0, false); // empty tax
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT, "Quantity", "UnitCost", "ItemTaxCode");
                return;
            }

            /// <summary>
            /// A negative quantity throws; 0 is accepted.
            /// </summary>
            public void SetQuantity(Double val)
            {
                this.EditEntryValue("Quantity");
                if (val < 0) throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "Quantity");
                Row.BeginEdit();
                quantity = val;
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT);
            }

            /// <summary>
            /// Recomputes the line with change reporting inside the row edit.
            /// </summary>
            public void SetUnitCost(Decimal val)
            {
                this.EditEntryValue("UnitCost");
                Row.BeginEdit();
                unitCost = val;
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT);
            }

            /// <summary>
            /// Empty input removes the tax; otherwise the code is matched in upper case and must
            /// exist.
            /// </summary>
            public void SetItemTaxCode(string val)
            {
                this.EditEntryValue("ItemTaxCode");
                Int32 _itemTaxID = 0;
                if (val != null && val.Length > 0)
                {
                    horItemTax obj = Parent.Business.BRule.Shared.ItemTax[val.ToUpper()];
                    if (obj == null || obj.ID == 0)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "Code", val), "ItemTaxCode");
                    _itemTaxID = obj.ID;
                }
                this.ApplyTax(_itemTaxID);
            }

            /// <summary>
            /// 0 removes the tax; any other ID must name a valid tax.
            /// </summary>
            public void SetItemTaxID(int val)
            {
                this.EditEntryValue("ItemTaxCode");
                if (val != 0)
                {
                    horItemTax obj = Parent.Business.BRule.Shared.ItemTax[val];
                    if (obj == null || !obj.Valid)
                        throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "ID", val), "ItemTaxCode");
                }
                this.ApplyTax(val);
            }

            /// <summary>
            /// false keeps the chosen tax even for a tax-exempt supplier.
            /// </summary>
            private void ApplyTax(int val)
            {
                Row.BeginEdit();
                ApplyTaxCode(val, false);
                RecalculateAmounts(true);
                Row.EndEdit();
                this.AfterEditEntry(Text.RECORD_AMT);
            }
            #endregion

            #region Validation
            /// <summary>
            /// On a line that already holds a code, changes require a supplier on the invoice; a
            /// blank line needs none.
            /// </summary>
            private void EditEntry(string fld)
            {
                if (!this.IsValueEntry)
                    return;
                Parent.RequireSupplier(fld);
            }

            /// <summary>
            /// Value edits need a code first, so a Text or blank line throws.
            /// </summary>
            private void EditEntryValue(string fld)
            {
                if (this.IsValueEntry)
                    return;
                throw new ValidationException("Entry Type must not be Text.", fld);
            }

            /// <summary>
            /// An Item or Value line without a code fails; Text lines pass.
            /// </summary>
            public override void CheckModify()
            {
                base.CheckModify();
                bool bt1 = EntryType == OrderEntryType.Item && entryID == 0;
                if (bt1)
                    throw new ValidationException(((SessionRMS)Parent.Business.BRule.Session).TextRms["MSG_NOT_BLANK", "Item Code"], "EntryCode");
                bool bt2 = EntryType == OrderEntryType.Value && entryID == 0;
                if (bt2)
                    throw new ValidationException(((SessionRMS)Parent.Business.BRule.Session).TextRms["MSG_NOT_BLANK", "Charge Code"], "EntryCode");
            }

            public override void CheckDelete()
            {
                base.CheckDelete();
            }

            /// <summary>
            /// True for Item and Value entries that hold a code.
            /// </summary>
            public bool IsValueEntry
            {
                get
                {
                    return (EntryType == OrderEntryType.Item || EntryType == OrderEntryType.Value) && entryID != 0;
                }
            }
            #endregion

            internal void Recalculate(int mode)
            {
            }

            public string TableName
            {
                get { return "ChargeEntry"; }
            }

            /// <summary>
            /// ClearTaxChanged adds the invoice amount notification only when the calculator
            /// reported a change.
            /// </summary>
            private void AfterEditEntry(params string[] fields)
            {
                Parent.Business.RaiseColumnChanges(TableName, fields);
                ClearTaxChanged();
            }

        }
    }
}
