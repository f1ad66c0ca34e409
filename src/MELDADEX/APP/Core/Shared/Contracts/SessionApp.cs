using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using MELDADEX.APP.Resources;
using MELDADEX.RMSPOP.Common;

namespace MELDADEX.APP.Core.Shared.Contracts {
    /// <summary>
    /// The host's session: connection, store, the module's configuration and the text tables.
    /// SessionRMS derives from it and fills these members; it declares none of them again
    /// (callers reach Store and TextRms both through SessionApp and through SessionRMS).
    /// </summary>
    public class SessionApp {
        public string ConnectionString { get; set; }

        public recStore Store { get; set; }

        public SessionConfig Config { get; } = new SessionConfig();

        /// <summary>RMS message texts (MSG_NOT_BLANK, MSG_VAL_INVALID ...).</summary>
        public RmsText TextRms { get; } = new RmsText();

        /// <summary>The module's own texts (task lists and captions).</summary>
        public TextTable TextApp { get; } = new TextTable();

        /// <summary>Display texts of option values (order_status, item_type ...).</summary>
        public OptionTextTable TextOpt { get; } = new OptionTextTable();
    }

    /// <summary>The module's configuration flags, copied from what DataAccess.Config.ReadConfig returns.</summary>
    public class SessionConfig {
        public bool HideMatrixHeader { get; set; }
        public bool PlaceOrderOnRelease { get; set; }
        public bool ItemCheckMPQ { get; set; }
        public bool BlockShippingTO { get; set; }
        public bool BlockPurchaseOrder { get; set; }
        public bool FullInvoicing { get; set; }
        public bool InvoiceCheckTotal { get; set; }
        public bool FinanceExport { get; set; }
        public bool AdvancedMatrix { get; set; }
        public int MatixLayout2 { get; set; }
        public int MatixLayout3 { get; set; }
        public int MatixLayoutCol { get; set; }

        /// <summary>Copies the columns of the module's configuration row whose names match a property here.</summary>
        public void Copy(object source) {
            DataRow row = source as DataRow;
            if (row == null) return;
            foreach (PropertyInfo target in GetType().GetProperties()) {
                if (!row.Table.Columns.Contains(target.Name) || row[target.Name] is DBNull) continue;
                target.SetValue(this, Convert.ChangeType(row[target.Name], target.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }
    }

    /// <summary>The module's texts from AppResource; a missing key reads as the key itself.</summary>
    public class TextTable {
        public string this[string key] {
            get { return AppResource.ResourceManager.GetString(key, AppResource.Culture) ?? key; }
        }
    }

    /// <summary>
    /// Display texts of option values from AppResource: the list's text is "value=text|text2;..."
    /// and column picks the text (1 = the first). A missing entry reads as the value itself.
    /// </summary>
    public class OptionTextTable {
        public string this[string list, object value] {
            get { return this[list, value, 1]; }
        }

        public string this[string list, object value, int column] {
            get {
                if (value == null || value is DBNull) return string.Empty;
                string number = Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                string options = AppResource.ResourceManager.GetString(list, AppResource.Culture) ?? string.Empty;
                foreach (string option in options.Split(';')) {
                    int eq = option.IndexOf('=');
                    if (eq < 0 || option.Substring(0, eq).Trim() != number) continue;
                    string[] texts = option.Substring(eq + 1).Split('|');
                    return texts[column >= 1 && column <= texts.Length ? column - 1 : 0];
                }
                return number;
            }
        }
    }
}
