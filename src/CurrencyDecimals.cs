using MELDADEX.RMSPOP.Common;

/// <summary>
/// Provides static methods to handle precision for calculation and display purposes.
/// </summary>
internal class CurrencyDecimals
{
	/// <summary>
	/// Precision for calculation purposes in decimal places.
	/// This property is specially useful to compensate calculation and rounding errors 
	/// when splitting an amount into individual parts.
	/// </summary>
	public static int CostDigits
	{
		get 
		{
			// Two digits beyond the culture's currency digits, e.g. 4 when the currency uses 2, so
			// split amounts keep precision until final rounding.
			return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits + 2;
		}
	}
	/// <summary>
	/// Precision in currency decimal places.
	/// </summary>
	public static int CurrencyDigits 
	{
		get 
		{
			return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
		}
	}
	/// <summary>
	/// Precision for normal decimal places (currency decimal places) display purposes 
	/// in decimal places.
	/// </summary>
	public static int DisplayDigits
	{
		get 
		{
			return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
		}
	}
}
