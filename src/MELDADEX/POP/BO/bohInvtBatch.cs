/*
 * Holds the settings for one batch run: a task and a filter query fixed at construction and
 * exposed read-only, plus public fields that callers set directly.
 */
using System;

using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO
{
    public class bohInvtBatch : bohBase
    {
        private boInvtWkshTask _task;
        public bool ManualUpdate;
        public int UpdateMode;
        public bool DoNotOrder;

        private MELDADEX.RMSPOP.DB.rrFilterQuery _query;

        public int   PurchTaxID;
        public int   UOMID;
        public int   PurchUOMID;
        public int   PurchUOMID1;
        public int   PurchUOMID2;
        public int   PurchUOMID3;
        public double  PurchUOMQty1;
        public double  PurchUOMQty2;
        public double  PurchUOMQty3;
        public int   PurchaseUOM;
        public int   SupplierID;
        /// <summary>
        /// Set once, when the instance is created, to the local date at midnight and never changed.
        /// WorkDate therefore keeps the same day even if the run crosses midnight.
        /// </summary>
        private DateTime _workDate = DateTime.Today;

        /// <summary>
        /// Stores both references as given, without checking them for null.
        /// </summary>
        public bohInvtBatch(boInvtWkshTask task, MELDADEX.RMSPOP.DB.rrFilterQuery query)
        {
            _task = task;
            _query = query;
        }

        public boInvtWkshTask Task
        {
            get { return _task; }
        }

        public MELDADEX.RMSPOP.DB.rrFilterQuery Query
        {
            get { return _query; }
        }

        public DateTime WorkDate
        {
            get { return this._workDate; }
        }
    }
}
