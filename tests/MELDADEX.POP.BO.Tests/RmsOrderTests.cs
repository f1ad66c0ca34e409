/*
 * Integration tests of the job that brings purchase orders made in RMS (PurchaseOrder and
 * PurchaseOrderEntry) into the module's orders and receipts (the POD_ tables). RmsOrder seeds an
 * RMS order of two items with received quantities. Job creates the job with its Error event
 * feeding a list, so a test can assert no error was reported. J27_RmsOrderSync runs import,
 * received-quantity update, change update and delete in that order against one RMS order.
 * RmsOrderImportRules checks which orders each import call takes and which it passes over.
 */
using System;
using System.Collections.Generic;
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
            // Returns Exec's raw result; null means no row matched.
            return SqlServerFixture.Exec(cs, sql);
        }

        private int Supplier() {
            // ACME is reused if present, since RmsOrder runs several times in one database.
            object id = Scalar("SELECT ID FROM Supplier WHERE Code = 'ACME'");
            return id != null ? Convert.ToInt32(id) : Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('ACME', 'Acme Ltd')");
        }

        /// <summary>An RMS purchase order (made in RMS) of hammers at 4.50 and nails at 0.10, with what RMS has received of each; its ID.</summary>
        private int RmsOrder(string number, int poType, double hammersReceived, double nailsReceived) {
            // Item codes carry the order number, so each seeded order has its own hammer and nail
            // items.
            int hammer = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price) VALUES ('H-{number}', 'Hammer', 4.5, 9.99)");
            int nail = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price) VALUES ('N-{number}', 'Nail', 0.1, 0.25)");
            int po = Insert($"INSERT INTO PurchaseOrder (StoreID, POType, PONumber, POTitle, Status, SupplierID, DateCreated, RequiredDate, [To], Remarks) " +
                $"VALUES (1, {poType}, '{number}', 'From RMS', 4, {Supplier()}, '2026-11-02', '2026-11-20', 'Acme Ltd, Leeds', 'Call first')");
            // 10 hammers at 4.50 and 20 nails at 0.10 are ordered, and the received arguments
            // become QuantityReceivedToDate.
            Insert($"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, StoreID, ItemID, ItemDescription, QuantityOrdered, QuantityReceivedToDate, Price) VALUES ({po}, 1, {hammer}, 'Hammer', 10, {hammersReceived}, 4.5)");
            Insert($"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, StoreID, ItemID, ItemDescription, QuantityOrdered, QuantityReceivedToDate, Price) VALUES ({po}, 1, {nail}, 'Nail', 20, {nailsReceived}, 0.1)");
            return po;
        }

        private joRmsOrder Job(BusinessRule br, List<Exception> errors) {
            joRmsOrder job = br.JobMngt.CreateRmsOrder();
            // Each error the job reports through its Error event is added to the caller's list,
            // which the tests assert empty.
            job.Error += (s, e) => errors.Add(e.Error);
            return job;
        }

        [Fact]
        public void J27_RmsOrderSync() {
            // 4 of 10 hammers and no nails are received.
            int po = RmsOrder("R-100", 0, 4, 0);
            int closed = RmsOrder("R-101", 0, 0, 0);
            // The second order is closed in RMS before the import.
            Scalar($"UPDATE PurchaseOrder SET Status = {(int)POAndTransferOrderStatus.Closed} WHERE ID = {closed}");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();
            var errors = new List<Exception>();

            // Import: the open RMS orders become module orders, with a receipt for what RMS has received.
            Assert.Equal(2, Job(br, errors).Import(false));
            Assert.Empty(errors);
            // The module order keeps the RMS order's ID in RmsID, and the later steps find it by
            // that ID.
            int orderId = Convert.ToInt32(Scalar($"SELECT ID FROM POD_Order WHERE RmsID = {po}"));
            Assert.Equal("R-100", Scalar($"SELECT Number FROM POD_Order WHERE ID = {orderId}"));
            Assert.Equal("From RMS", Scalar($"SELECT Reference FROM POD_Order WHERE ID = {orderId}"));
            Assert.Equal("Acme Ltd, Leeds", Scalar($"SELECT AddrTo FROM POD_Order WHERE ID = {orderId}"));
            // 4 of 10 hammers received gives PartiallyReceived.
            Assert.Equal((int)POAndTransferOrderStatus.PartiallyReceived, Scalar($"SELECT Status FROM POD_Order WHERE ID = {orderId}"));
            Assert.Equal(4.5m, Scalar($"SELECT UnitCost FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Hammer'"));
            Assert.Equal(4d, Scalar($"SELECT QtyReceived FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Hammer'"));
            // The receipt for goods already received takes the RMS order number.
            Assert.Equal("R-100", Scalar($"SELECT Number FROM POD_Receipt WHERE OrderID = {orderId}"));
            // Its extended cost is 4 × 4.50 = 18.
            Assert.Equal(18m, Scalar($"SELECT E.ExtendedCost FROM POD_ReceiptEntry E JOIN POD_Receipt R ON R.ID = E.ReceiptID WHERE R.OrderID = {orderId}"));
            // An order closed in RMS is closed for delivery too.
            Assert.Equal((int)POAndTransferOrderDeliveryStatus.Closed, Scalar($"SELECT DelStatus FROM POD_Order WHERE RmsID = {closed}"));
            // The RMS order keeps its costs and received quantities.
            Assert.Equal(4d, Scalar($"SELECT QuantityReceivedToDate FROM PurchaseOrderEntry WHERE PurchaseOrderID = {po} AND ItemDescription = 'Hammer'"));
            // A second import finds nothing: orders already imported are not taken twice.
            Assert.Equal(0, Job(br, errors).Import(false));

            // Update: RMS receives 3 more hammers; the module books them on a second receipt.
            SqlServerFixture.Exec(cs, $"UPDATE PurchaseOrderEntry SET QuantityReceivedToDate = 7 WHERE PurchaseOrderID = {po} AND ItemDescription = 'Hammer'");
            // UpdateOrder reports one order updated.
            Assert.Equal(1, Job(br, errors).UpdateOrder(false));
            Assert.Equal(7d, Scalar($"SELECT QtyReceived FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Hammer'"));
            // The new receipt is numbered with a -1 suffix and holds only the difference, 7 − 4 =
            // 3.
            Assert.Equal(3d, Scalar($"SELECT E.Quantity FROM POD_ReceiptEntry E JOIN POD_Receipt R ON R.ID = E.ReceiptID WHERE R.Number = 'R-100-1'"));
            // After the update, the status is RmsExported rather than PartiallyReceived.
            Assert.Equal((int)POAndTransferOrderStatus.RmsExported, Scalar($"SELECT Status FROM POD_Order WHERE ID = {orderId}"));

            // Update history: RMS changes the order's title; the module order follows.
            br.OpenConnection();
            // Both the title and LastUpdated change in RMS, and UpdateOrders copies the title to
            // the module order.
            SqlServerFixture.Exec(cs, $"UPDATE PurchaseOrder SET POTitle = 'Changed in RMS', LastUpdated = '2030-01-01' WHERE ID = {po}");
            Job(br, errors).UpdateOrders();
            Assert.Empty(errors);
            Assert.Equal("Changed in RMS", Scalar($"SELECT Reference FROM POD_Order WHERE ID = {orderId}"));
            // The history row for the RMS order records the LastUpdated value set in RMS.
            Assert.Equal(new DateTime(2030, 1, 1), Scalar($"SELECT LastUpdated FROM POD_OrderUpdateHistory WHERE RmsID = {po}"));

            // Delete: the RMS order is gone; so is the module order.
            SqlServerFixture.Exec(cs, $"DELETE FROM PurchaseOrderEntry WHERE PurchaseOrderID = {po}; DELETE FROM PurchaseOrder WHERE ID = {po}");
            joRmsOrder job = Job(br, errors);
            // With argument 3, the job counts 1 once the RMS order is deleted.
            Assert.Equal(1, job.GetTotalRecordCount(3, br.CN));
            // DeleteOrder removes the module order and its lines, as the two counts show.
            job.DeleteOrder();
            Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM POD_Order WHERE ID = {orderId}")));
            Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM POD_OrderEntry WHERE OrderID = {orderId}")));
        }
        [Fact]
        public void RmsOrderImportRules() {
            // All 10 hammers and 20 nails are received.
            int done = RmsOrder("R-300", 0, 10, 20);                       // fully received, completed in RMS
            Scalar($"UPDATE PurchaseOrder SET Status = {(int)POAndTransferOrderStatus.Completed} WHERE ID = {done}");
            RmsOrder("R-301", 0, 0, 0);                                    // open
            RmsOrder("R-302", (int)PurchaseOrderType.POD, 0, 0);           // made by a stock take
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // A module order numbered R-303 is saved before the RMS order with that number is
            // seeded.
            boOrder own = br.Activator.CreateOrder();
            Assert.True(own.Init(PurchaseOrderType.Normal, false, true));
            own.Current.SetSupplierCode("ACME");
            own.Current.SetNumber("R-303");
            Assert.True(own.Save());
            RmsOrder("R-303", 0, 10, 20);                                  // its number is taken in the module
            br.OpenConnection();
            var errors = new List<Exception>();
            joRmsOrder job = Job(br, errors);

            // The stock-take import takes only R-302.
            Assert.Equal(1, job.ImportOrdersCreatedFromStockTake());
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM POD_Order WHERE Number = 'R-302'")));
            Assert.Equal(2, job.GetTotalRecordCount(1, br.CN));
            // Import(true) takes one order, R-300, with its received quantities.
            Assert.Equal(1, job.Import(true));
            Assert.Equal(10d, Scalar("SELECT E.QtyReceived FROM POD_OrderEntry E JOIN POD_Order O ON O.ID = E.OrderID WHERE O.Number = 'R-300' AND E.Description = 'Hammer'"));
            // A completed order is stored with its totals (10 x 4.50 + 20 x 0.10), and opened with them.
            Assert.Equal(47m, Scalar("SELECT TotalAmount FROM POD_Order WHERE Number = 'R-300'"));
            // Its receipt lines point at the module's order lines (not the RMS lines, whose IDs differ here).
            Assert.Equal(Scalar("SELECT E.ID FROM POD_OrderEntry E JOIN POD_Order O ON O.ID = E.OrderID WHERE O.Number = 'R-300' AND E.Description = 'Hammer'"),
                Scalar("SELECT E.OrderEntryID FROM POD_ReceiptEntry E JOIN POD_Receipt R ON R.ID = E.ReceiptID WHERE R.Number = 'R-300' AND E.Description = 'Hammer'"));
            boOrder completed = br.Activator.CreateOrder();
            Assert.True(completed.Load(Convert.ToInt32(Scalar("SELECT ID FROM POD_Order WHERE Number = 'R-300'")), boOrderEditMode.Order));
            Assert.Equal(47m, completed.Current.TotalAmount);
            // R-303 is still a single order, because the RMS order whose number is taken was not
            // imported.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM POD_Order WHERE Number = 'R-303'")));
            // Import(false) takes the open R-301.
            Assert.Equal(1, job.Import(false));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM POD_Order WHERE Number = 'R-301'")));
            // Passing over R-303 raised no error.
            Assert.Empty(errors);
        }
    }
}
