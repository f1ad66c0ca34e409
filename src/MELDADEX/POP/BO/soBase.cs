/*
 * Base for document objects: each holds its owning BusinessRule and a DataSet built by the
 * subclass's GetSchema. The base constructor calls GetSchema before the subclass constructor body
 * runs, so it cannot rely on fields set there.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace MELDADEX.POP.BO {

    public abstract class soBase {
        private BusinessRule brule;
        private DataSet storage;

        public abstract DataSet GetSchema();
        public abstract string TemplateName { get; }

        internal soBase(BusinessRule br) {
            this.brule = br;
            this.storage = GetSchema();
        }

        public DataSet Storage {
            get { return this.storage; }
        }

        public BusinessRule BRule {
            get { return this.brule; }
        }

        /// <summary>
        /// Looks only at the first table.
        /// </summary>
        public bool IsEmpty {
            get { return this.storage.Tables[0].Rows.Count == 0; }
        }

        public virtual void Clear() {
            this.storage.Clear();
        }
    }
}
