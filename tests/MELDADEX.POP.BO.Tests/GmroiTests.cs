/*
 * Seeds one item with two suppliers, sales this year and last, a received order from Acme and the
 * Bolt order being edited, then loads the item's purchasing panels through the static GMROI class
 * and checks the four tables it fills, and its per-item cache. The constructor clears the cache,
 * switches the thread to the invariant culture and reseeds the tables, so each test starts from
 * the same rows. Dispose clears the cache again and puts the culture back. Many expected values
 * below are worked out from the seeded numbers.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using MELDADEX.APP.Resources;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class GmroiTests : IDisposable {
        private readonly string cs;
        /// <summary>
        /// Set by the field initializer, which runs before the constructor body changes the
        /// culture, so Dispose can restore the thread's own culture.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly int itemId, orderId, boltId;

        public GmroiTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(GmroiTests));
            // With the invariant culture, formatted panel values such as "10.00" and "5.2200"
            // compare the same whatever the machine's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // GMROI is called through static members, so without this a table cached by an earlier
            // test could be returned instead of one built from these rows.
            GMROI.ClearCache();

            SqlServerFixture.Exec(cs, "DELETE FROM Supplier; DELETE FROM SupplierList; DELETE FROM Item; DELETE FROM TransactionEntry; DELETE FROM PurchaseOrder; " +
                "DELETE FROM PurchaseOrderEntry; DELETE FROM POD_Order; DELETE FROM POD_OrderEntry; DELETE FROM POA_SupplierDiscount");
            int acmeId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('ACME', 'Acme Ltd')");
            boltId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('BOLT', 'Bolt Co')");
            itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, Price, Cost, LastCost, Quantity, QuantityCommitted, SupplierID) " +
                $"VALUES ('G1', 'Gauge', 10, 6, 5.5, 20, 2, {acmeId})");
            // Bolt's row (master pack 10, minimum 20, cost 5.8) is what the guidance shows,
            // because Bolt is the supplier passed to LoadGMROI.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, MasterPackQuantity, MinimumOrder, Cost) VALUES ({itemId}, {acmeId}, 6, 12, 6); " +
                $"INSERT INTO SupplierList (ItemID, SupplierID, MasterPackQuantity, MinimumOrder, Cost) VALUES ({itemId}, {boltId}, 10, 20, 5.8)");
            // A discount of 10 on the item for Bolt, running from yesterday to tomorrow so that it
            // covers today: 5.8 less 10 percent is the 5.2200 promotional cost asserted.
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, Discount, StartingDate, EndingDate) " +
                $"VALUES ({boltId}, 3, {itemId}, 10, '{Day(-1)}', '{Day(1)}')");
            // Sold today (this week, month and year, and the last twelve months) and early last year.
            SqlServerFixture.Exec(cs, $"INSERT INTO TransactionEntry (ItemID, Quantity, Price, Cost) VALUES ({itemId}, 3, 10, 6); " +
                $"INSERT INTO TransactionEntry (ItemID, Quantity, Price, Cost, TransactionTime) VALUES ({itemId}, 5, 9, 6, '{DateTime.Today.Year - 1}-01-01 00:00:00.000')");
            // A received order from Acme, and the order being edited (Bolt, posted to RMS as PO2).
            int po1 = Insert($"INSERT INTO PurchaseOrder (PONumber, SupplierID) VALUES ('PO1', {acmeId})");
            // PO1 is fully received, 12 of 12, so it adds 12 to the received total and nothing to
            // the quantity on order.
            SqlServerFixture.Exec(cs, $"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, ItemID, QuantityOrdered, QuantityReceivedToDate, Price, LastReceivedDate) " +
                $"VALUES ({po1}, {itemId}, 12, 12, 6, '{Day(-3)}')");
            int po2 = Insert($"INSERT INTO PurchaseOrder (PONumber, SupplierID) VALUES ('PO2', {boltId})");
            // PO2 has 5 of 20 received, so On Order is 20 - 5 = 15 and QtyRTD is 12 + 5 = 17.
            SqlServerFixture.Exec(cs, $"INSERT INTO PurchaseOrderEntry (PurchaseOrderID, ItemID, QuantityOrdered, QuantityReceivedToDate, Price) VALUES ({po2}, {itemId}, 20, 5, 5.8)");
            // RmsID ties the order being edited to PO2, and for that reason PO2 is absent from the
            // order history.
            orderId = Insert($"INSERT INTO POD_Order (Number, SupplierID, RmsID) VALUES ('PO2', {boltId}, {po2})");
            // The edited line's unit cost of 5.9 is the ILC value the test reads back.
            SqlServerFixture.Exec(cs, $"INSERT INTO POD_OrderEntry (OrderID, LineType, EntryType, EntryID, Quantity, UnitCost) VALUES ({orderId}, 0, 1, {itemId}, 20, 5.9)");
        }

        public void Dispose() {
            GMROI.ClearCache();
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// Appends SCOPE_IDENTITY so the batch returns the new row's identity; SQL Server returns
        /// it as a numeric, hence Convert.ToInt32.
        /// </summary>
        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private static string Day(int offset) {
            return DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The panels are FieldName/Value tables. This takes the first row with the given name and
        /// casts its value to string, so a missing field fails with an index error.
        /// </summary>
        private static string Value(DataTable table, string fieldName) {
            return (string)table.Select("FieldName = '" + fieldName + "'")[0]["Value"];
        }

        [Fact]
        public void J7_ItemPurchasingPanels() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // No view option is passed, and all four tables are filled.
            GMROI.LoadGMROI(br, itemId, orderId, boltId);

            DataTable guidance = GMROI.OrderingGuidance;
            Assert.Equal("20", Value(guidance, "QtyITD"));
            Assert.Equal("10.00", Value(guidance, "Price"));
            Assert.Equal("10", Value(guidance, "MPQ"));
            Assert.Equal("20", Value(guidance, "Minimum Order"));
            Assert.Equal("15", Value(guidance, "On Order"));
            Assert.Equal("17", Value(guidance, "QtyRTD"));
            // Available is the quantity of 20 less the 2 committed.
            Assert.Equal("18", Value(guidance, "Available"));
            Assert.Equal(5.9m, decimal.Parse(Value(guidance, "ILC"), CultureInfo.InvariantCulture));
            Assert.Equal("5.8000", guidance.Select("FieldName = 'Bolt Co' AND FieldCaption = '" + AppResource.COL_CAPTION_COST + "'")[0]["Value"]);
            Assert.Equal("5.2200", guidance.Select("FieldCaption = '" + AppResource.COL_CAPTION_PROMOTIONAL_COST + "'")[0]["Value"]);

            DataTable sales = GMROI.SalesHistory;
            Assert.Equal(21, sales.Rows.Count);
            // Rows are read by position. This year's 3 is today's sale, and last year's 5 is the
            // sale dated 1 January.
            Assert.Equal("3", Convert.ToString(sales.Rows[5]["Value"]));   // Quantity, This year
            Assert.Equal("5", Convert.ToString(sales.Rows[6]["Value"]));   // Quantity, Last year
            // Sales of 3 × 10 = 30 and profit of 3 × (10 - 6) = 12 come from today's sale only.
            Assert.Equal(30m, Convert.ToDecimal(sales.Rows[12]["Value"])); // Sales, This year
            Assert.Equal(12m, Convert.ToDecimal(sales.Rows[19]["Value"])); // Profit, This year

            // The order being edited is left out: PO1's seven fields and a blank separator.
            DataTable orders = GMROI.OrderHistory;
            Assert.Equal(8, orders.Rows.Count);
            Assert.Equal("PO1", Value(orders, "PO Number"));
            Assert.Equal("Acme Ltd", Value(orders, "Supplier Name"));
            Assert.True(orders.Rows[7].IsNull("FieldName"));

            DataTable kpi = GMROI.KPIData;
            // The margin is (10 - 6) / 10 = 40 percent, from price 10 and cost 6.
            Assert.Equal("40.00", Value(kpi, "Profit Margin"));
            Assert.Equal("0.15", Value(kpi, "Inv. Turns by Cost"));
            Assert.Equal("0.15", Value(kpi, "Inv. Turns by Qty."));
            Assert.Equal("0.10", Value(kpi, "GMROI"));
        }

        [Fact]
        public void LoadGMROI_CachesPerItemUntilCleared() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // Only the ordering guidance is built, so SalesHistory stays null.
            GMROI.LoadGMROI(br, itemId, orderId, boltId, GMROIViewOption.OrderingGuidanceView);
            Assert.Null(GMROI.SalesHistory);

            // The other views are missing, so All rebuilds all four from the database.
            SqlServerFixture.Exec(cs, $"UPDATE SupplierList SET MasterPackQuantity = 24 WHERE SupplierID = {boltId}");
            GMROI.LoadGMROI(br, itemId, orderId, boltId);
            Assert.Equal("24", Value(GMROI.OrderingGuidance, "MPQ"));
            Assert.Equal(21, GMROI.SalesHistory.Rows.Count);

            // Now everything is cached: a change shows only after ClearCache.
            SqlServerFixture.Exec(cs, $"UPDATE SupplierList SET MasterPackQuantity = 48 WHERE SupplierID = {boltId}");
            GMROI.LoadGMROI(br, itemId, orderId, boltId);
            // Still 24: the item's panels are already cached, so the 48 now in the database is not
            // read.
            Assert.Equal("24", Value(GMROI.OrderingGuidance, "MPQ"));
            GMROI.ClearCache();
            GMROI.LoadGMROI(br, itemId, orderId, boltId);
            Assert.Equal("48", Value(GMROI.OrderingGuidance, "MPQ"));
        }
    }
}
