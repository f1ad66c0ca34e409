// Stand-in for the host POS program's receipt printer (SelneRia.POS.Receipt): the X, Z and ZZ report
// texts are built from the RMS Batch and TenderTotals rows.
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace SelneRia.POS.Receipt {
    public class ReceiptReport {
        public string Receipt_GenerateXReport(string connectionString, int batchNumber, int registerNumber, int cashierId) {
            return Build("X REPORT", connectionString, batchNumber, registerNumber, cashierId);
        }

        public string Receipt_GenerateZReport(string connectionString, int batchNumber, int registerNumber, int cashierId) {
            return Build("Z REPORT", connectionString, batchNumber, registerNumber, cashierId);
        }

        public string Receipt_GenerateZZReport(string connectionString, int batchNumber, int registerNumber, int cashierId) {
            return Build("ZZ REPORT", connectionString, batchNumber, registerNumber, cashierId);
        }

        /// <summary>The title, the batch header and one line per tender (opening and closing amounts); empty when the batch does not exist.</summary>
        private static string Build(string title, string connectionString, int batchNumber, int registerNumber, int cashierId) {
            CultureInfo c = CultureInfo.InvariantCulture;
            StringBuilder text = new StringBuilder();
            using (SqlConnection connection = new SqlConnection(connectionString)) {
                connection.Open();
                SqlCommand command = new SqlCommand("SELECT * FROM [Batch] WHERE [BatchNumber]=@BatchNumber", connection);
                command.Parameters.AddWithValue("@BatchNumber", batchNumber);
                using (SqlDataReader reader = command.ExecuteReader()) {
                    if (!reader.Read()) return string.Empty;
                    text.AppendLine(title);
                    text.AppendLine(string.Format(c, "Batch: {0}  Register: {1}  Cashier: {2}", batchNumber, registerNumber, cashierId));
                    text.AppendLine(string.Format(c, "Status: {0}", reader["Status"]));
                    text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm", c));
                }
                command = new SqlCommand("SELECT * FROM [TenderTotals] WHERE [BatchNumber]=@BatchNumber ORDER BY [TenderID]", connection);
                command.Parameters.AddWithValue("@BatchNumber", batchNumber);
                decimal open = 0, close = 0;
                using (SqlDataReader reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        decimal tenderOpen = Convert.ToDecimal(reader["Open"], c), tenderClose = Convert.ToDecimal(reader["Close"], c);
                        text.AppendLine(string.Format(c, "Tender {0}: open {1:0.00}  close {2:0.00}", reader["TenderID"], tenderOpen, tenderClose));
                        open += tenderOpen;
                        close += tenderClose;
                    }
                }
                text.AppendLine(string.Format(c, "Total: open {0:0.00}  close {1:0.00}", open, close));
            }
            return text.ToString();
        }
    }
}
