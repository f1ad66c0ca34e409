using System;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class LookupTests {
        private readonly string cs;

        public LookupTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(LookupTests));
        }

        [Fact]
        public void J9_PayTermLookup() {
            SqlServerFixture.Exec(cs, "DELETE FROM POA_PayTerm; " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('N30', 'Net 30 days', 1); " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('N30B', 'Net 30 days [B]', 0); " +
                "INSERT INTO POA_PayTerm (Code, Name, Inactive) VALUES ('COD', 'Cash on delivery', 0)");
            BusinessRule br = SqlServerFixture.LogOn(cs);

            Tuple<int, string, string> byCode = br.DbRul.Record.ExtractPaymentTerm("n30");
            Assert.Equal("N30B", byCode.Item2);
            Assert.Equal("Net 30 days [B]", byCode.Item3);
            Assert.Equal("COD", br.DbRul.Record.ExtractPaymentTerm("cash").Item2);
            Assert.Null(br.DbRul.Record.ExtractPaymentTerm("EOM"));
        }
    }
}
