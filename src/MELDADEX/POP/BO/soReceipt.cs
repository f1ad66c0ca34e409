/*
 * Builds the data for a purchase receipt document from a receipt business object. GetSchema
 * defines a Receipt header table and a ReceiptEntry line table, linked by receipt ID. Copy expects
 * Storage to hold tables named and shaped that way. Copy writes one header row from the receipt's
 * current record, taking the charges from an order, then writes one line row per receipt entry,
 * with serial numbers and bin locations read from the database line by line. The document type
 * given at construction limits which receipts Copy accepts and selects TemplateName.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using cm = MELDADEX.POP.Common.Utility;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Forms;

namespace MELDADEX.POP.BO {
    #region Receipt BO Class
    /// <summary>
    /// The Purchase Receipt BO object
    /// </summary>
    public class soReceipt : soBase {
        /// <summary>
        /// Fixed at construction. Copy skips receipts of any other type, and TemplateName chooses
        /// its template from it.
        /// </summary>
        private ReceiptType _docType;

        #region Constructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="br">The Business Rule driving the object</param>
        /// <param name="docType">Document Type</param>
        internal soReceipt(BusinessRule br, ReceiptType docType) : base(br) {
            _docType = docType;
        }
        #endregion

        #region Miscellaneous Functions
        /// <summary>
        /// Copy Purchase Order to create new receipt without modifying order
        /// </summary>
        /// <param name="order">boOrder Object</param>
        /// <param name="bo">boReceipt Object</param>
        public void Copy(boOrder order, boReceipt bo) {
            boReceipt.borReceipt r;
            DataTable T;
            DataRow R;
            boReceipt.borReceiptItemEntry e;
            DataRow[] rows;

            // Nothing is written, and Storage stays as it was, when the receipt object has no
            // current record or its type differs from this object's type.
            r = bo.Current;
            if (r == null) return;
            if (r.DocType != _docType) return;

            // The header row is filled between BeginEdit and EndEdit and only then added to the
            // table.
            T = Storage.Tables["Receipt"];
            R = T.NewRow();
            R.BeginEdit();

            R["ID"] = r.ID;
            R["StoreID"] = r.StoreID;
            R["DocOption"] = r.DocOption;
            R["Number"] = r.Number;
            R["OrderID"] = r.OrderID;
            R["SupplierID"] = r.SupplierID;
            R["SupplierCode"] = r.SupplierCode;
            R["SupplierName"] = r.SupplierName;
            R["UserID"] = r.UserID;
            R["DatePosted"] = r.DatePosted;
            R["OrderDate"] = r.OrderDate;
            R["RequiredDate"] = r.RequiredDate;
            R["LocationType"] = r.LocationType;
            // The display text comes from the session's text options under the key order_loctype,
            // using the location type value just written into the row.
            R["LocationTypeText"] = bo.BRule.Session.TextOpt["order_loctype", R["LocationType"]];
            R["LocationID"] = r.LocationID;
            R["LocationCode"] = r.LocationCode;
            R["Reference"] = r.Reference;
            R["AddrTo"] = r.AddrTo;
            R["ShipTo"] = r.ShipTo;
            R["PurchaserID"] = r.PurchaserID;
            R["PurchaserCode"] = r.PurchaserCode;
            R["PurchaserName"] = r.PurchaserName;
            R["Requisitioner"] = r.Requisitioner;
            R["ShipViaID"] = r.ShipViaID;
            R["ShipViaCode"] = r.ShipViaCode;
            R["ShipViaName"] = r.ShipViaName;
            R["FOBPoint"] = r.FOBPoint;
            R["Freight"] = r.Freight;
            // The header's CurrencyID is always written as 0. The receipt's own currency ID goes
            // into CurrencySupplierID.
            R["CurrencyID"] = 0;
            R["CurrencySupplierID"] = r.CurrencyID;
            R["CurrencyCode"] = r.CurrencyCode;
            R["ExchangeRate"] = r.ExchangeRate;
            R["ExternalDocNo"] = r.ExternalDocNo;
            R["SupplierDocNo"] = r.SupplierDocNo;
            R["SupplierDelNo"] = r.SupplierDelNo;
            // Read straight from the receipt's underlying row, so a DBNull date is carried over as
            // DBNull.
            R["SupplierDelDate"] = r.Row["SupplierDelDate"];
            R["PostingComment"] = r.PostingComment;
            R["TotalAmount"] = r.TotalAmount;
            R["Comment"] = r.Comment;
            // The tax is the receipt's; charges come from the order.
            R["TotalTax"] = r.TotalTax;
            // Requires the order to have a current record, because order.Current is read without a
            // check here and on the next line.
            R["TotalCharges"] = order.Current.ChargesAmount;
            // Grand total is the receipt amount plus the receipt tax plus the order charges. For
            // example, 100 + 15 + 5 = 120.
            R["Total"] = r.TotalAmount + r.TotalTax + order.Current.ChargesAmount;

            // DocType depends on the business rule's order-type string, compared against enum
            // names, and not on the receipt. ReceiveOrder maps to PurchaseReceive, Invoice maps to
            // PurchaseInvoice, and any other value maps to PurchaseOrder.
            if (OrderType.ReceiveOrder.ToString() == bo.BRule.strOrderType) {
                R["DocType"] = (int) ReceiptType.PurchaseReceive;
            } else if (OrderType.Invoice.ToString() == bo.BRule.strOrderType) {
                R["DocType"] = (int) ReceiptType.PurchaseInvoice;
            } else {
                R["DocType"] = (int) ReceiptType.PurchaseOrder;
            }

            R.EndEdit();
            // ID is the table's primary key, so adding a receipt whose ID is already in Storage
            // throws a ConstraintException.
            T.Rows.Add(R);

            // Copy Entries
            T = Storage.Tables["ReceiptEntry"];

            // A single entry wrapper is created against the receipt. Each loop pass swaps in the
            // next entry row, so every property read in the loop reflects that row.
            e = new boReceipt.borReceiptItemEntry(null, r);
            // An empty entry array produces no line rows, but the header row has already been
            // added.
            rows = r.EntryRows;
            for (int i = 0; i < rows.Length; i++) {
                ((borBase)e).ReplaceRow(rows[i]);

                R = T.NewRow();
                R.BeginEdit();

                // ID is the primary key of ReceiptEntry, so a repeated entry ID throws on
                // Rows.Add.
                R["ID"] = e.ID;
                R["ReceiptID"] = e.ReceiptID;
                // The entry's line number is stored as LineSort, which orders lines in the default
                // view.
                R["LineSort"] = e.LineNumber;
                R["EntryType"] = (int) e.EntryType;
                // Each type text is looked up in the session's text options by the code value just
                // written into the row.
                R["EntryTypeText"] = bo.BRule.Session.TextOpt["orderentry_entrytype", R["EntryType"], 2];
                R["EntryID"] = e.EntryID;
                R["EntryCode"] = e.EntryCode;
                R["ItemType"] = e.ItemType;
                R["ItemTypeText"] = bo.BRule.Session.TextOpt["item_type", R["ItemType"], 2];
                R["OrderNumber"] = e.OrderNumber;
                R["Description"] = e.Description;
                R["UOMID"] = e.UOMID;
                R["UOMCode"] = e.UOMCode;
                R["Quantity"] = e.Quantity;
                R["QtyInvoiced"] = e.QtyInvoiced;
                R["QtyPerUOM"] = e.QtyPerUOM;
                R["UnitCost"] = e.UnitCost;
                R["UnitAmount"] = e.UnitAmount;
                R["LineDiscRate"] = e.LineDiscRate;
                R["ExtendedCost"] = e.ExtendedCost;
                R["UnitCostRMS"] = e.UnitCostRMS;
                R["UnitCostInv"] = e.UnitCostInv;
                R["OrderEntryID"] = e.OrderEntryID;
                R["InventoryOfflineID"] = e.InventoryOfflineID;
                R["Comment"] = e.Comment;
                R["Correction"] = e.Correction;
                R["ExtendedDescription"] = e.ExtendedDescription;
                R["SubDescription1"] = e.SubDescription1;
                R["SubDescription2"] = e.SubDescription2;
                R["SubDescription3"] = e.SubDescription3;
                // Cast to double to match the TaxRate column's type.
                R["TaxRate"] = (double)e.ItemTaxRate;
                
                // both categoryCode and DepartmentCode from the Receipt/OrderEntry Item form Receipt/Order!!!!
                R["CategoryCode"] = ((recItem)e.Item)?.CategoryCode;
                // If the entry has no item, the null-conditional access leaves all four category
                // and department columns null. An Item that is not a recItem makes the cast throw.
                R["CategoryName"] = ((recItem)e.Item)?.CategoryName;
                R["DepartmentCode"] = ((recItem)e.Item)?.DepartmentCode;
                R["DepartmentName"] = ((recItem)e.Item)?.DepartmentName;

                // Serial records are fetched from the database by order entry ID, with one call
                // per line.
                var itemserials = bo.BRule.DbApp.DO.Order.LoadSerialByID(((SessionRMS)bo.BRule.Session).ConnectionString, e.OrderEntryID);
                // When no serial list is returned, the three serial columns are left unset
                // (DBNull).
                if(itemserials != null) {
                    string serial1 = string.Empty, serial2 = string.Empty, serial3 = string.Empty;

                    foreach (var s in itemserials) {
                        // Only records whose fifth element matches this line's order entry ID
                        // contribute.
                        if (s.Item5 == e.OrderEntryID) {
                            // Values are joined with newlines, and a blank accumulator is replaced
                            // rather than appended to. For example, "A" then "B" gives "A\nB", and
                            // "" then "B" gives "B".
                            serial1 = string.IsNullOrWhiteSpace(serial1) ? s.Item1 : serial1 + "\n" + s.Item1;
                            serial2 = string.IsNullOrWhiteSpace(serial2) ? s.Item2 : serial2 + "\n" + s.Item2;
                            serial3 = string.IsNullOrWhiteSpace(serial3) ? s.Item3 : serial3 + "\n" + s.Item3;
                        }
                    }

                    R["SerialNumber1"] = serial1; 
                    R["SerialNumber2"] = serial2;  
                    R["SerialNumber3"] = serial3;  
                }
                // The bin location is looked up per line by the entry's item ID.
                R["BinLocation"] = bo.BRule.DbApp.DO.Item.GetBinLocationFromItemId(((SessionRMS)bo.BRule.Session).ConnectionString, e.EntryID);

                R.EndEdit();
                T.Rows.Add(R);
            }

            // Marks all rows added here as unchanged, so Storage reports no pending changes after
            // the copy.
            Storage.AcceptChanges();
        }
        #endregion

        #region Framework Function
        /// <summary>
        /// Gets the BO Schema
        /// </summary>
        /// <returns>Dataset containing schema</returns>
        public override DataSet GetSchema() {
            DataTable T;
            DataColumn C, C1, C2;
            DataSet DS;

            // The schema has two tables, headers and lines, joined by a relation on the receipt
            // ID.
            DS = new DataSet("DataSet");
            T = new DataTable("Receipt");
            C = new DataColumn("ID", typeof (int));
            T.Columns.Add(C);
            // Passing true makes ID the primary key, so every header needs a distinct, non-null
            // ID.
            T.Constraints.Add(new UniqueConstraint("ReceiptKey", new DataColumn[] {C}, true));
            T.Columns.Add(new DataColumn("StoreID", typeof (int)));
            T.Columns.Add(new DataColumn("DocOption", typeof (int)));
            T.Columns.Add(new DataColumn("Number", typeof (string)));
            T.Columns.Add(new DataColumn("OrderID", typeof (int)));
            T.Columns.Add(new DataColumn("SupplierID", typeof (int)));
            T.Columns.Add(new DataColumn("SupplierCode", typeof (string)));
            T.Columns.Add(new DataColumn("SupplierName", typeof (string)));
            T.Columns.Add(new DataColumn("UserID", typeof (int)));
            T.Columns.Add(new DataColumn("DatePosted", typeof (DateTime)));
            T.Columns.Add(new DataColumn("OrderDate", typeof (DateTime)));
            T.Columns.Add(new DataColumn("RequiredDate", typeof (DateTime)));
            T.Columns.Add(new DataColumn("LocationType", typeof (int)));
            T.Columns.Add(new DataColumn("LocationTypeText", typeof (string)));
            T.Columns.Add(new DataColumn("LocationID", typeof (int)));
            T.Columns.Add(new DataColumn("LocationCode", typeof (string)));
            T.Columns.Add(new DataColumn("Reference", typeof (string)));
            T.Columns.Add(new DataColumn("AddrTo", typeof (string)));
            T.Columns.Add(new DataColumn("ShipTo", typeof (string)));
            T.Columns.Add(new DataColumn("PurchaserID", typeof (int)));
            T.Columns.Add(new DataColumn("PurchaserCode", typeof (string)));
            T.Columns.Add(new DataColumn("PurchaserName", typeof (string)));
            T.Columns.Add(new DataColumn("Requisitioner", typeof (string)));
            T.Columns.Add(new DataColumn("ShipViaID", typeof (int)));
            T.Columns.Add(new DataColumn("ShipViaCode", typeof (string)));
            T.Columns.Add(new DataColumn("ShipViaName", typeof (string)));
            T.Columns.Add(new DataColumn("FOBPoint", typeof (string)));
            T.Columns.Add(new DataColumn("Freight", typeof (string)));
            T.Columns.Add(new DataColumn("CurrencyID", typeof (int)));
            T.Columns.Add(new DataColumn("CurrencySupplierID", typeof (int)));
            T.Columns.Add(new DataColumn("CurrencyCode", typeof (string)));
            T.Columns.Add(new DataColumn("ExchangeRate", typeof (double)));
            T.Columns.Add(new DataColumn("ExternalDocNo", typeof (string)));
            T.Columns.Add(new DataColumn("SupplierDocNo", typeof (string)));
            T.Columns.Add(new DataColumn("SupplierDelNo", typeof (string)));
            T.Columns.Add(new DataColumn("SupplierDelDate", typeof (DateTime)));
            T.Columns.Add(new DataColumn("PostingComment", typeof (string)));
            T.Columns.Add(new DataColumn("TotalAmount", typeof (decimal)));
            T.Columns.Add(new DataColumn("Comment", typeof (string)));
            T.Columns.Add(new DataColumn("TotalTax", typeof (decimal)));
            // Holds the numeric ReceiptType that Copy derives from the order type.
            T.Columns.Add(new DataColumn("DocType", typeof (int)));
            T.Columns.Add(new DataColumn("TotalCharges", typeof (decimal)));
            T.Columns.Add(new DataColumn("Total", typeof (decimal)));

            DS.Tables.Add(T);

            T = new DataTable("ReceiptEntry");
            C1 = new DataColumn("ID", typeof (int));
            T.Columns.Add(C1);
            // The line ID is likewise the primary key of ReceiptEntry.
            T.Constraints.Add(new UniqueConstraint("ReceiptEntryKey", new DataColumn[] {C1}, true));
            // Kept in C2 so the relation below can use it as the child column.
            C2 = new DataColumn("ReceiptID", typeof (int));
            T.Columns.Add(C2);
            T.Columns.Add(new DataColumn("LineSort", typeof (int)));
            T.Columns.Add(new DataColumn("EntryType", typeof (int)));
            T.Columns.Add(new DataColumn("EntryTypeText", typeof (string)));
            T.Columns.Add(new DataColumn("EntryID", typeof (int)));
            T.Columns.Add(new DataColumn("EntryCode", typeof (string)));
            T.Columns.Add(new DataColumn("ItemType", typeof (short)));
            T.Columns.Add(new DataColumn("ItemTypeText", typeof (string)));
            T.Columns.Add(new DataColumn("OrderNumber", typeof (string)));
            T.Columns.Add(new DataColumn("Description", typeof (string)));
            T.Columns.Add(new DataColumn("UOMID", typeof (int)));
            T.Columns.Add(new DataColumn("UOMCode", typeof (string)));
            T.Columns.Add(new DataColumn("Quantity", typeof (double)));
            T.Columns.Add(new DataColumn("QtyInvoiced", typeof (double)));
            T.Columns.Add(new DataColumn("QtyPerUOM", typeof (double)));
            T.Columns.Add(new DataColumn("UnitCost", typeof (decimal)));
            T.Columns.Add(new DataColumn("UnitAmount", typeof (decimal)));
            T.Columns.Add(new DataColumn("LineDiscRate", typeof (double)));
            T.Columns.Add(new DataColumn("ExtendedCost", typeof (decimal)));
            T.Columns.Add(new DataColumn("UnitCostRMS", typeof (decimal)));
            T.Columns.Add(new DataColumn("UnitCostInv", typeof (decimal)));
            T.Columns.Add(new DataColumn("OrderEntryID", typeof (int)));
            T.Columns.Add(new DataColumn("InventoryOfflineID", typeof (int)));
            T.Columns.Add(new DataColumn("Comment", typeof (string)));
            T.Columns.Add(new DataColumn("Correction", typeof (bool)));
            T.Columns.Add(new DataColumn("ExtendedDescription", typeof (string)));
            T.Columns.Add(new DataColumn("SubDescription1", typeof (string)));
            T.Columns.Add(new DataColumn("SubDescription2", typeof (string)));
            T.Columns.Add(new DataColumn("SubDescription3", typeof (string)));
            T.Columns.Add(new DataColumn("TaxRate", typeof (double)));
            T.Columns.Add(new DataColumn("DepartmentCode", typeof (string)));
            T.Columns.Add(new DataColumn("DepartmentName", typeof (string)));
            T.Columns.Add(new DataColumn("CategoryCode", typeof (string)));
            T.Columns.Add(new DataColumn("CategoryName", typeof (string)));
            T.Columns.Add(new DataColumn("SerialNumber1", typeof (string)));
            T.Columns.Add(new DataColumn("SerialNumber2", typeof (string)));
            T.Columns.Add(new DataColumn("SerialNumber3", typeof (string)));
            T.Columns.Add(new DataColumn("BinLocation", typeof (string)));

            DS.Tables.Add(T);
            // Links Receipt.ID (C still refers to it) to ReceiptEntry.ReceiptID. With constraint
            // creation off, no foreign key is added, so a line whose ReceiptID has no header is
            // still accepted.
            DS.Relations.Add(new DataRelation("ReceiptEntries", new DataColumn[] {C}, new DataColumn[] {C2}, false));

            // The default views sort headers by Number, and lines by receipt, line order, entry
            // type, then entry code.
            DS.DefaultViewManager.DataViewSettings["Receipt"].Sort = "Number";
            DS.DefaultViewManager.DataViewSettings["ReceiptEntry"].Sort = "ReceiptID, LineSort, EntryType, EntryCode";

            return DS;
        }

        public override string TemplateName {
            get {
                // A PurchaseInvoice receipt gets the shipment template name. Every other type gets
                // the receipt template name.
                switch (_docType) {
                    case ReceiptType.PurchaseInvoice:
                        return "PurhaseShipment";
                    default:
                        return "PurhaseReceipt";
                }
            }
        }

        #endregion
    }
    #endregion
}
