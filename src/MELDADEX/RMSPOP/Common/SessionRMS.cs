/*
 * Holds the RMS session's user and gives the database name of the inherited connection string;
 * recStore carries the current store's address and settings.
 */
using System;
using System.Data.SqlClient;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>Session of the RMS host: the logged-in user; store, texts and connection string come from SessionApp.</summary>
    public class SessionRMS : SessionApp {
        public int UserID { get; set; }

        /// <summary>
        /// A new ConnectionParam is built on every read from the current ConnectionString, so it
        /// follows later changes to the session.
        /// </summary>
        public ConnectionParam ConnectionParam {
            get { return new ConnectionParam(ConnectionString); }
        }
    }

    /// <summary>Parts of the session's connection string.</summary>
    public class ConnectionParam {
        public ConnectionParam(string connectionString) {
            // A null connection string is read as empty, which gives an empty InitialCatalog
            // instead of an exception. For example, "Data Source=srv;Initial Catalog=Shop" gives
            // Database "Shop".
            Database = new SqlConnectionStringBuilder(connectionString ?? string.Empty).InitialCatalog;
        }

        public string Database { get; private set; }
    }

    /// <summary>The current RMS store and its configuration.</summary>
    public class recStore : recBase {
        public recStore() {
            // A new recStore starts with an empty recAddress, so its address fields can be read
            // without a null check.
            Address = new recAddress();
        }

        public string Name { get; set; }
        public recAddress Address { get; set; }
        public TaxSystemEnum TaxSystem { get; set; }
        public CostUpdateMethodEnum CostUpdateMethod { get; set; }
        public bool UseLandedCost { get; set; }
        public bool IsHQControlled { get; set; }
        public bool IsUnidoseEnabled { get; set; }
        public bool SerialNumberUnique { get; set; }
        public bool SerialNumber_RequireSerialNumberWhenReceivingInventory { get; set; }
        public bool PurchaseOrder_UpdateSupplierCostAndTaxRateFromPurchaseOrder { get; set; }
        public bool ReasonCode_ReasonCodeRequiredOnManualInventoryAdjustments { get; set; }
    }
}
