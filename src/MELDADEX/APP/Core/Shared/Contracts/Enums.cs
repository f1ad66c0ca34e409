using System;

namespace MELDADEX.APP.Core.Shared.Contracts {
    // Values stored in tables keep their numbers. Names that the code uses for one value share it.

    /// <summary>POD_Order.DocType (= MaskOrderType for the numbering query) and InvoiceEntry.OrderType.</summary>
    public enum PurchaseOrderType {
        None = 0,
        Normal = 0,
        Order = 0,
        Standard = 0,
        StandardOrder = 0,
        PurchaseOrder = 0,
        PO = 0,
        Purchase = 0,
        Return = 1,
        Transfer2 = 1,
        ReturnToVendor = 1,
        PurchaseReturn = 1,
        ReturnOrder = 1,
        InternalTransfer = 2,
        Transfer = 2,
        DirectInvoice = 3,
        CreditInvoice = 4,
        DirectPurchaseOrder = 5,
        DirectPO = 5,
        AccessoryOrder = 6,
        Release = 7,
        DirectRelease = 8,
        BottomClosing = 9,
        Consignment = 10,
        ReSupplyAnalysis = 11,
        KExchange = 12,
        Rcpt_SE = 13,
        Return_SE = 14,
        RoutingHero = 15,
        POD = 16,
        POR = 17
    }

    /// <summary>POD_Order.Status, copied to RMS PurchaseOrder.Status.</summary>
    public enum POAndTransferOrderStatus {
        Open = 0,
        Saved = 0,
        New = 0,
        Released = 1,
        Complete = 1,
        Shipped = 2,
        Completed = 3,
        PartiallyReceived = 4,
        Partial = 4,
        Closed = 5,
        Pending = 6,
        Received = 7,
        Void = 8,
        RmsExported = 9
    }

    /// <summary>POD_Order.DelStatus.</summary>
    public enum POAndTransferOrderDeliveryStatus {
        None = 0,
        NothingReceived = 0,
        Pending = 1,
        PartialShipped = 2,
        PartiallyReceived = 3,
        Received = 4,
        FullyReceived = 4,
        Closed = 5,
        NotApplicable = 6
    }

    /// <summary>POD_Order.InvStatus and POD_Invoice.Status.</summary>
    public enum InvoiceStatus {
        Open = 0,
        Posted = 1,
        Closed = 2
    }

    /// <summary>POD_Invoice.DocType: the numbers of MaskOrderType.Invoice and CreditInvoice, which number it.</summary>
    public enum InvoiceType {
        Invoice = 3,
        Supplier = 3,
        Credit = 4,
        CreditNote = 4
    }

    /// <summary>POD_Order.DocSource.</summary>
    public enum OrderSourceType {
        Manual = 0,
        OfflineItemImport = 1,
        POD = 2,
        IMS = 3,
        POS = 4,
        VirtualStore = 5
    }

    /// <summary>POD_Order.LocationType. 0 (the default) ships to the store itself; the other location, which the code
    /// calls both Office and Customer, ships to a customer chosen by code and needs one before saving.</summary>
    public enum OrderLocationType {
        Office = 1,
        Customer = 1
    }

    /// <summary>Stored invoice discount mode; 0 is a rate.</summary>
    public enum InvoiceDiscountMode {
        Percentage = 0,
        Rate = 0,
        Amount = 1
    }

    /// <summary>Bits of POD_Order.DocOption.</summary>
    [Flags]
    public enum PurchaseOrderOption {
        IsMatrixOrder = 1
    }

    /// <summary>LineType of order and invoice lines: items 0, store/charge lines 1.</summary>
    public enum OrderLineType {
        Item = 0,
        Merchandise = 0,
        hStandardLine = 0,
        Store = 1,
        Charge = 1,
        Comment = 2,
        hMiscDebitText = 2
    }

    /// <summary>EntryType of order and invoice lines; the order matters (types below Item carry no amounts).</summary>
    public enum OrderEntryType {
        Text = 0,
        Blank = 0,
        Item = 1,
        ITEM = 1,
        OrFree = 1,
        Article = 1,
        RMSItem = 1,
        POS = 1,
        // Matrix print (soMatrix): the grid's lines are items, the line that heads them is the class's.
        hMatrixGrid = 1,
        Matrix = 2,
        MatrixItem = 2,
        Class = 2,
        hStandardItem = 2,
        Value = 3,
        Service = 3,
        Other = 3,
        Charge = 3,
        Temporary = 4,
        StockItem = 5
    }

    /// <summary>How a matrix item's children are reordered (POA_Item.ChildReorder); only carried.</summary>
    public enum ItemChildReorder {
    }

    /// <summary>RMS Item.ItemType (smallint).</summary>
    public enum ItemType : short {
        Standard = 0,
        Regular = 0,
        Item = 0,
        Matrix = 1,
        Service = 3,
        NonStock = 3,
        ServiceCharge = 3,
        Marketing = 4,
        Serial = 5,
        SerialItem = 5
    }

    /// <summary>RMS ItemClass.ClassType.</summary>
    public enum ItemClassType {
        Unknown = 0,
        Kit = 1,
        InvItemMatrix = 2,
        InvLotMatrix = 3,
        Product = 4
    }

    /// <summary>RMS InventoryTransferLog.Type; the offline moves write 4.</summary>
    public enum InventoryTransferType {
        Purchase = 1,
        StockAdjust = 4,
        InternalTransferPO = 4
    }

    /// <summary>RMS Serial.Status.</summary>
    public enum SerialNumberStatus {
        NA = 0,
        POCredited = 1
    }

    /// <summary>RMS store cost update method.</summary>
    public enum CostUpdateMethodEnum {
        UpdateAverage = 0,
        Average = 0,
        Reset = 1,
        None = 2,
        DoNotUpdateCost = 2
    }

    /// <summary>Receipt.DocType.</summary>
    public enum ReceiptType {
        PurchaseOrder = 0,
        DirectPurchase = 1,
        PurchaseReceive = 2,
        PurchaseInvoice = 3
    }

    /// <summary>Receipt.Status.</summary>
    public enum ReceiptStatus {
        Completed = 1
    }

    /// <summary>Names compared with BusinessRule.strOrderType.</summary>
    public enum OrderType {
        ReceiveOrder,
        Invoice
    }

    /// <summary>RMS TenderTotals.TenderType; the value is carried through unchanged.</summary>
    public enum TenderType {
    }

    public enum LogonResult {
        OK = 0,
        Abort = 1
    }
}
