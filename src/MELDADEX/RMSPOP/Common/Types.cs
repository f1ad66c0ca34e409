using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.RMSPOP.Common {
    public class ContextAccessManagerRms {
    }

    public class LicenceParam {
    }

    public class recLookup {
    }

    public enum GMROIViewOption {
        All,
        OrderingGuidanceView,
        SaleHistoryView,
        OrderHistoryView,
        GMROIKpiView
    }

    public enum LicenceStatus {
    }

    public enum PurchOrderType {
    }

    public enum SupplierDiscountEntryType {
    }

    public interface ILookupable {
    }

}

namespace MELDADEX.RMSPOP.Common {
    public class SessionRMS : MELDADEX.APP.Core.Shared.Contracts.SessionApp {
    }
}
