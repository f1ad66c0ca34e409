/*
 * Builds invoice worksheet rows from receipt and order data rows. The item methods add a worksheet
 * item and the entry methods attach a document line under one. Each follows the same steps: Init
 * on the collection, then filling Current.Rec between BeginEdit and EndEdit, then Save. Each
 * returns false when Init fails. A receipt for an item and supplier already on the worksheet does
 * not add a second item; it updates that item's average cost instead. The entry methods need a
 * non-null item, so the matching item method runs first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.POP.DB.DC;
using MELDADEX.POP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
	internal class aoInvoiceWksh
	{
        private aoInvoiceWksh() {}

        internal static bool AddReceiptItem
            (boInvoiceWksh bo, DataRow dr)
		{
            // When Load finds this item and supplier already on the worksheet, the receipt is
            // folded into its average cost and true is returned with no new row and no Save call.
            if (bo.Items.Load((int)dr["ItemID"], (int)dr["SupplierID"]))
            {
                // The base quantity is Quantity times QtyPerUOM, made positive by Math.Abs; for
                // example, -2 cases of 12 counts as 24 units at UnitCostRMS.
                bo.Items.Current.AddAvgCost
                    ( Math.Abs((double)dr["Quantity"] * (double)dr["QtyPerUOM"])
                    , (decimal)dr["UnitCostRMS"] );
                return true;
            }

            // If Init fails, no new item can be added, so the caller gets false.
            if (!bo.Items.Init())
                return false;

            boInvoiceWksh.borInvWkshItem item = 
                bo.Items.Current;            

            item.Rec.BeginEdit();
            
            item.Rec["ItemID"]              = dr["ItemID"];
            item.Rec["ItemLookupCode"]      = dr["ItemLookupCode"];
            item.Rec["ItemType"]            = dr["ItemType"];
            item.Rec["Description"]         = dr["Description"];
            item.Rec["DepartmentID"]        = dr["DepartmentID"];
            item.Rec["DepartmentCode"]      = dr["DepartmentCode"];
            item.Rec["DepartmentName"]      = dr["DepartmentName"];
            item.Rec["CategoryID"]          = dr["CategoryID"];
            item.Rec["CategoryCode"]        = dr["CategoryCode"];
            item.Rec["CategoryName"]        = dr["CategoryName"];
            item.Rec["SupplierID"]          = dr["SupplierID"];
            item.Rec["SupplierCode"]        = dr["SupplierCode"];
            item.Rec["SupplierName"]        = dr["SupplierName"];
            item.Rec["BinLocation"]         = dr["BinLocation"];
            item.Rec["Cost"]				= dr["Cost"];
			item.Rec["Price"]				= dr["Price"];

            // The first receipt's cost also goes through AddAvgCost rather than being written
            // directly, so new and existing items build their average the same way.
            item.AddAvgCost
                ( Math.Abs((double)dr["Quantity"] * (double)dr["QtyPerUOM"])
                , (decimal)dr["UnitCostRMS"] );

            item.Rec.EndEdit();

            return bo.Items.Save();
		}

        internal static bool AddReceiptEntry
            (boInvoiceWksh.borInvWkshItem item, DataRow dr)
		{
            if (item == null)
                return false;

            if (!item.Entries.Init())
                return false;

            boInvoiceWksh.borInvWkshEntry entry = 
                item.Entries.Current;

            entry.Rec.BeginEdit();

            entry.Rec["ID"]					= dr["ID"];
            entry.Rec["DocumentID"]			= dr["ReceiptID"];
            entry.Rec["DocType"]			= dr["DocType"];
            entry.Rec["DocNumber"]			= dr["Number"];
            entry.Rec["ExternalDocNo"]		= dr["SupplierDelNo"];
			entry.Rec["OrderDate"]			= dr["OrderDate"];
			entry.Rec["DatePosted"]			= dr["DatePosted"];
            entry.Rec["SupplierID"]			= dr["SupplierID"];
            entry.Rec["ItemID"]				= dr["ItemID"];
            // Only the uninvoiced part is recorded, in base units; for example, Quantity 10,
            // QtyInvoiced 4 and QtyPerUOM 6 give (10 - 4) * 6 = 36.
            entry.Rec["Quantity"]			= 
                ((double)dr["Quantity"] - (double)dr["QtyInvoiced"]) * (double)dr["QtyPerUOM"];
			entry.Rec["UnitCost"]			= dr["UnitCostInv"];

            entry.Rec.EndEdit();

            // Because && short-circuits, Save runs only when the entry's unit cost differs from
            // the item's average cost; an entry at the average cost is left unsaved and false is
            // returned.
            return entry.UnitCost != item.AvgCost && item.Entries.Save();
		}

        internal static bool AddOrderItem
            (boInvoiceWksh bo, DataRow dr)
		{
            // Unlike AddReceiptItem, this does no lookup for an existing item, so every call tries
            // to create a new worksheet item.
            if (!bo.Items.Init())
                return false;

            boInvoiceWksh.borInvWkshItem item = 
                bo.Items.Current;            

            item.Rec.BeginEdit();
            
            item.Rec["ItemID"]              = dr["ItemID"];
            item.Rec["ItemLookupCode"]      = dr["ItemLookupCode"];
            item.Rec["ItemType"]            = dr["ItemType"];
            item.Rec["Description"]         = dr["Description"];
            item.Rec["DepartmentID"]        = dr["DepartmentID"];
            item.Rec["DepartmentCode"]      = dr["DepartmentCode"];
            item.Rec["DepartmentName"]      = dr["DepartmentName"];
            item.Rec["CategoryID"]          = dr["CategoryID"];
            item.Rec["CategoryCode"]        = dr["CategoryCode"];
            item.Rec["CategoryName"]        = dr["CategoryName"];
            item.Rec["SupplierID"]          = dr["SupplierID"];
            item.Rec["SupplierCode"]        = dr["SupplierCode"];
            item.Rec["SupplierName"]        = dr["SupplierName"];
            item.Rec["CurrencyID"]          = dr["CurrencyID"];
            item.Rec["CurrencyCode"]        = dr["CurrencyCode"];
            item.Rec["BinLocation"]         = dr["BinLocation"];
            item.Rec["Cost"]                = dr["Cost"];
            item.Rec["Price"]               = dr["Price"];
            
            item.Rec.EndEdit();

            return bo.Items.Save();
		}

        /// <summary>
        /// adjcost comes from the caller and is stored as given.
        /// </summary>
        internal static bool AddOrderEntry
            (boInvoiceWksh.borInvWkshItem item, DataRow dr, decimal adjcost)
		{
            if (item == null)
                return false;

            if (!item.Entries.Init())
                return false;

            boInvoiceWksh.borInvWkshEntry entry = 
                item.Entries.Current;

            entry.Rec.BeginEdit();

            entry.Rec["ID"]					= dr["ID"];
            entry.Rec["DocumentID"]			= dr["OrderID"];
            entry.Rec["DocType"]			= dr["DocType"];
            entry.Rec["DocNumber"]			= dr["Number"];
            entry.Rec["ExternalDocNo"]		= dr["SupplierDocNo"];
			entry.Rec["OrderDate"]			= dr["OrderDate"];
            entry.Rec["SupplierID"]			= dr["SupplierID"];
            entry.Rec["ItemID"]				= dr["ItemID"];
            entry.Rec["UOMID"]				= dr["UOMID"];
            entry.Rec["UOMCode"]			= dr["UOMCode"];
            // Quantity is copied in the order's own unit of measure, with no QtyPerUOM conversion
            // as the receipt path does.
            entry.Rec["Quantity"]			= dr["Quantity"];
			entry.Rec["CurrencyID"]			= dr["CurrencyID"];
			entry.Rec["CurrencyCode"]		= dr["CurrencyCode"];
            entry.Rec["UnitCost"]			= dr["UnitCost"];
			entry.Rec["AdjCost"]			= adjcost;

            entry.Rec.EndEdit();

            return item.Entries.Save();
		}
	}
}
