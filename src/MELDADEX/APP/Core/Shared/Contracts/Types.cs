using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.APP.Core.Shared.Contracts {
    public class AppDb {
    }

    public class SessionApp {
    }

    public class TableListMgtApp {
    }

    public class TableSchemaApp {
    }

    public enum CostUpdateMethodEnum {
    }

    public enum InventoryTransferType {
    }

    public enum InvoiceDiscountMode {
    }

    public enum InvoiceStatus {
    }

    public enum InvoiceType {
    }

    public enum ItemClassType {
    }

    public enum ItemType {
    }

    public enum LogonResult {
    }

    public enum OrderEntryType {
    }

    public enum OrderLineType {
    }

    public enum OrderLocationType {
    }

    public enum OrderSourceType {
    }

    public enum POAndTransferOrderDeliveryStatus {
    }

    public enum POAndTransferOrderStatus {
    }

    public enum PurchaseOrderType {
    }

    public enum ReceiptStatus {
    }

    public enum ReceiptType {
    }

    public enum TenderType {
    }

    public interface ICostAdjustment {
    }

    public interface IInventoryTransferLog {
    }

    public interface IInvoice {
    }

    public interface IInvoiceHeader {
    }

    public interface IInvoiceItemEntry {
    }

    public interface ILicence {
    }

    public interface ILogon {
    }

    public interface IOfflineInventory {
    }

    public interface IOrderBase {
    }

    public interface IOrderItemBase {
    }

    public interface IOrderReceipt {
    }

    public interface IOrderReceiptEntry {
    }

    public interface IOrderSerialNumber {
        int Source { get; }
        string SerialNumber1 { get; }
        string SerialNumber2 { get; }
        string SerialNumber3 { get; }
    }

    public interface IPurchaseOrder {
    }

    public interface IPurchaseOrderV2 {
    }

    public interface IRMHCustomExtension {
    }

    public interface ISession {
    }

    public interface ITenderTotals {
    }

}

namespace MELDADEX.APP.Core.Shared.Contracts.Models {
    public class BatchModel {
    }
}
