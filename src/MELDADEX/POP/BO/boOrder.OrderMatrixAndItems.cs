/*
 * Copies header data from one order into another, maps the order's item lines into a quantity
 * matrix and back, validates matrix quantities, and converts line unit costs between foreign and
 * local currency. It also manages the order's item lines, which live in the shared "OrderEntry"
 * DataTable. The borOrder side keeps its TaxCalc in step after each change, and RefreshFields
 * clears the cached items total before column-change notifications go out. The bocOrderItems side
 * keeps one current entry. Init, Load, LoadMatrix, Copy and FindByLineNumber set it, and Save and
 * Delete then act on it. New entries stay detached until Save adds their row, and Delete records
 * persisted lines so their committed quantities can be reverted later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Forms;
using MELDADEX.POP.DB;
using MELDADEX.POP.Common;

namespace MELDADEX.POP.BO
{
    public partial class boOrder : boBase
    {
        public partial class borOrder : borOrderBase, biMatrixEdit, IPurchaseOrder, IPurchaseOrderV2
        {
            #region Private

            /// <summary>
            /// Copies the header inside one BeginEdit/EndEdit on Row, so listeners see a single
            /// edit, and only then rescales TaxCalc with the new exchange rate.
            /// </summary>
            internal void CopyFrom(boOrder.borOrder supplier)
            {
                #region Source

                Row.BeginEdit();
                
                // Supplier fields are taken only when this order has no supplier yet, so an order
                // that already has one keeps its own supplier, code, name and tax-exempt flag.
                if (SupplierID == 0)
                {
                    SupplierID = supplier.SupplierID;
                    SupplierCode = supplier.SupplierCode;
                    SupplierName = supplier.SupplierName;
                    SupplierTaxExempt = supplier.SupplierTaxExempt;
                }
                LocationType = supplier.LocationType;
                LocationID = supplier.LocationID;
                LocationCode = supplier.LocationCode;
                Reference = supplier.Reference;
                AddrTo = supplier.AddrTo;
                ShipTo = supplier.ShipTo;
                PurchaserID = supplier.PurchaserID;
                PurchaserCode = supplier.PurchaserCode;
                PurchaserName = supplier.PurchaserName;
                Requisitioner = supplier.Requisitioner;
                ShipViaID = supplier.ShipViaID;
                ShipViaCode = supplier.ShipViaCode;
                ShipViaName = supplier.ShipViaName;
                FOBPoint = supplier.FOBPoint;
                Freight = supplier.Freight;
                PayTermID = supplier.PayTermID;
                PayTermCode = supplier.PayTermCode;
                PayTermName = supplier.PayTermName;
                InvDiscMode = supplier.InvDiscMode;
                InvDiscValue = supplier.InvDiscValue;
                iOtherStoreId = supplier.OtherStoreId;
                
                CurrencyID = supplier.CurrencyID;
                CurrencyCode = supplier.CurrencyCode;
               
                // update the exchangerate column if needed
                if (CurrencyID == 0)
                {
                    // Currency ID 0 means no foreign currency, so amounts are unscaled with a rate
                    // of 1 and no cached currency info.
                    currencyInfo = null;
                    ExchangeRate = 1;
                }
                else
                {
                    currencyInfo = BO.BRule.Shared.Currency[CurrencyID];
                    ExchangeRate = currencyInfo.ExchangeRate;
                }

                Row.EndEdit();

                // Scaling runs before the discount, so the invoice discount copied above is
                // applied to amounts already expressed at the new rate.
                TaxCalc.SetScaleFactorAndRecalculate(ExchangeRate, true);
                TaxCalc.SetDiscountAndRecalculate(InvDiscMode, InvDiscValue);

                #endregion
            }

            /// <summary>
            /// Each argument is a column name of the "Order" table, and change notifications are
            /// raised for those columns.
            /// </summary>
            internal void RefreshFields(params string[] a)
            {
                // Clears the cached items total first, so a listener that reads it recomputes it
                // after the change.
                cachedItemsTotal = null;
                
                BO.RaiseColumnChanges(TableName, a);
            }

            #endregion

            public string TableName
            {
                get { return "Order"; }
            }

            /// <summary>
            /// Adds each item line's quantity to the matrix pointer for its EntryID: mode 0 uses
            /// Quantity, any other mode uses QtyToReceive. When several lines share one pointer,
            /// one becomes the reference (RefID) and the rest are added with AddRef. A positive ID
            /// beats a non-positive one, the smallest positive ID wins, and among non-positive IDs
            /// the one closest to zero wins. Value ends as the total and Value1 as the total minus
            /// the reference line's quantity.
            /// </summary>
            public bool LoadMatrix(horMatrix matrix, int mode)
            {
                int maxLineNumber = 0;
                horMatrixPointer ptr;
                foreach (borOrderItemEntry entry in Items)
                {
                    if (entry.IsItemEntry && (ptr = matrix.GetPointer(entry.EntryID)) != null)
                    {
                        double quantity;
                        if (mode == 0)
                            quantity = entry.Quantity;
                        else
                            quantity = entry.QtyToReceive;
                        bool becomesReference = false;
                        if (ptr.RefID != 0)
                        {
                            if (entry.ID <= 0)
                            {
                                if (ptr.RefID < 0 && entry.ID > ptr.RefID)
                                    becomesReference = true;
                            }
                            else if (ptr.RefID > 0)
                            {
                                if (entry.ID < ptr.RefID)
                                    becomesReference = true;
                            }
                            else
                                becomesReference = true;
                        }
                        else
                            becomesReference = true;
                        // Example: lines ID 5 qty 3, ID 8 qty 2, ID 2 qty 4 give, in turn, Ref 5
                        // Value 3 Value1 0, then Value 5 Value1 2, then Ref 2 Value 9 Value1 5.
                        ptr.Value += quantity;
                        if (becomesReference)
                        {
                            if (ptr.RefID != 0)
                                ptr.AddRef(ptr.RefID);
                            // Value already includes this quantity, so subtracting it leaves
                            // Value1 as the sum of the quantities of every other line on this
                            // pointer.
                            ptr.Value1 = ptr.Value - quantity;
                            ptr.RefID = entry.ID;
                        }
                        else
                        {
                            ptr.AddRef(entry.ID);
                            ptr.Value1 += quantity;
                        }
                    }
                    // The matrix header line itself supplies the matrix's RefID and line number.
                    if (entry.EntryType == OrderEntryType.Matrix && entry.EntryID == matrix.ID)
                    {
                        matrix.RefID = entry.ID;
                        matrix.LineNumber = entry.LineNumber;
                    }
                    if (entry.LineNumber > maxLineNumber)
                        maxLineNumber = entry.LineNumber;
                }
                if (matrix.RefID == 0)
                    matrix.LineNumber = maxLineNumber + 1;
                return true;
            }

            public bool SaveMatrix(horMatrix matrix, int mode)
            {
                return aoOrder.ApplyMatrixToOrderItems(BO, matrix, mode);
            }

            /// <summary>
            /// ID 0, or an ID that does not load as an item line of this order, returns val
            /// unchanged. A successful Load also moves Items.Current to that line. Mode 0 validates
            /// the ordered quantity, with flag 1 passed to suppress warnings, and any other mode
            /// validates the serial quantity.
            /// </summary>
            public double TestMatrixQty(int ID, int mode, double val, bool nowarning)
            {
                double result;
                if (ID == 0)
                    result = val;
                else if (!Items.Load(ID))
                    result = val;
                else if (mode == 0)
                    result = Items.Current.ValidateQuantity(val, nowarning ? 1 : 0);
                else
                    result = Items.Current.ValidateSerialQty(val);
                return result;
            }

            /// <summary>
            /// Unlike TestMatrixQty, mode is not used here; the check goes straight to
            /// Items.CheckQuantity.
            /// </summary>
            public double TestMatrixItem(int ID, int mode, double val, bool nowarning)
            {
                return Items.CheckQuantity(ID, val, true, nowarning ? 1 : 0);
            }

            public string Title
            {
                get
                {
                    // Shows the localized document type, then "Order", then the order number, or
                    // the localized new-document text while ID is 0.
                    return string.Format("{0} {1} - {2}", BO.BRule.Session.TextOpt["order_doctype", DocType], "Order", ID != 0 ? Number : ((SessionRMS)BO.BRule.Session).TextRms["TXT_NEW"]);
                }
            }

            /// <summary>
            /// Loads the supplier item related to the item
            /// and calculates proposed cost
            /// </summary>
            /// <param name="item">Item to calculate cost for</param>
            /// <returns>supplier item</returns>
            public recSupplierItem LoadCostCalc(recItemPO item)
            {
                // A null item raises ArgumentException, not ArgumentNullException.
                if (item == null)
                    throw new ArgumentException("item");

                // CostCalc is re-initialized from this order's supplier, currency, rate and order
                // date each time, so the returned SupplierItem reflects the current header.
                CostCalc.Initialize(item.ID, SupplierID, CurrencyID, ExchangeRate, OrderDate, item);
                return CostCalc.SupplierItem;
            }
            #region IPurchaseOrder Implementation

            public CostDistributionMethod CostDistributionMethod
            {
                get { return costDistributionMethod; }
                set { costDistributionMethod = value; }
            }

            #endregion

            #region IPurchaseOrderV2 Implementation

            /// <summary>
            /// Guids are appended as given, with no duplicate check.
            /// </summary>
            public void AddToDeletedPurchaseOrderEntrySyncGuids(IEnumerable<Guid> syncguids)
            {
                deletedPurchaseOrderEntryGuids.AddRange(syncguids);
            }
            public void AddToDeletedPOD_OrderEntrySyncGuids(IEnumerable<Guid> syncguids)
            {
                deletedPodOrderEntryGuids.AddRange(syncguids);
            }

            /// <summary>
            /// Reverses committed quantities for lines removed by Delete, which stores each as an
            /// (EntryID, QtyToReceive) tuple. Example: a tuple (12, 4) calls UpdateItemQtyCommited
            /// with -4 for entry 12. All updates share one transaction on cn, which must already be
            /// open.
            /// </summary>
            public void RevertItemQtyCommited(SqlConnection cn)
            {
                using (SqlTransaction tran = cn.BeginTransaction())
                {
                    try
                    {
                        //Tuple<EntryID, QtyToReceive>
                        foreach (Tuple<Int32, Double> item in DeletedEntryIDs)
                        {
                            //Negate the entry
                            BO.BRule.DbApp.DO.RmsOrder.UpdateItemQtyCommited(tran, -item.Item2, item.Item1);
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failed update rolls back every earlier one in the loop, and the
                        // exception is rethrown to the caller.
                        tran.Rollback();
                        throw ex;
                    }
                }
            }

            #region ReCalcV2
            /// <summary>
            /// Converts every item and charge line's unit cost and unit amount with the order's
            /// ExchangeRate: foreign to local when convertToLocal is true, otherwise local to
            /// foreign. The TaxCalc entry's values are preferred over the line's own.
            /// </summary>
            public void ReCalcUnitCostV2(bool convertToLocal, bool forceConvert = false)
            {
                horTaxSourceEntryBase entry;

                Action<horTaxSourceEntryBase, borOrderEntry> convertLine =
                    (e, z) =>
                    {
                        decimal cost;
                        decimal amt;

                        // With no TaxCalc entry, the line is converted from its own values only
                        // when forceConvert is set; otherwise its UnitCostRMS is reset to zero.
                        if (e != null || forceConvert)
                        {
                            cost = e != null ? e.UnitCost : z.UnitCost;
                            amt = e != null ? e.UnitAmount : z.UnitAmount;

                            if (convertToLocal)
                            {
                                cost = BO.BRule.Shared.Currency.ExchangeAmtFCtoLC(Convert.ToDecimal(ExchangeRate), cost);
                                amt = BO.BRule.Shared.Currency.ExchangeAmtFCtoLC(Convert.ToDecimal(ExchangeRate), amt);
                            }
                            else
                            {
                                cost = BO.BRule.Shared.Currency.ExchangeAmtLCtoFC(Convert.ToDecimal(ExchangeRate), cost);
                                amt = BO.BRule.Shared.Currency.ExchangeAmtLCtoFC(Convert.ToDecimal(ExchangeRate), amt);
                            }

                            // UnitCost is set before RecalculateAmounts so the line's amounts use
                            // the converted cost. UnitCostRMS comes from the converted amount,
                            // rounded to CostDigits.
                            z.UnitCost = cost;
                            z.RecalculateAmounts(false);
                            z.UnitCostRMS = Math.Round(amt, CurrencyDecimals.CostDigits);
                        }
                        else
                        {
                            z.UnitCostRMS = decimal.Zero;
                        }
                    };


                // Lines are matched to TaxCalc entries by their line ID.
                foreach (borOrderItemEntry item in itemList)
                {
                    entry = TaxCalc.GetEntry(item.ID);
                    convertLine(entry, item);
                }

                foreach (borOrderChargeEntry charge in chargeList)
                {
                    entry = TaxCalc.GetEntry(charge.ID);
                    convertLine(entry, charge);
                }


                // Totals are recomputed, and ExtAmount is refreshed so the cached items total is
                // cleared before listeners read it.
                CalcTotalV2();
                RefreshFields("ExtAmount");


            }

            public void CalcTotalV2()
            {
                // A void order keeps its totals as they are; TaxCalc is not recalculated.
                if (OrderStatus == POAndTransferOrderStatus.Void)
                    return;

                TaxCalc.RecalculateAll();
            }

            #endregion

            #endregion
        }


        public partial class bocOrderItems : bocBase
        {
            #region Private

            /// <summary>
            /// The parent order, which provides the DataSet, the order ID and the TaxCalc used by
            /// these methods.
            /// </summary>
            private borOrder order;
            /// <summary>
            /// The single cursor that the load and init methods set and that Save and Delete act
            /// on.
            /// </summary>
            private borOrderItemEntry current;

            internal bocOrderItems(borOrder parent)
            {
                order = parent;
            }

            /// <summary>
            /// The whole shared entry table, holding rows of any order and line type, which is why
            /// the bind methods filter by OrderID and LineType.
            /// </summary>
            private DataTable _source
            {
                get { return order.BO.Storage.Tables["OrderEntry"]; }
            }

            #endregion

            #region Implementation

            /// <summary>
            /// Only this order's rows reached through its "ItemEntry" relation.
            /// </summary>
            internal override DataRow[] Rows
            {
                get { return order.Row.GetChildRows("ItemEntry"); }
            }

            internal override borBase CreateRecord(DataRow r)
            {
                return new borOrderItemEntry(r, order);
            }

            #endregion

            public borOrderItemEntry Current
            {
                get { return current; }
            }

            /// <summary>
            /// Adds the new row straight away, without the confirmation, licence check and
            /// recalculation that Save performs.
            /// </summary>
            internal bool TryAddRow(int lineNumber)
            {
                if (!Init(lineNumber))
                    return false;

                _source.Rows.Add(current.Row);

                return true;
            }

            /// <summary>
            /// Adds the record's row with no checks and always returns true.
            /// </summary>
            public bool Add(borOrderItemEntry record)
            {
                _source.Rows.Add(record.Row);
                return true;
            }

            /// <summary>
            /// Makes the line of this order with the given line number current; false when there is none.
            /// </summary>
            internal bool FindByLineNumber(int lineNumber)
            {
                // Walks the relation rows in order, and the first match wins when line numbers
                // repeat. Load then re-checks order and line type.
                foreach (DataRow row in Rows)
                    if ((int)row["LineNumber"] == lineNumber)
                        return Load((int)row["ID"]);
                return false;
            }

            #region Initialize

            /// <summary>
            /// The row comes from NewRow and stays detached until added. The entry is marked
            /// Temporary and inherits the parent's OrderID and StoreID.
            /// </summary>
            public borOrderItemEntry InitializeOrderItemEntry(int lineNumber)
            {
                borOrderItemEntry newEntry = new borOrderItemEntry(_source.NewRow(), order);
                newEntry.OrderID = order.ID;
                newEntry.StoreID = order.StoreID;
                newEntry.LineType = OrderLineType.Item;
                newEntry.EntryType = OrderEntryType.Temporary;
                newEntry.LineNumber = lineNumber;
                return newEntry;
            }
            
            /// <summary>
            /// The new entry is never null, so Init always returns true.
            /// </summary>
            public bool Init(int lineNumber)
            {
                borOrderItemEntry newEntry = InitializeOrderItemEntry(lineNumber);
                
                current = newEntry;

                return current != null;
            }

            #endregion

            /// <summary>
            /// If current already has this ID it is reused without a lookup. Otherwise Rows.Find
            /// searches the table's primary key, and the row is bound only if it is an item line of
            /// this order.
            /// </summary>
            public bool Load(int ID)
            {
                bool loaded;
                if (current != null && current.ID == ID)
                    loaded = true;
                else
                {
                    DataRow row = _source.Rows.Find(ID);
                    if (row == null)
                        loaded = false;
                    else
                        loaded = TryBindRow(row);
                }
                return loaded;
            }

            /// <summary>
            /// Binds the row first, then loads GMROI data for its EntryID and OrderID and copies
            /// the four result sets onto current.
            /// </summary>
            public bool LoadGMROI(int ID, GMROIViewOption viewOption)
            {
                var row = _source.Rows.Find(ID);
                if (row == null)
                    return false;

                if (!TryBindRow(row))
                    return false;

                int supplierId;
                // WH00027389: VPOS crashes after few saves
                // check if the parent supplier is null
                if (order.BO.Current.Supplier == null)
                {
                    supplierId = 0;
                }
                else
                {
                    supplierId = order.BO.Current.Supplier.ID;
                }

                GMROI.LoadGMROI(order.BO.BRule, Convert.ToInt32(row["EntryID"]), Convert.ToInt32(row["OrderID"]), Convert.ToInt32(supplierId), viewOption);

                current.OrderingGuidance = GMROI.OrderingGuidance;
                current.SalesHistory = GMROI.SalesHistory;
                current.OrderHistory = GMROI.OrderHistory;
                current.KPIData = GMROI.KPIData;

                return true;
            }

            /// <summary>
            /// On rejection, current is left as it was, so a failed bind does not clear the cursor.
            /// </summary>
            private bool TryBindRow(DataRow a)
            {
                bool result;
                if (a == null)
                    result = false;
                else
                {
                    borOrderItemEntry entry = new borOrderItemEntry(a, order);
                    if (entry.OrderID != order.ID || entry.LineType != OrderLineType.Item)
                        result = false;
                    else
                    {
                        current = entry;
                        result = current != null;
                    }
                }
                return result;
            }

            /// <summary>
            /// Takes the first row of this order whose EntryType is Matrix, whose EntryID equals
            /// ID, and whose LineType is Item. The filter already limits rows to this order, so
            /// TryBindRow is not needed.
            /// </summary>
            public bool LoadMatrix(int ID)
            {
                DataRow[] rows = _source.Select(string.Format("OrderID = {0} AND EntryType = {1} AND EntryID = {2} AND LineType = {3}", order.ID, (int)OrderEntryType.Matrix, ID, (int)OrderLineType.Item));
                bool result;
                if (rows == null || rows.Length == 0)
                    result = false;
                else
                {
                    current = new borOrderItemEntry(rows[0], order);
                    result = current != null;
                }
                return result;
            }

            /// <summary>
            /// Builds a new detached row holding all values of an existing item line of this order;
            /// Save must add it afterwards. With replace, the original is run through CheckDelete
            /// and the first column is kept. Without replace, the first column is cleared for the
            /// copy. Copy does not remove the original row.
            /// </summary>
            public bool Copy(int ID, bool replace)
            {
                DataRow row = _source.Rows.Find(ID);
                bool result;
                if (row == null)
                {
                    result = false;
                    return result;
                }
                borOrderItemEntry refRecord = new borOrderItemEntry(row, order);
                if (refRecord.OrderID != order.ID || refRecord.LineType != OrderLineType.Item)
                {
                    result = false;
                    return result;
                }
                if (replace)
                    refRecord.CheckDelete();
                object[] tbval = row.ItemArray;
                if (!replace)
                    tbval[0] = null;
                row = _source.NewRow();
                row.ItemArray = tbval;
                current = new borOrderItemEntry(row, order);
                result = current != null;
                return result;
            }

            /// <summary>
            /// Only a detached entry is added; an entry already in the table returns true with no
            /// checks. Order: CheckModify, then confirmation through IsOrderEntryOK unless
            /// confirmed (else CancellException), then the licence limit, then the add, the
            /// recalculation and the notification.
            /// </summary>
            public bool Save(bool confirmed)
            {
                if (current == null)
                    return false;

                if (current.Row.RowState != DataRowState.Detached)
                    return true;

                current.CheckModify();
                if (!confirmed)
                {
                    if (!order.IsOrderEntryOK)
                    {
                        throw new CancellException();
                    }
                }
                // An unregistered licence allows no more than 4 lines; a larger Count raises
                // ValidationException before the row is added.
                if (!order.BO.BRule.Licence.Registered && Count > 4)
                {
                    throw new ValidationException(((SessionRMS)order.BO.BRule.Session).TextRms["ERR_NOT_REGISTED"]);
                }
                _source.Rows.Add(current.Row);

                current.RecalculateAmounts(true);

                current.NotifyExtAmountChanged();

                return true;
            }

            public bool Delete(bool confirmed)
            {
                return Delete(confirmed, true);
            }

            /// <summary>
            /// A detached entry is not in the table, so nothing is removed and true is returned.
            /// Confirmation works as in Save, and CheckDelete can be skipped with needDeletedChecks
            /// false.
            /// </summary>
            public bool Delete(bool confirmed, bool needDeletedChecks)
            {
                if (current == null)
                    return false;

                if (current.Row.RowState == DataRowState.Detached)
                    return true;

                if (needDeletedChecks)
                    current.CheckDelete();
                if (!confirmed)
                {
                    if (!order.IsOrderEntryOK)
                    {
                        throw new CancellException();
                    }
                }
                int orderEntryID = current.ID;
                // Only lines with a positive ID are recorded for later processing, including the
                // (EntryID, QtyToReceive) pair that RevertItemQtyCommited negates.
                if (orderEntryID > 0)
                {
                    order.AddToDeletedPurchaseOrderEntries(current.RmsID);
                    order.AddToDeletedPOD_OrderEntries(orderEntryID);
                    order.AddToDeletedEntryIDs(current.EntryID, current.QtyToReceive);
                }
                
                current.Row.Delete();

                // The ID was captured above because current is cleared before TaxCalc drops the
                // line, and then the order total is refreshed.
                current = null;
                order.TaxCalc.RemoveLine(orderEntryID);
                order.RefreshFields("ExtAmount");

                return true;
            }
            
            /// <summary>
            /// Each line's amounts are recalculated before AcceptChanges, so the accepted row
            /// values include the recalculated amounts and the rows no longer show as changed.
            /// </summary>
            internal void AcceptAllChanges()
            {
                foreach (boOrder.borOrderItemEntry entry in this)
                {
                    entry.RecalculateAmounts(false);
                    entry.Row.AcceptChanges();
                }
            }
        }
    }
}
