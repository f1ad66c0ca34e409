/*
 * Declares an empty base for an application's database description and two classes that each take
 * a SessionApp in their constructor and keep it in a read-only field.
 */
using System;

namespace MELDADEX.APP.Core.Shared.Contracts {
    /// <summary>Base of an application's database description (POPDb).</summary>
    public class AppDb {
    }

    public class TableListMgtApp {
        private readonly SessionApp session;

        public TableListMgtApp(SessionApp session) {
            this.session = session;
        }
    }

    public class TableSchemaApp {
        private readonly SessionApp session;

        public TableSchemaApp(SessionApp session) {
            this.session = session;
        }
    }
}
