/*
 * Works out what one item costs from one supplier, and what discount applies, at a given date and
 * in a given pricing currency. Initialize or SetSupplierItem fills the shared state: the item
 * cost, the supplier-item record, and the price-break and discount DataSets. Loading uses the
 * business rule's open connection, or a private one opened for the call. FindCost, FindDiscount,
 * HasPriceForQuantity and GetCostForQuantity only read that state, so they must run after one of
 * the loaders. Until then the lists are null and the cost is zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using MELDADEX.POP.BO;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.DB;
using System.Runtime.CompilerServices;

namespace MELDADEX.POP.BO
{
    public class hoItemSupplier : hoBase
    {
        private int		m_ItemID;
        private int		m_SupplierID;
        private int		m_PricingCurrencyID;
        /// <summary>
        /// Converted once from the double argument so that all cost arithmetic stays in decimal.
        /// </summary>
        private decimal	m_ExchangeRate;
        private DateTime m_EffectiveDate;
        /// <summary>
        /// The item's own cost, used as the last fallback in FindCost; it stays zero until a loader
        /// sets it.
        /// </summary>
        private decimal	m_Cost;
		/// <summary>
		/// Stays null when no supplier record with a nonzero ID was found, and then FindCost skips
		/// the supplier branch.
		/// </summary>
		private recSupplierItemPO	m_SupplierItem;
		/// <summary>
		/// Price breaks; only Tables[0] is read, using its MinQuantity, UOMID, CurrencyID and
		/// UnitCost columns.
		/// </summary>
		private DataSet	m_PriceList;
		/// <summary>
		/// Discount breaks read by FindDiscount; SetSupplierItem leaves this null, so FindDiscount
		/// then returns 0.
		/// </summary>
		private DataSet	m_DiscountList;

        internal hoItemSupplier(BusinessRule br) : base(br) { }

        /// <summary>
        /// Zeroing the IDs makes the next SetSupplierItem call see a change and reload, because its
        /// early exit compares them, unless the new record's IDs are also zero.
        /// </summary>
        public void Clear()
        {
            m_ItemID = 0;
            m_SupplierID = 0;
        }

		/// <summary>
		/// Batch variant: the supplier-item row comes from calcSet's SupplierList table instead of
		/// a query, while prices and discounts are still queried.
		/// </summary>
		internal void Initialize( int itemID, int supplierID, int pricingCurrencyID, double exchangeRate, DateTime effectiveDate, recItem itemRecord, DataSet calcSet )
        {
            m_ExchangeRate = (decimal) exchangeRate;
            m_ItemID = itemID;
            m_SupplierID = supplierID;
            m_PricingCurrencyID = pricingCurrencyID;
            m_EffectiveDate = effectiveDate;
            m_Cost = 0;
			m_SupplierItem = null;
			m_PriceList = null;
			m_DiscountList = null;

			// No item: every field stays cleared and FindCost returns 0.
			if ( m_ItemID == 0 )
			{
				return;
			}

			// No supplier and a record already in hand: the item cost is all that is needed, so no
			// connection is opened.
			if ( m_SupplierID == 0 && itemRecord != null )
			{
				m_Cost =  itemRecord.Cost;
				return;
			}

			// With no shared connection, a private one is opened here and closed by the using
			// block as soon as the load returns.
			if ( BRule.CN == null )
			{
				using ( var CN = new SqlConnection( ( ( SessionRMS ) BRule.Session ).ConnectionString ) )
				{
					CN.Open();
					LoadSupplierItem( itemRecord, CN, calcSet );
				}
			}
			else
			{
				LoadSupplierItem( itemRecord, BRule.CN, calcSet );
			}
		}

		/// <summary>
		/// Fetches the item record if the caller passed none. For a real supplier it then reads the
		/// supplier-item row, price breaks and discounts over the given connection.
		/// </summary>
		internal void LoadSupplierItem( recItem itemRecord, SqlConnection CN, DataSet calcSet)
		{
			if ( itemRecord == null )
				itemRecord = BRule.DbRms.Record.GetItem( m_ItemID, true, CN );

			m_Cost =  itemRecord.Cost;

			// With no supplier only m_Cost matters, and the price and discount lists stay null.
			if ( m_SupplierID == 0 )
				return;

			recSupplierItemPO	SI	=	new recSupplierItemPO();

			// If the table holds several rows for the same item and supplier, only the first is
			// used.
			DataRow[] rows = calcSet.Tables["SupplierList"].Select( "ItemID = " + m_ItemID + " and SupplierID = " + m_SupplierID );

            // Each column goes through ToString and Parse, so a DBNull value becomes an empty
            // string and the Parse throws.
            if (rows.Length > 0)
            {
                DataRow row = rows[0];
                SI = new recSupplierItemPO();
                SI.ID = int.Parse(row["ID"].ToString());
                SI.ItemID = int.Parse(row["ItemID"].ToString());
                SI.SupplierID = int.Parse(row["SupplierID"].ToString());
                SI.Cost = decimal.Parse(row["Cost"].ToString());
                SI.TaxRate = double.Parse(row["TaxRate"].ToString());
                SI.ReorderNumber = row["ReorderNumber"].ToString();
                SI.MasterPackQuantity = int.Parse(row["MasterPackQuantity"].ToString());
                SI.MinimumOrder = double.Parse(row["MinimumOrder"].ToString());
                SI.CurrencyID = int.Parse(row["CurrencyID"].ToString());
            }

            // Only a record with a nonzero ID is stored; otherwise m_SupplierItem stays null.
            if (SI.ID != 0 )
				m_SupplierItem = SI;

			m_PriceList		=	BRule.DbApp.DO.Item.GetPrices( m_ItemID, m_SupplierID, m_PricingCurrencyID, m_EffectiveDate, CN );
			m_DiscountList	=	BRule.DbApp.DO.Supplier.GetDiscounts( m_SupplierID, m_ItemID, m_EffectiveDate, CN );
		}
	
		/// <summary>
		/// Same steps as the calcSet overload, but the supplier-item record is read with its own
		/// query.
		/// </summary>
		internal void Initialize( int itemID, int supplierID, int pricingCurrencyID, double exchangeRate, DateTime effectiveDate, recItem itemRecord )
        {
            m_ExchangeRate = (decimal) exchangeRate;
            m_ItemID = itemID;
            m_SupplierID = supplierID;
            m_PricingCurrencyID = pricingCurrencyID;
            m_EffectiveDate = effectiveDate;
            m_Cost = 0;
			m_SupplierItem = null;
			m_PriceList = null;
			m_DiscountList = null;

			if ( m_ItemID == 0 )
			{
				return;
			}

			if ( m_SupplierID == 0 && itemRecord != null )
			{
				m_Cost =  itemRecord.Cost;
				return;
			}

			if ( BRule.CN == null )
			{
				using ( var CN = new SqlConnection( ( ( SessionRMS ) BRule.Session ).ConnectionString ) )
				{
					CN.Open();
					LoadSupplierItem( itemRecord, CN );
				}
			}
			else
			{
				LoadSupplierItem( itemRecord, BRule.CN );
			}
		}

		/// <summary>
		/// Same as the calcSet overload except that the supplier-item record comes from
		/// GetSupplierItem over the connection.
		/// </summary>
		internal void LoadSupplierItem( recItem itemRecord, SqlConnection CN)
		{
			if ( itemRecord == null )
				itemRecord = BRule.DbRms.Record.GetItem( m_ItemID, true, CN );

			m_Cost =  itemRecord.Cost;

			if ( m_SupplierID == 0 )
				return;

			recSupplierItemPO	SI	=	BRule.DbApp.Record.GetSupplierItem( m_ItemID, m_SupplierID, CN );

			if ( SI.ID != 0 )
				m_SupplierItem = SI;

			m_PriceList		=	BRule.DbApp.DO.Item.GetPrices( m_ItemID, m_SupplierID, m_PricingCurrencyID, m_EffectiveDate, CN );
			m_DiscountList	=	BRule.DbApp.DO.Supplier.GetDiscounts( m_SupplierID, m_ItemID, m_EffectiveDate, CN );
		}


        /// <summary>
        /// Exposes the PO record through its recSupplierItem base type; it is null when no supplier
        /// record was found.
        /// </summary>
        public recSupplierItem SupplierItem { get { return m_SupplierItem; } }

        /// <summary>
        /// Price breaks win over the supplier item cost, which wins over the item cost. The result
        /// is in the pricing currency unless localCurrency applies, rounded to
        /// Rounding.COST.
        /// </summary>
        public decimal FindCost(int UOMID, double Quantity, double QtyPerUOM, bool localCurrency = false) 
		{
			// An empty or unloaded price list goes straight to the fallbacks below.
			bool	IsSet		=	( m_PriceList != null && m_PriceList.Tables.Count > 0 );

            if (IsSet)
            {
                bool found = false;

                // Entries specific to a currency or a unit of measure win over general ones
                decimal Cost = 0;
                int foundUOM = 0;
                int foundCurrency = 0;

                DataRow RPrice;
                int i;
                int iUOM;
                int iCurrency;
                double dQuantity;

                decimal decTemp;

                // Keeps rows for the base unit (UOMID 0) or the requested unit, ordered so that
                // UOMID 0 rows come first.
                DataRow[] RList = m_PriceList.Tables[0].Select(string.Format("UOMID = 0 OR UOMID = {0}", UOMID), "UOMID, CurrencyID");
                for (i = 0; i < RList.Length; i++)
                {
                    RPrice = RList[i];
                    dQuantity = (double)RPrice["MinQuantity"];
                    iUOM = (int)RPrice["UOMID"];
                    // A base-unit minimum is converted to requested units: MinQuantity 12 with
                    // QtyPerUOM 6 becomes 2, so a request for 2 qualifies.
                    if (iUOM == 0 && UOMID != 0)
                    {
                        dQuantity = dQuantity / QtyPerUOM;
                    }

                    if (dQuantity <= Quantity)
                    {
                        decTemp = (decimal)RPrice["UnitCost"];
                        // A base-unit break's cost is per base unit, so the requested unit costs QtyPerUOM of them.
                        if (iUOM == 0 && UOMID != 0)
                            decTemp = decTemp * (decimal)QtyPerUOM;
                        iCurrency = (int)RPrice["CurrencyID"];
                        // A local-currency break is converted into the pricing currency, so all
                        // candidates are compared in one currency.
                        if (iCurrency == 0 && m_PricingCurrencyID != 0)
                        {
                            decTemp = BRule.Shared.Currency.ExchangeAmtLCtoFC(m_ExchangeRate, decTemp);
                        }
                        // After the first hit, a more specific row replaces a general one
                        // outright; otherwise the lower nonzero cost wins, so 9.00 then 8.50 keeps
                        // 8.50 and a later 0.00 is ignored.
                        if (found)
                        {
                            if ((foundCurrency == 0 && iCurrency != 0) || (foundUOM == 0 && iUOM != 0))
                            {
                                Cost = decTemp;
                                foundUOM = iUOM;
                                foundCurrency = iCurrency;
                            }
                            else if (decTemp != 0 && decTemp < Cost)   //ignore $0.00 in the price list
                            {
                                Cost = decTemp;
                                foundUOM = iUOM;
                                foundCurrency = iCurrency;
                            }
                        }
                        else
                        {
                            Cost = decTemp;
                            foundUOM = iUOM;
                            foundCurrency = iCurrency;
                            found = true;
                        }
                    }
                }

                // The cost is converted back to local currency only when the caller asks for it
                // and the pricing currency is foreign.
                if (found)
                    return Math.Round(localCurrency && m_PricingCurrencyID != 0 ? BRule.Shared.Currency.ExchangeAmtFCtoLC(m_ExchangeRate, Cost) : Cost, Rounding.COST);
            }

            // No qualifying break: the supplier record's cost per requested unit is used,
            // converted by the first flag below that is true.
            if (m_SupplierItem != null)
            {
                decimal result;

                // A cost of 1.25 with QtyPerUOM 12 gives 15.00 per requested unit.
                decimal foundCost = ((recSupplierItem)m_SupplierItem).Cost * (decimal)QtyPerUOM;

                bool convertFromForeign = localCurrency && this.m_SupplierItem.CurrencyID != 0;
                bool sameCurrency = this.m_SupplierItem.CurrencyID == this.m_PricingCurrencyID;
                bool convertLocalToForean = this.m_SupplierItem.CurrencyID == 0 && this.m_PricingCurrencyID != 0;
                bool convertFromeForeignNonLocal = this.m_SupplierItem.CurrencyID != 0 && this.m_PricingCurrencyID == 0;
                bool amountIsForeign = this.m_PricingCurrencyID != 0;

                if (convertFromForeign)
                    result = Math.Round(BRule.Shared.Currency.ExchangeAmtFCtoLC(m_SupplierItem.CurrencyID, (decimal)foundCost), Rounding.COST);
                else if (sameCurrency)
                    result = Math.Round((decimal)foundCost, Rounding.COST);
                else if (convertLocalToForean)
                    result = Math.Round(BRule.Shared.Currency.ExchangeAmtLCtoFC(m_ExchangeRate, foundCost), Rounding.COST);
                else if (convertFromeForeignNonLocal)
                    result = Math.Round(BRule.Shared.Currency.ExchangeAmtFCtoLC(m_SupplierItem.CurrencyID, foundCost), Rounding.COST);
                else if (amountIsForeign)
                    result = Math.Round(BRule.Shared.Currency.ExchangeAmtLCtoFC(m_ExchangeRate, (decimal)m_Cost * (decimal)QtyPerUOM), Rounding.COST);
                else
                    result = Math.Round((decimal)m_Cost * (decimal)QtyPerUOM, Rounding.COST);

                return result;  

            }
            else if (this.m_PricingCurrencyID != 0 && !localCurrency)
                return Math.Round(BRule.Shared.Currency.ExchangeAmtLCtoFC(m_ExchangeRate, (decimal)m_Cost * (decimal)QtyPerUOM), Rounding.COST);
            else
                return Math.Round((decimal)m_Cost * (decimal)QtyPerUOM, Rounding.COST);
        }

		/// <summary>
		/// Returns the discount of the best qualifying break, or 0 when none qualifies or no list
		/// is loaded.
		/// </summary>
		public double FindDiscount( int UOMID, double Quantity, double QtyPerUOM )
		{
			if ( m_DiscountList == null || m_DiscountList.Tables.Count == 0 )
				return 0;

			DataRow		RDiscount;
			int			i;
			int			type	=	-1;
			int			entryType;
			int			iUOM;
			double		dDiscount;
			double		Discount=	0;
			int			foundUOM=	0;
			double		dDecimal;

			// EntryType DESC puts the highest entry type first; within a type, base-unit rows come
			// before unit-specific ones.
			DataRow[]	RList	=	m_DiscountList.Tables[0].Select( string.Format( "UOMID = 0 OR UOMID = {0}", UOMID ), "EntryType DESC, UOMID" );

			for ( i = 0; i < RList.Length; i++ )
			{
				RDiscount	=	RList[ i ];
				entryType	=	(int)    RDiscount[ "EntryType" ];

				// Once a break has matched, the first row of a lower EntryType ends the search, so
				// only breaks of the first matching type compete.
				if ( entryType < type )
				{
					return Discount;
				}

				dDiscount	=	(double) RDiscount[ "MinQuantity" ];
				iUOM		=	(int)    RDiscount[ "UOMID" ];
				// Base-unit minimums are scaled to requested units in the same way as in FindCost.
				if ( iUOM == 0 && UOMID != 0 )
				{
					dDiscount	=	dDiscount / QtyPerUOM;
				}
				if ( dDiscount <= Quantity )
				{
					dDecimal	=	(double) RDiscount[ "Discount" ];
					// A later match replaces the current one if it is unit-specific over a general
					// one or a larger nonzero discount: 5 then 7.5 keeps 7.5.
					if ( type != -1 )
					{
						if ( ( foundUOM == 0 && iUOM != 0 ) ||
							( dDecimal != 0 && dDecimal > Discount ) )
						{
							Discount	=	dDecimal;
							foundUOM	=	iUOM;
						}
					}
					else
					{
						Discount	=	dDecimal;
						foundUOM	=	iUOM;
						type		=	entryType;
					}
				}
			}

			return Discount;
		}

		/// <summary>
		/// Reuses a record the caller already holds, and reloads prices only when the item,
		/// supplier, currency or date change.
		/// </summary>
		internal void SetSupplierItem( recSupplierItemPO supplierItem, int pricingCurrencyID, double exchangeRate, DateTime effectiveDate )
        {
            // The rate is updated before the early exit, so a new rate takes effect even when
            // nothing else changed.
            m_ExchangeRate = (decimal) exchangeRate;

            if ( m_ItemID			== supplierItem.ItemID		&&
				m_SupplierID		== supplierItem.SupplierID	&&
				m_PricingCurrencyID	== pricingCurrencyID		&&
				m_EffectiveDate		== effectiveDate )
                return;

            m_ItemID = supplierItem.ItemID;
            m_SupplierID = supplierItem.SupplierID;
            m_PricingCurrencyID = pricingCurrencyID;
            m_EffectiveDate = effectiveDate;
            // m_Cost is zeroed rather than loaded, so the item-cost fallbacks in FindCost give 0
            // after this call.
            m_Cost = 0;
			m_SupplierItem = supplierItem;
			// Uses the shared BRule.CN; no private connection is opened here.
			m_PriceList = BRule.DbApp.DO.Item.GetPrices( m_ItemID, m_SupplierID, m_PricingCurrencyID, m_EffectiveDate, BRule.CN );
			// Discounts are not loaded here, so FindDiscount returns 0 until Initialize runs.
			m_DiscountList = null;
        }

		/// <summary>
		/// True only when no price break qualifies and a supplier record exists, which is exactly
		/// when FindCost would use the supplier record's cost.
		/// </summary>
		internal bool HasPriceForQuantity( int UOMID, double Quantity, double QtyPerUOM )
		{
			if ( m_PriceList == null || m_PriceList.Tables.Count == 0 )
				return ( m_SupplierItem != null );

			DataRow		RPrice;
			int			i;
			int			iUOM;
			double		dQuantity;

			DataRow[]	RList	=	m_PriceList.Tables[0].Select( string.Format( "UOMID = 0 OR UOMID = {0}", UOMID ), "UOMID, CurrencyID" );
            for (i = 0; i < RList.Length; i++)
            {
                RPrice = RList[i];
                dQuantity = (double)RPrice["MinQuantity"];
                iUOM = (int)RPrice["UOMID"];
                if (iUOM == 0 && UOMID != 0)
                {
                    dQuantity = dQuantity / QtyPerUOM;
                }
                if (dQuantity <= Quantity)
                {
                    return false;
                }
            }

			return ( m_SupplierItem != null );
		}

		/// <summary>
		/// Needs m_SupplierItem set. Rounds to Rounding.COST. 2.00 with QtyPerUOM 6 gives
		/// 12.00 before any conversion.
		/// </summary>
		internal decimal GetCostForQuantity( double QtyPerUOM )
        {
			decimal	foundCost	= ( (recSupplierItem) m_SupplierItem ).Cost * (decimal) QtyPerUOM;
			decimal	result;

			// The same currency needs no conversion, and a local-currency record is converted into
			// a foreign pricing currency; any other pair goes through ExchangeAmtFCtoLC.
			if ( m_SupplierItem.CurrencyID == m_PricingCurrencyID )
				result = Math.Round( foundCost, Rounding.COST );
			else if ( m_SupplierItem.CurrencyID == 0 && m_PricingCurrencyID != 0 )
				result = Math.Round( BRule.Shared.Currency.ExchangeAmtLCtoFC( m_ExchangeRate, foundCost ), Rounding.COST );
			else
				result = Math.Round( BRule.Shared.Currency.ExchangeAmtFCtoLC( m_SupplierItem.CurrencyID, foundCost ), Rounding.COST );

			return result;
		}
	}
}
