/*
 * Tests offline inventory, for plain and for serial items: stock taken out of an item's quantity
 * into a separate table, then sent to a return order or brought back. Also covers record
 * validation and the inventory worksheet's Do Not Order, unit-of-measure and tax tasks. Rows are
 * seeded with SQL, the business objects are driven after SqlServerFixture.LogOn, and results are
 * read back from the tables through Value. The constructor sets store 1 on the shared
 * ApplicationSession configuration, the same store the offline records and serial rows use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class InventoryTests {
        private readonly string cs;

        public InventoryTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(InventoryTests));
            ApplicationSession.Configuration.StoreID = 1;
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>
        /// Returns the scalar as its column's own type, so expected values are written as double
        /// for quantities and as int for counts and ids. Assert.Equal on objects fails when the
        /// types differ.
        /// </summary>
        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>Takes stock offline as the offline-inventory form does: the quantity, the reason and the item's quantity after it.</summary>
        private borOfflineInventory TakeOffline(BusinessRule br, int itemId, double qty, double onHand, int reasonId, DataTable serials) {
            OfflineInventory offline = new OfflineInventory(br);
            offline.InitRec();
            borOfflineInventory rec = offline.current;
            rec.ItemID = itemId;
            rec.StoreID = 1;
            rec.CashierID = br.Login.User.ID;
            rec.ReasonCodeID = reasonId;
            rec.Quantity = qty;
            rec.Cost = 2.5m;
            rec.Comment = "damaged box";
            rec.Date = DateTime.Now;
            // The item's quantity once the stock is out: 10 on hand less 3 gives 7.
            rec.FinalItemQuantity = onHand - qty;
            Assert.True(rec.Validation());
            Assert.True(offline.Save(rec, serials));
            return rec;
        }

        [Fact]
        public void J31_OfflineInventory() {
            int reasonId = Insert("INSERT INTO ReasonCode (Code, Description, Type) VALUES ('DMG', 'Damaged', 1)");
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, Quantity, Cost) VALUES ('OFF1', 'Kettle', 10, 2.5)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            var logs = new List<IInventoryTransferLog>();
            // The session is fetched from the service provider so the test can listen for
            // transfer-log entries as they are saved.
            var session = (ApplicationSession)ServiceProvider.Instance.GetObject(typeof(ApplicationSession));
            Action<IEnumerable<IInventoryTransferLog>> onLogs = l => logs.AddRange(l);
            session.onInventoryTransferLogEntriesSaved += onLogs;
            try {
                // An empty serial table taken from a new record, since this item has no serials.
                borOfflineInventory rec = TakeOffline(br, itemId, 3, 10, reasonId, new borOfflineInventory(br)._SerialStatus);

                Assert.Equal(7d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
                Assert.Equal(3d, Value($"SELECT Quantity FROM InventoryOffline WHERE ID = {rec.ID}"));
                // Going offline logs -3 with type 4 and a computed quantity of 7, the item's
                // quantity after the move.
                Assert.Equal(-3d, Value($"SELECT Quantity FROM InventoryTransferLog WHERE ItemID = {itemId} AND Type = 4"));
                Assert.Equal(7d, Value($"SELECT ComputedQuantity FROM InventoryTransferLog WHERE ItemID = {itemId}"));
                Assert.Single(logs);
                Assert.Equal(-3d, logs[0].Quantity);

                OfflineInventory shown = new OfflineInventory(br);
                Assert.True(shown.Load(rec.ID));
                Assert.Equal("OFF1", shown.current.ItemLookupCode);
                Assert.Equal("Kettle", shown.current.Description);
                Assert.Equal("DMG", shown.current.ReasonCode);
                Assert.Equal("damaged box", shown.current.Comment);
                Assert.Equal(3d, shown.current.Quantity);

                int supplierId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('RET', 'Returns')");
                // A purchase return for a new supplier, saved so that it has an RmsID for
                // TransferOut to link the offline row to.
                boOrder order = br.Activator.CreateOrder();
                order.Init(PurchaseOrderType.PurchaseReturn, false, true);
                order.Current.SetSupplierID(supplierId);
                Assert.True(order.Save());
                int poId = order.Current.RmsID;
                Assert.True(poId > 0);
                Assert.True(shown.TransferOut(rec.ID, poId));
                Assert.Equal(poId, Value($"SELECT PurchaseOrderID FROM InventoryOffline WHERE ID = {rec.ID}"));

                // ToMain takes a table of offline row IDs. Here the one row goes back: the item
                // rises to 10, the offline row is deleted, and +3 is logged with the reason code
                // kept.
                DataTable back = new DataTable();
                back.Columns.Add("ID", typeof(int));
                back.Rows.Add(rec.ID);
                // Cleared so that Assert.Single sees only the entry from ToMain.
                logs.Clear();
                Assert.True(shown.ToMain(back, br.Login.User.ID));
                Assert.Equal(10d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
                Assert.Equal(0, Value($"SELECT COUNT(*) FROM InventoryOffline WHERE ID = {rec.ID}"));
                Assert.Equal(3d, Value($"SELECT Quantity FROM InventoryTransferLog WHERE ItemID = {itemId} AND Quantity > 0"));
                Assert.Single(logs);
                Assert.Equal(reasonId, logs[0].ReasonCodeID);
            } finally {
                // Unsubscribed in finally so the handler does not stay on the session after the
                // test, whether it passes or fails.
                session.onInventoryTransferLogEntriesSaved -= onLogs;
            }
        }

        [Fact]
        public void OfflineInventory_SerialsOneRowEach() {
            // A serial-numbered item with 4 on hand and two serials in store 1.
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, ItemType, SerialNumberCount, Quantity, Cost) VALUES ('SER1', 'Drill', 5, 1, 4, 2.5)");
            int s1 = Insert($"INSERT INTO Serial (ItemID, SerialNumber, StoreID) VALUES ({itemId}, 'D-001', 1)");
            int s2 = Insert($"INSERT INTO Serial (ItemID, SerialNumber, StoreID) VALUES ({itemId}, 'D-002', 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            DataTable serials = new borOfflineInventory(br)._SerialStatus;
            // The values fill the serial table's columns in order: serial ID, number and two empty
            // strings.
            serials.Rows.Add(s1, "D-001", "", "");
            serials.Rows.Add(s2, "D-002", "", "");

            // Reason 0 means no reason code; the quantity of 2 matches the two serials.
            TakeOffline(br, itemId, 2, 4, 0, serials);

            Assert.Equal(2d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            // Each serial that goes out gets status 2 and its own offline row and log row. The
            // first log row carries s1 as its DetailID.
            Assert.Equal(2, Value($"SELECT COUNT(*) FROM Serial WHERE ItemID = {itemId} AND Status = 2"));
            Assert.Equal(2d, Value($"SELECT SUM(Quantity) FROM InventoryOffline WHERE ItemID = {itemId}"));
            Assert.Equal(-2d, Value($"SELECT SUM(Quantity) FROM InventoryTransferLog WHERE ItemID = {itemId}"));
            Assert.Equal(s1, Value($"SELECT MIN(DetailID) FROM InventoryTransferLog WHERE ItemID = {itemId}"));

            DataTable back = new DataTable();
            back.Columns.Add("ID", typeof(int));
            // Only s2's offline row, found by its DetailID, goes back. The quantity goes from 2 to
            // 3, s2's status returns to 0, and s1 stays out.
            back.Rows.Add(Value($"SELECT ID FROM InventoryOffline WHERE DetailID = {s2}"));
            new OfflineInventory(br).ToMain(back, 0);
            Assert.Equal(3d, Value($"SELECT Quantity FROM Item WHERE ID = {itemId}"));
            Assert.Equal(0, Value($"SELECT Status FROM Serial WHERE ID = {s2}"));
            Assert.Equal(s2, Value($"SELECT DetailID FROM InventoryTransferLog WHERE ItemID = {itemId} AND Quantity > 0"));
            Assert.Equal(2, Value($"SELECT Status FROM Serial WHERE ID = {s1}"));
        }

        [Fact]
        public void OfflineInventory_Validation() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            borOfflineInventory rec = new borOfflineInventory(br);
            // A new record fails validation; once Quantity is 1 it passes.
            Assert.Throws<ValidationException>(() => rec.Validation());
            rec.Quantity = 1;
            Assert.True(rec.Validation());
            ((SessionRMS)br.Session).Store.ReasonCode_ReasonCodeRequiredOnManualInventoryAdjustments = true;
            // With the store now requiring reason codes on manual adjustments, the same record
            // fails again until a ReasonCodeID is set.
            Assert.Throws<ValidationException>(() => rec.Validation());
            rec.ReasonCodeID = 1;
            Assert.True(rec.Validation());
        }

        /// <summary>
        /// Creates an item that may be ordered. When poaValues is given, it is the POA_Item value
        /// list after the ID: tax group, selling unit, purchase unit slot, then three unit/quantity
        /// pairs. With null no POA_Item row is made, and the worksheet reads the item's PurchTaxID
        /// as -1.
        /// </summary>
        private int WorksheetItem(string code, string poaValues) {
            int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price, DoNotOrder) VALUES ('{code}', 'Nails {code}', 1.2, 2.5, 0)");
            if (poaValues != null)
                SqlServerFixture.Exec(cs, $"INSERT INTO POA_Item (ID, TaxGroupID, UnitOfMeasure, PurchaseUOM, PurchUOMID1, PurchQtyUOM1, PurchUOMID2, PurchQtyUOM2, PurchUOMID3, PurchQtyUOM3) VALUES ({itemId}, {poaValues})");
            return itemId;
        }

        [Fact]
        public void J32_InventoryWorksheet() {
            int ea = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('EA', 'Each')");
            int box = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('BOX', 'Box')");
            int dept = Insert("INSERT INTO Department (Code, Name) VALUES ('HW', 'Hardware')");
            int plain = WorksheetItem("W1", null);
            SqlServerFixture.Exec(cs, $"UPDATE Item SET DepartmentID = {dept}, BinLocation = 'A4' WHERE ID = {plain}");
            // Tax group 3, selling unit EA, and no purchase slots in use.
            int boxed = WorksheetItem("W2", $"3, {ea}, 0, 0, 0, 0, 0, 0, 0");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boInvtWksh wksh = br.Activator.CreateInvtWksh();
            // The Do Not Order batch's new value is true. AddItem keeps the item's old value,
            // false, beside it and marks the row modified.
            bohInvtBatch batch = new bohInvtBatch(boInvtWkshTask.DoNotOrder, null) { DoNotOrder = true };
            wksh.Init(batch);
            Assert.Equal("Task: Do Not Order", wksh.Caption);
            Assert.True(wksh.AddItem(plain));
            boInvtWksh.borInvtItem item = wksh.Items.Current;
            Assert.Equal("W1", item.ItemLookupCode);
            Assert.Equal("Hardware", item.DepartmentName);
            Assert.Equal("A4", item.BinLocation);
            Assert.Equal(2.5m, item.Price);
            Assert.Equal(-1, item.PurchTaxID);
            Assert.False(item.DoNotOrder);
            Assert.True(item.DoNotOrderNew);
            Assert.True(item.Modified);
            // The same item cannot be added twice, and the count stays at 1.
            Assert.Throws<ValidationException>(() => wksh.AddItem(plain));
            Assert.Equal(1, wksh.Items.Count);

            // Mode 0 with box × 12, on an item whose slots are empty, puts the box in slot 1 and
            // makes slot 1 the purchase unit.
            wksh.Init(new bohInvtBatch(boInvtWkshTask.PurchUOM, null) { UpdateMode = 0, PurchUOMID1 = box, PurchUOMQty1 = 12 });
            Assert.Equal("Purchase Unit of Measure", wksh.GetTaskName(boInvtWkshTask.PurchUOM));
            Assert.True(wksh.AddItem(boxed));
            item = wksh.Items.Current;
            Assert.Equal(3, item.PurchTaxID);
            Assert.Equal(ea, item.UnitOfMeasureNew);
            Assert.Equal(box, item.PurchUOMID1New);
            Assert.Equal(12d, item.PurchQtyUOM1New);
            Assert.Equal(1, item.PurchaseUOMNew);
            Assert.Equal(box, item.PurchUOMIDNew);
            Assert.Equal("EA", item.PurchUOMText(0));
            Assert.Equal("", item.PurchUOMText(1));
            Assert.True(item.Modified);

            // The same worksheet is re-initialised for the Tax task. The item keeps its old tax
            // group 3 beside the batch's new 7.
            wksh.Init(new bohInvtBatch(boInvtWkshTask.Tax, null) { PurchTaxID = 7 });
            Assert.True(wksh.AddItem(boxed));
            Assert.Equal(3, wksh.Items.Current.PurchTaxID);
            Assert.Equal(7, wksh.Items.Current.PurchTaxIDNew);
        }

        [Fact]
        public void InventoryWorksheet_UnitTasks() {
            int ea = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('EA2', 'Each')");
            int box = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('BOX2', 'Box')");
            int pack = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('PK2', 'Pack')");
            int old = Insert("INSERT INTO POA_UOM (Code, Name, Inactive) VALUES ('OLD2', 'Old', 1)");
            // The same box twice (slots 2 and 3), as older data may hold it; slot 2 is the purchase unit.
            int twice = WorksheetItem("U1", $"0, {ea}, 2, {pack}, 6, {box}, 10, {box}, 10");
            int other = WorksheetItem("U2", $"0, {ea}, 1, {box}, 10, 0, 0, 0, 0");
            int third = WorksheetItem("U3", $"0, {ea}, 0, 0, 0, 0, 0, 0, 0");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boInvtWksh wksh = br.Activator.CreateInvtWksh();

            // Adding the box again keeps the chosen slot 2 and clears the repeat in slot 3.
            wksh.Init(new bohInvtBatch(boInvtWkshTask.PurchUOM, null) { UpdateMode = 0, PurchUOMID1 = box, PurchUOMQty1 = 24 });
            wksh.AddItem(twice);
            boInvtWksh.borInvtItem item = wksh.Items.Current;
            Assert.Equal(box, item.PurchUOMID2New);
            // The box's quantity in slot 2 changes from 10 to the batch's 24.
            Assert.Equal(24d, item.PurchQtyUOM2New);
            Assert.Equal(0, item.PurchUOMID3New);
            Assert.Equal(2, item.PurchaseUOMNew);

            // Mode 2 deletes the unit where it is used; the purchase unit falls back to the selling unit.
            wksh.Init(new bohInvtBatch(boInvtWkshTask.PurchUOM, null) { UpdateMode = 2, PurchUOMID1 = box });
            wksh.AddItem(other);
            item = wksh.Items.Current;
            Assert.Equal(0, item.PurchUOMID1New);
            Assert.Equal(0d, item.PurchQtyUOM1New);
            Assert.Equal(0, item.PurchaseUOMNew);
            Assert.Equal(ea, item.PurchUOMIDNew);

            // ItemUOM replaces the whole set.
            wksh.Init(new bohInvtBatch(boInvtWkshTask.ItemUOM, null) { UOMID = box, PurchUOMID1 = pack, PurchUOMQty1 = 6, PurchaseUOM = 1 });
            wksh.AddItem(third);
            item = wksh.Items.Current;
            // The batch's UOMID becomes the selling unit, and PurchaseUOM 1 picks slot 1, so the
            // purchase unit is the pack.
            Assert.Equal(box, item.UnitOfMeasureNew);
            Assert.Equal(pack, item.PurchUOMIDNew);
            Assert.Equal(6d, item.PurchQtyUOM1New);

            // Unit rules: no inactive unit, no unit twice, no quantity on an empty slot.
            Assert.Throws<ValidationException>(() => item.SetPurchUOMID(2, old));
            Assert.Throws<ValidationException>(() => item.SetPurchUOMID(2, box));
            Assert.Throws<ValidationException>(() => item.SetPurchUOMQty(3, 5));
            // Given no slot number, the call sets the purchase unit. The box is now the selling
            // unit, so slot 0 is chosen.
            item.SetPurchUOMID(box);
            Assert.Equal(0, item.PurchaseUOMNew);
            // EA, which box replaced as the selling unit, is refused.
            Assert.Throws<ValidationException>(() => item.SetPurchUOMID(ea));
        }
    }
}
