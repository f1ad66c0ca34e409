/*
 * Tests the item wizard column layout that boLayout builds over a DataSet's Item table, from XML
 * rows in POP_ItemWzdLayout. A user without a row of their own gets the row of user 0. A user's
 * own row, written from LayoutToXML, is used instead of user 0's. With no row at all, the fields
 * stay null until LoadDefaultLayout builds them from the data columns. Each class gets a
 * connection string named after it from the shared SqlServer fixture.
 */
using System.Data;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class LayoutTests {
        private readonly string cs;

        public LayoutTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(LayoutTests));
        }

        /// <summary>
        /// Both tests lay out over this shape: a lookup code column and a decimal New Price column,
        /// so a default layout built from it has these two fields.
        /// </summary>
        private static DataSet Items() {
            var ds = new DataSet();
            DataTable tbl = ds.Tables.Add("Item");
            tbl.Columns.Add("Item Lookup Code");
            tbl.Columns.Add("New Price", typeof(decimal));
            return ds;
        }

        [Fact]
        public void J6_ItemUpdateLayout() {
            // Clearing the table first leaves user 0's row as the only one, so user 7, set below,
            // loads this XML; it names two fields, yet the layout holds five.
            SqlServerFixture.Exec(cs, "DELETE FROM POP_ItemWzdLayout; INSERT INTO POP_ItemWzdLayout (UserID, Layout) VALUES (0, " +
                "'<Layout><Fields>" +
                "<Field><Key>0</Key><ColName>Item Lookup Code</ColName><Visible>True</Visible><Width>120</Width><ColFormat></ColFormat><Index>0</Index></Field>" +
                "<Field><Key>1</Key><ColName>Price</ColName><Visible>True</Visible><Width>80</Width><ColFormat>Currency</ColFormat><Index>1</Index></Field>" +
                "</Fields></Layout>')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).UserID = 7;

            boLayout layout = br.Activator.Layout(Items());
            Assert.Equal(5, layout.LayoutFields.Count);
            boLayoutField price = layout.LayoutFields["1"];
            Assert.Equal("Price", price.ColName);
            Assert.True(price.ReadOnly);
            Assert.True(price.FormulaBase);
            Assert.Equal(80, price.Width);
            Assert.Equal("NewSupplierCost", layout.LayoutFields[4].ColName);
            Assert.False(layout.LayoutFields.Search("NewBuydownPrice").ReadOnly);

            price.Visible = false;
            // Stored as user 7's own row, the edited layout is what the next load returns, still
            // with five fields and Price hidden.
            SqlServerFixture.Exec(cs, "INSERT INTO POP_ItemWzdLayout (UserID, Layout) VALUES (7, '" + layout.LayoutToXML() + "')");
            boLayout own = br.Activator.Layout(Items());
            Assert.Equal(5, own.LayoutFields.Count);
            Assert.False(own.LayoutFields.Search("Price").Visible);
        }

        [Fact]
        public void Layout_NoSavedLayoutUsesDataColumns() {
            SqlServerFixture.Exec(cs, "DELETE FROM POP_ItemWzdLayout");
            boLayout layout = SqlServerFixture.LogOn(cs).Activator.Layout(Items());
            // With no stored row, LayoutFields is null, not an empty collection.
            Assert.Null(layout.LayoutFields);

            Assert.True(layout.LoadDefaultLayout());
            Assert.Equal(2, layout.LayoutFields.Count);
            boLayoutField newPrice = layout.LayoutFields.Search("New Price");
            // The decimal column gets Currency format and stays editable; its Index is 2 though it
            // is the second column.
            Assert.Equal(2, newPrice.Index);
            Assert.False(newPrice.ReadOnly);
            Assert.Equal("Currency", newPrice.ColFormat);

            // A layout text that opens with a declaration, with a field whose Visible is left empty.
            Assert.True(layout.LoadXMLLayout("<?xml version=\"1.0\"?><Layout><Fields>" +
                "<Field><Key>0</Key><ColName>Price</ColName><Visible></Visible><Width>80</Width><ColFormat></ColFormat><Index>0</Index></Field>" +
                "</Fields></Layout>"));
            Assert.Equal(80, layout.LayoutFields.Search("Price").Width);
            // An empty Visible element reads as false.
            Assert.False(layout.LayoutFields.Search("Price").Visible);
        }
    }
}
