namespace MELDADEX.POP.DB {

    /// <summary>GL account of the setup; stored in POE_Accounting.AccountType.</summary>
    public enum NominalAccountType {
        Accounts_Payable = 0,
        Purchase = 1,
        Purchase_Stock = 2,
        Stock = 3,
        Purchase_Freight = 4,
        Stock_Adjustment = 5,
        Purchase_Tax = 6
    }

    /// <summary>Account class of an exported posting line.</summary>
    public enum FinAccountType {
        Account = 0,
        Pnl = 1,
        Stock = 2,
        Tax = 3,
        Bsa = 4
    }

    public enum FinDocType {
        Invoice = 0,
        CreditNote = 1
    }

    public enum FinInvoiceStatus {
        posted = 0
    }

    /// <summary>POD_OrderEntry.LineType of an entry line.</summary>
    public enum eLineType {
        Entry = 0
    }

    /// <summary>RMS purchase order status filter of the order import.</summary>
    public enum RecvPOStatus {
        Open = 0,
        Complete = 1
    }

    /// <summary>Action of a requisition line; stored in ReqEntry.ActType.</summary>
    public enum ReqWkshActionType {
        New = 0,
        Add = 1,
        Modify = 2
    }

    /// <summary>Item selection of a requisition batch.</summary>
    public enum ReqWkshItemSelect {
        All_Items = 0,
        Use_Item_Date_Range = 1,
        SoldDate = 1,
        Use_Last_Item_Update_Date = 2,
        ReOrder = 3,
        Selected = 4
    }

    /// <summary>Supplier selection of a requisition batch.</summary>
    public enum ReqWkshSupplierSelect {
        All_Suppliers = 0,
        Specify_Supplier = 1,
        Selected = 1,
        LowerCost = 2
    }
}
