/*
 * Checks price rounding and price formulas against a test SQL Server database. A rounding table is
 * either stored in POP_FBConfig and read through a logged-on BusinessRule, or loaded as text;
 * Calculate applies it and Encode writes it back. Formula strings are built, parsed into
 * operation, sign and rounding indexes, and evaluated on a price. Each test runs under the
 * invariant culture, which the constructor sets and Dispose restores.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class PriceRoundingTests : IDisposable {
        private readonly string cs;
        private readonly CultureInfo culture;

        public PriceRoundingTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(PriceRoundingTests));
            // xUnit builds a new instance for each test and disposes it afterwards, so the culture
            // saved here is put back even when a test changes it, as the decimal-comma case does.
            culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose() {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void J5_PriceRounding() {
            // The table is written before logging on so that the configuration read at logon is
            // the one under test, and rows left by other tests are deleted first.
            SqlServerFixture.Exec(cs, "DELETE FROM POP_FBConfig; " +
                "INSERT INTO POP_FBConfig (Type, Data) VALUES (100, '110;0:99.99:0.05:0:10;:9999:0:99:01')");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            RRound rounding = br.Configuration.PriceRounding;
            Assert.Equal(12.35m, rounding.Calculate(12.37m, true));
            Assert.Equal(1199m, rounding.Calculate(1234m, true));
            Assert.Equal(1199m, rounding.Calculate(1201m, true));
            // A price of 10000 gives 0, as a price below the first range does in the later test.
            Assert.Equal(0m, rounding.Calculate(10000m, true));
            // Encode writes the table back with five ranges and fills the unset ones with zeros,
            // so the stored text does not come back unchanged.
            Assert.Equal("110;0:99.99:0.05:0:10;:9999:0:99:01;:0:0:0:00;:0:0:0:00;:0:0:0:00", rounding.Encode());

            // Built and then parsed back, the formula yields operation 3, sign 2 and rounding 1.
            // Evaluated, 12.62 x 0.98 = 12.3676, and the rounding table loaded above brings that
            // to 12.35.
            string text = br.Formula.GetFormulaString(3, 1, "0.98", 2);
            Assert.Equal("ROUND{PRICE*(0.98)}", text);
            br.Formula.SetFormula = text;
            br.Formula.DeparseFormula();
            Assert.Equal(3, br.Formula.OperationIndex);
            Assert.Equal(2, br.Formula.SignIndex);
            Assert.Equal(1, br.Formula.RoundingIndex);
            Assert.Equal(12.35m, br.Formula.GetvalueFromFormula(12.62m));
        }

        [Fact]
        public void PriceRounding_MethodsAndEndings() {
            RRound rounding = SqlServerFixture.LogOn(cs).Configuration.PriceRounding;

            // Only the leading code differs between these loads, and that change alone moves 12.37
            // down to 12.35 or up to 12.40, and 1234 to 1199 or 1299.
            rounding.Load("112;0:99.99:0.05:0:10;:9999:0:99:01");
            Assert.Equal(12.35m, rounding.Calculate(12.37m, true));
            Assert.Equal(12.35m, rounding.Calculate(12.40m, true));
            Assert.Equal(1199m, rounding.Calculate(1234m, true));

            rounding.Load("111;0:99.99:0.05:0:10;:9999:0:99:01");
            Assert.Equal(12.40m, rounding.Calculate(12.37m, true));
            Assert.Equal(1299m, rounding.Calculate(1234m, true));

            rounding.Load("111;0:99.99:0:0.99:01");
            Assert.Equal(12.99m, rounding.Calculate(12.37m, true));

            rounding.Load("110;0:99.99:0:0.99:01");
            Assert.Equal(11.99m, rounding.Calculate(12.37m, true));

            // With no ranges, passing true gives 0 while passing false still gives 11.99, so the
            // second argument decides what an empty table does.
            rounding.Load("010");
            Assert.Equal(0m, rounding.Calculate(12.37m, true));
            Assert.Equal(11.99m, rounding.Calculate(12.37m, false));

            // A table whose first range starts at 5.00 has no range for a lower price.
            rounding.Load("110;5:99.99:0.05:0:10");
            Assert.Equal(0m, rounding.Calculate(2.37m, true));
            Assert.Equal(12.35m, rounding.Calculate(12.37m, true));

            // A machine that writes a decimal comma rounds the same.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // Dispose sets the culture back after this test.
            Assert.Equal(12.35m, rounding.Calculate(12.37m, true));
        }

        [Fact]
        public void Formula_EachFormulaParsedAfresh() {
            Formula formula = SqlServerFixture.LogOn(cs).Formula;

            // The first formula carries rounding and the second must not inherit it, so 200 - 200
            // x 0.1 = 180 comes out unrounded with rounding index 0.
            formula.SetFormula = "ROUND{PRICE*(0.98)}";
            formula.DeparseFormula();
            formula.SetFormula = "PRICE-[PRICE*0.1]";
            formula.DeparseFormula();
            Assert.Equal(1, formula.OperationIndex);
            Assert.Equal(0, formula.RoundingIndex);
            Assert.Equal(180m, formula.GetvalueFromFormula(200m));

            // A bare number parses as operation 0 and returns 5 whatever price goes in.
            formula.SetFormula = "5";
            formula.DeparseFormula();
            Assert.Equal(0, formula.OperationIndex);
            Assert.Equal(5m, formula.GetvalueFromFormula(200m));

            // Division by zero parses with sign index 3 and evaluates to 0 instead of throwing.
            formula.SetFormula = "PRICE/(0)";
            formula.DeparseFormula();
            Assert.Equal(3, formula.SignIndex);
            Assert.Equal(0m, formula.GetvalueFromFormula(200m));
        }
    }
}
