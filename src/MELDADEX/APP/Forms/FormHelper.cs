using System;
using System.Globalization;

namespace MELDADEX.APP.Forms {
    public static class FormHelper {
        /// <summary>The culture of the machine, for number formats.</summary>
        public static CultureInfo MachinCultureInfo {
            get { return CultureInfo.CurrentCulture; }
        }
    }
}
