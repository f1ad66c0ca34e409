/*
 * Drives purchase orders through a logged-on BusinessRule against a test SQL Server database, then
 * reads with plain SQL what receiving them wrote. That covers receipts and their lines, item stock
 * and costs, the inventory transfer log, the RMS purchase order and serial numbers. Rows are
 * seeded with Insert, which returns the new identity. NewOrder builds orders and answers their
 * confirmation questions; they are then saved, released and posted for delivery, either through
 * SaveAndReceive or step by step. Each test seeds its own codes so that its rows can be told apart
 * from those of the other tests.
 */
using System;
using System.Data;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class ReceiptTests {
        private readonly string cs;

        public ReceiptTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(ReceiptTests));
            // ApplicationSession is static, so the store ID set here holds for every test in the
            // class; the offline stock rows seeded in J25 use the same store 1.
            ApplicationSession.Configuration.StoreID = 1;
        }

        private int Insert(string sql) {
            // The batch ends with SELECT SCOPE_IDENTITY(), so the value returned is the identity
            // of the row just inserted, converted from SQL Server's numeric type to int.
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        private int Supplier(string code) {
            // The code also forms part of the supplier name, so each test passes a code of its
            // own.
            return Insert($"INSERT INTO Supplier (Code, SupplierName) VALUES ('{code}', '{code} Supplies')");
        }

        /// <summary>A new order, its lines entered as the order form does it: item code, quantity, unit cost.</summary>
        private boOrder NewOrder(BusinessRule br, int supplierId, params object[] lines) {
            return NewOrder(br, PurchaseOrderType.StandardOrder, supplierId, lines);
        }

        private boOrder NewOrder(BusinessRule br, PurchaseOrderType type, int supplierId, params object[] lines) {
            boOrder order = br.Activator.CreateOrder();
            order.Init(type, false, true);
            // A second line of one item is wanted; a completed delivery stays open; other questions take their default.
            order.ConfirmAction += (sender, e) => {
                if (e.Number == "IE-DI") e.Result = DialogResult.Yes;
                if (e.Number == "OP-DC") e.Result = DialogResult.No;
            };
            order.Current.SetSupplierID(supplierId);
            for (int i = 0; i < lines.Length; i += 3) {
                // Init and Save(true) are both asserted, so a line the order refuses fails the
                // test here instead of at posting.
                Assert.True(order.Current.Items.Init(i / 3 + 1));
                boOrder.borOrderItemEntry line = order.Current.Items.Current;
                line.SetEntryType(OrderEntryType.Item);
                line.SetEntryCode((string)lines[i], false);
                line.SetQuantity(Convert.ToDouble(lines[i + 1]));
                line.SetUnitCost(Convert.ToDecimal(lines[i + 2]));
                Assert.True(order.Current.Items.Save(true));
            }
            return order;
        }

        /// <summary>Saves and releases the order, then receives what is outstanding as the receive form does.</summary>
        private int SaveAndReceive(boOrder order) {
            // Release follows Save, and UpdateQtyToPost fills the quantities to receive before
            // Post; ReceiptId is read only after Post has created the receipt.
            Assert.True(order.Save());
            Assert.True(order.Release(true));
            order.Current.UpdateQtyToPost(boOrderPostMode.Delivery);
            Assert.True(order.Post(boOrderPostMode.Delivery));
            return order.ReceiptId;
        }

        private int ItemRow(string code, double qty, decimal cost) {
            // Quantity, cost and last cost start from the values given, so a test can see which of
            // them a receipt changes; the price is always 9.99.
            return Insert($"INSERT INTO Item (ItemLookupCode, Description, Quantity, Cost, LastCost, Price) VALUES ('{code}', 'Item {code}', {qty}, {cost}, {cost}, 9.99)");
        }

        [Fact]
        public void J28_ReceiveOrder() {
            int supplierId = Supplier("RC");
            int itemId = ItemRow("RC1", 10, 2m);
            int tax = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('RC10', 'Vat 10', 10)");
            SqlServerFixture.Exec(cs, $"UPDATE Item SET TaxID = {Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('RC10', 'Vat 10', {tax})")} WHERE ID = {itemId}");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.CostUpdateMethod = CostUpdateMethodEnum.UpdateAverage;
            // The cost method set on the session's store object above applies to this order's
            // posting.
            boOrder order = NewOrder(br, supplierId, "RC1", 5, 3.2m);

            int receiptId = SaveAndReceive(order);
            Assert.True(receiptId > 0);
            Assert.Equal(order.Current.Number, Value($"SELECT Number FROM POD_Receipt WHERE ID = {receiptId}"));
            Assert.Equal(order.Current.ID, Value($"SELECT OrderID FROM POD_Receipt WHERE ID = {receiptId}"));
            // 5 units at 3.20 make 16.00, and the 10% tax of the item's tax group gives 1.60.
            Assert.Equal(16m, Value($"SELECT TotalAmount FROM POD_Receipt WHERE ID = {receiptId}"));
            Assert.Equal(1.6m, Value($"SELECT TotalTax FROM POD_Receipt WHERE ID = {receiptId}"));
            Assert.Equal(16m, Value($"SELECT ExtendedCost FROM POD_ReceiptEntry WHERE ReceiptID = {receiptId}"));
            Assert.Equal(5d, Value($"SELECT Quantity FROM POD_ReceiptEntry WHERE ReceiptID = {receiptId}"));
            Assert.Equal(3.2m, Value($"SELECT UnitCost FROM POD_ReceiptEntry WHERE ReceiptID = {receiptId}"));
            Assert.Equal(5d, Value($"SELECT QtyReceived FROM POD_OrderEntry WHERE OrderID = {order.Current.ID}"));
            // Stock and costs: the average over stock and receipt goes to the transfer log; without full
            // invoicing the item keeps its cost and takes the receipt's as its last cost.
            Assert.Equal(15d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            Assert.Equal(2m, Value($"SELECT Cost FROM Item WHERE ID = {itemId}"));
            Assert.Equal(3.2m, Value($"SELECT LastCost FROM Item WHERE ID = {itemId}"));
            Assert.Equal(5d, Value($"SELECT Quantity FROM InventoryTransferLog WHERE ItemID = {itemId} AND Type = 1"));
            // The logged cost is (10 x 2.00 + 5 x 3.20) / 15 = 36 / 15 = 2.40, while Item.Cost
            // stays at 2.00.
            Assert.Equal(2.4m, Value($"SELECT Cost FROM InventoryTransferLog WHERE ItemID = {itemId}"));
            // The log row refers to the order's RMS purchase order ID, not to its POD_Order ID.
            Assert.Equal(order.Current.RmsID, Value($"SELECT ReferenceID FROM InventoryTransferLog WHERE ItemID = {itemId}"));

            boReceipt receipt = br.Activator.CreateReceipt();
            // The receipt is reloaded by ID into a new object and completed as a separate step.
            Assert.True(receipt.Load(receiptId));
            Assert.True(receipt.Complete());
            Assert.Equal((int)ReceiptStatus.Completed, Value($"SELECT Status FROM POD_Receipt WHERE ID = {receiptId}"));
        }

        [Fact]
        public void J25_PostOrderToRms() {
            int supplierId = Supplier("PR");
            // Stock starts at 0, so the item quantity always equals what has been received so far.
            int itemId = ItemRow("PR1", 0, 4m);
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br, supplierId, "PR1", 10, 4m);
            Assert.True(order.Save());
            Assert.True(order.Release(true));

            // A part now: 4 of 10.
            order.Current.Items.Current.SetQtyToReceive(4);
            // NewOrder answers OP-DC with No, so posting 4 of 10 leaves the order open. The first
            // receipt is worth 4 x 4.00 = 16.00 and carries OrderNo 0.
            Assert.True(order.Post(boOrderPostMode.Delivery));
            int rmsId = order.Current.RmsID;
            int first = order.ReceiptId;
            // After one delivery, received-to-date and last-received both read 4; after the second
            // they part, at 10 and 6.
            Assert.Equal(4d, Value($"SELECT QuantityReceivedToDate FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.Equal(4d, Value($"SELECT LastQuantityReceived FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.IsType<DateTime>(Value($"SELECT LastReceivedDate FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.Equal(10d, Value($"SELECT QuantityOrdered FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.Equal(4d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            Assert.Equal((int)POAndTransferOrderDeliveryStatus.Received, Value($"SELECT DelStatus FROM POD_Order WHERE ID = {order.Current.ID}"));
            Assert.Equal(0, Value($"SELECT OrderNo FROM POD_Receipt WHERE ID = {first}"));
            Assert.Equal(16m, Value($"SELECT TotalAmount FROM POD_Receipt WHERE ID = {first}"));

            // The rest, on the order opened for delivery, the delivery completed: the order closes with its whole
            // total and the receipt takes the next number.
            int id = order.Current.ID;
            // A new order object loaded in Delivery mode replaces the posted one. Its handler
            // answers OP-DC with Yes, unlike NewOrder's, so this delivery completes the order and
            // closes it.
            order = br.Activator.CreateOrder();
            Assert.True(order.Load(id, boOrderEditMode.Delivery));
            order.ConfirmAction += (sender, e) => { if (e.Number == "OP-DC") e.Result = DialogResult.Yes; };
            order.Current.UpdateQtyToPost(boOrderPostMode.Delivery);
            Assert.True(order.Post(boOrderPostMode.Delivery));
            int second = order.ReceiptId;
            Assert.NotEqual(first, second);
            // The second receipt is numbered as the order with -1 appended.
            Assert.Equal(order.Current.Number + "-1", Value($"SELECT Number FROM POD_Receipt WHERE ID = {second}"));
            Assert.Equal(6d, Value($"SELECT Quantity FROM POD_ReceiptEntry WHERE ReceiptID = {second}"));
            Assert.Equal(10d, Value($"SELECT QuantityReceivedToDate FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.Equal(6d, Value($"SELECT LastQuantityReceived FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}"));
            Assert.Equal(10d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            Assert.Equal(10d, Value($"SELECT SUM(Quantity) FROM InventoryTransferLog WHERE ReferenceID = {rmsId} AND Type = 1"));
            Assert.Equal((int)POAndTransferOrderDeliveryStatus.Closed, Value($"SELECT DelStatus FROM POD_Order WHERE ID = {order.Current.ID}"));
            Assert.Equal((int)POAndTransferOrderStatus.Closed, Value($"SELECT Status FROM POD_Order WHERE ID = {order.Current.ID}"));
            Assert.Equal((int)POAndTransferOrderStatus.Closed, Value($"SELECT Status FROM PurchaseOrder WHERE ID = {rmsId}"));
            // The order keeps its whole total of 10 x 4.00 = 40.00, not just the 6 units of the
            // last delivery.
            Assert.Equal(40m, Value($"SELECT TotalAmount FROM POD_Order WHERE ID = {id}"));

            // A closed order takes no more deliveries.
            Assert.Throws<ValidationException>(() => order.Post(boOrderPostMode.Delivery));

            // An internal transfer of two items out of their offline stock uses up the offline rows of both.
            int ta = ItemRow("PR2", 0, 2m), tb = ItemRow("PR3", 0, 2m);
            // The offline quantities of 2 and 3 match the transfer lines exactly, and both rows
            // are gone after posting.
            SqlServerFixture.Exec(cs, $"INSERT INTO InventoryOffline (StoreID, ItemID, Quantity) VALUES (1, {ta}, 2); INSERT INTO InventoryOffline (StoreID, ItemID, Quantity) VALUES (1, {tb}, 3)");
            boOrder transfer = NewOrder(br, PurchaseOrderType.InternalTransfer, supplierId, "PR2", 2, 2m, "PR3", 3, 2m);
            // The other store is 2, apart from the session's store 1.
            transfer.Current.iOtherStoreId = 2;
            SaveAndReceive(transfer);
            Assert.Equal(0, Value($"SELECT COUNT(*) FROM InventoryOffline WHERE ItemID IN ({ta}, {tb})"));
        }

        [Fact]
        public void J29_LoadBrowsePrintReceipt() {
            int supplierId = Supplier("LP");
            int deptId = Insert("INSERT INTO Department (Code, Name) VALUES ('NET', 'Networking')");
            int tax = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('LP10', 'Vat 10', 10)");
            int taxId = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('LP10', 'Vat 10', {tax})");
            // The item is seeded with a serial count, a department, a bin location and a tax
            // group, and each of these is read back from the printed receipt.
            int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, ItemType, SerialNumberCount, DepartmentID, BinLocation, Cost, TaxID) " +
                $"VALUES ('LP1', 'Switch', 5, 1, {deptId}, 'B-12', 10, {taxId})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // 3 ordered, 2 received (the serials booked).
            boOrder order = NewOrder(br, supplierId, "LP1", 3, 12.5m);
            // A 10% line discount gives a unit amount of 12.50 x 0.9 = 11.25.
            order.Current.Items.Current.SetLineDiscRate(10);
            // The serial object is loaded from the order line's serials with inventory action 0;
            // Add books S-1 and S-2, and Save stores them on the line before the order is saved.
            boSerialNumber serials = br.Activator.CreateSerialNumber();
            serials.Load(order.Current.Items.Current.Serials, 0);
            serials.Add("S-", "", "", 1, 0, 0, 2);
            serials.Save();
            Assert.True(order.Save());
            Assert.True(order.Release(true));
            // Post is called here without UpdateQtyToPost, and the two booked serials set how many
            // units are received: 2 x 11.25 = 22.50.
            Assert.True(order.Post(boOrderPostMode.Delivery));

            boReceipt receipt = br.Activator.CreateReceipt();
            Assert.True(receipt.Load(order.ReceiptId));
            Assert.Equal(0, receipt.CurrentIndex);
            Assert.Equal("LP", receipt.Current.SupplierCode);
            Assert.Equal(ReceiptType.PurchaseOrder, receipt.Current.DocType);
            Assert.Equal(0m, receipt.Current.ExtendedCost);
            boReceipt.borReceiptItemEntry line = null;
            // The loop keeps the last entry, and loading its ID makes Items.Current point at it.
            foreach (boReceipt.borReceiptItemEntry entry in receipt.Current.Items) line = entry;
            Assert.True(receipt.Current.Items.Load(line.ID));
            line = receipt.Current.Items.Current;
            Assert.Equal("LP1", line.EntryCode);
            Assert.Equal(itemId, line.Item.ID);
            Assert.Equal(11.25m, line.UnitAmount);
            Assert.Equal(22.5m, line.ExtendedCost);
            Assert.True(serials.Load(line.Serials, 0));
            Assert.Equal(2d, serials.QtyBooked);
            // An ID that does not exist makes Load return false instead of throwing.
            Assert.False(receipt.Current.Items.Load(-5));

            br.strOrderType = OrderType.ReceiveOrder.ToString();
            soReceipt print = br.DocMngt.CreateReceipt(ReceiptType.PurchaseOrder);
            print.Copy(order, receipt);
            Assert.Equal("PurhaseReceipt", print.TemplateName);
            DataRow header = print.Storage.Tables["Receipt"].Rows[0];
            // The printed header carries PurchaseReceive, not the PurchaseOrder type the receipt
            // was created with.
            Assert.Equal((int)ReceiptType.PurchaseReceive, header["DocType"]);
            Assert.Equal(order.Current.Number, header["Number"]);
            // Tax is 10% of 22.50 = 2.25, which gives a total of 22.50 + 2.25 = 24.75.
            Assert.Equal(2.25m, header["TotalTax"]);
            Assert.Equal(24.75m, header["Total"]);
            DataRow printed = print.Storage.Tables["ReceiptEntry"].Rows[0];
            // The serial numbers of one line print in a single field, joined by a newline.
            Assert.Equal("S-1\nS-2", printed["SerialNumber1"]);
            Assert.Equal("B-12", printed["BinLocation"]);
            Assert.Equal("Networking", printed["DepartmentName"]);
            Assert.Equal(22.5m, printed["ExtendedCost"]);
        }

        [Fact]
        public void ReceiptCosts_UpdateMethods() {
            int supplierId = Supplier("CM");
            int avg = ItemRow("CM1", 10, 2m);
            int negative = ItemRow("CM2", -4, 2m);
            int reset = ItemRow("CM3", 10, 2m);
            // The child item counts 4 per parent, so a parent cost of 3.20 gives the child 3.20 /
            // 4 = 0.80.
            int child = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, ParentItem, ParentQuantity) VALUES ('CM3S', 'Single', 0.5, {reset}, 4)");
            int taxId = Insert("INSERT INTO ItemTax (Code, Description) VALUES ('VAT', 'Standard')");
            SqlServerFixture.Exec(cs, $"UPDATE Item SET TaxID = {taxId} WHERE ID = {reset}; " +
                $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({reset}, {supplierId}, 3)");
            int none = ItemRow("CM4", 10, 2m);
            BusinessRule br = SqlServerFixture.LogOn(cs);
            recStore store = ((SessionRMS)br.Session).Store;

            // Average with full invoicing: two lines of one item make one receipt cost, (2 x 2.90 + 3 x 3.40) / 5 = 3.20,
            // then (10 x 2.00 + 5 x 3.20) / 15 = 2.40. With no stock on hand (-4), the receipt cost stands.
            store.CostUpdateMethod = CostUpdateMethodEnum.UpdateAverage;
            br.Session.Config.FullInvoicing = true;
            // The two CM1 lines can stand together because NewOrder answers IE-DI with Yes.
            SaveAndReceive(NewOrder(br, supplierId, "CM1", 2, 2.9m, "CM1", 3, 3.4m, "CM2", 5, 3.2m));
            // CM1 goes from 10 to 15 in stock; with full invoicing its last cost stays at 2.00
            // while the average moves its cost.
            Assert.Equal(2.4m, Value($"SELECT Cost FROM Item WHERE ID = {avg}"));
            Assert.Equal(2m, Value($"SELECT LastCost FROM Item WHERE ID = {avg}"));
            Assert.Equal(15d, Value($"SELECT Quantity FROM Item WHERE ID = {avg}"));
            // CM2 goes from -4 to -4 + 5 = 1 in stock and takes the receipt cost of 3.20 as its
            // own.
            Assert.Equal(3.2m, Value($"SELECT Cost FROM Item WHERE ID = {negative}"));
            Assert.Equal(1d, Value($"SELECT Quantity FROM Item WHERE ID = {negative}"));

            // Reset: cost and last cost take the receipt's, the single (a quarter of it) too; the supplier's cost,
            // the item's purchase tax and the new price are taken from the order.
            store.CostUpdateMethod = CostUpdateMethodEnum.Reset;
            // With this flag on, the order's 3.20 replaces the SupplierList cost of 3, and the
            // item's tax group is written to POA_Item.
            store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder = true;
            boOrder order = NewOrder(br, supplierId, "CM3", 5, 3.2m);
            order.Current.Items.Current.SetNewPrice(12.5);
            SaveAndReceive(order);
            Assert.Equal(3.2m, Value($"SELECT Cost FROM Item WHERE ID = {reset}"));
            Assert.Equal(3.2m, Value($"SELECT LastCost FROM Item WHERE ID = {reset}"));
            Assert.Equal(0.8m, Value($"SELECT Cost FROM Item WHERE ID = {child}"));
            Assert.Equal(12.5m, Value($"SELECT Price FROM Item WHERE ID = {reset}"));
            Assert.Equal(3.2m, Value($"SELECT Cost FROM SupplierList WHERE ItemID = {reset}"));
            Assert.Equal(taxId, Value($"SELECT TaxGroupID FROM POA_Item WHERE ID = {reset}"));

            // Landed cost: an invoice discount of 4.00 over 5 units takes 0.80 off each.
            store.UseLandedCost = true;
            // CM5 starts with no stock, so its cost becomes the received cost: (5 x 3.20 - 4.00) /
            // 5 = 2.40.
            int landed = ItemRow("CM5", 0, 2m);
            order = NewOrder(br, supplierId, "CM5", 5, 3.2m);
            order.Current.SetInvDiscMode(InvoiceDiscountMode.Amount);
            order.Current.SetInvDiscValue(4);
            Assert.True(order.Save());
            Assert.True(order.Release(true));
            order.Current.UpdateQtyToPost(boOrderPostMode.Delivery);
            // CalculateLandedCost is called after UpdateQtyToPost has set the quantities to post
            // and before Post.
            order.Current.CalculateLandedCost();
            Assert.True(order.Post(boOrderPostMode.Delivery));
            Assert.Equal(2.4m, Value($"SELECT Cost FROM Item WHERE ID = {landed}"));
            // Landed cost is turned off again so that the credit and the None case below are
            // posted without it.
            store.UseLandedCost = false;

            // A credit takes the stock out and leaves the costs.
            SaveAndReceive(NewOrder(br, PurchaseOrderType.CreditInvoice, supplierId, "CM5", 2, 3m));
            // The credit leaves 5 - 2 = 3 in stock and logs -2, and the cost stays at 2.40
            // although the credit line costs 3.00.
            Assert.Equal(3d, Value($"SELECT Quantity FROM Item WHERE ID = {landed}"));
            Assert.Equal(2.4m, Value($"SELECT Cost FROM Item WHERE ID = {landed}"));
            Assert.Equal(-2d, Value($"SELECT Quantity FROM InventoryTransferLog WHERE ItemID = {landed} AND Quantity < 0"));

            // None: stock moves, costs stay.
            store.CostUpdateMethod = CostUpdateMethodEnum.None;
            // Under None, stock grows from 10 to 15 while cost and last cost both stay at 2.00.
            SaveAndReceive(NewOrder(br, supplierId, "CM4", 5, 3.2m));
            Assert.Equal(2m, Value($"SELECT Cost FROM Item WHERE ID = {none}"));
            Assert.Equal(2m, Value($"SELECT LastCost FROM Item WHERE ID = {none}"));
            Assert.Equal(15d, Value($"SELECT Quantity FROM Item WHERE ID = {none}"));
        }

        [Fact]
        public void J30_SerialNumbers() {
            int supplierId = Supplier("SN");
            // The item has a serial count of 2, and serial P-09 with second number X is already in
            // stock at store 1.
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, ItemType, SerialNumberCount, Cost) VALUES ('SN1', 'Phone', 5, 2, 50)");
            Insert($"INSERT INTO Serial (ItemID, SerialNumber, SerialNumber2, StoreID) VALUES ({itemId}, 'P-09', 'X', 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.SerialNumberUnique = true;
            // Serial uniqueness is set on the store before this order is built, so saving a serial
            // that is already in stock is refused.
            boOrder order = NewOrder(br, supplierId, "SN1", 4, 50m);
            boOrder.borOrderItemEntry line = order.Current.Items.Current;

            boSerialNumber serials = br.Activator.CreateSerialNumber();
            Assert.True(serials.Load(line.Serials, 0));
            Assert.True(serials.Positive);
            // QtyNeeded follows the line quantity of 4.
            Assert.Equal(4d, serials.QtyNeeded);
            Assert.True(serials.ValidateSerialNumbers("P-", "X", "", 8, 0, 0, 3));
            // A 50-character prefix fails validation where the short one passes.
            Assert.False(serials.ValidateSerialNumbers(new string('P', 50), "X", "", 8, 0, 0, 3));
            // Starting at 8 with a count of 3 books P-08, P-09 and P-10, with the number padded to
            // two digits.
            Assert.NotEqual(0, serials.Add("P-", "X", "", 8, 0, 0, 3));
            Assert.Equal(3d, serials.QtyBooked);
            DataRow[] rows = serials.Storage.Tables[0].Select("", "SerialNumber1");
            Assert.Equal(new[] { "P-08", "P-09", "P-10" }, Array.ConvertAll(rows, r => (string)r["SerialNumber1"]));
            Assert.Equal("X", rows[0]["SerialNumber2"]);

            // P-09 (X) is in stock already.
            Assert.Throws<ValidationException>(() => serials.Save());
            // The rows are sorted by SerialNumber1, so row 1 is P-09, the serial that clashes with
            // stock.
            serials.Delete((int)rows[1]["ID"]);
            Assert.Equal(2d, serials.QtyBooked);
            Assert.True(serials.Save());
            // Saving puts the two remaining serials on the line and sets its quantity to receive
            // to 2.
            Assert.Equal(2, line.Serials.Count);
            Assert.Equal(2d, line.QtyToReceive);

            Assert.True(order.Save());
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM POD_OrderSerial WHERE SerialNumber1 IN ('P-08', 'P-10')"));

            // Inventory action 3 takes serials out: only one in stock will do.
            serials.Load(NewOrder(br, supplierId, "SN1", 1, 50m).Current.Items.Current.Serials, 3);
            serials.Add("P-08", "X", "");
            Assert.Throws<ValidationException>(() => serials.Save());
            serials.Delete((int)serials.Storage.Tables[0].Rows[0]["ID"]);
            serials.Add("P-09", "X", "");
            Assert.True(serials.Save());
        }

        [Fact]
        public void ReceiveSerials() {
            int supplierId = Supplier("SR");
            // Stock starts at 1, so receiving two units makes 3.
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, ItemType, SerialNumberCount, Quantity, Cost) VALUES ('SR1', 'Router', 5, 1, 1, 40)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.SerialNumberUnique = true;
            boOrder order = NewOrder(br, supplierId, "SR1", 2, 45m);
            boSerialNumber serials = br.Activator.CreateSerialNumber();
            Assert.True(serials.Load(order.Current.Items.Current.Serials, 0));
            serials.Add("R-", "", "", 1, 0, 0, 2);
            Assert.True(serials.Save());
            Assert.True(order.Save());
            Assert.True(order.Release(true));
            Assert.True(order.Post(boOrderPostMode.Delivery));

            int receiptId = order.ReceiptId;
            Assert.Equal(3d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM Serial WHERE ItemID = {itemId} AND Status = 0 AND SerialNumber IN ('R-1', 'R-2')"));
            int r1 = Convert.ToInt32(Value("SELECT ID FROM Serial WHERE SerialNumber = 'R-1'"));
            // Each serial gets its own log row of quantity 1, linked through DetailID to its
            // Serial row.
            Assert.Equal(1d, Value($"SELECT Quantity FROM InventoryTransferLog WHERE DetailID = {r1}"));
            // After posting, the new Serial ID is written back to the order serial and to the
            // receipt serial.
            Assert.Equal(r1, Value("SELECT SerialID FROM POD_OrderSerial WHERE SerialNumber1 = 'R-1'"));
            Assert.Equal(r1, Value($"SELECT S.SerialID FROM POD_ReceiptSerial S INNER JOIN POD_ReceiptEntry E ON E.ID = S.EntryID " +
                $"WHERE E.ReceiptID = {receiptId} AND S.SerialNumber1 = 'R-1'"));
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM PurchaseOrderSerial WHERE PurchaseOrderID = {order.Current.RmsID}"));
            Assert.Equal((short)ItemType.Serial, Value($"SELECT ItemType FROM POD_ReceiptEntry WHERE ReceiptID = {receiptId}"));

            // The same numbers again are refused, and a count of serials other than the quantity too.
            boOrder again = NewOrder(br, supplierId, "SR1", 2, 45m);
            // The same serial object is reloaded from the new order's line, which drops the
            // serials booked for the first order.
            serials.Load(again.Current.Items.Current.Serials, 0);
            serials.Add("R-", "", "", 2, 0, 0, 2);
            Assert.Throws<ValidationException>(() => serials.Save());
            ((SessionRMS)br.Session).Store.SerialNumberUnique = false;
            // With uniqueness off, the same serials now save onto the line.
            serials.Save();
            // Cutting the quantity to receive to 1 leaves two serials against one unit, so Post
            // refuses and stock stays at 3.
            again.Current.Items.Current.SetQtyToReceive(1, false);
            Assert.True(again.Save());
            Assert.True(again.Release(true));
            Assert.Contains("Number of serial numbers", Assert.Throws<ValidationException>(() => again.Post(boOrderPostMode.Delivery)).Message);
            Assert.Equal(3d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));

            // Without numbers, where the store does not ask for them: one unnamed unit each.
            boOrder unnamed = NewOrder(br, supplierId, "SR1", 2, 45m);
            // No serials are booked on this order, and it posts anyway.
            SaveAndReceive(unnamed);
            Assert.Equal(5d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            // Each unit is logged alone with quantity 1 and DetailID 0, and no Serial rows are
            // added, so the count stays at 2.
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM InventoryTransferLog WHERE ReferenceID = {unnamed.Current.RmsID} AND Quantity = 1 AND DetailID = 0"));
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM Serial WHERE ItemID = {itemId}"));
        }
    }
}
