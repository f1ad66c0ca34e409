using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.POP.Common {
    public class ExtendOrder {
    }

    public enum MaskOrderType {
    }

}
