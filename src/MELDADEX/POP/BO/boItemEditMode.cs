/*
 * Edit modes with explicit values; Both is -1, outside the zero-based Item, Cost, Base range.
 */
namespace MELDADEX.POP.BO {
	public enum boItemEditMode {
		Both=-1,
		Item=0,
		Cost=1,
		Base=2
	}
}
