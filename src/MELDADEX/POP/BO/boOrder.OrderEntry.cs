using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Contracts.Tax;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// POP's order business objects encapsulated
    /// </summary>
    public partial class boOrder : boBase
    {
        /// <summary>
        /// An order entry business object for each POP order row
        /// </summary>

        public partial class borOrderEntry : borBase, IOrderItemBase
        {
            #region New Properties -V 3.50.7

            /// <summary>
            /// AL-2170: Property that has YES or blank value. blank for not required SN, for required SN "Yes"
            /// </summary>
            public int? SerialNumberEntry
            {
                // DBNull is returned as null. A non-null value must be a boxed int for the cast to
                // succeed.
                get { return Row["IsSerialNumber"] != DBNull.Value ? (int?)Row["IsSerialNumber"] : null; }
                set { Row["IsSerialNumber"] = value; }
            }

            /// <summary>
            /// AL-2170: Property that has Yes or blank value. blank for not yes for user clicked S/N Grid Row's Cell Button (...)
            /// </summary>
            public int? SNCellButtonClicked
            {
                get { return Row["IsSNCellButtonClicked"] != DBNull.Value ? (int?)Row["IsSNCellButtonClicked"] : null; }
                set { Row["IsSNCellButtonClicked"] = value; }
            }

            /// <summary>
            /// AL-2170: Property that has Value qty (user input) for qty receiving now, 
            /// </summary>
            public double? LTQtyRecvNow
            {
                get { return Row["LTQtyReceivingNow"] != DBNull.Value ? (double?)Row["LTQtyReceivingNow"] : null; }
                set { Row["LTQtyReceivingNow"] = value; }
            }

            #endregion

            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="dr">Base Data row</param>
            /// <param name="parent">Parent order record</param>
            internal borOrderEntry(System.Data.DataRow dr, borOrder parent)
                : base(dr)
            {
                this.ParentOrder = parent;
            }

            #region Properies

            /// <summary>
            /// Order to which the entry belongs
            /// </summary>
            public borOrder Parent
            {
                get { return this.ParentOrder; }
            }

            internal System.Data.DataTable EntryTable
            {
                // This resolves through the parent's business object storage, so the entry needs a
                // parent order to find its table.
                get { return this.ParentOrder.BO.Storage.Tables["OrderEntry"]; }
            }

            /// <summary>
            /// Unique system generated ID for this row in POP
            /// </summary>
            public int ID
            {
                get { return (int)this.Row["ID"]; }
                set { this.Row["ID"] = value; }
            }

            /// <summary>
            /// ID of the parent order in POP
            /// </summary>
            public int OrderID
            {
                get { return (int)this.Row["OrderID"]; }
                set { this.Row["OrderID"] = value; }
            }
            internal int OrderIDInternal { set { this.Row["OrderID"] = value; } }

            /// <summary>
            /// RMS OrderID linking with POP
            /// </summary>
            public int RmsOrderID
            {
                // This reads and writes the parent order's RmsID, not a column of this row.
                // Setting it changes the value seen by every entry of the order.
                get { return Parent.RmsID; }
                set { Parent.RmsID = value; }
            }

            /// <summary>
            /// ID of the store to which the order belongs in POP
            /// </summary>
            public int StoreID
            {
                get { return (int)this.Row["StoreID"]; }
                set { this.Row["StoreID"] = value; }
            }
            internal int StoreIDInternal { set { this.Row["StoreID"] = value; } }

            /// <summary>
            /// LinkID (for the host entry line for charge)
            /// </summary>
            public int LinkID
            {
                get { return (int)this.Row["LinkID"]; }
                set { this.Row["LinkID"] = value; }
            }


            /// <summary>
            /// RMS ID for the row
            /// </summary>
            public int RmsID
            {
                get { return (int)this.Row["RmsID"]; }
                set { this.Row["RmsID"] = value; }
            }
            internal int RmsIDInternal { set { this.Row["RmsID"] = value; } }

            /// <summary>
            /// Last update time in POP for this row
            /// </summary>
            public DateTime LastUpdated
            {
                get { return (DateTime)this.Row["LastUpdated"]; }
                set { this.Row["LastUpdated"] = value; }
            }

            /// <summary>
            /// Line type of the row - Item or dept or category from the define line type enum
            /// </summary>
            public OrderLineType LineType
            {
                get { return (OrderLineType)(int)this.Row["LineType"]; }
                set { this.Row["LineType"] = (int)value; }
            }
            internal OrderLineType LineTypeInternal { set { this.Row["LineType"] = (int)value; } }

            /// <summary>
            /// Line number for the row
            /// </summary>
            public int LineNumber
            {
                get { return (int)this.Row["LineNumber"]; }
                set { this.Row["LineNumber"] = value; }
            }

            /// <summary>
            ///  Department ID
            /// </summary>
            public int DepartmentID
            {
                get { return (int)this.Row["DepartmentID"]; }
                set { this.Row["DepartmentID"] = value; }
            }
            internal int DepartmentIDInternal { set { this.Row["DepartmentID"] = value; } }

            /// <summary>
            /// indicates whether Qty of items with "Whole number" property proper states 
            /// </summary>
            public bool IsWholeNumber
            {
                get { return (bool)this.Row["WholeNumber"]; }
                set { this.Row["WholeNumber"] = value; }
            }
            internal bool IsWholeNumberInternal { set { this.Row["WholeNumber"] = value; } }

            /// <summary>
            ///  Department Code
            /// </summary>
            public string DepartmentCode
            {
                get { return Row.IsNull("DepartmentCode") ? string.Empty : (string)this.Row["DepartmentCode"]; }
                set { this.Row["DepartmentCode"] = value; }
            }
            /// <summary>
            /// The internal setters map null to DBNull, while the public setters store the given
            /// value as is. The getters turn DBNull back into an empty string.
            /// </summary>
            internal string DepartmentCodeInternal { set { this.Row["DepartmentCode"] = value ?? (object)DBNull.Value; } }

            /// <summary>
            ///  Department Name
            /// </summary>
            public string DepartmentName
            {
                get { return Row.IsNull("DepartmentName") ? string.Empty : (string)this.Row["DepartmentName"]; }
                set { this.Row["DepartmentName"] = value; }
            }
            internal string DepartmentNameInternal { set { this.Row["DepartmentName"] = value ?? (object)DBNull.Value; } }

            /// <summary>
            ///  Category ID
            /// </summary>
            public int CategoryID
            {
                get { return (int)this.Row["CategoryID"]; }
                set { this.Row["CategoryID"] = value; }
            }
            internal int CategoryIDInternal { set { this.Row["CategoryID"] = value; } }

            /// <summary>
            ///  Category Code
            /// </summary>
            public string CategoryCode
            {
                get { return Row.IsNull("CategoryCode") ? string.Empty : (string)this.Row["CategoryCode"]; }
                set { this.Row["CategoryCode"] = value; }
            }
            internal string CategoryCodeInternal { set { this.Row["CategoryCode"] = value ?? (object)DBNull.Value; } }

            /// <summary>
            ///  Category Name
            /// </summary>
            public string CategoryName
            {
                get { return Row.IsNull("CategoryName") ? string.Empty : (string)this.Row["CategoryName"]; }
                set { this.Row["CategoryName"] = value; }
            }
            internal string CategoryNameInternal { set { this.Row["CategoryName"] = value ?? (object)DBNull.Value; } }

            /// <summary>
            /// Entry type - Item or class
            /// </summary>
            public OrderEntryType EntryType
            {
                get { return (OrderEntryType)(int)this.Row["EntryType"]; }
                set { this.Row["EntryType"] = (int)value; }
            }
            internal OrderEntryType EntryTypeInternal { set { this.Row["EntryType"] = (int)value; } }

            /// <summary>
            /// ID of the associated entry in RMS
            /// </summary>
            public int EntryID
            {
                get { return (int)this.Row["EntryID"]; }
                set { this.Row["EntryID"] = value; }
            }
            internal int EntryIDInternal { set { this.Row["EntryID"] = value; } }

            /// <summary>
            /// Code for the associated entry in RMS
            /// </summary>
            public string EntryCode
            {
                get { return Row.IsNull("EntryCode") ? string.Empty : (string)this.Row["EntryCode"]; }
                set { this.Row["EntryCode"] = value; }
            }
            internal string EntryCodeInternal { set { this.Row["EntryCode"] = value ?? (object)DBNull.Value; } }

            /// <summary>
            /// ItemType and ClassType share the single ItemType column. EntryType decides which
            /// reading applies.
            /// </summary>
            internal ItemType ItemTypeInternal
            {
                get { return (ItemType)(short)this.Row["ItemType"]; }
                set { this.Row["ItemType"] = (short)(int)value; }
            }

            /// <summary>
            /// Type of the associated item in RMS
            /// </summary>
            public ItemType ItemType
            {
                // For non-item entries this reports Regular, whatever the column holds.
                get { return EntryType == OrderEntryType.Item ? ItemTypeInternal : ItemType.Regular; }
                set { ItemTypeInternal = value; }
            }
            internal ItemClassType ClassTypeInternal
            {
                get { return (ItemClassType)(short)this.Row["ItemType"]; }
                set { this.Row["ItemType"] = (short)(int)value; }
            }
            /// <summary>
            /// Class type of the associated item in RMS
            /// </summary>
            public ItemClassType ClassType
            {
                // For non-class entries this reports Unknown, whatever the column holds.
                get { return EntryType == OrderEntryType.Class ? ClassTypeInternal : ItemClassType.Unknown; }
                set { ClassTypeInternal = value; }
            }

            internal int ItemTaxIDInternal
            {
                get { return (int)this.Row["ItemTaxID"]; }
                set { this.Row["ItemTaxID"] = value; }
            }
            /// <summary>
            /// Item Tax ID
            /// </summary>
            public int ItemTaxID
            {
                get { return this.ItemTaxIDInternal; }
                set { this.ItemTaxIDInternal = value; }
            }
            internal string ItemTaxCodeInternal
            {
                get { return this.Row.IsNull("ItemTaxCode") ? string.Empty : (string)this.Row["ItemTaxCode"]; }
                set { this.Row["ItemTaxCode"] = value ?? (object)DBNull.Value; }
            }
            /// <summary>
            /// Item Tax code 
            /// </summary>
            public string ItemTaxCode
            {
                get { return this.ItemTaxCodeInternal; }
                set { this.ItemTaxCodeInternal = value; }
            }
            internal double TaxRateInternal
            {
                get { return (double)this.Row["TaxRate"]; }
                set { this.Row["TaxRate"] = value; }
            }
            /// <summary>
            /// Item Tax rate
            /// </summary>
            public double ItemTaxRate
            {
                get { return this.TaxRateInternal; }
                set { this.TaxRateInternal = value; }
            }
            /// <summary>
            /// Order number of the entry
            /// </summary>
            public string OrderNumber
            {
                get { return (string)this.Row["OrderNumber"]; }
                set { this.Row["OrderNumber"] = value; }
            }
            /// <summary>
            /// New entry price change option - default is No change
            /// </summary>
            public double? NewPrice
            {
                get { return this.Row["NewPrice"] == DBNull.Value ? null : (double?)Convert.ToDouble(this.Row["NewPrice"]); }
                set { this.Row["NewPrice"] = value; }
            }
            internal double NewPriceInternal { set { this.Row["NewPrice"] = value; } }
            /// <summary>
            /// Price for the entry
            /// </summary>
            public double Price
            {
                // A missing price reads as 0.0 rather than throwing.
                get { return this.Row["Price"] == DBNull.Value ? 0.0 : Convert.ToDouble(this.Row["Price"]); }
                set { this.Row["Price"] = value; }
            }
            internal double PriceInternal { set { this.Row["Price"] = value; } }
            /// <summary>
            /// Timestamp from database
            /// </summary>
            public Byte[] DBTimeStamp
            {
                get { return (byte[])this.Row["DBTimeStamp"]; }
                set { this.Row["DBTimeStamp"] = value; }
            }
            internal byte[] DBTimeStampInternal { set { this.Row["DBTimeStamp"] = value; } }
            /// <summary>
            /// Line description
            /// </summary>
            public string Description
            {
                get { return (string)Row["Description"]; }
                set { this.Row["Description"] = value; }
            }
            /// <summary> 
            /// Unit of measure ID
            /// </summary>
            public int UOMID
            {
                get { return (int)this.Row["UOMID"]; }
                set { this.Row["UOMID"] = value; }
            }
            internal int UOMIDInternal { set { this.Row["UOMID"] = value; } }
            /// <summary>
            ///  Unit of measure code
            /// </summary>
            public string UOMCode
            {
                get { return Row.IsNull("UOMCode") ? string.Empty : (string)this.Row["UOMCode"]; }
                set { this.Row["UOMCode"] = value; }
            }
            internal string UOMCodeInternal { set { this.Row["UOMCode"] = value ?? (object)DBNull.Value; } }
            /// <summary>
            /// Ordered quantity
            /// </summary>
            public double Quantity
            {
                get { return (double)this.Row["Quantity"]; }
                set { this.Row["Quantity"] = value; }
            }
            internal double QuantityInternal { set { this.Row["Quantity"] = value; } }

            /// <summary>
            /// MPQ of this item
            /// </summary>
            public double? MPQ
            {
                get { return this.Row["MPQ"] != DBNull.Value ? (double?)this.Row["MPQ"] : null; }
                set { this.Row["MPQ"] = value; }
            }

            /// <summary>
            /// Received quantity
            /// </summary>
            public double QtyReceived
            {
                get { return (double)this.Row["QtyReceived"]; }
                set { this.Row["QtyReceived"] = value; }
            }

            internal double QtyReceivedInternal { set { this.Row["QtyReceived"] = value; } }

            /// <summary>
            /// To be received quantity = Ordered + ExeededQty - Received Qty
            /// </summary>
            public double QtyToReceive
            {
                get { return (double)this.Row["QtyToReceive"]; }
                set { this.Row["QtyToReceive"] = value; }
            }

            /// <summary>
            /// To be received quantity = Ordered + ExeededQty - Received Qty
            /// </summary>
            public double iQtyToReceive
            {
                // This property uses the same QtyToReceive column as QtyToReceive, so writing
                // either one changes both.
                get { return (double) this.Row["QtyToReceive"]; }
                set { this.Row["QtyToReceive"] = value; }
            }

            /// <summary>
            /// Current Receievd quantity
            /// </summary>
            public double QtyCurrentReceived
            {
                get { return (double)this.Row["QtyCurrentReceived"]; }
                set { this.Row["QtyCurrentReceived"] = value; }
            }
            /// <summary>
            /// Invoiced quantity
            /// </summary>
            public double QtyInvoiced
            {
                get { return (double)this.Row["QtyInvoiced"]; }
                set { this.Row["QtyInvoiced"] = value; }
            }
            internal double QtyInvoicedInternal { set { this.Row["QtyInvoiced"] = value; } }
            /// <summary>
            /// To be invoiced quantity = Received Qty - Invoiced Qty
            /// </summary>
            public double QtyToInvoice
            {
                get { return (double)this.Row["QtyToInvoice"]; }
                set { this.Row["QtyToInvoice"] = value; }
            }
            internal double QtyToInvoiceInternal { set { this.Row["QtyToInvoice"] = value; } }
            /// <summary>
            /// Quantity per unit of measure
            /// </summary>
            public double QtyPerUOM
            {
                // A stored 0 is reported as 1 so conversions by units per measure never multiply
                // or divide by zero. A DBNull value still fails the cast.
                get { return (double)this.Row["QtyPerUOM"] != 0.0 ? (double)this.Row["QtyPerUOM"] : 1.0; }
                set { this.Row["QtyPerUOM"] = value; }
            }
            internal double QtyPerUOMInternal { set { this.Row["QtyPerUOM"] = value; } }
            /// <summary>
            /// Line unit cost in item's currency
            /// </summary>
            public decimal UnitCost
            {
                get { return (decimal)this.Row["UnitCost"]; }
                set
                {
                    this.Row["UnitCost"] = value;
                    // The cost is written before UnitAmount is read back, because the getter
                    // computes from the stored UnitCost. Swapping these two lines would store the
                    // amount for the old cost.
                    this.Row["UnitAmount"] = UnitAmount;
                }
            }
            /// <summary>
            /// Unlike the public setter, this leaves the UnitAmount column as it was.
            /// </summary>
            internal decimal UnitCostInternal { set { this.Row["UnitCost"] = value; } }
            /// <summary>
            /// Discount rate for the line
            /// </summary>
            public double LineDiscRate
            {
                get { return (double)this.Row["LineDiscRate"]; }
                set
                {
                    this.Row["LineDiscRate"] = value;
                    // The rate must be stored first so the recomputed UnitAmount reflects the new
                    // discount.
                    this.Row["UnitAmount"] = UnitAmount;
                }
            }
            internal double LineDiscRateInternal { set { this.Row["LineDiscRate"] = value; } }
            /// <summary>
            /// Line unit cost in store's currency (RMS Level)
            /// </summary>
            internal decimal UnitCostRMS
            {
                get { return (decimal)this.Row["UnitCostRMS"]; }
                set { this.Row["UnitCostRMS"] = value; }
            }
            internal decimal ExtendedCostInternal
            {
                get { return (decimal)this.Row["ExtendedCost"]; }
                set
                {
                    this.Row["ExtendedCost"] = value;
                    // Setting the extended cost also refreshes the stored UnitAmount column from
                    // the current cost and discount.
                    this.Row["UnitAmount"] = UnitAmount;
                }
            }

            /// <summary>
            /// Extended line cost in item's currency
            /// </summary>
            public decimal ExtendedCost
            {
                get { return this.ExtendedCostInternal; }
                set { this.ExtendedCostInternal = value; }
            }
            /// <summary>
            /// ID of the link if the line is linked to another line in the store
            /// </summary>
            public int LinkedEntryID
            {
                get { return (int)this.Row["LinkedEntryID"]; }
                set { this.Row["LinkedEntryID"] = value; }
            }
            internal int LinkedEntryIDInternal { set { this.Row["LinkedEntryID"] = value; } }
            /// <summary>
            /// POP order entry ID
            /// </summary>
            public int InventoryOfflineID
            {
                get { return (int)this.Row["InventoryOfflineID"]; }
                set { this.Row["InventoryOfflineID"] = value; }
            }
            internal int InventoryOfflineIDInternal { set { this.Row["InventoryOfflineID"] = value; } }
            /// <summary>
            /// Comment associated with the line entry
            /// </summary>
            public string Comment
            {
                get { return (string)this.Row["Comment"]; }
                set { this.Row["Comment"] = value; }
            }
            public bool BIDPrice
            {
                get { return (bool)this.Row["BIDPrice"]; }
                set { this.Row["BIDPrice"] = value; }
            }
            internal bool BIDPriceInternal { set { this.Row["BIDPrice"] = value; } }
            /// <summary>
            /// Item restock level in store inventory
            /// </summary>
            public double ItemRestockLevel
            {
                get { return (double)this.Row["ItemRestockLevel"]; }
                set { this.Row["ItemRestockLevel"] = value; }
            }
            internal double ItemRestockLevelInternal { set { this.Row["ItemRestockLevel"] = value; } }
            /// <summary>
            /// Item reorder point in store inventory
            /// </summary>
            public double ItemReorderPoint
            {
                get { return (double)this.Row["ItemReorderPoint"]; }
                set { this.Row["ItemReorderPoint"] = value; }
            }
            internal double ItemReorderPointInternal { set { this.Row["ItemReorderPoint"] = value; } }
            /// <summary>
            /// Item qty on hand in store inventory
            /// </summary>
            public double ItemQtyOnHand
            {
                get { return (double)this.Row["ItemQtyOnHand"]; }
                set { this.Row["ItemQtyOnHand"] = value; }
            }
            internal double ItemQtyOnHandInternal { set { this.Row["ItemQtyOnHand"] = value; } }
            /// <summary>
            /// Item qty on order with vendor in store inventory
            /// </summary>
            public double OnOrder
            {
                get { return (double)this.Row["OnOrder"]; }
                set { this.Row["OnOrder"] = value; }
            }
            /// <summary>
            /// ItemQtyCommitted
            /// </summary>
            public double ItemQtyCommitted
            {
                get { return (double)this.Row["ItemQtyCommitted"]; }
                set { this.Row["ItemQtyCommitted"] = value; }
            }
            internal double ItemQtyCommittedInternal { set { this.Row["ItemQtyCommitted"] = value; } }
            /// <summary>
            /// Retrieved from Items DB Table, item's caption
            /// </summary>
            public string ExtendedDescription
            {
                // Unlike the code and name properties, the item description getters return null
                // for DBNull, not an empty string.
                get { return Row.IsNull("ExtendedDescription") ? null : (string)this.Row["ExtendedDescription"]; }
                set { this.Row["ExtendedDescription"] = value; }
            }
            /// <summary>
            /// Retried from Items DB Table, item's description 1
            /// </summary>
            public string SubDescription1
            {
                get { return Row.IsNull("SubDescription1") ? null : (string)this.Row["SubDescription1"]; }
                set { this.Row["SubDescription1"] = value; }
            }

            /// <summary>
            /// Retired From Items DB Table, Item's Description 2
            /// </summary>
            public string SubDescription2
            {
                get { return Row.IsNull("SubDescription2") ? null : (string)this.Row["SubDescription2"]; }
                set { this.Row["SubDescription2"] = value; }
            }

            /// <summary>
            /// Retried From Items DB Table, Item's Description 3
            /// </summary>
            public String SubDescription3
            {
                get { return (Row.IsNull("SubDescription3") ? null : (string)this.Row["SubDescription3"]); }
                set { this.Row["SubDescription3"] = value; }
            }

            /// <summary>
            /// Retrieved from Items DB Table, item's status code
            /// </summary>
            public Int16 Inactive
            {
                get { return (Int16)Row["Inactive"]; }
                set { this.Row["Inactive"] = value; }
            }


            /// <summary>
            /// Charges on line
            /// </summary>
            public decimal Charges
            {
                get { return (decimal)this.Row["Charges"]; }
                set { this.Row["Charges"] = value; }
            }

            /// <summary>
            /// Extended Charges on a line
            /// </summary>
            public decimal ExtCharges
            {
                get { return (decimal)this.Row["Ext.Charges"]; }
                set { this.Row["Ext.Charges"] = value; }
            }

            /// <summary>
            /// LandedCost on line
            /// </summary>
            public decimal LandedCost
            {
                get { return (decimal)this.Row["LandedCost"]; }
                set { this.Row["LandedCost"] = value; }
            }

            /// <summary>
            /// Extended LandedCost on a line
            /// </summary>
            public decimal ExtLandedCost
            {
                get { return (decimal)this.Row["Ext.LandedCost"]; }
                set { this.Row["Ext.LandedCost"] = value; }
            }

            /// <summary>
            /// Unit cost that has its line adjusted from line discount
            /// </summary>
            public decimal UnitAmount
            {
                get
                {
                    decimal UnitAmt = UnitCost;
                    decimal DiscPercent = Convert.ToDecimal(LineDiscRate);
                    // The discount step runs only when the rate is non-zero. A zero rate returns
                    // the unit cost unchanged, apart from rounding.
                    // The discount is a percentage of the unit cost. For example, cost 10.00 at
                    // rate 15 gives 10.00 - 1.50 = 8.50. The result is then rounded to
                    // CurrencyDecimals.CostDigits.
                    if (DiscPercent != 0) UnitAmt = UnitAmt - ((UnitAmt * DiscPercent) / 100);
                    decimal UnitAmtFormated = Math.Round(UnitAmt, CurrencyDecimals.CostDigits);

                    return UnitAmtFormated;
                }
                set { this.Row["UnitAmount"] = value; }
            }

            /// <summary>
            /// Raised by boOrder.BOrder when update the entry received qty
            /// Overide by boOrder.borOrderEntry when this qty property changed
            /// </summary>
            protected virtual void OnQuantityReceivedUpdated()
            { }

            /// <summary>
            /// Amounts are always recalculated from the ordered quantity, never the received one.
            /// </summary>
            internal void RecalculateAmounts(bool report) => this.RecalculateLine(report, false);
            internal void RecalculateLine(bool report, bool useReceived)
            {
                // Entry types ordered below Item in the enum are skipped entirely. This relies on
                // the numeric order of OrderEntryType.
                if (EntryType < OrderEntryType.Item) { return; }
                double Qty = useReceived ? QtyReceived : Quantity;
                // Charge lines always price on the ordered Quantity, even when useReceived asks
                // for the received quantity.
                if (this.EntryType == OrderEntryType.Charge) { Qty = Quantity; }
                decimal UnitAmt = UnitAmount;
                double BaseQty = Qty;
                // The edit mode decides the quantity that is extended. Invoice mode uses
                // QtyToInvoice, Delivery mode uses QtyToReceive, and any other mode keeps Qty. Qty
                // itself is still passed to the tax calculator alongside BaseQty.
                switch (ParentOrder.BO.orderEditMode)
                {
                    case boOrderEditMode.Invoice: BaseQty = QtyToInvoice; break;
                    // In Delivery mode the received-quantity hook fires on every recalculation,
                    // before the extended cost is written.
                    case boOrderEditMode.Delivery: BaseQty = QtyToReceive; OnQuantityReceivedUpdated(); break;
                }
                // For example, UnitAmount 8.50 times BaseQty 3 gives 25.50. This is rounded to
                // CostDigits and also refreshes the stored UnitAmount.
                this.ExtendedCostInternal = Math.Round(UnitAmt * (decimal)BaseQty, CurrencyDecimals.CostDigits);
                // Detached rows and lines of a closed order get their extended cost but are never
                // pushed to the tax calculator.
                if (Row.RowState == DataRowState.Detached || (Parent.OrderStatus == POAndTransferOrderStatus.Closed)) { return; }
                int TaxID = ItemTaxID;
                // Only item entries on merchandise lines are flagged to the tax calculator with
                // this value.
                bool isMerchandiseItem = (EntryType == OrderEntryType.Item && LineType == OrderLineType.Merchandise);
                decimal UC = UnitCost;
                double DiscRate = LineDiscRate;
                if (report)
                {
                    // With reporting on, a true result marks the extended amount as changed so
                    // NotifyExtAmountChanged will refresh it.
                    if (this.Parent.TaxCalc.UpdateLineWithDiscountAndReport(this.ID, TaxID, Qty, BaseQty, UC, UnitAmt, DiscRate, isMerchandiseItem)) { ExtAmountDirty = true; }
                    // The line's stored tax rate is taken from the calculator entry keyed by this
                    // row's ID. This keeps the row in step with the rate the calculator applied.
                    horTaxSourceEntryBase taxEntry =this.Parent.TaxCalc.GetEntry(this.ID);
                    this.TaxRateInternal = taxEntry.TaxRate;
                }
                else
                {
                    // Without reporting, the calculator is updated silently. Neither the dirty
                    // flag nor the stored TaxRate changes.
                    this.Parent.TaxCalc.SetLineWithDiscount(this.ID, TaxID, Qty, BaseQty, UC, UnitAmt, DiscRate,isMerchandiseItem);
                }
            }
            internal void NotifyExtAmountChanged()
            {
                // This does nothing unless a reported tax update marked the amount dirty.
                if (!ExtAmountDirty) { return; }
                // The flag is cleared before the refresh, so each change raises at most one
                // refresh of ExtAmount.
                ExtAmountDirty = false;
                this.Parent.RefreshFields(new string[] { "ExtAmount" });
            }
            internal void ApplyItemTax(int taxID, bool useOrderSetting)
            {
                int itemTaxId = taxID;
                // A non-zero tax ID is discarded in favour of 0 when the order setting is
                // requested and the parent's SupplierTaxExempt_ is true.
                if (itemTaxId != 0 && useOrderSetting && ((boOrder.borOrderBase)(this.Parent)).SupplierTaxExempt_) { itemTaxId = 0; }
                this.ItemTaxIDInternal = itemTaxId;
                // A tax ID of 0 clears the code to DBNull and skips the ItemTax lookup. The lookup
                // is only done for non-zero IDs.
                if (itemTaxId == 0) { this.ItemTaxCodeInternal = null; return; }
                this.ItemTaxCodeInternal = Parent.BO.BRule.Shared.ItemTax[itemTaxId].Code;
            }

            internal double CurrentTaxRate
            {
                get
                {
                    horTaxSourceEntryBase tx =this.Parent.TaxCalc.GetEntry(this.ID);
                    // This returns 0 when the calculator holds no entry for this row's ID, for
                    // example before the line has been pushed to it.
                    if (tx == null) { return 0.0; }
                    return tx.TaxRate;
                }
            }

            /// <summary>
            /// Gets or sets the Guid for the POP <see cref="borOrderEntry"/>
            /// </summary>
            public String SyncGuid
            {
                get { return itemText; }
                set { itemText = value; }
            }

            #endregion

            #region Properties
            #region For JIT/WebPOP
            protected virtual boOrder.bocItemSerials EntrySerials
            {
                get { return entrySerials; }
                set { entrySerials = value; }
            }

            public IEnumerable<IOrderSerialNumber> Serials
            {
                get
                {
                    // The list is built once and reused. Serial numbers added to or removed from
                    // EntrySerials afterwards are not reflected.
                    if (serialList != null)
                    {
                        return serialList;
                    }

                    serialList = new List<IOrderSerialNumber>();

                    foreach (boSerialNumber.borSerialNumber borSerialNumber in EntrySerials)
                    {
                        // Each element must implement IOrderSerialNumber, or the cast throws
                        // InvalidCastException.
                        serialList.Add((IOrderSerialNumber)borSerialNumber);
                    }

                    return serialList;
                }
            }
            #endregion
            #endregion

            /// <summary>
            /// Only the listed fields are copied. ID, OrderID, StoreID, RmsID, LineNumber and the
            /// received and invoiced quantities keep this row's values.
            /// </summary>
            internal void CopyFrom(borOrderEntry entry)
            {
                this.EntryTypeInternal = entry.EntryType;
                this.EntryIDInternal = entry.EntryID;
                this.EntryCodeInternal = entry.EntryCode;
                this.ItemTypeInternal = entry.ItemType;
                this.ClassTypeInternal = entry.ClassTypeInternal;
                this.ItemTaxIDInternal = entry.ItemTaxID;
                this.ItemTaxCodeInternal = entry.ItemTaxCode;
                this.OrderNumber = entry.OrderNumber;
                this.Description = entry.Description;
                this.UOMIDInternal = entry.UOMID;
                this.UOMCodeInternal = entry.UOMCode;
                this.QuantityInternal = entry.Quantity;
                this.QtyPerUOMInternal = entry.QtyPerUOM;
                this.UnitCostInternal = entry.UnitCost;
                this.LineDiscRateInternal = entry.LineDiscRate;
                this.UnitCostRMS = entry.UnitCostRMS;
                // This is set after UnitCost and LineDiscRate, and its setter refreshes
                // UnitAmount. The copied row therefore ends with an amount that matches the copied
                // cost and discount.
                this.ExtendedCostInternal = entry.ExtendedCost;
                this.LinkedEntryIDInternal = entry.LinkedEntryID;
                this.InventoryOfflineIDInternal = entry.InventoryOfflineID;
                this.Comment = entry.Comment;
                this.BIDPriceInternal = entry.BIDPrice;
                this.ItemQtyOnHandInternal = entry.ItemQtyOnHand;
                this.ItemQtyCommittedInternal = entry.ItemQtyCommitted;
                this.Inactive = entry.Inactive;
            }
        }

        /// <summary>
        /// POP Order object
        /// </summary>
        public partial class borOrder : borOrderBase, biMatrixEdit, IPurchaseOrder, IPurchaseOrderV2
        {
            public bool serialNumCountNotEqualToQnt = false;

            bocOrderItems itemList;
            bocOrderCharges chargeList;
            horCurrency currencyInfo;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            System.Collections.Generic.Dictionary<int, double> rmsEntries;
            /// <summary>
            /// These expose the live lists, so callers see later additions without taking a copy.
            /// </summary>
            public  System.Collections.Generic.IEnumerable<int> DeletedPOD_OrderEntryIds { get { return deletedPodEntryIds; } }

            public  System.Collections.Generic.IEnumerable<int> DeletedPurchaseOrderEntryIds { get { return deletedEntryIds; } }
            private System.Collections.Generic.List<int> deletedEntryIds = new System.Collections.Generic.List<int>();
            private System.Collections.Generic.List<int> deletedPodEntryIds = new System.Collections.Generic.List<int>();
            private System.Collections.Generic.List<System.Tuple<int, double>> deletedEntryIdPairs = new System.Collections.Generic.List<System.Tuple<int, double>>();
            recSupplierPO supplierRecord;
            public  System.Collections.Generic.IEnumerable<System.Tuple<int, double>> DeletedEntryIDs { get { return deletedEntryIdPairs; } }
            private System.Collections.Generic.List<System.Guid> deletedPurchaseOrderEntryGuids = new System.Collections.Generic.List<System.Guid>();
            /// <summary>
            /// The setter copies the given sequence into a new list. A null value throws
            /// ArgumentNullException from the List constructor.
            /// </summary>
            public  System.Collections.Generic.IEnumerable<System.Guid> DeletedPurchaseOrderEntries { get { return deletedPurchaseOrderEntryGuids; } private set { deletedPurchaseOrderEntryGuids = new System.Collections.Generic.List<System.Guid>(value); } }
            private System.Collections.Generic.List<System.Guid> pendingDeletedEntries = new System.Collections.Generic.List<System.Guid>();
            private System.Collections.Generic.List<System.Guid> deletedPodOrderEntryGuids = new System.Collections.Generic.List<System.Guid>();

            /// <summary>
            /// Gets a list of Received Order Entries
            /// </summary>
            public System.Collections.Generic.List<ReceivedEntry> ReceivedEntries = new System.Collections.Generic.List<ReceivedEntry>();

            public  System.Collections.Generic.IEnumerable<System.Guid> DeletedPOD_OrderEntries
            {
                get => deletedPodOrderEntryGuids;
                private set
                {
                    // A null value clears the existing list instead of storing null, so the getter
                    // never returns null.
                    if (value != null)
                    {
                        deletedPodOrderEntryGuids = new System.Collections.Generic.List<System.Guid>(value);
                    }
                    else
                    {
                        deletedPodOrderEntryGuids.Clear();
                    }
                }
            }
            public  System.Collections.Generic.Dictionary<int, double> RMSEntries { get { return rmsEntries; } set { rmsEntries = value; } }
            System.Collections.Generic.IEnumerable<IOrderItemBase> cachedOrderItems;
            System.Collections.Generic.IEnumerable<IOrderItemBase> cachedOrderCharges;

            #region JIT
            #region FIELD DECLARATIONS

            const string OrderTypeName = "Order";
            private decimal? cachedItemsTotal=null;

            private CostDistributionMethod costDistributionMethod;

            #endregion
            #endregion

            internal borOrder(System.Data.DataRow dr, boOrder bo)
                : base(dr, bo)
            {
                // The currency is looked up only for a non-zero CurrencyID. An order without one
                // exposes a null Currency.
                if (this.CurrencyID != 0) { this.currencyInfo = this.BO.BRule.Shared.Currency[this.CurrencyID]; } else { this.currencyInfo = null; }
                this.itemList = new bocOrderItems(this);
                this.chargeList = new bocOrderCharges(this);
                // This runs last, once the currency and the item and charge lists are in place.
                this.RecalculateTotals();
            }

            /// <summary>
            /// A RMS Supplier object assigned to the POP order
            /// </summary>
            public recSupplierPO Supplier
            {
                get
                {
                    // The supplier is fetched on first access and then kept, even if SupplierID
                    // changes later. A SupplierID of 0 yields null, and a null lookup result is
                    // retried on the next read.
                    if (this.supplierRecord == null) { if (this.SupplierID != 0) { this.supplierRecord = this.BO.BRule.DbRul.Record.GetSupplier(this.SupplierID, 0); } }
                    return this.supplierRecord;
                }
            }

            public bocOrderItems Items
            {
                get { return this.itemList; }
            }

            public bocOrderCharges Charges
            {
                get { return this.chargeList; }
            }

            public horCurrency Currency
            {
                get { return this.currencyInfo; }
            }

            public hoTaxCalculator TaxCalc
            {
                get { return this.BO.taxCalculator; }
            }
        }
    }
}
