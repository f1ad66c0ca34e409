// Stand-in for the host POS program's shared enumerations (SelneRia.POS.Core.Shared): only the values
// that MELDADEX.POP.BO uses. The numbers are written as short to RMS Batch.Status and to the order history.
namespace SelneRia.POS.Core.Shared {
    public static class Enumerations {
        public enum BatchStatus : short {
            BatchReadyForOpening = 0,
            BatchReadyForClosing = 1,
            BatchOpenOpeningIssued = 2,
            BatchClosed = 3,
            BatchClosedClosingIssued = 4
        }

        public enum TransactionType : short {
            BatchMeasurementEntryTransaction = 0
        }
    }
}
