/*
 * Keeps a map from field ids to display-format records and uses it to turn raw cell values into
 * display text and an optional text-colour style. Either constructor fills the map once: each
 * record carries a comma-separated field list, and every id in it points at the same format
 * object. getValByStyle is the main entry point. It runs FormatVal, which picks a path by the
 * record's type code, either custom Excel-like format strings (GetCustumFormat and
 * GetDateTimePart), numbers, percentages, or coded date/time styles (myFormatDateTime). It then
 * maps a colour tag in the local format to an ARGB-based style. Chinese numerals for dates come
 * from localized resources through getDbnum1.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Globalization;

namespace GarsaLio.Utility.GarsaLioCore
{
    /// <summary>
    /// One format record, as FormatVal reads it: t selects the formatting path (0 custom format
    /// string, 1 number, 2 percent, 3 date/time), d is the decimal places, c set to 1 turns on
    /// thousands separators, nf and nfl are the format and local format strings, m is a prefix put
    /// before numbers, and s is a date/time style code such as "d4" or "t3".
    /// </summary>
    class ESFormatProp
    {
        public int t = 0;
        public int d = 0;
        public int c = 0;
        public string nf = "";
        public string nfl = "";
        public string m = "";
        public string s = "";
    }
    public class ESFormat
    {
        /// <summary>
        /// Keyed by field id. Every id listed in one record's "flds" shares a single ESFormatProp
        /// instance. The map is filled only by the constructors and never changed afterwards.
        /// </summary>
        Dictionary<string, ESFormatProp> m_hFormat;
        /// <summary>
        /// Colour tags in Chinese and English, in the same order as the cases in getValByStyle.
        /// RemoveColor and HasAutos search for them with plain IndexOf, so a tag only matches when
        /// its case is as written here.
        /// </summary>
        private string[] m_arrColor = new string[] { "[黑色]", "[白色]", "[红色]", "[青色]", "[蓝色]", "[黄色]", "[洋红]", "[绿色]"
            , "[black]", "[white]", "[red]", "[cyan]", "[blue]", "[yellow]", "[fuchsia]", "[green]" };
        /// <summary>
        /// Localized strings used for Chinese date parts and numerals; each VBFuncs.GetString call
        /// also passes the Chinese text as its fallback.
        /// </summary>
        System.Resources.ResourceManager rm = Resources.res.ResourceManager;

        /// <summary>
        /// Reads every remaining row of the recordset and leaves it at eof. Rows whose "flds" is
        /// empty are skipped.
        /// </summary>
        public ESFormat(IESRecordset rs)
        {
            m_hFormat = new Dictionary<string, ESFormatProp>();
            // A null or already exhausted recordset leaves the map empty, so every later lookup
            // misses and values are shown unformatted.
            if (rs == null || rs.eof)
            {
                return;
            }
            while (!rs.eof)
            {
                string flds = rs.get_fieldsText("flds", "");
                if (!string.IsNullOrEmpty(flds))
                {
                    ESFormatProp dic = new ESFormatProp();
                    dic.nf = rs.get_fieldsText("nf", "");
                    dic.nfl = rs.get_fieldsText("nfl", "");
                    dic.t = rs.get_fieldsInt("t", 0);
                    dic.d = rs.get_fieldsInt("d", 0);
                    dic.c = rs.get_fieldsInt("c", 0);
                    dic.m = rs.get_fieldsText("m", "");
                    dic.s = rs.get_fieldsText("s", "");
                    // Split does not trim, so "F1, F2" yields the key " F2", and "F1,,F2" yields
                    // an empty key.
                    var arr = flds.Split(',');
                    foreach (var k in arr)
                    {
                        // When an id appears in several rows, the last row wins.
                        if (m_hFormat.ContainsKey(k))
                        {
                            m_hFormat[k] = dic;
                        }
                        else
                        {
                            m_hFormat.Add(k, dic);
                        }
                    }
                }
                // Advancing is what ends the loop. Without it the same row would be read forever.
                rs.MoveNext();
            }
        }

        /// <summary>
        /// Same mapping as the recordset constructor, but read from the attributes of each child
        /// element. The foreach casts every child to XmlElement, so the root must hold element
        /// children only.
        /// </summary>
        public ESFormat(System.Xml.XmlElement stsRoot)
        {
            m_hFormat = new Dictionary<string, ESFormatProp>();
            if (stsRoot == null || stsRoot.ChildNodes.Count == 0)
            {
                return;
            }
            // Children without a "flds" attribute are skipped. Later elements overwrite earlier
            // ones for the same id.
            foreach (System.Xml.XmlElement x in stsRoot.ChildNodes)
            {
                if (!string.IsNullOrEmpty(x.GetAttribute("flds")))
                {
                    ESFormatProp dic = new ESFormatProp();
                    dic.nf = Pubfunc.getNodeAttr(x, "nf", "");
                    dic.nfl = Pubfunc.getNodeAttr(x, "nfl", "");
                    dic.t = Pubfunc.getNodeAttr(x, "t", 0);
                    dic.d = Pubfunc.getNodeAttr(x, "d", 0);
                    dic.c = Pubfunc.getNodeAttr(x, "c", 0);
                    dic.m = Pubfunc.getNodeAttr(x, "m", "");
                    dic.s = Pubfunc.getNodeAttr(x, "s", "");
                    var arr = x.GetAttribute("flds").Split(',');
                    foreach(var k in arr)
                    {
                        if (m_hFormat.ContainsKey(k))
                        {
                            m_hFormat[k] = dic;
                        }
                        else
                        {
                            m_hFormat.Add(k, dic);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// getCellNumberFormat 从报表模板中获取指定指标的数值格式
        /// </summary>
        /// <param name="tpRoot"></param>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        public string getCellNumberFormat(System.Xml.XmlElement tpRoot, int sh, long r, long c,ref string numberFormatLocal)
        {
            // Reset first so that a stale value from the caller never leaks out when no format is
            // found.
            numberFormatLocal = "";
            string sI = "";
            // Finds the first template cell range on sheet sh whose rows r1..r2 and columns c1..c2
            // enclose (r, c). For example, r=5 and c=3 match r1=2, r2=10, c1=1, c2=4. Its "i"
            // attribute is the field id. When that id has no entry in the map, both outputs stay
            // empty.
            System.Xml.XmlElement x = (XmlElement)tpRoot.SelectSingleNode("ts/t/f[@sh='" + sh + "' and @r1<=" + r.ToString() + " and @r2>=" + r.ToString()
             + " and @c1<=" + c.ToString() + " and @c2>=" + c.ToString() + "]");
            if (x != null)
            {
                sI = x.GetAttribute("i");
            }
            if (m_hFormat.ContainsKey(sI))
            {
                numberFormatLocal = m_hFormat[sI].nfl;
                return m_hFormat[sI].nf;
            }
            return "";
        }
        /// <summary>
        /// Sets sTxt to the display text and style to an optional colour style. Returns true only
        /// when sFldId has a format entry. sTxt starts out as the raw value, so any formatting path
        /// that does not assign it leaves the value as it is.
        /// </summary>
        public bool getValByStyle(string sFldId, ref string sV, ref string sTxt, ref string style)
        {
            style = "";
            bool hasItem = false;
            sTxt = sV;
            if (m_hFormat.ContainsKey(sFldId))
            {
                FormatVal(m_hFormat[sFldId], sV, ref sTxt);
                // 处理带字体颜色的情况
                int ic = 0;
                // Colour is worked out only when the local format holds one of the colour tags.
                if (HasAutos(sFldId))
                {
                    Hashtable ht = null;
                    string msg = "";
                    // TransForm fills a hashtable. Its "used" entry names which colour slot
                    // applies, so a "used" of "2" reads the key "color2".
                    new CellCustomStyle().TransForm(sV, m_hFormat[sFldId].nfl, ref ht, ref msg);
                    if (ht != null && ht.ContainsKey("used"))
                    {
                        string used = ht["used"].ToString();
                        if (ht.ContainsKey("color" + used))
                        {
                            string colorItem = ht["color" + used].ToString();
                            // Lower-casing lets English tags match in any case. The Chinese tags
                            // are unaffected. An unknown tag leaves ic at 0.
                            switch (colorItem.ToLower())
                            {
                                case "[黑色]":
                                case "[black]":
                                    ic = Color.Black.ToArgb();
                                    break;
                                case "[白色]":
                                case "[white]":
                                    ic = Color.White.ToArgb();
                                    break;
                                case "[红色]":
                                case "[red]":
                                    ic = Color.Red.ToArgb();
                                    break;
                                case "[青色]":
                                case "[cyan]":
                                    ic = Color.Cyan.ToArgb();
                                    break;
                                case "[蓝色]":
                                case "[blue]":
                                    ic = Color.Blue.ToArgb();
                                    break;
                                case "[黄色]":
                                case "[yellow]":
                                    ic = Color.Yellow.ToArgb();
                                    break;
                                case "[洋红]":
                                case "[fuchsia]":
                                    ic = Color.Fuchsia.ToArgb();
                                    break;
                                case "[绿色]":
                                case "[green]":
                                    ic = Color.Green.ToArgb();
                                    break;
                                default:
                                    ic = 0;
                                    break;
                            }
                        }
                    }
                }
                // ToArgb includes an opaque alpha byte, so every listed colour, black included, is
                // non-zero. Only "no colour found" skips the style.
                if (ic != 0)
                {
                    style = "textcolor:" + Util.ToRgbString(ic.ToString());
                }
                hasItem = true;
            }
            // A value without a format entry is still normalized when it is in scientific
            // notation. The "E" must be upper case and not the first character: "1.5E+3" becomes
            // "1500". Because sV is passed by ref, the caller's raw value changes too.
            if (!hasItem)
            {
                if (VBFuncs.IsNumeric(sV) && sV.IndexOf("E") > 0)
                {
                    // 处理科学计数法
                    sV = Math.Round(double.Parse(sV), 15).ToString(); // 17.0000000000000000e+000
                    sTxt = sV;
                }
            }
            return hasItem;
        }

        /// <summary>
        /// 移除格式中的颜色部分
        /// </summary>
        /// <param name="nfl"></param>
        /// <returns></returns>
        private string RemoveColor(string nfl)
        {
            // A null or empty format is returned unchanged.
            if (string.IsNullOrEmpty(nfl))
            {
                return nfl;
            }
            // Every occurrence of every tag is removed, so "[红色]0.00" becomes "0.00", ready for
            // the format routines that do not understand colour tags.
            for (int i = 0; i < m_arrColor.Length; i++)
            {
                if (nfl.IndexOf(m_arrColor[i]) > -1)
                {
                    nfl = nfl.Replace(m_arrColor[i], "");
                }
            }
            return nfl;
        }

        /// <summary>
        /// True when the field's local format contains any colour tag. A missing map or an unknown
        /// field gives false.
        /// </summary>
        public bool HasAutos(string sFldId)
        {
            if (m_hFormat == null || !m_hFormat.ContainsKey(sFldId))
            {
                return false;
            }
            string f = m_hFormat[sFldId].nfl;
            for (int i = 0; i < m_arrColor.Length; i++)
            {
                if (f.IndexOf(m_arrColor[i]) > -1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the type code, or 0 for an unknown field. Because 0 is also the code for custom
        /// format strings, a caller cannot tell the two cases apart.
        /// </summary>
        public int getValFormat(string sFldId)
        {
            int t = 0;
            if (m_hFormat.ContainsKey(sFldId))
            {
                t = m_hFormat[sFldId].t;
            }
            return t;
        }

        /// <summary>
        /// 自身获取数字类型格式
        /// </summary>
        /// <param name="x"></param>
        /// <param name="sV"></param>
        /// <returns></returns>
        private string myFormatNumber(ESFormatProp x, string sV)
        {
            // Fallback number formatting, used when Number.numberFormat throws. Text that does not
            // parse as a double comes back unchanged.
            double v;
            if (!double.TryParse(sV, out v))
            {
                return sV;
            }
            int d = 0;
            int c = 0;
            string m = "";
            d = x.d;//小数位数
            c = x.c; // 千位分隔符
            m = x.m; // 货币符号
            // d is expected to be 0–15, the range Math.Round accepts.
            v = Math.Round(v, d);
            // c == 1 picks "N" (grouped) and anything else picks "F" (plain). For v=1234.567, d=2,
            // c=1 and m="$", the result is "$1,234.57" under an en-US culture. Separators follow
            // the current culture.
            string s = v.ToString((c == 1 ? "N" : "F") + d);
            if (!string.IsNullOrEmpty(m))
            {
                s = m + s;
            }
            return s;
        }
        /// <summary>
        /// 自身获取日期或时间格式
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sNfl"></param>
        /// <param name="sV"></param>
        /// <returns></returns>
        private string myFormatDateTime(string s, string sNfl, string sV)
        {
            DateTime dtime;
            // Unlike the other paths, a value that is not a date yields an empty string here, not
            // the raw value.
            if (!DateTime.TryParse(sV, out dtime))
            {
                return string.Empty;
            }
            string sTxt;
            // 日期：
            if (s.StartsWith("d"))
            {
                // In .NET format strings "M" is month and "m" is minute, so every date style first
                // turns all m's into months: "yyyy/m/d" becomes "yyyy/M/d". Branches that need
                // minutes change them back afterwards.
                sNfl = sNfl.Replace("m", "M");
            }
            // s selects the style. d1–d3, t9 and t10 build Chinese-numeral text by hand. Most of
            // the others pass the adjusted local format to DateTime.ToString, and d16–d22 use the
            // "en" culture.
            switch (s)
            {
                // Year digits are read one at a time with no units. Month and day use units, and
                // the year, month and day words come from resources.
                case "d1":
                    // 一九六七年八月二十八日
                    sTxt = getDbnum1(dtime.Year, false) + VBFuncs.GetString(rm, "R84025", "年") + getDbnum1(dtime.Month, true) + VBFuncs.GetString(rm, "R84026", "月") + getDbnum1(dtime.Day, true) + VBFuncs.GetString(rm, "R84027", "日");
                    break;
                case "d2":
                    // 一九六七年八月
                    sTxt = getDbnum1(dtime.Year, false) + VBFuncs.GetString(rm, "R80049", "年") + getDbnum1(dtime.Month, true) + VBFuncs.GetString(rm, "R84026", "月");
                    break;
                case "d3":
                    // 八月二十八日
                    sTxt = getDbnum1(dtime.Month, true) + VBFuncs.GetString(rm, "R84026", "月") + getDbnum1(dtime.Day, true) + VBFuncs.GetString(rm, "R84027", "日");
                    break;
                case "d4":
                    // 08月28日
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d5":
                    // 1月28日
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d6":
                    //  yyyy/m/d
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d7":
                    //  周日
                    sTxt = dtime.ToString("dddd");
                    break;
                // Uses the current culture's abbreviated day name with its first character
                // dropped.
                case "d8":
                    //  周日
                    sTxt = dtime.ToString("ddd").Substring(1);
                    break;
                case "d9":
                    // 周三
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d10":
                    // AM 09:05
                    sNfl = sNfl.Replace("h:MM AM/PM", "h:mm tt");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d11":
                    // ["9:05"]
                    sNfl = sNfl.Replace("h:MM", "H:mm");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d12":
                    // 09时05分
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d13":
                    // 09:05:35
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d14":
                    // 09:05:35
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d15":
                    // 8-28-05(February 28, 2005)
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "d16":
                    // Sunday08月28日
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d17":
                    // 9-05
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d18":
                    // 2001-3-7 星期三(2001-3-7)
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d19":
                    // 二○○一年三月七日 星期三(2001年3月7日)
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d20":
                    // 2001年3月(2001年3月)
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d21":
                    // 3月7日(3月7日)
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d22":
                    // 9时5分(9:05\092210)
                    sTxt = dtime.ToString(sNfl, CultureInfo.GetCultureInfo("en"));
                    break;
                case "d23":
                    // 上午9时05分
                    sNfl = sNfl.Replace("h:MM", "H:mm");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t1":
                    // 09:05
                    sNfl = sNfl.Replace("h", "H");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t2":
                    // 下午12:05
                    sNfl = sNfl.Replace("AM/PM", "tt");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t3":
                    // 9:05:35
                    sNfl = sNfl.Replace("h", "H");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t4":
                    // 下午12:05:35
                    sNfl = sNfl.Replace("AM/PM", "tt");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t5":
                    // 37:05:35
                    sNfl = sNfl.Replace("h", "H");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t6":
                    // 35秒(35)
                    sNfl = sNfl.Replace("h", "H");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t7":
                    // 下午13:05:35
                    sNfl = sNfl.Replace(VBFuncs.GetString(rm, "R84257", "上午/下午"), "tt");
                    sTxt = dtime.ToString(sNfl);
                    break;
                case "t8":
                    // 下午13:05:35
                    sNfl = sNfl.Replace(VBFuncs.GetString(rm, "R84257", "上午/下午"), "tt");
                    sTxt = dtime.ToString(sNfl);
                    break;
                // Hour (0–23) and minute in Chinese numerals with units, followed by the hour and
                // minute words.
                case "t9":
                    // 十八时零五分
                    sTxt = getDbnum1(dtime.Hour, true) + VBFuncs.GetString(rm, "R84028", "时") + getDbnum1(dtime.Minute, true) + VBFuncs.GetString(rm, "R84029", "分");
                    break;
                // The culture's AM/PM designator, then the 12-hour hour ("%h" makes a lone "h" a
                // custom specifier), then minutes, all in Chinese numerals.
                case "t10":
                    // 下午六时零五分
                    sTxt = dtime.ToString("tt") + getDbnum1(int.Parse(dtime.ToString("%h")), true)
                        + VBFuncs.GetString(rm, "R84028", "时") + getDbnum1(dtime.Minute, true) + VBFuncs.GetString(rm, "R84029", "分");
                    break;
                default:
                    // 这是不该出现的情况
                    sTxt = dtime.ToString("d");
                    break;
            }
            return sTxt;
        }
        /// <summary>
        /// 获取中文数字，一~十（十一~十九，二十）
        /// </summary>
        /// <param name="v"></param>
        /// <param name="hasUnit"></param>
        /// <returns></returns>
        private string getDbnum1(int v, bool hasUnit)
        {
            string[] sV = new string[10];
            string[] u = new string[4];
            for (int i = 0; i <= 9; i++)
            {
                // Digit words 0–9 come from the consecutive resource keys R84284–R84293, read
                // without a fallback.
                sV[i] = rm.GetString("R84" + (284 + i).ToString());
            }
            u[0] = "";
            u[1] = VBFuncs.GetString(rm, "R84294", "十");
            u[2] = VBFuncs.GetString(rm, "R84295", "百");
            u[3] = VBFuncs.GetString(rm, "R84296", "千");
            // The sign is dropped, so -5 reads like 5.
            v = Math.Abs(v);
            if (v == 0)
            {
                return sV[0];
            }
            string t = v.ToString();
            int l = t.Length;
            // Units go up to thousands only, so numbers with five or more digits come back as
            // plain decimal digits.
            if (l > 4)
            {
                return t;
            }
            string s = "";
            for (int i = 0; i < t.Length; i++)
            {
                // With units, a zero digit is left out with its unit, so 20 reads as "two ten".
                if (hasUnit && t[i] == '0')
                {
                    continue;
                }
                s += sV[int.Parse(t[i].ToString())];
                if (hasUnit)
                {
                    // With units, each digit is followed by its place unit, so 1234 reads as digit
                    // plus thousand, hundred, ten, and nothing after the last digit.
                    s += u[l - i - 1];
                }
            }
            // A leading "one ten" is shortened by dropping its first character. With units, 15
            // builds "一十五" and returns "十五".
            if (s.StartsWith(sV[1] + u[1]))
            {
                s = s.Substring(1);
            }
            return s;
        }
        /// <summary>
        /// 获取中文数字，用于格式化得到的时间（修改“一月”为"一月"的情况）
        /// </summary>
        /// <param name="value"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        private string getDbnum1ForDateTime(int value, bool year)
        {
            // Years are read digit by digit with no units, so 2001 gives four digit characters.
            if (year)
            {
                return this.getDbnum1(value, false);
            }
            // Other parts use units, and any trailing zero-digit character is trimmed. A value of
            // 0 comes back from getDbnum1 as the zero digit alone, which is trimmed away, so a
            // zero minute yields an empty string.
            return this.getDbnum1(value, true).TrimEnd(this.getDbnum1(0, false)[0]);
        }
        /// <summary>
        /// 根据公式从日期时间获取一个值
        /// </summary>
        /// <param name="time"></param>
        /// <param name="fmt"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        private string GetDateTimePart(DateTime time, string fmt, CultureInfo ci = null)
        {
            // English is the default, so month and day names come out in English unless a culture
            // is passed.
            if (ci == null)
            {
                ci = new CultureInfo("en-us");
            }
            // Maps one Excel-style token to its text for the given time. Tokens it does not know
            // give an empty string.
            switch (fmt)
            {
                case "yyyy":
                case "yy":
                case "mm":
                case "dd":
                case "ss":
                case "MM":
                    return time.ToString(fmt);
                // "hh" is printed in 24-hour form. GetCustumFormat moves it to the 12-hour clock
                // afterwards when an AM/PM token is present.
                case "hh":
                    return time.ToString(fmt.ToUpper());
                case "h":
                case "m":
                case "s":
                case "d":
                case "M":
                    // Doubling the specifier and parsing drops the leading zero, so "h" at 09:00
                    // gives "9". It also avoids the single-character standard-format meaning of
                    // "d" or "M". "h" is doubled to 24-hour "HH", as "hh" is above.
                    int val = int.Parse(time.ToString(fmt == "h" ? "HH" : fmt + fmt));
                    return val.ToString();
                case "ddd": //Mon
                case "dddd": //Tuesday
                    return time.ToString(fmt, ci);
                // The first letter of the full month name, so October gives "O".
                case "mmmmm": //O
                    return time.ToString((fmt.ToUpper()), ci).Substring(0, 1);
                case "mmmm": //October
                case "mmm": //Oct
                    return time.ToString((fmt.ToUpper()), ci);
                // The fraction of a second is formatted with the token itself: 250 ms gives 0.25,
                // which ".000" prints as ".250".
                case ".000":
                case ".00":
                case ".0":
                    double val2 = time.Millisecond / 1000.0;
                    return val2.ToString(fmt);
                // "aaaa" and "aaa" become "dddd" and "ddd", so they print full or short day names
                // in the resource culture.
                case "aaaa":
                    return time.ToString(fmt.Replace("a", "d"), Resources.res.Culture);
                case "aaa":
                    return time.ToString(fmt.Replace("a", "d"), Resources.res.Culture);
                // The token's own text is split at '/': the left half is used before noon and the
                // right half from noon on. "AM/PM" at 15:00 gives "PM", and "a/p" gives "p".
                case "AM/PM":
                case "A/P":
                case "am/pm":
                case "a/p":
                    var pm = fmt.Split('/');
                    return (time.Hour < 12) ? pm[0] : pm[1];
                default:
                    // The localized marker is handled the same way.
                    if (fmt == VBFuncs.GetString(rm, "R84257", "上午/下午"))
                    {
                        var pm1 = fmt.Split('/');
                        return (time.Hour < 12) ? pm1[0] : pm1[1];
                    }
                    return string.Empty;
            }
        }
        /// <summary>
        /// 格式化时间
        /// </summary>
        /// <param name="txt">时间或数字取值</param>
        /// <param name="fmt">时间或数字格式</param>
        /// <returns>格式化后的时间或数字</returns>
        private string GetCustumFormat(string txt, string fmt, ESFormatProp x)
        {
            // Any exception, including one from a helper, ends in the catch below, which returns
            // the raw text.
            try
            {

                //如果已经包含@,则直接依此替换即可
                if (fmt.StartsWith("@"))
                {
                    // Every "@" is replaced by the value, so "@ kg" with "5" gives "5 kg".
                    return fmt.Replace("@", txt);
                }
                //获取日期或数字格式化
                if (VBFuncs.IsDate(txt))
                {
                    var DBNumFormat = 0;
                    // A leading "[DBNum1]" asks for Chinese numerals. Only 1 is acted on below.
                    var re = Regex.Match(fmt, @"^\[DBNum(\d+)\]");
                    if (re.Success)
                    {
                        DBNumFormat = int.Parse(re.Result("$1"));
                    }
                    var fmt1 = fmt;
                    // fmt becomes a working copy in which escapes, bracket sections and quoted
                    // text are blanked with spaces, so their letters are never taken as tokens.
                    // fmt1 keeps the original. Every blanking keeps the length, so positions in
                    // both strings stay the same.
                    fmt = Regex.Replace(fmt, @"\!.", "  ");
                    char[] fmtA = fmt.ToCharArray();
                    foreach (var m in Regex.Matches(fmt, @"\[.*?\]"))
                    {
                        Match macth = (Match)m;
                        for (var i = macth.Index; i <= macth.Index + macth.Length - 1; i++)
                        {
                            fmtA[i] = ' ';
                        }
                    }
                    foreach (var m in Regex.Matches(fmt, @"\"".*?\"""))
                    {
                        Match macth = (Match)m;
                        for (var i = macth.Index; i <= macth.Index + macth.Length - 1; i++)
                        {
                            fmtA[i] = ' ';
                        }
                    }
                    // After this, only the format letters and the literal characters outside
                    // brackets and quotes remain visible.
                    fmt = string.Join("", fmtA);

                    var t = DateTime.Parse(txt);
                    // The order matters: longer tokens come before their prefixes, such as "mmmm"
                    // before "mm" before "m", so the longest match is taken first; "am/pm" comes
                    // before them all, so its m letters are not taken for minutes or months.
                    string[] getDateTimeStr = new string[] { "am/pm", "mmmmm", "mmmm", "mmm", "mm", "m", "ss", "s", "dddd", "ddd", "dd", "d", "yyyy", "yy", "hh", "h", "ss", "s", ".000", ".00", ".0", "aaaa", "aaa", "上午/下午", "AM/PM", "A/P", "a/p", "MM", "M" };
                    var sFmt = fmt;
                    //老管理平台如果用Dictionary将会时间类会丢失顺序，性能有影响
                    var sFmtDic = new SortedList<int, string>();//转换键集合
                    foreach (var item in getDateTimeStr)
                    {
                        if (sFmt.Contains(item))
                        {

                            while (sFmt.Contains(item))
                            {
                                var index1 = sFmt.IndexOf(item);
                                var index2 = index1 + item.Length;
                                sFmt = sFmt.Substring(0, index1) + "".PadLeft(item.Length, ' ') + sFmt.Substring(index2);
                                sFmtDic.Add(index1, item);
                            }
                        }
                    }
                    var arrIndex = new int[sFmtDic.Keys.Count];
                    sFmtDic.Keys.CopyTo(arrIndex, 0);
                    //处理minutes
                    for (var i = 0; i <= arrIndex.Length - 1; i++)
                    {
                        // An "m" or "mm" means month ("M"/"MM") unless it follows an hour token or
                        // comes before a seconds or fraction token. In "yyyy-mm-dd hh:mm:ss" the
                        // first mm becomes MM and the second stays as minutes.
                        if (sFmtDic[arrIndex[i]] == "mm" || sFmtDic[arrIndex[i]] == "m")
                        {
                            var mm = sFmtDic[arrIndex[i]].ToUpper();
                            if (i > 0)
                            {
                                if (sFmtDic[arrIndex[i - 1]] == "hh" || sFmtDic[arrIndex[i - 1]] == "h")
                                {
                                    mm = mm.ToLower();
                                }
                            }
                            if (i < arrIndex.Length - 1)
                            {
                                if (sFmtDic[arrIndex[i + 1]] == "ss" || sFmtDic[arrIndex[i + 1]] == "s" || sFmtDic[arrIndex[i + 1]] == ".0" || sFmtDic[arrIndex[i + 1]] == ".00" || sFmtDic[arrIndex[i + 1]] == ".000")
                                {
                                    mm = mm.ToLower();
                                }
                            }
                            // Only the case changes, so the length and positions are unchanged.
                            fmt = fmt.Substring(0, arrIndex[i]) + mm + fmt.Substring(arrIndex[i] + sFmtDic[arrIndex[i]].Length);
                        }
                    }

                    // Each distinct token is given the next placeholder number, and every
                    // occurrence of it becomes "{n}" at the same position in both fmt and fmt1.
                    // Both strings get identical edits, so they stay aligned.
                    var dic = new Dictionary<string, string>();//保存格式
                    var index = 0;
                    foreach (var item in getDateTimeStr)
                    {
                        if (fmt.Contains(item))
                        {
                            dic.Add(item, "");
                            while (fmt.Contains(item))
                            {
                                var index1 = fmt.IndexOf(item);
                                var index2 = index1 + item.Length;
                                fmt = fmt.Substring(0, index1) + "{" + index + "}" + fmt.Substring(index2);
                                fmt1 = fmt1.Substring(0, index1) + "{" + index + "}" + fmt1.Substring(index2);
                            }
                            index++;
                        }
                    }
                    var arrKey = new string[dic.Keys.Count];
                    dic.Keys.CopyTo(arrKey, 0);
                    // Every token's text is worked out from the parsed time.
                    foreach (string item in arrKey)
                    {
                        dic[item] = GetDateTimePart(t, item);
                    }
                    if (dic.ContainsKey(VBFuncs.GetString(rm, "R84257", "上午/下午")) || dic.ContainsKey("AM/PM") || dic.ContainsKey("am/pm") || dic.ContainsKey("A/P") || dic.ContainsKey("a/p"))
                    {
                        if (dic.ContainsKey("hh"))
                        {
                            // With an AM/PM marker present, hours from 13 on are shifted to the
                            // 12-hour clock, so 13 gives 01; noon stays 12 and midnight gives 12.
                            if (int.Parse(dic["hh"]) > 12)
                            {
                                dic["hh"] = (int.Parse(dic["hh"]) - 12).ToString("00");
                            }
                            else if (int.Parse(dic["hh"]) == 0)
                            {
                                dic["hh"] = "12";
                            }
                        }
                        // Same shift for the unpadded "h": 15 becomes "3" and 0 becomes "12".
                        if (dic.ContainsKey("h"))
                        {
                            if (int.Parse(dic["h"]) > 12)
                            {
                                dic["h"] = (int.Parse(dic["h"]) - 12).ToString();
                            }
                            else if (int.Parse(dic["h"]) == 0)
                            {
                                dic["h"] = "12";
                            }
                        }
                    }
                    //获取中文格式时间
                    if (DBNumFormat == 1)
                    {
                        // Numeric parts become Chinese numerals: yyyy digit by digit, and the
                        // others with units.
                        foreach (string item in arrKey)
                        {
                            if (VBFuncs.IsNumeric(dic[item]))
                            {
                                dic[item] = this.getDbnum1ForDateTime(int.Parse(dic[item]), item == "yyyy");
                            }
                        }
                    }
                    // The values are taken in the dictionary's enumeration order. They must line
                    // up with the placeholder numbers given out in the replacement loop, because
                    // string.Format fills "{n}" from position n.
                    var vals = new string[dic.Values.Count];
                    dic.Values.CopyTo(vals, 0);
                    fmt = string.Format(fmt1, vals);

                    // Escape positions are collected before blanking, and the blanking keeps the
                    // length, so the match indexes still point into specA.
                    MatchCollection specMatches = Regex.Matches(fmt, @"\!.");
                    fmt = Regex.Replace(fmt, @"\!.", "  ");
                    char[] specA = fmt.ToCharArray();
                    // '\0' marks characters to delete. Double quotes are removed here so that
                    // quoted literal text shows without them.
                    for (var i = 0; i <= specA.Length - 1; i++)
                    {
                        if (specA[i] == '\"')
                        {
                            specA[i] = '\0';
                        }
                    }
                    // Bracket sections such as "[DBNum1]" or colour tags are removed from the
                    // output.
                    foreach (Match m in Regex.Matches(fmt, @"\[.*?\]"))
                    {
                        for (var i = m.Index; i <= m.Index + m.Length - 1; i++)
                        {
                            specA[i] = '\0';
                        }
                    }
                    // "!x" becomes the literal x and its second slot is removed.
                    foreach (Match m in specMatches)
                    {
                        specA[m.Index] = m.Value[1];
                        specA[m.Index + 1] = '\0';
                    }
                    // The result is rebuilt from every character not marked for deletion.
                    fmt = "";
                    for (var i = 0; i <= specA.Length - 1; i++)
                    {
                        if (specA[i] != '\0')
                        {
                            fmt = fmt + specA[i];
                        }
                    }
                    return fmt;
                }
                else if (VBFuncs.IsNumeric(txt))
                {
                    try
                    {
                        // When Number.numberFormat throws, the record's own decimal, separator and
                        // prefix settings are used instead.
                        return Number.numberFormat(txt, fmt);
                    }
                    catch (Exception)
                    {
                        return this.myFormatNumber(x, txt);
                    }
                }
                else
                {
                    return txt;
                }
            }
            catch (Exception)
            {
                // On any failure the raw value is shown.
                return txt;
            }
        }
        /// <summary>
        /// FormatVal
        /// </summary>
        /// <param name="x">格式定义</param>
        /// <param name="sV">变量sV </param>
        /// <param name="sTxt">格式化后的文本</param>
        private void FormatVal(ESFormatProp x, string sV, ref string sTxt)
        {
            int t = x.t;
            string sNfl = x.nfl;
            // Colour tags are removed before formatting. getValByStyle handles colour separately.
            sNfl = RemoveColor(sNfl);
            // A failure in custom formatting leaves sTxt as it was, which is the raw value when
            // called from getValByStyle. Type codes other than 0–3 also leave it as it was.
            if (t == 0 && !string.IsNullOrEmpty(sNfl))
            {
                try
                {
                    sTxt = this.GetCustumFormat(sV, sNfl, x);
                }
                catch (Exception)
                {
                    //不做处理
                }
            }
            if (t == 3)
            {
                // 日期
                string s = x.s;
                // Date text goes through the style codes. For style d7 a number is taken as a
                // weekday index, cut down to an integer first, so 3.9 is read as 3. Any other
                // value is shown as is.
                if (VBFuncs.IsDate(sV))
                {
                    // 先根据s获取需要的格式，再调用原先的日期格式化函数或数字格式化函数
                    sTxt = this.myFormatDateTime(s, sNfl, sV);
                }
                else if (VBFuncs.IsNumeric(sV) && s == "d7")
                {
                    // 以数字展现的日期
                    sTxt = VBFuncs.WeekdayName((int)double.Parse(sV));
                }
                else
                {
                    sTxt = sV;
                }
            }
            else if (t == 1)
            {
                // 数字
                if (VBFuncs.IsNumeric(sV))
                {
                    try
                    {
                        // Uses the local format. If that throws, myFormatNumber applies d, c and
                        // m.
                        sTxt = Number.numberFormat(sV, sNfl);
                    }
                    catch (Exception)
                    {
                        sTxt = this.myFormatNumber(x, sV);
                    }
                }
                else
                {
                    sTxt = sV;
                }
            }
            else if (t == 2)
            {
                // 百分比
                if (VBFuncs.IsNumeric(sV))
                {
                    int d = 0;
                    d = x.d;
                    // The "p" specifier multiplies by 100 and takes d decimals: 0.256 with d=1
                    // gives "25.6%" under en-US. Text that is not numeric leaves sTxt as it was.
                    sTxt = double.Parse(sV).ToString("p" + d);
                }
            }
        }
        /// <summary>
        /// 获取样式
        /// </summary>
        /// <param name="sFldId"></param>
        /// <param name="iT"></param>
        /// <param name="sNfl"></param>
        /// <param name="s"></param>
        public void getStyle(string sFldId, ref int iT, ref string sNfl, ref string s)
        {
            // For an unknown field, all three ref outputs keep the values the caller passed in.
            if (m_hFormat.ContainsKey(sFldId))
            {
                ESFormatProp x = m_hFormat[sFldId];
                iT = x.t;
                sNfl = x.nfl;
                s = x.s;
            }
        }
    }
}
