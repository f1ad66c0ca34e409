/*
 * Holds the order record's ship-via and discount setters, its status and posting checks, and its
 * totals and landed-cost arithmetic. Setters write backing fields, push discount changes into
 * TaxCalc and call RefreshFields so bound views update. Confirmations go through
 * BO.RaiseConfirmAction, and a Cancel answer becomes a CancellException. RecalculateTotals resets
 * TaxCalc and accepts list changes before it derives the charge subtotals. CalculateLandedCost,
 * reached from UpdateQtyToPost, reads the unapplied charge amounts that RecalculateTotals sets.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Resources;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.POP.BO
{
#region boOrder
	public partial class boOrder: boBase
	{
		#region borOrder
		public partial class borOrder: borOrderBase, biMatrixEdit, IPurchaseOrder, IPurchaseOrderV2
		{
			#region method
			#region visible
			public void SetShipViaCode(string val)
			{
				// A null or empty code clears ID, code and name without a lookup. Any other code
				// must resolve, or the exception is thrown before any field changes.
				if (val == null || val.Length == 0)
				{
					Row.BeginEdit();

					ShipViaID_ = 0;
					ShipViaCode_ = null;
					ShipViaName_ = null;
					Row.EndEdit();
				}
				else
				{
					recShipVia rec = BO.BRule.DbApp.Record.GetShipVia(val, 2, false, null);
					// Both a null record and an ID of 0 count as not found. The field name
					// "ShipViaCode" lets the caller point at the offending input.
					if (rec == null || rec.ID == 0)
						throw new ValidationException(string.Format("Invalid {0} {1}: {2}.", "Ship Via", "Code", val), "ShipViaCode");

					Row.BeginEdit();

					ShipViaID_ = rec.ID;
					ShipViaCode_ = rec.Code;
					ShipViaName_ = rec.Name;

					Row.EndEdit();
				}

				// Only the name is refreshed here, since the code came from the caller.
				// SetShipViaObj refreshes both.
				RefreshFields("ShipViaName");
			}

			/// <summary>
			/// Copies the record without validating it, and rec must be non-null because it is
			/// dereferenced. Always returns true.
			/// </summary>
			public bool SetShipViaObj(recShipVia rec)
			{
				bool ret = false;
				Row.BeginEdit();

				ShipViaID_ = rec.ID;
				ShipViaCode_ = rec.Code;
				ShipViaName_ = rec.Name;
				Row.EndEdit();

				RefreshFields("ShipViaCode", "ShipViaName");
				ret = true;

				return ret;
			}

			public void SetRequiredDate(DateTime val)
			{
				iRequiredDate = val;
			}

			public void SetInvDiscMode(InvoiceDiscountMode val)
			{
				InvDiscMode_ = val;
				// Changing the mode zeroes the raw discount, so the old number is not carried into
				// the new mode, for example 10 read as a rate and then as an amount.
				InvDiscValueRaw = 0;
				TaxCalc.SetDiscountAndRecalculate(InvDiscMode, InvDiscValue);

				RefreshFields("ExtAmount", "InvDiscValue");
			}

			public void SetInvDiscValue(double val)
			{
				InvDiscValueRaw = val;
				// TaxCalc gets the current mode and value and recomputes, so ExtAmount reflects
				// the new discount.
				TaxCalc.SetDiscountAndRecalculate(InvDiscMode, InvDiscValue);

				RefreshFields("ExtAmount");
			}

			/// <summary>
			/// Only Open passes RequireOpenStatus, while RequireNotCompletedStatus rejects
			/// Completed alone. Each passes fieldName into its exception.
			/// </summary>
			private void RequireOpenStatus(string fieldName)
			{
				if (OrderStatus != POAndTransferOrderStatus.Open)
					throw new ValidationException(string.Format("Order Status has to be {0}.", "Open"), fieldName);
			}

			void RequireNotCompletedStatus(string fieldName)
			{
				if (OrderStatus == POAndTransferOrderStatus.Completed)
					throw new ValidationException(string.Format("Order Status must not be {0}.", "Completed"), fieldName);
			}

			internal void RequireSupplier(string fieldName)
			{
				if (SupplierID == 0)
					throw new ValidationException(BO.BRule.Session.TextRms["MSG_NOT_BLANK", "Supplier Code"], fieldName);
			}

			/// <summary>
			/// Tests the same supplier condition as RequireSupplier, but returns false instead of
			/// throwing.
			/// </summary>
			public bool IsValid => SupplierID != 0;

			
			/// <summary>
			/// Returns true only when the number is blank and the user answers No. A non-blank
			/// number or a Yes answer gives false.
			/// </summary>
			public bool checkOrderNum()
			{
				bool ret = false;

				var isNullOrEmptyOrder = string.IsNullOrEmpty(Number);
				if (isNullOrEmptyOrder)
				{
					DialogResult result =
						MessageBox.Show(AppResource.MSG_BLANK_ORDERNUM, AppResource.STORE_OPR_MANAGER,
							MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

					switch (result)
					{
						case DialogResult.Yes:
							break;
						case DialogResult.No:
							ret = true;
							break;
					}

				}
				return ret;
			}

			/// <summary>
			/// Reads BO.currentRecord.Items, not itemList. Entries A (reorder 5, restock 3), B (2,
			/// 4) and C (7, 6) give (false, "A,C"), and an empty list gives (true, "").
			/// </summary>
			public System.Tuple<bool, string> CheckReorderPointAndRestockLevels()
			{
				var retFlag = true;
				var listOfItems = string.Empty;
				foreach (borOrderItemEntry entry in BO.currentRecord.Items)
				{
					var isSetInvalid = entry.ItemReorderPoint > entry.ItemRestockLevel;
					if (isSetInvalid)
					{
						retFlag = false;
						var isNullOrEmptyEntryCode = string.IsNullOrEmpty(listOfItems);
						if (isNullOrEmptyEntryCode)
							listOfItems = entry.EntryCode;
						else
							listOfItems = listOfItems + "," + entry.EntryCode;
					}

				}

				return new Tuple<bool, string>(retFlag, listOfItems);
			}

			public override void CheckModify()
			{
				base.CheckModify();

				// An order whose location is a customer must carry a customer ID.
				if (LocationType == OrderLocationType.Customer && LocationID == 0)
					throw new ValidationException(BO.BRule.Session.TextRms["MSG_NOT_BLANK", "Customer Code"]);
			}

			public override void CheckDelete()
			{
				base.CheckDelete();

				// After the base checks, Released and Shipped orders cannot be deleted.
				if (OrderStatus == POAndTransferOrderStatus.Released)
					throw new ValidationException(string.Format("Order Status must not be {0}.", "Released"));
				if (OrderStatus == POAndTransferOrderStatus.Shipped)
					throw new ValidationException(string.Format("Order Status must not be {0}.", "Shipped"));
					
			}

			/// <summary>
			/// A move to Open is allowed from Released or Shipped only if nothing was delivered.
			/// Released needs Open, and Completed needs Released or Shipped with some delivery.
			/// Shipped needs Released with delivery None or PartialShipped, and any other target
			/// fails.
			/// </summary>
			public void CheckStatus(POAndTransferOrderStatus status)
			{
				bool cond = false;
				switch (status)
				{
					case POAndTransferOrderStatus.Open:
						cond = (OrderStatus == POAndTransferOrderStatus.Released ||
							OrderStatus == POAndTransferOrderStatus.Shipped) &&
							DeliveryStatus == POAndTransferOrderDeliveryStatus.None;
						break;
					case POAndTransferOrderStatus.Released:
						cond = OrderStatus == POAndTransferOrderStatus.Open;
						break;
					case POAndTransferOrderStatus.Completed:
						cond = (OrderStatus == POAndTransferOrderStatus.Released ||
							OrderStatus == POAndTransferOrderStatus.Shipped) &&
							DeliveryStatus != POAndTransferOrderDeliveryStatus.None;
						break;
					case POAndTransferOrderStatus.Shipped:
						cond = OrderStatus == POAndTransferOrderStatus.Released &&
							(DeliveryStatus == POAndTransferOrderDeliveryStatus.None ||
							DeliveryStatus == POAndTransferOrderDeliveryStatus.PartialShipped);
						break;
					default:
						cond = false;
						break;
				}

				if (!cond)
					throw new ValidationException("Invalid Status.", "Status");

				// On release, a nonzero supplier minimum above TotalAmount prompts the user. A
				// minimum of 500 against a total of 420 asks, and Cancel, the default, aborts.
				if (status == POAndTransferOrderStatus.Released)
				{
					decimal numOfItems = SupplierMinValue;
					bool flagCheck = numOfItems != 0 && numOfItems > TotalAmount;
					if (!flagCheck) return;
					var eventArgs = new boConfirmActionEventArgs("OH-SM", 
						"Order Value is less then Supplier minimum. Continue?", MessageBoxButtons.OKCancel,
						DialogResult.Cancel);
					BO.RaiseConfirmAction(eventArgs);
					if (eventArgs.Result == DialogResult.Cancel) throw new CancellException();
				}
					
			}

			/// <summary>
			/// Recalculates every item and charge line but does not recompute the order totals.
			/// </summary>
			public void Complete()
			{
				foreach (borOrderItemEntry entry in itemList)
					entry.RecalculateLine(true, true);
				foreach (borOrderChargeEntry entry in chargeList)
					entry.RecalculateLine(true, true);
			}

			public void CheckPost(boOrderPostMode mode)
			{
				// Posting requires Released or Shipped and an applicable delivery status.
				if (OrderStatus != POAndTransferOrderStatus.Released && OrderStatus != POAndTransferOrderStatus.Shipped)
					throw new ValidationException("Invalid Status.", "Status");
				if (DeliveryStatus == POAndTransferOrderDeliveryStatus.NotApplicable)
					throw new ValidationException("Invalid Delivery Status.", "DelStatus");

				if (Currency == null) return;
				// The prompt appears only when a currency is set and its rate differs from the
				// order's rate. No keeps the old rate, and Cancel aborts.
				if (ExchangeRate == Currency.ExchangeRate) return;

				boConfirmActionEventArgs eventArgs = new boConfirmActionEventArgs("OH-CR", "Do you want to update Order to use new currency exchange rate?", MessageBoxButtons.YesNoCancel, DialogResult.Yes);
				BO.RaiseConfirmAction(eventArgs);
				if (eventArgs.Result == DialogResult.Cancel) throw new CancellException("ExchangeRate");
				if (eventArgs.Result != DialogResult.Yes) return;

				// The currency cache is refreshed before currencyInfo.ExchangeRate is read, so the
				// refreshed rate is the one stored and used to rescale TaxCalc.
				BO.BRule.Shared.Currency.Refresh(false);
				ExchangeRate_ = currencyInfo.ExchangeRate;
				TaxCalc.SetScaleFactorAndRecalculate(ExchangeRate, true);
			}

			public bool IsOrderEntryOK
			{
				get
				{
					bool ret;
					// For Released or Shipped orders the user must confirm, and only OK gives
					// true. Every other status gives true without a prompt.
					bool cond = OrderStatus == POAndTransferOrderStatus.Released || OrderStatus == POAndTransferOrderStatus.Shipped;
					if (cond)
					{
						boConfirmActionEventArgs e = new boConfirmActionEventArgs("OH-OS",
							string.Format("Order Status is {0}. Continue?", BO.BRule.Session.TextOpt["order_status", OrderStatus]),
							MessageBoxButtons.OKCancel, DialogResult.OK);
						BO.RaiseConfirmAction(e);
						bool cond2 = e.Result != DialogResult.OK;
						ret = !cond2;
					}
					else
					{
						ret = true;
					}
					return ret;
				}
			}
			public void TestOrderEntryOK()
			{
				// Uses the same status test as IsOrderEntryOK but throws at once instead of
				// asking.
				bool cond = OrderStatus == POAndTransferOrderStatus.Released || OrderStatus == POAndTransferOrderStatus.Shipped;
				if (cond)
				{
					throw new ValidationException(string.Format("Order Status is {0}.",
						BO.BRule.Session.TextOpt["order_status", OrderStatus]));
				}
			}

			internal void RecalculateTotals()
			{
				TaxCalc.ResetTotals();
				itemList.AcceptAllChanges();
				chargeList.AcceptAll();
				// Orders that are not Completed are recomputed from their lines with the current
				// rate and discount. Completed orders restore the stored TotalTax_ and
				// TotalAmount_ instead.
				if (OrderStatus != POAndTransferOrderStatus.Completed)
				{
					TaxCalc.SetScaleFactorAndRecalculate(ExchangeRate, true);
					TaxCalc.SetDiscountAndRecalculate(InvDiscMode, InvDiscValue);
				}
				else
					TaxCalc.SetTotals(TotalTax_, TotalAmount_, InvDiscMode, InvDiscValue, ExchangeRate);

				decimal chargesAmount = 0, chargesTaxAmount = 0, chargesAmountNoSendBill = 0, chargesTaxAmontNoSendBill = 0;

				if (Charges.Count > 0)
				{
					foreach (borOrderChargeEntry entry in Charges)
					{
						// A charge with UnitCost 20, Quantity 2 and tax rate 0.1 adds 40 and 4. If
						// its QtyReceived is 0, it also adds 40 and 4 to the unapplied sums.
						chargesAmount += entry.UnitCost * (decimal)entry.Quantity;
						chargesTaxAmount += entry.UnitCost * (decimal)entry.ItemTaxRate * (decimal)entry.Quantity;

						if (entry.QtyReceived == 0)
						{
							chargesAmountNoSendBill += entry.UnitCost * (decimal)entry.Quantity;
							chargesTaxAmontNoSendBill += entry.UnitCost * (decimal)entry.ItemTaxRate * (decimal)entry.Quantity;
						}
					}
				}

				// TotalAmount_ includes the charges, so they are subtracted to leave the
				// items-only subtotal.
				SubTotalAmount = TotalAmount_ - chargesAmount;
				// Unlike the subtotal, the tax figure is not reduced by the charge tax.
				TaxAmount = TotalTax_;
				ChargesAmount = chargesAmount;
				ChargesTaxAmount = chargesTaxAmount;
				ChargesUnAppliedAmount = chargesAmountNoSendBill;
				ChargesTaxUnAppliedAmount = chargesTaxAmontNoSendBill;
			}

			public void CalcTotal()
			{
				// Completed orders keep their totals untouched.
				if (OrderStatus == POAndTransferOrderStatus.Completed) return;

				TaxCalc.RecalculateAll();
			}

			void RemoveEntry(int option)
			{
				// The same option is passed to both lists before totals and ExtAmount are
				// refreshed.
				itemList.ApplyToEachItem(option);
				chargeList.RecalculateAll(option);
				CalcTotal();
				RefreshFields("ExtAmount");
			}

			public void UpdateQtyToPost(boOrderPostMode mode)
			{
				itemList.PostEntries(mode);
				chargeList.PostAll(mode);
				// Uses CalcTotalV2 rather than CalcTotal. Landed cost is computed only for Release
				// or DirectRelease documents when the store has landed cost turned on.
				CalcTotalV2();

				RefreshFields("ExtAmount");
				if ((DocType == PurchaseOrderType.Release || DocType == PurchaseOrderType.DirectRelease) && BO.BRule.Session.Store.UseLandedCost)
					CalculateLandedCost();
			}

			public void CalculateLandedCost()
			{
				if (OrderStatus != POAndTransferOrderStatus.Released &&
					OrderStatus != POAndTransferOrderStatus.Shipped)
				{
					return;
				}

				// Received totals come from ReceivedEntries. A zero quantity returns early, which
				// keeps the later divisions by totalQtyReceived from seeing zero.
				double totalReceivedQty = ReceivedEntries.Sum(r => r.QtyReceived);
				decimal totalReceivedAmount = ReceivedEntries.Sum(r => r.ReceivedAmount);
				if (totalReceivedQty == 0) return;
				foreach (borOrderItemEntry entry in itemList)
				{
					if (entry.EntryType == OrderEntryType.Item && entry.QtyToReceive > 0)
					{
						// Charges must be set before GetLandedCost, which adds item.Charges. Lines
						// that are not items, or have nothing to receive, are zeroed.
						entry.Charges = GetEntryCharges(entry, totalReceivedQty, totalReceivedAmount);
						entry.ExtCharges = entry.Charges * (decimal)entry.QtyToReceive;
						entry.LandedCost = GetLandedCost(entry, totalReceivedQty);
						entry.ExtLandedCost = entry.LandedCost * (decimal)entry.QtyToReceive;
					}
					else
					{
						entry.Charges = entry.ExtCharges = entry.LandedCost = entry.ExtLandedCost = Decimal.Zero;
					}
				}
			}

			public decimal GetEntryCharges(borOrderItemEntry entry, double totalQtyReceived, decimal totalReceivedAmount)
			{
				// A zero received amount becomes 1 so the Value branch never divides by zero.
				if (totalReceivedAmount == decimal.Zero) totalReceivedAmount = 1;
				var method = BO.Current.CostDistributionMethod;
				decimal ret;
				switch (method)
				{
					case CostDistributionMethod.Quantity:
						// Unapplied charges of 40 with tax 4 over 20 received units give 2.2 per
						// unit.
						ret = ChargesUnAppliedAmount / (decimal)totalQtyReceived + ChargesTaxUnAppliedAmount / (decimal)totalQtyReceived;
						break;
					case CostDistributionMethod.Value:
						decimal itemLineDiscRate = entry.UnitCost * (decimal)entry.LineDiscRate / 100;
						decimal totalCharges = decimal.Zero, totalChargesTax = decimal.Zero;
						foreach (borOrderChargeEntry charge in Charges)
						{
							if (charge.QtyReceived == 0)
							{
								decimal f = charge.UnitCost * (decimal)charge.Quantity;
								// A charge of 40, a received amount of 400 and a net unit cost of
								// 10 give 1.0, and a 0.1 charge tax adds 0.1.
								decimal prorataCharges =
									f / totalReceivedAmount *
									(entry.UnitCost - itemLineDiscRate);
								totalCharges += prorataCharges;
								decimal prorataChargesTax = prorataCharges * (decimal)charge.TaxRateInternal;
								totalChargesTax += prorataChargesTax;
							}
						}
						ret = totalCharges + totalChargesTax;
						break;
					case CostDistributionMethod.Manual:
						// Divides by the entry's own QtyToReceive, which CalculateLandedCost
						// guarantees is above zero.
						ret = ChargesUnAppliedAmount / (decimal)entry.QtyToReceive + ChargesTaxUnAppliedAmount / (decimal)entry.QtyToReceive;
						break;
					default:
						ret = Decimal.Zero;
						break;
				}
				return ret;
			}

			decimal ItemsTotal
			{
				get
				{
					// The sum of UnitCost times Quantity is computed on first read and then served
					// from cachedItemsTotal while it holds a value.
					if (!cachedItemsTotal.HasValue)
					{
						decimal tmp = 0;
						foreach (var entry in OrderItems)
							tmp += entry.UnitCost * (decimal)entry.Quantity;
						cachedItemsTotal = tmp;
					}
					return cachedItemsTotal.Value;
				}
			}

			public decimal GetLandedCost(borOrderItemEntry item, double totalQtyReceived)
			{
				decimal result;
				decimal totalDisc = decimal.Zero;
				if (InvDiscMode == InvoiceDiscountMode.Rate)
				{
					// Rate mode takes a percentage of ItemsTotal and Amount mode uses the value
					// directly. Any other mode leaves no invoice discount.
					totalDisc = ItemsTotal * (decimal)InvDiscValue / 100;
				}
				else if (InvDiscMode == InvoiceDiscountMode.Amount)
				{
					totalDisc = (decimal)InvDiscValue;
				}

				decimal itemLineDiscRate = item.UnitCost * (decimal)item.LineDiscRate / 100;
				// The tax is computed in double on the line-discounted cost and then converted
				// back to decimal.
				decimal itemLineTax = (decimal)(item.TaxRateInternal * (double)(item.UnitCost - itemLineDiscRate));
				decimal itemInvDisc = totalDisc / (decimal)totalQtyReceived;

				// UnitCost 10, LineDiscRate 10, tax rate 0.05, charges 1.1 and an invoice discount
				// of 20 over 40 units give 10 - 1 + 0.45 + 1.1 - 0.5 = 10.05.
				result = item.UnitCost - itemLineDiscRate + itemLineTax + item.Charges - itemInvDisc;
				return result;
			}

			public void CalcOrderCost()
			{
				// Applies option 1 to every item before recomputing totals and refreshing
				// ExtAmount.
				itemList.ApplyToEachItem(1);
				CalcTotal();
				RefreshFields("ExtAmount");
			}

			public void UpdateExchRate()
			{
				// Does nothing without currency info. Unlike CheckPost, it passes false to
				// SetScaleFactorAndRecalculate.
				if (currencyInfo == null) return;
				BO.BRule.Shared.Currency.Refresh(false);
				ExchangeRate_ = currencyInfo.ExchangeRate;
				TaxCalc.SetScaleFactorAndRecalculate(ExchangeRate, false);
				RefreshFields("ExchangeRate");
			}

			public void ReCalcUnitCost(bool convertToLocal, bool forceConvert = false)
			{
				ReCalcUnitCostV2(convertToLocal, forceConvert);
			}

			internal void UpdateItemCosts()
			{
				foreach (borOrderItemEntry entry in itemList)
				{
					// Each item is matched to its TaxCalc entry by ID. The unit amount is divided
					// by QtyPerUOM and rounded, so 24 over 12 gives 2, and items with no entry get
					// zero.
					horTaxSourceEntryBase tmp = TaxCalc.GetEntry(entry.ID);

					if (tmp != null)
					{
						decimal amount = tmp.UnitAmount;
						amount /= (decimal)entry.QtyPerUOM;
						entry.UnitCostRMS = System.Math.Round(amount, CurrencyDecimals.CostDigits);
					}
					else
						entry.UnitCostRMS = Decimal.Zero;
				}
			}
			#endregion
			#endregion
		}
		#endregion
	}
#endregion
}
