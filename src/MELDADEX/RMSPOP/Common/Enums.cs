using System;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>Licence state, kept in memory only.</summary>
    public enum LicenceStatus {
        TrialDue = 0,
        Registered = 1
    }

    /// <summary>Lookup mode of the Record.GetX(key, mode) calls: 0 by ID, 1 by code (callers also pass 2 for a code).</summary>
    public enum RecordType {
        ID = 0,
        Code = 1
    }

    /// <summary>RMS PurchaseOrder.POType.</summary>
    public enum PurchOrderType {
        PurchaseOrder = 0,
        TransferIn = 1,
        TransferOut = 2,
        PurchaseOrderIssued = 3,
        TransferInIssued = 4,
        TransferOutIssued = 5,
        PosTransferIn = 6,
        PosTransferOut = 7
    }

    /// <summary>Supplier discount entry type (stored); 0 = not set, sorted Dept &lt; Cat &lt; Item.</summary>
    public enum SupplierDiscountEntryType {
        Dept = 1,
        Cat = 2,
        Item = 3
    }

    /// <summary>The RMS store's tax system.</summary>
    public enum TaxSystemEnum {
        Standard = 0,
        Advanced = 1
    }

    /// <summary>Item purchasing panels of GMROI; passed down to the SQL.</summary>
    public enum GMROIViewOption {
        All = 0,
        OrderingGuidanceView = 1,
        SaleHistoryView = 2,
        OrderHistoryView = 3,
        GMROIKpiView = 4
    }
}
