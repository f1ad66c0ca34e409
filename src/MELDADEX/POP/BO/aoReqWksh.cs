/*
 * Builds requisition worksheet entries for one item and keeps supplier worksheet records. For an
 * item, AddItem picks a supplier in one of three ways: the lowest unit cost, the batch's fixed
 * supplier, or the item's default supplier. When the batch includes open orders, it matches cached
 * open order lines and headers. It then fills the current entry, saves it and folds it into
 * bo.Headers. When the header is new and refers to an order, that order is loaded to record its
 * total. aoSupplierWksh copies a loaded supplier row into a worksheet record and applies the batch
 * task to its new values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	#region class aoReqWksh - workflow application object

	/// <summary>
	/// aoReqWksh manager class
	/// </summary>
	internal class aoReqWksh
	{		
		#region Constructor

		private aoReqWksh() { }

		#endregion

		#region AddItem - inject to  requisition worksheet

		/// <summary>
		/// Returns the new entry's ID, or 0 in four cases: the item is missing or has ID 0,
		/// Items.Add fails, Entries.Init fails, or fixed supplier mode rejects it. allowDoNotOrder
		/// is passed to GetItem. The quantity is ri.QtyNeeded through AddQtyBase.
		/// </summary>
		public static int AddItem(boReqWksh bo, recItemStatExt ri, bool allowDoNotOrder)
		{
			if (bo.BRule.DbRul.Record.GetItem(ri.ID, false, allowDoNotOrder) is recItemPO ip && ip.ID != 0)
			{
				if (!bo.Items.Add(ri)) return 0;
				if (!bo.Entries.Init(ip)) return 0;

				var e = bo.Entries.Current;
				DataRow row = null;
				var SupplierID = 0;
				string fKey;

				// Lowest-cost mode prices every candidate on the shared entry buffer and keeps the
				// cheapest in minCost and SupplierID. row holds the open order line the winner
				// came from.
				if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.LowestCost)
				{
					int supplierId;
					decimal cost, minCost = 0;
					var supplierIds = new ArrayList();
					
					if (bo.Batch.IncludeOpenOrders)
					{
						DataRow[] ia = null;
						// Cache table 1 holds open order lines. Without a cache, only the item's
						// supplier list is priced.
						if (bo.Cache != null) ia = bo.Cache.Tables[1].Select($"ItemID = {ri.ID} AND LocationType = 0");

						if (ia != null)
						{
							foreach (var irow in ia)
							{								
								supplierId = (int) irow["SupplierID"];
								// Each supplier seen on an open line is listed here, so the
								// supplier loop below skips it even when this line lost.
								if (!supplierIds.Contains(supplierId)) supplierIds.Add(supplierId);

								e.ClearBuffer();
								e.iOrderDate = (DateTime) irow["OrderDate"];
								e.iSupplierID = (int) irow["SupplierID"];
								e.iCurrencyID = (int) irow["CurrencyID"];
								e.iExchangeRate = (double) irow["ExchangeRate"];
								e.iUOMID = (int) irow["UOMID"];
								e.iQtyPerUOM = (double) irow["QtyPerUOM"];
								e.iUnitCost = (decimal) irow["UnitCost"];
								e.iLineDiscRate = (double) irow["LineDiscRate"];
								e.iReferenceEntryID = (int) irow["ReferenceEntryID"];
								e.iReferenceQuantity = (double) irow["Quantity"];
								e.iFixedCost = (int) irow["AllocationID"] != 0;

								bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
								e.AddQtyBase(ri.QtyNeeded);

								cost = e.UnitCostRms;
								// The first line always wins. After that, a cheaper line wins, and
								// on equal cost BestRequiredDate decides. Example: lines costing
								// 10, 8 and 8 keep the second unless BestRequiredDate favours the
								// third's required date.
								if (row == null || (row != null && (cost < minCost || (cost == minCost && e.BestRequiredDate((DateTime) row["RequiredDate"], (DateTime) irow["RequiredDate"])))))
								{
									minCost = cost;
									SupplierID = supplierId;
									row = irow;
								}
							}
						}
					}

					// Suppliers with no open line are priced from their own currency and the
					// item's UOM. Example: the open line chose supplier 5 at 10; supplier 7 at 8
					// replaces it, while supplier 9 at 10 does not.
					var drs = bo.BRule.DbApp.DO.Item.GetItemSuppliers(ri.ID, bo.BRule.CN).Tables[0].Rows;
					foreach (DataRow srow in drs)
					{						
						supplierId = (int) srow["SupplierID"];
						if (!supplierIds.Contains(supplierId))
						{
							e.ClearBuffer();
							e.iSupplierID = supplierId;
							e.InitCurrency((int) srow["CurrencyID"], false);
							e.InitUOM(ip, false);

							bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
							e.AddQtyBase(ri.QtyNeeded);

							cost = e.UnitCostRms;
							// A supplier that wins here clears row, so the entry is later built as
							// a new line rather than added to an order. When no open line was
							// found, the first listed supplier wins whatever its cost.
							if (SupplierID == 0 || (cost < minCost))
							{
								minCost = cost;
								SupplierID = supplierId;
								row = null;
							}
						}
					}
				}
				else
				{
					// Fixed supplier mode uses the batch supplier. Every other mode uses the
					// item's default supplier, and no cost comparison is made.
					if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.Supplier)
						SupplierID = bo.Batch.SupplierID;
					else
						SupplierID = ip.SupplierID;
			
					if (SupplierID != 0 && bo.Batch.IncludeOpenOrders)
					{
						DataRow[] ia = null;
						if (bo.Cache != null) ia = bo.Cache.Tables[1].Select($"ItemID = {ri.ID} AND SupplierID = {SupplierID} AND LocationType = 0");
						if (ia != null)
						{
							foreach (DataRow irow in ia)
							{
								// Among the chosen supplier's open lines for this item,
								// BestRequiredDate picks the one kept in row.
								if (row == null || (row != null && e.BestRequiredDate((DateTime) row["RequiredDate"], (DateTime) irow["RequiredDate"]))) 
									row = irow;
							}
						}
					}
				}
            
				// The pricing trials above overwrote the buffer, so it is cleared before the
				// chosen supplier's values are filled in.
				e.ClearBuffer();

				// Filter for cache table 0, the open order headers of one supplier that have no
				// allocation. It is formatted with the supplier ID below.
				fKey = "SupplierID = {0} AND LocationType = 0 AND AllocationID = 0";

				var sp = SupplierID != 0 ? bo.BRule.DbRul.Record.GetSupplier(SupplierID, 0) : null;
				// With no supplier, or a supplier record with ID 0, the entry gets only the item's
				// UOM and cost, and the action New.
				if (sp == null || sp.ID == 0)
				{
					e.InitUOM(ip, true);
					e.iActType = ReqWkshActionType.New;
					bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
					e.AddQtyBase(ri.QtyNeeded);
				}
				else
				{
					// Returns 0 after Items.Add and Entries.Init have already run, and before
					// Entries.Save.
					if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.Supplier &&
						Array.IndexOf(bo.BRule.DbRul.Record.GetItemForSelectedSupplier(ip.ID, ip.SupplierID), SupplierID) == -1)
						return 0;

					e.iSupplierID = sp.ID;
					e.iSupplierCode = sp.Code;
					e.iSupplierName = sp.Name;

					// The entry copies the chosen open line, with its order, currency, UOM, cost
					// and reference fields, and takes the action Add.
					if (row != null)
					{
						e.iOrderDate = (DateTime) row["OrderDate"];
						e.iCurrencyID = (int) row["CurrencyID"];
						e.iExchangeRate = (double) row["ExchangeRate"];
						// Currency ID 0 leaves iCurrencyCode unset.
						if (e.iCurrencyID != 0) e.iCurrencyCode = bo.BRule.Shared.Currency[e.iCurrencyID].Code;
						e.Description = (string) row["Description"];
						e.OrderNumber = (string) row["OrderNumber"];
						e.iItemTaxID = (int) row["ItemTaxID"];
						e.iUOMID = (int) row["UOMID"];
						e.iUOMCode = bo.BaseUOM[e.iUOMID].Code;
						e.iQtyPerUOM = (double) row["QtyPerUOM"];
						e.iUnitCost = (decimal) row["UnitCost"];
						e.iLineDiscRate = (double) row["LineDiscRate"];
						e.iReferenceID = (int) row["ReferenceID"];
						e.iReferenceNumber = (string) row["ReferenceNumber"];
						e.iReferenceEntryID = (int) row["ReferenceEntryID"];
						e.iReferenceQuantity = (double) row["Quantity"];
						e.iFixedCost = (int) row["AllocationID"] != 0;
						e.iActType = ReqWkshActionType.Add;
                    
						bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
						e.AddQtyBase(ri.QtyNeeded);
					}
					else
					{
						e.InitCurrency(sp.CurrencyID, true);
						e.InitUOM(ip, true);
						// A tax-exempt supplier gets tax ID 0; otherwise the item's tax ID is
						// used.
						e.iItemTaxID = sp.TaxExempt ? 0 : ip.TaxID;
						bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
						
						if (bo.CostCalc.SupplierItem != null)
						{
							e.OrderNumber = bo.CostCalc.SupplierItem.ReorderNumber;
							// Set only when CostCalc found a supplier item, as available plus
							// committed quantity.
							e.QuantityOnHand = e.Item.iQtyAvail + e.Item.iQtyCommitted;
						}

						e.iActType = ReqWkshActionType.New;
						// New becomes Modify when the supplier has an open order header in cache
						// table 0. The header chosen by BestRequiredDate supplies the reference ID
						// and number.
						if (bo.Batch.IncludeOpenOrders)
						{
							DataRow row2 = null;
							DataRow[] ir = null;
							if (bo.Cache != null) ir = bo.Cache.Tables[0].Select(string.Format(fKey, e.iSupplierID));
							if (ir != null)
							{
								foreach (DataRow irow in ir)
								{
									if (row2 == null || (row2 != null && e.BestRequiredDate((DateTime) row2["RequiredDate"],
										                     (DateTime) irow["RequiredDate"])))
										row2 = irow;
								}
							}

							if (row2 != null)
							{
								e.iReferenceID = (int) row2["ID"];
								e.iReferenceNumber = (string) row2["Number"];
								e.iActType = ReqWkshActionType.Modify;
							}
						}

						e.AddQtyBase(ri.QtyNeeded);
					}
				}

				//--- save changes
				bo.Entries.Save();

				// Runs only when Headers.Add returns 1 and the header refers to an order. The
				// order is loaded on the shared BRule connection so that its tax-inclusive total,
				// and the supplier's minimum order value, go on the header.
				if (bo.Headers.Add(e) == 1 && bo.Headers.Current.iReferenceID != 0)
				{
					var h = bo.Headers.Current;
					if (sp != null) h.iSupplierMinAmt = sp.MinOrderValue;
					var o = bo.Order;
					o.Clear();
					aoOrder.Load(o, h.iReferenceID, bo.BRule.CN);
					if (o.Select(0, boOrderEditMode.Order)) h.iOrderAmount = o.Current.TotalAmtTax;
				}

				return e.ID;
			}
			return 0;
		}
        
		/// <summary>
		/// Same flow as the overload above, but GetItem never allows do-not-order items. The
		/// quantity is qty through AddQtyBaseReq instead of ri.QtyNeeded, and QuantityOnHand is
		/// never set.
		/// </summary>
		public static int AddItem(boReqWksh bo, recItemStatExt ri, double qty)
		{
			if (bo.BRule.DbRul.Record.GetItem(ri.ID, false, false) is recItemPO ip && ip.ID != 0)
			{
				if (!bo.Items.Add(ri)) return 0;
				if (!bo.Entries.Init(ip)) return 0;

				var e = bo.Entries.Current;
				DataRow row = null;
				var SupplierID = 0;
				string fKey;

				if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.LowestCost)
				{
					int supplierId;
					decimal cost, minCost = 0;
					var supplierIds = new ArrayList();

					if (bo.Batch.IncludeOpenOrders)
					{
						DataRow[] ia = null;
						if (bo.Cache != null) ia = bo.Cache.Tables[1].Select($"ItemID = {ri.ID} AND LocationType = 0");

						if (ia != null)
						{
							foreach (var irow in ia)
							{
								supplierId = (int) irow["SupplierID"];
								if (!supplierIds.Contains(supplierId)) supplierIds.Add(supplierId);

								e.ClearBuffer();
								e.iOrderDate = (DateTime) irow["OrderDate"];
								e.iSupplierID = (int) irow["SupplierID"];
								e.iCurrencyID = (int) irow["CurrencyID"];
								e.iExchangeRate = (double) irow["ExchangeRate"];
								e.iUOMID = (int) irow["UOMID"];
								e.iQtyPerUOM = (double) irow["QtyPerUOM"];
								e.iUnitCost = (decimal) irow["UnitCost"];
								e.iLineDiscRate = (double) irow["LineDiscRate"];
								e.iReferenceEntryID = (int) irow["ReferenceEntryID"];
								e.iReferenceQuantity = (double) irow["Quantity"];
								e.iFixedCost = (int) irow["AllocationID"] != 0;

								bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
								// Each candidate is priced for qty, so the cost order can differ
								// from the other overload.
								e.AddQtyBaseReq(qty);

								cost = e.UnitCostRms;
								if (row == null || (row != null && (cost < minCost || (cost == minCost && e.BestRequiredDate((DateTime) row["RequiredDate"], (DateTime) irow["RequiredDate"])))))
								{
									minCost = cost;
									SupplierID = supplierId;
									row = irow;
								}
							}
						}
					}

					var drs = bo.BRule.DbApp.DO.Item.GetItemSuppliers(ri.ID, bo.BRule.CN).Tables[0].Rows;
					foreach (DataRow srow in drs)
					{						
						supplierId = (int) srow["SupplierID"];
						if (!supplierIds.Contains(supplierId))
						{
							e.ClearBuffer();
							e.iSupplierID = supplierId;
							e.InitCurrency((int) srow["CurrencyID"], false);
							e.InitUOM(ip, false);

							bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
							e.AddQtyBaseReq(qty);

							cost = e.UnitCostRms;
							if (SupplierID == 0 || (cost < minCost))
							{
								minCost = cost;
								SupplierID = supplierId;
								row = null;
							}
						}
					}
				}
				else
				{
					if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.Supplier)
						SupplierID = bo.Batch.SupplierID;
					else
						SupplierID = ip.SupplierID;
			
					if (SupplierID != 0 && bo.Batch.IncludeOpenOrders)
					{
						DataRow[] ia = null;
						if (bo.Cache != null) ia = bo.Cache.Tables[1].Select($"ItemID = {ri.ID} AND SupplierID = {SupplierID} AND LocationType = 0");
						if (ia != null)
						{
							foreach (DataRow irow in ia)
							{
								if (row == null || (row != null && e.BestRequiredDate((DateTime) row["RequiredDate"], (DateTime) irow["RequiredDate"]))) 
									row = irow;
							}
						}
					}
				}
            
				e.ClearBuffer();

				fKey = "SupplierID = {0} AND LocationType = 0 AND AllocationID = 0";

				var sp = SupplierID != 0 ? bo.BRule.DbRul.Record.GetSupplier(SupplierID, 0) : null;
				if (sp == null || sp.ID == 0)
				{
					e.InitUOM(ip, true);
					e.iActType = ReqWkshActionType.New;
					bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
					e.AddQtyBaseReq(qty);
				}
				else
				{
					// Here fixed supplier mode rejects the item unless
					// GetItemForSelectedSupplier lists the batch supplier.
					if (bo.Batch.SupplierSelect == ReqWkshSupplierSelect.Supplier &&
						Array.IndexOf(bo.BRule.DbRul.Record.GetItemForSelectedSupplier(ip.ID, ip.SupplierID), SupplierID) == -1)
						return 0;

					e.iSupplierID = sp.ID;
					e.iSupplierCode = sp.Code;
					e.iSupplierName = sp.Name;

					if (row != null)
					{
						e.iOrderDate = (DateTime) row["OrderDate"];
						e.iCurrencyID = (int) row["CurrencyID"];
						e.iExchangeRate = (double) row["ExchangeRate"];
						if (e.iCurrencyID != 0) e.iCurrencyCode = bo.BRule.Shared.Currency[e.iCurrencyID].Code;
						e.Description = (string) row["Description"];
						e.OrderNumber = (string) row["OrderNumber"];
						e.iItemTaxID = (int) row["ItemTaxID"];
						e.iUOMID = (int) row["UOMID"];
						e.iUOMCode = bo.BaseUOM[e.iUOMID].Code;
						e.iQtyPerUOM = (double) row["QtyPerUOM"];
						e.iUnitCost = (decimal) row["UnitCost"];
						e.iLineDiscRate = (double) row["LineDiscRate"];
						e.iReferenceID = (int) row["ReferenceID"];
						e.iReferenceNumber = (string) row["ReferenceNumber"];
						e.iReferenceEntryID = (int) row["ReferenceEntryID"];
						e.iReferenceQuantity = (double) row["Quantity"];
						e.iFixedCost = (int) row["AllocationID"] != 0;
						e.iActType = ReqWkshActionType.Add;
                    
						bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
						e.AddQtyBaseReq(qty);
					}
					else
					{
						e.InitCurrency(sp.CurrencyID, true);
						e.InitUOM(ip, true);
						e.iItemTaxID = sp.TaxExempt ? 0 : ip.TaxID;
						bo.CostCalc.Load(e.iItemID, e.iSupplierID, e.iCurrencyID, e.iExchangeRate, e.iOrderDate, ip);
						// Only the reorder number is taken from the supplier item here.
						if (bo.CostCalc.SupplierItem != null) e.OrderNumber = bo.CostCalc.SupplierItem.ReorderNumber;

						e.iActType = ReqWkshActionType.New;
						if (bo.Batch.IncludeOpenOrders)
						{
							DataRow row2 = null;
							DataRow[] ir = null;
							if (bo.Cache != null) ir = bo.Cache.Tables[0].Select(string.Format(fKey, e.iSupplierID));
							if (ir != null)
							{
								foreach (DataRow irow in ir)
								{
									if (row2 == null || (row2 != null && e.BestRequiredDate((DateTime) row2["RequiredDate"], (DateTime) irow["RequiredDate"]))) 
										row2 = irow;
								}
							}

							if (row2 != null)
							{
								e.iReferenceID = (int) row2["ID"];
								e.iReferenceNumber = (string) row2["Number"];
								e.iActType = ReqWkshActionType.Modify;
							}
						}
						e.AddQtyBaseReq(qty);
					}
				}

				//--- save changes
				bo.Entries.Save();

				if (bo.Headers.Add(e) == 1 && bo.Headers.Current.iReferenceID != 0)
				{
					var h = bo.Headers.Current;
					if (sp != null) h.iSupplierMinAmt = sp.MinOrderValue;
					var o = bo.Order;
					o.Clear();
					aoOrder.Load(o, h.iReferenceID, bo.BRule.CN);
					if (o.Select(0, boOrderEditMode.Order)) h.iOrderAmount = o.Current.TotalAmtTax;
				}

				return e.ID;
			}
			return 0;
		}
		#endregion
	}

	#endregion

	#region class aoSupplierWksh - workflow application object

	/// <summary>
	/// aoSupplierWksh manager class
	/// </summary>
	internal class aoSupplierWksh
	{		
		#region Constructor

		private aoSupplierWksh() { }

		#endregion
		
		#region AddSupplier - inject supplier to  supplier worksheet

		/// <summary>
		/// Throws a duplicate message when bo.Suppliers.Load(ID) succeeds. Otherwise it loads the
		/// supplier on a fresh connection and returns false when no row comes back.
		/// </summary>
		public static bool AddSupplier(boSupplierWksh bo, int ID)
		{
			if (bo.Suppliers.Load(ID)) throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"]);

			var ret = false;
			using (var cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString)) 
			{
				cn.Open();
				var ds = bo.DO.LoadSupplier(ID, cn);
				if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) ret = AddSupplier(bo, ds.Tables[0].Rows[0]);
			}
			return ret;
		}

		#region internal AddSupplier

		/// <summary>
		/// Copies the supplier columns into a new worksheet record between BeginEdit and EndEdit.
		/// It returns false when Init fails, and otherwise returns the result of Suppliers.Save.
		/// </summary>
		internal static bool AddSupplier(boSupplierWksh bo, DataRow dr)
		{
			if (!bo.Suppliers.Init()) return false;

			var ws = bo.Suppliers.Current;
			ws.Rec.BeginEdit();
						
			ws.Rec["ID"] = dr["ID"];
			ws.Rec["LastUpdated"] = dr["LastUpdated"];
			ws.Rec["Code"] = dr["Code"];
			ws.Rec["AccountNumber"] = dr["AccountNumber"];
			ws.Rec["SupplierName"] = dr["SupplierName"];
			ws.Rec["ContactName"] = dr["ContactName"];
			ws.Rec["Address1"] = dr["Address1"];
			ws.Rec["Address2"] = dr["Address2"];
			ws.Rec["City"] = dr["City"];
			ws.Rec["Zip"] = dr["Zip"];
			ws.Rec["State"] = dr["State"];
			ws.Rec["Country"] = dr["Country"];        
			ws.Rec["PhoneNumber"] = dr["PhoneNumber"];
			ws.Rec["FaxNumber"] = dr["FaxNumber"];
			ws.Rec["EmailAddress"] = dr["EmailAddress"];
			ws.Rec["WebPageAddress"] = dr["WebPageAddress"];
			ws.Rec["TaxNumber"] = dr["TaxNumber"];
			ws.Rec["CurrencyID"] = dr["CurrencyID"];

			// Inactive, TaxExempt and MinOrderValue are filled only when ID2 is not DBNull. Each
			// current value is copied into its New column, and TaxExempt is true for any nonzero
			// TaxGroupID.
			if (!Convert.IsDBNull(dr["ID2"]))
			{
				ws.Rec["Inactive"] = dr["Inactive"];
				ws.Rec["InactiveNew"] = dr["Inactive"];
				ws.Rec["TaxExempt"] = (int) dr["TaxGroupID"] != 0;
				ws.Rec["TaxExemptNew"] = (int) dr["TaxGroupID"] != 0;
				ws.Rec["MinOrderValue"] = dr["MinOrderValue"];
				ws.Rec["MinOrderValueNew"] = dr["MinOrderValue"];
			}
            
			var batch = bo.Batch;
			// Unless ManualUpdate is set, the batch task overwrites exactly one New value with the
			// batch setting. Any other task leaves all three as copied.
			if (!batch.ManualUpdate)
				switch (batch.Task)
				{
					case boSupplierWkshTask.Inactive:
						ws.InactiveNew = batch.Inactive;
						break;
					case boSupplierWkshTask.TaxExempt:
						ws.TaxExemptNew = batch.TaxExempt;
						break;
					case boSupplierWkshTask.MinAmount:
						ws.MinOrderValueNew = batch.MinOrderValue;
						break;
				}

			ws.Rec.EndEdit();

			return bo.Suppliers.Save();
		}

		#endregion
		#endregion
	}

	#endregion

}
