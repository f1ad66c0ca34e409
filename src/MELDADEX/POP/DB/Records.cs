/*
 * Record classes that carry purchase-module data between the data-access layer and its callers.
 * They cover items and suppliers extended with purchase fields, item stock figures, lookup rows,
 * RMS stock movements, and the header, posting and tax lines of invoices that doFinanceApp writes
 * to finance. They hold values only, apart from three pieces of logic: GetUOM resolves a
 * purchase-unit slot into a unit and its base quantity, recInventoryTransfer has a copy
 * constructor, and recItemPO answers the ILookupable contract so an item can appear in a lookup by
 * code and name.
 */
using System;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.DB {

    /// <summary>An RMS item with the module's purchase data (POA_Item).</summary>
    public class recItemPO : recItem, ILookupable {

        /// <summary>
        /// Passes the RMS item to recItem's constructor. The purchase fields start at their
        /// defaults, which means three empty unit slots, and the caller sets them afterwards.
        /// </summary>
        public recItemPO(recItem item) : base(item) {
        }

        /// <summary>
        /// Explicit interface members: a lookup sees the item's ItemLookupCode as its code and
        /// Description as its name, while the class's own public members stay unchanged.
        /// </summary>
        string ILookupable.Code {
            get { return ItemLookupCode; }
        }

        string ILookupable.Name {
            get { return Description; }
        }

        public ItemChildReorder ChildReorder { get; set; }

        /// <summary>Base unit of measure (POA_UOM ID).</summary>
        public int UnitOfMeasure { get; set; }

        /// <summary>Default purchase unit: 0 = base unit, 1..3 = PurchUOMID slot.</summary>
        public int PurchaseUOM { get; set; }

        /// <summary>
        /// Unit IDs for purchase slots 1 to 3 are stored at indices 0 to 2. A 0 marks an empty
        /// slot, and GetUOM treats that slot as unset even when its PurchUOMQty entry holds a
        /// number.
        /// </summary>
        public int[] PurchUOMID { get; set; } = new int[3];

        /// <summary>Base units per purchase unit, by PurchUOMID slot.</summary>
        public double[] PurchUOMQty { get; set; } = new double[3];

        /// <summary>The unit and its base quantity of a slot (0 = base unit); 0 and 1 for an empty slot.</summary>
        public void GetUOM(int slot, out int uomId, out double qtyPerUom) {
            // Both outputs get defaults first, so every path leaves them assigned. Slot 0 keeps
            // quantity 1 because the base unit is one base unit. An out-of-range slot such as 4 or
            // -1, or an empty purchase slot, reports unit 0 with quantity 1.
            uomId = 0;
            qtyPerUom = 1;
            if (slot == 0) {
                uomId = UnitOfMeasure;
            }
            else if (slot >= 1 && slot <= 3 && PurchUOMID[slot - 1] != 0) {
                // Slot n reads index n-1. With PurchUOMID {5, 7, 0} and PurchUOMQty {6, 12, 0},
                // slot 2 gives unit 7 at 12 base units, and slot 3 hits the 0 ID and keeps 0 and
                // 1.
                uomId = PurchUOMID[slot - 1];
                qtyPerUom = PurchUOMQty[slot - 1];
            }
        }
    }

    /// <summary>An RMS supplier with the module's purchase data.</summary>
    public class recSupplierPO : recSupplier {

        /// <summary>
        /// Builds on the RMS supplier passed in; the caller fills the purchase fields below
        /// separately.
        /// </summary>
        public recSupplierPO(recSupplier supplier) : base(supplier) {
        }

        public bool TaxExempt { get; set; }
        public int GroupID { get; set; }
        public int PurchaserID { get; set; }
        public int ShipViaID { get; set; }
        public int PayTermID { get; set; }
        public decimal MinOrderValue { get; set; }
        public bool Inactive { get; set; }
    }

    /// <summary>An RMS SupplierList row with the supplier's currency.</summary>
    public class recSupplierItemPO : recSupplierItem {
        /// <summary>
        /// The supplier's currency, added to the SupplierList fields that recSupplierItem carries.
        /// </summary>
        public int CurrencyID { get; set; }
    }

    /// <summary>Stock figures of one item (doItem.CalcStat); ID 0 when the item is not found.</summary>
    public class recItemStat {
        public int ID { get; set; }
        public double QtyStock { get; set; }
        public double QtyCommitted { get; set; }
        public double QtyPurchOpen { get; set; }
    }

    /// <summary>Item statistics that feed the requisition worksheet.</summary>
    public class recItemStatExt {
        public int ID { get; set; }
        public int MatrixID { get; set; }
        public string ItemLookupCode { get; set; }
        public string Description { get; set; }
        public ItemType ItemType { get; set; }
        public DateTime LastUpdated { get; set; }
        public double ReorderPoint { get; set; }
        public double RestockLevel { get; set; }
        public double QtyNeeded { get; set; }
        public double QtyStock { get; set; }
        public double QtyCommitted { get; set; }
        public double QtySales { get; set; }
        public double QtyTransferIn { get; set; }
        public double QtyTransferOut { get; set; }
        public double QtyPurchOpen { get; set; }
        public double QtyPurchReleased { get; set; }
        public double QtyPurchStanding { get; set; }
        public double QtyReturn { get; set; }
        /// <summary>
        /// Nullable so that an item that has never sold can have no date, while every other figure
        /// is a plain value.
        /// </summary>
        public DateTime? LastSold { get; set; }
    }

    public class recCharge {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int TaxID { get; set; }
    }

    public class recPayTerm {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class recPurchaser {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class recShipVia {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class recSupplierLookup {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Stock and cost of an RMS item.</summary>
    public class recInventoryCost {
        public int ID { get; set; }
        public double Quantity { get; set; }
        public decimal Cost { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>One stock movement posted to RMS (InventoryTransferLog, Serial).</summary>
    public class recInventoryTransfer {

        public recInventoryTransfer() {
        }

        /// <summary>
        /// Copies each of the 21 properties one by one. A property added to the class must also be
        /// added here, or copies silently lose it. A null source throws NullReferenceException, and
        /// strings end up shared between source and copy.
        /// </summary>
        public recInventoryTransfer(recInventoryTransfer src) {
            ID = src.ID;
            Type = src.Type;
            ReferenceID = src.ReferenceID;
            ReferenceEntryID = src.ReferenceEntryID;
            DateTransferred = src.DateTransferred;
            StoreID = src.StoreID;
            BatchNumber = src.BatchNumber;
            CashierID = src.CashierID;
            ReasonCodeID = src.ReasonCodeID;
            ItemID = src.ItemID;
            ItemType = src.ItemType;
            Quantity = src.Quantity;
            ComputedQuantity = src.ComputedQuantity;
            Cost = src.Cost;
            SerialID = src.SerialID;
            SerialEntryID = src.SerialEntryID;
            SerialNumber = src.SerialNumber;
            SerialNumber2 = src.SerialNumber2;
            SerialNumber3 = src.SerialNumber3;
            SerialStatus = src.SerialStatus;
            InventoryOfflineID = src.InventoryOfflineID;
        }

        public int ID { get; set; }
        public InventoryTransferType Type { get; set; }
        public int ReferenceID { get; set; }
        public int ReferenceEntryID { get; set; }
        public DateTime DateTransferred { get; set; }
        public int StoreID { get; set; }
        public int BatchNumber { get; set; }
        public int CashierID { get; set; }
        public int ReasonCodeID { get; set; }
        public int ItemID { get; set; }
        public ItemType ItemType { get; set; }
        public double Quantity { get; set; }
        public double ComputedQuantity { get; set; }
        public decimal Cost { get; set; }
        public int SerialID { get; set; }
        public int SerialEntryID { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumber2 { get; set; }
        public string SerialNumber3 { get; set; }
        public SerialNumberStatus SerialStatus { get; set; }
        public int InventoryOfflineID { get; set; }
    }

    /// <summary>Header of an invoice exported to finance.</summary>
    public class recFinInvoice {
        public int ID { get; set; }
        /// <summary>
        /// Status and DocType are plain ints, and doFinanceApp.InsertInvoice writes them to their
        /// columns unchanged.
        /// </summary>
        public int Status { get; set; }
        public int DocType { get; set; }
        public DateTime DocDate { get; set; }
        public string Number { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierInvNo { get; set; }
        public DateTime SupplierInvDate { get; set; }
        public string PayTermCode { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// The rate is a double while the amounts are decimal. All of them are written as given;
        /// nothing here converts amounts by the rate.
        /// </summary>
        public double ExchangeRate { get; set; }
        public decimal SupplierAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal FreightAmount { get; set; }
        public decimal PurchaseAmount { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    /// <summary>GL posting line of an exported invoice.</summary>
    public class recFinInvoiceDetail {
        public int ID { get; set; }
        public int DetailID { get; set; }
        /// <summary>
        /// Account class as a plain int, written unchanged by doFinanceApp.InsertInvoiceDetail
        /// together with the debit and credit amounts as given.
        /// </summary>
        public int AccountType { get; set; }
        public string AccountNo { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
    }

    /// <summary>Tax line of an exported invoice.</summary>
    public class recFinInvoiceTax {
        public int ID { get; set; }
        public int TaxID { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Taxable base and resulting tax of one tax code, written as given by
        /// doFinanceApp.InsertInvoiceTax; nothing here computes or checks a total.
        /// </summary>
        public decimal TaxBaseAmt { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
