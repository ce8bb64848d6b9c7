/*
 * Moves query field settings, cell formats and several small option lists between object form and
 * XML strings. QryFldParam converts to and from cESQryFld and passes its format through
 * DataFmtParam. DataFmtParam stores colors in XML as signed ARGB integers and hands them out as
 * '#RRGGBB' when read with rgbColor set. LinkCondParam, SortFldParam, ExpParamModel and the two
 * fill-manner dictionaries each pair a reader with a writer, and both must keep the same element
 * and attribute names for a round trip to work. The remaining classes are plain property holders
 * with no logic.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace GarsaLio.Models
{
    /// <summary>
    /// Flat form of a cESQryFld used on both sides of ToQryFld and FromQryFld. LinkType sits on the
    /// field here but on the link collection in cESQryFld.
    /// </summary>
    public class QryFldParam
    {
        public int FldId { get; set; }

        public string FldName { get; set; }

        public CESEnum_OrdType OrdType { get; set; }

        public Boolean IsGrp { get; set; }

        public Boolean IsFilter { get; set; }

        public Boolean Hidden { get; set; }

        public string Alias { get; set; }

        public int StdId { get; set; }

        public List<QryFldLinkParam> Links { get; set; }

        public DataFmtParam Fmt { get; set; }

        public Enum_LinkType LinkType { get; set; }

        /// <summary>
        /// Builds a cESQryFld for table dtId. When isSub is true, IsGrp is forced to false whatever
        /// this object holds. A null Fmt stores "" as DataFormat, which FromQryFld reads back as a
        /// null Fmt. The format goes through ToXmlString, so its colors must be in '#RRGGBB' or
        /// 'rgba(...)' form here.
        /// </summary>
        public cESQryFld ToQryFld(int dtId, bool isSub = false)
        {
            cESQryFld fld = new cESQryFld
            {
                DtId = dtId,
                FldId = this.FldId,
                FldName = this.FldName,
                OrdType = this.OrdType,
                IsFilter = this.IsFilter,
                Hidden = this.Hidden,
                Alias = this.Alias,
                StdId = this.StdId,
                IsGrp = isSub ? false : this.IsGrp,
                DataFormat = this.Fmt == null ? "" : this.Fmt.ToXmlString(),
                LinkType = this.LinkType
            };

            // A null Links list and null entries are skipped. Each remaining link is converted and
            // added to fld.FldLinks in list order.
            if (this.Links != null)
            {
                foreach (QryFldLinkParam v in this.Links)
                {
                    if (v != null) fld.FldLinks.Add(v.ToQryFldLink());
                }
            }

            return fld;
        }

        /// <summary>
        /// Reverse of ToQryFld. DataFormat is read with rgbColor true, so colors come back as
        /// '#RRGGBB', ready for ToQryFld again. Links is always a list here (empty when f has no
        /// links), and LinkType is taken from the FldLinks collection, not from f itself.
        /// </summary>
        public static QryFldParam FromQryFld(cESQryFld f)
        {
            QryFldParam p = new QryFldParam
            {
                Alias = f.Alias,
                FldId = f.FldId,
                FldName = f.FldName,
                Fmt = DataFmtParam.FromXmlString(f.DataFormat, true),
                Hidden = f.Hidden,
                IsFilter = f.IsFilter,
                IsGrp = f.IsGrp,
                Links = f.FldLinks.Select(t => QryFldLinkParam.FromQryFldLink(t)).ToList(),
                OrdType = f.OrdType,
                StdId = f.StdId,
                LinkType = f.FldLinks.LinkType
            };

            return p;
        }

    }

    /// <summary>
    /// One rule inside the cond element of a format. Op and Val are kept as plain strings; FullRow
    /// is written as "true" or "false" and compared case-insensitively when read.
    /// </summary>
    public class ConditionFmt
    {
        public string Op { set; get; }
        public string Val { set; get; }
        public string Color { set; get; }
        public string Bgcolor { set; get; }
        public Boolean FullRow { set; get; }
    }

    /// <summary>
    /// Cell format kept in XML as numeral, align, font and fill elements plus an optional cond
    /// list. The integer fields are written and read as the attributes class, digits, negative,
    /// dataType, timeType, level and font.
    /// </summary>
    public class DataFmtParam
    {
        public int Type { get; set; }
        public int Digits { get; set; }
        public Boolean Thousand { get; set; }
        public int Negative { get; set; }
        public int Date { get; set; }
        public int Time { get; set; }
        public string Custom { get; set; }
        public int Align { get; set; }
        public int Font { get; set; }
        /// <summary>
        /// Holds '#RRGGBB' after a read with rgbColor, raw ARGB integer text after a read without
        /// it, or "". ToXmlString only converts the '#' and 'rgba(' forms, so a value left as
        /// integer text is written as 0.
        /// </summary>
        public string Color { get; set; }
        public string Bgcolor { get; set; }
        public List<ConditionFmt> Conds { get; set; }

        /// <summary>
        /// Returns null for null or empty input; malformed XML throws from LoadXml. Each section is
        /// read only if its element exists, taking the first match anywhere in the document via //.
        /// A missing section leaves its defaults: 0 for ints, null for strings and a null Conds.
        /// </summary>
        public static DataFmtParam FromXmlString(string _xml, Boolean rgbColor = false)
        {
            if (string.IsNullOrEmpty(_xml)) return null;

            DataFmtParam p = new DataFmtParam();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(_xml);
            XmlElement xe = (XmlElement)xmlDoc.SelectSingleNode("//numeral");

            if (xe != null)
            {
                // Every numeric attribute of numeral must be present and an integer. A missing
                // attribute comes back as "", and int.Parse then throws FormatException.
                p.Type = int.Parse(xe.GetAttribute("class"));
                p.Digits = int.Parse(xe.GetAttribute("digits"));
                p.Thousand = xe.GetAttribute("thousand") == "1";
                p.Negative = int.Parse(xe.GetAttribute("negative"));
                p.Date = int.Parse(xe.GetAttribute("dataType"));
                p.Time = int.Parse(xe.GetAttribute("timeType"));
                p.Custom = xe.GetAttribute("customType");
            }

            xe = (XmlElement)xmlDoc.SelectSingleNode("//align");
            if (xe != null)
            {
                p.Align = int.Parse(xe.GetAttribute("level"));
            }

            xe = (XmlElement)xmlDoc.SelectSingleNode("//font");
            if (xe != null)
            {
                p.Font = int.Parse(xe.GetAttribute("font"));
                p.Color = xe.GetAttribute("color");
                // Clearing first matters because ToRgbString("0") would give '#000000' (black).
                // Worked example with rgbColor true: stored "-65536" becomes "#FF0000", and stored
                // "0" becomes "".
                if (p.Color == "0") p.Color = "";//清除word中的默认颜色
                if (rgbColor) p.Color = ToRgbString(p.Color);
            }


            xe = (XmlElement)xmlDoc.SelectSingleNode("//fill");
            if (xe != null)
            {
                p.Bgcolor = xe.GetAttribute("bgcolor");
                if (p.Bgcolor == "0") p.Bgcolor = "";
                if (rgbColor) p.Bgcolor = ToRgbString(p.Bgcolor);
            }


            // Each child node of cond becomes a ConditionFmt, in document order. Colors are
            // converted only when rgbColor is set, and an empty color stays "" because ToRgbString
            // returns "" for empty input.
            xe = (XmlElement)xmlDoc.SelectSingleNode("//cond");
            if (xe != null)
            {
                p.Conds = new List<ConditionFmt>();
                foreach (XmlNode condItemNode in xe.ChildNodes)
                {
                    ConditionFmt cfmt = new ConditionFmt();
                    cfmt.Op = Util.GetAttribute(condItemNode, "op");
                    cfmt.Val = Util.GetAttribute(condItemNode, "val");
                    cfmt.Color = rgbColor ? ToRgbString(Util.GetAttribute(condItemNode, "color")) : Util.GetAttribute(condItemNode, "color");
                    cfmt.Bgcolor = rgbColor ? ToRgbString(Util.GetAttribute(condItemNode, "bgcolor")) : Util.GetAttribute(condItemNode, "bgcolor");
                    cfmt.FullRow = Util.GetAttribute(condItemNode, "row").ToUpper() == "TRUE";

                    p.Conds.Add(cfmt);
                }
            }

            return p;
        }

        /// <summary>
        /// Always writes numeral, align, font and fill, even when they hold defaults, and writes
        /// cond only when Conds has items. The result is a root element with no XML declaration. A
        /// color of "" goes through FromRgbString as 0 and is written "0", which FromXmlString
        /// turns back into "".
        /// </summary>
        public string ToXmlString()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));


            XmlElement xe = doc.CreateElement("numeral");
            xe.SetAttribute("class", this.Type.ToString());
            xe.SetAttribute("digits", this.Digits.ToString());
            xe.SetAttribute("thousand", this.Thousand ? "1" : "0");
            xe.SetAttribute("negative", this.Negative.ToString());
            xe.SetAttribute("dataType", this.Date.ToString());
            xe.SetAttribute("timeType", this.Time.ToString());
            xe.SetAttribute("customType", this.Custom);

            doc.DocumentElement.AppendChild(xe);

            xe = doc.CreateElement("align");
            xe.SetAttribute("level", this.Align.ToString());
            doc.DocumentElement.AppendChild(xe);

            xe = doc.CreateElement("font");
            xe.SetAttribute("font", this.Font.ToString());
            // Example: "#FF0000" gives FromArgb(255,0,0) with alpha 255, and ToArgb returns
            // -65536, so the attribute is "-65536".
            xe.SetAttribute("color", DataFmtParam.FromRgbString(this.Color).ToString());
            doc.DocumentElement.AppendChild(xe);

            xe = doc.CreateElement("fill");
            xe.SetAttribute("bgcolor", DataFmtParam.FromRgbString(this.Bgcolor).ToString());
            doc.DocumentElement.AppendChild(xe);

            if (this.Conds != null && this.Conds.Count > 0)
            {
                xe = doc.CreateElement("cond");
                foreach (ConditionFmt c in this.Conds)
                {
                    XmlElement xitem = doc.CreateElement("item");
                    xitem.SetAttribute("op", c.Op);
                    xitem.SetAttribute("val", c.Val);
                    // Empty condition colors are written as "" rather than "0", and they read back
                    // as "" with or without rgbColor.
                    xitem.SetAttribute("color", string.IsNullOrEmpty(c.Color) ? "" : DataFmtParam.FromRgbString(c.Color).ToString());
                    xitem.SetAttribute("bgcolor", string.IsNullOrEmpty(c.Bgcolor) ? "" : DataFmtParam.FromRgbString(c.Bgcolor).ToString());
                    // bool.ToString gives "True" or "False". Lowering it yields "true" or "false",
                    // which FromXmlString matches with ToUpper() == "TRUE".
                    xitem.SetAttribute("row", c.FullRow.ToString().ToLower());

                    xe.AppendChild(xitem);

                }

                doc.DocumentElement.AppendChild(xe);
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// Converts a color string to a signed ARGB integer. Null, empty or any text not starting
        /// with '#' or 'rgba(' returns 0.
        /// </summary>
        public static int FromRgbString(string val)
        {
            if (string.IsNullOrEmpty(val)) return 0;
            // Reads exactly six hex digits after '#' and ignores anything beyond them; alpha is
            // always 255. For example, "#1E90FF" gives 30, 144, 255. A string shorter than seven
            // characters makes Substring throw.
            if (val.StartsWith("#"))
            {
                Color color = System.Drawing.Color.FromArgb(
                    Int32.Parse(val.Substring(1, 2), System.Globalization.NumberStyles.HexNumber),
                    Int32.Parse(val.Substring(3, 2), System.Globalization.NumberStyles.HexNumber),
                    Int32.Parse(val.Substring(5, 2), System.Globalization.NumberStyles.HexNumber));
                return color.ToArgb();
            }
            else if (val.StartsWith("rgba("))
            {
                // Trims, drops the "rgba(" prefix and the final character, then splits on commas.
                // Example: "rgba(10,20,30,0.5)" gives R 10, G 20, B 30 and alpha (int)(0.5*255) =
                // 127. Fewer than four parts makes the index throw.
                val = val.Trim().Substring(5);
                string[] vals = val.Substring(0, val.Length - 1).Split(',');

                Color color = System.Drawing.Color.FromArgb(
                    (int)(float.Parse(vals[3]) * 255),
                    int.Parse(vals[0]),
                    int.Parse(vals[1]),
                    int.Parse(vals[2]));
                return color.ToArgb();
            }

            return 0;
        }

        /// <summary>
        /// Returns "" for empty or non-integer input. The alpha byte is dropped, so a color written
        /// from "rgba(10,20,30,0.5)" reads back as "#0A141E".
        /// </summary>
        public static string ToRgbString(string val)
        {
            if (string.IsNullOrEmpty(val)) return "";
            int ival = 0;
            if (!int.TryParse(val, out ival))
                return "";
            Color color = System.Drawing.Color.FromArgb(ival);
            return string.Concat("#", color.R.ToString("X2"), color.G.ToString("X2"), color.B.ToString("X2"));
        }
    }

    public class AuthModel
    {
        /// <summary>
        /// 授权对象id标记
        /// </summary>
        public int AuthBy { get; set; }
        /// <summary>
        /// 用户/部门/角色/超级用户/执行程序h
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户其所属部门ID
        /// </summary>
        public string DeptIds { get; set; }
        /// <summary>
        ///用户其所属部门名称 
        /// </summary>
        public string DeptNames { get; set; }
    }
    public class WordTmpAuthModel : AuthModel
    {
        /// <summary>
        /// 报表创建/管理
        /// </summary>
        public bool CreateWord { get; set; }
        /// <summary>
        /// 数据管理
        /// </summary>
        public bool D { get; set; }
    }
    public class DesignerModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>
    /// Repeats the five properties of AuthModel instead of deriving from it and adds Prt and
    /// Export, so code typed to AuthModel cannot take this class.
    /// </summary>
    public class QryAuthModel
    {
        /// <summary>
        /// 授权对象id标记
        /// </summary>
        public int AuthBy { get; set; }
        /// <summary>
        /// 用户/部门/角色/普通用户
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户其所属部门ID
        /// </summary>
        public string DeptIds { get; set; }
        /// <summary>
        ///用户其所属部门名称 
        /// </summary>
        public string DeptNames { get; set; }
        /// <summary>
        /// 打印权限
        /// </summary>
        public bool Prt { get; set; }
        /// <summary>
        /// 导出权限
        /// </summary>
        public bool Export { get; set; }
    }
    /// <summary>
    /// Same shape as DesignerModel, but a separate type that is not convertible to it.
    /// </summary>
    public class QryDesignerModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

	public class ViewFldParam
    {
        public string Expr { get; set; }
        public string Name { get; set; }
        public string Name_0 { get; set; }
        public int BaseType { get; set; }
    }

    public class LinkCondParam
    {
        public string Left { get; set; }

        public string Right { get; set; }

        public string Op { get; set; }

        /// <summary>
        /// Null or empty input gives an empty list, and the root element's name is not checked.
        /// Every child of the root must carry left, right and op; a missing attribute yields null
        /// from Attributes[...], and .Value then throws.
        /// </summary>
        public static List<LinkCondParam> FromXml(string xml)
        {
            List<LinkCondParam> list = new List<LinkCondParam>();
            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode xe in doc.DocumentElement)
                {
                    LinkCondParam p = new LinkCondParam {Left = xe.Attributes["left"].Value, Right = xe.Attributes["right"].Value, Op = xe.Attributes["op"].Value};
                    list.Add(p);
                }
            }

            return list;
        }

        /// <summary>
        /// A null or empty list gives "". Otherwise the output has the form &lt;joins&gt;&lt;join
        /// left=".." op=".." right=".." /&gt;...&lt;/joins&gt;, taken from the document's InnerXml
        /// with no declaration.
        /// </summary>
        public static string ToXml(List<LinkCondParam> list)
        {
            string xml = "";
            if (list != null && list.Count > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("joins"));
                foreach (LinkCondParam p in list)
                {
                    XmlElement xe = doc.CreateElement("join");
                    xe.SetAttribute("left", p.Left);
                    xe.SetAttribute("op", p.Op);
                    xe.SetAttribute("right", p.Right);
                    doc.DocumentElement.AppendChild(xe);
                }

                xml = doc.InnerXml;
            }

            return xml;
        }
    }

    public class SortFldParam
    {
        public string Fld { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// desc="1" maps to "desc"; any other value, including a missing attribute, maps to "asc".
        /// </summary>
        public static List<SortFldParam> FromXml(string xml)
        {
            List<SortFldParam> list = new List<SortFldParam>();
            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode xe in doc.DocumentElement)
                {
                    SortFldParam p = new SortFldParam
                                                        {
                                                            Fld = Util.GetAttribute(xe, "fld"),
                                                            Type = Util.GetAttribute(xe, "desc") == "1" ? "desc" : "asc"
                                                        };
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// Entries with a blank Fld are skipped. Only a Type of exactly "desc" writes desc="1";
        /// "DESC" or anything else is written without it and reads back as "asc".
        /// </summary>
        public static string ToXml(List<SortFldParam> list)
        {
            string xml = "";
            if (list != null && list.Count > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("sorts"));

                foreach (SortFldParam p in list)
                {
                    if (string.IsNullOrEmpty(p.Fld)) continue;
                    XmlElement xe = doc.CreateElement("sort");
                    xe.SetAttribute("fld", p.Fld);
                    if (p.Type == "desc") xe.SetAttribute("desc", "1");
                    doc.DocumentElement.AppendChild(xe);
                }

                // When every entry was skipped, this returns "" instead of an empty sorts element,
                // so FromXml yields an empty list either way.
                if (doc.DocumentElement.ChildNodes.Count == 0) return "";

                xml = doc.InnerXml;
            }

            return xml;
        }
    }

    public class StdTreeItemParam
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Parent { get; set; }

        public List<StdTreeItemParam> Children { get; set; }
    }

    public class StdTreeGradeFldParam
    {
        public int FldId { get; set; }
        public string FldName { get; set; }
        public CESEnum_OrdType OrdType { get; set; }
    }

    public class StdListFldParam
    {
        public int FldId { get; set; }
        public string FldName { get; set; }
        public CESEnum_OrdType OrdType { get; set; }
        public Boolean Hidden { get; set; }
        public Boolean IsReturnText { get; set; }
        public string DispName { get; set; }
        public Boolean DispTotal { get; set; }
        public Boolean IsGrp { get; set; }
        public string TreeName { get; set; }
        public int TreeFldId { get; set; }
        public int TreeId { get; set; }

        /// <summary>
        /// Copies field by field from CESType_ListFld with no conversion, so a property added to
        /// one side must also be added here.
        /// </summary>
        public static StdListFldParam Parse(CESType_ListFld fld)
        {
            StdListFldParam p = new StdListFldParam
            {
                FldId = fld.FldId,
                FldName = fld.FldName,
                OrdType = fld.OrdType,
                Hidden = fld.Hidden,
                IsReturnText = fld.IsReturnText,
                DispName = fld.DispName,
                DispTotal = fld.DispTotal,
                IsGrp = fld.IsGrp,
                TreeId = fld.TreeId,
                TreeFldId = fld.TreeFldId,
                TreeName = fld.TreeName
            };
            return p;
        }
    }
    public class ValSetParam
    {
        public string Val { get; set; }
        public int Id { get; set; }
    }

    /// <summary>
    /// Generic pair used in XmlDataOption both for id/ordType integer pairs and for attribute
    /// name/value strings.
    /// </summary>
    public class NameValueParam<T1, T2>
    {
        public NameValueParam()
        {

        }
        public NameValueParam(T1 name, T2 value)
        {
            Name = name;
            Value = value;
        }

        public T1 Name { set; get; }
        public T2 Value { set; get; }
    }

    public class DsParam
    {
        public int DsType { get; set; }
        public int DtId { get; set; }
        public string DtName { get; set; }
        public string DtFilter { get; set; }
        public string DtFilterSpec { get; set; }
        public Boolean UseIsNull { get; set; }
        public Boolean IsDistinct { get; set; }
        public string Alias { get; set; }
        public string LabelColorHtml { get; set; }
    }

    public class DeleteStdParam
    {
        public int Id { get; set; }
        public CESEnum_StdType Type { get; set; }
    }

    public class IdPartParam
    {
        public CESEnum_IdPartType PartType { get; set; }
        public string FixText { get; set; }
        public CESEnum_IdSysVar SysVar { get; set; }
        public CESEnum_YmdStyle YmdStyle { get; set; }
        public int NumLen { get; set; }
        public int PartId { get; set; }
    }

    /// <summary>
    /// Items maps each option name to a type code "1", "2" or "3"; the syntax attribute in XML
    /// carries these as the letters S, D and N. The constructor makes Items empty so both FromXml
    /// and ToXml can use it directly.
    /// </summary>
    public class ExpParamModel
    {
        public ExpParamModel()
        {
            Items = new Dictionary<string, string>();
        }

        public string Name { get; set; }

        public Dictionary<string, string> Items { get; set; }
        /// <summary>
        /// 从xml获得对象
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static ExpParamModel FromXml(string xml)
        {
            // Null or empty input returns null, not an empty model.
            if (string.IsNullOrEmpty(xml)) return null;
            ExpParamModel model = new ExpParamModel();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The whole name attribute must be wrapped in angle brackets, which is the form ToXml
            // writes; "<Sales>" gives "Sales".
            model.Name = System.Text.RegularExpressions.Regex.Match(doc.DocumentElement.GetAttribute("name"), @"^\<(?<t>.*?)\>$").Result("${t}");
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // The code comes from the single-character "[X]" at the end of syntax, so
                // "Sales.amount[N]" gives "3". Any letter other than S, N or D keeps the default
                // "1". A duplicate option name makes Dictionary.Add throw.
                string t = "1";
                switch (System.Text.RegularExpressions.Regex.Match(Util.GetAttribute(node, "syntax"), @"\[(?<t>\w)\]$").Result("${t}"))
                {
                    case "S":
                        t = "1";
                        break;
                    case "N":
                        t = "3";
                        break;
                    case "D":
                        t = "2";
                        break;
                }

                model.Items.Add(Util.GetAttribute(node, "name"), t);
            }

            return model;
        }

        /// <summary>
        /// Builds a type element that is never attached to doc and returns its markup. For example,
        /// Name "Sales" with Items {amount: "3"} yields key "/&lt;Sales&gt;/" and an option with
        /// syntax "Sales.amount[N]". The flag attribute is always "3".
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xe = doc.CreateElement("type");
            xe.SetAttribute("name", "<" + Name + ">");
            xe.SetAttribute("key", "/<" + Name + ">/");
            xe.SetAttribute("flag", "3");
            foreach (string k in Items.Keys)
            {
                XmlElement xe0 = doc.CreateElement("option");
                xe0.SetAttribute("name", k);
                string tp = Items[k];
                // Writing maps 2 to D and 3 to N, as reading does; other codes are written as they
                // stand.
                switch (Items[k])
                {
                    case "1":
                        tp = "S";
                        break;
                    case "2":
                        tp = "D";
                        break;
                    case "3":
                        tp = "N";
                        break;
                }

                xe0.SetAttribute("syntax", Name + "." + k + "[" + tp + "]");
                xe.AppendChild(xe0);
            }

            return xe.OuterXml;
        }
    }

    /// <summary>
    /// Dictionary from variable name to text, stored as &lt;vars&gt;&lt;var
    /// name=".."&gt;text&lt;/var&gt;&lt;/vars&gt;.
    /// </summary>
    public class SmQryFillMannerModel : Dictionary<string, string>
    {
        /// <summary>
        /// 从xml获得对象
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static SmQryFillMannerModel FromXml(string xml)
        {
            // Null or empty input returns null. The root element's name is not checked. Each
            // child's name attribute becomes a key and its inner text the value, and a duplicate
            // name makes Add throw.
            if (string.IsNullOrEmpty(xml)) return null;
            SmQryFillMannerModel model = new SmQryFillMannerModel();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                model.Add(Util.GetAttribute(node, "name"), node.InnerText);
            }

            return model;
        }

        /// <summary>
        /// Elements follow dictionary enumeration order. Values are set as inner text, so markup
        /// characters in a value are escaped and read back as text.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xe = doc.CreateElement("vars");
            foreach (string key in this.Keys)
            {
                XmlElement xei = doc.CreateElement("var");
                xei.SetAttribute("name", key);
                xei.InnerText = this[key];

                xe.AppendChild(xei);
            }

            return xe.OuterXml;
        }
    }

    public class WordTmpTblModel
    {
        // 主体数据对象，用于报表模型定义，报表调用
        public int Id {get; set;}
        public int RttId { get; set; }
        public string Name {get; set;}
        public CESEnum_TabStyle Style{get; set;}
        public List<WordTmpFldModel> Flds{get; set;}
        /// <summary>
        /// 主体数据自动生成的范围表是否已被创建
        /// </summary>
        public Boolean Created { get; set; }
        /// <summary>
        /// 对应的word中的分区名（自动从word中获得一次,用于定位范围表的范围）
        /// </summary>
        public string PartName { get; set; }
        /// <summary>
        /// Flds starts as an empty list, so callers can add fields without a null check.
        /// </summary>
        public WordTmpTblModel()
        {
            Flds = new List<WordTmpFldModel>();
        }
    }
    //主体数据项对象，用于word主体数据项设计
    public class WordTmpFldModel
    {
        public int Id { get; set; }
        public int RtfId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string StdName { get; set; }
        public int StdId { get; set; }
        public CESEnum_StdType StdType { get; set; }
        //常规
        /// <summary>
        /// 隐藏
        /// </summary>
        public Boolean Hidden { get; set; }
        /// <summary>
        /// 单元格式
        /// </summary>
        public string DataFormat { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        public CESEnum_BaseType BaseType { get; set; }
        public string ListFill { get; set; }
        public Boolean DFApplyToStdList { get; set; }
    }
    //变量控制项对象，用于word变量控制项设计
    public class WordTmpParamModel
    {
        public int Id { get; set; }//参数ID
        public string Name { get; set; }//变量名
        public int Type { get; set; } // 0主表，1系统变量
        public string StdName { get; set; }
        public int StdId { get; set; }//参数样式
        /// <summary>
        /// 多选
        /// </summary>
        public Boolean Multi { get; set; }
        /// <summary>
        /// 控制项说明
        /// </summary>
        public string Desc { get; set; }
        public string ListFill { get; set; }
    }
    public class RuleFillModel
    {
        public int FldId { get; set; }//数据项ID
        public string FldName { get; set; }//数据项名称
        public int Type { get; set; }//0:Stat;1:Param;99:纯文本
        public string Exp { get; set; }
        public int Op { get; set; }
        public int Ord { get; set; }
        public Boolean Lock { get; set; }
    }

    /// <summary>
    /// A dictionary of name/text entries plus working fields. Only the entries take part in ToXml
    /// and FromXml; none of the fields are stored.
    /// </summary>
    public class WordTmpFillMannerModel : Dictionary<string, string>
    {
        public string FldName = "";
        public string Expr = "";
        public string PicType = "";
        /// <summary>
        /// 用于传递需要返回的字段的位置
        /// </summary>
        public CESEnum_SpecialBaseType SpecialBaseType = CESEnum_SpecialBaseType.MAX_VALUE;
        public int RtfIdDest;
        public Enum_RuleFillOp Op;
        public CESEnum_OrdType Ord;
        public int Num;
        public Boolean Locked;
        public CESEnum_BaseType BaseType;
        public int HeadMark;
        public int SheetId;
        /// <summary>
        /// Internal, so visible only inside this assembly, and never written to XML.
        /// </summary>
        internal string FinalSql = "";
        internal Boolean HasGrpFunc;

        /// <summary>
        /// Reads the same vars/var layout as SmQryFillMannerModel.FromXml and returns that type,
        /// carrying only the name/text pairs. Null or empty input returns null.
        /// </summary>
        public static SmQryFillMannerModel FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            SmQryFillMannerModel model = new SmQryFillMannerModel();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                model.Add(Util.GetAttribute(node, "name"), node.InnerText);
            }

            return model;
        }

        /// <summary>
        /// Writes only the dictionary entries, in the vars/var layout that FromXml reads.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xe = doc.CreateElement("vars");
            foreach (string key in this.Keys)
            {
                XmlElement xei = doc.CreateElement("var");
                xei.SetAttribute("name", key);
                xei.InnerText = this[key];

                xe.AppendChild(xei);
            }

            return xe.OuterXml;
        }
    }

    public class DsTableParam
    {
        public int TblId { get; set; }
        public string TblName { get; set; }
        public string Scheme { get; set; }
        public string Type { get; set; }
        public string Disp { get; set; }
    }
}
