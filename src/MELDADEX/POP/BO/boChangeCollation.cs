/*
 * A business object built on hoBase that holds only an empty hashtable, created in the
 * constructor, and enumerates that hashtable's values.
 */
using MELDADEX.RMS.BO;
using cm = MELDADEX.POP.Common.Utility;

namespace MELDADEX.POP.BO
{
    // This BO class is use for creating new collation
    public class boChangeCollation : hoBase, System.Collections.IEnumerable
    {
        private System.Collections.Hashtable _data;

        public boChangeCollation(BusinessRule br) : base(br)
        {
            _data = new System.Collections.Hashtable();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _data.Values.GetEnumerator();
        }
    }
}
