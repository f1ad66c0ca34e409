// Stand-in for the host POS program's receipt printer (SelneRia.POS.Receipt): the X, Z and ZZ report
// texts are built from the RMS Batch and TenderTotals rows.
using System;
using System.Data.SqlClient;

namespace SelneRia.POS.Receipt {
    public class ReceiptReport {
    }
}
