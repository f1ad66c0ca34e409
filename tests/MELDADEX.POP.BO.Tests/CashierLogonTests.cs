/*
 * Logs cashiers on through BusinessRule on the shared database fixture. One test checks that a
 * known cashier's stored fields reach Login.User and that Init then succeeds; the other checks
 * that an unknown number aborts the logon.
 */
using System;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class CashierLogonTests {
        private readonly string cs;

        public CashierLogonTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(CashierLogonTests));
        }

        private BusinessRule NewRule() {
            var br = new BusinessRule(new SessionRMS { ConnectionString = cs, Store = new recStore { ID = 1 } });
            br.LogonRequired();
            return br;
        }

        [Fact]
        public void J1_CashierLogon() {
            int id = Convert.ToInt32(SqlServerFixture.Exec(cs, "INSERT INTO Cashier (Number, Name, SecurityLevel, Privileges, MaxOverShortAmount) " +
                "VALUES ('1001', 'Ann Clerk', 2, 4, 25.5); SELECT SCOPE_IDENTITY()"));
            BusinessRule br = NewRule();

            // The password text is expected not to matter: logon succeeds by cashier ID alone.
            Assert.Equal(LogonResult.OK, br.Logon(id.ToString(), "not checked"));
            Assert.Equal(id, br.Login.User.ID);
            Assert.Equal("1001", br.Login.User.Number);
            Assert.Equal("Ann Clerk", br.Login.User.Name);
            Assert.Equal(4, br.Login.User.Privileges);
            Assert.Equal(25.5m, br.Login.User.MaxOverShortAmount);
            Assert.False(br.Login.IsAdmin);
            Assert.True(br.Init());
        }

        [Fact]
        public void Logon_UnknownCashierAborts() {
            BusinessRule br = NewRule();
            // No Cashier row is expected to have ID 9999, so the logon returns Abort rather than
            // throwing.
            Assert.Equal(LogonResult.Abort, br.Logon("9999", ""));
        }
    }
}
