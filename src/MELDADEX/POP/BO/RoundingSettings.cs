using System;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Rounding digits of quantities (costs and amounts round through Rounding and CurrencyDecimals).
    /// </summary>
    public static class RoundingSettings {
        /// <summary>
        /// Quantities summed from doubles keep the calculation precision of costs, which takes off the
        /// binary noise (3 x 0.1 gives 0.3).
        /// </summary>
        public static int QuantityDigits {
            get { return CurrencyDecimals.CostDigits; }
        }
    }
}
