/*
 * Writes register batch data inside a transaction that the caller owns: tender opening and closing
 * amounts, batch totals and status, and order history and journal rows. The tender and batch-total
 * updates repeat the values read earlier in their WHERE clause. They throw DBConcurrencyException
 * unless exactly one row changes, and the caller then rolls back. Input comes from Hashtables
 * keyed by upper-case names. Every command runs on tr.Connection, so the transaction must still be
 * open.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SelneRia.POS.Core.Shared;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>Register batch updates (Batch, TenderTotals, OrderHistory, Journal) within the caller's transaction.</summary>
    public static class CommandUpdateBatch {
        /// <summary>
        /// Writes a tender's new opening amounts. The row must still hold the amounts (and the timestamp, when one
        /// is given) that were read, or DBConcurrencyException is thrown and the caller's transaction is not committed.
        /// </summary>
        public static void UpdateOpeningAmount(SqlTransaction tr, Hashtable values) {
            // The timestamp check is optional. "as byte[]" gives null when the key is missing or
            // holds another type, and the DBTimeStamp condition is then left out of the WHERE
            // clause.
            byte[] stamp = values["TIMESTAMP"] as byte[];
            // Putting the old amounts in the WHERE clause makes this an optimistic check: if
            // another user changed Open or OpenForeign after the read, no row matches.
            SqlCommand cmd = new SqlCommand(@"UPDATE [TenderTotals] SET [Open] = @Open, [OpenForeign] = @OpenForeign
                WHERE [ID] = @ID AND [StoreID] = @StoreID AND [BatchNumber] = @BatchNumber AND [TenderID] = @TenderID
                AND [Open] = @OldOpen AND [OpenForeign] = @OldOpenForeign" + (stamp == null ? "" : " AND [DBTimeStamp] = @TimeStamp"), tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Open", values["OPEN"]);
            cmd.Parameters.AddWithValue("@OpenForeign", values["OPENFOREIGN"]);
            cmd.Parameters.AddWithValue("@OldOpen", values["OLDOPEN"]);
            cmd.Parameters.AddWithValue("@OldOpenForeign", values["OLDOPENFOREIGN"]);
            // The parameter is typed as Timestamp so the rowversion bytes are compared as binary.
            if (stamp != null)
                cmd.Parameters.Add("@TimeStamp", SqlDbType.Timestamp).Value = stamp;
            // ExecuteTender adds the key parameters and runs the command, so both tender updates
            // share one row-count check.
            ExecuteTender(cmd, values);
        }

        /// <summary>Writes a tender's new closing amounts; the row must still hold the amounts that were read.</summary>
        public static void UpdateClosingAmount(SqlTransaction tr, Hashtable values) {
            SqlCommand cmd = new SqlCommand(@"UPDATE [TenderTotals] SET [Close] = @Close, [CloseForeign] = @CloseForeign
                WHERE [ID] = @ID AND [StoreID] = @StoreID AND [BatchNumber] = @BatchNumber AND [TenderID] = @TenderID
                AND [Close] = @OldClose AND [CloseForeign] = @OldCloseForeign", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@Close", values["CLOSE"]);
            cmd.Parameters.AddWithValue("@CloseForeign", values["CLOSEFOREIGN"]);
            cmd.Parameters.AddWithValue("@OldClose", values["OLDCLOSE"]);
            cmd.Parameters.AddWithValue("@OldCloseForeign", values["OLDCLOSEFOREIGN"]);
            ExecuteTender(cmd, values);
        }

        /// <summary>
        /// This runs after the caller has added its SET and old-value parameters. Parameters are
        /// matched by name, so the order in which they are added does not matter.
        /// </summary>
        private static void ExecuteTender(SqlCommand cmd, Hashtable values) {
            cmd.Parameters.AddWithValue("@ID", values["ID"]);
            cmd.Parameters.AddWithValue("@StoreID", values["STOREID"]);
            cmd.Parameters.AddWithValue("@BatchNumber", values["BATCHNUMBER"]);
            cmd.Parameters.AddWithValue("@TenderID", values["TENDERID"]);
            // Zero rows means the key or an old value no longer matches. More than one row is
            // refused as well.
            if (cmd.ExecuteNonQuery() != 1)
                throw new DBConcurrencyException("The tender totals of batch " + values["BATCHNUMBER"] + " were changed by another user.");
        }

        /// <summary>Moves the batch's opening total by the change of the tenders written and sets its new status.</summary>
        public static void UpdateBatchStatusAfterEnteredOpeningAmount(SqlTransaction tr, decimal newTotal, decimal oldTotal, short newStatus, short oldStatus, int batchNumber) {
            // The batch total moves by the change in the tenders written. For example,
            // OpeningTotal 100 with oldTotal 40 and newTotal 55 becomes 115.
            UpdateBatchTotal(tr, "OpeningTotal", newTotal, oldTotal, newStatus, oldStatus, batchNumber);
        }

        /// <summary>Moves the batch's closing total by the change of the tenders written and sets its new status.</summary>
        public static void UpdateBatchStatusAfterEnteredClosingAmount(SqlTransaction tr, decimal newTotal, decimal oldTotal, short newStatus, short oldStatus, int batchNumber) {
            UpdateBatchTotal(tr, "ClosingTotal", newTotal, oldTotal, newStatus, oldStatus, batchNumber);
        }

        /// <summary>The batch must still have oldStatus, or DBConcurrencyException is thrown.</summary>
        private static void UpdateBatchTotal(SqlTransaction tr, string column, decimal newTotal, decimal oldTotal, short newStatus, short oldStatus, int batchNumber) {
            // The update adds the difference instead of overwriting the total, so the other
            // tenders' share stays in it. The column name goes into the text because SQL cannot
            // take it as a parameter; only the two fixed names from the public methods reach it.
            SqlCommand cmd = new SqlCommand(string.Format(@"UPDATE [Batch] SET [{0}] = [{0}] + @NewTotal - @OldTotal, [Status] = @NewStatus,
                [LastUpdated] = GETDATE() WHERE [BatchNumber] = @BatchNumber AND [Status] = @OldStatus", column), tr.Connection, tr);
            cmd.Parameters.AddWithValue("@NewTotal", newTotal);
            cmd.Parameters.AddWithValue("@OldTotal", oldTotal);
            cmd.Parameters.AddWithValue("@NewStatus", newStatus);
            cmd.Parameters.AddWithValue("@OldStatus", oldStatus);
            cmd.Parameters.AddWithValue("@BatchNumber", batchNumber);
            // Matching Status in the WHERE clause makes it the concurrency token: if another user
            // has already moved the batch to a new status, no row matches.
            if (cmd.ExecuteNonQuery() != 1)
                throw new DBConcurrencyException("Batch " + batchNumber + " was changed by another user.");
        }

        /// <summary>
        /// Touches only LastUpdated. An unknown batch number changes no rows and raises no error.
        /// </summary>
        public static void UpdateBatchLastUpdated(SqlTransaction tr, int batchNumber) {
            SqlCommand cmd = new SqlCommand("UPDATE [Batch] SET [LastUpdated] = GETDATE() WHERE [BatchNumber] = @BatchNumber", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@BatchNumber", batchNumber);
            cmd.ExecuteNonQuery();
        }

        /// <summary>The Z report closes the batch: status closed, closing time now.</summary>
        public static void UpdateBatchStatus(SqlTransaction tr, int batchNumber) {
            // Sets the status without comparing the old one and takes both times from the server
            // clock.
            SqlCommand cmd = new SqlCommand(@"UPDATE [Batch] SET [Status] = @Status, [ClosingTime] = GETDATE(), [LastUpdated] = GETDATE()
                WHERE [BatchNumber] = @BatchNumber", tr.Connection, tr);
            // The enum is cast to short, the same type the other batch updates pass for status.
            cmd.Parameters.AddWithValue("@Status", (short)Enumerations.BatchStatus.BatchClosed);
            cmd.Parameters.AddWithValue("@BatchNumber", batchNumber);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Inserts an OrderHistory row; returns its ID.</summary>
        public static int CreateNonTenderedTranEntry(SqlTransaction tr, Hashtable values) {
            // SCOPE_IDENTITY returns a numeric value, so it is cast to int in SQL. It gives the
            // identity of this insert, not one made by a trigger.
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [OrderHistory] ([StoreID], [BatchNumber], [Time], [CashierID], [TransactionType], [Comment], [ReasonCodeID])
                VALUES (@StoreID, @BatchNumber, @Time, @CashierID, @TransactionType, @Comment, @ReasonCodeID); SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@StoreID", values["STOREID"]);
            cmd.Parameters.AddWithValue("@BatchNumber", values["BATCHNUMBER"]);
            cmd.Parameters.AddWithValue("@Time", values["TIME"]);
            cmd.Parameters.AddWithValue("@CashierID", values["CASHIERID"]);
            cmd.Parameters.AddWithValue("@TransactionType", values["TRANTYPE"]);
            cmd.Parameters.AddWithValue("@Comment", values["COMMENT"]);
            cmd.Parameters.AddWithValue("@ReasonCodeID", values["REASONCODEID"]);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>Inserts a Journal row; returns its ID.</summary>
        public static int CreateJournalEntry(SqlTransaction tr, Hashtable values) {
            SqlCommand cmd = new SqlCommand(@"INSERT INTO [Journal] ([StoreID], [BatchNumber], [TransactionType], [ReferenceID], [OrderHistoryID], [CashierID],
                [CustomerID], [ReceiptText], [ReceiptTextCompressed], [Compressed])
                VALUES (@StoreID, @BatchNumber, @TransactionType, @ReferenceID, @OrderHistoryID, @CashierID, @CustomerID, @ReceiptText,
                @ReceiptTextCompressed, @Compressed); SELECT CAST(SCOPE_IDENTITY() AS int)", tr.Connection, tr);
            cmd.Parameters.AddWithValue("@StoreID", values["STOREID"]);
            cmd.Parameters.AddWithValue("@BatchNumber", values["BATCHNUMBER"]);
            cmd.Parameters.AddWithValue("@TransactionType", values["TRANTYPE"]);
            cmd.Parameters.AddWithValue("@ReferenceID", values["REFID"]);
            cmd.Parameters.AddWithValue("@OrderHistoryID", values["ORDERHISTORYID"]);
            cmd.Parameters.AddWithValue("@CashierID", values["CASHIERID"]);
            cmd.Parameters.AddWithValue("@CustomerID", values["CUSTOMERID"]);
            cmd.Parameters.AddWithValue("@ReceiptText", values["RECEIPTTEXT"]);
            // The type is set to VarBinary explicitly instead of being inferred by AddWithValue.
            cmd.Parameters.Add("@ReceiptTextCompressed", SqlDbType.VarBinary).Value = values["RECEIPTTEXTCOMPRESSED"];
            // Convert.ToBoolean accepts a bool, a number (nonzero is true) or "True"/"False" text.
            // A missing key gives false.
            cmd.Parameters.AddWithValue("@Compressed", Convert.ToBoolean(values["COMPRESSED"]));
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }
}
