/*
 * Caches item tax groups and the sales taxes they are built from, both filled by Load from one
 * gateway call. The lookups by ID, by code and the rate helper read only these caches, so they
 * find nothing until Load runs. The ID indexer maps 0 to a shared blank group.
 */
using System;
using System.Collections;
using System.Data;

using POP		=	MELDADEX.POP.Common;
using RMS		=	MELDADEX.RMSPOP.Common;
using DBPOP		=	MELDADEX.POP.DB;
using DBRMS		=	MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO
{
	public class hoItemTax : hoBase, IEnumerable
	{
		/// <summary>
		/// Item tax groups keyed by their ID.
		/// </summary>
		private Hashtable			m_ItemTaxes;
		/// <summary>
		/// Sales taxes keyed by ID, used by Load to resolve each group's TaxID columns.
		/// </summary>
		private Hashtable			m_SalesTaxes;
		/// <summary>
		/// The same sales taxes in load order, led by a blank entry that the constructor and Load
		/// both put at index 0.
		/// </summary>
		private ArrayList			m_SalesTaxArray;
		private horItemTax			m_ItemTax;

		internal hoItemTax( BusinessRule br ) : base( br )
		{
			m_SalesTaxes	=	new Hashtable();
			m_ItemTaxes		=	new Hashtable();
			m_ItemTax		=   new horItemTax( 0 );

			m_SalesTaxArray	=	new ArrayList();
			m_SalesTaxArray.Add( new horSalesTax() );
		}

		public horItemTax Blank { get { return m_ItemTax; } }

		/// <summary>
		/// True only for group IDs added by Load.
		/// </summary>
		public bool Valid( int taxID )
		{
			return m_ItemTaxes.ContainsKey( taxID );
		}

		internal ArrayList SalesTaxes { get { return m_SalesTaxArray; } }

		public horItemTax this[ int index ]
		{
			get
			{
				if ( index == 0 )
					return m_ItemTax;
				
				// An unknown ID gives a new uncached group with no taxes, reported as not valid.
				horItemTax tempTax = m_ItemTaxes[ index ] as horItemTax;

				if ( tempTax == null )
					return new horItemTax( index );
				else
					return tempTax;
			}
		}

		/// <summary>
		/// A linear search by exact code; it returns null when nothing matches, unlike the ID
		/// indexer.
		/// </summary>
		public horItemTax this[ string index ]
		{
			get
			{
				foreach ( horItemTax itemTax in m_ItemTaxes.Values )
				{
					if ( itemTax.TaxCode.Equals( index ) )
					{
						return itemTax;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Enumerates only the loaded groups, in Hashtable order, without the blank group.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_ItemTaxes.Values.GetEnumerator();
		}

		/// <summary>
		/// Rebuilds every cache from the two tables: Tables[1] holds sales taxes and Tables[0]
		/// holds item tax groups. With fewer than two tables the caches stay empty apart from the
		/// blank entry.
		/// </summary>
		public void Load()
		{
			DataRow			row;
			DataSet			itemTaxSet;
			horSalesTax		vTaxRow;
			ArrayList		selTaxes;
			horItemTax		vItemTax;
			int				i;
			int				bCount;
			int				tempTaxID;
			bool			isOK;

			m_SalesTaxes.Clear();
			m_ItemTaxes.Clear();
			
			m_SalesTaxArray.Clear();
			m_SalesTaxArray.Add( new horSalesTax() );

			itemTaxSet		=	BRule.DbRms.GW.ItemTaxList();

			if ( itemTaxSet.Tables.Count < 2 )
				return;


			for ( i = 0; i < itemTaxSet.Tables[ 1 ].Rows.Count; i++ )
			{
				row			=	itemTaxSet.Tables[ 1 ].Rows[ i ];

				vTaxRow		=	new horSalesTax
					(
					(int)		row[ "ID" ],
					(string)	row[ "Code" ],
					(string)	row[ "Description" ],
					Convert.ToDecimal(row[ "Percentage" ])
					);

				vTaxRow.FixedAmountValue	=	(decimal)	row[ "FixedAmount" ];
				vTaxRow.ItemMinimum	=	(decimal)	row[ "ItemMinimum" ];
				vTaxRow.ItemMaximum	=	(decimal)	row[ "ItemMaximum" ];
				vTaxRow.IncludePreviousTax	=	(bool)		row[ "IncludePreviousTax" ];
				vTaxRow.ApplyOverMinimum	=	(bool)		row[ "ApplyOverMinimum" ];
				vTaxRow.UsePartialDollar	=	(bool)		row[ "UsePartialDollar" ];

				// Columns Bracket00 to Bracket10 fill the eleven slots in order.
				for ( bCount = 0; bCount < vTaxRow.Brackets.Length; bCount++ )
				{
					vTaxRow.Brackets[ bCount ] =	(decimal)row[ string.Format( "Bracket{0:00}", bCount ) ];
				}

				// Hashtable.Add throws if two rows share a sales tax ID.
				m_SalesTaxes.Add( vTaxRow.SalesTaxId, vTaxRow );
				m_SalesTaxArray.Add( vTaxRow );
			}

			selTaxes	=	new ArrayList();

			for ( i = 0; i < itemTaxSet.Tables[ 0 ].Rows.Count; i++ )
			{
				row			=	itemTaxSet.Tables[ 0 ].Rows[ i ];

				selTaxes.Clear();

				// Each group row names up to ten sales taxes in TaxID01 to TaxID10; zero or
				// unknown IDs are skipped, so the group keeps only the resolved taxes in column
				// order.
				for ( bCount=1; bCount <= 10; bCount++ )
				{
					tempTaxID	=	(int) row[ string.Format( "TaxID{0:00}", bCount ) ];

					isOK		=	(tempTaxID != 0);

					vTaxRow		=	null;

					if ( isOK )
					{
						vTaxRow	=	m_SalesTaxes[ tempTaxID ] as horSalesTax;

						isOK	=	(vTaxRow != null );
					}

					if ( isOK )
						selTaxes.Add( vTaxRow );
				}

				// The constructor copies selTaxes into its own array, so clearing the list for the
				// next row does not affect this group.
				vItemTax	=	new horItemTax
								(
								(int)	row[ "ID" ],
								(string) row[ "Code" ],
								(string) row[ "Description" ],
								(int)	row[ "Options" ],
								selTaxes
								);

				m_ItemTaxes.Add( vItemTax.TaxId, vItemTax );
			}
		}

		/// <summary>
		/// Gives the rate of the group's first sales tax only, and 0 for ID 0, an unknown ID or a
		/// group with no taxes.
		/// </summary>
		public decimal TaxRate( int taxID )
		{
			if ( taxID == 0 )
				return 0;

			horItemTax		vItemTax =   m_ItemTaxes[ taxID ] as horItemTax;
			decimal result;

			if ( vItemTax == null )
			{
				result = 0;
			}
			else
			if ( vItemTax.Taxes.Length == 0 )
				result = 0;
			else
				result = vItemTax.Taxes[ 0 ].Rate;

            return result;
		}

		public hoTaxEditor CreateTaxEditor()
		{
			return new hoTaxEditor( this.BRule );
		}
	}
}
