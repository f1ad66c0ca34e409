namespace MELDADEX.POP.BO
{
	/// <summary>
	/// Summary description for cls_Rounding.
	/// </summary>
	internal class Rounding
	{
		public Rounding()
		{
		}

		/// <summary>
		/// Cost rounding digits
		/// </summary>
		public static int COST
		{
			get
			{
				// Two digits beyond the current thread culture's currency digits, so a culture
				// with 2 gives 4. PRICE and AMOUNT use the plain digits.
				return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits+2;
			}
		}

		/// <summary>
		/// Amount rounding digits
		/// </summary>
		public static int PRICE
		{
			get
			{
				return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
			}
		}

		/// <summary>
		/// Amount rounding digits
		/// </summary>
		public static int AMOUNT
		{
			get
			{
				return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
			}
		}
	}
}
