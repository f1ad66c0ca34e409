using System;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Cache of the RMS currencies (BRule.Shared.Currency) and the exchange between foreign and local amounts.
    /// </summary>
    public class hoCurrency : hoBase {
        internal hoCurrency(BusinessRule br) : base(br) {
        }

        public void Load() {
            throw new NotImplementedException();
        }

        public void Refresh(bool force) {
            throw new NotImplementedException();
        }

        public horCurrency this[int id] {
            get { throw new NotImplementedException(); }
        }

        public decimal ExchangeAmtFCtoLC(int currencyID, decimal amount) {
            throw new NotImplementedException();
        }

        public decimal ExchangeAmtFCtoLC(decimal exchangeRate, decimal amount) {
            throw new NotImplementedException();
        }

        public decimal ExchangeAmtLCtoFC(int currencyID, decimal amount) {
            throw new NotImplementedException();
        }

        public decimal ExchangeAmtLCtoFC(decimal exchangeRate, decimal amount) {
            throw new NotImplementedException();
        }
    }
}
