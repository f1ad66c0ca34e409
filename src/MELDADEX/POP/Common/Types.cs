using System;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.Common {

    /// <summary>Document kind of a number mask: POP_Mask.Type and the DocType of POD_Order/POD_Invoice.</summary>
    public enum MaskOrderType {
        PurchaseOrder = 0,
        TransferIn = 1,
        TransferOut = 2,
        Invoice = 3,
        Supplier_Invoice = 3,
        CreditInvoice = 4,
        Credit = 4
    }

    /// <summary>RMS stock order type written to PurchaseOrder.POType.</summary>
    public enum StockOrderType {
        Regular = 0,
        BottomClosing = 1,
        Consignment = 2
    }

    /// <summary>Extension data of the current order.</summary>
    public class ExtendOrder {
    }

    /// <summary>A new supplier cost of an item pushed into an open order line.</summary>
    public class clsSuppUp {
        public double PoItemCost { get; set; }
        public int PoPOPID { get; set; }
        public int PoSupplierId { get; set; }
    }

    /// <summary>Texts of an option list.</summary>
    public static class OptionText {

        /// <summary>The entry of a delimited option list at the given index.</summary>
        public static string GetText(string options, int index) {
            string[] texts = (options ?? string.Empty).Split(';');
            return index >= 0 && index < texts.Length ? texts[index] : string.Empty;
        }
    }

    /// <summary>The module's database for the administration (BusinessRule.DbAdm).</summary>
    public class POPDb : AppDb {

        public POPDb(int appNo, string title, int dbVersion) {
        }
    }
}
