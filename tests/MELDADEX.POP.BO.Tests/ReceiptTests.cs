using System;
using System.Data;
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
            ApplicationSession.Configuration.StoreID = 1;
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>A new order of one line, entered as the order form does it.</summary>
        private boOrder NewOrder(BusinessRule br, int supplierId, string itemCode, double qty, decimal unitCost) {
            boOrder order = br.Activator.CreateOrder();
            order.Init(PurchaseOrderType.StandardOrder, false, true);
            order.Current.SetSupplierID(supplierId);
            Assert.True(order.Current.Items.Init(1));
            boOrder.borOrderItemEntry line = order.Current.Items.Current;
            line.SetEntryType(OrderEntryType.Item);
            line.SetEntryCode(itemCode, false);
            line.SetQuantity(qty);
            line.SetUnitCost(unitCost);
            Assert.True(order.Current.Items.Save(true));
            return order;
        }

        [Fact]
        public void J30_SerialNumbers() {
            int supplierId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('SN', 'Serial Supplies')");
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, ItemType, SerialNumberCount, Cost) VALUES ('SN1', 'Phone', 5, 2, 50)");
            Insert($"INSERT INTO Serial (ItemID, SerialNumber, SerialNumber2, StoreID) VALUES ({itemId}, 'P-09', 'X', 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.SerialNumberUnique = true;
            boOrder order = NewOrder(br, supplierId, "SN1", 4, 50m);
            boOrder.borOrderItemEntry line = order.Current.Items.Current;

            boSerialNumber serials = br.Activator.CreateSerialNumber();
            Assert.True(serials.Load(line.Serials, 0));
            Assert.True(serials.Positive);
            Assert.Equal(4d, serials.QtyNeeded);
            Assert.True(serials.ValidateSerialNumbers("P-", "X", "", 8, 0, 0, 3));
            Assert.NotEqual(0, serials.Add("P-", "X", "", 8, 0, 0, 3));
            Assert.Equal(3d, serials.QtyBooked);
            DataRow[] rows = serials.Storage.Tables[0].Select("", "SerialNumber1");
            Assert.Equal(new[] { "P-08", "P-09", "P-10" }, Array.ConvertAll(rows, r => (string)r["SerialNumber1"]));
            Assert.Equal("X", rows[0]["SerialNumber2"]);

            // P-09 (X) is in stock already.
            Assert.Throws<ValidationException>(() => serials.Save());
            serials.Delete((int)rows[1]["ID"]);
            Assert.Equal(2d, serials.QtyBooked);
            Assert.True(serials.Save());
            Assert.Equal(2, line.Serials.Count);
            Assert.Equal(2d, line.QtyToReceive);
        }
    }
}
