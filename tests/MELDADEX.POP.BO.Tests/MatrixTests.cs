/*
 * Integration tests of item-class grids (boMatrix) and their printed matrix document. ShirtClass
 * seeds a two-dimension class of sizes by colours, with one cell left without an item. GridOrder
 * builds an order through a grid: Load against the order's current record, InitDataSource to build
 * the storage, UpdateMatrixQty per cell, then grid Save followed by order Save. The tests check
 * the saved order lines, reopen and edit the grid, print it under two column settings, and check
 * which loads and cell edits are refused.
 */
using System;
using System.Data;
using System.Linq;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class MatrixTests {
        private readonly string cs;

        public MatrixTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(MatrixTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Scalar(string sql) {
            // Returns Exec's raw result, so asserts compare boxed types (double for quantities,
            // decimal for costs), and a missing row comes back as null.
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>A size × colour class (item matrix) with items M, S, L in Red and S, M in Blue at cost 4; its ID.</summary>
        private int ShirtClass(string code) {
            int classId = Insert($"INSERT INTO ItemClass (ItemLookupCode, Description, ClassType, Dimensions, Title1, Title2) VALUES ('{code}', 'Shirt', 2, 2, 'Size', 'Colour')");
            // Five combinations are seeded and L Blue is absent, so that cell has no item. Sizes
            // first appear in the order M, S, L, which is the order the plain grid shows.
            foreach (string[] d in new[] { new[] { "M", "Red" }, new[] { "S", "Red" }, new[] { "L", "Red" }, new[] { "S", "Blue" }, new[] { "M", "Blue" } }) {
                // Every item costs 4, so a line's extended cost is 4 × its quantity.
                int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price, Quantity) VALUES ('{code}-{d[0]}-{d[1]}', 'Shirt {d[0]} {d[1]}', 4, 9.5, 3)");
                SqlServerFixture.Exec(cs, $"INSERT INTO ItemClassComponent (ItemClassID, ItemID, Detail1, Detail2) VALUES ({classId}, {itemId}, '{d[0]}', '{d[1]}')");
            }
            return classId;
        }

        /// <summary>A saved order of the class's grid: M Red 5, S Red 2, S Blue 3.</summary>
        private boOrder GridOrder(BusinessRule br, int classId) {
            // ACME is created only once per database, so later calls in this class reuse it.
            if (Scalar("SELECT ID FROM Supplier WHERE Code = 'ACME'") == null) {
                int supplierId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('ACME', 'Acme Ltd')");
                SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID) VALUES ({supplierId})");
            }
            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Init(PurchaseOrderType.Normal, false, true));
            order.Current.SetSupplierCode("ACME");

            boMatrix grid = br.Activator.CreateMatrix();
            Assert.True(grid.Load(order.Current, classId, 0));
            grid.InitDataSource();
            // Cells are addressed as (0, size index, colour index): M Red 5, S Red 2, S Blue 3.
            grid.UpdateMatrixQty(0, 0, 0, 5, true);
            grid.UpdateMatrixQty(0, 1, 0, 2, true);
            grid.UpdateMatrixQty(0, 1, 1, 3, true);
            // Both saves must succeed; the grid is saved first, then the order.
            Assert.True(grid.Save());
            Assert.True(order.Save());
            return order;
        }

        [Fact]
        public void J20_QuantityGrid() {
            int classId = ShirtClass("SHIRT");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int orderId = GridOrder(br, classId).Current.ID;

            // One line per item with a quantity, and the class's line that heads them.
            Assert.Equal(4, Convert.ToInt32(Scalar($"SELECT COUNT(*) FROM POD_OrderEntry WHERE OrderID = {orderId}")));
            // The three cells with a quantity give three item lines, and S Blue keeps its 3.
            Assert.Equal(3d, Scalar($"SELECT Quantity FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Shirt S Blue'"));
            // M Red's extended cost is 5 × 4 = 20.
            Assert.Equal(20m, Scalar($"SELECT ExtendedCost FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Shirt M Red'"));
            // The heading line is the one with EntryType 2, and its EntryID is the class ID rather
            // than an item ID.
            Assert.Equal(classId, Scalar($"SELECT EntryID FROM POD_OrderEntry WHERE OrderID = {orderId} AND EntryType = 2"));

            // Opened again, the grid shows the order's quantities; a cell set to 0 drops its line.
            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Load(orderId, boOrderEditMode.Order));
            // The class of an order line's item, as the order form looks it up.
            int itemId = Convert.ToInt32(Scalar($"SELECT EntryID FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Shirt M Red'"));
            Assert.Equal(classId, order.Current.Items.GetMatrixClassID(itemId));
            boMatrix grid = br.Activator.CreateMatrix();
            Assert.True(grid.Load(order.Current, classId, 0));
            Assert.Equal(2, grid.Matrix.Dimensions);
            // Without AdvancedMatrix, the details keep the order in which the class's components
            // were seeded.
            Assert.Equal(new object[] { "M", "S", "L" }, grid.Dimension(0).Fields.ToArray());
            Assert.Equal(new object[] { "Red", "Blue" }, grid.Dimension(1).Fields.ToArray());
            grid.InitDataSource();
            // RowCol has one row per size (M, S and L), including L, which has no quantity.
            Assert.Equal(3, grid.Storage.Tables["RowCol"].Rows.Count);
            // The key (0, 1) picks the S row, and Qty1 its Blue column, which holds the 3 saved
            // earlier.
            Assert.Equal(3d, grid.Storage.Tables["RowCol"].Rows.Find(new object[] { 0, 1 })["Qty1"]);
            Assert.Equal("SHIRT-S-Blue", grid.GetMatrixPointer(0, 1, 1).ItemLookupCode);
            // Setting S Red to 0 removes its order line on save; M Red goes from 5 to 6.
            grid.UpdateMatrixQty(0, 1, 0, 0, true);
            grid.UpdateMatrixQty(0, 0, 0, 6, true);
            Assert.True(grid.Save());
            Assert.True(order.Save());
            // Scalar returns null because no S Red line remains.
            Assert.Null(Scalar($"SELECT ID FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Shirt S Red'"));
            Assert.Equal(6d, Scalar($"SELECT Quantity FROM POD_OrderEntry WHERE OrderID = {orderId} AND Description = 'Shirt M Red'"));
        }

        [Fact]
        public void MatrixPrint() {
            int classId = ShirtClass("POLO");
            // The column setting is written to POP_Config before logging on; later in the test it
            // is changed on the session's config instead.
            SqlServerFixture.Exec(cs, "UPDATE POP_Config SET MatixLayoutCol = 3");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = br.Activator.CreateOrder();
            // The order GridOrder saved is loaded again, so the document copies what is stored.
            Assert.True(order.Load(GridOrder(br, classId).Current.ID, boOrderEditMode.Order));

            soMatrix doc = br.DocMngt.CreateMatrix(PurchaseOrderType.Normal);
            Assert.Equal("PurchaseOrderMatrix", doc.TemplateName);
            doc.Copy(order);
            // The grid's lines merge into the class's line.
            DataRow line = Assert.Single(doc.Storage.Tables["OrderEntry"].Rows.Cast<DataRow>());
            Assert.Equal("POLO", line["EntryCode"]);
            // The merged quantity is 5 + 2 + 3 = 10, and its extended cost is 10 × 4 = 40.
            Assert.Equal(10d, line["Quantity"]);
            Assert.Equal(40m, line["ExtendedCost"]);
            DataRow header = Assert.Single(doc.Storage.Tables["MatrixHeader"].Rows.Cast<DataRow>());
            // The title joins the two dimension titles with a slash.
            Assert.Equal("Size/Colour", header["Title"]);
            // There is one column per colour plus a Total column.
            Assert.Equal(new object[] { "Red", "Blue", "Total" }, new[] { header["Detail1"], header["Detail2"], header["Detail3"] });
            DataRow[] rows = doc.Storage.Tables["MatrixEntry"].Select(null, "ID");
            // Sorted by ID, the rows are M, S and Total; L has no quantity and gets no row.
            Assert.Equal(new object[] { "M", "S", "Total" }, Array.ConvertAll(rows, r => r["Title"]));
            // The S row: Red 2, Blue 3, total 5.
            Assert.Equal(new object[] { 2d, 3d, 5d }, new[] { rows[1]["Detail1"], rows[1]["Detail2"], rows[1]["Detail3"] });
            // The Total row sums each column: Red 5 + 2 = 7, Blue 3, all 10.
            Assert.Equal(new object[] { 7d, 3d, 10d }, new[] { rows[2]["Detail1"], rows[2]["Detail2"], rows[2]["Detail3"] });

            // Pages of one column: a block per colour, with no total column.
            br.Session.Config.MatixLayoutCol = 2;
            doc = br.DocMngt.CreateMatrix(PurchaseOrderType.Normal);
            doc.Copy(order);
            // With setting 2, each colour gets its own header block, Red then Blue.
            Assert.Equal(new object[] { "Red", "Blue" }, Array.ConvertAll(doc.Storage.Tables["MatrixHeader"].Select(null, "ID"), r => r["Detail1"]));
            // The Blue block spans one column.
            Assert.Equal(1, doc.Storage.Tables["MatrixHeader"].Rows[1]["Columns"]);
        }

        [Fact]
        public void MatrixRules() {
            int classId = ShirtClass("TEE");
            // A class of ClassType 1 with one dimension; Load below returns false for it.
            int kitId = Insert("INSERT INTO ItemClass (ItemLookupCode, Description, ClassType, Dimensions) VALUES ('KIT', 'Kit', 1, 1)");
            int titleId = Insert("INSERT INTO POA_MatrixTitle (Title) VALUES ('Size')");
            // The Size list sorts XS 0, S 1, L 3. XS is not among the class's sizes, and M is not
            // in the list.
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) VALUES ({titleId}, 'L', 3); " +
                $"INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) VALUES ({titleId}, 'XS', 0); " +
                $"INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) VALUES ({titleId}, 'S', 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boMatrix grid = br.Activator.CreateMatrix();

            // Kits and unknown classes give no grid.
            Assert.False(grid.Load(null, kitId, 0));
            // Class ID 999 is not seeded and also gives false.
            Assert.False(grid.Load(null, 999, 0));

            // Advanced matrix: the title's list orders the details it shares with the class, the others follow.
            br.Session.Config.AdvancedMatrix = true;
            Assert.True(grid.Load(null, classId, 0));
            // S (sort 1) and L (sort 3) come from the title list, and XS is dropped because the
            // class has no XS item. M, which is not in the list, follows.
            Assert.Equal(new object[] { "S", "L", "M" }, grid.Dimension(0).Fields.ToArray());

            // Layout "10": colours become rows, sizes columns.
            grid.Layout.Init("10");
            // After Init("10"), dimension 0 is Colour.
            Assert.Equal("Colour", grid.Dimension(0).Title.Title);
            grid.InitDataSource();
            // RowCol now has two rows, Red and Blue.
            Assert.Equal(2, grid.Storage.Tables["RowCol"].Rows.Count);
            // Rows are colours and columns are sizes in the order S, L, M, so cell (1, 1) is Blue
            // L, which has no item.
            Assert.Throws<ValidationException>(() => grid.UpdateMatrixQty(0, 1, 1, 2, true));   // Blue L: no item
            // A negative quantity is refused with ValidationException.
            Assert.Throws<ValidationException>(() => grid.UpdateMatrixQty(0, 0, 0, -1, true));
        }
    }
}
