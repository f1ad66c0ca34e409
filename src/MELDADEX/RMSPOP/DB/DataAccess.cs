using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.RMSPOP.DB {
    /// <summary>Data access to the RMS host database (BusinessRule.DbRms).</summary>
    public class DataAccess {
        private readonly SessionRMS session;
        private readonly RecordAccess record;
        private readonly DOAccess dataObjects;
        private readonly GWAccess gateway;

        public DataAccess(SessionRMS session) {
            this.session = session;
            this.record = new RecordAccess(this);
            this.dataObjects = new DOAccess(this);
            this.gateway = new GWAccess(this);
        }

        public SessionRMS Session {
            get { return session; }
        }

        public RecordAccess Record {
            get { return record; }
        }

        public DOAccess DO {
            get { return dataObjects; }
        }

        public GWAccess GW {
            get { return gateway; }
        }

        /// <summary>True when the database holds a table of that name.</summary>
        public static bool TableExists(string connectionString, string tableName) {
            object count = SqlHelper.ExecuteScalar(connectionString, CommandType.Text,
                "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@name",
                new SqlParameter("@name", tableName));
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>The number of rows of table, other than the row ownId, whose column holds code.</summary>
        public int CheckTableCode(string table, string column, object code, SqlConnection cn, SqlTransaction tr, int ownId) {
            throw new NotImplementedException();
        }

        /// <summary>True when no row of table (within filter) refers to id in any of columns.</summary>
        public bool TestRelation(SqlConnection cn, string table, string filter, int id, params string[] columns) {
            throw new NotImplementedException();
        }

        /// <summary>Single RMS rows as records; keyed lookups take a mode (0 = by ID, else by code).</summary>
        public class RecordAccess {
            private readonly DataAccess owner;

            internal RecordAccess(DataAccess owner) {
                this.owner = owner;
            }

            public recItem GetItem(int id, bool inactive, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public recItem GetItem(string itemLookupCode, bool inactive, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public int GetItemCount(string itemLookupCode, bool inactive, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public recSupplier GetSupplier(object key, int mode, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public recCashier GetCashier(int id) {
                throw new NotImplementedException();
            }

            public recLookup GetDepartment(object key, int mode, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public recLookup GetCategory(object key, int mode, SqlConnection cn) {
                throw new NotImplementedException();
            }

            public recCustomer GetCustomer(object key, int mode) {
                throw new NotImplementedException();
            }

            public recShippingAddress GetShippingAddressById(int id) {
                throw new NotImplementedException();
            }

            public recItemClass GetItemClass(int id) {
                throw new NotImplementedException();
            }

            public recItemClass GetItemClass(object key, int mode, SqlConnection cn) {
                throw new NotImplementedException();
            }
        }

        /// <summary>Command objects on RMS tables.</summary>
        public class DOAccess {
            private readonly CommandGMROI commandGMROI;
            private readonly CommandItem commandItem;
            private readonly CommandOfflineInv commandOfflineInv;

            internal DOAccess(DataAccess owner) {
                this.commandGMROI = new CommandGMROI(owner);
                this.commandItem = new CommandItem(owner);
                this.commandOfflineInv = new CommandOfflineInv(owner);
            }

            public CommandGMROI CommandGMROI {
                get { return commandGMROI; }
            }

            public CommandItem CommandItem {
                get { return commandItem; }
            }

            public CommandOfflineInv CommandOfflineInv {
                get { return commandOfflineInv; }
            }
        }

        /// <summary>Lists and checks over RMS tables.</summary>
        public class GWAccess {
            private readonly DataAccess owner;

            internal GWAccess(DataAccess owner) {
                this.owner = owner;
            }

            /// <summary>Tables ItemTax and Tax.</summary>
            public DataSet ItemTaxList() {
                return SqlHelper.ExecuteDataset(owner.Session.ConnectionString, CommandType.Text,
                    "SELECT * FROM [ItemTax]; SELECT * FROM [Tax]");
            }

            /// <summary>0 when the serial number is free for the item in that direction.</summary>
            public int SerialNumberCheckAvailable(int itemId, string serialNumber, string serialNumber2, string serialNumber3, bool incoming, SqlConnection cn, SqlTransaction tr = null) {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>Item purchasing panels (GMROI).</summary>
    public class CommandGMROI {
        private readonly DataAccess owner;

        internal CommandGMROI(DataAccess owner) {
            this.owner = owner;
        }

        /// <summary>Tables ItemInv, ItemSupplier, ItemCost, SaleHistory, OrderHistory, KPIData.</summary>
        public DataSet GetGMROIData(SqlConnection cn, int itemId, int purchaseOrderId, TaxSystemEnum taxSystem, int supplierId, GMROIViewOption viewOption) {
            throw new NotImplementedException();
        }
    }

    public class CommandItem {
        private readonly DataAccess owner;

        internal CommandItem(DataAccess owner) {
            this.owner = owner;
        }

        /// <summary>Inserts an InventoryTransferLog row; returns its ID.</summary>
        public int InsertInventoryTransferLog(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }
    }

    /// <summary>Offline inventory (InventoryOffline) and its item quantities.</summary>
    public class CommandOfflineInv {
        private readonly DataAccess owner;

        internal CommandOfflineInv(DataAccess owner) {
            this.owner = owner;
        }

        public DataSet SelectOfflineInv(SqlConnection cn, int id) {
            throw new NotImplementedException();
        }

        public DataSet SelectItemQuantity(SqlConnection cn, int offlineId) {
            throw new NotImplementedException();
        }

        public int UpdateItemQuantity(SqlTransaction tr, int itemId, double quantity) {
            throw new NotImplementedException();
        }

        public int UpdateSerialStatus(SqlTransaction tr, int serialId, int status) {
            throw new NotImplementedException();
        }

        public int InsertOfflineInv(SqlTransaction tr, Hashtable values) {
            throw new NotImplementedException();
        }

        public void DeleteInventoryOffline(SqlTransaction tr, int id) {
            throw new NotImplementedException();
        }

        public int UpdatePurchaseOrderID(SqlTransaction tr, int id, int purchaseOrderId) {
            throw new NotImplementedException();
        }
    }
}
