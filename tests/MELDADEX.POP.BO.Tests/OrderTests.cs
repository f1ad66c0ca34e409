using System;
using System.Data;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class OrderTests {
        private readonly string cs;

        public OrderTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(OrderTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Scalar(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>A supplier, on first use; its ID.</summary>
        private int Supplier(string code) {
            object id = Scalar($"SELECT ID FROM Supplier WHERE Code = '{code}'");
            if (id != null) return Convert.ToInt32(id);
            int supplierId = Insert($"INSERT INTO Supplier (Code, SupplierName, Address1, City) VALUES ('{code}', '{code} Ltd', '1 Mill Lane', 'Leeds')");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID) VALUES ({supplierId})");
            return supplierId;
        }

        [Fact]
        public void J22_NewOrderSaveAndLoad() {
            int supplierId = Supplier("ACME");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Init(PurchaseOrderType.Normal, false, true));
            order.Current.SetSupplierCode("ACME");
            order.Current.Reference = "Spring stock";
            order.Current.SetRequiredDate(new DateTime(2027, 3, 1));
            Assert.True(order.Save());

            int id = order.Current.ID;
            Assert.True(id > 0);
            Assert.StartsWith("PO", order.Current.Number);
            Assert.Equal(supplierId, Convert.ToInt32(Scalar($"SELECT SupplierID FROM POD_Order WHERE ID = {id}")));
            int rmsId = order.Current.RmsID;
            Assert.Equal(order.Current.Number, Scalar($"SELECT PONumber FROM PurchaseOrder WHERE ID = {rmsId}"));

            boOrder loaded = br.Activator.CreateOrder();
            Assert.True(loaded.Load(id, boOrderEditMode.Order));
            Assert.Equal("ACME", loaded.Current.SupplierCode);
            Assert.Equal("Spring stock", loaded.Current.Reference);
            Assert.Equal(new DateTime(2027, 3, 1), loaded.Current.RequiredDate);
            Assert.Contains("1 Mill Lane", loaded.Current.AddrTo);
        }
    }
}
