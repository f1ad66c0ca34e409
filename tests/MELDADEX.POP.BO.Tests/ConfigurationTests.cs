/*
 * Tests Configuration on the shared database fixture: order numbering from POP_Mask and POD_Order
 * rows, building mask strings, loading and saving back-office option rows, and the database
 * backup. Each test first deletes the tables it checks, so its expected values hold whichever test
 * of the class ran before. Saves that take a SqlTransaction get one opened and committed by the
 * test; the other loaders and savers are called directly and checked through their bool results
 * and a fresh logon.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using MELDADEX.POP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    [Collection("SqlServer")]
    public class ConfigurationTests {
        private readonly string cs;

        public ConfigurationTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(ConfigurationTests));
        }

        /// <summary>
        /// The transaction is committed explicitly because disposing an uncommitted SqlTransaction
        /// rolls it back, which would discard the masks.
        /// </summary>
        private static void SaveMask(string cs, Configuration config) {
            using (var cn = new SqlConnection(cs)) {
                cn.Open();
                using (SqlTransaction tran = cn.BeginTransaction()) {
                    config.SaveMask(tran);
                    tran.Commit();
                }
            }
        }

        [Fact]
        public void J3_DocumentNumbering() {
            // Clears masks and orders so numbering starts from nothing, whatever rows other tests
            // in this class left behind.
            SqlServerFixture.Exec(cs, "DELETE FROM POP_Mask; DELETE FROM POD_Order");
            int departmentID = Convert.ToInt32(SqlServerFixture.Exec(cs, "INSERT INTO Department (Code, Name) VALUES ('DEP', 'Dairy'); SELECT SCOPE_IDENTITY()"));
            int categoryID = Convert.ToInt32(SqlServerFixture.Exec(cs, "INSERT INTO Category (Code, Name) VALUES ('CAT', 'Cheese'); SELECT SCOPE_IDENTITY()"));
            int itemID = Convert.ToInt32(SqlServerFixture.Exec(cs,
                $"INSERT INTO Item (ItemLookupCode, DepartmentID, CategoryID) VALUES ('ITEM1', {departmentID}, {categoryID}); SELECT SCOPE_IDENTITY()"));
            // One pooled connection: a call that kept its connection open would make the next one fail.
            BusinessRule br = SqlServerFixture.LogOn(cs + ";Max Pool Size=1;Connect Timeout=3");
            Configuration config = br.Configuration;

            // No POP_Mask rows: the store mask C1SISN starts at 1; SaveMask then writes all five masks.
            Assert.Equal("PO00100000001", config.GetNewOrderNumber(MaskOrderType.PurchaseOrder, null, null, false));
            SaveMask(cs, config);
            Assert.Equal(5L, Convert.ToInt64(SqlServerFixture.Exec(cs, "SELECT COUNT(*) FROM POP_Mask")));
            Assert.Equal("CI", SqlServerFixture.Exec(cs, "SELECT Constant1 FROM POP_Mask WHERE Type = 4"));
            // StartNumber 2 for Type 0 is one past the number 1 that GetNewOrderNumber just handed
            // out.
            Assert.Equal(2L, Convert.ToInt64(SqlServerFixture.Exec(cs, "SELECT StartNumber FROM POP_Mask WHERE Type = 0")));

            config.Mask = "C1-SN-CC-DC-IC-CA-PR";
            config.MaskSeparator = "-";
            config.Constant1 = "BB";
            // The expected strings show the mask parts in order: BB, the sequence (1 when 0 is
            // passed, 42 when 42 is passed), the category code, the department code, the item
            // lookup code, then the two strings passed in.
            Assert.Equal("BB-1-CAT-DEP-ITEM1-ACC-9.99", config.GetNewMask(0, itemID, "ACC", "9.99"));
            Assert.Equal("BB-42-CAT-DEP-ITEM1-ACC-9.99", config.GetNewMask(42, itemID, "ACC", "9.99"));
            using (var cn = new SqlConnection(cs)) {
                cn.Open();
                Assert.Equal(2, config.GetNewSequenceNumber(cn));
            }
        }

        [Fact]
        public void GetNewOrderNumber_ContinuesItsDocTypeAndSkipsUsedNumbers() {
            // DocType 0 holds number 42, DocTypes 1 and 5 hold 77 and 43, and only mask Type 2 has
            // a stored row, with a StartNumber of 500 and a '-' separator.
            SqlServerFixture.Exec(cs, "DELETE FROM POP_Mask; DELETE FROM POD_Order; " +
                "INSERT INTO POD_Order (DocType, Number) VALUES (0, 'PO00100000042'); " +
                "INSERT INTO POD_Order (DocType, Number) VALUES (1, 'PO00100000077'); " +
                "INSERT INTO POD_Order (DocType, Number) VALUES (5, 'PO00100000043'); " +
                "INSERT INTO POP_Mask (Type, Seperator, StartNumber) VALUES (2, '-', 500)");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            Configuration config = br.Configuration;

            // Highest purchase order 42 (DocType 0 only), 43 is taken by another DocType: 44.
            Assert.Equal("PO00100000044", config.GetNewOrderNumber(MaskOrderType.PurchaseOrder, null, null, false));
            // StartNo is left at 45, one past the 44 just issued.
            Assert.Equal(45, config.objMaskPurchase.StartNo);
            // No transfer-out number yet: the stored StartNumber, with the stored separator between the parts.
            Assert.Equal("TO-001-00000500", config.GetNewOrderNumber(MaskOrderType.TransferOut, null, null, false));
        }

        [Fact]
        public void J4_BackOfficeOptions() {
            // One RRBB_Configuration row holds all buy-back options as XML. The test expects
            // PriceRounding.Method 2 from RoundingData "112", and later Method 1 after "101" is
            // saved.
            SqlServerFixture.Exec(cs, "DELETE FROM RRBB_Configuration; DELETE FROM RRUD_Configuration; DELETE FROM POP_FBConfig; " +
                "INSERT INTO RRBB_Configuration (Options) VALUES ('<Configuration><Options><EnableRRBuyBack>True</EnableRRBuyBack>" +
                "<CreditTenderTypeID>4</CreditTenderTypeID><Mask>C1SN</Mask><Constant1>BB</Constant1>" +
                "<RoundingData>112</RoundingData></Options></Configuration>')");
            BusinessRule br = SqlServerFixture.LogOn(cs);
            Configuration config = br.Configuration;

            Assert.True(config.LoadConfigurationOptionsBB());
            Assert.True(config.EnableRRBuyBack);
            Assert.Equal(4, config.CreditTenderTypeID);
            Assert.Equal("BB", config.Constant1);
            Assert.Equal(2, config.PriceRounding.Method);

            // Each save twice: the first inserts the row, the second updates it.
            for (int i = 0; i < 2; i++) {
                config.RoundingData = i == 0 ? "112" : "101";
                using (var cn = new SqlConnection(cs)) {
                    cn.Open();
                    using (SqlTransaction tran = cn.BeginTransaction()) {
                        Assert.True(config.SaveFBRoundingConfig(tran));
                        tran.Commit();
                    }
                }
                config.EnableRRFranPOToInvoice = i == 1;
                Assert.True(config.SaveConfigurationFranPOToInvoice());
                config.IsEnableUnidose = i == 1;
                config.intBreakAwayItemsReason = 7 + i;
                Assert.True(config.SaveUnidoseConfigurationOptions());
            }
            // After two rounds of saves, the test expects two POP_FBConfig rows but only one
            // RRUD_Configuration row. The RRBB_Configuration options written by the setup must
            // still be present.
            Assert.Equal(2L, Convert.ToInt64(SqlServerFixture.Exec(cs, "SELECT COUNT(*) FROM POP_FBConfig")));
            Assert.Equal(1L, Convert.ToInt64(SqlServerFixture.Exec(cs, "SELECT COUNT(*) FROM RRUD_Configuration")));
            Assert.Contains("<EnableRRBuyBack>", Convert.ToString(SqlServerFixture.Exec(cs, "SELECT Options FROM RRBB_Configuration")));

            // A new logon reloads from the database, so these values come from the second round of
            // saves: "101" gives Method 1, both flags are true, and the reason is 7 + 1 = 8.
            Configuration reloaded = SqlServerFixture.LogOn(cs).Configuration;
            Assert.Equal(1, reloaded.PriceRounding.Method);
            Assert.True(reloaded.LoadConfigurationOptionsFranPOToInvoice());
            Assert.True(reloaded.EnableRRFranPOToInvoice);
            Assert.True(reloaded.LoadUnidoseConfigurationOptions());
            Assert.True(reloaded.IsEnableUnidose);
            Assert.Equal(8, reloaded.intBreakAwayItemsReason);
        }

        [Fact]
        public void OptionLoaders_WithoutRows() {
            SqlServerFixture.Exec(cs, "DELETE FROM RRBB_Configuration; DELETE FROM RRUD_Configuration; DELETE FROM POP_FBConfig");
            // One pooled connection, as in J3_DocumentNumbering.
            Configuration config = SqlServerFixture.LogOn(cs + ";Max Pool Size=1;Connect Timeout=3").Configuration;

            // Without rows, the buy-back and FranPOToInvoice loaders return false, while the
            // Unidose loader still returns true and leaves the reason at -1.
            Assert.False(config.LoadConfigurationOptionsBB());
            Assert.False(config.LoadConfigurationOptionsFranPOToInvoice());
            Assert.True(config.LoadUnidoseConfigurationOptions());
            Assert.Equal(-1, config.intBreakAwayItemsReason);
        }

        [Fact]
        public void J8_DatabaseBackup() {
            SqlServerFixture.Exec(cs, "INSERT INTO POA_PayTerm (Code, Name) VALUES ('BAK', 'Backed up')");
            // A GUID in the file name keeps separate runs from colliding, and the finally block
            // deletes the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "popbo-backup-" + Guid.NewGuid().ToString("N") + ".bak");
            boBackupDatabase backup = SqlServerFixture.LogOn(cs).Activator.BackupDatabase();
            try {
                // BACKUP reports no row count, so the data layer's int is -1, as on SQL Server.
                Assert.Equal(-1, backup.BackupDatabase(path));
                string content = Encoding.ASCII.GetString(File.ReadAllBytes(path));
                // The backup is expected to be a SQLite database file containing the row inserted
                // above.
                Assert.StartsWith("SQLite format 3", content);
                Assert.Contains("Backed up", content);
            }
            finally {
                File.Delete(path);
            }
            // A target inside a folder that does not exist must surface as a SqlException.
            Assert.Throws<SqlException>(() => backup.BackupDatabase(Path.Combine(path, "missing", "x.bak")));
        }
    }
}
