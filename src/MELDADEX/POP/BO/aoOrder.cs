/*
 * Loads, saves, receives, closes and deletes purchase and transfer orders held in a boOrder, and
 * adds helpers for matrix entry, copying between orders and cost events. The load methods check
 * order.BRule.CN and open their own connection from the session connection string when it is null;
 * SetOrderStatus makes the same check, while SaveOrder uses the connection it is handed. The
 * writes follow one sequence inside a SqlTransaction: SyncRmsOrder mirrors the order into its
 * RmsOrder, the order Storage is updated, the update history is touched, the transaction commits
 * and only then AcceptChanges runs. On failure the transaction is rolled back and the exception
 * rethrown, and several callers also call RejectChanges. The static ViewLocalCurrency and
 * ItemQuantityMap fields are shared across every order in the process.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Models;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.POP.DB.DataObjects;
using MELDADEX.RMS.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Forms;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Holds only static members, so callers pass the boOrder (or boRmsOrder) they want to work on
    /// into each method.
    /// </summary>
    internal class aoOrder
    {
        /// <summary>
        /// Replaced by a new empty dictionary at the start of every ValidateReceiptQuantities call.
        /// Because it is static, one map is shared by all orders rather than kept per order.
        /// </summary>
        public static Dictionary<int, double> ItemQuantityMap;

        /// <summary>
        /// Starts as true and is overwritten by LoadOrderAndCurrency only when the stored option
        /// has a value. A null option therefore leaves whatever an earlier load set, and the last
        /// order loaded decides the value for everyone.
        /// </summary>
        public static bool ViewLocalCurrency = true;

        /// <summary>
        /// The private constructor keeps the type from being instantiated.
        /// </summary>
        private aoOrder() { }

        /// <summary>
        /// Loads the order, sets CheckInvOffRefExit from the order's RmsID, and picks up the
        /// local-currency option. Only the branch that opens its own connection also calls
        /// LoadRmsOrder; the branch that uses CN skips it.
        /// </summary>
        public static void LoadOrderAndCurrency(boOrder order, int orderId)
        {
            SqlConnection ownConnection;
            if (order.BRule.CN == null)
            {
                // The using block disposes the connection when the return inside it runs. That
                // return keeps the CN branch below from running after this one.
                using (ownConnection = new SqlConnection(((SessionRMS)order.BRule.Session).ConnectionString))
                {
                    ownConnection.Open();
                    aoOrder.LoadOrder(order, orderId, ownConnection);
                    // LoadRmsOrder makes its own CN check on the RmsOrder's BRule, so it may open
                    // another connection. The id is read from index 4 of the first Order row, and
                    // Rows[0] throws if the load found nothing.
                    aoOrder.LoadRmsOrder(order.RmsOrder, Convert.ToInt32(order.Storage.Tables["Order"].Rows[0].ItemArray[4]));
                    // Convert.ToInt32 throws when the column holds DBNull, so an order row without
                    // an RmsID stops the load here, before the option is read.
                    int rmsOrderId = Convert.ToInt32(order.Storage.Tables[0].Rows[0]["RmsID"]);
                    aoOrder.CheckPurchaseIdExists(order, rmsOrderId, ownConnection);
                    // A null result, meaning no stored option, leaves the static ViewLocalCurrency
                    // unchanged.
                    bool? viewLocalCurrencyOption = order.BRule.DbApp.DO.Order.GetOption_ViewLocalCurrency(ownConnection, orderId);
                    if (viewLocalCurrencyOption.HasValue)
                        ViewLocalCurrency = viewLocalCurrencyOption.Value;
                    return;
                }
            }
            // Same sequence as above but on the connection supplied by CN, which this method does
            // not open or close.
            aoOrder.LoadOrder(order, orderId, order.BRule.CN);
            int RmsOrderID = Convert.ToInt32(order.Storage.Tables[0].Rows[0]["RmsID"]);
            aoOrder.CheckPurchaseIdExists(order, RmsOrderID, order.BRule.CN);
            bool? option_ViewLocalCurrency = order.BRule.DbApp.DO.Order.GetOption_ViewLocalCurrency(order.BRule.CN, orderId);
            if (option_ViewLocalCurrency.HasValue)
                ViewLocalCurrency = option_ViewLocalCurrency.Value;
        }


        /// <summary>
        /// Sets CheckInvOffRefExit to true when the first table returned by CheckPurchaseID has at
        /// least one row, and to false when it has none. Exceptions still reach the caller through
        /// the rethrow.
        /// </summary>
        public static void CheckPurchaseIdExists(boOrder order, int purchaseId, SqlConnection connection) {
            try {
                DataSet purchaseOrderDat = order.BRule.DbApp.DO.Order.CheckPurchaseID(connection, purchaseId);
                if (purchaseOrderDat.Tables[0].Rows.Count > 0)
                {
                    order.CheckInvOffRefExit = true;
                }
                else
                {
                    order.CheckInvOffRefExit = false;
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Fills order.Storage through the data object and passes the session's HideMatrixHeader
        /// setting through unchanged.
        /// </summary>
        public static void LoadOrder(boOrder order, int orderId, SqlConnection connection) {
            order.BRule.DbApp.DO.Order.Load(order.Storage, orderId, connection, order.BRule.Session.Config.HideMatrixHeader);
        }

        /// <summary>
        /// Uses the same connection pattern as LoadOrderAndCurrency: it opens a connection only
        /// when CN is null, and disposes it before returning.
        /// </summary>
        public static void LoadOrderByNumber(boOrder order, string orderNumber) {
            SqlConnection ownConnection;
            if (order.BRule.CN == null)
            {
                using (ownConnection = new SqlConnection(((SessionRMS)order.BRule.Session).ConnectionString))
                {
                    ownConnection.Open();
                    aoOrder.LoadOrderIfNumberExists(order, orderNumber, ownConnection);
                    return;
                }
            }
            aoOrder.LoadOrderIfNumberExists(order, orderNumber, order.BRule.CN);
        }

        /// <summary>
        /// Uses the same CN-or-own-connection pattern, checked on the boRmsOrder's own BRule rather
        /// than on the order's.
        /// </summary>
        public static void LoadRmsOrder(boRmsOrder rmsOrder, int rmsOrderId) {
            SqlConnection ownConnection;
            if (rmsOrder.BRule.CN == null)
            {
                using (ownConnection = new SqlConnection(((SessionRMS)rmsOrder.BRule.Session).ConnectionString))
                {
                    ownConnection.Open();
                    aoOrder.LoadRmsOrderRecord(rmsOrder, rmsOrderId, ownConnection);
                    return;
                }
            }
            aoOrder.LoadRmsOrderRecord(rmsOrder, rmsOrderId, rmsOrder.BRule.CN);
        }

        /// <summary>
        /// A returned id of 0 counts as no match. Storage is then left as it was, and the caller
        /// gets no signal that nothing was loaded.
        /// </summary>
        public static void LoadOrderIfNumberExists(boOrder order, string orderNumber, SqlConnection connection) {
            int orderId = order.BRule.DbApp.DO.Order.CheckOrderNo(orderNumber, connection, (SqlTransaction)null);
            if (orderId == 0)
                return;
            aoOrder.LoadOrder(order, orderId, connection);
        }

        /// <summary>
        /// Passes a null transaction, so the load runs outside any transaction on whatever
        /// connection it is given.
        /// </summary>
        public static void LoadRmsOrderRecord(boRmsOrder rmsOrder, int rmsOrderId, SqlConnection connection) {
            rmsOrder.BRule.DbApp.DO.RmsOrder.Load(rmsOrder.Storage, rmsOrderId, connection, (SqlTransaction)null);
        }

        /// <summary>
        /// Despite the word Load in its name, this saves: it forwards mode to SaveOrder on either a
        /// new connection or CN.
        /// </summary>
        public static void LoadOrderByMode(boOrder order, ResultKind mode) {
            SqlConnection ownConnection;
            if (order.BRule.CN == null)
            {
                using (ownConnection = new SqlConnection(((SessionRMS)order.BRule.Session).ConnectionString))
                {
                    ownConnection.Open();
                    aoOrder.SaveOrder(order, mode, ownConnection);
                    return;
                }
            }
            aoOrder.SaveOrder(order, mode, order.BRule.CN);
        }

        /// <summary>
        /// Checks the order number, writes the order and its RmsOrder, adds inventory transfer logs
        /// for new internal transfers and HQ messages for pending inter-store orders, all in one
        /// transaction. Events are raised only after the commit.
        /// </summary>
        public static void SaveOrder(boOrder order, ResultKind mode, SqlConnection connection)
        {
            bool createInvOff = false;
            List<IInventoryTransferLog> transferLogs = null;

            // Changed only when a new order has no number of its own. Doc types not listed in the
            // switch keep the PurchaseOrder mask.
            MaskOrderType maskOrderType = MaskOrderType.PurchaseOrder;

            // Resolved before the transaction begins, and used only after the commit to raise the
            // transfer-log event.
            ApplicationSession applicationSession = (ApplicationSession)ServiceProvider.Instance.GetObject(typeof (ApplicationSession));

            // BeginTransaction needs an open connection: the callers here open it or pass CN in.
            // Every write below, through SaveMask, shares this transaction.
            using (SqlTransaction sqlTransaction = connection.BeginTransaction()) {

                try {
                    // Runs inside the try, so a validation failure here also rolls back the
                    // transaction that has just begun.
                    order.ValidateLinkedOrderBeforeSave();

                    // A new row either has its explicit number checked for duplicates or, when the
                    // number is empty, gets one generated from the mask chosen by DocType.
                    if (((borBase) order.Current).Row.RowState == DataRowState.Added) {
                        if (order.Current.Number.Length > 0) {
                            // Any non-zero id means another order already has this number. The
                            // lookup runs inside the transaction.
                            if (order.BRule.DbApp.DO.Order.CheckOrderNo(order.Current.Number, connection, sqlTransaction) != 0)
                                throw new ValidationException("Duplicate Order Number.");
                        }
                        else {
                            switch (order.Current.DocType) {
                                case PurchaseOrderType.Return:
                                    maskOrderType = MaskOrderType.TransferIn;
                                    break;
                                case PurchaseOrderType.InternalTransfer:
                                    maskOrderType = MaskOrderType.TransferOut;
                                    break;
                                case PurchaseOrderType.Normal:
                                    maskOrderType = MaskOrderType.PurchaseOrder;
                                    break;
                            }

                            ((boOrder.borOrderBase)order.Current).Number_ = order.BRule.Configuration.GetNewOrderNumber(maskOrderType, connection, sqlTransaction, false);

                            // Inter-store returns are limited to 14 characters. Number_ is
                            // cleared before throwing so that the next save attempt generates a
                            // fresh number.
                            if (order.Current.DocType == PurchaseOrderType.Return && order.Current.OtherStoreId > 0 && order.Current.Number.Length > 14) {
                                ((boOrder.borOrderBase)order.Current).Number_ = "";
                                throw new ValidationException("Order number length can not be greater than 14 for inter store transfers!!");
                            }
                        }

                        // Applies only to new orders. When the status is not yet Pending,
                        // DatePlaced is empty and PlaceOrderOnRelease is on, the order is saved as
                        // Pending and dated today.
                        if (order.Current.OrderStatus != POAndTransferOrderStatus.Pending && order.Current.IsDatePlacedNull() && order.BRule.Session.Config.PlaceOrderOnRelease) {
                            order.Current.OrderStatus = POAndTransferOrderStatus.Pending;
                            order.Current.SetDatePlaced(DateTime.Today);
                        }
                    }
                    else if (((borBase) order.Current).Row.RowState == DataRowState.Modified) {
                        // For an edited order, a match counts as a duplicate only if the number is
                        // non-empty and the match is a different order. For example, order 57
                        // renamed to a number held by order 12 gets 12 back and is rejected, while
                        // keeping its own number returns 57 and passes.
                        int existingOrderId = order.BRule.DbApp.DO.Order.CheckOrderNo(order.Current.Number, connection, sqlTransaction);
                        if (order.Current.Number.Length > 0 && existingOrderId != order.Current.ID && existingOrderId != 0)
                            throw new ValidationException("Duplicate Order Number.");
                    }

                    // This 20-character limit applies to both new and modified orders. Number_
                    // is cleared so the rejected value is not kept.
                    if (order.Current.Number.Length > 20) {
                        ((boOrder.borOrderBase)order.Current).Number_ = "";
                        throw new ValidationException("Order number length can not be greater than 20 !!");
                    }

                    // Captured before SyncRmsOrder and Update run, so it records whether the order
                    // had an RmsID before this save. The logs below read order.Current.RmsID after
                    // those writes.
                    createInvOff = order.Current.RmsID == 0;

                    // Mode Secondary skips the sync, and mode Unspecified skips it when the order
                    // has no changes; see SyncRmsOrder.
                    aoOrder.SyncRmsOrder(order, mode, connection, sqlTransaction);
                    order.BRule.DbApp.DO.Order.Update(order.Storage, connection, sqlTransaction);

                    // Collected so the event can be raised after the commit, and never for a save
                    // that was rolled back.
                    transferLogs = new List<IInventoryTransferLog>();
                    // Only internal transfers that had no RmsID when this save began get log
                    // entries, so saving the same order again adds none.
                    if (createInvOff && order.Current.DocType == PurchaseOrderType.InternalTransfer) {
                        foreach (DataRow drOrderItem in order.Current.EntryRows) {
                            // Lines whose InventoryOfflineID is 0 or negative get no log. A DBNull
                            // in that column throws, and the whole save rolls back.
                            if (Convert.ToInt32(drOrderItem["InventoryOfflineID"]) <= 0)
                                continue;
                            
                            // Each log records the line's cost, quantity and RmsID against the
                            // order's RmsID and the configured store. It is written inside the
                            // transaction and also kept for the event.
                            InventoryTransferLog itl = new InventoryTransferLog
                                        {
                                            CashierID = Convert.ToInt32(order.BRule.Login.User.ID),
                                            Cost = Convert.ToDecimal(drOrderItem["UnitCost"]),
                                            DateTransferred = System.DateTime.Now,
                                            ItemID = Convert.ToInt32(drOrderItem["EntryID"]),
                                            StoreID = ApplicationSession.Configuration.StoreID,
                                            Quantity = Convert.ToDouble(drOrderItem["Quantity"]),
                                            ReferenceEntryID = Convert.ToInt32(drOrderItem["RmsID"]),
                                            ReferenceID = order.Current.RmsID,
                                            Type = (int)Convert.ToInt16(InventoryTransferType.InternalTransferPO)
                                        };
                            transferLogs.Add(itl);
                            // Written one at a time inside the loop, so a failure on any line
                            // rolls back every earlier log together with the order.
                            order.BRule.DbApp.DO.Order.CreateInventoryTransferLogEntry(connection, itl, sqlTransaction);
                        }
                    }

                    // HQ messages are considered only for pending orders that have no supplier and
                    // point to another store.
                    if (order.Current.OrderStatus == POAndTransferOrderStatus.Pending) {

                        if (order.Current.SupplierID == 0 && order.Current.OtherStoreId > 0) {

                            // When SetProperty is false, such an order cannot be saved: the
                            // ValidationException below rolls everything back.
                            if (order.SetProperty) {
                                int otherPoId = 0;
                                otherPoId = order.BRule.DbApp.DO.Order.GetOtherPOID(order.Current.RmsID, connection, sqlTransaction);

                                // Messages are queued only when GetOtherPOID returns 0 for this
                                // RmsID.
                                if (otherPoId == 0) {
                                    // Each insert is skipped when its paired select returns true,
                                    // so a later save of the same order does not add a second copy
                                    // of that message.
                                    if (!order.BRule.DbApp.DO.Order.SelectFromHQMessage(((SessionRMS)order.BRule.Session).Store.ID, order.Current.RmsID, 2, connection, sqlTransaction)) {
                                        order.BRule.DbApp.DO.Order.InsertIntoHQMessage(1, 2, ((SessionRMS)order.BRule.Session).Store.ID, order.Current.OtherStoreId, order.Current.RmsID, connection, sqlTransaction);
                                    }

                                    if (!order.BRule.DbApp.DO.Order.SelectFromHQMessage2(((SessionRMS)order.BRule.Session).Store.ID, 3, 1, order.Current.RmsID, connection, sqlTransaction)) {
                                        order.BRule.DbApp.DO.Order.InsertIntoHQMessage(1, 3, ((SessionRMS)order.BRule.Session).Store.ID, order.Current.OtherStoreId, order.Current.RmsID, connection, sqlTransaction);
                                    }
                                }
                            } else {
                                throw new ValidationException("Error!!");
                            }
                        }
                    }

                    // sqlTransaction.Connection is the same connection passed in, so the history
                    // update joins this transaction.
                    order.BRule.DbApp.DO.RmsOrder.UpdatePOD_OrderUpdateHistory(sqlTransaction.Connection, order.Current.RmsID, sqlTransaction);

                    order.BRule.Configuration.SaveMask(sqlTransaction);

                    // AcceptChanges runs only after the commit. On a rollback the DataSet keeps
                    // its pending changes, and the same order can be saved again.
                    sqlTransaction.Commit();
                    order.Storage.AcceptChanges();

                    // The event is raised only when logs were written above, and only after the
                    // data is committed.
                    if (transferLogs != null && transferLogs.Count > 0)
                        applicationSession.RaiseEvent_onInventoryTransferLogEntriesSaved(transferLogs);
                }
                catch (Exception ex) {
                    sqlTransaction.Rollback();
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Builds SQL text, alternating an insert into InventoryTransferLog and a delete from
        /// InventoryOffline, for enough offline rows of one item and store to cover qty. It returns
        /// an empty list when the offline total is zero or below, when it is less than qty, or on
        /// any exception, and callers cannot tell these cases apart.
        /// </summary>
        public static ArrayList GetOfflineInventoryStatements(int StafferID,string ConnectionString,int StoreID,int ID,double qty)
        {
            try
            {
                ArrayList list = new ArrayList();
                // IsNull turns an item with no offline rows into a total of 0, so the check below
                // fails and no statements are built.
                string query_Check = " select IsNull(sum(Quantity),0) from InventoryOffline where ItemId=@ItemId and Storeid=@Storeid ";
                string query_get = " select O.id ,O.Quantity ,I.cost from InventoryOffline O inner join item i on I.id =O.Itemid where O.ItemId=@ItemId and O.Storeid=@Storeid ";
                // The @ names in this template are replaced as text, not bound as parameters.
                // Item, store and cashier are filled in once, and quantity and cost once per row.
                string ITQuery = "Insert InventoryTransferLog(ReferenceID, ReferenceEntryID, ItemID, DetailID, Quantity, DateTransferred, StoreID, CashierID, [Type], ReasonCodeID, Cost) VALUES (0, 0, @ItemID, 0, @Quantity, GetDate(), @StoreID, @CashierID, 4, 0, @Cost);Select * from InventoryTransferLog where ID = (Select ident_current('InventoryTransferLog'))";
            
                string Del_Query = " DELETE FROM InventoryOffline WHERE ID=@Id";

                var  offlineQuantity = Convert.ToDouble(SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text, query_Check,
                    new SqlParameter("@ItemId", ID), new SqlParameter("@Storeid", StoreID)));

                // For example, with qty 5 and an offline total of 7 the rows are fetched; with a
                // total of 4 the method returns an empty list without reading rows.
                if (offlineQuantity > 0 && offlineQuantity >= qty)
                { 
                    ITQuery = ITQuery.Replace("@ItemID", ID.ToString());
                    ITQuery = ITQuery.Replace("@StoreID", StoreID.ToString());
                    ITQuery = ITQuery.Replace("@CashierID", StafferID.ToString());
                    string ITq = "";
                    string Del_q = "";
                    double Allocated_qty = 0;

                    double rowQuantity = 0;

                    string cost = "";
                    DataSet InvOffDat = new DataSet();
                    // Now we have suffecient quantity 
                    // so we fetch  values
                    InvOffDat = SqlHelper.ExecuteDataset(ConnectionString, System.Data.CommandType.Text, query_get,
                        new SqlParameter("@ItemId", ID), new SqlParameter("@Storeid", StoreID));
                    foreach (DataRow ir in InvOffDat.Tables[0].Rows)
                    {
                        // The direct casts need the Quantity column to read as double and cost as
                        // Decimal. Anything else throws, and the catch then returns an empty list.
                        rowQuantity = (double)ir["Quantity"];
                        cost = Convert.ToString((Decimal)ir["cost"]);
                        ITq = ITQuery;
                        Del_q = Del_Query;
                        ITq = ITq.Replace("@Quantity", rowQuantity.ToString());
                        ITq = ITq.Replace("@Cost", cost);
                        // Every row adds two strings, the insert first and then the delete.
                        // PostDelivery depends on the insert prefix to tell them apart.
                        list.Add(ITq);
                        Del_q = Del_q.Replace("@Id", Convert.ToString((int)ir["id"]));
                        list.Add(Del_q);
                        Allocated_qty = Allocated_qty + rowQuantity;
                        // Whole rows are consumed. For example, with qty 5 and rows of 3 and 4,
                        // the first row brings the total to 3 and the second to 7, and then the
                        // loop stops: four statements that cover 7 units.
                        if (Allocated_qty >= qty)
                        {
                            break;
                        }
                    }

                    // The DataSet is cleared and disposed before the list is returned.
                    InvOffDat.Clear();
                    InvOffDat.Dispose();

                    return list;
                }
            
            }catch(Exception){
                    // Any failure returns an empty list, the same result as insufficient offline
                    // stock.
                    return new ArrayList();
                 }

            return new ArrayList();
        }

        /// <summary>
        /// Checks every line before a delivery is posted and may lower its QtyToReceive. It returns
        /// false as soon as a line needs a correction and the dialog answer in intMsgOption is
        /// anything other than 1.
        /// </summary>
        public static bool ValidateReceiptQuantities(boOrder order, boOrderPostMode postMode)
        {
            // Reset on every call, so it never carries entries from an earlier order.
            ItemQuantityMap = new Dictionary<int, double>();

            bool dialogShown = false;
            boOrder.borOrder Current = order.Current;
            ArrayList OffQuery = new ArrayList();
            // Reset to 0, so an answer from an earlier call is not reused. Any value other than 1
            // counts as a refusal below.
            order.BRule.intMsgOption = 0;
            IEnumerator enumerator = Current.Items.GetEnumerator();

            while (enumerator.MoveNext()) {

                boOrder.borOrderItemEntry orderEntry = (boOrder.borOrderItemEntry)enumerator.Current;

                // Lines with zero ordered quantity are skipped by both checks.
                if (orderEntry.Quantity==0) {
                    continue;
                }

                #region "Manipulate inventory offline"
                // For internal transfers, a shortfall is checked when on-hand stock is below the
                // quantity to receive. For example, 2 on hand and 5 to receive asks for offline
                // stock of 3.
                if (orderEntry.ItemQtyOnHand < orderEntry.QtyToReceive & order.Current.DocType == PurchaseOrderType.InternalTransfer)
                {
                    // Here only the number of statements matters: an empty list means offline
                    // stock cannot cover the shortfall. Nothing is executed.
                    OffQuery = aoOrder.GetOfflineInventoryStatements(order.BRule.Login.User.ID, ((SessionRMS)order.BRule.Session).ConnectionString, ((SessionRMS)order.BRule.Session).Store.ID, orderEntry.Item.ID, Math.Abs(orderEntry.QtyToReceive - orderEntry.ItemQtyOnHand));

                    // When offline stock covers the shortfall, or BlockShippingTO is off, the line
                    // passes unchanged.
                    if (OffQuery.Count == 0 && order.BRule.Session.Config.BlockShippingTO)
                    {
                        // dialogShown makes the dialog appear at most once per call, and that single
                        // answer in intMsgOption then applies to every later line. The transfer
                        // check and the over-receipt check need different DocTypes, so for one
                        // order only one of the two dialogs can ever be shown.
                        if (!dialogShown) {
                            
                            frmMessageBox frmMessageBox = new frmMessageBox(order.BRule);
                            frmMessageBox.ShowDialog();
                            dialogShown = true;
                        }
                        if (order.BRule.intMsgOption == 1)
                        {
                            // Answer 1 caps the quantity to receive at the stock on hand. With 2
                            // on hand it becomes 2, and with 0 or a negative stock it becomes 0.
                            if (orderEntry.ItemQtyOnHand > 0)
                            {
                                orderEntry.SetQtyToReceive2(orderEntry.ItemQtyOnHand, false);
                            }
                            else
                            {
                                orderEntry.SetQtyToReceive2(0, false);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                #endregion

                // For normal purchase orders with BlockPurchaseOrder on, this catches receipts
                // above the ordered quantity. For example, 10 ordered, 6 received and 5 to receive
                // gives 11, which is more than 10.
                if (orderEntry.QtyToReceive + orderEntry.QtyReceived > orderEntry.Quantity & order.Current.DocType == PurchaseOrderType.Normal & order.BRule.Session.Config.BlockPurchaseOrder)
                {
                    if (!dialogShown) {
                        frmMessageBoxPO frmMessageBoxPO = new frmMessageBoxPO(order.BRule);
                        // Matrix entries set itemcheck on the dialog before it is shown.
                        if (((boOrder.borOrderEntry)orderEntry).ItemTypeInternal == ItemType.Matrix) {
                            frmMessageBoxPO.itemcheck = true;
                        }
                        frmMessageBoxPO.ShowDialog();
                        dialogShown = true;
                    }

                    if (order.BRule.intMsgOption == 1)
                    {
                        // Answer 1 cuts the receipt to what is still open. In the example above,
                        // 10 − 6 gives 4.
                        orderEntry.SetQtyToReceive(orderEntry.Quantity - orderEntry.QtyReceived, true);
                    }
                    else 
                    {
                        return false;
                    }
                }

            }
          // Reached only when every line passed, or every failing line was corrected under answer
          // 1.
          return true;
        }

        /// <summary>
        /// Alters the order so that it becomes a receipt
        /// </summary>
        public static void PostDelivery(boOrder order,
                                    boOrderPostMode postMode)
        {
            // Collects the offline statements for every short internal-transfer line. They are run
            // later inside the receipt transaction.
            ArrayList OffQuery = new ArrayList();
            boOrder.borOrder Current = order.Current;
            // The counters cover only lines with a non-zero Quantity or QtyToReceive. They decide
            // whether anything is posted, whether to offer to complete the delivery, and whether
            // to close invoicing.
            int lineCount = 0;
            int receivingCount = 0;
            int completeCount = 0;
            int invoicedCount = 0;
            List<IInventoryTransferLog> transferLogs = new List<IInventoryTransferLog>();
            // Cleared first, so ReceiptId is non-zero only after the receipt transaction has
            // committed.
            order.ReceiptId = 0;
            // The ApplicationSession is used at the end to raise the price, receipt and
            // transfer-log events.
            ApplicationSession applicationSession = (ApplicationSession)ServiceProvider.Instance.GetObject(typeof(ApplicationSession));

            IEnumerator enumerator = Current.Items.GetEnumerator();
  
            while (enumerator.MoveNext())
            {
                boOrder.borOrderItemEntry orderEntry = (boOrder.borOrderItemEntry)enumerator.Current;

                // Lines with both quantities zero are left out of every counter.
                if (orderEntry.Quantity != 0 || orderEntry.QtyToReceive != 0)
                {
                    #region "Manipulate inventory offline"
                    if (orderEntry.ItemQtyOnHand < orderEntry.QtyToReceive & order.Current.DocType == PurchaseOrderType.InternalTransfer)
                    {
                       // Uses the same shortfall rule as ValidateReceiptQuantities, but the
                       // statements are kept this time.
                       OffQuery.AddRange(aoOrder.GetOfflineInventoryStatements(order.BRule.Login.User.ID, ((SessionRMS)order.BRule.Session).ConnectionString, ((SessionRMS)order.BRule.Session).Store.ID, orderEntry.Item.ID, Math.Abs(orderEntry.QtyToReceive - orderEntry.ItemQtyOnHand)));
                    }
                    #endregion

                        lineCount++;
                        if (orderEntry.QtyToReceive !=0)
                        {
                            receivingCount++;
                            // Set here for every receiving line. The update loop further down sets
                            // it again from iQtyToReceive.
                            orderEntry.LastQuantityReceived = orderEntry.QtyToReceive;
                            orderEntry.LastReceivedDate = new DateTime?(DateTime.Now);
                        }
                        
                        // A line counts as complete when what has been received plus what is being
                        // received reaches the ordered quantity. For example, 6 + 4 ≥ 10.
                        if (orderEntry.QtyReceived + orderEntry.QtyToReceive >= orderEntry.Quantity) {
                            completeCount++;
                        }

                        // A line counts as invoiced when its received total after this posting
                        // equals QtyInvoiced exactly.
                        if (orderEntry.QtyReceived + orderEntry.QtyToReceive == orderEntry.QtyInvoiced) {
                            invoicedCount++;
                        }
                } 
            }
            // Thrown before any database work when no line has a quantity to receive.
            if (receivingCount == 0) {
                throw new ValidationException("Nothing to post.");
            }

            POAndTransferOrderDeliveryStatus deliveryStatus = POAndTransferOrderDeliveryStatus.Received;
            // The prompt appears only when every counted line is complete, and it defaults to No.
            // Any answer other than Yes keeps the status at Received.
            if (completeCount == lineCount)
            {
                boConfirmActionEventArgs confirmActionEventArgs = new boConfirmActionEventArgs("OP-DC", "Complete Delivery?", MessageBoxButtons.YesNo, DialogResult.No);
                order.RaiseConfirmAction(confirmActionEventArgs);
                if (confirmActionEventArgs.Result == DialogResult.Yes)
                {
                    deliveryStatus = POAndTransferOrderDeliveryStatus.Closed;
                }
            }
            
            try
            {
                OrderReceiptProcessor receiptProcessor = new OrderReceiptProcessor(order.BRule);
                // Item costs are updated, and the receipt is initialised from Current, while the
                // quantities to receive are still on the lines.
                Current.UpdateItemCosts();
                boReceipt boReceipt = new boReceipt(order.BRule);
                boReceipt.Init(Current);
                using (SqlConnection sqlConnection1 = new SqlConnection(((SessionRMS)order.BRule.Session).ConnectionString))
                {
                    sqlConnection1.Open();
                    // The receipt is processed on the open connection before the transaction below
                    // begins.
                    receiptProcessor.ProcessReceipt(Current, sqlConnection1);
                    ((boOrder.borOrderBase)Current).DeliveryStatus_ = deliveryStatus;
                    // These delivery fields are cleared after the receipt has been initialised
                    // from Current.
                    Current.PostingComment = string.Empty;
                    Current.SupplierDelNo = string.Empty;
                    Current.SetSupplierDelDateNull();
                 
                    if (Current.DeliveryStatus == POAndTransferOrderDeliveryStatus.Closed)
                    {
                        ((boOrder.borOrderBase)Current).OrderStatus_ = POAndTransferOrderStatus.Closed;
                        // Invoicing is closed only when every counted line met the invoiced test
                        // above.
                        if (invoicedCount == lineCount)
                            ((boOrder.borOrderBase)Current).InvoiceStatus_ = InvoiceStatus.Closed;
                        hoeTaxCalcMode mode = Current.TaxCalc.CalcMode;
                        // The tax mode is switched to Order for a moment to snapshot TotalAmount
                        // and TotalTax into TotalAmount_ and TotalTax_, then put back.
                        if (mode != hoeTaxCalcMode.Order)
                            Current.TaxCalc.SetCalcMode(hoeTaxCalcMode.Order);

                        ((boOrder.borOrderBase)Current).TotalAmount_ = Current.TotalAmount;
                        ((boOrder.borOrderBase)Current).TotalTax_ = Current.TotalTax;

                        if (Current.TaxCalc.CalcMode != mode)
                            Current.TaxCalc.SetCalcMode(mode);
                        // In Delivery mode, when the snapshot is below the live total, the
                        // snapshot is rebuilt from the live totals plus the charges not yet
                        // applied.
                        if (Current.TaxCalc.CalcMode == hoeTaxCalcMode.Delivery && ((boOrder.borOrderBase)Current).TotalAmount_ < Current.TotalAmount)
                        {
                            ((boOrder.borOrderBase)Current).TotalAmount_ = Current.TotalAmount + Current.ChargesUnAppliedAmount;
                            ((boOrder.borOrderBase)Current).TotalTax_ = Current.TotalTax + Current.ChargesTaxUnAppliedAmount;
                        }
                    }
                    // These totals run over every item, including lines that were not counted
                    // above.
                    double totalReceived = 0.0;
                    double totalOrdered = 0.0;
                    foreach (boOrder.borOrderItemEntry Entry in Current.Items)
                    {
                        // Moves the quantity to receive into the received total inside one row
                        // edit, then clears it so the line is ready for the next delivery.
                        if (Entry.QtyToReceive != 0.0)
                        {
                            ((borBase)Entry).Row.BeginEdit();
                            Entry.QtyReceivedInternal = Entry.QtyReceived + Entry.QtyToReceive;
                            Entry.QtyCurrentReceived = Entry.QtyToReceive;
                            // Read from iQtyToReceive before that field is set to zero two lines
                            // below.
                            Entry.LastQuantityReceived = Entry.iQtyToReceive;
                            Entry.LastReceivedDate = new DateTime?(DateTime.Now);
                            Entry.iQtyToReceive = 0.0;
                            ((borBase)Entry).Row.EndEdit();
                        }
                        // On a closed delivery, an over-received line has its ordered quantity
                        // raised to match. For example, 10 ordered and 12 received becomes 12
                        // ordered.
                        if (Current.DeliveryStatus == POAndTransferOrderDeliveryStatus.Closed && Entry.QtyReceived > Entry.Quantity)
                            ((boOrder.borOrderEntry)Entry).QuantityInternal = Entry.QtyReceived;
                        totalReceived += Entry.QtyReceived;
                        totalOrdered += Entry.Quantity;
                    }

                    // Taken with the next check, this sets TotalTax_ to the larger of TotalTax +
                    // ChargesTaxUnAppliedAmount and TotalTax alone. For example, 20 and −3 gives
                    // 17 first, and then 20 because 20 > 17.
                    if (Current.DeliveryStatus == POAndTransferOrderDeliveryStatus.Closed && totalReceived > totalOrdered)
                        ((boOrder.borOrderBase)Current).TotalTax_ = Current.TotalTax + Current.ChargesTaxUnAppliedAmount;
                    if (Current.DeliveryStatus == POAndTransferOrderDeliveryStatus.Closed && totalReceived > totalOrdered && Current.TotalTax > ((boOrder.borOrderBase)Current).TotalTax_)
                        ((boOrder.borOrderBase)Current).TotalTax_ = Current.TotalTax;

                    // Landed cost applies only when the store uses it and the order is a normal
                    // order or a return.
                    bool isLandedCost = ((MELDADEX.RMSPOP.Common.SessionRMS)order.BRule.Session).Store.UseLandedCost && (Current.Header.DocType == PurchaseOrderType.Normal || Current.Header.DocType == PurchaseOrderType.Return);

                    if (isLandedCost)
                    {
                        //set ord Charge as qtyreceived to quantity
                        foreach (IOrderItemBase itemBase in Current.OrderCharges)
                            itemBase.QtyReceived = itemBase.Quantity;
                    }
                    using (SqlTransaction sqlTransaction = sqlConnection1.BeginTransaction())
                    {
                        try
                        {
                            // The offline statements run in the same transaction as the receipt,
                            // so a failure below also undoes them.
                            bool hasOfflineStatements = OffQuery.Count > 0;
                            if (hasOfflineStatements)
                            {
                                foreach (string q in OffQuery)
                                {
                                    // Insert statements are skipped, so only the DELETE statements
                                    // built by GetOfflineInventoryStatements are executed here.
                                    if (q.StartsWith("Insert InventoryTransferLog"))
                                    { 
                                        continue;
                                    }
                                    SqlHelper.ExecuteNonQuery(sqlTransaction, CommandType.Text, q);
                                }
                            }

                            // When the order already has receipts, the new one takes the next
                            // OrderNo and has it appended to its number. For example, a max of 2
                            // and number R100 give OrderNo 3 and R100-3. A null or DBNull max
                            // leaves both unchanged.
                            object maxOrderNo = order.BRule.DbApp.DO.Receipt.GetMaxOrderNo(Current.ID, sqlConnection1, sqlTransaction);
                            if (maxOrderNo != null && !Convert.IsDBNull(maxOrderNo))
                            {
                                var borReceipt = boReceipt.Current;
                                int nextOrderNo = Convert.ToInt32(maxOrderNo) + 1;
                                borReceipt.OrderNo = nextOrderNo;
                                borReceipt.Number = string.Format("{0}-{1}", borReceipt.Number, borReceipt.OrderNo);
                            }
                            // Primary mode always syncs the RmsOrder, whether or not the order
                            // reports changes.
                            aoOrder.SyncRmsOrder(order, ResultKind.Primary, sqlConnection1, sqlTransaction);
                            order.BRule.DbApp.DO.Order.Update(order.Storage, sqlConnection1, sqlTransaction);
                            order.BRule.DbApp.DO.Receipt.Update(boReceipt.Storage, sqlConnection1, sqlTransaction);
                            order.BRule.DbApp.DO.RmsOrder.UpdatePOD_OrderUpdateHistory(sqlTransaction.Connection, order.Current.RmsID, sqlTransaction);
                            sqlTransaction.Commit();
                            order.Storage.AcceptChanges();
                            // Set only after the commit, so it stays 0 when this transaction
                            // fails.
                            order.ReceiptId = boReceipt.Current.ID;
                        }
                        catch (Exception ex)
                        {
                            sqlTransaction.Rollback();
                            throw ex;
                        }
                    }
                }

                // Raised after the receipt is committed and before the inventory transfers are
                // posted.
                order.RaiseEventOrderReceived(boReceipt);
                // Inventory transfers are posted on a second connection and in their own
                // transaction. If this part fails, only it rolls back, and the receipt and order
                // committed above remain.
                using (SqlConnection sqlConnection2 = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)order.BRule.Session).ConnectionString))
                {
                    sqlConnection2.Open();
                    using (SqlTransaction sqlTransaction2 = sqlConnection2.BeginTransaction())
                    {
                        try
                        {
                            // The transfer logs returned here are added to any already collected
                            // and raised together at the end.
                            IEnumerable<IInventoryTransferLog> inventoryTransferLogs = receiptProcessor.PostInventoryTransfers(boReceipt.Current.ID, sqlTransaction2, Current, order.Current.DocSource);
                            if (inventoryTransferLogs != null && inventoryTransferLogs.Count() > 0)
                                transferLogs.AddRange(inventoryTransferLogs);
                            sqlTransaction2.Commit();
                            order.Storage.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            sqlTransaction2.Rollback();
                            throw ex;
                        }
                    }
                }
                // Runs only after both transactions have committed, using the cost entries the
                // receipt processor gathered.
                aoOrder.RaiseItemPricesSaved(receiptProcessor.CostEntries, applicationSession, ((SessionRMS)order.BRule.Session).Store.CostUpdateMethod);
                applicationSession.RaiseEvent_OnOrderReceiptCreated((IOrderReceipt)boReceipt.Current);
                if (transferLogs != null && transferLogs.Count > 0)
                    applicationSession.RaiseEvent_onInventoryTransferLogEntriesSaved(transferLogs);
            }
            catch (Exception ex)
            {
                // Discards DataSet edits that were never accepted, such as the moved quantities
                // when the first transaction fails.
                order.Storage.RejectChanges();
                throw ex;
            }
        }

        /// <summary>
        /// Closes the delivery and the order, and may first set each line's ordered quantity to
        /// what was received. It then snapshots totals and writes everything in one transaction on
        /// a new connection.
        /// </summary>
        public static void CompleteDeliveryQuantities(boOrder order, boOrderPostMode postMode)
        {
            boOrder.borOrder Current = order.Current;
            // Current.Complete() runs before the counts, so they see any changes it makes.
            Current.Complete();
            int lineCount = 0;
            int receivedCount = 0;
            int invoicedCount = 0;
            foreach (boOrder.borOrderItemEntry Entry in Current.Items)
            {
                // Only lines with a non-zero ordered quantity are counted.
                if (Entry.Quantity != 0.0)
                {
                    ++lineCount;
                    if (Entry.QtyReceived >= Entry.Quantity)
                        ++receivedCount;
                    if (Entry.QtyReceived == Entry.QtyInvoiced)
                        ++invoicedCount;
                }
            }
            bool updateQuantities = false;
            // The prompt appears only when some counted line is short, and it defaults to No.
            if (receivedCount != lineCount)
            {
                boConfirmActionEventArgs confirmActionEventArgs = new boConfirmActionEventArgs("OP-QU", 
                                                "Not all items have been delivered. Update Order quantities?", 
                                                MessageBoxButtons.YesNo, 
                                                DialogResult.No);

                order.RaiseConfirmAction(confirmActionEventArgs);
                updateQuantities = confirmActionEventArgs.Result == DialogResult.Yes;
            }

            try
            {
               ((boOrder.borOrderBase)Current).DeliveryStatus_ = POAndTransferOrderDeliveryStatus.Closed;
                if (updateQuantities)
                {
                    // This loop covers every item, not only the counted ones. For example, 10
                    // ordered and 7 received becomes 7 ordered.
                    foreach (boOrder.borOrderItemEntry Entry in Current.Items)
                    {
                        if (Entry.QtyReceived != Entry.Quantity)
                            ((boOrder.borOrderEntry)Entry).QuantityInternal = Entry.QtyReceived;
                    }
                }
                ((boOrder.borOrderBase)Current).OrderStatus_ = POAndTransferOrderStatus.Closed;
                if (invoicedCount == lineCount)
                    ((boOrder.borOrderBase)Current).InvoiceStatus_ = InvoiceStatus.Closed;
                // The tax mode is switched to Order for a moment to take the snapshot, as in
                // PostDelivery, but without the Delivery-mode charge adjustment.
                hoeTaxCalcMode mode = Current.TaxCalc.CalcMode;
                if (mode != hoeTaxCalcMode.Order)
                    Current.TaxCalc.SetCalcMode(hoeTaxCalcMode.Order);
                ((boOrder.borOrderBase)Current).TotalAmount_ = Current.TotalAmount;
                ((boOrder.borOrderBase)Current).TotalTax_ = Current.TotalTax;
                if (Current.TaxCalc.CalcMode != mode)
                    Current.TaxCalc.SetCalcMode(mode);
                using (SqlConnection sqlConnection = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)order.BRule.Session).ConnectionString))
                {
                    sqlConnection.Open();
                    using (SqlTransaction sqlTransaction = sqlConnection.BeginTransaction())
                    {
                        try
                        {
                            aoOrder.SyncRmsOrder(order, ResultKind.Primary, sqlConnection, sqlTransaction);
                            order.BRule.DbApp.DO.Order.Update(order.Storage, sqlConnection, sqlTransaction);
                            order.BRule.DbApp.DO.RmsOrder.UpdatePOD_OrderUpdateHistory(sqlTransaction.Connection, order.Current.RmsID, sqlTransaction);
                            sqlTransaction.Commit();
                            // AcceptChanges follows the commit. On failure the outer catch rejects
                            // every change made above.
                            order.Storage.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            sqlTransaction.Rollback();
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reverts the status, quantity and total edits when any step fails before
                // AcceptChanges.
                order.Storage.RejectChanges();
                throw ex;
            }
        }

        /// <summary>
        /// Sets the status and saves it, using CN when set and otherwise a connection opened here.
        /// A Pending status also dates an undated order to today.
        /// </summary>
        public static void SetOrderStatus(boOrder order, POAndTransferOrderStatus status)
        {
            SqlConnection cn = null;
            bool ownsConnection = order.BRule.CN == null;
            try
            {
                boOrder.borOrder Current = order.Current;
                // The other-store id is refreshed before the status changes, so the sync below
                // sees the current value.
                order.Current.iOtherStoreId = order.GetOtherStoreId();
                ((boOrder.borOrderBase)Current).OrderStatus_ = status;
                if (status == POAndTransferOrderStatus.Pending && Current.IsDatePlacedNull())
                    Current.SetDatePlaced(DateTime.Today);
                // A connection is opened only when CN is null. A supplied CN is assumed to be open
                // already.
                if (ownsConnection)
                    cn = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)order.BRule.Session).ConnectionString);
                else
                    cn = order.BRule.CN;
                if (ownsConnection)
                    cn.Open();
                using (SqlTransaction sqlTransaction = cn.BeginTransaction())
                {
                    try
                    {
                        aoOrder.SyncRmsOrder(order, ResultKind.Primary, cn, sqlTransaction);
                        order.BRule.DbApp.DO.Order.Update(order.Storage, cn, sqlTransaction);
                        order.BRule.DbApp.DO.RmsOrder.UpdatePOD_OrderUpdateHistory(cn, order.Current.RmsID, sqlTransaction);
                        sqlTransaction.Commit();
                        order.Storage.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        sqlTransaction.Rollback();
                        throw ex;
                    }
                }
                // Only a connection opened here is closed and disposed; CN is left open.
                if (!ownsConnection)
                    return;
                cn.Close();
                cn.Dispose();
            }
            catch (Exception ex)
            {
                order.Storage.RejectChanges();
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the RmsOrder and then the order in one transaction on a new connection. Orders
        /// with no RmsID, or with DocSource POD, are refused with a ValidationException.
        /// </summary>
        public static void DeleteOrder(boOrder order)
        {
            using (SqlConnection sqlConnection = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)order.BRule.Session).ConnectionString))
            {
                sqlConnection.Open();
                using (SqlTransaction sqlTransaction = sqlConnection.BeginTransaction())
                {
                    try
                    {
                        if (order.Current.RmsID != 0 && order.Current.DocSource != OrderSourceType.POD)
                        {
                            order.BRule.DbApp.DO.RmsOrder.Delete(order.Current.RmsID, sqlConnection, sqlTransaction);
                        }
                        else
                        {
                            throw new ValidationException(MELDADEX.APP.Resources.AppResource.MSG_DELETE_ST_ORDERS);
                        }
                        // Runs only after the RmsOrder delete succeeds. Either both deletes commit
                        // or neither does.
                        order.BRule.DbApp.DO.Order.Delete(order.Current.ID, sqlConnection, sqlTransaction);
                        sqlTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        sqlTransaction.Rollback();
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the order into its boRmsOrder. Secondary mode never syncs, Unspecified syncs
        /// only when the order has changes, and any other mode always syncs.
        /// </summary>
        private static void SyncRmsOrder(boOrder order, ResultKind mode, SqlConnection connection, SqlTransaction transaction)
        {
            if (mode == ResultKind.Secondary)
                return;
            if (mode == ResultKind.Unspecified && !order.HasChanges)
                return;
            boRmsOrder rmsOrder = order.RmsOrder;
            // Cleared first so rows from an earlier load or save do not mix with this one, and
            // cleared again at the end.
            rmsOrder.Clear();
            if (order.Current.RmsID != 0)
                order.BRule.DbApp.DO.RmsOrder.Load(rmsOrder.Storage, order.Current.RmsID, connection, transaction);
            // Internal transfers pass the transaction and connection into SaveFromOrder, while
            // other types use the overload without them.
            if (order.Current.DocType == PurchaseOrderType.InternalTransfer)
                rmsOrder.SaveFromOrder(order.Current, mode == ResultKind.Primary, transaction, connection);
            else
                rmsOrder.SaveFromOrder(order.Current, mode == ResultKind.Primary);
            // When SaveFromOrder leaves no current record, the update and the origin handling are
            // both skipped.
            if (rmsOrder.Current != null)
            {
                order.BRule.DbApp.DO.RmsOrder.Update(rmsOrder.Storage, connection, transaction);
                rmsOrder.SyncItemsToOrder(order.Current);

                if (order.Current.DocType == PurchaseOrderType.Normal)
                {
                    // The origin handling runs only when the purchaseorder table has an Originpoid
                    // column.
                    if (DataAccess.IsColumnExists(transaction, "Originpoid", "purchaseorder"))
                    {
                        int result = order.BRule.DbApp.DO.RmsOrder.SelectOrderDetails(transaction, order.Current.RmsID);
                        int originId = 0;
                        // The update happens only when the lookup returns 0. For example, with
                        // RmsID 88 and a result of 0, the origin becomes 88 and is written. With a
                        // result of 40 the origin is 40, which equals the result, so nothing is
                        // written.
                        if (result == 0)
                        {
                            originId = order.Current.RmsID;
                        }
                        else
                        {
                            originId = result;
                        }
                        if (result != originId)
                        {
                            order.BRule.DbApp.DO.RmsOrder.UpdatePrigianPoid(transaction, originId, order.Current.RmsID);
                            order.Current.OriginPOID = originId;
                        }
                    }
                }
            }
            // Cleared after the save so the boRmsOrder keeps no rows between calls.
            rmsOrder.Clear();
        }

        /// <summary>
        /// Applies matrix cell quantities to the order's lines. For each cell it updates an
        /// existing line, deletes it, or adds a new line, and then adds one header entry for a new
        /// matrix. It always returns true; failures surface as exceptions.
        /// </summary>
        public static bool ApplyMatrixToOrderItems(boOrder order, horMatrix matrix, int quantityMode)
        {
            boOrder.borOrderItemEntry Entry = null;
            bool cellPending = true;

            boOrder.borOrder Current=order.Current;
            try
            {
                // The connection opened here is closed in the finally block, whichever way the
                // loop ends.
                order.BRule.OpenConnection();
                int index = 0;
                foreach (horMatrixPointer particularItem in matrix)
                {
                    cellPending = true;
                    // The quantity is the difference between the cell's two values. For example,
                    // 12 − 4 gives 8.
                    double quantity = particularItem.Value - particularItem.Value1;
                    // A line is updated only when the cell has a RefID and that line loads.
                    // Otherwise the cell is treated as new.
                    bool lineLoaded = particularItem.RefID != 0 && Current.Items.Load(particularItem.RefID);
                    if (cellPending && (lineLoaded))
                    {
                        cellPending = false;
                        // A zero or negative quantity still updates the line once the status is
                        // not the enum's zero value. Otherwise the line is deleted.
                        if (quantity > 0 || Current.OrderStatus != default(POAndTransferOrderStatus))
                        {
                            Entry = Current.Items.Current;
                            // In mode 0 the entry is compared against Quantity and updated through
                            // ValidateQuantity and ApplyQtyToReceive. In any other mode it is
                            // compared against QtyToReceive and updated through ValidateSerialQty
                            // and StoreQtyToReceive.
                            if (quantityMode == 0)
                            {
                                if (Entry.Quantity != quantity)
                                {
                                    Entry.ApplyQtyToReceive(Entry.ValidateQuantity(quantity, 1));
                                }
                            }
                            else
                            {
                                if (Entry.QtyToReceive != quantity)
                                {
                                    Entry.StoreQtyToReceive(Entry.ValidateSerialQty(quantity));
                                }
                            }
                            // Every line of the matrix is kept on the matrix's line number.
                            if (Entry.LineNumber != matrix.LineNumber)
                            {
                                Entry.LineNumber = matrix.LineNumber;
                            }
                            // index counts the lines updated or added. It decides whether the
                            // header entry below is created.
                            index++;
                        }
                        else
                        {
                            Current.Items.Delete(true);
                        }
                    }
                    else if (cellPending && quantity > 0)
                    {
                        // New lines are created only for a positive quantity and an item that can
                        // be found.
                        recItemPO item = order.BRule.DbRul.Record.GetItem(particularItem.ID, false, false);
                        if (item != null && item.ID != 0)
                        {
                            if (Current.Items.Init(matrix.LineNumber))
                            {
                                Current.Items.Current.LoadItem(item, quantity, true, quantityMode);
                                Current.Items.Save(true);
                                index++;
                            }
                        }
                        else
                        {
                            // Cells whose item cannot be found have their value set to zero and
                            // get no line.
                            particularItem.Value = 0d;
                            continue;
                        }
                    }
                }
                // The header entry is added once: after it is saved, matrix.RefID holds its id,
                // and later calls skip this block.
                if (index > 0 && matrix.RefID == 0)
                {
                    if (Current.Items.Init(matrix.LineNumber))
                    {
                        Entry = Current.Items.Current;
                        ((boOrder.borOrderEntry)Entry).EntryTypeInternal = OrderEntryType.Matrix;
                        Entry.EntryIDInternal = matrix.ID;
                        Entry.EntryCodeInternal = matrix.ItemLookupCode;
                        ((boOrder.borOrderEntry)Entry).ClassTypeInternal = matrix.ClassType;
                        Entry.Description = matrix.Description;
                        Current.Items.Save(true);
                        matrix.RefID = Entry.ID;
                    }
                }
            }
            finally
            {
                order.BRule.CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Copies the header and matching lines from source to target. Lines are paired by line
        /// number, and source lines with no match in the target are not added.
        /// </summary>
        public static void CopyOrderContents(boOrder target, boOrder source, bool copyHeader, bool refreshItemCost)
        {
            boOrder.borOrder sourceRecord = source.Current;
            boOrder.borOrder targetRecord = target.Current;
            try
            {
                target.BRule.OpenConnection();
                // The header is copied when asked, or when the target has no supplier yet.
                if (copyHeader || targetRecord.SupplierID == 0)
                    targetRecord.CopyFrom(sourceRecord);
                foreach (boOrder.borOrderItemEntry sourceEntry in sourceRecord.Items)
                {
                    if (targetRecord.Items.FindByLineNumber(sourceEntry.LineNumber))
                    {
                        boOrder.borOrderItemEntry targetEntry = targetRecord.Items.Current;
                        ((borBase)targetEntry).Row.BeginEdit();
                        ((boOrder.borOrderEntry)targetEntry).CopyFrom((boOrder.borOrderEntry)sourceEntry);
                        // Item costs are refreshed only on request, before the amounts are
                        // recalculated; charges are never refreshed.
                        if (refreshItemCost)
                            targetEntry.RefreshItemCost();
                        ((boOrder.borOrderEntry)targetEntry).RecalculateAmounts(true);
                        ((borBase)targetEntry).Row.EndEdit();
                    }
                }
                foreach (boOrder.borOrderChargeEntry sourceEntry in sourceRecord.Charges)
                {
                    if (targetRecord.Charges.FindByLineNumber(sourceEntry.LineNumber))
                    {
                        boOrder.borOrderChargeEntry targetEntry = targetRecord.Charges.Current;
                        ((borBase)targetEntry).Row.BeginEdit();
                        ((boOrder.borOrderEntry)targetEntry).CopyFrom((boOrder.borOrderEntry)sourceEntry);
                        targetEntry.RecalculateAmounts(true);
                        ((borBase)targetEntry).Row.EndEdit();
                    }
                }
            }
            finally
            {
                target.BRule.CloseConnection();
                // The total is recalculated in the finally block, so it runs even when a copy
                // throws.
                targetRecord.CalcTotal();
            }
        }

        /// <summary>
        /// Raises one event for received items whose cost or price should change. Entries with a
        /// zero or negative quantity, or with both Cost and Price equal to zero, are left out.
        /// </summary>
        private static void RaiseItemPricesSaved(IEnumerable<OrderReceiptProcessor.CostEntry> entries, ApplicationSession applicationSession, CostUpdateMethodEnum costUpdateMethod)
        {
            var collection = entries.Where(i => i.Quantity > 0).Select(i =>
            {

                var itemPrices = new borRmsItem
                {
                    ID = i.ItemId,
                };

                // Cost is set only when the store's cost update method allows it. Price is set
                // only when the entry has a NewPrice.
                if (costUpdateMethod != CostUpdateMethodEnum.DoNotUpdateCost)
                    itemPrices.Cost = i.AverageCost;

                if(i.NewPrice.HasValue)
                itemPrices.Price = (decimal)i.NewPrice.Value;

                // For example, AverageCost 4.5 and NewPrice 9.99 with cost updates on give an item
                // with both values, which is kept.
                return (decimal.Zero != itemPrices.Cost || decimal.Zero != itemPrices.Price) ? itemPrices : null;

            }).Where(i => i != null).Cast<IItemPrices>().ToList();

            if (collection.Count <= 0)
                return;

            // Price is always listed as a requested column, and Cost only when costs are updated,
            // matching the fields set above.
            var requestedColumns = new Dictionary<string, bool> { { "Price", true } };
            if (costUpdateMethod != CostUpdateMethodEnum.DoNotUpdateCost)
                requestedColumns.Add("Cost", true);
            applicationSession.RaiseEvent_OnItemPricesListSavedAfter(collection, requestedColumns, ApplicationSession.Configuration.StoreID);
        }
      
    }
}
