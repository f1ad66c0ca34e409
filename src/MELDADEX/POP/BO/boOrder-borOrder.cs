/*
 * Edits the header of a purchase order held in a DataRow: supplier, location and ship-to, order
 * date, number, purchaser and pay terms. Each setter looks codes or IDs up through the BO.BRule
 * database helpers and throws ValidationException on unknown input. It writes related columns
 * together between BeginEdit and EndEdit, then calls RefreshFields with the affected field names.
 * Changing the supplier or order date on an order that has items raises a confirmation through
 * BO.RaiseConfirmAction: Cancel throws CancellException, and the answer picks the mode passed to
 * RemoveEntry. Totals are read from TaxCalc, and the item and charge lists come from splitting the
 * OrderEntry table's rows by EntryType.
 */
#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.POP.DB;
using MELDADEX.APP.Resources;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using SelneRia.POS.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared;
#endregion using directives

namespace MELDADEX.POP.BO
{
    public partial class boOrder: boBase
    {
        public partial class borOrder: borOrderBase
        {
            #region Fields

            #region Internal

            /// <summary>
            /// Child rows of this header through the "OrderEntry" relation; a new array is fetched
            /// on every read.
            /// </summary>
            internal DataRow[] EntryRows
            {
                get { return base.Row.GetChildRows("OrderEntry"); }
            }

            #endregion

            #endregion // Fields
       
            #region Properties

            #region Public

            public hoItemSupplier CostCalc { get { return BO.itemSupplier; } }
            /// <summary>
            /// The totals are not computed here; they reflect TaxCalc's last recalculation, such as
            /// the one UpdateSupplier triggers with the new exchange rate.
            /// </summary>
            public decimal TotalAmtTax { get { return TaxCalc.TotalAmtTax; } }
            public decimal TotalAmount { get { return TaxCalc.TotalAmount; } }
            public decimal TotalTax { get { return TaxCalc.TotalTax; } }
            public decimal InvDiscAmount { get { return TaxCalc.DiscountAmount; } }
            public decimal InvDiscRate { get { return TaxCalc.DiscountRate; } }
            public double TaxRate { get { return TaxCalc.TaxRate; } }
            /// <summary>
            /// Shipping is the sum of the line amounts in Charges.
            /// </summary>
            public decimal Shipping { get { return Charges.SumLineAmounts(); } }
            public decimal SupplierMinValue
            {
                get
                {
                    // Looked up on each read from the current supplier and currency, so a supplier
                    // change that resets the currency can change this value.
                    return BO.orderParam.MinOrderAmount(SupplierID, CurrencyID);
                }
            }
            public IOrderBase Header { get { return BO.Current; } }
            public void AddToDeletedPurchaseOrderEntries(int deletedEntryId) { deletedEntryIds.Add(deletedEntryId); }
            public void AddToDeletedPOD_OrderEntries(int deletedPOD_orderEntryId) { deletedPodEntryIds.Add(deletedPOD_orderEntryId); }
            /// <summary>
            /// Each deleted entry is kept with its committed quantity as an (id, quantity) pair.
            /// </summary>
            public void AddToDeletedEntryIDs(int entryID, double quantityCommit) { deletedEntryIdPairs.Add(new Tuple<int,double>(entryID,quantityCommit)); }
            public IEnumerable<IOrderItemBase> OrderItems
            {
                get
                {

                    // Rebuilt on every read from every row of the storage table's OrderEntry rows,
                    // not only this header's child rows.
                    List<IOrderItemBase> getList = new List<IOrderItemBase>();

                    foreach (DataRow orderItem in BO.Storage.Tables["OrderEntry"].Rows)
                    {
                        var orderItemEntry = new borOrderItemEntry(orderItem, BO.Current);

                        // Reading the property has a side effect: any entry with a current
                        // received quantity above 0 gets LastReceivedDate set to now and
                        // LastQuantityReceived set to that quantity.
                        if (orderItemEntry.QtyCurrentReceived > 0)
                        {
                            orderItemEntry.LastReceivedDate = DateTime.Now;
                            orderItemEntry.LastQuantityReceived = orderItemEntry.QtyCurrentReceived;
                        }
                        // Entries of type Other are left out here and returned by OrderCharges
                        // instead, so each row goes to exactly one of the two lists.
                        if (orderItemEntry.EntryType != OrderEntryType.Other)
                        {
                            getList.Add(orderItemEntry);
                        }
                    }

                    // The list is also stored in cachedOrderItems, but this getter never reads
                    // that field, so each read builds a fresh list.
                    return cachedOrderItems = getList;
                }
            }

            public IEnumerable<IOrderItemBase> OrderCharges
            {
                get
                {
                    // Unlike OrderItems, the charge list is built once and cached; later reads
                    // return the same list even if rows are added or retyped afterwards. getList
                    // is only allocated when there is no cache, and in that case the early return
                    // below is skipped.
                    List<IOrderItemBase> getList = cachedOrderCharges == null 
                        ? new List<IOrderItemBase>() 
                        : null;

                    if(cachedOrderCharges != null)
                    return cachedOrderCharges;

                    
                        foreach (DataRow orderItem in BO.Storage.Tables["OrderEntry"].Rows)
                        {
                            var orderItemEntry = new borOrderEntry(orderItem, BO.Current);

                            if (orderItemEntry.EntryType == OrderEntryType.Other)
                            {
                                getList.Add(orderItemEntry);
                            }
                        }
                    

                    return cachedOrderCharges = getList;
                }
            }

            #endregion // Public

            #endregion // Properties

            #region Methods

            #region SupplierCode

            public void SetSupplierCode(string val)
            {
                RequireOpenStatus("SupplierCode");

                // An empty code clears through the ID path with 0.
                if (val == null || val.Length == 0)
                {
                    SetSupplierID(0);
                    return;
                }

                // The lookup is by code; a null result or a record with ID 0 means the code is
                // unknown.
                recSupplierPO rec = BO.BRule.DbRul.Record.GetSupplier(val, (int)RecordType.Code);

                if (rec == null || rec.ID == 0)
                    throw new ValidationException(String.Format("Invalid {0} {1}: {2}.", "Supplier", "Code", val), "SupplierCode");

                UpdateSupplier(rec);
            }

            #endregion // SupplierCode

            #region SupplierID

            public bool SetSupplierID(int val)
            {
                // The guard reports errors against "SupplierCode", the field the user edits, even
                // when the ID is set.
                RequireOpenStatus("SupplierCode");

                recSupplierPO rec = BO.BRule.DbRul.Record.GetSupplier(val, (int)RecordType.ID);
                // An unknown non-zero id throws only on a Standard Order. Other document types get
                // false and keep the current supplier. 0 clears the supplier.
                if (rec == null || (val != 0 && rec.ID == 0))
                {
                    if (DocType == PurchaseOrderType.StandardOrder)
                        throw new ValidationException(
                            String.Format("Invalid {0} {1}: {2}.", "Supplier", "ID", val), "SupplierCode");
                }
                else
                {
                    // Refreshes SupplierCode because the caller supplied only the ID. If val is 0
                    // and the lookup returns a record with ID 0, that empty record is applied and
                    // the supplier fields are blanked.
                    UpdateSupplier(rec);
                    RefreshFields(new string[] { "SupplierCode" });
                    return true;
                }
                return false;
            }

            #endregion // SupplierID

            #region Supplier private

            private void UpdateSupplier(recSupplierPO supplier)
            {
                int recalcMode = 0;

                // Only Standard Orders ask for confirmation. Other types keep recalcMode 0, so
                // their currency is always reset from the new supplier.
                if (DocType == PurchaseOrderType.StandardOrder)
                    recalcMode = ConfirmSupplierChange(supplier.ID);

                supplierRecord = supplier;

                base.Row.BeginEdit();
                SupplierID_ = supplier.ID;
                SupplierCode_ = supplier.Code;
                SupplierName_ = supplier.Name;
                SupplierTaxExempt_ = supplier.TaxExempt;

                // On a return-to-vendor document the supplier is the destination, so its address
                // goes to ShipTo; on other types it goes to AddrTo.
                if (DocType == PurchaseOrderType.ReturnToVendor)
                    ShipTo = Format.Address(supplier.Name, supplier.Contact, supplier.Address);
                else
                    AddrTo = Format.Address(supplier.Name, supplier.Contact, supplier.Address);

                // The currency is reset only in mode 0 (answer Yes, no items, or a non-standard
                // order). When the answer is No (mode 2), the existing currency and exchange rate
                // stay.
                if (recalcMode == 0)
                {
                    currencyInfo = null;
                    CurrencyID_ = 0;
                    CurrencyCodeRaw = null;
                    ExchangeRate_ = 1d;

                    // If the supplier has CurrencyID 0, or its currency is missing or invalid, the
                    // reset defaults stay: ID 0, no code, rate 1.
                    if (supplier.CurrencyID != 0)
                    {
                        horCurrency currency = BO.BRule.Shared.Currency[supplier.CurrencyID];

                        if (currency != null && currency.Valid)
                        {
                            currencyInfo = currency;
                            CurrencyID_ = currencyInfo.ID;
                            CurrencyCodeRaw = currencyInfo.Code;
                            ExchangeRate_ = currencyInfo.ExchangeRate;
                        }
                    }
                }

                if (!String.IsNullOrEmpty(supplier.Terms))
                {
                    // When the terms text matches a pay term, its code goes through
                    // SetPayTermCode, which can throw ValidationException. Otherwise the raw text
                    // is kept as the name with no ID or code.
                    Tuple<int, string, string> payTerm = BO.BRule.DbRul.Record.ExtractPaymentTerm(supplier.Terms);

                    if (payTerm != null)
                    {
                        SetPayTermCode(payTerm.Item2);
                        RefreshFields(new string[] { "PayTermCode" });
                    }
                    else
                    {
                        base.Row.BeginEdit();
                        PayTermIdRaw = 0;
                        PayTermCodeRaw = null;
                        PayTermName_ = supplier.Terms;
                        base.Row.EndEdit();
                        RefreshFields(new string[] { "PayTermCode", "PayTermName" });
                    }
                }
                else
                {
                    // A supplier with no terms clears any pay term left from the previous
                    // supplier.
                    SetPayTermCode(String.Empty);
                    RefreshFields(new string[] { "PayTermCode" });
                }

                base.Row.EndEdit();

                // Runs after the row edits, so TaxCalc is rescaled with the exchange rate just set
                // or kept. RemoveEntry then gets the mode from the confirmation.
                TaxCalc.SetScaleFactorAndRecalculate(ExchangeRate, true);
                RemoveEntry(recalcMode);

                RefreshFields(new string[] { "AddrTo", "CurrencyCode", "ExchangeRate", "ShipTo" });
            }

            /// <summary>
            /// ConfirmSupplierChange(0) throws when the order has items, so clearing goes ahead
            /// only on an empty order.
            /// </summary>
            private void ClearSupplier()
            {
                ConfirmSupplierChange(0);

                supplierRecord = null;

                base.Row.BeginEdit();
                SupplierID_ = 0;
                SupplierCode_ = null;
                SupplierName_ = null;
                SupplierTaxExempt_ = false;
                AddrTo = String.Empty;
                base.Row.EndEdit();

                RefreshFields(new string[] { "ExtAmount", "AddrTo" });
            }

            /// <summary>
            /// Returns 0 when there are no items. With items, a supplier ID of 0 throws
            /// MSG_NOT_BLANK. Otherwise the user is asked with Yes as the default: Yes returns 0,
            /// No returns 2, Cancel throws.
            /// </summary>
            private int ConfirmSupplierChange(int supplierId)
            {
                if (Items.Count == 0)
                    return 0;

                if (supplierId == 0)
                    throw new ValidationException(
                        BO.BRule.Session.TextRms["MSG_NOT_BLANK", new object[] { "Supplier Code" }], "SupplierCode");

                boConfirmActionEventArgs confirmArgs = new boConfirmActionEventArgs(
                    "OH-NS",
                    "Supplier change: Recalculate Order?",
                    MessageBoxButtons.YesNoCancel,
                    DialogResult.Yes);

                BO.RaiseConfirmAction(confirmArgs);

                if (confirmArgs.Result == DialogResult.Cancel) throw new CancellException("SupplierCode");

                return confirmArgs.Result == DialogResult.Yes ? 0 : 2;
            }

            #endregion // Supplier private


            #region Location

            #region LocationType

            public void SetLocationType(OrderLocationType val)
            {
                RequireOpenStatus("LocationType");

                LocationType_ = val;

                // Any location type change drops the current location and rebuilds ShipTo.
                withLocationChanged();

                RefreshFields(new string[] { "LocationCode" });
            }

            #endregion // LocationType

            #region LocationCode

            public void SetLocationCode(string val)
            {
                RequireOpenStatus("LocationCode");

                // A location code can be entered only for Office locations; other types use the
                // session store.
                if (LocationType != OrderLocationType.Office)
                    throw new ValidationException(String.Format("{0} can't be changed.", "Location"), "LocationCode");

                // An empty code clears the location. For Office, withLocationChanged leaves ShipTo
                // blank.
                if (val == null || val.Length == 0)
                {
                    withLocationChanged();
                    return;
                }

                recCustomer rec = BO.BRule.DbRms.Record.GetCustomer(val, (int)RecordType.Code);

                if (rec == null || rec.ID == 0)
                    throw new ValidationException(
                        String.Format("Invalid {0} {1}: {2}.", "Customer", "AccountNumber", val), "LocationCode");

                UpdateCustomer(rec);
            }

            #endregion //  LocationCode

            #region CustomerID
            public bool SetCustomerID(int val)
            {
                // For non-Office locations this returns false before the status check, so nothing
                // is validated or changed.
                if (LocationType != OrderLocationType.Office)
                    return false;

                RequireOpenStatus("LocationCode");

                recCustomer rec = BO.BRule.DbRms.Record.GetCustomer(val, (int)RecordType.ID);

                if (rec == null || rec.ID == 0)
                    throw new ValidationException(
                        String.Format("Invalid {0} {1}: {2}.", "Customer", "ID", val), "LocationCode");

                UpdateCustomer(rec);
                RefreshFields(new string[] { "LocationCode" });
                return true;
            }

            #endregion

            #region --- Private Functions ---

            /// <summary>
            /// Chooses the ship-to text. If the customer address is non-empty and the first
            /// shipping address is empty, or that shipping address has Setprimary 0, the result is
            /// the customer name plus customer address. If the shipping address is non-empty with
            /// Setprimary not 0, the result is that shipping address's name and address. If both
            /// are empty, the result is an empty string.
            /// </summary>
            private string GetAddress(recCustomer storeCust)
            {
                try
                {
                    var headerAddress = Format.Address(null, null, storeCust.Address).Trim();
                    // firstShippingAddress is dereferenced before any check, and any exception
                    // here propagates to the caller.
                    var locationAddress = Format.Address(null, null, storeCust.firstShippingAddress.rAddress).Trim();
                    var nameAdress = Format.Address(storeCust.Name, null, storeCust.Address).Trim();
                    var locationAddressName = Format.Address(storeCust.firstShippingAddress.Name, null, storeCust.firstShippingAddress.rAddress).Trim();

                    if (!headerAddress.Equals(string.Empty))
                    {
                        if (locationAddress.Equals(string.Empty))
                            return nameAdress;
                        else
                        {
                            if (storeCust.firstShippingAddress.Setprimary == 0)
                                return nameAdress;
                            else
                                return locationAddressName;
                        }
                    }
                    else
                    {
                        if (!locationAddress.Equals(string.Empty))
                            return locationAddressName;                        
                    }                   
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return string.Empty;
            }

            /// <summary>
            /// The customer ID and code become the location, and ShipTo is rebuilt through
            /// GetAddress.
            /// </summary>
            private void UpdateCustomer(recCustomer customer)
            {
                base.Row.BeginEdit();
                LocationIdRaw = customer.ID;
                LocationCode_ = customer.Code;
                ShipTo = GetAddress(customer);
                base.Row.EndEdit();
                RefreshFields(new string[] { "ShipTo" });
            }

            #endregion 

            

            #region ShippingAddressID

            public bool SetShippingAddressID(int val)
            {                
                // Like SetCustomerID, this returns false for non-Office locations without looking
                // up anything.
                if (LocationType != OrderLocationType.Office)
                    return false;

                RequireOpenStatus("LocationCode");

                recShippingAddress rec = BO.BRule.DbRms.Record.GetShippingAddressById(val);                

                if (rec == null || rec.ID == 0)
                    throw new ValidationException(
                        String.Format("Invalid {0} {1}: {2}.", "ShipTo", "ID", val), "Shipping Address");

                ShipToID = rec.ID;
                // ShipTo is formatted from the shipping address's own name and address, without a
                // contact line.
                ShipTo = Format.Address(rec.Name, null, rec.rAddress);

                RefreshFields(new string[] { "ShipToID" });
                RefreshFields(new string[] { "ShipTo" });

                return true;
            }

            #endregion

            #region Private

            /// <summary>
            /// Clears the location. For non-Office types, ShipTo becomes the session store's name
            /// and address. For Office, it is left empty until a customer or shipping address is
            /// chosen.
            /// </summary>
            void withLocationChanged()
            {
                base.Row.BeginEdit();
                LocationIdRaw = 0;
                LocationCode_ = String.Empty;

                if (LocationType != OrderLocationType.Office)
                {
                    recStore storeData = BO.BRule.Session.Store;
                    ShipTo = Format.Address(storeData.Name, null, storeData.Address);
                }
                else
                    ShipTo = String.Empty;
                base.Row.EndEdit();
                RefreshFields(new string[] { "ShipTo" });
            }

            #endregion // Private

            #endregion // Location

            #region OrderDate

            public void SetOrderDate(DateTime val)
            {
                RequireOpenStatus("OrderDate");

                bool doRecalcOrder = false;

                if (Items.Count != 0)
                {
                    // Unlike the supplier prompt, the default answer here is No, so recalculation
                    // must be chosen explicitly.
                    boConfirmActionEventArgs cancArgs = new boConfirmActionEventArgs(
                        "OH-OD",
                        "Order Date change: Recalculate Order?",
                        MessageBoxButtons.YesNoCancel,
                        DialogResult.No);

                    BO.RaiseConfirmAction(cancArgs);

                    if (cancArgs.Result == DialogResult.Cancel) throw new CancellException("OrderDate");

                    doRecalcOrder = (cancArgs.Result == DialogResult.Yes);
                }

                // The date is written whether the answer is Yes or No. Only Yes calls RemoveEntry,
                // with mode 1.
                OrderDate_ = val;

                if (doRecalcOrder)
                    RemoveEntry(1);
            }

            #endregion // OrderDate

            #region Public methods

            public void SetNumber(string val)
            {
                // Numbers are stored upper-cased, so "po12a" is kept as "PO12A".
                Number_ = val.ToUpper();
            }

            #region Purchaser

            #region PurchaserCode

            /// <summary>
            /// Unlike the supplier and location setters, no status check runs here, and an empty
            /// value clears the ID, code and name together.
            /// </summary>
            public void SetPurchaserCode(string val)
            {
                if (val == null || val.Length == 0)
                {
                    base.Row.BeginEdit();
                    PurchaserIdRaw = 0;
                    PurchaserCodeRaw = null;
                    PurchaserName_ = null;
                    base.Row.EndEdit();
                }
                else
                {
                    recPurchaser rec = BO.BRule.DbApp.Record.GetPurchaser(val, (int)RecordType.Code);

                    if (rec == null || rec.ID == 0)
                        throw new ValidationException(
                            String.Format("Invalid {0} {1}: {2}.", "Purchaser", "Code", val), "PurchaserCode");

                    base.Row.BeginEdit();
                    PurchaserIdRaw = rec.ID;
                    PurchaserCodeRaw = rec.Code;
                    PurchaserName_ = rec.Name;
                    base.Row.EndEdit();
                }
                // Only PurchaserName is refreshed, because the code field already holds what the
                // user typed.
                RefreshFields(new string[] { "PurchaserName" });
            }

            #endregion // PurchaserCode

            #region SetPurchaserObj
            /// <summary>
            /// Takes the record as given, with no lookup or validation, and always returns true.
            /// Both code and name are refreshed because neither came from user input.
            /// </summary>
            public bool SetPurchaserObj(recPurchaser rec)
            {
                base.Row.BeginEdit();
                PurchaserIdRaw = rec.ID;
                PurchaserCodeRaw = rec.Code;
                PurchaserName_ = rec.Name;
                base.Row.EndEdit();

                RefreshFields(new string[] { "PurchaserCode", "PurchaserName" });
                return true;
            }
            #endregion // SetPurchaserObj

            #endregion // Purchaser

            #region PayTermCode

            /// <summary>
            /// Also used by UpdateSupplier, with the extracted code or an empty string, so an
            /// invalid code can surface as a ValidationException during a supplier change.
            /// </summary>
            public void SetPayTermCode(string val)
            {
                if (val == null || val.Length == 0)
                {
                    base.Row.BeginEdit();
                    PayTermIdRaw = 0;
                    PayTermCodeRaw = null;
                    PayTermName_ = null;
                    base.Row.EndEdit();
                }
                else
                {
                    recPayTerm rec = BO.BRule.DbApp.Record.GetPayTerm(val, (int)RecordType.Code);

                    if (rec == null || rec.ID == 0)
                        throw new ValidationException(
                            String.Format("Invalid {0} {1}: {2}.", "Pay Term", "Code", val), "PayTermCode");

                    base.Row.BeginEdit();
                    PayTermIdRaw = rec.ID;
                    PayTermCodeRaw = rec.Code;
                    PayTermName_ = rec.Name;
                    base.Row.EndEdit();
                }
                RefreshFields(new string[] { "PayTermName" });
            }

            #endregion // PayTermCode

            #region SetPayTermObj
            /// <summary>
            /// Like SetPurchaserObj, the record is applied without a lookup and the method always
            /// returns true.
            /// </summary>
            public bool SetPayTermObj(recPayTerm rec)
            {
                base.Row.BeginEdit();
                PayTermIdRaw = rec.ID;
                PayTermCodeRaw = rec.Code;
                PayTermName_ = rec.Name;
                base.Row.EndEdit();

                RefreshFields(new string[] { "PayTermCode", "PayTermName" });
                return true;
            }
            #endregion // SetPayTermObj

            #endregion // Public methods
            #endregion
        }
    }
}
