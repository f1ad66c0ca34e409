using System;
using System.Collections;
using System.ComponentModel;

namespace MELDADEX.POP.BO
{
	/// <summary>
	/// Entry for a tax ID used as reference.
	/// </summary>
	public class horTaxSourceEntryBase
	{
		private int _id;

		#region Protected fields
		protected double					qtybase = 0;
		protected double					quantity = 0;
		protected decimal					unitcost = 0;
        protected bool inv_disc = false;

		protected double					_quantity = 0;		// For computing purposes.
		protected decimal					_unitamount = 0;	// For computing purposes.
		protected decimal					_unitdiscount = 0;	// For computing purposes.
		protected decimal					_lineamount = 0;	// For computing purposes.
		protected double					_taxrate = 0;		// For computing purposes.
		protected decimal					_linebaseamt = 0;	// For computing purposes.
		protected decimal					_linebaseamt2 = 0;	// For computing purposes. 
		protected double					_lineDiscRate = 0;	// For computing purposes.
		#endregion

		#region Internal New
		internal horTaxSourceEntryBase(int id)
		{
			_id = id;
		}
		#endregion

		#region Public Properties 
		/// <summary>
		/// Tax ID.
		/// </summary>
		public int ID 
		{
			get {return _id;}
		}
		/// <summary>
		/// Quantity.
		/// </summary>
		public double Quantity 
		{
			get {return _quantity;}
		}
		/// <summary>
		/// Unit cost.
		/// </summary>
		public decimal UnitCost 
		{
			get {return unitcost;}
		}
		/// <summary>
		/// Unit price.
		/// </summary>
		public decimal UnitAmount 
		{
			get {return _unitamount;}
		}
		/// <summary>
		/// Unit discount.
		/// </summary>
		public decimal UnitDiscount
		{
			get {return _unitdiscount;}
		}
		/// <summary>
		/// Line pre tax amount.
		/// </summary>
		public decimal LineAmount 
		{
			get {return _lineamount;}
		}
		/// <summary>
		/// Tax rate.
		/// </summary>
		public double TaxRate 
		{
			get {return _taxrate;}
		}
		/// <summary>
		/// Line discount rate.
		/// </summary>
		public double LineDiscRate 
		{
			get {return _lineDiscRate;}
		}
		#endregion
	}

	// ========================================================================
	/// <summary>
	/// Entry for a total tax ID.
	/// </summary>
	public class horTaxTotalEntry
	{
		/// <summary>
		/// Holds two separate pairs of amounts. Calculation refreshes the computed pair, the manual
		/// pair survives it, and isManual picks which pair the amounts report.
		/// </summary>
		private horSalesTax					st;
		internal decimal					computedAmount = 0;	// Computed tax amount.
		internal decimal					computedBaseAmt = 0;	// Computed base amount.
		internal decimal					computedReserve = 0;
		internal decimal					manualReserve = 0;
		internal decimal					manualAmount = 0;	// Tax amount set by the user.
		internal decimal					manualBaseAmt = 0;	// Base amount set by the user.
		internal bool						isManual = false;// Whether user modified the amount or not.

		#region Internal New
		internal horTaxTotalEntry(horSalesTax st)
		{
			this.st = st;
		}
		#endregion

		#region Public Properties 
		/// <summary>
		/// Tax ID.
		/// </summary>
		public int ID 
		{
			get {return st.SalesTaxId;}
		}
		/// <summary>
		/// The tax code.
		/// </summary>
		public string Code 
		{
			get {return st.SalesTaxCode;}
		}
		/// <summary>
		/// Tax amount.
		/// </summary>
		public decimal Amount 
		{
			// Rounded to the current culture's currency digits for display. TaxAmount keeps full
			// precision, so with two digits 12.3456 shows as 12.35.
			get {return Math.Round(TaxAmount, CurrencyDecimals.DisplayDigits);}
		}
		/// <summary>
		/// Tax base amount.
		/// </summary>
		public decimal BaseAmt 
		{
			get {return Math.Round(EffectiveBaseAmt, CurrencyDecimals.DisplayDigits);}
		}
		/// <summary>
		/// True when the user has set the amounts manually, False if the calculator computed the amounts.
		/// </summary>
		public bool Manual 
		{
			get {return isManual;}
		}
		/// <summary>
		/// The tax description.
		/// </summary>
		public horSalesTax SalesTax 
		{
			get {return st;}
		}
		/// <summary>
		/// True when no amounts were set, false otherwise.
		/// </summary>
		internal bool Empty
		{
			// Only the pair of the active mode is checked, so a manual entry of zero counts as
			// empty even when computed amounts exist.
			get 
			{
				if (isManual)
					return (manualAmount == 0 && manualBaseAmt == 0);
				else
					return (computedAmount == 0 && computedBaseAmt == 0);
			}
		}
		/// <summary>
		/// Gets the tax amount of the current manual/calculation mode.
		/// </summary>
		internal decimal TaxAmount
		{
			get 
			{
				if (isManual) 
					return manualAmount;
				else
					return computedAmount;
			}
		}
		/// <summary>
		/// Gets the tax base amount of the current manual/calculation mode.
		/// </summary>
		internal decimal EffectiveBaseAmt
		{
			get 
			{
				if (isManual) 
					return manualBaseAmt;
				else
					return computedBaseAmt;
			}
		}
		#endregion

		#region Internal/Protected methods
		/// <summary>
		/// Sets all amounts to defaults and leaves manual mode.
		/// </summary>
		internal void ResetAll()
		{
			computedAmount = 0;
			computedBaseAmt = 0;
			computedReserve = 0;
			manualReserve = 0;
			manualAmount = 0;
			manualBaseAmt = 0;
			isManual = false;
		}
		/// <summary>
		/// Sets computed amounts to defaults, disregarding manual mode.
		/// </summary>
		internal void ResetComputed()
		{
			// Manual amounts and the mode are kept, so a recalculation does not discard user
			// overrides.
			computedAmount = 0;
			computedBaseAmt = 0;
			computedReserve = 0;
			manualReserve = 0;
		}
		/// <summary>
		/// Sets tax amounts for manual mode.
		/// </summary>
		internal void SetManual(decimal amt, decimal amt2)
		{
			manualAmount = amt;
			manualBaseAmt = amt2;
			isManual = true;
		}
		/// <summary>
		/// Sets tax amounts for calculation mode.
		/// </summary>
		internal void SetComputed(decimal amt, decimal amt2)
		{
			// The manual pair stays stored but is no longer reported once isManual is cleared
			// below.
			computedAmount = amt;
			computedBaseAmt = amt2;
			isManual = false;
		}
		/// <summary>
		/// Clears the manual amounts and returns to calculation mode.
		/// </summary>
		internal void ClearManual()
		{
			manualAmount = 0;
			manualBaseAmt = 0;
			isManual = false;
		}
		#endregion
	}

	// ========================================================================
	/// <summary>
	/// The invoice tax editor.
	/// </summary>
	public class hoTaxEditor : hoBase
	{
		private horTaxEditEntries			entries;

		#region Internal New
		/// <summary>
		/// One editable entry per tax in the shared item tax table, in that table's enumeration
		/// order.
		/// </summary>
		internal hoTaxEditor(BusinessRule br) : base(br)
		{
			entries = new horTaxEditEntries(this);

			foreach (horSalesTax st in br.Shared.ItemTax.SalesTaxes)
				entries.Add(st);
		}
		#endregion

		#region Public Properties 
		/// <summary>
		/// Tax entries.
		/// </summary>
		public horTaxEditEntries Entries
		{
			get {return entries;} 
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Loads entries from calculator.
		/// </summary>
		/// <param name="calc">Calculator to load from.</param>
		/// <returns>
		/// True for success, false otherwise.
		/// </returns>
		public bool Load(hoTaxCalculator calc)
		{
			horTaxTotalEntry tot;

			// Each entry's ID is looked up in the calculator, so the calculator must hold a total
			// for every tax the editor lists.
			foreach (horTaxEditEntry ent in entries)
			{
				tot = calc[ent.ID];

				// Full-precision amounts are passed; the entry rounds them to display digits
				// itself.
				ent.Initialize(tot.computedAmount, tot.computedBaseAmt, tot.manualAmount, tot.manualBaseAmt, tot.isManual);
			}

			return true;
		}
		/// <summary>
		/// Saves the manual amounts of the entries to the calculator.
		/// </summary>
		/// <param name="calc">Calculator to save to.</param>
		/// <returns>
		/// True for success, false otherwise.
		/// </returns>
		public bool Save(hoTaxCalculator calc)
		{
			horTaxTotalEntry tot;
			bool manual;

			foreach (horTaxEditEntry ent in entries)
			{
				tot = calc[ent.ID];
				manual = ent.Manual;

				// Manual entries store their already rounded values. Other entries only drop the
				// calculator's manual pair and leave its computed amounts as calculated.
				if (manual)
					tot.SetManual(ent.Amount, ent.BaseAmt);
				else
					tot.ClearManual();
			}

			return true;
		}
		#endregion
	}

	/// <summary>
	/// Collection of TaxEntryEdit rows
	/// </summary>
	public class horTaxEditEntries : CollectionBase, IBindingList
	{
		private hoTaxEditor					parent;
		private ListChangedEventHandler		ListChangedEvent;

		#region ICollection & IBindingList

		public horTaxEditEntry this[int index] 
		{
			get {return (horTaxEditEntry) List[index];}
		}

		/// <summary>
		/// Bound controls may edit rows but cannot add or delete them; the row set is fixed by the
		/// editor's constructor.
		/// </summary>
		bool IBindingList.AllowEdit
		{
			get {return true;}
		}

		bool IBindingList.AllowNew
		{
			get {return false;}
		}

		bool IBindingList.AllowRemove
		{
			get {return false;}
		}

		bool IBindingList.SupportsChangeNotification
		{
			get {return true;}
		}

		bool IBindingList.SupportsSearching
		{
			get {return false;}
		}

		bool IBindingList.SupportsSorting
		{
			get {return false;}
		}

		public event System.ComponentModel.ListChangedEventHandler ListChanged
		{
			add {ListChangedEvent += value;}
			remove {ListChangedEvent -= value;}
		}

		/// <summary>
		/// Sorting and searching are reported as unsupported, so these members throw and a bound
		/// control should not call them.
		/// </summary>
		bool IBindingList.IsSorted
		{
			get {throw new NotSupportedException();}
		}

		System.ComponentModel.ListSortDirection IBindingList.SortDirection
		{
			get {throw new NotSupportedException();}
		}

		PropertyDescriptor IBindingList.SortProperty
		{
			get {throw new NotSupportedException();}
		}

		object System.ComponentModel.IBindingList.AddNew()
		{
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.AddIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.ApplySort(PropertyDescriptor property, System.ComponentModel.ListSortDirection direction)
		{
			throw new NotSupportedException();
		}

		int System.ComponentModel.IBindingList.Find(PropertyDescriptor property, object key)
		{
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.RemoveIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		void System.ComponentModel.IBindingList.RemoveSort()
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Internal New
		internal horTaxEditEntries(hoTaxEditor parent)
		{
			this.parent = parent;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a tax entry for a given sales tax.
		/// </summary>
		/// <param name="st">Sales tax.</param>
		/// <returns>
		/// Entry index.
		/// </returns>
		public int Add(horSalesTax st) 
		{
			return List.Add(new horTaxEditEntry(this, st));
		}
		#endregion

		#region Overridden Methods

		protected override void OnClearComplete()
		{
			OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, -1));
		}

		protected override void OnInsertComplete(int index, object value) 
		{
			OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded, index));
		}

		protected override void OnRemoveComplete(int index, object value) 
		{
			OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemDeleted, index));
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue) 
		{
			if (oldValue == newValue)
				return;

			OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded, index));
		}

		protected override void OnValidate(object value) 
		{
			base.OnValidate(value);
		}

		protected virtual void OnListChanged(ListChangedEventArgs ev) 
		{
			if (ListChangedEvent == null)
				return;

			ListChangedEvent(this, ev);
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Editing an entry's properties raises no list event by itself, so this lets callers
		/// refresh one bound row after an in-place change.
		/// </summary>
		internal void NotifyItemChanged(int index)
		{
			OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged, index));
		}
		#endregion
	}

	// ========================================================================
	/// <summary>
	/// Tax entry for the editor.
	/// </summary>
	public class horTaxEditEntry
	{
		private horTaxEditEntries			parent;
		private horSalesTax					st;
		/// <summary>
		/// calcAmt and calcBaseAmt keep the rounded calculated values, so the entry can detect user
		/// edits and fall back to those values.
		/// </summary>
		private decimal						calcAmt, calcBaseAmt, _amount, _baseamt;
		private bool						_manual;

		#region Internal New
		internal horTaxEditEntry(horTaxEditEntries parent, horSalesTax st)
		{
			this.parent = parent;
			this.st = st;
		}
		#endregion

		#region Internal Methods
		internal void Initialize(decimal amt, decimal baseamt, decimal _amt, decimal _baseamt, bool manual)
		{
			_manual = manual;
			calcAmt = Math.Round(amt, CurrencyDecimals.DisplayDigits);
			calcBaseAmt = Math.Round(baseamt, CurrencyDecimals.DisplayDigits);
			// Outside manual mode the editable amounts mirror the calculated ones, so a later edit
			// is compared against equal values.
			if (manual)
			{
				this._amount = Math.Round(_amt, CurrencyDecimals.DisplayDigits);
				this._baseamt = Math.Round(_baseamt, CurrencyDecimals.DisplayDigits);
			}
			else
			{
				this._amount = calcAmt;
				this._baseamt = calcBaseAmt;
			}
		}

		internal void Reset()
		{
			_manual = false;
			calcAmt = 0;
			calcBaseAmt = 0;
			_amount = 0;
			_baseamt = 0;
		}
		#endregion

		#region Public Properties 
		/// <summary>
		/// Tax ID.
		/// </summary>
		public int ID 
		{
			get {return st.SalesTaxId;}
		}
		/// <summary>
		/// Tax code.
		/// </summary>
		public string Code 
		{
			get {return st.SalesTaxCode;}
		}
		/// <summary>
		/// True when the user has set the amounts manually, False if the calculator computed the amounts.
		/// </summary>
		public bool Manual 
		{
			get {return _manual;}
			set 
			{
				bool old;

				// Switching Manual off discards the user's amounts and restores the calculated
				// ones. Switching it on keeps the current amounts.
				_manual = value;

				old = (Manual == false) ? true : false;
				if (old)
				{
					_amount = calcAmt;
					_baseamt = calcBaseAmt;
				}
			}
		}

		/// <summary>
		/// Tax amount.
		/// </summary>
		public decimal Amount 
		{
			get {return _amount;}
			set 
			{
				// Rounding happens before the comparison. With two digits, entering 10.004 against
				// a calculated 10.00 leaves the entry in calculated mode.
				_amount = Math.Round(value, CurrencyDecimals.DisplayDigits);

				_UpdSidePanelData();
			}
		}
		/// <summary>
		/// Tax base amount.
		/// </summary>
		public decimal BaseAmt 
		{
			get {return _baseamt;}
			set 
			{
				_baseamt = Math.Round(value, CurrencyDecimals.DisplayDigits);

				_UpdSidePanelData();
			}
		}
		#endregion

		#region Private Methods
		private void _UpdSidePanelData()
		{
			// Any difference from the calculated values turns manual mode on. Editing back to them
			// does not turn it off; only setting Manual to false does.
			if (_manual == false)
				if (_amount != calcAmt || _baseamt != calcBaseAmt)
					_manual = true;
		}
		#endregion
	}
}
