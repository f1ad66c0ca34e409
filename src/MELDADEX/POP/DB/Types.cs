using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.DB {
    public class doBaseUom {
    }

    public class doFinanceApp {
    }

    public class doGlAccount {
    }

    public class doInvoiceWksh {
    }

    public class doInvtWksh {
    }

    public class doSupplierWksh {
    }

    public class recCharge {
    }

    public class recFinInvoice {
    }

    public class recFinInvoiceDetail {
    }

    public class recInventoryTransfer {
    }

    public class recItemPO {
    }

    public class recItemStat {
    }

    public class recItemStatExt {
    }

    public class recPayTerm {
    }

    public class recPurchaser {
    }

    public class recShipVia {
    }

    public class recSupplierItemPO {
    }

    public class recSupplierLookup {
    }

    public class recSupplierPO {
    }

    public enum NominalAccountType {
    }

    public enum ReqWkshActionType {
    }

    public enum ReqWkshItemSelect {
    }

    public enum ReqWkshSupplierSelect {
    }

}

namespace MELDADEX.POP.DB {
    public class DataAccess {
    }
}
