/*
 * Supplier edit modes; NewSupplier is -1, so Supplier (0) is the default value.
 */
namespace MELDADEX.POP.BO {
	public enum boSupplierEditMode {
		NewSupplier=-1,
		Supplier=0,
		Discount=1
	}
}
