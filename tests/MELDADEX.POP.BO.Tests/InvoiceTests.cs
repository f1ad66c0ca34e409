using System;
using System.Data;
using System.Linq;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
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
            br.OpenConnection();
            boInvoice invoice = br.Activator.CreateInvoice();
            Assert.True(invoice.Init(InvoiceType.Invoice));
            boInvoice.borInvoice header = invoice.Current;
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
            header.Charges.Init(2);
            header.Charges.Current.SetEntryType(OrderEntryType.Item);
            header.Charges.Current.SetEntryCode("SRV33");
            header.Charges.Current.SetQuantity(2);
            header.Charges.Current.SetUnitCost(10m);
            Assert.True(header.Charges.Save());
            Assert.Equal(45m, header.TotalAmount);
            Assert.Equal(9m, header.TotalTax);
            Assert.Equal(54m, header.TotalAmtTax);
            Assert.Equal(45m, header.Shipping);

            Assert.True(invoice.Save());
            int id = header.ID;
            Assert.True(id > 0);
            Assert.Equal("SUP33", Scalar($"SELECT S.Code FROM POD_Invoice I JOIN Supplier S ON S.ID = I.SupplierID WHERE I.ID = {id}"));
            Assert.Equal(3L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {id}")));
            Assert.Equal(20m, Convert.ToDecimal(Scalar($"SELECT ExtendedCost FROM POD_InvoiceEntry WHERE InvoiceID = {id} AND EntryType = 1")));
            string number = (string)Scalar($"SELECT Number FROM POD_Invoice WHERE ID = {id}");
            Assert.StartsWith("PI", number);
            Assert.NotEqual(Guid.Empty, invoice.ReadInvoiceSyncGuid(id));

            Assert.True(invoice.Load(id));
            Assert.Equal(number, invoice.Current.Number);
            Assert.Equal("REF-1", invoice.Current.Reference);
            Assert.Equal(54m, invoice.Current.TotalAmtTax);
            Assert.Equal(2, invoice.Current.Charges.Count);
            Assert.Equal("F33", invoice.Current.Charges.Cast<boInvoice.borInvoiceChargeEntry>().First().EntryCode);

            Assert.True(invoice.InitCopy(id));
            Assert.True(invoice.Save());
            int copyId = invoice.Current.ID;
            Assert.NotEqual(id, copyId);
            Assert.NotEqual(number, (string)Scalar($"SELECT Number FROM POD_Invoice WHERE ID = {copyId}"));
            Assert.Equal(3L, Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM POD_InvoiceEntry WHERE InvoiceID = {copyId}")));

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
            Assert.Throws<ValidationException>(() => invoice.Current.SetSupplierCode("NOPE"));
            Assert.Throws<ValidationException>(() => invoice.Save());
            invoice.Current.SetSupplierCode("SUPR");
            invoice.Current.Charges.Init(1);
            invoice.Current.Charges.Current.SetEntryType(OrderEntryType.Value);
            Assert.Throws<ValidationException>(() => invoice.Current.Charges.Save());
            invoice.Current.Charges.Current.SetEntryCode("FR");
            Assert.Throws<ValidationException>(() => invoice.Current.Charges.Current.SetQuantity(-1));
            Assert.True(invoice.Current.Charges.Save());
            Assert.Throws<ValidationException>(() => invoice.Current.SetSupplierCode("OTHER"));
            invoice.Current.SetNumber("cn-7");
            Assert.True(invoice.Save());
            Assert.Equal(4, Convert.ToInt32(Scalar("SELECT DocType FROM POD_Invoice WHERE Number = 'CN-7'")));

            invoice.Init(InvoiceType.Credit);
            invoice.Current.SetSupplierCode("OTHER");
            invoice.Current.SetNumber("CN-7");
            Assert.Throws<ValidationException>(() => invoice.Save());
            invoice.Current.SetNumber(string.Empty);
            Assert.True(invoice.Save());
            Assert.StartsWith("CI", invoice.Current.Number);
            br.CloseConnection();
        }
    }
}
