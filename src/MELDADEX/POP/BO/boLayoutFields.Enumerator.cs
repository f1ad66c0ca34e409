/*
 * Adds explicit generic enumeration to boLayoutFields, lazily yielding each element of its items
 * collection as a boLayoutField.
 */
using System.Collections.Generic;

namespace MELDADEX.POP.BO {
	public partial class boLayoutFields: IEnumerable<boLayoutField> {
		IEnumerator<boLayoutField> IEnumerable<boLayoutField>.GetEnumerator() {
			foreach (boLayoutField e in items) {
				yield return e;
			}
		}
	}
}
