/*
 * Applies an invoice's effects to receipts, orders, item costs and supplier costs within one SQL
 * transaction. Post reads the entry and cost hashtables and the invoice, supplier and date fields,
 * so these must be filled before it is called. FillInvEntries loads invoiceable entry rows into a
 * hashtable keyed by entry ID. ItemCostTally builds a quantity-weighted average cost for each
 * item.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.DB;
using MELDADEX.POP.BO;
using MELDADEX.RMSPOP.Common;
using System.Collections;

/// <summary>
/// Posts the effects of an invoice on receipts, orders and item costs.
/// </summary>
internal class InvoiceCostUpdater : BusinessRuleHost
{
	private horInvoice			oInvoice;
	private int					iSupID;
	private DateTime			dtCurDate;
	private Hashtable			oOrdsEntries = new Hashtable();
	private Hashtable			oLastCosts = new Hashtable();
	private Hashtable			oItemsCosts = new Hashtable();
	private Hashtable			oSuppItems = new Hashtable();
	private ArrayList			modRecs = new ArrayList();

	internal InvoiceCostUpdater(BusinessRule br) : base(br) {}

	/// <summary>
	/// Returns the receipt IDs collected by the last Post, or an empty list before any Post.
	/// </summary>
	public ArrayList GetChangedReceiptIds()
	{
		return modRecs;
	}
	public int GetSupplierId()
	{
		return iSupID;
	}
	public void Post(SqlTransaction trans)
	{
		ArrayList modOrds = new ArrayList();
		ArrayList modRecs_;
        modRecs_ = new ArrayList();
        modRecs_.Clear();
        foreach (InvoiceEntryRow o in oOrdsEntries.Values)
		{
			// Entries with nothing pending are skipped, so their receipts and orders are neither
			// updated nor status-tested.
			if (o.pendingQty == 0)
				continue;

			// The Contains checks keep each order and receipt ID once, so each status test below
			// runs once per ID.
			if (modOrds.Contains(o.orderId) == false)
				modOrds.Add(o.orderId);

			if (modRecs_.Contains(o.receiptId) == false)
				modRecs_.Add(o.receiptId);


			// Update receipt entry's invoiced-qty.
			if (base.BusinessRule.DbApp.DO.Receipt.SetInvoicedQty(o.id, o.pendingQty, o.dbTimeStamp, trans) == false)
				throw new ValidationException(((SessionRMS)base.BusinessRule.Session).TextRms["ERR_CONCURRENCY"]);

			base.BusinessRule.DbApp.DO.Order.SetInvoicedQty(o.orderEntryId, o.pendingQty, dtCurDate, trans);
		}

        // The list is replaced only after every entry succeeds; a ValidationException thrown above
        // leaves the previous list in place.
        modRecs = modRecs_;
        foreach (int id in modRecs_)
			base.BusinessRule.DbApp.DO.Receipt.TestReceiptStatus(id, trans);

		foreach (int id in modOrds)
            base.BusinessRule.DbApp.DO.Order.TestInvoiceStatus(id, dtCurDate, trans);

		// Update item average cost.
		foreach (ItemCostTally o in oItemsCosts.Values)
		{
			// Only positive costed quantities affect the average cost.
			if (o.costedQuantity > 0)
			{
				recInventoryCost i = base.BusinessRule.DbApp.DO.RmsInventory.GetItemCost(o.itemId, trans);
				if (i != null && i.ID == o.itemId)
				{
					if (i.Quantity > 0)
					{
						// Example: a stock cost of 10 on a quantity of 20, plus 5 units at 12,
						// gives (200 + 60) / 20 = 13, rounded to the currency digits plus 2.
						i.Cost = Math.Round((i.Cost * (decimal)i.Quantity + o.averageCost * (decimal)o.costedQuantity) / (decimal)i.Quantity, CurrencyDecimals.CostDigits);

						base.BusinessRule.DbApp.DO.RmsInventory.SetItemAvgCost(i.ID, i.Cost, o.averageCost, dtCurDate, trans);
					}
					else if (oInvoice != null)
						oInvoice.AdjustStock(o.averageCost * (decimal)o.costedQuantity);
				}
			}
		}
        // Update item last cost.
        foreach (ItemCostTally o in oLastCosts.Values)
		{
			// Unidose items keep their last cost.
			if ((base.BusinessRule.DbApp.DO.Item.IsUnidoseItem(o.itemId, trans, ((SessionRMS)base.BusinessRule.Session).Store.IsUnidoseEnabled)) == false)
				base.BusinessRule.DbApp.DO.RmsInventory.SetItemLastCost(o.itemId, Math.Round(o.averageCost, CurrencyDecimals.CostDigits), dtCurDate, trans);
		}

		// Update supplier cost.
		foreach (ItemCostTally o in oSuppItems.Values)
		{
			// Supplier cost is rounded to plain currency digits, while last cost uses two more.
			if ((base.BusinessRule.DbApp.DO.Item.IsUnidoseItem(o.itemId, trans, ((SessionRMS)base.BusinessRule.Session).Store.IsUnidoseEnabled)) == false)
				base.BusinessRule.DbApp.DO.RmsInventory.SetSupplierCost(o.itemId, this.iSupID, Math.Round(o.averageCost, CurrencyDecimals.CurrencyDigits), trans);
		}

		// Post invoice.
		if (oInvoice != null)
		{
			// Prepare runs before Post on the same invoice.
			oInvoice.Prepare();
			oInvoice.Post(trans);
		}
	}

	private void FillInvEntries(Hashtable oInvEntries, int id, SqlConnection conn)
	{
		DataRow			dr;
		InvoiceEntryRow	o;

		DataSet ds = base.BusinessRule.DbApp.DO.Invoice.GetToInvEntries(id, conn);
		// If no table is returned, the hashtable is left unchanged.
		if (ds.Tables.Count == 0)
			return;

		for (int n = 0; n < ds.Tables[0].Rows.Count; n++)
		{
			dr = ds.Tables[0].Rows[n];

			o = new InvoiceEntryRow();

			o.id = System.Convert.ToInt32(dr["ID"]);
			o.receiptId = System.Convert.ToInt32(dr["ReceiptID"]);
			o.orderId = System.Convert.ToInt32(dr["OrderID"]);
			o.entryId = System.Convert.ToInt32(dr["EntryID"]);
			o.orderEntryId = System.Convert.ToInt32(dr["OrderEntryID"]);
			o.qtyPerUom = System.Convert.ToDouble(dr["QtyPerUOM"]);
			o.quantity = System.Convert.ToDouble(dr["Quantity"]);
			o.qtyInvoiced = System.Convert.ToDouble(dr["QtyInvoiced"]);
			// Pending quantity starts at zero, and Post skips the entry until something sets it.
			o.pendingQty = 0;
			o.unitCostInv = System.Convert.ToDecimal(dr["UnitCostInv"]);
			o.dbTimeStamp = dr["DBTimeStamp"];

			// Hashtable.Add throws ArgumentException on a duplicate ID.
			oInvEntries.Add(o.id, o);
		}
	}

	public class InvoiceEntryRow
	{
		public int			id;
		public int			receiptId;
		public int			orderId;
		public int			orderEntryId;
		public int			entryId;
		public double		qtyPerUom;
		public double		quantity;
		public double		qtyInvoiced;
		public double		pendingQty;
		public decimal		unitCostInv;
		public object		dbTimeStamp;
	}

	private class ItemCostTally
	{
		public int		itemId;
		public double	totalQuantity;
		public double	costedQuantity;
		public decimal	averageCost;

		/// <summary>
		/// All quantities add to totalQuantity, but only positive ones move the average. Example: 5
		/// at 10, then 3 at 18, gives (54 + 50) / 8 = 13.
		/// </summary>
		public void AddReceipt(double q, decimal cost)
		{
			totalQuantity += q;

			if (q > 0)
			{
				if (costedQuantity > 0)
					averageCost = (cost * (decimal)q + averageCost * (decimal)costedQuantity) / (decimal)(q + costedQuantity);
				else
					averageCost = cost;

				costedQuantity += q;
			}
		}
	}
}
