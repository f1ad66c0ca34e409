/*
 * Holds a purchase requisition worksheet as an in-memory DataSet of three linked tables: needed
 * items (ReqItem), proposed order lines (ReqEntry), and order headers (ReqHeader) that group lines
 * by supplier, currency, location and reference. The boReqWksh object owns one collection per
 * table, and the collections reach the rows through the owner's Storage. Row wrappers
 * (borReqEntry, borReqHeader, borReqItem) read and write columns through typed properties. When an
 * entry's quantity, cost, header or accepted flag changes, it pushes the change into its parent
 * item's QtyOrder and its header's TotalAmount and accept counters, so those totals stay right
 * only if entries are changed through these wrapper methods. Call Init or Copy before adding
 * items, because header grouping, window checks and order dates read the batch.
 */
using System;
using System.Data;
using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
	public class boReqWksh : boBase
	{
		/// <summary>
		/// Built only by InitData as two empty tables named Order and OrderEntry, and exposed
		/// through the internal ds property; GetSchema does not touch it.
		/// </summary>
		DataSet schemaData;
		boOrder orderBo;
		hoBaseUOM baseUom;
		hoItemSupplier itemSupplier;
		bohReqBatch reqBatch;
		bocReqItems items;
		bocReqEntries entries;
		bocReqHeaders headers;
		/// <summary>
		/// Stays at its default value until SetMode is called, either directly or from Copy.
		/// </summary>
		boReqWkshEditMode editMode;


		/// <summary>
		/// Loads the base unit-of-measure list and refreshes the shared currency cache before any
		/// entry is built, because ApplyPurchaseUOM and ApplyCurrency look codes and rates up in
		/// them. The three collections all hold this object as owner and read its Storage tables by
		/// name.
		/// </summary>
		internal boReqWksh(BusinessRule br) : base(br)
		{
			itemSupplier = new hoItemSupplier(br);
			baseUom = new hoBaseUOM(br);
			baseUom.Load();
			br.Shared.Currency.Refresh(true);
			items = new bocReqItems(this);
			entries = new bocReqEntries(this);
			headers = new bocReqHeaders(this);
		}

		internal bohReqBatch Batch { get { return reqBatch; } }
		public bocReqItems Items { get { return items; } }
		public bocReqEntries Entries { get { return entries; } }
		public bocReqHeaders Headers { get { return headers; } }
		public boReqWkshEditMode EditMode { get { return editMode; } }
		public hoBaseUOM BaseUOM { get { return baseUom; } }
		internal hoItemSupplier supplier { get { return itemSupplier; } }
		internal DataSet ds { get { return schemaData; } }
		/// <summary>
		/// Created lazily on first use and then kept, so Clear only has to reset it when it was
		/// ever built.
		/// </summary>
		internal boOrder order
		{
			get
			{
				if (orderBo == null)
				{
					orderBo = new boOrder(BRule);
				}
				return orderBo;
			}
		}

		#region Fixed code

		/// <summary>
		/// Drops the batch and every cached current record before base.Clear, so no wrapper keeps
		/// pointing at a row of the old worksheet.
		/// </summary>
		public override void Clear()
		{
			reqBatch = null;
			entries.ClearCurrent();
			items.ClearCurrent();
			headers.ClearCurrent();
			if (orderBo != null)
			{
				orderBo.Clear();
			}
			base.Clear();
		}

		/// <summary>
		/// Clear runs first, so the batch passed in is attached to an empty worksheet.
		/// </summary>
		public void Init(bohReqBatch batch)
		{
			Clear();
			reqBatch = batch;
		}

		/// <summary>
		/// Starts a fresh batch dated today.
		/// </summary>
		public void Init()
		{
			Clear();
			reqBatch = new bohReqBatch(DateTime.Today);
		}

		/// <summary>
		/// Open orders the added items may join: table 0 the order headers, table 1 their lines.
		/// Null (or IncludeOpenOrders off) makes every line a new order.
		/// </summary>
		public DataSet OpenOrders { get; set; }

		/// <summary>
		/// Adds one needed item (ri.QtyNeeded) through ReqWkshItemProcessor and returns the new
		/// entry's ID, or 0 when the item is skipped.
		/// </summary>
		public int AddItem(recItemStatExt ri, bool allowDoNotOrder)
		{
			return ReqWkshItemProcessor.ProcessReqWkshItemLoaded(this, ri, allowDoNotOrder);
		}

		public int AddItem(recItemStatExt ri, double qty)
		{
			return ReqWkshItemProcessor.ProcessReqWkshItemWithQty(this, ri, qty);
		}

		/// <summary>
		/// Same, reading the item and its suppliers from itemData (tables Item, SupplierList,
		/// SupplierPrimary) instead of the database.
		/// </summary>
		public int AddItem(recItemStatExt ri, bool allowDoNotOrder, DataSet itemData)
		{
			return ReqWkshItemProcessor.ProcessReqWkshItemWithOrders(this, ri, allowDoNotOrder, itemData);
		}

		/// <summary>
		/// Merges the source's rows into this Storage and then marks them all Unchanged, so rows
		/// that were Added in the source come in as unmodified here. The source's edit mode is
		/// taken over last.
		/// </summary>
		internal void Copy(boReqWksh source)
		{
			Clear();
			reqBatch = source.Batch;
			Storage.Merge(source.Storage);
			Storage.AcceptChanges();
			SetMode(source.EditMode);
		}

		public void SetMode(boReqWkshEditMode mode)
		{
			editMode = mode;
		}

		#endregion

		#region Init schema

		/// <summary>
		/// Builds a second, separate DataSet that is not part of the worksheet schema.
		/// </summary>
		internal void InitData()
		{
			schemaData = new DataSet();
			schemaData.Tables.Add(new DataTable("Order"));
			schemaData.Tables.Add(new DataTable("OrderEntry"));
		}

		#endregion

		#region GetSchema
		/// <summary>
		/// The tables are added in a fixed order (ReqEntry at index 0, ReqItem at 1, ReqHeader at
		/// 2). The constraint code at the end looks tables up by that index, so changing the order
		/// breaks the foreign keys.
		/// </summary>
		public override DataSet GetSchema()
		{
			var ds = new DataSet("WorkSheet");

			DataTable tbl;
			DataColumn col;

			#region ReqEntry
			tbl = new DataTable("ReqEntry");

			#region ID
			// Generated IDs run -1, -2, -3 and so on, because both seed and step are -1. Making
			// this column the primary key is what lets bocReqEntries.Load use Rows.Find.
			col = new DataColumn("ID", typeof(int), null, MappingType.Element);
			tbl.Columns.Add(col);
			tbl.Constraints.Add(new UniqueConstraint("ReqEntryKey", new DataColumn[1] { col }, true));
			col.AutoIncrement = true;
			col.AutoIncrementSeed = -1;
			col.AutoIncrementStep = -1;
			col.AllowDBNull = false;
			col.ReadOnly = true;
			col.Unique = true;
			#endregion

			#region ItemID
			col = new DataColumn("ItemID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region StockLocationID
			col = new DataColumn("StoreID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region DBTimeStamp
			// Read-only, and nothing in this code writes it.
			col = new DataColumn("DBTimeStamp", typeof(byte[]), null, MappingType.Element);
			col.ReadOnly = true;
			tbl.Columns.Add(col);
			#endregion

			#region Item properties
			#region ItemCode
			col = new DataColumn("ItemCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ItemType
			col = new DataColumn("ItemType", typeof(short), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region Description
			col = new DataColumn("Description", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = String.Empty;
			tbl.Columns.Add(col);
			#endregion

			#region ItemTaxID
			col = new DataColumn("ItemTaxID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion
			#endregion

			#region OrderNumber
			col = new DataColumn("OrderNumber", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = String.Empty;
			tbl.Columns.Add(col);
			#endregion

			#region UOMID
			col = new DataColumn("UOMID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region UOMCode
			col = new DataColumn("UOMCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region RestockLevel
			col = new DataColumn("RestockLevel", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region ReorderPoint
			col = new DataColumn("ReorderPoint", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region QuantityCommitted
			col = new DataColumn("QuantityCommitted", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region Quantity
			col = new DataColumn("Quantity", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region QtyPerUOM
			// Defaults to 1, so an entry without a purchase UOM counts each unit as one base unit
			// in QuantityBase.
			col = new DataColumn("QtyPerUOM", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 1;
			tbl.Columns.Add(col);
			#endregion

			#region UnitCost
			// Cost in the entry's own currency per purchase UOM; UnitCostRms converts it to local
			// currency and base units.
			col = new DataColumn("UnitCost", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region LineDiscRate
			col = new DataColumn("LineDiscRate", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region ExtendedCost
			col = new DataColumn("ExtendedCost", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region TaxRate
			col = new DataColumn("TaxRate", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region OrderDate
			// DateTime.Today is taken when the schema is built, not when a row is added, so rows
			// added after midnight still default to the day the schema was made.
			col = new DataColumn("OrderDate", typeof(DateTime), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = DateTime.Today;
			tbl.Columns.Add(col);
			#endregion

			#region RequiredDate
			col = new DataColumn("RequiredDate", typeof(DateTime), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = DateTime.Today;
			tbl.Columns.Add(col);
			#endregion

			#region Comment
			col = new DataColumn("Comment", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = String.Empty;
			tbl.Columns.Add(col);
			#endregion

			#region HeaderID
			// Left nullable on purpose: the HeaderID setter stores 0 as DBNull, meaning "no
			// header", and the foreign key ignores null values.
			col = new DataColumn("HeaderID", typeof(int), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ActType
			col = new DataColumn("ActType", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region Accepted
			col = new DataColumn("Accepted", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tbl.Columns.Add(col);
			#endregion

			#region SupplierID
			col = new DataColumn("SupplierID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region SupplierCode
			col = new DataColumn("SupplierCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region SupplierName
			col = new DataColumn("SupplierName", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region CurrencyID
			col = new DataColumn("CurrencyID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region CurrencyCode
			col = new DataColumn("CurrencyCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ExchangeRate
			// Defaults to 1 and is only overwritten by ApplyCurrency for a nonzero currency.
			col = new DataColumn("ExchangeRate", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 1;
			tbl.Columns.Add(col);
			#endregion

			#region LocationType
			col = new DataColumn("LocationType", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region LocationID
			col = new DataColumn("LocationID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region LocationCode
			col = new DataColumn("LocationCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region LocationName
			col = new DataColumn("LocationName", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceID
			col = new DataColumn("ReferenceID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceNumber
			col = new DataColumn("ReferenceNumber", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceEntryID
			col = new DataColumn("ReferenceEntryID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceQuantity
			col = new DataColumn("ReferenceQuantity", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region FixedCost
			col = new DataColumn("FixedCost", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tbl.Columns.Add(col);
			#endregion

			#region QuantityOnHand
			// DataTable column lookup is case-insensitive, so borReqEntry.QuantityOnHand still
			// finds this column.
			col = new DataColumn("QuantityonHand", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion
			

			ds.Tables.Add(tbl);
			#endregion

			#region ReqItem
			tbl = new DataTable("ReqItem");

			#region ItemID
			// Its values must be unique; adding a second ReqItem row with the same ItemID throws a
			// ConstraintException.
			col = new DataColumn("ItemID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			// ItemID is the primary key, which Rows.Find in bocReqItems.Load relies on.
			tbl.Constraints.Add(new UniqueConstraint("ReqItemKey", new DataColumn[1] { col }, true));
			#endregion

			#region StockLocationID
			col = new DataColumn("StoreID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region DBTimeStamp
			col = new DataColumn("DBTimeStamp", typeof(byte[]), null, MappingType.Element);
			col.ReadOnly = true;
			tbl.Columns.Add(col);
			#endregion

			#region LastUpdated
			col = new DataColumn("LastUpdated", typeof(DateTime), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region Status
			col = new DataColumn("Status", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region Item properties
			#region ItemCode
			col = new DataColumn("ItemCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ItemName
			col = new DataColumn("ItemName", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ItemType
			// This and several of the following columns have AllowDBNull false and no default, so
			// each must be given a value before the row is added; bocReqItems.Add sets every one
			// of them.
			col = new DataColumn("ItemType", typeof(short), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region MatrixID
			col = new DataColumn("MatrixID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyOrder
			col = new DataColumn("QtyOrder", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region QtyNeeded
			col = new DataColumn("QtyNeeded", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyAvail
			col = new DataColumn("QtyAvail", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyStock
			col = new DataColumn("QtyStock", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyCommitted
			col = new DataColumn("QtyCommitted", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtySales
			col = new DataColumn("QtySales", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyTransferIn
			col = new DataColumn("QtyTransferIn", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyTransferOut
			col = new DataColumn("QtyTransferOut", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyPurchOpen
			col = new DataColumn("QtyPurchOpen", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyPurchReleased
			col = new DataColumn("QtyPurchReleased", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyPurchStanding
			col = new DataColumn("QtyPurchStanding", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region QtyReturn
			col = new DataColumn("QtyReturn", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region ReorderPoint
			col = new DataColumn("ReorderPoint", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region RestockLevel
			col = new DataColumn("RestockLevel", typeof(double), null, MappingType.Element);
			col.AllowDBNull = false;
			tbl.Columns.Add(col);
			#endregion

			#region LastSold
			col = new DataColumn("LastSold", typeof(DateTime), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion
			#endregion

			ds.Tables.Add(tbl);
			#endregion

			#region ReqHeader
			tbl = new DataTable("ReqHeader");

			#region ID
			// Same negative auto-numbering as ReqEntry.ID; bocReqHeaders.Load finds rows by this
			// primary key.
			col = new DataColumn("ID", typeof(int), null, MappingType.Element);
			tbl.Columns.Add(col);
			tbl.Constraints.Add(new UniqueConstraint("ReqOrder", new DataColumn[1] { col }, true));
			col.AutoIncrement = true;
			col.AutoIncrementSeed = -1;
			col.AutoIncrementStep = -1;
			col.AllowDBNull = false;
			col.ReadOnly = true;
			col.Unique = true;
			#endregion

			#region Accepted
			// Not marked non-null, because the header uses DBNull as a third "partly accepted"
			// state (see iRaiseHeaderAccepted).
			col = new DataColumn("Accepted", typeof(bool), null, MappingType.Element);
			col.DefaultValue = false;
			tbl.Columns.Add(col);
			#endregion

			#region SupplierID
			col = new DataColumn("SupplierID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region SupplierCode
			col = new DataColumn("SupplierCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region SupplierName
			col = new DataColumn("SupplierName", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region CurrencyID
			col = new DataColumn("CurrencyID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region CurrencyCode
			col = new DataColumn("CurrencyCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region LocationType
			col = new DataColumn("LocationType", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region LocationID
			col = new DataColumn("LocationID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region LocationCode
			col = new DataColumn("LocationCode", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region LocationName
			col = new DataColumn("LocationName", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceID
			col = new DataColumn("ReferenceID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region ReferenceNumber
			col = new DataColumn("ReferenceNumber", typeof(string), null, MappingType.Element);
			tbl.Columns.Add(col);
			#endregion

			#region OrderDate
			col = new DataColumn("OrderDate", typeof(DateTime), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = DateTime.Today;
			tbl.Columns.Add(col);
			#endregion

			#region RequiredDate
			col = new DataColumn("RequiredDate", typeof(DateTime), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = DateTime.Today;
			tbl.Columns.Add(col);
			#endregion

			#region TotalAmount
			col = new DataColumn("TotalAmount", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region OrderAmount
			col = new DataColumn("OrderAmount", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region SupplierMinAmt
			col = new DataColumn("SupplierMinAmt", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region Comment
			col = new DataColumn("Comment", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = String.Empty;
			tbl.Columns.Add(col);
			#endregion
			
			#region countTotal
			// Running counters kept by borReqHeader: the number of entries in the header and how
			// many of them are accepted. They are not recounted from the child rows.
			col = new DataColumn("countTotal", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion

			#region countAccept
			col = new DataColumn("countAccept", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0;
			tbl.Columns.Add(col);
			#endregion
			

			ds.Tables.Add(tbl);
			#endregion

			#region ReqItem - ReqEntry
			// Deleting a ReqItem or ReqHeader row cascades to its ReqEntry rows, and key changes
			// cascade too. AcceptRejectRule.None keeps AcceptChanges on a parent from spreading to
			// its children.
			ForeignKeyConstraint fk;

			// ReqItem - ReqEntry
			fk = new ForeignKeyConstraint("ReqItemReqEntry", new DataColumn[1] { ds.Tables[1].Columns["ItemID"] }, new DataColumn[1] { ds.Tables[0].Columns["ItemID"] });
			ds.Tables[0].Constraints.Add(fk);
			fk.AcceptRejectRule = AcceptRejectRule.None;
			fk.DeleteRule = Rule.Cascade;
			fk.UpdateRule = Rule.Cascade;

			// ReqOrder - ReqEntry
			fk = new ForeignKeyConstraint("ReqOrderReqEntry", new DataColumn[1] { ds.Tables[2].Columns["ID"] }, new DataColumn[1] { ds.Tables[0].Columns["HeaderID"] });
			ds.Tables[0].Constraints.Add(fk);
			fk.AcceptRejectRule = AcceptRejectRule.None;
			fk.DeleteRule = Rule.Cascade;
			fk.UpdateRule = Rule.Cascade;

			// Order Header
			UniqueConstraint uk;
			// One header per combination of supplier, currency, location type, location and
			// reference, which is the same key bocReqHeaders.Add uses to look for an existing
			// header.
			uk = new UniqueConstraint(new DataColumn[] 
				{
					ds.Tables[2].Columns["SupplierID"], 
					ds.Tables[2].Columns["CurrencyID"], 
					ds.Tables[2].Columns["LocationType"], 
					ds.Tables[2].Columns["LocationID"], 
					ds.Tables[2].Columns["ReferenceID"]
				});
			ds.Tables[2].Constraints.Add(uk);
			#endregion

			#region Relations
			// The relations are created without their own constraints, since the foreign keys
			// above already exist. Their names are what GetParentRow and GetChildRows use in the
			// entry and collection code.
			ds.Relations.Add("ItemEntry", ds.Tables[1].Columns["ItemID"], ds.Tables[0].Columns["ItemID"], false);
			ds.Relations.Add("HeaderEntry", ds.Tables[2].Columns["ID"], ds.Tables[0].Columns["HeaderID"], false);
			#endregion

			#region Sorting
			// Sets the default sort that views through DefaultViewManager get; Select calls in the
			// collections pass their own empty sort.
			ds.DefaultViewManager.DataViewSettings["ReqEntry"].Sort = "ItemCode";
			ds.DefaultViewManager.DataViewSettings["ReqItem"].Sort = "ItemCode";
			ds.DefaultViewManager.DataViewSettings["ReqHeader"].Sort = "SupplierCode, CurrencyCode, LocationType, LocationCode, ReferenceNumber";
			#endregion

			return ds;
		}
		#endregion

		/// <summary>
		/// Returns an empty string when no batch is set. Otherwise, for example with ItemSelect
		/// ReOrder and SupplierSelect LowerCost, it gives "Order Date: &lt;short date&gt;; Method:
		/// Reorder information; Supplier: Low Cost". Any value not named in a switch falls back to
		/// "Manual" or "Primary".
		/// </summary>
		public string Caption
		{
			get
			{
				var sb = new System.Text.StringBuilder();

				if (reqBatch != null)
				{
					sb.AppendFormat("Order Date: {0:d}; Method: ", reqBatch.OrderDate);
					switch (reqBatch.ItemSelect)
					{
						case ReqWkshItemSelect.SoldDate:
							sb.Append("Recently sold");
							break;
						case ReqWkshItemSelect.ReOrder:
							sb.Append("Reorder information");
							break;
						case ReqWkshItemSelect.Selected:
							sb.Append("Selected item's");
							break;
						default:
							sb.Append("Manual");
							break;
					}
					sb.Append("; Supplier: ");
					switch (reqBatch.SupplierSelect)
					{
						case ReqWkshSupplierSelect.LowerCost:
							sb.Append("Low Cost");
							break;
						case ReqWkshSupplierSelect.Selected:
							sb.Append("Selected");
							break;
						default:
							sb.Append("Primary");
							break;
					}
				}
				return sb.ToString();
			}
		}


		#region borReqHeader
		/// <summary>
		/// Wraps one ReqHeader row. Its Entries collection is scoped to this header through the
		/// HeaderEntry relation.
		/// </summary>
		public class borReqHeader : borBase
		{
			boReqWksh owner;
			bocReqEntries entries;

			/// <summary>
			/// The row may be null; borReqEntry builds an empty header this way and fills it later
			/// with ReplaceRow.
			/// </summary>
			internal borReqHeader(DataRow dr, boReqWksh bo) : base(dr)
			{
				owner = bo;
				entries = new bocReqEntries(bo, this);
			}


			public boReqWksh BO { get { return owner; } }
			public bocReqEntries Entries { get { return entries; } }

			public int ID { get { return (int)Row["ID"]; } }
			internal int SupplierID
			{
				get { return (int)Row["SupplierID"]; }
				set { Row["SupplierID"] = value; }
			}

			internal string SupplierCode
			{
				// A null code reads back as an empty string, but SupplierName below reads back as
				// null.
				get { return Row.IsNull("SupplierCode") ? String.Empty : (string)Row["SupplierCode"]; }
				set { Row["SupplierCode"] = value ?? Convert.DBNull; }
			}

			internal string SupplierName
			{
				get { return Row.IsNull("SupplierName") ? null : (string)Row["SupplierName"]; }
				set { Row["SupplierName"] = value ?? Convert.DBNull; }
			}

			internal int CurrencyID
			{
				get { return (int)Row["CurrencyID"]; }
				set { Row["CurrencyID"] = value; }
			}

			internal string CurrencyCode
			{
				get { return Row.IsNull("CurrencyCode") ? String.Empty : (string)Row["CurrencyCode"]; }
				set { Row["CurrencyCode"] = value ?? Convert.DBNull; }
			}

			internal OrderLocationType LocationType
			{
				get { return (OrderLocationType)(int)Row["LocationType"]; }
				set { Row["LocationType"] = (int)value; }
			}

			internal int LocationID
			{
				get { return (int)Row["LocationID"]; }
				set { Row["LocationID"] = value; }
			}

			internal string LocationCode
			{
				get { return Row.IsNull("LocationCode") ? String.Empty : (string)Row["LocationCode"]; }
				set { Row["LocationCode"] = value ?? Convert.DBNull; }
			}

			internal string LocationName
			{
				get { return Row.IsNull("LocationName") ? String.Empty : (string)Row["LocationName"]; }
				set { Row["LocationName"] = value ?? Convert.DBNull; }
			}

			internal int ReferenceID
			{
				get { return (int)Row["ReferenceID"]; }
				set { Row["ReferenceID"] = value; }
			}

			internal string ReferenceNumber
			{
				get { return Row.IsNull("ReferenceNumber") ? String.Empty : (string)Row["ReferenceNumber"]; }
				set { Row["ReferenceNumber"] = value ?? Convert.DBNull; }
			}

			internal DateTime OrderDate
			{
				get { return (DateTime)Row["OrderDate"]; }
				set { Row["OrderDate"] = value; }
			}

			/// <summary>
			/// Public setter with no side effects; bocReqHeaders.Add and SetRequiredDate write
			/// through it.
			/// </summary>
			public DateTime iRequiredDate
			{
				get { return (DateTime)Row["RequiredDate"]; }
				set { Row["RequiredDate"] = value; }
			}

			internal decimal TotalAmount
			{
				get { return (decimal)Row["TotalAmount"]; }
				set { Row["TotalAmount"] = value; }
			}

			internal decimal OrderAmount
			{
				get { return (decimal)Row["OrderAmount"]; }
				set { Row["OrderAmount"] = value; }
			}

			internal decimal SupplierMinAmt
			{
				get { return (decimal)Row["SupplierMinAmt"]; }
				set { Row["SupplierMinAmt"] = value; }
			}

			public string Comment
			{
				get { return (string)Row["Comment"]; }
				set { Row["Comment"] = value; }
			}

			internal bool IsAccepted
			{
				get { return (bool)Row["Accepted"]; }
				set { Row["Accepted"] = value; }
			}
			/// <summary>
			/// True when entries under this header are mixed, some accepted and some not.
			/// </summary>
			internal bool IsAcceptedNull() { return Row.IsNull("Accepted"); }
			internal void SetAcceptedNull() { Row["Accepted"] = Convert.DBNull; }

			int countTotal
			{
				get { return (int)Row["countTotal"]; }
				set { Row["countTotal"] = value; }
			}

			int countAccept
			{
				get { return (int)Row["countAccept"]; }
				set { Row["countAccept"] = value; }
			}

			/// <summary>
			/// Shows the mixed (null) state as accepted; writing a value always replaces the null
			/// with a definite flag.
			/// </summary>
			public bool Accepted
			{
				get { return IsAcceptedNull() ? true : IsAccepted; }
				set { IsAccepted = value; }
			}

			public void SetRequiredDate(DateTime val)
			{
				iRequiredDate = val;
			}

			/// <summary>
			/// A mixed or unaccepted header becomes fully accepted, and a fully accepted one
			/// becomes fully unaccepted. Every child entry's flag is set directly and both counters
			/// are recounted from the entries actually visited. For example, 3 entries with 1
			/// accepted is a null (mixed) state, so it becomes 3 of 3 accepted.
			/// </summary>
			public void ToggleAccepted()
			{
				bool accept = IsAcceptedNull() || !IsAccepted;
				int count = 0;
				foreach (borReqEntry entry in Entries)
				{
					entry.iAccepted = accept;
					count++;
				}
				countTotal = count;
				if (accept)
				{
					countAccept = count;
				}
				else
				{
					countAccept = 0;
				}
				iRaiseHeaderAccepted();
			}

			/// <summary>
			/// Called by an entry joining this header, with that entry's accepted flag. Both
			/// counters go up by one when accepted, only the total otherwise, and then the
			/// tri-state flag is worked out again.
			/// </summary>
			internal void AddEntry(bool accept)
			{
				int count = countTotal;
				countTotal = count + 1;
				if (accept)
				{
					count = countAccept;
					countAccept = count + 1;
				}
				iRaiseHeaderAccepted();
			}

			/// <summary>
			/// Mirror of AddEntry for an entry leaving; the flag passed must be the one counted
			/// when it joined, or countAccept drifts.
			/// </summary>
			internal void RemoveEntry(bool accept)
			{
				int count = countTotal;
				countTotal = count - 1;
				if (accept)
				{
					count = countAccept;
					countAccept = count - 1;
				}
				iRaiseHeaderAccepted();
			}
			/// <summary>
			/// Called after a single entry has already flipped its flag. accept is the new value,
			/// so +1 for true and -1 for false.
			/// </summary>
			internal void ApplyAcceptChange(bool accept)
			{
				if (accept)
				{
					countAccept += 1;
				}
				else
				{
					countAccept -= 1;
				}
				iRaiseHeaderAccepted();
			}

			/// <summary>
			/// Derives the tri-state flag from the counters: no entries or none accepted gives
			/// false, all accepted gives true, and anything else gives DBNull. For example,
			/// countTotal 4 and countAccept 4 gives true; 4 and 2 gives null.
			/// </summary>
			void iRaiseHeaderAccepted()
			{
				if (countAccept == 0 || countTotal == 0)
				{
					IsAccepted = false;
				}
				else if (countAccept == countTotal)
				{
					IsAccepted = true;
				}
				else
				{
					SetAcceptedNull();
				}
			}
			
		}
		#endregion


		#region borReqEntry
		/// <summary>
		/// Wraps one ReqEntry row together with its parent item and header wrappers. Its setters
		/// keep those parents' QtyOrder, TotalAmount and accept counters in step.
		/// </summary>
		public class borReqEntry : borBase
		{
			boReqWksh owner;
			borReqItem item;
			borReqHeader header;

			/// <summary>
			/// Both parent wrappers start without a row and are then bound to the parent rows of
			/// this entry's current ItemID and HeaderID.
			/// </summary>
			internal borReqEntry(DataRow dr, boReqWksh bo) : base(dr)
			{
				owner = bo;
				item = new borReqItem(null, bo);
				header = new borReqHeader(null, bo);
				iLoadItem();
				iLoadHeader();
			}

			/// <summary>
			/// Rebinding to another row must also rebind the parent wrappers, or Item and Header
			/// would still point at the previous entry's parents.
			/// </summary>
			internal override void ReplaceRow(DataRow dr)
			{
				base.ReplaceRow(dr);
				iLoadItem();
				iLoadHeader();
			}

			public boReqWksh BO { get { return owner; } }
			public borReqItem Item { get { return item; } }
			public borReqHeader Header { get { return header; } }

			public int ID { get { return (int)Row["ID"]; } }
			internal int ItemID
			{
				get { return (int)Row["ItemID"]; }
				set
				{
					Row["ItemID"] = value;
					iLoadItem();
				}
			}

			/// <summary>
			/// ItemID 0 is the default value and means "no item", so no parent row is looked up. A
			/// nonzero ID with no matching ReqItem row gives a null parent row.
			/// </summary>
			void iLoadItem()
			{
				if (ItemID == 0)
				{
					item.ReplaceRow(null);
				}
				else
				{
					item.ReplaceRow(Row.GetParentRow("ItemEntry"));
				}
			}

			internal int StockLocationID
			{
				get { return (int)Row["StoreID"]; }
				set { Row["StoreID"] = value; }
			}

			/// <summary>
			/// Setting the tax class also refreshes TaxRate from the shared item-tax table, so
			/// later amount recalculations use the new rate.
			/// </summary>
			internal int ItemTaxID
			{
				get { return (int)Row["ItemTaxID"]; }
				set
				{
					Row["ItemTaxID"] = value;
					TaxRate = (double)BO.BRule.Shared.ItemTax.TaxRate(value);
				}
			}

			internal string ItemCode
			{
				get { return Row.IsNull("ItemCode") ? String.Empty : (string)Row["ItemCode"]; }
				set { Row["ItemCode"] = value ?? Convert.DBNull; }
			}

			internal ItemType ItemType
			{
				get { return (ItemType)(short)Row["ItemType"]; }
				// Stored as a short to match the column type; the cast goes through int.
				set { Row["ItemType"] = (short)(int)value; }
			}

			public string OrderNumber
			{
				get { return (string)Row["OrderNumber"]; }
				set { Row["OrderNumber"] = value; }
			}

			public string Description
			{
				get { return (string)Row["Description"]; }
				set { Row["Description"] = value; }
			}

			public double ReorderPoint
			{
				get { return (double)Row["ReorderPoint"]; }
				set { Row["ReorderPoint"] = value; }
			}

			public double RestockLevel
			{
				get { return (double)Row["RestockLevel"]; }
				set { Row["RestockLevel"] = value; }
			}

			public double QuantityCommitted
			{
				get { return (double)Row["QuantityCommitted"]; }
				set { Row["QuantityCommitted"] = value; }
			}

			internal int UOMID
			{
				get { return (int)Row["UOMID"]; }
				set { Row["UOMID"] = value; }
			}

			internal string UOMCode
			{
				get { return Row.IsNull("UOMCode") ? String.Empty : (string)Row["UOMCode"]; }
				set { Row["UOMCode"] = value ?? Convert.DBNull; }

			}

			internal double iQuantity
			{
				get { return (double)Row["Quantity"]; }
				set { Row["Quantity"] = value; }
			}

			internal double QtyPerUOM
			{
				get { return (double)Row["QtyPerUOM"]; }
				set { Row["QtyPerUOM"] = value; }
			}

			/// <summary>
			/// Quantity in base units. For example, 3 purchase units with 12 per UOM gives 36.
			/// </summary>
			public double QuantityBase
			{
				get { return iQuantity * QtyPerUOM; }
			}

			internal decimal iUnitCost
			{
				get { return (decimal)Row["UnitCost"]; }
				set { Row["UnitCost"] = value; }
			}

			internal double iLineDiscRate
			{
				get { return (double)Row["LineDiscRate"]; }
				set { Row["LineDiscRate"] = value; }
			}

			internal decimal ExtendedCost
			{
				get { return (decimal)Row["ExtendedCost"]; }
				set { Row["ExtendedCost"] = value; }
			}

			internal double TaxRate
			{
				get { return (double)Row["TaxRate"]; }
				set { Row["TaxRate"] = value; }
			}

			internal DateTime OrderDate
			{
				get { return (DateTime)Row["OrderDate"]; }
				set { Row["OrderDate"] = value; }
			}

			internal DateTime RequiredDate
			{
				get { return (DateTime)Row["RequiredDate"]; }
				set { Row["RequiredDate"] = value; }
			}

			public string Comment
			{
				get { return (string)Row["Comment"]; }
				set { Row["Comment"] = value; }
			}

			internal int SupplierID
			{
				get { return (int)Row["SupplierID"]; }
				set { Row["SupplierID"] = value; }
			}

			internal string SupplierCode
			{
				get { return Row.IsNull("SupplierCode") ? String.Empty : (string)Row["SupplierCode"]; }
				set { Row["SupplierCode"] = value ?? Convert.DBNull; }
			}

			internal string SupplierName
			{
				get { return Row.IsNull("SupplierName") ? null : (string)Row["SupplierName"]; }
				set { Row["SupplierName"] = value ?? Convert.DBNull; }
			}

			internal int CurrencyID
			{
				get { return (int)Row["CurrencyID"]; }
				set { Row["CurrencyID"] = value; }
			}

			internal string CurrencyCode
			{
				get { return Row.IsNull("CurrencyCode") ? String.Empty : (string)Row["CurrencyCode"]; }
				set { Row["CurrencyCode"] = value ?? Convert.DBNull; }
			}

			internal double ExchangeRate
			{
				get { return (double)Row["ExchangeRate"]; }
				set { Row["ExchangeRate"] = value; }
			}

			internal OrderLocationType LocationType
			{
				get { return (OrderLocationType)(int)Row["LocationType"]; }
				set { Row["LocationType"] = (int)value; }
			}

			internal int LocationID
			{
				get { return (int)Row["LocationID"]; }
				set { Row["LocationID"] = value; }
			}

			internal string LocationCode
			{
				get { return Row.IsNull("LocationCode") ? String.Empty : (string)Row["LocationCode"]; }
				set { Row["LocationCode"] = value ?? Convert.DBNull; }
			}

			internal string LocationName
			{
				get { return Row.IsNull("LocationName") ? String.Empty : (string)Row["LocationName"]; }
				set { Row["LocationName"] = value ?? Convert.DBNull; }
			}

			internal int ReferenceID
			{
				get { return (int)Row["ReferenceID"]; }
				set { Row["ReferenceID"] = value; }
			}

			internal string ReferenceNumber
			{
				get { return Row.IsNull("ReferenceNumber") ? String.Empty : (string)Row["ReferenceNumber"]; }
				set { Row["ReferenceNumber"] = value ?? Convert.DBNull; }
			}

			internal int ReferenceEntryID
			{
				get { return (int)Row["ReferenceEntryID"]; }
				set { Row["ReferenceEntryID"] = value; }
			}

			internal double ReferenceQuantity
			{
				get { return (double)Row["ReferenceQuantity"]; }
				set { Row["ReferenceQuantity"] = value; }
			}

			internal bool FixedCost
			{
				get { return (bool)Row["FixedCost"]; }
				set { Row["FixedCost"] = value; }
			}

			internal double QuantityOnHand
			{
				get { return (double)Row["QuantityOnHand"]; }
				set { Row["QuantityOnHand"] = value; }
			}

			internal ReqWkshActionType ActType
			{
				get { return (ReqWkshActionType)(int)Row["ActType"]; }
				set { Row["ActType"] = (int)value; }
			}

			internal bool iAccepted
			{
				get { return (bool)Row["Accepted"]; }
				set { Row["Accepted"] = value; }
			}
			/// <summary>
			/// Reads DBNull as 0. Setting 0 writes DBNull and detaches the Header wrapper; any
			/// other value rebinds it through the HeaderEntry relation.
			/// </summary>
			internal int HeaderID
			{
				get { return Row.IsNull("HeaderID") ? 0 : (int)Row["HeaderID"]; }
				set
				{
					Row["HeaderID"] = value == 0 ? Convert.DBNull : (object)value;
					iLoadHeader();
				}
			}

			void iLoadHeader()
			{
				if (HeaderID == 0)
				{
					header.ReplaceRow(null);
				}
				else
				{
					header.ReplaceRow(Row.GetParentRow("HeaderEntry"));
				}
			}
		
			public double Quantity
			{
				get { return iQuantity; }
			}

			public decimal UnitCost
			{
				get { return iUnitCost; }
			}

			public double LineDiscRate
			{
				get { return iLineDiscRate; }
			}

			public bool Accepted
			{
				get { return iAccepted; }
			}

			/// <summary>
			/// Unit cost after the line discount percentage, rounded to cost digits. For example,
			/// cost 10.00 with discount 15 gives 10.00 - 1.50 = 8.50.
			/// </summary>
			public decimal UnitAmount
			{
				get
				{
					decimal amount = iUnitCost;
					if (iLineDiscRate != 0)
						amount = amount - ((amount * (decimal)iLineDiscRate)) / 100;
					return Math.Round(amount, CurrencyDecimals.CostDigits);
				}
			}

			/// <summary>
			/// Turns the discounted unit amount into local currency when a currency is set, then
			/// into cost per base unit when a UOM is set. For example, 24.00 in local currency with
			/// 12 per UOM gives 2.00.
			/// </summary>
			public decimal UnitCostRms
			{
				get
				{
					decimal cost = UnitAmount;
					if (CurrencyID != 0)
						cost = BO.BRule.Shared.Currency.ExchangeAmtFCtoLC(CurrencyID, cost);
					if (UOMID != 0)
						cost = cost / (decimal)QtyPerUOM;
					return Math.Round(cost, CurrencyDecimals.CostDigits);
				}
			}

			/// <summary>
			/// Extended cost plus tax, rounded to display digits. For example, ExtendedCost 100.00
			/// with TaxRate 8 gives 108.00. Header totals are built from these values.
			/// </summary>
			public decimal LineAmount
			{
				get { return Math.Round(ExtendedCost * (decimal)(1 + (TaxRate / 100)), CurrencyDecimals.DisplayDigits); }
			}
		
			const string errPositive = "{0} must be positive.";

			/// <summary>
			/// The order is required: leave the old header (counter, then amount) while Header
			/// still points at it, switch HeaderID, then join the new one. When target is 0, the
			/// new Header is unloaded and the joining steps do nothing.
			/// </summary>
			internal void ChangeHeader(int target)
			{
				iRaiseHeaderAccepted(2);
				iRaiseHeaderAmount(-LineAmount);
				HeaderID = target;
				iRaiseHeaderAmount(LineAmount);
				iRaiseHeaderAccepted(1);
			}

			/// <summary>
			/// Zero is allowed and negatives are rejected. The change in base units goes to the
			/// item's QtyOrder; for example, going from 3 to 5 with 12 per UOM adds 24. The cost is
			/// then recalculated and not looked up again.
			/// </summary>
			public void SetQuantity(double val)
			{
				if (val < 0.0)
					throw new ValidationException(String.Format(errPositive, "Quantity"), "Quantity");

				double oldQuantity = iQuantity;
				iQuantity = val;
				AddItemQuantity((iQuantity - oldQuantity) * QtyPerUOM);
				RecalculateAmounts();
			}

			public void SetUnitCost(decimal val)
			{
				iUnitCost = val;
				RecalculateAmounts();
			}

			public void SetLineDiscRate(double val)
			{
				iLineDiscRate = val;
				RecalculateAmounts();
			}

			/// <summary>
			/// Flips the flag first, so ApplyAcceptChange receives the new value.
			/// </summary>
			public void ToggleAccepted()
			{
				iAccepted = !iAccepted;
				iRaiseHeaderAccepted(0);
			}

			/// <summary>
			/// The purchase UOM's ID and units-per-UOM always replace the entry's values. The code
			/// is copied from the base UOM list only when defaulted is true, so a code already on
			/// the row is kept otherwise.
			/// </summary>
			internal void ApplyPurchaseUOM(recItemPO item, bool defaulted)
			{
				int uomid = 0;
				double qty = 0;
				item.GetUOM(item.PurchaseUOM, out uomid, out qty);
				UOMID = uomid;
				QtyPerUOM = qty;
				if (defaulted)
				{
					UOMCode = BO.BaseUOM[UOMID].Code;
				}
			}

			/// <summary>
			/// CurrencyID 0 returns right after storing the ID, so ExchangeRate and CurrencyCode
			/// keep whatever they held before.
			/// </summary>
			internal void ApplyCurrency(int currid, bool defaulted)
			{
				CurrencyID = currid;
				if (CurrencyID == 0)
					return;
				horCurrency curr = BO.BRule.Shared.Currency[CurrencyID];
				ExchangeRate = curr.ExchangeRate;
				if (defaulted)
				{
					CurrencyCode = curr.Code;
				}
			}

			/// <summary>
			/// Turns a needed base quantity into a purchase quantity. Values of 0 or below become
			/// 1, the minimum order applies only to lines with no reference entry, and a referenced
			/// line first adds its existing quantity in base units. The master pack rounds up, then
			/// the UOM conversion rounds up. Example with no reference: 7 with minimum 10, pack 6
			/// and 12 per UOM gives 10, then 12, then 1. Example with a reference quantity of 2: 7
			/// + 24 = 31, then 36, then 3, and the line stores 3 - 2 = 1.
			/// </summary>
			internal void UpdateQuantity(double quantity)
			{
				double oldQuantity = iQuantity;

				double minOrder = 0, masterPackQty = 0;
				// Minimum and pack quantities come from whatever supplier item the shared
				// hoItemSupplier currently holds; with none, both stay 0 and have no effect.
				if (BO.supplier.SupplierItem != null)
				{
					minOrder = BO.supplier.SupplierItem.MinimumOrder;
					masterPackQty = BO.supplier.SupplierItem.MasterPackQuantity;
				}

				double newQty = quantity;
				if (newQty <= 0.0)
					newQty = 1.0;

				if (ReferenceEntryID == 0)
				{
					// apply minimum order quantity
					if (newQty < minOrder)
						newQty = minOrder;
				}
				else
				{
					newQty += ReferenceQuantity * QtyPerUOM;
				}

				// apply master pack qty
				if (masterPackQty != 0.0)
					newQty = masterPackQty * Math.Ceiling(newQty / masterPackQty);

				// apply UOM Conversion
				if (QtyPerUOM != 1.0)
					newQty = Math.Ceiling(newQty / QtyPerUOM);

				if (ReferenceEntryID == 0)
				{
					iQuantity = newQty;
				}
				else
				{
					iQuantity = newQty - ReferenceQuantity;
				}

				// A fixed-cost line keeps its cost and discount. Otherwise both are looked up with
				// the full rounded quantity, including any reference quantity, not just this
				// line's part.
				if (!FixedCost)
				{
					iUnitCost = BO.supplier.FindCost(UOMID, newQty, QtyPerUOM);
					iLineDiscRate = BO.supplier.FindDiscount(UOMID, newQty, QtyPerUOM);
				}

				AddItemQuantity((iQuantity - oldQuantity) * QtyPerUOM);

				RecalculateAmounts();
			}

			internal void RoundOrderQuantityAlt(double quantity)
			{
				UpdateQuantity(quantity);
			}

			/// <summary>
			/// The old line amount is read before ExtendedCost changes, so only the difference goes
			/// to the header total.
			/// </summary>
			internal void RecalculateAmounts()
			{
				decimal old = this.LineAmount;
				ExtendedCost = Math.Round(UnitAmount * (decimal)iQuantity, CurrencyDecimals.DisplayDigits);
				iRaiseHeaderAmount(LineAmount - old);
			}

			/// <summary>
			/// Does nothing until the entry row is in the table and its item is bound. This is why
			/// Save applies the whole quantity after Rows.Add.
			/// </summary>
			internal void AddItemQuantity(double quantity)
			{
				if (Item.Loaded && Row.RowState != DataRowState.Detached)
				{
					Item.QtyOrder += quantity;
				}
			}

			/// <summary>
			/// TotalAmount is a running sum of tax-inclusive line amounts, changed only by these
			/// differences.
			/// </summary>
			void iRaiseHeaderAmount(decimal difference)
			{
				if (Header.Loaded)
				{
					Header.TotalAmount += difference;
				}
			}

			/// <summary>
			/// Mode 1 joins the header, mode 2 leaves it, and any other value reports a flag
			/// change. Does nothing when no header is bound.
			/// </summary>
			void iRaiseHeaderAccepted(int mode)
			{
				if (!Header.Loaded)
					return;

				switch (mode)
				{
					case 1:
						Header.AddEntry(iAccepted);
						break;

					case 2:
						Header.RemoveEntry(iAccepted);
						break;

					default:
						Header.ApplyAcceptChange(iAccepted);
						break;
				}
				return;
			}

			/// <summary>
			/// Compares both dates with the batch order date. An order date in the past with a
			/// required date today or later counts as within; the opposite counts as outside. When
			/// both are on the same side, the result is whether the order date lies farther from
			/// the batch date. For example, with both in the past, an order 10 days back and
			/// required 3 days back gives true.
			/// </summary>
			internal bool IsWithinWindow(DateTime orderDate, DateTime requiredDate)
			{
				DateTime current = BO.Batch.OrderDate;
				TimeSpan span_orderDate = current.Subtract(orderDate);
				TimeSpan span_requiredDate = current.Subtract(requiredDate);

				bool isWithin;
				if (span_orderDate.Ticks > 0 && span_requiredDate.Ticks <= 0)
				{
					isWithin = true;
				}
				else if (span_orderDate.Ticks <= 0 && span_requiredDate.Ticks > 0)
				{
					isWithin = false;
				}
				else
				{
					isWithin = (Math.Abs(span_orderDate.Ticks) > Math.Abs(span_requiredDate.Ticks));
				}
				return isWithin;
			}

			/// <summary>
			/// ItemTaxID is set before TaxRate because its setter looks a rate up; the explicit
			/// TaxRate = 0 afterwards wins. Quantity and cost are reset directly, so item and
			/// header totals are not adjusted here.
			/// </summary>
			internal void ResetDefaults()
			{
				Row.BeginEdit();
				OrderDate = BO.Batch.OrderDate;
				ItemTaxID = 0;
				UOMID = 0;
				iQuantity = 0;
				QtyPerUOM = 1;
				iUnitCost = 0;
				iLineDiscRate = 0;
				TaxRate = 0;
				SupplierID = 0;
				CurrencyID = 0;
				ExchangeRate = 1;
				ReferenceID = 0;
				ReferenceEntryID = 0;
				ReferenceQuantity = 0;
				FixedCost = false;
				Row.EndEdit();
			}

		}
		#endregion

		#region borReqItem
		/// <summary>
		/// Wraps one ReqItem row. QtyOrder is the running base-unit total of its entries, kept by
		/// borReqEntry.AddItemQuantity.
		/// </summary>
		public class borReqItem : borBase
		{
			boReqWksh owner;
			bocReqEntries entries;

			internal borReqItem(DataRow dr, boReqWksh bo) : base(dr)
			{
				owner = bo;
				entries = new bocReqEntries(bo, this);
			}


			public boReqWksh BO { get { return owner; } }
			public bocReqEntries Entries { get { return entries; } }

			internal int ItemID
			{
				get { return (int)Row["ItemID"]; }
				set { Row["ItemID"] = value; }
			}

			internal int StockLocationID
			{
				get { return (int)Row["StoreID"]; }
				set { Row["StoreID"] = value; }
			}

			internal DateTime LastUpdated
			{
				get { return (DateTime)Row["LastUpdated"]; }
				set { Row["LastUpdated"] = value; }
			}

			internal string ItemCode
			{
				get { return Row.IsNull("ItemCode") ? String.Empty : (string)Row["ItemCode"]; }
				set { Row["ItemCode"] = value ?? Convert.DBNull; }
			}

			internal string ItemName
			{
				get { return Row.IsNull("ItemName") ? String.Empty : (string)Row["ItemName"]; }
				set { Row["ItemName"] = value ?? Convert.DBNull; }
			}

			internal ItemType ItemType
			{
				get { return (ItemType)(short)Row["ItemType"]; }
				set { Row["ItemType"] = (short)(int)value; }
			}

			internal int MatrixID
			{
				get { return (int)Row["MatrixID"]; }
				set { Row["MatrixID"] = value; }
			}

			internal double QtyOrder
			{
				get { return (double)Row["QtyOrder"]; }
				set { Row["QtyOrder"] = value; }
			}

			internal double QtyNeeded
			{
				get { return (double)Row["QtyNeeded"]; }
				set { Row["QtyNeeded"] = value; }
			}

			internal double QtyAvail
			{
				get { return (double)Row["QtyAvail"]; }
				set { Row["QtyAvail"] = value; }
			}

			internal double QtyStock
			{
				get { return (double)Row["QtyStock"]; }
				set { Row["QtyStock"] = value; }
			}

			internal double QtyCommitted
			{
				get { return (double)Row["QtyCommitted"]; }
				set { Row["QtyCommitted"] = value; }
			}

			internal double QtySales
			{
				get { return (double)Row["QtySales"]; }
				set { Row["QtySales"] = value; }
			}

			internal double QtyTransferIn
			{
				get { return (double)Row["QtyTransferIn"]; }
				set { Row["QtyTransferIn"] = value; }
			}

			internal double QtyTransferOut
			{
				get { return (double)Row["QtyTransferOut"]; }
				set { Row["QtyTransferOut"] = value; }
			}

			internal double QtyPurchOpen
			{
				get { return (double)Row["QtyPurchOpen"]; }
				set { Row["QtyPurchOpen"] = value; }
			}

			internal double QtyPurchReleased
			{
				get { return (double)Row["QtyPurchReleased"]; }
				set { Row["QtyPurchReleased"] = value; }
			}

			internal double QtyPurchStanding
			{
				get { return (double)Row["QtyPurchStanding"]; }
				set { Row["QtyPurchStanding"] = value; }
			}

			internal double QtyReturn
			{
				get { return (double)Row["QtyReturn"]; }
				set { Row["QtyReturn"] = value; }
			}

			internal double ReorderPoint
			{
				get { return (double)Row["ReorderPoint"]; }
				set { Row["ReorderPoint"] = value; }
			}

			internal double RestockLevel
			{
				get { return (double)Row["RestockLevel"]; }
				set { Row["RestockLevel"] = value; }
			}

			/// <summary>
			/// Check this before reading LastSold; casting a DBNull value throws.
			/// </summary>
			public bool IsLastSoldNull() { return Row.IsNull("LastSold"); }
			public DateTime LastSold
			{
				get { return (DateTime)Row["LastSold"]; }
			}
			internal void SetLastSold(DateTime val) { Row["LastSold"] = val; }
			internal void SetLastSoldNull() { Row["LastSold"] = Convert.DBNull; }
		}
		#endregion


		#region bocReqHeader
		/// <summary>
		/// Collection over ReqHeader rows with one cached current header. Headers are normally
		/// created through Add from an entry and not filled in directly.
		/// </summary>
		public class bocReqHeaders : bocBase
		{
			boReqWksh owner;
			borReqHeader current;

			internal bocReqHeaders(boReqWksh bo)
			{
				owner = bo;
			}

			DataTable HeaderTable
			{
				get { return owner.Storage.Tables["ReqHeader"]; }
			}

			internal override DataRow[] Rows
			{
				// CurrentRows leaves out deleted rows.
				get { return HeaderTable.Select("", "", DataViewRowState.CurrentRows); }
			}

			internal override borBase CreateRecord(DataRow dr)
			{
				return new borReqHeader(dr, owner);
			}

			public borReqHeader Current { get { return current; } }

			internal void ClearCurrent()
			{
				current = null;
			}

			/// <summary>
			/// Returns 0 if the entry already has a header, 1 if a new header was created, and 2 if
			/// an existing one was reused. In either of the last two cases the entry is moved under
			/// that header and the header becomes Current.
			/// </summary>
			public int Add(borReqEntry entry)
			{
				if (entry.HeaderID != 0)
				{
					return 0;
				}

				int result = 0;


				borReqHeader entity;
				entity = new borReqHeader(null, owner);

				// find existing valid record
				DataRow dr = null;
				// For a DirectPO batch every entry shares the first header row. The ternary there
				// puts null in a one-element array when the table is empty, so drs.Length is 1 but
				// dr stays null and a new header is created below. For other types the filter
				// matches the table's five-column unique key.
				DataRow[] drs;


				drs = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ?
					new DataRow[] { HeaderTable.Rows.Count > 0 ? HeaderTable.Rows[0] : null }:
					 HeaderTable.Select(
						string.Format("SupplierID = {0} AND CurrencyID = {1} AND LocationType = {2} AND LocationID = {3} AND ReferenceID = {4}",
							entry.SupplierID,
							entry.CurrencyID,
							(int)entry.LocationType,
							entry.LocationID,
							entry.ReferenceID)); 

				if (drs.Length > 0)
					dr = drs[0];

				if (dr == null)
				{
					dr = HeaderTable.NewRow();
					entity.ReplaceRow(dr);

					entity.Row.BeginEdit();

					// A DirectPO header carries no supplier or currency, since it may gather lines
					// from several suppliers.
					entity.SupplierID = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ? 0 : entry.SupplierID;
					entity.SupplierCode = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ? String.Empty : entry.SupplierCode;
					entity.SupplierName = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ? String.Empty : entry.SupplierName;
					entity.CurrencyID = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ? 0 : entry.CurrencyID;
					entity.CurrencyCode = owner.Batch.RequsitionType == PurchaseOrderType.DirectPO ? String.Empty : entry.CurrencyCode;
					entity.LocationType = entry.LocationType;
					entity.LocationID = entry.LocationID;
					entity.LocationCode = entry.LocationCode;
					entity.LocationName = entry.LocationName;
					entity.ReferenceID = entry.ReferenceID;
					entity.ReferenceNumber = entry.ReferenceNumber;
					// Without a reference, the header is dated from the batch and its required
					// date equals that date; with a reference it takes the entry's own dates.
					if (entity.ReferenceID == 0)
					{
						entity.OrderDate = owner.Batch.OrderDate;
						entity.iRequiredDate = entity.OrderDate;
					}
					else
					{
						entity.OrderDate = entry.OrderDate;
						entity.iRequiredDate = entry.RequiredDate;
					}
					entity.Row.EndEdit();

					// The row must be added before ChangeHeader, because the entry's HeaderEntry
					// parent lookup only finds rows that are in the table.
					HeaderTable.Rows.Add(dr);
					result = 1;
				}
				else
				{
					entity.ReplaceRow(dr);

					result = 2;
				}

				entry.ChangeHeader(entity.ID);

				current = entity;

				return current != null ? result : 0;
			}

			/// <summary>
			/// Returns true at once when the cached header already has this ID; otherwise it reuses
			/// the same wrapper by rebinding its row.
			/// </summary>
			public bool Load(int ID)
			{
				if (current != null && current.ID == ID)
				{
					return true;
				}

				DataRow dr = HeaderTable.Rows.Find(ID);
				if (dr == null)
				{
					return false;
				}
				else if (current == null)
				{
					current = new borReqHeader(dr, owner);
				}
				else
				{
					current.ReplaceRow(dr);
				}
				return current != null;
			}
		}
		#endregion

		#region bocReqEntry
		/// <summary>
		/// Lists entries in one of three scopes: all entries, one header's entries, or one item's
		/// entries, chosen by the constructor used. Add, Save and Delete work on the single cached
		/// current entry.
		/// </summary>
		public class bocReqEntries : bocBase
		{
			boReqWksh owner;
			borReqEntry current;

			borReqHeader parentHeader = null;
			borReqItem parentItem = null;


			internal bocReqEntries(boReqWksh bo)
			{
				owner = bo;
			}

			internal bocReqEntries(boReqWksh bo, borReqHeader header)
			{
				owner = bo;
				parentHeader = header;
			}

			internal bocReqEntries(boReqWksh bo, borReqItem item)
			{
				owner = bo;
				parentItem = item;
			}

			DataTable EntryTable
			{
				get { return owner.Storage.Tables["ReqEntry"]; }
			}

			/// <summary>
			/// Child-row scopes go through the relations; only the unscoped case filters by row
			/// state.
			/// </summary>
			internal override DataRow[] Rows
			{
				get
				{
					DataRow[] drs = null;
					if (parentHeader != null)
						drs = parentHeader.Row.GetChildRows("HeaderEntry");
					else if (parentItem != null)
						drs = parentItem.Row.GetChildRows("ItemEntry");
					else
						drs = EntryTable.Select("", "", DataViewRowState.CurrentRows);

					return drs;
				}
			}

			internal override borBase CreateRecord(DataRow dr)
			{
				return new borReqEntry(dr, owner);
			}

			public borReqEntry Current { get { return current; } }

			internal void ClearCurrent()
			{
				current = null;
			}

			/// <summary>
			/// Builds an entry on a new detached row and makes it Current; it is not in the table,
			/// and has no effect on item totals, until Save.
			/// </summary>
			public bool Init(recItemPO rItem)
			{
				borReqEntry entry = new borReqEntry(EntryTable.NewRow(), owner);
				entry.Row.BeginEdit();
				entry.ItemID = rItem.ID;
				entry.ItemCode = rItem.ItemLookupCode;
				entry.Description = rItem.Description;
				entry.ReorderPoint = rItem.ReorderPoint;
				entry.RestockLevel = rItem.RestockLevel;
				entry.QuantityCommitted = rItem.QuantityCommitted;
				entry.ItemType = rItem.ItemType;
				entry.QuantityOnHand = rItem.Quantity;
				entry.Row.BeginEdit();

				current = entry;

				return current != null;
			}

			/// <summary>
			/// The deleted-state check comes first because reading the ID of a deleted row throws.
			/// </summary>
			public bool Load(int ID)
			{
				if (current != null && current.Row.RowState != DataRowState.Deleted && current.ID == ID)
				{
					return true;
				}

				DataRow dr = EntryTable.Rows.Find(ID);
				if (dr == null)
				{
					return false;
				}
				else if (current == null)
				{
					current = new borReqEntry(dr, owner);
				}
				else
				{
					current.ReplaceRow(dr);
				}
				return current != null;
			}

			/// <summary>
			/// Returns 0 with no current entry and the existing ID when the row is already in the
			/// table. For a new row, the base quantity is read before CheckModify and the row is
			/// added before AddItemQuantity, which ignores detached rows.
			/// </summary>
			public int Save()
			{
				if (current == null)
				{
					return 0;
				}
				if (current.Row.RowState != DataRowState.Detached)
				{
					return current.ID;
				}
				double quantity = current.QuantityBase;
				current.CheckModify();
				EntryTable.Rows.Add(current.Row);
				current.AddItemQuantity(quantity);
				return current.ID;
			}

			/// <summary>
			/// A detached entry was never added, so there is nothing to undo. For a stored entry,
			/// its quantity and header membership are taken off before the row is deleted, and
			/// Current is cleared afterwards.
			/// </summary>
			public bool Delete()
			{
				if (current == null)
				{
					return false;
				}
				if (current.Row.RowState == DataRowState.Detached)
				{
					return true;
				}
				// Taken off before Delete: a deleted row's values can no longer be read, and a new
				// (Added) row is detached by Delete, which AddItemQuantity ignores.
				double quantity = -current.QuantityBase;
				current.AddItemQuantity(quantity);
				current.ChangeHeader(0);
				current.Row.Delete();

				current = null;
				return true;
			}
		}
		#endregion

		#region bocItem
		/// <summary>
		/// Collection over ReqItem rows keyed by ItemID, with one cached current item.
		/// </summary>
		public class bocReqItems : bocBase
		{
			boReqWksh owner;
			borReqItem current;

			internal bocReqItems(boReqWksh bo)
			{
				owner = bo;
			}

			DataTable ItemTable
			{
				get { return owner.Storage.Tables["ReqItem"]; }
			}

			internal override DataRow[] Rows
			{
				get { return ItemTable.Select("", "", DataViewRowState.CurrentRows); }
			}

			internal override borBase CreateRecord(DataRow dr)
			{
				return new borReqItem(dr, owner);
			}

			public borReqItem Current { get { return current; } }

			internal void ClearCurrent()
			{
				current = null;
			}

			/// <summary>
			/// Available quantity is derived as stock minus committed; for example, 20 in stock
			/// with 5 committed gives 15. Adding an ItemID that is already present throws because
			/// of the primary key, and Current is left unchanged.
			/// </summary>
			public bool Add(recItemStatExt ri)
			{
				borReqItem item = new borReqItem(ItemTable.NewRow(), owner);
				item.Row.BeginEdit();
				item.ItemID = ri.ID;
				item.ItemCode = ri.ItemLookupCode;
				item.ItemName = ri.Description;
				item.ItemType = ri.ItemType;
				item.MatrixID = ri.MatrixID;
				item.LastUpdated = ri.LastUpdated;
				item.ReorderPoint = ri.ReorderPoint;
				item.RestockLevel = ri.RestockLevel;
				item.QtyNeeded = ri.QtyNeeded;
				item.QtyAvail = ri.QtyStock - ri.QtyCommitted;
				item.QtyStock = ri.QtyStock;
				item.QtyCommitted = ri.QtyCommitted;
				item.QtySales = ri.QtySales;
				item.QtyTransferIn = ri.QtyTransferIn;
				item.QtyTransferOut = ri.QtyTransferOut;
				item.QtyPurchOpen = ri.QtyPurchOpen;
				item.QtyPurchReleased = ri.QtyPurchReleased;
				item.QtyPurchStanding = ri.QtyPurchStanding;
				item.QtyReturn = ri.QtyReturn;
				if (ri.LastSold != null)
				{
					item.SetLastSold((DateTime)ri.LastSold);
				}
				item.Row.EndEdit();

				ItemTable.Rows.Add(item.Row);

				current = item;


				return current != null;
			}

			public bool Load(int ID)
			{
				if (current != null && current.ItemID == ID)
				{
					return true;
				}

				DataRow dr = ItemTable.Rows.Find(ID);
				if (dr == null)
				{
					return false;
				}
				else if (current == null)
				{
					current = new borReqItem(dr, owner);
				}
				else
				{
					current.ReplaceRow(dr);
				}
				return current != null;
			}

			/// <summary>
			/// Deleting the item row cascades through the ReqItem-ReqEntry foreign key to its
			/// entries. That deletion bypasses entry Delete, so header totals and accept counters
			/// are not adjusted.
			/// </summary>
			public bool Delete()
			{
				if (current == null)
				{
					return false;
				}
				current.Row.Delete();

				current = null;
				return true;
			}
		}
		#endregion

	}
}
