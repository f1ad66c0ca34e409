/*
 * Adds one item to an inventory worksheet and applies the batch's pending change to it. LoadByID
 * rejects an item the worksheet already holds, reads the item's data and passes the first row to
 * ApplyItemRow. ApplyItemRow copies the row into a new worksheet item and seeds each "New" column
 * from its current value. Unless the batch is a manual update, it then overwrites the "New" values
 * according to the batch task and saves the item.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.BO;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMS.BO;
using MELDADEX.RMS.DB;

internal class InventoryWorksheetLoader
{
    private InventoryWorksheetLoader() { }

    public static bool LoadByID(boInvtWksh bo, int itemID )
    {
        //Load returns true if itemID already exists in the PO 
        bool result;
        // A true result means a duplicate, so the method throws instead of returning.
        if (bo.Items.Load(itemID))
        {
            throw new ValidationException(((SessionRMS)bo.BRule.Session).TextRms["MSG_VAL_DUPLICATE"]);
        }
        else
        {
            result = false;
            using (SqlConnection cn = new SqlConnection(((SessionRMS)bo.BRule.Session).ConnectionString))
            {
                cn.Open();

                DataSet ds = bo.doInvtWksh.LoadItem(itemID, cn);

                // An empty result set leaves the result false and adds no item.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row of the first table is used; any other rows are ignored.
                    result = InventoryWorksheetLoader.ApplyItemRow(bo, ds.Tables[0].Rows[0]);
                }
            }

        }
        return result;
    }

    /// <summary>
    /// Returns false when no new item can be added. Otherwise it returns the result of saving the
    /// item list.
    /// </summary>
    internal static bool ApplyItemRow(boInvtWksh bo, DataRow r)
    {
        bool result;
        if (!bo.Items.AddNew())
        {
            result = false;
        }
        else
        {
            boInvtWksh.borInvtItem item = bo.Items.Current;
            item.Row.BeginEdit();
            item.Row["ID"] = r["ID"];
            item.Row["LastUpdated"] = r["LastUpdated"];
            item.Row["ItemLookupCode"] = r["ItemLookupCode"];
            item.Row["ItemType"] = r["ItemType"];
            item.Row["Description"] = r["Description"];
            item.Row["DepartmentID"] = r["DepartmentID"];
            item.Row["DepartmentCode"] = r["DepartmentCode"];
            item.Row["DepartmentName"] = r["DepartmentName"];
            item.Row["CategoryID"] = r["CategoryID"];
            item.Row["CategoryCode"] = r["CategoryCode"];
            item.Row["CategoryName"] = r["CategoryName"];
            item.Row["BinLocation"] = r["BinLocation"];
            item.Row["Cost"] = r["Cost"];
            item.Row["Price"] = r["Price"];
            item.Row["TaxID"] = r["TaxID"];
            item.Row["ReorderPoint"] = r["ReorderPoint"];
            item.Row["RestockLevel"] = r["RestockLevel"];
            item.Row["SupplierID"] = r["SupplierID"];
            item.Row["DoNotOrder"] = r["DoNotOrder"];
            // Each "New" column starts equal to the current value, so a task that leaves a field
            // alone shows no change for it.
            item.Row["DoNotOrderNew"] = r["DoNotOrder"];
            // When ID2 is null, the tax group and unit-of-measure pairs are not copied and keep
            // whatever AddNew gave them.
            if (!Convert.IsDBNull(r["ID2"]))
            {
                item.Row["TaxGroupID"] = r["TaxGroupID"];
                item.Row["TaxGroupIDNew"] = r["TaxGroupID"];
                item.Row["UnitOfMeasure"] = r["UnitOfMeasure"];
                item.Row["UnitOfMeasureNew"] = r["UnitOfMeasure"];
                item.Row["PurchaseUOM"] = r["PurchaseUOM"];
                item.Row["PurchaseUOMNew"] = r["PurchaseUOM"];
                item.Row["PurchUOMID1"] = r["PurchUOMID1"];
                item.Row["PurchUOMID1New"] = r["PurchUOMID1"];
                item.Row["PurchQtyUOM1"] = r["PurchQtyUOM1"];
                item.Row["PurchQtyUOM1New"] = r["PurchQtyUOM1"];
                item.Row["PurchUOMID2"] = r["PurchUOMID2"];
                item.Row["PurchUOMID2New"] = r["PurchUOMID2"];
                item.Row["PurchQtyUOM2"] = r["PurchQtyUOM2"];
                item.Row["PurchQtyUOM2New"] = r["PurchQtyUOM2"];
                item.Row["PurchUOMID3"] = r["PurchUOMID3"];
                item.Row["PurchUOMID3New"] = r["PurchUOMID3"];
                item.Row["PurchQtyUOM3"] = r["PurchQtyUOM3"];
                item.Row["PurchQtyUOM3New"] = r["PurchQtyUOM3"];
            }
            // Runs after the copy and before the task branch, so the task logic works on synced
            // purchase UOM IDs.
            item.SyncPurchUOMIDNew();
            bohInvtBatch act = bo.Batch;
            // A manual-update batch skips every automatic change below and saves the copied values
            // as they are.
            if (!act.ManualUpdate)
            {
                boInvtWkshTask task = act.Task;
                if (task != boInvtWkshTask.Tax)
                {
                    if (task != boInvtWkshTask.PurchUOM)
                    {
                        if (task != boInvtWkshTask.ItemUOM)
                        {
                            // A task that matches none of the four branches changes no value.
                            if (task == boInvtWkshTask.DoNotOrder)
                            {
                                item.DoNotOrderNew = act.DoNotOrder;
                            }
                        }
                        else
                        {
                            // The purchasing values are reset first, then slots 0 through 3 are
                            // refilled from the batch. Slot 0 gets only the batch UOMID and no
                            // quantity.
                            item.ResetPurchasing();
                            item.SetPurchUOMID(0, act.UOMID);
                            item.SetPurchUOMID(1, act.PurchUOMID1);
                            item.SetPurchUOMQty(1, act.PurchUOMQty1);
                            item.SetPurchUOMID(2, act.PurchUOMID2);
                            item.SetPurchUOMQty(2, act.PurchUOMQty2);
                            item.SetPurchUOMID(3, act.PurchUOMID3);
                            item.SetPurchUOMQty(3, act.PurchUOMQty3);
                            item.SetPurchaseUOM(act.PurchaseUOM);
                        }
                    }
                    else
                    {
                        int updateMode = act.UpdateMode;
                        // Modes 0 and 1 share a call that differs only in its last flag, which is
                        // true for mode 0. Mode 2 clears matches of the first purchase UOM, mode
                        // -1 sets the purchase UOM to 0, and any other mode does nothing.
                        if (updateMode == 0 || updateMode == 1)
                        {
                            item.ApplyPurchUom(act.PurchUOMID1, act.PurchUOMQty1, act.UpdateMode == 0);
                        }
                        else if (updateMode == 2)
                        {
                            item.ClearPurchUomMatches(act.PurchUOMID1);
                        }
                        else if (updateMode == -1)
                        {
                            item.SetPurchaseUOM(0);
                        }
                    }
                }
                else
                {
                    item.PurchTaxIDNew = act.PurchTaxID;
                }
            }
            // EndEdit must come before Save so the edited row is committed locally first.
            item.Row.EndEdit();
            result = bo.Items.Save();
        }
        return result;
    }
}
