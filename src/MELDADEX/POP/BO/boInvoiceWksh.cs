/*
 * Keeps an invoice worksheet in memory as a DataSet of Item rows, each with child Entry rows
 * linked by the ItemEntry relation, with typed row wrappers and collections that each track one
 * current record. boInvoiceWksh holds the batch header set by Init and builds the schema in
 * GetSchema. Its Items and Entries collections, and each item's own Entries collection, all read
 * from the shared Storage tables. Collections create a detached row with AddNew, attach it with
 * Save, move to existing rows with Load and delete the current row with Delete. Each item row
 * keeps an acceptance state derived from counts of its accepted entries, and entry toggles update
 * those counts through the parent item.
 */
using System;

namespace MELDADEX.POP.BO
{
	public class boInvoiceWksh : boBase
	{
		/// <summary>
		/// Batch header supplied by Init or copied by CopyFrom; null until then, which Task reports
		/// as None and Caption as an empty string.
		/// </summary>
		private bohInvWkshBatch _Header = null;
		private MELDADEX.POP.DB.doInvoiceWksh _DataObject = null;
		private bocInvWkshItems _Items;
		private bocInvWkshEntries _Entries;


		internal boInvoiceWksh(BusinessRule br)
			: base(br)
		{
			// The top-level collections receive this object rather than an item, so they read the
			// whole Item and Entry tables instead of one item's children.
			_Items  = new bocInvWkshItems(this);
			_Entries = new bocInvWkshEntries(this);
		}

		internal bohInvWkshBatch Batch
		{
			get { return this._Header; }
		}

		public bocInvWkshItems Items
		{
			get { return this._Items; }
		}
		public bocInvWkshEntries Entries
		{
			get { return this._Entries; }
		}
		/// <summary>
		/// Created on first read and then reused; Clear does not reset it.
		/// </summary>
		internal MELDADEX.POP.DB.doInvoiceWksh DataObject
		{
			get
			{
				if (this._DataObject != null)
					return this._DataObject;
				this._DataObject = new MELDADEX.POP.DB.doInvoiceWksh();
				return this._DataObject;
			}
		}

		/// <summary>
		/// Drops the header and the current records of both top-level collections before the base
		/// clear; per-item entry collections are not touched here.
		/// </summary>
		public override void Clear()
		{
			_Header = null;
			_Items.ClearCurrent();
			_Entries.ClearCurrent();

			base.Clear();
		}

		public void Init(bohInvWkshBatch batch)
		{
			// Clear runs first so that current records from a previous batch are not left pointing
			// at old rows.
			Clear();
			_Header = batch;
		}   

        /// <summary>
        /// Shares the source's header object instead of copying it, then merges the source rows
        /// into this Storage; AcceptChanges marks every merged row Unchanged, so later edits are
        /// measured from the copied state.
        /// </summary>
        internal void CopyFrom(boInvoiceWksh source)
		{
			Clear();
			_Header = source._Header;
            Storage.Merge(source.Storage);
			Storage.AcceptChanges();
		}

		/// <summary>
		/// Builds the two-table schema: Item rows keyed by an auto-numbered ID, and Entry rows that
		/// point at their item through ParentID.
		/// </summary>
		public override System.Data.DataSet GetSchema()
		{
			System.Data.DataSet 		ds = new System.Data.DataSet("WorkSheet");
			System.Data.DataTable		dt = new System.Data.DataTable("Item");
			System.Data.DataColumn 		dc;
			System.Data.DataColumn 		dcItemID, dcItemParentID;
			
			System.Data.DataTable		dtEntry = new System.Data.DataTable("Entry");

			System.Data.ForeignKeyConstraint constraint;

			// Table Item

			// ID
			dc = new System.Data.DataColumn("ID", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
			// Passing true makes ID the primary key of the table, which Rows.Find in
			// bocInvWkshItems.Load relies on.
			dt.Constraints.Add(new System.Data.UniqueConstraint("ItemKey", new System.Data.DataColumn[]{dc}, true));
				// New item IDs run 1, 2, 3 and so on; ReadOnly blocks later edits of the number.
				dc.AutoIncrement = true;
				dc.AutoIncrementSeed = 1;
				dc.AutoIncrementStep = 1;
				dc.AllowDBNull = false;
				dc.ReadOnly = true;
				dc.Unique = true;

			// ItemID
			dcItemID = new System.Data.DataColumn("ItemID", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dcItemID);
				dcItemID.AllowDBNull = false;

			// ItemLookupCode
			dc = new System.Data.DataColumn("ItemLookupCode", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// ItemType
			dc = new System.Data.DataColumn("ItemType", typeof(short), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// ItemDescription
			dc = new System.Data.DataColumn("Description", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// DepartmentID
			dc = new System.Data.DataColumn("DepartmentID", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// DepartmentCode
			dc = new System.Data.DataColumn("DepartmentCode", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// DepartmentName
			dc = new System.Data.DataColumn("DepartmentName", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// CategoryID
			dc = new System.Data.DataColumn("CategoryID", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// CategoryCode
			dc = new System.Data.DataColumn("CategoryCode", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// CategoryName
			dc = new System.Data.DataColumn("CategoryName", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// SupplierID
			dc = new System.Data.DataColumn("SupplierID", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// SupplierCode
			dc = new System.Data.DataColumn("SupplierCode", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// SupplierName
			dc = new System.Data.DataColumn("SupplierName", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);

			// CurrencyID
			dc = new System.Data.DataColumn("CurrencyID", typeof(int));
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = 0;

			// CurrencyCode
			dc = new System.Data.DataColumn("CurrencyCode", typeof(string));
			dt.Columns.Add(dc);

			// BinLocation
			dc = new System.Data.DataColumn("BinLocation", typeof(string), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// Quantity
			dc = new System.Data.DataColumn("Quantity", typeof(double));
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = 0;

			// Cost
			dc = new System.Data.DataColumn("Cost", typeof(decimal), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// Price
			dc = new System.Data.DataColumn("Price", typeof(decimal), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;

			// AvgCost
			dc = new System.Data.DataColumn("AvgCost", typeof(decimal), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = 0;

			// Accepted
			dc = new System.Data.DataColumn("Accepted", typeof(bool), null, System.Data.MappingType.Element);
			// Left nullable, unlike the Entry column, because a null here means only some of the
			// item's entries are accepted (see countChange).
			dt.Columns.Add(dc);
				dc.DefaultValue = false;

            // Count Total
			dc = new System.Data.DataColumn("countTotal", typeof(int), null, System.Data.MappingType.Element);
			// countTotal and countAccept hold how many entries the item has and how many of them
			// are accepted; countChange derives Accepted from these two counts.
			dt.Columns.Add(dc);
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;

            // Count Accept
			dc = new System.Data.DataColumn("countAccept", typeof(int), null, System.Data.MappingType.Element);
			dt.Columns.Add(dc);
            dc.AllowDBNull = false;
            dc.DefaultValue = 0;

			// Table Entry

			// ID
			dc = new System.Data.DataColumn("ID", typeof(int), null, System.Data.MappingType.Element);
			dtEntry.Columns.Add(dc);
			// Entry ID is also the primary key, but it has no AutoIncrement and rejects null, so
			// each entry row must be given its ID before Save adds it.
			dtEntry.Constraints.Add(new System.Data.UniqueConstraint("EntryKey", new System.Data.DataColumn[]{dc}, true));
				dc.AllowDBNull = false;
				dc.ReadOnly = true;
				dc.Unique = true;

			// ParentID
			dcItemParentID = new System.Data.DataColumn("ParentID", typeof(int), null, System.Data.MappingType.Element);
			dtEntry.Columns.Add(dcItemParentID);
				// ParentID defaults to 0, which UpdateParent treats as having no parent item.
				dcItemParentID.AllowDBNull = false;
				dcItemParentID.DefaultValue = 0;

			// DocumentID
			dc = new System.Data.DataColumn("DocumentID", typeof(int));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// DocNumber
			dc = new System.Data.DataColumn("DocNumber", typeof(string));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// DocType
			dc = new System.Data.DataColumn("DocType", typeof(int));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// ExternalDocNo
			dc = new System.Data.DataColumn("ExternalDocNo", typeof(string));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// OrderDate
			dc = new System.Data.DataColumn("OrderDate", typeof(System.DateTime));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// DatePosted
			dc = new System.Data.DataColumn("DatePosted", typeof(System.DateTime));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;
				// DatePosted defaults to DateTime.MinValue because the column rejects nulls.
				dc.DefaultValue = System.DateTime.MinValue;

			// SupplierID
			dc = new System.Data.DataColumn("SupplierID", typeof(int), null, System.Data.MappingType.Element);
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// ItemID
			dc = new System.Data.DataColumn("ItemID", typeof(int), null, System.Data.MappingType.Element);
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// UOMID
			dc = new System.Data.DataColumn("UOMID", typeof(int));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = (int)0;

			// UOMCode
			dc = new System.Data.DataColumn("UOMCode", typeof(string));
			dtEntry.Columns.Add(dc);

			// Quantity
			dc = new System.Data.DataColumn("Quantity", typeof(double));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// CurrencyID
			dc = new System.Data.DataColumn("CurrencyID", typeof(int));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = (int)0;

			// CurrencyCode
			dc = new System.Data.DataColumn("CurrencyCode", typeof(string));
			dtEntry.Columns.Add(dc);

			// UnitCost
			dc = new System.Data.DataColumn("UnitCost", typeof(decimal));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;

			// AdjCost
			dc = new System.Data.DataColumn("AdjCost", typeof(decimal));
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = (decimal)0;

			// Accepted
			dc = new System.Data.DataColumn("Accepted", typeof(bool), null, System.Data.MappingType.Element);
			dtEntry.Columns.Add(dc);
				dc.AllowDBNull = false;
				dc.DefaultValue = false;

			// Both tables must be in the DataSet before the constraint and relation between them
			// are added.
			ds.Tables.Add(dt);
			ds.Tables.Add(dtEntry);

			// Item entries
			constraint = new System.Data.ForeignKeyConstraint("FkItemEntry", new System.Data.DataColumn[]{dt.Columns["ID"]}, new System.Data.DataColumn[]{dcItemParentID});
			// Changing or deleting an item ID cascades to its entries, so deleting an item row
			// deletes its entries too. AcceptRejectRule None keeps AcceptChanges or RejectChanges
			// on an item from being pushed to its entries.
			dtEntry.Constraints.Add(constraint);
				constraint.AcceptRejectRule = System.Data.AcceptRejectRule.None;
				constraint.DeleteRule = System.Data.Rule.Cascade;
				constraint.UpdateRule = System.Data.Rule.Cascade;
			// Created with createConstraints false because FkItemEntry already enforces the link;
			// GetParentRow and GetChildRows find this relation by the name ItemEntry.
			ds.Relations.Add(new System.Data.DataRelation("ItemEntry", new System.Data.DataColumn[]{dt.Columns["ID"]}, new System.Data.DataColumn[]{dcItemParentID}, false));

			// Default sorts apply to views built from ds.DefaultViewManager; the Rows properties
			// below do not use them.
			ds.DefaultViewManager.DataViewSettings["Item"].Sort = "ItemLookupCode,SupplierCode";
			ds.DefaultViewManager.DataViewSettings["Entry"].Sort = "ParentID,DocNumber";

			return ds;
		}

        /// <summary>
        /// Reports None until Init supplies a header.
        /// </summary>
        public boInvoiceWkshTask Task
		{
			get
			{
				return (_Header == null ? boInvoiceWkshTask.None : _Header.Task);
			}
		}
		public string Caption
		{
			get
			{				
				// Looks up the task text in the session's text table using the task's numeric
				// value.
				return this._Header == null ? "" : "Task: " + Common.OptionText.GetText(BRule.Session.TextApp["BO_INVFWKSH_TASK"], (int)_Header.Task);
			}
		}

		public string GetTaskName(boInvoiceWkshTask task)
		{
			// Unlike Caption, takes the text from the application resource and works for any task,
			// whether or not a header is set.
			return MELDADEX.POP.Common.OptionText.GetText(MELDADEX.APP.Resources.AppResource.BO_INVFWKSH_TASK, (int)task);
		}

		#region Worksheet Item Object

		/// <summary>
		/// Wraps one Item row. Its Accepted column has three states: true when all entries are
		/// accepted, false when none are or there are no entries, and null when only some are.
		/// </summary>
		public class borInvWkshItem : borBase
		{
            private boInvoiceWksh _invoiceItem;
			private bocInvWkshEntries _entries;

			internal borInvWkshItem(System.Data.DataRow dr, boInvoiceWksh bo) : base(dr)
			{
                this._invoiceItem = bo;
				// This collection reads this.Row's child rows at each call, so it follows whatever
				// row the wrapper currently holds.
				this._entries = new bocInvWkshEntries(this);
			}
			public boInvoiceWksh BO
			{
				get { return _invoiceItem; }
			}
			public bocInvWkshEntries Entries
			{
				get { return this._entries; }
			}

			public int ID
			{
				get { return (int)this.Row["ID"]; }
			}
			public int ItemID
			{
				get { return (int)this.Row["ItemID"]; }
			}
			public string ItemLookupCode
			{
				get { return (string)this.Row["ItemLookupCode"]; }
			}
            public MELDADEX.APP.Core.Shared.Contracts.ItemType ItemType
			{
				get 
                {
                    return (MELDADEX.APP.Core.Shared.Contracts.ItemType)(short)this.Row["ItemType"];
                }
			}
			public string Description
			{
				get { return (string)this.Row["Description"]; }
			}
			public int DepartmentID
			{
				get { return (int)this.Row["DepartmentID"]; }
			}
			public string DepartmentCode
			{
				// The code and name columns allow null and come back as empty strings; the ID
				// columns reject null and are cast directly.
				get { return this.Row.IsNull("DepartmentCode") ? string.Empty : (string)this.Row["DepartmentCode"]; }
			}
			public string DepartmentName
			{
				get { return this.Row.IsNull("DepartmentName") ? string.Empty : (string)this.Row["DepartmentName"]; }
			}
			public int CategoryID
			{
				get { return (int)this.Row["CategoryID"]; }
			}
			public string CategoryCode
			{
				get { return this.Row.IsNull("CategoryCode") ? string.Empty : (string)this.Row["CategoryCode"]; }
			}
			public string CategoryName
			{
				get { return this.Row.IsNull("CategoryName") ? string.Empty : (string)this.Row["CategoryName"]; }
			}
			public int SupplierID
			{
				get { return (int)this.Row["SupplierID"]; }
			}
			public string SupplierCode
			{
				get { return this.Row.IsNull("SupplierCode") ? string.Empty : (string)this.Row["SupplierCode"]; }
			}
			public string SupplierName
			{
				get { return this.Row.IsNull("SupplierName") ? string.Empty : (string)this.Row["SupplierName"]; }
			}
			public string BinLocation
			{
				get { return (string)this.Row["BinLocation"]; }
			}
			public decimal Cost
			{
				get { return (decimal)this.Row["Cost"]; }
			}
			public decimal Price
			{
				get { return (decimal)this.Row["Price"]; }
			}
			public int CurrencyID
			{
				get { return (int)this.Row["CurrencyID"]; }
			}
			public string CurrencyCode
			{
				get { return this.Row.IsNull("CurrencyCode") ? string.Empty : (string)this.Row["CurrencyCode"]; }
			}
			public double Quantity
			{
				get { return this._Quantity; }
			}
			/// <summary>
			/// Writable only inside the assembly; outside callers see Quantity as read-only.
			/// </summary>
			internal double _Quantity
			{
				get { return (double)this.Row["Quantity"]; }
				set { this.Row["Quantity"] = value; }
			}
			public decimal AvgCost
			{
				get { return this._AvgCost; }
			}
			internal decimal _AvgCost
			{
				get { return (decimal)this.Row["AvgCost"]; }
				set { this.Row["AvgCost"] = value; }
			}
			public bool Accepted
			{
				// A null column, meaning some but not all entries are accepted, is reported as
				// true here; IsAcceptedNull tells the partial case apart.
				get { return IsAcceptedNull() ? true : _Accepted; }
			}
			internal bool _Accepted
			{
				get { return (bool)this.Row["Accepted"]; }
				set { this.Row["Accepted"] = value; }
			}
			internal bool IsAcceptedNull()
			{
				return this.Row.IsNull("Accepted");
			}
			internal void SetAcceptedNull()
			{
				this.Row["Accepted"] = System.Convert.DBNull;
			}
			private int _countTotal
			{
				get { return (int)this.Row["countTotal"]; }
				set { this.Row["countTotal"] = value; }

			}
			private int _countAccept
			{
				get { return (int)this.Row["countAccept"]; }
				set { this.Row["countAccept"] = value; }
			}
			/// <summary>
			/// Folds a new lot into a quantity-weighted average. Example: 10 on hand at 5.00 plus 5
			/// at 8.00 gives (8.00*5 + 5.00*10)/15 = 6.00, and the quantity becomes 15. The average
			/// uses the old quantity, so the quantity is added only afterwards.
			/// </summary>
			internal void UpdateAverageCost(double _qty, decimal _avgCost)
			{
				// With no positive quantity on hand, the old average carries no weight and is
				// replaced outright.
				bool	exists = this._Quantity > 0;
            
				if (exists) 
				{
					this._AvgCost  = (_avgCost * (decimal)_qty + this.AvgCost * (decimal)_Quantity) / (decimal)(_qty + _Quantity);
				}
				else
				{
					this._AvgCost = _avgCost;
				}
            
				this._Quantity += _qty;
			}
			/// <summary>
			/// The quantity is rounded to RoundingSettings.QuantityDigits and AvgCost to
			/// CurrencyDecimals.CostDigits, the digits of the stored costs it is compared with.
			/// </summary>
			internal void RoundAvgCost()
			{
				this._Quantity = Math.Round(this._Quantity, RoundingSettings.QuantityDigits);
				this._AvgCost = Math.Round(this._AvgCost, CurrencyDecimals.CostDigits);
			}
			/// <summary>
			/// Sets every entry to the same state and resets both counts directly, instead of going
			/// through each entry's own toggle.
			/// </summary>
			public void ToggleAccepted()
			{
				int 	count = 0;

				// Only a fully accepted item turns everything off; both false and the partial null
				// state turn everything on. Example: 1 of 3 accepted becomes 3 of 3, with
				// countAccept set to 3.
				bool _accepted = !(!this.IsAcceptedNull() && this._Accepted);

				foreach(borInvWkshEntry entry in this.Entries) 
				{
					// Written through the internal setter, so the entries do not call back into
					// this item's counts.
					entry._Accepted = _accepted;
					count += 1;
				}

				this._countTotal = count;

				if(_accepted) 
				{
					this._countAccept = count;
				}
				else 
				{
					this._countAccept = 0;
				}

				this.countChange();
			}
			/// <summary>
			/// Counts one more entry, and one more accepted entry if the flag is set. Example: 2 of
			/// 2 plus an unaccepted entry becomes 2 of 3, so Accepted goes null.
			/// </summary>
			internal void IncrementCounts(bool _accepted)
			{
				int	count = this._countTotal;
				this._countTotal = count + 1;

				if(_accepted) 
				{
					count = this._countAccept;
					this._countAccept = count + 1;
				}

				this.countChange();
			}
			/// <summary>
			/// Reverse of IncrementCounts; the flag must match the removed entry's state for
			/// countAccept to stay equal to the real number of accepted entries.
			/// </summary>
			internal void DecrementCounts(bool _accepted)
			{
				int	count = this._countTotal;
				this._countTotal = count - 1;

				if(_accepted) 
				{
					count = this._countAccept;
					this._countAccept = count - 1;
				}

				this.countChange();
			}
			/// <summary>
			/// Moves countAccept by one after an entry flips and leaves countTotal unchanged; the
			/// flag is the entry's new state.
			/// </summary>
			internal void ApplyAcceptChange(bool _isAccepted)
			{
				int	count;

				if(_isAccepted) 
				{
					count = this._countAccept;
					this._countAccept = count + 1;
				}
				else 
				{
					count = this._countAccept;
					this._countAccept = count - 1;
				}

				this.countChange();
			}
			/// <summary>
			/// Derives the three-state Accepted from the counts: 0 accepted or 0 total gives false,
			/// equal counts give true, and anything else gives null. Example: 3 of 3 gives true, 1
			/// of 3 gives null.
			/// </summary>
			private void countChange()
			{
				bool allAccepted;

				if(this._countAccept == 0 || this._countTotal == 0)
				{
					this._Accepted = false;
					return;
				}

				allAccepted = this._countAccept == this._countTotal;

				if(!allAccepted)
				{
					this.SetAcceptedNull();
					return;
				}

				this._Accepted = true;
				return;
			}
		}

		#endregion
		
		#region Worksheet Item Collection Object

		/// <summary>
		/// Collection over the Item table that holds one current item wrapper, which Load moves
		/// between rows.
		/// </summary>
		public class bocInvWkshItems : bocBase
		{
			private boInvoiceWksh _tasks;
			private borInvWkshItem _current;


			internal bocInvWkshItems(boInvoiceWksh bo)
			{
                this._tasks = bo;
			}

			private System.Data.DataTable ItemTable
			{
				get { return this._tasks.Storage.Tables["Item"]; }
			}

			// Must be override in child
			internal override System.Data.DataRow[] Rows
			{
				// CurrentRows leaves out rows marked deleted, so Delete takes effect here at once.
				get { return this.ItemTable.Select(string.Empty, string.Empty, System.Data.DataViewRowState.CurrentRows); }
			}
			internal override borBase CreateRecord(System.Data.DataRow row)
			{
				return new borInvWkshItem(row, this._tasks);
			}

            public borInvWkshItem Current
			{
				get { return this._current; }
			}
			public boInvoiceWksh BO
			{
				get { return this._tasks; }
			}
			internal void ClearCurrent()
			{
				this._current = null;
			}
			/// <summary>
			/// The new row stays out of the table, and out of Rows, until Save adds it.
			/// </summary>
			internal bool AddNew()
			{
				this._current = new borInvWkshItem(this.ItemTable.NewRow(), this._tasks);
				return this._current != null;
			}
            /// <summary>
            /// Returns true without adding anything when the current row is already in the table,
            /// so calling Save twice adds the row once; CheckModify runs only for a detached row.
            /// </summary>
            internal bool Save()
			{
				if (_current == null)
					return false;
				if (_current.Row.RowState != System.Data.DataRowState.Detached)
					return true;
				_current.CheckModify();
                ItemTable.Rows.Add(_current.Row);
				return true;
			}
			public bool Load(int ID)
			{
				// Finds the row by primary key. The current wrapper is reused through ReplaceRow
				// rather than replaced, so existing references to Current see the newly loaded
				// item.
				if (this._current != null && this._current.ID == ID)
					return true;	// Already loaded				

				System.Data.DataRow	dr = this.ItemTable.Rows.Find(ID);

				if (dr == null)
					return false;

				if (this._current == null)				
					this._current = new borInvWkshItem(dr, this._tasks);
				else				
					this._current.ReplaceRow(dr);
				
				return this._current != null;
			}
			public bool Load(System.Data.DataRow dr)
			{
				if (dr == null)
					return false;

				// Compares IDs, so a different DataRow object with the same ID counts as already
				// loaded.
				if (this._current != null && (this._current.ID == (int) dr["ID"]))
					return true;	// Already loaded	

				if (this._current == null)
					this._current = new borInvWkshItem(dr, this._tasks);
				else
					this._current.ReplaceRow(dr);				

				return this._current != null;
			}
			public bool Load(System.Data.DataRowView drv)
			{
				if (drv == null)
					return false;

				return this.Load(drv.Row);
			}
			/// <summary>
			/// Returns the first match when several rows share the same item and supplier pair.
			/// </summary>
			internal bool LoadByItemAndSupplier(int itemID, int supplierID)
			{
				if (this._current != null && this._current.ItemID == itemID && this._current.SupplierID == supplierID)
					return true;	// Already loaded				

				System.Data.DataRow[]	dr = this.ItemTable.Select(string.Format("ItemID = {0} AND SupplierID = {1}", itemID, supplierID));

				if (dr == null || dr.Length == 0)
					return false;

				return this.Load(dr[0]);
			}
			/// <summary>
			/// A row added since the last AcceptChanges is removed outright and any other row is
			/// marked Deleted. In both cases the cascade on FkItemEntry deletes the item's entries,
			/// and Current becomes null.
			/// </summary>
			public bool Delete()
			{
				if (this._current == null)
					return false;

				this._current.Row.Delete();
				this._current = null;

				return true;
			}
		}
		#endregion
		
		#region Worksheet Entry Object

		/// <summary>
		/// Wraps one Entry row and keeps a Parent item wrapper for it; entry toggles update that
		/// parent's counts.
		/// </summary>
		public class borInvWkshEntry : borBase
		{
			private bool			_new = false;
            private boInvoiceWksh _invoiceItem;
			private borInvWkshItem	_parent;

            internal borInvWkshEntry(System.Data.DataRow dr, boInvoiceWksh bo, borInvWkshItem parent)
				: base(dr)
			{
                this._invoiceItem = bo;
				this._parent = parent;
				// Without a parent from the caller, the entry gets its own item wrapper with no
				// row, which UpdateParent binds to the parent row. A parent from the caller sets
				// _new, and UpdateParent then leaves that parent as given.
				if (this._parent == null)
				{
					this._parent = new borInvWkshItem(null, bo);
				}
				else
				{
					this._new = true;
				}

				this.UpdateParent();
			}
			/// <summary>
			/// Rebinds the parent after moving to another row, so Parent matches the new row's
			/// ParentID.
			/// </summary>
			internal override void ReplaceRow(System.Data.DataRow row)
			{
				base.ReplaceRow(row);
				this.UpdateParent();
			}
			public borInvWkshItem Parent
			{
				get { return this._parent; }
			}
			public int ID
			{
				get { return (int)this.Row["ID"]; }
			}
			public int DocumentID
			{
				get { return (int)this.Row["DocumentID"]; }
			}
			public int DocType
			{
				get { return (int)this.Row["DocType"]; }
			}
			public string DocNumber
			{
				get { return (string)this.Row["DocNumber"]; }
			}
			public string ExternalDocNo
			{
				get { return (string)this.Row["ExternalDocNo"]; }
			}
			public System.DateTime OrderDate
			{
				get { return (System.DateTime)this.Row["OrderDate"]; }
			}
			public System.DateTime DatePosted
			{
				get { return (System.DateTime)this.Row["DatePosted"]; }
			}
			public int SupplierID
			{
				get { return (int)this.Row["SupplierID"]; }
			}
			public int ItemID
			{
				get { return (int)this.Row["ItemID"]; }
			}
			public int UOMID
			{
				get { return (int)this.Row["UOMID"]; }
			}
			public string UOMCode
			{
				get { return this.Row.IsNull("UOMCode") ? string.Empty : (string)this.Row["UOMCode"]; }
			}
			public double Quantity
			{
				get { return (double)this.Row["Quantity"]; }
			}
			public int CurrencyID
			{
				get { return (int)this.Row["CurrencyID"]; }
			}
			public string CurrencyCode
			{
				get { return this.Row.IsNull("CurrencyCode") ? string.Empty : (string)this.Row["CurrencyCode"]; }
			}
			public decimal UnitCost
			{
				get { return (decimal)this.Row["UnitCost"]; }
			}
			public decimal AdjCost
			{
				get { return (decimal)this.Row["AdjCost"]; }
			}
			internal int ParentID
			{
				get { return (int)this.Row["ParentID"]; }
				// Setting ParentID also rebinds the parent, except for entries created with a
				// parent, which keep it.
				set
				{
					this.Row["ParentID"] = value;
					this.UpdateParent();
				}
			}

			/// <summary>
			/// A ParentID of 0 binds the parent wrapper to no row; any other value binds it to the
			/// Item row found through the ItemEntry relation.
			/// </summary>
			private void UpdateParent()
			{
				if (this._new)
					return;
				else if (this.ParentID == 0)
					this._parent.ReplaceRow((System.Data.DataRow)null);
				else
					this._parent.ReplaceRow(this.Row.GetParentRow("ItemEntry"));
			}

			public bool Accepted
			{
				get { return this._Accepted; }
			}
			internal bool _Accepted
			{
				get { return (bool)this.Row["Accepted"]; }
				set { this.Row["Accepted"] = value; }
			}
			/// <summary>
			/// Flips the flag and has the parent item move its accepted count by one, so the
			/// parent's three-state Accepted stays in step.
			/// </summary>
			public void ToggleAccepted()
			{
                _Accepted = !_Accepted;
                OnToggleAccepted(0);
			}
			/// <summary>
			/// Action 1 counts an added entry, 2 a removed one, and any other value, including the
			/// 0 passed by ToggleAccepted, an accept change. Nothing happens when Parent.Loaded is
			/// false.
			/// </summary>
			private void OnToggleAccepted(int action)
			{
                if (!Parent.Loaded)
					return;

				switch (action) 
				{
					case 1:	Parent.IncrementCounts(this._Accepted);
						break;
					case 2:	Parent.DecrementCounts(this._Accepted);
						break;
					default: 
						Parent.ApplyAcceptChange(this._Accepted);
						break;
				}
			}
		}
		#endregion

		#region Worksheet Entry Collection Object

		/// <summary>
		/// Entry collection with two modes: built from the worksheet it covers every Entry row, and
		/// built from an item it covers only that item's child rows and checks ParentID on Load.
		/// </summary>
		public class bocInvWkshEntries : bocBase
		{
            private boInvoiceWksh _tasks;
			private borInvWkshItem	_parent;
			private borInvWkshEntry _current = null;

            internal bocInvWkshEntries(boInvoiceWksh bo)
			{
                this._tasks = bo;
				this._parent = null;
			}
            internal bocInvWkshEntries(borInvWkshItem parent)
			{
                this._tasks = parent.BO;
				this._parent = parent;
			}

			private System.Data.DataTable EntryTable
			{
				get { return this._tasks.Storage.Tables["Entry"]; }
			}

			// Must be override in child
			internal override System.Data.DataRow[] Rows
			{
				get 
				{
					System.Data.DataRow[]	dr = null;

					// GetChildRows follows the ItemEntry relation from the parent wrapper's
					// current row.
					if (this._parent != null)
						dr = this._parent.Row.GetChildRows("ItemEntry");
					else
						dr =this.EntryTable.Select(string.Empty, string.Empty, System.Data.DataViewRowState.CurrentRows);
				
					return dr;
				}
			}
			internal override borBase CreateRecord(System.Data.DataRow row)
			{
				return new borInvWkshEntry(row, this._tasks, this._parent);
			}

            public boInvoiceWksh BO
			{
				get { return this._tasks; }
			}
			public borInvWkshEntry Current
			{
				get { return this._current; }
			}
			public borInvWkshItem Parent
			{
				get { return this._parent; }
			}
			internal void ClearCurrent()
			{
				this._current = null;
			}
			internal bool AddNew()
			{
				// Only a collection tied to a loaded item can add; the top-level collection always
				// returns false. The new entry gets that item's ID as ParentID but stays detached
				// until Save.
				if (this._parent == null || !this._parent.Loaded)
					return false;

				this._current = new borInvWkshEntry(this.EntryTable.NewRow(), this._tasks, this._parent);
				this._current.ParentID = this._parent.ID;

				return this._current != null;
			}
            internal bool Save()
			{
				if (_current == null)
					return false;
				if (_current.Row.RowState != System.Data.DataRowState.Detached)
					return true;
				_current.CheckModify();
                EntryTable.Rows.Add(_current.Row);
				return true;
			}
			public bool Load(int ID)
			{
				if (this._current != null && this._current.ID == ID)
					return true;	// Already loaded				

				System.Data.DataRow	dr = this.EntryTable.Rows.Find(ID);

				if (dr == null)
					return false;
					
				// In per-item mode, a found row that belongs to another item is refused.
				if (this._parent != null && this._parent.ID != (int) dr["ParentID"])
					return false;

				if (this._current == null)				
					this._current = new borInvWkshEntry(dr, this._tasks, this._parent);
				else				
					this._current.ReplaceRow(dr);
				
				return this._current != null;
			}
			public bool Load(System.Data.DataRow dr)
			{
				if (dr == null)
					return false;

				if (this._current != null && (this._current.ID == (int) dr["ID"]))
					return true;	// Already loaded	

				if (this._parent != null && this._parent.ID != (int) dr["ParentID"])
					return false;

				if (this._current == null)
					this._current = new borInvWkshEntry(dr, this._tasks, this._parent);
				else
					this._current.ReplaceRow(dr);				

				return this._current != null;
			}
			public bool Load(System.Data.DataRowView drv)
			{
				if (drv == null)
					return false;

				return this.Load(drv.Row);
			}
			/// <summary>
			/// Deletes the current entry row and clears Current; the parent item's counts are not
			/// changed here.
			/// </summary>
			public bool Delete()
			{
				if (this._current == null)
					return false;

				this._current.Row.Delete();
				this._current = null;

				return true;
			}
		}
		#endregion
	}
}
