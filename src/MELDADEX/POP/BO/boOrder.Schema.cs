/*
 * Builds an in-memory ADO.NET DataSet named "PurchOrder" that describes a purchase order: an Order
 * header table, an OrderEntry table of lines, and a serial-number table supplied by
 * boSerialNumber.BuildSerialTable. Each table gets its columns, defaults and a primary key first.
 * The tables are then added to the DataSet. Only after that are cascading foreign keys and
 * navigation relations wired between them. The returned DataSet holds no rows, and nothing in this
 * method reads or writes a database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.VisualBasic;

using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
	public partial class boOrder : boBase
	{
		/// <summary>
		/// Builds the schema of the order, its entries and their serial numbers.
		/// </summary>
		/// <returns>A dataset object that contains all the tables for this business object.</returns>
		public override DataSet GetSchema()
		{
			// All locals are declared up front and assigned later. myCol is reused for every
			// ordinary column. The separately named columns (myCol0, myCol1, myCol2,
			// myColLineType, myColSelItem, myColSelCharge) are kept because the constraints and
			// relations at the end of the method must reference those exact column objects.
			DataColumn myCol = default(DataColumn);
			DataTable myDT1 = default(DataTable);
			DataColumn myCol0 = default(DataColumn);
			DataColumn myColSelItem = default(DataColumn);
			DataColumn myColSelCharge = default(DataColumn);
			DataTable myDT2 = default(DataTable);
			DataColumn myCol1 = default(DataColumn);
			DataColumn myColLineType = default(DataColumn);
			DataTable myDT3 = default(DataTable);
			DataColumn myCol2 = default(DataColumn);
			ForeignKeyConstraint myFK = default(ForeignKeyConstraint);
			DataSet returnDS = default(DataSet);
			DataSet myDS = new DataSet("PurchOrder");
			// Orders table
			myDT1 = new DataTable("Order");
			// Order.ID is the header key that entries point to through OrderEntry.OrderID.
			// AutoIncrement is left at the ADO.NET default seed 0 and step 1, so new orders get 0,
			// 1, 2 and so on.
			myCol0 = new DataColumn("ID", typeof(System.Int32));
			myDT1.Columns.Add(myCol0);
			
			// Passing true as isPrimaryKey makes this unique constraint the table's PrimaryKey,
			// which is what lets Rows.Find look an order up by ID.
			myDT1.Constraints.Add(new UniqueConstraint("OrderKey", new DataColumn[] {myCol0}, true));
			myCol0.AutoIncrement = true;
			myCol0.AllowDBNull = false;
			// ReadOnly stops code from changing ID once the row is in the table; the value comes
			// from the auto-increment instead.
			myCol0.ReadOnly = true;
			myCol0.Unique = true;
			// Byte-array row version column, read-only in the same way as ID.
			myCol = new DataColumn("DBTimeStamp", typeof(byte[]));
			myCol.ReadOnly = true;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("StoreID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("LinkID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("RmsID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("LastUpdated", typeof(System.DateTime));
			// DateTime.Now is evaluated once, when GetSchema runs. Every row later added with no
			// explicit value therefore gets that same moment, not its own creation time.
			myCol.DefaultValue = System.DateTime.Now;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DocType", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DocSource", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DocOption", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			// Columns with AllowDBNull false and a default can be left unset on a new row. Setting
			// one of them to DBNull raises an exception instead.
			myCol = new DataColumn("Number", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("Status", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DelStatus", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("InvStatus", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("AllocationID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("POType", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			// Unlike SupplierID, the code and name columns beside an ID allow DBNull and have no
			// default, so they stay null on a new row until filled. The same pattern is used for
			// location, purchaser, ship-via, pay term and currency.
			myCol = new DataColumn("SupplierCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierName", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierTaxID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DateCreated", typeof(System.DateTime));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = System.DateTime.Now;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("OrderDate", typeof(System.DateTime));
			myCol.AllowDBNull = false;
			// DateTime.Today is midnight of the day the schema was built, so OrderDate and
			// RequiredDate default to that date with no time part.
			myCol.DefaultValue = System.DateTime.Today;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("RequiredDate", typeof(System.DateTime));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = System.DateTime.Today;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("DatePlaced", typeof(System.DateTime));
			// DatePlaced has no default and allows null, so an order can exist without one.
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("LocationType", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("LocationID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("LocationCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("Reference", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("AddrTo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ShipToID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ShipTo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PurchaserID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PurchaserCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PurchaserName", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("Requisitioner", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ShipViaID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ShipViaCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ShipViaName", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("FOBPoint", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("Freight", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PayTermID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PayTermCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PayTermName", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("CurrencyID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("CurrencyCode", typeof(string));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ExchangeRate", typeof(System.Double));
			myCol.AllowDBNull = false;
			// ExchangeRate defaults to 1 rather than 0. The integer default is converted to the
			// column's Double type when it is assigned.
			myCol.DefaultValue = 1;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("InvDiscMode", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("InvDiscValue", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("Comment", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("ExternalDocNo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierDocNo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierDelNo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierDelDate", typeof(System.DateTime));
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierInvNo", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("SupplierInvDate", typeof(System.DateTime));
			myDT1.Columns.Add(myCol);
			
			// Money columns use decimal, while rates and quantities elsewhere use Double. The
			// integer default 0 is converted to the column type.
			myCol = new DataColumn("SupplierInvAmt", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("PostingComment", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("TotalAmount", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("TotalTax", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			myCol = new DataColumn("OtherStoreID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT1.Columns.Add(myCol);
			
			// selectItem and selectCharge are not order data. They are constants that the
			// composite ItemEntry and ChargeEntry relations compare against OrderEntry.LineType.
			// selectItem defaults to 0 here.
			myColSelItem = new DataColumn("selectItem", typeof(System.Int32));
			myColSelItem.DefaultValue = 0;
			myDT1.Columns.Add(myColSelItem);
			
			// selectCharge defaults to 1. With both defaults, an order's ItemEntry children are
			// entries with LineType 0 and its ChargeEntry children are entries with LineType 1.
			myColSelCharge = new DataColumn("selectCharge", typeof(System.Int32));
			myColSelCharge.DefaultValue = 1;
			myDT1.Columns.Add(myColSelCharge);
			
			// OrderEntries table
			myDT2 = new DataTable("OrderEntry");
			// OrderEntry.ID counts downward from -1 (seed -1, step -1). Locally added entries
			// therefore get -1, -2, -3 and never share a value with keys that are zero or
			// positive.
			myCol2 = new DataColumn("ID", typeof(System.Int32));
			myDT2.Columns.Add(myCol2);
			
			// As with Order, isPrimaryKey true makes ID the OrderEntry primary key.
			myDT2.Constraints.Add(new UniqueConstraint("OrderEntryKey", new DataColumn[] {myCol2}, true));
			myCol2.AutoIncrement = true;
			myCol2.AutoIncrementSeed = -1;
			myCol2.AutoIncrementStep = -1;
			myCol2.AllowDBNull = false;
			myCol2.ReadOnly = true;
			myCol2.Unique = true;
			// OrderID has no default and allows no null, so it must be set before an entry row is
			// added. It is the child side of the OrderOrderEntry foreign key and of all three
			// order relations.
			myCol1 = new DataColumn("OrderID", typeof(System.Int32));
			myCol1.AllowDBNull = false;
			myDT2.Columns.Add(myCol1);
			
			// LineType also has no default and must be set on every entry. Together with OrderID
			// it decides whether the entry is reached through ItemEntry, ChargeEntry or neither.
			myColLineType = new DataColumn("LineType", typeof(System.Int32));
			myColLineType.AllowDBNull = false;
			myDT2.Columns.Add(myColLineType);
			
			myCol = new DataColumn("DBTimeStamp", typeof(byte[]));
			myCol.ReadOnly = true;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("StoreID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("LinkID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("RmsID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("LastUpdated", typeof(System.DateTime));
			myCol.DefaultValue = System.DateTime.Now;
			myDT2.Columns.Add(myCol);
			
			// LineNumber is one of the sort keys used by the OrderEntry view setting at the end of
			// the method.
			myCol = new DataColumn("LineNumber", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("DepartmentID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("DepartmentCode", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("DepartmentName", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("CategoryID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("CategoryCode", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("CategoryName", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("EntryType", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("EntryID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("EntryCode", typeof(string));
			myDT2.Columns.Add(myCol);
			
			// ItemType is Int16; the integer default 0 is converted to that type.
			myCol = new DataColumn("ItemType", typeof(System.Int16));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("OrderNumber", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("Description", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("UOMID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("UOMCode", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("Quantity", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			// This constructor overload with a null expression and MappingType.Element gives an
			// ordinary stored column, not a computed one.
			myCol = new DataColumn("ItemRestockLevel", typeof(System.Double), null, MappingType.Element);
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ItemReorderPoint", typeof(System.Double), null, MappingType.Element);
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ItemQtyOnHand", typeof(System.Double), null, MappingType.Element);
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("QtyReceived", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("QtyToReceive", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("QtyCurrentReceived", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("QtyInvoiced", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("QtyToInvoice", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			// QtyPerUOM defaults to 1 rather than 0.
			myCol = new DataColumn("QtyPerUOM", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 1;
			myDT2.Columns.Add(myCol);
			
			// MPQ is nullable with no default, so a missing value stays DBNull rather than
			// becoming 0.
			myCol = new DataColumn("MPQ", typeof(System.Double));
			myCol.AllowDBNull = true;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("UnitCost", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("UnitAmount", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("LineDiscRate", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("BIDPrice", typeof(bool));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = false;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("UnitCostRMS", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ExtendedCost", typeof(decimal));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ItemTaxID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ItemTaxCode", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("TaxRate", typeof(System.Double));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("LinkedEntryID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			// ParentEntryID allows null and has no default, whereas LinkedEntryID beside it is
			// non-null with default 0.
			myCol = new DataColumn("ParentEntryID", typeof(System.Int32));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("InventoryOfflineID", typeof(System.Int32));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("Comment", typeof(string));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = string.Empty;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ExtendedDescription", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("SubDescription1", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("SubDescription2", typeof(string));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("SubDescription3", typeof(string));
			myDT2.Columns.Add(myCol);
			
			// OnOrder has a default of 0 but still allows DBNull, so an explicit null can be
			// stored.
			myCol = new DataColumn("OnOrder", typeof(decimal));
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("ItemQtyCommitted", typeof(System.Double), null, MappingType.Element);
			myCol.AllowDBNull = false;
			myCol.DefaultValue = 0;
			myDT2.Columns.Add(myCol);
			
			// IsSerialNumber, IsSNCellButtonClicked and LTQtyReceivingNow have no default and
			// allow null, so they are DBNull on new rows.
			myCol = new DataColumn("IsSerialNumber", typeof(System.Int32));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("IsSNCellButtonClicked", typeof(System.Int32));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("LTQtyReceivingNow", typeof(System.Double));
			myDT2.Columns.Add(myCol);
			
			myCol = new DataColumn("WholeNumber", typeof(bool));
			myCol.AllowDBNull = false;
			myCol.DefaultValue = false;
			myDT2.Columns.Add(myCol);
			
			// create Price column
            myCol = new DataColumn("Price", typeof(double));
            myDT2.Columns.Add(myCol);

            // create NewPrice column
            myCol = new DataColumn("NewPrice", typeof(double));
            myDT2.Columns.Add(myCol);

            // create Inactive column
            myCol = new DataColumn("Inactive", typeof(short));
            myCol.DefaultValue = 0;
            myDT2.Columns.Add(myCol);

            // create charges column
            myCol = new DataColumn("Charges", typeof(decimal));
            myCol.DefaultValue = 0;
            myDT2.Columns.Add(myCol);
            // create ext.charges column
            myCol = new DataColumn("Ext.Charges", typeof(decimal));
            myCol.DefaultValue = 0;
            myDT2.Columns.Add(myCol);
            // create Landed cost column
            myCol = new DataColumn("LandedCost", typeof(decimal));
            myCol.DefaultValue = 0;
            myDT2.Columns.Add(myCol);
            // create ext.Landed cost column
            myCol = new DataColumn("Ext.LandedCost", typeof(decimal));
            myCol.DefaultValue = 0;
            myDT2.Columns.Add(myCol);

			// create serialnumbers table
			myDT3 = boSerialNumber.BuildSerialTable();
			DataColumn myPKCol = myDT3.Columns["ID"];
			// EntryID is the child column matched to OrderEntry.ID in both the serial foreign key
			// and the SerialNumber relation.
			DataColumn myPKCol2 = myDT3.Columns["EntryID"];

            // add tables to the schema
           foreach (DataTable tmpLoopVar0 in new DataTable[] {myDT1, myDT2, myDT3}) {
				myDT1 = tmpLoopVar0;
				myDS.Tables.Add(myDT1);
			}
			
			// add foreign key //
			myFK = new ForeignKeyConstraint("OrderOrderEntry", new DataColumn[] {myCol0}, new DataColumn[] {myCol1});
			myDT2.Constraints.Add(myFK);
			// With AcceptRejectRule.None, calling AcceptChanges or RejectChanges on an order row
			// does not cascade to its entries.
			myFK.AcceptRejectRule = AcceptRejectRule.None;
			// Deleting an order deletes its entries. Changing an order's ID rewrites OrderID on
			// those entries.
			myFK.DeleteRule = Rule.Cascade;
			myFK.UpdateRule = Rule.Cascade;
			
			// Same pattern one level down: OrderEntry.ID is the parent key of the serial table's
			// EntryID. Cascades chain, so deleting order 5 deletes its entries, and deleting entry
			// -2 deletes the serial rows whose EntryID is -2.
			myFK = new ForeignKeyConstraint("OrderEntrySerialEntry", new DataColumn[] {myCol2}, new DataColumn[] {myPKCol2});
			myDT3.Constraints.Add(myFK);
			myFK.AcceptRejectRule = AcceptRejectRule.None;
			myFK.DeleteRule = Rule.Cascade;
			myFK.UpdateRule = Rule.Cascade;

            // add parent/child relations
            myDS.Relations.Add(new DataRelation("OrderEntry", new DataColumn[] {myCol0}, new DataColumn[] {myCol1}, false));
			// Composite relation: an entry is a child when OrderID equals the order's ID and
			// LineType equals the order's selectItem. Example: order ID 5 with selectItem 0 has as
			// children the entries with OrderID 5 and LineType 0. Without constraints, no unique
			// key is required on (ID, selectItem).
			myDS.Relations.Add(new DataRelation("ItemEntry", new DataColumn[] {myCol0, myColSelItem}, new DataColumn[] {myCol1, myColLineType}, false));
			// Same as ItemEntry but matched on selectCharge. With the defaults, entry (OrderID 5,
			// LineType 1) appears under ChargeEntry of order 5 and not under ItemEntry.
			myDS.Relations.Add(new DataRelation("ChargeEntry", new DataColumn[] {myCol0, myColSelCharge}, new DataColumn[] {myCol1, myColLineType}, false));
			// Navigation from an entry to its serial-number rows. Integrity is handled by the
			// OrderEntrySerialEntry constraint, so no constraint is created here.
			myDS.Relations.Add(new DataRelation("SerialNumber", new DataColumn[] {myCol2}, new DataColumn[] {myPKCol2}, false));

			// This sort applies to OrderEntry views created through the DataSet's
			// DefaultViewManager. Entries appear grouped by order, then by LineType (0 before 1),
			// then by line number, entry type and code.
			myDS.DefaultViewManager.DataViewSettings["OrderEntry"].Sort = "OrderID, LineType, LineNumber, EntryType, EntryCode";

			returnDS = myDS;
			return returnDS;
		}
	}
}
