using System;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.RMSPOP.Forms {
    /// <summary>RMS Journal.TransactionType of the register reports.</summary>
    public enum TransactionType : short {
        BatchMeasurementEntryTransaction = 0,
        BatchRegisterCloseTransaction = 1
    }

    /// <summary>An item whose price, cost or quantity was saved.</summary>
    public class borRmsItem : IItemPrices {
        public int ID { get; set; }
        public decimal Cost { get; set; }
        public decimal Price { get; set; }
        public double Quantity { get; set; }
    }
}
