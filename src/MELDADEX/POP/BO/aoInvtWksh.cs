/*
 * Adds items to an inventory maintenance worksheet and applies the current batch task to each new
 * row. The ID overload rejects items already on the worksheet and loads the item's data row
 * through the business object's data object. It then passes that row to the row overload. The row
 * overload copies the current values into both the plain and the New columns. Then, unless the
 * batch is set for manual update, it changes the New values from the batch settings and saves the
 * row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;

namespace MELDADEX.POP.BO
{
	internal class aoInvtWksh
	{
        private aoInvtWksh() {}

        /// <summary>
        /// Add item to Inventory Maintenance task worksheet.
        /// 
        /// Boolean return value is used to determine if ID passed was 
        /// valid and can be added to worksheet.
        /// </summary>
        /// <param name="bo">The business object instance BO.</param>
        /// <param name="ID">The item ID to add to worksheet.</param>
        /// <returns>TRUE if ID for item is valid.  FALSE if invalid ID.</returns>
        public static bool AddItem(boInvtWksh bo, int ID)
        {
            // Load returning true means the item is already on the worksheet, so a duplicate
            // raises a validation error instead of returning false.
            if (bo.Items.Load(ID))
            {
                throw new ValidationException(bo.BRule.Session.TextRms["MSG_VAL_DUPLICATE"]);                
            }
            else
            {
                bool res = false;

                using (SqlConnection cn = new SqlConnection(bo.BRule.Session.ConnectionString))
                {
                    cn.Open();

                    DataSet ds = bo.DO.LoadItem(ID, cn);

                    // An ID with no matching row leaves res false, which is how the caller learns
                    // the ID is invalid.
                    if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                    {
                        res = AddItem(bo, ds.Tables[0].Rows[0]);
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Add item to Inventory Maintenance task worksheet.
        /// 
        /// Boolean return value is used to determine if the item
        /// can be added to worksheet.
        /// </summary>
        /// <param name="bo">The business object instance BO.</param>
        /// <param name="dr">The data row for item to add to worksheet.</param>
        /// <returns>TRUE if the item was added.  FALSE otherwise.</returns>
        internal static bool AddItem(boInvtWksh bo, DataRow dr)
		{
			if (!bo.Items.Init())
				return false;

			boInvtWksh.borInvtItem item = bo.Items.Current;
            
			item.Rec.BeginEdit();
            
			item.Rec["ID"]					= dr["ID"];
			item.Rec["LastUpdated"]			= dr["LastUpdated"];
			item.Rec["ItemLookupCode"]		= dr["ItemLookupCode"];
			item.Rec["ItemType"]			= dr["ItemType"];
			item.Rec["Description"]			= dr["Description"];
			item.Rec["DepartmentID"]		= dr["DepartmentID"];
			item.Rec["DepartmentCode"]		= dr["DepartmentCode"];
			item.Rec["DepartmentName"]		= dr["DepartmentName"];
			item.Rec["CategoryID"]			= dr["CategoryID"];
			item.Rec["CategoryCode"]		= dr["CategoryCode"];
			item.Rec["CategoryName"]		= dr["CategoryName"];
			item.Rec["BinLocation"]			= dr["BinLocation"];
			item.Rec["Cost"]				= dr["Cost"];
			item.Rec["Price"]				= dr["Price"];
			item.Rec["TaxID"]				= dr["TaxID"];
            item.Rec["ReorderPoint"]		= dr["ReorderPoint"];
            item.Rec["RestockLevel"]		= dr["RestockLevel"];
            item.Rec["SupplierID"]			= dr["SupplierID"];
			item.Rec["DoNotOrder"]			= dr["DoNotOrder"];
			// Each New column starts equal to its current value, so a task that changes nothing
			// leaves no net difference between them.
			item.Rec["DoNotOrderNew"]		= dr["DoNotOrder"];

            // When ID2 is null, the tax group and purchase unit columns are not copied and keep
            // whatever values Init gave them.
            if (!Convert.IsDBNull(dr["ID2"]))
            {
                item.Rec["TaxGroupID"]          = dr["TaxGroupID"];
                item.Rec["TaxGroupIDNew"]       = dr["TaxGroupID"];
                item.Rec["UnitOfMeasure"]       = dr["UnitOfMeasure"];
                item.Rec["UnitOfMeasureNew"]    = dr["UnitOfMeasure"];
                item.Rec["PurchaseUOM"]         = dr["PurchaseUOM"];
                item.Rec["PurchaseUOMNew"]      = dr["PurchaseUOM"];
                item.Rec["PurchUOMID1"]         = dr["PurchUOMID1"];
                item.Rec["PurchUOMID1New"]      = dr["PurchUOMID1"];
                item.Rec["PurchQtyUOM1"]        = dr["PurchQtyUOM1"];
                item.Rec["PurchQtyUOM1New"]     = dr["PurchQtyUOM1"];
                item.Rec["PurchUOMID2"]         = dr["PurchUOMID2"];
                item.Rec["PurchUOMID2New"]      = dr["PurchUOMID2"];
                item.Rec["PurchQtyUOM2"]        = dr["PurchQtyUOM2"];
                item.Rec["PurchQtyUOM2New"]     = dr["PurchQtyUOM2"];
                item.Rec["PurchUOMID3"]         = dr["PurchUOMID3"];
                item.Rec["PurchUOMID3New"]      = dr["PurchUOMID3"];
                item.Rec["PurchQtyUOM3"]        = dr["PurchQtyUOM3"];
                item.Rec["PurchQtyUOM3New"]     = dr["PurchQtyUOM3"];
            }
			// InitPurchUOMID runs after the unit columns are filled and before the batch task
			// below changes them.
			item.InitPurchUOMID();

			bohInvtBatch batch	= bo.Batch;

			// With ManualUpdate set, no task is applied and the New values stay equal to the
			// current ones.
			if (!batch.ManualUpdate)
			{
				switch (batch.Task)
				{
					case boInvtWkshTask.DoNotOrder:

						item.DoNotOrderNew				= batch.DoNotOrder;

						break;

					case boInvtWkshTask.Tax:

						item.PurchTaxIDNew				= batch.PurchTaxID;

						break;

					case boInvtWkshTask.PurchUOM:      
               
						switch (batch.UpdateMode)
						{
							// Reset passes 0 to SetPurchUOM.
							case boPurchUOMOnly.Reset:

								item.SetPurchUOM(0);

								break;

							case boPurchUOMOnly.Add:
							// Add and OverWrite share one call; its last argument is true only for
							// Add.
							case boPurchUOMOnly.OverWrite:

								item.AddPurchUOM(batch.PurchUOMID1, batch.PurchUOMQty1, batch.UpdateMode == boPurchUOMOnly.Add);

								break;

							case boPurchUOMOnly.Delete:

								item.DelPurchUOM(batch.PurchUOMID1);

								break;
						}

						break;

					case boInvtWkshTask.ItemUOM:

						// The units are cleared first. Then the base unit goes in slot 0 and three
						// purchase units with their quantities go in slots 1 to 3, and only after
						// that is the purchase unit chosen.
						item.ClearUOM();
						item.SetPurchUOMID(0, batch.UOMID);
						item.SetPurchUOMID(1, batch.PurchUOMID1);
						item.SetPurchUOMQty(1, batch.PurchUOMQty1);
						item.SetPurchUOMID(2, batch.PurchUOMID2);
						item.SetPurchUOMQty(2, batch.PurchUOMQty2);
						item.SetPurchUOMID(3, batch.PurchUOMID3);
						item.SetPurchUOMQty(3, batch.PurchUOMQty3);
						item.SetPurchUOM(batch.PurchaseUOM);

						break;
				}
			}

			item.Rec.EndEdit();

			return bo.Items.Save();
		}
	}
}
