/*
 * Provides shared string and numeric constants, plus two lenient checks that report whether a
 * value parses as a number or a date instead of throwing.
 */
using System;
using System.Globalization;


namespace MELDADEX.POP.BO
{
    public class ProgReference
    {

        public const string Separator = " - ";
        public const string MinDate = "1753-01-01";
        public const string MaxDate = "9999-12-12";
        public const int MaxLength_nText = 1073741823;
        public const string NewLine = "\n";
        public const string AppConfigFileName = "app.config";
        public const string DoubleQuoteDelimited = "\"";

        public static bool IsNumeric(Object Expression)
        {
            bool isNum;
            double retNum;

            // Uses invariant rules with any number style, so null or an empty string gives false,
            // while "1,234.5" counts as numeric.
            isNum = Double.TryParse(Convert.ToString(Expression), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        }

        public static bool IsDate(string sdate)
        {
            bool isDate = true;
            try
            {
                // Parses with the current culture; any exception, including one for null, gives
                // false.
                DateTime dt = DateTime.Parse(sdate);
            }
            catch
            {
                isDate = false;
            }
            return isDate;
        }
    }
}
