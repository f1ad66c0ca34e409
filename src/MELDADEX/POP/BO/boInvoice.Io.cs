/*
 * Gathers in memory everything a purchase invoice posting changes, then writes it all through one
 * transaction. CopyInvoice must run first on an open connection: it clears the buffers, loads the
 * receipt lines still open for invoicing, checks each invoice line against its receipt line, and
 * builds per-item quantity-weighted costs in three tables, for last cost, average-cost adjustment
 * and supplier cost. PostBuffer then records invoiced quantities on receipts and orders, refreshes
 * their statuses, applies the cost tables and posts the finance invoice when one was created.
 * GetReceiptArray and GetSuppID return state kept from these two calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	#region ioBase class
    /// <summary>
    /// Base class that holds the BusinessRule shared by the buffer classes.
    /// </summary>
    internal class ioBase
	{
		BusinessRule _br;

		internal ioBase(BusinessRule br)
		{
			_br = br;
		}

		public BusinessRule BRule
		{
			get{return _br;}
		}

	}
	#endregion

	#region ioInvoicePostBuffer class
    internal class ioInvoicePostBuffer: ioBase
	{
		#region iorReceiptEntry class
		/// <summary>
		/// One receipt line still open for invoicing; QtyToInvoice collects the quantities of the
		/// invoice lines that point at it, and DBTimeStamp is handed back to SetInvoicedQty when
		/// posting.
		/// </summary>
		public class iorReceiptEntry
		{
			public int ID;
			public int ReceiptID;
			public int OrderID;
			public int OrderEntryID;
			public int ItemID;
			public double QtyPerUOM;
			public double Quantity;
			public double QtyInvoiced;
			public double QtyToInvoice;
			public decimal UnitCostInv;
			public object DBTimeStamp;
		}
		#endregion

		#region iorItemCost class
		class iorItemCost
		{
			public int ID;
			public double Quantity;
			public double QtyCost;
			public decimal Cost;
			
			/// <summary>
			/// Quantity totals every quantity passed in, but only positive quantities enter the
			/// weighted average and QtyCost; for example, QtyCost 10 at Cost 5 then AddCost(30, 9)
			/// gives Cost (270+50)/40 = 8 and QtyCost 40, while zero or negative quantities leave
			/// Cost unchanged.
			/// </summary>
			public void AddCost(double quantity, decimal unitcost)
			{
				Quantity += quantity;

				if(quantity > 0)
				{
					if(QtyCost > 0)
					{
						Cost = (unitcost * (decimal)quantity + Cost * (decimal)QtyCost)/(decimal)(quantity + QtyCost);
					}
					else
					{
						Cost = unitcost;
					}

					QtyCost += quantity;
				}
			}
		}
		#endregion

		#region class members
		/// <summary>
		/// invbuffer is keyed by receipt entry ID; itemcost, stockadj and vendcost are keyed by
		/// item ID and hold weighted RMS cost, weighted cost difference and weighted supplier unit
		/// cost.
		/// </summary>
		Hashtable invbuffer = new Hashtable();
		Hashtable itemcost = new Hashtable();
		Hashtable stockadj = new Hashtable();
		Hashtable vendcost = new Hashtable();
		
		/// <summary>
		/// Receipt IDs updated by the last PostBuffer; stays empty until PostBuffer has run.
		/// </summary>
		ArrayList dupreceiptlist = new ArrayList();
		horInvoice finvoice;
		int supplierID;
		/// <summary>
		/// Captured once in CopyInvoice so all order and inventory updates in PostBuffer share the
		/// same timestamp.
		/// </summary>
		DateTime lastupdated;

        #endregion

		internal ioInvoicePostBuffer(BusinessRule br):base(br)
		{
			
		}

		public void CopyInvoice(boInvoice.borInvoice invoice, SqlConnection cn)
		{
			supplierID = invoice.SupplierID;

			lastupdated = DateTime.Now;

			invbuffer.Clear();
			itemcost.Clear();
			vendcost.Clear();
			stockadj.Clear();

			// Supplier costs are updated only when the supplier's currency equals the invoice
			// currency and the store option is on.
			bool updatevendcost = (BRule.DbRms.Record.GetSupplier(supplierID, 0, (SqlConnection)cn).CurrencyID == invoice.CurrencyID && BRule.Session.Store.PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder);


			// The finance invoice can be null; every later finance step checks for that.
			finvoice = invoice.Business.GLAccount.CreateInvoice();
			
			if (finvoice != null)
				finvoice.Copy(invoice);

			ReadReceipts(invbuffer, invoice.ID, cn);

			foreach(boInvoice.borInvoiceItemEntry iitem in invoice.Items)
			{
				// Zero-quantity lines are skipped.
				if(iitem.Quantity == 0)
					continue;

				int itemid = iitem.entryID;
				double pack = iitem.qtyPerUOM;
				decimal itemrunitcost = iitem.unitRMSCost;
				// Invoice unit cost per base unit, rounded to COST digits; with 2 currency digits,
				// a UnitCost of 10 over a pack of 3 gives 3.3333.
				decimal originalUnitCost = Math.Round(iitem.UnitCost / (decimal)pack, Rounding.COST);
				bool isbidprice = iitem.BIDPrice;				

				double qty;
				if(iitem.PositiveApplication)
					qty = iitem.Quantity;
				else
					qty = -iitem.Quantity;
				
				decimal costdiff;

				// Lines without a matching open receipt entry skip all receipt checks and get a
				// cost difference of zero.
				ioInvoicePostBuffer.iorReceiptEntry en = invbuffer[iitem.ReceiptEntryID] as ioInvoicePostBuffer.iorReceiptEntry;

				if(en != null)
				{
                    if (iitem.EntryType != OrderEntryType.Item || itemid != en.ItemID || pack != en.QtyPerUOM)
						throw new ValidationException(string.Format("Order/Del. No.: {0}, Item Code: {1} does not match to receipt.", iitem.receiptNumber, iitem.EntryCode));
			
					// A negative product means opposite signs; a zero quantity on either side
					// passes.
					if (qty * en.Quantity < 0)
						throw new ValidationException(string.Format("Order/Del. No.: {0}, Item Code: {1}, Quantity: {2} must have the same sign.", iitem.receiptNumber, iitem.EntryCode, qty));
				
					en.QtyToInvoice += qty;

					// The running total covers all invoice lines for this receipt entry; with 10
					// received and 4 already invoiced, lines of 3 and then 4 make 7, which exceeds
					// the 6 remaining and throws on the second line.
					if(Math.Abs(en.QtyToInvoice) > Math.Abs(en.Quantity-en.QtyInvoiced))
						throw new ValidationException(string.Format("Order/Del. No.: {0}, Item Code: {1}, Quantity: {2} is greater than received quantity.", iitem.receiptNumber, iitem.EntryCode, qty));

					// Per-unit difference between the invoiced cost and the receipt's cost, stored
					// on the line as unitInvCost.
					costdiff = iitem.unitRMSCost - en.UnitCostInv;

				}
				else
				{
					costdiff = 0;
				}

				iitem.unitInvCost = costdiff;

				bool stockup;

				// For PO orders a positive quantity adds stock; for other order types a negative
				// one does.
				if (iitem.OrderType == PurchaseOrderType.PO)
					stockup = qty > 0;
				else
					stockup = qty < 0;

                if (stockup && iitem.EntryType == OrderEntryType.Item && iitem.ItemType != ItemType.NonStock)
				{
					// Converted to base units and made positive before it is fed to AddCost.
					double qtyitem = Math.Abs(qty) * pack;
				
					if(BRule.Session.Store.CostUpdateMethod == CostUpdateMethodEnum.Average)
					{
						ioInvoicePostBuffer.iorItemCost itemc = (ioInvoicePostBuffer.iorItemCost)itemcost[itemid];
						if(itemc == null)
						{
							itemc = new ioInvoicePostBuffer.iorItemCost();
							itemc.ID = itemid;
							itemc.AddCost(qtyitem, itemrunitcost);
							itemcost.Add(itemc.ID, itemc);
						}
						else
						{
							itemc.AddCost(qtyitem, itemrunitcost);
						}

						// A stock adjustment is buffered only when invoice and receipt costs
						// differ.
						if(costdiff != 0)
						{
							itemc = (ioInvoicePostBuffer.iorItemCost)stockadj[itemid];
							if(itemc == null)
							{
								itemc = new ioInvoicePostBuffer.iorItemCost();
								itemc.ID = itemid;
								itemc.AddCost(qtyitem, costdiff);
								stockadj.Add(itemc.ID, itemc);
							}
							else
							{
								itemc.AddCost(qtyitem, costdiff);
							}
						}
				
					}
				
					// Bid-price lines never change the supplier cost.
					if(updatevendcost && !isbidprice)
					{
						ioInvoicePostBuffer.iorItemCost itemc = (ioInvoicePostBuffer.iorItemCost)vendcost[itemid];
						if(itemc == null)
						{
							itemc = new ioInvoicePostBuffer.iorItemCost();
							itemc.ID = itemid;
							itemc.AddCost(qtyitem, originalUnitCost);
							vendcost.Add(itemc.ID, itemc);
						}
						else
						{
							itemc.AddCost(qtyitem, originalUnitCost);
						}
					}
				}
			}				
		}

		public ArrayList GetReceiptArray()
		{
			return dupreceiptlist;
		}

		public int GetSuppID()
		{
			return supplierID;
		}

		/// <summary>
		/// Must follow CopyInvoice, since it only writes what that call buffered; every write uses
		/// tr, so the caller controls commit and rollback.
		/// </summary>
		public void PostBuffer(SqlTransaction tr)
		{
			ArrayList updatedorder = new ArrayList();
			ArrayList recupdated = new ArrayList();
			recupdated.Clear();

			foreach(ioInvoicePostBuffer.iorReceiptEntry re in invbuffer.Values)
			{
				if(re.QtyToInvoice != 0)
				{
					if(!updatedorder.Contains(re.OrderID))
						updatedorder.Add(re.OrderID);

					if(!recupdated.Contains(re.ReceiptID))
						recupdated.Add(re.ReceiptID);

					// A false result means the receipt line changed since it was read, and the
					// whole posting is stopped.
					if(!BRule.DbApp.DO.Receipt.SetInvoicedQty(re.ID, re.QtyToInvoice, re.DBTimeStamp, tr))
						throw new ValidationException(BRule.Session.TextRms["ERR_CONCURRENCY"]);
				
					BRule.DbApp.DO.Order.SetInvoicedQty(re.OrderEntryID, re.QtyToInvoice, lastupdated, tr);                   
				}
			}

			dupreceiptlist = recupdated;

			//Update receipt status
			foreach(int id in recupdated)
			{
				BRule.DbApp.DO.Receipt.TestReceiptStatus(id, tr);
			}

			foreach(int id in updatedorder)
			{
				BRule.DbApp.DO.Order.TestInvoiceStatus(id, lastupdated, tr);
			}

			foreach(ioInvoicePostBuffer.iorItemCost ic in stockadj.Values)
			{
				if(ic.QtyCost > 0)
				{
					recInventoryCost unit = BRule.DbApp.DO.RmsInventory.GetItemCost(ic.ID, tr);
					if(unit != null && unit.ID == ic.ID)
					{
						if(unit.Quantity > 0)
						{
							// Spreads the extra cost over the stock on hand: 100 units at 2.00
							// plus a 0.50 difference on 20 units gives (200+10)/100 = 2.10; with
							// no positive stock the total difference goes to the finance invoice
							// instead.
							unit.Cost = Math.Round((unit.Cost * (decimal)unit.Quantity + ic.Cost * (decimal)ic.QtyCost)/(decimal)unit.Quantity, Rounding.COST);
							BRule.DbApp.DO.RmsInventory.SetItemAvgCost(unit.ID, unit.Cost, ic.Cost, lastupdated, tr);
						}
						else if (finvoice != null)
						{
							finvoice.AdjustStock(ic.Cost*(decimal)ic.QtyCost);
						}
					}
				}
			}

			//especially with the invoice entries not generated from receipts (orders) 
			//we need to update last cost, average cost was updated before in stockadj loop
			foreach(ioInvoicePostBuffer.iorItemCost ic in itemcost.Values)
			{
                // Unidose items are skipped here and in the supplier cost loop.
                if (!BRule.DbApp.DO.Item.IsUnidoseItem(ic.ID, tr, BRule.Session.Store.IsUnidoseEnabled))
				    BRule.DbApp.DO.RmsInventory.SetItemLastCost(ic.ID, Math.Round(ic.Cost, Rounding.COST), lastupdated, tr);
			}

			foreach(ioInvoicePostBuffer.iorItemCost ic in vendcost.Values)
			{
                if (!BRule.DbApp.DO.Item.IsUnidoseItem(ic.ID, tr, BRule.Session.Store.IsUnidoseEnabled))
				    BRule.DbApp.DO.RmsInventory.SetSupplierCost(ic.ID, supplierID, Math.Round(ic.Cost, Rounding.PRICE), tr);
			}

			//Post finance record(s)
			if (finvoice != null)
			{
				// Prepare runs before Post, and both only when a finance invoice exists.
				finvoice.Prepare();				
				finvoice.Post(tr);
			}
		}

		/// <summary>
		/// Fills receipts from the first table returned for the invoice, with QtyToInvoice starting
		/// at zero; with no tables nothing is added, and a repeated ID makes Hashtable.Add throw.
		/// </summary>
		private void ReadReceipts(Hashtable receipts, int ID, SqlConnection cn)
		{
			DataSet ds;
			DataRow dr;
			ioInvoicePostBuffer.iorReceiptEntry en;

            ds = BRule.DbApp.DO.Invoice.GetToInvEntries(ID, cn);

			if(ds.Tables.Count == 0)
				return;

			for(int i=0; i<ds.Tables[0].Rows.Count; i++)
			{
				dr = ds.Tables[0].Rows[i];
				en = new ioInvoicePostBuffer.iorReceiptEntry();

				en.ID = Convert.ToInt32(dr["ID"]);
				en.ReceiptID = Convert.ToInt32(dr["ReceiptID"]);
				en.OrderID = Convert.ToInt32(dr["OrderID"]);
				en.ItemID = Convert.ToInt32(dr["EntryID"]);
				en.OrderEntryID = Convert.ToInt32(dr["OrderEntryID"]);

				en.QtyPerUOM = Convert.ToDouble(dr["QtyPerUOM"]);
				en.Quantity = Convert.ToDouble(dr["Quantity"]);
				en.QtyInvoiced = Convert.ToDouble(dr["QtyInvoiced"]);
				en.QtyToInvoice = 0;

				en.UnitCostInv = Convert.ToDecimal(dr["UnitCostInv"]);

				en.DBTimeStamp = dr["DBTimeStamp"];

				receipts.Add(en.ID, en);
			}
		}
	}
	#endregion	
}
