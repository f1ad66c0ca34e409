using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.RMSPOP.DB {
    public class recAddress {
    }

    public class recCashier {
    }

    public class recCustomer {
    }

    public class recItem {
    }

    public class recItemClass {
    }

    public class recSupplier {
    }

    public class recSupplierItem {
    }

    public class rrFilterQuery {
    }

}

namespace MELDADEX.RMSPOP.DB {
    public class DataAccess {
    }
}
