/*
 * Extension methods for dates, numbers, strings and objects that format values, trim and cut text,
 * split strings, strip HTML, build SQL text and clean file names. Each works on its own input and
 * keeps no state. IntToString reuses LongToString, and some methods hand the real work to
 * ConvertHelper (conversions) or StringHelper (truncation).
 */
using System;
using System.Text.RegularExpressions;

namespace GarsaLio
{
	public static class StringExtensions
	{
	    //扩展日期类至整数类
		public static int DateToInt(this DateTime dateTime)
		{
			// The "yyyyMMdd" pattern gives eight digits, so even year 9999 fits in an int; if
			// parsing fails, TryParse leaves the result at 0.
			var date = dateTime.ToString("yyyyMMdd");
			var l = 0;
			int.TryParse(date, out l);
			return l;
		}

        //decimal取小数点后两位，整数不带小数
	    public static string DecimalToStr(this decimal value,int s)
	    {
            // A whole value such as 5.00m equals its truncation and prints as "5"; 5.456m is not
            // whole and prints as "5.46" through the two-decimal "f2" format.
            if (value == Math.Truncate(value))
            {
                return value.ToString("0");
            }

            return value.ToString("f2");
	    }

	    //取索引指定长度的字符串
	    public static string SafeSubString(this string var, int index, int length)
	    {
	        if (var == null)
	            return null;
            // When index plus length reaches or passes the end, the rest of the string from index
            // is returned. The index itself must still lie within the string.
            if (var.Length <= index + length)
                return var.Substring(index);
            return var.Substring(index, length);
	    }

	    //扩展long至string类型
	    public static string LongToString(this long var, int length)
		{
			var str = var.ToString();
			// Only the last length digits are kept, so 12345 with length 3 gives "345". A shorter
			// number is left-padded with zeros, so 42 with length 5 gives "00042".
			if (str.Length > length)
				str = str.Substring(str.Length - length);
			else if(str.Length < length)
			{
				while (str.Length < length)
					str = "0" + str;
			}
			return str;
		}

	    //扩展Int至string类型
		public static string IntToString(this int var, int length)
		{
			// The int widens to long, so it gets the same padding and cutting rules.
			return LongToString(var, length);
		}

	    //判断string
	    public static bool IsNullOrEmpty(this string o)
	    {
	        return string.IsNullOrEmpty(o);
	    }

	    //判断string
	    public static bool IsNullOrWhiteSpace(this string o)
	    {
	        return string.IsNullOrWhiteSpace(o);
	    }

        /// <summary>
        /// 去除html标签和转义字符
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string ReplaceHtmlTag(this string html)
        {
            // Tags are removed before entities. Entities are dropped, not decoded, so "a&amp;b"
            // becomes "ab".
            string strText = Regex.Replace(html, "<[^>]+>", "");
            strText = Regex.Replace(strText, "&[^;]+;", "");
            return strText;
        }


        /// <summary>
        /// 将对象值转化为字符数据，并Trim()
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string TrimNull(this object o)
        {
            // The ConvertHelper.ToString result is trimmed at both ends.
            return ConvertHelper.ToString(o).Trim();
        }

        public static string FirstLetterUpper(this string o)
        {
            if (o.IsNullOrEmpty())
                return o;

            // Only the first character changes case, using the current culture; the rest is copied
            // unchanged.
            return o.Substring(0, 1).ToUpper() + (o.Length > 1 ? o.Substring(1) : "");
        }

        public static string FirstLetterLower(this string o)
        {
            if (o.IsNullOrEmpty())
                return o;

            return o.Substring(0, 1).ToLower() + (o.Length > 1 ? o.Substring(1) : "");
        }

        /// <summary>
        /// 将字符串截取成长度为指定字符串长度
        /// </summary>
        /// <param name="o"></param>
        /// <param name="length">长度</param>
        /// <param name="endDot">如果超过指定长度，末尾是否用“...”表示（“...”不计算在长度以内）</param>
        /// <returns></returns>
        public static string ToSubString(this string o, int length, bool endDot = true)
        {
            if (o.IsNullOrEmpty())
                return o;

            // Null or empty input is returned as is, before StringHelper is called.
            return StringHelper.SafeSubString(o, length, endDot);
        }

        /// <summary>
        /// 根据指定字符串分割字符串
        /// </summary> 
        /// <param name="o"></param>
        /// <param name="regex"></param>
        /// <returns></returns>
        public static string[] RegSplit(this string o, string regex)
        {
            // Escaping makes the separator literal text rather than a pattern, and matching
            // ignores case, so "aANDb".RegSplit("and") gives "a" and "b".
            return Regex.Split(o, Regex.Escape(regex), RegexOptions.IgnoreCase);
        }

        public static string CutString(this string o, string start)
        {
            // Returns the text from the first " AS " onward, with the marker included.
            return o.Substring(o.IndexOf(" AS "));
        }

        /// <summary>
        /// 使Sql语句产生TOP效果
        /// </summary>
        /// <param name="o"></param>
        /// <param name="topNum"></param>
        /// <returns></returns>
        public static string ToSqlTop(this string o, int topNum = 100)
        {
            // The upper-cased copy is used only for the test, so the original casing is kept.
            // Inserting at 7 puts the clause right after "SELECT ", so "select a" becomes "select
            // TOP 100 a".
            if (o.ToUpper().StartsWith("SELECT "))
            {
                return o.Insert(7, "TOP " + topNum + " ");
            }
            else
            {
                return o;
            }
        }

        /// <summary>
        /// 将字符串以特定字符分割并转化为Int数组
        /// </summary>
        /// <param name="o"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static int[] ToIntArray(this string o, char seperator = ',')
        {
            var arr = o.Split(seperator);
            var intArr = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                // Each piece goes through ConvertHelper.ToInt32. The array has one entry per
                // piece, including empty pieces.
                intArr[i] = ConvertHelper.ToInt32(arr[i]);
            }
            return intArr;
        }

        /// <summary>
        /// 过滤非法文件名，替换成全角
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string FilterInvalidChar(this string fileName)
        {
            // Backslash, slash, asterisk, "<" and ">" are removed. Colon, plus, question mark and
            // double quote are swapped for full-width look-alikes.
            fileName = fileName.Replace(@"\", "").Replace(@"/", "").Replace(@":", "：").Replace(@"*", "").Replace(@"+", "＋");
            fileName = fileName.Replace(@"?", "？").Replace(@"""", "”").Replace(@"<", "").Replace(@">", "");
            return fileName;
        }
	}
}
