using System;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Rounding digits of quantities (costs and amounts round through Rounding and CurrencyDecimals).
    /// </summary>
    public static class RoundingSettings {
        public static int QuantityDigits {
            get { throw new NotImplementedException(); }
        }
    }
}
