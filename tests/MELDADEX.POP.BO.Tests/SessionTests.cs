/*
 * Checks logon and licence start-up on a BusinessRule built on a bare SessionRMS with no
 * connection string: user "0" with an empty password signs on as administrator, and logon gives up
 * after three tries.
 */
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    public class SessionTests {
        [Fact]
        public void J1_LogOnAndLicence() {
            var br = new BusinessRule(new SessionRMS { Store = new recStore { ID = 1 } });

            Assert.True(br.LogonRequired());
            Assert.Equal(LogonResult.OK, br.Logon("0", ""));
            Assert.True(br.Login.IsAdmin);
            Assert.Equal(0, br.Login.User.ID);

            LicenceParam lp = br.InitLicence();
            Assert.Equal(1020, lp.AppID);
            Assert.Equal(LicenceStatus.TrialDue, lp.Status);
            br.ApplyLicence(lp);
            Assert.False(br.Licence.Registered);
        }

        [Fact]
        public void Logon_FourthTryAborts() {
            var br = new BusinessRule(new SessionRMS());
            br.LogonRequired();
            Assert.Equal(LogonResult.OK, br.Logon());
            Assert.Equal(LogonResult.OK, br.Logon("0", ""));
            Assert.Equal(LogonResult.OK, br.Logon("0", ""));
            // The first three calls succeed, one of them without arguments; the fourth on the same
            // object returns Abort, so the count of tries is kept per BusinessRule.
            Assert.Equal(LogonResult.Abort, br.Logon("0", ""));
        }
    }
}
