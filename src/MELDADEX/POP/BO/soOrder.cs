/*
 * Builds a two-table report DataSet of a purchase order and fills it from one order business
 * object. GetSchema declares an Order table and an OrderEntry table, links them by a relation and
 * sets default sort orders. Copy writes into the inherited Storage set using the same table and
 * column names, so the two methods must be changed together. Copy adds one header row and one row
 * for each item or comment line, then accepts the changes. The order type passed to the
 * constructor decides which orders Copy accepts and which template name TemplateName returns.
 */
using System;
using System.Data;

using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Report data source for one purchase order type; the schema and copy logic below share table
    /// and column names by string, so a rename in one place must be repeated in the other.
    /// </summary>
    public class soOrder : soBase
    {
        /// <summary>
        /// Set once at construction; Copy ignores orders whose DocType differs, and TemplateName
        /// switches on it.
        /// </summary>
        private PurchaseOrderType orderType;

        /// <summary>
        /// Internal, so instances are created only inside this assembly, each bound to one order
        /// type.
        /// </summary>
        internal soOrder(BusinessRule br, PurchaseOrderType docType) : base(br)
        {
            orderType = docType;
        }

        #region --- Copy ---

        /// <summary>
        /// Appends the current order of bo and its item and comment lines to Storage. It can be
        /// called for several orders in turn, since each call only adds rows.
        /// </summary>
        public void Copy(boOrder bo)
        {
            DataTable table;
            DataRow row;
            boOrder.borOrder borOrder;
            boOrder.borOrderEntry borOrderEntry;
            DataRow[] entries;

            // Copy does nothing and returns quietly when there is no current order or the order's
            // type differs from this instance's type.
            borOrder = bo.Current;
            if (borOrder == null)
                return;
            if (borOrder.DocType != orderType)
                return;

            #region --- Orders ---

            // Header section: one row per call, filled field by field from the typed order
            // wrapper.
            table = Storage.Tables["Order"];

            row = table.NewRow();
            row.BeginEdit();
            row["ID"] = borOrder.ID;
            row["StoreID"] = borOrder.StoreID;
            row["LastUpdated"] = borOrder.LastUpdated;
            row["DocSource"] = borOrder.DocSource;
            row["DocOption"] = borOrder.DocOption;
            row["DocType"] = borOrder.DocType;
            row["Number"] = borOrder.Number;
            // Each status enum is stored as its int value, and the display text is then looked up
            // in TextOpt with that same stored int, so the text column always matches the numeric
            // one.
            row["Status"] = (int)borOrder.OrderStatus;
            row["StatusText"] = bo.BRule.Session.TextOpt["order_status", row["Status"]];
            row["DelStatus"] = (int)borOrder.DeliveryStatus;
            row["DelStatusText"] = bo.BRule.Session.TextOpt["order_delstatus", row["DelStatus"]];
            row["InvStatus"] = (int)borOrder.InvoiceStatus;
            row["InvStatusText"] = bo.BRule.Session.TextOpt["order_invstatus", row["InvStatus"]];
            row["SupplierID"] = borOrder.SupplierID;
            row["SupplierCode"] = borOrder.SupplierCode;
            row["SupplierName"] = borOrder.SupplierName;
            row["DateCreated"] = borOrder.DateCreated;
            row["OrderDate"] = borOrder.OrderDate;
            row["RequiredDate"] = borOrder.RequiredDate;
            // DatePlaced is read from the underlying DataRow rather than through a property, so
            // whatever that row holds, including DBNull, is copied as is.
            row["DatePlaced"] = borOrder.Row["DatePlaced"];
            row["LocationType"] = borOrder.LocationType;
            row["LocationTypeText"] = bo.BRule.Session.TextOpt["order_loctype", row["LocationType"]];
            row["LocationID"] = borOrder.LocationID;
            row["LocationCode"] = borOrder.LocationCode;
            row["Reference"] = borOrder.Reference;
            row["AddrTo"] = borOrder.AddrTo;
            row["ShipTo"] = borOrder.ShipTo;
            row["PurchaserID"] = borOrder.PurchaserID;
            row["PurchaserCode"] = borOrder.PurchaserCode;
            row["PurchaserName"] = borOrder.PurchaserName;
            row["Requisitioner"] = borOrder.Requisitioner;
            row["ShipViaID"] = borOrder.ShipViaID;
            row["ShipViaCode"] = borOrder.ShipViaCode;
            row["ShipViaName"] = borOrder.ShipViaName;
            row["FOBPoint"] = borOrder.FOBPoint;
            row["Freight"] = borOrder.Freight;
            row["PayTermID"] = borOrder.PayTermID;
            row["PayTermCode"] = borOrder.PayTermCode;
            row["PayTermName"] = borOrder.PayTermName;
            row["CurrencyID"] = borOrder.CurrencyID;
            row["CurrencyCode"] = borOrder.CurrencyCode;
            row["ExchangeRate"] = borOrder.ExchangeRate;
            row["Comment"] = borOrder.Comment;
            row["ExternalDocNo"] = borOrder.ExternalDocNo;
            row["SupplierDocNo"] = borOrder.SupplierDocNo;
            // SubTotal takes the wrapper's TotalAmount, and the TotalAmount column adds tax to it:
            // with TotalAmount 100 and TotalTax 8, SubTotal is 100 and TotalAmount is 108.
            // InvDiscAmount is stored separately and not subtracted.
            row["SubTotal"] = borOrder.TotalAmount;
            row["TaxAmount"] = borOrder.TotalTax;
            row["InvDiscAmount"] = borOrder.InvDiscAmount;
            row["TotalAmount"] = borOrder.TotalAmount + borOrder.TotalTax;
            row["SupplierDelNo"] = borOrder.SupplierDelNo;
            row["SupplierDelDate"] = borOrder.Row["SupplierDelDate"];
            // The delivery comment column is filled from PostingComment.
            row["SupplierDelComment"] = borOrder.PostingComment;
            row.EndEdit();
            // If the Order table carries the OrderKey unique constraint that GetSchema declares,
            // copying the same order ID twice throws ConstraintException at this Add.
            table.Rows.Add(row);

            #endregion

            #region --- Entries ---

            table = Storage.Tables["OrderEntry"];
            // One wrapper is reused for every line: ReplaceRow points it at each entry row in
            // turn, so every property below reads the current line.
            borOrderEntry = new boOrder.borOrderEntry(null, borOrder);

            entries = borOrder.EntryRows;

            for (int i = 0; i < entries.Length; i++)
            {
                borOrderEntry.ReplaceRow(entries[i]);
                // Only Item and Comment lines become rows; lines of any other type are skipped.
                if (borOrderEntry.LineType == OrderLineType.Item || borOrderEntry.LineType == OrderLineType.Comment)
                {
                    row = table.NewRow();
                    row.BeginEdit();
                    row["ID"] = borOrderEntry.ID;
                    row["OrderID"] = borOrderEntry.OrderID;
                    row["LineType"] = (int)borOrderEntry.LineType;
                    row["LineSort"] = borOrderEntry.LineNumber;
                    row["DepartmentID"] = borOrderEntry.DepartmentID;
                    row["DepartmentCode"] = borOrderEntry.DepartmentCode;
                    row["DepartmentName"] = borOrderEntry.DepartmentName;
                    row["CategoryID"] = borOrderEntry.CategoryID;
                    row["CategoryCode"] = borOrderEntry.CategoryCode;
                    row["CategoryName"] = borOrderEntry.CategoryName;
                    row["EntryType"] = (int)borOrderEntry.EntryType;
                    // Text lookup uses the stored int of EntryType, so the text follows the
                    // numeric column.
                    row["EntryTypeText"] = bo.BRule.Session.TextOpt["orderentry_entrytype", row["EntryType"], 2];
                    row["EntryID"] = borOrderEntry.EntryID;
                    row["EntryCode"] = borOrderEntry.EntryCode;
                    row["ItemType"] = borOrderEntry.ItemType;
                    row["ItemTypeText"] = bo.BRule.Session.TextOpt["item_type", row["ItemType"], 2];
                    row["OrderNumber"] = borOrderEntry.OrderNumber;
                    row["Description"] = borOrderEntry.Description;
                    row["UOMID"] = borOrderEntry.UOMID;
                    row["UOMCode"] = borOrderEntry.UOMCode;
                    row["Quantity"] = borOrderEntry.Quantity;
                    row["ItemQtyOnHand"] = borOrderEntry.ItemQtyOnHand;
                    // MPQ is nullable; when it is null the column is not assigned and keeps its
                    // default value, which is DBNull unless the table sets another default.
                    if (borOrderEntry.MPQ != null)
                        row["MPQ"] = (double)borOrderEntry.MPQ;
                    row["QtyReceived"] = borOrderEntry.QtyReceived;
                    row["QtyInvoiced"] = borOrderEntry.QtyInvoiced;
                    row["QtyPerUOM"] = borOrderEntry.QtyPerUOM;
                    row["UnitCost"] = borOrderEntry.UnitCost;
                    row["LineDiscRate"] = borOrderEntry.LineDiscRate;
                    row["ExtendedCost"] = borOrderEntry.ExtendedCost;
                    row["ItemTaxID"] = borOrderEntry.ItemTaxID;
                    row["ItemTaxCode"] = borOrderEntry.ItemTaxCode;
                    row["InventoryOfflineID"] = borOrderEntry.InventoryOfflineID;
                    row["Comment"] = borOrderEntry.Comment;
                    row["ExtendedDescription"] = borOrderEntry.ExtendedDescription;
                    row["SubDescription1"] = borOrderEntry.SubDescription1;
                    row["SubDescription2"] = borOrderEntry.SubDescription2;
                    row["SubDescription3"] = borOrderEntry.SubDescription3;

                    // A zero item tax rate falls back to the current tax rate: ItemTaxRate 0 with
                    // CurrentTaxRate 7.5 stores 7.5, while ItemTaxRate 5 stores 5. An item whose
                    // rate really is zero therefore also gets the current rate.
                    if (borOrderEntry.ItemTaxRate == 0)
                        row["TaxRate"] = borOrderEntry.CurrentTaxRate;
                    else
                        row["TaxRate"] = borOrderEntry.ItemTaxRate;
                    row["Price"] = borOrderEntry.Price;

                    // The serial list is loaded by OrderID, so it covers the whole order and is
                    // fetched again for each copied line; the loop below keeps only tuples whose
                    // fifth item equals this line's ID.
                    var listSerial = bo.BRule.DbApp.DO.Order.LoadSerialByOrderID(((SessionRMS)bo.BRule.Session).ConnectionString, borOrderEntry.OrderID);
                    if (listSerial != null)
                    {
                        // The three serial fields are gathered separately and joined with
                        // newlines: serials A and B give A, a newline, then B.
                        string tempSerial1 = string.Empty, tempSerial2 = string.Empty, tempSerial3 = string.Empty;
                        foreach (var serial in listSerial)
                        {
                            if (serial.Item5 == borOrderEntry.ID)
                            {
                                // The blank check decides between starting and appending, so a
                                // blank first value is simply replaced by the next one instead of
                                // leaving a leading newline.
                                tempSerial1 = string.IsNullOrWhiteSpace(tempSerial1) ? serial.Item1 : tempSerial1 + "\n" + serial.Item1;
                                tempSerial2 = string.IsNullOrWhiteSpace(tempSerial2) ? serial.Item2 : tempSerial2 + "\n" + serial.Item2;
                                tempSerial3 = string.IsNullOrWhiteSpace(tempSerial3) ? serial.Item3 : tempSerial3 + "\n" + serial.Item3;
                            }
                        }
                        // Serial columns are set only when the list is not null; otherwise they
                        // keep their defaults.
                        row["SerialNumber1"] = tempSerial1;
                        row["SerialNumber2"] = tempSerial2;
                        row["SerialNumber3"] = tempSerial3;
                    }

                    // Bin location is looked up by EntryID, the line's item reference, not by the
                    // line's own ID.
                    row["BinLocation"] = bo.BRule.DbApp.DO.Item.GetBinLocationFromItemId(((SessionRMS)bo.BRule.Session).ConnectionString, borOrderEntry.EntryID);

                    row.EndEdit();
                    table.Rows.Add(row);
                }
            }

            #endregion

            // Marks every added row as unchanged, so Storage reports no pending changes after the
            // copy.
            Storage.AcceptChanges();
        }

        #endregion
        #region --- GetSchema ---

        /// <summary>
        /// Returns a fresh, empty DataSet named DataSet holding the Order parent table, the
        /// OrderEntry child table, the relation between them and the default view sort orders; no
        /// rows are added here.
        /// </summary>
        public override DataSet GetSchema()
        {
            DataTable table;
            DataColumn column;
            DataTable child;
            DataColumn childColumn;
            DataColumn parentColumn;
            DataSet result;

            result = new DataSet("DataSet");

            #region --- Orders ---

            table = new DataTable("Order");
            column = new DataColumn("ID", typeof(int));
            table.Columns.Add(column);
            // The last argument makes this unique constraint the table's primary key, so Order
            // rows are keyed and unique by ID.
            table.Constraints.Add(new UniqueConstraint("OrderKey", new DataColumn[] { column }, true));
            table.Columns.Add(new DataColumn("StoreID", typeof(int)));
            table.Columns.Add(new DataColumn("LastUpdated", typeof(DateTime)));
            table.Columns.Add(new DataColumn("DocSource", typeof(int)));
            table.Columns.Add(new DataColumn("DocOption", typeof(int)));
            table.Columns.Add(new DataColumn("DocType", typeof(int)));
            table.Columns.Add(new DataColumn("Number", typeof(string)));
            table.Columns.Add(new DataColumn("Status", typeof(int)));
            table.Columns.Add(new DataColumn("StatusText", typeof(string)));
            table.Columns.Add(new DataColumn("DelStatus", typeof(int)));
            table.Columns.Add(new DataColumn("DelStatusText", typeof(string)));
            table.Columns.Add(new DataColumn("InvStatus", typeof(int)));
            table.Columns.Add(new DataColumn("InvStatusText", typeof(string)));
            table.Columns.Add(new DataColumn("SupplierID", typeof(int)));
            table.Columns.Add(new DataColumn("SupplierCode", typeof(string)));
            table.Columns.Add(new DataColumn("SupplierName", typeof(string)));
            table.Columns.Add(new DataColumn("DateCreated", typeof(DateTime)));
            table.Columns.Add(new DataColumn("OrderDate", typeof(DateTime)));
            table.Columns.Add(new DataColumn("RequiredDate", typeof(DateTime)));
            table.Columns.Add(new DataColumn("DatePlaced", typeof(DateTime)));
            table.Columns.Add(new DataColumn("LocationType", typeof(int)));
            table.Columns.Add(new DataColumn("LocationTypeText", typeof(string)));
            table.Columns.Add(new DataColumn("LocationID", typeof(int)));
            table.Columns.Add(new DataColumn("LocationCode", typeof(string)));
            table.Columns.Add(new DataColumn("Reference", typeof(string)));
            table.Columns.Add(new DataColumn("AddrTo", typeof(string)));
            table.Columns.Add(new DataColumn("ShipTo", typeof(string)));
            table.Columns.Add(new DataColumn("PurchaserID", typeof(int)));
            table.Columns.Add(new DataColumn("PurchaserCode", typeof(string)));
            table.Columns.Add(new DataColumn("PurchaserName", typeof(string)));
            table.Columns.Add(new DataColumn("Requisitioner", typeof(string)));
            table.Columns.Add(new DataColumn("ShipViaID", typeof(int)));
            table.Columns.Add(new DataColumn("ShipViaCode", typeof(string)));
            table.Columns.Add(new DataColumn("ShipViaName", typeof(string)));
            table.Columns.Add(new DataColumn("FOBPoint", typeof(string)));
            table.Columns.Add(new DataColumn("Freight", typeof(string)));
            table.Columns.Add(new DataColumn("PayTermID", typeof(int)));
            table.Columns.Add(new DataColumn("PayTermCode", typeof(string)));
            table.Columns.Add(new DataColumn("PayTermName", typeof(string)));
            table.Columns.Add(new DataColumn("CurrencyID", typeof(int)));
            table.Columns.Add(new DataColumn("CurrencyCode", typeof(string)));
            table.Columns.Add(new DataColumn("ExchangeRate", typeof(double)));
            table.Columns.Add(new DataColumn("Comment", typeof(string)));
            table.Columns.Add(new DataColumn("ExternalDocNo", typeof(string)));
            table.Columns.Add(new DataColumn("SupplierDocNo", typeof(string)));
            table.Columns.Add(new DataColumn("SubTotal", typeof(decimal)));
            table.Columns.Add(new DataColumn("TaxAmount", typeof(decimal)));
            table.Columns.Add(new DataColumn("InvDiscAmount", typeof(decimal)));
            table.Columns.Add(new DataColumn("TotalAmount", typeof(decimal)));
            table.Columns.Add(new DataColumn("SupplierDelNo", typeof(string)));
            table.Columns.Add(new DataColumn("SupplierDelDate", typeof(DateTime)));
            table.Columns.Add(new DataColumn("SupplierDelComment", typeof(string)));

            #endregion

            #region --- Entries ---

            // Column names and types here must match what Copy assigns, or the row assignments
            // there fail.
            child = new DataTable("OrderEntry");
            childColumn = new DataColumn("ID", typeof(int));
            child.Columns.Add(childColumn);
            child.Constraints.Add(new UniqueConstraint("OrderEntryKey", new DataColumn[] { childColumn }, true));
            // The OrderID column is kept in a variable because the relation below needs it as its
            // child column.
            parentColumn = new DataColumn("OrderID", typeof(int));
            child.Columns.Add(parentColumn);
            child.Columns.Add(new DataColumn("LineType", typeof(int)));
            child.Columns.Add(new DataColumn("LineSort", typeof(int)));
            child.Columns.Add(new DataColumn("DepartmentID", typeof(int)));
            child.Columns.Add(new DataColumn("DepartmentCode", typeof(string)));
            child.Columns.Add(new DataColumn("DepartmentName", typeof(string)));
            child.Columns.Add(new DataColumn("CategoryID", typeof(int)));
            child.Columns.Add(new DataColumn("CategoryCode", typeof(string)));
            child.Columns.Add(new DataColumn("CategoryName", typeof(string)));
            child.Columns.Add(new DataColumn("EntryType", typeof(int)));
            child.Columns.Add(new DataColumn("EntryTypeText", typeof(string)));
            child.Columns.Add(new DataColumn("EntryID", typeof(int)));
            child.Columns.Add(new DataColumn("EntryCode", typeof(string)));
            // ItemType is declared as short, while most other ID-style columns are int.
            child.Columns.Add(new DataColumn("ItemType", typeof(short)));
            child.Columns.Add(new DataColumn("ItemTypeText", typeof(string)));
            child.Columns.Add(new DataColumn("OrderNumber", typeof(string)));
            child.Columns.Add(new DataColumn("Description", typeof(string)));
            child.Columns.Add(new DataColumn("UOMID", typeof(int)));
            child.Columns.Add(new DataColumn("UOMCode", typeof(string)));
            child.Columns.Add(new DataColumn("Quantity", typeof(double)));
            child.Columns.Add(new DataColumn("ItemQtyOnHand", typeof(double)));
            child.Columns.Add(new DataColumn("QtyReceived", typeof(double)));
            child.Columns.Add(new DataColumn("QtyInvoiced", typeof(double)));
            child.Columns.Add(new DataColumn("MPQ", typeof(double)));
            child.Columns.Add(new DataColumn("QtyPerUOM", typeof(double)));
            child.Columns.Add(new DataColumn("UnitCost", typeof(decimal)));
            child.Columns.Add(new DataColumn("LineDiscRate", typeof(double)));
            child.Columns.Add(new DataColumn("ExtendedCost", typeof(decimal)));
            child.Columns.Add(new DataColumn("ItemTaxID", typeof(int)));
            child.Columns.Add(new DataColumn("ItemTaxCode", typeof(string)));
            child.Columns.Add(new DataColumn("InventoryOfflineID", typeof(int)));
            child.Columns.Add(new DataColumn("Comment", typeof(string)));
            child.Columns.Add(new DataColumn("ExtendedDescription", typeof(string)));
            child.Columns.Add(new DataColumn("SubDescription1", typeof(string)));
            child.Columns.Add(new DataColumn("SubDescription2", typeof(string)));
            child.Columns.Add(new DataColumn("SubDescription3", typeof(string)));
            // TaxRate is a float column, unlike the double and decimal columns used for the other
            // amounts.
            child.Columns.Add(new DataColumn("TaxRate", typeof(float)));
            child.Columns.Add(new DataColumn("Price", typeof(decimal)));
            child.Columns.Add(new DataColumn("SerialNumber1", typeof(string)));
            child.Columns.Add(new DataColumn("SerialNumber2", typeof(string)));
            child.Columns.Add(new DataColumn("SerialNumber3", typeof(string)));
            child.Columns.Add(new DataColumn("BinLocation", typeof(string)));

            #endregion

            result.Tables.Add(table);
            result.Tables.Add(child);

            // The relation is created with createConstraints false, so no foreign key constraint
            // is added and an entry row whose OrderID has no matching Order row is still accepted.
            result.Relations.Add(
                new DataRelation("OrderEntries", new DataColumn[] { column }, new DataColumn[] { parentColumn }, false)
                );

            // Default views list orders by Number and entries grouped by OrderID, then by line
            // type, line number, entry type and code.
            result.DefaultViewManager.DataViewSettings["Order"].Sort = "Number";
            result.DefaultViewManager.DataViewSettings["OrderEntry"].Sort = "OrderID, LineType, LineSort, EntryType, EntryCode";

            return result;
        }

        #endregion
        #region --- TemplateName ---

        /// <summary>
        /// Returns ReturnOrder for purchase returns and PurchaseOrder for every other order type,
        /// including any type added later.
        /// </summary>
        public override string TemplateName
        {
            get
            {
                switch (orderType)
                {
                    case PurchaseOrderType.PurchaseReturn: return "ReturnOrder";
                    default: return "PurchaseOrder";
                }
            }
        }

        #endregion
    }
}
