/*
 * Renders a numeric string through a spreadsheet-style number format code. numberFormat parses the
 * value, picks the positive, negative or zero section split on ';', and recurses until one section
 * is left. createTerminalFormat then scales the value for %, trailing commas and "!.", and rounds
 * it or passes it to toScientific. injectIntoFormat then places integer digits right to left and
 * fraction digits left to right into the 0, # and ? placeholders. Text that does not parse comes
 * back unchanged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarsaLio.Utility.GarsaLioCore
{
    public class Number
    {
			/// <summary>
			/// 시트 번호 셀 서식 적용
			/// </summary>
			public static string numberFormat(string sV, string sNfl)
			{
				double val;
				if (!double.TryParse(sV, System.Globalization.NumberStyles.Number, DftFormat.DftCulture, out val))
					return sV;

				sNfl = Regex.Replace(sNfl, @"(_.?)|(\**)", "");  //strip out all asterisks and underscores (underscores might be followed by other characters)
				sNfl = Regex.Replace(sNfl, @"^\s+|\s+$", ""); //trim the string

				string[] args = sNfl.Split(';');

				if (args.Length == 1)
				{
					return createTerminalFormat(val, sNfl);
				}

				if (args.Length == 2)
				{
					// Negative values use the second section with the sign removed, so a minus can
					// only come from that section's literal text. Zero and positive values share
					// the first section.
					if (val < 0)
					{
						double absval = Math.Abs(val);
						return numberFormat(absval.ToString(), args[1]);
					}
					else
					{
						return numberFormat(sV, args[0]);
					}
				}

				if (args.Length >= 3)
				{
					if (val < 0)
					{
						return numberFormat(Math.Abs(val).ToString(), args[1]);
					}

					if (val == 0)
					{
						// An empty zero section, as in "0;-0;", shows nothing for zero.
						return args[2] == "" ? "" : numberFormat(sV, args[2]);
					}

					return numberFormat(sV, args[0]);
				}

				return sV;
			}

			private static string createTerminalFormat(double val, string format)
			{
				// A section with no digit placeholder gives empty text.
				if (format.Length > 0 && !Regex.IsMatch(format, @"[0#?]"))
				{
					return string.Empty;
				}

				bool useSep = false;
				string ip = format;
				string fp = "";
				int iw = 0;
				int fw = 0;
				int ew = 0;
				bool showPlus = false;
				string esym = "";
				// scale counts the 0, #, ! and . characters after "!." outside quoted text, and
				// that many integer digits are later split off behind a period. For example,
				// "0!.00" with 1234 becomes format "000" and output "12.34".
				var dig = Regex.Replace(string.Join("", Regex.Replace(format, @"""(.*?)""", "").Trim().Reverse()), @"[^0#!.]", "");
				int scale = dig.IndexOf(".!");
				format = format.Replace("!.", "");
				ip = ip.Replace("!.", "");
				Match m;
				// An exponent is recognised only after a period. For example, "0.00E+00" gives
				// esym "E", showPlus true and ew 2, and leaves "0.00".
				m = Regex.Match(format, @"\..*(e|E)([+-]?)(0+)");
				if (m.Success)
				{
					esym = m.Groups[1].Value;
					showPlus = (m.Groups[2].Value == "+");
					ew = m.Groups[3].Length;
					format = Regex.Replace(format, @"(e|E)([+-]?)(0+)", "");
				}

				m = Regex.Match(format, @"^([^.]*)\.(.*)$");
				if (m.Success)
				{
					ip = Regex.Replace(m.Groups[1].Value, @"\.", "");
					fp = Regex.Replace(m.Groups[2].Value, @"\.", "");
				}

				if (format.IndexOf("%") >= 0)
				{
					val = val * 100;
				}

				// Each trailing comma divides by 1000, so "#,##0,," shows 1234567890 in millions,
				// as 1235 before grouping.
				m = Regex.Match(ip, @"(,+)(?:$|[^0#?,])"); //look for commas at end of format or followed by characters other than 0, #, or ?
				if (m.Success)
				{
					int commaLen = m.Groups[1].Value.Length;
					val = val / Math.Pow(1000, commaLen);
				}

				if (Regex.IsMatch(ip, @"[0#?],[0#?]"))
				{
					useSep = true;
				}

				if (m.Success || useSep)
				{
					ip = Regex.Replace(ip, @",", "");
				}

				//look for zeros
				m = Regex.Match(ip, @"0[0#?]*");
				if (m.Success)
				{
					iw = m.Groups[0].Value.Length;
				}

				//look for zeros
				m = Regex.Match(fp, @"[0#?]*");
				if (m.Success)
				{
					fw = m.Groups[0].Value.Length;
				}

				string l = "";
				string decimalPart = "";

				sci sci = default(sci);

				if (ew > 0)
				{
					sci = toScientific(val, iw, fw, ew, showPlus);
					l = sci.l;
					decimalPart = sci.r;
				}
				else
				{
					l = Math.Round(val, fw).ToString("F" + fw);
					decimalPart = (l.IndexOf(".") != -1) ? l.Substring(l.IndexOf(".") + 1) : "";
					l = (l.IndexOf(".") != -1) ? l.Substring(0, l.IndexOf(".")) : l;
					// The sign is taken off before padding so the zeros go after it: -5 with "000"
					// gives "-005".
					l = ((val < 0) ? "-" : "") + ((val < 0) ? l.Substring(1) : l).PadLeft(iw, '0');
				}
				if (useSep)
				{
					l = addSeparators(l);
				}
				if (scale != -1)
				{
					if (l.Length <= scale)
					{
						l = l.PadLeft(scale + 1, '0');
					}
					l = l.Substring(0, l.Length - scale) + "." + l.Substring(l.Length - scale);
				}

				// Both strings are reversed so digits fill placeholders from the units end.
				// Leftover digits are kept and, once the result is reversed back, they lead it.
				l = string.Join("", injectIntoFormat(string.Join("", l.Reverse()), string.Join("", ip.Reverse()), true).Reverse());

				if (fw > 0)
				{
					decimalPart = injectIntoFormat(decimalPart, fp, false);
				}
				if (ew > 0)
				{
					// Puts the exponent after the first fw fraction digits; for example, "23"
					// becomes "23E+04".
					decimalPart = Regex.Replace(decimalPart, @"(\d{" + fw + "})", "$1" + esym + sci.s);
				}

				return l + (string.IsNullOrEmpty(decimalPart) ? "" : ("." + decimalPart));
			}

			private static string injectIntoFormat(string val, string format, bool stuffExtras)
			{
				int i = 0;
				int j = 0;
				string ret = "";

				// In reversed integer text a minus sits last. It is removed and re-added after the
				// digits, so it leads once the text is reversed back.
				bool neg = (val[val.Length - 1] == '-');
				if (neg)
				{
					val = val.Substring(0, val.Length - 1);
				}

				bool allZeroes = val == "0";

				while (i < format.Length && j < val.Length && Regex.IsMatch(format.Substring(i), @"[0#?]"))
				{
					char c = format[i];
					if (Regex.IsMatch(c.ToString(), @"[0#?]"))
					{
						// A '?' shows a space instead of a digit only when the whole value is "0".
						if (allZeroes && format[i].ToString() == "?")
						{
							ret += " ";
						}
						else if (val[j] != '-')
						{
							ret += val[j];
						}
						else
						{
							ret += "0";
						}
						j++;
					}
					else
					{
						ret += format[i];
					}
					i++;
				}
				if (neg && j == val.Length)
				{
					ret += "-";
				}
				if (j < val.Length)
				{
					if (stuffExtras) ret += val.Substring(j);
					if (neg) ret += "-";
				}

				if (i < format.Length)
				{
					ret += format.Substring(i);
				}
				// Unfilled # are dropped, quote marks are removed but their text is kept, and
				// leftover ? become spaces.
				return Regex.Replace(Regex.Replace(Regex.Replace(ret, "#", ""), "\"", ""), @"\?", " ");
			}

			private static string addSeparators(string val)
			{
				// Rounds to a whole number and groups digits with the current culture's separator.
				return (double.Parse(val)).ToString("N0");
			}

			/// <summary>
			/// Splits the mantissa after ldigits and pads the exponent to scidigits. For example,
			/// 12345 with 1, 2, 2 and showsign gives l "1", r "23" and s "+04".
			/// </summary>
			private static sci toScientific(double val, int ldigits, int rdigits, int scidigits, bool showsign)
			{

				sci ret;
				ret.l = "";
				ret.r = "";
				ret.s = "";
				string sgn = "";

				string fm;
				string s;
				int ex;

				// A value below 1 gets one more decimal for each zero after the point, so its
				// significant digits are not rounded away.
				fm = Math.Abs(val).ToString("F" + (ldigits + rdigits + 1 + (val == 0 ? 0 : Math.Max(0, -(int)Math.Floor(Math.Log10(Math.Abs(val))))))).Trim(new char[] { '0' });

				// Keeps ldigits+rdigits significant digits and rounds the rest; leading zeros are
				// trimmed first, and too few digits are filled with zeros, so zero gives "000".
				s = Math.Round(double.Parse(Regex.Replace(fm.Replace(@".", "").TrimStart('0').PadRight(ldigits + rdigits, '0'), @"(\d{" + (ldigits + rdigits) + "})(.*)", "$1.$2"))).ToString("F0").PadLeft(ldigits + rdigits, '0');
				if (s.Length >= ldigits)
				{ //should always be true unless val == 0
					s = s.Substring(0, ldigits) + "." + s.Substring(ldigits);
				}
				else
				{
					s = s + ".";
				}
				ex = 0;
				// Digits before the point, minus leading zeros, minus the digits kept left of the
				// mantissa point. For values below 1, fm starts with "." and overcounts by one,
				// which is corrected below: 0.00123 gives 0 - 3 - 1 = -4, then -3.
				ex = fm.IndexOf(".") - fm.IndexOfAny("123456789".ToCharArray()) - s.IndexOf(".");

				if (ex < 0)
				{
					ex++;
				}
				ret.l = ((val < 0) ? "-" : "") + s.Substring(0, s.IndexOf(".")).PadLeft(ldigits, '0');
				ret.r = s.Substring(s.IndexOf(".") + 1);

				if (ex < 0)
				{
					sgn = "-";
				}
				else if (showsign)
				{
					sgn = "+";
				}

				ret.s = sgn + Math.Abs(ex).ToString("F0").PadLeft(scidigits, '0');
				return ret;
			}


			/// <summary>
			/// Holds the mantissa's integer part with its sign (l), its fraction digits (r) and the
			/// signed exponent digits (s).
			/// </summary>
			private struct sci
			{
				public string l;
				public string r;
				public string s;
			}
		}
}
