/*
 * Works out purchase-order and item cost adjustments for a worksheet, then writes the accepted
 * ones to the database. Calulate fills the worksheet held in INT: it loads candidate items for the
 * batch task, compares them with order or receipt data, and marks items as accepted. Run then goes
 * through the worksheet's items, writes each accepted item in its own SqlTransaction, deletes
 * every row and raises session events with the updated IDs and costs. Calulate and Run each open
 * and close the BRule connection themselves. Run clears the worksheet only if it finishes without
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Forms;

namespace MELDADEX.POP.BO
{
  /// <summary>
  /// Job object that fills and applies one cost-adjustment worksheet, and reports progress through
  /// DoProgress as it goes.
  /// </summary>
  public class joInvWksh : joBaseOne
  {
    /// <summary>
    /// Worksheet holding the batch, items, entries, data object and connection; every method here
    /// reads or writes through it.
    /// </summary>
    boInvoiceWksh INT;
    /// <summary>
    /// Set at the start of each Run from ServiceProvider and used only to raise the cost-adjustment
    /// events.
    /// </summary>
    private ApplicationSession AppSession;

    /// <summary>
    /// Wraps the worksheet passed in, or creates an empty one bound to br when bo is null.
    /// </summary>
    internal joInvWksh(BusinessRule br, boInvoiceWksh bo) : base(br)
    {
      if (bo != null)
      {
        this.INT = bo;
        return;
      }
      this.INT = new boInvoiceWksh(br);
    }

    /// <summary>
    /// Copies this job's worksheet into bo through bo.CopyFrom.
    /// </summary>
    public void CopyTo(boInvoiceWksh bo)
    {
      bo.CopyFrom(this.INT);
    }

    /// <summary>
    /// Does no work and returns zero.
    /// </summary>
    public override int MyRun()
    {
      return 0;
    }

    /// <summary>
    /// Init runs before the connection opens. The finally closes the connection even when a
    /// calculation throws. A task not listed in the switch only opens and closes the connection.
    /// </summary>
    public void Calulate(bohInvWkshBatch batch)
    {
      this.INT.Init(batch);
      try
      {
        this.INT.BRule.OpenConnection();
        this.DoProgress(0, string.Empty);
        switch (batch.Task)
        {
          case boInvoiceWkshTask.OrderCost:
            this.calcPOCost();
            break;
          case boInvoiceWkshTask.OrderCostWithoutInvoice:
            this.CalcPOCostNew();
            break;
          case boInvoiceWkshTask.ItemCost:
            this.calcInvCost();
            break;
        }
      }
      finally
      {
        this.INT.BRule.CloseConnection();
      }
    }

    /// <summary>
    /// Works in two passes. It adds worksheet items from the inventory query, then loads each
    /// item's receipts as entries and drops items that end up unaccepted.
    /// </summary>
    private void calcInvCost()
    {
      DataSet v_InvTable = this.INT.DataObject.LoadInvForReceipt(this.INT.Batch.InvQuery, this.INT.BRule.CN);
      // With no table or no rows, length is zero and both loops are skipped, so the percentage
      // division never runs with zero.
      int length = v_InvTable.Tables.Count > 0 ? v_InvTable.Tables[0].Rows.Count : 0;
      for (int rowIdx = 0; rowIdx < length; ++rowIdx)
      {
        // Percent done after this row; with 4 rows it reports 25, 50, 75 and 100.
        this.DoProgress((rowIdx + 1) * 100 / length, Convert.ToString(v_InvTable.Tables[0].Rows[rowIdx]["ItemLookupCode"]));
        InvoiceWorksheetLoader.LoadItems(this.INT, v_InvTable.Tables[0].Rows[rowIdx]);
      }
      this.DoProgress(0, string.Empty);
      // One wrapper is pointed at each item row in turn with ReplaceRow instead of creating a
      // wrapper per item.
      boInvoiceWksh.borInvWkshItem borInvWkshItem = new boInvoiceWksh.borInvWkshItem(null, this.INT);
      // The rows are taken as an array before the loop, so deleting rows inside it does not shift
      // the indexes.
      DataRow[] tableAccept = this.INT.Items.Rows;
      // A fresh DataSet is reused as the receipt buffer; each LoadReceipt call refills it, and its
      // first table is read.
      v_InvTable = new DataSet();
      length = tableAccept.Length;
      this.INT.DataObject.BuildReceipt(this.INT.Batch.DocQuery);
      for (int itemIdx = 0; itemIdx < length; ++itemIdx)
      {
        borInvWkshItem.ReplaceRow(tableAccept[itemIdx]);
        borInvWkshItem.RoundAvgCost();
        this.DoProgress((itemIdx + 1) * 100 / length, borInvWkshItem.ItemLookupCode);
        int receiptCount = this.INT.DataObject.LoadReceipt(v_InvTable, borInvWkshItem.ItemID, borInvWkshItem.SupplierID, this.INT.BRule.CN);
        for (int receiptIdx = 0; receiptIdx < receiptCount; ++receiptIdx)
          InvoiceWorksheetLoader.LoadEntry(borInvWkshItem, v_InvTable.Tables[0].Rows[receiptIdx]);
        // Items still unaccepted after ToggleAccepted are deleted here, so Run does not keep them.
        borInvWkshItem.ToggleAccepted();
        if (!borInvWkshItem.Accepted)
          borInvWkshItem.Row.Delete();
      }
    }

    /// <summary>
    /// Same steps as calcPOCost, but the store's IsHQControlled flag is passed to both queries.
    /// </summary>
    private void CalcPOCostNew()
    {
      DataSet v_InvTable = this.INT.DataObject.LoadInvForOrderNew(this.INT.Batch.InvQuery, this.INT.BRule.CN, ((SessionRMS) this.BRule.Session).Store.IsHQControlled);
      var v_TableRows = v_InvTable.Tables.Count > 0 ? v_InvTable.Tables[0].Rows.Count : 0;
      // An empty result returns before BuildOrder, so no order query is built.
      if (v_TableRows <= 0) return;
      // One supplier-item helper is reused for every order row and reset by SetSupplierItem each
      // time.
      hoItemSupplier v_ItemSupplier = new hoItemSupplier(this.INT.BRule);
      DataRow v_Item;
      DataRow v_Order;
      decimal v_OrderCost;
      int v_ItemOrders;
      Decimal v_IncGST;
      DataSet v_OrderTable = new DataSet();
      this.INT.DataObject.BuildOrder(this.INT.Batch.DocQuery);
      for (int v_ItemIdx = 0; v_ItemIdx < v_TableRows; v_ItemIdx++)
      {
        v_Item = v_InvTable.Tables[0].Rows[v_ItemIdx];
        this.DoProgress((v_ItemIdx + 1) * 100 / v_TableRows, Convert.ToString(v_Item["ItemLookupCode"]));
        // Key and reference cost for the current inventory row, taken from the item query.
        recSupplierItemPO v_RecSupplierItemPO = new recSupplierItemPO();
        v_RecSupplierItemPO.ItemID = Convert.ToInt32(v_Item["ItemID"]);
        v_RecSupplierItemPO.SupplierID = Convert.ToInt32(v_Item["SupplierID"]);
        v_RecSupplierItemPO.CurrencyID = Convert.ToInt32(v_Item["CurrencyID"]);
        v_RecSupplierItemPO.Cost = Convert.ToDecimal(v_Item["Cost"]);
        // Clearing Current means a null Current shows that no entry has been added for this item
        // yet.
        this.INT.Items.ClearCurrent();

        v_ItemOrders = this.INT.DataObject.LoadOrderNew(v_OrderTable, v_RecSupplierItemPO.ItemID, v_RecSupplierItemPO.SupplierID, this.INT.BRule.CN, ((SessionRMS)this.INT.BRule.Session).Store.IsHQControlled);
        for (int v_OrderIdx = 0; v_OrderIdx < v_ItemOrders; v_OrderIdx++)
        {
          v_Order = v_OrderTable.Tables[0].Rows[v_OrderIdx];
          // The supplier cost is set up with each order's own currency, exchange rate and order
          // date.
          v_ItemSupplier.SetSupplierItem(v_RecSupplierItemPO, Convert.ToInt32(v_Order["CurrencyID"]), Convert.ToDouble(v_Order["ExchangeRate"]), Convert.ToDateTime(v_Order["OrderDate"]));
          bool v_UOMPrice = v_ItemSupplier.HasPriceForQuantity(Convert.ToInt32(v_Order["UOMID"]), Convert.ToDouble(v_Order["Quantity"]), Convert.ToDouble(v_Order["QtyPerUOM"]));
          // Order rows for which the helper has no price at that unit of measure and quantity are
          // skipped.
          if (!v_UOMPrice) continue;
          v_IncGST = v_ItemSupplier.GetCostForQuantity(Convert.ToDouble(v_Order["QtyPerUOM"]));
          v_OrderCost = Convert.ToDecimal(v_Order["UnitCost"]);
          // Only orders whose unit cost differs from the supplier cost become entries. The first
          // mismatch loads the item fields, and later ones are added to that item. With supplier
          // cost 5 and three orders at 5, 6 and 5, only the second gets an entry.
          if (v_OrderCost != v_IncGST)
          {
            if (this.INT.Items.Current == null)
              InvoiceWorksheetLoader.LoadItemFields(this.INT, v_Item);
            InvoiceWorksheetLoader.LoadEntryWithCost(this.INT.Items.Current, v_Order, v_IncGST);
          }
        }
        // An item with no mismatched order leaves Current null, so nothing is added or toggled for
        // it.
        if (this.INT.Items.Current != null)
        {
          this.INT.Items.Current.ToggleAccepted();
        }
      }
    }

    /// <summary>
    /// Compares each inventory item's open orders with the supplier cost and adds an entry for each
    /// order whose unit cost differs.
    /// </summary>
    private void calcPOCost()
    {
      DataSet v_InvTable = this.INT.DataObject.LoadInvForOrder(this.INT.Batch.InvQuery, this.INT.BRule.CN);
      var v_TableRows = v_InvTable.Tables.Count > 0 ? v_InvTable.Tables[0].Rows.Count : 0;
      if (v_TableRows <= 0) return;
      hoItemSupplier v_ItemSupplier = new hoItemSupplier(this.INT.BRule);
      DataRow v_Item;
      DataRow v_Order;
      decimal v_OrderCost;
      int v_ItemOrders;
      Decimal v_IncGST;
      DataSet v_OrderTable = new DataSet();
      this.INT.DataObject.BuildOrder(this.INT.Batch.DocQuery);
      for (int v_ItemIdx = 0; v_ItemIdx < v_TableRows; v_ItemIdx++)
      {
        v_Item = v_InvTable.Tables[0].Rows[v_ItemIdx];
        this.DoProgress((v_ItemIdx + 1) * 100 / v_TableRows, Convert.ToString(v_Item["ItemLookupCode"]));
        recSupplierItemPO v_RecSupplierItemPO = new recSupplierItemPO();
        v_RecSupplierItemPO.ItemID = Convert.ToInt32(v_Item["ItemID"]);
        v_RecSupplierItemPO.SupplierID = Convert.ToInt32(v_Item["SupplierID"]);
        v_RecSupplierItemPO.CurrencyID = Convert.ToInt32(v_Item["CurrencyID"]);
        v_RecSupplierItemPO.Cost = Convert.ToDecimal(v_Item["Cost"]);
        this.INT.Items.ClearCurrent();

        v_ItemOrders = this.INT.DataObject.LoadOrder(v_OrderTable, v_RecSupplierItemPO.ItemID, v_RecSupplierItemPO.SupplierID, this.INT.BRule.CN);
        for (int v_OrderIdx = 0; v_OrderIdx < v_ItemOrders; v_OrderIdx++)
        {
          v_Order = v_OrderTable.Tables[0].Rows[v_OrderIdx];
          v_ItemSupplier.SetSupplierItem(v_RecSupplierItemPO, Convert.ToInt32(v_Order["CurrencyID"]), Convert.ToDouble(v_Order["ExchangeRate"]), Convert.ToDateTime(v_Order["OrderDate"]));
          bool v_UOMPrice = v_ItemSupplier.HasPriceForQuantity(Convert.ToInt32(v_Order["UOMID"]), Convert.ToDouble(v_Order["Quantity"]), Convert.ToDouble(v_Order["QtyPerUOM"]));
          if (!v_UOMPrice) continue;
          v_IncGST = v_ItemSupplier.GetCostForQuantity(Convert.ToDouble(v_Order["QtyPerUOM"]));
          v_OrderCost = Convert.ToDecimal(v_Order["UnitCost"]);
          if (v_OrderCost != v_IncGST)
          {
            if (this.INT.Items.Current == null)
              InvoiceWorksheetLoader.LoadItemFields(this.INT, v_Item);
            InvoiceWorksheetLoader.LoadEntryWithCost(this.INT.Items.Current, v_Order, v_IncGST);
          }
        }
        if (this.INT.Items.Current != null)
        {
          this.INT.Items.Current.ToggleAccepted();
        }
      }
    }

    public override int Run()
    {
      // These collect, across all items, receipt entries updated, item average costs written and
      // order lines updated, for the events raised after the loop.
      List<boUpdateCostExt> mListUpdated = new List<boUpdateCostExt>();
      List<boUpdateCostExt>  v_ListUpdatedItem = new List<boUpdateCostExt>();
      List<boUpdateCostExt> v_ListUpdatedOrder = new List<boUpdateCostExt>();
      this.AppSession = (ApplicationSession) ServiceProvider.Instance.GetObject(typeof (ApplicationSession));

      int nothingWritten = 0;
      double lastWeightedQty = 0.0;
      // A None task or an empty worksheet returns zero before any connection is opened.
      if (this.INT.Task == boInvoiceWkshTask.None)
        return nothingWritten;
      int items = this.INT.Items.Count;
      if (items == 0)
        return nothingWritten;
      bool completed = false;
      int visited = 0;
      int progressStep = 1;
      int written = 0;
      // With fewer than ten items this starts at zero, so each item reports a step; 5 items report
      // 10 through 50.
      int nextProgressAt = items / 10;
      // One timestamp is used for every update written in this run.
      DateTime now = DateTime.Now;
      this.DoProgress(0, string.Empty);
      try
      {
        this.INT.BRule.OpenConnection();
        // Unaccepted items get no database work, but they are still deleted and counted towards
        // progress.
        foreach (boInvoiceWksh.borInvWkshItem borInvWkshItem in this.INT.Items)
        {
          if (borInvWkshItem.Accepted)
          {
            // Each accepted item gets its own transaction. A failure rolls back only that item,
            // while earlier items stay committed.
            SqlTransaction sqlTransaction = this.INT.BRule.CN.BeginTransaction();
            try
            {
              try
              {
                switch (this.INT.Task)
                {
                  case boInvoiceWkshTask.OrderCost:
                  case boInvoiceWkshTask.OrderCostWithoutInvoice:
                    foreach (boInvoiceWksh.borInvWkshEntry borInvWkshEntry in borInvWkshItem.Entries)
                    {
                      if (borInvWkshEntry.Accepted)
                      {
                        // Each accepted entry's order line gets its adjusted cost; written counts
                        // items, not entries.
                        this.BRule.DbApp.DO.Order.UpdateUnitCost(borInvWkshEntry.ID, borInvWkshEntry.AdjCost, now, sqlTransaction);
                        v_ListUpdatedOrder.Add(new boUpdateCostExt() { ID = borInvWkshEntry.ID, Cost = borInvWkshEntry.AdjCost, LastUpdated = now });
                      }
                    }
                    // Counted even when none of the item's entries was accepted.
                    ++written;
                    break;
                  case boInvoiceWkshTask.ItemCost:
                    recInventoryCost recInventoryCost = this.BRule.DbApp.DO.RmsInventory.GetItemCost(borInvWkshItem.ItemID, sqlTransaction);
                    // The average-cost step divides by Quantity, so the item is skipped when it
                    // has no cost row, a different ID, or no stock on hand. The break comes before
                    // ++written, so a skipped item is not counted in the result, but its empty
                    // transaction still commits and its row is still deleted.
                    bool hasStockToAverage = recInventoryCost != null && recInventoryCost.ID == borInvWkshItem.ItemID && recInventoryCost.Quantity > 0.0;
                    if (!hasStockToAverage)
                      break;
                    double weightedQty = 0.0;
                    Decimal avgCostDiff = new Decimal();
                    foreach (boInvoiceWksh.borInvWkshEntry borInvWkshEntry in borInvWkshItem.Entries)
                    {
                      if (borInvWkshEntry.Accepted)
                      {
                        // Entries are weighted by the size of their quantity, so a negative
                        // quantity adds weight just like a positive one.
                        double absQty = Math.Abs(borInvWkshEntry.Quantity);
                        // Difference between the worksheet item cost and the cost on this receipt
                        // entry.
                        Decimal costNew = borInvWkshItem.Cost - borInvWkshEntry.UnitCost;
                        // Running weighted mean of the differences. A 2.00 difference at quantity
                        // 3 gives 2.00 with weight 3. Adding 1.00 at quantity 2 gives (2 + 6) / 5
                        // = 1.60 with weight 5.
                        if (weightedQty > 0.0)
                          avgCostDiff = (costNew * (Decimal) absQty + avgCostDiff * (Decimal) weightedQty) / (Decimal) (absQty + weightedQty);
                        else
                          avgCostDiff = costNew;
                        weightedQty += absQty;
                        // A false result throws with the ERR_CONCURRENCY text, which the catch
                        // below turns into a rollback of this item.
                        if (!this.BRule.DbApp.DO.Receipt.SetInvoicedCost(borInvWkshEntry.ID, borInvWkshItem.Cost, borInvWkshEntry.UnitCost, sqlTransaction))
                          throw new ValidationException(((SessionRMS) this.BRule.Session).TextRms["ERR_CONCURRENCY"]);
                        // Receipt updates carry the inventory row's LastUpdated, not this run's
                        // timestamp.
                        mListUpdated.Add(new boUpdateCostExt() { ID = borInvWkshEntry.ID, Cost = borInvWkshItem.Cost, LastUpdated = recInventoryCost.LastUpdated });
                      }
                    }
                    // An item with no accepted entries keeps its average cost unchanged but is
                    // still counted as written.
                    if (weightedQty > 0.0)
                    {
                      lastWeightedQty = weightedQty;
                      // The new average adds the weighted cost difference to the on-hand value and
                      // divides by the on-hand quantity. With Cost 10.00, Quantity 20, avgCostDiff 1.60
                      // and weightedQty 5, the result is (200 + 8) / 20 = 10.40, rounded to CostDigits.
                      recInventoryCost.Cost = Math.Round((recInventoryCost.Cost * (Decimal) recInventoryCost.Quantity + avgCostDiff * (Decimal) weightedQty) / (Decimal) recInventoryCost.Quantity, CurrencyDecimals.CostDigits);
                      // The rounded average is passed for both cost arguments.
                      this.BRule.DbApp.DO.RmsInventory.SetItemAvgCost(recInventoryCost.ID, recInventoryCost.Cost, recInventoryCost.Cost, now, sqlTransaction);
                      v_ListUpdatedItem.Add(new boUpdateCostExt() { ID = recInventoryCost.ID, Cost = recInventoryCost.Cost, LastUpdated = recInventoryCost.LastUpdated });
                    }
                    ++written;
                    break;
                }
                sqlTransaction.Commit();
              }
              catch (Exception ex)
              {
                sqlTransaction.Rollback();
                // After the rollback the exception is rethrown, so the loop stops, completed stays
                // false and the worksheet is not cleared.
                throw ex;
              }
            }
            finally
            {
              if (sqlTransaction != null)
                sqlTransaction.Dispose();
            }
          }
          // Every visited row is deleted whether or not it was accepted; the deletions are only
          // committed in Storage by AcceptChanges.
          borInvWkshItem.Row.Delete();
          ++visited;
          // Progress moves in steps of ten. With 50 items, nextProgressAt starts at 5, so 10% is reported at
          // the 4th item, then nextProgressAt becomes 10 and 20% is reported at the 9th.
          if (visited > nextProgressAt - 2)
          {
            this.DoProgress(progressStep * 10);
            ++progressStep;
            nextProgressAt = items * progressStep / 10;
          }
        }
        // Events fire once after all items, with the lists built up across the whole loop.
        switch (this.INT.Task)
        {
          case boInvoiceWkshTask.OrderCost:
          case boInvoiceWkshTask.OrderCostWithoutInvoice:
            this.AppSession.RaiseEvent_onPOD_OrderEntryCostAdjustmentEditedAfter(v_ListUpdatedOrder);
            break;
          case boInvoiceWkshTask.ItemCost:
            this.AppSession.RaiseEvent_onPOD_ReceiptEntryCostAdjustmentEditedAfter(mListUpdated);
            // lastWeightedQty is never reset, so it is above zero once any item's average cost was written.
            // The item event fires only in that case.
            if (lastWeightedQty > 0.0)
            {
              this.AppSession.RaiseEvent_onItemCostAdjustmentEditedAfter(v_ListUpdatedItem, this.BRule.DbRms.Session.Store.ID);
            }
            break;
          default:
            break;
        }
        // Set only after every item and event has gone through without an exception.
        completed = true;
      }
      finally
      {
        // The connection always closes. The worksheet is reset and its pending deletions accepted
        // only on success.
        this.INT.BRule.CloseConnection();
        if (completed)
        {
          this.INT.Clear();
          this.INT.Items.ClearCurrent();
          this.INT.Entries.ClearCurrent();
          this.INT.Storage.AcceptChanges();
        }
      }
      // Number of accepted items handled, not counting ItemCost items skipped for lacking stock.
      return written;
    }

    /// <summary>
    /// Like MyRun, this and the two request variants below do nothing and return zero.
    /// </summary>
    public override int RunReq()
    {
      return 0;
    }

    public override int MyRunReq()
    {
      return 0;
    }

    public override int MyRunReqTO()
    {
      return 0;
    }

    /// <summary>
    /// Holds the ID, cost and timestamp of one update, passed to the session event handlers as an
    /// ICostAdjustment; this file never sets SyncGuid.
    /// </summary>
    public class boUpdateCostExt : ICostAdjustment
    {
      private int fID;
      private Decimal fCost;
      private DateTime fLastUpdated;
      /// <summary>
      /// Hides the field from debugger variable views.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private string fSyncGuid;

      public int ID
      {
        get
        {
          return this.fID;
        }
        set
        {
          this.fID = value;
        }
      }

      public Decimal Cost
      {
        get
        {
          return this.fCost;
        }
        set
        {
          this.fCost = value;
        }
      }

      public DateTime LastUpdated
      {
        get
        {
          return this.fLastUpdated;
        }
        set
        {
          this.fLastUpdated = value;
        }
      }

      public string SyncGuid
      {
        get
        {
          return this.fSyncGuid;
        }
        set
        {
          this.fSyncGuid = value;
        }
      }

      public boUpdateCostExt()
      {
      }
    }
  }
}
