// Stand-in for the host POS program's shared enumerations (SelneRia.POS.Core.Shared): only the values
// that MELDADEX.POP.BO uses.
namespace SelneRia.POS.Core.Shared {
    public static class Enumerations {
        public enum BatchStatus {
        }

        public enum TransactionType {
        }
    }
}

