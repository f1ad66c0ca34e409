/*
 * Loads the general ledger account numbers for the finance export and turns posted amounts into
 * finance detail rows. LoadAccounts must run first. It fills the account table keyed by nominal
 * type, sets the export flag, creates the finance data object, and rejects setups that lack any of
 * seven required types. CreateInvoice then hands out horInvoice objects bound to this instance,
 * and those call BuildDetail and FinanceApp.
 */
namespace MELDADEX.POP.BO
{
    using System.Collections;
    using MELDADEX.POP.DB;
    using MELDADEX.RMSPOP.Common;
    using MELDADEX.APP.Resources;

    /// <summary>
    /// Übergeordnete GL Accounting Business-Objekt-Klasse.
    /// </summary>
    public class hoGLAccount : hoBase
    {
        #region Members

        /// <summary>
        /// Maps the nominal account type, as its integer in text form, to an AccountEntry; only
        /// rows with a non-empty account number are stored.
        /// </summary>
        private Hashtable listAccounts;
        private doFinanceApp dbFinance;
        private bool export;

        #endregion

        #region Constructor

        internal hoGLAccount(BO.BusinessRule br) : base(br)
        {
            this.listAccounts = new Hashtable();
        }

        #endregion

        #region Properties

        internal doFinanceApp FinanceApp => this.dbFinance;

        #endregion

        #region Methods

        internal void LoadAccounts()
        {
            // Clearing first means a disabled export leaves no accounts, and a reload drops
            // entries from an earlier call.
            this.listAccounts.Clear();
            // export enabled ?
            if (!this.BRule.Session.Config.FinanceExport) return;

            this.export = true;

            this.dbFinance = new doFinanceApp();
            System.Data.DataSet ds = this.BRule.DbApp.GW.GLAccountList(null);
            if (ds.Tables.Count > 0)
            {
                AccountEntry entry;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Column 1 gives both the key and the account type, so every row of one type
                    // shares a key.
                    string key = ((int)ds.Tables[0].Rows[i][1]).ToString();
                    // A later row of an already stored type is ignored, but a type whose earlier
                    // row had an empty account number was never stored, so a later row can still
                    // fill it.
                    if (this.listAccounts.Contains(key)) continue;

                    entry = new AccountEntry();
                    entry.Key = key;
                    entry.AccountType = (NominalAccountType) (int) ds.Tables[0].Rows[i][1];
                    entry.SubType = (int)ds.Tables[0].Rows[i][2];
                    entry.AccountNo = (string)ds.Tables[0].Rows[i][3];
                    entry.Description = (string) ds.Tables[0].Rows[i][4];
                    // Nur bei ausgefüllter Erlöskonten-Nr. kann das Konto angesprochen werden
                    if (entry.AccountNo != string.Empty) this.listAccounts.Add(entry.Key, entry);
                }
            }
            // Check for specific nominal accounts
            NominalAccountType[] types = new NominalAccountType[]
            {
                NominalAccountType.Accounts_Payable,
                NominalAccountType.Purchase,
                NominalAccountType.Purchase_Stock,
                NominalAccountType.Stock,
                NominalAccountType.Purchase_Freight,
                NominalAccountType.Stock_Adjustment,
                NominalAccountType.Purchase_Tax
            };
            // Any of these seven types without a usable account number aborts loading with a
            // validation error naming that type.
            for (int i = 0; i < types.Length; i++)
            {
                string typeStr = ((int)types[i]).ToString();
                if (!this.listAccounts.Contains(typeStr))
                    throw new ValidationException(
                        string.Format(AppResource.VAL_SPECIFY_ACCNO_IN_GLACC, types[i])
                        );
            }
        }

        /// <summary>
        /// Returns null until LoadAccounts has run with the finance export enabled.
        /// </summary>
        internal horInvoice CreateInvoice()
        { return this.export ? new horInvoice(this) : null; }

        internal recFinInvoiceDetail BuildDetail(int id, NominalAccountType type, decimal val)
        {
            recFinInvoiceDetail row = new recFinInvoiceDetail();
            row.ID = id;
            row.DetailID = (int)type;
            // pro type konto-typ überschreiben
            switch (type)
            {
                case NominalAccountType.Accounts_Payable: row.AccountType = (int)FinAccountType.Account; break;
                case NominalAccountType.Purchase_Freight: row.AccountType = (int)FinAccountType.Pnl; break;
                case NominalAccountType.Stock_Adjustment: row.AccountType = (int)FinAccountType.Stock; break;
                case NominalAccountType.Purchase_Tax: row.AccountType = (int)FinAccountType.Tax; break;
                // Purchase, Purchase_Stock, Stock and any other type fall back to the Bsa finance
                // account type.
                default: row.AccountType = (int)FinAccountType.Bsa; break;
            }
            // get account no. from collection
            string key = ((int)type).ToString();
            AccountEntry entry = this.listAccounts[key] as AccountEntry;
            // A type with no stored entry yields an empty account number rather than an error.
            if (entry != null) row.AccountNo = entry.AccountNo;
            else row.AccountNo = string.Empty;

            // Positive values are debits; zero or negative values go to credit with the sign
            // flipped, e.g. -150 gives CreditAmount 150.
            if (val > 0) row.DebitAmount = val;
            else row.CreditAmount = -val;

            return row;
        }

        #endregion

        private class AccountEntry
        {
            public string Key;
            public NominalAccountType AccountType;
            public int SubType;
            public string AccountNo;
            public string Description;
        }
    }
}
