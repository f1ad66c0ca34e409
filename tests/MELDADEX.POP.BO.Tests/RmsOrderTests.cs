using System;
using System.Collections.Generic;
using System.Data;
using MELDADEX.APP.Core.Shared.Contracts;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class RmsOrderTests {
        private readonly string cs;

        public RmsOrderTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(RmsOrderTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Scalar(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>An RMS purchase order of two lines (10 hammers at 4.50, 4 received; 20 nails at 0.10); its ID.</summary>
        private int RmsOrder(string number, int supplierId) {
            int hammer = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price) VALUES ('H-{number}', 'Hammer', 4.5, 9.99)");
            int nail = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price) VALUES ('N-{number}', 'Nail', 0.1, 0.25)");
            int po = Insert($"INSERT INTO PurchaseOrder (StoreID, PONumber, POTitle, Status, SupplierID, DateCreated, RequiredDate, [To], Remarks) " +
                $"VALUES (1, '{number}', 'From RMS', 4, {supplierId}, '2026-11-02', '2026-11-20', 'Acme Ltd, Leeds', 'Call first')");
            Insert($"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, StoreID, ItemID, ItemDescription, QuantityOrdered, QuantityReceivedToDate, Price) VALUES ({po}, 1, {hammer}, 'Hammer', 10, 4, 4.5)");
            Insert($"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, StoreID, ItemID, ItemDescription, QuantityOrdered, Price) VALUES ({po}, 1, {nail}, 'Nail', 20, 0.1)");
            return po;
        }

        [Fact]
        public void J27_ImportRmsOrders() {
            int supplierId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('ACME', 'Acme Ltd')");
            int po = RmsOrder("R-100", supplierId);
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();

            joRmsOrder job = br.JobMngt.CreateRmsOrder();
            var errors = new List<Exception>();
            job.Error += (s, e) => errors.Add(e.Error);
            int imported = job.Import(false);
            Assert.Empty(errors);
            Assert.Equal(1, imported);

            int orderId = Convert.ToInt32(Scalar($"SELECT ID FROM POD_Order WHERE RmsID = {po}"));
            Assert.Equal("R-100", Scalar($"SELECT Number FROM POD_Order WHERE ID = {orderId}"));
            foreach (string q in new[] { $"SELECT * FROM POD_Order WHERE ID = {orderId}", $"SELECT * FROM POD_OrderEntry WHERE OrderID = {orderId}", "SELECT * FROM POD_Receipt", "SELECT * FROM POD_ReceiptEntry", "SELECT * FROM PurchaseOrder", "SELECT * FROM PurchaseOrderEntry", "SELECT * FROM POD_OrderUpdateHistory" }) {
                var ds = MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(cs, CommandType.Text, q);
                foreach (DataRow r in ds.Tables[0].Rows) {
                    var sb = new System.Text.StringBuilder(q + ": ");
                    foreach (DataColumn c in ds.Tables[0].Columns) sb.Append(c.ColumnName + "=" + r[c] + "; ");
                    Console.WriteLine(sb);
                }
            }
        }
    }
}
