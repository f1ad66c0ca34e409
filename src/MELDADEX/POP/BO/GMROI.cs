/*
 * Loads and caches display tables for one item's ordering data, keyed by item ID in a static
 * dictionary that every call shares. LoadGMROI sets the current item key, then checks which
 * requested views are missing. Only when one is missing does it query SQL Server for a DataSet and
 * rebuild the requested views. The four properties read and write through that current key, so
 * callers must run LoadGMROI for an item before reading them, and they see null for views never
 * loaded. Each builder except the KPI one flattens source rows into FieldName/FieldCaption/Value
 * rows, and ClearCache drops every item at once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Resources;
using System.Globalization;

namespace MELDADEX.POP.BO
{
    public static class GMROI
    {
        /// <summary>
        /// Item ID from the most recent LoadGMROI; every property get and set resolves against it,
        /// so it also decides which item the properties expose between calls.
        /// </summary>
        private static int cachekey;
        /// <summary>
        /// Per item ID, a sequence of view/table pairs with at most one pair per view; SetData
        /// replaces the whole sequence rather than editing it in place.
        /// </summary>
        private static Dictionary<int, IEnumerable<KeyValuePair<GMROIViewOption, DataTable>>> DSCache = new Dictionary<int, IEnumerable<KeyValuePair<GMROIViewOption, DataTable>>>();

        /// <summary>
        /// Null until a load has stored this view for the current item; the private setter is used
        /// only by LoadGMROI.
        /// </summary>
        public static DataTable OrderingGuidance
        {
            get { return GetDataTable(GMROIViewOption.OrderingGuidanceView); }
            private set { SetData(GMROIViewOption.OrderingGuidanceView, value); }
        }

        public static DataTable SalesHistory
        {
            get { return GetDataTable(GMROIViewOption.SaleHistoryView); }
            private set { SetData(GMROIViewOption.SaleHistoryView, value); }
        }

        public static DataTable OrderHistory
        {
            get { return GetDataTable(GMROIViewOption.OrderHistoryView); }
            private set { SetData(GMROIViewOption.OrderHistoryView, value); }
        }

        public static DataTable KPIData
        {
            get { return GetDataTable(GMROIViewOption.GMROIKpiView); }
            private set { SetData(GMROIViewOption.GMROIKpiView, value); }
        }

        /// <summary>
        /// Replaces the view's pair in the current item's list, so a rebuilt table is the one read.
        /// </summary>
        private static void SetData(GMROIViewOption gmroioption, DataTable dt)
        {
            if (DSCache.ContainsKey(cachekey))
            {
                // ToArray fixes the filtered pairs at this point, so each stored sequence is one
                // array followed by the new pair, rather than a growing chain of deferred filters
                // over earlier sequences.
                DSCache[cachekey] = DSCache[cachekey].Where(g => g.Key != gmroioption).ToArray().Concat
                    (new KeyValuePair<GMROIViewOption, DataTable>[]{new KeyValuePair<GMROIViewOption, DataTable>
                        (gmroioption,dt)});
            }
            else
                DSCache[cachekey] = new KeyValuePair<GMROIViewOption, DataTable>[]{new KeyValuePair<GMROIViewOption, DataTable>
                        (gmroioption,dt)};

        }

        private static DataTable GetDataTable(GMROIViewOption gmroioption)
        {
            if (DSCache.ContainsKey(cachekey))
            {
                // When no pair matches, FirstOrDefault gives a default pair whose Value is null,
                // so a missing view still yields null even if its Key equals the checked option.
                KeyValuePair<GMROIViewOption, DataTable> keyval = DSCache[cachekey].FirstOrDefault(g => g.Key == gmroioption);
                if (keyval.Key == gmroioption)
                    return keyval.Value;
            }
            return null;
        }

        /// <summary>
        /// Requires brule.Session to be a SessionRMS, since both its connection string and its
        /// store tax system are read from it. The purchase order and supplier IDs only shape the
        /// query; they are not part of the cache key.
        /// </summary>
        public static void LoadGMROI(BusinessRule brule, int ItemID, int purchaseorderID, int SupplierID, GMROIViewOption viewOption = GMROIViewOption.All)
        {
            bool datafound = false;

            // Set before any early return, so the properties refer to this item even when
            // everything is already cached.
            cachekey = ItemID;

            switch (viewOption)
            {
                case GMROIViewOption.All:
                    // Despite its name, the flag is true when something is missing. For All, a
                    // single missing view reloads all four: if only KPIData was cached from a
                    // KPI-only load, an All load still rebuilds and replaces it.
                    datafound = OrderingGuidance == null || SalesHistory == null || OrderHistory == null || KPIData == null;
                    break;
                case GMROIViewOption.OrderingGuidanceView:
                    datafound = OrderingGuidance == null;
                    break;
                case GMROIViewOption.SaleHistoryView:
                    datafound = SalesHistory == null;
                    break;
                case GMROIViewOption.OrderHistoryView:
                    datafound = OrderHistory == null;
                    break;
                case GMROIViewOption.GMROIKpiView:
                    datafound = KPIData == null;
                    break;
                // An option not listed here leaves the flag false, so the method returns without
                // querying.
                default:
                    break;
            }

           
            
                // All requested views are already cached for this item, so no connection is
                // opened.
                if (!datafound)
                    return;

                using (SqlConnection conn = new SqlConnection(((SessionRMS)brule.Session).ConnectionString))
                {
                    conn.Open();

                    // The returned DataSet depends on the view option; the builders look up its
                    // tables by name (ItemInv, ItemSupplier, ItemCost, SaleHistory, OrderHistory,
                    // KPIData).
                    DataSet ds = brule.DbRms.DO.CommandGMROI.GetGMROIData(conn, ItemID, purchaseorderID, ((SessionRMS)brule.Session).Store.TaxSystem, SupplierID, viewOption);

                    // An empty result leaves the cache untouched, so the next call for the same
                    // item queries again.
                    if (ds == null || ds.Tables.Count == 0)
                        return;

                    switch (viewOption)
                    {
                        case GMROIViewOption.OrderingGuidanceView:
                            OrderingGuidance = CreateOrderingGuidanceTable(ds, SupplierID);
                            break;
                        case GMROIViewOption.OrderHistoryView:
                            OrderHistory = CreateOrderHistoryTable(ds);
                            break;
                        case GMROIViewOption.SaleHistoryView:
                            SalesHistory = CreateSalesHistory(ds);
                            break;
                        case GMROIViewOption.GMROIKpiView:
                            KPIData = CreateKPIHistory(ds);
                            break;
                        // Reached for All. Here one DataSet must hold the source tables for every
                        // builder.
                        default:
                            OrderingGuidance = CreateOrderingGuidanceTable(ds, SupplierID);
                            SalesHistory = CreateSalesHistory(ds);
                            OrderHistory = CreateOrderHistoryTable(ds);
                            KPIData = CreateKPIHistory(ds);
                            break;
                    }

                    conn.Close();
                }
            
        }

        /// <summary>
        /// The Price row uses as many decimals as the culture's currency; cost rows use two more.
        /// Example: with 2 currency digits, Price 12.5 shows as "12.50" and Cost 12.5 as "12.5000".
        /// </summary>
        private static DataTable CreateOrderingGuidanceTable(DataSet ds, int SupplierID)
        {
            string decimalFormat = "", mpqFormat = "";
            var crntCulture = CultureInfo.CurrentCulture;
            for (int x = 1; x <= crntCulture.NumberFormat.CurrencyDecimalDigits; x++)
            {
                mpqFormat += "0";
            }

            for (int y = 1; y <= (crntCulture.NumberFormat.CurrencyDecimalDigits+2); y++)
            {
                decimalFormat += "0";
            }

            DataTable dt = new DataTable("Ordering Guidance");

            DataColumn dcName = new DataColumn("FieldName", typeof(string));
            DataColumn dcCaption = new DataColumn("FieldCaption", typeof(string));
            DataColumn dcValue = new DataColumn("Value", typeof(string));


            dt.Columns.AddRange(new DataColumn[] { dcName, dcCaption, dcValue });

            string mpq = "";
            string min_order = "";

            // Only the first ItemInv row is used, and each of its columns becomes one output row.
            if (ds.Tables["ItemInv"].Rows.Count > 0)
            {
                DataRow drInvData = ds.Tables["ItemInv"].Rows[0];

                if (ds.Tables["ItemSupplier"].Rows.Count > 0)
                {
                    // Picks the row for the requested supplier. If several rows match, the last
                    // one wins; if none match, the MPQ and Minimum Order rows show empty strings.
                    DataRow[] rows = ds.Tables["ItemSupplier"].Select("ID=" + SupplierID);
                    foreach (DataRow dr in rows)
                    {
                        if (dr != null)
                        {
                            mpq = dr["MasterPackQuantity"].ToString();
                            min_order = dr["MinimumOrder"].ToString();
                        }
                    }
                }

                foreach (DataColumn dc in ds.Tables["ItemInv"].Columns)
                {
                    DataRow dr = dt.NewRow();
                    string str = dc.Caption;
                    // A column caption not listed here still produces a row with its value, but
                    // FieldName and FieldCaption stay null.
                    switch (str)
                    {
                        case "QtyITD":
                            dr["FieldName"] = "QtyITD";
                            dr["FieldCaption"] = AppResource.LBL_QTYITD;
                            break;
                        case "Price":
                            dr["FieldName"] = "Price";
                            dr["FieldCaption"] = AppResource.LBL_PRICE;
                            break;
                        case "LastCost":
                            dr["FieldName"] = "Last Cost";
                            dr["FieldCaption"] = AppResource.ITEM_COLCAP_LASTCOST;
                            break;
                        case "Cost":
                            dr["FieldName"] = "Cost";
                            dr["FieldCaption"] = AppResource.COL_CAPTION_COST;
                            break;
                        case "Committed":
                            dr["FieldName"] = "Committed";
                            dr["FieldCaption"] = AppResource.LBL_COMMITTED;
                            break;
                        case "QtyRTD":
                            dr["FieldName"] = "QtyRTD";
                            dr["FieldCaption"] = AppResource.LBL_QTYRTD;
                            break;
                        case "MPQ":
                            dr["FieldName"] = "MPQ";
                            dr["FieldCaption"] = AppResource.SUPPLIER_COLUMN_MPQ;
                            break;
                        case "MinimumOrder":
                            dr["FieldName"] = "Minimum Order";
                            dr["FieldCaption"] = AppResource.LBL_MIN_ORDER;
                            break;
                        case "ReorderPoint":
                            dr["FieldName"] = "Reorder Point";
                            dr["FieldCaption"] = AppResource.LOTMATRIX_PREV_REORDERPOINT;
                            break;
                        case "RestockLevel":
                            dr["FieldName"] = "Restock Level";
                            dr["FieldCaption"] = AppResource.LOTMATRIX_PREV_RESTOCKLEV;
                            break;
                        case "OnOrder":
                            dr["FieldName"] = "On Order";
                            dr["FieldCaption"] = AppResource.LBL_ITEM_ONORDER;
                            break;
                        case "ILC":
                            dr["FieldName"] = "ILC";
                            dr["FieldCaption"] = AppResource.LBL_ILC;
                            break;
                        case "Available":
                            dr["FieldName"] = "Available";
                            dr["FieldCaption"] = AppResource.VAL_ITEMAVAILABLE;
                            break;
                        case "Description":
                            dr["FieldName"] = "Description";
                            dr["FieldCaption"] = AppResource.DESCRIPTION_CAPTION;
                            break;
                        default:
                            break;
                    }

                    dr["Value"] = Convert.ToString(drInvData[dc]);

                    // Overrides the plain value: MPQ and MinimumOrder come from the chosen
                    // supplier row rather than from ItemInv, and money columns get the fixed
                    // decimal formats.
                    switch (str)
                    {
                        case "MinimumOrder":
                            dr["Value"] = min_order;
                            break;
                        case "Cost":
                        case "LastCost":
                            dr["Value"] = string.Format("{0:0."+decimalFormat+"}", drInvData[dc]);
                            break;
                        case "Price":
                            dr["Value"] = string.Format("{0:0."+ mpqFormat +"}", drInvData[dc]);
                            break;
                        case "MPQ":
                            dr["Value"] = mpq;
                            break;
                        default:
                            dr["Value"] = Convert.ToString(drInvData[dc]);
                            break;
                    }

                    dt.Rows.Add(dr);
                }
            }

            // Lists every supplier of the item, not only the requested one: a blank spacer row, a
            // header row with labels in FieldName and Value, then one cost row per supplier.
            if (ds.Tables["ItemSupplier"].Rows.Count > 0)
            {
                DataRow headRow = dt.NewRow();
                dt.Rows.Add(headRow);
                DataRow dr = dt.NewRow();
                dr["FieldName"] = AppResource.LBL_SUPPLIER;
                dr["Value"] = AppResource.COL_CAPTION_COST;
                dt.Rows.Add(dr);

                foreach (DataRow dr2 in ds.Tables["ItemSupplier"].Rows)
                {

                    DataRow suppliercost = dt.NewRow();
                    suppliercost["FieldName"] = dr2["SupplierName"];
                    suppliercost["Value"] = string.Format("{0:0." + decimalFormat + "}", dr2["Cost"]);
                    suppliercost["FieldCaption"] = AppResource.COL_CAPTION_COST;
                    dt.Rows.Add(suppliercost);
                }
            }

            // Same layout as the supplier section, for promotional unit costs from ItemCost.
            if (ds.Tables["ItemCost"].Rows.Count > 0)
            {
                DataRow headRow = dt.NewRow();
                dt.Rows.Add(headRow);
                DataRow dr = dt.NewRow();
                dr["FieldName"] = AppResource.LBL_SUPPLIER;
                dr["Value"] = AppResource.COL_CAPTION_PROMOTIONAL_COST;
                dt.Rows.Add(dr);

                foreach (DataRow dr2 in ds.Tables["ItemCost"].Rows)
                {

                    DataRow suppliercost = dt.NewRow();
                    suppliercost["FieldName"] = dr2["SupplierName"];
                    suppliercost["Value"] = string.Format("{0:0."+decimalFormat+"}",dr2["UnitCost"]);
                    suppliercost["FieldCaption"] = AppResource.COL_CAPTION_PROMOTIONAL_COST;
                    dt.Rows.Add(suppliercost);
                }
            }
            return dt;
        }

        /// <summary>
        /// Builds three blocks, one each for quantity, sales and profit. Each block is a header row
        /// followed by six period rows, giving 3 × (1 + 6) = 21 rows in every case.
        /// </summary>
        private static DataTable CreateSalesHistory(DataSet ds)
        {
            DataTable dt = new DataTable();
            DataColumn dcName = new DataColumn("FieldName", typeof(string));
            DataColumn dcCaption = new DataColumn("FieldCaption", typeof(string));
            DataColumn dcValue = new DataColumn("Value", typeof(string));

            dt.Columns.AddRange(new DataColumn[] { dcName, dcCaption, dcValue });

            // These strings are matched against the [Sale Desc] column of SaleHistory, so they
            // must equal the stored descriptions exactly.
            string[] rows = { "This week", "Last week", "This month", "Last month", "This year", "Last year" };
            Dictionary<string, string> dicSalesHistoryRows = new Dictionary<string, string>();
            dicSalesHistoryRows.Add(rows[0], AppResource.LBL_THIS_WEEK);
            dicSalesHistoryRows.Add(rows[1], AppResource.LBL_LASE_WEEK);
            dicSalesHistoryRows.Add(rows[2], AppResource.LBL_THIS_MONTH);
            dicSalesHistoryRows.Add(rows[3], AppResource.LBL_LAST_MONTH);
            dicSalesHistoryRows.Add(rows[4], AppResource.LBL_THIS_YEAR);
            dicSalesHistoryRows.Add(rows[5], AppResource.LBL_LAST_YEAR);

            string[] columns = { "Quantity", "Sales", "Profit" };
            Dictionary<string, string> dicSalesHistoryheader = new Dictionary<string, string>();
            dicSalesHistoryheader.Add(columns[0], AppResource.LBL_QUANTITY);
            dicSalesHistoryheader.Add(columns[1], AppResource.RECEIPTFORMAT_LBL_SALES);
            dicSalesHistoryheader.Add(columns[2], AppResource.LBL_PROFIT);

            foreach (string column in columns)
            {
                DataRow headRow = dt.NewRow();
                headRow["FieldName"] = column;
                headRow["FieldCaption"] = dicSalesHistoryheader[column];
                dt.Rows.Add(headRow);

                foreach (string row in rows)
                {
                    DataRow dr = dt.NewRow();
                    dr["FieldName"] = row;
                    dr["FieldCaption"] = dicSalesHistoryRows[row];

                    if (ds.Tables["SaleHistory"].Rows.Count > 0)
                    {
                        // The period name is embedded as a quoted literal in the filter
                        // expression; only the first matching row is used.
                        DataRow[] drs = ds.Tables["SaleHistory"].Select("[Sale Desc]='" + row + "'");

                        if (drs.Length > 0)
                        {
                            // Reads the SaleHistory column named like the block's measure. A
                            // period with no matching row keeps a null Value.
                            dr["Value"] = drs[0][column];
                        }
                    }

                    dt.Rows.Add(dr);
                }
            }

            return dt;
        }

        /// <summary>
        /// Flattens each order into one row per source column, in source column order, with a blank
        /// row after an order's "Last Received Date" column. Example: two orders with seven
        /// columns, including that one, give 2 × (7 + 1) = 16 rows.
        /// </summary>
        private static DataTable CreateOrderHistoryTable(DataSet ds)
        {
            DataTable dt = new DataTable("orderHistory");

            DataColumn dcName = new DataColumn("FieldName", typeof(string));
            DataColumn dcCaption = new DataColumn("FieldCaption", typeof(string));
            DataColumn dcValue = new DataColumn("Value", typeof(string));
            dt.Columns.AddRange(new DataColumn[] { dcName, dcCaption, dcValue });

            if (ds.Tables["OrderHistory"].Rows.Count > 0)
            {
                foreach (DataRow drInv in ds.Tables["OrderHistory"].Rows)
                {
                    DataRow drINV = drInv;
                    foreach (DataColumn dc in ds.Tables["OrderHistory"].Columns)
                    {
                        DataRow dr = dt.NewRow();
                        string str = dc.Caption;
                        switch (str)
                        {
                            case "PO Number":
                                dr["FieldName"] = "PO Number";
                                dr["FieldCaption"] = AppResource.ITEMMOVE_LBL_PON;
                                break;
                            case "Supplier Name":
                                dr["FieldName"] = "Supplier Name";
                                dr["FieldCaption"] = AppResource.COL_SUPPLIER_NAME;
                                break;
                            case "On Order":
                                dr["FieldName"] = "On Order";
                                dr["FieldCaption"] = AppResource.LBL_ITEM_ONORDER;
                                break;
                            case "Qty. Received":
                                dr["FieldName"] = "Qty. Received";
                                dr["FieldCaption"] = AppResource.ORDERITEMCARD_LBL_QTYRECEIVE;
                                break;
                            case "Last Ordered":
                                dr["FieldName"] = "Last Ordered";
                                dr["FieldCaption"] = AppResource.COL_LAST_ORDERED;
                                break;
                            case "Cost":
                                dr["FieldName"] = "Cost";
                                dr["FieldCaption"] = AppResource.FLD_ITEM_COST;
                                break;
                            case "Last Received Date":
                                dr["FieldName"] = "Last Received Date";
                                dr["FieldCaption"] = AppResource.COL_LAST_RECEIVED;
                                break;
                            default:
                                break;
                        }
                        // Always sets FieldName to the caption. The switch only adds the localized
                        // caption, which stays null for columns it does not list.
                        dr["FieldName"] = dc.Caption;
                        dr["Value"] = Convert.ToString(drINV[dc]);
                        dt.Rows.Add(dr);

                        // A blank separator row follows each order's last column.
                        if (dc.Caption == "Last Received Date")
                        {
                            // If the source has no "Last Received Date" column, orders follow one
                            // another with no separator.
                            DataRow head = dt.NewRow();
                            dt.Rows.Add(head);
                        }
                    }

                }
            }

            return dt;
        }

        private static DataTable CreateKPIHistory(DataSet ds)
        {
            // Returns the DataSet's own table without reshaping; the indexer yields null when no
            // table has this name, and null is then what gets cached.
            return ds.Tables["KPIData"];
        }

        /// <summary>
        /// Drops every item's views; cachekey is kept, so the properties return null until the next
        /// LoadGMROI stores data again.
        /// </summary>
        public static void ClearCache()
        {
            DSCache.Clear();
        }
    }
}
