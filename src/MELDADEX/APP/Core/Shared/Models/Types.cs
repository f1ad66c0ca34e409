using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.APP.Core.Shared.Models {
    public class InventoryTransferLog {
    }

}
