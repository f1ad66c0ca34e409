/*
 * Wraps the invoice header DataRow in typed properties that read and write its columns directly.
 * Most fields come in pairs: an internal setter, named in lower case or with a Raw prefix, used by
 * borInvoice and boInvoice, and a public read-only getter. Outside code therefore changes coded
 * fields only through the validating Set methods in borInvoice. Free-text fields such as
 * Reference, AddrTo, ShipTo and Comment have public setters that run no checks. Columns that can
 * hold DBNull read as an empty string (null for SupplierName), and null is written back as DBNull.
 */
namespace MELDADEX.POP.BO
{
    using MELDADEX.APP.Core.Shared;
    using MELDADEX.APP.Core.Shared.Contracts;
    using MELDADEX.RMSPOP.Common;
    using System;
    using System.Data;
    using System.Diagnostics;

    partial class boInvoice
    {
        /// <summary>
        /// Base for borInvoice; keeps the owning boInvoice so derived code can reach its business
        /// rules, storage and shared calculator.
        /// </summary>
        public class borInvoiceBase : borBase, IInvoiceHeader
        {
            boInvoice _bo;

            internal borInvoiceBase(DataRow dr, boInvoice bo)
                : base(dr)
            {
                this._bo = bo;
                // Wrappers around new rows write the configured StoreID into the row; rows loaded
                // from storage keep their stored StoreID.
                if (dr.RowState == DataRowState.Detached || dr.RowState == DataRowState.Added)
                    StoreID = ApplicationSession.Configuration.StoreID;
            }

            /// <summary>
            /// The owning business object, through which the tax calculator, storage and business
            /// rules are reached.
            /// </summary>
            public boInvoice Business
            {
                get { return this._bo; }
            }

            /// <summary>
            /// The public setter writes the row without any check.
            /// </summary>
            public int StoreID
            {
                get { return (int)Row["StoreID"]; }
                set { Row["StoreID"] = value; }
            }

            /// <summary>
            /// Read-only here; the value comes from the schema's auto-increment or from storage.
            /// </summary>
            public int ID
            {
                get { return (int)Row["ID"]; }
            }


            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            string _syncGuid;
            public string SyncGuid
            {
                get { return _syncGuid; }
                set { _syncGuid = value; }
            }


            public DateTime LastUpdated
            {
                get { return (DateTime)Row["LastUpdated"]; }
            }

            /// <summary>
            /// Stored as int and cast to InvoiceType both ways; an int with no matching member
            /// still casts without error.
            /// </summary>
            internal InvoiceType docType
            {
                get { return (InvoiceType)(int)Row["DocType"]; }
                set { Row["DocType"] = (int)value; }
            }

            public InvoiceType DocType
            {
                get { return this.docType; }
            }

            internal int docOption
            {
                get { return (int)Row["DocOption"]; }
                set { Row["DocOption"] = value; }
            }

            public int DocOption
            {
                get { return this.docOption; }
            }

            /// <summary>
            /// No public setter: SetNumber in borInvoice writes it, uppercased, and only on Added
            /// rows.
            /// </summary>
            internal string number
            {
                get { return (string)Row["Number"]; }
                set { Row["Number"] = value; }
            }

            public  string Number
            {
                get { return this.number; }
            }

            /// <summary>
            /// Written by Init and InitCopy; CheckEditable, ApplyTaxTotals and RecalculateTaxes
            /// branch on it.
            /// </summary>
            internal InvoiceStatus status
            {
                get { return (InvoiceStatus)(int)Row["Status"]; }
                set { Row["Status"] = (int)value; }
            }

            public InvoiceStatus Status
            {
                get { return this.status; }
            }

            internal int orderID
            {
                get { return (int)Row["OrderID"]; }
                set { Row["OrderID"] = (int)value; }
            }

            public int OrderID
            {
                get { return this.orderID; }
            }

            /// <summary>
            /// Written without a lookup; ApplySupplier sets it together with the code, name, tax
            /// flag and address.
            /// </summary>
            internal int RawSupplierId
            {
                get { return (int)Row["SupplierID"]; }
                set { Row["SupplierID"] = value; }
            }

            public int SupplierID
            {
                get { return this.RawSupplierId; }
            }

            internal string supplierCode
            {
                // DBNull reads as an empty string, so callers never get null.
                get { return (Row.IsNull("SupplierCode")) ? string.Empty : (string)Row["SupplierCode"]; }
                set { Row["SupplierCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string SupplierCode
            {
                get { return this.supplierCode; }
            }

            internal string supplierName
            {
                // Unlike the other lookup names, a DBNull name reads as null here, and
                // SupplierLookup passes that null on.
                get { return (Row.IsNull("SupplierName")) ? null : (string)Row["SupplierName"]; }
                set { Row["SupplierName"] = (value == null) ? Convert.DBNull : value; }
            }

            public string SupplierName
            {
                get { return this.supplierName; }
            }

            /// <summary>
            /// Maps the SupplierTaxID column to a flag: any non-zero value reads true, and true is
            /// written as 1.
            /// </summary>
            internal bool supplierTaxExempt
            {
                get { return ((int)Row["SupplierTaxID"] != 0); }
                set { Row["SupplierTaxID"] = value ? 1 : 0; }
            }

            public bool SupplierTaxExempt
            {
                get { return supplierTaxExempt; }
            }

            /// <summary>
            /// The raw column value behind supplierTaxExempt.
            /// </summary>
            public int SupplierTaxID
            {
                get { return (int)Row["SupplierTaxID"]; }
            }

            internal int userID
            {
                get { return (int)Row["UserID"]; }
                set { Row["UserID"] = (int)value; }
            }

            public int UserID
            {
                get { return this.userID; }
            }

            /// <summary>
            /// Set by Init to the creation time; there is no public setter.
            /// </summary>
            internal DateTime RawDateCreated
            {
                get { return (DateTime)Row["DateCreated"]; }
                set { Row["DateCreated"] = value; }
            }

            public DateTime DateCreated
            {
                get { return this.RawDateCreated; }
            }

            /// <summary>
            /// Init sets today's date; SetDatePosted in borInvoice writes it afterwards.
            /// </summary>
            internal DateTime RawDatePosted
            {
                get { return (DateTime)Row["DatePosted"]; }
                set { Row["DatePosted"] = value; }
            }

            public DateTime DatePosted
            {
                get { return this.RawDatePosted; }
            }

            public string Reference
            {
                get { return (string)Row["Reference"]; }
                set { Row["Reference"] = value; }
            }

            public string AddrTo
            {
                get { return (string)Row["AddrTo"]; }
                set { Row["AddrTo"] = value; }
            }

            public string ShipTo
            {
                get { return (string)Row["ShipTo"]; }
                set { Row["ShipTo"] = value; }
            }

            internal Int32 RawPurchaserId
            {
                get { return (Int32)Row["PurchaserID"]; }
                set { Row["PurchaserID"] = value; }
            }

            public Int32 PurchaserID
            {
                get { return this.RawPurchaserId; }
            }

            internal string RawPurchaserCode
            {
                get { return (Row.IsNull("PurchaserCode")) ? string.Empty : (string)Row["PurchaserCode"]; }
                set { Row["PurchaserCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string PurchaserCode
            {
                get { return this.RawPurchaserCode; }
            }

            /// <summary>
            /// Reads empty on DBNull, unlike supplierName.
            /// </summary>
            internal string purchaserName
            {
                get { return (Row.IsNull("PurchaserName")) ? string.Empty : (string)Row["PurchaserName"]; }
                set { Row["PurchaserName"] = (value == null) ? Convert.DBNull : value; }
            }

            public string PurchaserName
            {
                get { return this.purchaserName; }
            }

            /// <summary>
            /// borInvoice sets it together with the code and name in SetPayTermCode and
            /// SetPayTermObj.
            /// </summary>
            internal int payTermID
            {
                get { return (int)Row["PayTermID"]; }
                set { Row["PayTermID"] = (int)value; }
            }

            public int PayTermID
            {
                get { return this.payTermID; }
            }

            internal string RawPayTermCode
            {
                get { return (Row.IsNull("PayTermCode")) ? string.Empty : (string)Row["PayTermCode"]; }
                set { Row["PayTermCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string PayTermCode
            {
                get { return this.RawPayTermCode; }
            }

            internal string payTermName
            {
                get { return (Row.IsNull("PayTermName")) ? string.Empty : (string)Row["PayTermName"]; }
                set { Row["PayTermName"] = (value == null) ? Convert.DBNull : value; }
            }

            public string PayTermName
            {
                get { return this.payTermName; }
            }

            /// <summary>
            /// 0 means no currency; ApplySupplier clears it to 0 before adopting the supplier's
            /// currency.
            /// </summary>
            internal int RawCurrencyId
            {
                get { return (int)Row["CurrencyID"]; }
                set { Row["CurrencyID"] = (int)value; }
            }

            public int CurrencyID
            {
                get { return this.RawCurrencyId; }
            }

            internal string RawCurrencyCode
            {
                get { return (Row.IsNull("CurrencyCode")) ? string.Empty : (string)Row["CurrencyCode"]; }
                set { Row["CurrencyCode"] = (value == null) ? Convert.DBNull : value; }
            }

            public string CurrencyCode
            {
                get { return this.RawCurrencyCode; }
            }

            /// <summary>
            /// Rate used by PreparePost for conversion and by the calculator's scale factor;
            /// ApplySupplier resets it to 1.
            /// </summary>
            internal double exchRate
            {
                get { return (double)Row["ExchangeRate"]; }
                set { Row["ExchangeRate"] = (double)value; }
            }

            public double ExchangeRate
            {
                get { return this.exchRate; }
            }

            /// <summary>
            /// Mode in which invDiscValue is read; SetInvDiscMode zeroes the value whenever the
            /// mode is set.
            /// </summary>
            internal InvoiceDiscountMode invDiscMode
            {
                get { return (InvoiceDiscountMode)(int)Row["InvDiscMode"]; }
                set { Row["InvDiscMode"] = (int)value; }
            }

            public InvoiceDiscountMode InvDiscMode
            {
                get { return this.invDiscMode; }
            }

            /// <summary>
            /// Discount figure in the meaning given by invDiscMode; SetDiscountAndRecalculate
            /// receives both together.
            /// </summary>
            internal double invDiscValue
            {
                get { return (double)Row["InvDiscValue"]; }
                set { Row["InvDiscValue"] = (double)value; }
            }

            public double InvDiscValue
            {
                get { return this.invDiscValue; }
            }

            public string ExternalDocNo
            {
                get { return (string)Row["ExternalDocNo"]; }
                set { Row["ExternalDocNo"] = value; }
            }

            public string SupplierInvNo
            {
                get { return (string)Row["SupplierInvNo"]; }
                set { Row["SupplierInvNo"] = value; }
            }

            public DateTime SupplierInvDate
            {
                get { return (DateTime)Row["SupplierInvDate"]; }
                set { Row["SupplierInvDate"] = value; }
            }

            public decimal SupplierInvAmt
            {
                get { return (decimal)Row["SupplierInvAmt"]; }
                set { Row["SupplierInvAmt"] = value; }
            }

            public string Comment
            {
                get { return (string)Row["Comment"]; }
                set { Row["Comment"] = value; }
            }

            /// <summary>
            /// Stored total. borInvoice hides TotalAmount with the calculator's figure, so the
            /// public value depends on whether the object is read as borInvoice or borInvoiceBase.
            /// </summary>
            internal decimal totalAmount
            {
                get { return (decimal)Row["TotalAmount"]; }
                set { Row["TotalAmount"] = (decimal)value; }
            }

            public decimal TotalAmount
            {
                get { return totalAmount; }
            }

            /// <summary>
            /// Like totalAmount, this stored value is what RecalculateTaxes hands to the calculator
            /// for a non-Open invoice.
            /// </summary>
            internal decimal totalTax
            {
                get { return (decimal)Row["TotalTax"]; }
                set { Row["TotalTax"] = (decimal)value; }
            }

            public decimal TotalTax
            {
                get { return totalTax; }
            }

            internal int orderNo
            {
                get { return (Int32)Row["OrderNo"]; }
                set { Row["OrderNo"] = (int)value; }
            }

            public int OrderNo
            {
                get { return this.orderNo; }
            }

            /// <summary>
            /// Builds a new recLookup on each read from the current ID, code and name; the name may
            /// be null.
            /// </summary>
            public recLookup SupplierLookup
            {
                get { return new recLookup(SupplierID, SupplierCode, SupplierName); }
            }
        }
    }
}
