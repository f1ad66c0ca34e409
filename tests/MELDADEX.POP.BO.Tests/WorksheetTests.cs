/*
 * Tests two worksheets against the class's own database. The supplier worksheet is filled by a job
 * from a filtered batch that sets one purchase setting on many suppliers, marks as Modified only
 * rows whose new value differs, and writes them when the job is run again without a batch. The
 * requisition worksheet turns needed quantities into purchase lines in its Storage DataSet:
 * ReqEntry lines, ReqItem totals per item and ReqHeader totals per supplier, with quantity, cost,
 * acceptance and deletion kept in step across the three. Helpers seed suppliers, items and units
 * with raw SQL, and br.OpenConnection is called before items are added.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class WorksheetTests {
        private readonly string cs;

        public WorksheetTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(WorksheetTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>
        /// Inserts the Supplier row, then a POA_Supplier row given the same ID explicitly, which is
        /// why the second insert goes through Exec rather than Insert.
        /// </summary>
        private int Supplier(string code, int taxGroup, decimal minOrder) {
            int id = Insert($"INSERT INTO Supplier (Code, SupplierName) VALUES ('{code}', 'Supplier {code}')");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID, TaxGroupID, MinOrderValue) VALUES ({id}, {taxGroup}, {minOrder})");
            return id;
        }

        [Fact]
        public void SupplierWorksheet_LoadByFilterAndBySupplier() {
            // WKA1 has tax group 0 and a minimum of 50, WKA2 tax group 3; only these two match the
            // WKA% filter.
            int w1 = Supplier("WKA1", 0, 50), w2 = Supplier("WKA2", 3, 0);
            // WKB1 has no POA_Supplier row and is outside the filter; it is added by hand below.
            int plain = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('WKB1', 'No purchase row')");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boSupplierWksh ws = br.Activator.CreateSupplierWksh();
            // The filter is a WHERE fragment whose parameters are added by name.
            var query = new rrFilterQuery { Where = "[Code] LIKE @Code" };
            query.Parameters.Add("@Code", "WKA%");
            // The batch names the task and carries its target value, here TaxExempt true.
            var batch = new bohSupplierBatch(boSupplierWkshTask.TaxExempt, query) { TaxExempt = true };
            var job = br.JobMngt.CreateSupplierWksh(ws);
            int progress = 0;
            // The handler keeps only the last percent reported.
            job.Progress += (s, e) => progress = e.Percent;
            job.Run(batch);

            Assert.Equal(2, ws.Suppliers.Count);
            Assert.Equal(20, progress);   // 10% per row below ten rows
            Assert.Equal("Task: Tax Exempt", ws.Caption);
            Assert.True(ws.Suppliers.Load(w1));
            // Each row keeps the current value beside the new one: WKA1 is not exempt now, will
            // be, and so is Modified; WKA2 is left unmodified.
            Assert.False(ws.Suppliers.Current.TaxExempt);
            Assert.True(ws.Suppliers.Current.TaxExemptNew);
            Assert.True(ws.Suppliers.Current.Modified);
            Assert.Equal(50m, ws.Suppliers.Current.MinOrderValue);
            Assert.True(ws.Suppliers.Load(w2));
            Assert.False(ws.Suppliers.Current.Modified);

            // One by one: a supplier without a purchase row, a duplicate, an unknown one.
            Assert.True(ws.AddSupplier(plain));
            Assert.Equal(3, ws.Suppliers.Count);
            // A supplier already on the worksheet makes AddSupplier throw, while an ID with no
            // supplier only returns false.
            Assert.Throws<ValidationException>(() => ws.AddSupplier(w1));
            Assert.False(ws.AddSupplier(plain + 100));
        }

        [Fact]
        public void J38_SupplierWorksheetApply() {
            int w1 = Supplier("WKC1", 0, 50), w2 = Supplier("WKC2", 0, 80), w3 = Supplier("WKC3", 0, 20);
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boSupplierWksh ws = br.Activator.CreateSupplierWksh();
            // The filter may also carry its value inline, with no parameters.
            var query = new rrFilterQuery { Where = "[Code] LIKE 'WKC%'" };
            var job = br.JobMngt.CreateSupplierWksh(ws);
            // Every WKC supplier gets 75 as its new minimum: WKC1 from 50, WKC2 from 80, WKC3 from
            // 20, before the form's edits below.
            job.Run(new bohSupplierBatch(boSupplierWkshTask.MinAmount, query) { MinOrderValue = 75 });

            // The form edits one row and drops another before applying.
            Assert.True(ws.Suppliers.Load(w2));
            ws.Suppliers.Current.MinOrderValueNew = 80;   // back to its own value: unchanged
            Assert.True(ws.Suppliers.Load(w3));
            // Delete drops WKC3 from the worksheet only; its table row keeps 20.
            Assert.True(ws.Suppliers.Delete());
            boSupplierWksh copy = br.Activator.CreateSupplierWksh();
            // CopyTo copies the job's worksheet rows into another worksheet: the two left after
            // the delete.
            job.CopyTo(copy);
            Assert.Equal(2, copy.Suppliers.Count);

            // Run without a batch applies the worksheet, returns how many suppliers were written,
            // here 1 since WKC2 was set back to its own value, and leaves the worksheet empty.
            Assert.Equal(1, job.Run());
            Assert.Equal(0, ws.Suppliers.Count);
            Assert.Equal(75m, SqlServerFixture.Exec(cs, $"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {w1}"));
            Assert.Equal(80m, SqlServerFixture.Exec(cs, $"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {w2}"));
            Assert.Equal(20m, SqlServerFixture.Exec(cs, $"SELECT MinOrderValue FROM POA_Supplier WHERE ID = {w3}"));

            // A new batch refills the worksheet from the same filter, so WKC3 is back; all three
            // change to inactive and are written.
            job.Run(new bohSupplierBatch(boSupplierWkshTask.Inactive, query) { Inactive = true });
            Assert.Equal(3, job.Run());
            Assert.Equal(true, SqlServerFixture.Exec(cs, $"SELECT Inactive FROM POA_Supplier WHERE ID = {w3}"));
        }

        /// <summary>Units EA and BOX; an item bought by the box of 6 (item cost 2.00) from its primary supplier.</summary>
        private int Item(string code, int supplierId, int box, double stock, bool doNotOrder = false) {
            // The item costs 2 with reorder point 5; its POA_Item row takes EA as base unit by
            // assuming EA's ID is BOX's minus 1, which relies on Uoms inserting EA just before
            // BOX, and BOX holding 6 as first purchase unit.
            int id = Insert($"INSERT INTO Item (ItemLookupCode, Description, SupplierID, Cost, Quantity, ReorderPoint, DoNotOrder) VALUES ('{code}', 'Item {code}', {supplierId}, 2, {stock}, 5, {(doNotOrder ? 1 : 0)})");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Item (ID, UnitOfMeasure, PurchaseUOM, PurchUOMID1, PurchQtyUOM1) VALUES ({id}, {box - 1}, 1, {box}, 6)");
            return id;
        }

        /// <summary>
        /// Units live in the class's shared database, so a BOX left by an earlier test is reused;
        /// otherwise EA and BOX are inserted in that order and BOX's ID returned.
        /// </summary>
        private int Uoms() {
            object box = SqlServerFixture.Exec(cs, "SELECT ID FROM POA_UOM WHERE Code = 'BOX'");
            if (box != null) return (int)box;
            Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('EA', 'Each')");
            return Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('BOX', 'Box of 6')");
        }

        /// <summary>
        /// Builds a need record in which only the quantity needed varies; stock 4 and committed 1
        /// are fixed.
        /// </summary>
        private static recItemStatExt Need(int id, string code, double qty) {
            return new recItemStatExt { ID = id, ItemLookupCode = code, Description = "Item " + code, QtyNeeded = qty, QtyStock = 4, QtyCommitted = 1, LastUpdated = DateTime.Today };
        }

        [Fact]
        public void J37_RequisitionWorksheet() {
            int box = Uoms();
            int sup = Supplier("RQ1", 0, 100);
            int a = Item("RQA", sup, box, 4), b = Item("RQB", sup, box, 0);
            // Item A's terms with the supplier: master pack 12, minimum order 10, cost 1.50 per
            // base unit; B only has a cost of 0.50.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber, MasterPackQuantity, MinimumOrder, Cost) VALUES ({a}, {sup}, 'R-A', 12, 10, 1.5)");
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber, Cost) VALUES ({b}, {sup}, 'R-B', 0.5)");
            // A third item taxed 20 %, bought in its base unit at 5.00.
            int tax = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('RQT', 'Tax', {Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('RQT', 'Tax', 20)")})");
            // Item C has no POA_Item row, so it is bought in its base unit; its TaxID is the item
            // tax group created on the line above.
            int c = Insert($"INSERT INTO Item (ItemLookupCode, Description, SupplierID, Cost, TaxID) VALUES ('RQC', 'Item RQC', {sup}, 5, {tax})");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boReqWksh ws = br.Activator.CreateReqWksh();
            br.OpenConnection();   // as the worksheet's driver does around its items
            // ReOrder and All_Suppliers; the caption names them as Reorder information and Primary
            // supplier.
            var batch = new bohReqBatch(new DateTime(2026, 3, 2), ReqWkshItemSelect.ReOrder, ReqWkshSupplierSelect.All_Suppliers, null);
            ws.Init(batch);
            Assert.StartsWith("Order Date: ", ws.Caption);
            Assert.EndsWith("; Method: Reorder information; Supplier: Primary", ws.Caption);

            // 7 needed: raised to the minimum 10, to a master pack of 12, then 2 boxes of 6 at 6 x 1.50.
            int ea = ws.AddItem(Need(a, "RQA", 7), false);
            int eb = ws.AddItem(Need(b, "RQB", 4), false);
            // Lines not yet saved get negative IDs, distinct per line; AddItem returns 0 when
            // nothing is added, as the supplier rules test shows.
            Assert.True(ea < 0 && eb < 0 && ea != eb);
            DataRow row = ws.Storage.Tables["ReqEntry"].Rows.Find(ea);
            Assert.Equal(2d, row["Quantity"]);
            Assert.Equal("BOX", row["UOMCode"]);
            // Unit cost is per box, 6 × 1.50 = 9.00, so 2 boxes make 18.00.
            Assert.Equal(9m, row["UnitCost"]);
            Assert.Equal(18m, row["ExtendedCost"]);
            Assert.Equal("R-A", row["OrderNumber"]);
            Assert.Equal(sup, row["SupplierID"]);
            Assert.Equal((int)ReqWkshActionType.New, row["ActType"]);
            Assert.Equal(4d, row["QuantityOnHand"]);
            Assert.True(ws.Entries.Load(ea));
            // UnitCostRms keeps the cost per base unit, 1.50; the reorder point comes from the
            // item.
            Assert.Equal(1.5m, ws.Entries.Current.UnitCostRms);
            Assert.Equal(5d, ws.Entries.Current.ReorderPoint);
            Assert.True(ws.Items.Load(a));
            // QtyOrder counts base units: 2 boxes of 6 are 12.
            Assert.Equal(12d, ws.Storage.Tables["ReqItem"].Rows.Find(a)["QtyOrder"]);

            // Both lines go under one header for the supplier: 18.00 + 1 box of 3.00.
            Assert.Equal(1, ws.Headers.Count);
            DataRow header = ws.Storage.Tables["ReqHeader"].Rows[0];
            Assert.Equal(21m, header["TotalAmount"]);
            Assert.Equal("RQ1", header["SupplierCode"]);

            // Review: quantity, cost and discount follow into the line, item and header totals.
            boReqWksh.borReqEntry e = ws.Entries.Current;
            // 3 boxes at 8.00 less 10 % is 7.20 a box and 21.60 a line; QtyOrder becomes 3 × 6 =
            // 18, and the header 21.60 + 3.00 = 24.60.
            e.SetQuantity(3);
            e.SetUnitCost(8);
            e.SetLineDiscRate(10);
            Assert.Equal(7.2m, e.UnitAmount);
            Assert.Equal(21.6m, row["ExtendedCost"]);
            Assert.Equal(18d, ws.Storage.Tables["ReqItem"].Rows.Find(a)["QtyOrder"]);
            Assert.Equal(24.6m, header["TotalAmount"]);
            // A negative quantity is refused.
            Assert.Throws<ValidationException>(() => e.SetQuantity(-1));

            // Accepting one line of two leaves the header mixed; the header then accepts both.
            e.ToggleAccepted();
            Assert.True(e.Accepted);
            // Header Accepted has three states: DBNull while its lines disagree, true or false
            // once they all agree.
            Assert.Equal(DBNull.Value, header["Accepted"]);
            Assert.True(ws.Headers.Load((int)header["ID"]));
            // Toggling the header sets every line under it, B's included.
            ws.Headers.Current.ToggleAccepted();
            Assert.True((bool)header["Accepted"]);
            Assert.True((bool)ws.Storage.Tables["ReqEntry"].Rows.Find(eb)["Accepted"]);
            e.ToggleAccepted();
            Assert.False(e.Accepted);
            Assert.Equal(DBNull.Value, header["Accepted"]);

            // Delete removes the Current line, still A's, so the item's QtyOrder drops back to 0.
            Assert.True(ws.Entries.Delete());
            Assert.Equal(0d, ws.Storage.Tables["ReqItem"].Rows.Find(a)["QtyOrder"]);
            // The line leaves its header too: B's box of 3.00 is left, its one line accepted.
            Assert.Equal(3m, header["TotalAmount"]);
            Assert.Equal(1, header["countTotal"]);
            Assert.True((bool)header["Accepted"]);

            // A taxed line takes its item's rate before it joins the header: 2 at 5.00 plus 20 % is 12.00.
            DataRow ec = ws.Storage.Tables["ReqEntry"].Rows.Find(ws.AddItem(Need(c, "RQC", 2), false));
            Assert.Equal(20d, ec["TaxRate"]);
            Assert.Equal(15m, header["TotalAmount"]);
        }

        [Fact]
        public void RequisitionSupplierAndItemRules() {
            int box = Uoms();
            // Three suppliers without minimums; both items have RS1 as primary supplier.
            int s1 = Supplier("RS1", 0, 0), s2 = Supplier("RS2", 0, 0), s3 = Supplier("RS3", 0, 0);
            int item = Item("RSA", s1, box, 0);
            int blocked = Item("RSB", s1, box, 0, doNotOrder: true);
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({item}, {s1}, 1.5)");
            // The second supplier sells in EUR at 1.25: 1.00 EUR is 1.25 in local money.
            int eur = Insert("INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 1.25)");
            SqlServerFixture.Exec(cs, $"UPDATE Supplier SET CurrencyID = {eur} WHERE ID = {s2}");
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({item}, {s2}, 1.0)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boReqWksh ws = br.Activator.CreateReqWksh();
            br.OpenConnection();   // as the worksheet's driver does around its items

            // Lowest cost: the second supplier's 1.25 in local money wins over the primary's 1.50; the line
            // keeps the supplier's currency, a box of 6 at 6.00 EUR.
            ws.Init(new bohReqBatch(DateTime.Today, ReqWkshItemSelect.Selected, ReqWkshSupplierSelect.LowerCost, null));
            // A need of 6 fills exactly one box of 6.
            int id = ws.AddItem(Need(item, "RSA", 6), false);
            DataRow line = ws.Storage.Tables["ReqEntry"].Rows.Find(id);
            Assert.Equal(s2, line["SupplierID"]);
            Assert.Equal(eur, line["CurrencyID"]);
            // UnitCost stays in the supplier's currency, 6 × 1.00 EUR, while UnitCostRms is local
            // money per base unit, 1.00 × 1.25.
            Assert.Equal(6m, line["UnitCost"]);
            Assert.True(ws.Entries.Load(id));
            Assert.Equal(1.25m, ws.Entries.Current.UnitCostRms);

            // A chosen supplier that does not supply the item, and a do-not-order item, add nothing.
            var chosen = new bohReqBatch(DateTime.Today, ReqWkshItemSelect.Selected, ReqWkshSupplierSelect.Specify_Supplier, null) { SupplierID = s3 };
            ws.Init(chosen);
            // RS3 has no SupplierList row for the item, so AddItem returns 0 and adds nothing.
            Assert.Equal(0, ws.AddItem(Need(item, "RSA", 6), false));
            // A chosen supplier that supplies the item besides its own is taken, also with a quantity given.
            ws.Init(new bohReqBatch(DateTime.Today, ReqWkshItemSelect.Selected, ReqWkshSupplierSelect.Specify_Supplier, null) { SupplierID = s2 });
            // This overload takes a quantity as a double in place of the bool; a non-zero result
            // means a line was added.
            Assert.NotEqual(0, ws.AddItem(Need(item, "RSA", 6), 6d));
            ws.Init(new bohReqBatch(DateTime.Today));
            // With the default batch a do-not-order item is skipped when the flag is false and
            // added when it is true.
            Assert.Equal(0, ws.AddItem(Need(blocked, "RSB", 6), false));
            Assert.NotEqual(0, ws.AddItem(Need(blocked, "RSB", 6), true));

            // An item without the module's purchase data is bought in its base unit at its own cost.
            int plain = Insert($"INSERT INTO Item (ItemLookupCode, Description, SupplierID, Cost) VALUES ('RSC', 'Plain', {s1}, 2.5)");
            // No unit code, the need of 4 as quantity, and 4 × 2.50 = 10.00 from the item's own
            // cost.
            DataRow e = ws.Storage.Tables["ReqEntry"].Rows.Find(ws.AddItem(Need(plain, "RSC", 4), false));
            Assert.Equal("", e["UOMCode"]);
            Assert.Equal(4d, e["Quantity"]);
            Assert.Equal(10m, e["ExtendedCost"]);
        }

        [Fact]
        public void RequisitionJoinsOpenOrders() {
            int box = Uoms();
            // Minimum order 250, which the header reports as SupplierMinAmt.
            int sup = Supplier("RO1", 0, 250);
            int a = Item("ROA", sup, box, 0), b = Item("ROB", sup, box, 0);
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({a}, {sup}, 1.5)");
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({b}, {sup}, 1.5)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // A saved purchase order for RO1 serves as the open order the worksheet can join.
            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Init(PurchaseOrderType.Normal, false, true));
            order.Current.SetSupplierCode("RO1");
            Assert.True(order.Save());

            // The driver's open-order cache: the order, and its line of 2 boxes of item A at 8.00.
            var open = new DataSet();
            // The columns are read by name, but Rows.Add fills them by position, so each value
            // list follows the column order exactly.
            DataTable orders = open.Tables.Add();
            foreach (var c in new[] { "ID", "SupplierID", "LocationType", "AllocationID" }) orders.Columns.Add(c, typeof(int));
            orders.Columns.Add("Number", typeof(string));
            orders.Columns.Add("RequiredDate", typeof(DateTime));
            orders.Rows.Add(order.Current.ID, sup, 0, 0, order.Current.Number, DateTime.Today);
            DataTable lines = open.Tables.Add();
            foreach (var c in new[] { "ItemID", "SupplierID", "LocationType", "AllocationID", "CurrencyID", "UOMID", "ItemTaxID", "ReferenceID", "ReferenceEntryID" })
                lines.Columns.Add(c, typeof(int));
            foreach (var c in new[] { "ExchangeRate", "QtyPerUOM", "LineDiscRate", "Quantity" }) lines.Columns.Add(c, typeof(double));
            lines.Columns.Add("UnitCost", typeof(decimal));
            foreach (var c in new[] { "OrderDate", "RequiredDate" }) lines.Columns.Add(c, typeof(DateTime));
            foreach (var c in new[] { "Description", "OrderNumber", "ReferenceNumber" }) lines.Columns.Add(c, typeof(string));
            // Item A in boxes, on the saved order as entry 77, exchange rate 1, 6 per unit, no
            // discount, 2 boxes at 8.00 under the old reorder number R-OLD.
            lines.Rows.Add(a, sup, 0, 0, 0, box, 0, order.Current.ID, 77, 1, 6, 0, 2, 8m, DateTime.Today, DateTime.Today, "Item ROA", "R-OLD", order.Current.Number);

            boReqWksh ws = br.Activator.CreateReqWksh();
            // IncludeOpenOrders makes the worksheet look for open lines to join; the cache is
            // handed over after Init.
            ws.Init(new bohReqBatch(DateTime.Today) { IncludeOpenOrders = true });
            ws.OpenOrders = open;
            br.OpenConnection();
            // 4 more of A: with the 12 already ordered 16, rounded up to 3 boxes, of which 1 is added to the line.
            DataRow ea = ws.Storage.Tables["ReqEntry"].Rows.Find(ws.AddItem(Need(a, "ROA", 4), false));
            Assert.Equal((int)ReqWkshActionType.Add, ea["ActType"]);
            Assert.Equal(77, ea["ReferenceEntryID"]);
            Assert.Equal(1d, ea["Quantity"]);
            // The cost is 6 × 1.50 = 9.00 from SupplierList, not the 8.00 on the open line.
            Assert.Equal(9m, ea["UnitCost"]);
            // B has no open line: a new line added to the open order.
            DataRow eb = ws.Storage.Tables["ReqEntry"].Rows.Find(ws.AddItem(Need(b, "ROB", 6), false));
            // B's need of 6 is one box at 9.00, put on the open order by its ID.
            Assert.Equal((int)ReqWkshActionType.Modify, eb["ActType"]);
            Assert.Equal(order.Current.ID, eb["ReferenceID"]);

            // Both lines share one header tied to the open order: its number, the supplier
            // minimum, the order's amount with tax, and 9.00 + 9.00 = 18.00 of new cost.
            Assert.Equal(1, ws.Headers.Count);
            DataRow header = ws.Storage.Tables["ReqHeader"].Rows[0];
            Assert.Equal(order.Current.Number, header["ReferenceNumber"]);
            Assert.Equal(250m, header["SupplierMinAmt"]);
            Assert.Equal(order.Current.TotalAmtTax, header["OrderAmount"]);
            Assert.Equal(18m, header["TotalAmount"]);
        }

        [Fact]
        public void RequisitionFromPreparedItemData() {
            int box = Uoms();
            // RP1 is the primary at 1.50; RP2 sells at 1.25 with a minimum order of 13.
            int s1 = Supplier("RP1", 0, 0), s2 = Supplier("RP2", 0, 0);
            int item = Item("RPA", s1, box, 0);
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber, Cost) VALUES ({item}, {s1}, 'P-1', 1.5)");
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, ReorderNumber, MinimumOrder, Cost) VALUES ({item}, {s2}, 'P-2', 13, 1.25)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            // The driver reads items and their suppliers in one go, as these three tables.
            var itemData = new DataSet();
            // The first select joins POA_Item, so only items with purchase data are read, with
            // blank department and category codes; the second adds each supplier's currency to
            // SupplierList.
            var adapter = new SqlDataAdapter(@"SELECT I.ID AS ItemID, I.ItemLookupCode, I.Description, I.ReorderPoint, I.RestockLevel, I.QuantityCommitted,
                I.ItemType, I.Quantity, I.Price, I.Cost, I.DepartmentID, '' AS DepartmentCode, '' AS DepartmentName, I.CategoryID, '' AS CategoryCode,
                '' AS CategoryName, I.SupplierID, I.TaxID, I.Weight, I.Inactive, I.DoNotOrder, I.SerialNumberCount, CAST(0 AS bit) AS WholeNumber,
                0 AS ChildReorder, P.UnitOfMeasure, P.PurchaseUOM, P.PurchUOMID1, P.PurchUOMID2, P.PurchUOMID3, P.PurchQtyUOM1, P.PurchQtyUOM2,
                P.PurchQtyUOM3, P.TaxGroupID FROM Item I INNER JOIN POA_Item P ON P.ID = I.ID;
                SELECT SL.*, S.CurrencyID FROM SupplierList SL INNER JOIN Supplier S ON S.ID = SL.SupplierID;
                SELECT S.*, P.GroupID, P.TaxGroupID, P.PurchaserID, P.ShipViaID, P.PayTermID, P.MinOrderValue, P.Inactive
                FROM Supplier S INNER JOIN POA_Supplier P ON P.ID = S.ID", cs);
            // An adapter names its result sets Table, Table1 and Table2; the mappings rename them
            // to the names the worksheet reads.
            adapter.TableMappings.Add("Table", "Item");
            adapter.TableMappings.Add("Table1", "SupplierList");
            adapter.TableMappings.Add("Table2", "SupplierPrimary");
            adapter.Fill(itemData);

            boReqWksh ws = br.Activator.CreateReqWksh();
            ws.Init(new bohReqBatch(DateTime.Today, ReqWkshItemSelect.ReOrder, ReqWkshSupplierSelect.LowerCost, null));
            br.OpenConnection();
            // 6 needed: the second supplier's box costs 7.50 against 9.00; its minimum of 13 makes 3 boxes.
            DataRow e = ws.Storage.Tables["ReqEntry"].Rows.Find(ws.AddItem(Need(item, "RPA", 6), false, itemData));
            Assert.Equal(s2, e["SupplierID"]);
            Assert.Equal("RP2", e["SupplierCode"]);
            Assert.Equal("P-2", e["OrderNumber"]);
            // 3 boxes are 18 units, the first multiple of 6 not below 13, and 3 × 7.50 gives the
            // 22.50 below.
            Assert.Equal(3d, e["Quantity"]);
            Assert.Equal(22.5m, e["ExtendedCost"]);
        }
    }
}
