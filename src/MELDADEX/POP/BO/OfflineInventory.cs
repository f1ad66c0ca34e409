/*
 * Moves item stock into and out of an offline holding table inside SQL transactions, logs each
 * change and raises application events. Save lowers an item's on-hand quantity and stores the
 * removed stock as offline rows, either one per serial or one for the whole quantity, each with a
 * negative transfer log. ToMain reverses this for each offline row: it adds the quantity back,
 * makes the serial sellable again and deletes the row. TransferOut only links an offline row to a
 * purchase order. The log and offline-row builders fill two shared Hashtable fields that the
 * insert calls then read, so each builder must run right before its insert.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;


using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// Derives from boBase, whose BRule supplies the session connection string and the DbRms
    /// command objects used below.
    /// </summary>
    public class OfflineInventory : boBase
    {
        #region Constructor
        public OfflineInventory(BusinessRule br) : base(br)
        {
         
        }
        #endregion

        /// <summary>
        /// Scratch state: LoadSaveBorOff replaces htOfflineInv and each LogInventoryTransfer
        /// overload replaces htTransferLog, and the next InsertOfflineInv or
        /// InsertInventoryTransferLog call reads that table, so calls on one instance must not
        /// interleave.
        /// </summary>
        private Hashtable htOfflineInv; private Hashtable htTransferLog;

        public borOfflineInventory _Current;
        #region Properties

        ApplicationSession _AppSession;
        /// <summary>
        /// Resolved from ServiceProvider on the first read and cached for later reads; in this
        /// class it is used only to raise events after transactions commit.
        /// </summary>
        public ApplicationSession AppSession
        {
            get
            {
                if (_AppSession == null)
                    _AppSession = (ApplicationSession)ServiceProvider.Instance.GetObject(typeof(ApplicationSession));
                return _AppSession;
            }
        }

        borOfflineInventory curr;
        public borOfflineInventory current
        {
            get { return curr; }
            set { curr = value; }
        }
        #endregion

        /// <summary>
        /// Starts a fresh record bound to this object's BusinessRule; it always returns true.
        /// </summary>
        public bool InitRec()
        {
            curr = new borOfflineInventory(BRule);
            return true;
        }

        public override void Clear()
        {
            curr = null;
        }

        /// <summary>
        /// Replaces the current record with one loaded by ID and exposes it through current; any
        /// exception from the record's Load propagates, otherwise the result is true.
        /// </summary>
        public bool Load(int ID)
        {
            bool b = false;
            Clear();
            {
                curr = new borOfflineInventory(BRule);
                curr.Load(ID);
                current = curr;
                b = true;
            }
            return true;
        }

        #region Transfer Out
        /// <summary>
        /// Sets the purchase order ID on offline row ID in its own transaction; a failure rolls
        /// back, closes the connection and rethrows, so a false result is never returned.
        /// </summary>
        public bool TransferOut(int ID, int PurchaseOrderID)
        {
            bool bHasTran = false;
            bool b = false;
            using (SqlConnection con = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)BRule.Session).ConnectionString))
            {
                con.Open();
                SqlTransaction tran = null;
                try
                {
                    tran = con.BeginTransaction();

                    //Update PO ID in Offline
                    int iRowsAffected = BRule.DbRms.DO.CommandOfflineInv.UpdatePurchaseOrderID(tran, ID, PurchaseOrderID);
                    tran.Commit();
                    b = true;
                }
                catch (Exception ex)
                {
                    bHasTran = tran != null;
                    if (bHasTran)
                        tran.Rollback();

                    con.Close();

                    throw ex;
                }
            }
            return b;
        }
        #endregion
        #region Transfer to Main
        /// <summary>
        /// Returns each offline row listed in the ID column of dtInvOff_ID to main inventory. Every
        /// row gets its own transaction, committed before the next row starts, so if a later row
        /// fails only that row is rolled back and the earlier rows stay moved.
        /// </summary>
        public bool ToMain(DataTable dtInvOff_ID, int CashierID)
        {
            bool b = false;
            using (SqlConnection con = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)BRule.Session).ConnectionString))
            {
                con.Open();
                SqlTransaction tran = null;
                try
                {
                    List<MELDADEX.APP.Core.Shared.Contracts.IInventoryTransferLog> lstTransferLog = new List<MELDADEX.APP.Core.Shared.Contracts.IInventoryTransferLog>();
                    List<MELDADEX.APP.Core.Shared.Contracts.IItemPrices> lstItemPrices = new List<MELDADEX.APP.Core.Shared.Contracts.IItemPrices>();
                    List<System.Guid> lstItemGuid = new List<System.Guid>();

                    int x = 0;
                    for (int i = 0; i < dtInvOff_ID.Rows.Count; i++)
                    {
                        int id = Convert.ToInt32(dtInvOff_ID.Rows[i]["ID"]);
                        
                        int ID = 0;
                        double currentItemQty = 0, OffInvQty = 0, quantity = 0;
                        decimal itemCost = 0;

                        int reasonCodeID = 0;
                        int DetailID = 0;


                        // Reads the row's item, quantities, reason and cost before this row's
                        // transaction begins.
                        DataSet dsSerParents = BRule.DbRms.DO.CommandOfflineInv.SelectItemQuantity(con, id);
                        tran = con.BeginTransaction();
                        if (dsSerParents.Tables[0].Rows.Count > 0)
                        {
                            ID = Convert.ToInt32(dsSerParents.Tables[0].Rows[0]["ItemID"]);
                            OffInvQty = Convert.ToDouble(dsSerParents.Tables[0].Rows[0]["Quantity"]);
                            currentItemQty = Convert.ToDouble(dsSerParents.Tables[0].Rows[0]["InvOffQuan"]);
                            reasonCodeID = Convert.ToInt32(dsSerParents.Tables[0].Rows[0]["ReasonCodeID"]);
                            itemCost = Convert.ToDecimal(dsSerParents.Tables[0].Rows[0]["Cost"]);

                            // Example: Quantity 5 and InvOffQuan -2 give 5 + 2 = 7, which becomes
                            // the item's new quantity; the sign of InvOffQuan is dropped.
                            quantity = OffInvQty + Math.Abs(currentItemQty);

                            //Update Item Inventory
                            int ia = BRule.DbRms.DO.CommandOfflineInv.UpdateItemQuantity(tran, ID, quantity);

                            //Transfer inventory
                            MELDADEX.RMSPOP.Forms.borRmsItem itemInfo = new MELDADEX.RMSPOP.Forms.borRmsItem()
                            {
                                ID = ID,
                                Quantity = quantity
                            };

                            // Collected so that the prices-saved event fires once for each
                            // transferred row, after the loop has finished.
                            lstItemPrices.Add(itemInfo);
                          
                        }

                        //Update serial so it can be sellable
                        int iRowsAffected = 0; DetailID = Convert.ToInt32(dsSerParents.Tables[0].Rows[0]["DetailID"]);
                        // Status 0 reverses the status 2 that Save sets on the same serial.
                        int serialStatus = 0;
                        iRowsAffected = BRule.DbRms.DO.CommandOfflineInv.UpdateSerialStatus(tran, DetailID, serialStatus);                       
                        // Fills htTransferLog for the insert on the next line; the logged Quantity
                        // is the absolute InvOffQuan (2 in the example above) and ComputedQuantity
                        // is the new item quantity (7).
                        LogInventoryTransfer(ID, CashierID, currentItemQty, reasonCodeID, itemCost, quantity, DetailID);
                        int InvTransLogID = BRule.DbRms.DO.CommandItem.InsertInventoryTransferLog(tran, htTransferLog);

                        lstTransferLog.Add(LoadLogInvTransfer(InvTransLogID, InventoryTransferType.StockAdjust, ID, DetailID,
                                CashierID, Math.Abs(currentItemQty), reasonCodeID, itemCost, quantity));

                        //Delete offline inventory
                        BRule.DbRms.DO.CommandOfflineInv.DeleteInventoryOffline(tran, id);

                        //Separate deletion event for mobile store inventory transfer
                        if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.Mobile
                           && dtInvOff_ID.Rows[x]["SyncGuid"] != null)
                        {
                            // x advances together with i, so it points at the same dtInvOff_ID row
                            // as the ID read at the top of the loop.
                            System.Guid itemGuid = (System.Guid)dtInvOff_ID.Rows[x]["SyncGuid"];
                            lstItemGuid.Add(itemGuid);

                        }                         

                       // Committing here makes this row permanent even if a later row throws.
                       tran.Commit();
                       x++;
                    }
                    // Events are raised only after every row has committed; if any row throws,
                    // none of them are raised, including those for rows already committed.
                    b = true;

                    //Raise event after transferring inventory
                    foreach (IItemPrices ip in lstItemPrices)
                    {
                        Dictionary<string, bool> dic = new Dictionary<string, bool>()
                        {
                            {"Quantity", true} //So event args indicator will not be empty
                        };

                        AppSession.RaiseEvent_OnItemPricesSavedAfter(ip,dic, ApplicationSession.Configuration.StoreID);

                    }

                    // A single event carries every transfer log entry from this call.
                    AppSession.RaiseEvent_onInventoryTransferLogEntriesSaved(lstTransferLog);

                    // One deletion event is raised for each mobile-store row that carried a
                    // SyncGuid.
                    foreach(Guid id in lstItemGuid)
                        AppSession.RaiseEvent_onOfflineInvDeletedAfter(id);
                }
                catch (Exception ex)
                {
                    bool bHasTran = tran != null;
                    if (bHasTran)
                        tran.Rollback();

                    con.Close();

                    throw ex;                    
                }
               
                
            }
            return b;
        }


        /// <summary>
        /// Loads a Type::InventoryTransferLog to be sent to ApplicationSession.RaiseEvent_onInventoryTransferLogEntriesSaved
        /// </summary>
        private MELDADEX.APP.Core.Shared.Models.InventoryTransferLog LoadLogInvTransfer(int InvTransLogID, 
            MELDADEX.APP.Core.Shared.Contracts.InventoryTransferType t, int ItemID, int DetailID, int CashierID,
            double Quantity, int ReasonCodeID, decimal Cost, double ComputedQuantity)
        {
            // DateTransferred comes from the local clock when the entry is built; it is not read
            // back from the database row inserted as InvTransLogID. The enum is converted to short
            // and then widened to int for Type.
            MELDADEX.APP.Core.Shared.Models.InventoryTransferLog invTrans = new MELDADEX.APP.Core.Shared.Models.InventoryTransferLog()
            {
                ID = InvTransLogID,
                ItemID = ItemID,
                DateTransferred = DateTime.Now,
                Quantity = Quantity,
                ReasonCodeID = ReasonCodeID,
                Cost = Cost,
                CashierID = CashierID,
                ComputedQuantity =  ComputedQuantity,
                DetailID = DetailID,
                StoreID = ApplicationSession.Configuration.StoreID,
                Type = (int)Convert.ToInt16(t)
            };

            return invTrans;
        }
        #endregion
        #region Log Trans
        /// <summary>
        /// Stores the absolute quantity and, as the overload used by Save does, the serial's DetailID.
        /// </summary>
        private void LogInventoryTransfer(int ItemID, int CashierID, double Quantity, int ReasonCodeID, decimal Cost, double ComputedQuantity, int DetailID)
        {
            // A new table is created on each call, so no keys carry over from an earlier entry.
            htTransferLog = new Hashtable();
            htTransferLog.Add("ItemID", ItemID);
            htTransferLog.Add("Quantity", Math.Abs(Quantity));
            htTransferLog.Add("StoreID", MELDADEX.APP.Core.Shared.ApplicationSession.Configuration.StoreID);
            htTransferLog.Add("CashierID", CashierID);
            htTransferLog.Add("ReasonCodeID", ReasonCodeID);
            htTransferLog.Add("Type", (int)InventoryTransferType.StockAdjust);
            htTransferLog.Add("Cost", Cost);
            htTransferLog.Add("DetailID", DetailID);
            htTransferLog.Add("ComputedQuantity", ComputedQuantity);
        }
        #endregion
        #region Save

        /// <summary>
        /// Removes stock from an item into offline storage in one transaction. The item's quantity
        /// is set to FinalItemQuantity, then offline rows and negative transfer logs are written.
        /// With no rows in dtStatus, the whole Quantity becomes one offline row with DetailID 0.
        /// Otherwise each dtStatus ID is a serial that gets status 2, its own offline row and a log
        /// of -1. Example: three serial rows give three offline rows and three logs of -1; no
        /// serial rows and Quantity 4 give one row of 4 and one log of -4.
        /// </summary>
        public bool Save(borOfflineInventory borOfflineInventory, DataTable dtStatus)
        {
            int DetailID; int k;
            bool bTab = dtStatus.Rows.Count > 0;
            List<MELDADEX.APP.Core.Shared.Contracts.IInventoryTransferLog> lstTransferLog
                = new List<MELDADEX.APP.Core.Shared.Contracts.IInventoryTransferLog>();

            bool b = false;
            using (SqlConnection con = new SqlConnection(((MELDADEX.RMSPOP.Common.SessionRMS)BRule.Session).ConnectionString))
            {
                con.Open();
                SqlTransaction tran = null;
                try
                {
                    tran = con.BeginTransaction();
                    //Update Item's Quantity
                    int i = BRule.DbRms.DO.CommandOfflineInv.UpdateItemQuantity(tran, borOfflineInventory.ItemID, borOfflineInventory.FinalItemQuantity);

                    int InvTransLogID = 0;
                    if (!bTab)
                    {
                        DetailID = 0;
                        LoadSaveBorOff(borOfflineInventory, DetailID);
                        htOfflineInv["Quantity"] = borOfflineInventory.Quantity;
                        borOfflineInventory.ID = BRule.DbRms.DO.CommandOfflineInv.InsertOfflineInv(tran, htOfflineInv);
                    }
                    for (k = 0; k < dtStatus.Rows.Count; k++)
                    {
                        //Add inv log
                        DetailID = Convert.ToInt32(dtStatus.Rows[k]["ID"]);

                        int serialStatus = 2;
                        int iRowsAffected = BRule.DbRms.DO.CommandOfflineInv.UpdateSerialStatus(tran, DetailID, serialStatus);

                        LoadSaveBorOff(borOfflineInventory, DetailID);
                        // One row per serial: each holds one unit, which ToMain gives back.
                        htOfflineInv["Quantity"] = 1;
                        // Each insert overwrites borOfflineInventory.ID, so after the method it
                        // holds the ID of the last offline row inserted.
                        borOfflineInventory.ID = BRule.DbRms.DO.CommandOfflineInv.InsertOfflineInv(tran, htOfflineInv);

                        //Log Inventory Transfer
                        LogInventoryTransfer(borOfflineInventory, DetailID);
                        // Replaces the record's Quantity that the overload stored, because each
                        // serial moves exactly one unit.
                        htTransferLog["Quantity"] = -1;
                        InvTransLogID = BRule.DbRms.DO.CommandItem.InsertInventoryTransferLog(tran, htTransferLog);

                        // ComputedQuantity is read back from the table, where the overload stored
                        // FinalItemQuantity.
                        lstTransferLog.Add(LoadLogInvTransfer(InvTransLogID, InventoryTransferType.StockAdjust, borOfflineInventory.ItemID, DetailID,
                                borOfflineInventory.CashierID, -1, borOfflineInventory.ReasonCodeID, borOfflineInventory.Cost, Convert.ToDouble(htTransferLog["ComputedQuantity"])));
                    }
                    if (!bTab)
                    {
                        LogInventoryTransfer(borOfflineInventory, 0);
                        // Negated so the log records stock leaving the item, in line with the -1
                        // used for each serial.
                        htTransferLog["Quantity"] = -borOfflineInventory.Quantity;
                        InvTransLogID = BRule.DbRms.DO.CommandItem.InsertInventoryTransferLog(tran, htTransferLog);

                        lstTransferLog.Add(LoadLogInvTransfer(InvTransLogID, InventoryTransferType.StockAdjust, borOfflineInventory.ItemID, 0,
                            borOfflineInventory.CashierID, -borOfflineInventory.Quantity, borOfflineInventory.ReasonCodeID, borOfflineInventory.Cost, Convert.ToDouble(htTransferLog["ComputedQuantity"])));
                    }

                    tran.Commit();
                    b = true;

                    // The connection is closed before the event is raised, so handlers run with no
                    // open connection from this method.
                    con.Close();

                    // Raised only after the commit; an exception skips it.
                    AppSession.RaiseEvent_onInventoryTransferLogEntriesSaved(lstTransferLog);
                }
                catch (Exception ex)
                {
                    bool bHasTran = tran != null;
                    if (bHasTran)
                        tran.Rollback();

                    con.Close();

                    throw ex;
                }
               
                
            }
            return b;
        }
        #endregion
        #region Load Log
        /// <summary>
        /// Unlike the other overload, this one keeps Quantity's sign as given and sets
        /// ComputedQuantity to FinalItemQuantity; Save overwrites Quantity right after calling it.
        /// </summary>
        private void LogInventoryTransfer(borOfflineInventory borOffInv, int DetailID = 0)
        {
            htTransferLog = new Hashtable();
            htTransferLog.Add("ItemID", borOffInv.ItemID);
            htTransferLog.Add("Quantity", borOffInv.Quantity);
            htTransferLog.Add("StoreID", MELDADEX.APP.Core.Shared.ApplicationSession.Configuration.StoreID);
            htTransferLog.Add("CashierID", borOffInv.CashierID);
            htTransferLog.Add("ReasonCodeID", borOffInv.ReasonCodeID);
            htTransferLog.Add("Type", (int)InventoryTransferType.StockAdjust);
            htTransferLog.Add("Cost", borOffInv.Cost);
            htTransferLog.Add("DetailID", DetailID);
            htTransferLog.Add("ComputedQuantity", borOffInv.FinalItemQuantity);
        }
        #endregion
        #region Load SaveBorOff
        /// <summary>
        /// Copies the record into a new htOfflineInv with the given DetailID; Save then overwrites
        /// Quantity before each insert.
        /// </summary>
        private void LoadSaveBorOff(borOfflineInventory borOffInv, int DetailID)
        {
            htOfflineInv = new Hashtable();
            htOfflineInv.Add("ID", borOffInv.ID);
            htOfflineInv.Add("StoreID", borOffInv.StoreID);
            htOfflineInv.Add("ItemID", borOffInv.ItemID);
            htOfflineInv.Add("DetailID", DetailID);
            htOfflineInv.Add("ReasonCodeID", borOffInv.ReasonCodeID);
            htOfflineInv.Add("Quantity", borOffInv.Quantity);
            htOfflineInv.Add("Comment", borOffInv.Comment);
            htOfflineInv.Add("PurchaseOrderID", borOffInv.PurchaseOrderID);
            htOfflineInv.Add("Date", borOffInv.Date);
            
        }
        #endregion

        /// <summary>
        /// Returns null; this object provides no schema.
        /// </summary>
        public override DataSet GetSchema()
        {
            return null;
        }
    }
}
