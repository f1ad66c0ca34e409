/*
 * Business-layer wrapper for an item update wizard that passes grid loading, layout persistence,
 * supplier and item lookups, and batch saves to the ItemUpdatewzd data object reached through a
 * BusinessRule. Each database method builds a fresh SqlConnection from the session's connection
 * string, so no connection is held between calls. The layout is created once in the BusinessRule
 * constructor and then refilled by LoadFormatLayoutFields, whose fields also feed dtPriceType.
 * Saves wrap the dataset conversion and the write in one transaction per call. A small immutable
 * event-args type carrying a table count, order number and order status sits alongside.
 */
using System;
using Microsoft.VisualBasic;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using MELDADEX.APP.Resources;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO
{
	public class boAdvItemUpdateWzd
	{
		#region [Query String] 
		/// <summary>
		/// Backing field for the query text; the BusinessRule constructor copies it from the data
		/// object, and callers may replace it through the public setter.
		/// </summary>
		private string _strboUpdateItemWzdQuery;
		public string strboUpdateItemWzdQuery
		{
			get
			{
				return _strboUpdateItemWzdQuery;
			}
			set
			{
				_strboUpdateItemWzdQuery = value;
			}
		}
		#endregion
		
		#region [Class Events] 
		private rrFilterQuery _rrItemInquiryFilter;
		
		/// <summary>
		/// Supplies the session (connection string and UserID), the data object and the activator;
		/// every database method dereferences it, so those methods need an instance built with the
		/// BusinessRule constructor.
		/// </summary>
		private BusinessRule moBRule;
		
		private boLayout _Layout;
		/// <summary>
		/// Holds the DataSet most recently returned by FillItemGrid; it is still null while the
		/// constructor runs.
		/// </summary>
		private DataSet mcsDataSet;

        /// <summary>
        /// Wires the instance to a business rule, copies the wizard query and builds the layout
        /// object that the layout and price-type methods read.
        /// </summary>
        public boAdvItemUpdateWzd(BusinessRule br)
        {
            moBRule = br;

            SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);

            strboUpdateItemWzdQuery = moBRule.DbApp.DO.ItemUpdatewzd.strdoUpdateItemWzdQuery;
		    // mcsDataSet has not been assigned yet at this point, so the activator receives null
		    // here.
		    _Layout = moBRule.Activator.Layout(mcsDataSet);
        }

        /// <summary>
        /// Stores only the filter; moBRule and _Layout stay unset in this path.
        /// </summary>
        public boAdvItemUpdateWzd(rrFilterQuery Query)
        {
            _rrItemInquiryFilter = Query;
        }

        /// <summary>
        /// Upserts the user's saved layout XML: an update is tried first and an insert is done only
        /// when the update reports no rows. Example: on a user's first save the update returns 0,
        /// the insert returns 1 and the method returns true; on later saves the update returns 1
        /// and no insert runs.
        /// </summary>
        public bool SaveFormatLayoutFields(string strXML)
        {
            bool bRequest = false;
            bool bRefresh = false;
            bool blReturn = false;

            // The connection is handed to the data object without being opened here.
            SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);

            bRequest = (moBRule.DbApp.DO.ItemUpdatewzd.UpdateLayoutField(myConnection, strXML, ((SessionRMS) moBRule.Session).UserID) > 0);

            if (bRequest == true)
            {
                blReturn = true;

            }
            else
            {
                bRefresh = (moBRule.DbApp.DO.ItemUpdatewzd.InsertLayoutField(myConnection, strXML, ((SessionRMS) moBRule.Session).UserID) > 0);
                blReturn = bRefresh;
            }

            return blReturn;

        }
        public boLayout Layout
        {
            get
            {
                return _Layout;
            }
        }
        /// <summary>
        /// Restores the user's saved layout into _Layout, then flattens its fields into a
        /// Key/Caption/Visible table with one row per layout field, in layout order. Because it
        /// refills _Layout, calling it before dtPriceType makes the price-type list reflect the
        /// user's saved layout.
        /// </summary>
        public DataTable LoadFormatLayoutFields()
		{
			string xmlLayout;
			DataTable dt;
			bool blIsBlank;
			DataRow dtRow;

		    SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);

		    xmlLayout = moBRule.DbApp.DO.ItemUpdatewzd.GetLayoutField(myConnection, ((SessionRMS) moBRule.Session).UserID);

            // Expects a non-null string from GetLayoutField; an empty string means the user has no
            // saved layout.
            blIsBlank = (xmlLayout.Length == 0);
            
			// With nothing saved, the layout is round-tripped through its own XML so it is
			// reloaded in its current default state rather than left untouched.
			if (blIsBlank)
				_Layout.LoadXMLLayout(_Layout.LayoutToXML());
			else
				_Layout.LoadXMLLayout(xmlLayout);
            
			dt = new DataTable();
			
			dt.Columns.AddRange(new DataColumn[] {new DataColumn("Key", typeof(string)), 
								new DataColumn("Caption", typeof(string)),
								new DataColumn("Visible", typeof(bool))});
						
			for(int i = 0; i < _Layout.LayoutFields.Count; i++)
			{
				dtRow = dt.NewRow();
				dtRow["Key"] = _Layout.LayoutFields[i].Key;
				// The grid caption comes from ColName; Key is the identifier that later code
				// matches on.
				dtRow["Caption"] = _Layout.LayoutFields[i].ColName;
				dtRow["Visible"] = _Layout.LayoutFields[i].Visible;
				dt.Rows.Add(dtRow);
			}

			return dt;

		}
		/// <summary>
		/// Runs the filtered item query, caches the result in mcsDataSet and returns that same
		/// DataSet reference.
		/// </summary>
		public DataSet FillItemGrid(rrFilterQuery qurey)
		{
            SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);

            DataSet ds = moBRule.DbApp.DO.ItemUpdatewzd.LoadItem(qurey, myConnection);

			return mcsDataSet = ds;
		}

        /// <summary>
        /// Builds the Key/Caption list of layout fields flagged FormulaBase, keeping one row per
        /// distinct caption. When two fields share a caption, the first field's Key wins.
        /// </summary>
        public DataTable dtPriceType()
		{
            DataTable dt = new DataTable();
			bool UpbaseOnExist;
			bool UpdatedWithExist;
			DataRow dr;
			
            dt.Columns.AddRange(new DataColumn[] {new DataColumn("Key", typeof(string)), new DataColumn("Caption", typeof(string))});
						
			for(int i = 0; i < _Layout.LayoutFields.Count; i++)
			{
				UpbaseOnExist = _Layout.LayoutFields[i].FormulaBase;
				
				// The loop runs at most once because of the break below, so it acts as an if on
				// FormulaBase.
				while(UpbaseOnExist)
				{
					// Single quotes are doubled for the DataTable.Select filter expression, so a
					// caption O'Brien is searched as 'O''Brien'; Convert.ToString turns a null
					// ColName into an empty string.
					UpdatedWithExist = dt.Select("Caption = '" + Convert.ToString(_Layout.LayoutFields[i].ColName).Replace("'", "''") + "'").Length == 0;						
					
					if(UpdatedWithExist)
					{
						dr = dt.NewRow();
						dr["Key"] = _Layout.LayoutFields[i].Key;
						dr["Caption"] = _Layout.LayoutFields[i].ColName;
						dt.Rows.Add(dr);
					}
					break;
				}
			}

			return dt;

		}

        /// <summary>
        /// Converts the edited table into a DataSet and writes it inside one transaction, so either
        /// all changes commit or none do.
        /// </summary>
        public void UpdateDetails(DataTable dt)
        {
            SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            // The connection must be open before BeginTransaction can be called.
            myConnection.Open();

            SqlTransaction myTrans = myConnection.BeginTransaction();

            try
            {
                moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetails(
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDataset(dt), myConnection, myTrans);

                myTrans.Commit();
            }
            catch (Exception Ex)
            {
                // Rolls back the partial write before the exception propagates to the caller.
                myTrans.Rollback();
                throw Ex;
            }
            finally
            {
                // Runs on both the commit and the rollback path, so the connection is released
                // even when the write fails.
                myTrans.Dispose();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Same transactional pattern as UpdateDetails, but picks a task-specific writer by
        /// comparing currentlyTask against the AppResource task constants.
        /// </summary>
        public void UpdateDetailsForEachTask(DataTable dt, string currentlyTask)
        {
            SqlConnection myConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            myConnection.Open();

            SqlTransaction myTrans = myConnection.BeginTransaction();

            try
            {
                // The conversion runs before the task is checked, so it happens even when no
                // writer matches.
                DataSet updatedDataset =
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDataset(dt);

                // Equals is an exact, case-sensitive comparison; a null currentlyTask throws here
                // inside the try, so the transaction is rolled back and the exception rethrown.
                if (currentlyTask.Equals(AppResource.TASK110))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask110(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK120))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask120(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK130))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask130(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK140))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask140(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK150))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask150(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK160))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask160(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK170))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask170(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK180))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask180(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK200))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask200(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK210))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask210(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1010))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1010(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1030))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1030(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1040))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1040(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1060))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1060(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1070))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1070(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1080))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1080(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1120))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1120(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1130))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1130(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1150))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1150(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1180))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1180(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1190))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1190(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1200))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1200(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1220))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1220(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1230))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1230(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1240))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1240(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK1260))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask1260(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5000))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5000(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5020))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5020(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5030))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5030(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5040))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5040(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5050))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5050(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5070))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5070(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5080))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5080(updatedDataset, myConnection, myTrans);
                else if (currentlyTask.Equals(AppResource.TASK5090))
                    moBRule.DbApp.DO.ItemUpdatewzd.UpdateDetailsForTask5090(updatedDataset, myConnection, myTrans);

                // When currentlyTask matches none of the constants, no writer runs and the empty
                // transaction is still committed.
                myTrans.Commit();
            }
            catch (Exception Ex)
            {
                myTrans.Rollback();
                throw Ex;
            }
            finally
            {
                myTrans.Dispose();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Looks up an item's ID from its lookup code on a connection opened for this call only.
        /// </summary>
        public int GetItemIDBaseOnItemLookupCode(string itemLookupCode)
        {
            SqlConnection mySQLConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            mySQLConnection.Open();

            try
            {
                // The return value is computed before the finally block closes the connection.
                return moBRule.DbApp.DO.ItemUpdatewzd.GetItemIDBaseOnItemLookupCode(mySQLConnection, itemLookupCode);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                mySQLConnection.Close();
            }
        }

        /// <summary>
        /// Returns the data object's supplier ID list for an item, closing the connection whether
        /// or not the query succeeds.
        /// </summary>
        public List<int> GetItemSupplierList(int itemID)
        {
            SqlConnection mySQLConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            mySQLConnection.Open();

            try
            {
                return moBRule.DbApp.DO.ItemUpdatewzd.GetItemSupplierList(mySQLConnection, itemID);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                mySQLConnection.Close();
            }
        }

        /// <summary>
        /// Resolves a supplier code to its ID using a short-lived connection.
        /// </summary>
        public int GetSupplierID(string supplierCode)
        {
            SqlConnection mySQLConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            mySQLConnection.Open();

            try
            {
                return moBRule.DbApp.DO.ItemUpdatewzd.GetSupplierID(mySQLConnection, supplierCode);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                mySQLConnection.Close();
            }
        }

        /// <summary>
        /// Fills the caller's lookup object in place instead of returning a value. Only the first
        /// row is used when several suppliers match; when the query returns null or no rows, the
        /// lookup is reset to ID 0 with empty Code and Name so stale values do not survive.
        /// </summary>
        public void GetSupplierBasedOnName(string supplierName, recSupplierLookup lookup)
        {
            SqlConnection mySQLConnection = new SqlConnection(((SessionRMS) moBRule.Session).ConnectionString);
            mySQLConnection.Open();

            try
            {
                DataTable dtSupplier =
                    moBRule.DbApp.DO.ItemUpdatewzd.GetSupplierBasedOnName(mySQLConnection, supplierName);

                if (dtSupplier != null && dtSupplier.Rows.Count > 0)
                {
                    // Reads the ID, Code and SupplierName columns, which the data object's result
                    // must contain.
                    lookup.ID = Convert.ToInt32(dtSupplier.Rows[0]["ID"]);
                    lookup.Code = dtSupplier.Rows[0]["Code"].ToString();
                    lookup.Name = dtSupplier.Rows[0]["SupplierName"].ToString();
                }
                else
                {
                    lookup.ID = 0;
                    lookup.Code = string.Empty;
                    lookup.Name = string.Empty;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                mySQLConnection.Close();
            }

        }

		#endregion
	}

	/// <summary>
	/// Event data whose three values are fixed by the constructor and exposed only through
	/// read-only properties.
	/// </summary>
	public class GetRecordCountArg : EventArgs
	{
        private string _orderNumber;
        private string _orderStatus;
		private int _tableCount;

        public GetRecordCountArg(int TableCount, string OrderNumber, string OrderStatus)
		{
			_tableCount = TableCount;
			_orderNumber = OrderNumber;
            _orderStatus = OrderStatus;
		}

        public string OrderNumber
        {
            get
            {
                return _orderNumber;
            }
        }

		public int TableCount
		{
			get
			{
				return _tableCount;
			}
		}

        public string OrderStatus
        {
            get
            {
                return _orderStatus;
            }
        }
	}
}
