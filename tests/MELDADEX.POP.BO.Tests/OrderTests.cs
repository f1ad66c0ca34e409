/*
 * Drives purchase orders through boOrder against the shared SQL Server fixture: creating, pricing,
 * saving, reopening, releasing, shipping, closing, copying, printing and deleting. The helpers
 * create master data on first use and return its ID, checking for an existing row first because
 * all tests of the class use one connection string. Item creates supplier ACME, the VAT group, and
 * ACME's cost and discount. NewOrder and AddItem then build an order the way the order form does.
 * Tests check both the computed totals and the rows written to the POD_ tables and to the RMS
 * PurchaseOrder tables linked by RmsID. Tests that change shared settings put them back at the end
 * or in a finally block.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    /// <summary>
    /// Same collection as MasterDataTests, so both classes share the fixture and never run in
    /// parallel.
    /// </summary>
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
            // An existing supplier is reused, so repeated calls across tests return the same ID; a
            // null result means no row yet.
            object id = Scalar($"SELECT ID FROM Supplier WHERE Code = '{code}'");
            if (id != null) return Convert.ToInt32(id);
            // Uses a log-on of its own for the supplier object, apart from any caller's
            // BusinessRule.
            boSupplier sup = SqlServerFixture.LogOn(cs).Activator.CreateSupplier();
            Assert.True(sup.InitRec(code, boSupplierEditMode.Supplier));
            sup.Current.SupplierName = code + " Ltd";
            sup.Current.Address1 = "1 Mill Lane";
            sup.Current.City = "Leeds";
            Assert.True(sup.Save());
            return sup.Current.ID;
        }

        /// <summary>An item (cost 5) that supplier ACME carries at 4, with a 5% item discount and a 10% tax; its ID.</summary>
        private int Item(string code) {
            object id = Scalar($"SELECT ID FROM Item WHERE ItemLookupCode = '{code}'");
            if (id != null) return Convert.ToInt32(id);
            int supplierId = Supplier("ACME");
            // The VAT group is shared by every item made here and by Charge; its 10% Tax row is
            // created only the first time.
            object taxId = Scalar("SELECT ID FROM ItemTax WHERE Code = 'VAT'");
            if (taxId == null) {
                int tax = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('V10', 'Vat 10', 10)");
                taxId = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('VAT', 'Vat', {tax})");
            }
            // Cost 5 is the item's own cost. ACME orders are priced from the SupplierList cost of
            // 4, so 10 units less the 5% POA_SupplierDiscount come to 38.
            int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, Cost, Price, TaxID, Quantity) VALUES ('{code}', 'Item {code}', 5, 9.5, {taxId}, 20)");
            // The ReorderNumber 'R-code' becomes the order line's OrderNumber.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder, ReorderNumber) VALUES ({itemId}, {supplierId}, 4, 1, 'R-{code}');" +
                $"INSERT INTO POA_SupplierDiscount (SupplierID, EntryType, EntryID, MinQuantity, Discount) VALUES ({supplierId}, 3, {itemId}, 0, 5)");
            return itemId;
        }

        /// <summary>Supplier EUROS, buying in EUR (rate 2), on first use; the currency's ID.</summary>
        private int EuroSupplier(BusinessRule br) {
            object euro = Scalar("SELECT ID FROM Currency WHERE Code = 'EUR'");
            // Once made, the EUR row keeps whatever rate a test last set; callers set it back to 2
            // and refresh the session's currency cache.
            if (euro == null)
                euro = Insert("INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 2)");
            if (Scalar("SELECT ID FROM Supplier WHERE Code = 'EUROS'") == null) {
                boSupplier sup = br.Activator.CreateSupplier();
                Assert.True(sup.InitRec("EUROS", boSupplierEditMode.Supplier));
                sup.Current.SupplierName = "Euro Supplies";
                // The supplier's currency is what an order takes over when its supplier code is
                // set.
                sup.Current.CurrencyID = Convert.ToInt32(euro);
                Assert.True(sup.Save());
            }
            return Convert.ToInt32(euro);
        }

        /// <summary>A charge taxed as item A100, on first use.</summary>
        private void Charge(string code) {
            // Each caller runs Item first, so the VAT group exists and the charge is taxed at 10%.
            object vat = Scalar("SELECT ID FROM ItemTax WHERE Code = 'VAT'");
            if (Scalar($"SELECT ID FROM POA_Charge WHERE Code = '{code}'") == null)
                SqlServerFixture.Exec(cs, $"INSERT INTO POA_Charge (Code, Description, TaxGroupID) VALUES ('{code}', 'Freight', {vat})");
        }

        /// <summary>A new order of supplier ACME; dialogs not answered keep their default result.</summary>
        private static boOrder NewOrder(BusinessRule br, PurchaseOrderType type = PurchaseOrderType.Normal) {
            // SetSupplierCode needs ACME to exist, so every caller has already run Item or
            // Supplier.
            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Init(type, false, true));
            order.Current.SetSupplierCode("ACME");
            return order;
        }

        /// <summary>Adds an item line as the order form does: line number, type, code, quantity, save.</summary>
        private static boOrder.borOrderItemEntry AddItem(boOrder order, string code, double qty) {
            var items = order.Current.Items;
            // The new line number is one past the highest in use, as the form assigns it; Init
            // makes the new line the collection's Current.
            Assert.True(items.Init(items.MaxLineNumber + 1));
            var line = items.Current;
            line.SetEntryType(OrderEntryType.Item);
            // The code brings in the supplier's unit cost, discount and reorder number, as J22
            // checks.
            line.SetEntryCode(code, false);
            line.SetQuantity(qty);
            // Save(true) commits the line into the order's Items; the order itself is not yet
            // saved to the database.
            Assert.True(items.Save(true));
            return line;
        }

        [Fact]
        public void J22_NewOrderSaveAndLoad() {
            int itemId = Item("A100");
            // B200 also comes in cases of 12; tax V20 is 20%.
            int caseItem = Item("B200");
            // Units of measure for B200: EA as its stock unit, and CASE as purchase unit 1 holding
            // 12.
            int each = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('EA', 'Each')");
            int box = Insert("INSERT INTO POA_UOM (Code, Name) VALUES ('CASE', 'Case of 12')");
            int tax20 = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('V20', 'Vat 20', 20)");
            // The POA_Item row shares its ID with the Item row and holds the purchase-side
            // settings.
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_Item (ID, UnitOfMeasure, PurchUOMID1, PurchQtyUOM1) VALUES ({caseItem}, {each}, {box}, 12);" +
                $"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('V20', 'Vat 20', {tax20})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            order.Current.Reference = "Spring stock";
            order.Current.SetRequiredDate(new DateTime(2027, 3, 1));
            var line = AddItem(order, "A100", 10);
            // The line picks up ACME's cost 4, the 5% supplier discount and the reorder number
            // R-A100.
            Assert.Equal(4m, line.UnitCost);
            Assert.Equal(5d, line.LineDiscRate);
            Assert.Equal("R-A100", line.OrderNumber);
            // 10 x 4 less 5% = 38, tax 10% = 3.80
            Assert.Equal(38m, order.Current.TotalAmount);
            Assert.Equal(3.8m, order.Current.TotalTax);
            Assert.True(order.Save());

            int id = order.Current.ID;
            // Save assigns a number from the order type's mask; a Normal order's number starts
            // with "PO".
            Assert.StartsWith("PO", order.Current.Number);
            // RmsID links the order to its PurchaseOrder row, which receives the same number.
            Assert.Equal(order.Current.Number, Scalar($"SELECT PONumber FROM PurchaseOrder WHERE ID = {order.Current.RmsID}"));
            // A new purchase order is its own origin.
            Assert.Equal(order.Current.RmsID, Convert.ToInt32(Scalar($"SELECT OriginPOID FROM PurchaseOrder WHERE ID = {order.Current.RmsID}")));
            Assert.Equal(38m, Convert.ToDecimal(Scalar($"SELECT TotalAmount FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(3.8m, Convert.ToDecimal(Scalar($"SELECT TotalTax FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(itemId, Convert.ToInt32(Scalar($"SELECT EntryID FROM POD_OrderEntry WHERE OrderID = {id}")));
            int rmsEntry = Convert.ToInt32(Scalar($"SELECT RmsID FROM POD_OrderEntry WHERE OrderID = {id}"));
            // Each POD_OrderEntry row has its own RmsID, linking to a PurchaseOrderEntry row of
            // the same purchase order that holds the quantity and the unit cost as Price.
            Assert.Equal(10d, Convert.ToDouble(Scalar($"SELECT QuantityOrdered FROM PurchaseOrderEntry WHERE ID = {rmsEntry} AND PurchaseOrderID = {order.Current.RmsID}")));
            Assert.Equal(4m, Convert.ToDecimal(Scalar($"SELECT Price FROM PurchaseOrderEntry WHERE ID = {rmsEntry}")));

            boOrder loaded = br.Activator.CreateOrder();
            // Loading by ID in Order mode reads back the header, the supplier address, the lines
            // and the saved totals.
            Assert.True(loaded.Load(id, boOrderEditMode.Order));
            Assert.Equal("ACME", loaded.Current.SupplierCode);
            Assert.Equal("Spring stock", loaded.Current.Reference);
            Assert.Equal(new DateTime(2027, 3, 1), loaded.Current.RequiredDate);
            Assert.Contains("1 Mill Lane", loaded.Current.AddrTo);
            Assert.Equal(1, loaded.Current.Items.Count);
            Assert.Equal(38m, loaded.Current.TotalAmount);
            Assert.Equal(3.8m, loaded.Current.TotalTax);
            // Items.Load takes a POD_OrderEntry ID and makes that line Current.
            Assert.True(loaded.Current.Items.Load(Convert.ToInt32(Scalar($"SELECT ID FROM POD_OrderEntry WHERE OrderID = {id}"))));
            Assert.Equal("A100", loaded.Current.Items.Current.EntryCode);
            Assert.Equal("VAT", loaded.Current.Items.Current.ItemTaxCode);

            // Opened by number; a clone is edited apart from its original.
            boOrder byNumber = br.Activator.CreateOrder();
            // The lower-cased number still finds the order, so the lookup by number ignores case.
            Assert.True(byNumber.Load(order.Current.Number.ToLower(), boOrderEditMode.Order));
            Assert.Equal(id, byNumber.Current.ID);
            // OriginPOID holds the RMS ID of the order it came from, which for a new order is its
            // own.
            Assert.Equal(order.Current.RmsID, byNumber.Current.OriginPOID);
            // Clone gives a separate object, so changing its lines leaves the loaded order's line
            // at 10.
            boOrder clone = loaded.Clone();
            foreach (boOrder.borOrderItemEntry cloned in clone.Current.Items)
                cloned.SetQuantity(20);
            Assert.Equal(10d, loaded.Current.Items.Current.Quantity);
            Assert.Equal(38m, clone.Current.OrderTotalAmount);

            // A line of 2 cases: the supplier's unit cost times 12, 10% off instead of 5%, taxed at 20%.
            var items = byNumber.Current.Items;
            Assert.True(items.Init(items.MaxLineNumber + 1));
            items.Current.SetEntryType(OrderEntryType.Item);
            items.Current.SetEntryCode("B200", false);
            items.Current.SetUOMCode("CASE");
            items.Current.SetQuantity(2);
            // With CASE set, the unit cost becomes ACME's 4 a unit times 12 a case, which is 48.
            Assert.Equal(48m, items.Current.UnitCost);
            // 2 x 48 = 96, so 10% off leaves 86.40, and 20% tax on that is 17.28.
            items.Current.SetLineDiscRate(10);
            items.Current.SetItemTaxCode("V20");
            Assert.True(items.Save(true));
            // 38 + 86.40; tax 3.80 + 17.28
            Assert.Equal(124.4m, byNumber.Current.TotalAmount);
            Assert.Equal(21.08m, byNumber.Current.TotalTax);
            Assert.True(byNumber.Save());
            // The line stores the 12 units per case in QtyPerUOM.
            Assert.Equal(12d, Convert.ToDouble(Scalar($"SELECT QtyPerUOM FROM POD_OrderEntry WHERE OrderID = {id} AND EntryID = {caseItem}")));

            // A return takes the transfer-in mask and goes to RMS as a transfer in (POType 1).
            boOrder ret = NewOrder(br, PurchaseOrderType.Return);
            Assert.True(ret.Save());
            Assert.StartsWith("TI", ret.Current.Number);
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT POType FROM PurchaseOrder WHERE ID = {ret.Current.RmsID}")));

            // ACME sells C300 at 3.60 from 12 up: a line of 10 raised to 12 is costed again.
            SqlServerFixture.Exec(cs, $"INSERT INTO POA_ItemPrice (ItemID, SupplierID, MinQuantity, UnitCost) VALUES ({Item("C300")}, {Supplier("ACME")}, 12, 3.6)");
            var tiered = AddItem(NewOrder(br), "C300", 10);
            // 10 is below the 12 break, so the base cost 4 applies; SetQuantity(12) then reprices
            // the line to 3.60.
            Assert.Equal(4m, tiered.UnitCost);
            tiered.SetQuantity(12);
            Assert.Equal(3.6m, tiered.UnitCost);

            // An order without a supplier takes a line added without asking: no supplier, so none that does not carry it.
            boOrder open = br.Activator.CreateOrder();
            Assert.True(open.Init(PurchaseOrderType.Normal, false, true));
            open.Current.Items.BatchAdd(0, br.DbRul.Record.GetItem("A100", false), 3, 1, 2);
            Assert.Equal(1, open.Current.Items.Count);

            // A receipt order without a supplier, of an item without one: no supplier found, so it is taxed (10 x 5.00 at 10%).
            boOrder receipt = br.Activator.CreateOrder();
            Assert.True(receipt.Init(PurchaseOrderType.Rcpt_SE, false, true));
            AddItem(receipt, "A100", 10);
            Assert.Equal(5m, receipt.Current.TotalTax);
        }

        [Fact]
        public void SupplierChangeRecalculatesTheOrder() {
            int itemId = Item("A100");
            // Item runs first, so VAT exists and FRS starts out taxed at 10%.
            Charge("FRS");
            int beta = Supplier("BETA");
            // BETA carries A100 at 3.5 with reorder number B-7 and has no discount row.
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder, ReorderNumber) VALUES ({itemId}, {beta}, 3.5, 1, 'B-7')");
            int tax5 = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('V5', 'Vat 5', 5)");
            int v5 = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('V5', 'Vat 5', {tax5})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            AddItem(order, "A100", 10);
            // Charge lines have their own collection; this one takes line number 2.
            Assert.True(order.Current.Charges.Init(2));
            order.Current.Charges.Current.SetEntryCode("FRS");
            order.Current.Charges.Current.SetUnitCost(12m);
            Assert.True(order.Current.Charges.Save(true));
            Assert.True(order.Save());
            // The freight charge is now taxed at 5%.
            SqlServerFixture.Exec(cs, $"UPDATE POA_Charge SET TaxGroupID = {v5} WHERE Code = 'FRS'");

            // The order is reopened, so the steps below work on the saved lines and charges.
            order = Open(br, order.Current.ID);
            // An unknown supplier is refused and the order keeps its own.
            Assert.Throws<ValidationException>(() => order.Current.SetSupplierID(9999));
            Assert.Equal("ACME", order.Current.SupplierCode);
            // Another supplier, answering Yes to recalculate: its cost and reorder number, no discount, and the
            // charge's current tax.
            order.Current.SetSupplierCode("BETA");
            foreach (boOrder.borOrderItemEntry line in order.Current.Items) {
                Assert.Equal(3.5m, line.UnitCost);
                Assert.Equal(0d, line.LineDiscRate);
                Assert.Equal("B-7", line.OrderNumber);
            }
            foreach (boOrder.borOrderChargeEntry charge in order.Current.Charges)
                Assert.Equal("V5", charge.ItemTaxCode);
            // 10 x 3.50 + 12 freight; tax 3.50 + 0.60
            Assert.Equal(47m, order.Current.TotalAmount);
            Assert.Equal(4.1m, order.Current.TotalTax);

            // An empty code clears the supplier of an order without lines.
            boOrder empty = NewOrder(br);
            empty.Current.SetSupplierCode("");
            Assert.Equal(0, empty.Current.SupplierID);
            Assert.Equal("", empty.Current.SupplierCode);
        }

        [Fact]
        public void ForeignCurrencyOrder() {
            Item("A100");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int euro = EuroSupplier(br);
            // ForeignCurrencyOrder itself leaves EUR at 2.5, so the rate is set back to 2 and the
            // session's cached currencies reloaded before SetSupplierCode reads it.
            SqlServerFixture.Exec(cs, "UPDATE Currency SET ExchangeRate = 2 WHERE Code = 'EUR'");
            br.Shared.Currency.Refresh(false);
            boOrder order = br.Activator.CreateOrder();
            Assert.True(order.Init(PurchaseOrderType.Normal, false, true));
            order.Current.SetSupplierCode("EUROS");
            // The supplier's currency and its current rate are copied onto the order.
            Assert.Equal(euro, order.Current.CurrencyID);
            Assert.Equal("EUR", order.Current.CurrencyCode);
            Assert.Equal(2d, order.Current.ExchangeRate);
            // The rate moves: the order takes the new one on request.
            SqlServerFixture.Exec(cs, "UPDATE Currency SET ExchangeRate = 2.5 WHERE Code = 'EUR'");
            // UpdateExchRate picks up 2.5 here without another Refresh of br.Shared.Currency.
            order.Current.UpdateExchRate();
            Assert.Equal(2.5d, order.Current.ExchangeRate);
            // Shown in euros, the item's local cost of 5 is 2 EUR; saved in local currency it is 5 again.
            order.ViewInLocalCurrency = false;
            try {
                var line = AddItem(order, "A100", 1);
                // 5 / 2.5 = 2 EUR; EUROS has no SupplierList row for A100, so the item's own cost
                // of 5 is the base.
                Assert.Equal(2m, line.UnitCost);
                // Save(true) leaves the line shown in euros (still 2 afterwards) but writes the
                // local 5 to POD_OrderEntry.
                Assert.True(order.Save(true));
                Assert.Equal(2m, line.UnitCost);
                int id = order.Current.ID;
                Assert.Equal(5m, Convert.ToDecimal(Scalar($"SELECT UnitCost FROM POD_OrderEntry WHERE OrderID = {id}")));
                Assert.Equal(2.5d, Convert.ToDouble(Scalar($"SELECT ExchangeRate FROM POD_Order WHERE ID = {id}")));
                // The RMS PurchaseOrder row also gets the currency ID.
                Assert.Equal(euro, Convert.ToInt32(Scalar($"SELECT CurrencyID FROM PurchaseOrder WHERE ID = {order.Current.RmsID}")));
                // The order remembers to be shown in local currency.
                using (var cn = new System.Data.SqlClient.SqlConnection(cs)) {
                    cn.Open();
                    // Stores the view flag for order id over the given open connection; a later
                    // Load of that order reads it back.
                    order.MemorizeViewLocalCurrency(cn, id, true);
                }
                Assert.True(Open(br, id).ViewInLocalCurrency);
            }
            finally {
                // Restores the view mode even when an assertion above fails.
                order.ViewInLocalCurrency = true;
            }
        }

        [Fact]
        public void HeaderEditsDiscountAndCopy() {
            Item("A100");
            Item("B200");
            // A customer with an address, used below as the ship-to location.
            int customerId = Insert("INSERT INTO Customer (AccountNumber, Company, Address, City) VALUES ('C-7', 'Corner Shop', '7 High St', 'York')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            AddItem(order, "A100", 10);

            // A customer location: ship to the customer's address; saving needs the customer.
            order.Current.SetLocationType(OrderLocationType.Customer);
            // An order with a customer location but no customer chosen cannot be saved.
            Assert.Throws<ValidationException>(() => order.Save());
            order.Current.SetLocationCode("C-7");
            // The customer's account number resolves to its ID, and ShipTo takes the customer's
            // address.
            Assert.Equal(customerId, order.Current.LocationID);
            Assert.Contains("7 High St", order.Current.ShipTo);
            int dock = Insert($"INSERT INTO ShipTo (CustomerID, Name, Address, City) VALUES ({customerId}, 'Back dock', '9 Mill Yard', 'York')");
            // Picks one of the customer's ShipTo rows; ShipTo then starts with that row's name.
            Assert.True(order.Current.SetShippingAddressID(dock));
            Assert.StartsWith("Back dock", order.Current.ShipTo);
            Assert.Contains("9 Mill Yard", order.Current.ShipTo);
            order.Current.SetOrderDate(new DateTime(2027, 1, 10));
            // The number is set by hand, and after the save it reads PO-LOC-1, upper-cased.
            order.Current.SetNumber("po-loc-1");

            // Invoice discount: 10% of 38, then an amount of 5.
            order.Current.SetInvDiscMode(InvoiceDiscountMode.Rate);
            // In rate mode, 10% of 38 is 3.80 off, leaving 34.20 with 10% tax of 3.42.
            order.Current.SetInvDiscValue(10);
            Assert.Equal(3.8m, order.Current.InvDiscAmount);
            Assert.Equal(34.2m, order.Current.TotalAmount);
            Assert.Equal(3.42m, order.Current.TotalTax);
            // A screen that follows ExtAmount shows the landed cost: a line of 5 deleted leaves 10% of 40 spread over 10 units.
            var first = order.Current.Items.Current;
            decimal landed = 0;
            // The handler records the landed cost each time a line's ExtAmount column changes; it
            // fires during the delete below.
            order.ColumnChanged += (s, e) => { if (e.Column == "ExtAmount") landed = order.Current.GetLandedCost(first, 10); };
            AddItem(order, "B200", 5);
            Assert.Equal(3.58m, order.Current.GetLandedCost(first, 10));
            // Delete(true) removes the current line, B200, after which the discount falls on A100
            // alone.
            order.Current.Items.Delete(true);
            Assert.Equal(3.78m, landed);
            order.Current.SetInvDiscMode(InvoiceDiscountMode.Amount);
            // In amount mode, 5 off the 38 gives 33.
            order.Current.SetInvDiscValue(5);
            Assert.Equal(33m, order.Current.TotalAmount);
            Assert.True(order.Save());
            Assert.Equal("PO-LOC-1", order.Current.Number);

            // Copy: a new order with the same header and lines, saved under a new number.
            boOrder copy = br.Activator.CreateOrder();
            // InitCopy fills a new, unsaved order with the saved order's header and lines, totals
            // included.
            Assert.True(copy.InitCopy(order.Current.ID, boOrderEditMode.Order));
            Assert.Equal(33m, copy.Current.TotalAmount);
            // Clearing the number makes Save give the copy a fresh PO number.
            copy.Current.SetNumber("");
            Assert.True(copy.Save());
            Assert.NotEqual(order.Current.ID, copy.Current.ID);
            Assert.StartsWith("PO", copy.Current.Number);
            Assert.Equal(1L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_OrderEntry WHERE OrderID = {copy.Current.ID}")));
            Assert.Equal(1L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_OrderEntry WHERE OrderID = {order.Current.ID}")));
            // The copy gets its own PurchaseOrder row, while the original's row keeps its number.
            Assert.NotEqual(order.Current.RmsID, copy.Current.RmsID);
            Assert.Equal("PO-LOC-1", Scalar($"SELECT PONumber FROM PurchaseOrder WHERE ID = {order.Current.RmsID}"));
            Assert.Equal(customerId, Convert.ToInt32(Scalar($"SELECT LocationID FROM POD_Order WHERE ID = {copy.Current.ID}")));
            Assert.Equal(33m, Convert.ToDecimal(Scalar($"SELECT TotalAmount FROM POD_Order WHERE ID = {copy.Current.ID}")));
        }

        [Fact]
        public void PurchaserPayTermShipViaAndChargeLines() {
            Item("A100");
            Charge("FRT");
            // Purchaser, pay term and ship-via are inserted directly, to be chosen on the order by
            // code.
            SqlServerFixture.Exec(cs, "INSERT INTO POA_Purchaser (Code, Name) VALUES ('JB', 'Jo Buyer');" +
                "INSERT INTO POA_PayTerm (Code, Name) VALUES ('N30', 'Net 30');" +
                "INSERT INTO POA_ShipVia (Code, Name) VALUES ('UPS', 'Parcel service')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            // Lower-case "jb" resolves to JB.
            order.Current.SetPurchaserCode("jb");
            order.Current.SetPayTermCode("N30");
            order.Current.SetShipViaCode("UPS");
            // An unknown ship-via code is refused.
            Assert.Throws<ValidationException>(() => order.Current.SetShipViaCode("DHL"));
            AddItem(order, "A100", 10);

            var charges = order.Current.Charges;
            Assert.True(charges.Init(1));
            charges.Current.SetEntryCode("FRT");
            // Freight is taxed at its VAT group's 10%: 1.25 on 12.50.
            charges.Current.SetUnitCost(12.5m);
            Assert.True(charges.Save(true));
            // 38 + 12.50 freight; tax 3.80 + 1.25
            Assert.Equal(50.5m, order.Current.TotalAmount);
            Assert.Equal(5.05m, order.Current.TotalTax);
            // Shipping holds the total of the charge lines.
            Assert.Equal(12.5m, order.Current.Shipping);
            Assert.True(order.Save());

            boOrder loaded = br.Activator.CreateOrder();
            Assert.True(loaded.Load(order.Current.ID, boOrderEditMode.Order));
            Assert.Equal("JB", loaded.Current.PurchaserCode);
            Assert.Equal("Net 30", loaded.Current.PayTermName);
            Assert.Equal("Parcel service", loaded.Current.ShipViaName);
            Assert.Equal(1, loaded.Current.Charges.Count);
            Assert.Equal(50.5m, loaded.Current.TotalAmount);
            Assert.Equal(5.05m, loaded.Current.TotalTax);
            // The RMS PurchaseOrder row gets the ship-via and pay-term names as text, together
            // with the shipping amount.
            Assert.Equal("Parcel service", Scalar($"SELECT ShipVia FROM PurchaseOrder WHERE ID = {order.Current.RmsID}"));
            Assert.Equal("Net 30", Scalar($"SELECT Terms FROM PurchaseOrder WHERE ID = {order.Current.RmsID}"));
            Assert.Equal(12.5m, Convert.ToDecimal(Scalar($"SELECT Shipping FROM PurchaseOrder WHERE ID = {order.Current.RmsID}")));

            // Ship via cleared on the reopened order.
            loaded.Current.SetShipViaCode("");
            Assert.True(loaded.Save());
            Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT ShipViaID FROM POD_Order WHERE ID = {order.Current.ID}")));
            // Clearing the ship-via writes 0 to POD_Order.ShipViaID and an empty string to the RMS
            // ShipVia column.
            Assert.Equal("", Scalar($"SELECT ShipVia FROM PurchaseOrder WHERE ID = {order.Current.RmsID}"));
        }

        /// <summary>A saved order of supplier ACME with one line of 10 x A100; its ID.</summary>
        private int SavedOrder(BusinessRule br) {
            Item("A100");
            boOrder order = NewOrder(br);
            AddItem(order, "A100", 10);
            Assert.True(order.Save());
            return order.Current.ID;
        }

        private static boOrder Open(BusinessRule br, int id) {
            boOrder order = br.Activator.CreateOrder();
            // Order mode; delivery mode is used only where receiving is tested.
            Assert.True(order.Load(id, boOrderEditMode.Order));
            return order;
        }

        [Fact]
        public void J24_ReleaseShipReopenAndDelete() {
            Item("A100");   // its tax before log-on, which loads the taxes
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int id = SavedOrder(br);
            boOrder order = Open(br, id);
            int rmsId = order.Current.RmsID;
            // An open order cannot be shipped before it is released.
            Assert.Throws<ValidationException>(() => order.Ship(true));

            // Released with its line raised to 20: 20 x 3.80 and its tax are stored.
            foreach (boOrder.borOrderItemEntry line in order.Current.Items)
                line.SetQuantity(20);
            // Release(true) saves the edited line together with the status change.
            Assert.True(order.Release(true));
            Assert.Equal(76m, Convert.ToDecimal(Scalar($"SELECT TotalAmount FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(7.6m, Convert.ToDecimal(Scalar($"SELECT TotalTax FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(POAndTransferOrderStatus.Released, order.Current.OrderStatus);
            // Released is stored as 1 in both POD_Order and PurchaseOrder.
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT Status FROM PurchaseOrder WHERE ID = {rmsId}")));
            // A released order cannot be deleted.
            Assert.Throws<ValidationException>(() => order.Delete());

            Assert.True(order.Ship(true));
            Assert.Equal(POAndTransferOrderStatus.Shipped, Open(br, id).Current.OrderStatus);
            // Shipping stamps DatePlaced with today's date.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Scalar($"SELECT DatePlaced FROM POD_Order WHERE ID = {id}")));

            // Open(true) returns the order to open and clears DatePlaced, keeping the 76 total.
            Assert.True(order.Open(true));
            order = Open(br, id);
            Assert.Equal(POAndTransferOrderStatus.Open, order.Current.OrderStatus);
            Assert.True(order.Current.IsDatePlacedNull());
            Assert.Equal(76m, order.Current.TotalAmount);

            // Delete removes the order and its lines from both the POD_ tables and the RMS
            // PurchaseOrder tables, and leaves Current null.
            Assert.True(order.Delete());
            Assert.Null(order.Current);
            Assert.Equal(0L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(0L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_OrderEntry WHERE OrderID = {id}")));
            Assert.Equal(0L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM PurchaseOrder WHERE ID = {rmsId}")));
            Assert.Equal(0L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM PurchaseOrderEntry WHERE PurchaseOrderID = {rmsId}")));
        }

        private void SetMinimumOrder(BusinessRule br, decimal value) {
            boSupplier sup = br.Activator.CreateSupplier();
            Assert.True(sup.Load(Supplier("ACME"), boSupplierEditMode.Supplier));
            sup.Current.Purchase.MinOrderValue = value;
            Assert.True(sup.Save());
        }

        [Fact]
        public void ReleaseBelowSupplierMinimumAsks() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int id = SavedOrder(br);
            // ACME's minimum order value is raised to 100, above the order's 38.
            SetMinimumOrder(br, 100m);
            boOrder order = Open(br, id);
            // No handler answers OH-SM, so its default result cancels the release with
            // CancellException and the status stays 0.
            Assert.Throws<CancellException>(() => order.Release(true));
            Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Order WHERE ID = {id}")));
            order.ConfirmAction += (s, e) => { if (e.Number == "OH-SM") e.Result = DialogResult.OK; };
            Assert.True(order.Release(true));
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Order WHERE ID = {id}")));
            // Sets ACME's minimum back to 0 for the other tests that order from ACME.
            SetMinimumOrder(br, 0m);
        }

        [Fact]
        public void CloseAPartlyReceivedOrder() {
            Item("A100");   // its tax before log-on, which loads the taxes
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int id = SavedOrder(br);
            boOrder order = Open(br, id);
            Assert.True(order.Release(true));
            // Nothing received yet: the order can't be closed.
            Assert.Throws<ValidationException>(() => order.Complete(boOrderPostMode.Delivery, true));
            // 4 of the 10 received.
            SqlServerFixture.Exec(cs, $"UPDATE POD_Order SET DelStatus = {(int)POAndTransferOrderDeliveryStatus.PartiallyReceived} WHERE ID = {id};" +
                $"UPDATE POD_OrderEntry SET QtyReceived = 4 WHERE OrderID = {id}");
            // Closed from the order opened for delivery.
            order = br.Activator.CreateOrder();
            // Delivery mode loads the quantities to receive.
            Assert.True(order.Load(id, boOrderEditMode.Delivery));
            // Saved while open for delivery, which totals it in Order mode for a moment: 4 to receive is then taxed once.
            Assert.True(order.Save());
            var line = order.Current.Items.Cast<boOrder.borOrderItemEntry>().Single();
            // 4 x 3.80 = 15.20, and 10% tax on that is 1.52.
            line.SetQtyToReceive(4);
            Assert.Equal(1.52m, order.Current.TotalTax);
            // Set back to 0 before closing; OP-QU is answered Yes so that the close goes ahead.
            line.SetQtyToReceive(0);
            order.ConfirmAction += (s, e) => { if (e.Number == "OP-QU") e.Result = DialogResult.Yes; };
            // Complete in delivery mode closes the order: Status 5 in both tables, DelStatus
            // Closed, and the line's Quantity cut to the 4 received.
            Assert.True(order.Complete(boOrderPostMode.Delivery, true));

            Assert.Equal(POAndTransferOrderStatus.Closed, order.Current.OrderStatus);
            Assert.Equal(5, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Order WHERE ID = {id}")));
            Assert.Equal((int)POAndTransferOrderDeliveryStatus.Closed, Convert.ToInt32(Scalar($"SELECT DelStatus FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(4d, Convert.ToDouble(Scalar($"SELECT Quantity FROM POD_OrderEntry WHERE OrderID = {id}")));
            // 4 x 3.80 and its tax
            Assert.Equal(15.2m, Convert.ToDecimal(Scalar($"SELECT TotalAmount FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(1.52m, Convert.ToDecimal(Scalar($"SELECT TotalTax FROM POD_Order WHERE ID = {id}")));
            Assert.Equal(5, Convert.ToInt32(Scalar($"SELECT Status FROM PurchaseOrder WHERE ID = {order.Current.RmsID}")));
        }

        [Fact]
        public void CopyLinesIntoAnotherOrder() {
            Item("A100");   // its tax before log-on, which loads the taxes
            int tax15 = Insert("INSERT INTO Tax (Code, Description, Percentage) VALUES ('V15', 'Vat 15', 15)");
            SqlServerFixture.Exec(cs, $"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('V15', 'Vat 15', {tax15})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // The target is a saved order of 10 x A100 from ACME, reopened.
            boOrder target = Open(br, SavedOrder(br));
            // The target's line is taxed at 15%; the copied line brings its item's 10%.
            foreach (boOrder.borOrderItemEntry line in target.Current.Items)
                line.SetItemTaxCode("V15");
            boOrder source = NewOrder(br);
            // IE-DI is answered Yes while A100 is added twice to the source.
            source.ConfirmAction += (s, e) => { if (e.Number == "IE-DI") e.Result = DialogResult.Yes; };
            AddItem(source, "A100", 3);
            AddItem(source, "A100", 2);

            // Copy also brings in the source line's tax, replacing the V15 set above; 3 x 3.80 =
            // 11.40.
            target.Copy(source, false, false);
            // Line 1 takes the source's line 1; the source's line 2 has no counterpart.
            Assert.Equal(1, target.Current.Items.Count);
            foreach (boOrder.borOrderItemEntry line in target.Current.Items)
                Assert.Equal(3d, line.Quantity);
            Assert.Equal(11.4m, target.Current.TotalAmount);
            Assert.True(target.Save());
            Assert.Equal(3d, Convert.ToDouble(Scalar($"SELECT Quantity FROM POD_OrderEntry WHERE OrderID = {target.Current.ID}")));
            // The stored rate is 0.1, compared to 4 decimal places.
            Assert.Equal(0.1d, Convert.ToDouble(Scalar($"SELECT TaxRate FROM POD_OrderEntry WHERE OrderID = {target.Current.ID}")), 4);

            Assert.True(target.Release(true));
            // A released order refuses Copy.
            Assert.Throws<ValidationException>(() => target.Copy(source, false, false));
        }

        [Fact]
        public void J23_SerialNumbersOfAnOrderLine() {
            int supplierId = Supplier("ACME");
            // S200 is inserted directly as an item with SerialNumberCount 1 and cost 80, which
            // ACME carries at 75.
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, Cost, ItemType, SerialNumberCount) VALUES ('S200', 'Scanner', 80, 5, 1)");
            SqlServerFixture.Exec(cs, $"INSERT INTO SupplierList (ItemID, SupplierID, Cost, MinimumOrder) VALUES ({itemId}, {supplierId}, 75, 1)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            var line = AddItem(order, "S200", 3);

            // The serial number screen: three numbers from SN-1, saved into the line.
            boSerialNumber serials = br.Activator.CreateSerialNumber();
            // serials works on the line's serial collection; its changes reach the line on
            // serials.Save.
            Assert.True(serials.Load(line.Serials, 0));
            serials.Add("SN-", "", "", 1, 0, 0, 3);
            Assert.True(serials.Save());
            Assert.Equal(3, line.Serials.Count);
            // The quantity to receive follows the number of serials.
            Assert.Equal(3d, line.QtyToReceive);
            Assert.True(order.Save());
            int entryId = line.ID;
            // Each serial is a POD_OrderSerial row keyed by the line's EntryID.
            Assert.Equal("SN-1,SN-2,SN-3", Scalar($"SELECT group_concat(SerialNumber1) FROM POD_OrderSerial WHERE EntryID = {entryId}"));

            // Reopened: the serials come back with the line; one is taken away.
            order = Open(br, order.Current.ID);
            Assert.True(order.Current.Items.Load(entryId));
            line = order.Current.Items.Current;
            Assert.Equal(3, line.Serials.Count);
            serials = br.Activator.CreateSerialNumber();
            Assert.True(serials.Load(line.Serials, 0));
            // Deletes SN-2 by its row ID.
            serials.Delete(Convert.ToInt32(Scalar($"SELECT ID FROM POD_OrderSerial WHERE SerialNumber1 = 'SN-2'")));
            // A serial line without a number is refused.
            int blank = serials.Add("", "", "", 0, 0);
            Assert.Throws<ValidationException>(() => serials.Save());
            serials.Delete(blank);
            Assert.True(serials.Save());
            // Two serials are left, so two units are to be received.
            Assert.Equal(2d, line.QtyToReceive);
            Assert.True(order.Save());
            Assert.Equal("SN-1,SN-3", Scalar($"SELECT group_concat(SerialNumber1) FROM POD_OrderSerial WHERE EntryID = {entryId}"));
            soOrder print = br.DocMngt.CreateOrder(PurchaseOrderType.Normal);
            print.Copy(order);
            // The print source joins a line's serials into one field, separated by newlines.
            Assert.Equal("SN-1\nSN-3", print.Storage.Tables["OrderEntry"].Rows[0]["SerialNumber1"]);
        }

        [Fact]
        public void J26_PrintAnOrder() {
            Item("A100");
            SqlServerFixture.Exec(cs, "UPDATE Item SET BinLocation = 'B-12' WHERE ItemLookupCode = 'A100'");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = NewOrder(br);
            AddItem(order, "A100", 10);
            order.Current.Comment = "Deliver by noon";
            Assert.True(order.Save());
            order = Open(br, order.Current.ID);

            // CreateOrder for the Normal type uses the PurchaseOrder template; the source is empty
            // until Copy fills it from an order.
            soOrder print = br.DocMngt.CreateOrder(PurchaseOrderType.Normal);
            Assert.Equal("PurchaseOrder", print.TemplateName);
            print.Copy(order);
            // Storage holds an Order table with one header row and an OrderEntry table with one
            // row per line.
            DataRow head = print.Storage.Tables["Order"].Rows[0];
            Assert.Equal(order.Current.Number, head["Number"]);
            Assert.Equal("ACME Ltd", head["SupplierName"]);
            Assert.Equal("Deliver by noon", head["Comment"]);
            // SubTotal 38 plus TaxAmount 3.80 gives TotalAmount 41.80; comparing with a boxed
            // column value also checks the type, so these columns hold decimals.
            Assert.Equal(38m, head["SubTotal"]);
            Assert.Equal(3.8m, head["TaxAmount"]);
            Assert.Equal(41.8m, head["TotalAmount"]);
            Assert.Equal(1, print.Storage.Tables["OrderEntry"].Rows.Count);
            DataRow entry = print.Storage.Tables["OrderEntry"].Rows[0];
            Assert.Equal("A100", entry["EntryCode"]);
            Assert.Equal(10d, entry["Quantity"]);
            Assert.Equal(4m, entry["UnitCost"]);
            Assert.Equal(38m, entry["ExtendedCost"]);
            Assert.Equal("VAT", entry["ItemTaxCode"]);
            // The BinLocation set on Item at the start comes through to the print line.
            Assert.Equal("B-12", entry["BinLocation"]);

            // Compared as a float: 0.1f matches the column value only when it is a boxed
            // single-precision float.
            Assert.Equal(0.1f, entry["TaxRate"]);

            // An order in a foreign currency prints its currency.
            int euro = EuroSupplier(br);
            // Resets the EUR rate, which ForeignCurrencyOrder leaves at 2.5.
            SqlServerFixture.Exec(cs, "UPDATE Currency SET ExchangeRate = 2 WHERE Code = 'EUR'");
            br.Shared.Currency.Refresh(false);
            boOrder foreign = br.Activator.CreateOrder();
            Assert.True(foreign.Init(PurchaseOrderType.Normal, false, true));
            foreign.Current.SetSupplierCode("EUROS");
            AddItem(foreign, "A100", 1);
            print = br.DocMngt.CreateOrder(PurchaseOrderType.Normal);
            print.Copy(foreign);
            head = print.Storage.Tables["Order"].Rows[0];
            Assert.Equal("EUR", head["CurrencyCode"]);
            Assert.Equal(euro, head["CurrencyID"]);
            Assert.Equal(2d, head["ExchangeRate"]);

            // A return print source takes no purchase order.
            soOrder returns = br.DocMngt.CreateOrder(PurchaseOrderType.PurchaseReturn);
            Assert.Equal("ReturnOrder", returns.TemplateName);
            returns.Copy(order);
            // A return print source filled from a Normal order stays empty.
            Assert.True(returns.IsEmpty);
        }

        [Fact]
        public void LandedCostOfAReleaseOrder() {
            Item("A100");
            Charge("FRT");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.UseLandedCost = true;
            // A Release-type order, saved and released before it is received.
            boOrder order = NewOrder(br, PurchaseOrderType.Release);
            AddItem(order, "A100", 10);
            Assert.True(order.Current.Charges.Init(2));
            order.Current.Charges.Current.SetEntryCode("FRT");
            order.Current.Charges.Current.SetUnitCost(12.5m);
            Assert.True(order.Current.Charges.Save(true));
            Assert.True(order.Save());
            Assert.True(order.Release(true));

            // Receiving the released order: freight 12.50 and its tax 1.25 spread over the 10 units received.
            order = Open(br, order.Current.ID);
            // Distribution by quantity spreads charges according to units received.
            order.Current.CostDistributionMethod = CostDistributionMethod.Quantity;
            // UpdateQtyToPost in delivery mode sets each line's quantity to receive, here 10, and
            // fills its charges and landed cost.
            order.Current.UpdateQtyToPost(boOrderPostMode.Delivery);
            foreach (boOrder.borOrderItemEntry line in order.Current.Items) {
                Assert.Equal(10d, line.QtyToReceive);
                // (12.50 + 1.25) / 10 = 1.375 a unit, and 10 units give 13.75.
                Assert.Equal(1.375m, line.Charges);
                Assert.Equal(13.75m, line.ExtCharges);
                // 4.00 less 5% discount, plus 10% tax on 3.80, plus 1.375 charges
                Assert.Equal(5.555m, line.LandedCost);
                // 10 x 5.555.
                Assert.Equal(55.55m, line.ExtLandedCost);
            }
        }

        [Fact]
        public void PendingTransferToAnotherStoreIsAnnounced() {
            Item("A100");
            // With PlaceOrderOnRelease on, this transfer is placed when saved; the finally block
            // switches it off again for the other tests.
            SqlServerFixture.Exec(cs, "UPDATE POP_Config SET PlaceOrderOnRelease = 1");
            try {
                BusinessRule br = SqlServerFixture.LogOn(cs);
                boOrder order = br.Activator.CreateOrder();
                Assert.True(order.Init(PurchaseOrderType.InternalTransfer, false, true));
                // iOtherStoreId is the other store of the transfer, copied to
                // PurchaseOrder.OtherStoreID.
                order.Current.iOtherStoreId = 2;
                AddItem(order, "A100", 4);
                // Placed on saving; without the form's say-so a pending transfer is refused.
                Assert.Throws<ValidationException>(() => order.Save());
                order.SetProperty = true;
                Assert.True(order.Save());
                int id = order.Current.ID, rmsId = order.Current.RmsID;
                // Placed on save: the status is Pending and DatePlaced is today.
                Assert.Equal(POAndTransferOrderStatus.Pending, order.Current.OrderStatus);
                Assert.Equal(DateTime.Today, Convert.ToDateTime(Scalar($"SELECT DatePlaced FROM POD_Order WHERE ID = {id}")));
                Assert.Equal(2, Convert.ToInt32(Scalar($"SELECT OtherStoreID FROM PurchaseOrder WHERE ID = {rmsId}")));
                // Two HQMessage rows for store 1, store 2 and this order, of types 2 and 3, each
                // with status 1.
                Assert.Equal("2:1,3:1", Scalar($"SELECT group_concat(Type || ':' || Status) FROM HQMessage WHERE StoreID = 1 AND OtherStoreID = 2 AND PurchaseOrderID = {rmsId}"));
                // Saved again: no second message.
                order.Current.Comment = "Second van";
                Assert.True(order.Save());
                // Still two messages after the second save.
                Assert.Equal(2L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM HQMessage WHERE PurchaseOrderID = {rmsId}")));
            }
            finally {
                SqlServerFixture.Exec(cs, "UPDATE POP_Config SET PlaceOrderOnRelease = 0");
            }
        }

        [Fact]
        public void UnregisteredOrderTakesFiveItemLines() {
            Item("A100");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // The test session has no registered licence, which limits the number of item lines.
            Assert.False(br.Licence.Registered);
            boOrder order = NewOrder(br);
            // IE-DI is answered Yes so that the repeated A100 lines go in.
            order.ConfirmAction += (s, e) => { if (e.Number == "IE-DI") e.Result = DialogResult.Yes; };
            for (int n = 0; n < 5; n++)
                AddItem(order, "A100", 1);
            var items = order.Current.Items;
            // The sixth line fails at Save and the count stays at 5.
            items.Init(6);
            items.Current.SetEntryType(OrderEntryType.Item);
            items.Current.SetEntryCode("A100", false);
            Assert.Throws<ValidationException>(() => items.Save(true));
            Assert.Equal(5, items.Count);
        }
    }
}
