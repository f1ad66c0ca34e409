/*
 * Drives purchase invoices and credit notes through the business layer against the fixture's
 * database. Covers create, save, reload, copy and delete; the rules on supplier, charges and
 * numbers; posting, with its prompts, recosting, receipt updates and finance lines; printing; and
 * the invoice cost worksheet's item-cost and order-cost tasks. Each test seeds its masters through
 * SetupMasters with its own suffix, so codes differ from test to test, then logs on and checks
 * results by reading tables back through Scalar. Posting asks its questions through the
 * ConfirmAction event: the handlers record each e.Number and answer through e.Result, and a Cancel
 * answer makes Post throw CancellException.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class InvoiceTests {
        private readonly string cs;

        public InvoiceTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(InvoiceTests));
        }

        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        private object Scalar(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        /// <summary>A 20% tax, a supplier whose terms name a pay term, a freight charge and a service item under that tax.</summary>
        private int SetupMasters(string code) {
            int taxId = Insert($"INSERT INTO Tax (Code, Description, Percentage) VALUES ('V{code}', 'VAT', 20)");
            int itemTaxId = Insert($"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('S{code}', 'Standard', {taxId})");
            Insert($"INSERT INTO POA_PayTerm (Code, Name) VALUES ('N{code}', 'Net 30 days')");
            Insert($"INSERT INTO POA_Charge (Code, Description, TaxGroupID) VALUES ('F{code}', 'Freight', {itemTaxId})");
            Insert($"INSERT INTO Item (ItemLookupCode, Description, ItemType, TaxID) VALUES ('SRV{code}', 'Installation', 3, {itemTaxId})");
            return Insert($"INSERT INTO Supplier (Code, SupplierName, Terms) VALUES ('SUP{code}', 'Supplies Ltd', 'N{code}')");
        }

        [Fact]
        public void J33_InvoiceCreateSaveOpenCopyDelete() {
            int supplierId = SetupMasters("33");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            // Opened before the invoice object is created, and closed at the end of the test.
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            Assert.True(invoice.Init(InvoiceType.Invoice));
            boInvoice.borInvoice header = invoice.Current;
            // Choosing the supplier by code fills in its name and, from Terms, the pay term N33.
            header.SetSupplierCode("SUP33");
            header.Reference = "REF-1";
            header.SupplierInvNo = "S-900";
            Assert.Equal("Supplies Ltd", header.SupplierName);
            Assert.Equal("N33", header.PayTermCode);

            header.Items.Init(1);
            header.Items.Current.Description = "Delivered in two parts";
            Assert.True(header.Items.Save());
            header.Charges.Init(1);
            header.Charges.Current.SetEntryType(OrderEntryType.Value);
            header.Charges.Current.SetEntryCode("F33");
            header.Charges.Current.SetUnitCost(25m);
            Assert.True(header.Charges.Save());
            // The second charge is the SRV33 service item, 2 × 10 = 20, taxed like the freight.
            header.Charges.Init(2);
            header.Charges.Current.SetEntryType(OrderEntryType.Item);
            header.Charges.Current.SetEntryCode("SRV33");
            header.Charges.Current.SetQuantity(2);
            header.Charges.Current.SetUnitCost(10m);
            Assert.True(header.Charges.Save());
            // Freight of 25 plus service of 20 is 45. Tax at 20 percent is 9, so 54 with tax. Both
            // charges count toward Shipping.
            Assert.Equal(45m, header.TotalAmount);
            Assert.Equal(9m, header.TotalTax);
            Assert.Equal(54m, header.TotalAmtTax);
            Assert.Equal(45m, header.Shipping);

            Assert.True(invoice.Save());
            int id = header.ID;
            Assert.True(id > 0);
            Assert.Equal("SUP33", Scalar($"SELECT S.Code FROM POD_Invoice I JOIN Supplier S ON S.ID = I.SupplierID WHERE I.ID = {id}"));
            // Three entry rows: the text line and both charges. The EntryType 1 row is the service
            // item at 2 × 10.
            Assert.Equal(3L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {id}")));
            Assert.Equal(20m, Convert.ToDecimal(Scalar($"SELECT ExtendedCost FROM POD_InvoiceEntry WHERE InvoiceID = {id} AND EntryType = 1")));
            string number = (string)Scalar($"SELECT Number FROM POD_Invoice WHERE ID = {id}");
            // Saving without a number gives one starting with PI, and a sync GUID is stored.
            Assert.StartsWith("PI", number);
            Assert.NotEqual(Guid.Empty, invoice.ReadInvoiceSyncGuid(id));

            // An invoice of another store keeps its store when it is opened and saved here.
            SqlServerFixture.Exec(cs, $"UPDATE POD_Invoice SET StoreID = 7 WHERE ID = {id}");
            Assert.True(invoice.Load(id));
            // Reloading gives back the number, reference, total and both charges, the first of
            // which is the freight F33.
            Assert.Equal(number, invoice.Current.Number);
            Assert.Equal("REF-1", invoice.Current.Reference);
            Assert.Equal(54m, invoice.Current.TotalAmtTax);
            Assert.Equal(2, invoice.Current.Charges.Count);
            Assert.Equal("F33", invoice.Current.Charges.Cast<boInvoice.borInvoiceChargeEntry>().First().EntryCode);
            Assert.True(invoice.Save());
            Assert.Equal(7, Convert.ToInt32(Scalar($"SELECT StoreID FROM POD_Invoice WHERE ID = {id}")));

            // InitCopy builds a new invoice from the saved one. Saving it gives a new ID, a new
            // number and three entries of its own, and the original keeps its three.
            Assert.True(invoice.InitCopy(id));
            Assert.True(invoice.Save());
            int copyId = invoice.Current.ID;
            Assert.NotEqual(id, copyId);
            Assert.NotEqual(number, (string)Scalar($"SELECT Number FROM POD_Invoice WHERE ID = {copyId}"));
            Assert.Equal(3L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {copyId}")));
            Assert.Equal(3L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {id}")));
            // On the copy, the text line is deleted and the service charge goes to 3 units.
            // Shipping becomes 25 + 3 × 10 = 55, and two rows remain, the service row at 30.
            Assert.True(invoice.Current.Items.Load(invoice.Current.Items.Cast<boInvoice.borInvoiceItemEntry>().Single().ID));
            Assert.True(invoice.Current.Items.Delete());
            Assert.True(invoice.Current.Charges.Load(invoice.Current.Charges.Cast<boInvoice.borInvoiceChargeEntry>().Last().ID));
            invoice.Current.Charges.Current.SetQuantity(3);
            Assert.Equal(55m, invoice.Current.Shipping);
            Assert.True(invoice.Save());
            Assert.Equal(2L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {copyId}")));
            Assert.Equal(30m, Convert.ToDecimal(Scalar($"SELECT ExtendedCost FROM POD_InvoiceEntry WHERE InvoiceID = {copyId} AND EntryType = 1")));

            // Delete removes the copy and its entries and leaves Current null; only the original
            // remains.
            Assert.True(invoice.Delete());
            Assert.Null(invoice.Current);
            Assert.Equal(0L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {copyId}")));
            Assert.Equal(1L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_Invoice WHERE ID IN ({id}, {copyId})")));
            br.CloseConnection();
        }

        [Fact]
        public void Invoice_SupplierChargeAndNumberRules() {
            SetupMasters("R");
            Insert("INSERT INTO Supplier (Code, SupplierName) VALUES ('OTHER', 'Other Ltd')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            invoice.Init(InvoiceType.Credit);
            // An unknown supplier code is refused, and a header with no supplier cannot be saved.
            Assert.Throws<ValidationException>(() => invoice.Current.SetSupplierCode("NOPE"));
            Assert.Throws<ValidationException>(() => invoice.Save());
            invoice.Current.SetSupplierCode("SUPR");
            invoice.Current.Charges.Init(1);
            invoice.Current.Charges.Current.SetEntryType(OrderEntryType.Value);
            // A value charge cannot be saved without a code. FR is the freight charge made by
            // SetupMasters("R").
            Assert.Throws<ValidationException>(() => invoice.Current.Charges.Save());
            invoice.Current.Charges.Current.SetEntryCode("FR");
            // A negative quantity is refused, even on a credit note.
            Assert.Throws<ValidationException>(() => invoice.Current.Charges.Current.SetQuantity(-1));
            Assert.True(invoice.Current.Charges.Save());
            // Once the note has a line, its supplier cannot be changed.
            Assert.Throws<ValidationException>(() => invoice.Current.SetSupplierCode("OTHER"));
            // The number is stored upper-cased as CN-7, and the credit note is saved with DocType
            // 4.
            invoice.Current.SetNumber("cn-7");
            Assert.True(invoice.Save());
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT DocType FROM POD_Invoice WHERE Number = 'CN-7'")));
            // Saved and then emptied of its one line, it takes another supplier.
            Assert.True(invoice.Current.Charges.Load(invoice.Current.Charges.Cast<boInvoice.borInvoiceChargeEntry>().Single().ID));
            Assert.True(invoice.Current.Charges.Delete());
            Assert.True(invoice.Current.IsEmpty);
            invoice.Current.SetSupplierCode("OTHER");

            // A second credit note numbered CN-7 is refused on save. With an empty number, save
            // assigns one starting with CI.
            invoice.Init(InvoiceType.Credit);
            invoice.Current.SetSupplierCode("OTHER");
            invoice.Current.SetNumber("CN-7");
            Assert.Throws<ValidationException>(() => invoice.Save());
            invoice.Current.SetNumber(string.Empty);
            Assert.True(invoice.Save());
            Assert.StartsWith("CI", invoice.Current.Number);
            br.CloseConnection();
        }

        [Fact]
        public void J34_PostInvoiceCostsAndGlLines() {
            SetupMasters("34");
            // Check totals and finance export are turned on, and a GL account is seeded for each
            // account type from 0 to 6.
            SqlServerFixture.Exec(cs, "UPDATE POP_Config SET InvoiceCheckTotal = 1, FinanceExport = 1");
            for (int type = 0; type <= 6; type++)
                Insert($"INSERT INTO POE_Accounting (AccountType, AccountNo, Description) VALUES ({type}, '40{type}0', 'GL {type}')");
            int supplierId = Convert.ToInt32(Scalar("SELECT ID FROM Supplier WHERE Code = 'SUP34'"));
            int itemTaxId = Convert.ToInt32(Scalar("SELECT ID FROM ItemTax WHERE Code = 'S34'"));
            int itemId = Insert($"INSERT INTO Item (ItemLookupCode, Description, TaxID, Cost, Quantity) VALUES ('A34', 'Hammer', {itemTaxId}, 5, 10)");
            // Supplier cost 4, item cost 5 with 10 on hand, and a receipt of 10 at 5.00 for the
            // invoice line to point at.
            Insert($"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({itemId}, {supplierId}, 4)");
            int receiptId = Insert($"INSERT INTO POD_Receipt (Number, Status, SupplierID) VALUES ('RC34', 1, {supplierId})");
            int receiptEntryId = Insert($"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, UnitCost, UnitCostRMS, UnitCostInv) " +
                $"VALUES ({receiptId}, 1, {itemId}, 10, 5, 5, 5)");
            // After logon a store flag is set so that posting writes the invoiced unit cost into
            // the supplier list, giving the 6 checked below.
            BusinessRule br = SqlServerFixture.LogOn(cs);
            ((SessionRMS)br.Session).Store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder = true;
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            invoice.Init(InvoiceType.Invoice);
            invoice.Current.SetSupplierCode("SUP34");
            // The supplier's amount of 80 differs from the 108 the invoice reaches below.
            invoice.Current.SupplierInvAmt = 80m;
            Assert.True(invoice.Save());
            int id = invoice.Current.ID;
            // The line a receipt import leaves on the invoice: 10 received at 5.00.
            int lineId = Insert("INSERT INTO POD_InvoiceEntry (InvoiceID, LineType, LineNumber, EntryType, EntryID, Description, Quantity, UnitCost, " +
                $"ItemTaxID, ReceiptID, ReceiptEntryID) VALUES ({id}, 0, 1, 1, {itemId}, 'Hammer', 10, 5, {itemTaxId}, {receiptId}, {receiptEntryId})");
            // A service line of 20.00: a purchase, not stock.
            Insert("INSERT INTO POD_InvoiceEntry (InvoiceID, LineType, LineNumber, EntryType, EntryID, ItemType, Description, Quantity, UnitCost, ItemTaxID) " +
                $"SELECT {id}, 0, 2, 1, ID, ItemType, Description, 1, 20, TaxID FROM Item WHERE ItemLookupCode = 'SRV34'");

            Assert.True(invoice.Load(id));
            Assert.True(invoice.Current.Items.Load(lineId));
            // The receipt line is repriced to 6, and a tax group that doesn't exist (999) is
            // refused.
            invoice.Current.Items.Current.SetUnitCost(6m);
            Assert.Throws<ValidationException>(() => invoice.Current.Items.Current.SetItemTaxID(999));
            invoice.Current.Charges.Init(1);
            invoice.Current.Charges.Current.SetEntryType(OrderEntryType.Value);
            invoice.Current.Charges.Current.SetEntryCode("F34");
            invoice.Current.Charges.Current.SetUnitCost(10m);
            invoice.Current.Charges.Save();
            // 10 × 6 + 20 service + 10 freight = 90, and tax at 20 percent is 18, making 108.
            Assert.Equal(108m, invoice.Current.TotalAmtTax);
            string asked = string.Empty;
            DialogResult answer = DialogResult.Cancel;
            invoice.ConfirmAction += (s, e) => { asked += e.Number; e.Result = answer; };
            // Answering Cancel makes Post throw CancellException after the IH-SA prompt, and the
            // invoice stays at status 0.
            Assert.Throws<CancellException>(() => invoice.Post(true));
            Assert.Equal("IH-SA", asked);
            Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Invoice WHERE ID = {id}")));

            answer = DialogResult.OK;
            Assert.True(invoice.Load(id));
            Assert.True(invoice.Post(false));
            // Posting sets status 1, stores the total of 90 and tax of 18, marks all 10 received
            // as invoiced, and moves the receipt to status 2.
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Invoice WHERE ID = {id}")));
            Assert.Equal(90m, Convert.ToDecimal(Scalar($"SELECT TotalAmount FROM POD_Invoice WHERE ID = {id}")));
            Assert.Equal(18m, Convert.ToDecimal(Scalar($"SELECT TaxAmount FROM POD_InvoiceTax WHERE InvoiceID = {id}")));
            Assert.Equal(10d, Convert.ToDouble(Scalar($"SELECT QtyInvoiced FROM POD_ReceiptEntry WHERE ID = {receiptEntryId}")));
            Assert.Equal(2, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Receipt WHERE ID = {receiptId}")));
            // The line costs 6.00 plus 1.00 of freight a unit: 2.00 over the receipt, spread over the 10 on hand.
            Assert.Equal(7m, Convert.ToDecimal(Scalar($"SELECT UnitCostRMS FROM POD_InvoiceEntry WHERE ID = {lineId}")));
            // The item's cost and last cost take the same 7 as the line.
            Assert.Equal(7m, Convert.ToDecimal(Scalar($"SELECT Cost FROM Item WHERE ID = {itemId}")));
            Assert.Equal(7m, Convert.ToDecimal(Scalar($"SELECT LastCost FROM Item WHERE ID = {itemId}")));
            Assert.Equal(6m, Convert.ToDecimal(Scalar($"SELECT Cost FROM SupplierList WHERE ItemID = {itemId}")));
            // The finance lines balance. The supplier credit of 108 on detail 0 is matched by
            // debits of 20 service, 60 stock, 10 freight and 18 tax on details 1, 2, 4 and 6, five
            // rows in all.
            Assert.Equal(108m, Convert.ToDecimal(Scalar($"SELECT SupplierAmount FROM POE_Invoice WHERE ID = {id}")));
            Assert.Equal(108m, Convert.ToDecimal(Scalar($"SELECT CreditAmount FROM POE_InvoiceDetail WHERE ID = {id} AND DetailID = 0")));
            Assert.Equal(20m, Convert.ToDecimal(Scalar($"SELECT DebitAmount FROM POE_InvoiceDetail WHERE ID = {id} AND DetailID = 1")));
            Assert.Equal(60m, Convert.ToDecimal(Scalar($"SELECT DebitAmount FROM POE_InvoiceDetail WHERE ID = {id} AND DetailID = 2")));
            Assert.Equal(10m, Convert.ToDecimal(Scalar($"SELECT DebitAmount FROM POE_InvoiceDetail WHERE ID = {id} AND DetailID = 4")));
            Assert.Equal(18m, Convert.ToDecimal(Scalar($"SELECT DebitAmount FROM POE_InvoiceDetail WHERE ID = {id} AND DetailID = 6")));
            Assert.Equal(5L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POE_InvoiceDetail WHERE ID = {id}")));
            // An invoice that is already posted cannot be posted again.
            Assert.Throws<ValidationException>(() => invoice.Post(false));
            br.CloseConnection();
        }

        [Fact]
        public void J35_PrintInvoice() {
            SetupMasters("35");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            invoice.Init(InvoiceType.Invoice);
            invoice.Current.SetSupplierCode("SUP35");
            invoice.Current.Items.Init(1);
            invoice.Current.Items.Current.Description = "Delivery note 77";
            invoice.Current.Items.Save();
            invoice.Current.Charges.Init(1);
            invoice.Current.Charges.Current.SetEntryType(OrderEntryType.Value);
            invoice.Current.Charges.Current.SetEntryCode("F35");
            invoice.Current.Charges.Current.SetUnitCost(25m);
            invoice.Current.Charges.Save();
            invoice.Save();
            Assert.True(invoice.Load(invoice.Current.ID));

            // The print object copies the loaded invoice into its data set; invoices and credit
            // notes use different templates.
            soInvoice print = br.DocMngt.CreateInvoice(InvoiceType.Invoice);
            print.Copy(invoice);
            Assert.Equal("PurchaseInvoice", print.TemplateName);
            Assert.Equal("PurchaseCrNote", br.DocMngt.CreateInvoice(InvoiceType.Credit).TemplateName);
            DataRow header = print.Storage.Tables["Invoice"].Rows[0];
            Assert.Equal(invoice.Current.Number, header["Number"]);
            Assert.Equal("Open", header["StatusText"]);
            Assert.Equal("Supplies Ltd", header["SupplierName"]);
            // Freight of 25 with 20 percent tax gives 5 of tax and 30 in all; the text line adds
            // nothing.
            Assert.Equal(25m, header["SubTotal"]);
            Assert.Equal(5m, header["TaxAmount"]);
            Assert.Equal(30m, header["TotalAmount"]);
            // Sorted by LineType, the text line comes before the charge.
            DataRow[] lines = print.Storage.Tables["InvoiceEntry"].Select(null, "LineType");
            Assert.Equal(2, lines.Length);
            Assert.Equal("T", lines[0]["EntryTypeText"]);
            Assert.Equal("F35", lines[1]["EntryCode"]);
            Assert.Equal("C", lines[1]["EntryTypeText"]);
            DataRow tax = print.Storage.Tables["InvoiceTax"].Rows[0];
            Assert.Equal("V35", tax["TaxCode"]);
            Assert.Equal(5m, tax["TaxAmount"]);
            br.CloseConnection();
        }

        [Fact]
        public void J36_InvoiceCostWorksheetItemCost() {
            int supplierId = SetupMasters("36");
            // B36 costs 10 with 20 on hand. Its two receipt lines are 5 at 10 (invoiced at 9) and
            // 5 at 12.
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, Cost, Price, Quantity) VALUES ('B36', 'Saw', 10, 19, 20)");
            int receiptId = Insert($"INSERT INTO POD_Receipt (Number, Status, SupplierID) VALUES ('RC36', 1, {supplierId})");
            int cheap = Insert($"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, UnitCostRMS, UnitCostInv) VALUES ({receiptId}, 1, {itemId}, 5, 10, 9)");
            int dear = Insert($"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, UnitCostRMS, UnitCostInv) VALUES ({receiptId}, 1, {itemId}, 5, 12, 12)");
            // A36 came 1 at 10.00 and 2 at 11.00, both lines already costed at the average, 10.6667: not listed.
            int even = Insert("INSERT INTO Item (ItemLookupCode, Description, Cost, Price, Quantity) VALUES ('A36', 'File', 10.6667, 19, 3)");
            SqlServerFixture.Exec(cs, $"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, UnitCostRMS, UnitCostInv) VALUES ({receiptId}, 1, {even}, 1, 10, 10.6667);" +
                $"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, UnitCostRMS, UnitCostInv) VALUES ({receiptId}, 1, {even}, 2, 11, 10.6667)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boInvoiceWksh worksheet = br.Activator.CreateInvoiceWksh();
            joInvWksh job = br.JobMngt.CreateInvWksh(worksheet);
            // Filtered to the supplier's receipts through a query parameter.
            var query = new rrFilterQuery { Where = "[SupplierCode] = @Supplier" };
            query.Parameters.Add("@Supplier", "SUP36");
            // Calulate fills the worksheet for the ItemCost task from the filter and an empty
            // second filter.
            job.Calulate(new bohInvWkshBatch(boInvoiceWkshTask.ItemCost, query, new rrFilterQuery()));

            Assert.Equal("Task: Item Cost", worksheet.Caption);
            Assert.Equal(1, worksheet.Items.Count);
            boInvoiceWksh.borInvWkshItem item = worksheet.Items.Cast<boInvoiceWksh.borInvWkshItem>().Single();
            // One item is listed, B36, averaging (5 × 10 + 5 × 12) / 10 = 11 over its 10 received.
            Assert.Equal(11m, item.AvgCost);
            Assert.Equal(10d, item.Quantity);
            Assert.True(worksheet.Items.Load(item.ID));
            boInvoiceWksh.borInvWkshItem current = worksheet.Items.Current;
            Assert.Equal(2, current.Entries.Count);
            // The item stays accepted after its cheap line is toggled.
            Assert.True(current.Accepted);
            Assert.True(current.Entries.Load(cheap));
            current.Entries.Current.ToggleAccepted();
            Assert.True(current.Accepted);

            // Run reports one item and empties the worksheet.
            Assert.Equal(1, job.Run());
            Assert.Equal(0, worksheet.Items.Count);
            // The accepted line (12.00) takes the item's cost, 10.00: 2.00 less on 5 of the 20 on hand.
            Assert.Equal(9.5m, Convert.ToDecimal(Scalar($"SELECT Cost FROM Item WHERE ID = {itemId}")));
            // The accepted line's invoice cost becomes the item's former cost of 10, while the
            // toggled cheap line keeps 9.
            Assert.Equal(10m, Convert.ToDecimal(Scalar($"SELECT UnitCostInv FROM POD_ReceiptEntry WHERE ID = {dear}")));
            Assert.Equal(9m, Convert.ToDecimal(Scalar($"SELECT UnitCostInv FROM POD_ReceiptEntry WHERE ID = {cheap}")));
        }

        [Fact]
        public void InvoiceWorksheet_OrderCostTakesSupplierCost() {
            int supplierId = SetupMasters("OC");
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, Cost, Price) VALUES ('C36', 'Drill', 5, 9)");
            Insert($"INSERT INTO SupplierList (ItemID, SupplierID, Cost) VALUES ({itemId}, {supplierId}, 4)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            boOrder order = br.Activator.CreateOrder();
            order.Init(PurchaseOrderType.Normal, false, true);
            order.Current.SetSupplierCode("SUPOC");
            order.Current.Items.Init(1);
            order.Current.Items.Current.SetEntryType(OrderEntryType.Item);
            order.Current.Items.Current.SetEntryCode("C36", false);
            order.Current.Items.Current.SetQuantity(3);
            order.Current.Items.Current.SetUnitCost(4.5m);
            // The line is saved first and then the order, which gives the POD_OrderEntry row the
            // worksheet lists.
            Assert.True(order.Current.Items.Save(true));
            Assert.True(order.Save());
            int entryId = Convert.ToInt32(Scalar($"SELECT ID FROM POD_OrderEntry WHERE OrderID = {order.Current.ID}"));

            boInvoiceWksh worksheet = br.Activator.CreateInvoiceWksh();
            joInvWksh job = br.JobMngt.CreateInvWksh(worksheet);
            var query = new rrFilterQuery { Where = "[ItemLookupCode] = 'C36'" };
            job.Calulate(new bohInvWkshBatch(boInvoiceWkshTask.OrderCost, query, new rrFilterQuery()));
            boInvoiceWksh.borInvWkshItem item = worksheet.Items.Cast<boInvoiceWksh.borInvWkshItem>().Single();
            boInvoiceWksh.borInvWkshEntry entry = item.Entries.Cast<boInvoiceWksh.borInvWkshEntry>().Single();
            Assert.Equal(entryId, entry.ID);
            // The OrderCost task lists the order line with its cost of 4.5, and the supplier cost
            // of 4 as the adjusted cost. Run then writes 4 into the order entry.
            Assert.Equal(4.5m, entry.UnitCost);
            Assert.Equal(4m, entry.AdjCost);
            Assert.True(entry.Accepted);

            Assert.Equal(1, job.Run());
            Assert.Equal(4m, Convert.ToDecimal(Scalar($"SELECT UnitCost FROM POD_OrderEntry WHERE ID = {entryId}")));
        }

        [Fact]
        public void InvoicePost_AsksForTheNewExchangeRate() {
            SetupMasters("CR");
            // A euro supplier at rate 1.25. After the invoice is saved, the currency's rate is
            // changed to 1.5 in the database.
            int euro = Insert("INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 1.25)");
            Insert($"INSERT INTO Supplier (Code, SupplierName, CurrencyID) VALUES ('EURO', 'Euro Ltd', {euro})");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            invoice.Init(InvoiceType.Invoice);
            invoice.Current.SetSupplierCode("EURO");
            // The supplier's currency and its rate of 1.25 are copied onto the invoice.
            Assert.Equal("EUR", invoice.Current.CurrencyCode);
            Assert.Equal(1.25, invoice.Current.ExchangeRate);
            invoice.Current.Charges.Init(1);
            invoice.Current.Charges.Current.SetEntryType(OrderEntryType.Value);
            invoice.Current.Charges.Current.SetEntryCode("FCR");
            invoice.Current.Charges.Current.SetUnitCost(10m);
            invoice.Current.Charges.Save();
            Assert.True(invoice.Save());
            int id = invoice.Current.ID;
            SqlServerFixture.Exec(cs, $"UPDATE Currency SET ExchangeRate = 1.5 WHERE ID = {euro}");

            boInvoice reopened = br.Activator.CreateInvoice();
            Assert.True(reopened.Load(id));
            string asked = string.Empty;
            DialogResult answer = DialogResult.Cancel;
            reopened.ConfirmAction += (s, e) => { asked += e.Number; e.Result = answer; };
            // Posting the reopened invoice asks IH-CR. Answering Cancel throws CancellException;
            // answering Yes posts the invoice and stores the new rate of 1.5.
            Assert.Throws<CancellException>(() => reopened.Post(false));
            Assert.Equal("IH-CR", asked);
            answer = DialogResult.Yes;
            Assert.True(reopened.Post(false));
            Assert.Equal(1.5, Convert.ToDouble(Scalar($"SELECT ExchangeRate FROM POD_Invoice WHERE ID = {id}")));
            Assert.Equal(1, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Invoice WHERE ID = {id}")));
            br.CloseConnection();
        }

        [Fact]
        public void InvoicePost_QuantitiesMustFitTheReceipt() {
            int supplierId = SetupMasters("RQ");
            int itemId = Insert("INSERT INTO Item (ItemLookupCode, Description, Cost, Quantity) VALUES ('D36', 'Plane', 5, 10)");
            int receiptId = Insert($"INSERT INTO POD_Receipt (Number, Status, SupplierID) VALUES ('RCRQ', 1, {supplierId})");
            // 10 were received and 4 are already invoiced, so 6 remain to invoice.
            int entryId = Insert($"INSERT INTO POD_ReceiptEntry (ReceiptID, EntryType, EntryID, Quantity, QtyInvoiced, UnitCostInv) VALUES ({receiptId}, 1, {itemId}, 10, 4, 5)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            br.OpenConnection();
            // The same checks run for an invoice and for a credit note, each on a new document of
            // its own.
            foreach (InvoiceType type in new[] { InvoiceType.Invoice, InvoiceType.Credit }) {
                boInvoice invoice = br.Activator.CreateInvoice();
                invoice.Init(type);
                invoice.Current.SetSupplierCode("SUPRQ");
                invoice.Save();
                // 7 is more than the 6 still to invoice; a credit note (2 at -5.00) counts against the receipt reversed.
                Insert("INSERT INTO POD_InvoiceEntry (InvoiceID, LineType, EntryType, EntryID, Quantity, UnitCost, ReceiptID, ReceiptEntryID) " +
                    $"VALUES ({invoice.Current.ID}, 0, 1, {itemId}, {(type == InvoiceType.Invoice ? "7, 5" : "2, -5")}, {receiptId}, {entryId})");
                Assert.True(invoice.Load(invoice.Current.ID));
                // Every prompt is answered OK, so validation is what stops the post.
                invoice.ConfirmAction += (s, e) => e.Result = DialogResult.OK;
                var error = Assert.Throws<ValidationException>(() => invoice.Post(false));
                Assert.Contains(type == InvoiceType.Invoice ? "greater than received" : "same sign", error.Message);
                Assert.Equal(0, Convert.ToInt32(Scalar($"SELECT Status FROM POD_Invoice WHERE ID = {invoice.Current.ID}")));
            }
            // Neither refused post changed the receipt: 4 are still invoiced.
            Assert.Equal(4d, Convert.ToDouble(Scalar($"SELECT QtyInvoiced FROM POD_ReceiptEntry WHERE ID = {entryId}")));
            br.CloseConnection();
        }
    }
}
