/*
 * Integration tests of the advanced item update wizard against SQL Server, run in the "SqlServer"
 * collection with the shared fixture giving each class a connection string by name. Each test
 * seeds departments, suppliers, items and supplier-list rows with raw SQL, then logs on. It fills
 * the wizard's item grid through a department filter and writes values into the grid's "New ..."
 * columns. Those values are applied one task at a time or all at once, and the results are checked
 * by refilling the grid and by querying tables directly.
 */
using System;
using System.Data;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class ItemWizardTests {
        private readonly string cs;

        public ItemWizardTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(ItemWizardTests));
        }

        private int Insert(string sql) {
            // SCOPE_IDENTITY() is appended so the batch's scalar result is the identity of the row
            // just inserted, which the tests pass as a key into later inserts.
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private static rrFilterQuery Department(string code) {
            var query = new rrFilterQuery { Where = "[Department].[Code] = @Dept" };
            query.Parameters["@Dept"] = code;
            return query;
        }

        private static DataRow Row(DataTable dt, string ilc) {
            // DataTable.Select filters on the lookup code; [0] throws IndexOutOfRangeException
            // when no row matches, so a missing item fails the test at this call.
            return dt.Select("[Item Lookup Code] = '" + ilc + "'")[0];
        }

        [Fact]
        public void J21_AdvancedItemUpdateWizard() {
            int hw = Insert("INSERT INTO Department (Code, Name) VALUES ('HW', 'Hardware')");
            int gd = Insert("INSERT INTO Department (Code, Name) VALUES ('GD', 'Garden')");
            int acme = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('ACME', 'Acme Ltd')");
            int bolt = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('BOLT', 'Bolt and Co')");
            int hammer = Insert($"INSERT INTO Item (ItemLookupCode, Description, DepartmentID, SupplierID, Price, Cost) VALUES ('W-HAM', 'Hammer', {hw}, {acme}, 10, 4)");
            Insert($"INSERT INTO Item (ItemLookupCode, Description, DepartmentID, SupplierID, Price, Cost) VALUES ('W-SAW', 'Saw', {hw}, {acme}, 20, 9)");
            Insert($"INSERT INTO Item (ItemLookupCode, Description, DepartmentID, Price) VALUES ('W-HOE', 'Hoe', {gd}, 15)");
            // Only the two Hardware items get supplier-list rows. Their reorder numbers are 'R-'
            // plus the lookup code, so W-SAW's is R-W-SAW.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber, Cost) SELECT ID, {acme}, 'R-' + ItemLookupCode, 4 FROM Item WHERE DepartmentID = {hw}");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).UserID = 3;

            // The layout saved below is stored per user: the session's UserID 3, set just above,
            // is the key counted in POP_ItemWzdLayout.
            boAdvItemUpdateWzd wzd = br.Activator.AdvanceItemUpdateWizard();
            var layout = new boLayout();
            layout.LoadXMLLayout("<Layout><Fields><Field><Key>0</Key><ColName>Price</ColName><Visible>True</Visible><Width>80</Width><ColFormat>Currency</ColFormat><Index>0</Index></Field>" +
                "<Field><Key>1</Key><ColName>New Price</ColName><Visible>True</Visible><Width>80</Width><ColFormat>Currency</ColFormat><Index>1</Index></Field></Fields></Layout>");
            // Saving the same layout twice must leave one row for the user, so a second save
            // replaces the first instead of adding to it.
            Assert.True(wzd.SaveFormatLayoutFields(layout.LayoutToXML()));
            Assert.True(wzd.SaveFormatLayoutFields(layout.LayoutToXML()));
            Assert.Equal(1, Convert.ToInt32(SqlServerFixture.Exec(cs, "SELECT COUNT(*) FROM POP_ItemWzdLayout WHERE UserID = 3")));
            // Two fields were saved but five rows load, the same count as the price-type captions
            // checked next.
            Assert.Equal(5, wzd.LoadFormatLayoutFields().Rows.Count);
            DataTable priceTypes = wzd.dtPriceType();
            Assert.Equal(new[] { "Price", "New Price", "NewBuydownPrice", "NewBuydownQuantity", "NewSupplierCost" }, Array.ConvertAll(priceTypes.Select(), r => (string)r["Caption"]));

            DataTable grid = wzd.FillItemGrid(Department("HW")).Tables["Item"];
            // Only Hardware's hammer and saw match the filter; the Garden hoe is left out.
            Assert.Equal(2, grid.Rows.Count);
            // % Cost is markup on cost: hammer (10 − 4) / 4 × 100 = 150, saw (20 − 9) / 9 × 100 =
            // 1100/9 ≈ 122.22.
            Assert.Equal(150.0, (double)Row(grid, "W-HAM")["% Cost"], 6);
            Assert.Equal(1100.0 / 9, (double)Row(grid, "W-SAW")["% Cost"], 6);
            Assert.Equal("R-W-SAW", Row(grid, "W-SAW")["Reorder Number"]);

            Row(grid, "W-HAM")["New Price"] = 11.5m;
            // Task 110 writes the hammer's New Price; the 11.5 shows later, after the hammer has
            // moved department.
            wzd.UpdateDetailsForEachTask(grid, AppResource.TASK110);
            Row(grid, "W-SAW")["NewSupplierCost"] = 8.25m;
            Row(grid, "W-SAW")["NewReorderNumber"] = "SAW-2";
            Row(grid, "W-SAW")["New Price"] = 99m;   // not task 140's: written by the update of all tasks below
            wzd.UpdateDetailsForEachTask(grid, AppResource.TASK140);
            // Task 140 takes the saw's cost and reorder number but leaves its price at 20, so the
            // 99 waits for UpdateDetails.
            Assert.Equal(20m, Convert.ToDecimal(SqlServerFixture.Exec(cs, "SELECT Price FROM Item WHERE ItemLookupCode = 'W-SAW'")));
            Row(grid, "W-HAM")["NewDepartmentCode"] = "GD";
            Row(grid, "W-HAM")["NewQuantity"] = 12.0;
            // UpdateDetails applies the filled New columns of every task: the saw's price, the
            // hammer's department and its quantity.
            wzd.UpdateDetails(grid);

            DataTable after = wzd.FillItemGrid(Department("HW")).Tables["Item"];
            // The hammer moved to Garden, so Hardware now holds only the saw.
            Assert.Equal(1, after.Rows.Count);
            Assert.Equal(99m, Row(after, "W-SAW")["Price"]);
            Assert.Equal(8.25m, Row(after, "W-SAW")["Supplier Cost"]);
            Assert.Equal("SAW-2", Row(after, "W-SAW")["Reorder Number"]);
            DataRow ham = Row(wzd.FillItemGrid(Department("GD")).Tables["Item"], "W-HAM");
            Assert.Equal(11.5m, ham["Price"]);
            Assert.Equal(12.0, ham["Quantity"]);
            // The quantity change is logged in InventoryTransferLog as a Type 4 row for the hammer
            // with quantity 12.
            Assert.Equal(12.0, Convert.ToDouble(SqlServerFixture.Exec(cs, $"SELECT Quantity FROM InventoryTransferLog WHERE ItemID = {hammer} AND Type = 4")));

            Assert.Equal(hammer, wzd.GetItemIDBaseOnItemLookupCode("W-HAM"));
            // A lookup by an unknown code gives 0 instead of throwing.
            Assert.Equal(0, wzd.GetItemIDBaseOnItemLookupCode("NONE"));
            Assert.Equal(new[] { acme }, wzd.GetItemSupplierList(hammer).ToArray());
            Assert.Equal(bolt, wzd.GetSupplierID("BOLT"));
            var lookup = new recSupplierLookup();
            // GetSupplierBasedOnName fills the lookup object passed in rather than returning a
            // record.
            wzd.GetSupplierBasedOnName("Bolt and Co", lookup);
            Assert.Equal("BOLT", lookup.Code);
            wzd.GetSupplierBasedOnName("Nobody", lookup);
            // The lookup object is reused, and after the unknown name its ID is 0 again, so a miss
            // overwrites what the previous call filled in.
            Assert.Equal(0, lookup.ID);
        }

        [Fact]
        public void PriceByMarginAndFailedTaskRollsBack() {
            int dept = Insert("INSERT INTO Department (Code, Name) VALUES ('MG', 'Margins')");
            int supplier = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('MGS', 'Margin supplier')");
            Insert($"INSERT INTO Item (ItemLookupCode, DepartmentID, SupplierID, Price, Cost) VALUES ('M-1', {dept}, {supplier}, 10, 4)");
            Insert($"INSERT INTO Item (ItemLookupCode, DepartmentID, SupplierID, Price, Cost) VALUES ('M-2', {dept}, {supplier}, 10, 3)");
            // Both items get a supplier-list cost of 6. This differs from their item costs of 4
            // and 3 and is the base task 180 prices from.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) SELECT ID, {supplier}, 6 FROM Item WHERE DepartmentID = {dept}");
            boAdvItemUpdateWzd wzd = SqlServerFixture.LogOn(cs).Activator.AdvanceItemUpdateWizard();
            DataTable grid = wzd.FillItemGrid(Department("MG")).Tables["Item"];

            Row(grid, "M-1")["New % Cost"] = 50.0;      // 4 × 1.5
            Row(grid, "M-2")["New % Cost"] = 33.0;      // 3 × 1.33 = 3.99
            // Task 150 prices from item cost and markup: price = cost × (1 + % / 100).
            wzd.UpdateDetailsForEachTask(grid, AppResource.TASK150);
            // The grid is filled again to read the stored prices.
            grid = wzd.FillItemGrid(Department("MG")).Tables["Item"];
            Assert.Equal(6m, Row(grid, "M-1")["Price"]);
            Assert.Equal(3.99m, Row(grid, "M-2")["Price"]);
            // Read back, a price of 6 over cost 4 is a markup of (6 − 4) / 4 × 100 = 50.
            Assert.Equal(50.0, (double)Row(grid, "M-1")["% Cost"], 6);

            Row(grid, "M-1")["New % Price-Supplier"] = 40.0;   // 6 / 0.6
            // Task 180 prices from the supplier cost and a margin on price: 6 / (1 − 0.40) = 10.
            wzd.UpdateDetailsForEachTask(grid, AppResource.TASK180);
            Assert.Equal(10m, Convert.ToDecimal(SqlServerFixture.Exec(cs, "SELECT Price FROM Item WHERE ItemLookupCode = 'M-1'")));

            // A margin on price of 100% or more, or an unknown code, fails the task: no row of it is kept.
            grid = wzd.FillItemGrid(Department("MG")).Tables["Item"];
            Row(grid, "M-1")["New % Price"] = 20.0;
            Row(grid, "M-2")["New % Price"] = 100.0;
            // M-2's 100% fails the whole task with ValidationException, even though M-1's row
            // holds 20%.
            Assert.Throws<ValidationException>(() => wzd.UpdateDetailsForEachTask(grid, AppResource.TASK160));
            Row(grid, "M-2")["New % Price"] = DBNull.Value;
            Row(grid, "M-2")["NewDepartmentCode"] = "XX";
            // An unknown department code fails UpdateDetails the same way, while M-1's New % Price
            // is still set in this grid.
            Assert.Throws<ValidationException>(() => wzd.UpdateDetails(grid));
            grid = wzd.FillItemGrid(Department("MG")).Tables["Item"];
            // M-1 still at 10 shows its row of the failed call was not kept, and the count of 2
            // shows no item left the department.
            Assert.Equal(10m, Row(grid, "M-1")["Price"]);
            Assert.Equal(2, grid.Rows.Count);
        }
    }
}
