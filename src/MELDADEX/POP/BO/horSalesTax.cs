/*
 * Describes one sales tax: its rate, fixed amount, item minimum and maximum, three flags and
 * eleven bracket values, all filled from a row in hoItemTax.Load.
 */
namespace MELDADEX.POP.BO
{
	public class horSalesTax
	{
		internal int SalesTaxId;
		internal string SalesTaxCode;
		internal string SalesTaxDescription;
		internal decimal Rate;
		internal decimal FixedAmountValue		=	0;
		internal decimal ItemMinimum			=	0;
		internal decimal ItemMaximum			=	0;
		internal bool IncludePreviousTax		=	false;
		internal bool ApplyOverMinimum			=	false;
		internal bool UsePartialDollar			=	false;
        /// <summary>
        /// Eleven slots, one for each column from Bracket00 to Bracket10.
        /// </summary>
        internal decimal[] Brackets = new decimal[11];

		internal horSalesTax( int id, string code, string description, decimal percentage )
		{
			SalesTaxId			=	id;
			SalesTaxCode		=	code;
			SalesTaxDescription	=	description;
			Rate				=	percentage;
		}

		/// <summary>
		/// A blank tax with ID 0 and rate 0, used as the first entry of the sales tax list.
		/// </summary>
		internal horSalesTax()
		{
			SalesTaxId			=	0;
			SalesTaxCode		=	string.Empty;
			SalesTaxDescription	=	string.Empty;
			Rate				=	0;
		}

		public int ID { get { return SalesTaxId; } }
		public string Code { get { return SalesTaxCode; } }
		public string Description { get { return SalesTaxDescription; } }
		public decimal Percentage { get { return Rate; } }
		public decimal FixedAmount { get { return FixedAmountValue; } }
	}
}
