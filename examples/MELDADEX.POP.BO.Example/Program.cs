/*
 * Runs the library's start-up sequence against one store database and prints what it sets up. It
 * builds a session for store 1 from the first argument or a local default connection string, logs
 * on only when the business rule asks for it, and applies the licence. It then calls Init before
 * any configuration is read. On an empty POP_Mask table it saves the default masks in a
 * transaction, then prints the next purchase order number.
 */
using System;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;
using MELDADEX.POP.BO;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO.Example {
    /// <summary>
    /// Does the host program's part: the session for a store, log-on and licence; then uses the library.
    /// Usage: MELDADEX.POP.BO.Example.exe [connection string] [cashier number]
    /// </summary>
    internal static class Program {
        private static int Main(string[] args) {
            var session = new SessionRMS {
                ConnectionString = args.Length > 0 ? args[0] : "Server=127.0.0.1,14330;Initial Catalog=RMS;User ID=sa;Password=sa;Encrypt=false",
                Store = new recStore { ID = 1 }
            };
            var br = new BusinessRule(session);

            // Short-circuit: Logon runs only when LogonRequired returns true. The cashier number
            // defaults to "0" and the password is always empty.
            if (br.LogonRequired() && br.Logon(args.Length > 1 ? args[1] : "0", string.Empty) != LogonResult.OK) {
                Console.WriteLine("Log-on refused.");
                return 1;
            }
            br.ApplyLicence(br.InitLicence());
            Console.WriteLine("User: {0} (ID {1}, administrator: {2})", br.Login.User.Name, br.Login.User.ID, br.Login.IsAdmin);
            Console.WriteLine("Licence: {0}, registered: {1}", br.Licence.Status, br.Licence.Registered);

            if (!br.Init()) {
                Console.WriteLine("Init failed.");
                return 1;
            }
            Console.WriteLine("Initialised: purchase order mask {0}, price rounding method {1}",
                br.Configuration.objMaskPurchase.MaskS, br.Configuration.PriceRounding.Method);

            // A new database has no masks yet: store the defaults that Init prepared.
            using (var cn = new SqlConnection(session.ConnectionString)) {
                cn.Open();
                if (Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM POP_Mask", cn).ExecuteScalar()) == 0) {
                    // SaveMask writes inside this transaction. If it throws, Commit is skipped and
                    // disposing the connection rolls the work back.
                    SqlTransaction tran = cn.BeginTransaction();
                    br.Configuration.SaveMask(tran);
                    tran.Commit();
                }
            }
            Console.WriteLine("Next purchase order number: {0}",
                br.Configuration.GetNewOrderNumber(MaskOrderType.PurchaseOrder, null, null, false));
            return 0;
        }
    }
}
