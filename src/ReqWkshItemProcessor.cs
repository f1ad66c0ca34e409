/*
 * Builds one requisition worksheet entry for an item on a boReqWksh object and chooses the
 * supplier, and any open order line, that the entry uses. All three static methods follow the same
 * path. Each one loads the item and registers it through b.Items.Add and b.Entries.Init, then
 * picks a supplier. The pick is either the cheapest across open-order lines and the item's
 * supplier list, or the batch's selected supplier, or the item's own supplier. Each method then
 * resets the entry, fills it from the winning order line or from supplier defaults, saves it and
 * refreshes the worksheet header. The methods differ in where item and supplier data come from (a
 * caller's DataSet or database calls on b.BRule) and in how quantity is applied. The worksheet's
 * current entry is reused as scratch space while candidates are priced, and each method returns
 * the saved entry's ID or 0 on rejection.
 */
using System;
using System.Collections;
using System.Data;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.BO;
using MELDADEX.POP.DB;

/// <summary>
/// Adds items to a requisition worksheet and selects the supplier for each new entry.
/// </summary>
internal class ReqWkshItemProcessor
	{
	/// <summary>
	/// Private, so the class is used only through its static methods.
	/// </summary>
	private ReqWkshItemProcessor()
		{
		}

	/// <summary>
	/// Adds an item to the requisition worksheet, reading item and supplier data from the given data set.
	/// </summary>
	public static int ProcessReqWkshItemWithOrders(boReqWksh b, recItemStatExt itemRecord, bool transferEntryToProcurement, DataSet itemData)
		{
		// Reads the item from the Item table and the suppliers from the SupplierList and
		// SupplierPrimary tables of itemData, so itemData must carry those tables with every
		// column read below; open orders still come from b.OpenOrders. Returns 0 when the item row
		// is missing or has ID 0, or is DoNotOrder without transferEntryToProcurement. It also
		// returns 0 when b.Items.Add or b.Entries.Init refuses it, or when the selected-supplier
		// check fails.
		boReqWksh.borReqEntry entryObj;
		recItemPO item = null;

		// The filter concatenates the numeric ID, for example "ItemID = 42"; only the first
		// matching row is used, and with no match item stays null and the method returns 0 below.
		DataRow[] itemRows = itemData.Tables["Item"].Select(string.Concat("ItemID = ", itemRecord.ID));
		if (itemRows.Length > 0)
			{
			DataRow itemRow = itemRows[0];
			var baseItem = new MELDADEX.RMSPOP.DB.recItem();
			// Each value goes through ToString and Parse, so a DBNull column becomes an empty
			// string and makes Parse throw FormatException; every column read here must hold a
			// value.
			baseItem.ID = int.Parse(itemRow["ItemID"].ToString());
			baseItem.ItemLookupCode = itemRow["ItemLookupCode"].ToString();
			baseItem.Description = itemRow["Description"].ToString();
			baseItem.ReorderPoint = double.Parse(itemRow["ReorderPoint"].ToString());
			baseItem.RestockLevel = double.Parse(itemRow["RestockLevel"].ToString());
			baseItem.QuantityCommitted = double.Parse(itemRow["QuantityCommitted"].ToString());
			baseItem.ItemType = (ItemType)int.Parse(itemRow["ItemType"].ToString());
			baseItem.Quantity = double.Parse(itemRow["Quantity"].ToString());
			baseItem.Committed = double.Parse(itemRow["QuantityCommitted"].ToString());
			baseItem.Price = decimal.Parse(itemRow["Price"].ToString());
			baseItem.Cost = decimal.Parse(itemRow["Cost"].ToString());
			baseItem.DepartmentID = int.Parse(itemRow["DepartmentID"].ToString());
			baseItem.DepartmentCode = itemRow["DepartmentCode"].ToString();
			baseItem.DepartmentName = itemRow["DepartmentName"].ToString();
			baseItem.CategoryID = int.Parse(itemRow["CategoryID"].ToString());
			baseItem.CategoryCode = itemRow["CategoryCode"].ToString();
			baseItem.CategoryName = itemRow["CategoryName"].ToString();
			baseItem.SupplierID = int.Parse(itemRow["SupplierID"].ToString());
			baseItem.TaxID = int.Parse(itemRow["TaxID"].ToString());
			baseItem.Weight = double.Parse(itemRow["Weight"].ToString());
			baseItem.Inactive = bool.Parse(itemRow["Inactive"].ToString());
			baseItem.DoNotOrder = bool.Parse(itemRow["DoNotOrder"].ToString());
			baseItem.SerialNumberCount = int.Parse(itemRow["SerialNumberCount"].ToString());
			baseItem.IsWholeNumber = bool.Parse(itemRow["WholeNumber"].ToString());

			item = new recItemPO(baseItem);
			// Purchase fields are read only for an orderable item; an ID of 0 skips them and leads
			// to the return of 0 below.
			if (item.ID != 0)
				{
				// Worked case: DoNotOrder true with transferEntryToProcurement false sets ID to 0,
				// which the check below turns into a return of 0; with transferEntryToProcurement
				// true the DoNotOrder flag is not looked at.
				if (!transferEntryToProcurement && item.DoNotOrder)
					{
					item.ID = 0;
					}
				else
					{
					item.ChildReorder = (ItemChildReorder)int.Parse(itemRow["ChildReorder"].ToString());
					item.UnitOfMeasure = int.Parse(itemRow["UnitOfMeasure"].ToString());
					item.PurchaseUOM = int.Parse(itemRow["PurchaseUOM"].ToString());
					// Columns numbered 1 to 3 fill array slots 0 to 2.
					item.PurchUOMID[0] = int.Parse(itemRow["PurchUOMID1"].ToString());
					item.PurchUOMID[1] = int.Parse(itemRow["PurchUOMID2"].ToString());
					item.PurchUOMID[2] = int.Parse(itemRow["PurchUOMID3"].ToString());
					item.PurchUOMQty[0] = double.Parse(itemRow["PurchQtyUOM1"].ToString());
					item.PurchUOMQty[1] = double.Parse(itemRow["PurchQtyUOM2"].ToString());
					item.PurchUOMQty[2] = double.Parse(itemRow["PurchQtyUOM3"].ToString());

					int taxGroupId = int.Parse(itemRow["TaxGroupID"].ToString());
					// -1 keeps the TaxID read from the TaxID column; any other value, including 0,
					// replaces it.
					if (taxGroupId != -1)
						{
						item.TaxID = taxGroupId;
						}
					}
				}
			}

		if (item == null || item.ID == 0)
			{
			return 0;
			}

		// The item is registered and the entry initialised before any supplier is considered;
		// b.Entries.Current is the entry every later step writes to.
		if (!b.Items.Add(itemRecord))
			{
			return 0;
			}

		if (!b.Entries.Init(item))
			{
			return 0;
			}

		entryObj = b.Entries.Current;

		// bestRow is the open-order line the entry will copy, supplierID the supplier it will use;
		// both stay null and 0 when nothing qualifies.
		DataRow bestRow = null;
		int supplierID = 0;

		// LowerCost prices every candidate on the same entry object and keeps the cheapest; the
		// other modes take one supplier and only search for a matching open-order line.
		if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.LowerCost)
			{
			decimal bestUnitCost = default(decimal);
			// Holds suppliers already priced through an open-order line so the supplier-list pass
			// below skips them.
			var supplierIDList = new ArrayList();

			if (b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				// OpenOrders may be null; then no open-order candidate exists and only the
				// supplier list is priced.
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND LocationType = 0", itemRecord.ID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						// Direct casts unbox the column value, so each column must hold exactly
						// that type; DBNull or another numeric type throws InvalidCastException.
						int rowSupplierID = (int)openRow["SupplierID"];
						if (!supplierIDList.Contains(rowSupplierID))
							{
							supplierIDList.Add(rowSupplierID);
							}

						// Clears what the previous candidate left on the entry before this line's
						// date, currency, UOM and cost are loaded.
						entryObj.ResetDefaults();
						entryObj.OrderDate = (DateTime)openRow["OrderDate"];
						entryObj.SupplierID = rowSupplierID;
						entryObj.CurrencyID = (int)openRow["CurrencyID"];
						entryObj.ExchangeRate = (double)openRow["ExchangeRate"];
						entryObj.UOMID = (int)openRow["UOMID"];
						entryObj.QtyPerUOM = (double)openRow["QtyPerUOM"];
						entryObj.iUnitCost = (decimal)openRow["UnitCost"];
						entryObj.iLineDiscRate = (double)openRow["LineDiscRate"];
						entryObj.ReferenceEntryID = (int)openRow["ReferenceEntryID"];
						entryObj.ReferenceQuantity = (double)openRow["Quantity"];
						entryObj.FixedCost = (int)openRow["AllocationID"] != 0;
						b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
						// Adjust for Quantity Commited 
						entryObj.UpdateQuantity(itemRecord.QtyNeeded);

						// The cost is read only after Initialize and UpdateQuantity have run for this
						// candidate, so every candidate is compared on the values those calls
						// leave.
						decimal currentUnitCost = entryObj.UnitCostRms;
						// Worked case: a line at 5.00 from supplier 3, then one at 4.00 from
						// supplier 7, leaves supplier 7 and its row. A later 4.00 line replaces it
						// only if IsWithinWindow returns true for the kept row's RequiredDate and
						// this row's RequiredDate.
						if (bestRow == null
							|| currentUnitCost < bestUnitCost
							|| (currentUnitCost == bestUnitCost
								&& entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"])))
							{
							bestUnitCost = currentUnitCost;
							supplierID = rowSupplierID;
							bestRow = openRow;
							}
						}
					}
				}

			// CopyToDataTable throws on an empty row set, so the copy is made only when the filter
			// found rows; with none, the DataSet has no table and the loop below is skipped.
			var supplierData = new DataSet();
			DataRow[] supplierRows = itemData.Tables["SupplierList"].Select(string.Concat("ItemID = ", itemRecord.ID));
			if (supplierRows.Length > 0)
				{
				supplierData.Tables.Add(supplierRows.CopyToDataTable());
				}

			if (supplierData.Tables.Count > 0)
				{
				foreach (DataRow supplierRow in supplierData.Tables[0].Rows)
					{
					int rowSupplierID = (int)supplierRow["SupplierID"];
					// A supplier already priced from an open-order line is not priced again from
					// its list defaults.
					if (supplierIDList.Contains(rowSupplierID))
						{
						continue;
						}

					entryObj.ResetDefaults();
					entryObj.SupplierID = rowSupplierID;
					// The price here comes from the supplier's currency and the item's purchase
					// UOM rather than from an existing order line.
					entryObj.ApplyCurrency((int)supplierRow["CurrencyID"], false);
					entryObj.ApplyPurchaseUOM(item, false);
					b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item, itemData);
					// Adjust for Quantity Commited 
					entryObj.UpdateQuantity(itemRecord.QtyNeeded);

					decimal currentUnitCost = entryObj.UnitCostRms;
					// Strict less-than keeps the earlier candidate on a tie, so an open-order line
					// beats a list price of equal cost. Worked case: an open-order best of 4.00
					// and a list supplier at 3.50 switch to that supplier and clear bestRow, so
					// the entry is built from supplier defaults.
					if (supplierID == 0 || currentUnitCost < bestUnitCost)
						{
						bestUnitCost = currentUnitCost;
						supplierID = rowSupplierID;
						bestRow = null;
						}
					}
				}
			}
		else
			{
			// Selected takes the batch's supplier and any other mode the item's own SupplierID; no
			// costs are compared on this path.
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected)
				{
				supplierID = b.Batch.SupplierID;
				}
			else
				{
				supplierID = item.SupplierID;
				}

			// With supplierID 0 no order line is searched and no supplier record is resolved
			// below.
			if (supplierID != 0 && b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND SupplierID = {1} AND LocationType = 0", itemRecord.ID, supplierID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						// The first line is taken; each later line replaces it when IsWithinWindow
						// returns true for the kept line's RequiredDate and this one's.
						if (bestRow == null
							|| entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"]))
							{
							bestRow = openRow;
							}
						}
					}
				}
			}

		// Drops the values left by candidate pricing so the final fill starts from defaults.
		entryObj.ResetDefaults();

		recSupplierPO supplier = null;
		// With a selected batch supplier the batch's own supplier record is used; otherwise it is
		// built from the SupplierPrimary row with this ID, and with no such row supplier stays
		// null.
		if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected && b.Batch.SupplierID > 0)
			{
			supplier = b.Batch.supplierInfo;
			}
		else if (supplierID != 0)
			{
			DataRow[] primaryRows = itemData.Tables["SupplierPrimary"].Select(string.Concat("ID = ", supplierID));
			if (primaryRows.Length > 0)
				{
				DataRow supplierRow = primaryRows[0];
				var baseSupplier = new MELDADEX.RMSPOP.DB.recSupplier();
				// Same ToString and Parse pattern as the item row, so an empty column makes Parse
				// throw.
				baseSupplier.ID = int.Parse(supplierRow["ID"].ToString());
				baseSupplier.Code = supplierRow["Code"].ToString();
				baseSupplier.Name = supplierRow["SupplierName"].ToString();
				baseSupplier.Contact = supplierRow["ContactName"].ToString();
				baseSupplier.Address.Address1 = supplierRow["Address1"].ToString();
				baseSupplier.Address.Address2 = supplierRow["Address2"].ToString();
				baseSupplier.Address.City = supplierRow["City"].ToString();
				baseSupplier.Address.State = supplierRow["State"].ToString();
				baseSupplier.Address.Zip = supplierRow["Zip"].ToString();
				baseSupplier.Address.Country = supplierRow["Country"].ToString();
				baseSupplier.Address.Phone = supplierRow["PhoneNumber"].ToString();
				baseSupplier.Address.Fax = supplierRow["FaxNumber"].ToString();
				baseSupplier.AccountNumber = supplierRow["AccountNumber"].ToString();
				baseSupplier.TaxNumber = supplierRow["TaxNumber"].ToString();
				baseSupplier.CurrencyID = int.Parse(supplierRow["CurrencyID"].ToString());
				baseSupplier.Terms = supplierRow["Terms"].ToString();
				baseSupplier.Email = supplierRow["EmailAddress"].ToString();
				baseSupplier.WebPage = supplierRow["WebPageAddress"].ToString();

				supplier = new recSupplierPO(baseSupplier);
				supplier.GroupID = int.Parse(supplierRow["GroupID"].ToString());
				supplier.TaxExempt = int.Parse(supplierRow["TaxGroupID"].ToString()) != 0;
				supplier.PurchaserID = int.Parse(supplierRow["PurchaserID"].ToString());
				supplier.ShipViaID = int.Parse(supplierRow["ShipViaID"].ToString());
				supplier.PayTermID = int.Parse(supplierRow["PayTermID"].ToString());
				supplier.MinOrderValue = decimal.Parse(supplierRow["MinOrderValue"].ToString());
				supplier.Inactive = bool.Parse(supplierRow["Inactive"].ToString());
				}
			}

		// No supplier resolved: the entry keeps its reset supplier fields and becomes a New line
		// using the item's purchase UOM.
		if (supplier == null || supplier.ID == 0)
			{
			entryObj.ApplyPurchaseUOM(item, true);
			entryObj.ActType = ReqWkshActionType.New;
			b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item, itemData);
			// Adjust for Quantity Commited 
			entryObj.UpdateQuantity(itemRecord.QtyNeeded);
			}
		else
			{
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected)
				{
				// On the Selected path three lookups in itemData must all succeed, or 0 is
				// returned before Entries.Save. The Item table needs a row for the item and its
				// own SupplierID, SupplierList needs at least one row for the item, and one of
				// those rows must name supplierID.
				DataRow[] itemSupplierRows = itemData.Tables["Item"].Select(string.Concat("ItemID = ", item.ID, " and SupplierID = ", item.SupplierID));
				if (itemSupplierRows.Length == 0)
					{
					return 0;
					}

				DataRow[] supplierListRows = itemData.Tables["SupplierList"].Select(string.Concat("ItemID = ", item.ID));
				if (supplierListRows.Length == 0)
					{
					return 0;
					}

				bool supplierFound = false;
				foreach (DataRow supplierListRow in supplierListRows)
					{
					// Parsing the text instead of unboxing lets any column type whose text is an
					// integer compare.
					if (int.Parse(supplierListRow["SupplierID"].ToString()) == supplierID)
						{
						supplierFound = true;
						break;
						}
					}

				if (!supplierFound)
					{
					return 0;
					}
				}

			// Supplier identity is set on both paths below, after the reset and before Initialize
			// reads SupplierID.
			entryObj.SupplierID = supplier.ID;
			entryObj.SupplierCode = supplier.Code;
			entryObj.SupplierName = supplier.Name;

			// An open-order line was chosen: the entry copies it, including the order's
			// ReferenceID and number, and is marked Add.
			if (bestRow != null)
				{
				entryObj.OrderDate = (DateTime)bestRow["OrderDate"];
				entryObj.CurrencyID = (int)bestRow["CurrencyID"];
				entryObj.ExchangeRate = (double)bestRow["ExchangeRate"];
				// CurrencyID 0 leaves CurrencyCode as ResetDefaults set it; any other ID must
				// exist in the shared currency lookup.
				if (entryObj.CurrencyID != 0)
					{
					entryObj.CurrencyCode = b.BRule.Shared.Currency[entryObj.CurrencyID].Code;
					}
				entryObj.Description = (string)bestRow["Description"];
				entryObj.OrderNumber = (string)bestRow["OrderNumber"];
				entryObj.ItemTaxID = (int)bestRow["ItemTaxID"];
				entryObj.UOMID = (int)bestRow["UOMID"];
				// UOMID from the line must be present in b.BaseUOM for the code lookup.
				entryObj.UOMCode = b.BaseUOM[entryObj.UOMID].Code;
				entryObj.QtyPerUOM = (double)bestRow["QtyPerUOM"];
				entryObj.iUnitCost = (decimal)bestRow["UnitCost"];
				entryObj.iLineDiscRate = (double)bestRow["LineDiscRate"];
				entryObj.ReferenceID = (int)bestRow["ReferenceID"];
				entryObj.ReferenceNumber = (string)bestRow["ReferenceNumber"];
				entryObj.ReferenceEntryID = (int)bestRow["ReferenceEntryID"];
				entryObj.ReferenceQuantity = (double)bestRow["Quantity"];
				entryObj.FixedCost = (int)bestRow["AllocationID"] != 0;
				entryObj.ActType = ReqWkshActionType.Add;
				// Initialize runs after the line's values are on the entry and quantity after
				// Initialize, the same order used while pricing.
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item, itemData);
				// Adjust for Quantity Commited 
				entryObj.UpdateQuantity(itemRecord.QtyNeeded);
				}
			else
				{
				// No order line: currency and UOM come from the supplier and item. Worked case: a
				// tax-exempt supplier gives ItemTaxID 0 whatever item.TaxID holds.
				entryObj.ApplyCurrency(supplier.CurrencyID, true);
				entryObj.ApplyPurchaseUOM(item, true);
				entryObj.ItemTaxID = supplier.TaxExempt ? 0 : item.TaxID;
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item, itemData);

				// SupplierItem is what Initialize loaded for this item and supplier; when null,
				// OrderNumber and QuantityOnHand keep their reset values.
				if (b.supplier.SupplierItem != null)
					{
					entryObj.OrderNumber = b.supplier.SupplierItem.ReorderNumber;
					// On-hand here is available plus committed quantity, for example 12 available
					// and 3 committed give 15.
					entryObj.QuantityOnHand = entryObj.Item.QtyAvail + entryObj.Item.QtyCommitted;
					}

				entryObj.ActType = ReqWkshActionType.New;

				// Searches Tables[0] for an open order of this supplier with AllocationID 0,
				// picked by the same IsWithinWindow rule; finding one turns the New entry into
				// Modify with that order's ID and number.
				if (b.Batch.IncludeOpenOrders)
					{
					DataRow openOrder = null;
					DataRow[] orderRows = null;
					if (b.OpenOrders != null)
						{
						orderRows = b.OpenOrders.Tables[0].Select(string.Format("SupplierID = {0} AND LocationType = 0 AND AllocationID = 0", entryObj.SupplierID));
						}

					if (orderRows != null)
						{
						foreach (DataRow orderRow in orderRows)
							{
							if (openOrder == null
								|| entryObj.IsWithinWindow((DateTime)openOrder["RequiredDate"], (DateTime)orderRow["RequiredDate"]))
								{
								openOrder = orderRow;
								}
							}
						}

					if (openOrder != null)
						{
						entryObj.ReferenceID = (int)openOrder["ID"];
						entryObj.ReferenceNumber = (string)openOrder["Number"];
						entryObj.ActType = ReqWkshActionType.Modify;
						}
					}

				// Adjust for Quantity Commited 
				entryObj.UpdateQuantity(itemRecord.QtyNeeded);
				}
			}

		// The entry is saved before the header is added, so the header sees the final entry.
		b.Entries.Save();
		// Header totals are refreshed only when Headers.Add returns 1 and the current header
		// refers to an order, that is ReferenceID is not 0.
		if (b.Headers.Add(entryObj) == 1 && b.Headers.Current.ReferenceID != 0)
			{
			boReqWksh.borReqHeader header = b.Headers.Current;
			// SupplierMinAmt is left unchanged when no supplier was resolved.
			if (supplier != null)
				{
				header.SupplierMinAmt = supplier.MinOrderValue;
				}

			boOrder order = b.order;
			// The order buffer belongs to the worksheet and is reused, so it is cleared before loading.
			// The total is copied only when record 0 can be made current.
			order.Clear();
			aoOrder.LoadOrder(order, header.ReferenceID, b.BRule.CN);
			if (order.SetCurrentRecord(0, boOrderEditMode.Order))
				{
				header.OrderAmount = order.Current.TotalAmtTax;
				}
			}

		// Rejection paths above return 0 instead of an entry ID.
		return entryObj.ID;
		}

	/// <summary>
	/// Adds an item to the requisition worksheet, loading item and supplier data from the database.
	/// </summary>
	public static int ProcessReqWkshItemLoaded(boReqWksh b, recItemStatExt itemRecord, bool transferEntryToProcurement)
		{
		// Same flow as ProcessReqWkshItemWithOrders, but the item, the supplier list, the supplier
		// record and the Selected check come from database calls on b.BRule. Here
		// supplier.Initialize gets no itemData argument.
		boReqWksh.borReqEntry entryObj;
		// The inline DoNotOrder test of the DataSet variant is absent here;
		// transferEntryToProcurement is only passed on to GetItem.
		recItemPO item = b.BRule.DbRul.Record.GetItem(itemRecord.ID, false, transferEntryToProcurement);

		if (item == null || item.ID == 0)
			{
			return 0;
			}

		if (!b.Items.Add(itemRecord))
			{
			return 0;
			}

		if (!b.Entries.Init(item))
			{
			return 0;
			}

		entryObj = b.Entries.Current;

		DataRow bestRow = null;
		int supplierID = 0;

		if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.LowerCost)
			{
			decimal bestUnitCost = default(decimal);
			// As in the DataSet variant, records suppliers priced from open-order lines so the
			// list pass skips them.
			var supplierIDList = new ArrayList();

			if (b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND LocationType = 0", itemRecord.ID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						int rowSupplierID = (int)openRow["SupplierID"];
						if (!supplierIDList.Contains(rowSupplierID))
							{
							supplierIDList.Add(rowSupplierID);
							}

						// Each open-order line is priced on a freshly reset entry.
						entryObj.ResetDefaults();
						entryObj.OrderDate = (DateTime)openRow["OrderDate"];
						entryObj.SupplierID = rowSupplierID;
						entryObj.CurrencyID = (int)openRow["CurrencyID"];
						entryObj.ExchangeRate = (double)openRow["ExchangeRate"];
						entryObj.UOMID = (int)openRow["UOMID"];
						entryObj.QtyPerUOM = (double)openRow["QtyPerUOM"];
						entryObj.iUnitCost = (decimal)openRow["UnitCost"];
						entryObj.iLineDiscRate = (double)openRow["LineDiscRate"];
						entryObj.ReferenceEntryID = (int)openRow["ReferenceEntryID"];
						entryObj.ReferenceQuantity = (double)openRow["Quantity"];
						entryObj.FixedCost = (int)openRow["AllocationID"] != 0;
						b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
						// Adjust for Quantity Commited 
						entryObj.UpdateQuantity(itemRecord.QtyNeeded);

						decimal currentUnitCost = entryObj.UnitCostRms;
						// Cheapest line wins; on equal cost the later line wins only when
						// IsWithinWindow returns true.
						if (bestRow == null
							|| currentUnitCost < bestUnitCost
							|| (currentUnitCost == bestUnitCost
								&& entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"])))
							{
							bestUnitCost = currentUnitCost;
							supplierID = rowSupplierID;
							bestRow = openRow;
							}
						}
					}
				}

			// Only the first table of the result is read; each row must carry SupplierID and
			// CurrencyID as int.
			var itemSupplierResultSet = b.BRule.DbApp.DO.Item.GetItemSuppliers(itemRecord.ID, b.BRule.CN);

			foreach (DataRow supplierRow in itemSupplierResultSet.Tables[0].Rows)
				{
				int rowSupplierID = (int)supplierRow["SupplierID"];
				if (supplierIDList.Contains(rowSupplierID))
					{
					continue;
					}

				entryObj.ResetDefaults();
				entryObj.SupplierID = rowSupplierID;
				entryObj.ApplyCurrency((int)supplierRow["CurrencyID"], false);
				entryObj.ApplyPurchaseUOM(item, false);
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
				// Adjust for Quantity Commited 
				entryObj.UpdateQuantity(itemRecord.QtyNeeded);

				decimal currentUnitCost = entryObj.UnitCostRms;
				// A tie keeps the earlier candidate; a strictly cheaper list supplier takes over
				// and clears bestRow.
				if (supplierID == 0 || currentUnitCost < bestUnitCost)
					{
					bestUnitCost = currentUnitCost;
					supplierID = rowSupplierID;
					bestRow = null;
					}
				}
			}
		else
			{
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected)
				{
				supplierID = b.Batch.SupplierID;
				}
			else
				{
				supplierID = item.SupplierID;
				}

			// Outside LowerCost only this supplier's lines for the item are searched, with no cost
			// comparison.
			if (supplierID != 0 && b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND SupplierID = {1} AND LocationType = 0", itemRecord.ID, supplierID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						if (bestRow == null
							|| entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"]))
							{
							bestRow = openRow;
							}
						}
					}
				}
			}

		// Drops the values left by candidate pricing before the final fill.
		entryObj.ResetDefaults();

		recSupplierPO supplier = null;
		// Unlike the DataSet variant, a Selected batch supplier is also read through GetSupplier
		// rather than taken from b.Batch.supplierInfo; supplierID 0 skips the lookup.
		if (supplierID != 0)
			{
			supplier = b.BRule.DbRul.Record.GetSupplier(supplierID, 0);
			}

		if (supplier == null || supplier.ID == 0)
			{
			entryObj.ApplyPurchaseUOM(item, true);
			entryObj.ActType = ReqWkshActionType.New;
			b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
			// Adjust for Quantity Commited 
			entryObj.UpdateQuantity(itemRecord.QtyNeeded);
			}
		else
			{
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected)
				{
				// The entry is rejected, with 0 returned before Entries.Save, when supplierID is
				// not among the returned IDs.
				int[] itemSupplierIDs = b.BRule.DbRul.Record.GetItemForSelectedSupplier(item.ID, item.SupplierID);
				if (Array.IndexOf(itemSupplierIDs, supplierID) == -1)
					{
					return 0;
					}
				}

			entryObj.SupplierID = supplier.ID;
			entryObj.SupplierCode = supplier.Code;
			entryObj.SupplierName = supplier.Name;

			if (bestRow != null)
				{
				// Copies the chosen open-order line and marks the entry Add, as in the DataSet
				// variant.
				entryObj.OrderDate = (DateTime)bestRow["OrderDate"];
				entryObj.CurrencyID = (int)bestRow["CurrencyID"];
				entryObj.ExchangeRate = (double)bestRow["ExchangeRate"];
				if (entryObj.CurrencyID != 0)
					{
					entryObj.CurrencyCode = b.BRule.Shared.Currency[entryObj.CurrencyID].Code;
					}
				entryObj.Description = (string)bestRow["Description"];
				entryObj.OrderNumber = (string)bestRow["OrderNumber"];
				entryObj.ItemTaxID = (int)bestRow["ItemTaxID"];
				entryObj.UOMID = (int)bestRow["UOMID"];
				entryObj.UOMCode = b.BaseUOM[entryObj.UOMID].Code;
				entryObj.QtyPerUOM = (double)bestRow["QtyPerUOM"];
				entryObj.iUnitCost = (decimal)bestRow["UnitCost"];
				entryObj.iLineDiscRate = (double)bestRow["LineDiscRate"];
				entryObj.ReferenceID = (int)bestRow["ReferenceID"];
				entryObj.ReferenceNumber = (string)bestRow["ReferenceNumber"];
				entryObj.ReferenceEntryID = (int)bestRow["ReferenceEntryID"];
				entryObj.ReferenceQuantity = (double)bestRow["Quantity"];
				entryObj.FixedCost = (int)bestRow["AllocationID"] != 0;
				entryObj.ActType = ReqWkshActionType.Add;
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
				// Adjust for Quantity Commited 
				entryObj.UpdateQuantity(itemRecord.QtyNeeded);
				}
			else
				{
				// Builds the entry from supplier currency, item purchase UOM and tax, with 0 tax
				// for a tax-exempt supplier.
				entryObj.ApplyCurrency(supplier.CurrencyID, true);
				entryObj.ApplyPurchaseUOM(item, true);
				entryObj.ItemTaxID = supplier.TaxExempt ? 0 : item.TaxID;
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);

				if (b.supplier.SupplierItem != null)
					{
					entryObj.OrderNumber = b.supplier.SupplierItem.ReorderNumber;
					// On-hand is available plus committed quantity, set only when Initialize found
					// a supplier item.
					entryObj.QuantityOnHand = entryObj.Item.QtyAvail + entryObj.Item.QtyCommitted;
					}

				entryObj.ActType = ReqWkshActionType.New;

				if (b.Batch.IncludeOpenOrders)
					{
					DataRow openOrder = null;
					DataRow[] orderRows = null;
					if (b.OpenOrders != null)
						{
						// An open order of this supplier with AllocationID 0 turns the entry into
						// Modify.
						orderRows = b.OpenOrders.Tables[0].Select(string.Format("SupplierID = {0} AND LocationType = 0 AND AllocationID = 0", entryObj.SupplierID));
						}

					if (orderRows != null)
						{
						foreach (DataRow orderRow in orderRows)
							{
							if (openOrder == null
								|| entryObj.IsWithinWindow((DateTime)openOrder["RequiredDate"], (DateTime)orderRow["RequiredDate"]))
								{
								openOrder = orderRow;
								}
							}
						}

					if (openOrder != null)
						{
						entryObj.ReferenceID = (int)openOrder["ID"];
						entryObj.ReferenceNumber = (string)openOrder["Number"];
						entryObj.ActType = ReqWkshActionType.Modify;
						}
					}

				// Adjust for Quantity Commited 
				entryObj.UpdateQuantity(itemRecord.QtyNeeded);
				}
			}

		// Saves the entry, then refreshes header totals under the same condition as the DataSet
		// variant.
		b.Entries.Save();
		if (b.Headers.Add(entryObj) == 1 && b.Headers.Current.ReferenceID != 0)
			{
			boReqWksh.borReqHeader header = b.Headers.Current;
			if (supplier != null)
				{
				header.SupplierMinAmt = supplier.MinOrderValue;
				}

			boOrder order = b.order;
			order.Clear();
			aoOrder.LoadOrder(order, header.ReferenceID, b.BRule.CN);
			if (order.SetCurrentRecord(0, boOrderEditMode.Order))
				{
				header.OrderAmount = order.Current.TotalAmtTax;
				}
			}

		return entryObj.ID;
		}

	/// <summary>
	/// Adds an item to the requisition worksheet for the given order quantity.
	/// </summary>
	public static int ProcessReqWkshItemWithQty(boReqWksh b, recItemStatExt itemRecord, double orderQuantity)
		{
		// Same database-backed flow as ProcessReqWkshItemLoaded, with two differences. GetItem is
		// always called with false as its last argument, and each quantity step is
		// RoundOrderQuantityAlt(orderQuantity) instead of UpdateQuantity(itemRecord.QtyNeeded), so
		// candidates are priced at the caller's quantity.
		boReqWksh.borReqEntry entryObj;
		recItemPO item = b.BRule.DbRul.Record.GetItem(itemRecord.ID, false, false);

		if (item == null || item.ID == 0)
			{
			return 0;
			}

		if (!b.Items.Add(itemRecord))
			{
			return 0;
			}

		if (!b.Entries.Init(item))
			{
			return 0;
			}

		entryObj = b.Entries.Current;

		DataRow bestRow = null;
		int supplierID = 0;

		// Candidate pricing matches the other methods, except that the quantity step is
		// RoundOrderQuantityAlt.
		if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.LowerCost)
			{
			decimal bestUnitCost = default(decimal);
			var supplierIDList = new ArrayList();

			if (b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND LocationType = 0", itemRecord.ID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						int rowSupplierID = (int)openRow["SupplierID"];
						if (!supplierIDList.Contains(rowSupplierID))
							{
							supplierIDList.Add(rowSupplierID);
							}

						entryObj.ResetDefaults();
						entryObj.OrderDate = (DateTime)openRow["OrderDate"];
						entryObj.SupplierID = rowSupplierID;
						entryObj.CurrencyID = (int)openRow["CurrencyID"];
						entryObj.ExchangeRate = (double)openRow["ExchangeRate"];
						entryObj.UOMID = (int)openRow["UOMID"];
						entryObj.QtyPerUOM = (double)openRow["QtyPerUOM"];
						entryObj.iUnitCost = (decimal)openRow["UnitCost"];
						entryObj.iLineDiscRate = (double)openRow["LineDiscRate"];
						entryObj.ReferenceEntryID = (int)openRow["ReferenceEntryID"];
						entryObj.ReferenceQuantity = (double)openRow["Quantity"];
						entryObj.FixedCost = (int)openRow["AllocationID"] != 0;
						b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
						// The cost is read after RoundOrderQuantityAlt, the same order the other
						// methods keep with UpdateQuantity.
						entryObj.RoundOrderQuantityAlt(orderQuantity);

						decimal currentUnitCost = entryObj.UnitCostRms;
						if (bestRow == null
							|| currentUnitCost < bestUnitCost
							|| (currentUnitCost == bestUnitCost
								&& entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"])))
							{
							bestUnitCost = currentUnitCost;
							supplierID = rowSupplierID;
							bestRow = openRow;
							}
						}
					}
				}

			// Only the first table of the supplier result is read.
			var itemSupplierResultSet = b.BRule.DbApp.DO.Item.GetItemSuppliers(itemRecord.ID, b.BRule.CN);

			foreach (DataRow supplierRow in itemSupplierResultSet.Tables[0].Rows)
				{
				int rowSupplierID = (int)supplierRow["SupplierID"];
				if (supplierIDList.Contains(rowSupplierID))
					{
					continue;
					}

				entryObj.ResetDefaults();
				entryObj.SupplierID = rowSupplierID;
				entryObj.ApplyCurrency((int)supplierRow["CurrencyID"], false);
				entryObj.ApplyPurchaseUOM(item, false);
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
				entryObj.RoundOrderQuantityAlt(orderQuantity);

				decimal currentUnitCost = entryObj.UnitCostRms;
				// A tie keeps the earlier candidate; a cheaper list supplier takes over and clears
				// bestRow.
				if (supplierID == 0 || currentUnitCost < bestUnitCost)
					{
					bestUnitCost = currentUnitCost;
					supplierID = rowSupplierID;
					bestRow = null;
					}
				}
			}
		else
			{
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected)
				{
				supplierID = b.Batch.SupplierID;
				}
			else
				{
				supplierID = item.SupplierID;
				}

			// No order line is searched when supplierID is 0.
			if (supplierID != 0 && b.Batch.IncludeOpenOrders)
				{
				DataRow[] openRows = null;
				if (b.OpenOrders != null)
					{
					openRows = b.OpenOrders.Tables[1].Select(string.Format("ItemID = {0} AND SupplierID = {1} AND LocationType = 0", itemRecord.ID, supplierID));
					}

				if (openRows != null)
					{
					foreach (DataRow openRow in openRows)
						{
						if (bestRow == null
							|| entryObj.IsWithinWindow((DateTime)bestRow["RequiredDate"], (DateTime)openRow["RequiredDate"]))
							{
							bestRow = openRow;
							}
						}
					}
				}
			}

		// Drops the values left by candidate pricing before the final fill.
		entryObj.ResetDefaults();

		recSupplierPO supplier = null;
		if (supplierID != 0)
			{
			supplier = b.BRule.DbRul.Record.GetSupplier(supplierID, 0);
			}

		if (supplier == null || supplier.ID == 0)
			{
			// No supplier resolved: a New line from the item's purchase UOM at orderQuantity.
			entryObj.ApplyPurchaseUOM(item, true);
			entryObj.ActType = ReqWkshActionType.New;
			b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
			entryObj.RoundOrderQuantityAlt(orderQuantity);
			}
		else
			{
			// As in the other methods, a chosen supplier must be one that GetItemForSelectedSupplier
			// lists for the item, otherwise nothing is added.
			if (b.Batch.SupplierSelect == ReqWkshSupplierSelect.Selected
				&& Array.IndexOf(b.BRule.DbRul.Record.GetItemForSelectedSupplier(item.ID, item.SupplierID), supplierID) == -1)
				{
				return 0;
				}

			entryObj.SupplierID = supplier.ID;
			entryObj.SupplierCode = supplier.Code;
			entryObj.SupplierName = supplier.Name;

			if (bestRow != null)
				{
				// Copies the chosen open-order line and marks the entry Add before Initialize and
				// rounding.
				entryObj.OrderDate = (DateTime)bestRow["OrderDate"];
				entryObj.CurrencyID = (int)bestRow["CurrencyID"];
				entryObj.ExchangeRate = (double)bestRow["ExchangeRate"];
				if (entryObj.CurrencyID != 0)
					{
					entryObj.CurrencyCode = b.BRule.Shared.Currency[entryObj.CurrencyID].Code;
					}
				entryObj.Description = (string)bestRow["Description"];
				entryObj.OrderNumber = (string)bestRow["OrderNumber"];
				entryObj.ItemTaxID = (int)bestRow["ItemTaxID"];
				entryObj.UOMID = (int)bestRow["UOMID"];
				entryObj.UOMCode = b.BaseUOM[entryObj.UOMID].Code;
				entryObj.QtyPerUOM = (double)bestRow["QtyPerUOM"];
				entryObj.iUnitCost = (decimal)bestRow["UnitCost"];
				entryObj.iLineDiscRate = (double)bestRow["LineDiscRate"];
				entryObj.ReferenceID = (int)bestRow["ReferenceID"];
				entryObj.ReferenceNumber = (string)bestRow["ReferenceNumber"];
				entryObj.ReferenceEntryID = (int)bestRow["ReferenceEntryID"];
				entryObj.ReferenceQuantity = (double)bestRow["Quantity"];
				entryObj.FixedCost = (int)bestRow["AllocationID"] != 0;
				entryObj.ActType = ReqWkshActionType.Add;
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);
				entryObj.RoundOrderQuantityAlt(orderQuantity);
				}
			else
				{
				// Builds the entry from supplier defaults, with 0 tax for a tax-exempt supplier.
				entryObj.ApplyCurrency(supplier.CurrencyID, true);
				entryObj.ApplyPurchaseUOM(item, true);
				entryObj.ItemTaxID = supplier.TaxExempt ? 0 : item.TaxID;
				b.supplier.Initialize(entryObj.ItemID, entryObj.SupplierID, entryObj.CurrencyID, entryObj.ExchangeRate, entryObj.OrderDate, item);

				// Unlike the other two methods, QuantityOnHand is not set here.
				if (b.supplier.SupplierItem != null)
					{
					entryObj.OrderNumber = b.supplier.SupplierItem.ReorderNumber;
					}

				entryObj.ActType = ReqWkshActionType.New;

				if (b.Batch.IncludeOpenOrders)
					{
					DataRow openOrder = null;
					DataRow[] orderRows = null;
					if (b.OpenOrders != null)
						{
						// An open order of this supplier with AllocationID 0 turns the entry into
						// Modify.
						orderRows = b.OpenOrders.Tables[0].Select(string.Format("SupplierID = {0} AND LocationType = 0 AND AllocationID = 0", entryObj.SupplierID));
						}

					if (orderRows != null)
						{
						foreach (DataRow orderRow in orderRows)
							{
							if (openOrder == null
								|| entryObj.IsWithinWindow((DateTime)openOrder["RequiredDate"], (DateTime)orderRow["RequiredDate"]))
								{
								openOrder = orderRow;
								}
							}
						}

					if (openOrder != null)
						{
						entryObj.ReferenceID = (int)openOrder["ID"];
						entryObj.ReferenceNumber = (string)openOrder["Number"];
						entryObj.ActType = ReqWkshActionType.Modify;
						}
					}

				// Rounding comes last, after any Modify switch, as in the other two paths of this
				// method.
				entryObj.RoundOrderQuantityAlt(orderQuantity);
				}
			}

		// Saves the entry, then refreshes header totals under the same condition as the other
		// methods.
		b.Entries.Save();
		if (b.Headers.Add(entryObj) == 1 && b.Headers.Current.ReferenceID != 0)
			{
			boReqWksh.borReqHeader header = b.Headers.Current;
			if (supplier != null)
				{
				header.SupplierMinAmt = supplier.MinOrderValue;
				}

			boOrder order = b.order;
			order.Clear();
			aoOrder.LoadOrder(order, header.ReferenceID, b.BRule.CN);
			if (order.SetCurrentRecord(0, boOrderEditMode.Order))
				{
				header.OrderAmount = order.Current.TotalAmtTax;
				}
			}

		// Rejection paths above return 0 instead of an entry ID.
		return entryObj.ID;
		}
	}
