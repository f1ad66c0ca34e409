using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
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

        private int ItemId(string code) {
            return (int)SqlServerFixture.Exec(cs, "SELECT ID FROM Item WHERE ItemLookupCode = '" + code + "'");
        }

        /// <summary>A supplier with its module row; its ID.</summary>
        private int Supplier(string code, int currencyId = 0) {
            int id = Convert.ToInt32(SqlServerFixture.Exec(cs, "INSERT INTO Supplier (Code, SupplierName, CurrencyID) VALUES ('" + code + "', '" + code + "', " + currencyId + "); SELECT SCOPE_IDENTITY()"));
            SqlServerFixture.Exec(cs, "INSERT INTO POA_Supplier (ID) VALUES (" + id + ")");
            return id;
        }

        private static boOrder NewOrder(BusinessRule br, string supplierCode) {
            boOrder order = br.Activator.CreateOrder();
            order.ConfirmAction += (s, e) => e.Result = e.Number == "IE-DI" ? DialogResult.Yes : DialogResult.OK;
            Assert.True(order.Init(PurchaseOrderType.StandardOrder));
            if (supplierCode != null) order.Current.SetSupplierCode(supplierCode);
            return order;
        }

        [Fact]
        public void ItemSupplier_CostAndDiscountRules() {
            SqlServerFixture.Exec(cs, "INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 3);" +
                "INSERT INTO Department (Code, Name) VALUES ('D1', 'Dept');" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost, DepartmentID) VALUES ('C1', 'Carried', 2.5, 1);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost) VALUES ('C2', 'Not carried', 2.5)");
            int c1 = ItemId("C1"), c2 = ItemId("C2"), sl = Supplier("SL"), sf = Supplier("SF", 1);
            SqlServerFixture.Exec(cs, string.Format("INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder) VALUES ({0}, {1}, 2.25, 1);" +
                "INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder) VALUES ({0}, {2}, 2.25, 1);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES ({0}, {1}, 10, 2.0);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES ({0}, {1}, 24, 1.8);" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost, EndingDate) VALUES ({0}, {1}, 5, 0.5, '2000-01-01');" +
                "INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES ({0}, {2}, 10, 1.5);" +
                "INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, MinQuantity, Discount) VALUES ({1}, 3, {0}, 10, 10);" +
                "INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, MinQuantity, Discount) VALUES ({1}, 1, 1, 0, 5)", c1, sl, sf));
            SqlServerFixture.Exec(cs, "INSERT INTO POA_UOM (Code, Name) VALUES ('BOX', 'Box of 12');" +
                $"INSERT INTO POA_Item (ID, PurchUOMID1, PurchQtyUOM1) VALUES ({c1}, (SELECT ID FROM POA_UOM WHERE Code = 'BOX'), 12)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            // Local supplier: the supplier cost below the first break, then the break the quantity reaches;
            // an expired break is not in force; the item discount wins from its quantity, the department one below it.
            boOrder order = NewOrder(br, "SL");
            var line = AddLine(order, c1, 5);
            Assert.Equal(2.25m, line.UnitCost);
            Assert.Equal(5d, line.LineDiscRate);
            Assert.Equal(2.00m, AddLine(order, c1, 12).UnitCost);
            line = AddLine(order, c1, 30);
            Assert.Equal(1.80m, line.UnitCost);
            Assert.Equal(10d, line.LineDiscRate);
            // An item the supplier does not carry takes the item cost, with no discount.
            line = AddLine(order, c2, 1);
            Assert.Equal(2.50m, line.UnitCost);
            Assert.Equal(0d, line.LineDiscRate);

            // A box of 12 reaches the base-unit break of 10 and costs 12 of its units.
            var items = order.Current.Items;
            Assert.True(items.Init(items.Count + 1));
            items.Current.SetEntryType(OrderEntryType.Item);
            items.Current.SetEntryCode("C1", false);
            items.Current.SetUOMCode("BOX");
            items.Current.SetQuantity(1);
            Assert.Equal(24.00m, items.Current.UnitCost);

            // Foreign supplier (rate 3): its own cost stays in its currency; local costs are converted and
            // rounded to four digits (2.50 / 3 and 1.50 / 3). Shown in local currency, every cost is local.
            order = NewOrder(br, "SF");
            Assert.Equal(1, order.Current.CurrencyID);
            order.ViewInLocalCurrency = false;
            Assert.Equal(2.25m, AddLine(order, c1, 1).UnitCost);
            Assert.Equal(0.50m, AddLine(order, c1, 10).UnitCost);
            Assert.Equal(0.8333m, AddLine(order, c2, 1).UnitCost);
            order = NewOrder(br, "SF");
            order.ViewInLocalCurrency = true;
            Assert.Equal(6.75m, AddLine(order, c1, 1).UnitCost);
            Assert.Equal(1.50m, AddLine(order, c1, 10).UnitCost);
            Assert.Equal(2.50m, AddLine(order, c2, 1).UnitCost);
        }

        [Fact]
        public void J19_Taxes() {
            // Sales tax 10 %, then 5 % on price plus that tax, over a minimum of 5 and capped at 20.
            SqlServerFixture.Exec(cs, "INSERT INTO Tax (Code, Description, Percentage) VALUES ('ST', 'Sales', 10);" +
                "INSERT INTO Tax (Code, Description, Percentage, IncludePreviousTax, ItemMinimum, ApplyOverMinimum, ItemMaximum) VALUES ('CT', 'Compound', 5, 1, 5, 1, 20);" +
                "INSERT INTO ItemTax (Code, Description, TaxID01, TaxID02) VALUES ('G1', 'Group', 1, 2);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost, TaxID) VALUES ('T1', 'Ten', 10, 1);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost, TaxID) VALUES ('T2', 'Thirty', 30, 1);" +
                "INSERT INTO Item (ItemLookupCode, Description, Cost, TaxID) VALUES ('T3', 'Four', 4, 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            hoItemTax cache = br.Shared.ItemTax;
            Assert.True(cache.Valid(1));
            Assert.False(cache.Valid(2));
            Assert.Equal(1, cache["G1"].ID);
            Assert.Equal(new[] { "ST", "CT" }, Array.ConvertAll(cache[1].Taxes, t => t.Code));
            Assert.Equal(10m, cache.TaxRate(1));

            // Per unit: 10 -> 1.00 + 5 % of (11 - 5) = 0.30; 30 -> 3.00 + 5 % of 20 (33 - 5 capped) = 1.00; 4 -> 0.40, below the minimum.
            boOrder order = NewOrder(br, null);
            var ten = AddLine(order, ItemId("T1"), 3);
            AddLine(order, ItemId("T2"), 1);
            AddLine(order, ItemId("T3"), 1);
            hoTaxCalculator calc = order.Current.TaxCalc;
            Assert.Equal(64m, order.Current.TotalAmount);
            Assert.Equal(8.30m, order.Current.TotalTax);
            Assert.Equal(6.40m, calc[1].Amount);
            Assert.Equal(1.90m, calc[2].Amount);
            Assert.Equal(38m, calc[2].BaseAmt);
            // An item tax ID that names no item tax is refused.
            Assert.Throws<ValidationException>(() => ten.SetItemTaxID(999));
            // A line taken out takes its taxes out with it.
            var extra = AddLine(order, ItemId("T3"), 1);
            Assert.Equal(8.70m, order.Current.TotalTax);
            Assert.True(order.Current.Items.Load(extra.ID));
            Assert.True(order.Current.Items.Delete(true));
            Assert.Equal(64m, order.Current.TotalAmount);
            Assert.Equal(8.30m, order.Current.TotalTax);

            // 10 % off the order is spread over the lines and the taxes follow: 3 x (0.90 + 5 % of 4.90) + 2.70 + 1.00 + 0.36.
            order.Current.SetInvDiscMode(InvoiceDiscountMode.Percentage);
            order.Current.SetInvDiscValue(10);
            Assert.Equal(6.40m, order.Current.InvDiscAmount);
            Assert.Equal(57.60m, order.Current.TotalAmount);
            Assert.Equal(27m, calc.GetEntry(ten.ID).LineAmount);
            Assert.Equal(1.74m, calc[2].Amount);
            Assert.Equal(7.50m, order.Current.TotalTax);

            // Manual override of the compound tax, then back to the computed amount.
            hoTaxEditor editor = cache.CreateTaxEditor();
            editor.Load(calc);
            horTaxEditEntry compound = null;
            foreach (horTaxEditEntry e in editor.Entries) if (e.ID == 2) compound = e;
            Assert.Equal(1.74m, compound.Amount);
            compound.Amount = 2m;
            Assert.True(compound.Manual);
            editor.Save(calc);
            order.Current.CalcTotalV2();
            Assert.True(calc[2].Manual);
            Assert.Equal(7.76m, order.Current.TotalTax);
            compound.Manual = false;
            editor.Save(calc);
            order.Current.CalcTotalV2();
            Assert.Equal(7.50m, order.Current.TotalTax);
            // 10 % off the line as well: 3 x (0.81 + 5 % of 3.91) + 2.70 + 1.00 + 0.36, as a full recalculation gives it.
            ten.SetLineDiscRate(10);
            Assert.Equal(7.08m, order.Current.TotalTax);
        }

        [Fact]
        public void J18_ItemPurchaseData() {
            SqlServerFixture.Exec(cs, "INSERT INTO Item (ItemLookupCode, Description, Cost, Quantity, QuantityCommitted) VALUES ('P1', 'Purchased', 2.5, 7, 2)");
            int itemId = ItemId("P1");
            int supplierId = Supplier("SI");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            // An open order of 6, saved, then the item's new cost pushed into its line.
            boOrder order = NewOrder(br, "SI");
            AddLine(order, itemId, 6);
            Assert.True(order.Save());

            boItem item = br.Activator.CreateItem();
            Assert.False(item.Load(itemId + 100, boItemEditMode.Both));

            // First save inserts the module row; a negative tax group is stored as 0.
            Assert.True(item.Load(itemId, boItemEditMode.Both));
            Assert.Equal(itemId, item.Current.ID);
            DataRow pitem = item.Storage.Tables["PItem"].Rows[0];
            pitem["TaxGroupID"] = -1;
            pitem["PurchUOMID1"] = 3;
            pitem["PurchQtyUOM1"] = 12d;
            item.Storage.Tables["Item"].Rows[0]["Cost"] = 2.75m;
            item.Save(boItemEditMode.Both);
            Assert.Equal(0, SqlServerFixture.Exec(cs, "SELECT TaxGroupID FROM POA_Item WHERE ID = " + itemId));
            Assert.Equal(12d, SqlServerFixture.Exec(cs, "SELECT PurchQtyUOM1 FROM POA_Item WHERE ID = " + itemId));
            Assert.Equal(2.75m, SqlServerFixture.Exec(cs, "SELECT Cost FROM Item WHERE ID = " + itemId));

            // Cost mode: no module row; the new cost goes to the item and to the open order line.
            Assert.True(item.Load(itemId, boItemEditMode.Cost));
            Assert.Equal(0, item.Storage.Tables["PItem"].Rows.Count);
            item.Storage.Tables["Item"].Rows[0]["Cost"] = 3m;
            item.SuppArray.Add(new clsSuppUp { PoItemCost = 3, PoPOPID = order.Current.ID, PoSupplierId = supplierId });
            item.Save(boItemEditMode.Cost);
            Assert.Equal(3m, SqlServerFixture.Exec(cs, "SELECT Cost FROM Item WHERE ID = " + itemId));
            Assert.Equal(3m, SqlServerFixture.Exec(cs, "SELECT UnitCost FROM POD_OrderEntry WHERE OrderID = " + order.Current.ID));
            Assert.Equal(3m, SqlServerFixture.Exec(cs, "SELECT Price FROM PurchaseOrderEntry WHERE ItemID = " + itemId));
            item.SuppArray.Clear();

            // Base mode writes the base unit only; item mode the module row only.
            Assert.True(item.Load(itemId, boItemEditMode.Base));
            pitem = item.Storage.Tables["PItem"].Rows[0];
            pitem["UnitOfMeasure"] = 5;
            pitem["TaxGroupID"] = 4;
            item.Save(boItemEditMode.Base);
            Assert.True(item.Load(itemId, boItemEditMode.Item));
            pitem = item.Storage.Tables["PItem"].Rows[0];
            Assert.Equal(5, pitem["UnitOfMeasure"]);
            Assert.Equal(0, pitem["TaxGroupID"]);
            pitem["TaxGroupID"] = 4;
            item.Storage.Tables["Item"].Rows[0]["Cost"] = 9m;
            item.Save(boItemEditMode.Item);
            Assert.Equal(4, SqlServerFixture.Exec(cs, "SELECT TaxGroupID FROM POA_Item WHERE ID = " + itemId));
            Assert.Equal(3m, SqlServerFixture.Exec(cs, "SELECT Cost FROM Item WHERE ID = " + itemId));

            recItemStat stat = item.CalcStat(itemId);
            Assert.Equal(7d, stat.QtyStock);
            Assert.Equal(2d, stat.QtyCommitted);
            Assert.Equal(6d, stat.QtyPurchOpen);
        }
    }
}
