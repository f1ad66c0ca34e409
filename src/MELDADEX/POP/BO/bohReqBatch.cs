/*
 * Holds the settings for one requisition batch: the order date, how items and suppliers are
 * picked, a filter query, a date range, a supplier ID and two flags. The selection modes can only
 * be set through a constructor, and the StartDate, EndDate and SupplierID setters check them, so a
 * value given while the mode does not fit is dropped without notice. The mode therefore decides
 * which of the later settings take effect.
 */
using System;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using System.Windows.Forms;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.APP.Resources;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
    public class bohReqBatch : bohBase
    {
        #region fields

        private int id = 0;
        private DateTime orderDate;
        /// <summary>
        /// With these defaults the item date range has no bound until a setter accepts a value.
        /// </summary>
        private DateTime startDate = DateTime.MinValue;
        private DateTime endDate = System.DateTime.MaxValue;
        private ReqWkshItemSelect itemSelect;
        private ReqWkshSupplierSelect supplierSelect;
        /// <summary>
        /// Stays 0 unless the supplier mode is Specify_Supplier when SupplierID is set.
        /// </summary>
        private int supplierID;
        private bool includeOpenOrders = false;
        private bool calculateItemMovement = true;
        private rrFilterQuery query;
        /// <summary>
        /// Keeps the enum default unless the five-argument constructor is used.
        /// </summary>
        private PurchaseOrderType requisitionType;
        #endregion fields

        /// <summary>
        /// Picks all items and all suppliers and leaves the query null, so the date range and
        /// SupplierID setters ignore every value given to them.
        /// </summary>
        public bohReqBatch(DateTime orderDate)
        {
            this.orderDate = orderDate;
            this.itemSelect = ReqWkshItemSelect.All_Items;
            this.supplierSelect = ReqWkshSupplierSelect.All_Suppliers;
        }

        /// <summary>
        /// Runs the four-argument constructor first, then records the requisition type.
        /// </summary>
        public bohReqBatch(DateTime orderDate, ReqWkshItemSelect itemsel, ReqWkshSupplierSelect suplsel, rrFilterQuery query, PurchaseOrderType requitionType) : this(orderDate, itemsel, suplsel, query) 
        {
            this.requisitionType = requitionType;
        }

        public bohReqBatch(DateTime orderDate, ReqWkshItemSelect itemsel, ReqWkshSupplierSelect suplsel, rrFilterQuery query)
        {
            this.orderDate = orderDate;
            this.itemSelect = itemsel;
            this.supplierSelect = suplsel;
            this.query = query;
        }

        public int ID
        {
            get
            {
                return this.id;
            }
        }

        public DateTime OrderDate
        {
            get
            {
                return this.orderDate;
            }
        }

        public ReqWkshItemSelect ItemSelect
        {
            get
            {
                return this.itemSelect;
            }
        }

        public ReqWkshSupplierSelect SupplierSelect
        {
            get
            {
                return this.supplierSelect;
            }
        }

        public rrFilterQuery Query
        {
            get
            {
                return this.query;
            }
        }

        public PurchaseOrderType RequsitionType
        {
            get
            {
                return this.requisitionType;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
            set
            {
                // Under any other item mode the value is dropped, so StartDate stays at
                // DateTime.MinValue.
                if (this.itemSelect == ReqWkshItemSelect.Use_Item_Date_Range)
                {
                    this.startDate = value;
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return this.endDate;
            }
            set
            {
                // Use_Last_Item_Update_Date accepts only an end bound; for example, with that
                // mode, setting StartDate is ignored while setting EndDate takes effect.
                if (this.itemSelect == ReqWkshItemSelect.Use_Item_Date_Range || this.itemSelect == ReqWkshItemSelect.Use_Last_Item_Update_Date)
                {
                    this.endDate = value;
                }
            }
        }

        public int SupplierID
        {
            get
            {
                return this.supplierID;
            }
            set
            {
                // Under All_Suppliers, setting SupplierID to 42 leaves it at 0.
                if (this.supplierSelect == ReqWkshSupplierSelect.Specify_Supplier)
                {
                    this.supplierID = value;
                }
            }
        }

        public bool IncludeOpenOrders
        {
            get
            {
                return this.includeOpenOrders;
            }
            set
            {
                this.includeOpenOrders = value;
            }
        }

        public bool CalculateItemMovement
        {
            get
            {
                return this.calculateItemMovement;
            }
            set
            {
                this.calculateItemMovement = value;
            }
        }

        /// <summary>
        /// Unlike the guarded setters, this takes any value, including null.
        /// </summary>
        public recSupplierPO supplierInfo { get; set; }
    }
}
