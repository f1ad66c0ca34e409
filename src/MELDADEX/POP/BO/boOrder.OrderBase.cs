/*
 * Wraps one purchase or transfer order header stored in a DataRow, together with a per-line entry
 * holder and two calls that pass straight through to the order data layer. Most borOrderBase
 * properties read or write one named column of the wrapped Row and cast the boxed value, so a
 * plain getter throws on a DBNull column unless it checks IsNull first. Many columns have two
 * setters: the public one stores the value as given, while the internal or Raw one stores enums as
 * their int value and turns a null string into DBNull. Subtotal, tax, charge and received-quantity
 * figures live in private fields beside the row, not in it, so they exist only on this object and
 * must be filled by code that holds it. borOrderEntry keeps in-memory per-line state such as a
 * deleted flag and the last receipt date and quantity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.Common;
using System.ComponentModel.Composition;
using System.Windows.Forms;
using MELDADEX.RMSPOP.BO;
using MELDADEX.APP.Core.Shared.Infastructure.Util;
namespace MELDADEX.POP.BO
{
    public partial class boOrder : boBase
    {
        #region Received Entry UI transfer
        /// <summary>
        /// Gets the sync identifiers of one order by handing the session connection string and the
        /// order id to the order data object. The session is cast to SessionRMS first, so a session
        /// of another type throws InvalidCastException before any data call is made. The tuple's
        /// shape (two Guids and two Guid sequences) is fixed by the data call; this method neither
        /// changes nor checks it.
        /// </summary>
        public Tuple<Guid, Guid, IEnumerable<Guid>, IEnumerable<Guid>> ReadOrderSyncGuid(int orderId)
        {
            return BRule.DbApp.DO.Order.GetOrderSyncGuid(((MELDADEX.RMSPOP.Common.SessionRMS)BRule.Session).ConnectionString, orderId);
        }
        /// <summary>
        /// Plain holder for the values of one received line; every member except ReceivedAmount is
        /// a bare auto-property, and ReceivedAmount is worked out again on each read rather than
        /// stored.
        /// </summary>
        public class ReceivedEntry
        {
            public int ID { get; set; }
            public double QtyRTD { get; set; }
            public double QtyReceived { get; set; }
            public decimal UnitCost { get; set; }
            /// <summary>
            /// Not used by ReceivedAmount: only LineDiscount, a money amount taken off each unit,
            /// enters that calculation.
            /// </summary>
            public double LineDiscRate { get; set; }
            /// <summary>
            /// Subtracted per unit in ReceivedAmount. For example, UnitCost 10.00, LineDiscount
            /// 2.00 and QtyReceived 3 give (10.00 - 2.00) * 3 = 24.00. QtyReceived is a double and
            /// is cast to decimal for the product.
            /// </summary>
            public decimal LineDiscount { get; set; }
            /// <summary>Received quantity at the net unit cost (UnitCost less LineDiscount).</summary>
            public decimal ReceivedAmount { get { return (UnitCost - LineDiscount) * (decimal)QtyReceived; } }
        }
        #endregion
        #region Memorize If Converting View to Currency
        /// <summary>
        /// Stores the chosen view-local-currency setting for one order through the order data
        /// object. It uses the connection the caller passes in, so the caller opens it, keeps it
        /// open for the call and disposes of it afterwards; nothing here opens or closes it.
        /// </summary>
        public void MemorizeViewLocalCurrency(System.Data.SqlClient.SqlConnection con, int orderId, bool viewLocalCurrency)
        {
            BRule.DbApp.DO.Order.MemorizeViewLocalCurrency(con, orderId, viewLocalCurrency);
        }
        #endregion
        /// <summary>
        /// Header record for an order, exposed through IOrderBase. Column-backed properties go
        /// through the Row given to the base constructor. Amount and id fields declared here are
        /// plain members: they start at 0 or null for every new wrapper and never reach the row.
        /// </summary>
        public class borOrderBase : borBase, MELDADEX.APP.Core.Shared.Contracts.IOrderBase
        {
            /// <summary>
            /// Back-reference to the owning boOrder. The constructor sets it, and the BO property
            /// can replace it later.
            /// </summary>
            private MELDADEX.POP.BO.boOrder parentOrder;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal subTotal;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal taxAmount;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal chargesAmount;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal chargesUnAppliedAmount;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal chargesTaxUnAppliedAmount;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private double totalQtyReceived;
            /// <summary>
            /// Public way to set the store id from outside the assembly. It goes through the
            /// internal StoreID_ setter, so the result is the same as assigning StoreID directly.
            /// </summary>
            public void SetStoreId(int intId)
            {
                this.StoreID_ = intId;
            }
            private int pendingCount = 0;
            /// <summary>
            /// Only code in the same assembly can create a header. It binds the wrapper to an
            /// existing DataRow and its owning boOrder; the row itself is neither copied nor
            /// checked here.
            /// </summary>
            internal borOrderBase(DataRow dr, MELDADEX.POP.BO.boOrder bo)
                : base(dr)
            {
                parentOrder = bo;
            }
            /// <summary>
            /// Plain get/set over subTotal. Assigning it does not touch TaxAmount, OrderTotalAmount
            /// or the TotalAmount column, so callers must keep these in step themselves.
            /// </summary>
            public decimal SubTotalAmount
            {
                get
                {
                    return subTotal;
                }
                set
                {
                    subTotal = value;
                }
            }
            public decimal TaxAmount
            {
                get
                {
                    return taxAmount;
                }
                set
                {
                    taxAmount = value;
                }
            }

            /// <summary>
            /// Backing field for ChargesTaxAmount. It is declared here among the properties but
            /// behaves like the other in-memory amount fields.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal chargesTaxAmount;

            public decimal ChargesAmount
            {
                get
                {
                    return chargesAmount;
                }
                set
                {
                    chargesAmount = value;
                }
            }
            public decimal ChargesUnAppliedAmount
            {
                get { return chargesUnAppliedAmount; }
                set { chargesUnAppliedAmount = value; }
            }
            public decimal ChargesTaxUnAppliedAmount
            {
                get { return chargesTaxUnAppliedAmount; }
                set { chargesTaxUnAppliedAmount = value; }
            }

            public double TotalQtyReceived
            {
                get
                {
                    return totalQtyReceived;
                }
                set
                {
                    totalQtyReceived = value;
                }
            }
            public decimal ChargesTaxAmount
            {
                get
                {
                    return chargesTaxAmount;
                }
                set
                {
                    chargesTaxAmount = value;
                }
            }
            /// <summary>
            /// Reads or replaces the owning boOrder. Assigning null is accepted here, and any later
            /// code that reaches the parent through BO would then get null back.
            /// </summary>
            public MELDADEX.POP.BO.boOrder BO
            {
                get
                {
                    return this.parentOrder;
                }
                set
                {
                    this.parentOrder = value;
                }
            }
            /// <summary>
            /// Unboxes the ID column to int. A DBNull or non-int value in that column makes the
            /// getter throw InvalidCastException, so the row must be filled before it is read.
            /// </summary>
            public int ID
            {
                get
                {
                    return ((int)(this.Row["ID"]));
                }
                set
                {
                    this.Row["ID"] = value;
                }
            }
            /// <summary>
            /// Same unboxing rule as ID: the StoreID column must hold an int before the getter is
            /// read.
            /// </summary>
            public int StoreID
            {
                get
                {
                    return ((int)(this.Row["StoreID"]));
                }
                set
                {
                    this.Row["StoreID"] = value;
                }
            }

            /// <summary>
            /// Write-only internal setter used by SetStoreId; it stores the same column as the
            /// public StoreID setter.
            /// </summary>
            internal int StoreID_
            {
                set
                {
                    this.Row["StoreID"] = value;
                }
            }
            public int LinkID
            {
                get
                {
                    return ((int)(this.Row["LinkID"]));
                }
                set
                {
                    this.Row["LinkID"] = value;
                }
            }
            /// <summary>
            /// RmsID column, unboxed as int. A DBNull value in it makes the getter throw.
            /// </summary>
            public int RmsID
            {
                get
                {
                    return ((int)(this.Row["RmsID"]));
                }
                set
                {
                    this.Row["RmsID"] = value;
                }
            }

            internal int RmsID_
            {
                set
                {
                    this.Row["RmsID"] = value;
                }
            }

            /// <summary>
            /// Origin order id kept outside the row. It defaults to 0 and is only ever set by
            /// assignment.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private int originPoId = 0;
            public int OriginPOID
            {
                get { return originPoId; }
                set { originPoId = value; }
            }
            /// <summary>
            /// Unboxes LastUpdated to DateTime, so the column must not be DBNull when it is read.
            /// </summary>
            public System.DateTime LastUpdated
            {
                get
                {
                    return ((System.DateTime)(this.Row["LastUpdated"]));
                }
                set
                {
                    this.Row["LastUpdated"] = value;
                }
            }
            /// <summary>
            /// Reads the DocType column by unboxing straight to the enum, which only works when the
            /// stored value is a boxed PurchaseOrderType or a boxed value of its underlying type.
            /// The public setter hands the enum value itself to the row.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType DocType
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType)(this.Row["DocType"]));
                }
                set
                {
                    this.Row["DocType"] = value;
                }
            }

            /// <summary>
            /// Stores the underlying int of the enum instead of the enum value, so the column gets
            /// a plain integer.
            /// </summary>
            internal MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType DocType_
            {
                set
                {
                    this.Row["DocType"] = (int)value;
                }
            }
            public MELDADEX.APP.Core.Shared.Contracts.OrderSourceType DocSource
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.OrderSourceType)(this.Row["DocSource"]));
                }
                set
                {
                    this.Row["DocSource"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.OrderSourceType DocSource_
            {
                set
                {
                    this.Row["DocSource"] = (int)value;
                }
            }
            /// <summary>
            /// Bit flags for the order. MatrixLayout reads and toggles the IsMatrixOrder bit in
            /// this value; any other bits set here are left alone by that property.
            /// </summary>
            public int DocOption
            {
                get
                {
                    return ((int)(this.Row["DocOption"]));
                }
                set
                {
                    this.Row["DocOption"] = value;
                }
            }

            /// <summary>
            /// Write-only setter that MatrixLayout uses to write back its toggled flag value.
            /// </summary>
            internal int DocOptionRaw
            {
                set
                {
                    this.Row["DocOption"] = value;
                }
            }
            /// <summary>
            /// Number column cast to string. A null check is not made, so a DBNull value throws
            /// InvalidCastException.
            /// </summary>
            public string Number
            {
                get
                {
                    return ((string)(this.Row["Number"]));
                }
                set
                {
                    this.Row["Number"] = value;
                }
            }

            /// <summary>
            /// Stores the given value unchanged; unlike the code and name Raw setters, a null is
            /// not turned into DBNull here.
            /// </summary>
            internal string Number_
            {
                set
                {
                    this.Row["Number"] = value;
                }
            }
            /// <summary>
            /// Backed by the Status column. The getter unboxes to the status enum and the public
            /// setter stores the enum value; OrderStatus_ stores its int instead.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus OrderStatus
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus)(this.Row["Status"]));
                }
                set
                {
                    this.Row["Status"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus OrderStatus_
            {
                set
                {
                    this.Row["Status"] = (int)value;
                }
            }
            /// <summary>
            /// Backed by the DelStatus column, with the same enum and int setter pair as
            /// OrderStatus.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderDeliveryStatus DeliveryStatus
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderDeliveryStatus)(this.Row["DelStatus"]));
                }
                set
                {
                    this.Row["DelStatus"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderDeliveryStatus DeliveryStatus_
            {
                set
                {
                    this.Row["DelStatus"] = (int)value;
                }
            }
            /// <summary>
            /// Backed by the InvStatus column, with the same enum and int setter pair as
            /// OrderStatus.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.InvoiceStatus InvoiceStatus
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.InvoiceStatus)(this.Row["InvStatus"]));
                }
                set
                {
                    this.Row["InvStatus"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.InvoiceStatus InvoiceStatus_
            {
                set
                {
                    this.Row["InvStatus"] = (int)value;
                }
            }
            public int AllocationID
            {
                get
                {
                    return ((int)(this.Row["AllocationID"]));
                }
                set
                {
                    this.Row["AllocationID"] = value;
                }
            }

            internal int AllocationIdRaw
            {
                set
                {
                    this.Row["AllocationID"] = value;
                }
            }
            public int SupplierID
            {
                get
                {
                    return ((int)(this.Row["SupplierID"]));
                }
                set
                {
                    this.Row["SupplierID"] = value;
                }
            }

            internal int SupplierID_
            {
                set
                {
                    this.Row["SupplierID"] = value;
                }
            }
            /// <summary>
            /// Returns string.Empty when the column is DBNull, so callers never see null from this
            /// getter.
            /// </summary>
            public string SupplierCode
            {
                get
                {
                    if (Row.IsNull("SupplierCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["SupplierCode"]));
                }
                set
                {
                    this.Row["SupplierCode"] = value;
                }
            }

            /// <summary>
            /// Turns a null value into DBNull. Round trip: assigning null here and then reading
            /// SupplierCode gives string.Empty.
            /// </summary>
            internal string SupplierCode_
            {
                set
                {
                    this.Row["SupplierCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Unlike the other code and name getters, this one returns null rather than
            /// string.Empty for a DBNull column. SupplierLookup passes that null on as it is.
            /// </summary>
            public string SupplierName
            {
                get
                {
                    if (Row.IsNull("SupplierName"))
                    {
                        return null;
                    }
                    return ((string)(this.Row["SupplierName"]));
                }
                set
                {
                    this.Row["SupplierName"] = value;
                }
            }

            internal string SupplierName_
            {
                set
                {
                    this.Row["SupplierName"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Treats the SupplierTaxID column as a flag: any non-zero int reads as true. The
            /// setter writes only 1 or 0, so after an assignment SupplierTaxID is exactly 1 or 0.
            /// </summary>
            internal bool SupplierTaxExempt_
            {
                get
                {
                    return ((int)(this.Row["SupplierTaxID"])) != 0;
                }
                set
                {
                    this.Row["SupplierTaxID"] = value ? 1 : 0;
                }
            }
            /// <summary>
            /// Read-only view of the same column that SupplierTaxExempt uses. It can be changed
            /// only through the exempt flag setters, which store 1 or 0.
            /// </summary>
            public int SupplierTaxID
            {
                get
                {
                    return ((int)(this.Row["SupplierTaxID"]));
                }
            }

            /// <summary>
            /// Public pass-through to SupplierTaxExempt_ so that code outside the assembly can read
            /// and set the flag.
            /// </summary>
            public bool SupplierTaxExempt
            {
                get { return SupplierTaxExempt_; }
                set { SupplierTaxExempt_ = value; }
            }
            /// <summary>
            /// DateCreated column unboxed to DateTime; the column must not be DBNull when it is
            /// read.
            /// </summary>
            public System.DateTime DateCreated
            {
                get
                {
                    return ((System.DateTime)(this.Row["DateCreated"]));
                }
                set
                {
                    this.Row["DateCreated"] = value;
                }
            }

            /// <summary>
            /// Write-only setter for the same DateCreated column as the public setter.
            /// </summary>
            internal System.DateTime DateCreatedRaw
            {
                set
                {
                    this.Row["DateCreated"] = value;
                }
            }
            public System.DateTime OrderDate
            {
                get
                {
                    return ((System.DateTime)(this.Row["OrderDate"]));
                }
                set
                {
                    this.Row["OrderDate"] = value;
                }
            }

            internal System.DateTime OrderDate_
            {
                set
                {
                    this.Row["OrderDate"] = value;
                }
            }
            /// <summary>
            /// RequiredDate column; the getter throws if the column is DBNull.
            /// </summary>
            public System.DateTime RequiredDate
            {
                get
                {
                    return ((System.DateTime)(this.Row["RequiredDate"]));
                }
                set
                {
                    this.Row["RequiredDate"] = value;
                }
            }
            /// <summary>
            /// Public write-only alias that stores the same RequiredDate column as the RequiredDate
            /// setter.
            /// </summary>
            public System.DateTime iRequiredDate
            {
                set
                {
                    this.Row["RequiredDate"] = value;
                }
            }
            /// <summary>
            /// Lets callers test for a missing placed date without reading DatePlaced itself.
            /// </summary>
            public bool IsDatePlacedNull()
            {
                return this.Row.IsNull("DatePlaced");
            }
            /// <summary>
            /// Returns null when the column holds DBNull; otherwise it unboxes the stored DateTime
            /// into a nullable.
            /// </summary>
            public System.Nullable<System.DateTime> DatePlaced
            {
                get
                {
                    if ((this.Row["DatePlaced"] == System.DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return ((System.Nullable<System.DateTime>)(this.Row["DatePlaced"]));
                    }
                }
                // Hands the nullable straight to the row. When value has no value, the row
                // receives a boxed null rather than DBNull; SetDatePlacedNull writes DBNull
                // explicitly.
                set
                {
                    this.Row["DatePlaced"] = value;
                }
            }
            /// <summary>
            /// Sets a concrete date. Clearing the date is done with SetDatePlacedNull, since this
            /// method takes a non-nullable DateTime.
            /// </summary>
            public void SetDatePlaced(System.DateTime val)
            {
                this.Row["DatePlaced"] = val;
            }
            /// <summary>
            /// Writes Convert.DBNull, after which IsDatePlacedNull returns true and DatePlaced
            /// returns null.
            /// </summary>
            public void SetDatePlacedNull()
            {
                this.Row["DatePlaced"] = System.Convert.DBNull;
            }
            /// <summary>
            /// LocationType column unboxed to its enum; LocationType_ stores the int form instead.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.OrderLocationType LocationType
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.OrderLocationType)(this.Row["LocationType"]));
                }
                set
                {
                    this.Row["LocationType"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.OrderLocationType LocationType_
            {
                set
                {
                    this.Row["LocationType"] = (int)value;
                }
            }
            public int LocationID
            {
                get
                {
                    return ((int)(this.Row["LocationID"]));
                }
                set
                {
                    this.Row["LocationID"] = value;
                }
            }

            internal int LocationIdRaw
            {
                set
                {
                    this.Row["LocationID"] = value;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column, the same as the supplier, purchaser and
            /// ship-via codes.
            /// </summary>
            public string LocationCode
            {
                get
                {
                    if (Row.IsNull("LocationCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["LocationCode"]));
                }
                set
                {
                    this.Row["LocationCode"] = value;
                }
            }

            internal string LocationCode_
            {
                set
                {
                    this.Row["LocationCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }

            /// <summary>
            /// The getter works the result out from the DocType column rather than reading POType.
            /// Standard and ReSupplyAnalysis both map to StockOrderType.Regular, BottomClosing and
            /// Consignment map to their own StockOrderType values, and any other DocType gives 0.
            /// For example, a DocType of Consignment returns (int)StockOrderType.Consignment. The
            /// getter never returns null even though the type is int?.
            /// </summary>
            public int? POOrderType
            {
                get
                {
                    int result = 0;

                    if ((MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType)Row["DocType"] == MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.Standard)
                        result = (int)StockOrderType.Regular;
                    else if ((MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType)Row["DocType"] == MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.BottomClosing)
                        result = (int)StockOrderType.BottomClosing;
                    else if ((MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType)Row["DocType"] == MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.Consignment)
                        result = (int)StockOrderType.Consignment;
                    else if ((MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType)Row["DocType"] == MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.ReSupplyAnalysis)
                        result = (int)StockOrderType.Regular;
                    return result;
                }
                // Stores the given value in the POType column, the same column that POTypeRaw
                // writes.
                set
                {
                    this.Row["POType"] = value;
                }
            }

            internal int POTypeRaw
            {
                set
                {
                    this.Row["POType"] = value;
                }
            }
            /// <summary>
            /// OtherStoreID column unboxed as int; it must not be DBNull when it is read.
            /// </summary>
            public int OtherStoreId
            {
                get
                {
                    return ((int)(this.Row["OtherStoreID"]));
                }
                set
                {
                    this.Row["OtherStoreID"] = value;
                }
            }
            /// <summary>
            /// Public write-only alias that stores the same OtherStoreID column.
            /// </summary>
            public int iOtherStoreId
            {
                set
                {
                    this.Row["OtherStoreID"] = value;
                }
            }
            /// <summary>
            /// Cast to string with no null check, so a DBNull column makes the getter throw; the
            /// same holds for AddrTo, ShipTo, Requisitioner, FOBPoint, Freight and the other
            /// free-text columns below.
            /// </summary>
            public string Reference
            {
                get
                {
                    return ((string)(this.Row["Reference"]));
                }
                set
                {
                    this.Row["Reference"] = value;
                }
            }
            public string AddrTo
            {
                get
                {
                    return ((string)(this.Row["AddrTo"]));
                }
                set
                {
                    this.Row["AddrTo"] = value;
                }
            }
            /// <summary>
            /// Returns 0 when the column is DBNull, so a missing ship-to id reads the same as an id
            /// of 0.
            /// </summary>
            public int ShipToID
            {
                get
                {
                    if (Row.IsNull("ShipToID"))
                    {
                        return 0;
                    }
                    return ((int)(this.Row["ShipToID"]));
                }
                set
                {
                    this.Row["ShipToID"] = value;
                }
            }
            public string ShipTo
            {
                get
                {
                    return ((string)(this.Row["ShipTo"]));
                }
                set
                {
                    this.Row["ShipTo"] = value;
                }
            }
            public int PurchaserID
            {
                get
                {
                    return ((int)(this.Row["PurchaserID"]));
                }
                set
                {
                    this.Row["PurchaserID"] = value;
                }
            }

            internal int PurchaserIdRaw
            {
                set
                {
                    this.Row["PurchaserID"] = value;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column; PurchaserCodeRaw writes DBNull when given
            /// null.
            /// </summary>
            public string PurchaserCode
            {
                get
                {
                    if (Row.IsNull("PurchaserCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["PurchaserCode"]));
                }
                set
                {
                    this.Row["PurchaserCode"] = value;
                }
            }

            internal string PurchaserCodeRaw
            {
                set
                {
                    this.Row["PurchaserCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Unlike SupplierName, this getter returns string.Empty rather than null for a DBNull
            /// column.
            /// </summary>
            public string PurchaserName
            {
                get
                {
                    if (Row.IsNull("PurchaserName"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["PurchaserName"]));
                }
                set
                {
                    this.Row["PurchaserName"] = value;
                }
            }

            internal string PurchaserName_
            {
                set
                {
                    this.Row["PurchaserName"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            public string Requisitioner
            {
                get
                {
                    return ((string)(this.Row["Requisitioner"]));
                }
                set
                {
                    this.Row["Requisitioner"] = value;
                }
            }
            public int ShipViaID
            {
                get
                {
                    return ((int)(this.Row["ShipViaID"]));
                }
                set
                {
                    this.Row["ShipViaID"] = value;
                }
            }

            internal int ShipViaID_
            {
                set
                {
                    this.Row["ShipViaID"] = value;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column; ShipViaCode_ writes DBNull when given
            /// null.
            /// </summary>
            public string ShipViaCode
            {
                get
                {
                    if (Row.IsNull("ShipViaCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["ShipViaCode"]));
                }
                set
                {
                    this.Row["ShipViaCode"] = value;
                }
            }

            internal string ShipViaCode_
            {
                set
                {
                    this.Row["ShipViaCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column, like ShipViaCode.
            /// </summary>
            public string ShipViaName
            {
                get
                {
                    if (Row.IsNull("ShipViaName"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["ShipViaName"]));
                }
                set
                {
                    this.Row["ShipViaName"] = value;
                }
            }

            internal string ShipViaName_
            {
                set
                {
                    this.Row["ShipViaName"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            public string FOBPoint
            {
                get
                {
                    return ((string)(this.Row["FOBPoint"]));
                }
                set
                {
                    this.Row["FOBPoint"] = value;
                }
            }
            public string Freight
            {
                get
                {
                    return ((string)(this.Row["Freight"]));
                }
                set
                {
                    this.Row["Freight"] = value;
                }
            }
            public int PayTermID
            {
                get
                {
                    return ((int)(this.Row["PayTermID"]));
                }
                set
                {
                    this.Row["PayTermID"] = value;
                }
            }

            internal int PayTermIdRaw
            {
                set
                {
                    this.Row["PayTermID"] = value;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column; PayTermCodeRaw writes DBNull when given
            /// null.
            /// </summary>
            public string PayTermCode
            {
                get
                {
                    if (Row.IsNull("PayTermCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["PayTermCode"]));
                }
                set
                {
                    this.Row["PayTermCode"] = value;
                }
            }

            internal string PayTermCodeRaw
            {
                set
                {
                    this.Row["PayTermCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Returns string.Empty for a DBNull column, like PayTermCode.
            /// </summary>
            public string PayTermName
            {
                get
                {
                    if (Row.IsNull("PayTermName"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["PayTermName"]));
                }
                set
                {
                    this.Row["PayTermName"] = value;
                }
            }

            internal string PayTermName_
            {
                set
                {
                    this.Row["PayTermName"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// CurrencyID column unboxed as int; CurrencyCode is a separate column that this setter
            /// does not update.
            /// </summary>
            public int CurrencyID
            {
                get
                {
                    return ((int)(this.Row["CurrencyID"]));
                }
                set
                {
                    this.Row["CurrencyID"] = value;
                }
            }

            internal int CurrencyID_
            {
                set
                {
                    this.Row["CurrencyID"] = value;
                }
            }
            public string CurrencyCode
            {
                get
                {
                    if (Row.IsNull("CurrencyCode"))
                    {
                        return string.Empty;
                    }
                    return ((string)(this.Row["CurrencyCode"]));
                }
                set
                {
                    this.Row["CurrencyCode"] = value;
                }
            }

            internal string CurrencyCodeRaw
            {
                set
                {
                    this.Row["CurrencyCode"] = ((object)value != null) ? (object)value : Convert.DBNull;
                }
            }
            /// <summary>
            /// Unboxes the column as double, so it must hold a double and not another numeric type
            /// or DBNull, or the getter throws InvalidCastException.
            /// </summary>
            public double ExchangeRate
            {
                get
                {
                    return ((double)(this.Row["ExchangeRate"]));
                }
                set
                {
                    this.Row["ExchangeRate"] = value;
                }
            }

            internal double ExchangeRate_
            {
                set
                {
                    this.Row["ExchangeRate"] = value;
                }
            }
            /// <summary>
            /// InvDiscMode column unboxed to its enum; InvDiscMode_ stores the int form instead.
            /// </summary>
            public MELDADEX.APP.Core.Shared.Contracts.InvoiceDiscountMode InvDiscMode
            {
                get
                {
                    return ((MELDADEX.APP.Core.Shared.Contracts.InvoiceDiscountMode)(this.Row["InvDiscMode"]));
                }
                set
                {
                    this.Row["InvDiscMode"] = value;
                }
            }

            internal MELDADEX.APP.Core.Shared.Contracts.InvoiceDiscountMode InvDiscMode_
            {
                set
                {
                    this.Row["InvDiscMode"] = (int)value;
                }
            }
            /// <summary>
            /// InvDiscValue column, unboxed as double like ExchangeRate.
            /// </summary>
            public double InvDiscValue
            {
                get
                {
                    return ((double)(this.Row["InvDiscValue"]));
                }
                set
                {
                    this.Row["InvDiscValue"] = value;
                }
            }

            internal double InvDiscValueRaw
            {
                set
                {
                    this.Row["InvDiscValue"] = value;
                }
            }
            public string Comment
            {
                get
                {
                    return ((string)(this.Row["Comment"]));
                }
                set
                {
                    this.Row["Comment"] = value;
                }
            }
            public string ExternalDocNo
            {
                get
                {
                    return ((string)(this.Row["ExternalDocNo"]));
                }
                set
                {
                    this.Row["ExternalDocNo"] = value;
                }
            }
            public string SupplierDocNo
            {
                get
                {
                    return ((string)(this.Row["SupplierDocNo"]));
                }
                set
                {
                    this.Row["SupplierDocNo"] = value;
                }
            }
            public string SupplierDelNo
            {
                get
                {
                    return ((string)(this.Row["SupplierDelNo"]));
                }
                set
                {
                    this.Row["SupplierDelNo"] = value;
                }
            }
            /// <summary>
            /// Lets callers test for a missing supplier delivery date without reading the nullable
            /// property.
            /// </summary>
            public bool IsSupplierDelDateNull()
            {
                return this.Row.IsNull("SupplierDelDate");
            }
            /// <summary>
            /// Returns null for DBNull; otherwise it unboxes the stored DateTime into a nullable.
            /// </summary>
            public System.Nullable<System.DateTime> SupplierDelDate
            {
                get
                {
                    if ((this.Row["SupplierDelDate"] == System.DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return ((System.Nullable<System.DateTime>)(this.Row["SupplierDelDate"]));
                    }
                }
                set
                {
                    this.Row["SupplierDelDate"] = value;
                }
            }
            /// <summary>
            /// Takes a nullable DateTime, unlike SetDatePlaced, and passes it to the row as given;
            /// SetSupplierDelDateNull is the call that writes DBNull.
            /// </summary>
            public void SetSupplierDelDate(System.Nullable<System.DateTime> val)
            {
                this.Row["SupplierDelDate"] = val;
            }
            /// <summary>
            /// Writes Convert.DBNull, after which IsSupplierDelDateNull returns true.
            /// </summary>
            public void SetSupplierDelDateNull()
            {
                this.Row["SupplierDelDate"] = System.Convert.DBNull;
            }
            public string SupplierInvNo
            {
                get
                {
                    return ((string)(this.Row["SupplierInvNo"]));
                }
                set
                {
                    this.Row["SupplierInvNo"] = value;
                }
            }
            /// <summary>
            /// Lets callers test for a missing supplier invoice date without reading the nullable
            /// property.
            /// </summary>
            public bool IsSupplierInvDateNull()
            {
                return this.Row.IsNull("SupplierInvDate");
            }
            /// <summary>
            /// Returns null for DBNull; otherwise it unboxes the stored DateTime into a nullable.
            /// </summary>
            public System.Nullable<System.DateTime> SupplierInvDate
            {
                get
                {
                    if ((this.Row["SupplierInvDate"] == System.DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return ((System.Nullable<System.DateTime>)(this.Row["SupplierInvDate"]));
                    }
                }
                set
                {
                    this.Row["SupplierInvDate"] = value;
                }
            }
            /// <summary>
            /// Same pattern as SetSupplierDelDate: the nullable value goes to the row as given.
            /// </summary>
            public void SetSupplierInvDate(System.Nullable<System.DateTime> val)
            {
                this.Row["SupplierInvDate"] = val;
            }
            public void SetSupplierInvDateNull()
            {
                this.Row["SupplierInvDate"] = System.Convert.DBNull;
            }
            /// <summary>
            /// Unboxed as decimal, so the column must hold a decimal and not DBNull.
            /// </summary>
            public decimal SupplierInvAmt
            {
                get
                {
                    return ((decimal)(this.Row["SupplierInvAmt"]));
                }
                set
                {
                    this.Row["SupplierInvAmt"] = value;
                }
            }
            public string PostingComment
            {
                get
                {
                    return ((string)(this.Row["PostingComment"]));
                }
                set
                {
                    this.Row["PostingComment"] = value;
                }
            }
            /// <summary>
            /// Row-backed total, separate from the in-memory OrderTotalAmount field; assigning one
            /// does not change the other.
            /// </summary>
            internal decimal TotalAmount_
            {
                get
                {
                    return ((decimal)(this.Row["TotalAmount"]));
                }
                set
                {
                    this.Row["TotalAmount"] = value;
                }
            }
            /// <summary>
            /// Row-backed tax total, separate from the in-memory OrderTaxAmount field.
            /// </summary>
            internal decimal TotalTax_
            {
                get
                {
                    return ((decimal)(this.Row["TotalTax"]));
                }
                set
                {
                    this.Row["TotalTax"] = value;
                }
            }

            /// <summary>
            /// True only when the IsMatrixOrder bit is set in DocOption, tested by masking
            /// DocOption with that flag and comparing the result to the flag.
            /// </summary>
            public bool MatrixLayout
            {
                get
                {
                    return (this.DocOption & (int)MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderOption.IsMatrixOrder) == (int)MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderOption.IsMatrixOrder;
                }
                set
                {
                    // Returning early when nothing changes matters, because the XOR below flips
                    // the bit; without this check, setting true twice would turn the flag off
                    // again.
                    if (MatrixLayout == value) return;
                    // Flips only the IsMatrixOrder bit and leaves every other DocOption bit as it
                    // was. For a flag bit F, setting true on a DocOption without F stores
                    // DocOption | F, and setting false on one with F stores DocOption with F
                    // cleared.
                    this.DocOptionRaw = DocOption ^ (int)MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderOption.IsMatrixOrder;
                }
            }

            /// <summary>
            /// Sync identifier kept as a string in memory; it is null until it is assigned and is
            /// not read from the row.
            /// </summary>
            private string syncGuid;

            public string SyncGuid
            {
                get { return syncGuid; }
                set { syncGuid = value; }
            }

            /// <summary>
            /// Builds a new recLookup on every read from SupplierID, SupplierCode and SupplierName,
            /// so the result is a snapshot that later row changes do not update. SupplierID must be
            /// non-null or building it throws, and a missing name comes through as null.
            /// </summary>
            public MELDADEX.RMSPOP.Common.recLookup SupplierLookup
            {
                get
                {
                    return new recLookup(this.SupplierID, this.SupplierCode, this.SupplierName);
                }
            }

            /// <summary>
            /// Related order id kept in memory; it defaults to 0 and is separate from OriginPOID.
            /// </summary>
            private int otherPoId = 0;

            public int otherPOId
            {
                get { return otherPoId; }
                set { otherPoId = value; }
            }

            /// <summary>
            /// Worksheet id kept in memory; it defaults to 0.
            /// </summary>
            private int worksheetId = 0;
            public int WorksheetID
            {
                get { return worksheetId; }
                set { worksheetId = value; }
            }

            /// <summary>
            /// Backing field for OrderTotalAmount, held apart from the TotalAmount column.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal orderTotal;
            public decimal OrderTotalAmount
            {
                get
                {
                    return orderTotal;
                }
                set
                {
                    orderTotal = value;
                }
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private decimal orderTax;

            /// <summary>
            /// Plain get/set over orderTax; nothing here works it out from TaxAmount or
            /// ChargesTaxAmount.
            /// </summary>
            public decimal OrderTaxAmount
            {
                get
                {
                    return orderTax;
                }
                set
                {
                    orderTax = value;
                }
            }
        }

        public partial class borOrderEntry : borBase, MELDADEX.APP.Core.Shared.Contracts.IOrderItemBase
        {
            /// <summary>
            /// Owning order header for this line, typed as borOrder. No code shown here assigns it.
            /// </summary>
            private MELDADEX.POP.BO.boOrder.borOrder ParentOrder;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private bool deleted = false;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Nullable<System.DateTime> lastReceivedDate = default(System.Nullable<System.DateTime>);
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private double lastQuantityReceived = 0;
            internal bool ExtAmountDirty = false;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private string itemText = null;
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private boOrder.bocItemSerials entrySerials = null;
            private List<APP.Core.Shared.Contracts.IOrderSerialNumber> serialList;
            /// <summary>
            /// Plain get/set over the deleted field; setting it changes nothing in the Row.
            /// </summary>
            public bool Deleted
            {
                get
                {
                    return deleted;
                }
                set
                {
                    deleted = value;
                }
            }

            /// <summary>
            /// Stays null until a date is assigned, so callers must treat null as no receipt
            /// recorded on this object.
            /// </summary>
            public System.Nullable<System.DateTime> LastReceivedDate
            {
                get
                {
                    return lastReceivedDate;
                }
                set
                {
                    lastReceivedDate = value;
                }
            }
            /// <summary>
            /// In-memory quantity of the most recent receipt. It starts at 0 and is kept as a
            /// double, like TotalQtyReceived on the header.
            /// </summary>
            public double LastQuantityReceived
            {
                get
                {
                    return lastQuantityReceived;
                }
                set
                {
                    lastQuantityReceived = value;
                }
            }
        }
    }
}
