/*
 * Handles the item lines of a purchase order. The item collection adds, checks and posts lines,
 * and each item entry loads an item's details into its own row. Entered quantities go through
 * CheckQuantity or CheckItemQuantity into AdjustToMasterPack. That method rounds up to the
 * supplier's master pack and asks for confirmation through the owning BO, or throws when it is not
 * interactive. On the entry side, SetEntryCode, SetItemID and SetItemIDForImport look up the item
 * and may zero its tax ID. LoadItemDetails then checks for duplicates and supplier coverage before
 * filling the row inside one BeginEdit/EndEdit block.
 */
#region namespace references
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.DB;
#endregion

namespace MELDADEX.POP.BO {
		public partial class boOrder : boBase {

				public partial class bocOrderItems : bocBase {

        #region Properties

        #region MaxLineNumber
        /// <summary>
        /// Returns the highest LineNumber among this order's Entry-type lines in the underlying
        /// table; Compute yields DBNull when no row matches, so an order with no entry lines gives
        /// 0.
        /// </summary>
        public int MaxLineNumber {
            get {
                object val = _source.Compute("MAX(LineNumber)", string.Format("OrderID = {0} AND LineType = {1}", order.ID, (int)eLineType.Entry));
                if (Convert.IsDBNull(val)) return 0;
                else return Convert.ToInt32(val);
            }
        }
        #endregion

        #endregion

        #region Methods

        #region ApplyToEachItem
        /// <summary>
        /// Passes the same mode to ApplyItemDefaults on every entry, in collection order.
        /// </summary>
        internal void ApplyToEachItem(int mode) {
            foreach (borOrderItemEntry item in this)
                item.ApplyItemDefaults(mode);
        }
        #endregion

        #region GetMatrixClassID
        /// <summary>
        /// An ID of 0 returns 0 without a lookup; any other ID is resolved through the gateway's
        /// MatrixFindClassID.
        /// </summary>
        public int GetMatrixClassID(int ID) {
            if (ID == 0) return 0;
            else return order.BO.BRule.DbApp.GW.MatrixFindClassID(null, ID);
        }
        #endregion

        #region PostEntries
        /// <summary>
        /// Only Item and StockItem entries are posted with Post2; lines of every other entry type
        /// are left untouched.
        /// </summary>
        internal void PostEntries(boOrderPostMode mode) {
            foreach (borOrderItemEntry entry in this) {
                bool isItem = (entry.EntryType == OrderEntryType.Item || entry.EntryType == OrderEntryType.StockItem);
                if (isItem) entry.Post2(mode);
            }
        }
        #endregion

        #region SetRmsID
        /// <summary>
        /// Looks the row up by primary key; an unknown lineID is ignored without error, so nothing
        /// signals that no line was updated.
        /// </summary>
        internal void SetRmsID(int lineID, int poId) {
            DataRow dr = _source.Rows.Find(lineID);
            if (dr != null)
                dr["RmsID"] = poId;
        }
        #endregion

        #region CheckQuantity
        /// <summary>
        /// Negative quantities are rejected before the item lookup, while zero passes. A warning of
        /// 1 returns qty unchanged, 0 runs the adjustment with confirmation questions, and any
        /// other value runs it non-interactively. assignSerialNo becomes the usePurchaseUOM flag of
        /// AdjustToMasterPack.
        /// </summary>
        internal double CheckQuantity(int itemId, double qty, Boolean assignSerialNo, int warning) {
            if (qty < 0) throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "Quantity");
            recItemPO item = order.BO.BRule.DbRul.Record.GetItem(itemId, false, false);
            if ((item == null) || (item.ID == 0)) throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "ID", itemId), null);
            if (warning != 1) return AdjustToMasterPack(item, qty, assignSerialNo, warning == 0);
            else return qty;
        }
        #endregion

        #region CheckItemQuantity
        /// <summary>
        /// Same flow as CheckQuantity for a record already loaded. A missing item or item ID 0
        /// raises ArgumentNullException here rather than ValidationException, and is checked before
        /// the quantity.
        /// </summary>
        internal double CheckItemQuantity(recItemPO item, double qty, Boolean assignSerialNo, int warning) {
            if ((item == null) || (item.ID == 0)) throw new System.ArgumentNullException("item");
            if (qty < 0) throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "Quantity");
            if (warning != 1) return AdjustToMasterPack(item, qty, assignSerialNo, warning == 0);
            else return qty;

        }
        #endregion

        #region AdjustToMasterPack
        private double AdjustToMasterPack(recItemPO item, double qty, Boolean usePurchaseUOM, Boolean confirm) {
            // In confirm mode an order that is not ready for entry cancels at once; otherwise
            // TestOrderEntryOK is left to decide.
            if (confirm) {
                if (order.IsOrderEntryOK == false) throw new CancellException(null);
            } else {
                order.TestOrderEntryOK();
            }

            // A supplier cost record with an ID enables the master-pack check; without one, only
            // the supplier-carry check below can apply.
            recSupplierItem scost = order.LoadCostCalc(item);
            if (scost != null && scost.ID != 0) {
                // Rounding happens only for a nonzero quantity, with ItemCheckMPQ enabled in the
                // session config and a nonzero master pack, so a zero quantity is returned as is.
                if (qty != 0 && order.BO.BRule.Session.Config.ItemCheckMPQ && scost.MasterPackQuantity != 0) {
                    int uom;
                    double factor = 1;
                    // factor stays 1 unless the purchase UOM is requested, in which case GetUOM
                    // supplies how many base units one purchase unit holds.
                    if (usePurchaseUOM) item.GetUOM(item.PurchaseUOM, out uom, out factor);
                    // Master pack converted to the quantity's unit and rounded up: MPQ 12 with
                    // factor 5 gives peru = ceil(2.4) = 3, and with factor 1 gives 12.
                    double peru = Math.Ceiling(scost.MasterPackQuantity / factor);
                    // Rounds qty up to the next whole multiple of peru: with peru 12, qty 30 gives
                    // 12 * ceil(2.5) = 36; with peru 3, qty 7 gives 9.
                    double mpq = peru * Math.Ceiling(qty / peru);
                    if (mpq != qty) {
                        // Yes replaces qty with the rounded value, No (the default) keeps the
                        // entered quantity, and Cancel throws CancellException.
                        if (confirm) {
                            boConfirmActionEventArgs args = new boConfirmActionEventArgs("IE-MP",
                                                                                        string.Format("Quantity is not in Supplier's MPQ. Change to {0}?", mpq),
                                                                                        MessageBoxButtons.YesNoCancel, DialogResult.No);
                            order.BO.RaiseConfirmAction(args);
                            if (args.Result == DialogResult.Cancel) throw new CancellException(null);
                            if (args.Result == DialogResult.Yes) qty = mpq;
                        } else {
                            // Without confirmation, any quantity that is not a whole multiple is
                            // rejected rather than silently rounded.
                            throw new ValidationException(string.Format("Quantity is not in Supplier's MPQ."));
                        }
                    }
                }
            } else if ((order.BO.Current.Supplier != null) && (order.BO.Current.Supplier.ID > 0)) {
                // The question is asked, or the non-interactive branch throws, only when a supplier
                // is chosen, so with no supplier the quantity passes unchanged.
                if (confirm) {
                    boConfirmActionEventArgs args = new boConfirmActionEventArgs("OH-SI",
                                                                                string.Format("The selected supplier does not carry item {0}. Continue?", item.ItemLookupCode),
                                                                                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.DialogResult.OK);
                    order.BO.RaiseConfirmAction(args);
                    if (args.Result != DialogResult.OK) throw new CancellException(null);
                } else {
                    throw new ValidationException(string.Format("The selected supplier does not carry item {0}.", item.ItemLookupCode));
                }
            }
            // Returns the entered quantity, or the rounded one if the user accepted it.
            return qty;
        }

        #endregion

        #region BatchAdd
        /// <summary>
        /// A non-positive qty adds nothing and returns 0. Otherwise the ID of the touched or
        /// created line is returned, and 0 means no line was used.
        /// </summary>
        public int BatchAdd(int mode, recItemPO item, double qty, int lineno, int warning) {
            if (qty <= 0) return 0;
            // Looks for an existing Entry line for the same item so repeated adds increase it
            // instead of creating duplicates; only the first match is used.
            DataRow[] drs = _source.Select(string.Format("OrderID = {0} AND EntryType = {1} AND EntryID = {2} AND LineType = {3}",
                                                  order.ID, (int)OrderEntryType.Item, item.ID, (int)eLineType.Entry));
            if (drs != null && drs.Length > 0) {
                // Binding makes the found row Current; if that fails nothing changes and 0 is
                // returned.
                if (!TryBindRow(drs[0])) return 0;
                if (mode == 0) {
                    // qty is divided by QtyPerUOM to put it in the line's unit, so adding 24 to a
                    // line with QtyPerUOM 12 raises Quantity by 2. Mode 0 changes the ordered
                    // quantity, and any other mode changes QtyToReceive through the serial check.
                    // This path does not go through AdjustToMasterPack.
                    Current.ApplyQtyToReceive(Current.ValidateQuantity(Current.Quantity + (qty / Current.QtyPerUOM), warning));
                } else {
                    Current.StoreQtyToReceive(Current.ValidateSerialQty(Current.QtyToReceive + (qty / Current.QtyPerUOM)));
                }
                return Current.ID;
            }
            // A new line is created at lineno. Its quantity goes through CheckItemQuantity with
            // assignSerialNo false, so any master-pack rounding uses factor 1. The line is saved
            // before its ID is returned, and a failed Init returns 0.
            if (Init(lineno)) {
                Current.LoadItem(item, CheckItemQuantity(item, qty, false, warning), false, mode);
                Save(true);
                return Current.ID;
            }
            return 0;
        }
        #endregion

        #endregion
    }

    #region class borOrderItemEntry
    public partial class borOrderItemEntry : borOrderEntry {
        #region Fields
        #region Child BOs
        /// <summary>
        /// Created in the constructor for each entry and exposed through both Serials and
        /// EntrySerials.
        /// </summary>
        private bocItemSerials serials = null; // own child BO
        #endregion
        #region Related DBRs
        /// <summary>
        /// Filled lazily by Item, set directly by LoadItemDetails, and cleared by ReplaceRow so a
        /// swapped row never shows the previous row's item.
        /// </summary>
        private recItemPO cachedItem = null; // item related DBR

        #endregion

        #region HE Data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataTable guidanceTable = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataTable salesHistoryTable = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataTable costTable = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataTable discountTable = null;

        private const string ItemEntryLabel = "ItemEntry";
        #endregion
        #endregion

        #region Constructors/Destructor and Init

        public borOrderItemEntry(DataRow dr, boOrder.borOrder parent)
            : base(dr, parent) {
            serials = new bocItemSerials(this);
        }

        #endregion

        #region Methods

        #region ReplaceRow override
        /// <summary>
        /// Clearing after the base swap forces the next Item read to reload from the new row's
        /// EntryID.
        /// </summary>
        internal override void ReplaceRow(DataRow _dr) {
            base.ReplaceRow(_dr);
            cachedItem = null;
        }
        #endregion

        #endregion

        #region Properties

        #region Item

        public recItemPO Item {
            get {
                // Only Item entries with a nonzero EntryID load a record; matrix or empty lines
                // return null. The second GetItem argument is true here, where SetItemID passes
                // its Inactive flag.
                if (cachedItem == null && EntryType == OrderEntryType.Item && EntryID != 0) cachedItem = Parent.BO.BRule.DbRul.Record.GetItem(EntryID, true, false);
                return cachedItem;
            }
        }
        #endregion

        #region Serials
        public bocItemSerials Serials {
            get { return serials; }
        }
        #endregion

        #region ItemSupplier - internal Supplier Item Cost calculator
        /// <summary>
        /// Belongs to the parent BO, so all entries share one calculator; LoadItemDetails
        /// reinitializes it for each item, and its state reflects the last item loaded.
        /// </summary>
        internal hoItemSupplier ItemSupplier {
            get { return Parent.BO.itemSupplier; }
        }
        #endregion

        #region EntrySerials (override)
        protected override bocItemSerials EntrySerials {
            get { return Serials; }
        }
        #endregion

        #endregion

        #region SetEntryType, SetEntryCode, SetItemId
        #region SetEntryType
        /// <summary>
        /// Refused once the line is received or invoiced. The line is cleared before the type
        /// changes, so values from the old type do not carry over.
        /// </summary>
        public void SetEntryType(OrderEntryType val) {
            CheckNoReceivedOrInvoiced("EntryType");
            ClearLine();
            EntryType = val;
            UpdateTableFields(new string[] { "EntryCode" });
        }
        #endregion
        #region SetEntryCode
        /// <summary>
        /// A null or empty code clears the line. Item codes load item details, and matrix codes
        /// must resolve to an InvItemMatrix or InvLotMatrix class. Any other entry type cannot take
        /// a code.
        /// </summary>
        public void SetEntryCode(string val, Boolean allowDoNotOrder) {
            CheckNoReceivedOrInvoiced("EntryCode");
            bool code_null = (val == null || val.Length == 0);
            if (code_null) {
                ClearLine();
                return;
            }
            OrderEntryType otype = EntryType;
            switch (otype) {
                case OrderEntryType.Item:
                    recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(val, false, allowDoNotOrder);
                    if (item == null || item.ID == 0) throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "Code", val), "EntryCode");
                    if (IsTaxExempt(item)) item.TaxID = 0;
                    // Passes no quantity, so the supplier minimum order or 1 is used, and the
                    // duplicate question is not suppressed.
                    this.LoadItemDetails(item, null, null, false);
                    return;
                case OrderEntryType.Matrix:
                    recItemClass mclass = Parent.BO.BRule.DbRms.Record.GetItemClass(val, 1, null);
                    if (mclass == null || mclass.ID == 0 || (mclass.ClassType != ItemClassType.InvItemMatrix && mclass.ClassType != ItemClassType.InvLotMatrix)) throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Matrix", "Code", val), "EntryCode");
                    this.ApplyItemClass(mclass);
                    return;
                default:
                    throw new ValidationException(string.Format("{0} can't be changed.", "Code"), "EntryCode");
            }
        }
        #endregion
        #region SetItemID
        /// <summary>
        /// Returns false without changes for lines that are not Item entries; an unknown ID throws
        /// ValidationException instead of returning.
        /// </summary>
        public bool SetItemID(int ID, double? _quantityInvOff, Boolean allowDoNotOrder = false, Boolean Inactive = false,bool isTransferOrder = false) {
            if (EntryType != OrderEntryType.Item) return false;
            CheckNoReceivedOrInvoiced("EntryCode");
            recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(ID, Inactive, allowDoNotOrder);
            if (item == null || item.ID == 0) throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Item", "ID", ID), "EntryCode");
            if (IsTaxExempt(item)) item.TaxID = 0;
            this.LoadItemDetails(item, _quantityInvOff);
            UpdateTableFields(new string[] { "EntryCode" });
            return true;
        }
        #endregion

        #region SetItemIDForImport
        /// <summary>
        /// Reports outcomes as codes: -3 for a line that is not an Item entry, -4 for an unknown
        /// item, and 1 on success. CheckNoReceivedOrInvoiced and LoadItemDetails can still throw. A
        /// given cost overrides the unit cost and skips the supplier-carry question, and
        /// allowDuplicate skips the duplicate question.
        /// </summary>
        public int SetItemIDForImport(int ID, double? _quantityInvOff, Boolean allowDoNotOrder = false, Boolean Inactive = false, double? cost = null, Boolean allowDuplicate = false) {
            if (EntryType != OrderEntryType.Item) return -3;
            CheckNoReceivedOrInvoiced("EntryCode");
            recItemPO item = Parent.BO.BRule.DbRul.Record.GetItem(ID, Inactive, allowDoNotOrder);
            if (item == null || item.ID == 0) return -4;
            if (IsTaxExempt(item)) item.TaxID = 0;
            bool useParentTax = IsTaxExempt(item);
            if (useParentTax) item.TaxID = 0;
            this.LoadItemDetails(item, _quantityInvOff, cost, allowDuplicate);
            UpdateTableFields(new string[] { "EntryCode" });
            return 1;
        }
        #endregion
        #endregion

        #region IsTaxExempt
        /// <summary>
        /// True only for Rcpt_SE or Return_SE documents whose item supplier exists and either is
        /// tax exempt, or sits on an order with no supplier or with a nonzero OtherStoreId. Callers
        /// then zero the item's TaxID. The supplier record is read without a null check.
        /// </summary>
        private bool IsTaxExempt(recItemPO item) {
            bool _docType = Parent.DocType == PurchaseOrderType.Rcpt_SE || Parent.DocType == PurchaseOrderType.Return_SE;
            bool _condition = Parent.SupplierID == 0 || Parent.OtherStoreId != 0;
            recSupplierPO supp = Parent.BO.BRule.DbRul.Record.GetSupplier(item.SupplierID, 0);

            return (_docType && _condition && supp.ID != 0 && !supp.TaxExempt) || (_docType && (supp.ID != 0 && supp.TaxExempt));
        }
        #endregion

        #region LoadItemDetails
        private void LoadItemDetails(recItemPO item, double? _quantityInvOff, double? cost = null, Boolean allowDuplicate = false) {
            ItemSupplier.Initialize(item.ID, Parent.SupplierID, Parent.CurrencyID, Parent.ExchangeRate, Parent.OrderDate, item);

            // Line Dup->
            DataRow[] drs = EntryTable.Select(string.Format("OrderID = {0} AND EntryType = {1} AND EntryID = {2} AND LineType = {3}",
                                                      Parent.ID, (int)EntryType, item.ID, (int)eLineType.Entry));
            // On a duplicate, Yes adds a second line. No throws ReturnValueException carrying the
            // existing line's ID so the caller can put the quantity there, and Cancel throws
            // CancellException for EntryCode.
            if (drs != null && drs.Length > 0 && (!allowDuplicate)) {
                boConfirmActionEventArgs args = new boConfirmActionEventArgs("IE-DI",
                                                                string.Format("Duplicate item {0}. Add to Order?", item.ItemLookupCode),
                                                                MessageBoxButtons.YesNoCancel, DialogResult.No);
                Parent.BO.RaiseConfirmAction(args);
                switch (args.Result) {
                    case DialogResult.No: // assign Qty to duped line
                        throw new ReturnValueException(null, (int)drs[0]["ID"]);
                    case DialogResult.Cancel:
                        throw new CancellException("EntryCode");
                }
            }
            // The supplier-carry question is asked only when the order has a supplier and no
            // explicit cost was given; OK continues, and anything else cancels.
            if (Parent.SupplierID > 0) {
                ItemSupplier.Initialize(item.ID, Parent.SupplierID, Parent.CurrencyID, Parent.ExchangeRate, Parent.OrderDate, item);
                if (ItemSupplier.SupplierItem == null && cost == null) {
                    boConfirmActionEventArgs args = new boConfirmActionEventArgs("IE-SI",
                                                            string.Format("The selected supplier does not carry item {0}. Continue?", item.ItemLookupCode),
                                                            MessageBoxButtons.OKCancel, DialogResult.OK);
                    Parent.BO.RaiseConfirmAction(args);
                    if (args.Result != DialogResult.OK) throw new CancellException("EntryCode");
                }
            }
            // Line Dup<-
            // assign item
            cachedItem = item;
            // All row changes stay inside one edit so the row commits once, after
            // RecalculateAmounts has run.
            Row.BeginEdit();
                DepartmentID = item.DepartmentID;
                DepartmentCode = item.DepartmentCode;
                DepartmentName = item.DepartmentName;
                CategoryIDInternal = item.CategoryID;
                CategoryCode = item.CategoryCode;
                CategoryNameInternal = item.CategoryName;

                EntryIDInternal = item.ID;
                EntryCode = item.ItemLookupCode;
                ItemType = item.ItemType;
                Description = item.Description;
                IsWholeNumber = item.IsWholeNumber;
                Price = Convert.ToDouble(item.Price);
                Inactive = Convert.ToInt16(item.Inactive);
                // Runs before the quantity and cost block, which reads QtyPerUOM and UOMID.
                SetUOMDetails(item.PurchaseUOM);
                ApplyItemTax(item.TaxID, true);
                if (ItemSupplier.SupplierItem != null) {
                    // Takes the larger of the given quantity and the supplier's minimum order, or
                    // the minimum when none or NaN is given. For example, given 5 with minimum 10
                    // gives 10, MPQ 12 then gives 12, and QtyPerUOM 6 gives ceil(12/6) = 2.
                    Quantity = _quantityInvOff != null && !double.IsNaN(Convert.ToDouble(_quantityInvOff)) ? (((double)_quantityInvOff > ItemSupplier.SupplierItem.MinimumOrder) ? (double)_quantityInvOff : ItemSupplier.SupplierItem.MinimumOrder) : ItemSupplier.SupplierItem.MinimumOrder;
                    double _mpq = ItemSupplier.SupplierItem.MasterPackQuantity;
                    OrderNumber = ItemSupplier.SupplierItem.ReorderNumber;
                    if (_mpq != 0 && Parent.BO.BRule.Session.Config.ItemCheckMPQ) Quantity = _mpq * Math.Ceiling(Quantity / _mpq);
                    if (QtyPerUOM != 1) Quantity = Math.Ceiling(Quantity / QtyPerUOM);
                    MPQ = ItemSupplier.SupplierItem.MasterPackQuantity;
                } else {
                    // Without a supplier item, the given quantity is kept as is, defaulting to 1.
                    Quantity = _quantityInvOff != null && !double.IsNaN(Convert.ToDouble(_quantityInvOff)) ? (double)_quantityInvOff : 1;
                }
                ItemRestockLevel = item.RestockLevel;
                ItemReorderPoint = item.ReorderPoint;
                ItemQtyOnHandInternal = item.Quantity;
                // An explicit cost overrides FindCost, which looks at UOM, quantity and whether
                // the BO views amounts in local currency; the discount always comes from
                // FindDiscount.
                UnitCost = cost != null ? (decimal)cost.Value : ItemSupplier.FindCost(UOMID, Quantity, QtyPerUOM, Parent.BO.ViewInLocalCurrency);
                LineDiscRateInternal = ItemSupplier.FindDiscount(UOMID, Quantity, QtyPerUOM);
            BIDPriceInternal = false;
            RecalculateAmounts(true);
            Row.EndEdit();
            // Names each field the load changed so bound displays refresh.
            UpdateTableFields(new string[] {  "ExtAmount",
                                           "Description",
                                           "ItemType",
                                           "UOM",
                                           "OrderNumber",
                                           "Quantity",
                                           "UnitCost",
                                           "LineDiscRate",
                                           "ItemTaxCode",
                                           "BIDPrice"
                                       }
                               );
        }
        #endregion
    }
    #endregion
		}
}
