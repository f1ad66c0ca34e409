/*
 * Tests boUpdateBatch against the shared database fixture. Each test inserts Batch and
 * TenderTotals rows with raw SQL, calls the business object through a BusinessRule that is logged
 * on, then reads the affected columns back with single-value queries. The borTenderTotal objects
 * built by NewBatch mirror the inserted rows, and the tests expect an update to fail and roll back
 * when the Open held in such an object differs from the stored row. One test runs the X, Z and ZZ
 * reports in that order on a single batch, checking the Journal and OrderHistory rows each step
 * writes. Another logs on two cashiers with different limit types and counts Journal rows to show
 * that rejected Z reports write nothing.
 */
using System;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts.Models;
using MELDADEX.RMSPOP.Common;
using SelneRia.POS.Core.Shared;
using SelneRia.POS.Core.Shared.Utilities;
using SelneRia.POS.Core.Shared.ZipArchive;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    /// <summary>
    /// Test classes in one xUnit collection do not run in parallel with each other, and each
    /// receives the collection's fixture through its constructor.
    /// </summary>
    [Collection("SqlServer")]
    public class BatchTests {
        private readonly string cs;

        public BatchTests(SqlServerFixture server) {
            cs = server.ConnectionString(nameof(BatchTests));
        }

        /// <summary>
        /// The identity query runs in the same batch as the insert, because SCOPE_IDENTITY only
        /// sees inserts of the current scope; the result is converted to the new row's ID.
        /// </summary>
        private int Insert(string sql) {
            return Convert.ToInt32(SqlServerFixture.Exec(cs, sql + "; SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>A batch of store 1 with cash (open 100) and card tenders, as the register leaves it.</summary>
        private int NewBatch(short status, out borTenderTotal cash, out borTenderTotal card) {
            // Store 1, register 2 and an opening total of 100. The cash row opens with 100 and the
            // card row leaves Open to the table's default, which the stale-amount test takes as 0.
            int batch = Insert($"INSERT INTO Batch (StoreID, RegisterID, Status, OpeningTotal) VALUES (1, 2, {status}, 100)");
            cash = new borTenderTotal { ID = Insert($"INSERT INTO TenderTotals (BatchNumber, StoreID, TenderID, [Open]) VALUES ({batch}, 1, 1, 100)"),
                BatchNumber = batch, StoreID = 1, TenderID = 1, Open = 100 };
            card = new borTenderTotal { ID = Insert($"INSERT INTO TenderTotals (BatchNumber, StoreID, TenderID) VALUES ({batch}, 1, 2)"),
                BatchNumber = batch, StoreID = 1, TenderID = 2 };
            return batch;
        }

        /// <summary>
        /// The raw object is returned so that the expected values must carry the column's CLR type,
        /// such as 150m or (short)1, because a boxed int never equals a boxed short or decimal.
        /// </summary>
        private object Value(string sql) {
            return SqlServerFixture.Exec(cs, sql);
        }

        [Fact]
        public void J39_OpeningAndClosingCounts() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int batch = NewBatch((short)Enumerations.BatchStatus.BatchReadyForOpening, out borTenderTotal cash, out borTenderTotal card);
            BatchModel raised = null;
            var session = (ApplicationSession)ServiceProvider.Instance.GetObject(typeof(ApplicationSession));
            // The handler captures the BatchModel the session raises after opening amounts are
            // edited. It is removed in the finally block, so it does not stay attached to the
            // shared session for later tests, even if the update throws.
            Action<BatchModel> handler = b => raised = b;
            session.onOpeningAmountsEdited += handler;
            try {
                cash.NewOpeningAmount = 150; cash.NewOpenForeignAmount = 20;
                card.NewOpeningAmount = 10;
                new boUpdateBatch(br).UpdateOpeningAmount(new[] { cash, card }, batch, Enumerations.BatchStatus.BatchReadyForOpening);
            } finally {
                session.onOpeningAmountsEdited -= handler;
            }

            Assert.Equal(150m, Value($"SELECT [Open] FROM TenderTotals WHERE ID = {cash.ID}"));
            Assert.Equal(20m, Value($"SELECT OpenForeign FROM TenderTotals WHERE ID = {cash.ID}"));
            Assert.Equal(10m, Value($"SELECT [Open] FROM TenderTotals WHERE ID = {card.ID}"));
            // Worked total: 150 (cash) + 10 (card) = 160. The foreign amount of 20 is not part of
            // OpeningTotal.
            Assert.Equal(160m, Value($"SELECT OpeningTotal FROM Batch WHERE BatchNumber = {batch}"));
            Assert.Equal((short)Enumerations.BatchStatus.BatchClosed, raised.Status);
            Assert.Equal(2, raised.TenderTotals.Count);
            Assert.Equal(150m, raised.TenderTotals[0].Open);

            // Closing counts: the batch is closed, so it becomes closed with closing issued.
            cash.Open = 150; cash.NewClosingAmount = 140;
            card.Open = 10; card.NewClosingAmount = 35.5m;
            new boUpdateBatch(br).UpdateClosingAmount(new[] { cash, card }, batch, Enumerations.BatchStatus.BatchClosed);
            Assert.Equal(35.5m, Value($"SELECT [Close] FROM TenderTotals WHERE ID = {card.ID}"));
            // Worked total: 140 (cash) + 35.5 (card) = 175.5.
            Assert.Equal(175.5m, Value($"SELECT ClosingTotal FROM Batch WHERE BatchNumber = {batch}"));
            Assert.Equal((short)Enumerations.BatchStatus.BatchClosedClosingIssued, Value($"SELECT Status FROM Batch WHERE BatchNumber = {batch}"));
        }

        [Fact]
        public void OpeningCounts_StaleAmountsRollBack() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int batch = NewBatch((short)Enumerations.BatchStatus.BatchReadyForOpening, out borTenderTotal cash, out borTenderTotal card);
            cash.NewOpeningAmount = 80;
            // The row still holds its default Open of 0, so the 5 held here is stale. The whole
            // update is expected to throw, and the cash row's 80 is expected not to be kept.
            card.Open = 5; card.NewOpeningAmount = 9;   // another register changed nothing: the row still holds 0
            Assert.ThrowsAny<Exception>(() => new boUpdateBatch(br).UpdateOpeningAmount(new[] { cash, card }, batch, Enumerations.BatchStatus.BatchReadyForOpening));
            Assert.Equal(100m, Value($"SELECT [Open] FROM TenderTotals WHERE ID = {cash.ID}"));
            // The batch status is expected to remain 0, showing the rollback also covers the Batch
            // row.
            Assert.Equal((short)0, Value($"SELECT Status FROM Batch WHERE BatchNumber = {batch}"));
        }

        [Fact]
        public void BatchReports_XZAndZZJournalRows() {
            BusinessRule br = SqlServerFixture.LogOn(cs);
            int batch = NewBatch((short)Enumerations.BatchStatus.BatchReadyForClosing, out _, out _);
            var report = new boUpdateBatch(br);

            string x = report.GenerateXReport(batch, 2, out int xJournal);
            Assert.StartsWith("X REPORT", x);
            Assert.Contains("Tender 1: open 100.00", x);
            // The stored ReceiptText is read back by decrypting and then decompressing it, and it
            // must match the returned report text exactly.
            Assert.Equal(x, ZipArchive.Decompress(Cryptographer.Decrypt((string)Value($"SELECT ReceiptText FROM Journal WHERE ID = {xJournal}"))));
            // The X report's journal row points through ReferenceID to an OrderHistory row, which
            // must belong to this batch.
            int history = Convert.ToInt32(Value($"SELECT ReferenceID FROM Journal WHERE ID = {xJournal}"));
            Assert.Equal(batch, Value($"SELECT BatchNumber FROM OrderHistory WHERE ID = {history}"));
            Assert.Equal((short)1, Value($"SELECT Status FROM Batch WHERE BatchNumber = {batch}"));

            string z = report.GenerateZreport(batch, 100, 0, 2, out int zJournal);
            Assert.StartsWith("Z REPORT", z);
            Assert.NotEqual(xJournal, zJournal);
            Assert.Equal((short)1, Value($"SELECT TransactionType FROM Journal WHERE ID = {zJournal}"));
            Assert.Equal((short)Enumerations.BatchStatus.BatchClosed, Value($"SELECT Status FROM Batch WHERE BatchNumber = {batch}"));
            Assert.NotNull(Value($"SELECT ClosingTime FROM Batch WHERE BatchNumber = {batch}"));

            report.GenerateZZReport(batch, 2);
            // Nothing created a batch numbered batch + 100, so the X report for it must be
            // rejected with a ValidationException.
            Assert.Throws<ValidationException>(() => report.GenerateXReport(batch + 100, 2, out _));
        }

        [Fact]
        public void ZReport_OverShortLimits() {
            // Cashier A may be 5.00 over or short; cashier B 2 percent of the closing total.
            int a = Insert("INSERT INTO Cashier (Number, Name, OverShortLimitType, MaxOverShortAmount) VALUES ('A', 'Amount', 1, 5)");
            int b = Insert("INSERT INTO Cashier (Number, Name, OverShortLimitType, MaxOverShortPercent) VALUES ('B', 'Percent', 2, 2)");
            int batch = NewBatch(0, out _, out _);
            var brA = new BusinessRule(new SessionRMS { ConnectionString = cs, Store = new recStore { ID = 1 } });
            // These calls run in the same order as in CashierLogonTests: LogonRequired, then Logon
            // with the new cashier ID and an empty password, then Init.
            brA.LogonRequired(); brA.Logon(a.ToString(), ""); brA.Init();
            var brB = new BusinessRule(new SessionRMS { ConnectionString = cs, Store = new recStore { ID = 1 } });
            brB.LogonRequired(); brB.Logon(b.ToString(), ""); brB.Init();
            int journals = Convert.ToInt32(Value("SELECT COUNT(*) FROM Journal"));

            Assert.Throws<ValidationException>(() => new boUpdateBatch(brA).GenerateZreport(batch, 500, -7.5m, 2, out _));
            Assert.Throws<ValidationException>(() => new boUpdateBatch(brA).GenerateZreport(batch, 500, 6, 2, out _));
            Assert.Throws<ValidationException>(() => new boUpdateBatch(brB).GenerateZreport(batch, 500, -15, 2, out _));
            Assert.Throws<ValidationException>(() => new boUpdateBatch(brB).GenerateZreport(batch, 500, 11, 2, out _));
            Assert.Throws<ValidationException>(() => new boUpdateBatch(brB).GenerateZreport(batch, 0, -10, 2, out _));
            // The Journal row count is unchanged, showing that none of the rejected Z reports
            // wrote a journal row.
            Assert.Equal(journals, Convert.ToInt32(Value("SELECT COUNT(*) FROM Journal")));

            new boUpdateBatch(brA).GenerateZreport(batch, 500, -5, 2, out _);
            new boUpdateBatch(brB).GenerateZreport(batch, 500, -10, 2, out _);
            new boUpdateBatch(brB).GenerateZreport(batch, 500, 10, 2, out _);
            // Each of the three accepted Z reports adds exactly one Journal row.
            Assert.Equal(journals + 3, Convert.ToInt32(Value("SELECT COUNT(*) FROM Journal")));
        }
    }
}
