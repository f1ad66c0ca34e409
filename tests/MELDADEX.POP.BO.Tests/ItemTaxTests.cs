using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class ItemTaxTests : IDisposable {
        private readonly string cs;
        private readonly CultureInfo culture;

        public ItemTaxTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(ItemTaxTests));
            culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>Adds an item line with a quantity as the order form does, answering a duplicate with Yes; gives the line.</summary>
        private static boOrder.borOrderItemEntry AddLine(boOrder order, int itemId, double qty) {
            var items = order.Current.Items;
            Assert.True(items.Init(items.Count + 1));
            var line = items.Current;
            line.SetEntryType(OrderEntryType.Item);
            Assert.True(line.SetItemID(itemId, qty));
            Assert.True(items.Save(true));
            return line;
        }

        private static boOrder NewOrder(BusinessRule br, string supplierCode) {
            boOrder order = br.Activator.CreateOrder();
            order.ConfirmAction += (s, e) => e.Result = e.Number == "IE-DI" ? DialogResult.Yes : DialogResult.OK;
            Assert.True(order.Init(PurchaseOrderType.StandardOrder));
            order.Current.SetSupplierCode(supplierCode);
            return order;
        }

        [Fact]
        public void ItemSupplier_CostAndDiscountRules() {
            SqlServerFixture.Exec(cs, "INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 3);" +
                "INSERT INTO Department (Code, Name) VALUES ('D1', 'Dept');" +
                "INSERT INTO Supplier (Code, SupplierName) VALUES ('SL', 'Local'); INSERT INTO Supplier (Code, SupplierName, CurrencyID) VALUES ('SF', 'Foreign', 1);" +
                "INSERT INTO POA_Supplier (ID) VALUES (1); INSERT INTO POA_Supplier (ID) VALUES (2);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost, DepartmentID) VALUES ('C1', 'Carried', 2.5, 1);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost) VALUES ('C2', 'Not carried', 2.5);" +
                "INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder) VALUES (1, 1, 2.25, 1);" +
                "INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder) VALUES (1, 2, 2.25, 1);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES (1, 1, 10, 2.0);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES (1, 1, 24, 1.8);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost, EndingDate) VALUES (1, 1, 5, 0.5, '2000-01-01');" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES (1, 2, 10, 1.5);" +
                "INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, MinQuantity, Discount) VALUES (1, 3, 1, 10, 10);" +
                "INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, MinQuantity, Discount) VALUES (1, 1, 1, 0, 5)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            // Local supplier: the supplier cost below the first break, then the break the quantity reaches;
            // an expired break is not in force; the item discount wins from its quantity, the department one below it.
            boOrder order = NewOrder(br, "SL");
            var line = AddLine(order, 1, 5);
            Assert.Equal(2.25m, line.UnitCost);
            Assert.Equal(5d, line.LineDiscRate);
            Assert.Equal(2.00m, AddLine(order, 1, 12).UnitCost);
            line = AddLine(order, 1, 30);
            Assert.Equal(1.80m, line.UnitCost);
            Assert.Equal(10d, line.LineDiscRate);
            // An item the supplier does not carry takes the item cost, with no discount.
            line = AddLine(order, 2, 1);
            Assert.Equal(2.50m, line.UnitCost);
            Assert.Equal(0d, line.LineDiscRate);

            // Foreign supplier (rate 3): its own cost stays in its currency, or is shown in local currency;
            // local costs are converted and rounded to four digits (2.50 / 3 and 1.50 / 3).
            order = NewOrder(br, "SF");
            Assert.Equal(1, order.Current.CurrencyID);
            Assert.Equal(6.75m, AddLine(order, 1, 1).UnitCost);
            order.ViewInLocalCurrency = false;
            Assert.Equal(2.25m, AddLine(order, 1, 1).UnitCost);
            order.ViewInLocalCurrency = true;
            Assert.Equal(0.50m, AddLine(order, 1, 10).UnitCost);
            Assert.Equal(0.8333m, AddLine(order, 2, 1).UnitCost);
        }
    }
}
