/*
 * Turns a price into a rounded price using a table of five range entries, each of which may snap
 * the price to a multiple and then force an ending such as .99 or 99. Calculate finds the entry
 * whose range holds the price and passes it to CalculateByRule. CalculateByRule applies the
 * multiple using Method, then calls ApplyEndPrice, which gathers up to two candidates with the
 * wanted ending. SelectCandidate then picks one of those candidates using the same Method. Encode
 * and Load convert the flags, Method and entries to and from one semicolon-separated string.
 */
using Microsoft.VisualBasic;
using MELDADEX.APP.Forms;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace MELDADEX.POP.BO
{
	public class RRound
	{
		/// <summary>
		/// Calculate checks CalcOK and EntryOK only when its Calc argument is true.
		/// </summary>
		public bool CalcOK;
		public bool EntryOK;
		public int Method; //Rounding Method => 0, 1 or 2
		public RoundEntry[] oEntries = new RoundEntry[5];

		public RRound()
		{
			for (int i = 0, loopTo = 5 - 1; i <= loopTo; i++)
				oEntries[i] = new RoundEntry();
		}

		/// <summary>
		/// An index outside 0 to 4 gets a fresh entry that is not stored, so changes to it are
		/// lost; Load relies on this to ignore extra segments.
		/// </summary>
		public RoundEntry Entry(int Index)
		{
			RoundEntry returnValue = default;
			if (Index >= 0 & Index <= 4)
				returnValue = (RoundEntry)oEntries.GetValue(Index);
			else
				returnValue = new RoundEntry();

			return returnValue;
		}

		/// <summary>
		/// Returns 0 in four cases: a non-positive price, a price below the first RangeFrom, a
		/// price above every usable range, or a matching entry with neither DoMultiple nor
		/// DoEndPrice set.
		/// </summary>
		public decimal Calculate(decimal cVal, bool Calc)
		{
			RoundEntry oEntry;
			int i;
			decimal aVal = default, Delta = 0.1m;
			decimal rangeFrom = default;

			if (cVal <= 0m)
				return aVal;

			if (Calc)
			{
				if (!CalcOK)
					return aVal;

				if (!EntryOK)
					return aVal;
			}

			i = 0;
			while (i < 5)
			{
				oEntry = Entry(i);
				// Only the first entry's RangeFrom is kept, and it is checked as the table's lower limit.
				if (i == 0)
				{
					if (cVal < oEntry.RangeFrom)
						return aVal;

					rangeFrom = oEntry.RangeFrom;
				}

				// An entry counts only if its RangeTo is nonzero and not below the running bound,
				// so a zero RangeTo skips it. With RangeTo 10 then 20, a price of 15 is rounded by
				// the second entry.
				if (oEntry.RangeTo != 0m & oEntry.RangeTo >= rangeFrom)
				{
					rangeFrom = oEntry.RangeTo + Delta;
					if (cVal <= oEntry.RangeTo)
					{
						if (oEntry.DoMultiple || oEntry.DoEndPrice)
						{
							return CalculateByRule(cVal, oEntry);
						}

						return aVal;
					}
				}

				i++;
			}

			return aVal;
		}

		/// <summary>
		/// Rebuilds the value from its integer part and the digits after its separator, padded to
		/// the culture's currency decimals. For example, 12.5 becomes 12.50, which keeps the string
		/// comparisons in ApplyEndPrice consistent.
		/// </summary>
		private decimal GetDecimalPart(decimal a)
		{
			string decPart = "";
			Regex RDec = new Regex(@"(?<=[\.\,])[0-9]+");

			if (RDec.IsMatch(a.ToString()))
				decPart = RDec.Match(a.ToString()).Value;

			var cul = FormHelper.MachinCultureInfo;
			return Convert.ToDecimal(Conversion.Fix(a) + "." + decPart.PadRight(cul.NumberFormat.CurrencyDecimalDigits, '0'), CultureInfo.InvariantCulture);
		}

		public decimal CalculateByRule(decimal cVal, RoundEntry oEntry)
		{
			decimal returnValue;
			bool Boundary;
			var tVal = GetDecimalPart(cVal);
			// With MultipleOf 0.5, a price of 12.30 is 24.6 steps. That returns 12.50 under
			// methods 0 and 1, or 12.00 under method 2.
			if (oEntry.DoMultiple & oEntry.MultipleOf != 0m)
			{
				///Divide by multiple Price
				tVal /= oEntry.MultipleOf;

				///round with the selected rounding method
				switch (Method)
				{
					case 2:
						// A quotient already on a whole step drops one step first, so method 2
						// always moves strictly down: 12.00 with MultipleOf 0.5 gives 11.50.
						Boundary = tVal % 1 == 0m;
						if (Boundary) tVal -= 1;
						tVal = Convert.ToDecimal(Fix(Convert.ToDouble(tVal), 1.0));
						break;

					case 1:
						tVal = Convert.ToDecimal(RoundUp(Convert.ToDouble(tVal), 1.0));
						break;

					default:
						// A quotient under 1 always rises to 1, so a positive price never snaps to
						// zero here.
						tVal = Convert.ToDecimal(RoundNearest(Convert.ToDouble(tVal), 1.0));
						break;
				}

				///Multiple back to set the price
				tVal *= oEntry.MultipleOf;
			}

			///set end with 99 or 95, 90, ..
			if (oEntry.DoEndPrice)
			{
				var ttVal = Math.Round(tVal, 2);
				var ttVal1 = Math.Round(oEntry.EndPriceWith, 2);
				tVal = ApplyEndPrice(ttVal, ttVal1, Method, oEntry);
			}

			returnValue = tVal;
			return returnValue;
		}

		/// <summary>
		/// LM slots left at zero count as empty; a single filled slot is always the first, because
		/// ApplyEndPrice fills from index 0.
		/// </summary>
		private decimal SelectCandidate(decimal value, decimal[] candidates, int method)
		{
			decimal returnValue = default;
			decimal d1 = default, d2 = default;

			if (candidates.Count(x => x != decimal.Zero) == 1)
				return candidates[0];

			switch (method)
			{
				// Rounding up takes the higher candidate when one lies below the value, else the
				// lower: 12.37 ending .99 gives 12.99, 1234 ending 99 gives 1299.
				case 1:
					if (candidates.Count(x => x < value) > 0)
					{
						returnValue = candidates.OrderBy(x => value - x).Where(x => x != decimal.Zero).First();
					}
					else
					{
						returnValue = candidates.OrderBy(x => value - x).Where(x => x != decimal.Zero).Last();
					}

					break;
				// Keeps an exact match; otherwise it takes the lowest candidate, so 1234 with 1199
				// and 1299 gives 1199.
				case 2:
					if (candidates.Contains(value))
					{
						returnValue = value;
					}
					else
					{
						returnValue = candidates.Where(x => x != decimal.Zero).OrderBy(x => value - x).Last();
					}

					break;
				// On equal distances, Last of the stable sort returns the later slot, which is the
				// higher candidate, so 1249 gives 1299 rather than 1199.
				default:
					d1 = Math.Abs(value - candidates.OrderBy(x => Math.Abs(value - x)).Where(x => x != decimal.Zero).First());
					d2 = Math.Abs(value - candidates.OrderBy(x => Math.Abs(value - x)).Where(x => x != decimal.Zero).Last());
					if (d1.Equals(d2))
					{
						returnValue = candidates.OrderBy(x => Math.Abs(value - x)).Where(x => x != decimal.Zero).Last();
					}
					else
					{
						returnValue = candidates.OrderBy(x => Math.Abs(value - x)).Where(x => x != decimal.Zero).First();
					}

					break;
			}

			return returnValue;
		}

		/// <summary>
		/// A zero ending returns the value unchanged. An ending with an integer part is searched in
		/// a window of whole prices built from the value's leading digits. A purely fractional
		/// ending is searched within a small tolerance around the value.
		/// </summary>
		private decimal ApplyEndPrice(decimal value, decimal endPrice, int method, RoundEntry entry)
		{
			string intPart, decPart;
			string s;
			int index;
			int i;
			int next;
			decimal matchMin, matchMax;
			int intLen, endLen;
			string sVal;
			Regex rFind;
			string sDec, sFactor, sEnd;
			decimal tolerance;
			int min, max;
			decimal[] LM = new decimal[2];

			index = 0;
			if (endPrice == 0m)
				return value;

			if (Conversion.Fix(endPrice) > 0m)
			{
				intLen = Convert.ToString(Conversion.Fix(value)).Length;
				endLen = Convert.ToString(Conversion.Fix(endPrice)).Length;

				// A value with fewer digits than the ending searches 0 to one factor, for example
				// 5 with ending 99 gives 99. Equal digit counts search 0 to twice the factor, for
				// example 45 gives 99 and 199.
				if (intLen < endLen)
				{
					intPart = "0";
					decPart = "1";
				}
				else if (intLen == endLen)
				{
					intPart = Convert.ToString(Math.Abs(intLen - endLen));
					decPart = Convert.ToString(Convert.ToInt16(intPart) + 2);
				}
				else
				{
					intPart = Convert.ToString(Convert.ToInt16(Conversion.Fix(value).ToString().Substring(0, intLen - endLen)) - 1);
					decPart = Convert.ToString(Convert.ToInt16(Convert.ToInt16(intPart) + 2));
				}

				// For endPrice 99 and value 1234, the factor is 100 and the search runs from
				// 1100.00 to 1300.00, giving candidates 1199.00 and 1299.00.
				s = "1";
				for (i = 0; i < endLen; i++)
					s += "0";

				/// -> Decimals to XX.00
				if (endPrice.ToString().IndexOf('.') < 0 && endPrice.ToString().IndexOf(',') < 0)
				{
					endPrice = Convert.ToDecimal(endPrice + ".00",
						new NumberFormatInfo() {NumberDecimalSeparator = "."});
				}

				///Get x of X.x
				if (endPrice.ToString().Contains(','))
				{
					next = endPrice.ToString().IndexOf(',');
				}
				else
				{
					next = endPrice.ToString().IndexOf('.');
				}

				sVal = endPrice.ToString().Substring(next, endPrice.ToString().Length - next);

				///set top and bottom range
				matchMin = Convert.ToInt16(intPart) * Convert.ToInt16(s) + Convert.ToDecimal(sVal);
				matchMax = Convert.ToInt16(decPart) * Convert.ToInt16(s) + Convert.ToDecimal(sVal);

				///go thru the range and collect the values with the wanted ending
				do
				{
					if (matchMin.ToString().EndsWith(endPrice.ToString()))
					{
						LM[index] = matchMin;
						// After a hit the scan advances by ten instead of one.
						matchMin += Convert.ToDecimal(9);
						index++;
					}

					matchMin += Convert.ToDecimal(1);
				} while (matchMin <= matchMax);

				return SelectCandidate(value, LM, method);
			}

			// A price already snapped to a multiple just gets the ending added: 12.50 with .09
			// gives 12.59.
			if (entry.DoMultiple & entry.MultipleOf != 0m)
			{
				return value + entry.EndPriceWith;
			}

			sDec = "00";
			rFind = new Regex(@"(?<=[\.\,])[0-9]+");
			if (rFind.IsMatch(value.ToString()))
			{
				sDec = rFind.Match(value.ToString()).Value;
			}

			sFactor = "1";
			for (i = 0; i < sDec.Count(); i++)
				sFactor += "0";

			sEnd = null;
			rFind = new Regex(@"(?<=[\.\,])[0-9]+");
			if (rFind.IsMatch(endPrice.ToString()))
			{
				// Parsing the ending's decimals as an integer drops leading zeros, so .09 matches
				// any cents value ending in 9.
				sEnd = Convert.ToInt32(rFind.Match(endPrice.ToString()).Value).ToString();
			}

			// The tolerance sizes the window to about two recurrences of the ending. For 12.37
			// ending .99, the scan runs from 1138 to 1336 and yields 11.99 and 12.99.
			if (sEnd.Count() == 1)
				tolerance = 0.10m;
			else
				tolerance = 0.99m;

			min = Convert.ToInt32((value - tolerance) * Convert.ToInt32(sFactor));
			max = Convert.ToInt32((value + tolerance) * Convert.ToInt32(sFactor));

			do
			{
				if (min.ToString().EndsWith(sEnd))
				{
					// Only the first two matches are stored; any later ones are counted but
					// dropped.
					if (index < 2)
						LM[index] = Convert.ToDecimal(min) / Convert.ToInt32(sFactor);
					index++;
				}

				min++;
			} while (min <= max);

			return SelectCandidate(value, LM, method);
		}


		/// <summary>
		/// Writes three digits for CalcOK, EntryOK and Method. Each of the five entries then
		/// follows after a semicolon, and only the first entry is flagged as first.
		/// </summary>
		public string Encode()
		{
			string returnValue = default;
			int i;
			string s = default;

			if (CalcOK)
			{
				s = "1";
			}
			else
			{
				s = "0";
			}

			if (EntryOK)
			{
				s += "1";
			}
			else
			{
				s += "0";
			}

			switch (Method)
			{
				case 2:
					s += "2";
					break;
				case 1:
					s += "1";
					break;
				default:
					s += "0";
					break;
			}

			for (i = 0; i <= 4; i++)
				s += ";" + Entry(i).Encode(i == 0);

			returnValue = s;
			return returnValue;
		}

		/// <summary>
		/// Segment 0 sets the flags and Method, and segment n fills entry n-1. Blank segments and
		/// missing characters leave the current values unchanged.
		/// </summary>
		public void Load(string sVal)
		{
			string s = default;
			int index;
			var V = sVal.Split(';');

			for (index = 0; index < V.Length; index++)
			{
				s = Convert.ToString(V.GetValue(index));

				if (s.Trim().Length > 0)
				{
					if (index == 0)
					{
						var LStr = s.Length;

						if (LStr > 0)
							CalcOK = string.Compare(s.Substring(0, 1), "1") == 0;
						if (LStr > 1)
							EntryOK = string.Compare(s.Substring(1, 1), "1") == 0;
						if (LStr > 2)
						{
							switch (s.Substring(2, 1))
							{
								case "2":
									Method = 2;
									break;
								case "1":
									Method = 1;
									break;
								default:
									Method = 0;
									break;
							}
						}
					}
					else
					{
						Entry(index - 1).Load(s, index == 1 ? true : false);
					}
				}
			}
		}

		private double Fix(double value, double factor) => Conversion.Fix(value * factor) / factor;

		/// <summary>
		/// Moves any inexact value one step away from zero, so 24.2 with factor 1 gives 25.
		/// </summary>
		private double RoundUp(double value, double factor)
		{
			var v = Conversion.Fix(value * factor);
			return (v + (value == v ? 0 : Math.Sign(value))) / factor;
		}

		private double RoundNearest(double value, double factor)
		{
			double d;
			double d2;

			if (value < 1)
			{
				d = Conversion.Fix(value * factor);
				d2 = (d + (value == d ? 0 : Math.Sign(value))) / factor;
			}
			else
				d2 = Conversion.Fix(value * factor + 0.5 * Math.Sign(value)) / factor;
			return d2;
		}
	}
}
