using System;
using System.Collections.ObjectModel;

namespace MELDADEX.APP.Core.Shared.Contracts.Models {
    /// <summary>One RMS Batch row with its tender totals, as sent with the batch events.</summary>
    public class BatchModel {
        public int BatchNumber { get; set; }
        public int StoreID { get; set; }
        public short Status { get; set; }
        public ObservableCollection<ITenderTotals> TenderTotals { get; set; }
    }
}
