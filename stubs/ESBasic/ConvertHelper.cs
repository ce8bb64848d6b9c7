// Stands in for the maker's ESBasic.Helpers.ConvertHelper: forgiving conversions of any value
// (a string, a number, an XML attribute) that give 0 or "" where the value does not convert.
using System;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;

namespace ESBasic.Helpers
{
    public static class ConvertHelper
    {
        public static string ToString(object o)
        {
            if (o == null || o is DBNull) return "";
            if (o is XmlNode node) return node.Value ?? node.InnerText;
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        public static int ToInt32(object o)
        {
            string s = ToString(o).Trim();
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
                && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            return 0;
        }

        public static float ToFloat(object o)
        {
            float.TryParse(ToString(o).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
            return f;
        }

        public static T ToJsonObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class StringHelper
    {
        /// <summary>The first length characters of s, with "..." after them when s was longer and endDot asks.</summary>
        public static string SafeSubString(string s, int length, bool endDot)
        {
            if (s == null || s.Length <= length) return s;
            return s.Substring(0, length) + (endDot ? "..." : "");
        }
    }
}

namespace ESBasic
{
    public static class ConvertExtensions
    {
        public static int ToInt32(this string s) { return Helpers.ConvertHelper.ToInt32(s); }
    }
}
