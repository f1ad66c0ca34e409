/*
 * Converts between a price formula string and its parsed parts: a rounding flag, an operation
 * index, a sign index and a decimal value. GetFormulaString stores the parts and builds the
 * string. DeparseFormula reads them back from SetFormula, using fixed character offsets that match
 * the strings GetFormulaString writes. GetvalueFromFormula applies the parsed operation to a price
 * and, when the rounding flag is 1, passes the result to the business rule's price rounding
 * configuration. Until SetFormula is assigned and DeparseFormula is called, GetvalueFromFormula
 * returns the default Value of 0.
 */
using System;
using System.Linq;

namespace MELDADEX.POP.BO
{
    public class Formula
    {
        /// <summary>
        /// Owning business rule, read only for Configuration.PriceRounding when rounding applies.
        /// </summary>
        private BusinessRule _br = null;
        private string _SetFormula = "";

        private int _SetItemID = 0;

        internal Formula(BusinessRule br)
        {
            _br = br;
        }

        private int _iRounding = 0;
        public int RoundingIndex
        {
            get { return _iRounding; }
        }

        /// <summary>
        /// 0 is a fixed value, 1 is price minus a fraction of itself, 2 is price plus a fraction,
        /// and 3 is arithmetic with the operator chosen by _iSign.
        /// </summary>
        private int _iOP = 0;
        public int OperationIndex
        {
            get { return _iOP; }
        }
        /// <summary>
        /// Operator for operation 3: 0 is +, 1 is -, 2 is * and 3 is /.
        /// </summary>
        private int _iSign = 0;
        public int SignIndex
        {
            get { return _iSign; }
        }
        private decimal _dValue;
        public decimal Value
        {
            get { return _dValue; }
        }

        /// <summary>
        /// Operations 1 and 2 store a fraction, so it is shown as a percentage: 0.1 becomes 10.
        /// Other operations show the stored value unchanged.
        /// </summary>
        public decimal displayValue()
        {
            decimal dvalue;
            if (_iOP == 1 || _iOP == 2)
                dvalue = _dValue * 100;
            else
                dvalue = _dValue;

            return dvalue;

        }

        public string SetFormula
        {
            get { return _SetFormula; }
            set { _SetFormula = value; }
        }


        public int SetItemID
        {
            get { return _SetItemID; }
            set { _SetItemID = value; }
        }


        public void DeparseFormula()
        {
            // Reset so that flags from an earlier formula don't survive; _dValue needs no reset
            // because every path assigns it or throws.
            _iRounding = 0;
            _iOP = 0;
            _iSign = 0;

            // check round and set rounding flag
            // Rounding is stripped first so the fixed offsets below line up: "ROUND{PRICE+(1)}"
            // becomes "PRICE+(1)".
            if (_SetFormula.Contains("{"))
            {
                _iRounding = 1;
                // Stripping changes _SetFormula itself, so a second call finds no braces and
                // leaves _iRounding at 0.
                _SetFormula = _SetFormula.Replace("{", "");
                _SetFormula = _SetFormula.Replace("ROUND", "");
                _SetFormula = _SetFormula.Replace("}", "");
            }

            //check if it is price
            if (_SetFormula.Contains("["))
            {
                //check if it is "-"
                if (_SetFormula.Contains("-"))
                {
                    _iOP = 1;
                    // "PRICE-[PRICE*" is 13 characters, so "PRICE-[PRICE*0.1]" yields "0.1]" and
                    // then 0.1. Any "-" in a bracketed formula selects operation 1.
                    String price = _SetFormula.Substring(13);
                    price = price.Replace("]", "");
                    _dValue = Convert.ToDecimal(price);

                    return;
                }


                //its +
                _iOP = 2;
                String price2 = _SetFormula.Substring(13);
                price2 = price2.Replace("]", "");
                _dValue = Convert.ToDecimal(price2);

                return;

            }

            //check if it is mathmatix statment. After remove sign for price
            //formula like +(1), -0.01, *(0.98)

            if (_SetFormula.Contains("("))
            {
                //check first sign is +
                _iOP = 3;
                // Character 5 is the operator right after "PRICE"; in "PRICE*(0.98)" it is "*". An
                // unrecognised character leaves _iSign at 0, which means addition.
                String strSign = _SetFormula.Substring(5, 1);

                //for +(0.01)
                if (strSign == "+")
                    _iSign = 0;//_iSign is form index so + index is 0
                else
                {
                    //for -(1)
                    if (strSign == "-")
                        _iSign = 1;
                    else
                    {
                        //for *(0.98)
                        if (strSign == "*")
                            _iSign = 2;
                        else
                        {
                            //for /(0.5)
                            if (strSign == "/")
                                _iSign = 3;
                        }
                    }
                }

                // Skips "PRICE*(" (7 characters) and drops ")", so "PRICE*(0.98)" gives 0.98.
                String price2 = _SetFormula.Substring(7);
                price2 = price2.Replace(")", "");
                _dValue = Convert.ToDecimal(price2);

                return;

            }


            //last one, set is nuber
            _dValue = Convert.ToDecimal(_SetFormula); ;
        }

        public decimal GetvalueFromFormula(decimal Price)
        {
            decimal iCal = 0;

            switch (_iOP)
            {
                case 0:
                    iCal = this.Value;
                    break;
                case 1:
                    // With Price 200 and Value 0.1 this gives 200 - 20 = 180; operation 2 gives
                    // 220.
                    iCal = Price - (Price * this.Value);
                    break;
                case 2:
                    iCal = Price + (Price * this.Value);
                    break;
                case 3:
                    switch (_iSign)
                    {
                        case 0:
                            iCal = Price + this.Value;
                            break;
                        case 1:
                            iCal = Price - this.Value;
                            break;
                        case 2:
                            iCal = Price * this.Value;
                            break;
                        case 3:
                            // A zero divisor returns 0 instead of throwing DivideByZeroException.
                            if (this.Value == 0) { iCal = 0; }
                            else iCal = Price / this.Value;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            // Rounding runs after the operation, so ROUND{PRICE*(0.98)} rounds the product, not
            // the input price.
            if (_iRounding == 1)
                iCal = _br.Configuration.PriceRounding.Calculate(iCal, _br.Configuration.PriceRounding.CalcOK);

            return iCal;
        }

        public string GetFormulaString(int OPIndex, int Rounding, string Value, int SignIndex)
        {
            // Stores the parts before building the string, so this object then computes with them
            // even though SetFormula is unchanged. Convert.ToDecimal parses with the current
            // culture and throws FormatException on non-numeric text, by which point _iOP has
            // already been set.
            _iOP = OPIndex;

            _iRounding = Rounding;
            _dValue = Convert.ToDecimal(Value);
            _iSign = SignIndex;

            string iCal = "";
            switch (OPIndex)
            {
                case 0:
                    // Value is written as given rather than reformatted from the parsed decimal,
                    // so DeparseFormula reads back the same text.
                    iCal = Value.ToString();
                    break;
                case 1:
                    iCal = "PRICE-[PRICE*" + Value + "]";
                    break;
                case 2:
                    iCal = "PRICE+[PRICE*" + Value + "]";
                    break;
                case 3:
                    switch (SignIndex)
                    {
                        case 0:
                            iCal = "PRICE+(" + Value + ")";
                            break;
                        case 1:
                            iCal = "PRICE-(" + Value + ")";
                            break;
                        case 2:
                            iCal = "PRICE*(" + Value + ")";
                            break;
                        case 3:
                            iCal = "PRICE/(" + Value + ")";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            // The wrapper encloses the whole expression, which is the form DeparseFormula strips
            // before reading its fixed offsets.
            if (Rounding == 1)
                iCal = "ROUND{" + iCal + "}";

            return iCal;
        }



    }
}
