/*
 * Enumerates three cost distribution choices, Manual, Quantity and Value, numbered zero to two.
 */
namespace MELDADEX.POP.BO {
	public enum CostDistributionMethod {
		Manual,
		Quantity,
		Value
	}
}
