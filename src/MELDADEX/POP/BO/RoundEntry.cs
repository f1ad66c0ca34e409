/*
 * Holds one rounding entry and converts it to and from a colon-separated string of up to five
 * fields: RangeFrom (only with WithStart), RangeTo, MultipleOf, EndPriceWith, and a two-character
 * flag field. Encode writes decimals in the current culture. Load reads fields by position and
 * skips empty or non-numeric ones, leaving those properties unchanged.
 */
using System;
namespace MELDADEX.POP.BO
{
    public class RoundEntry
    {
        public decimal RangeFrom;
        public decimal RangeTo;
        public decimal MultipleOf;
        public decimal EndPriceWith;
        public bool DoMultiple;
        public bool DoEndPrice;

        /// <summary>
        /// Example in a culture using '.' for decimals: RangeTo 9.99, MultipleOf 0.05, EndPriceWith
        /// 0.99, DoMultiple true and DoEndPrice false give ":9.99:0.05:0.99:10". With RangeFrom 0
        /// and WithStart, the result is "0:9.99:0.05:0.99:10". Field 0 may be empty, but its colon
        /// stays so the positions do not shift.
        /// </summary>
        public string Encode(bool WithStart)
        {
            string s = "";
            if (WithStart)
            {
                s += this.RangeFrom.ToString();
            }
            s = s + ":" + this.RangeTo.ToString() + ":" + this.MultipleOf.ToString() + ":" + this.EndPriceWith.ToString() + ":";
            if (this.DoMultiple)
            {
                s += "1";
            }
            else
            {
                s += "0";
            }
            if (this.DoEndPrice)
            {
                s += "1";
            }
            else
            {
                s += "0";
            }
            return s;
        }

        public void Load(string sVal, bool WithStart)
        {
            // Fields are matched by index, so an empty field 0 keeps the rest aligned; any fields
            // after index 4 are ignored.
            string[] s = sVal.Split(new char[] { ':' });
            for (int x = 0; x < s.Length; x++)
            {
                string ss = Convert.ToString(s.GetValue(x));
                if (ss.Trim().Length > 0)
                {
                    switch (x)
                    {
                        case 0:
                            // With WithStart false, RangeFrom is never read from the string even
                            // if field 0 has a value. IsNumeric checks with invariant rules, but
                            // the value is converted with the current culture.
                            if (ProgReference.IsNumeric(ss) & WithStart)
                            {
                                this.RangeFrom = Convert.ToDecimal(ss, System.Threading.Thread.CurrentThread.CurrentCulture);
                            }
                            break;
                        case 1:
                            if (ProgReference.IsNumeric(ss))
                            {
                                this.RangeTo = Convert.ToDecimal(ss, System.Threading.Thread.CurrentThread.CurrentCulture);
                            }
                            break;
                        case 2:
                            if (ProgReference.IsNumeric(ss))
                            {
                                this.MultipleOf = Convert.ToDecimal(ss, System.Threading.Thread.CurrentThread.CurrentCulture);
                                // Kept to two decimal places, so 0.057 becomes 0.06.
                                this.MultipleOf = Math.Round(MultipleOf, 2);
                            }
                            break;
                        case 3:
                            decimal d;
                            if (ProgReference.IsNumeric(ss))
                            {
                                // The separator is chosen from the text itself, so "0,99" and
                                // "0.99" both give 0.99.
                                if (ss.Contains(","))
                                {
                                    d = Convert.ToDecimal(ss, new System.Globalization.NumberFormatInfo()
                                    {
                                        NumberDecimalSeparator = ","
                                    });
                                }
                                else
                                {
                                    d = Convert.ToDecimal(ss, new System.Globalization.NumberFormatInfo()
                                    {
                                        NumberDecimalSeparator = "."
                                    });
                                }
                                // Rounded to the currency decimal digits of MachinCultureInfo;
                                // with two digits, 0.994 becomes 0.99.
                                this.EndPriceWith = Math.Round(Convert.ToDecimal(d, System.Threading.Thread.CurrentThread.CurrentCulture),
                                                                MELDADEX.APP.Forms.FormHelper.MachinCultureInfo.NumberFormat.CurrencyDecimalDigits);
                            }
                            break;
                        case 4:
                            long length = ss.Length;
                            if (length > 0L)
                            {
                                // The first character sets DoMultiple and the second sets
                                // DoEndPrice; a one-character field leaves DoEndPrice unchanged,
                                // and any character other than 1 means false.
                                this.DoMultiple = ss.Substring(0, 1) == "1";
                            }
                            if (length > 1L)
                            {
                                this.DoEndPrice = ss.Substring(1, 1) == "1";
                            }
                            break;
                    }
                }
            }
        }
    }
}
