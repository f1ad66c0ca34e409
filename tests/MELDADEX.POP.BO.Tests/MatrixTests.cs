using System;
using System.Data;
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

        /// <summary>A size × colour class (item matrix): S, M, L in Red, and S, M in Blue; returns the class ID.</summary>
        private int MakeShirtClass(string code) {
            int classId = Insert($"INSERT INTO ItemClass (ItemLookupCode, Description, ClassType, Dimensions, Title1, Title2) VALUES ('{code}', 'Shirt', 2, 2, 'Size', 'Colour')");
            foreach (string[] d in new[] { new[] { "M", "Red" }, new[] { "S", "Red" }, new[] { "L", "Red" }, new[] { "S", "Blue" }, new[] { "M", "Blue" } }) {
                int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price, Quantity) VALUES ('{code}-{d[0]}-{d[1]}', 'Shirt {d[0]} {d[1]}', 4, 9.5, 3)");
                SqlServerFixture.Exec(cs, $"INSERT INTO ItemClassComponent (ItemClassID, ItemID, Detail1, Detail2) VALUES ({classId}, {itemId}, '{d[0]}', '{d[1]}')");
            }
            return classId;
        }

        [Fact]
        public void J20_QuantityGrid() {
            int classId = MakeShirtClass("SHIRT");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boMatrix bo = br.Activator.CreateMatrix();
            Assert.True(bo.Load(null, classId, 0));
            Assert.Equal(2, bo.Matrix.Dimensions);
            Assert.Equal("Size", bo.Dimension(0).Title.Title);
            Assert.Equal(new object[] { "M", "S", "L" }, bo.Dimension(0).Fields.ToArray());
            Assert.Equal(new object[] { "Red", "Blue" }, bo.Dimension(1).Fields.ToArray());

            bo.InitDataSource();
            Assert.Equal("RowCol", bo.DataMemeber);
            DataTable grid = bo.Storage.Tables["RowCol"];
            Assert.Equal(3, grid.Rows.Count);
            Assert.True(grid.Columns.Contains("Qty1"));

            bo.UpdateMatrixQty(0, 1, 1, 4, true);
            horMatrixPointer p = bo.GetMatrixPointer(0, 1, 1);
            Assert.Equal("SHIRT-S-Blue", p.ItemLookupCode);
            Assert.Equal(4d, p.Value);
            Assert.Equal(9.5m, p.Price);
            Assert.Equal(4d, grid.Rows.Find(new object[] { 0, 1 })["Qty1"]);
        }

        [Fact]
        public void MatrixRules() {
            int classId = MakeShirtClass("TEE");
            int kitId = Insert("INSERT INTO ItemClass (ItemLookupCode, Description, ClassType, Dimensions) VALUES ('KIT', 'Kit', 1, 1)");
            SqlServerFixture.Exec(cs, "INSERT INTO POA_MatrixTitle (Title) VALUES ('Size')");
            SqlServerFixture.Exec(cs, "INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) SELECT ID, 'L', 3 FROM POA_MatrixTitle; " +
                "INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) SELECT ID, 'XS', 0 FROM POA_MatrixTitle; " +
                "INSERT INTO POA_MatrixDetail (TitleID, Detail, SortOrder) SELECT ID, 'S', 1 FROM POA_MatrixTitle");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boMatrix bo = br.Activator.CreateMatrix();

            // Kits and unknown classes give no grid.
            Assert.False(bo.Load(null, kitId, 0));
            Assert.False(bo.Load(null, 999, 0));

            // Advanced matrix: the title's list orders the details it shares with the class, the others follow.
            br.Session.Config.AdvancedMatrix = true;
            Assert.True(bo.Load(null, classId, 0));
            Assert.Equal(new object[] { "S", "L", "M" }, bo.Dimension(0).Fields.ToArray());

            // Layout "10": colours become rows, sizes columns.
            bo.Layout.Init("10");
            Assert.Equal("Colour", bo.Dimension(0).Title.Title);
            bo.InitDataSource();
            Assert.Equal(2, bo.Storage.Tables["RowCol"].Rows.Count);
            Assert.Throws<ValidationException>(() => bo.UpdateMatrixQty(0, 1, 1, 2, true));   // Blue L: no item
            Assert.Throws<ValidationException>(() => bo.UpdateMatrixQty(0, 0, 0, -1, true));

            // An item's class, as an order line looks it up.
            Assert.Equal(classId, br.DbApp.GW.MatrixFindClassID(null, bo.GetMatrixPointer(0, 0, 0).ID));
        }
    }
}
