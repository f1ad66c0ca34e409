/*
 * Four task values; None is zero, hence the default for uninitialized fields.
 */
namespace MELDADEX.POP.BO {
	public enum boSupplierWkshTask {
		None,
		Inactive,
		TaxExempt,
		MinAmount,
	}
}
