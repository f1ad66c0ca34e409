using System.Collections;
using System.Data;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Cache of the units of measure (POA_UOM), by ID and by code.
    /// </summary>
    public class hoBaseUOM : hoBase {
        private Hashtable m_Uoms = new Hashtable();

        internal hoBaseUOM(BusinessRule br) : base(br) {
        }

        public void Load() {
            DataSet ds = SqlHelper.ExecuteDataset(((SessionRMS)BRule.Session).ConnectionString, CommandType.Text,
                "SELECT [ID], [Code], [Inactive] FROM [POA_UOM]");
            m_Uoms.Clear();
            foreach (DataRow row in ds.Tables[0].Rows) {
                horBaseUOM uom = new horBaseUOM();
                uom.ID = (int)row["ID"];
                uom.Code = (string)row["Code"];
                uom.Inactive = (bool)row["Inactive"];
                m_Uoms[uom.ID] = uom;
            }
        }

        public bool Valid(int id) {
            return m_Uoms.ContainsKey(id);
        }

        /// <summary>The unit with that ID; null when there is none. ID 0 (no unit, as an item without purchase units has) gives an empty code.</summary>
        public horBaseUOM this[int id] {
            get { return id == 0 ? new horBaseUOM { Code = string.Empty } : m_Uoms[id] as horBaseUOM; }
        }

        /// <summary>The unit with that code; null when there is none.</summary>
        public horBaseUOM this[string code] {
            get {
                foreach (horBaseUOM uom in m_Uoms.Values) {
                    if (uom.Code.Equals(code)) return uom;
                }
                return null;
            }
        }
    }
}
