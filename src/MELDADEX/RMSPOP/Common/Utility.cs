/*
 * Builds address text for documents from a name, a contact and an address, dropping blank parts,
 * and reads an int from text with 0 as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.RMSPOP.DB;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>Address text for documents.</summary>
    public static class Format {
        /// <summary>Name, contact and address lines, skipping empty ones, one per line.</summary>
        public static string Address(string name, string contact, recAddress address) {
            List<string> lines = new List<string>();
            Add(lines, name);
            Add(lines, contact);
            if (address != null) {
                Add(lines, address.Address1);
                Add(lines, address.Address2);
                // City, state and zip share one line with blanks dropped, so "Leeds", "", "LS1"
                // gives "Leeds LS1". If all three are blank, Add skips the empty result.
                Add(lines, string.Join(" ", new[] { address.City, address.State, address.Zip }.Where(NotBlank)));
                Add(lines, address.Country);
            }
            return string.Join(Environment.NewLine, lines);
        }

        private static void Add(List<string> lines, string text) {
            if (NotBlank(text))
                lines.Add(text.Trim());
        }

        private static bool NotBlank(string text) {
            return !string.IsNullOrWhiteSpace(text);
        }
    }

    public static class Convertor {
        /// <summary>The number a text holds, 0 when it holds none.</summary>
        public static int TextToNumber(string text) {
            int value;
            // Any text that TryParse refuses, such as null, "12a" or a value beyond the int range,
            // gives 0, which cannot be told apart from a real zero.
            return int.TryParse(text, out value) ? value : 0;
        }
    }
}
