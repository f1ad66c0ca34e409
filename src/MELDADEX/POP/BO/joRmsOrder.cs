/*
 * Moves purchase orders between the RMS tables and the POP order structure. Import and
 * ImportOrdersCreatedFromStockTake fetch RMS order lists and hand them to ImportOrdersInternal,
 * which fills and saves one POP order for each row whose PO number passes CheckOrderNo.
 * UpdateOrders refreshes existing POP orders from RMS, UpdateOrder copies received quantities back
 * and writes receipts for the differences, and DeleteOrder removes the orders on the delete list.
 * Each batch method walks the first table of a DataSet from BRule.DbApp.GW and raises
 * RefreshDisplay and Application.DoEvents per row when BRule.blnISProgreessBar is set. The static
 * helpers turn order and entry rows into @-prefixed parameter Hashtables for the receipt inserts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using MELDADEX.APP.Resources.Properties;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.RMS.BO;
using MELDADEX.APP.Core.Shared;

namespace MELDADEX.POP.BO
{
	/// <summary>
	/// Batch worker over the RMS order lists; it relies on the base class for BRule, DoProgress and
	/// DoError.
	/// </summary>
	public class joRmsOrder : joBase
	{
		#region Events
		/// <summary>
		/// Raised once per processed row with the row index, order number and a label, but only
		/// while BRule.blnISProgreessBar is set.
		/// </summary>
		public event GetRecordCount RefreshDisplay;
		#endregion

		#region Constructors
		//=====================================================================
		internal joRmsOrder(BusinessRule br)
			: base(br)
		{
		}
		//=====================================================================
		#endregion

		#region Methods

		#region Public Methods
		public int GetTotalRecordCount(int intOrderStatus, SqlConnection connection)
        {
            // Counts the rows of the list that the matching batch method would process, so a
            // caller can size a progress display before running it.
            int intTotalCount;

            // 1 sizes the import list, 2 the update list read by UpdateOrders, 3 the delete list
            // read by DeleteOrder; all run on the supplied connection rather than BRule.CN.
            switch (intOrderStatus)
            {
                //on orders
                case 1:
                    // Inside case 1 the condition is always true, so the count is taken from the
                    // list requested for RecvPOStatus.Complete.
                    DataSet dsUpdate = BRule.DbApp.GW.RmsOrderImportList(connection, intOrderStatus == 1 ? ((int)(RecvPOStatus.Complete)) : ((int)(RecvPOStatus.Open)));
                    intTotalCount = dsUpdate.Tables[0].Rows.Count;
                    break;

                //Update History of Orders
                case 2:
                    DataSet dsExistingOrders = BRule.DbApp.GW.GetOrdersForUpdate(connection);
                    intTotalCount = dsExistingOrders.Tables[0].Rows.Count;
                    break;

                //Delete History
                case 3:
                    DataSet dsDelete = BRule.DbApp.GW.RmsOrderDeleteList(connection);
                    intTotalCount = dsDelete.Tables[0].Rows.Count;
                    break;

                // Any other status value returns 0 without touching the database.
                default:
                    intTotalCount = 0;
                    break;
            }
            return intTotalCount;
        }

        /// <summary>
        /// Imports only RMS orders of the POD and POR purchase order types; the number returned
        /// counts orders actually saved, not rows fetched.
        /// </summary>
        public int ImportOrdersCreatedFromStockTake()
        {
            int Count = 0;
            
            // Resets the progress display before the query runs.
            DoProgress(0, string.Empty);
            
            try
            {
                // Both type codes are sent in one query, so a single DataSet covers the two types.
                var typesToQuery = new int[] { (int)MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.POD, (int)MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.POR };
                DataSet ds = BRule.DbApp.GW.RmsOrderImportListForPOTypes(BRule.CN, typesToQuery);

                Count = ImportOrdersInternal(ds);
            }
            catch (Exception Err)
            {
                // A failure of the list query is reported through DoError and the method returns
                // 0, since nothing was imported.
                DoError(Err);
            }
            
            return Count;
        }
		/// <summary>
		/// complete selects whether RMS orders with the Complete or the Open receive status are
		/// fetched for import.
		/// </summary>
		public int Import( bool complete)
		{
            int Count = 0;
			
			DoProgress( 0, string.Empty);
			
			try
			{
                // Reads go through BRule.CN, which this method neither opens nor closes.
                DataSet ds = BRule.DbApp.GW.RmsOrderImportList(BRule.CN, complete == true ? ((int)(RecvPOStatus.Complete)) : ((int)(RecvPOStatus.Open)));

                Count = ImportOrdersInternal(ds);
			}
			catch( Exception Err)
			{
				// Query failures are reported, not thrown; row-level failures are handled inside
				// ImportOrdersInternal.
				DoError( Err);
			}
			
			return Count;   
		}

        /// <summary>
        /// Turns each row of the RMS list into a new POP order, returning how many were saved; a
        /// null DataSet, no tables or no rows returns 0.
        /// </summary>
        private int ImportOrdersInternal(DataSet ds)
        {
            bool hasRows = (ds != null) && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0;
            int count = 0;

            if (hasRows)
            {
                // One boOrder and its RmsOrder are reused for every row; Init below resets them
                // before each order.
                boOrder bo = new boOrder(BRule);  
                boRmsOrder rms = bo.RmsOrder;

                // Every imported order is initialised with the RoutingHero type, whatever type the
                // RMS row had.
                MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType orderType = MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.RoutingHero;
                DataRow row;
                int rmsID;
                string orderNumber;
                int tRowCount = ds.Tables[0].Rows.Count;

                for (int i = 0; i < tRowCount; i++)
                {
                    row = ds.Tables[0].Rows[i];
                    rmsID = (int)row["ID"];
                    orderNumber = (string)row["PONumber"];

                    
                    if (BRule.blnISProgreessBar)
                    {
                        RefreshDisplay(new GetRecordCountArg(i, orderNumber, "Importing RMS Order"));
                        Application.DoEvents();
                    }
                    // Percent done after this row, using integer division: with 4 rows it reports
                    // 25, 50, 75 and 100; with 3 rows 33, 66, 100.
                    DoProgress((i + 1) * 100 / tRowCount, orderNumber);

                    // Each row has its own try, so an error on one order is passed to DoError and
                    // the loop moves on to the next row.
                    try
                    {
                        if (bo.Init(orderType, false, false))
                        {
                            // Import new order in RMS into the POP Order structure.
                            aoOrder.LoadRmsOrderRecord(rms, rmsID, BRule.CN);

                            // If the loaded RMS record has no row 0 the order is skipped without
                            // being counted.
                            if (rms.LoadRow(0))
                            {
                                // The order is saved only when CheckOrderNo returns 0 for its PO
                                // number; any other result skips the row.
                                if (BRule.DbApp.DO.Order.CheckOrderNo(rms.Current.PONumber, BRule.CN, null) == 0)
                                {
                                    // Holds the ID of the loaded RMS record, which is the key
                                    // passed to UpdateLatsuPdated below.
                                    int popOrderID = rms.Current.ID;

                                    // Captured before FillOrder and SaveOrder so the RMS timestamp
                                    // survives the save.
                                    DateTime LastUpdatedLocal = rms.Current.LastUpdated;

                                    rms.FillOrder(bo.Current);

                                    aoOrder.SaveOrder(bo, ResultKind.Primary, BRule.CN); // Save the POP Order

                                    // When the saved POP order ends up with a different
                                    // LastUpdated, the captured RMS value is written back so the
                                    // two sides carry the same timestamp.
                                    if (LastUpdatedLocal != bo.Current.LastUpdated)
                                    {
                                        BRule.DbApp.DO.RmsOrder.UpdateLatsuPdated(BRule.CN, popOrderID, LastUpdatedLocal);
                                    }

                                    // Writes a receipt for any RMS entries that already have a
                                    // received quantity.
                                    UpdateReceipt(true, bo);
                                    count++;
                                }
                            }
                        }
                    }
                    catch (Exception Err)
                    {
                        DoError(Err);
                    }
                }
            }

            return count;
        }
		//=====================================================================
		public void DeleteOrder()
		{
			// Deletes every order on the RMS delete list, removing the order record and then its
			// entries; exceptions are not caught here and reach the caller.
			string orderNumber;


			try
			{

                // The same connection is used for the list query and, through BRule.CN, for each
                // delete.
                SqlConnection conn = BRule.CN;

                DataSet ds = BRule.DbApp.GW.RmsOrderDeleteList(conn);

                if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
                {
                    int totalRecords = ds.Tables[0].Rows.Count;

                    for (int i = 0; i < totalRecords; i++)
                    {
                        DataRow row;
                        row = ds.Tables[0].Rows[i];
                        // The ID column is the POP order key passed to both delete calls.
                        int popOrderID = (int)row["ID"];
                        orderNumber = (string)row["Number"];

                        if (BRule.blnISProgreessBar)
                        {
                            RefreshDisplay(new GetRecordCountArg(i, orderNumber, "Updating RMS Order"));
                            Application.DoEvents();
                        }

                        // The order record is deleted before its entries, in that order for each
                        // row.
                        BRule.DbApp.DO.Order.DeleteOrder(BRule.CN, popOrderID);
                        BRule.DbApp.DO.Order.DeleteOrderEntry(BRule.CN, popOrderID);
                    }

                }

			}
			finally
			{
				
			}
		}
		//=====================================================================
		public int UpdateOrder( bool complete)
		{
            // Count ends as the number of order entries whose received quantity changed, not the
            // number of orders.
            int Count = 0;


			DoProgress( 0, string.Empty);
			
			try
			{
				// Reads go through BRule.CN, opened here and closed in the finally.
				// Exceptions are not caught and reach the caller.
				BRule.OpenConnection();       
                DataSet ds = BRule.DbApp.GW.RmsOrderUpdateList(BRule.CN);

                if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
				{
					DataRow rowOrder;
					int orderID;
					string orderNumber;
					
					double qtyRecd;
					double qtyRecdOld;
					double qtyRecdDiff;

                    int totalRecords;

                    int rmsOrderID;

					string receiptNumber;
					int receiptID;
					int rcpno;

					// Writes go through a second connection built from the session connection
					// string, kept open for the whole loop.
					using (System.Data.SqlClient.SqlConnection tCon = new System.Data.SqlClient.SqlConnection(((SessionRMS)BRule.Session).ConnectionString))
					{
						tCon.Open();

                        totalRecords = ds.Tables[0].Rows.Count;
                        for (int i = 0; i < totalRecords; i++)
                        {
                            // Reset per order so that all changed entries of one order share a
                            // single receipt header.
                            receiptID = 0;

                            rowOrder = ds.Tables[0].Rows[i];
                            orderID = (int)rowOrder["ID"];
                            orderNumber = (string)rowOrder["PONumber"];
                            rmsOrderID = (int)rowOrder["RMSID"];

                            if (BRule.blnISProgreessBar)
                            {
                                RefreshDisplay(new GetRecordCountArg(i, orderNumber, "Updating RMS Order"));
                                Application.DoEvents();
                            }

                            Hashtable hasTableReceipt = new Hashtable();
                            Hashtable hasTableReceiptEntry = new Hashtable();

                            boOrder bo = new boOrder(BRule);
                            boRmsOrder rms = bo.RmsOrder;

                            // Loads the stored POP order by orderID and the RMS record by the
                            // RMSID column into the same boOrder.
                            aoOrder.LoadOrder(bo, orderID, BRule.CN);
                            aoOrder.LoadRmsOrderRecord(rms, rmsOrderID, BRule.CN);

                            // Reload Original Order and RMS Order
                            DataRow rowPOPOrder = bo.Storage.Tables["Order"].Rows[0];
                            DataRow rowRMSOrder = rms.Storage.Tables["Order"].Rows[0];

                            // Every order in the list is marked RmsExported on the write
                            // connection, even when none of its entries changed.
                            int iOrderStatus = Convert.ToInt32(MELDADEX.APP.Core.Shared.Contracts.POAndTransferOrderStatus.RmsExported);
                            bo.BRule.DbApp.DO.Order.UpdateOrder(tCon, orderID, iOrderStatus);

                            int tRowsCount = rms.Storage.Tables["OrderEntry"].Rows.Count;
                            // Each RMS entry is matched to a POP entry by its RmsID column;
                            // entries with no match are skipped.
                            for (int j = 0; j < tRowsCount; j++)
                            {
                                DataRow rowRMSOrderEntry = rms.Storage.Tables["OrderEntry"].Rows[j];
                                int rmsEntryID = (int)rowRMSOrderEntry["ID"];
                                qtyRecd = (double)rowRMSOrderEntry["QuantityReceivedToDate"];

                                DataRow[] rowsEntry = bo.Storage.Tables["OrderEntry"].Select("RmsID = " + rmsEntryID);

                                if (rowsEntry.Length > 0)
                                {
                                    qtyRecdOld = (double)rowsEntry[0]["QtyReceived"];

                                    // The POP entry's received quantity is overwritten with the
                                    // RMS value, even when it is unchanged.
                                    bo.BRule.DbApp.DO.Order.UpdateOrderEntry(tCon, (int)rowsEntry[0]["ID"], qtyRecd);

                                    // Only a changed quantity produces a receipt entry.
                                    if (qtyRecd != qtyRecdOld)
                                    {
                                        hasTableReceipt = HashTableOrder(rowPOPOrder);
                                        hasTableReceiptEntry = HashTableOrderEntry(rowsEntry[0]);

                                        // The receipt entry carries only the difference: RMS 10
                                        // against stored 6 gives 4; RMS 5 against stored 8 gives
                                        // -3.
                                        qtyRecdDiff = qtyRecd - qtyRecdOld;

                                        // Receipt numbering: with a stored maximum of 2 for order
                                        // "PO100" this yields rcpno 3 and "PO100-3"; a null or
                                        // DBNull maximum yields rcpno 0 and the plain order
                                        // number.
                                        object iMaxOrderNo = bo.BRule.DbApp.DO.Receipt.GetMaxOrderNo((int)rowPOPOrder["ID"], tCon);
                                        if (iMaxOrderNo != null && !Convert.IsDBNull(iMaxOrderNo))
                                        {
                                            string rpoNo = Convert.ToString(rowPOPOrder["Number"]);
                                            rcpno = Convert.ToInt32(iMaxOrderNo) + 1;
                                            receiptNumber = string.Format("{0}-{1}", rpoNo.ToString(), rcpno);
                                        }
                                        else
                                        {
                                            rcpno = 0;
                                            receiptNumber = rowPOPOrder["Number"].ToString();
                                        }



                                        // Only the first changed entry creates the header; later
                                        // entries of the same order reuse receiptID.
                                        if (receiptID == 0)
                                            receiptID = bo.BRule.DbApp.DO.Receipt.InsertReceipt(tCon, hasTableReceipt, rcpno, receiptNumber);

                                        // An InsertReceipt result of 0 leaves the entry without a
                                        // receipt, and the next changed entry tries the insert
                                        // again.
                                        if (receiptID != 0)
                                        {
                                            bo.BRule.DbApp.DO.Receipt.InsertReceiptEntry(tCon, hasTableReceiptEntry, receiptID, qtyRecdDiff);
                                        }

                                        Count++;
                                    }
                                }
                            }

                        }

						tCon.Close();
					}
				}

			}
			finally
			{
				// Runs on success or failure so the connection opened above is always closed.
				BRule.CloseConnection();
			}
			
			return Count;
		}
		//=====================================================================
		public void UpdateOrders()
		{
			// Refreshes each POP order on the update list from its RMS record, saves it, writes
			// receipts and marks the update history.
			DataRow rowPOPOrder;
			int orderID;
			int rmsID;
			string orderNumber;

			DoProgress(0, string.Empty);

			try
			{			
				// Reads and writes all go through BRule.CN, which this method does not open or
				// close.
				DataSet ds = BRule.DbApp.GW.GetOrdersForUpdate(BRule.CN);

				if (ds != null && ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
				{
					// One boOrder is reused for all rows and reset by Init on each.
					boOrder bo = new boOrder(BRule);
					boRmsOrder rms = bo.RmsOrder;

					MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType	orderType  = MELDADEX.APP.Core.Shared.Contracts.PurchaseOrderType.RoutingHero ;

					int tRowCount = ds.Tables[0].Rows.Count;
					for (int i = 0; i < tRowCount; i++)
					{
						rowPOPOrder = ds.Tables[0].Rows[i];
						orderID = (int)rowPOPOrder["ID"];
						// The OrderID column is the key passed to bo.Load, while the ID column is
						// the key passed to LoadRmsOrderRecord and to the history calls below.
						rmsID = (int)rowPOPOrder["OrderID"];
						orderNumber = (string)rowPOPOrder["PONumber"];

                        if (BRule.blnISProgreessBar)
                        {
                            RefreshDisplay(new GetRecordCountArg(i, orderNumber, "Updating RMS Order"));
                            Application.DoEvents();
                        }

                        // Same integer percentage as the import loop: (i + 1) * 100 / tRowCount.
                        DoProgress((i + 1) * 100 / tRowCount, orderNumber);

						try
						{
							// When Init fails the refresh and save are skipped, but the two
							// history calls after this block still run.
							if (bo.Init(orderType, false, false))
							{
                                // Load the POP Order
                                bo.Load(rmsID, boOrderEditMode.Order);

                                // Instantiate and load the RMS record in the POP structure
                                aoOrder.LoadRmsOrderRecord(rms, orderID, BRule.CN);
                                // The result of LoadRow is not checked before FillOrder.
                                rms.LoadRow(0);

                                // Update the POP Structure with latest RMS info
                                rms.FillOrder(bo.Current);

                                // Save back to the database
                                aoOrder.SaveOrder(bo, ResultKind.Secondary, BRule.CN);

                                // Write a new receipt record if required.
                                UpdateReceipt(false, bo);

                                // Delete all entries that have no stock code links
                                BRule.DbApp.GW.DeleteUnLinkedEntries(BRule.CN, rmsID);
							}

                            // Make sure Order.LastUpdated is matched to orderentry.
                            BRule.DbApp.GW.MarkOrderLastUpdated(BRule.CN, orderID);

                            // Runs for every row that reaches it, after MarkOrderLastUpdated; an
                            // error in either goes to DoError and the loop continues.
                            BRule.DbApp.DO.RmsOrder.UpdatePOD_OrderUpdateHistory(BRule.CN, orderID, null);
						}
						catch( Exception Err)
						{
							DoError( Err);
						}
						
						
					}

				}

                // Runs once after the loop, also when the list was empty.
                BRule.DbApp.GW.PrepareUpdateOrderHistory(BRule.CN);
            }
            catch (Exception ex)
            {
                // Errors from the list query or PrepareUpdateOrderHistory are reported through
                // DoError rather than thrown.
                DoError(ex);
            }
				
		}
		//=====================================================================
		

        #endregion
		
        #region Helper Methods
		public static void UpdateReceipt(bool newImport, boOrder bo)
		{
			// Writes at most one receipt header per call for the loaded order, holding one entry
			// per RMS entry with a positive received quantity.
			int iReceiptID = 0;
			
			int iMaxOrderNo = 0;
			string receiptNumber;
			
			// Assumes bo already holds an order in row 0 of its Order table.
			DataRow rowPOPOrder = bo.Storage.Tables["Order"].Rows[0];

			boRmsOrder rms = bo.RmsOrder;

			int OrderEntryID;
			DataRow[] rowsOrderEntry;
			double qtyRecdNew;
			Hashtable hasTableReceipt;
			Hashtable hasTableReceiptEntry;
            // Keys of RMSEntries are RMS entry IDs matched against the RmsID column; values are
            // the received quantities.
            foreach (KeyValuePair<int, double> item in bo.Current.RMSEntries)
            {
                double qtyReceived = item.Value;
                OrderEntryID = item.Key; 
                
                rowsOrderEntry = bo.Storage.Tables["OrderEntry"].Select("RmsID = " + OrderEntryID);
                if (rowsOrderEntry.Length > 0)
                {
                    qtyRecdNew = item.Value;

                    // Zero or negative quantities add no receipt entry.
                    if (qtyRecdNew > 0)
                    {
                        hasTableReceipt = HashTableOrder(rowPOPOrder);
                        hasTableReceiptEntry = HashTableOrderEntry(rowsOrderEntry[0]);

                        // Remove before Add because Hashtable.Add throws on a key that already
                        // exists; the receipt header always gets status 0.
                        hasTableReceipt.Remove("@Status");
                        hasTableReceipt.Add("@Status", 0);

                        // Same numbering as UpdateOrder: a stored maximum of 4 on order "PO7"
                        // gives 5 and "PO7-5", no maximum gives 0 and "PO7".
                        object iMax = bo.BRule.DbApp.DO.Receipt.GetMaxOrderNo((int)rowPOPOrder["ID"], bo.BRule.CN);
                        if (iMax != null && !Convert.IsDBNull(iMax))
                        {
                            string rpoNo = Convert.ToString(rowPOPOrder["Number"]);
                            iMaxOrderNo = Convert.ToInt32(iMax) + 1;
                            receiptNumber = string.Format("{0}-{1}", rpoNo.ToString(), iMaxOrderNo);
                        }
                        else
                        {
                            iMaxOrderNo = 0;
                            receiptNumber = rowPOPOrder["Number"].ToString();
                        }
                       
                        
                        
                        // Only the first qualifying entry creates the header; later entries reuse
                        // iReceiptID.
                        if (iReceiptID == 0)
                            iReceiptID = bo.BRule.DbApp.DO.Receipt.InsertReceipt(bo.BRule.CN, hasTableReceipt, iMaxOrderNo, receiptNumber);

                        if (iReceiptID != 0)
                        {
                            // The full received quantity is recorded here, unlike UpdateOrder,
                            // which records only the change.
                            bo.BRule.DbApp.DO.Receipt.InsertReceiptEntry(bo.BRule.CN, hasTableReceiptEntry, iReceiptID, qtyReceived);
                        }

                    }
                }
            }
		}
		//=====================================================================
		public static Hashtable HashTableOrder(DataRow rowPOP)
		{
			// Keys are the stored-procedure parameter names used by InsertReceipt.
			Hashtable hasTable = new Hashtable();

			// DBNull columns become 0, or an empty string for text columns, so the insert receives
			// a value for each parameter.
			hasTable.Add("@StoreID", rowPOP["StoreID"] == System.DBNull.Value ? 0 : rowPOP["StoreID"]);
			hasTable.Add("@DocType", rowPOP["DocType"] == System.DBNull.Value ? 0 : rowPOP["DocType"]);
			hasTable.Add("@DocOption", rowPOP["DocOption"] == System.DBNull.Value ? 0 : rowPOP["DocOption"]);
			hasTable.Add("@Status", rowPOP["Status"] == System.DBNull.Value ? 0 : rowPOP["Status"]);
			hasTable.Add("@OrderID", rowPOP["ID"] == System.DBNull.Value ? 0 : rowPOP["ID"]);
			hasTable.Add("@SupplierID", rowPOP["SupplierID"] == System.DBNull.Value ? 0 : rowPOP["SupplierID"]);
			// The posting date is the current local time, not a value from the row.
			hasTable.Add("@DatePosted",System.DateTime.Now);
			// OrderDate, RequiredDate and SupplierDelDate are passed as stored, DBNull included.
			hasTable.Add("@OrderDate", rowPOP["OrderDate"]);
			hasTable.Add("@RequiredDate", rowPOP["RequiredDate"]);
			hasTable.Add("@LocationType", rowPOP["LocationType"] == System.DBNull.Value ? 0 : rowPOP["LocationType"]);
			hasTable.Add("@LocationID", rowPOP["LocationID"] == System.DBNull.Value ? 0 : rowPOP["LocationID"]);
			hasTable.Add("@Reference", rowPOP["Reference"] == System.DBNull.Value ? "" : rowPOP["Reference"]);
			hasTable.Add("@AddrTo", rowPOP["AddrTo"] == System.DBNull.Value ? "" : rowPOP["AddrTo"]);
			hasTable.Add("@ShipTo", rowPOP["ShipTo"] == System.DBNull.Value ? "" : rowPOP["ShipTo"]);
			hasTable.Add("@PurchaserID", rowPOP["PurchaserID"] == System.DBNull.Value ? 0 : rowPOP["PurchaserID"]);
			hasTable.Add("@Requisitioner", rowPOP["Requisitioner"] == System.DBNull.Value ? 0 : rowPOP["Requisitioner"]);
			hasTable.Add("@ShipViaID", rowPOP["ShipViaID"] == System.DBNull.Value ? 0 : rowPOP["ShipViaID"]);
			hasTable.Add("@FOBPoint", rowPOP["FOBPoint"] == System.DBNull.Value ? 0 : rowPOP["FOBPoint"]);
			hasTable.Add("@Freight", rowPOP["Freight"] == System.DBNull.Value ? 0 : rowPOP["Freight"]);
			hasTable.Add("@CurrencyID", rowPOP["CurrencyID"] == System.DBNull.Value ? 0 : rowPOP["CurrencyID"]);
			hasTable.Add("@ExchangeRate", rowPOP["ExchangeRate"] == System.DBNull.Value ? 0 : rowPOP["ExchangeRate"]);
			hasTable.Add("@InvDiscValue", rowPOP["InvDiscValue"] == System.DBNull.Value ? 0 : rowPOP["InvDiscValue"]);
			hasTable.Add("@ExternalDocNo", rowPOP["ExternalDocNo"] == System.DBNull.Value ? 0 : rowPOP["ExternalDocNo"]);
			hasTable.Add("@SupplierDocNo", rowPOP["SupplierDocNo"] == System.DBNull.Value ? 0 : rowPOP["SupplierDocNo"]);
			hasTable.Add("@SupplierDelNo", rowPOP["SupplierDelNo"] == System.DBNull.Value ? 0 : rowPOP["SupplierDelNo"]);
			hasTable.Add("@SupplierDelDate", rowPOP["SupplierDelDate"]);
			hasTable.Add("@PostingComment", rowPOP["PostingComment"] == System.DBNull.Value ? 0 : rowPOP["PostingComment"]);
			hasTable.Add("@TotalAmount", rowPOP["TotalAmount"] == System.DBNull.Value ? 0 : rowPOP["TotalAmount"]);

			return hasTable;
		} 
		//=====================================================================
		public static Hashtable HashTableOrderEntry(DataRow rowOrdEntry)
		{
			// Keys are the parameter names used by InsertReceiptEntry, with DBNull mapped to 0 or
			// an empty string as in HashTableOrder.
			Hashtable hasTable = new Hashtable();

			hasTable.Add("@StoreID", rowOrdEntry["StoreID"] == System.DBNull.Value ? 0 : rowOrdEntry["StoreID"]);
			hasTable.Add("@LineNumber", rowOrdEntry["LineNumber"] == System.DBNull.Value ? 0 : rowOrdEntry["LineNumber"]);
			hasTable.Add("@EntryType", rowOrdEntry["EntryType"] == System.DBNull.Value ? 0 : rowOrdEntry["EntryType"]);
			hasTable.Add("@EntryID", rowOrdEntry["EntryID"] == System.DBNull.Value ? 0 : rowOrdEntry["EntryID"]);
			hasTable.Add("@OrderNumber", rowOrdEntry["OrderNumber"] == System.DBNull.Value ? "" : rowOrdEntry["OrderNumber"]);
			hasTable.Add("@Description", rowOrdEntry["Description"] == System.DBNull.Value ? "" : rowOrdEntry["Description"]);
			hasTable.Add("@UOMID", rowOrdEntry["UOMID"] == System.DBNull.Value ? 0 : rowOrdEntry["UOMID"]);
			hasTable.Add("@Quantity", rowOrdEntry["Quantity"] == System.DBNull.Value ? 0 : rowOrdEntry["Quantity"]);
			hasTable.Add("@QtyInvoiced", rowOrdEntry["QtyInvoiced"] == System.DBNull.Value ? 0 : rowOrdEntry["QtyInvoiced"]);
			hasTable.Add("@QtyPerUOM", rowOrdEntry["QtyPerUOM"] == System.DBNull.Value ? 0 : rowOrdEntry["QtyPerUOM"]);
			hasTable.Add("@UnitCost", rowOrdEntry["UnitCost"] == System.DBNull.Value ? 0 : rowOrdEntry["UnitCost"]);
			hasTable.Add("@LineDiscRate", rowOrdEntry["LineDiscRate"] == System.DBNull.Value ? 0 : rowOrdEntry["LineDiscRate"]);
			// The POP entry's own ID becomes @OrderEntryID, linking the receipt entry to its order
			// entry.
			hasTable.Add("@OrderEntryID", rowOrdEntry["ID"] == System.DBNull.Value ? 0 : rowOrdEntry["ID"]);
			hasTable.Add("@InventoryOfflineID", rowOrdEntry["InventoryOfflineID"] == System.DBNull.Value ? 0 : rowOrdEntry["InventoryOfflineID"]);
			hasTable.Add("@Comment", rowOrdEntry["Comment"] == System.DBNull.Value ? "" : rowOrdEntry["Comment"]);
			// UnitCost feeds @UnitCost, @UnitCostRMS and @UnitCostInv alike, so all three start
			// equal.
			hasTable.Add("@UnitCostRMS", rowOrdEntry["UnitCost"] == System.DBNull.Value ? 0 : rowOrdEntry["UnitCost"]);
			hasTable.Add("@ItemTaxID", rowOrdEntry["ItemTaxID"] == System.DBNull.Value ? 0 : rowOrdEntry["ItemTaxID"]);
			hasTable.Add("@UnitCostInv", rowOrdEntry["UnitCost"] == System.DBNull.Value ? 0 : rowOrdEntry["UnitCost"]);
			hasTable.Add("@BIDPrice", rowOrdEntry["BIDPrice"] == System.DBNull.Value ? 0 : rowOrdEntry["BIDPrice"]);
			hasTable.Add("@LinkID", rowOrdEntry["LinkID"] == System.DBNull.Value ? 0 : rowOrdEntry["LinkID"]);

			return hasTable;
		}
        #endregion

		#endregion
    }
}
