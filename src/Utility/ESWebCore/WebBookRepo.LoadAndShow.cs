/*
 * Turns a template XML and the book's stored records into what a web page needs to render a
 * workbook. LoadTpRoot must run first: it parses the template into the element fields that
 * MakeSheetInfo, GetMaxRowCol, GetMaxRngOfMerged and MakeCssInfo query, and it builds the formats
 * and the calculator. MakeSheetInfo fills m_oXlBookData.sheets with sizes, row heights, column
 * widths and merged bounds. MakeArrv then sizes the cell grid from those sheets, fills it through
 * Update (table data, formulas, validation, format conditions), and finally adds chart entries and
 * exports chart images. The state all of these share is m_oXlBookData, which holds sheets, cells
 * and style lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarsaLio.Models;
using Newtonsoft.Json;

namespace GarsaLio.Utility.ESWebCore
{
    public partial class WebBookRepo : ESBaseObj
    {
        #region LoadTpRoot
        /// <summary>
        /// 显示的格式串
        /// </summary>
        void LoadTpRoot(string tpRootXml)
        {
            // LoadXml throws on malformed input, so nothing below runs for a bad template.
            XmlDocument moXmlTpDoc = new XmlDocument();
            moXmlTpDoc.LoadXml(tpRootXml);
            moTpRoot = moXmlTpDoc.DocumentElement;
            // The template must have a WebContent child, because the lookups below dereference it
            // directly. The cs, bk, css and other children may come back null; MakeCssInfo
            // tolerates a null css, but MakeSheetInfo loops over moBkRoot and GetMaxRngOfMerged
            // queries moCsRoot with no check.
            moWebContentRoot = (XmlElement)moTpRoot.SelectSingleNode("./WebContent");
            moCsRoot = (XmlElement)moWebContentRoot.SelectSingleNode("cs");
            moBkRoot = (XmlElement)moWebContentRoot.SelectSingleNode("bk");
            moCssRoot = (XmlElement)moWebContentRoot.SelectSingleNode("css");
            moOptions = (XmlElement)moWebContentRoot.SelectSingleNode("options");
            moChartsRoot = (XmlElement)moWebContentRoot.SelectSingleNode("charts");
            moStsRoot = (XmlElement)moWebContentRoot.SelectSingleNode("sts");
            moTsNode = (XmlElement)moTpRoot.SelectSingleNode("./ts");
            // On a cache hit the sheet list is not rebuilt here; the cached TpXml and sts JSON are
            // reused.
            if (this.thisBook.TpXml != tpRootXml) //只在第一次或者模版更新后计算一次，否则计算几十次
            {
                this.MakeSheetInfo();
                thisBook.TpXml = TpXml; //更新了TpXml，需要保存，下次打开就不用算了
                // Newtonsoft writes XML attributes as "@name" keys; removing the quote-then-@ pair
                // gives plain keys, so {"@fmt":"x"} becomes {"fmt":"x"}.
                thisBook.StsXmlToJson = JsonConvert.SerializeXmlNode(moStsRoot).Replace("\"@", "\"");
            }
            moFormat = new ESFormat(moStsRoot);
            // The recordset is disposed as soon as the ESFormat constructor has read it.
            using (CLDBCommon.IESRecordset oRs = WebContentHelper.GetIfsts(this.m_oLocalDba, thisBook.kk))
            {
                moIfFormat = new ESFormat(oRs);
            }

            m_hAllFormula = WebContentHelper.GetAllFormula(m_oLocalDba, thisBook.kk);
            // The calculator receives the template root, the cell grid and both formats by
            // reference, so all of them must be set before this line.
            moCalculator = new ESCalculator(ref this.moTpRoot, ref this.m_oXlBookData.cells, ref this.moFormat, ref this.moIfFormat, this.m_oXlBookData.sheets, this.m_oPushResult, this.m_hAllFormula);
            this.GetTables();
        }

        /// <summary>
        /// Reads "xl" style nodes into m_oXlBookData.cssLst keyed by id and maps each listed field
        /// number to that style id in hFldsCss. It then reads fonts and borders into their own
        /// lists. A book without a css node adds nothing.
        /// </summary>
        void MakeCssInfo(Dictionary<int, string> hFldsCss)
        {
            if (moCssRoot == null)
            {
                return;
            }
            cssXl cssNd;
            string ndId;
            int fldNo;
            string[] lst;
            // Only children named xl are handled here, so the fonts and borders nodes are skipped
            // in this loop and read below. The foreach casts each child to XmlElement, so this
            // node must contain only elements.
            foreach (XmlElement cssNode in moCssRoot.ChildNodes)
            {
                if (cssNode.Name == "xl")
                {
                    // wrapText starts at 0, and the aw attribute sets it to 1 only for the exact
                    // value "1".
                    cssNd = new cssXl { wrapText = 0 };
                    if (cssNode.HasAttribute("border"))
                    {
                        cssNd.border = cssNode.GetAttribute("border");
                    }
                    if (cssNode.HasAttribute("fontid"))
                    {
                        cssNd.fontid = cssNode.GetAttribute("fontid");
                    }
                    if (cssNode.HasAttribute("aw"))
                    {
                        cssNd.wrapText = cssNode.GetAttribute("aw") == "1" ? 1 : 0;
                    }
                    if (cssNode.HasAttribute("align"))
                    {
                        cssNd.align = cssNode.GetAttribute("align");
                    }
                    if (cssNode.HasAttribute("color"))
                    {
                        cssNd.color = cssNode.GetAttribute("color");
                    }
                    if (cssNode.HasAttribute("color_RGB"))
                    {
                        cssNd.color_RGB = cssNode.GetAttribute("color_RGB");
                    }
                    if (cssNode.HasAttribute("shrinkToFit"))
                    {
                        cssNd.shrinkToFit = cssNode.GetAttribute("shrinkToFit") == "1" ? 1 : 0;
                    }

                    ndId = cssNode.GetAttribute("id");
                    // Dictionary.Add throws on a duplicate style id, and a missing id attribute
                    // gives an empty-string key.
                    m_oXlBookData.cssLst.Add(ndId, cssNd);
                    if (cssNode.HasAttribute("flds"))
                    {
                        lst = cssNode.GetAttribute("flds").Split(',');
                        foreach(string fld in lst)
                        {
                            // For flds="7,12", fields 7 and 12 both map to this style. A
                            // non-numeric entry parses to 0, and a field number listed under two
                            // styles makes Add throw.
                            Int32.TryParse(fld, out fldNo);
                            hFldsCss.Add(fldNo, ndId);
                        }
                    }
                }
            }

            XmlElement fonts = (XmlElement)moCssRoot.SelectSingleNode("fonts");
            if (fonts != null)
            {
                cssfont fontD;
                foreach (XmlElement node in fonts.ChildNodes)
                {
                    fontD = new cssfont();
                    if (node.HasAttribute("name"))
                    {
                        fontD.name = node.GetAttribute("name");
                    }
                    if (node.HasAttribute("size"))
                    {
                        fontD.size = GetFontSize(node.GetAttribute("size"));
                    }
                    if (node.HasAttribute("color"))
                    {
                        fontD.color = node.GetAttribute("color");
                    }
                    if (node.HasAttribute("color_RGB"))
                    {
                        fontD.color_RGB = node.GetAttribute("color_RGB");
                    }
                    if (node.HasAttribute("style"))
                    {
                        fontD.style = node.GetAttribute("style");
                    }

                    m_oXlBookData.cssFonts.Add(node.GetAttribute("id"), fontD);
                }
            }

            XmlElement borders = (XmlElement)moCssRoot.SelectSingleNode("borders");
            if (borders != null)
            {
                cssborder borderD;
                foreach (XmlElement borderNode in borders.ChildNodes)
                {
                    borderD = new cssborder();
                    if (borderNode.HasAttribute("style"))
                    {
                        // TryParse writes straight into the field and leaves 0 when the text is
                        // missing or not an integer.
                        Int32.TryParse(borderNode.GetAttribute("style"), out borderD.style);
                    }
                    if (borderNode.HasAttribute("weight"))
                    {
                        Int32.TryParse(borderNode.GetAttribute("weight"), out borderD.weight);
                    }
                    if (borderNode.HasAttribute("color"))
                    {
                        borderD.color = borderNode.GetAttribute("color");
                    }
                    if (borderNode.HasAttribute("color_RGB"))
                    {
                        borderD.color_RGB = borderNode.GetAttribute("color_RGB");
                    }
                    m_oXlBookData.cssBorders.Add(borderNode.GetAttribute("id"), borderD);
                }
            }
        }

        /// <summary>
        /// Converts a point size to pixels. Values not ending in "pt", such as "14px", come back
        /// unchanged. For "12pt", the suffix is cut to give "12", Pt2Px converts it, and the
        /// rounded result gets "px" appended. Unparsable digits become 0 before conversion.
        /// </summary>
        private string GetFontSize(string fontSize)
        {
            if (!fontSize.EndsWith("pt"))
            {
                return fontSize;
            }
            string v = fontSize.Substring(0, fontSize.Length - 2);
            double d = 0;
            Double.TryParse(v, out d);
            return Math.Round(base.Pt2Px(d)) + "px";
        }
        #endregion

        #region 取 case_FillProp 字段的原始值 无论是否可用字段
        /// <summary>
        /// Reads the first Rt_FillProp row for this RtId and TId. Column 1 is returned, and column
        /// 4 is written to the ref parameter. With no row, the result is "" and the ref parameter
        /// keeps its incoming value.
        /// </summary>
        private String case_FillPropFromLocal_(String rtId, int tId, ref String fldIdsHasAutoIdBeforeSave)
        {
            String propInfo = "";
            cESParams p = new cESParams();
            p.SetText(0, "RtId", rtId);
            p.SetInt(1, "TId", tId);

            using (CLDBCommon.IESRecordset oRs = m_oLocalDba.SelectTable("Rt_FillProp", "*", p))
            {
                if (!oRs.eof)
                {
                    propInfo = oRs.get_fieldsText(1);
                    fldIdsHasAutoIdBeforeSave = oRs.get_fieldsText(4);
                }
            }
            return propInfo;
        }
        #endregion

        /// <summary>
        /// Evaluates every sheet's format conditions through the calculator, skipping admin and the
        /// two single-page login types.
        /// </summary>
        void calFormatConditions_All()
        {
            //管理员登录除外
            if (m_conn.loginInfo.loginType == CESEnum_LoginType.admin || m_conn.loginInfo.loginType == CESEnum_LoginType.SinglePageSys || m_conn.loginInfo.loginType == CESEnum_LoginType.SinglePageUser)
            {
                return;
            }

            // One change dictionary is shared across all sheets, so each sheet's calculation adds
            // to the same collection.
            Dictionary<string, Dictionary<string, object>> arrChanges = new Dictionary<string, Dictionary<string, object>>();
            Dictionary<string, ESWebFmtCond> allFc = WebContentHelper.GetAllFcs(this.m_oLocalDba, this.thisBook.kk);
            foreach (string sheetId in allFc.Keys)
            {
                moCalculator.calFormatConditions(allFc[sheetId], ref arrChanges);
            }
        }
        #region MakeSheetInfo
        /// <summary>
        /// Rebuilds m_oXlBookData.sheets from the bk children of the template, one sheet per child
        /// in document order. Sizes are widened to cover parameter ranges, calculation ranges,
        /// format-condition ranges and pictures. Row heights and column widths are converted from
        /// points to pixels.
        /// </summary>
        void MakeSheetInfo()
        {
            this.m_oXlBookData.sheets = new List<sheet>();
            System.Globalization.CultureInfo CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Numbers in the template are parsed with en-US rules, so "18.75" reads the same
            // whatever the server culture is. The previous culture is restored after the loop.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            int index = -1;
            bool isHide;
            int rn = 0;
            int cn = 0;
            int r1 = 0;
            int c1 = 0;
            int r2 = 0;
            int c2 = 0;

            XmlElement statusNode;

            foreach (XmlElement shNode in moBkRoot.ChildNodes)
            {
                int no;
                Int32.TryParse(shNode.GetAttribute("i"), out no);
                sheet shD = new sheet();
                //sh node
                isHide = shNode.HasAttribute("hide") && shNode.GetAttribute("hide") == "1" ? true : false;
                if (!isHide)
                {
                    // index counts visible sheets only. For visible, hidden, visible sheets, the
                    // indexes come out as 0, 0, 1; a hidden sheet before any visible one gets -1.
                    index++;
                }
                shD.name = shNode.GetAttribute("n");
                shD.index = index;
                // The i attribute is 1-based; no stays 1-based for the lookups below, while shD.no
                // is stored 0-based.
                shD.no = no - 1;
                shD.isHide = isHide;
                shD.bg = shNode.GetAttribute("bg");
                // protect_all protects every sheet, whereas protect_formula protects only sheets
                // whose p attribute is 1.
                shD.protect = this.thisBook.ProtectType == CESEnum_ProtectType.protect_all || (Util.Attr(shNode, "p", 0) == 1 && this.thisBook.ProtectType == CESEnum_ProtectType.protect_formula);
                //rngp
                GetParmasRng(no, out r1, out c1, out r2, out c2);

                // r1 left at 0 by GetParmasRng means no parameter range, so the rngPrams fields
                // stay unset.
                if (r1 > 0)
                {
                    shD.rngPramsR1 = r1;
                    shD.rngPramsC1 = c1;
                    shD.rngPramsR2 = r2;
                    shD.rngPramsC2 = c2;
                }

                //colsrows
                GetMaxRowCol(shNode, no, out rn, out cn);

                // Rows and columns grow so the parameter range's bottom-right corner fits inside
                // the sheet.
                rn = Math.Max(rn, r2);
                cn = Math.Max(cn, c2);
                shD.rows = rn;
                shD.cols = cn;
                shD.rowsLoaded = 0;
                shD.displayHeader = true;
                shD.displayGridline = true;
                // These point defaults apply to hidden sheets and to sheets without att/standard.
                // When the standard node exists but lacks width or height, the value is an empty
                // string, parses to 0, and gives a size of 0.
                string wt = "56";
                string ht = "18";
                if (!isHide && shNode.ChildNodes.Count > 0)
                {
                    statusNode = (XmlElement)shNode.SelectSingleNode("att/standard");
                    if (statusNode != null)
                    {
                        // Header and gridline are shown only for the exact value "1", so a
                        // standard node without these attributes turns both off, unlike the true
                        // defaults above.
                        shD.displayHeader = statusNode.GetAttribute("header") == "1" ? true : false;
                        shD.displayGridline = statusNode.GetAttribute("gridline") == "1" ? true : false;
                        shD.zero = Util.GetAttributeInt(statusNode, "zero", 0);
                        wt = statusNode.GetAttribute("width");
                        ht = statusNode.GetAttribute("height");

                        shD.fontname = statusNode.GetAttribute("fontname");
                        int fontsize;
                        // A missing or bad font size gives 10.
                        if (!Int32.TryParse(statusNode.GetAttribute("fontsize"), out fontsize))
                        {
                            fontsize = 10;
                        }
                        // The converted pixel size is truncated, not rounded, by the int cast.
                        fontsize = (int)base.Pt2Px(fontsize);
                        shD.fontsize = fontsize + "px";
                        
                        shD.splitHorizontal = Util.GetAttributeInt(statusNode, "splitrow", 0);
                        shD.splitVertical = Util.GetAttributeInt(statusNode, "splitcolumn", 0);
                    }
                }

                // A failed parse leaves 0, and Pt2Px then receives 0.
                Double.TryParse(ht, out shD.rowHeight);
                shD.rowHeight = base.Pt2Px(shD.rowHeight);

                Double.TryParse(wt, out shD.colWidth);
                shD.colWidth = base.Pt2Px(shD.colWidth);

                //mergestate
                GetMaxRngOfMerged(shNode, no, out r1, out r2, out c1, out c2);

                // The row span is kept only when both ends were found, and the same holds for the
                // column span below.
                if (r1 > 0 && r2 > 0)
                {
                    shD.rngMergedColMinR1 = r1;
                    shD.rngMergedColMaxR2 = r2;
                }
                if (c1 > 0 && c2 > 0)
                {
                    shD.rngMergedRowMinC1 = c1;
                    shD.rngMergedRowMaxC2 = c2;
                }
                
                shD.rowsHeight = new List<RowHeight>();

                XmlElement rowStatus;
                XmlElement colStatus;
                //0高度的行
                rowStatus = (XmlElement)shNode.SelectSingleNode("att/rows/rowheight[@height='0']");
                if (rowStatus != null)
                {
                    foreach (XmlElement node in rowStatus.ChildNodes)
                    {
                        Int32.TryParse(node.GetAttribute("r1"), out r1);
                        Int32.TryParse(node.GetAttribute("r2"), out r2);

                        shD.rowsHeight.Add(new RowHeight { r1 = r1 - 1, r2 = r2 - 1, height = 0 });
                    }
                }
                //其他行
                double rowHt = 0;
                // The XPath comparison is numeric, so '0' and non-numeric heights are excluded.
                // The group's height applies to every span inside it.
                XmlNodeList rowStatusList = shNode.SelectNodes("att/rows/rowheight[@height>0]");
                foreach (XmlElement rh in rowStatusList)
                {
                    Double.TryParse(rh.GetAttribute("height"), out rowHt);
                    foreach (XmlElement node in rh.ChildNodes)
                    {
                        Int32.TryParse(node.GetAttribute("r1"), out r1);
                        Int32.TryParse(node.GetAttribute("r2"), out r2);

                        shD.rowsHeight.Add(new RowHeight { r1 = r1 - 1, r2 = r2 - 1, height = Pt2Px(rowHt) });
                    }
                }
                // useStandardHeight may list several values separated by commas, and they are kept
                // as strings.
                rowStatus = (XmlElement)shNode.SelectSingleNode("att/rows");
                if (rowStatus != null && rowStatus.HasAttribute("useStandardHeight"))
                {
                    var attr = rowStatus.GetAttribute("useStandardHeight");
                    if (!string.IsNullOrEmpty(attr))
                    {
                        // 支持多个标准高度
                        shD.useStandardHeight = new List<string>(attr.Split(','));
                    }
                }

                shD.colsWidth = new List<ColWidth>();
                //0宽度的列
                colStatus = (XmlElement)shNode.SelectSingleNode("att/cols/colwidth[@width='0']");
                if (colStatus != null)
                {
                    foreach (XmlElement node in colStatus.ChildNodes)
                    {
                        Int32.TryParse(node.GetAttribute("c1"), out c1);
                        Int32.TryParse(node.GetAttribute("c2"), out c2);

                        shD.colsWidth.Add(new ColWidth { c1 = c1 - 1, c2 = c2 - 1, width = 0 });
                    }
                }
                //其他列
                double colWt = 0;
                XmlNodeList colStatusList = shNode.SelectNodes("att/cols/colwidth[@width>0]");
                foreach (XmlElement cw in colStatusList)
                {
                    Double.TryParse(cw.GetAttribute("width"), out colWt);
                    foreach (XmlElement node in cw.ChildNodes)
                    {
                        Int32.TryParse(node.GetAttribute("c1"), out c1);
                        Int32.TryParse(node.GetAttribute("c2"), out c2);

                        shD.colsWidth.Add(new ColWidth { c1 = c1 - 1, c2 = c2 - 1, width = Pt2Px(colWt) });
                    }
                }

                this.m_oXlBookData.sheets.Add(shD);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = CurrentCulture;
        }
        /// <summary>
        /// Zeroes the four bounds, and then the helper fills them from the parameter range of sheet
        /// no, if it has one.
        /// </summary>
        void GetParmasRng(int no, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = 0;
            c1 = 0;
            r2 = 0;
            c2 = 0;
            WebContentHelper.GetParmasRng_fs(this.m_oLocalDba, thisBook.kk, no, ref r1, ref c1, ref r2, ref c2);
        }
        /// <summary>
        /// Computes the last row and column of sheet no. For c1=2 and cn=5, the last column is
        /// 2+5-1=6; rows work the same way. If either result is 0, the method returns with no
        /// further widening. Otherwise one row and one column are added for the headers, and the
        /// results are raised to the furthest calculation range, the format-condition range and any
        /// picture.
        /// </summary>
        void GetMaxRowCol(XmlElement shNode, int no, out int rn, out int cn)
        {
            int num = 0;
            Int32.TryParse(shNode.GetAttribute("c1"), out num);
            Int32.TryParse(shNode.GetAttribute("cn"), out cn);
            cn = num + cn - 1;
            Int32.TryParse(shNode.GetAttribute("r1"), out num);
            Int32.TryParse(shNode.GetAttribute("rn"), out rn);
            rn = num + rn - 1;
            if (rn == 0 | cn == 0)
            {
                return;
            }

            //考虑corola,以便取数据时能取到corola所在的col和row
            rn = Math.Max(rn + 1, 0);// include col header display.
            cn = Math.Max(cn + 1, 0);// include row header display.

            XmlElement rangeNode; //从表现层模板内的计算规则声明取最大行
            // Picks the t element of this sheet whose r2 is not smaller than any other sibling's
            // r2 for the same sheet, which is the one with the largest r2. The XPath comparison is
            // true if any single sibling is larger.
            rangeNode = (XmlElement)moTsNode.SelectSingleNode("t[@sh='" + no + "' and not(@r2 < preceding-sibling::t[@sh='" + no + "']/@r2) and not(@r2 < following-sibling::t[@sh='" + no + "']/@r2)]");
            if (rangeNode != null)
            {
                Int32.TryParse(rangeNode.GetAttribute("r2"), out num);
                rn = Math.Max(rn, num);
            }

            rangeNode = (XmlElement)moTsNode.SelectSingleNode("t[@sh='" + no + "' and not(@c2 < preceding-sibling::t[@sh='" + no + "']/@c2) and not(@c2 < following-sibling::t[@sh='" + no + "']/@c2)]");
            if (rangeNode != null)
            {
                Int32.TryParse(rangeNode.GetAttribute("c2"), out num);
                cn = Math.Max(cn, num);
            }

            int row = 0;
            int col = 0;
            // The helper supplies the furthest row and column used by the stored format conditions
            // of this sheet.
            WebContentHelper.GetParmasRng_fcs(this.m_oLocalDba, thisBook.kk, no, ref row, ref col);

            rn = Math.Max(rn, row);
            cn = Math.Max(cn, col);

            //考虑图片
            XmlElement picNode = (XmlElement)moWebContentRoot.SelectSingleNode("pics");
            if (picNode != null)
            {
                // Searches any descendant tagged with this sheet, but compares it only against pc
                // elements anywhere before or after it in the document, keeping the one with the
                // largest positive r2. The next query does the same for c2.
                rangeNode = (XmlElement)picNode.SelectSingleNode(".//*[@sh='" + no + "' and @r2>0 and not(@r2 < preceding::pc[@sh='" + no + "' and @r2>0]/@r2) and not (@r2 <following::pc[@sh='" + no + "' and @r2>0]/@r2)]");
                if (rangeNode != null)
                {
                    Int32.TryParse(rangeNode.GetAttribute("r2"), out num);
                    rn = Math.Max(rn, num);
                }
                rangeNode = (XmlElement)picNode.SelectSingleNode(".//*[@sh='" + no + "' and @c2>0 and not(@c2 < preceding::pc[@sh='" + no + "' and @c2>0]/@c2) and not (@c2 <following::pc[@sh='" + no + "' and @c2>0]/@c2)]");
                if (rangeNode != null)
                {
                    Int32.TryParse(rangeNode.GetAttribute("c2"), out num);
                    cn = Math.Max(cn, num);
                }
            }
        }
        /// <summary>
        /// Finds, among this sheet's cs cells, the smallest r1 and largest r2 of cells with
        /// c2&gt;0, then the smallest c1 and largest c2 of cells with r2&gt;0. A missing end
        /// defaults to the start. For cells spanning rows 3..5 and row 2 alone, r1=2 and r2=5. Zero
        /// means not set yet, so the first matching cell always sets the bounds. The cssh node for
        /// sheet no must exist.
        /// </summary>
        void GetMaxRngOfMerged(XmlElement shNode, int no, out int r1, out int r2, out int c1, out int c2)
        {
            r1 = 0;
            r2 = 0;
            c1 = 0;
            c2 = 0;

            XmlElement cssh = (XmlElement)moCsRoot.SelectSingleNode("cssh[@i=" + no + "]");
            int num;
            int m;

            XmlNodeList nl = cssh.SelectNodes("c[@c2>0]");
            foreach (XmlElement item in nl)
            {
                Int32.TryParse(item.GetAttribute("r1"), out num);

                m = num;
                if (item.HasAttribute("r2"))
                {
                    Int32.TryParse(item.GetAttribute("r2"), out m);
                }

                if (r1 > num || r1 == 0)
                {
                    r1 = num;
                }
                if (r2 < m || r2 == 0)
                {
                    r2 = m;
                }
            }

            nl = cssh.SelectNodes("c[@r2>0]");
            foreach (XmlElement item in nl)
            {
                Int32.TryParse(item.GetAttribute("c1"), out num);

                m = num;
                if (item.HasAttribute("c2"))
                {
                    Int32.TryParse(item.GetAttribute("c2"), out m);
                }

                if (c1 > num || c1 == 0)
                {
                    c1 = num;
                }
                if (c2 < m || c2 == 0)
                {
                    c2 = m;
                }
            }
        }
        #endregion

        /// <summary>
        /// Exposes the list that setChartsObj appends to each time MakeArrv runs.
        /// </summary>
        public List<object> ChartList
        {
            get { return this.chartList; }
        }

        /// <summary>
        /// Returns null for a missing node; otherwise it returns an anonymous object with r1, r2,
        /// c1 and c2 read from the node's attributes.
        /// </summary>
        object GetRng(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            return new
            {
                r1 = Convert.ToInt32(Util.GetAttribute(node, "r1")),
                r2 = Convert.ToInt32(Util.GetAttribute(node, "r2")),
                c1 = Convert.ToInt32(Util.GetAttribute(node, "c1")),
                c2 = Convert.ToInt32(Util.GetAttribute(node, "c2")),
            };
        }
        /// <summary>
        /// For each chart node, assigns a 1-based running number, gives it an image file path and a
        /// display position, and adds a summary object to chartList.
        /// </summary>
        private void setChartsObj(ref XmlElement ChartsNode, XmlElement bkNode)
        {
            int no = 0;
            if (ChartsNode == null || ChartsNode.ChildNodes.Count == 0)
            {
                return;
            }
            // One Random instance serves the whole loop, so successive charts get different random
            // parts in their file names.
            Random RandomValue = new Random();
            foreach (XmlElement ch in ChartsNode) //foreach chart
            {
                no++;
                int shNo = Convert.ToInt32(ch.Attributes["sheet"].Value);
                if (ch == null)
                {
                    return;
                }

                Util.SetAttribute(ch, "no", no);

                //处理保存临时图片路径
                string filePath = System.Web.HttpContext.Current == null ?
                    m_conn.loginInfo.workDir : System.Web.HttpContext.Current.Server.MapPath("~/chart");
                float randomValue = (float)RandomValue.NextDouble();
                DateTime dt = DateTime.Now;
                double dateValue = dt.ToOADate();
                // The file name is the current OLE Automation date number followed by a random
                // float and ".gif". The src below assumes the ~/chart location.
                string filename = dateValue.ToString() + randomValue.ToString() + ".gif";
                ch.SetAttribute("fileName", System.IO.Path.Combine(filePath, filename));

                // A chart without a left attribute keeps these defaults for the summary, and no
                // showtop or showleft attributes are written for it.
                double showleft = 100;
                double showtop = 350;
                if (ch.Attributes["left"] != null)
                {
                    showleft = Convert.ToDouble(ch.GetAttribute("left"));
                    showtop = Convert.ToDouble(ch.GetAttribute("top"));
                    // The sheet attribute is 1-based. When that sheet shows headers, the position
                    // moves by the header strip, 22 px down and 38 px right, expressed in points.
                    if (this.m_oXlBookData.sheets[shNo - 1].displayHeader)
                    {
                        showtop += Util.Px2Pt(22);
                        showleft += Util.Px2Pt(38);
                    }
                    ch.SetAttribute("showtop", showtop.ToString());
                    ch.SetAttribute("showleft", showleft.ToString());
                }

                object rngCatg = new object();
                object rngVal = new object();
                // Only the first category item and first value item of the first series are
                // recorded. A chart with no series keeps plain objects for both ranges.
                if (ch.SelectNodes("datasource/series").Count > 0)
                {
                    rngCatg = this.GetRng(ch.SelectNodes("datasource/series")[0].SelectNodes("catagory/item")[0]);
                    rngVal = this.GetRng(ch.SelectNodes("datasource/series")[0].SelectNodes("values/item")[0]);
                }

                chartList.Add(new
                {
                    chname = "chartImg" + shNo + "_" + no,
                    left = showleft,
                    top = showtop,
                    src = "/chart/" + filename,
                    shindex = shNo,
                    shtype = EsMsChart.GetxlType2owCType((XlChartType)Convert.ToInt32(ch.GetAttribute("ChartType"))),
                    width = Convert.ToDouble(ch.GetAttribute("width")),
                    height = Convert.ToDouble(ch.GetAttribute("height")),
                    dataRngCatg = rngCatg,
                    dataRngVal = rngVal

                });
                // Old files in the image directory are cleaned up after each chart.
                Util.DeleteOldFileInDir(filePath);
            }
        }

        #region 构建单元格数据缓存WebBookRepo.cells MakeArrv(Dictionary<int, string> hFldsCss, string ChangedFlds = "")
        /// <summary>
        /// Runs in a fixed order: Clear sizes an empty grid, Update fills it, and only then are
        /// chart images exported from the filled cells. The returned list is the same one held in
        /// m_oXlBookData.cells.
        /// </summary>
        List<List<List<cell>>> MakeArrv(Dictionary<int, string> hFldsCss, string ChangedFlds = "")
        {
            this.Clear();
            this.Update(hFldsCss, ChangedFlds);

            if (moChartsRoot != null)
            {
                setChartsObj(ref moChartsRoot, moBkRoot);

                EsMsChart.ExportChartImages(moChartsRoot, this.m_oXlBookData.cells, moFormat, moTpRoot);
                thisBook.TpXml = TpXml; //更新了TpXml，需要保存，下次打开就不用算了
            }

            return this.m_oXlBookData.cells;
        }
        /// <summary>
        /// Builds a sheet, row, column grid of cells with empty v and txt values. A sheet with
        /// rows=3 and cols=2 gets 3 lists of 2 cells. The cell at 1-based (r, c) is found at
        /// [r-1][c-1], as showData_1_ does.
        /// </summary>
        void Clear()
        {
            try
            {
                // The existing outer list is cleared in place, so the sheet positions line up with
                // m_oXlBookData.sheets from index 0.
                this.m_oXlBookData.cells.Clear();

                for (int s = 0; s < this.m_oXlBookData.sheets.Count; s++)
                {
                    List<List<cell>> cells = new List<List<cell>>();
                    this.m_oXlBookData.cells.Add(cells);

                    sheet sh = this.m_oXlBookData.sheets[s];
                    for (int r = 1; r <= sh.rows; r++)
                    {
                        List<cell> line = new List<cell>();
                        cells.Add(line);

                        for (int c = 1; c <= sh.cols; c++)
                        {
                            cell cellvalue = new cell { v = "", txt = "" };
                            line.Add(cellvalue);
                        }
                    }
                }
            }
            catch (XmlException exp)
            {

                throw exp;
            }
        }

        /// <summary>
        /// Fills the grid in stages. Table data is loaded only for a visible book, while cs cells
        /// are always processed. The waiting flag is reset unless the book is read-only. Stored
        /// data is shown, then formulas run on page load. A visible book then also gets validation,
        /// format conditions, formula locking and automatic numbering.
        /// </summary>
        void Update(Dictionary<int, string> hFldsCss, string ChangedFlds)
        {
            //数据环境、强分类
            //首先计算出数据(fill及本calcprocess无关，已计算）
            if (this.thisBook.Visible)
            {
                this.ProcCellInTab_(hFldsCss);
            }

            ProcCellInCs_(); //背景色优先级 fill>case>default
            //状态，数据写库
            if (this.thisBook.IsReadOnly == false)
            {
                // The ? placeholder is bound positionally to the book's kk.
                string SQL = "update case_dd set waiting=0 where kk=? and waiting=1";
                cESParams p = new cESParams();
                p.SetText(0, "kk", thisBook.kk);
                m_oLocalDba.ExecSql(ref SQL, p);
            }

            #region 保存前编号
            //保存前编号
            if (this.thisBook.IsNew && ChangedFlds.Length > 0)
                this.showDataOnFlds(ChangedFlds, false, false, false, false, false);
            else if (!this.thisBook.IsNew)
                this.showDataOnOpenCase_(true, false);
            #endregion

            calFomulasOnPageLoad();

            if (thisBook.Visible == true)
            {
                this.ProcCellDataValidation();
                calFormatConditions_All();
                //保护是根据规则的，如果标准申报时，采用了行为规则，锁定了某个字段，无法成功保存
                if (this.thisBook.IsReadOnly == false && this.thisBook.LockFormula)
                {
                    this.case_LockFormula();
                }
                AppendAuto2ArrV();
            }

        }

        /// <summary>
        /// For each "table:fields" entry, loads the fields into the grid in a way that depends on
        /// the table style, then triggers rules on them. Auto-numbering and encoding that the rules
        /// requested are then applied once for all tables. Each entry must contain ":", and its
        /// table name must resolve through GetByName.
        /// </summary>
        internal void showDataOnFlds(string flds, bool CallByOpenCase = true, bool withmark = false, bool callForShowAutoId = false, bool callForEncode = false, bool callForDecode = false)
        {
            string[] lst = flds.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);   // T31:f1,f2;T32:f1,f
            XlTable t;
            int i;
            string fldsForT;
            Rules rules = new Rules(this, this.m_conn);
            for (i = 0; i < lst.Length; i++)
            {
                t = m_oTabs.GetByName(lst[i].Split(':')[0]);
                fldsForT = lst[i].Split(':')[1];
                // sm1 tables load a single record. With withmark, any other style goes to
                // showData_match in marked mode. Without it, sm2 and sm3 use showData_n_ and all
                // remaining styles use showData_match.
                if (t.Style == CESEnum_TabStyle.sm1)
                {
                    showData_1_(t, CallByOpenCase, fldsForT, "", "", callForDecode);
                }
                else
                {
                    if (withmark)
                    {
                        showData_match(t, CallByOpenCase, fldsForT, true);
                    }
                    else
                    {
                        if (t.Style == CESEnum_TabStyle.sm3 | t.Style == CESEnum_TabStyle.sm2)
                        {
                            showData_n_(t, CallByOpenCase, fldsForT);
                        }
                        else
                        {
                            showData_match(t, CallByOpenCase, fldsForT);
                        }
                    }
                }

                // Rules are skipped only when both callForShowAutoId and callForEncode are true.
                if (!(callForShowAutoId && callForEncode))
                {
                    rules.Rule_TriggerRule(fldsForT, t);
                }
            }

            if (rules.TriggerList.AutoIds.Count > 0)
            {
                // Table ids are the parts before the first "." of each id, with duplicates
                // removed. For ids "31.5", "31.7" and "32.2", tabIds becomes "31,32".
                string autoIds = string.Join(",", rules.TriggerList.AutoIds), tabIds = string.Join(",", rules.TriggerList.AutoIds.Select(id => id.Split('.')[0]).Distinct());
                MakeAutoIdOnFldChged(autoIds, tabIds, false);
            }

            if (rules.TriggerList.Brcodes.Count > 0)
            {
                string brCodes = string.Join(",", rules.TriggerList.Brcodes), tabIds = string.Join(",", rules.TriggerList.Brcodes.Select(id => id.Split('.')[0]).Distinct());
                EncodeOnFldChged(brCodes, tabIds);
            }
        }

        /// <summary>
        /// Reads the book's row from table "T"+TabId, using the given fields or the table's full
        /// field list. Each returned column that maps to a field of t is written into its cell
        /// through ProcOneCell_. Only the first row is read, and no row means nothing changes.
        /// Columns listed in formulaFlds with non-empty text are then inserted as formulas and
        /// recalculated.
        /// </summary>
        internal void showData_1_(XlTable t, bool CallOnOpenCase = false, string flds = "", string formulaFlds = "", string lockFlds = "", bool callForDecode = false, bool isNullLock = false, bool isUnLock = false, bool appendUpdStack = false)
        {
            int i;

            cESParams p = new cESParams();
            p.SetText(0, "kk", thisBook.kk);

            using (CLDBCommon.IESRecordset oRs = m_oLocalDba.SelectTable("T" + t.TabId, string.IsNullOrEmpty(flds) ? t.FldsList : flds, p))
            {
                if (oRs.eof)
                {
                    return;
                }

                string fldName;
                bool isCalculabe, isLocked, isNeedUnLock;
                XlField fld;
                string txt;
                int sheetNo = t.SheetId - 1;
                List<List<cell>> cells = m_oXlBookData.cells[sheetNo];
                cell wCell;
                // isOk is passed by reference through every ProcOneCell_ call, so its state
                // carries over from one field to the next.
                bool isOk = false; //用于第一次进入，是否设置相应的容器
                Dictionary<string, string> hFormulaAuto = new Dictionary<string, string>();  //表字段为自动编号的字段
                for (i = 0; i < oRs.fieldCount; i++)         // tabs with fields
                {
                    fldName = oRs.get_fieldName(i);
                    fld = t.Fld(fldName);
                    if (fld != null)
                    {
                        isCalculabe = Util.ItemExists(formulaFlds, fldName, ",");
                        isLocked = false;
                        if (!string.IsNullOrEmpty(lockFlds))
                        {
                            isLocked = Util.ItemExists(lockFlds, fldName, ",");
                        }
                        // isNeedUnLock is decided from lockFlds before LocType can force a lock,
                        // so a field that is locked by its type can still be marked for unlocking.
                        isNeedUnLock = isUnLock && !isLocked;
                        if (fld.LocType != CESEnum_FldLocType.unlocked)
                        {
                            isLocked = true;
                        }

                        if (oRs.get_fieldIsNull(i))
                        {
                            txt = "";
                        }
                        else if (oRs.get_fieldType(i) == CLDBCommon.ESDataTypes.ESdsDateTime)
                        {
                            txt = ((DateTime)oRs.get_fields(i, "")).ToString("yyyy/MM/dd HH:mm:ss");
                        }
                        else
                        {
                            txt = oRs.get_fields(i, "").ToString();
                        }

                        // Field ranges are 1-based, while the grid is 0-based, so the grid must
                        // already be sized to include this cell.
                        wCell = cells[fld.Rng.r1 - 1][fld.Rng.c1 - 1];
                        //获取标准组件对应的字段和字段值
                        if (isCalculabe && !string.IsNullOrEmpty(txt))
                        {
                            // The key is sheet-row-column, such as "2-5-3" for sheet 2, row 5,
                            // column 3. The first value stored for a cell is kept.
                            if (!hFormulaAuto.ContainsKey(t.SheetId + "-" + fld.Rng.r1 + "-" + fld.Rng.c1))
                                hFormulaAuto.Add(t.SheetId + "-" + fld.Rng.r1 + "-" + fld.Rng.c1, txt);
                        }

                        ProcOneCell_(ref isOk, wCell, txt, fld, CallOnOpenCase, sheetNo, fld.Rng.r1, fld.Rng.c1, isLocked, false, "", 0, false, false, callForDecode, isNullLock, isNeedUnLock, appendUpdStack);
                    }
                }
                if (hFormulaAuto.Count > 0)
                {
                    // The formulas are inserted first, then the automatic values are recalculated,
                    // and the formula depths are saved last, so the depth update sees the new
                    // formulas.
                    InsertFormula(hFormulaAuto);
                    getAutoChgByFormulors(true);//重算
                    WebContentHelper.UpdFsDeepth(m_oLocalDba, thisBook.kk, m_hAllFormula);
                }
            }
        }
        #endregion
    }
}
