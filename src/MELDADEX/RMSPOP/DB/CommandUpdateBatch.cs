using System;
using System.Collections;
using System.Data.SqlClient;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>Register batch updates (Batch, TenderTotals, OrderHistory, Journal) within the caller's transaction.</summary>
    public static class CommandUpdateBatch {
        public static void UpdateOpeningAmount(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        public static void UpdateClosingAmount(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        public static void UpdateBatchStatusAfterEnteredOpeningAmount(SqlTransaction tr, decimal newTotal, decimal oldTotal, short newStatus, short oldStatus, int batchNumber) {
            throw new NotImplementedException();
        }

        public static void UpdateBatchStatusAfterEnteredClosingAmount(SqlTransaction tr, decimal newTotal, decimal oldTotal, short newStatus, short oldStatus, int batchNumber) {
            throw new NotImplementedException();
        }

        public static void UpdateBatchLastUpdated(SqlTransaction tr, int batchNumber) {
            throw new NotImplementedException();
        }

        public static void UpdateBatchStatus(SqlTransaction tr, int batchNumber) {
            throw new NotImplementedException();
        }

        /// <summary>Inserts an OrderHistory row; returns its ID.</summary>
        public static int CreateNonTenderedTranEntry(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        /// <summary>Inserts a Journal row; returns its ID.</summary>
        public static int CreateJournalEntry(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }
    }
}
