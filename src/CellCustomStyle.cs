/*
 * Renders a cell value as text under a spreadsheet-style custom number format of up to four
 * sections separated by semicolons. TransForm first has AnalysisFormat split the format and pass
 * each of four slots to AnalysisFormatValue, which fills a Hashtable with per-slot keys such as
 * "format0", "expression0", "culture0", "color0" and "num0". It then classifies the value as a
 * number, a date or text, picks a slot by testing the slot conditions in order, and stores the
 * chosen slot under "used". The number, date and text helpers build the output string, and the
 * DBnum helpers can rewrite its digits as Chinese numerals.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace GarsaLio
{
    /// <summary>
    /// Keeps no state between calls: each call to TransForm builds a new style table, so one
    /// instance can serve many cells.
    /// </summary>
    public class CellCustomStyle
    {
        // A section's condition, such as [>=100]: only integer thresholds are recognised.
        private const string ConditionPattern = @"\[(<=|>=|>|<|=)[0-9]+\]";

        /// <summary>
        /// Returns the formatted text and hands back, through style, the table built from
        /// formatValue plus the chosen slot: 0 or 1 when that slot's condition matched, 2 when
        /// neither matched, 3 for text. Because style is replaced with a new table, anything the
        /// caller passed in is discarded; the caller reads the colour and numeral keys of the slot
        /// named by "used".
        /// </summary>
        public string TransForm(string value, string formatValue, ref Hashtable style, ref string msg)
        {
            try
            {
                // A fresh table is needed because every key is added with Hashtable.Add, which
                // throws on a key that is already present.
                style = new System.Collections.Hashtable();
                this.AnalysisFormat(formatValue, ref style, ref msg);//分析自定义format值
                // AnalysisFormat reports a bad format by throwing an exception with the message
                // "1" and does not assign msg, so this returns "" only when msg already held text
                // on entry.
                if (!string.IsNullOrEmpty(msg))
                {
                    return "";
                }
                string format0 = "", expression0 = "", value0 = "";
                // The numeric test comes before the date test, so a string such as "2020" is
                // treated as a number; both tests parse with the current culture.
                if (IsNumeric(value))
                {
                    // The conditions of sections 0 and 1 are tried in order, and the first match
                    // wins. For example, with "0.00;[红色]0.00" and value "-3", the test [>0] fails
                    // and [<0] matches. Section 1 is then used, the output is "3.00", and the
                    // colour is left in the style table. A format of one section has no negative
                    // section of its own, so a negative value is shown there with a leading "-".
                    string sign = formatValue.IndexOf(';') == -1 && double.Parse(value) < 0 ? "-" : "";
                    for (int i = 0; i < 2; i++)//分析是否有表达式
                    {
                        format0 = style["format" + i].ToString();
                        expression0 = style["expression" + i].ToString();
                        // Slots 0 and 1 always have an expression key, because AnalysisFormatValue
                        // gives them [>0] and [<0] when the section names no condition.
                        if (this.AnalysisExpression(value, expression0))
                        {
                            style.Add("used", i);//指定用哪个格式
                            value0 = sign + TransFormDouble(value, format0);
                            // With [DBnum1] or [DBnum2] in the chosen section, the digits are
                            // rewritten. For example, with "[DBnum1]0" and "-12", the sign is "-",
                            // [<0] matches, "12" becomes "-12", and TransFormChinese turns it into
                            // 负一十二.
                            if (style.ContainsKey("num" + i))
                            {
                                return TransFormChinese(value0, style["num" + i].ToString());
                            }
                            return value0;
                        }
                    }
                    // Slot 2 catches values that neither condition matched. Under the default
                    // conditions that is zero; with explicit thresholds it is anything outside
                    // both.
                    style.Add("used", 2);
                    format0 = style["format2"].ToString();
                    return sign + TransFormDouble(value, format0);
                }
                else if (this.isDate(value))
                {
                    DateTime valueDateTime;
                    DateTime.TryParse(value, out valueDateTime);
                    // Turns the date into a day count in which 1900-01-01 is 1 and 1900-01-02 is
                    // 2, with the time of day as a fraction, so a condition such as [>40000]
                    // compares dates by that number.
                    TimeSpan ts = valueDateTime - new DateTime(1900, 1, 1).AddDays(-1);
                    for (int i = 0; i < 2; i++)
                    {
                        format0 = style["format" + i].ToString() ?? "";
                        expression0 = style["expression" + i].ToString() ?? "";

                        if (this.AnalysisExpression(ts.TotalDays.ToString(), expression0))
                        {
                            style.Add("used", i);//指定用哪个格式
                            // Every slot has a culture key, so this lookup always finds one;
                            // "en_US" makes TransFormDate use the invariant culture.
                            return TransFormDate(value, format0, style["culture" + i].ToString());
                        }
                    }
                    format0 = style["format2"].ToString();
                    style.Add("used", 2);
                    return TransFormDate(value, format0, style["culture" + 2].ToString());
                }
                else
                {
                    // Text goes to slot 3. Formats of two or three sections give that slot an
                    // empty format, so there such text renders as "".
                    style.Add("used", 3);
                    return TransFormText(value, style["format3"].ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 分析自定义的格式符，形如0.00_);[红色](0.00)等，[>0]等表达式
        /// G/通用格式
        /// </summary>
        /// <param name="formatValue"></param>
        /// <param name="style"></param>
        /// <param name="msg"></param>
        public void AnalysisFormat(string formatValue, ref System.Collections.Hashtable style, ref string msg)
        {
            try
            {
                // Rejects brackets that are nested or doubled with only word characters between
                // them, such as "[[" or "[红色]]". It also rejects more than one elapsed-time token
                // [h], [m] or [s].
                if (Regex.IsMatch(formatValue, @"\[\w*\[")
                    || Regex.IsMatch(formatValue, @"\]\w*\]")
                    || Regex.Matches(formatValue, @"(\[[hms]\])").Count > 1)
                {
                    throw new Exception("1");
                }
                // Split always yields at least one element, and every branch below fills each of
                // the slots 0 to 3 exactly once. TransForm relies on that when it reads the
                // format, expression and culture keys.
                string[] sections = formatValue.Split(';');
                if (sections.Length > 4)
                {
                    throw new Exception("1");
                }
                else if (sections.Length == 1)//若只有正位的值
                {
                    // With a single section, all four slots use the same text, and each slot gets
                    // its own default condition; the zero slot, which may hold none, gets the text
                    // without its condition.
                    for (int i = 0; i < 4; i++)
                    {
                        AnalysisFormatValue(i, i == 2 ? Regex.Replace(sections[0], ConditionPattern, "") : sections[0], style);
                    }
                }
                else if (sections.Length == 2)
                {
                    AnalysisFormatValue(0, sections[0], style);
                    // With a condition in the first section, the second section also serves as the
                    // fallback, because slot 2 reuses the already converted format1. For example,
                    // "[>100]0;0.0" with 50 fails both [>100] and the default [<0], so slot 2
                    // prints "50.0".
                    if (Regex.IsMatch(sections[0], ConditionPattern))
                    {
                        AnalysisFormatValue(1, sections[1], style);
                        AnalysisFormatValue(2, style["format1"].ToString(), style);
                        AnalysisFormatValue(3, "", style);
                    }
                    else
                    {
                        // Without a condition the two sections cover positive and negative values,
                        // and zero falls back to the first section, so "0.00;(0.00)" shows 0 as
                        // "0.00" and -2 as "(2.00)".
                        AnalysisFormatValue(1, sections[1], style);
                        AnalysisFormatValue(2, sections[0], style);
                        AnalysisFormatValue(3, "", style);
                    }
                }
                else if (sections.Length == 3)
                {
                    // Three sections cover positive, negative and zero values. Slot 3 gets an
                    // empty format, so text renders as an empty string.
                    AnalysisFormatValue(0, sections[0], style);
                    AnalysisFormatValue(1, sections[1], style);
                    AnalysisFormatValue(2, sections[2], style);
                    AnalysisFormatValue(3, "", style);
                }
                else if (sections.Length == 4)
                {
                    // The fourth section is the text format.
                    for (int i = 0; i < 4; i++)
                    {
                        AnalysisFormatValue(i, sections[i], style);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 分析自定义格式值
        /// </summary>
        /// <param name="i">1正值，2负值，3零，4文本</param>
        /// <param name="formatValue"></param>
        private void AnalysisFormatValue(int i, string formatValue, System.Collections.Hashtable style)
        {
            // A section with more than one percent sign is rejected. Every error in this method is
            // raised as an exception with the message "1". Each key goes in through Hashtable.Add,
            // so analysing the same slot twice into one table throws.
            if (Regex.Matches(formatValue, @"%").Count > 1)
            {
                throw new Exception("1");
            }
            formatValue = formatValue.Replace("G/通用格式", "G");
            formatValue = formatValue.Replace("!", "\\");//转义符，下一个字符
            // The padding markers _) and _% are removed, so they add no space to the output.
            formatValue = formatValue.Replace("_)", "");
            formatValue = formatValue.Replace("_%", "");

            // The longer token is replaced first; the other order would turn "aaaa" into "ddda".
            formatValue = formatValue.Replace("aaaa", "dddd");
            formatValue = formatValue.Replace("aaa", "ddd");
            formatValue = formatValue.Replace("'", "'");//引号中的内容照原样输出

            // Escapes K so that it prints as a letter instead of being read by .NET as the
            // time-zone specifier.
            formatValue = formatValue.Replace("K", "\\K");
            // AM/PM and a/p become the .NET designators tt and t. The slot is marked "en_US" so
            // that TransFormDate formats with the invariant culture and prints the AM/PM letters.
            if (formatValue.IndexOf("AM/PM") > -1)
            {
                style.Add("culture" + i, "en_US");
                formatValue = formatValue.Replace("AM/PM", "tt");
            }
            else if (formatValue.IndexOf("a/p") > -1)
            {
                style.Add("culture" + i, "en_US");
                formatValue = formatValue.Replace("a/p", "t");
            }
            else
            {
                style.Add("culture" + i, "");
            }
            // 上午/下午 also becomes tt but keeps the empty culture, so the designator text comes from
            // the current culture.
            formatValue = formatValue.Replace("上午/下午", "tt");
            #region 需判断的格式
            #region 是否有表达式
            // The condition is taken out of the format text so its brackets never reach
            // string.Format; a section may hold only one.
            MatchCollection mc1 = Regex.Matches(formatValue, ConditionPattern);
            if (mc1.Count > 1)
            {
                throw new Exception("1");
            }
            else if (mc1.Count == 1)
            {
                if (i == 2)//文本数据，不应该有表达式
                {
                    throw new Exception("1");
                }
                style.Add("expression" + i, mc1[0].Value);
                formatValue = formatValue.Replace(mc1[0].Value, "");
            }
            else
            {
                // Slots 0 and 1 get [>0] and [<0] when no condition is given. Slots 2 and 3 then
                // have no expression key, and TransForm never reads one for them.
                if (i == 0)
                {
                    style.Add("expression" + i, "[>0]");
                }
                else if (i == 1)
                {
                    style.Add("expression" + i, "[<0]");
                }
            }
            #endregion
            #region 是否有颜色
            string[] colors1 = new string[] { "[黑色]", "[白色]", "[红色]", "[青色]", "[蓝色]", "[黄色]", "[洋红]", "[绿色]", 
                "[black]", "[white]", "[red]", "[cyan]", "[blue]", "[yellow]", "[fuchsia]", "[green]" };
            // Each colour name found is recorded and removed from the text. A second named colour
            // in the same section throws, because its color key already exists.
            for (int j = 0; j < colors1.Length; j++)
            {
                if (formatValue.IndexOf(colors1[j]) > -1)
                {
                    if (style.ContainsKey("color" + i))//出现多次颜色信息
                    {
                        throw new Exception("1");
                    }
                    style.Add("color" + i, colors1[j]);
                    formatValue = formatValue.Replace(colors1[j], "");
                }
            }

            MatchCollection mc2 = Regex.Matches(formatValue, @"(\[颜色[0-9]{1,2}\])");
            if (mc2.Count > 1)//出现多次颜色信息
            {
                throw new Exception("1");
            }
            else if (mc2.Count == 1)
            {
                Match mt1 = mc2[0];
                // Strips the leading "[颜色" and the trailing "]". For example, "[颜色12]" has length
                // 6, so Substring(3, 2) gives "12".
                string tmpNum1 = mt1.Value.Substring(3, mt1.Value.Length - 4);
                int color = 0;
                if (!int.TryParse(tmpNum1, out color))
                {
                    throw new Exception("1");
                }
                // A numbered colour together with a named colour throws, and so does a number
                // outside 1 to 56; the regex already limits it to one or two digits.
                if (style.ContainsKey("color" + i) || color < 1 || color > 56)//限制颜色为1-56
                {
                    throw new Exception("1");
                }
                style.Add("color" + i, mt1.Value);
                formatValue = formatValue.Replace(mt1.Value, "");
            }
            #endregion

            #region 是否有[DBnum1]

            // Only the exact casing DBnum1 or DBnum2 is recognised. The tag is stored for
            // TransForm and removed from the format.
            MatchCollection mc3 = Regex.Matches(formatValue, @"(\[DBnum[12]\])");
            if (mc3.Count > 1)
            {
                throw new Exception("1");
            }
            else if (mc3.Count == 1)
            {
                style.Add("num" + i, mc3[0].Value);
                formatValue = formatValue.Replace(mc3[0].Value, "");
            }
            #endregion

            #region 是否替换掉处理方式
            // Without tt and without an AM/PM culture, h becomes H, so hours print on a 24-hour
            // clock. This runs after 上午/下午 has become tt, which keeps those formats on 12 hours.
            if (formatValue.IndexOf("tt") == -1 && style["culture" + i].ToString() == "")
            {
                formatValue = formatValue.Replace("h", "H");
            }
            #endregion

            // The stored text is what is left after the condition, colour and DBnum tags are
            // removed, and it is what TransFormDouble, TransFormDate and TransFormText receive.
            style.Add("format" + i, formatValue);
            #endregion
        }

        /// <summary>
        /// 分析表达式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        private bool AnalysisExpression(string value, string expression)
        {
            // The value must parse as a number and the expression must contain digits, or
            // double.Parse throws. The operator pattern lists the two-character operators first,
            // so ">=" is not read as ">". For example, "150" with "[>=100]" gives >= and 100,
            // which is true.
            double valueNum = double.Parse(value);
            string tmpChar = Regex.Match(expression, @"(<=|>=|>|<|=)").Value;
            double tmpNum = double.Parse(Regex.Match(expression, @"[0-9]+").Value);
            switch (tmpChar)
            {
                case ">":
                    if (valueNum > tmpNum) { return true; }
                    break;
                case "<":
                    if (valueNum < tmpNum) { return true; }
                    break;
                case "=":
                    if (valueNum == tmpNum) { return true; }
                    break;
                case ">=":
                    if (valueNum >= tmpNum) { return true; }
                    break;
                case "<=":
                    if (valueNum <= tmpNum) { return true; }
                    break;
            }
            return false;
        }

        /// <summary>
        /// 转化数字格式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatValue"></param>
        /// <returns></returns>
        private string TransFormDouble(string value, string formatValue)
        {
            // Rewrites the format into one that string.Format accepts, then formats the absolute
            // value. Each comma after the decimal point divides the value by 1000 and is dropped;
            // for example, "0.0," with 1500000 gives "1500.0".
            int i = 0, tmpIndex = 0;
            Double valueNum = Double.Parse(value);
            string tmpFormat = "";
            // Finds the first decimal point that is not escaped by a backslash; when every point
            // is escaped, the loop ends with -1.
            int dotIndex = formatValue.IndexOf(".");
            for (; dotIndex > 0; dotIndex = formatValue.IndexOf(".", dotIndex + 1))
            {
                if (dotIndex > 0 && formatValue[dotIndex - 1] != '\\')
                {
                    break;
                }
            }
            for (i = 0; i < formatValue.Length; i++)
            {
                if (formatValue[i] == ',')//是否千分位
                {
                    // Commas before the decimal point, or in a format without one, are kept as the
                    // grouping separator.
                    if (dotIndex > -1 && dotIndex < i)
                    {
                        valueNum = valueNum / 1000;
                    }
                    else
                    {
                        tmpFormat += formatValue[i];
                    }
                }
                else if (formatValue[i] == '.')//出现小数点
                {
                    if (dotIndex == -1)
                    {
                        tmpFormat += formatValue[i];
                    }
                    else if (i < formatValue.Length - 1 && formatValue[i + 1] != '0' && formatValue[i + 1] != '#' && i == formatValue.Length - 1)
                    {
                        tmpFormat += @"\.";
                    }
                    else if (i > dotIndex)
                    {
                        tmpFormat += "\"\"";
                        tmpFormat = tmpFormat + tmpFormat.Substring(i) + "\"\"";
                        break;
                    }
                    else
                    {
                        tmpFormat += formatValue[i];
                    }
                }
                else if (formatValue[i] == '!')
                {
                    tmpFormat += @"\";
                    tmpFormat += formatValue[i];
                }
                else if (formatValue[i] == '"')
                {
                    // Quoted text is copied whole, quotes included, and the index jumps to the
                    // closing quote, so commas and points inside the quotes are not treated as
                    // separators.
                    tmpIndex = formatValue.IndexOf('"', i + 1);
                    tmpFormat += formatValue.Substring(i, tmpIndex - i + 1);
                    i = tmpIndex;
                }
                else
                {
                    tmpFormat += formatValue[i];
                }
            }
            // An empty section, such as the zero section of "0;-0;", shows nothing.
            if (string.IsNullOrEmpty(tmpFormat))
            {
                return "";
            }
            // The absolute value is formatted, so the sign never comes from here. A negative
            // section shows its sign through its own literals, such as parentheses or "-", and
            // TransForm puts "-" before the text of a format of one section.
            return string.Format("{0:" + tmpFormat + "}", Math.Abs(valueNum));
        }

        /// <summary>
        /// 日期格式转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatValue"></param>
        /// <returns></returns>
        private string TransFormDate(string value, string formatValue, string culture)
        {
            DateTime time = DateTime.Parse(value);
            // "en_US" is the only culture marker that AnalysisFormatValue sets; any other value
            // formats with the current culture.
            if (culture == "en_US")
            {
                return time.ToString(formatValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            return time.ToString(formatValue);
        }

        /// <summary>
        /// 转换文本格式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatValue"></param>
        /// <returns></returns>
        private string TransFormText(string value, string formatValue)
        {
            // A string argument ignores the format specifier, so any non-empty format returns the
            // value unchanged, while an empty format returns "".
            if (string.IsNullOrEmpty(formatValue))
            {
                return "";
            }
            return string.Format("{0:" + formatValue + "}", value);
        }

        /// <summary>
        /// 转换中文
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatValue"></param>
        /// <returns></returns>
        private string TransFormChinese(string value, string formatValue)
        {
            // Handles the sign here: a leading "-" is removed, the digits are converted, and "负"
            // is put in front. "[DBnum1]" selects the plain numerals; any other tag selects the
            // financial ones.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            string outPutValue = value;
            bool negative;
            if (value.Substring(0, 1) == "-")
            {
                negative = true;
                outPutValue = value.Substring(1);
            }
            else
            {
                negative = false;
            }
            if (formatValue == "[DBnum1]")
            {
                outPutValue = this.TransFormChinese1(outPutValue);
            }
            else
            {
                outPutValue = this.TransFormChinese2(outPutValue);
            }
            if (negative)
            {
                outPutValue = "负" + outPutValue;
            }
            return outPutValue;
        }

        /// <summary>
        /// 替换中文
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string TransFormChinese1(string value)
        {
            // Digits are replaced by numerals first. The integer part then gets place units from
            // the right (ten, hundred, thousand, then the 万 and 亿 groups) for up to 11 digits; for
            // example, "1234.5" gives 一千二百三十四 and then .五.
            value = value.Replace("0", "Ｏ");
            value = value.Replace("1", "一");
            value = value.Replace("2", "二");
            value = value.Replace("3", "三");
            value = value.Replace("4", "四");
            value = value.Replace("5", "五");
            value = value.Replace("6", "六");
            value = value.Replace("7", "七");
            value = value.Replace("8", "八");
            value = value.Replace("9", "九");
            string outputValue = "";
            // Splitting on the point keeps the fraction apart; it is appended later, digit by
            // digit, without units.
            string[] values1 = value.Split('.');
            if (values1[0].Length > 0)
            {
                char chartmp = values1[0][values1[0].Length - 1];
                outputValue = chartmp.ToString() + "";
            }
            if (values1[0].Length > 1)
            {
                char chartmp = values1[0][values1[0].Length - 2];
                outputValue = chartmp.ToString() + "十" + outputValue;
            }
            if (values1[0].Length > 2)
            {
                char chartmp = values1[0][values1[0].Length - 3];
                outputValue = chartmp.ToString() + "百" + outputValue;
            }
            if (values1[0].Length > 3)
            {
                char chartmp = values1[0][values1[0].Length - 4];
                outputValue = chartmp.ToString() + "千" + outputValue;
            }
            if (values1[0].Length > 4)
            {
                char chartmp = values1[0][values1[0].Length - 5];
                outputValue = chartmp.ToString() + "万" + outputValue;
            }
            if (values1[0].Length > 5)
            {
                char chartmp = values1[0][values1[0].Length - 6];
                outputValue = chartmp.ToString() + "十" + outputValue;
            }
            if (values1[0].Length > 6)
            {
                char chartmp = values1[0][values1[0].Length - 7];
                outputValue = chartmp.ToString() + "百" + outputValue;
            }
            if (values1[0].Length > 7)
            {
                char chartmp = values1[0][values1[0].Length - 8];
                outputValue = chartmp.ToString() + "千" + outputValue;
            }
            if (values1[0].Length > 8)
            {
                char chartmp = values1[0][values1[0].Length - 9];
                outputValue = chartmp.ToString() + "亿" + outputValue;
            }
            if (values1[0].Length > 9)
            {
                char chartmp = values1[0][values1[0].Length - 10];
                outputValue = chartmp.ToString() + "十" + outputValue;
            }
            if (values1[0].Length > 10)
            {
                outputValue = values1[0][values1[0].Length - 11].ToString() + "百" + outputValue;
            }
            // Collapses zero runs. The zeros before 十 and 百 are reduced first, and then before 千
            // and 万, which stays unless its whole group is zero. For example, 1005 gives
            // 一千Ｏ百Ｏ十五, which becomes 一千ＯＯ五 and then 一千Ｏ五; 100000 gives 一十万.
            outputValue = outputValue.Replace("Ｏ十", "Ｏ");
            outputValue = outputValue.Replace("Ｏ百", "Ｏ");
            outputValue = outputValue.Replace("ＯＯＯ", "Ｏ");
            outputValue = outputValue.Replace("ＯＯ", "Ｏ");
            outputValue = outputValue.Replace("Ｏ千", "Ｏ");
            outputValue = outputValue.Replace("ＯＯ万", "Ｏ");
            outputValue = outputValue.Replace("Ｏ万", "万");
            outputValue = outputValue.Replace("ＯＯＯ", "Ｏ");
            outputValue = outputValue.Replace("ＯＯ", "Ｏ");
            // A trailing zero is dropped, so 10 gives 一十 rather than 一十Ｏ, but a lone zero, as
            // in 0.5, stays.
            if (outputValue.Length > 1 && outputValue.Substring(outputValue.Length - 1) == "Ｏ")
            {
                outputValue = outputValue.Substring(0, outputValue.Length - 1);
            }
            if (values1.Length > 1)//小数点后面
            {
                outputValue += ".";
                for (int i = 0; i < values1[1].Length; i++)
                {
                    outputValue += values1[1][i];
                }
            }
            return outputValue;
        }

        /// <summary>
        /// 替换中文
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string TransFormChinese2(string value)
        {
            // Follows the same steps as TransFormChinese1 but with the financial numerals and the
            // units 拾, 佰 and 仟. For example, "205" becomes 贰佰零拾伍 and then 贰佰零伍.
            value = value.Replace("0", "零");
            value = value.Replace("1", "壹");
            value = value.Replace("2", "贰");
            value = value.Replace("3", "叁");
            value = value.Replace("4", "肆");
            value = value.Replace("5", "伍");
            value = value.Replace("6", "陆");
            value = value.Replace("7", "柒");
            value = value.Replace("8", "捌");
            value = value.Replace("9", "玖");
            string outputValue = "";
            string[] values1 = value.Split('.');
            if (values1[0].Length > 0)
            {
                char chartmp = values1[0][values1[0].Length - 1];
                outputValue = chartmp.ToString();
            }
            if (values1[0].Length > 1)
            {
                char chartmp = values1[0][values1[0].Length - 2];
                outputValue = chartmp.ToString() + "拾" + outputValue;
            }
            if (values1[0].Length > 2)
            {
                char chartmp = values1[0][values1[0].Length - 3];
                outputValue = chartmp.ToString() + "佰" + outputValue;
            }
            if (values1[0].Length > 3)
            {
                outputValue = values1[0][values1[0].Length - 4].ToString() + "仟" + outputValue;
            }
            if (values1[0].Length > 4)
            {
                outputValue = values1[0][values1[0].Length - 5] + "万" + outputValue;
            }
            if (values1[0].Length > 5)
            {
                outputValue = values1[0][values1[0].Length - 6] + "拾" + outputValue;
            }
            if (values1[0].Length > 6)
            {
                outputValue = values1[0][values1[0].Length - 7] + "佰" + outputValue;
            }
            if (values1[0].Length > 7)
            {
                outputValue = values1[0][values1[0].Length - 8] + "仟" + outputValue;
            }
            if (values1[0].Length > 8)
            {
                outputValue = values1[0][values1[0].Length - 9] + "亿" + outputValue;
            }
            if (values1[0].Length > 9)
            {
                outputValue = values1[0][values1[0].Length - 10] + "拾" + outputValue;
            }
            if (values1[0].Length > 10)
            {
                outputValue = values1[0][values1[0].Length - 11] + "佰" + outputValue;
            }
            // Zero runs collapse in the same order as in TransFormChinese1.
            outputValue = outputValue.Replace("零拾", "零");
            outputValue = outputValue.Replace("零佰", "零");
            outputValue = outputValue.Replace("零零零", "零");
            outputValue = outputValue.Replace("零零", "零");
            outputValue = outputValue.Replace("零仟", "零");
            outputValue = outputValue.Replace("零零万", "零");
            outputValue = outputValue.Replace("零万", "万");
            outputValue = outputValue.Replace("零零零", "零");
            outputValue = outputValue.Replace("零零", "零");
            if (outputValue.Length > 1 && outputValue.Substring(outputValue.Length - 1) == "零")
            {
                outputValue = outputValue.Substring(0, outputValue.Length - 1);
            }
            if (values1.Length > 1)//小数点后面
            {
                outputValue += ".";
                for (int i = 0; i < values1[1].Length; i++)
                {
                    outputValue += values1[1][i];
                }
            }
            return outputValue;
        }

        /// <summary>
        /// Maps a single digit string to the same financial numeral that TransFormChinese2 uses;
        /// any other input, multi-digit strings included, gives "".
        /// </summary>
        private string ChangeNum(string value)
        {
            switch (value)
            {
                case "0": return "零";
                case "1": return "壹";
                case "2": return "贰";
                case "3": return "叁";
                case "4": return "肆";
                case "5": return "伍";
                case "6": return "陆";
                case "7": return "柒";
                case "8": return "捌";
                case "9": return "玖";
                default: return "";
            }
        }

        /// <summary>
        /// Parses with the current culture; TransForm reaches this only for strings that failed the
        /// numeric test.
        /// </summary>
        private bool isDate(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result);
        }

        /// <summary>
        /// The parsed value is discarded, and the formatting helpers parse the string again.
        /// </summary>
        private bool IsNumeric(string value)
        {
            double result;
            return double.TryParse(value, out result);
        }
    }
}
