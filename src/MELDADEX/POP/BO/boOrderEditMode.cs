/*
 * Order, Delivery and Invoice, given explicit values zero to two.
 */
namespace MELDADEX.POP.BO {
	public enum boOrderEditMode {
		Order=0,
		Delivery=1,
		Invoice=2
	}
}
