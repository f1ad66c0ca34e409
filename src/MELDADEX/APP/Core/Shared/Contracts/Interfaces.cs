/*
 * Declares the contracts through which the module and its host exchange data without depending on
 * concrete classes. They cover log-on and licence steps, orders, receipts, invoices, cost
 * adjustments, item price and inventory move notifications, and register tender totals. Several
 * are marker interfaces with no members, so only the type links an implementation to them.
 */
using System;
using System.Collections.Generic;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.APP.Core.Shared.Contracts {
    /// <summary>
    /// Both Logon overloads report through LogonResult, and Program goes on only on OK. Program
    /// calls LogonRequired first and skips log-on entirely when it returns false.
    /// </summary>
    public interface ILogon {
        bool LogonRequired();
        LogonResult Logon();
        LogonResult Logon(string user, string password);
    }

    /// <summary>
    /// Program passes the value InitLicence returns straight to ApplyLicence, so the two are used
    /// as a pair, in that order.
    /// </summary>
    public interface ILicence {
        LicenceParam InitLicence();
        void ApplyLicence(LicenceParam lp);
    }

    /// <summary>MEF contract of the host's custom extensions.</summary>
    public interface IRMHCustomExtension {
    }

    public interface ISession {
    }

    public interface IOrderBase {
        PurchaseOrderType DocType { get; }
    }

    public interface IOrderItemBase {
        decimal UnitCost { get; }
        double Quantity { get; }
        /// <summary>
        /// QtyReceived is the only settable member here, so receiving can update it while UnitCost
        /// and Quantity stay read-only through this contract.
        /// </summary>
        double QtyReceived { get; set; }
    }

    public interface IPurchaseOrder {
    }

    public interface IPurchaseOrderV2 {
    }

    public interface IOrderSerialNumber {
        int Source { get; }
        string SerialNumber1 { get; }
        string SerialNumber2 { get; }
        string SerialNumber3 { get; }
    }

    public interface IOrderReceipt {
        /// <summary>
        /// SyncGuid is settable, unlike the receipt entries, which are exposed only as a read-only
        /// sequence.
        /// </summary>
        Guid SyncGuid { get; set; }
        IEnumerable<IOrderReceiptEntry> ReceiptEntries { get; }
    }

    public interface IOrderReceiptEntry {
    }

    public interface IInvoice {
        IInvoiceHeader Header { get; }
        IEnumerable<IInvoiceItemEntry> ItemsEntry { get; }
    }

    public interface IInvoiceHeader {
    }

    public interface IInvoiceItemEntry {
    }

    /// <summary>
    /// All four members are settable, so a receiver of the cost adjustment events can change the
    /// objects it is given.
    /// </summary>
    public interface ICostAdjustment {
        int ID { get; set; }
        decimal Cost { get; set; }
        DateTime LastUpdated { get; set; }
        string SyncGuid { get; set; }
    }

    /// <summary>An item whose price, cost or quantity was saved (sent with the session events).</summary>
    public interface IItemPrices {
        int ID { get; }
        decimal Cost { get; }
        decimal Price { get; }
        double Quantity { get; }
    }

    /// <summary>
    /// Exposes the RMS InventoryTransferLog columns read-only. Models.InventoryTransferLog adds
    /// setters so that a row can be built.
    /// </summary>
    public interface IInventoryTransferLog {
        int ID { get; }
        int CashierID { get; }
        double ComputedQuantity { get; }
        decimal Cost { get; }
        DateTime DateTransferred { get; }
        int DetailID { get; }
        int ItemID { get; }
        int Type { get; }
        double Quantity { get; }
        int ReasonCodeID { get; }
        int ReferenceEntryID { get; }
        int ReferenceID { get; }
        int StoreID { get; }
    }

    public interface IOfflineInventory {
    }

    /// <summary>One RMS TenderTotals row of a register batch.</summary>
    public interface ITenderTotals {
        int BatchNumber { get; }
        int StoreID { get; }
        int ID { get; }
        int TenderID { get; }
        TenderType TenderType { get; }
        decimal Open { get; }
        decimal OpenForeign { get; }
        decimal Close { get; }
        decimal CloseForeign { get; }
        /// <summary>
        /// Typed object, so its concrete type is whatever the implementation stores.
        /// </summary>
        object TimeStamp { get; }
        decimal Shift { get; }
        decimal ShiftForeign { get; }
        decimal ShiftRoundingError { get; }
        int Count { get; }
        Guid SyncGuid { get; }
    }
}
