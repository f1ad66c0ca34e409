/*
 * Holds purchase receipts in a three-table DataSet of receipts, their entry lines and serial
 * numbers, and tracks one receipt as current. A receipt enters the table through Load, which
 * delegates the fetch to aoReceipt, or through Init, which builds a new header row from a purchase
 * order and copies the order lines that have a quantity to receive. The nested wrappers read and
 * write typed values directly in their DataRow. The collections reach child rows through the
 * relation names set up in GetSchema, so those names must stay in step with every GetChildRows
 * call below. Complete acts on whichever receipt the index and wrapper fields currently select.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.ComponentModel;
using MELDADEX.APP.Core.Shared;
using MELDADEX.RMSPOP.Forms.Forms;
using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using SelneRia.POS.Core.Shared;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace MELDADEX.POP.BO
{
	/// <summary>
	/// Keeps a table of receipt rows and selects one of them as the current receipt. Load and Init
	/// both call Clear first, so the selection is always rebuilt from scratch.
	/// </summary>
	public class boReceipt : boBase
	{
		/// <summary>
		/// Index into CurrentTable of the current receipt row, or -1 when none is selected; it
		/// changes together with jp.
		/// </summary>
		private int jo;
		/// <summary>
		/// Wrapper over the row at index jo, or null when none is selected; Complete returns false
		/// while it is null.
		/// </summary>
		private borReceipt jp;

		internal boReceipt(BusinessRule br)
		: base(br)
		{
			jo = -1;
			jp = null;
		}

		public int CurrentIndex { get { return jo ; } }
		public borReceipt Current { get { return jp ; } }

		/// <summary>
		/// Resets the selection to -1 and null, then lets the base class clear its own state.
		/// </summary>
		public override void Clear()
		{
			#region iSCA Locator Generated
			jo = -1 ;
			jp = null ;
			base.Clear() ;
			#endregion
		}

		/// <summary>
		/// Selects the row at index and wraps it in a new borReceipt. Any index outside
		/// 0..RecordCount-1 returns false and leaves jo and jp unchanged. For example, with three
		/// rows loaded, index 2 selects the last row and index 3 is rejected.
		/// </summary>
		private bool MoveTo(int index)
		{
			#region iSCA Locator Generated
			bool m ;
			m = ( index >= 0 ) && ( index < RecordCount ) ;
			if ( m )
			{
				// A fresh wrapper is built on every move, so its constructor reruns the currency
				// lookup and the line recalculation for that row.
				jp = new borReceipt( CurrentTable.Rows[index], this ) ;
				jo = index ;
				return ( true ) ;
			}
			else
				return ( false ) ;
			#endregion

		}

		/// <summary>
		/// Clears, lets aoReceipt fill the table for ID, then selects the last row. If nothing was
		/// loaded, RecordCount is 0, MoveTo(-1) fails, and the result is false with no current
		/// receipt.
		/// </summary>
		public bool Load(int ID)
		{
			Clear() ;
			aoReceipt.Load(this, ID) ;
			return ( MoveTo(RecordCount - 1) ) ;
		}

		/// <summary>
		/// Runs only when a receipt is current, that is after a successful Load or Init; otherwise
		/// it returns false without calling aoReceipt.
		/// </summary>
		public bool Complete()
		{
			#region iSCA Locator Generated
			bool m ;
			m = ( jp == null ) ;
			if ( m )
				return ( false ) ;
			aoReceipt.Complete(this) ;
			return ( true ) ;
			#endregion
		}

		/// <summary>
		/// Builds a new receipt row from a purchase order, copies the order's receivable lines
		/// under it and makes it current. Every path that completes returns true.
		/// </summary>
		public bool Init(boOrder.borOrder order)
		{
			#region iSCA Locator Generated
			DataTable l;
			DataRow m;
			borReceipt n;
			bool o, p, q ;
			Clear() ;
			l = CurrentTable ;
			// NewRow gives a detached row that holds the column defaults and, because ID
			// auto-increments, its next ID value.
			m = l.NewRow() ;
			// The wrapper is built while CurrencyID still holds its default of 0, so Currency
			// stays null for this wrapper even after CurrencyID is set below.
			n = new borReceipt(m, this) ;
			// All header fields are written inside one BeginEdit/EndEdit pair, so they land as a
			// single edit of the row.
			n.Row.BeginEdit() ; n.StoreID = order.StoreID;
			// A DirectPurchaseOrder becomes a DirectPurchase receipt; every other order type
			// becomes a PurchaseOrder receipt, and Positive in bocItemSerials depends on this
			// choice.
			o = order.DocType == PurchaseOrderType.DirectPurchaseOrder; if (o) n.DocType = ReceiptType.DirectPurchase;else n.DocType = ReceiptType.PurchaseOrder;
			// UserID comes from the logged-in user, not from the order. The order's InvDiscRate is
			// cast to double and stored as InvDiscValue. SupplierDelDate is cleared to DBNull when
			// the order has none, and is copied otherwise.
			n.DocOption = order.DocOption; n.Number = order.Number; n.OrderID = order.ID; n.SupplierID = order.SupplierID; n.UserID = BRule.Login.User.ID; n.iOrderDate = order.OrderDate; n.iRequiredDate = order.RequiredDate; n.LocationType = order.LocationType; n.LocationID = order.LocationID; n.Reference = order.Reference; n.AddrTo = order.AddrTo; n.ShipTo = order.ShipTo; n.PurchaserID = order.PurchaserID; n.Requisitioner = order.Requisitioner; n.ShipViaID = order.ShipViaID; n.FOBPoint = order.FOBPoint; n.Freight = order.Freight; n.CurrencyID = order.CurrencyID; n.ExchangeRate = order.ExchangeRate; n.InvDiscValue = (double)order.InvDiscRate; n.SupplierDocNo = order.SupplierDocNo; n.SupplierDelNo = order.SupplierDelNo; p = order.IsSupplierDelDateNull(); if (p) n.ClearSupplierDelDate(); else n.SetSupplierDelDate(order.SupplierDelDate); n.PostingComment = order.PostingComment; n.Row.EndEdit() ;
			// The row must be in the table before the lines are copied. Each copied line takes
			// this row's ID as its ReceiptID, and the ReceiptReceiptEntry foreign key rejects
			// entry rows whose parent is absent.
			l.Rows.Add(n.Row) ;
			// Copy also adds each line's cost and tax onto this row's TotalAmount and TotalTax.
			// Both start at their default of 0, so the totals end up as sums over the copied lines
			// only.
			n.Items.Copy(order) ;
			jp = n ;
			// The new row was appended last, so its index is RecordCount - 1.
			jo = RecordCount - 1 ;
			q = true;
			return ( q ) ;
			#endregion

		}

		/// <summary>
		/// Builds the empty Receipt, ReceiptEntry and serial tables, each with its own key, column
		/// defaults and null rules. It then adds them to one DataSet, links them with cascading
		/// foreign keys, and adds the two named relations that the wrappers walk with GetChildRows.
		/// </summary>
		public override DataSet GetSchema()
		{
			#region iSCA Locator Generated
			DataColumn m;
			DataTable n;
			DataColumn o;
			DataTable j;
			DataColumn k;
			DataColumn p;
			DataTable s;
			DataColumn u;
			ForeignKeyConstraint v;
			DataSet w, l = new DataSet("PurchReceipt");
			n = new DataTable("Receipt");
			o = new DataColumn("ID", typeof(int));
			n.Columns.Add(o) ;
			// Passing true as the last argument makes ID the primary key of the Receipt table.
			n.Constraints.Add(new UniqueConstraint("OrderKey", new DataColumn[] {o}, true));
			// With the default seed of 0 and step of 1, newly created receipt rows get IDs 0, 1, 2
			// and so on.
			o.AutoIncrement = true;
			o.AllowDBNull = false;
			o.ReadOnly = true;
			o.Unique = true;
			m = new DataColumn("DBTimeStamp", typeof(byte[])); m.ReadOnly = true; n.Columns.Add ( m );
			m = new DataColumn("StoreID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("LinkID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("DocType", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("DocOption", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("Number", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("Status", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("OrderID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("OrderNo", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("SupplierID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			// Code and name columns such as this one have no default and allow null. The wrapper
			// getters turn null into an empty string, or into null for SupplierName.
			m = new DataColumn("SupplierCode", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("SupplierName", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("UserID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			// DateTime.Today is read when GetSchema runs, so a schema built on one day gives later
			// rows that earlier date as their default.
			m = new DataColumn("DatePosted", typeof(DateTime)); m.AllowDBNull = false; m.DefaultValue = DateTime.Today; n.Columns.Add ( m );
			m = new DataColumn("OrderDate", typeof(DateTime)); m.AllowDBNull = false; m.DefaultValue = DateTime.Today; n.Columns.Add ( m );
			m = new DataColumn("RequiredDate", typeof(DateTime)); m.AllowDBNull = false; m.DefaultValue = DateTime.Today; n.Columns.Add ( m );
			m = new DataColumn("LocationType", typeof(int), null); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("LocationID", typeof(int), null); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("LocationCode", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("Reference", typeof(string), null); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("AddrTo", typeof(string), null); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("ShipTo", typeof(string), null); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("PurchaserID", typeof(int), null); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("PurchaserCode", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("PurchaserName", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("Requisitioner", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("ShipViaID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("ShipViaCode", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("ShipViaName", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("FOBPoint", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("Freight", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("CurrencyID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("CurrencyCode", typeof(string)); n.Columns.Add ( m );
			m = new DataColumn("ExchangeRate", typeof(double)); m.AllowDBNull = false; m.DefaultValue = 1.0D; n.Columns.Add ( m );
			m = new DataColumn("InvDiscValue", typeof(double)); m.AllowDBNull = false; m.DefaultValue = 0.0D; n.Columns.Add ( m );
			m = new DataColumn("ExternalDocNo", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("SupplierDocNo", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("SupplierDelNo", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("SupplierDelDate", typeof(DateTime)); n.Columns.Add ( m );
			m = new DataColumn("PostingComment", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			// TotalAmount, ExtendedCost and TotalTax default to 0; bocReceiptItems.Copy adds onto
			// TotalAmount and TotalTax.
			m = new DataColumn("TotalAmount", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("ExtendedCost", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			m = new DataColumn("Comment", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; n.Columns.Add ( m );
			m = new DataColumn("TotalTax", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; n.Columns.Add ( m );
			j = new DataTable("ReceiptEntry");
			k = new DataColumn("ID", typeof(int));
			j.Columns.Add(k) ;
			// Making ID the primary key here is what lets bocReceiptItems.Load find an entry with
			// Rows.Find(ID).
			j.Constraints.Add(new UniqueConstraint("ReceiptEntryKey", new DataColumn[] {k}, true));
			k.AutoIncrement = true;
			// A seed and step of -1 give locally created entry rows the IDs -1, -2, -3 in creation
			// order.
			k.AutoIncrementSeed = -1;
			k.AutoIncrementStep = -1;
			k.AllowDBNull = false;
			k.ReadOnly = true;
			k.Unique = true;
			// ReceiptID ties each entry to Receipt.ID through the foreign key and the ReceiptEntry
			// relation. It has no default, so every new entry must set it before the row is added.
			p = new DataColumn("ReceiptID", typeof(int));
			p.AllowDBNull = false;
			j.Columns.Add(p) ;
			m = new DataColumn("DBTimeStamp", typeof(byte[])); m.ReadOnly = true; j.Columns.Add ( m );
			m = new DataColumn("StoreID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("LinkID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("LineNumber", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("EntryType", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("EntryID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("EntryCode", typeof(string)); j.Columns.Add ( m );
			// ItemType is stored as a short; the wrapper casts it through int in both directions.
			m = new DataColumn("ItemType", typeof(short)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("OrderNumber", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; j.Columns.Add ( m );
			m = new DataColumn("Description", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; j.Columns.Add ( m );
			m = new DataColumn("UOMID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("UOMCode", typeof(string)); j.Columns.Add ( m );
			m = new DataColumn("Quantity", typeof(double)); m.AllowDBNull = false; m.DefaultValue = 0.0D; j.Columns.Add ( m );
			m = new DataColumn("QtyInvoiced", typeof(double)); m.AllowDBNull = false; m.DefaultValue = 0.0D; j.Columns.Add ( m );
			// QtyPerUOM defaults to 1.0, so for a line that never sets it, bocItemSerials.Quantity
			// equals the line Quantity.
			m = new DataColumn("QtyPerUOM", typeof(double)); m.AllowDBNull = false; m.DefaultValue = 1.0D; j.Columns.Add ( m );
			m = new DataColumn("UnitCost", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			// LineDiscRate is read as a percentage; UnitAmount divides it by 100.
			m = new DataColumn("LineDiscRate", typeof(double)); m.AllowDBNull = false;m.DefaultValue = 0.0D;j.Columns.Add ( m );
			m = new DataColumn("BIDPrice", typeof(bool)); m.AllowDBNull = false; m.DefaultValue = false; j.Columns.Add ( m );
			m = new DataColumn("ExtendedCost", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("UnitCostRMS", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("UnitCostInv", typeof(decimal)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("ItemTaxID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("OrderEntryID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("InventoryOfflineID", typeof(int)); m.AllowDBNull = false; m.DefaultValue = 0; j.Columns.Add ( m );
			m = new DataColumn("Comment", typeof(string)); m.AllowDBNull = false; m.DefaultValue = string.Empty; j.Columns.Add ( m );
			m = new DataColumn("Correction", typeof(bool)); m.AllowDBNull = false; m.DefaultValue = false; j.Columns.Add ( m );
			m = new DataColumn("ExtendedDescription", typeof(string)); j.Columns.Add ( m );
			m = new DataColumn("SubDescription1", typeof(string)); j.Columns.Add ( m );
			m = new DataColumn("SubDescription2", typeof(string)); j.Columns.Add ( m );
			m = new DataColumn("SubDescription3", typeof(string)); j.Columns.Add ( m );
			// TaxRate has no default and allows null; ItemTaxRate reads null as 0.
			m = new DataColumn("TaxRate", typeof(double)); j.Columns.Add(m);
			// The serial table comes from boSerialNumber. Only its EntryID column is used here, as
			// the child side of the link to entry IDs.
			s = boSerialNumber.BuildSerialTable() ;
			u = s.Columns["EntryID"] ;
			l.Tables.Add ( n );
			l.Tables.Add ( j );
			l.Tables.Add ( s );
			v = new ForeignKeyConstraint("ReceiptReceiptEntry", new DataColumn[] {o}, new DataColumn[] {p});
			j.Constraints.Add(v) ;
			// With AcceptRejectRule.None, AcceptChanges or RejectChanges on a receipt row is not
			// carried to its entry rows.
			v.AcceptRejectRule = AcceptRejectRule.None;
			// Deleting a receipt row deletes its entries, which in turn delete their serial rows.
			// Changing a parent ID rewrites the matching child keys.
			v.DeleteRule = Rule.Cascade;
			v.UpdateRule = Rule.Cascade;
			v = new ForeignKeyConstraint("ReceiptEntrySerialEntry", new DataColumn[] {k}, new DataColumn[] {u});
			s.Constraints.Add(v) ;
			v.AcceptRejectRule = AcceptRejectRule.None;
			v.DeleteRule = Rule.Cascade;
			v.UpdateRule = Rule.Cascade;
			// Both relations pass false for createConstraints because the matching foreign keys
			// were already added above. The names ReceiptEntry and SerialNumber are the ones
			// GetChildRows uses in the wrappers.
			l.Relations.Add(new DataRelation("ReceiptEntry", new DataColumn[] {o}, new DataColumn[] {p}, false));
			l.Relations.Add(new DataRelation("SerialNumber", new DataColumn[] {k}, new DataColumn[] {u}, false));
			// Default views of ReceiptEntry list lines grouped by receipt and ordered by line
			// number, then by entry type and code.
			l.DefaultViewManager.DataViewSettings["ReceiptEntry"].Sort = "ReceiptID, LineNumber, EntryType, EntryCode";
			w = l ;
			return ( w ) ;
			#endregion

		}

		#region Entry Class

		/// <summary>
		/// Typed view over one Receipt row. Its getters cast column values directly, and setters
		/// that accept null store DBNull. It owns the line collection and a lazily built list of
		/// entry wrappers.
		/// </summary>
		public class borReceipt : borBase, IOrderReceipt
		{
			/// <summary>
			/// Owning business object; it is used to reach BRule for the currency lookup and
			/// Storage for the tables.
			/// </summary>
			private boReceipt uo;
			private bocReceiptItems up;
			private horCurrency uq;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private Guid ur;
			/// <summary>
			/// Cache for ReceiptEntries; it is null until first read or until reset through the
			/// setter.
			/// </summary>
			private IEnumerable<IOrderReceiptEntry> us;

			internal borReceipt(DataRow dr, boReceipt bo)
			: base(dr)
			{
				uo = bo;
				// The currency is resolved once, at construction. CurrencyID 0 gives null, and
				// later changes to CurrencyID do not refresh it.
				uq = CurrencyID==0?null:this.BO.BRule.Shared.Currency[CurrencyID];
				up = new bocReceiptItems(this);
				// RecalculateAll rewrites each line's stored ExtendedCost and accepts the change,
				// so building a wrapper leaves no line marked as modified by that step.
				up.RecalculateAll();
			}

			public boReceipt BO { get { return uo ; } }
			public bocReceiptItems Items { get { return up ; } }
			public horCurrency Currency { get { return uq ; } }

		    /// <summary>
		    /// Child entry rows reached through the ReceiptEntry relation built in GetSchema.
		    /// </summary>
		    internal DataRow[] EntryRows{get{return base.Row.GetChildRows("ReceiptEntry");}}

			public int ID
			{
				get { return (int)Row["ID"]; }
			}

			public int StoreID
			{
				get { return (int)Row["StoreID"]; }
			    internal set { Row["StoreID"] = value; }
			}

			public int LinkID
			{
				get { return (int)Row["LinkID"]; }
			}


			public ReceiptType DocType
			{
				get { return (ReceiptType)(int)Row["DocType"]; }
			    internal set { Row["DocType"] = (int)value; }
			}

			public int DocOption
			{
				get { return (int)Row["DocOption"]; }
			    internal set { Row["DocOption"] = value; }
			}

			public string Number
			{
				get { return (string)Row["Number"]; }
			    internal set { Row["Number"] = value; }
			}


			public ReceiptStatus Status
			{
				get { return (ReceiptStatus)(int)Row["Status"]; }
			    internal set { Row["Status"] = (int)value; }
			}

			public int OrderID
			{
				get { return (int)Row["OrderID"]; }
			    internal set { Row["OrderID"] = value; }
			}

			public int OrderNo
			{
				get { return (int)Row["OrderNo"]; }
			    internal set { Row["OrderNo"] = value; }
			}


			public int SupplierID
			{
				get { return (int)Row["SupplierID"]; }
			    internal set { Row["SupplierID"] = value; }
			}

			public string SupplierCode
			{
				// SupplierCode reads DBNull as an empty string, while SupplierName just below
				// reads it as null.
				get { return Row.IsNull("SupplierCode") ? string.Empty : (string)Row["SupplierCode"]; }
			    internal set { Row["SupplierCode"] = (object)value ?? Convert.DBNull; }
			}

			public string SupplierName
			{
				get { return Row.IsNull("SupplierName") ? null : (string)Row["SupplierName"]; }
			    internal set { Row["SupplierName"] = (object)value ?? Convert.DBNull; }
			}

			public int UserID
			{
				get { return (int)Row["UserID"]; }
			    internal set { Row["UserID"] = value; }
			}

			public DateTime DatePosted
			{
				get { return (DateTime)Row["DatePosted"]; }
			}

			public DateTime OrderDate
			{
				get { return (DateTime)Row["OrderDate"]; }
			}

			/// <summary>
			/// Write-only counterpart of OrderDate, used by Init; reads go through OrderDate.
			/// </summary>
			public DateTime iOrderDate
			{
				set { Row["OrderDate"] = value; }
			}

			public DateTime RequiredDate
			{
				get { return (DateTime)Row["RequiredDate"]; }
			}

			public DateTime iRequiredDate
			{
				set { Row["RequiredDate"] = value; }
			}

			public OrderLocationType LocationType
			{
				get { return (OrderLocationType)(int)Row["LocationType"]; }
			    internal set { Row["LocationType"] = (int)value; }
			}

			public int LocationID
			{
				get { return (int)Row["LocationID"]; }
			    internal set { Row["LocationID"] = value; }
			}

			public string LocationCode
			{
				get { return Row.IsNull("LocationCode") ? string.Empty : (string)Row["LocationCode"]; }
			    internal set { Row["LocationCode"] = (object)value ?? Convert.DBNull; }
			}

			public string Reference
			{
				get { return (string)Row["Reference"]; }
			    internal set { Row["Reference"] = value; }
			}

			public string AddrTo
			{
				get { return (string)Row["AddrTo"]; }
			    internal set { Row["AddrTo"] = value; }
			}

			public string ShipTo
			{
				get { return (string)Row["ShipTo"]; }
			    internal set { Row["ShipTo"] = value; }
			}

			public int PurchaserID
			{
				get { return (int)Row["PurchaserID"]; }
			    internal set { Row["PurchaserID"] = value; }
			}

			public string PurchaserCode
			{
				get { return Row.IsNull("PurchaserCode") ? string.Empty : (string)Row["PurchaserCode"]; }
			    internal set { Row["PurchaserCode"] = (object)value ?? Convert.DBNull; }
			}

			public string PurchaserName
			{
				get { return Row.IsNull("PurchaserName") ? string.Empty : (string)Row["PurchaserName"]; }
			    internal set { Row["PurchaserName"] = (object)value ?? Convert.DBNull; }
			}

			public string Requisitioner
			{
				get { return (string)Row["Requisitioner"]; }
			    internal set { Row["Requisitioner"] = value; }
			}


			public int ShipViaID
			{
				get { return (int)Row["ShipViaID"]; }
			    internal set { Row["ShipViaID"] = value; }
			}

			public string ShipViaCode
			{
				get { return Row.IsNull("ShipViaCode") ? string.Empty : (string)Row["ShipViaCode"]; }
			    internal set { Row["ShipViaCode"] = (object)value ?? Convert.DBNull; }
			}

			public string ShipViaName
			{
				get { return Row.IsNull("ShipViaName") ? string.Empty : (string)Row["ShipViaName"]; }
			    internal set { Row["ShipViaName"] = (object)value ?? Convert.DBNull; }
			}

			public string FOBPoint
			{
				get { return (string)Row["FOBPoint"]; }
			    internal set { Row["FOBPoint"] = value; }
			}

			public string Freight
			{
				get { return (string)Row["Freight"]; }
			    internal set { Row["Freight"] = value; }
			}

			public int CurrencyID
			{
				get { return (int)Row["CurrencyID"]; }
			    internal set { Row["CurrencyID"] = value; }
			}

			public string CurrencyCode
			{
				get { return Row.IsNull("CurrencyCode") ? string.Empty : (string)Row["CurrencyCode"]; }
			    internal set { Row["CurrencyCode"] = (object)value ?? Convert.DBNull; }
			}

			public double ExchangeRate
			{
				get { return (double)Row["ExchangeRate"]; }
			    internal set { Row["ExchangeRate"] = value; }
			}

			public double InvDiscValue
			{
				get { return (double)Row["InvDiscValue"]; }
			    internal set { Row["InvDiscValue"] = value; }
			}

			public string ExternalDocNo
			{
				get { return (string)Row["ExternalDocNo"]; }
			    internal set { Row["ExternalDocNo"] = value; }
			}

			public string SupplierDocNo
			{
				get { return (string)Row["SupplierDocNo"]; }
			    internal set { Row["SupplierDocNo"] = value; }
			}

			public string SupplierDelNo
			{
				get { return (string)Row["SupplierDelNo"]; }
			    internal set { Row["SupplierDelNo"] = value; }
			}

			public bool IsSupplierDelDateNull()
			{
				return Row.IsNull("SupplierDelDate");
			}

			public DateTime? SupplierDelDate
			{
                // DBNull gives a null DateTime?; otherwise the stored date is unboxed.
                get { return Row["SupplierDelDate"] == DBNull.Value ? (DateTime?)null : (DateTime)Row["SupplierDelDate"]; }
			}

			/// <summary>
			/// Init calls this only with a non-null date and uses ClearSupplierDelDate for the null
			/// case.
			/// </summary>
			internal void SetSupplierDelDate(DateTime? value)
			{
				Row["SupplierDelDate"] = value;
			}

		    internal void ClearSupplierDelDate()
		    {
		        Row["SupplierDelDate"] = Convert.DBNull;
		    }

			public string PostingComment
			{
				get { return (string)Row["PostingComment"]; }
			    internal set { Row["PostingComment"] = value; }
			}

			public decimal TotalAmount
			{
				get { return (decimal)Row["TotalAmount"]; }
			    internal set { Row["TotalAmount"] = value; }
			}

			public decimal ExtendedCost
			{
				get { return (decimal)Row["ExtendedCost"]; }
			    internal set { Row["ExtendedCost"] = value; }
			}

			public string Comment
			{
				get { return Row.IsNull("Comment") ? string.Empty : (string)Row["Comment"]; }
			    internal set { Row["Comment"] = (object)value ?? Convert.DBNull; }
			}

			public decimal TotalTax
			{
				get { return (decimal)Row["TotalTax"]; }
			    internal set { Row["TotalTax"] = value; }
			}

            /// <summary>
            /// Gets or sets a <see cref="Guid"/> that associates this entity 
            /// with the partner system to which it is being synced to.
            /// </summary>
            /// <value>The GUID used to link this entity with one created 
            /// in a partner system.</value>
            /// <remarks>This value is not intended for use in development.</remarks>
            public Guid SyncGuid { get { return ur; } set { ur = value; } }

            /// <summary>
            /// Gets receipt entries.
            /// </summary>
            /// <value>The receipt entries for this entity.</value>
            public IEnumerable<IOrderReceiptEntry> ReceiptEntries
            {
                get
                {
                    // The list is built once, from the entry rows present at the first read.
                    // Entries added afterwards do not appear until the setter replaces or resets
                    // the cache.
                    if (us == null)
                    {
                        List<IOrderReceiptEntry> values = new List<IOrderReceiptEntry>();

                        foreach (DataRow dr in EntryRows)
                            values.Add(new borReceiptItemEntry(dr, this));

                        // The cache is stored as an array snapshot of the wrappers, not as a live
                        // view of the rows.
                        us = values.ToArray();
                    }

                    return us;
                }
                set
                {
                    // Assigning null makes the next read rebuild the list from the current entry
                    // rows.
                    us = value;
                }
            }
		}

		/// <summary>
		/// Typed view over one ReceiptEntry row. It owns the line's serial collection and lazily
		/// looks up the item record for item lines.
		/// </summary>
		public class borReceiptItemEntry : borBase, IOrderReceiptEntry
		{
			private borReceipt ut;
			private bocItemSerials uu;
			/// <summary>
			/// Cached item record for Item; cleared whenever the wrapped row is replaced.
			/// </summary>
			private recItemPO uv;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private Guid uw;

			internal borReceiptItemEntry(DataRow dr, borReceipt parent)
			: base(dr)
			{
				ut = parent;
				uu = new bocItemSerials(this);
			}

			/// <summary>
			/// Swapping the row drops the cached item, so the next read of Item looks it up again
			/// for the new row.
			/// </summary>
			internal override void ReplaceRow(DataRow row)
			{
				base.ReplaceRow(row);
				uv = null;
			}

		    public recItemPO Item
		    {
		        get 
                {
                    // The lookup runs only for Item entries with a nonzero EntryID. Other lines
                    // return null and repeat the check on each read, and a null lookup result is
                    // retried next time.
                    if (uv == null && EntryType == OrderEntryType.Item && EntryID != 0)
                        uv = Parent.BO.BRule.DbRul.Record.GetItem(EntryID, true, false);

                    return uv;
                }
		    }

			public borReceipt Parent { get { return ut ; } }
			public bocItemSerials Serials { get { return uu ; } }

			public int ID
			{
				get { return (int)Row["ID"]; }
			}

			public int ReceiptID
			{
				get { return (int)Row["ReceiptID"]; }
			    internal set { Row["ReceiptID"] = value; }
			}

			public int StoreID
			{
				get { return (int)Row["StoreID"]; }
			    internal set { Row["StoreID"] = value; }
			}

			public int LinkID
			{
				get { return (int)Row["LinkID"]; }
			}

			public int LineNumber
			{
				get { return (int)Row["LineNumber"]; }
				set { Row["LineNumber"] = value; }
			}

			public OrderEntryType EntryType
			{
				get { return (OrderEntryType)(int)Row["EntryType"]; }
			    internal set { Row["EntryType"] = (int)value; }
			}

			public int EntryID
			{
				get { return (int)Row["EntryID"]; }
			    internal set { Row["EntryID"] = value; }
			}

			public string EntryCode
			{
				get { return Row.IsNull("EntryCode") ? string.Empty : (string)Row["EntryCode"]; }
			    internal set { Row["EntryCode"] = (object)value ?? Convert.DBNull;}
			}

			public ItemType ItemType
			{
				get { return (ItemType)(short)Row["ItemType"]; }
			    internal set { Row["ItemType"] = (short)(int)value; }
			}

			public string OrderNumber
			{
				get { return (string)Row["OrderNumber"]; }
			    internal set { Row["OrderNumber"] = value; }
			}

			public string Description
			{
				get { return (string)Row["Description"]; }
			    internal set { Row["Description"] = value; }
			}

			public int UOMID
			{
				get { return (int)Row["UOMID"]; }
			    internal set { Row["UOMID"] = value;}
			}

			public string UOMCode
			{
				get { return Row.IsNull("UOMCode") ? string.Empty : (string)Row["UOMCode"]; }
			    internal set { Row["UOMCode"] = (object)value ?? Convert.DBNull; }
			}

			public double Quantity
			{
				get { return (double)Row["Quantity"]; }
			    internal set { Row["Quantity"] = value; }
			}

			public double QtyInvoiced
			{
				get { return (double)Row["QtyInvoiced"]; }
			    internal set { Row["QtyInvoiced"] = value; }
			}

			public double QtyPerUOM
			{
				get { return (double)Row["QtyPerUOM"]; }
			    internal set { Row["QtyPerUOM"] = value; }
			}

			public decimal UnitCost
			{
				get { return (decimal)Row["UnitCost"]; }
			    internal set { Row["UnitCost"] = value; }
			}

			public double LineDiscRate
			{
				get { return (double)Row["LineDiscRate"]; }
			    internal set { Row["LineDiscRate"] = value; }
			}

			public decimal UnitCostRMS
			{
				get { return (decimal)Row["UnitCostRMS"]; }
			    internal set { Row["UnitCostRMS"] = value; }
			}

			public decimal UnitCostInv
			{
				get { return (decimal)Row["UnitCostInv"]; }
			    internal set { Row["UnitCostInv"] = value; }
			}

			public decimal ExtendedCost
			{
				// The getter computes its value from UnitAmount and Quantity instead of reading
				// the stored column, and does not round it. For example, UnitCost 4.10 with no
				// discount and Quantity 3 gives 12.30.
				get { return UnitAmount * (decimal)(double)Row["Quantity"]; }
			    // The setter writes the stored ExtendedCost column, which UpdateExtendedCost fills
			    // and the getter above does not read.
			    internal set { Row["ExtendedCost"] = value; }
			}

			public int ItemTaxID
			{
				get { return (int)Row["ItemTaxID"]; }
			    internal set { Row["ItemTaxID"] = value; }
			}

			public int OrderEntryID
			{
				get { return (int)Row["OrderEntryID"]; }
			    internal set { Row["OrderEntryID"] = value; }
			}

			public int InventoryOfflineID
			{
				get { return (int)Row["InventoryOfflineID"]; }
			    internal set { Row["InventoryOfflineID"] = value; }
			}

            public string Comment
            {
                get { return (string)Row["Comment"]; }
			    internal set { Row["Comment"] = value; }
            }

            public bool Correction
            {
                get { return (bool)Row["Correction"]; }
                internal set { Row["Correction"] = value; }
            }

            public bool BIDPrice
            {
				get { return (bool)Row["BIDPrice"]; }
				internal set { Row["BIDPrice"] = value; }
            }

            /// <summary>
            /// Gets or sets a possibly empty or null extended description entry.
            /// </summary>
            /// <value>The extended description entry.</value>
			public string ExtendedDescription
			{
				get { return Row.IsNull("ExtendedDescription") ? null : (string)Row["ExtendedDescription"]; }
				set { Row["ExtendedDescription"] = value; }
			}

            /// <summary>
            /// Gets a possibly empty or null sub description entry.
            /// </summary>
            /// <value>The sub description one entry.</value>
			public string SubDescription1
			{
				get { return Row.IsNull("SubDescription1") ? null : (string)Row["SubDescription1"]; }
			}

            /// <summary>
            /// Gets a possibly empty or null sub description entry.
            /// </summary>
            /// <value>The sub description two entry.</value>
			public string SubDescription2
			{
				get { return Row.IsNull("SubDescription2") ? null : (string)Row["SubDescription2"]; }
			}

            /// <summary>
            /// Gets a possibly empty or null sub description entry.
            /// </summary>
            /// <value>The sub description three entry.</value>
			public string SubDescription3
			{
				get { return Row.IsNull("SubDescription3") ? null : (string)Row["SubDescription3"]; }
			}

			/// <summary>
			/// This is the same test Item uses before it looks up a record.
			/// </summary>
			public bool IsItemEntry
			{
				get { return EntryType == OrderEntryType.Item && EntryID != 0; }
			}

			public double ItemTaxRate
			{
				// A null TaxRate reads as 0, and any stored numeric value is converted to double.
				get { return Row.IsNull("TaxRate") ? 0d : Convert.ToDouble(Row["TaxRate"]); }
			    internal set { Row["TaxRate"] = value; }
			}

			/// <summary>
			/// Unit cost after the line discount percentage, rounded to CurrencyDecimals.CostDigits places.
			/// For example, 12.50 at 10% gives 12.50 - 1.25 = 11.25. Math.Round on decimal rounds
			/// midpoints to even.
			/// </summary>
			public decimal UnitAmount
			{
				get
				{
					decimal l=UnitCost;

					// The double rate is converted to decimal so the discount arithmetic stays in
					// decimal.
					decimal dis = Convert.ToDecimal(LineDiscRate);
					// A zero rate skips the subtraction, but the unit cost is still rounded below.
					if(dis != 0)
						l -= l * dis / 100;

					return ( Math.Round(l, CurrencyDecimals.CostDigits )) ;
				}
			}

            /// <summary>
            /// Gets or sets a <see cref="Guid"/> that associates this entity 
            /// with the partner system to which it is being synced to.
            /// </summary>
            /// <value>The GUID used to link this entity with one created 
            /// in a partner system.</value>
            /// <remarks>This value is not intended for use in development.</remarks>
            public Guid SyncGuid { get { return uw; } set { uw = value; } }

            /// <summary>
            /// Stores ExtendedCost rounded to CurrencyDecimals.CostDigits places. A zero quantity stores 0
            /// without computing anything. For example, UnitAmount 11.25 × 2.5 = 28.125, then
            /// rounded to CostDigits places.
            /// </summary>
            internal void UpdateExtendedCost()
		    {
		        if (Quantity != 0)
		            ExtendedCost = Math.Round(UnitAmount*(decimal) Quantity, CurrencyDecimals.CostDigits);
		        else
		            ExtendedCost = 0;
		    }
		}

		/// <summary>
		/// Collection of the entry lines under one receipt. It supports selecting a line by ID,
		/// copying receivable lines from an order, and recomputing stored line costs.
		/// </summary>
		public class bocReceiptItems :
			bocBase
		{
			private borReceipt ux;
			private borReceiptItemEntry uy;

			internal bocReceiptItems(borReceipt parent) { ux = parent; }

			/// <summary>
			/// The shared ReceiptEntry table in the owning object's Storage, used for new rows and
			/// for primary-key lookups.
			/// </summary>
			private DataTable EntryTable{get{return ux.BO.Storage.Tables["ReceiptEntry"];}}

			/// <summary>
			/// Enumeration walks the receipt row's children through the ReceiptEntry relation, so
			/// only this receipt's lines appear.
			/// </summary>
			internal override DataRow[] Rows{get{return ux.Row.GetChildRows("ReceiptEntry");}}
			internal override borBase CreateRecord(DataRow row) { return new borReceiptItemEntry(row, ux); }

			public borReceiptItemEntry Current
			{
				get { return uy; }
			}

			/// <summary>
			/// Selects the line with the given ID if it belongs to this receipt. On any failure it
			/// returns false and leaves Current as it was.
			/// </summary>
			public bool Load(int ID)
			{
				// If the requested line is already current, it returns at once without another
				// lookup.
				if(uy != null && uy.ID == ID)
					return ( true ) ;
				// Find works because ID is the ReceiptEntry primary key; an unknown ID gives null.
				DataRow l = EntryTable.Rows.Find(ID) ;
				if ( l == null )
					return ( false ) ;

				borReceiptItemEntry m = new borReceiptItemEntry(l, ux) ;
				// An entry that exists but belongs to another receipt is rejected.
				if ( m.ReceiptID != ux.ID )
					return ( false ) ;
				uy = m ;

				return ( uy != null ) ;
			}

			/// <summary>
			/// Adds one entry row per order line that has something to receive and adds each line's
			/// cost and tax onto the receipt totals.
			/// </summary>
			public bool Copy(boOrder.borOrder order)
			{
				borReceiptItemEntry l;
				foreach ( boOrder.borOrderItemEntry n in order.Items )
				{
                    // Lines with a zero QtyToReceive are skipped, so a fully received order adds
                    // no entries and leaves the totals unchanged.
                    if ( !( n.QtyToReceive != 0 ) ) 
						continue ;
					l = new borReceiptItemEntry(EntryTable.NewRow(), ux) ;
					l.Row.BeginEdit() ;
                    // The receipt row already has its ID from NewRow and is in the table, which
                    // satisfies the foreign key when this row is added.
                    l.ReceiptID = ux.ID;
					l.StoreID = n.StoreID;
					l.LineNumber = n.LineNumber;
					l.EntryType = n.EntryType;
					l.EntryID = n.EntryID;
					l.EntryCode = n.EntryCode;
					l.ItemType = n.ItemType;
					l.OrderNumber = n.OrderNumber;
					l.Description = n.Description;
					l.ExtendedDescription = n.ExtendedDescription;
					l.UOMID = n.UOMID;
					l.UOMCode = n.UOMCode;
					// The received quantity is the order line's QtyToReceive, not its ordered
					// quantity.
					l.Quantity = n.QtyToReceive;
					l.QtyPerUOM = n.QtyPerUOM;
					l.UnitCost = n.UnitCost;
					l.LineDiscRate = n.LineDiscRate;
					l.UnitCostRMS = ((boOrder.borOrderEntry)n).UnitCostRMS;
					l.UnitCostInv = ((boOrder.borOrderEntry)n).UnitCostRMS;
					l.ItemTaxID = ((boOrder.borOrderEntry)n).ItemTaxID;
					l.OrderEntryID = n.ID;
					l.InventoryOfflineID = n.InventoryOfflineID;
					l.Comment = n.Comment;
					l.BIDPrice = n.BIDPrice;
					l.ItemTaxRate = ((boOrder.borOrderEntry)n).ItemTaxRate;
					// The stored ExtendedCost is written inside the same edit as the other fields,
					// before EndEdit.
					l.UpdateExtendedCost();
					l.Row.EndEdit() ;
					// The receipt's totals are those of its lines.
					ux.TotalAmount += l.ExtendedCost;
					// Tax is rounded per line to DisplayDigits and then summed. The rate
					// multiplies the cost directly, with no division by 100 as LineDiscRate has;
					// for example, 20.00 at a rate of 0.15 adds 3.00.
					ux.TotalTax += Math.Round(l.ExtendedCost * (decimal)l.ItemTaxRate, CurrencyDecimals.DisplayDigits);
					// The row is added to the table only after EndEdit and after the totals have
					// been updated.
					EntryTable.Rows.Add(l.Row) ;
				}
				return ( true ) ;
			}

            /// <summary>
            /// Rewrites the stored ExtendedCost of every line, then accepts each row so the
            /// recomputed value counts as original rather than as a pending change.
            /// </summary>
            internal void RecalculateAll()
            {
                foreach (borReceiptItemEntry l in this)
                {
                    l.UpdateExtendedCost();
                    l.Row.AcceptChanges() ;
                }
            }

		}

		/// <summary>
		/// Serial-number collection for one entry line. It exposes the line's item, the unit
		/// quantity and the direction flag to the serial editing contract, and copies serial rows
		/// into caller tables.
		/// </summary>
		public class bocItemSerials :
			bocBase, biSerialNumberEdit
		{
			private borReceiptItemEntry uz;

			internal bocItemSerials(borReceiptItemEntry parent) { uz = parent; }

			/// <summary>
			/// The shared SerialEntry table in Storage; GetSerial filters its rows by this line's
			/// ID.
			/// </summary>
			private DataTable SerialTable{get{return uz.Parent.BO.Storage.Tables["SerialEntry"];}}

			/// <summary>
			/// Serial rows are reached through the SerialNumber relation, whose child key is the
			/// serial table's EntryID.
			/// </summary>
			internal override DataRow[] Rows{get{return uz.Row.GetChildRows("SerialNumber");}}
			/// <summary>
			/// Each serial record is built with the item's SerialNumberCount, so the line's Item
			/// must be non-null and a recItem when records are created.
			/// </summary>
			internal override borBase CreateRecord(DataRow row) { return new boSerialNumber.borSerialNumber(row, uz.Parent.BO, ((RMSPOP.DB.recItem)uz.Item).SerialNumberCount); }

			public bool Positive
			{
				// Serials count as positive for every receipt type except DirectPurchase.
				get { return uz.Parent.DocType != ReceiptType.DirectPurchase; }
			}

			public double Quantity
			{
				// The quantity is expressed in base units; for example, 3 received at 12 per UOM
				// gives 36.
				get { return uz.Quantity * uz.QtyPerUOM; }
			}

			public recItemPO Item
			{
				get { return uz.Item; }
			}

			/// <summary>
			/// Copies this line's serial rows into tbl, each with its second value set to null,
			/// then accepts them so they enter tbl as unchanged rows. It returns true.
			/// </summary>
			public bool LoadSerial(DataTable tbl)
			{
				object[] l;
				DataRow[] m = Rows;

				for (int n = 0; n < m.Length; n ++)
				{
					l = m[n].ItemArray;
					l[1] = null;
					tbl.Rows.Add ( l );
				}
				tbl.AcceptChanges();

				return ( true ) ;
			}

			public DataTable GetSerial()
			{
		        bool entryIDMatch;
				// Clone copies only the schema of the serial table, so the result starts empty and
				// receives just the matching rows.
				var l=SerialTable.Clone();

				foreach(DataRow src in SerialTable.Rows)
				{
					// Rows with a DBNull EntryID are skipped. Only rows whose EntryID equals this
					// line's ID (the SerialNumber relation) are copied.
					entryIDMatch = src["EntryID"]!=System.DBNull.Value && Convert.ToInt32(src["EntryID"]) == uz.ID;
					if(!entryIDMatch)
						continue;
					l.ImportRow(src);
				}
				return ( l ) ;
			}

			public bool SaveSerial(DataTable tbl)
			{
				return ( true ) ;
			}
		}

		#endregion
	}
}
