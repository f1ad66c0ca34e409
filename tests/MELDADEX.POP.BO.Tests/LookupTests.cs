/*
 * Integration tests of the record lookups reached through br.DbRul.Record. They cover payment
 * terms matched by code or name, and items and suppliers fetched by code or ID together with their
 * POA_ module rows. They also check the filters for inactive and do-not-order items, and a
 * supplier's minimum order value on a new order. Each test seeds rows with SQL, logs on and reads
 * the results back.
 */
using System;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class LookupTests {
        private readonly string cs;

        public LookupTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(LookupTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        [Fact]
        public void J9_PayTermLookup() {
            // The table is emptied first so only the three seeded terms can match.
            SqlServerFixture.Exec(cs, "DELETE FROM POA_PayTerm; " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('N30', 'Net 30 days', 1); " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('N30B', 'Net 30 days [B]', 0); " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('COD', 'Cash on delivery', 0)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            Tuple<int, string, string> byCode = br.DbRul.Record.ExtractPaymentTerm("n30");
            // "n30" finds N30B, not N30: the match ignores case and passes over the inactive N30
            // even though its code is equal.
            Assert.Equal("N30B", byCode.Item2);
            Assert.Equal("Net 30 days [B]", byCode.Item3);
            // "cash" matches no code and is found through the name "Cash on delivery".
            Assert.Equal("COD", br.DbRul.Record.ExtractPaymentTerm("cash").Item2);
            // A term that matches nothing gives null rather than a tuple.
            Assert.Null(br.DbRul.Record.ExtractPaymentTerm("EOM"));
        }

        [Fact]
        public void J9_ItemAndSupplierLookup() {
            int supplierId = Insert("INSERT INTO Supplier (Code, SupplierName, City) VALUES ('ACME', 'Acme Ltd', 'Leeds')");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID, TaxGroupID) VALUES ({supplierId}, 4)");
            int deptId = Insert("INSERT INTO Department (Code, Name) VALUES ('HW', 'Hardware')");
            int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, DepartmentID, SupplierID, Cost) VALUES ('A100', 'Hammer', {deptId}, {supplierId}, 4.5)");
            // PurchUOMID1 and PurchQtyUOM1 come back as index 0 of the PurchUOMID and PurchUOMQty
            // arrays read below.
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Item (ID, UnitOfMeasure, PurchaseUOM, PurchUOMID1, PurchQtyUOM1) VALUES ({itemId}, 2, 1, 3, 12)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            recItemPO item = br.DbRul.Record.GetItem("A100", false);
            Assert.Equal(itemId, item.ID);
            Assert.Equal("Hammer", item.Description);
            // DepartmentName comes from the Department row the item points at through
            // DepartmentID.
            Assert.Equal("Hardware", item.DepartmentName);
            Assert.Equal(4.5m, item.Cost);
            Assert.Equal(2, item.UnitOfMeasure);
            Assert.Equal(3, item.PurchUOMID[0]);
            Assert.Equal(12d, item.PurchUOMQty[0]);
            Assert.Equal("A100", br.DbRul.Record.GetItem(itemId, false, false).ItemLookupCode);
            // An unknown code gives a record with ID 0, not null.
            Assert.Equal(0, br.DbRul.Record.GetItem("Z999", false).ID);

            // The RecordType argument says whether the key is a code or an ID, as the ID call
            // further down shows.
            recSupplierPO supplier = br.DbRul.Record.GetSupplier("ACME", (int)RecordType.Code);
            Assert.Equal(supplierId, supplier.ID);
            Assert.Equal("Acme Ltd", supplier.Name);
            Assert.Equal("Leeds", supplier.Address.City);
            Assert.True(supplier.TaxExempt);
            Assert.Equal("ACME", br.DbRul.Record.GetSupplier(supplierId, (int)RecordType.ID).Code);
            Assert.Equal(0, br.DbRul.Record.GetSupplier("NONE", (int)RecordType.Code).ID);
        }

        [Fact]
        public void GetItem_InactiveAndDoNotOrder() {
            int stopped = Insert("INSERT INTO Item (ItemLookupCode, Description, DoNotOrder) VALUES ('DNO1', 'Discontinued', 1)");
            int inactive = Insert("INSERT INTO Item (ItemLookupCode, Description, Inactive) VALUES ('OLD1', 'Old stock', 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();

            // By code, a do-not-order item is found only when the third argument is true.
            Assert.Equal(0, br.DbRul.Record.GetItem("DNO1", false).ID);
            Assert.Equal(stopped, br.DbRul.Record.GetItem("DNO1", false, true).ID);
            // By ID, the last argument false hides the do-not-order item and the first argument
            // false hides the inactive one; a first argument of true finds it.
            Assert.Equal(0, br.DbRul.Record.GetItem(stopped, false, false).ID);
            Assert.Equal(0, br.DbRul.Record.GetItem(inactive, false, false).ID);
            Assert.Equal(inactive, br.DbRul.Record.GetItem(inactive, true, false).ID);
            // The count by code includes the inactive item only when its flag is true.
            Assert.Equal(0, br.DbRul.Record.GetItemCount("OLD1", false));
            Assert.Equal(1, br.DbRul.Record.GetItemCount("OLD1", true));
            br.CloseConnection();
        }
    
        [Fact]
        public void J9_SupplierMinOrderAmount() {
            int euro = Insert("INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 1.25)");
            int supplierId = Insert($"INSERT INTO Supplier (Code, SupplierName, CurrencyID) VALUES ('EUROSUP', 'Euro Supplies', {euro})");
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Supplier (ID, MinOrderValue) VALUES ({supplierId}, 200)");
            int plainId = Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('PLAIN', 'No purchase settings')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = br.Activator.CreateOrder();
            order.Init(PurchaseOrderType.StandardOrder, false, true);
            // Before a supplier is set, the minimum is 0.
            Assert.Equal(0m, order.Current.SupplierMinValue);

            order.Current.SetSupplierID(supplierId);
            // Setting the supplier also takes over its currency.
            Assert.Equal(euro, order.Current.CurrencyID);
            // With the order in the supplier's currency, the minimum is the stored 200.
            Assert.Equal(200m, order.Current.SupplierMinValue);
            order.Current.CurrencyID = 0;
            // With CurrencyID 0, the minimum is converted by the supplier currency's rate: 200 ×
            // 1.25 = 250.
            Assert.Equal(250m, order.Current.SupplierMinValue);
            order.Current.SetSupplierID(plainId);
            // A supplier with no POA_Supplier row has no minimum, and switching to it brings the
            // value back to 0.
            Assert.Equal(0m, order.Current.SupplierMinValue);
        }
    }
}
