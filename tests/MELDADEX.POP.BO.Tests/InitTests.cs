/*
 * Checks that logging on loads configuration and shared masters written straight into the
 * database. Also checks that Init fails on a business rule whose session never logged on.
 */
using System;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class InitTests {
        private readonly string cs;

        /// <summary>
        /// The connection string is keyed by the class name within the shared SqlServer fixture.
        /// </summary>
        public InitTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(InitTests));
        }

        [Fact]
        public void J2_Initialise() {
            // An exchange rate of 1.25 turns 100 in the foreign currency into 125 local.
            int currencyID = Convert.ToInt32(SqlServerFixture.Exec(cs,
                "INSERT INTO Currency (Code, Description, ExchangeRate) VALUES ('EUR', 'Euro', 1.25); SELECT SCOPE_IDENTITY()"));
            int taxID = Convert.ToInt32(SqlServerFixture.Exec(cs,
                "INSERT INTO Tax (Code, Description, Percentage) VALUES ('VAT', 'Value added', 20); SELECT SCOPE_IDENTITY()"));
            int itemTaxID = Convert.ToInt32(SqlServerFixture.Exec(cs,
                $"INSERT INTO ItemTax (Code, Description, TaxID01) VALUES ('STD', 'Standard', {taxID}); SELECT SCOPE_IDENTITY()"));
            // These config flags, set in the table, are read back through br.Session.Config after
            // LogOn.
            SqlServerFixture.Exec(cs, "UPDATE POP_Config SET FinanceExport = 1, MatixLayout2 = 3");
            SqlServerFixture.Exec(cs, "INSERT INTO POP_FBConfig (Type, Data) VALUES (100, '112')");
            // The mask's start number 40 and its separator are read back through objMaskPurchase.
            SqlServerFixture.Exec(cs, "INSERT INTO POP_Mask (Type, Seperator, StartNumber) VALUES (0, '-', 40)");

            BusinessRule br = SqlServerFixture.LogOn(cs);

            Assert.True(br.Session.Config.FinanceExport);
            Assert.Equal(3, br.Session.Config.MatixLayout2);
            Assert.Equal("EUR", br.Shared.Currency[currencyID].Code);
            Assert.Equal(125m, br.Shared.Currency.ExchangeAmtFCtoLC(currencyID, 100m));
            Assert.Equal("STD", br.Shared.ItemTax[itemTaxID].Code);
            Assert.Equal(20m, br.Shared.ItemTax.TaxRate(itemTaxID));
            Assert.Equal(40, br.Configuration.objMaskPurchase.StartNo);
            Assert.Equal("-", br.Configuration.objMaskPurchase.Seperator);
            Assert.Equal(2, br.Configuration.PriceRounding.Method);
        }

        [Fact]
        public void Init_BeforeLogonFails() {
            // A fresh SessionRMS has no logon, so Init returns false rather than throwing.
            Assert.False(new BusinessRule(new MELDADEX.RMSPOP.Common.SessionRMS()).Init());
        }
    }
}
