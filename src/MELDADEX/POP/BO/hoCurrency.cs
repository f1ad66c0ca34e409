using System;
using System.Collections;
using System.Data;
using MELDADEX.RMSPOP.Common;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Cache of the RMS currencies (BRule.Shared.Currency) and the exchange between foreign and local
    /// amounts: a foreign amount times the currency's exchange rate gives the local amount.
    /// </summary>
    public class hoCurrency : hoBase {
        private Hashtable m_Currencies = new Hashtable();
        private bool m_Loaded;

        internal hoCurrency(BusinessRule br) : base(br) {
        }

        public void Load() {
            DataSet ds = SqlHelper.ExecuteDataset(((SessionRMS)BRule.Session).ConnectionString, CommandType.Text,
                "SELECT [ID], [Code], [ExchangeRate] FROM [Currency]");
            foreach (DataRow row in ds.Tables[0].Rows) {
                // A currency already held keeps its object, so a record holding it sees the new rate.
                horCurrency currency = m_Currencies[(int)row["ID"]] as horCurrency ?? new horCurrency();
                currency.ID = (int)row["ID"];
                currency.Code = (string)row["Code"];
                currency.ExchangeRate = (double)row["ExchangeRate"];
                currency.Valid = true;
                m_Currencies[currency.ID] = currency;
            }
            m_Loaded = true;
        }

        /// <summary>Reloads the rates; when forced (or not loaded yet) the cache starts afresh.</summary>
        public void Refresh(bool force) {
            if (force || !m_Loaded) m_Currencies.Clear();
            Load();
        }

        /// <summary>The currency with that ID; null when there is none.</summary>
        public horCurrency this[int id] {
            get { return m_Currencies[id] as horCurrency; }
        }

        /// <summary>Currency 0, or one that is not known, is the local currency.</summary>
        private decimal Rate(int currencyID) {
            horCurrency currency = this[currencyID];
            return currency == null ? 1m : (decimal)currency.ExchangeRate;
        }

        public decimal ExchangeAmtFCtoLC(int currencyID, decimal amount) {
            return ExchangeAmtFCtoLC(Rate(currencyID), amount);
        }

        public decimal ExchangeAmtFCtoLC(decimal exchangeRate, decimal amount) {
            return exchangeRate == 0 ? amount : amount * exchangeRate;
        }

        public decimal ExchangeAmtLCtoFC(int currencyID, decimal amount) {
            return ExchangeAmtLCtoFC(Rate(currencyID), amount);
        }

        public decimal ExchangeAmtLCtoFC(decimal exchangeRate, decimal amount) {
            return exchangeRate == 0 ? amount : amount / exchangeRate;
        }
    }
}
