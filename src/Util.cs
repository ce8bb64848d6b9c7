/*
 * Static extension helpers shared across the application: point/pixel conversion, XML attribute
 * access, 1-based cell grid access, delimiter-based string lists, JSON merging,
 * recordset-to-DataTable conversion, filter-condition building, MD5 hashing, image shrinking and
 * number-format handling. JSON output goes through one lazily built JsonSerializerSettings
 * instance, which ApiDefaultSerializer, Mixin and MergeJson all share. Its two nested converters
 * keep DataTable column names and Dictionary keys as written instead of camel-casing them. The
 * recordset helpers move the recordset's cursor, and ToDataTable_Cross walks the records twice,
 * first sizing a grid and then filling it. ChgDftNumberFormats returns the format it replaced so
 * that a later call can restore it.
 */
using GarsaLio.Models;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using ESEnum = CESTBase.CESEnum;

namespace GarsaLio
{
    public static class Util
    {
        
        #region 转换方法

        /// <summary>
        /// Screen resolution used by every point/pixel conversion; with 72 points per inch, one
        /// point is 96 / 72 ≈ 1.333 pixels.
        /// </summary>
        const float kDpi = 96f;
        const int kPtPerInch = 72;

        /// <summary>
        /// Parses the text with ConvertHelper.ToFloat and then converts like the float overload, so
        /// unparsable text is handled however ConvertHelper handles it.
        /// </summary>
        public static int Pt2Px(string v)
        {
            return Pt2Px(ConvertHelper.ToFloat(v));
        }
        /// <summary>
        /// Pixels to points, rounded to two decimals: 16 px gives 16 / 96 * 72 = 12, and 10 px
        /// gives 7.5.
        /// </summary>
        public static float Px2Pt(int v)
        {
            return (float)Math.Round(v / kDpi * kPtPerInch, 2);
        }

        /// <summary>
        /// Points to pixels, truncated toward zero rather than rounded: 12 pt gives 12 / 72 * 96 =
        /// 16, while 10 pt gives 13.33 and so 13.
        /// </summary>
        public static int Pt2Px(float v)
        {
            return (int)(v / kPtPerInch * kDpi);
        }

        /// <summary>
        /// Reads through GetAttribute, so a node that is not an element also yields the default.
        /// </summary>
        public static int GetAttributeInt(this XmlNode node, string name, int defaultVal = 0)
        {
            var val = GetAttribute(node, name);
            // A missing or unparsable value gives the default.
            int i;
            return int.TryParse(val, out i) ? i : defaultVal;
        }

        /// <summary>
        /// Returns null when the node is not an XmlElement, but an element lacking the attribute
        /// gives an empty string from XmlElement.GetAttribute, so callers can see two different
        /// empty results.
        /// </summary>
        public static string GetAttribute(this XmlNode node, string name)
        {
            var subNode = node as XmlElement;
            if (subNode == null)
            {
                return null;
            }

            return subNode.GetAttribute(name);
        }
        public static XmlNode SetAttribute(this XmlNode node, string name, int val)
        {
            return SetAttribute(node, name, val.ToString());
        }
        /// <summary>
        /// Non-element nodes are left unchanged; the node itself is returned so that calls can be
        /// chained.
        /// </summary>
        public static XmlNode SetAttribute(this XmlNode node, string name, string val)
        {
            var subNode = node as XmlElement;
            if (subNode != null)
            {
                subNode.SetAttribute(name, val);
            }
            return node;
        }

        /// <summary>
        /// Writes the enum's underlying integer as text, so a member whose value is 3 becomes "3".
        /// </summary>
        public static string Val(this editStyle val)
        {
            return ((int)val).ToString();
        }
        public static string Val(this CESEnum_TabStyle val)
        {
            return ((int)val).ToString();
        }
        /// <summary>
        /// Chooses the key under which local data for this connection is kept. An explicit
        /// webLocalDBKey wins. Otherwise the database name alone is used when the session id is
        /// empty or equals the literal "a00000". In every other case the key is the session id, a
        /// space and the database name.
        /// </summary>
        public static string localDbKey(this CESTypeConnState st)
        {
            if (string.IsNullOrEmpty(st.webLocalDBKey))
            {
                if (string.IsNullOrEmpty(st.loginInfo.sesId) || string.CompareOrdinal(st.loginInfo.sesId, "a00000") == 0)
                {
                    return st.db;
                }
                return st.loginInfo.sesId + " " + st.db;
            }
            else
            {
                return st.webLocalDBKey;
            }
        }
        /// <summary>
        /// Splits on the whole separator string and drops empty pieces, so "a,,b," gives ["a",
        /// "b"].
        /// </summary>
        public static string[] ToArray(this string text, string spliter = ",")
        {
            return text.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries);
        }

        #region GetCell SetCell
        /// <summary>
        /// Every GetCell/SetCell overload takes 1-based sheet, row and column numbers and subtracts
        /// one before indexing, so GetCell(1, 1, 1) is cells[0][0][0]. Zero or out-of-range numbers
        /// raise ArgumentOutOfRangeException from the list.
        /// </summary>
        public static cell GetCell(this List<List<List<cell>>> cells, int sh, int r, int c)
        {
            return cells[sh - 1][r - 1][c - 1];
        }
        public static cell GetCell(this List<List<cell>> cells, int r, int c)
        {
            return cells[r - 1][c - 1];
        }
        public static void SetCell(this List<List<List<cell>>> cells, int sh, int r, int c, cell cell)
        {
            cells[sh - 1][r - 1][c - 1] = cell;
        }
        public static void SetCell(this List<List<cell>> cells, int r, int c, cell cell)
        {
            cells[r - 1][c - 1] = cell;
        }
        #endregion



        /// <summary>
        /// Uses the same 1-based convention as GetCell: row 1 is the first list.
        /// </summary>
        public static List<cell> GetRow(this List<List<cell>> cells, int r)
        {
            return cells[r - 1];
        }
        public static cell GetCell(this List<cell> cells, int c)
        {
            return cells[c - 1];
        }
        /// <summary>
        /// Inserting at 1-based position r shifts the old row r and every later row down by one. r
        /// may be one past the last row, which appends.
        /// </summary>
        public static void InsertRow(this List<List<cell>> cells, int r, List<cell> row)
        {
            cells.Insert(r - 1, row);
        }
        public static void InsertCell(this List<cell> cells, int c, cell cell)
        {
            cells.Insert(c - 1, cell);
        }

        public static string SesWorkDir(this CESTypeConnState st)
        {
            return st.loginInfo.workDir;
        }
        /// <summary>
        /// Needs an active HTTP request. The application path loses its trailing slash before
        /// "/chart/" is added, so an app at "/app" gives "/app/chart/" plus the session id. The
        /// root app "/" gives "/chart/" plus the session id.
        /// </summary>
        public static string SesWorkVirtualDir(this CESTypeConnState st)
        {
            return HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/chart/" + st.loginInfo.sesId;
        }
        public static int IntVal(this string val, int defaultVal = 0)
        {
            // Null yields the default; Int32.TryParse parses with the current culture.
            if (val == null) { return defaultVal; }
            // A string that does not parse gives the default too.
            int i;
            return Int32.TryParse(val, out i) ? i : defaultVal;
        }
        /// <summary>
        /// Deep-copies by a JSON round trip. The object is serialized with
        /// JsonSerializeObj.JsonSetting but read back with Json.NET's default settings, so only
        /// members that survive that round trip reach the copy, and T must be deserializable.
        /// </summary>
        public static T Clone<T>(this T obj)
        {
            var json = JsonConvert.SerializeObject(obj, JsonSerializeObj.JsonSetting);
            return JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// List&lt;string&gt; has its own parameterless ToString, so a call without arguments binds
        /// to that instance method; this join runs only when a separator is passed explicitly.
        /// </summary>
        public static string ToString(this List<string> list, string spliter = ",")
        {
            return string.Join(spliter, list);
        }

        /// <summary>
        /// Uses DateTime.TryParse with the current culture, so the same text can count as a date
        /// under one culture and not under another.
        /// </summary>
        public static bool IsDate(this string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            DateTime dt;
            return DateTime.TryParse(value, out dt);
        }

        /// <summary>
        /// double.TryParse with default styles and the current culture accepts thousands separators
        /// and exponents, so "1e3" counts as numeric.
        /// </summary>
        public static bool IsNumeric(this string input)
        {
            if (string.IsNullOrEmpty(input)) return false;
            double num;
            return double.TryParse(input, out num);
        }

        /// <summary>
        /// Each entry is cut at the first occurrence of the separator, so "a:1,b:2:3" gives (a, 1)
        /// and (b, 2:3). An entry without the separator makes IndexOf return -1 and Substring
        /// throw. Because the query only runs inside ToList, that exception surfaces here.
        /// </summary>
        public static List<KeyValuePair<string, string>> ToKeyValuePair(this string text, string spliter = ",", string sp2 = ":")
        {
            var arr = from t in text.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries)
                      select new KeyValuePair<string, string>(
                      t.Substring(0, t.IndexOf(sp2)),
                      t.Substring(t.IndexOf(sp2) + 1)
                      );
            return arr.ToList();
        }

        /// <summary>
        /// A null element or an absent attribute gives the fallback, but an attribute that is
        /// present with an empty value returns the empty string.
        /// </summary>
        public static string GetXmlAttrStr(XmlElement node, string attrName, string valWhenAttrNotExists = "")
        {
            if (node == null) return valWhenAttrNotExists;
            if (!node.HasAttribute(attrName))
                return valWhenAttrNotExists;
            else
                return node.GetAttribute(attrName);
        }


        #region Ado
        /// <summary>
        /// The attribute must exist and pass IsNumeric, which uses double.TryParse, before
        /// ConvertHelper.ToInt32 converts it; otherwise the fallback is returned.
        /// </summary>
        public static int GetXmlAttrInt(XmlElement node, string attrName, int valWhenAttrNotExists = 0)
        {
            if (node == null) return valWhenAttrNotExists;
            if ((!node.HasAttribute(attrName)) ||
                !IsNumeric(node.GetAttribute(attrName)))
                return valWhenAttrNotExists;
            else
                return ConvertHelper.ToInt32(node.GetAttribute(attrName));
        }
        /// <summary>
        /// Only "0" and an empty value count as false; any other text, even "false", is true. A
        /// missing attribute or a null element gives the fallback.
        /// </summary>
        public static bool GetXmlAttrBool(XmlElement node, string attrName, bool valWhenAttrNotExists = false)
        {
            if (node == null) return valWhenAttrNotExists;
            if (!node.HasAttribute(attrName))
                return valWhenAttrNotExists;
            else
                return node.GetAttribute(attrName) != "0" && node.GetAttribute(attrName) != "";
        }

        /// <summary>
        /// Keeps a's items that do not occur in b, in order and with duplicates, and drops empty
        /// pieces from both lists: "a,b,c,a" minus "a" gives "b,c", and "x,y" minus "y,z" gives
        /// "x".
        /// </summary>
        public static string Minus(this string a, string b, string spliter = ",")
        {
            return string.Join(spliter, (a.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries)).Where(t => !b.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries).Contains(t)).ToArray());
        }

        /// <summary>
        /// Adds the key or overwrites its value, with the same result as the indexer h[k] = v.
        /// </summary>
        public static void AppendProp(Dictionary<string, object> h, string k, object v)
        {
            if (h.ContainsKey(k)) { h[k] = v; return; }
            h.Add(k, v);
        }
        /// <summary>
        /// True when at least one non-empty piece occurs in both lists. Pieces are compared
        /// ordinally and case-sensitively, so "a,b" and "B,b" share only "b".
        /// </summary>
        public static bool HasIntersection(this string a, string b, string spliter = ",")
        {
            var arr1 = a.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries).AsEnumerable();
            return arr1.Intersect(b.Split(new string[] { spliter }, StringSplitOptions.RemoveEmptyEntries).AsEnumerable()).Count() > 0;
        }

        /// <summary>
        /// Turns a date or time string into its OLE Automation number as text, formatted with the
        /// current culture, or "" when it does not parse. A bare time such as "12:00:00" is pinned
        /// to 1899-12-30, the OLE Automation day zero, so it becomes 0.5. "2000-01-01" becomes
        /// 36526.
        /// </summary>
        public static string dateToNumStr(this string date)
        {
            if (Regex.IsMatch(date, @"^\d+\:\d+\:\d+$"))
            {
                date = "1899-12-30 " + date;
            }
            DateTime result;
            if (DateTime.TryParse(date, out result))
                return dateToNum(result).ToString();
            else
                return "";
        }
        public static double dateToNum(this DateTime date)
        {
            return date.ToOADate();
        }

        /// <summary>
        /// Parses the XML and serializes its root element with Json.NET's XML-to-JSON conversion;
        /// empty input and malformed XML both give null.
        /// </summary>
        public static string ToJsonNode(this string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return JsonConvert.SerializeObject(doc.DocumentElement);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Follows the same contract as ToJsonNode: null for empty or unparsable text, otherwise
        /// the root element of a new document.
        /// </summary>
        public static XmlElement ToXmlNode(this string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Each non-empty piece goes through Convert.ChangeType with the current culture, so
        /// "1,2,,3".ToList&lt;int&gt;() gives [1, 2, 3]. A piece that cannot convert throws.
        /// </summary>
        public static List<T> ToList<T>(this string str, char spliter = ',')
        {
            return ((from t in str.Split(new char[] { spliter }, StringSplitOptions.RemoveEmptyEntries) select (T)Convert.ChangeType(t, typeof(T))).ToList());
        }

        /// <summary>
        /// Wraps both sides in the separator so that only whole items match: "112,3" does not
        /// contain "12", because ",112,3," lacks ",12,". An item that itself contains the separator
        /// can match several neighbouring items.
        /// </summary>
        public static bool ItemExists(this string list, string item, string spliter = ",")
        {
            return (spliter + list + spliter).Contains((spliter + item + spliter));
        }


        /// <summary>
        /// Deletes files directly in the folder whose last write time is at least two hours before
        /// now; subfolders are not visited. An error on a single file skips that file, and an error
        /// on the folder ends the sweep quietly.
        /// </summary>
        public static void DeleteOldFileInDir(string GIFpath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(GIFpath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    if ((DateTime.Now - file.LastWriteTime).TotalHours >= 2)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                dir = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces '@' placeholders from left to right with each parameter in square brackets, so
        /// "f(@,@)" with "A" and "B" gives "f([A],[B])". The search starts at index 1, so an '@' in
        /// the first character is never replaced. Spare parameters are dropped once no '@' is left,
        /// and a parameter containing '@' is picked up by the next search.
        /// </summary>
        public static string RmFunc(this string s, params string[] param)
        {
            int pos;
            foreach (string fop in param)
            {
                pos = s.IndexOf('@', 1);
                if (pos <= 0)
                {
                    break;
                }
                s = s.Substring(0, pos) + "[" + fop + "]" + s.Substring(pos + 1, s.Length - pos - 1);
            }
            return s;
        }

        /// <summary>
        /// Serializes obj and each extra object to JObjects with ApiDefaultSerializer, so names are
        /// camel-cased and nulls skipped before the objects are compared. A property is copied only
        /// when the result lacks it, so obj wins over props and earlier props win over later ones.
        /// </summary>
        public static object Mixin(this object obj, params object[] props)
        {
            var o = JObject.FromObject(obj, ApiDefaultSerializer);
            foreach (var prop in props)
            {
                foreach (var a in JObject.FromObject(prop, ApiDefaultSerializer))
                {
                    if (o.Property(a.Key) == null)
                    {
                        o.Add(a.Key, a.Value);
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Copies the chosen properties from json2 onto json and removes from json any chosen name
        /// that json2 lacks. With no names given, every property of json2 is copied and nothing is
        /// removed. For example, json {"a":1,"b":2} and json2 {"b":3} with the names a and b give
        /// {"b":3}.
        /// </summary>
        public static string MergeJson(this string json, string json2, params string[] props)
        {
            // Empty text, and text that ConvertHelper.ToJsonObj turns into null, both become an
            // empty object, so either side may be missing.
            var o = string.IsNullOrEmpty(json) ? null : ConvertHelper.ToJsonObj<JObject>(json);
            if (o == null)
            {
                o = new JObject();
            }
            var o2 = string.IsNullOrEmpty(json2) ? null : ConvertHelper.ToJsonObj<JObject>(json2);
            if (o2 == null)
            {
                o2 = new JObject();
            }
            if (props.Length == 0)
            {
                props = o2.Properties().Select(p => p.Name).ToArray();
            }
            foreach (var prop in props)
            {
                if (o2[prop] != null)
                {
                    o[prop] = o2[prop];
                }
                else
                {
                    o.Remove(prop);
                }
            }
            return JsonConvert.SerializeObject(o, _jsonSerializerSettings);
        }

        /// <summary>
        /// Shared serializer built from the lazily created settings below. The lazy getter lets
        /// this initializer run even though the backing field is declared later.
        /// </summary>
        public static JsonSerializer ApiDefaultSerializer = JsonSerializer.Create(_jsonSerializerSettings);

        /// <summary>
        /// Settings for API JSON: nulls are omitted, property names camel-cased, and dates written
        /// as "yyyy-MM-dd HH:mm:ss" in DftFormat.DftCulture. DataTable columns and Dictionary keys
        /// keep their names as written. The settings are created on first use and reused after
        /// that.
        /// </summary>
        internal static JsonSerializerSettings _jsonSerializerSettings
        {
            get
            {
                if (__jsonSerializerSettings == null)
                {
                    __jsonSerializerSettings = new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,

                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        Converters = new List<JsonConverter>
                    {
                        new IsoDateTimeConverter { Culture = DftFormat.DftCulture,DateTimeFormat ="yyyy-MM-dd HH:mm:ss" },
                        new DataTableConverterEx(),

                        // processes Dictionary keys
                        new DictionaryKeyConverterEx()
                    }
                    };
                }
                return __jsonSerializerSettings;
            }
        }
        private static JsonSerializerSettings __jsonSerializerSettings;

        /// <summary>
        /// converts a DataTable to JSON and back
        /// </summary>
        private class DataTableConverterEx : DataTableConverter
        {
            /// <summary>
            /// A plain DefaultContractResolver leaves names unchanged; one static instance serves
            /// every call.
            /// </summary>
            private static DefaultContractResolver ContractResolver = new DefaultContractResolver();

            public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
            {
                var oriR = serializer.ContractResolver as DefaultContractResolver;
                // DataTable columns are written with a DefaultContractResolver, so their names are
                // not camel-cased. A serializer of its own, with the same converters, writes them,
                // since the given one may be shared by other threads.
                if (oriR.GetType() != typeof(DefaultContractResolver))
                {
                    serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = serializer.NullValueHandling, Converters = serializer.Converters, ContractResolver = ContractResolver });
                }
                base.WriteJson(writer, value, serializer);

            }
        }

        /// <summary>
        /// Returns the path relative to the web application's physical root, as a URI string with
        /// forward slashes: with the root at C:\site\, C:\site\chart\a.png gives chart/a.png. Empty
        /// input and the absence of a current request both give an empty string. path must be
        /// absolute for the Uri constructor.
        /// </summary>
        public static string MakeRelative(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            if (HttpContext.Current == null)
            {
                return "";
            }
            string url = HttpContext.Current.Server.MapPath("~/");
            Uri dir = new Uri(url, true);
            Uri file = new Uri(path, true);
            return dir.MakeRelativeUri(file).ToString();
        }

        /// <summary>
        /// 序列化字典时保持键名不变
        /// </summary>
        private class DictionaryKeyConverterEx : JsonConverter
        {
            private static DefaultContractResolver ContractResolver = new DefaultContractResolver();
            /// <summary>
            /// Only an exact Dictionary&lt;string, TValue&gt; qualifies; derived dictionaries and
            /// other IDictionary types fall back to normal handling.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                if (objectType.IsGenericType &&
                    objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>) &&
                    (objectType.GetGenericArguments()[0] == typeof(string)))
                {
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Writes each key through the plain resolver, so a key such as "UserName" stays
            /// "UserName" instead of becoming "userName". Values still go through the given
            /// serializer and keep its camel-casing and converters.
            /// </summary>
            public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
            {
                IContractResolver resolver = serializer.ContractResolver;
                writer.WriteStartObject();
                var d = value as IDictionary;
                foreach (var key in d.Keys)
                {
                    writer.WritePropertyName(ContractResolver.GetResolvedPropertyName(key.ToString()));
                    serializer.Serialize(writer, d[key]);
                }
                writer.WriteEndObject();
            }
            public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
            {
                return null;
            }
        }
        #endregion

        #region esrt

        /// <summary>
        /// 翻译修改后的表数据,然后存到session里,返回表格计算器格式的json数据
        /// </summary>
        /// <param name="param"></param>
        /// <param name="webBook"></param>
        /// <param name="paramsIsEncoded"></param>
        /// <param name="httpServerUtility"></param>
        /// <param name="getTxt"></param>
        /// <returns></returns>
        public static List<List<List<cell>>> JoinClnArrvToSession(string param, WebBookRepo webBook, bool paramsIsEncoded = false, HttpServerUtility httpServerUtility = null, bool getTxt = false)
        {
            // Applies posted cell edits to the book's cell grid in place and returns that same
            // grid; blank input returns the grid untouched.
            if (string.IsNullOrWhiteSpace(param)) return webBook.m_oXlBookData.cells;
            var cells = webBook.m_oXlBookData.cells;

            if (string.IsNullOrWhiteSpace(param)) return cells;

            if (paramsIsEncoded && httpServerUtility != null)
            {
                param = httpServerUtility.UrlDecode(param);
            }
            // The posted JSON is a list of PostCell. Unlike in GetCell, t, r and c here are
            // 0-based indexes into sheet, row and column.
            List<PostCell> postCells = ConvertHelper.ToJsonObj<List<PostCell>>(param);
            if (postCells.Count == 0) return cells;


            string TxtInExcel = string.Empty;
            cell retCell;

            // 翻译被修改的数据,然后加入session
            foreach (PostCell ca in postCells)
            {
                int t = ca.t;
                int r = ca.r;
                int c = ca.c;
                string v = ca.v;
                // Rows or columns outside the grid are skipped, but the sheet index is not
                // range-checked here, so t must be valid.
                if (cells[t].Count <= r || cells[t][r].Count <= c) { continue; }
                retCell = cells[t][r][c];
                // Cells without a fid are skipped; fid is also the style id that getValByStyle
                // formats by.
                if (string.IsNullOrEmpty(retCell.fid)) { continue; }
                retCell.v = v;

                // 表格计算器公式计算/求解时,传txt参数,解决一般类别数字格式非常慢的问题
                if (!string.IsNullOrEmpty(ca.txt))
                {
                    retCell.txt = ca.txt;
                }
                else if (getTxt)
                {
                    // Without posted text, the display text is rebuilt only when getTxt is set:
                    // getValByStyle formats v by the cell's style id and may also update dyns.
                    TxtInExcel = "";
                    webBook.moFormat.getValByStyle(retCell.fid, ref v, ref TxtInExcel, ref retCell.dyns);
                    retCell.txt = TxtInExcel;
                }
                if (!string.IsNullOrWhiteSpace(ca.src))
                {
                    retCell.src = ca.src;
                }
                // Style ids are compared as integers, and only a smaller posted id replaces the
                // current one, with the previous id kept in sOld. Posted "3" over current "7" sets
                // s to 3 and sOld to 7, while posted "9" changes nothing. Convert.ToInt32 throws
                // if either value is non-numeric text.
                if (!string.IsNullOrWhiteSpace(ca.s) && Convert.ToInt32(ca.s) < Convert.ToInt32(retCell.s))
                {
                    retCell.sOld = retCell.s;
                    retCell.s = ca.s;
                }

            }
            return cells;
        }
        /// <summary>
        /// Maps the recordset field type to a DataColumn type: integers to Int32, dates to
        /// DateTime, doubles to Decimal, and every other type to String.
        /// </summary>
        private static Type AdoType(ESDataTypes baseType)
        {
            if (baseType == ESDataTypes.ESDataInt)
            {
                return System.Type.GetType("System.Int32");
            }
            else if (baseType == ESDataTypes.ESDataDateTime)
            {
                return System.Type.GetType("System.DateTime");
            }
            else if (baseType == ESDataTypes.ESDataDouble)
            {
                return System.Type.GetType("System.Decimal");
            }
            else
            {
                return System.Type.GetType("System.String");
            }
        }

        /// <summary>
        /// Gives the same mapping for the base-type enum, which has no integer case: dates to
        /// DateTime, numbers to Decimal, and everything else to String.
        /// </summary>
        public static Type AdoType(ESEnum.CESEnum_BaseType baseType)
        {
            if (baseType == ESEnum.CESEnum_BaseType.CESType_BaseType_Date)
            {
                return System.Type.GetType("System.DateTime");
            }
            else if (baseType == ESEnum.CESEnum_BaseType.CESType_BaseType_Num)
            {
                return System.Type.GetType("System.Decimal");

            }
            else
            {
                return System.Type.GetType("System.String");
            }
        }

        /// <summary>
        /// 取数据
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="r">从0开始</param>
        /// <param name="c">从0开始</param>
        /// <returns></returns>
        public static object getVal(this IESRecordset rs, int r, int c)
        {
            // Reads the value at 0-based row r and column c by moving the recordset's own cursor;
            // any exception yields an empty string.
            if (rs == null) return null;
            var _eof = rs.eof;
            try
            {
                // The field type is read while the cursor stands on the last row, and then the
                // walk restarts from the first row.
                rs.MoveLast();

                var fieldType = rs.get_fieldType(c);
                rs.MoveFirst();
                // r counts down as rows are skipped and ends at -1 only when the target row is
                // reached. For r = 2: 2 > 0 moves to row 1, 1 > 0 moves to row 2, and 0 > 0 fails
                // while r becomes -1. If eof comes first, or r starts negative, r is not -1 and an
                // empty string is returned.
                while (!rs.eof && (r--) > 0) { rs.MoveNext(); }
                if (r != -1) { return string.Empty; }
                // The typed getter matching the field type is used, so dates, integers, doubles
                // and text come back as their own types; other types use the generic getter.
                if (fieldType == ESDataTypes.ESDataDateTime) return (rs.get_fieldsDate(c));
                if (fieldType == ESDataTypes.ESDataInt) return rs.get_fieldsInt(c);
                if (fieldType == ESDataTypes.ESDataDouble) return rs.get_fieldsDouble(c);
                if (fieldType == ESDataTypes.ESDataText) return (rs.get_fieldsText(c));
                return rs.get_fields(c, Missing.Value);
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // A recordset that was at eof before the call is left on its last row; otherwise
                // the cursor stays where the walk stopped.
                if (_eof)
                {
                    rs.MoveLast();
                }
            }
        }

        /// <summary>
        /// 查询结果转表
        /// </summary>
        /// <param name="rs"></param>
        /// <returns></returns>
        public static DataTable ToDataTable(this IESRecordset rs, List<string> links = null)
        {

            // Copies the recordset from its current position to eof and leaves the cursor at eof;
            // rows already passed are not included.
            if (rs == null) return null;
            // 查询结果转表
            DataTable tab = new DataTable();
            List<int> timecolindex = new List<int>();
            List<int> linkCol = new List<int>();
            for (int i = 0, loopTo = rs.fieldCount - 1; i <= loopTo; i++)
            {
                DataColumn dc = new DataColumn(rs.get_fieldName(i));
                var baseType = rs.get_fieldType(i);
                dc.DataType = Util.AdoType(baseType);
                if (baseType == ESDataTypes.ESDataDouble)
                {
                    // A double column's caption holds a format pattern with one '#' per scale
                    // digit: scale 2 gives "0.##", and scale 0 gives an empty caption.
                    var caption = new String('#', rs.get_fieldScale(i));
                    if (string.IsNullOrEmpty(caption))
                    {
                        dc.Caption = "";
                    }
                    else
                    {
                        dc.Caption = "0." + caption;
                    }
                }

                if (baseType == ESDataTypes.ESDataDateTime)
                {
                    timecolindex.Add(i);
                }
                dc.AllowDBNull = true;
                // Columns named in links are retyped to LinkVal after AdoType, and their values
                // are converted from their text.
                if (links != null && links.Contains(dc.ColumnName))
                {
                    dc.DataType = typeof(LinkVal);
                    linkCol.Add(i);
                }
                tab.Columns.Add(dc);
            }
            // One buffer is reused for every row. Each slot is overwritten on every pass, so no
            // value from an earlier row carries over.
            object[] row = new object[rs.fieldCount];
            while (!rs.eof)
            {
                for (int i = 0, loopTo1 = rs.fieldCount - 1; i <= loopTo1; i++)
                {
                    var val = rs.get_fields(i, Missing.Value);

                    if (val == null) { val = Convert.DBNull; }
                    if (val != DBNull.Value)
                    {

                        // Date columns are reparsed from text with the current culture, and text
                        // that does not parse is stored as DBNull.
                        if (timecolindex.Contains(i))
                        {
                            if (DateTime.TryParse(val.ToString(), out DateTime d))
                            {
                                val = d;
                            }
                            else { val = Convert.DBNull; }
                        }
                        if (linkCol.Contains(i))
                        {
                            val = (LinkVal)val.ToString();
                        }

                        row[i] = val;
                    }
                    else
                    {
                        row[i] = null;
                    }

                }
                tab.Rows.Add(row);

                rs.MoveNext();
            }
            return tab;

        }

        /// <summary>
        /// 交叉分栏报表查询结果转表
        /// </summary>
        /// <param name="rs"></param>
        /// <returns></returns>
        public static DataTable ToDataTable_Cross(this IESRecordset rs, ESW.CSTR.RT.ESRtTable tab)
        {
            // Builds a cross-tab table from records tagged with _rcId (group), _rn (row within the
            // group) and _cn (column). Each field's HeadMark in tab decides where its value lands.
            // A first pass sizes the grid and a second pass fills it, and each pass rewinds the
            // cursor afterwards.
            if (rs == null) return null;
            var fc = rs.fieldCount;
            int maybeRow = 0;
            int maybeCol = 0;
            var htbyrcid = new Dictionary<string, int>();// 记录每个_rcId的_rn的最大值
            var rcId = "";
            // The first pass finds the largest _rn for each _rcId and the largest _cn overall.
            // Groups whose largest _rn is 3 and 2 give maybeRow 5.
            while (!rs.eof)
            {
                rcId = rs.get_fieldsText("_rcId");
                var rn = rs.get_fieldsInt("_rn");
                if (!htbyrcid.ContainsKey(rcId)) { htbyrcid.Add(rcId, rn); }
                if (htbyrcid[rcId] < rn) { htbyrcid[rcId] = rn; }
                if (maybeCol < rs.get_fieldsInt("_cn")) { maybeCol = rs.get_fieldsInt("_cn"); }

                rs.MoveNext();
            }
            rs.MoveFirst();
            foreach (var key in htbyrcid.Keys)
            {
                maybeRow += htbyrcid[key];
            }
            DataTable retTab = new DataTable();
            DataColumn dc = null;
            var fieldType = ESDataTypes.ESDataText;
            var caption = string.Empty;
            var timecolindex = new List<int>();
            var htFmap = new Dictionary<string, string>();
            var isHasNoIndropAndHMiszero = false;
            var hm0cnt = 0;
            // Fields missing from tab get a plain column mapped as "index:-1", and HeadMark 1
            // fields get a column mapped as "index:1". HeadMark 0 fields only set a flag and
            // HeadMark 2 fields are counted in hm0cnt; neither gets a column of its own.
            for (int jj = 0; jj < fc; jj++)
            {
                var fName = rs.get_fieldName(jj);
                var fld = tab.Fields.FindByNameOrAlias(fName);
                if (fld == null)// _sortCnt 不会出现在tab里,但需要导出
                {
                    htFmap.Add(fName, $"{retTab.Columns.Count.ToString()}:-1");
                    dc = new DataColumn();
                    dc.ColumnName = fName;
                    fieldType = rs.get_fieldType(jj);
                    dc.DataType = Util.AdoType(fieldType);
                    if (fieldType == ESDataTypes.ESDataDouble)
                    {
                        caption = new String('#', rs.get_fieldScale(jj));
                        if (string.IsNullOrEmpty(caption))
                        {
                            dc.Caption = "";
                        }
                        else
                        {
                            dc.Caption = "0." + caption;
                        }
                    }

                    if (fieldType == ESDataTypes.ESDataDateTime)
                    {
                        timecolindex.Add(jj);
                    }
                    dc.AllowDBNull = true;
                    retTab.Columns.Add(dc);
                    continue;
                }

                // 每个_rcId的第一个不显示的_rn
                if (fld.HeadMark == 0)
                {
                    isHasNoIndropAndHMiszero = true;
                    continue;
                }
                if (fld.HeadMark == 1)
                {
                    htFmap.Add(fName, $"{retTab.Columns.Count.ToString()}:{fld.HeadMark.ToString()}");
                    dc = new DataColumn();
                    dc.ColumnName = fName;
                    fieldType = rs.get_fieldType(jj);
                    dc.DataType = Util.AdoType(fieldType);
                    if (fieldType == ESDataTypes.ESDataDouble)
                    {
                        caption = new String('#', rs.get_fieldScale(jj));
                        if (string.IsNullOrEmpty(caption))
                        {
                            dc.Caption = "";
                        }
                        else
                        {
                            dc.Caption = "0." + caption;
                        }
                    }

                    if (fieldType == ESDataTypes.ESDataDateTime)
                    {
                        timecolindex.Add(jj);
                    }
                    dc.AllowDBNull = true;
                    retTab.Columns.Add(dc);
                    continue;
                }
                if (fld.HeadMark == 2)
                {
                    hm0cnt++; continue;
                }
            }
            // When any HeadMark 0 or 2 field exists, maybeCol text columns nonShowColName1,
            // nonShowColName2 and so on are appended, and their starting index is stored under
            // "hm0". Those fields are absent from htFmap, so they resolve to this entry and spread
            // across the block by _cn.
            if (isHasNoIndropAndHMiszero || hm0cnt > 0)
            {
                htFmap.Add("hm0", $"{retTab.Columns.Count.ToString()}:0");
                for (int l = 0; l < maybeCol; l++)
                {
                    dc = new DataColumn();
                    dc.ColumnName = "nonShowColName" + (l + 1);
                    dc.DataType = Util.AdoType(ESDataTypes.ESDataText);
                    dc.AllowDBNull = true;
                    retTab.Columns.Add(dc);
                }
            }
            // An empty recordset returns the columns with no rows.
            if (rs.eof) { return retTab; }
            var priIndRetCellColum = -1;
            var startRet_cn = 0;
            var val = new object();
            // 设置广泛cells
            object[,] retCells = new object[maybeRow + hm0cnt * htbyrcid.Count, retTab.Columns.Count];
            var fromZeroRow = 0;
            var prevRcId = "";
            while (!rs.eof)
            {
                startRet_cn = 0;
                rcId = rs.get_fieldsText("_rcId");
                var rn = rs.get_fieldsInt("_rn");//B1记录所在行
                // The group's first grid row advances by the previous group's height whenever
                // _rcId changes. With hm0cnt 2 and a first group whose largest _rn is 3, the
                // second group starts at row 5. Records of one _rcId must therefore arrive
                // together.
                if (prevRcId != "" && rcId != prevRcId)
                {
                    fromZeroRow += (htbyrcid[prevRcId] + hm0cnt);
                }
                var cn = rs.get_fieldsInt("_cn"); //B1记录所在列
                priIndRetCellColum = -1;
                var jj = 0;
                for (jj = 0; jj < fc; jj++)
                {
                    var fName = rs.get_fieldName(jj);
                    // _cn only positions values and is never written to the grid.
                    if (fName == "_cn") { continue; }
                    val = rs.get_fields(jj);
                    if (val == null) { val = Convert.DBNull; }
                    if (val != DBNull.Value)
                    {
                        if (timecolindex.Contains(jj))
                        {
                            if (DateTime.TryParse(val.ToString(), out DateTime d))
                            {
                                val = d;
                            }
                            else { val = Convert.DBNull; }
                        }
                    }
                    string[] fmap;
                    int fType;
                    int depColumn;//不同类别单元格分别在哪一列
                    if (htFmap.ContainsKey(fName))
                    {
                        fmap = htFmap[fName].Split(new char[] { ':' });
                        fType = int.Parse(fmap[1]);
                    }
                    else
                    {
                        fmap = htFmap["hm0"].Split(new char[] { ':' });
                        var fld1 = tab.Fields.FindByNameOrAlias(fName);
                        fType = fld1.HeadMark;
                    }
                    depColumn = int.Parse(fmap[0]);
                    // Fields with type -1 land in the data row of their _rn. The record at _rn 1
                    // and _cn 1 also copies its values, except _rn, into every header row of the
                    // group.
                    if (fType == -1)// []没有类别
                    {
                        if (rn == 1 && cn == 1 && fName != "_rn")// 每个_rcId第一个_rn两列赋值
                        {
                            for (int i = 0; i < hm0cnt; i++)
                            {
                                retCells[(i + fromZeroRow), depColumn] = val;
                            }
                            retCells[(rn + fromZeroRow) - 1 + hm0cnt, depColumn] = val;
                        }
                        else
                        {
                            retCells[(rn + fromZeroRow) - 1 + hm0cnt, depColumn] = val;
                        }
                    }
                    else if (fType == 1)
                    {
                        retCells[(rn + fromZeroRow) - 1 + hm0cnt, depColumn] = val;
                    }
                    else if (fType == 2)
                    {
                        // Each HeadMark 2 field of a record fills the next header row (0, 1, …) in
                        // the column chosen by _cn within the hm0 block, so each header row
                        // carries one value per column.
                        if (priIndRetCellColum == -1) { priIndRetCellColum = depColumn; }
                        retCells[startRet_cn + fromZeroRow, priIndRetCellColum + cn - 1] = val;
                        startRet_cn++;
                    }
                    else if (fType == 0)
                    {
                        // HeadMark 0 fields land in the data row of their _rn, in the column of
                        // the hm0 block given by _cn: with the block starting at index 4, _cn 3
                        // gives column 6.
                        retCells[(rn + fromZeroRow) - 1 + hm0cnt, depColumn + cn - 1] = val;
                    }
                }
                prevRcId = rcId;
                rs.MoveNext();
            }
            rs.MoveFirst();

            // Copies every grid row into the table, including rows no record filled; unfilled
            // cells stay null.
            for (int i = 0; i <= retCells.GetUpperBound(0); i++)
            {
                var _val = new object[retTab.Columns.Count];
                for (int j = 0; j < _val.Length; j++)
                {
                    _val[j] = retCells[i, j];
                }
                retTab.Rows.Add(_val);
            }
            return retTab;
        }
        #endregion
        #region 转换方法
        /// <summary>
        /// Turns user text into a '%'-wrapped keyword pattern. Text starting with '=' is returned
        /// trimmed but otherwise unchanged, and a leading "\=" or "\\" loses its first backslash.
        /// Text without '%' at either end is wrapped in '%', and a result that still starts with
        /// '=' or '\' gets a backslash prefix. So "\=5" gives "%=5%", while "\=a%" stays "\=a%"
        /// because it ends in '%'.
        /// </summary>
        public static string ToKeywordFilter(this string text)
        {
            if (string.IsNullOrEmpty(text)) { return string.Empty; }
            text = text.Trim();
            var isKeyword = !text.StartsWith("=");
            if (!isKeyword) { return text; }
            if (text.StartsWith("\\=") || text.StartsWith("\\\\")) { text = text.Substring(1); }
            if (!text.StartsWith("%") && !text.EndsWith("%"))
            {
                text = $"%{text}%";
            };
            if (text.StartsWith("=") || text.StartsWith("\\"))
            {
                text = "\\" + text;
            }
            return text;
        }

        /// <summary>
        /// Builds filter conditions from XML whose root's children each carry rtfId plus optional
        /// op1, v1, v2, itemData, leftBracket, rightBracket and logic, with op1 defaulting to "=".
        /// v1 goes to v and v2 goes to v1. Every rtfId must match a field of std, and every child
        /// must be an element.
        /// </summary>
        public static CESType_DataFilterCond ToFilterCond(this string filterXml, ESStdList std)
        {
            var ret = new CESType_DataFilterCond();
            if (string.IsNullOrEmpty(filterXml)) { return ret; }
            var doc = new XmlDocument();
            doc.LoadXml(filterXml);
            foreach (XmlElement fopCond in doc.DocumentElement.ChildNodes)
            {
                var fldId = int.Parse(fopCond.GetAttribute("rtfId"));
                var one = new CESType_DataFilterCondItem();
                var fld = std.GetStdFlds().FirstOrDefault(t => t.FldId == fldId);

                one.FName = fld.RealName;
                one.BaseType = (ESEnum.CESEnum_BaseType)fld.BaseType;
                one.op = fopCond.Attr("op1", "=");
                one.v = fopCond.Attr("v1", "");
                one.v1 = fopCond.Attr("v2", "");
                // itemData counts only when it is all digits; otherwise 0 is used.
                one.DateValueType = (CesEnum_FilterDateType)fopCond.Attr("itemData", 0);
                one.LeftBracket = fopCond.Attr("leftBracket", "");
                one.RightBracket = fopCond.Attr("rightBracket", "");
                one.Logic = fopCond.Attr("logic", "");
                ret.CondList.Add(one);

            }
            return ret;
        }
        /// <summary>
        /// An attribute that is present returns its text even when empty; only an absent attribute
        /// gives the fallback.
        /// </summary>
        public static string Attr(this XmlElement ele, string name, string _default)
        {
            if (ele.HasAttribute(name)) { return ele.GetAttribute(name); }
            return _default;
        }
        /// <summary>
        /// Only unsigned digit strings are parsed, so "-1" or " 5" give the fallback, and digits
        /// beyond the int range make int.Parse throw OverflowException.
        /// </summary>
        public static int Attr(this XmlElement ele, string name, int _default)
        {
            if (ele.HasAttribute(name) && Regex.IsMatch(ele.GetAttribute(name), @"^\d+$")) { return int.Parse(ele.GetAttribute(name)); }
            return _default;
        }


        /// <summary>
        /// Hashes the UTF-8 bytes and returns 32 lowercase hex characters; a null string throws.
        /// </summary>
        public static string Md5(this string text)
        {
            return string.Join("", MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(t => t.ToString("x2")));
        }

        public static string Md5(this byte[] bytes)
        {
            return string.Join("", MD5.Create().ComputeHash(bytes).Select(t => t.ToString("x2")));
        }
        /// <summary>
        /// Parses text such as "F1:a,F2:b,F1:c" into one equality condition per field and groups
        /// repeated fields, so F1 gets a and c and F2 gets b.
        /// </summary>
        public static CESType_DataFilterCond ToGrpCond(this string text, ESStdList std)
        {
            var ret = new CESType_DataFilterCond();
            if (string.IsNullOrEmpty(text)) { return ret; }
            // f is 'F' plus digits, and v is matched lazily up to the next ",F<digits>:" or the
            // end; Singleline lets v span newlines. A comma not followed by that pattern stays
            // inside the value, so "F1:a,b" gives the value "a,b".
            string reg = @"^(?<f>F\d+):(?<v>.*?\n?)((?<n>,F\d+:)|$)";
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            while (text.Length > 0)
            {
                var match = System.Text.RegularExpressions.Regex.Match(text, reg, RegexOptions.Singleline);
                if (!match.Success) { break; }

                string f = match.Result("${f}");
                string v = match.Result("${v}");
                if (dic.ContainsKey(f))
                {
                    dic[f].Add(v);
                }
                else
                {
                    dic[f] = new List<string>() { v };
                }
                if (!match.Groups[@"n"].Success) { break; }
                // Resumes just after the comma that starts the next field, so the next match
                // begins at its 'F'. Text that does not start with F<digits>: stops the parse and
                // keeps what was already read.
                text = text.Substring(match.Groups["n"].Index + 1);
            }
            string v2 = "";
            List<string> values;
            bool hasSpace = false;
            string onlySpliter = "";
            foreach (string k in dic.Keys)
            {
                v2 = ""; values = dic[k];
                hasSpace = values.Exists(t => t.Contains(" "));
                // Several values are joined by a space, or by the literal separator "|*1+|-0|"
                // when any value contains a space. A single value containing a space is wrapped in
                // double quotes.
                if (values.Count > 1)
                {
                    onlySpliter = hasSpace ? "|*1+|-0|" : " ";
                    v2 = string.Join(onlySpliter, values);
                }
                else
                {
                    v2 = hasSpace ? ("\"" + values[0] + "\"") : values[0];
                }
                var one = new CESType_DataFilterCondItem();
                // The field is looked up by the digits after 'F', so F12 asks std for field "12".
                one.FName = std.ListFld(k.Substring(1)).RealName;
                one.op = "=";
                one.v = v2;
                one.BaseType = (ESEnum.CESEnum_BaseType)std.ListFld(k.Substring(1)).BaseType;
                ret.CondList.Add(one);
            }
            return ret;

        }
        /// <summary>
        /// Parses like ToGrpCond but without Singleline, producing &lt;conds&gt; with one
        /// &lt;cond&gt; holding f, op "=" and v per pair, in input order; repeated fields stay
        /// separate. A newline inside a value ends the parse. Empty text gives an empty string
        /// rather than an empty &lt;conds/&gt;.
        /// </summary>
        public static string ToGroupFilter(this string text)
        {
            if (string.IsNullOrEmpty(text)) { return ""; }
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("conds"));
            string reg = @"^(?<f>F\d+):(?<v>.*?)((?<n>,F\d+:)|$)";
            while (text.Length > 0)
            {
                var match = System.Text.RegularExpressions.Regex.Match(text, reg);
                if (!match.Success) { break; }
                var cond = doc.CreateElement("cond");
                cond.SetAttribute("f", match.Result("${f}"));
                cond.SetAttribute("op", "=");
                cond.SetAttribute("v", match.Result("${v}"));
                doc.DocumentElement.AppendChild(cond);
                if (!match.Groups[@"n"].Success) { break; }
                text = text.Substring(match.Groups["n"].Index + 1);
            }
            return doc.DocumentElement.OuterXml;
        }



        #endregion



        /// <summary>
        /// Points cSendMessage at the connection's server, port, proxy and database, then sends
        /// esop with stopSesIds and the logged-in user and session ids. Init runs before every
        /// send, so the target always follows the given connection.
        /// </summary>
        public static void SendESMsg(CESTypeConnState conn, ESEnum.CESEnum_IMesop esop = ESEnum.CESEnum_IMesop.CESIM_ExcuteOK, string wiId = "", string stopSesIds = "")
        {
            cSendMessage.Init(conn.server,conn.port,conn.proxy,conn.db);
            cSendMessage.SendESMsg(esop,"","","","","",stopSesIds,conn.loginInfo.userId,conn.loginInfo.sesId);
        }
        #endregion

        #region 计算md5

        /// <summary>
        /// [Excel] 计算md5
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="isMulti">true:路径为zip压缩包,按其中各文件内容计算</param>
        /// <returns></returns>
        public static string ComputeMd5(string path, bool isMulti = false)
        {
            // Hashes a single file, or, with isMulti, every file entry of a zip concatenated in
            // archive order; directory entries are skipped. An empty path, an empty file or a zip
            // with no file content gives an empty string; otherwise the result is 32 lowercase hex
            // characters.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            Byte[] data;
            using (var md5Hash = MD5.Create())
            {
                if (isMulti)
                {
                    ZipFile z = new ZipFile(path);
                    // All entry bytes are buffered in memory before hashing, so memory use grows
                    // with the archive's uncompressed size.
                    MemoryStream stream = new MemoryStream();
                    foreach(ZipEntry ze in z)
                    {
                        if (ze.IsFile)
                        {
                            int count = 0;
                            byte[] buffer = new byte[10240];
                            Stream ss = z.GetInputStream(ze);
                            while((count=ss.Read(buffer,0,buffer.Length))>0)
                            {
                                stream.Write(buffer, 0, count);
                            }
                            ss.Close();
                        }
                    }
                    z.Close();
                    if(stream.Length==0)
                    {
                        return string.Empty;
                    }
                    // Rewinds the buffer because ComputeHash reads from the current position,
                    // which is at the end after the writes.
                    stream.Position = 0;
                    data = md5Hash.ComputeHash(stream);
                    stream.Close();

                }
                else
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        if (fs.Length == 0)
                        {
                            return string.Empty;
                        }
                        data = md5Hash.ComputeHash(fs);
                        fs.Close();
                    }
                }
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < data.Length; ++i)
            {
                builder.Append(data[i].ToString("x2"));
            }
            return builder.ToString();
        }

        #endregion

        #region Es3020临时处理方法

        /// <summary>
        /// Parses a signed 32-bit ARGB integer and returns "#RRGGBB", dropping alpha: "16711680"
        /// (0xFF0000) gives "#FF0000", and "-16777216" (0xFF000000) gives "#000000". Empty or
        /// non-integer input gives "".
        /// </summary>
        public static string ToRgbString(this string val)
        {
            if (string.IsNullOrEmpty(val)) return "";
            var x = 0;
            var success = int.TryParse(val, out x);
            if (!success) return "";
            var color = Color.FromArgb(x);
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Creates the child in the parent's document and returns the parent, not the new child, so
        /// chained calls add siblings. A non-element node gives null and nothing is added.
        /// </summary>
        public static XmlNode AppendChild(this XmlNode node, string name, params NameValueParam<string, string>[] attrs)
        {
            var eleNode = node as XmlElement;
            if (eleNode == null) { return null; }
            var newNode = eleNode.OwnerDocument.CreateElement(name);
            if (attrs != null)
            {
                foreach (var item in attrs)
                {
                    newNode.SetAttribute(item.Name, item.Value);
                }
            }
            eleNode.AppendChild(newNode);
            return node;
        }


        /// <summary>
        /// 获取文件限制大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static long GetFileSizeLimit(string size)
        {
            // Converts a size such as "10M" or "512KB" to bytes in steps of 1024, so 10M gives 10
            // × 1024 × 1024 = 10485760. The trailing B is optional and the unit is
            // case-insensitive. The text between the digits and an optional B must be exactly K,
            // M, G or T, so "2 MB" and "1.5M" are taken as plain bytes (2 and 1). Empty or
            // digit-free text gives 0.
            long iSize = 0;
            if (!string.IsNullOrEmpty(size))
            {
                var r = Regex.Match(size, @"(?<v>\d+)(?<u>.*?)[Bb]?$");
                if (r.Success)
                {
                    iSize = long.Parse(r.Result("${v}"));
                    switch (r.Result("${u}").ToUpper())
                    {
                        case "K":
                            iSize = iSize * 1024;
                            break;
                        case "M":
                            iSize = iSize * 1024 * 1024;
                            break;
                        case "G":
                            iSize = iSize * 1024 * 1024 * 1024;
                            break;
                        case "T":
                            iSize = iSize * 1024 * 1024 * 1024 * 1024;
                            break;
                    }
                }
            }
            return iSize;
        }

        /// <summary>
        /// 压缩图片到指定大小
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="fileSizeLimit">文件限制大小</param>
        /// <param name="dftWidth">默认宽度</param>
        /// <returns>
        /// true压缩成功或不需要压缩
        /// false压缩失败，或压缩到某个阈值后仍超过指定大小
        /// </returns>
        public static bool CompressImage(string path, long fileSizeLimit, int dftWidth = 1080)
        {
            // Shrinks an image file in place until it fits within fileSizeLimit bytes. Only paths
            // ending in bmp, jpg, jpeg, png or gif, in any case, are accepted, and a limit of 0
            // means no limit. A file that needs shrinking is overwritten with JPEG bytes even
            // under a .png name.
            if (!Regex.IsMatch(path, @"(bmp|jpg|jpeg|png|gif)$", RegexOptions.IgnoreCase)) { return false; }
            if (fileSizeLimit == 0) { return true; }
            var fileSize = new FileInfo(path).Length;
            if (fileSize <= fileSizeLimit) { return true; }
            var ms = new MemoryStream();
            var oImage = Image.FromFile(path);
            int width = oImage.Width;
            int height = oImage.Height;
            var unit = (float)height / width;
            // Steps the width down by 20% at a time, never below dftWidth, keeping the aspect
            // ratio, and re-encodes each size as JPEG. From 4000 wide with dftWidth 1080 the
            // widths are 3200, 2560, 2048, 1638, 1310 and then 1080. The first size under the
            // limit is written over the file.
            while (width > dftWidth)
            {
                width = Math.Max((int)(width * 0.8), dftWidth);
                height = (int)(width * unit);
                var k = new Bitmap(width, height);
                var graphics = Graphics.FromImage(k);
                graphics.InterpolationMode = InterpolationMode.High;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.DrawImage(oImage, 0, 0, width, height);
                graphics.Flush();
                ms.SetLength(0);
                k.Save(ms, ImageFormat.Jpeg);
                graphics.Dispose();
                k.Dispose();
                if (ms.Length < fileSizeLimit)
                {
                    // The source image is disposed before writing because Image.FromFile keeps the
                    // file open.
                    oImage.Dispose();
                    ms.Save(path);
                    return true;
                }
            }
            oImage.Dispose();
            var ms2 = new MemoryStream();
            // The quality pass starts from the smallest resized JPEG, or from the original bytes
            // when the image was already no wider than dftWidth.
            if (ms.Length == 0)
            {
                using (var fs = File.OpenRead(path))
                {
                    fs.CopyTo(ms2);
                }
            }
            else
            {
                ms.WriteTo(ms2);
            }
            // Image.FromStream needs its stream open for the image's lifetime, so ms2 is disposed
            // only after oImage.
            oImage = Image.FromStream(ms2);
            var ici = GetEncoder(ImageFormat.Jpeg);
            var ep = System.Drawing.Imaging.Encoder.Quality;
            var eps = new EncoderParameters(1);
            long quality = 80;
            // fileSize still holds the original size, which is above the limit, so at least one
            // pass runs. Quality falls by 20% with flooring: 80, 64, 51, 40, 32, 25, 20, 16, 12,
            // 9, 7, 5, 4, 3, 2, 1, stopping after the pass at 1.
            while (fileSize > fileSizeLimit)
            {
                var ep1 = new EncoderParameter(ep, quality);
                eps.Param[0] = ep1;
                ms.SetLength(0);
                oImage.Save(ms, ici, eps);
                fileSize = ms.Length;
                if (quality <= 1) { break; }
                quality = (long)Math.Floor(quality * 0.8);
            }
            oImage.Dispose();
            ms2.Dispose();
            // The last encoding is written even when it is still too large; the return value tells
            // whether it fits.
            ms.Save(path);
            ms.Dispose();
            return fileSize <= fileSizeLimit;
        }

        /// <summary>
        /// 将内存流放到磁盘
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="path"></param>
        public static void Save(this MemoryStream ms, string path)
        {
            // Creates the target folder if needed. OpenOrCreate plus SetLength(0) truncates an
            // existing file, so no old bytes remain after shorter content. WriteTo copies the
            // whole buffer regardless of Position.
            if (!Directory.Exists(Path.GetDirectoryName(path))) { Directory.CreateDirectory(Path.GetDirectoryName(path)); }
            using (var fs = new FileStream(path, FileMode.OpenOrCreate))
            {
                fs.SetLength(0);
                ms.WriteTo(fs);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// 取图片编码器
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Returns the first codec whose FormatID equals the format's Guid, or null when none
            // does.
            var codecs = ImageCodecInfo.GetImageDecoders();
            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        #region 掩码
        /// <summary>
        /// 掩码
        /// </summary>
        /// <param name="txt">文本值</param>
        /// <param name="displength">可显示的文本长度</param>
        /// <param name="separator">分隔符，用于分割txt，只有与displength组合才有效</param>
        /// <returns></returns>
        public static string Mask(this string txt, int displength = 4, string separator = null)
        {
            // Keeps the last displength characters and replaces the rest with stars, so
            // "13812345678" gives "*******5678". Text no longer than displength shows one
            // character fewer than its length, so "abc" gives "*bc" and "a" gives "*".
            if (string.IsNullOrEmpty(txt)) { return txt; }
            //如果将掩码思想只用于空白分割，如一段字符串或者中文，当txtlist[i].Length< displength时，则全为*
            if (!string.IsNullOrEmpty(separator) && txt.IndexOf(separator) > -1)
            {
                // With a separator present, each piece is masked on its own with 4, not with
                // displength. "ab cd" split on a space gives "*b *d", and empty pieces stay empty.
                var arr = txt.Split(new string[] { separator }, StringSplitOptions.None);

                return string.Join(separator, arr.Select(t => t.Mask(4)));
            }
            if (txt.Length <= displength) { displength = txt.Length - 1; }
            return new string('*', txt.Length - displength) + txt.Substring(txt.Length - displength);
        }

        #endregion 	掩码end

        #region 统一设置数字格式转换不使用区域 （[PEB-3599]表格计算器上加ession设置转换成80必须是英文的逗号不然80，980变80980 >89必须是英文的逗号，不然出现编码启动错误>）

        /// <summary>
        /// 统一设置数字格式转换不使用区域 （[PEB-3599]表格计算器上加ession设置转换成80必须是英文的逗号不然80，980变80980 >89必须是英文的逗号，不然出现编码启动错误>）
        /// </summary>
        /// <returns></returns>
        public static NumberFormatInfo ChgDftNumberFormats(NumberFormatInfo fmt = null)
        {
            // Called without fmt, it swaps in the en-US number format and returns the previous
            // format when the current culture's currency decimal separator is not '.'; otherwise
            // it returns null and changes nothing. Called with fmt, it installs that format and
            // returns null. Callers pass the returned value back later to restore the old format,
            // and passing back null does nothing. Only the current thread is affected.
            NumberFormatInfo oldFmt = null;
            if (fmt == null && Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator != ".")
            {
                oldFmt = Thread.CurrentThread.CurrentCulture.NumberFormat;
                Thread.CurrentThread.CurrentCulture.NumberFormat = CultureInfo.CreateSpecificCulture("en-us").NumberFormat;
            }
            if (fmt != null) { Thread.CurrentThread.CurrentCulture.NumberFormat = fmt; }
            return oldFmt;
        }
        /// <summary>
        /// 将文本转换成数据(千分位为逗号,小数点为.)
        /// </summary>
        /// <param name="num"></param>
        /// <param name="dftVal"></param>
        /// <returns></returns>
        public static double ParseDftDouble(this string num, double dftVal = 0d)
        {
            // NumberStyles.Number allows a sign, thousands separators, a decimal point and
            // surrounding white space, but not exponents or currency symbols. So "1e3" gives
            // dftVal, as do null and empty text.
            if (double.TryParse(num, NumberStyles.Number, DftFormat.DftCulture, out double r))
            {
                return r;
            }
            return dftVal;
        }
        public static string DftDoubleString(this double num)
        {
            // Formats with the same DftFormat.DftCulture that ParseDftDouble reads, so the
            // separators match whatever the thread culture is.
            return num.ToString(DftFormat.DftCulture);
        }
        #endregion

        #endregion
    }
}
