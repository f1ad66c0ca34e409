/*
 * Three edit modes fixed to explicit values: Entry 0, Item 1, Header 2.
 */
namespace MELDADEX.POP.BO {
	public enum boReqWkshEditMode {
		Entry=0,
		Item=1,
		Header=2
	}
}
