/*
 * Holds what the module shares with its host process-wide: a static store configuration, an event
 * hub and a type-keyed locator. Code that saves data calls one of ApplicationSession's RaiseEvent_
 * methods, and each forwards its arguments unchanged to the subscribers of the matching event.
 * ServiceProvider.Instance hands out one object per Type, built through its public parameterless
 * constructor, under a lock so that concurrent first requests still end with a single cached
 * instance.
 */
using System;
using System.Collections.Generic;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Core.Shared.Contracts.Models;

namespace MELDADEX.APP.Core.Shared {
    /// <summary>Kind of the store database; 0 is a plain store.</summary>
    public enum StoreDatabaseType {
        /// <summary>
        /// 0 has no named member, so a plain store reads as (StoreDatabaseType)0, which is also the
        /// default of SessionConfiguration.StoreType until the host sets it.
        /// </summary>
        HQ = 1,
        Mobile = 2
    }

    /// <summary>
    /// The host's event hub: the module raises these events after it saved data; the host
    /// subscribes to them (sync to HQ or mobile stores). Raising with no subscriber does nothing.
    /// </summary>
    public class ApplicationSession {
        /// <summary>
        /// The static Configuration holds one instance for the whole process, so setting StoreType
        /// or StoreID changes it for every ApplicationSession and every caller.
        /// </summary>
        public class SessionConfiguration {
            public StoreDatabaseType StoreType { get; set; }
            public int StoreID { get; set; }
        }

        /// <summary>Store settings given by the host.</summary>
        public static SessionConfiguration Configuration { get; } = new SessionConfiguration();

        /// <summary>
        /// Handlers run synchronously on the raising thread, in subscription order. An exception
        /// from one handler stops the rest and propagates out of the RaiseEvent_ call to the code
        /// that saved the data.
        /// </summary>
        public event Action<IEnumerable<IInventoryTransferLog>> onInventoryTransferLogEntriesSaved;
        public event Action<IOrderReceipt> OnOrderReceiptCreated;
        /// <summary>
        /// The arguments arrive in the order items, columns, storeId, exactly as
        /// RaiseEvent_OnItemPricesListSavedAfter receives them.
        /// </summary>
        public event Action<List<IItemPrices>, Dictionary<string, bool>, int> OnItemPricesListSavedAfter;
        public event Action<IItemPrices, Dictionary<string, bool>, int> OnItemPricesSavedAfter;
        public event Action<Guid> onOfflineInvDeletedAfter;
        public event Action<IEnumerable<ICostAdjustment>> onPOD_OrderEntryCostAdjustmentEditedAfter;
        public event Action<IEnumerable<ICostAdjustment>> onPOD_ReceiptEntryCostAdjustmentEditedAfter;
        /// <summary>
        /// Unlike the two POD cost events, this one also carries a store ID.
        /// </summary>
        public event Action<IEnumerable<ICostAdjustment>, int> onItemCostAdjustmentEditedAfter;
        public event Action<BatchModel> onOpeningAmountsEdited;
        public event Action<BatchModel> onClosingAmountsEdited;
        public event Action<BatchModel> OnBatchUpdatedAfterXAndZReports;

        public void RaiseEvent_onInventoryTransferLogEntriesSaved(IEnumerable<IInventoryTransferLog> logs) {
            // The ?. reads the delegate once, so a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            onInventoryTransferLogEntriesSaved?.Invoke(logs);
        }

        public void RaiseEvent_OnOrderReceiptCreated(IOrderReceipt receipt) {
            OnOrderReceiptCreated?.Invoke(receipt);
        }

        public void RaiseEvent_OnItemPricesListSavedAfter(List<IItemPrices> items, Dictionary<string, bool> columns, int storeId) {
            // The list and dictionary are passed by reference, so a handler that changes them
            // changes the caller's objects.
            OnItemPricesListSavedAfter?.Invoke(items, columns, storeId);
        }

        public void RaiseEvent_OnItemPricesSavedAfter(IItemPrices item, Dictionary<string, bool> columns, int storeId) {
            OnItemPricesSavedAfter?.Invoke(item, columns, storeId);
        }

        public void RaiseEvent_onOfflineInvDeletedAfter(Guid syncGuid) {
            onOfflineInvDeletedAfter?.Invoke(syncGuid);
        }

        public void RaiseEvent_onPOD_OrderEntryCostAdjustmentEditedAfter(IEnumerable<ICostAdjustment> costs) {
            onPOD_OrderEntryCostAdjustmentEditedAfter?.Invoke(costs);
        }

        public void RaiseEvent_onPOD_ReceiptEntryCostAdjustmentEditedAfter(IEnumerable<ICostAdjustment> costs) {
            onPOD_ReceiptEntryCostAdjustmentEditedAfter?.Invoke(costs);
        }

        public void RaiseEvent_onItemCostAdjustmentEditedAfter(IEnumerable<ICostAdjustment> costs, int storeId) {
            onItemCostAdjustmentEditedAfter?.Invoke(costs, storeId);
        }

        public void RaiseEvent_onOpeningAmountsEdited(BatchModel batch) {
            onOpeningAmountsEdited?.Invoke(batch);
        }

        public void RaiseEvent_onClosingAmountsEdited(BatchModel batch) {
            onClosingAmountsEdited?.Invoke(batch);
        }

        public void RaiseEvent_OnBatchUpdatedAfterXAndZReports(BatchModel batch) {
            OnBatchUpdatedAfterXAndZReports?.Invoke(batch);
        }
    }

    /// <summary>The host's service locator: one shared instance per type, made on first request.</summary>
    public class ServiceProvider {
        /// <summary>
        /// Keyed by the exact requested Type, so asking for a base class and then for a derived
        /// class yields two separate instances.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// The cache lives as long as this instance, so every object created through it stays alive
        /// for the process and is never disposed by the locator.
        /// </summary>
        public static ServiceProvider Instance { get; } = new ServiceProvider();

        public object GetObject(Type type) {
            // Locking the dictionary covers both lookup and insert. Without it, two threads asking
            // for a new type could each create an instance, and the second Add would throw.
            lock (services) {
                object service;
                if (!services.TryGetValue(type, out service)) {
                    // Needs a public parameterless constructor, otherwise Activator throws,
                    // nothing is cached and the next request tries again. Interfaces and abstract
                    // types throw here too.
                    service = Activator.CreateInstance(type);
                    services.Add(type, service);
                }
                // Returned as object, so callers cast to the Type they asked for.
                return service;
            }
        }
    }
}
