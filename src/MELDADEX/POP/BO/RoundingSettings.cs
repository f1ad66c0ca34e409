using System;

namespace MELDADEX.POP.BO {
    /// <summary>
    /// Rounding digits of costs, amounts and quantities used by the calculations.
    /// </summary>
    public static class RoundingSettings {
        public static int CST {
            get { throw new NotImplementedException(); }
        }

        public static int CSTPO {
            get { throw new NotImplementedException(); }
        }

        public static int CostDigits {
            get { throw new NotImplementedException(); }
        }

        public static int CurrencyDigits {
            get { throw new NotImplementedException(); }
        }

        public static int DisplayDigits {
            get { throw new NotImplementedException(); }
        }

        public static int QuantityDigits {
            get { throw new NotImplementedException(); }
        }
    }
}
