namespace MELDADEX.RMSPOP.Forms {
    public enum TransactionType {
    }
}
