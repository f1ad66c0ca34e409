using System;
using System.Linq;
using System.Resources;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>Session texts of RMSPOP, read from RmsText.resx; TextRms[key] or TextRms[key, args].</summary>
    public class RmsText {
        // The manifest name of RmsText.resx is prefixed by the project's root namespace and folders.
        private static readonly ResourceManager resources = new ResourceManager(
            typeof(RmsText).Assembly.GetManifestResourceNames()
                .Where(n => n.EndsWith(".RmsText.resources", StringComparison.Ordinal))
                .Select(n => n.Substring(0, n.Length - ".resources".Length))
                .First(),
            typeof(RmsText).Assembly);

        public string this[string key, params object[] args] {
            get {
                string text = resources.GetString(key) ?? key;
                return args != null && args.Length > 0 ? string.Format(text, args) : text;
            }
        }
    }
}
