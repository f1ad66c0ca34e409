/*
 * Keeps one purchase or transfer order in the inherited Storage DataSet, wrapped by a current
 * borOrder record and linked to a separately loaded RMS order. Loading or starting a new order
 * always calls Clear first, fills Storage through aoOrder and then selects the last table row with
 * SetCurrentRecord; loading by ID or number then also loads the RMS side. The lifecycle calls
 * (Save, Open, Ship, Release, Complete, Post, Delete) each return false when no record is selected
 * and run the record's check for that step. Save, Open, Ship, Release, Complete and Post then pass
 * the order to aoOrder; Delete calls aoOrder.DeleteOrder instead. For a foreign-currency order
 * that is not viewed in local currency, unit costs are recalculated around those aoOrder calls.
 */
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
    public partial class boOrder : boBase
    {
        /// <summary>
        /// Set each time a record is selected; Clone passes it on so the copy selects its record in
        /// the same mode.
        /// </summary>
        private boOrderEditMode orderEditMode;

        /// <summary>
        /// -1 together with a null currentRecord means no record is selected; Clear restores both.
        /// </summary>
        private int recordIndex = -1;
        private borOrder currentRecord = null;

        /// <summary>
        /// Filled by LoadRMS; LoadRMSOrderCurrent and ValidateLinkedOrderBeforeSave read its last
        /// row without going back to the database.
        /// </summary>
        private boRmsOrder rmsOrder;
        private hoBaseUOM baseUom;

        public bool IsNew { get; private set; }

        private hoItemSupplier itemSupplier;
        private hoOrderParam orderParam;
        private hoTaxCalculator taxCalculator;

        private ExtendOrder extendOrder;

        public bool SetProperty = false;

        public int StoreId = 0;
        public int ReceiptId = 0;

        /// <summary>
        /// Raised only through RaiseEventOrderReceived; with no subscribers that call does nothing.
        /// </summary>
        public event Action<boReceipt> onOrderReceived;

        /// <summary>
        /// Every helper shares the given BusinessRule. Base units of measure are loaded and
        /// currencies refreshed once here, before any order is loaded.
        /// </summary>
        internal boOrder(BusinessRule br)
            : base(br)
        {
            rmsOrder = new boRmsOrder(br);

            itemSupplier = new hoItemSupplier(br);
            orderParam = new hoOrderParam(br);
            taxCalculator = new hoTaxCalculator(br);
            baseUom = new hoBaseUOM(br);

            baseUom.Load();
            br.Shared.Currency.Refresh(true);
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares rmsOrder, the helpers, extendOrder (until
        /// it is reselected) and event subscribers with this instance. Only Storage is rebuilt, as
        /// a new DataSet of table copies. The copy's record is then rebuilt over the copied last
        /// row, and values that are not read back from that row are copied over by hand.
        /// </summary>
        public boOrder Clone()
        {
            // These lists are snapshotted before cloning so the copy ends up with its own lists
            // rather than references to this record's.
            var deletedPurchaseOrderEntries = new List<Guid>(Current.DeletedPurchaseOrderEntries);
            var DeletedPOD_OrderEntries = new List<Guid>(Current.DeletedPOD_OrderEntries);
            var receivedEntries = new List<boOrder.ReceivedEntry>(Current.ReceivedEntries.ToArray());

            boOrder copy = (boOrder)this.MemberwiseClone();
            copy.Storage = new DataSet();
            foreach (DataTable tbl in Storage.Tables)
                copy.Storage.Tables.Add(tbl.Copy());

            // This also sets CalcMode on the tax calculator, which this instance shares with the
            // copy.
            copy.SetCurrentRecord(this.RecordCount - 1, orderEditMode);
            // Totals come from the first row of the original "Order" table. If that column holds
            // DBNull, Convert.ToDecimal throws.
            copy.Current.OrderTotalAmount = Convert.ToDecimal(Storage.Tables["Order"].Rows[0]["TotalAmount"]);
            copy.Current.OrderTaxAmount = Convert.ToDecimal(Storage.Tables["Order"].Rows[0]["TotalTax"]);

            copy.Current.otherPOId = Current.otherPOId;
            copy.Current.OtherStoreId = Current.OtherStoreId;
            copy.Current.WorksheetID = Current.WorksheetID;

            //copy the value to current
            copy.Current.CostDistributionMethod = Current.CostDistributionMethod;
            copy.Current.OriginPOID = Current.OriginPOID;


            //carry over the deleted entries
            copy.Current.AddToDeletedPurchaseOrderEntrySyncGuids(deletedPurchaseOrderEntries);
            copy.Current.AddToDeletedPOD_OrderEntrySyncGuids(DeletedPOD_OrderEntries);

            // A fresh list, so entries received later on the copy do not appear on the original.
            copy.Current.ReceivedEntries = new List<ReceivedEntry>(receivedEntries);

            return copy;
        }
        public int CurrentIndex { get { return recordIndex; } }
        public boOrder.borOrder Current
        {
            get { return currentRecord; }
            set { currentRecord = value; }
        }
        public hoBaseUOM BaseUOM
        {
            get { return baseUom; }
        }

        public boRmsOrder RmsOrder
        {
            get { return rmsOrder; }
        }
        public ExtendOrder ExtendOrder { get { return extendOrder; } }


        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        bool checkInvOffRefExitFlag;
        public bool CheckInvOffRefExit { get { return checkInvOffRefExitFlag; } set { checkInvOffRefExitFlag = value; } }

        public void RaiseEventOrderReceived(boReceipt receipt)
        {
            if (onOrderReceived != null)
                onOrderReceived(receipt);
        }
        /// <summary>
        /// Throws when the RMS order is already Closed but the local order is not, which blocks
        /// saving stale data.
        /// </summary>
        public void ValidateLinkedOrderBeforeSave()
        {
            // Without a loaded RMS order the closed-status check is skipped.
            if (!LoadRMSOrderCurrent())
                return;

            if (RmsOrder.Current.Status == MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Closed && Current.OrderStatus != MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Closed)
                throw new Exception("Order has been closed from other application, click Refresh on list to update.");
        }
        /// <summary>
        /// Looks up the RMS purchase order by Current.RmsID. A missing row makes ExecuteScalar
        /// return null, which Convert.ToInt32 turns into 0; a DBNull value would throw instead.
        /// </summary>
        public int GetOtherStoreId()
        {
            int intOtherStopreId;
            string strSql = "SELECT otherstoreid FROM PURCHASEORDER  WHERE ID = @ID";

            intOtherStopreId = Convert.ToInt32(SqlHelper.ExecuteScalar(this.BRule.DbRms.Session.ConnectionString, CommandType.Text, strSql, new SqlParameter("@ID", Current.RmsID)));
            return intOtherStopreId;
        }
        /// <summary>
        /// Returns an empty string when no store matches, because Convert.ToString maps both null
        /// and DBNull to it.
        /// </summary>
        public string GetStoreCode(int intstoreId)
        {
            string strstorecode;
            string strsql = "select storecode from store where id =  @ID";

            strstorecode = Convert.ToString(SqlHelper.ExecuteScalar(this.BRule.DbRms.Session.ConnectionString, CommandType.Text, strsql, new SqlParameter("@ID", intstoreId)));

            return strstorecode;
        }
        /// <summary>
        /// Reads the value by column position from the first row of the RMS order's first table. It
        /// throws if the RMS order has not been loaded and has no rows.
        /// </summary>
        public int GetOtherPOId()
        {
            int PurchaseID = Convert.ToInt32(RmsOrder.Storage.Tables[0].Rows[0].ItemArray[25]);
            return PurchaseID;
        }

        /// <summary>
        /// Drops the selection and the item-supplier and RMS state before the base class clears
        /// shared storage.
        /// </summary>
        public override void Clear()
        {
            recordIndex = -1;
            currentRecord = null;

            itemSupplier.Clear();
            rmsOrder.Clear();
           
            base.Clear();
        }
        /// <summary>
        /// An out-of-range index leaves every field as it was and returns false. A valid index sets
        /// the tax calculator's mode by casting the edit mode's numeric value, wraps the row in a
        /// new borOrder and starts a fresh ExtendOrder, discarding the previous one.
        /// </summary>
        internal bool SetCurrentRecord(int intParam, boOrderEditMode boordereditmode)
        {
            bool recordSelected;
            if (intParam < 0 || intParam >= this.RecordCount)
            {
                recordSelected = false;
            }
            else
            {
                this.orderEditMode = boordereditmode;
                this.taxCalculator.CalcMode = (hoeTaxCalcMode)boordereditmode;
                this.currentRecord = new boOrder.borOrder(this.CurrentTable.Rows[intParam], this);
                this.recordIndex = intParam;
                this.extendOrder = new ExtendOrder();
                recordSelected = true;
            }
            return recordSelected;
        }

        /// <summary>
        /// Builds one new row for the session's store, dated today, with its source chosen by the
        /// flag. For example, passing true gives OfflineItemImport and the default gives Manual.
        /// The session must be a SessionRMS or the casts throw. The row is added and then selected
        /// as the last row in Order mode.
        /// </summary>
        public bool Init(PurchaseOrderType orderType, bool Is_ItemFrom_Offline = false, bool newRecord = false)
        {
            Clear();
            IsNew = newRecord;

            //Add new row here
            DataTable tbl = this.CurrentTable;
            DataRow row = tbl.NewRow();
            boOrder.borOrder bororder = new boOrder.borOrder(row, this);

            bororder.StoreID_ = ((SessionRMS)BRule.Session).Store.ID;
            bororder.DocType_ = orderType;
            bororder.DocSource = Is_ItemFrom_Offline ? OrderSourceType.OfflineItemImport : OrderSourceType.Manual;
            bororder.ShipTo = Format.Address(((SessionRMS)this.BRule.Session).Store.Name, null, ((SessionRMS)this.BRule.Session).Store.Address);
            bororder.DateCreatedRaw = System.DateTime.Now;
            bororder.OrderDate_ = System.DateTime.Today;
            bororder.iRequiredDate = DateTime.Today;

            tbl.Rows.Add(bororder.Row);

            return this.SetCurrentRecord(RecordCount - 1, boOrderEditMode.Order);
        }

        /// <summary>
        /// Reads the session store's row and copies columns by position. When no row exists, the
        /// recAddress comes back with its defaults.
        /// </summary>
        public recAddress GetStoreAddress()
        {
            recAddress objAddress = new recAddress();
            string strsql = "select Name, Address1, Address2, City, Country, State, Zip, PhoneNumber from store where id =  @ID";
            DataSet ds = SqlHelper.ExecuteDataset(this.BRule.DbRms.Session.ConnectionString, CommandType.Text, strsql, new SqlParameter("@ID", (this.BRule.Session as SessionRMS).Store.ID));
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                objAddress.Address1 = Convert.ToString(dr[1]);
                objAddress.Address2 = Convert.ToString(dr[2]);
                objAddress.City = Convert.ToString(dr[3]);
                objAddress.Country = Convert.ToString(dr[4]);
                objAddress.State = Convert.ToString(dr[5]);
                objAddress.Zip = Convert.ToString(dr[6]);
                objAddress.Phone = Convert.ToString(dr[7]);
            }
            return objAddress;
        }
        /// <summary>
        /// Loads an existing order, then marks its header row as Added with RmsID 0 so it is
        /// treated as a new order. Rows[0] throws if the ID loaded nothing.
        /// </summary>
        public bool InitCopy(int id, boOrderEditMode em)
        {
            Clear();

            IsNew = true;
            aoOrder.LoadOrderAndCurrency(this, id);
            DataRow dr = this.CurrentTable.Rows[0];
            dr.SetAdded();
            dr["RmsID"] = 0;
            bool isSet = this.SetCurrentRecord(this.RecordCount - 1, em);
            // Its lines and serials are new too (once the record has accepted its lines' totals), with no RMS lines.
            foreach (DataRow line in dr.GetChildRows("OrderEntry")) { line.SetAdded(); line["RmsID"] = 0; }
            // Every serial row in storage is marked Added, not just those under this header.
            foreach (DataRow serial in this.Storage.Tables["SerialEntry"].Rows) serial.SetAdded();
            return isSet;
        }
        /// <summary>
        /// Clears first, so a failed load leaves nothing selected and returns false.
        /// </summary>
        public bool Load(int ID, boOrderEditMode em)
        {
            Clear();

            aoOrder.LoadOrderAndCurrency(this, ID);
            bool isLoad = this.SetCurrentRecord(this.RecordCount - 1, em);
            // The RMS side is loaded only when a local record was found. Load by number does the
            // same.
            if (isLoad)
                this.LoadRMS(this.Current.RmsID,em);
            
            return isLoad;
        }
        public bool ViewInLocalCurrency { get { return aoOrder.ViewLocalCurrency; } set { aoOrder.ViewLocalCurrency = value; } }
        /// <summary>
        /// Selects the last loaded RMS row and, on success, copies its link and cost-distribution
        /// fields into the local record. AcceptChanges on the whole storage keeps those copies from
        /// counting as pending edits. It also accepts any other pending changes in that storage.
        /// </summary>
        public bool LoadRMS(int ID, boOrderEditMode em)
        {
            aoOrder.LoadRmsOrder(this.rmsOrder, ID);
            bool isLoad = this.rmsOrder.LoadRow(this.rmsOrder.RecordCount - 1);
            if (isLoad)
            {
                this.Current.otherPOId = RmsOrder.Current.OtherPOID;
                this.Current.OtherStoreId = RmsOrder.Current.OtherStoreID;
                this.Current.WorksheetID = RmsOrder.Current.WorksheetID;
                //copy the value from rms
                this.Current.CostDistributionMethod = RmsOrder.Current.CostDistributionMethod;
                this.Current.OriginPOID = RmsOrder.Current.OriginPOID;
                this.Current.BO.Storage.AcceptChanges();
            }
            return isLoad;
        }
        /// <summary>
        /// Reselects the last RMS row already in memory and reports whether one exists.
        /// </summary>
        public bool LoadRMSOrderCurrent()
        {
            if (rmsOrder.RecordCount > 0)
            {
                rmsOrder.LoadRow(rmsOrder.RecordCount - 1);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Same sequence as the ID overload, but looks the order up by its number.
        /// </summary>
        public bool Load(string number, boOrderEditMode em)
        {
            Clear();

            aoOrder.LoadOrderByNumber(this, number);
            bool isLoad = this.SetCurrentRecord(this.RecordCount - 1, em);
            if (isLoad)
                this.LoadRMS(this.Current.RmsID, em);
            return isLoad;
        }

        public bool CheckOrderNumber()
        {
            return currentRecord.checkOrderNum();
        }
        public Tuple<bool, string> CheckReorderPointAndRestockLevels()
        {
            return currentRecord.CheckReorderPointAndRestockLevels();
        }
        /// <summary>
        /// With saveToLC on a foreign-currency order not shown in local currency, unit costs are
        /// recalculated with (true, true) before handing off and with (false, true) afterwards.
        /// </summary>
        public bool Save(bool saveToLC = false)
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckModify();

            if (saveToLC && Current.CurrencyID != 0 && !ViewInLocalCurrency)
            {

                currentRecord.ReCalcUnitCost(true, true);
            }

            // The stored totals must be computed under Order mode. Any other mode is switched to
            // Order just long enough to copy TotalAmount and TotalTax into TotalAmount_ and
            // TotalTax_, and is then put back.
            var orderTaxCalcMode = currentRecord.TaxCalc.CalcMode;

            if (currentRecord.TaxCalc.CalcMode != hoeTaxCalcMode.Order)
            {
                currentRecord.TaxCalc.SetCalcMode(hoeTaxCalcMode.Order);

                currentRecord.TotalAmount_ = currentRecord.TotalAmount;
                currentRecord.TotalTax_ = currentRecord.TotalTax;

                //Restore previous TaxCalc mode
                if (currentRecord.TaxCalc.CalcMode != orderTaxCalcMode)
                {
                    currentRecord.TaxCalc.SetCalcMode(orderTaxCalcMode);
                }
            }
            else
            {
                currentRecord.TotalAmount_ = currentRecord.TotalAmount;
                currentRecord.TotalTax_ = currentRecord.TotalTax;
            }

            aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);

            if (saveToLC && Current.CurrencyID != 0 && !ViewInLocalCurrency)
            {
                Current.ReCalcUnitCost(false, true);
            }
            return true;
        }
        /// <summary>
        /// Checks the move to Saved and clears the placed date. Only when update is true is the
        /// foreign-currency cost recalculation done and the order handed to aoOrder before the
        /// status is set.
        /// </summary>
        public bool Open(bool update)
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckStatus(MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Saved);

            Current.SetDatePlacedNull();
            bool _PerformSaveAfterSerializedItemReceive = update;
            if (_PerformSaveAfterSerializedItemReceive)
            {
                if (Current.CurrencyID != 0 && !ViewInLocalCurrency)
                {                       
                    Current.ReCalcUnitCost(true, false);
                }                    

                aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);
            }
            aoOrder.SetOrderStatus(this, MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Saved);
            return true;
        }
        /// <summary>
        /// The placed date becomes today and the totals are copied on every call. The order is
        /// handed to aoOrder only when update is true, and the status is set to Shipped either way.
        /// </summary>
        public bool Ship(bool update)
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckStatus(MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Shipped);

            Current.SetDatePlaced(DateTime.Today);
            this.currentRecord.TotalAmount_ = this.currentRecord.TotalAmount;
            this.currentRecord.TotalTax_ = this.currentRecord.TotalTax;
            if (update)
            {
                aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);
            }
            aoOrder.SetOrderStatus(this, MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Shipped);
            return true;
        }
        /// <summary>
        /// Totals are copied up front only for new orders; the update branch copies them again
        /// after the cost recalculation and then restores the costs. The RMS side is reloaded in
        /// Order mode before the status becomes Complete.
        /// </summary>
        public bool Release(bool update)
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckModify();
            currentRecord.CheckStatus(MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Complete);

            if (IsNew)
            {
                this.currentRecord.TotalAmount_ = this.currentRecord.TotalAmount;
                this.currentRecord.TotalTax_ = this.currentRecord.TotalTax;
            }
            bool PerformSaveAfterSerializedItemReceive = update;
            if (PerformSaveAfterSerializedItemReceive)
            {
                if (Current.CurrencyID != 0 && !ViewInLocalCurrency)
                {
                    Current.ReCalcUnitCost(true, false);
                }

                this.currentRecord.TotalAmount_ = this.currentRecord.TotalAmount;
                this.currentRecord.TotalTax_ = this.currentRecord.TotalTax;
                aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);

                if (Current.CurrencyID != 0 && !ViewInLocalCurrency)
                {
                    Current.ReCalcUnitCost(false, false);
                }
            }
            this.LoadRMS(this.Current.RmsID, boOrderEditMode.Order);
            aoOrder.SetOrderStatus(this, MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Complete);
            return true;
        }
        /// <summary>
        /// With update, the order is handed to aoOrder before RecalculateTotals runs. Without it,
        /// only CalcTotal runs. Delivery quantities are completed in both cases.
        /// </summary>
        public bool Complete(boOrderPostMode mode, bool update)
        {
            if (currentRecord == null)
                return false;            
            currentRecord.CheckStatus(MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Completed);

            bool performSaveAfterSerializedItemReceive = update;
            if (performSaveAfterSerializedItemReceive)
            {
                if (Current.CurrencyID != 0 && !ViewInLocalCurrency)
                {
                    Current.ReCalcUnitCost(true, false);
                }

                aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);
                currentRecord.RecalculateTotals();
            }
            else
            {
                currentRecord.CalcTotal();
            }
            aoOrder.CompleteDeliveryQuantities(this, mode);
            return true;
        }

        /// <summary>
        /// A failed receipt-quantity check returns false before the order is handed to aoOrder or
        /// anything is posted. Otherwise totals are recalculated after the hand-off and before
        /// posting.
        /// </summary>
        public bool Post(boOrderPostMode mode)
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckPost(mode);
            if (!aoOrder.ValidateReceiptQuantities(this, mode))
            {
                return false;
            }
            aoOrder.LoadOrderByMode(this, ResultKind.Unspecified);
            this.currentRecord.RecalculateTotals();
            aoOrder.PostDelivery(this, mode);
            return true;
        }
        /// <summary>
        /// Clear runs after the delete, so nothing is selected and later lifecycle calls return
        /// false.
        /// </summary>
        public bool Delete()
        {
            if (currentRecord == null)
                return false;

            currentRecord.CheckDelete();
            aoOrder.DeleteOrder(this);
            Clear();
            return true;
        }
        /// <summary>
        /// Does nothing when no record is selected. The source order must be in Saved status, or a
        /// ValidationException naming its number is thrown. The target must have a selected record,
        /// or an ArgumentException is thrown.
        /// </summary>
        public void Copy(boOrder bo2, bool header, bool calc)
        {
            if (currentRecord == null)
                return;

            if (currentRecord.OrderStatus != MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.Saved)
                throw new ValidationException(string.Format(MELDADEX.APP.Resources.AppResource.ORDER_VALIDATION_MSG, currentRecord.Number));
            if (bo2 == null || bo2.Current == null)
                throw new ArgumentException("order");

            aoOrder.CopyOrderContents(this, bo2, header, calc);
        }
    }


}
