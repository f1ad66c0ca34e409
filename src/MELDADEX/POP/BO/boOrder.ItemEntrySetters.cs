/*
 * Setters for one purchase-order line fill or change its item, matrix class, unit of measure,
 * quantities, cost, discount and tax, and keep the row's derived amounts in step. Most setters
 * validate first. They then write fields between Row.BeginEdit and Row.EndEdit, call
 * RecalculateAmounts, and pass the changed column names to UpdateTableFields. Before each cost or
 * discount lookup, ItemSupplier is re-initialized from the parent order's supplier, currency,
 * exchange rate and date, together with the cached item. Item lines that already have received or
 * invoiced quantities cannot change UOM or be deleted. Changes to the receive quantity or unit
 * cost can trigger a landed-cost recalculation on the parent order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using SelneRia.POS.Core.Shared;
namespace MELDADEX.POP.BO
{
	public partial class boOrder : boBase
	{
		public partial class borOrderItemEntry : borOrderEntry
		{
			/// <summary>
			/// Copies the item master's department, category, codes, price, stock and reorder
			/// values into the row, then sets the purchase UOM, quantity and supplier cost.
			/// ItemSupplier is initialized first because FindCost and FindDiscount at the end
			/// depend on it. The item is kept in cachedItem so that later UOM and quantity changes
			/// can pass it to ItemSupplier.Initialize.
			/// </summary>
			internal void LoadItem(recItemPO Item, double UOMQty, bool ByBaseUOM, int UnitOfMeasure)
			{
				this.ItemSupplier.Initialize(Item.ID, this.Parent.SupplierID, this.Parent.CurrencyID, this.Parent.ExchangeRate, this.Parent.OrderDate, Item);
				this.cachedItem = Item;
				base.Row.BeginEdit();
				base.DepartmentID = Item.DepartmentID;
				base.DepartmentCode = Item.DepartmentCode;
				base.DepartmentName = Item.DepartmentName;
				this.CategoryIDInternal = Item.CategoryID;
				base.CategoryCode = Item.CategoryCode;
				base.CategoryNameInternal = Item.CategoryName;
				base.EntryType = OrderEntryType.Item;
				this.EntryIDInternal = Item.ID;
				this.EntryCodeInternal = Item.ItemLookupCode;
				base.ItemType = Item.ItemType;
				this.Description = Item.Description;
				this.IsWholeNumber = Item.IsWholeNumber;
				this.ItemQtyOnHandInternal = Item.Quantity;
				base.Price = Convert.ToDouble(Item.Price);
				this.Inactive = Convert.ToInt16(Item.Inactive);
				this.ItemReorderPointInternal = Item.ReorderPoint;
				this.ItemRestockLevel = Item.RestockLevel;
				// Must run before the quantity conversion below, which divides by the QtyPerUOM
				// set here.
				this.SetUOMDetails(Item.PurchaseUOM);
				base.ApplyItemTax(Item.TaxID, true);
				// When UnitOfMeasure is zero, Quantity is always set. Otherwise Quantity is set
				// only for unsaved lines (ID <= 0), while the receive quantity is always set. For
				// example, with ByBaseUOM false, QtyPerUOM 12 and UOMQty 24, the stored value is
				// 2.
				if (UnitOfMeasure == 0)
				{
					base.Quantity = (ByBaseUOM ? UOMQty : (UOMQty / QtyPerUOM));
				}
				else
				{
					if (this.ID <= 0)
					{
						base.Quantity = (ByBaseUOM ? UOMQty : (UOMQty / QtyPerUOM));
					}
					this.iQtyToReceive = (ByBaseUOM ? UOMQty : (UOMQty / QtyPerUOM));
				}
				if (this.ItemSupplier.SupplierItem != null)
				{
					base.OrderNumber = this.ItemSupplier.SupplierItem.ReorderNumber;
				}
				// Cost and discount are looked up for the UOM and quantity just set, so they
				// follow whatever the supplier data returns for that amount.
				base.UnitCost = this.ItemSupplier.FindCost(this.UOMID, base.Quantity, this.QtyPerUOM, this.Parent.BO.ViewInLocalCurrency);
				this.LineDiscRateInternal = this.ItemSupplier.FindDiscount(this.UOMID, base.Quantity, this.QtyPerUOM);
				base.BIDPriceInternal = false;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount",
					"Description",
					"ItemType",
					"UOM",
					"OrderNumber",
					"Quantity",
					"UnitCost",
					"LineDiscRate",
					"ItemTaxCode",
					"BIDPrice"
				});
			}

			/// <summary>
			/// Returns false and changes nothing unless the line is a matrix entry. Otherwise the
			/// class is loaded by ID; it must exist, carry the same ID and not be a kit.
			/// </summary>
			public bool SetMatrixID(int ID)
			{
				if (this.EntryType != OrderEntryType.Matrix)
				{
					return false;
				}
				this.CheckNoReceivedOrInvoiced("EntryCode");
				recItemClass itemClass = this.Parent.BO.BRule.DbRms.Record.GetItemClass(ID, 0, null);
				if (itemClass == null || itemClass.ID != ID || itemClass.ClassType == ItemClassType.Kit)
				{
					throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Matrix", "ID", ID), "EntryCode");
				}
				this.ApplyItemClass(itemClass);
				this.UpdateTableFields(new string[]
				{
					"EntryCode"
				});
				return true;
			}

			private void ApplyItemClass(recItemClass itemClass)
			{
				// Any row of the same order with the same entry type, class ID and line type Item
				// counts as a duplicate and is rejected before the row is touched.
				DataRow[] duplicateRows = base.EntryTable.Select(string.Format("OrderID = {0} AND EntryType = {1} AND EntryID = {2} AND LineType = {3}", new object[]
				{
					this.Parent.ID,
					(int)this.EntryType,
					itemClass.ID,
					(int)ItemType.Item
				}));
				if (duplicateRows != null && duplicateRows.Length != 0)
				{
					throw new ValidationException(((SessionRMS)this.Parent.BO.BRule.Session).TextRms["MSG_VAL_DUPLICATE"], "EntryCode");
				}
				base.Row.BeginEdit();
				this.EntryIDInternal = itemClass.ID;
				this.EntryCodeInternal = itemClass.ItemLookupCode;
				this.ClassType = itemClass.ClassType;
				this.Description = itemClass.Description;
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"Description",
					"ClassType"
				});
			}

			/// <summary>
			/// Resets the line to an empty item entry. QtyPerUOM goes back to 1, the same value
			/// SetUOMDetails uses when there is no UOM. Amounts are recalculated from the zeroed
			/// quantity, cost, discount and tax.
			/// </summary>
			private void ClearLine()
			{
				this.cachedItem = null;
				base.Row.BeginEdit();
				this.EntryIDInternal = 0;
				this.EntryCodeInternal = null;
				this.ItemType = ItemType.Item;
				this.UOMIDInternal = 0;
				this.UOMCodeInternal = null;
				this.QtyPerUOMInternal = 1.0;
				this.Quantity = 0.0;
				this.UnitCost = decimal.Zero;
				this.LineDiscRateInternal = 0.0;
				base.OrderNumber = string.Empty;
				base.ApplyItemTax(0, false);
				base.RecalculateAmounts(true);
				base.BIDPriceInternal = false;
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount",
					"ItemType",
					"UOM",
					"OrderNumber",
					"Quantity",
					"UnitCost",
					"LineDiscRate",
					"ItemTaxCode",
					"BIDPrice"
				});
			}

			/// <summary>
			/// A null or empty code means no UOM (ID 0). Any other code is upper-cased and must
			/// resolve to a known base UOM.
			/// </summary>
			public void SetUOMCode(string val)
			{
				this.RequireItemEntry("UnitofMeasure");
				this.CheckNoReceivedOrInvoiced("UnitofMeasure");
				int uomId;
				if (val != null && val.Length > 0)
				{
					horBaseUOM horBaseUOM = this.Parent.BO.BaseUOM[val.ToUpper()];
					if (horBaseUOM == null || horBaseUOM.ID == 0)
					{
						throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "UOM", "Code", val), "UnitofMeasure");
					}
					uomId = horBaseUOM.ID;
				}
				else
				{
					uomId = 0;
				}
				this.ApplyUOMSelection(uomId);
			}

			/// <summary>
			/// ID 0 skips the lookup and clears the UOM; a non-zero ID must exist in the base UOM
			/// list.
			/// </summary>
			public void SetUOMID(int val)
			{
				this.RequireItemEntry("UnitofMeasure");
				this.CheckNoReceivedOrInvoiced("UnitofMeasure");
				if (val != 0)
				{
					horBaseUOM horBaseUOM = this.Parent.BO.BaseUOM[val];
					if (horBaseUOM == null || horBaseUOM.ID == 0)
					{
						throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "UOM", "ID", val), "UnitofMeasure");
					}
				}
				this.ApplyUOMSelection(val);
			}

			/// <summary>
			/// Maps a UOM ID to a slot: -1 for none, 0 for the item's own UnitOfMeasure, and 1 to 3
			/// for PurchUOMID[0] to [2]. Any other ID is rejected. For example, an ID equal to
			/// PurchUOMID[1] gives slot 2. The item's own UOM is tested first, so an ID listed in
			/// both places maps to 0. The quantity is not converted; only cost and discount are
			/// repriced for the new UOM.
			/// </summary>
			private void ApplyUOMSelection(int NewUOMID)
			{
				int newUOMID;
				if (NewUOMID == 0)
				{
					newUOMID = -1;
				}
				else
				{
					if (NewUOMID == this.Item.UnitOfMeasure)
					{
						newUOMID = 0;
					}
					else
					{
						if (NewUOMID == this.Item.PurchUOMID[0])
						{
							newUOMID = 1;
						}
						else
						{
							if (NewUOMID == this.Item.PurchUOMID[1])
							{
								newUOMID = 2;
							}
							else
							{
								if (NewUOMID != this.Item.PurchUOMID[2])
								{
									throw new ValidationException("Invalid Item UOM", "UnitofMeasure");
								}
								newUOMID = 3;
							}
						}
					}
				}
				this.ItemSupplier.Initialize(this.EntryID, this.Parent.SupplierID, this.Parent.CurrencyID, this.Parent.ExchangeRate, this.Parent.OrderDate, this.cachedItem);
				base.Row.BeginEdit();
				this.SetUOMDetails(newUOMID);
				base.UnitCost = this.ItemSupplier.FindCost(this.UOMID, base.Quantity, this.QtyPerUOM, this.Parent.BO.ViewInLocalCurrency);
				this.LineDiscRateInternal = this.ItemSupplier.FindDiscount(this.UOMID, base.Quantity, this.QtyPerUOM);
				base.BIDPriceInternal = false;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount",
					"UnitCost",
					"LineDiscRate",
					"BIDPrice"
				});
			}

			/// <summary>
			/// Item.GetUOM turns the slot into a UOM ID and a per-unit factor. A returned ID of 0
			/// resets the line to no UOM with factor 1.
			/// </summary>
			private void SetUOMDetails(int UOMID)
			{
				int uomId;
				double qtyPerUom;
				this.Item.GetUOM(UOMID, out uomId, out qtyPerUom);
				if (uomId != 0)
				{
					horBaseUOM horBaseUOM = this.Parent.BO.baseUom[uomId];
					this.UOMIDInternal = horBaseUOM.ID;
					this.UOMCodeInternal = horBaseUOM.Code;
					this.QtyPerUOMInternal = qtyPerUom;
					return;
				}
				this.UOMIDInternal = 0;
				this.UOMCodeInternal = null;
				this.QtyPerUOMInternal = 1.0;
			}

			/// <summary>
			/// State 0 runs the full check, including the interactive master-pack prompt.
			/// </summary>
			public void SetQuantity(double val)
			{
				this.ApplyQtyToReceive(this.ValidateQuantity(val, 0));
			}

			/// <summary>
			/// The state argument controls the master-pack check: 1 skips it, 2 throws when the
			/// quantity is off-pack, and any other value asks the user. A quantity of zero always
			/// skips the check.
			/// </summary>
			internal double ValidateQuantity(double quantity, int state)
			{
				this.RequireItemEntry("Quantity");
				if (quantity < 0.0)
				{
					throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "Quantity");
				}
				if (state != 1 && quantity != 0.0 && this.Parent.BO.BRule.Session.Config.ItemCheckMPQ && this.IsItemEntry)
				{
					this.ItemSupplier.Initialize(this.EntryID, this.Parent.SupplierID, this.Parent.CurrencyID, this.Parent.ExchangeRate, this.Parent.OrderDate, this.cachedItem);
					if (this.ItemSupplier.SupplierItem != null && this.ItemSupplier.SupplierItem.MasterPackQuantity != 0)
					{
						// Example: MasterPackQuantity 10 and QtyPerUOM 4 give unitsPerPack
						// ceil(2.5) = 3. A quantity of 7 then rounds to 3 * ceil(7/3) = 9, so the
						// user is offered 9.
						double unitsPerPack = Math.Ceiling(this.ItemSupplier.SupplierItem.MasterPackQuantity / this.QtyPerUOM);
						double roundedQuantity = unitsPerPack * Math.Ceiling(quantity / unitsPerPack);
						if (roundedQuantity != quantity)
						{
							if (state == 2)
							{
								throw new ValidationException(string.Format("Quantity is not in Supplier's MPQ.", new object[0]));
							}
							else
							{
								// The default answer is No, which keeps the entered quantity.
								// Cancel aborts with CancellException, and Yes replaces the
								// quantity with the rounded one.
								boConfirmActionEventArgs boConfirmActionEventArgs = new boConfirmActionEventArgs("IE-MP", string.Format("Quantity is not in Supplier's MPQ. Change to {0}?", roundedQuantity), MessageBoxButtons.YesNoCancel, DialogResult.No);
								this.Parent.BO.RaiseConfirmAction(boConfirmActionEventArgs);
								if (boConfirmActionEventArgs.Result == DialogResult.Cancel)
								{
									throw new CancellException("Quantity");
								}
								else
								{
									if (boConfirmActionEventArgs.Result == DialogResult.Yes)
									{
										quantity = roundedQuantity;
									}
								}
							}
						}
					}
				}
				// These floors apply after any rounding, so even the accepted value must still
				// cover the received and invoiced quantities.
				if (quantity < this.QtyReceived)
				{
					throw new ValidationException(string.Format("{0} can't be less than {1}.", "Quantity", "Qty. Received"), "Quantity");
				}
				if (quantity < this.QtyInvoiced)
				{
					throw new ValidationException(string.Format("{0} can't be less than {1}.", "Quantity", "Qty. Invoiced"), "Quantity");
				}
				if (quantity < this.QtyToReceive && this.ItemType == ItemType.SerialItem)
				{
					throw new ValidationException(string.Format("{0} can't be less than {1} for serialized item.", "Quantity", "Qty. to Receive"), "Quantity");
				}
				return quantity;
			}

			/// <summary>
			/// Lowers QtyToReceive and QtyToInvoice to the new quantity when they exceed it, and
			/// never raises them. It then reprices cost and discount for the new quantity.
			/// </summary>
			internal void ApplyQtyToReceive(double quantity)
			{
				this.ItemSupplier.Initialize(this.EntryID, this.Parent.SupplierID, this.Parent.CurrencyID, this.Parent.ExchangeRate, this.Parent.OrderDate, this.cachedItem);
				base.Row.BeginEdit();
				if (quantity < this.QtyToReceive)
				{
					this.iQtyToReceive = quantity;
				}
				if (quantity < this.QtyToInvoice)
				{
					this.QtyToInvoiceInternal = quantity;
				}
				base.Quantity = quantity;
				base.UnitCost = this.ItemSupplier.FindCost(this.UOMID, base.Quantity, this.QtyPerUOM, this.Parent.BO.ViewInLocalCurrency);
				this.LineDiscRateInternal = this.ItemSupplier.FindDiscount(this.UOMID, base.Quantity, this.QtyPerUOM);
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount",
					"UnitCost",
					"LineDiscRate"
				});
			}

			/// <summary>
			/// With needToTest false the serial and positivity checks are skipped, but the value is
			/// still stored and landed cost is still recalculated.
			/// </summary>
			public void SetQtyToReceive(double val, bool needToTest = true)
			{
				if (needToTest)
				{
					this.ValidateSerialQty(val);
				}
				this.StoreQtyToReceive(val);
				this.RecalcLandedCost(val);
			}

			/// <summary>
			/// Landed cost applies only to New or Partial orders of type KExchange or Normal, in a
			/// store with UseLandedCost. Under Manual distribution a zero or negative quantity
			/// clears this line's charges and landed cost instead of recalculating the whole order.
			/// Other distribution methods always recalculate.
			/// </summary>
			private void RecalcLandedCost(double quantity)
			{
				bool landedCostApplies = (this.Parent.OrderStatus == POAndTransferOrderStatus.New || this.Parent.OrderStatus == POAndTransferOrderStatus.Partial) && (this.Parent.DocType == PurchaseOrderType.KExchange || this.Parent.DocType == PurchaseOrderType.Normal) && ((SessionRMS)this.Parent.BO.BRule.Session).Store.UseLandedCost;
				if (!landedCostApplies)
				{
					return;
				}
				if (this.Parent.CostDistributionMethod == CostDistributionMethod.Manual)
				{
					if (quantity > 0.0)
					{
						this.Parent.CalculateLandedCost();
					}
					else
					{
						this.ExtCharges =(this.Charges = 0);
						this.ExtLandedCost =(this.LandedCost = 0);
					}
				}
				else
				{
					this.Parent.CalculateLandedCost();
				}
			}

			/// <summary>
			/// A serialized item line must have a receive quantity above zero, so zero fails here
			/// even though the positivity check accepts it.
			/// </summary>
			internal double ValidateSerialQty(double quantity)
			{
				this.ValidatePositiveQty(quantity);
				if (this.IsItemEntry && this.ItemType == ItemType.SerialItem && !(quantity > 0.0))
				{
					throw new ValidationException("Serial number required.", "QtyToReceive");
				}
				return quantity;
			}
			internal double ValidatePositiveQty(double quantity)
			{
				this.RequireItemEntry("QtyToReceive");
				if (quantity < 0.0)
				{
					throw new ValidationException(string.Format("{0} must be positive.", "Quantity"), "QtyToReceive");
				}
				return quantity;
			}

			/// <summary>
			/// UpdateReceivedEntry runs after EndEdit, so it sees the committed receive quantity.
			/// </summary>
			internal void StoreQtyToReceive(double quantity)
			{
				base.Row.BeginEdit();
				this.iQtyToReceive = quantity;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateReceivedEntry(quantity);
				this.UpdateTableFields(new string[]
				{
					"ExtAmount"
				});
			}

			/// <summary>
			/// A manual cost bypasses the supplier lookup. Landed cost is then recalculated using
			/// the current receive quantity, not the order quantity.
			/// </summary>
			public void SetUnitCost(decimal val)
			{
				this.RequireItemEntry("UnitCost");
				base.Row.BeginEdit();
				base.UnitCost = val;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.RecalcLandedCost(this.QtyToReceive);
				this.UpdateTableFields(new string[]
				{
					"ExtAmount"
				});
			}

			/// <summary>
			/// Recalculates amounts but passes no columns to UpdateTableFields.
			/// </summary>
			public void SetNewPrice(double newPrice)
			{
				this.RequireItemEntry("NewPrice");
				base.Row.BeginEdit();
				this.NewPrice = newPrice;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
			}
			/// <summary>
			/// Unlike most setters here, this and SetLTQtyReceivingNow do not require an item
			/// entry.
			/// </summary>
			public void SetIsSNCellButtonClicked(int val)
			{
				base.Row.BeginEdit();
				this.SNCellButtonClicked = new int?(val);
				base.Row.EndEdit();
			}
			public void SetLTQtyReceivingNow(double val)
			{
				base.Row.BeginEdit();
				this.LTQtyRecvNow = new double?(val);
				base.Row.EndEdit();
			}
			/// <summary>
			/// The rate is stored as given; no range check is made here.
			/// </summary>
			public void SetLineDiscRate(double val)
			{
				this.RequireItemEntry("LineDiscRate");
				base.Row.BeginEdit();
				this.LineDiscRateInternal = val;
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount"
				});
			}

			/// <summary>
			/// A null or empty code means no tax (ID 0). Any other code must resolve to a tax with
			/// a non-zero ID.
			/// </summary>
			public void SetItemTaxCode(string val)
			{
				this.RequireItemEntry("ItemTaxCode");
				int taxId;
				if (val != null && val.Length > 0)
				{
					horItemTax horItemTax = this.Parent.BO.BRule.Shared.ItemTax[val];
					if (horItemTax == null || horItemTax.ID == 0)
					{
						throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "Code", val), "ItemTaxCode");
					}
					taxId = horItemTax.ID;
				}
				else
				{
					taxId = 0;
				}
				this.ApplyItemTax(taxId);
			}

			/// <summary>
			/// A non-zero ID is accepted only if the tax record reports Valid, unlike
			/// SetItemTaxCode, which tests the ID.
			/// </summary>
			public void SetItemTaxID(int val)
			{
				this.RequireItemEntry("ItemTaxCode");
				if (val != 0)
				{
					horItemTax horItemTax = this.Parent.BO.BRule.Shared.ItemTax[val];
					if (horItemTax == null || !horItemTax.Valid)
					{
						throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Tax", "ID", val), "ItemTaxCode");
					}
				}
				this.ApplyItemTax(val);
			}

			/// <summary>
			/// LoadItem calls the base ApplyItemTax with true, while all setters here pass false.
			/// </summary>
			private void ApplyItemTax(int val)
			{
				base.Row.BeginEdit();
				base.ApplyItemTax(val, false);
				base.RecalculateAmounts(true);
				base.Row.EndEdit();
				this.UpdateTableFields(new string[]
				{
					"ExtAmount"
				});
			}

			public void SetBIDPrice(bool val)
			{
				this.RequireItemEntry("BIDPrice");
				base.Row.BeginEdit();
				base.BIDPriceInternal = val;
				base.Row.EndEdit();
			}

			/// <summary>
			/// Does nothing for lines that are not item entries. The prop argument names the field
			/// reported in the error, and CheckDelete passes null.
			/// </summary>
			private void CheckNoReceivedOrInvoiced(string prop)
			{
				if (!this.IsItemEntry)
				{
					return;
				}
				if (this.QtyReceived != 0.0)
				{
					throw new ValidationException(string.Format("{0} has to be 0.", "Qty. Received"), prop);
				}
				if (this.QtyInvoiced != 0.0)
				{
					throw new ValidationException(string.Format("{0} has to be 0.", "Qty. Invoiced"), prop);
				}
			}

			/// <summary>
			/// IsItemEntry also needs a non-zero EntryID, so an item line with no item chosen fails
			/// too.
			/// </summary>
			private void RequireItemEntry(string prop)
			{
				if (this.IsItemEntry)
				{
					return;
				}
				throw new ValidationException("Entry Type must be Item.", prop);
			}

			/// <summary>
			/// Any line other than Blank must have an entry selected before it can be modified.
			/// </summary>
			public override void CheckModify()
			{
				base.CheckModify();
				if (this.EntryType != OrderEntryType.Blank && this.EntryID == 0)
				{
					throw new ValidationException(((SessionRMS)this.Parent.BO.BRule.Session).TextRms["MSG_NOT_BLANK", new object[]
					{
						"Entry Code"
					}], "EntryCode");
				}
			}

			public override void CheckDelete()
			{
				base.CheckDelete();
				this.CheckNoReceivedOrInvoiced(null);
			}

			public bool IsItemEntry
			{
				get
				{
					return this.EntryType == OrderEntryType.Item && this.EntryID != 0;
				}
			}

			public bool IsMatrixEntry
			{
				get
				{
					return this.EntryType == OrderEntryType.Matrix && this.EntryID != 0;
				}
			}
            /// <summary>
            /// These tables are filled only from inside the assembly. OrderHistory and KPIData are
            /// backed by costTable and discountTable respectively.
            /// </summary>
            public DataTable OrderingGuidance
            {
                get
                {
                    return this.guidanceTable;
                }
                internal  set
                {
                    this.guidanceTable = value;
                }
            }

            public DataTable SalesHistory
            {
                get
                {
                    return this.salesHistoryTable;
                }
                internal set
                {
                    this.salesHistoryTable = value;
                }
            }

            public DataTable OrderHistory
            {
                get
                {
                    return this.costTable;
                }
                internal set
                {
                    this.costTable = value;
                }
            }

            public DataTable KPIData
            {
                get
                {
                    return this.discountTable;
                }
                internal set
                {
                    this.discountTable = value;
                }
            }
        }
	}
}
