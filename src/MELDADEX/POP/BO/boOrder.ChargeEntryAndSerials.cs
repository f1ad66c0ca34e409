/*
 * Adds charge-entry validation and recalculation to the order business object, plus an editor for
 * the serial numbers of an order item entry. Charge entries reject item or service rows whose
 * EntryID is 0, fill in a tax ID from the item or charge record, and recompute amounts inside a
 * row edit. The serial editor reads from and writes to the "SerialEntry" table in the order's
 * shared storage, selecting rows that belong to its owning item entry. After saving, it sets the
 * entry's quantity to receive from the number of serials divided by the quantity per unit of
 * measure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
	public partial class boOrder : boBase
	{
		#region Inner Classes

		public partial class borOrderChargeEntry : borOrderEntry
		{
			/// <summary>
			/// Reports the failure against the given column whenever the entry is text, or is an
			/// item or service entry without an ID.
			/// </summary>
			private void ValidateNotTextEntry(string columnName)
			{
				if (!IsValueEntry)
					throw new ValidationException("Entry Type must not be Text.", columnName);
			}

			#region borBase Overrides

			public override void CheckModify()
			{
				base.CheckModify();

				// Item and service entries each need a non-zero EntryID, and each case reports its
				// own message against EntryCode.
				bool isInvalidID		= (EntryType == OrderEntryType.Item) && (EntryID == 0);
				if (isInvalidID)		throw new ValidationException(((SessionRMS) Parent.BO.BRule.Session).TextRms["MSG_NOT_BLANK", "Item Code"], "EntryCode");

				bool isInvalidChargeID	= (EntryType == OrderEntryType.Service) && (EntryID == 0);
				if (isInvalidChargeID)	throw new ValidationException(((SessionRMS) Parent.BO.BRule.Session).TextRms["MSG_NOT_BLANK", "Charge Code"], "EntryCode");
			}

			public override void CheckDelete()
			{
				base.CheckDelete();
			}

			#endregion
			#region Properties

			public bool IsValueEntry
			{
				// True only for item or service entries that have a non-zero EntryID.
				get {return (EntryType == OrderEntryType.Item || EntryType == OrderEntryType.Service) && EntryID != 0;}
			}

			#endregion
			#region Method

			internal void ApplyTaxID(int taxID)
			{
				// With no EntryID, the row is left unedited and its amounts are not recalculated.
				if (this.EntryID == 0)	return;

				this.Row.BeginEdit();

				// A tax ID of 0 or 2 is replaced by the record's tax, and any other tax ID is kept
				// as given. If no record is found, 0 is applied.
				if (taxID == 0 || taxID == 2)
				{
					taxID = 0;
					switch (this.EntryType)
					{
						case OrderEntryType.Item:
							recItemPO	rowPOV	= this.Parent.BO.BRule.DbRul.Record.GetItem(EntryID, true, false);


							if (rowPOV	!= null) taxID = rowPOV.TaxID;		
							break;

						case OrderEntryType.Service:
							recCharge	rowC	= this.Parent.BO.BRule.DbApp.Record.GetCharge(this.EntryID, 0, true, null);

							if (rowC != null)
								taxID		= rowC.TaxID == 0 ? this.ItemTaxID : rowC.TaxID;
							break;
					}

					base.ApplyItemTax(taxID, true);
				}

				this.RecalculateAmounts(false);

				this.Row.EndEdit();
			}

			internal void ApplyPostMode(boOrderPostMode postMode)
			{
				// Delivery mode leaves the quantities unchanged. Any other mode invoices what is
				// left, so Quantity 10 with QtyInvoiced 4 gives QtyToInvoice 6.
				if (postMode == boOrderPostMode.Delivery)	return;

				this.Row.BeginEdit();

				this.QtyToInvoiceInternal = this.Quantity - this.QtyInvoiced;
				this.RecalculateAmounts(false);

				this.Row.EndEdit();
			}

			#endregion
			#region bliText Interface Accessor

			public string TableName
			{
				get {return "ChargeEntry";}
			}

			/// <summary>
			/// Raises change notifications for the named fields under "ChargeEntry", then signals
			/// the extended amount change.
			/// </summary>
			private void SaveTableFields(params string[] fieldNames)
			{
				this.Parent.BO.RaiseColumnChanges(this.TableName, fieldNames);
				this.NotifyExtAmountChanged();
			}

			#endregion
		}


		#endregion
		#region Inner Classes

		public class bocItemSerials : bocBase, biSerialNumberEdit
		{
			#region Private Copy

			/// <summary>
			/// Owning item entry. All storage access goes through its Parent.BO.
			/// </summary>
			private	readonly	borOrderItemEntry	orderItemEntry;

			#endregion
			#region Constructors
			
			internal bocItemSerials(borOrderItemEntry parent)
			{
				this.orderItemEntry	= parent;
			}
			
			#endregion
	
			#region Private

			private DataTable m_serials
			{
				get	{return this.orderItemEntry.Parent.BO.Storage.Tables["SerialEntry"];}
			}

			#endregion
			#region Overrides

			internal override DataRow[] Rows
			{
				// Only this entry's rows, taken through the "SerialNumber" relation, whereas
				// m_serials is the whole shared table.
				get	{return this.orderItemEntry.Row.GetChildRows("SerialNumber");}
			}

			internal override borBase CreateRecord(DataRow	record)
			{
				return new	boSerialNumber.borSerialNumber(record, this.orderItemEntry.Parent.BO, this.orderItemEntry.Item.SerialNumberCount);
			}
			
			internal	boSerialNumber.borSerialNumber	CreateNewSerialNumber()
			{
				return	new	boSerialNumber.borSerialNumber(null, orderItemEntry.Parent.BO, this.orderItemEntry.Item.SerialNumberCount);
			}

			#endregion
			#region Properties :	biSerialNumberEdit

			public bool Positive
			{
				// False only for purchase returns.
				get	{return	this.orderItemEntry.Parent.DocType != PurchaseOrderType.PurchaseReturn;}
			}
			
			public double Quantity
			{
				// Quantity still to receive, in base units. For example, Quantity 5, QtyReceived 2
				// and QtyPerUOM 12 give 36.
				get	{return	(this.orderItemEntry.Quantity - this.orderItemEntry.QtyReceived) * this.orderItemEntry.QtyPerUOM;}
			}

			public	recItemPO	Item
			{
				get	{return this.orderItemEntry.Item;}
			}

			#endregion
			#region Methods :			biSerialNumberEdit

			public bool LoadSerial(DataTable tbl)
			{
				DataRow[]	serials	= this.Rows;

				for	(int i = 0; i < serials.Length; i++)
				{
					object[]	values	= serials[i].ItemArray;
					values[1]			= null;
					tbl.Rows.Add(values);
				}

				// Marks the copied rows unchanged, so SaveSerial later sees only the user's
				// additions, edits and deletions.
				tbl.AcceptChanges();

				return	true;
			}

			public DataTable GetSerial()
			{
				bool	isEntryID;

				DataTable	thisSerial		= this.m_serials.Clone();
				foreach (DataRow row in this.m_serials.Rows)
				{
					// Deleted rows and rows with no EntryID are skipped.
					isEntryID	= (row.RowState != DataRowState.Deleted) && (row["EntryID"] != DBNull.Value) && (Convert.ToInt32(row["EntryID"]) == this.orderItemEntry.ID);
					if (!isEntryID)	continue;

					thisSerial.ImportRow(row);
				}

				return	thisSerial;
			}

			public bool SaveSerial(DataTable tbl)
			{
				bool	isMissingSN;

				boSerialNumber.borSerialNumber	bo			= this.CreateNewSerialNumber();
				DataTable						serials		= this.m_serials;
				
				// CurrentRows excludes deleted rows, so the count is the number of serials kept.
				// For example, 24 serials with QtyPerUOM 12 are validated as 2.
				DataView	viewSelectedSN		= new DataView(tbl, "", "", DataViewRowState.CurrentRows);

				isMissingSN						= false;
				// Every remaining row must carry a serial number (column 4, SerialNumber1). Deleted rows are skipped
				// because their fields cannot be read.
				for	(int f = 0; f < tbl.Rows.Count; f++)
					if	((tbl.Rows[f].RowState != DataRowState.Deleted)
						&& (String.IsNullOrEmpty(tbl.Rows[f].ItemArray[4].ToString())))
					{
						isMissingSN	= true;
						break;
					}

				if (isMissingSN)	throw new ValidationException("One or more serialised item(s) requires serial number!", "QtyToReceive");
			
				this.orderItemEntry.ValidateSerialQty(viewSelectedSN.Count / this.orderItemEntry.QtyPerUOM);

				//Refresh row state
				viewSelectedSN.RowStateFilter	= DataViewRowState.Deleted;
				// Rows deleted in the edit table are matched by their column 0 key and deleted in
				// the shared table.
				for	(int i = 0; i < viewSelectedSN.Count; i++)
				{
					DataRow row		= serials.Rows.Find(viewSelectedSN[i][0]);
					if	(row != null)	row.Delete();
				}

				//Save item serial
				viewSelectedSN.RowStateFilter	= DataViewRowState.Added | DataViewRowState.ModifiedCurrent;
				for	(int i = 0; i < viewSelectedSN.Count; i++)
				{
					// A key that is not found becomes a new row tagged with this entry's ID. The
					// single wrapper is pointed at each row in turn through ReplaceRow.
					DataRow row		= serials.Rows.Find(viewSelectedSN[i][0]);
					if	(row == null)
					{
						bo.ReplaceRow(serials.NewRow());	//Add new serial
						bo.EntryID	= this.orderItemEntry.ID;
					}
					else											bo.ReplaceRow(row);		//Update existing serial

					bo.CopyFrom(viewSelectedSN[i].Row);	
					// New rows are attached only after CopyFrom has filled them.
					if (bo.Row.RowState == DataRowState.Detached)	serials.Rows.Add(bo.Row);				
				}

				// Recounts from the relation, so the stored quantity reflects the rows that
				// survived the save.
				this.orderItemEntry.StoreQtyToReceive(this.Rows.Length / this.orderItemEntry.QtyPerUOM);

				return true;
			}

			public void	DeleteAll()
			{
				// Rows that were only ever Added are removed outright by Delete. Other rows stay
				// as Deleted until changes are accepted.
				DataRow[]	serials = this.Rows;
				for	(int i = 0; i < serials.Length; i++)
					serials[i].Delete();
			}
			#endregion
		}

		#endregion

		#region Text class for text box & others

		public class Text
		{
			/// <summary>
			/// Column name of the extended amount. The private constructor keeps the class a
			/// constant holder.
			/// </summary>
			public	const	string	RECORD_AMT		= "ExtAmount";

			#region Private .Ctor

			private Text()
			{}

			#endregion
		}

		#endregion
	}
}
