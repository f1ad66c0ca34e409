/*
 * Gives typed access to the module's localised strings. Each key property calls GetString on one
 * shared ResourceManager on every read, using the static Culture. The manager caches the resource
 * sets it loads, but no property keeps its own value. ResAppText builds one composed message
 * without going through the resource table.
 */
using System;
using System.Globalization;
using System.Resources;

namespace MELDADEX.APP.Resources {
    /// <summary>The module's texts, read from AppResource.resx.</summary>
    public static class AppResource {
        /// <summary>
        /// The Type constructor takes the base name from the type's full name and looks in that
        /// type's assembly and its satellite assemblies. A missing embedded resource surfaces as
        /// MissingManifestResourceException on the first GetString, not here.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(AppResource));

        /// <summary>
        /// Null until the host sets it. GetString with a null culture uses the calling thread's
        /// CurrentUICulture, so texts follow the UI culture until then. Setting it changes the
        /// language for every reader in the process.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property returns null, not the key, when the key is in no resource set along the
        /// culture fallback chain. Keys are case-sensitive, since IgnoreCase is left at its
        /// default.
        /// </summary>
        public static string BO_INVFWKSH_TASK => ResourceManager.GetString("BO_INVFWKSH_TASK", Culture);
        public static string BO_VENDWKSH_TASK => ResourceManager.GetString("BO_VENDWKSH_TASK", Culture);
        /// <summary>
        /// The string literal passed to GetString repeats the property name, so renaming a property
        /// without its literal keeps it reading the old key.
        /// </summary>
        public static string COL_CAPTION_COST => ResourceManager.GetString("COL_CAPTION_COST", Culture);
        public static string COL_CAPTION_PROMOTIONAL_COST => ResourceManager.GetString("COL_CAPTION_PROMOTIONAL_COST", Culture);
        public static string COL_LAST_ORDERED => ResourceManager.GetString("COL_LAST_ORDERED", Culture);
        public static string COL_LAST_RECEIVED => ResourceManager.GetString("COL_LAST_RECEIVED", Culture);
        public static string COL_SUPPLIER_NAME => ResourceManager.GetString("COL_SUPPLIER_NAME", Culture);
        public static string DESCRIPTION_CAPTION => ResourceManager.GetString("DESCRIPTION_CAPTION", Culture);
        public static string FLD_ITEM_COST => ResourceManager.GetString("FLD_ITEM_COST", Culture);
        public static string FRM_SELECT_CODE => ResourceManager.GetString("FRM_SELECT_CODE", Culture);
        /// <summary>
        /// Returns the raw resource value. If the text needs arguments, the caller formats it.
        /// </summary>
        public static string INVOICECARD_DUPLICATE_INNUMBER => ResourceManager.GetString("INVOICECARD_DUPLICATE_INNUMBER", Culture);
        /// <summary>
        /// These four keys differ only by suffix and are looked up one by one, so a translation
        /// that lacks one returns null for that one alone.
        /// </summary>
        public static string INVTW_PURCH_UOMID => ResourceManager.GetString("INVTW_PURCH_UOMID", Culture);
        public static string INVTW_PURCH_UOMID1 => ResourceManager.GetString("INVTW_PURCH_UOMID1", Culture);
        public static string INVTW_PURCH_UOMID2 => ResourceManager.GetString("INVTW_PURCH_UOMID2", Culture);
        public static string INVTW_PURCH_UOMID3 => ResourceManager.GetString("INVTW_PURCH_UOMID3", Culture);
        public static string INVTW_PURCH_UOMNEW => ResourceManager.GetString("INVTW_PURCH_UOMNEW", Culture);
        public static string INV_SUPPLIER => ResourceManager.GetString("INV_SUPPLIER", Culture);
        public static string ITEMMOVE_LBL_PON => ResourceManager.GetString("ITEMMOVE_LBL_PON", Culture);
        public static string ITEM_COLCAP_LASTCOST => ResourceManager.GetString("ITEM_COLCAP_LASTCOST", Culture);
        public static string LBL_COMMITTED => ResourceManager.GetString("LBL_COMMITTED", Culture);
        public static string LBL_ILC => ResourceManager.GetString("LBL_ILC", Culture);
        public static string LBL_ITEM_ONORDER => ResourceManager.GetString("LBL_ITEM_ONORDER", Culture);
        public static string LBL_LASE_WEEK => ResourceManager.GetString("LBL_LASE_WEEK", Culture);
        public static string LBL_LAST_MONTH => ResourceManager.GetString("LBL_LAST_MONTH", Culture);
        public static string LBL_LAST_YEAR => ResourceManager.GetString("LBL_LAST_YEAR", Culture);
        public static string LBL_MIN_ORDER => ResourceManager.GetString("LBL_MIN_ORDER", Culture);
        /// <summary>
        /// Labels are returned as stored. Any trailing colon or spacing comes from the resource
        /// file, not from here.
        /// </summary>
        public static string LBL_OVER1 => ResourceManager.GetString("LBL_OVER1", Culture);
        public static string LBL_PRICE => ResourceManager.GetString("LBL_PRICE", Culture);
        public static string LBL_PROFIT => ResourceManager.GetString("LBL_PROFIT", Culture);
        public static string LBL_QTYITD => ResourceManager.GetString("LBL_QTYITD", Culture);
        public static string LBL_QTYRTD => ResourceManager.GetString("LBL_QTYRTD", Culture);
        public static string LBL_QUANTITY => ResourceManager.GetString("LBL_QUANTITY", Culture);
        public static string LBL_SHORT1 => ResourceManager.GetString("LBL_SHORT1", Culture);
        public static string LBL_SUPPLIER => ResourceManager.GetString("LBL_SUPPLIER", Culture);
        public static string LBL_THIS_MONTH => ResourceManager.GetString("LBL_THIS_MONTH", Culture);
        public static string LBL_THIS_WEEK => ResourceManager.GetString("LBL_THIS_WEEK", Culture);
        public static string LBL_THIS_YEAR => ResourceManager.GetString("LBL_THIS_YEAR", Culture);
        public static string LOTMATRIX_PREV_REORDERPOINT => ResourceManager.GetString("LOTMATRIX_PREV_REORDERPOINT", Culture);
        public static string LOTMATRIX_PREV_RESTOCKLEV => ResourceManager.GetString("LOTMATRIX_PREV_RESTOCKLEV", Culture);
        /// <summary>
        /// Message texts are shown to users as read. A culture missing this key falls back to the
        /// neutral resources before returning null.
        /// </summary>
        public static string MSG_BLANK_ORDERNUM => ResourceManager.GetString("MSG_BLANK_ORDERNUM", Culture);
        public static string MSG_CANNOT_CLOSE_BATCH_OVERSHORT_LIMIT_EXCEED => ResourceManager.GetString("MSG_CANNOT_CLOSE_BATCH_OVERSHORT_LIMIT_EXCEED", Culture);
        public static string MSG_DELETE_ST_ORDERS => ResourceManager.GetString("MSG_DELETE_ST_ORDERS", Culture);
        public static string MSG_SUPPLIERNAME_BLANK => ResourceManager.GetString("MSG_SUPPLIERNAME_BLANK", Culture);
        public static string MSG_VAL_INVALID => ResourceManager.GetString("MSG_VAL_INVALID", Culture);
        public static string OFFINV_REASON_CODE => ResourceManager.GetString("OFFINV_REASON_CODE", Culture);
        public static string OFFLINEINV_BLANK_QUANTITY => ResourceManager.GetString("OFFLINEINV_BLANK_QUANTITY", Culture);
        public static string ORDERITEMCARD_LBL_QTYRECEIVE => ResourceManager.GetString("ORDERITEMCARD_LBL_QTYRECEIVE", Culture);
        public static string ORDER_VALIDATION_MSG => ResourceManager.GetString("ORDER_VALIDATION_MSG", Culture);
        public static string REASONCODE_MSG_CODE_BLANK => ResourceManager.GetString("REASONCODE_MSG_CODE_BLANK", Culture);
        public static string RECEIPTFORMAT_LBL_SALES => ResourceManager.GetString("RECEIPTFORMAT_LBL_SALES", Culture);
        public static string STORE_OPR_MANAGER => ResourceManager.GetString("STORE_OPR_MANAGER", Culture);
        public static string SUPPLIER_COLUMN_MPQ => ResourceManager.GetString("SUPPLIER_COLUMN_MPQ", Culture);
        /// <summary>
        /// TextTable in SessionApp reads the same ResourceManager by key but returns the key itself
        /// when it is missing, whereas these properties return null.
        /// </summary>
        public static string TASK1010 => ResourceManager.GetString("TASK1010", Culture);
        public static string TASK1030 => ResourceManager.GetString("TASK1030", Culture);
        public static string TASK1040 => ResourceManager.GetString("TASK1040", Culture);
        public static string TASK1060 => ResourceManager.GetString("TASK1060", Culture);
        public static string TASK1070 => ResourceManager.GetString("TASK1070", Culture);
        public static string TASK1080 => ResourceManager.GetString("TASK1080", Culture);
        public static string TASK110 => ResourceManager.GetString("TASK110", Culture);
        public static string TASK1120 => ResourceManager.GetString("TASK1120", Culture);
        public static string TASK1130 => ResourceManager.GetString("TASK1130", Culture);
        public static string TASK1150 => ResourceManager.GetString("TASK1150", Culture);
        public static string TASK1180 => ResourceManager.GetString("TASK1180", Culture);
        public static string TASK1190 => ResourceManager.GetString("TASK1190", Culture);
        public static string TASK120 => ResourceManager.GetString("TASK120", Culture);
        public static string TASK1200 => ResourceManager.GetString("TASK1200", Culture);
        public static string TASK1220 => ResourceManager.GetString("TASK1220", Culture);
        public static string TASK1230 => ResourceManager.GetString("TASK1230", Culture);
        public static string TASK1240 => ResourceManager.GetString("TASK1240", Culture);
        public static string TASK1260 => ResourceManager.GetString("TASK1260", Culture);
        public static string TASK130 => ResourceManager.GetString("TASK130", Culture);
        public static string TASK140 => ResourceManager.GetString("TASK140", Culture);
        public static string TASK150 => ResourceManager.GetString("TASK150", Culture);
        public static string TASK160 => ResourceManager.GetString("TASK160", Culture);
        public static string TASK170 => ResourceManager.GetString("TASK170", Culture);
        public static string TASK180 => ResourceManager.GetString("TASK180", Culture);
        public static string TASK200 => ResourceManager.GetString("TASK200", Culture);
        public static string TASK210 => ResourceManager.GetString("TASK210", Culture);
        /// <summary>
        /// Like the task texts above, each read goes through the resource manager again, so reading
        /// one in a loop repeats the lookup.
        /// </summary>
        public static string TASK5000 => ResourceManager.GetString("TASK5000", Culture);
        public static string TASK5020 => ResourceManager.GetString("TASK5020", Culture);
        public static string TASK5030 => ResourceManager.GetString("TASK5030", Culture);
        public static string TASK5040 => ResourceManager.GetString("TASK5040", Culture);
        public static string TASK5050 => ResourceManager.GetString("TASK5050", Culture);
        public static string TASK5070 => ResourceManager.GetString("TASK5070", Culture);
        public static string TASK5080 => ResourceManager.GetString("TASK5080", Culture);
        public static string TASK5090 => ResourceManager.GetString("TASK5090", Culture);
        /// <summary>
        /// Validation messages, fetched on demand like every other property.
        /// </summary>
        public static string UNIQUE_MSG => ResourceManager.GetString("UNIQUE_MSG", Culture);
        public static string VAL_CODEUNIQUE => ResourceManager.GetString("VAL_CODEUNIQUE", Culture);
        public static string VAL_ITEMAVAILABLE => ResourceManager.GetString("VAL_ITEMAVAILABLE", Culture);
        public static string VAL_SPECIFY_ACCNO_IN_GLACC => ResourceManager.GetString("VAL_SPECIFY_ACCNO_IN_GLACC", Culture);
    }

    /// <summary>
    /// Does not touch the resource file: its message is fixed English and does not change with
    /// Culture.
    /// </summary>
    public static class ResAppText {
        /// <summary>The message for a record that cannot be deleted while another table refers to it.</summary>
        public static string ErrorRecReference(string entity, string code, string where) {
            // Example: ErrorRecReference("Supplier", "S01", "purchase orders") gives "Supplier
            // 'S01' cannot be deleted: it is used in purchase orders.". Only the format string is
            // parsed, so braces inside the arguments are kept as text, and null arguments format
            // as empty text.
            return string.Format("{0} '{1}' cannot be deleted: it is used in {2}.", entity, code, where);
        }
    }
}
