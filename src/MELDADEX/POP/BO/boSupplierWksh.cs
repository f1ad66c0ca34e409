/*
 * Keeps an in-memory worksheet of supplier rows so a batch task can stage changes to one of three
 * settings before anything is written. Each row holds a current value and a "New" value for the
 * inactive flag, the tax-exempt flag and the minimum order value. boSupplierWksh owns the
 * worksheet storage and the batch. The batch's task decides which pair of columns a row compares
 * to report itself modified. bocWkshSuppliers reads the "Supplier" table and keeps a single
 * current-record cursor that Load, AddNew, Save and Delete move or act on, and Clear resets both
 * the batch and that cursor.
 */
using System;
using System.Data;
using System.Text;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;
using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
	//================================================================
	public class boSupplierWksh : boBase
	{
		#region [ Construction ]
		/// <summary>
		/// The collection is created once and lives as long as the worksheet, so Clear only resets
		/// its cursor and never replaces it.
		/// </summary>
		internal boSupplierWksh(BusinessRule br)
			: base(br)
		{
			mSuppliers = new bocWkshSuppliers(this);
		}
		#endregion
		#region [ Internal and public properties, methods ]
		#region [ Internal properties, methods ]
		/// <summary>
		/// Created on the first read of DB and then reused for the life of this object.
		/// </summary>
		private doSupplierWksh mDB = null;
		/// <summary>
		/// Null until Init or Batch runs, and null again after Clear, which is why Task and Caption
		/// test it before reading it.
		/// </summary>
		private bohSupplierBatch mBatch = null;
		private bocWkshSuppliers mSuppliers = null;

		internal bohSupplierBatch CurrentBatch
		{
			get { return mBatch; }
		}
		internal doSupplierWksh DB
		{
			get 
			{
				if (mDB != null)
				{
					return mDB;
				}
				else
				{
					mDB = new doSupplierWksh();
					return mDB;
				}
			}
		}
		#endregion
		#region [ Public properties, methods ]
		public boSupplierWksh.bocWkshSuppliers Suppliers
		{
			get { return mSuppliers; }
		}
		/// <summary>
		/// Dropping the batch makes Task return its default, so Modified reports false for every
		/// row until a new batch is set.
		/// </summary>
		public override void Clear()
		{
			mBatch = null;
			mSuppliers.ResetCurrent();
			base.Clear();
		}
		/// <summary>
		/// Clearing first keeps rows or a cursor from an earlier batch from carrying over under the
		/// new task.
		/// </summary>
		public void Init(bohSupplierBatch batch)
		{
			this.Clear();
			mBatch = batch;
		}
		/// <summary>
		/// Takes the other worksheet's batch reference and merges its storage into this one after
		/// clearing. AcceptChanges then marks every merged row Unchanged, so the copied rows no
		/// longer count as pending inserts or edits here.
		/// </summary>
		internal void Batch(boSupplierWksh boSupplierWksh)
		{
			this.Clear();
			this.mBatch = boSupplierWksh.CurrentBatch;
			
			this.Storage.Merge(boSupplierWksh.Storage);
			this.Storage.AcceptChanges();
		}
		/// <summary>
		/// to add a table to workspace for multiple Add during the same session
		/// </summary>
		public bool AddSupplier(int ID)
		{
			// Loading one supplier by ID is handed to SupplierWorksheetLoader, and its success
			// flag is passed back unchanged.
			return SupplierWorksheetLoader.LoadWorksheetSupplier(this, ID);
		}
		#endregion
		#endregion
		#region [ Business Rule ]
		/// <summary>
		/// Builds one "Supplier" table keyed by ID in which no column accepts DBNull. The "New"
		/// copies start at false or 0, so a fresh row shows a staged change only when its current
		/// value differs from that default.
		/// </summary>
		public override DataSet GetSchema()
		{
			DataColumn col;
			DataTable tab;

			System.Data.DataSet ds = new System.Data.DataSet("WorkSheet");

			tab = new DataTable("Supplier");
			ds.Tables.Add(tab);

			col = new DataColumn("ID", typeof(int), null, MappingType.Element);
			tab.Columns.Add(col);
			// Passing true makes this constraint the table's primary key, which Rows.Find in
			// Load(int) needs; without a primary key Find throws.
			tab.Constraints.Add(new UniqueConstraint("SupplierKey",
				new DataColumn[] { col }, true));
			col.AllowDBNull = false;
			// ReadOnly stops a row's ID from being edited once the row is in the table.
			col.ReadOnly = true;
			col.Unique = true;

			// This column and the string columns have no default, so each must be set before
			// Rows.Add; otherwise adding the row throws.
			col = new DataColumn("LastUpdated", typeof(DateTime), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("Code", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("AccountNumber", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("SupplierName", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("ContactName", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("Address1", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("Address2", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("City", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("Zip", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("State", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("Country", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("PhoneNumber", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("FaxNumber", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("EmailAddress", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("WebPageAddress", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("TaxNumber", typeof(string), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			col = new DataColumn("CurrencyID", typeof(int), null, MappingType.Element);
			col.AllowDBNull = false;
			tab.Columns.Add(col);

			// Each flag is paired with a "New" column, and both default to false.
			col = new DataColumn("Inactive", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tab.Columns.Add(col);

			col = new DataColumn("InactiveNew", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tab.Columns.Add(col);

			col = new DataColumn("TaxExempt", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tab.Columns.Add(col);

			col = new DataColumn("TaxExemptNew", typeof(bool), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = false;
			tab.Columns.Add(col);

			// The minimum order value and its "New" copy default to 0.
			col = new DataColumn("MinOrderValue", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0.0m;
			tab.Columns.Add(col);

			col = new DataColumn("MinOrderValueNew", typeof(decimal), null, MappingType.Element);
			col.AllowDBNull = false;
			col.DefaultValue = 0.0m;
			tab.Columns.Add(col);

			// Only views made through the DefaultViewManager sort by Code. Rows does not
			// use this setting.
			ds.DefaultViewManager.DataViewSettings["Supplier"].Sort = "Code";

			return ds;

		} // GetSchema
		#endregion
		#region [ Properties ]
		/// <summary>
		/// With no batch it returns the enum's zero value rather than throwing.
		/// </summary>
		public boSupplierWkshTask Task
		{
			get
			{
				if (mBatch == null)
					return default(boSupplierWkshTask);

				return mBatch.Task;
			}
		}
		/// <summary>
		/// Returns an empty string when no batch is set. Otherwise it returns "Task: " plus the
		/// option text found by the task's integer value in the session text.
		/// </summary>
		public string Caption
		{
			get
			{
				bool enabled = (mBatch != null);
				StringBuilder sb = new StringBuilder();

				if (enabled)
					sb.AppendFormat("Task: {0}",
						OptionText.GetText(
							BRule.Session.TextApp["BO_VENDWKSH_TASK"],
							(int)mBatch.Task));

				return sb.ToString();
			}
		}
		#endregion
		#region [ Helper  functions ]
		/// <summary>
		/// Uses the same option lookup as Caption but reads it from AppResource, and it accepts any
		/// task rather than only the current batch's.
		/// </summary>
		public string GetTaskName(boSupplierWkshTask task)
		{
			return OptionText.GetText(
				AppResource.BO_VENDWKSH_TASK,
				(int)task);
		}
		#endregion
		#region [ Collections ]
		#region [ borWkshSupplier ]
		/// <summary>
		/// Wraps one worksheet row. Each getter casts the stored value directly, so reading a
		/// column that still holds DBNull (for example on a row just made by AddNew) throws. Only
		/// the three "New" values can be written.
		/// </summary>
		public class borWkshSupplier : borBase
		{
			#region [ Construction ]
			internal borWkshSupplier(DataRow dr, boSupplierWksh bo)
				: base(dr)
			{
				this.mBO = bo;
			}
			#endregion
			#region [ Properties ]
			private boSupplierWksh mBO;

			public boSupplierWksh BO
			{
				get { return mBO; }
			}
			 public int ID
			{
				get { return (int)Row["ID"]; }
			}
			public DateTime LastUpdated
			{
				get { return (DateTime)Row["LastUpdated"]; }
			} 
			public string Code
			{
				get { return (string)Row["Code"]; }
			}
			public string AccountNumber
			{
				get { return (string)Row["AccountNumber"]; }
			}
			public string SupplierName
			{
				get { return (string)Row["SupplierName"]; }
			}
			public string ContactName
			{
				get { return (string)Row["ContactName"]; }
			}
			public string Address1
			{
				get { return (string)Row["Address1"]; }
			}
			public string Address2
			{
				get { return (string)Row["Address2"]; }
			}
			public string City
			{
				get { return (string)Row["City"]; }
			}
			public string Zip
			{
				get { return (string)Row["Zip"]; }
			}
			public string State
			{
				get { return (string)Row["State"]; }
			}
			public string Country
			{
				get { return (string)Row["Country"]; }
			}
			public string PhoneNumber
			{
				get { return (string)Row["PhoneNumber"]; }
			}
			public string FaxNumber
			{
				get { return (string)Row["FaxNumber"]; }
			}
			public string EmailAddress
			{
				get { return (string)Row["EmailAddress"]; }
			}
			public string WebPageAddress
			{
				get { return (string)Row["WebPageAddress"]; }
			}
			public string TaxNumber
			{
				get { return (string)Row["TaxNumber"]; }
			}
			public int CurrencyID
			{
				get { return (int)Row["CurrencyID"]; }
			}
			public bool Inactive
			{
				get { return (bool)Row["Inactive"]; }
			}
			public bool TaxExempt
			{
				get { return (bool)Row["TaxExempt"]; }
			}
			public decimal MinOrderValue
			{
				get { return (decimal)Row["MinOrderValue"]; }
			}
			public bool InactiveNew
			{
				get { return (bool)Row["InactiveNew"]; }
				set { Row["InactiveNew"] = value; }
			}
			public bool TaxExemptNew
			{
				get { return (bool)Row["TaxExemptNew"]; }
				set { Row["TaxExemptNew"] = value; }
			}
			public decimal MinOrderValueNew
			{
				get { return (decimal)Row["MinOrderValueNew"]; }
				set { Row["MinOrderValueNew"] = value; }
			}
			/// <summary>
			/// Compares only the column pair that the batch task selects. With the MinAmount task,
			/// MinOrderValue 100 and MinOrderValueNew 120 give true, while a differing TaxExemptNew
			/// on the same row is ignored.
			/// </summary>
			public bool Modified
			{
				get 
				{
					boSupplierWkshTask task = this.BO.Task;
					switch (task)
					{
						case boSupplierWkshTask.TaxExempt:
							return TaxExempt != TaxExemptNew;
						case boSupplierWkshTask.MinAmount:
							return MinOrderValue != MinOrderValueNew;
						case boSupplierWkshTask.Inactive:
							return Inactive != InactiveNew;
						default:
							return false;
					}
				}
			}
			#endregion
		}
		#endregion
		#region [ bocWkshSupplers ]
		/// <summary>
		/// Keeps one current record, mCurrent, which the Load overloads position and which AddNew,
		/// Save and Delete act on.
		/// </summary>
		public class bocWkshSuppliers : bocBase
		{
			#region [ Construction ]
			internal bocWkshSuppliers(boSupplierWksh bo)
			{
				mBO = bo;
			}
			#endregion
			#region [ Properties ]
			private boSupplierWksh mBO;
			private boSupplierWksh.borWkshSupplier mCurrent = null;

			private DataTable SuppliersTable
			{
				get { return mBO.Storage.Tables["Supplier"]; }
			}
			/// <summary>
			/// An empty filter and sort with CurrentRows returns every row in table order except
			/// those marked deleted by Delete.
			/// </summary>
			internal override DataRow[] Rows
			{
				get { return SuppliersTable.Select("", "", DataViewRowState.CurrentRows); }
			}
			internal override borBase CreateRecord(DataRow dr)
			{
				return new boSupplierWksh.borWkshSupplier(dr, mBO);
			}
			public boSupplierWksh.borWkshSupplier Current
			{
				get { return mCurrent; }
			}
			public boSupplierWksh BO
			{
				get { return mBO; }
			}
			#endregion
			#region [ Action Methods ]
			internal void ResetCurrent()
			{
				mCurrent = null;
			}
			/// <summary>
			/// NewRow gives a detached row that becomes the cursor but stays out of the table and
			/// out of Rows until Save adds it.
			/// </summary>
			internal bool AddNew()
			{
				DataTable dt = this.SuppliersTable;
				DataRow dr = dt.NewRow();
				mCurrent = new boSupplierWksh.borWkshSupplier(dr, mBO);
				return (mCurrent != null);
			}
			/// <summary>
			/// Rows marked by Delete are removed for good here, and the remaining rows become
			/// Unchanged.
			/// </summary>
			internal void AcceptAll()
			{
				SuppliersTable.AcceptChanges();
			}
			/// <summary>
			/// Only a detached cursor row is added to the table, because edits to an attached row
			/// already live in the table. Rows.Add throws on a duplicate ID or on an unset
			/// non-nullable column.
			/// </summary>
			internal bool Save()
			{
				if (mCurrent == null)
					return false;

				bool exists = (mCurrent.Row.RowState != DataRowState.Detached);

				if (!exists)
				{
					mCurrent.CheckModify();
					DataTable dt = this.SuppliersTable;
					dt.Rows.Add(mCurrent.Row);
				}
				return true;
			}
			public bool Load(int ID)
			{
				// The IsNull test avoids casting DBNull when the cursor is a new row with no ID
				// yet.
				if (mCurrent != null && !mCurrent.Row.IsNull("ID") && mCurrent.ID == ID)
					return true;

				DataTable dt = this.SuppliersTable;
				DataRow dr = dt.Rows.Find(ID);

				// A missing ID returns false and leaves the cursor where it was.
				if (dr == null)
				{
					return false;
				}

				// An existing record object is retargeted with ReplaceRow rather than replaced, so
				// holders of Current keep the same object.
				if (mCurrent == null)
					mCurrent = new boSupplierWksh.borWkshSupplier(dr, mBO);
				else
					mCurrent.ReplaceRow(dr);
				return (mCurrent != null);
			}
			public bool Load(DataRow dr)
			{
				if (dr == null)
					return false;

				// Casting dr["ID"] throws if the passed row has no ID, and nothing checks that the
				// row belongs to this worksheet's table.
				if (mCurrent != null && !mCurrent.Row.IsNull("ID") && mCurrent.ID == (int)dr["ID"])
					return true;

				if (mCurrent == null)
					mCurrent = new boSupplierWksh.borWkshSupplier(dr, mBO);
				else
					mCurrent.ReplaceRow(dr);
				return (mCurrent != null);
			}
			public bool Load(DataRowView drv)
			{
				if (drv == null)
					return false;

				return Load(drv.Row);
			}
			/// <summary>
			/// Clears the cursor after deleting, so a later Save returns false until another row is
			/// loaded or added.
			/// </summary>
			public bool Delete()
			{
				if (mCurrent == null)
					return false;

				mCurrent.Row.Delete();
				mCurrent = null;
				return true;
			}
			#endregion
		}
		#endregion
		#endregion
	}
	#region [ bohSupplierBatch ]
	//================================================================
	public class bohSupplierBatch : bohBase
	{
		#region [ Construction ]
		/// <summary>
		/// Holds the task that drives Modified and Caption, together with the filter query, for one
		/// worksheet run.
		/// </summary>
		public bohSupplierBatch(boSupplierWkshTask task, rrFilterQuery query)
		{
			mTask = task;
			mQuery = query;
		}
		#endregion

		#region [ Properties ]
		boSupplierWkshTask mTask;
		rrFilterQuery mQuery;
		/// <summary>
		/// DateTime.Today is evaluated when the batch is built, so WorkDate stays at that date even
		/// if the session runs past midnight.
		/// </summary>
		DateTime mWorkDate = DateTime.Today;

		public boSupplierWkshTask Task
		{
			get { return mTask; }
		}
		public rrFilterQuery Query
		{
			get { return mQuery; }
		}

		public DateTime WorkDate
		{
			get { return mWorkDate; }
		}
		/// <summary>
		/// These values are public fields with no validation, and they start at false and 0.
		/// </summary>
		public bool ManualUpdate = false;
		public bool Inactive = false;
		public bool TaxExempt = false;
		public decimal MinOrderValue = 0;
		#endregion
	}
	#endregion
}
