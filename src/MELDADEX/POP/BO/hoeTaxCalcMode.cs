/*
 * Three values Order, Delivery and Invoice, numbered zero to two; Order is the default.
 */
namespace MELDADEX.POP.BO {
	public enum hoeTaxCalcMode {
		Order,
		Delivery,
		Invoice
	}
}
