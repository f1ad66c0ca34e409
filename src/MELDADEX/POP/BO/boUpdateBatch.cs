/*
 * Records register batch amounts and end-of-shift reports in the store database, then tells the
 * rest of the application that a batch has changed. Each public method opens its own connection
 * and transaction and writes through CommandUpdateBatch. It then reloads the batch and its tender
 * totals with GetBatch inside that same transaction, commits, and only then raises an event on the
 * application session if one was found. The business rule passed in supplies the connection
 * string, store ID and current user for every write. The user's over/short limits decide whether
 * the Z report may proceed before any receipt is built.
 */
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Forms;
using SelneRia.POS.Core.Shared;
using SelneRia.POS.Core.Shared.Utilities;
using SelneRia.POS.Core.Shared.ZipArchive;
using SelneRia.POS.Receipt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace MELDADEX.POP.BO
{
    #region boUpdateBatch

    public class boUpdateBatch
    {
        #region ClassFields

        /// <summary>
        /// Its Session is cast to SessionRMS on every use, so a rule carrying another session type
        /// makes each method throw InvalidCastException before it touches the database.
        /// </summary>
        private BusinessRule rule;
        /// <summary>
        /// Resolved once through the service provider with an as-cast, so it stays null when
        /// GetObject returns null or another type; every event call below checks for that.
        /// </summary>
        private MELDADEX.APP.Core.Shared.ApplicationSession applicationSession;

        #endregion

        #region Constructor

        public boUpdateBatch(BusinessRule br)
        {
            rule = br;
            applicationSession =  MELDADEX.APP.Core.Shared.ServiceProvider.Instance.GetObject(typeof(MELDADEX.APP.Core.Shared.ApplicationSession)) as MELDADEX.APP.Core.Shared.ApplicationSession;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Writes new opening amounts for each tender, moves the batch status forward and publishes
        /// the reloaded batch. The tenders sequence is enumerated three times (the loop and two
        /// sums), so it must yield the same items each time.
        /// </summary>
        public void UpdateOpeningAmount(IEnumerable<MELDADEX.POP.BO.borTenderTotal> tenders, int batchNumber, SelneRia.POS.Core.Shared.Enumerations.BatchStatus batchStatus)
        {
            // If anything throws before Commit, disposing the connection discards the uncommitted
            // transaction, so no tender row or status change is kept and no event fires.
            using (SqlConnection sqlconn = new SqlConnection(((SessionRMS)rule.Session).ConnectionString))
            {
                sqlconn.Open();
                SqlTransaction tran = sqlconn.BeginTransaction();
                foreach (MELDADEX.POP.BO.borTenderTotal tenderTotal in tenders)
                {
                    Hashtable hashTenderTotal = new Hashtable();
                    hashTenderTotal.Add("ID", tenderTotal.ID);
                    hashTenderTotal.Add("OPEN", tenderTotal.NewOpeningAmount);
                    hashTenderTotal.Add("OPENFOREIGN", tenderTotal.NewOpenForeignAmount);
                    hashTenderTotal.Add("STOREID", ((SessionRMS)rule.Session).Store.ID);
                    hashTenderTotal.Add("BATCHNUMBER", batchNumber);
                    hashTenderTotal.Add("OLDOPEN", tenderTotal.Open);
                    hashTenderTotal.Add("OLDOPENFOREIGN", tenderTotal.OpenForeign);
                    hashTenderTotal.Add("TENDERID", tenderTotal.TenderID);
                    hashTenderTotal.Add("TIMESTAMP", tenderTotal.TimeStamp);
                    hashTenderTotal.Add("TENDERTYPE", tenderTotal.TenderType);
                    CommandUpdateBatch.UpdateOpeningAmount(tran, hashTenderTotal);
                }
                // Both totals feed the status update; for example, tenders with new openings of
                // 100 and 50 and previous openings of 80 and 50 send 150 as the new total and 130
                // as the old.
                decimal totalOpenNewValue = tenders.Sum(t => t.NewOpeningAmount);
                decimal totalOpenOldValue = tenders.Sum(t => t.Open);
                // BatchReadyForOpening becomes BatchClosed and BatchOpenOpeningIssued becomes
                // BatchClosedClosingIssued; any other status is passed unchanged as both the new
                // and the old value.
                SelneRia.POS.Core.Shared.Enumerations.BatchStatus newBatchStatus = batchStatus;
                if (batchStatus == SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchReadyForOpening)
                    newBatchStatus = SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchClosed;
                else if (batchStatus == SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchOpenOpeningIssued)
                    newBatchStatus = SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchClosedClosingIssued;
                // Both statuses go through Convert.ToInt16, which throws OverflowException for an
                // enum value outside the short range.
                MELDADEX.RMSPOP.DB.CommandUpdateBatch.UpdateBatchStatusAfterEnteredOpeningAmount(tran, totalOpenNewValue, totalOpenOldValue, Convert.ToInt16(newBatchStatus), Convert.ToInt16(batchStatus), batchNumber);
                // Read before Commit so the snapshot comes from the same transaction that wrote
                // it; it is null if no Batch row has this number, and the event still receives
                // that null.
                var batch = GetBatch(tran, batchNumber);
                tran.Commit();
                // Raised only after Commit, so listeners see amounts that are already stored.
                if (applicationSession != null)
                    applicationSession.RaiseEvent_onOpeningAmountsEdited(batch);
            }
        }

        /// <summary>
        /// Mirrors UpdateOpeningAmount for closing amounts, except that no timestamp is sent with
        /// each tender row; tenders is likewise enumerated three times.
        /// </summary>
        public void UpdateClosingAmount(IEnumerable<MELDADEX.POP.BO.borTenderTotal> tenders, int batchNumber, SelneRia.POS.Core.Shared.Enumerations.BatchStatus batchStatus)
        {
            using (SqlConnection sqlconn = new SqlConnection(((SessionRMS)rule.Session).ConnectionString))
            {
                sqlconn.Open();
                SqlTransaction tran = sqlconn.BeginTransaction();
                foreach (MELDADEX.POP.BO.borTenderTotal tenderTotal in tenders)
                {
                    Hashtable hashTenderTotal = new Hashtable();
                    hashTenderTotal.Add("ID", tenderTotal.ID);
                    hashTenderTotal.Add("CLOSE", tenderTotal.NewClosingAmount);
                    hashTenderTotal.Add("CLOSEFOREIGN", tenderTotal.NewCloseForeignAmount);
                    hashTenderTotal.Add("STOREID", ((SessionRMS)rule.Session).Store.ID);
                    hashTenderTotal.Add("BATCHNUMBER", batchNumber);
                    hashTenderTotal.Add("OLDCLOSE", tenderTotal.Close);
                    hashTenderTotal.Add("OLDCLOSEFOREIGN", tenderTotal.CloseForeign);
                    hashTenderTotal.Add("TENDERID", tenderTotal.TenderID);
                    hashTenderTotal.Add("TENDERTYPE", tenderTotal.TenderType);
                    CommandUpdateBatch.UpdateClosingAmount(tran, hashTenderTotal);
                }
                decimal totalCloseNewValue = tenders.Sum(t => t.NewClosingAmount);
                decimal totalCloseOldValue = tenders.Sum(t => t.Close);
                SelneRia.POS.Core.Shared.Enumerations.BatchStatus newBatchStatus = batchStatus;
                // BatchReadyForClosing becomes BatchOpenOpeningIssued and BatchClosed becomes
                // BatchClosedClosingIssued; other statuses are kept as they are.
                if (batchStatus == SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchReadyForClosing)
                    newBatchStatus = SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchOpenOpeningIssued;
                else if (batchStatus == SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchClosed)
                    newBatchStatus = SelneRia.POS.Core.Shared.Enumerations.BatchStatus.BatchClosedClosingIssued;

                CommandUpdateBatch.UpdateBatchStatusAfterEnteredClosingAmount(tran, totalCloseNewValue, totalCloseOldValue, Convert.ToInt16(newBatchStatus), Convert.ToInt16(batchStatus), batchNumber);
                var batch = GetBatch(tran, batchNumber);
                tran.Commit();
                if (applicationSession != null)
                    applicationSession.RaiseEvent_onClosingAmountsEdited(batch);
            }
        }

        /// <summary>
        /// Loads the batch row and its tender totals through the caller's transaction, so changes
        /// that transaction has not yet committed are visible. Only the first mapped row is used.
        /// When no row matches, the method returns null without reading tender totals.
        /// </summary>
        private MELDADEX.APP.Core.Shared.Contracts.Models.BatchModel GetBatch(SqlTransaction cmd, int batchNumber)
        {
            SqlCommand sqlOpenBatch = new SqlCommand("SELECT * FROM [Batch] WHERE [BatchNumber]=@BatchNumber", cmd.Connection);
            sqlOpenBatch.Transaction = cmd;
            sqlOpenBatch.Parameters.AddWithValue("@BatchNumber", batchNumber);
            SqlDataReader reader = sqlOpenBatch.ExecuteReader();

            var batches = reader.Map<MELDADEX.APP.Core.Shared.Contracts.Models.BatchModel>();
            var batch = batches?.FirstOrDefault();

            // The first reader must be closed before the second command runs, because a connection
            // without multiple active result sets allows only one open reader.
            reader.Close();

            if (batch != null )
            {
                sqlOpenBatch = new SqlCommand("SELECT * FROM [TENDERTOTALS] WHERE [BatchNumber]=@BatchNumber", cmd.Connection);
                sqlOpenBatch.Transaction = cmd;
                sqlOpenBatch.Parameters.AddWithValue("@BatchNumber", batchNumber);
                reader = sqlOpenBatch.ExecuteReader();

                var tenderTotals = reader.Map<MELDADEX.POP.BO.borTenderTotal>();
                // When Map yields null, TenderTotals keeps whatever value the mapped model already
                // had.
                if (tenderTotals != null)
                    batch.TenderTotals = new ObservableCollection<MELDADEX.APP.Core.Shared.Contracts.ITenderTotals>(tenderTotals);

                reader.Close();
            }
            return batch;
        }



        /// <summary>
        /// Builds the X report text and then, in one transaction, logs an order-history row and
        /// stores the receipt as a journal entry that refers to it. It then updates the batch's
        /// last-updated value and reloads the batch. The new journal ID comes back through
        /// journalId.
        /// </summary>
        public string GenerateXReport(int batchNumber, int registerNnumber, out int journalId)
        {
            ReceiptReport xReport = new ReceiptReport();
            string receiptText = xReport.Receipt_GenerateXReport(((SessionRMS)rule.Session).ConnectionString, batchNumber, registerNnumber, rule.Login.User.ID);
            // An empty result stops the method before any connection is opened or row written.
            if (string.IsNullOrEmpty(receiptText))
                throw new ValidationException("Receipt template not found,can not generate report");

            using (SqlConnection sqlconn = new SqlConnection(((SessionRMS)rule.Session).ConnectionString))
            {
                sqlconn.Open();
                SqlTransaction tran = sqlconn.BeginTransaction();
                // The order-history ID becomes the REFID of the journal entry, so the two inserts
                // must run in this order within the same transaction.
                int orderHistoryId = CreateOrderHistory(tran, batchNumber, SelneRia.POS.Core.Shared.Enumerations.TransactionType.BatchMeasurementEntryTransaction);
                journalId = CreateJournalEntry(tran, batchNumber, orderHistoryId, receiptText, MELDADEX.RMSPOP.Forms.TransactionType.BatchMeasurementEntryTransaction);

                // Runs after the journal insert, so the reloaded batch reflects the update and the
                // event carries it.
                CommandUpdateBatch.UpdateBatchLastUpdated(tran, batchNumber);
                var batch = GetBatch(tran, batchNumber);
                tran.Commit();
                if (applicationSession != null)
                    applicationSession.RaiseEvent_OnBatchUpdatedAfterXAndZReports(batch);
            }
            return receiptText;
        }

        /// <summary>
        /// Inserts an order-history row for the current cashier and store, stamped with the local
        /// machine clock, and returns the new row's ID from CommandUpdateBatch.
        /// </summary>
        private int CreateOrderHistory(SqlTransaction sqlTransaction, int batchNumber, SelneRia.POS.Core.Shared.Enumerations.TransactionType tranType)
        {
            // Convert.ToInt16 throws OverflowException if the enum value does not fit in a short.
            short transactionTypeId = Convert.ToInt16(tranType);
            Hashtable hashOrderHistory = new Hashtable();
            hashOrderHistory.Add("BATCHNUMBER", batchNumber);
            hashOrderHistory.Add("TIME", DateTime.Now);
            hashOrderHistory.Add("CASHIERID", rule.Login.User.ID);
            hashOrderHistory.Add("TRANTYPE", transactionTypeId);
            hashOrderHistory.Add("COMMENT", string.Empty);
            hashOrderHistory.Add("REASONCODEID", 0);
            hashOrderHistory.Add("STOREID", ((SessionRMS)rule.Session).Store.ID);
            int orderHistoryID = CommandUpdateBatch.CreateNonTenderedTranEntry(sqlTransaction, hashOrderHistory);
            return orderHistoryID;
        }

        /// <summary>
        /// Inserts a journal entry for the current cashier and store; refId carries the link to the
        /// order-history row, while the ORDERHISTORYID column is written as 0.
        /// </summary>
        private int CreateJournalEntry(SqlTransaction sqlTransaction, int batchNumber, int refId, string text,  MELDADEX.RMSPOP.Forms.TransactionType tranType)
        {
            short transactionTypeId = Convert.ToInt16(tranType);
            Hashtable hashJournalEntry = new Hashtable();
            hashJournalEntry.Add("STOREID", ((SessionRMS)rule.Session).Store.ID);
            hashJournalEntry.Add("BATCHNUMBER", batchNumber);
            hashJournalEntry.Add("TRANTYPE", transactionTypeId);
            hashJournalEntry.Add("REFID", refId);
            hashJournalEntry.Add("ORDERHISTORYID", 0);
            hashJournalEntry.Add("CASHIERID", rule.Login.User.ID);
            hashJournalEntry.Add("CUSTOMERID", 0);
            // The text is compressed first and the compressed output is then encrypted; the result
            // is stored in RECEIPTTEXT, RECEIPTTEXTCOMPRESSED is left null and COMPRESSED is 0.
            hashJournalEntry.Add("RECEIPTTEXT", Cryptographer.Encrypt(ZipArchive.Compress(text)));
            hashJournalEntry.Add("RECEIPTTEXTCOMPRESSED", System.DBNull.Value);
            hashJournalEntry.Add("COMPRESSED", 0);
            int journalID = CommandUpdateBatch.CreateJournalEntry(sqlTransaction, hashJournalEntry);
            return journalID;
        }

        /// <summary>
        /// Checks the current user's over/short limit, then builds the Z report and, in one
        /// transaction, writes the order-history and journal rows, updates the batch status and
        /// reloads the batch. A limit breach throws ValidationException before any receipt is built
        /// or any row is written.
        /// </summary>
        public string GenerateZreport(int batchNumber, decimal closingTotal, decimal overShortAmount, int registerNnumber, out int journalId)
        {
            bool maxLimitEx = false;
            string overShortStr = string.Empty;
            ReceiptReport zReport = new ReceiptReport();
            Int16 overShortLimitType = rule.Login.User.OverShortLimitType;
            // Limit types other than 1 and 2 skip both checks and go straight to building the
            // receipt.
            switch (overShortLimitType)
            {
                case 2://Percentage
                    if (overShortAmount != 0)
                    {
                        // Zero over/short skips the percentage check entirely. The percentage is
                        // the over/short's share of the closing total, negative for a shortage
                        // (infinite when nothing was counted, which exceeds any limit).
                        double percent = (double)overShortAmount / (double)closingTotal * 100;
                        // Example: a shortage of -30 on a closing total of 600 gives -5 percent;
                        // with a limit of 3, the value 5 exceeds it and the batch cannot close. An
                        // overage of 12 on 600 gives 2 percent and passes.
                        if (overShortAmount < decimal.Zero && -percent > rule.Login.User.MaxOverShortPercent)
                        {
                            maxLimitEx = true;
                            overShortStr = MELDADEX.APP.Resources.AppResource.LBL_SHORT1;
                        }
                        else
                        {
                            // A shortage within the limit also reaches this branch, but its
                            // negative percent stays below any limit that is zero or more.
                            if (percent > rule.Login.User.MaxOverShortPercent)
                            {
                                maxLimitEx = true;
                                overShortStr = MELDADEX.APP.Resources.AppResource.LBL_OVER1;
                            }
                        }
                    }
                    if (maxLimitEx)
                        throw new ValidationException(string.Format(MELDADEX.APP.Resources.AppResource.MSG_CANNOT_CLOSE_BATCH_OVERSHORT_LIMIT_EXCEED, overShortStr, string.Format("{0}%", overShortAmount), string.Format("{0}%", rule.Login.User.MaxOverShortPercent)));
                    break;
                case 1://Amount
                    // Example: with a limit of 25, a shortage of -40 exceeds it because 40 > 25;
                    // an overage of exactly 25 passes because the comparison is strict.
                    if (overShortAmount < decimal.Zero && Math.Abs(overShortAmount) > rule.Login.User.MaxOverShortAmount)
                    {
                        overShortStr = MELDADEX.APP.Resources.AppResource.LBL_SHORT1;
                        maxLimitEx = true;
                    }
                    else
                    {
                        if (overShortAmount > rule.Login.User.MaxOverShortAmount)
                        {
                            overShortStr = MELDADEX.APP.Resources.AppResource.LBL_OVER1;
                            maxLimitEx = true;
                        }
                    }
                    // The amount and limit in the message use the currency format of the current
                    // culture.
                    if (maxLimitEx)
                        throw new ValidationException(string.Format(MELDADEX.APP.Resources.AppResource.MSG_CANNOT_CLOSE_BATCH_OVERSHORT_LIMIT_EXCEED, overShortStr, string.Format("{0:c}", overShortAmount), string.Format("{0:c}", rule.Login.User.MaxOverShortAmount)));
                    break;
            }


            // Generated after the limit check and before the transaction, so an empty result stops
            // the method without any write.
            string receiptText = zReport.Receipt_GenerateZReport(((SessionRMS)rule.Session).ConnectionString, batchNumber, registerNnumber, rule.Login.User.ID);
            if (string.IsNullOrEmpty(receiptText))
                throw new ValidationException("Receipt template not found,can not generate report");

            using (SqlConnection sqlconn = new SqlConnection(((SessionRMS)rule.Session).ConnectionString))
            {
                sqlconn.Open();
                SqlTransaction tran = sqlconn.BeginTransaction();
                // The order-history row uses the same measurement-entry type as the X report,
                // while the journal entry below is typed as a register close.
                int orderHistoryId = CreateOrderHistory(tran, batchNumber, SelneRia.POS.Core.Shared.Enumerations.TransactionType.BatchMeasurementEntryTransaction);
                journalId = CreateJournalEntry(tran, batchNumber, orderHistoryId, receiptText, MELDADEX.RMSPOP.Forms.TransactionType.BatchRegisterCloseTransaction);

                // Only the batch number is passed, so the resulting status is decided inside
                // CommandUpdateBatch.
                CommandUpdateBatch.UpdateBatchStatus(tran, batchNumber);
                // Reloaded inside the transaction so the event published after Commit carries the
                // updated status.
                var batch = GetBatch(tran, batchNumber);
                tran.Commit();
                if (applicationSession != null)
                    applicationSession.RaiseEvent_OnBatchUpdatedAfterXAndZReports(batch);
            }
            return receiptText;
        }

        /// <summary>
        /// Builds the ZZ receipt through ReceiptReport for the batch, register and current user,
        /// using the session's connection string.
        /// </summary>
        public void GenerateZZReport(int batchNumber, int registerNnumber)
        {
            ReceiptReport zzReport = new ReceiptReport();
            string receiptText = zzReport.Receipt_GenerateZZReport(((SessionRMS)rule.Session).ConnectionString, batchNumber, registerNnumber, rule.Login.User.ID);
        }
        #endregion
    }
    #endregion
}
