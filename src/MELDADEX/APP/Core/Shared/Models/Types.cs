/*
 * Adds public setters to every member of IInventoryTransferLog so that a row can be filled field
 * by field. Receivers that see only the interface cannot change it without casting back to this
 * class.
 */
using System;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.APP.Core.Shared.Models {
    /// <summary>One RMS InventoryTransferLog row, as sent with the session events.</summary>
    public class InventoryTransferLog : IInventoryTransferLog {
        public int ID { get; set; }
        public int CashierID { get; set; }
        public double ComputedQuantity { get; set; }
        public decimal Cost { get; set; }
        public DateTime DateTransferred { get; set; }
        public int DetailID { get; set; }
        public int ItemID { get; set; }
        /// <summary>
        /// Holds InventoryTransferType numbers as a plain int, so any value is accepted.
        /// </summary>
        public int Type { get; set; }
        public double Quantity { get; set; }
        public int ReasonCodeID { get; set; }
        public int ReferenceEntryID { get; set; }
        public int ReferenceID { get; set; }
        public int StoreID { get; set; }
    }
}
