/*
 * Holds one item tax group: its ID, code, description, options value and the ordered sales taxes
 * it applies, which can be enumerated as horSalesTax items. Groups built from loaded data are
 * valid, and placeholders are not.
 */
using System.Collections;

namespace MELDADEX.POP.BO
{
	public class horItemTax : IEnumerable
	{
		internal int	TaxId;
		internal string	TaxCode;
		internal string TaxDescription;
		internal int	TaxOptions;
		private  horSalesTax[]	m_Taxes;
		private  bool	m_Valid;

		internal horItemTax( int id, string code, string description, int options, ArrayList taxes )
		{
			TaxId	=	id;
			TaxCode	=	code;
			TaxDescription	=	description;
			TaxOptions		=	options;
			m_Valid			=	true;
			// The taxes are copied into an array, so later changes to the passed list do not
			// affect the group.
			m_Taxes			=	new horSalesTax[ taxes.Count ];
			for ( int i = 0; i < m_Taxes.Length; i++ )
				m_Taxes[ i ] = (horSalesTax) taxes[ i ];
		}

		/// <summary>
		/// Placeholder group with no taxes, never valid. ID 0 is "&lt;None&gt;". Any other ID uses
		/// its number as code.
		/// </summary>
		internal horItemTax( int id )
		{
			TaxId			=	id;
			TaxCode			=	( id == 0 ) ? "<None>" : id.ToString();
			TaxDescription	=	string.Empty;
			TaxOptions		=	0;
			m_Valid			=	false;
			m_Taxes			=	new horSalesTax[ 0 ];
		}

		public int ID					{ get { return TaxId; } }
		public string Code				{ get { return TaxCode; } }
		public string Description		{ get { return TaxDescription; } }
		public horSalesTax[] Taxes		{ get { return m_Taxes; } }

		public bool Valid               { get { return m_Valid; } }
		public int Options				{ get { return TaxOptions; } }

		public IEnumerator GetEnumerator()
		{
			return m_Taxes.GetEnumerator();
		}
	}
}
