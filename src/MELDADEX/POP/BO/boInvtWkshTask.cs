/*
 * Six task values; None is zero, so an unset field means None.
 */
namespace MELDADEX.POP.BO {
	public enum boInvtWkshTask {
		None,
		DoNotOrder,
		LineNumber,
		Tax,
		PurchUOM,
		ItemUOM
	}
}
