/*
 * The same three names as boOrderEditMode, implicitly numbered zero to two.
 */
namespace MELDADEX.POP.BO {
	public enum boOrderPostMode {
		Order,
		Delivery,
		Invoice
	}
}
