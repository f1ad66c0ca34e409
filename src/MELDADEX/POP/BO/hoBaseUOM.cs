using System;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Cache of the units of measure (POA_UOM), by ID and by code.
    /// </summary>
    public class hoBaseUOM : hoBase {
        internal hoBaseUOM(BusinessRule br) : base(br) {
        }

        public void Load() {
            throw new NotImplementedException();
        }

        public bool Valid(int id) {
            throw new NotImplementedException();
        }

        public horBaseUOM this[int id] {
            get { throw new NotImplementedException(); }
        }

        public horBaseUOM this[string code] {
            get { throw new NotImplementedException(); }
        }
    }
}
