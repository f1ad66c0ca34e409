/*
 * Coordinates one purchase-order session. It holds the session, builds the data-access,
 * configuration and broker objects that other classes reach through its properties, and implements
 * the logon and licence callbacks. The expected order is a logon first (LogonRequired, then
 * Logon), so that login is set. Init then builds the helpers and reads configuration, and once per
 * process it loads extension assemblies from an Extensions folder through MEF. A shared
 * SqlConnection (CN) can be opened and closed here; DbRecord's readers use it while it is set and
 * otherwise open their own connection per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.APP.Resources;
using MELDADEX.POP.Common;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMS.BO;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace MELDADEX.POP.BO {
    public class BusinessRule : ILogon, ILicence {

        private const string EXTENSION_FOLDER = "MELDADEX_BOM_Extension_For_Central";
        private const string CENTRAL_EXTENSION_FOLDER = "F9B06EA8-C92E-4788-8655-4E77AF6EF28E";
        /// <summary>
        /// Substrings matched case-sensitively against each full file path during the extension
        /// scan. A match anywhere in the path, including in a folder name, skips the file.
        /// </summary>
        private static List<string> ignoreDlls = new List<string> { "Microsoft", "Telerik", "System", "SelneRia.POS.Resources", "SelneRia.POS.Core", "Newtonsoft.Json", "CYVANO" };
        private SessionApp session;
        private TableListMgtApp tblList;
        private TableSchemaApp tblSchema;
        private DataAccess dbRul;
        private MELDADEX.RMSPOP.DB.DataAccess dbRms;
        private MELDADEX.POP.DB.DataAccess dbApp;
        private ObjectGlobal shared;
        private ObjectBroker activator;
        private JobBroker jobMngt;
        private DocBroker docMngt;
        private hoLogin login;
        private hoLicence licence;
        private Configuration config;
        private Formula formula;
        /// <summary>
        /// Filled by MEF with every export of IRMHCustomExtension when this instance is added to
        /// the composition batch in Init.
        /// </summary>
        [ImportMany(typeof(IRMHCustomExtension))]
        public System.Collections.Generic.IEnumerable<IRMHCustomExtension> CustomExtension { get; set; }

        public static ISession ExtensionSession { get; set; }

        /// <summary>
        /// Static, so once it is assigned the extension scan and composition do not run again in
        /// this process, and later instances skip that block.
        /// </summary>
        private static CompositionContainer container = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ContextAccessManagerRms accessManager = null;

        public int intMsgOption = 0;
        private int numberTrials = 0;
        public bool blnISProgreessBar = false;
        public string strOrderType = "";
        private bool blnLater;

        /// <summary>
        /// Shared connection that DbRecord uses when it is not null. It is owned here:
        /// OpenConnection replaces it and CloseConnection disposes it.
        /// </summary>
        public SqlConnection CN = null;

        /// <summary>
        /// Only the RMS data access and the licence are created here; every other helper stays null
        /// until Init runs. The session must be a SessionRMS, or the cast throws.
        /// </summary>
        public BusinessRule(SessionApp session) {
            this.session = session;
            this.dbRms = new MELDADEX.RMSPOP.DB.DataAccess((SessionRMS)session);
            this.licence = new hoLicence(this);
        }

        public SessionApp Session {
            get { return this.session; }
        }

        public TableListMgtApp TableList {
            get { return this.tblList; }
        }

        public TableSchemaApp TableSchema {
            get { return this.tblSchema; }
        }

        public MELDADEX.POP.DB.DataAccess DbApp {
            get { return this.dbApp; }
        }

        public MELDADEX.RMSPOP.DB.DataAccess DbRms {
            get { return this.dbRms; }
        }

        public DataAccess DbRul {
            get { return this.dbRul; }
        }

        public ObjectGlobal Shared {
            get { return this.shared; }
        }

        public ObjectBroker Activator {
            get { return this.activator; }
        }

        public JobBroker JobMngt {
            get { return this.jobMngt; }
        }

        public DocBroker DocMngt {
            get { return this.docMngt; }
        }

        public hoLogin Login {
            get { return this.login; }
        }

        public hoLicence Licence {
            get { return this.licence; }
        }

        public Configuration Configuration {
            get { return this.config; }
        }

        public Formula Formula {
            get { return this.formula; }
        }

        public ContextAccessManagerRms AccessManager { get => accessManager; set => accessManager = value; }

        #region "ILogon interface specification"

        /// <summary>
        /// Builds a new descriptor on every access from the module's number, title and database
        /// version.
        /// </summary>
        public static AppDb DbAdm {
            get { return new POP.Common.POPDb(Const.APP_NUMBER, Const.APP_TITLE, POP.DB.DataAccess.Const.DB_VERSION); }
        }

        /// <summary>
        /// Always reports that logon is needed, after creating a login object and resetting its
        /// user.
        /// </summary>
        public bool LogonRequired() {
            bool blnLogonRequired;
            login = new hoLogin(this);
            login.ResetUser();
            blnLogonRequired = true;

            return blnLogonRequired;
        }

        /// <summary>
        /// Logs on as user 0 with an empty password, and counts as one trial like any other call.
        /// </summary>
        public LogonResult Logon()
        {
            blnLater = true;
            return Logon("0", String.Empty);
        }

        public LogonResult Logon(string user, string password) {
            LogonResult retval;
            // The counter is never reset, so the first three calls proceed and every later call
            // returns Abort without checking anything. Only the user ID is used: it is parsed as
            // an integer and must load through TryLoadUser.
            this.numberTrials++;

            // Set up number of trials for validation.

            if (this.numberTrials > 3) {
                retval = LogonResult.Abort;  // Abort after 3 password trials
            }
            else {
                hoLogin login = new hoLogin(this);
                if (!login.TryLoadUser(System.Convert.ToInt32(user))) {
                    retval = LogonResult.Abort;
                    return retval;
                }

                // The field is replaced only on success, so a failed attempt keeps the previous
                // login.
                this.login = login;
                retval = LogonResult.OK;
            }
            return retval;
        }

        public LicenceParam InitLicence() {
            LicenceParam licParam;
            LicenceParam param;
            param = new LicenceParam();
            param.AppID = Const.APP_NUMBER;
            param.AppName = Const.APP_TITLE;
            param.AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
            param.SoftwareID = Const.SoftwareId;
            param.SoftwareKey = Const.SoftwareKey;
            param.DatabaseHQ = false;
            // Status comes from the current licence state, which ApplyLicence later updates from
            // the parameters handed back.
            param.Status = licence.Status;
            licParam = param;

            return licParam;
        }

        public void ApplyLicence(LicenceParam lp) {
            licence.SetStatus(lp);
        }
        #endregion

        /// <summary>
        /// Returns false and builds nothing when no login exists. Passing skipReadConfig builds the
        /// helpers without reading configuration, masks, shared data or rounding options.
        /// </summary>
        public bool Init(bool skipReadConfig = false) {
            bool blnInit;
            if (this.login == null) {
                blnInit = false;
                return blnInit;
            }

            // DbApp must exist before ReadConfig, which reads the configuration through it. The
            // helpers below receive this instance and may reach the ones built before them.
            this.dbApp = new POP.DB.DataAccess(this.session, Const.APP_NUMBER);
            this.tblList = new TableListMgtApp(Session);
            this.tblSchema = new TableSchemaApp(Session);
            this.dbRul = new DataAccess(this);
            this.shared = new ObjectGlobal(this);
            this.activator = new ObjectBroker(this);
            this.jobMngt = new JobBroker(this);
            this.docMngt = new DocBroker(this);
            this.config = new Configuration(this);
            this.formula = new Formula(this);

            if (!skipReadConfig) {
                // Configuration is copied into the session first; masks, shared data and rounding
                // options are then loaded in this order.
                ReadConfig();
                this.config.LoadMask();
                this.shared.Init();
                this.config.LoadRoundingOptions();
            }
            
            // When the Extensions folder beside the application is missing, container stays null
            // and the scan is tried again on the next Init.
            if (container ==null) {
                var catalog = new AggregateCatalog();
                var appPath = AppDomain.CurrentDomain.BaseDirectory;
                string localRepo = Path.Combine(Path.GetDirectoryName(appPath), "Extensions");
                if (Directory.Exists(localRepo)) {
                    var assembliesList = new List<AssemblyCatalog>();
                    // Each DLL is opened as a catalog and kept only if some part exports the
                    // IRMHCustomExtension contract, matched by its full name. Files that fail to
                    // load are skipped.
                    foreach (var dllFile in GetFiles(localRepo, "*.dll")) {
                        try {
                            var asmCat = new AssemblyCatalog(dllFile);
                            foreach (var part in asmCat.Parts) {
                                foreach (var export in part.ExportDefinitions) {
                                    if (export.ContractName == "MELDADEX.APP.Core.Shared.Contracts.IRMHCustomExtension") {
                                        // An assembly with several matching exports is added only
                                        // once.
                                        if (!assembliesList.Contains(asmCat)) assembliesList.Add(asmCat);
                                    }
                                }
                            }
                        }
                        catch (Exception) {
                            //Ignore this exception as POS can contain more than one file with plugin extension
                        }
                    }

                    foreach (var items in assembliesList) catalog.Catalogs.Add(items);
                    try {
                        // container is assigned before Compose, so if composition fails, no later
                        // Init tries it again.
                        container = new CompositionContainer(catalog, new ExportProvider[0]);
                        CompositionBatch batch = new CompositionBatch();
                        batch.AddPart(this);
                        container.Compose(batch);
                    }
                    catch (CompositionException exp) {
                        // The error is shown only when the catalog holds at least one part.
                        int numberOfExtensions = 0;
                        foreach (var part in container.Catalog.Parts)
                            numberOfExtensions++;
                        if (numberOfExtensions > 0)
                            System.Windows.Forms.MessageBox.Show(exp.Message);
                    }
                }
            }

            blnInit = true;

            return blnInit;
        }

        /// <summary>
        /// Walks the folder tree depth-first, listing a folder's matching files before those of its
        /// subfolders. Example: Extensions\Newtonsoft.Json.dll is dropped and
        /// Extensions\Sub\Plugin.dll is kept.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string pattern) {
            var result = new List<string>();
            var files = Directory.GetFiles(path, pattern);
            foreach (var file in files) {
                if (!ignoreDlls.Any(s => file.Contains(s))) {
                    result.Add(file);
                }
            }
            var directories = Directory.GetDirectories(path);
            foreach (var dir in directories) {
                result.AddRange(GetFiles(dir, pattern));
            }
            return result;
        }

        public void ReadConfig() {
            // Requires Init to have built dbApp. The values read are copied into the session's
            // existing Config object.
            this.session.Config.Copy(this.dbApp.Config.ReadConfig());
        }

        public SqlConnection GetConnection() {
            return CN;
        }

        public void OpenConnection() {

            // Any previous connection is disposed first, so only one shared connection is alive at
            // a time.
            if (CN != null)
                CN.Dispose();

            // The new connection is opened at once, so code that uses CN gets an open connection.
            CN = new SqlConnection(((SessionRMS)this.Session).ConnectionString);
            CN.Open();
        }

        public void CloseConnection() {
            if (CN != null) {
                // Setting CN to null makes DbRecord fall back to a new connection per call.
                CN.Dispose();
                CN = null;
            }
        }

        #region "class Const"

        /// <summary>
        /// Module identity values used for licensing and for the admin database descriptor; they
        /// are static fields, not constants.
        /// </summary>
        public class Const {

            public Const() {
            }

            internal static int SoftwareId = 10070;
            internal static string SoftwareKey = @"YOUR_SOFTWARE_KEY";
            public static string REG_APP_NAME = "RRPOP";
            public static string APP_TITLE = "CYVANO Purchase Order Module";
            public static int APP_NUMBER = 1020;
        }
        #endregion
    }
}
