/*
 * Copies data from attached files, scanned barcodes and ID-card readings into bound fields, and
 * builds hyperlinks from field values. FilePropBind reads properties of the file behind one cell,
 * writes them to the bound cells and then fires the rules that depend on those cells. UpdateFile
 * keeps the cell's file row in the local case_pic or case_link table. The link methods find the
 * link that applies, read current cell values through GetVal and turn the link's parameter list
 * into a URL or a parameter set. SplitBarcodeText and SetIdCardInfo split a text, write each piece
 * into a bound field's local table, refresh the display and formulas once, and then apply the
 * affected rules once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GarsaLio.Models;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// WebBookRepo.FilesAndLinks.cs
    /// 设置文件绑定及非绑定字段的相关操作，如果操作绑定字段，对应该字段可能触发的规则
    /// </summary>
    public partial class WebBookRepo : ESBaseObj
    {
        /// <summary>
        /// 设置了文件属性的字段值的绑定处理
        /// </summary>
        /// <param name="sh">指定的sheet</param>
        /// <param name="r">指定的行</param>
        /// <param name="c">指定的列</param>
        /// <returns></returns>
        internal object FilePropBind(int sh, int r, int c, List<string> rulesOniEsweb2 = null)
        {
            // Callers pass zero-based sheet, row and column, but cell lookup and ranges here are
            // one-based, so all three are shifted first; the one-based values are also what
            // ApplyRules receives at the end.
            sh++;
            r++;
            c++;

            cell cel = Util.GetCell(m_oXlBookData.cells, sh, r, c);
            // Only a cell whose fpb flag is "1" has file-property bindings; for any other cell the
            // method returns null and changes nothing.
            if (cel.fpb != "1") return null;

            int lFld = int.Parse(cel.fid);
            XlField fld = xlTables.GetFld(lFld);
            bool isEmpty = string.IsNullOrEmpty(cel.v);
            // src holds a site-relative path, and MapPath turns it into the physical path read
            // below, so this needs a live HttpContext.
            string path = System.Web.HttpContext.Current.Server.MapPath("~/" + cel.src);
            // Display text is used only when the cell's bt is "7"; otherwise txt stays empty and
            // the original-name branch falls back to the file name.
            string txt = (cel.bt == "7" ? cel.txt : "");
            List<string> fldIds = new List<string>();

            // Each binding names a target field and the property to copy into it; a target that
            // xlTables cannot find is skipped.
            foreach (ESRtFldFilePropBind bind in fld.FilePropBinds)
            {
                XlField fldBind = xlTables.GetFld(bind.BindRtfId);
                if (fldBind == null) continue;

                // When the source cell is empty, val stays "" for every binding, so every bound
                // field is cleared rather than left as it was.
                string val = "";
                if (!isEmpty)
                {
                    if (bind.Type == FilePropType.Typ_ExtName)
                    {
                        val = System.IO.Path.GetExtension(path);
                    }
                    else if (bind.Type == FilePropType.Typ_OriginalName)
                    {
                        val = System.IO.Path.GetFileName(path);
                        // A stored name may begin with a numeric prefix such as "L12_" or "12_";
                        // that prefix is removed, unless the base name is only the prefix.
                        // "L12_report.pdf" becomes "report.pdf", while "12_.pdf" is kept as is.
                        if (!Regex.IsMatch(System.IO.Path.GetFileNameWithoutExtension(val), @"^(L)?\d+_$"))
                        {
                            val = Regex.Replace(val, @"^(L)?\d+_", "");
                        }
                        // With no display text, or display text equal to the file name, the file
                        // name without extension is used; otherwise the display text without
                        // extension is used, so txt "Budget.xlsx" gives "Budget".
                        val = string.IsNullOrEmpty(txt) || txt == val ? System.IO.Path.GetFileNameWithoutExtension(val) : System.IO.Path.GetFileNameWithoutExtension(txt);
                    }
                    else if (bind.Type == FilePropType.Typ_FileSize)
                    {
                        // The size is read from disk in bytes and written as a plain integer
                        // string.
                        FileInfo fi = new FileInfo(path);
                        val = fi.Length.ToString();
                    }
                    else if (bind.Type == FilePropType.Typ_FileLastDate)
                    {
                        FileInfo fi = new FileInfo(path);
                        // The date is formatted with DateTime.ToString, so its text follows the
                        // server's current culture.
                        val = fi.LastWriteTime.ToString();
                    }
                    else if (bind.Type == FilePropType.Typ_FileMD5)
                    {
                        // The second argument is true only when the source field's special base
                        // type is Cust_EVbQsjlCode.
                        val = Util.ComputeMd5(path, fld.SpecialBaseType == CESEnum_ExtBaseType.Cust_EVbQsjlCode);
                    }
                    else if (bind.Type == FilePropType.Typ_FileBinary)
                    {
                        // The whole file is written into the cell as a Base64 string.
                        val = Pubfunc.File2Base64(path);
                    }
                }

                // sheetId is zero-based for ProcOneCell_ and shifted back to one-based for
                // GetCell. A row-style target takes the source row and its own first column, a
                // col-style target takes the source column, and any other target uses its fixed r1
                // and c1. For example, source row 8 with a row-style target at column 5 gives cell
                // (8, 5).
                int sheetId = fldBind.sheetId - 1;
                int row = (fldBind.Parent.Style == CESEnum_TabStyle.row ? r : fldBind.Rng.r1);
                int col = (fldBind.Parent.Style == CESEnum_TabStyle.col ? c : fldBind.Rng.c1);
                bool bOut = false;
                cell celToSet = Util.GetCell(m_oXlBookData.cells, sheetId + 1, row, col);
                ProcOneCell_(ref bOut, celToSet, val, fldBind,
                    false, sheetId, row, col, false, false, "", 0, false, false, false, false, false, false);
                // Only cells for which ProcOneCell_ sets bOut are collected, and only they can
                // trigger rules.
                if (bOut)
                {
                    // The "F" prefix gives the id form that Rule_TriggerRule takes.
                    fldIds.Add("F" + celToSet.fid);
                }
            }

            if (fldIds.Count > 0)
            {
                // Rules are limited to the record being edited. For a row-style table the scope is
                // the field's rows across the parent table's columns; for a col-style table it is
                // the parent's rows across the field's columns. A block table passes a null scope.
                bool bRowTable = !(fld.Parent.Style == CESEnum_TabStyle.block);
                XlRng rngScoped = (bRowTable ? new XlRng() : null);
                if (rngScoped != null)
                {
                    if (fld.Parent.Style == CESEnum_TabStyle.row)
                        rngScoped.SetRng(fld.Rng.r1, fld.Parent.Rng.c1, fld.Rng.r2, fld.Parent.Rng.c2, fld.Parent.SheetId);
                    if (fld.Parent.Style == CESEnum_TabStyle.col)
                        rngScoped.SetRng(fld.Parent.Rng.r1, fld.Rng.c1, fld.Parent.Rng.r2, fld.Rng.c2, fld.Parent.SheetId);
                }

                Rules rules = new Rules(this, this.m_conn);
                rules.Rule_TriggerRule(fldIds, fld.Parent);
                Triggers triggers = rules.TriggerList;
                if (triggers.AutoIds.Count > 0)
                {
                    string rids = string.Join(",", triggers.AutoIds);
                    // Each trigger id is cut at its first dot and the prefixes are deduplicated,
                    // so "3.1,3.2,5.1" gives rtids "3,5" alongside the full rids list.
                    string rtids = string.Join(",", triggers.AutoIds.Select(t => t.Split('.')[0]).Distinct());
                    this.MakeAutoIdOnFldChged(rids, rtids, bRowTable, rngScoped);
                }
                if (triggers.Brcodes.Count > 0)
                {
                    string rids = string.Join(",", triggers.Brcodes);
                    string rtids = string.Join(",", triggers.Brcodes.Select(t => t.Split('.')[0]).Distinct());
                    // Auto-id generation runs before encoding, and both run before the remaining
                    // rules are applied or handed back.
                    this.EncodeOnFldChged(rids, rtids, rngScoped, bRowTable);
                }

                // With a collecting list the rules are appended for the caller to run later, and
                // the method returns null; without one they are applied here and ApplyRules'
                // result is returned.
                if (rulesOniEsweb2 != null)
                {
                    rulesOniEsweb2.AddRange(triggers.Rules);
                }
                else
                {
                    return ApplyRules("", triggers.Rules, null, sh, r, c, false, false);
                }
            }
            return null;
        }

        /// <summary>
        /// 针对非绑定字段的生成文件存储
        /// 
        /// 文件固定保存到directB目录下，与返回json时lLazyLoadSheetNo单位sheet附件的保存目录相同
        /// 使得重新打开sheet时可以根据后台处理lInLoadingLazySheet的逻辑，重刷原先的通过js读取的文件字段内容（附件内容，identity记录内容，二维码数据）
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="filename"></param>
        /// <param name="path"></param>
        /// <param name="disp"></param>
        internal void UpdateFile(string type, int sh, int r, int c, string filename, string path, string disp = "")
        {
            // Inputs are zero-based, while the table rows and the cell are keyed one-based.
            int rsh = sh + 1;
            int row = r + 1;
            int col = c + 1;

            // "pic" writes to case_pic, and every other type writes to case_link.
            string sTable = (type == "pic" ? "case_pic" : "case_link");

            cell cel = Util.GetCell(m_oXlBookData.cells, rsh, row, col);
            int lFld = int.Parse(cel.fid);

            cESParams dbPara = new cESParams();
            dbPara.SetText(0, "kk", this.thisBook.kk);
            dbPara.SetInt(1, "sh", rsh);
            dbPara.SetInt(2, "r", row);
            dbPara.SetInt(3, "c", col);
            dbPara.SetInt(4, "rtfId", lFld);
            // The row for this book and cell is deleted before any insert, so a repeated call
            // replaces the entry instead of adding a second one.
            m_oLocalDba.DeleteTable(sTable, dbPara, null, null);

            // An empty path only clears: the table row is gone, but the cell's src and txt are
            // left untouched.
            if (string.IsNullOrEmpty(path)) return;

            // src stores the relative form, which FilePropBind later turns back into a physical
            // path with MapPath.
            cel.src = Util.MakeRelative(path);
            // Cell text is overwritten only when display text is given; an empty disp keeps the
            // current text.
            if (!string.IsNullOrEmpty(disp))
            {
                cel.txt = disp;
            }
            dbPara.Clear();
            dbPara.SetText(0, "kk", this.thisBook.kk);
            dbPara.SetText(1, "no", "");
            dbPara.SetInt(2, "state", 1);
            dbPara.SetText(3, "name", filename);
            dbPara.SetText(4, "type", System.IO.Path.GetExtension(path));
            dbPara.SetText(5, "path", path);
            dbPara.SetInt(6, "rtfId", lFld);
            dbPara.SetInt(7, "sh", rsh);
            dbPara.SetInt(8, "r", row);
            dbPara.SetInt(9, "c", col);
            // Only case_link gets the display and fileName columns; case_pic receives the ten
            // shared columns.
            if (type != "pic")
            {
                dbPara.SetText(10, "display", disp);
                dbPara.SetText(11, "fileName", filename);
            }
            m_oLocalDba.InsertTable(sTable, dbPara);
        }

        /// <summary>
        /// 根据字段的链接选项条件，获取当前适用的超链接
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="fld"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        internal ESRtFldLink GetFldLinkOptionRt(ESRtTable tab, ESRtField fld, int r, int c)
        {
            // The field's link-option condition decides which named link applies to this cell.
            string sCond = fld.OpCondSpecLinkRt;
            XlRng rngScoped = null;
            // In a non-block table the scope is the single cell (r, c), so the condition sees only
            // the values of the current record.
            if (tab.Style != CESEnum_TabStyle.block)
            {
                rngScoped = new XlRng();
                rngScoped.SetRng(r, c, r, c, tab.SheetId);
            }

            cRuleAgent agent = new cRuleAgent();
            agent.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            agent.InitForApp(this.thisBook.RtId, this.m_conn.loginInfo.userId, this.thisBook.RcId, this.thisBook.kk, this.thisBook.wftName, this.rtTables, null, true);
            // Replacement variables in the condition are resolved through Rules only when the book
            // is not isWps.
            if (!this.thisBook.isWps)
            {
                Rules rules = new Rules(this, this.m_conn);
                string repVar = agent.getRepVar(sCond);
                rules.Rule_GetRepVar(repVar, fld.RttId, !(tab.Style == CESEnum_TabStyle.block), rngScoped, true);
            }

            // The first column of the first result row is the link's name.
            IESRecordset rs = agent.ApplySimple(sCond, 0, 1, "", "", "", "", null, true);
            // An error is reported but does not stop the method; a null or empty result then
            // returns null.
            if (((ESBaseObj)agent).ErrNumber != 0)
            {
                this.EchoErr(agent);
            }
            if (rs == null || rs.eof) return null;

            string linkName = rs.get_fieldsText(0, "");
            return fld.FldLinks.Item(linkName);
        }

        /// <summary>
        /// 获取字段的网盘链接
        /// </summary>
        /// <param name="rtLink"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        internal string GetFldLinkNetDisk(ESRtFldLink rtLink, int r, int c)
        {
            string sParam = "";
            List<LinkPara> lParams = GetFldLinkParam(rtLink, r, c);
            // Parameters are appended with no separator as name followed by value, so a→"1" and
            // b→"2" add "a1b2" to the base URL.
            sParam = string.Join("", lParams.Select(t => t.fld + t.val));
            return rtLink.LinkToUrl + sParam;
        }

        /// <summary>
        /// 获取字段的超链接：拼接参数
        /// 
        /// 参数的编辑类型分3种情况：
        ///     （1）非打开新窗口
        ///     （2）打开新窗口，但是不传入全部值
        ///     （3）打开新窗口，传入全部值
        /// </summary>
        /// <param name="rtLink"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        internal string GetFldLinkUrl(ESRtFldLink rtLink, int r, int c)
        {
            ESRtTables rtTables = this.rtTables;

            string sUrl = rtLink.LinkToUrl;

            //使用字段的值{rtFldId}替换
            foreach (Match match in Regex.Matches(sUrl, @"\{(?<fid>\d+)\}"))
            {
                int fid = int.Parse(match.Result("${fid}"));

                ESRtTable rtTab = rtTables.FirstOrDefault(t => t.Fields.Exists(f => { return f.Id == fid; }));
                if (rtTab == null) continue;

                ESRtField rtFld = rtTab.Fields.FirstOrDefault(f => f.Id == fid);
                if (rtFld == null) continue;

                string v = GetVal(rtFld, rtTab.Style, r, c);
                // Replace swaps every occurrence of the placeholder, and the value is inserted
                // without URL encoding.
                sUrl = sUrl.Replace("{" + fid + "}", v);
            }

            //自动拼凑网址：如果用户未输入协议类型（http、ftp、file），为网址自动添加http://
            if (!(sUrl.ToLower().StartsWith("http") || sUrl.ToLower().StartsWith("ftp") || sUrl.ToLower().StartsWith("file")))
            {
                sUrl = "http://" + sUrl;
            }

            //使用标签参数生成参数字符串
            List<LinkPara> lParams = GetFldLinkParam(rtLink, r, c);
            // A single parameter with an empty name means there is no query to add, so the URL is
            // returned without "?".
            if (lParams.Count == 1 && lParams[0].fld == "")
            {
                return sUrl;
            }
            else
            {
                if (sUrl.IndexOf("?") < 0) sUrl += "?";
                string sParam = string.Join("&", lParams.Select(t => t.fld + "=" + HttpUtility.UrlEncode(t.val)));
                return (sUrl.EndsWith("&") || sUrl.EndsWith("?") ? sUrl + sParam : sUrl + "&" + sParam);
            }
        }

        /// <summary>
        /// 将字段的超链接参数，转换成：填充字段参数集合
        /// </summary>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        internal Dictionary<string, ArrayList> GetFldLinkTransPara(List<LinkPara> linkParams)
        {
            // Only parameters with fill 1 are kept. They are grouped by name in order, so a
            // repeated name collects several values in one list.
            Dictionary<string, ArrayList> paras = new Dictionary<string, ArrayList>();
            foreach (LinkPara para in linkParams)
            {
                if (para.fill != 1) continue;

                if (paras.ContainsKey(para.fld))
                {
                    paras[para.fld].Add(para.val);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(para.val);
                    paras.Add(para.fld, al);
                }
            }
            return paras;
        }

        /// <summary>
        /// 将字段的超链接参数集合，转化成相同结构的2维数组
        /// </summary>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        internal object[,] GetFldLinkParamArr(List<LinkPara> linkParams)
        {
            // Rows 0 to 4 hold fld, bt, val, cond and fill, with one column for each parameter in
            // list order.
            object[,] paras = new object[6, linkParams.Count];
            for (int i = 0; i < linkParams.Count; i++)
            {
                paras[0, i] = linkParams[i].fld;
                paras[1, i] = linkParams[i].bt;
                paras[2, i] = linkParams[i].val;
                paras[3, i] = linkParams[i].cond;
                paras[4, i] = linkParams[i].fill;
            }
            return paras;
        }

        /// <summary>
        /// 获取字段的超链接参数
        /// 
        /// web报表显示网址的原理
        /// 报表字段定义：网址标签->参数获取对象->具体字段
        /// 
        /// 参数获取对象需要转换：为具体的字段值
        /// 这里的转换过程只能使用字段当时的值
        /// </summary>
        /// <param name="rtLink"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        internal List<LinkPara> GetFldLinkParam(ESRtFldLink rtLink, int r, int c)
        {
            ESRtTables rtTables = this.rtTables;

            List<LinkPara> lParams = new List<LinkPara>();

            // LinkPara is a comma-separated list of "name=rtfId" entries, each optionally followed
            // by ":cond:fill". "a=12:1:0,b=15" gives a the value of field 12 with cond 1 and fill
            // 0, while b takes cond and fill from the link's edit mode.
            string[] paraPairs = rtLink.LinkPara.Split(',');
            foreach (string paraPair in paraPairs)
            {
                string[] pairs = paraPair.Split(':');
                string[] paras = pairs[0].Split('=');

                int lRtfid = int.Parse(paras[1]);
                // A field id that is found in no runtime table is skipped, and no parameter is
                // added for it.
                ESRtTable rtTab = rtTables.FirstOrDefault(t => t.Fields.Exists(f => { return f.Id == lRtfid; }));
                if (rtTab == null) continue;

                ESRtField rtFld = rtTab.Fields.FirstOrDefault(f => { return f.Id == lRtfid; });
                if (rtFld == null) continue;

                LinkPara para = new LinkPara();
                para.fld = paras[0];
                para.bt = rtFld.BaseType;
                // The value is read at this moment from the cell that matches the caller's row and
                // column, not from stored data.
                para.val = GetVal(rtFld, rtTab.Style, r, c);

                //新版本
                if (pairs.Length >= 3)
                {
                    para.cond = int.Parse(pairs[1]);
                    para.fill = int.Parse(pairs[2]);
                }
                //旧版本
                else
                {
                    // The enum order matters here. Every mode up to ele_linkTrans_allFld gives
                    // cond 1 and fill 0, ele_linkTransFill_allFld gives both 1, and any later mode
                    // gives cond 0 and fill 1.
                    if (rtLink.LinkEditMode <= CESEnum_linkOpenType.ele_linkTrans_allFld)
                    {
                        para.cond = 1;

                        para.fill = 0;
                    }
                    else if (rtLink.LinkEditMode == CESEnum_linkOpenType.ele_linkTransFill_allFld)
                    {
                        para.cond = 1;
                        para.fill = 1;
                    }
                    else
                    {
                        para.cond = 0;
                        para.fill = 1;
                    }
                }
                lParams.Add(para);
            }
            return lParams;
        }

        /// <summary>
        /// 获得某rtf对应的当前单元格的值
        /// </summary>
        /// <param name="f"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        internal string GetVal(ESRtField f, CESEnum_TabStyle style, int r, int c)
        {
            int row = r;
            int col = c;
            // r and c are one-based cell coordinates; zsh is the zero-based sheet index used to
            // pick the sheet's cell array for merged cells.
            int zsh = f.SheetId - 1;

            // The field's position comes from its node in the template XML; a field with no node
            // reads as an empty string.
            XmlNode xfs = this.moTpRoot.SelectSingleNode("ts/t/f[@i=" + f.Id + "]");
            if (xfs == null) return string.Empty;

            //普通表赋值
            if (style == CESEnum_TabStyle.block)
            {
                // A block field has a fixed cell. A row-style field keeps the caller's row and
                // takes its column from the template, and a col-style field does the opposite, so
                // row-style with caller row 9 and c1 4 reads cell (9, 4).
                row = Util.GetAttributeInt(xfs, "r1");
                col = Util.GetAttributeInt(xfs, "c1");
            }
            //一维竖表赋值
            else if (style == CESEnum_TabStyle.row)
            {
                col = Util.GetAttributeInt(xfs, "c1");
            }
            //一维横表赋值
            else if (style == CESEnum_TabStyle.col)
            {
                row = Util.GetAttributeInt(xfs, "r1");
            }
            else if (style == CESEnum_TabStyle.arrow)
            {
                // For arrow tables hm decides the axis: "1" behaves like row-style, "2" like
                // col-style, and any other value keeps the caller's r and c.
                string hm = Util.GetAttribute(xfs, "hm");
                if (hm == "1")
                {
                    col = Util.GetAttributeInt(xfs, "c1");
                }
                else if (hm == "2")
                {
                    row = Util.GetAttributeInt(xfs, "r1");
                }
            }

            cell celSrc = Util.GetCell(m_oXlBookData.cells, zsh + 1, row, col);
            if (f.IsMerge)
            {
                // For a merged field the value comes from the cell that GetMergeCell returns, not
                // from the cell at the computed position.
                celSrc = GetMergeCell(celSrc, m_oXlBookData.cells[zsh], row, col);
            }
            return celSrc.v;
        }

        /// <summary>
        /// 拆分商品一维码解析文字，显示并填入数据
        /// </summary>
        /// <param name="rtfId"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="barcodeText"></param>
        /// <param name="bHasOps"></param>
        /// <param name="bExpanded"></param>
        /// <returns></returns>
        internal bool SplitBarcodeText(int rtfId, int r, int c, string barcodeText, ref bool bHasOps, ref bool bExpanded)
        {
            //精简版不支持
            if (this.m_conn.loginInfo.feature < 2)
            {
                return true;
            }

            // Fields here are looked up through m_oTabs and written to local tables through
            // localDba.
            XlField fld = this.m_oTabs.GetFld(rtfId);

            //获得所有字段
            ESStd2dBarCodeRepo repo = new ESStd2dBarCodeRepo();
            repo.Connect(this.m_conn, "", "");
            // The barcode layout is found by the field's stdName; if none is found, the repo error
            // is echoed and false is returned before anything is written.
            ESStd2dBarCode barCode = repo.GetOne(fld.stdName);
            if (barCode == null)
            {
                this.EchoErr(repo);
                return false;
            }

            // Empty pieces are kept so that positions stay aligned, so "A|B||D" split on "|" gives
            // four segments.
            string[] arr = barcodeText.Split(new string[] { barCode.SplitChars }, StringSplitOptions.None);

            cESParams pm = new cESParams();
            pm.SetText(0, "kk", this.thisBook.kk);

            //整理发生赋值的那些区域
            Dictionary<string, string> areas = new Dictionary<string, string>();
            string sAutoId = "";

            //逐个子段赋值
            for (int i = 0; i <= fld.m_oFldIdBinds.Count - 1; i++)
            {
                ESRtFldStd_BindTo bind = fld.m_oFldIdBinds[i];
                int lFldBindRtfId = bind.BindRtfId;
                if (lFldBindRtfId == 0) continue;

                XlField fldBind = this.m_oTabs.GetFld(lFldBindRtfId);
                XlTable tab = fldBind.Parent;
                // Part numbers are one-based. A part outside the split range falls back to segment
                // 0, so with three segments part 5 gives index 4, which is then reset to 0.
                int iSegNo = barCode.GetPartById(bind.PartId).No - 1;

                object o = "";
                if (arr.Length == 0)
                {
                    o = "";
                }
                else
                {
                    if (iSegNo < 0 || iSegNo > (arr.Length - 1))
                    {
                        iSegNo = 0;
                    }
                    o = arr[iSegNo];
                }

                //转换文本为实际值
                bool bSuc = false;
                // xl_getV turns the segment text into a value of the bound field's base type
                // before it is stored.
                moBaseBook.xl_getV(ref o, fldBind.BaseType, ref bSuc);

                //本函数不记录redo/undo，所以此处不需要处理此事

                //记录影响到的数据表
                string sTable = tab.LocalName;
                // areas maps each touched table's local name to a comma list of its field names,
                // and that map later names what to redraw and which rules to fire.
                if (areas.ContainsKey(sTable))
                {
                    areas[sTable] += "," + fldBind.LocalName;
                }
                else
                {
                    areas.Add(sTable, fldBind.LocalName);

                    //数据表需要清空&数据增加
                    if (tab.Style != CESEnum_TabStyle.block)
                    {
                        this.localDba.DeleteTable(sTable, pm);
                        //先增加具备一对多关系的标志记录
                        cESParams pm2 = new cESParams();
                        pm2.SetText(0, "kk", this.thisBook.kk);
                        pm2.SetInt(1, "mark", 1);
                        cESParams pm3 = new cESParams();
                        pm3.SetText(0, "kk", this.thisBook.kk);
                        pm3.SetInt(1, "mark", 1);
                        if (tab.Style == CESEnum_TabStyle.row)
                        {
                            pm2.SetInt(2, "rn", r - tab.Rng.r1 + 1);
                            this.localDba.InsertTable(sTable, pm2);
                        }
                        else if (tab.Style == CESEnum_TabStyle.col)
                        {
                            pm2.SetInt(2, "rn", c - tab.Rng.c1 + 1);
                            this.localDba.InsertTable(sTable, pm2);
                        }
                        else
                        {
                            pm3.SetInt(2, "rn", r - tab.Rng.r1 + 1);
                            pm3.SetInt(3, "cn", c - tab.Rng.c1 + 1);
                            this.localDba.InsertTable(sTable, pm3);
                        }
                    }
                }

                //向数据库提交
                cESParams pmOut = new cESParams();
                // The typed value goes to the column that matches the field's storage type, and a
                // failed date or number parse is passed as the last argument; any other storage
                // type sets no column.
                switch (dbType_(fldBind.BaseType))
                {
                    case ESDataTypes.dtDateTime:
                        DateTime dt;
                        bool bDt = DateTime.TryParse(o.ToString(), out dt);
                        pmOut.SetDate(0, fldBind.LocalName, dt, !bDt);
                        break;
                    case ESDataTypes.dtNumeric:
                        double d;
                        bool bD = double.TryParse(o.ToString(), out d);
                        pmOut.SetDouble(0, fldBind.LocalName, d, !bD);
                        break;
                    case ESDataTypes.dtString:
                        pmOut.SetText(0, fldBind.LocalName, o.ToString());
                        break;
                }
                // The update filters only on kk, so it writes into the single row this book has in
                // that table.
                this.localDba.UpdateTable(sTable, pmOut, pm);
            }

            //循环结束后，统一处理一次界面显示
            string fldIds = "";
            foreach (string key in areas.Keys)
            {
                // The result has the form "table:fld1,fld2;table2:fld3", which is used both for
                // redrawing and for rule lookup.
                Pubfunc.f_appItemToList(key + ":" + areas[key], ref fldIds, ";");
            }
            // The display is refreshed once after all writes, and formulas are recalculated only
            // when NeedCalFormulas is set.
            this.showDataOnFlds(fldIds, false, true, false, false, true);
            if (NeedCalFormulas)
            {
                CalFormulas();
            }

            //然后统一处理一次规则
            XmlElement tsNode = (XmlElement)this.moTpRoot.SelectSingleNode("ts");
            // GetRules fills sAutoId with a comma list of the rules that the changed fields
            // affect; when it stays empty, no rule runs.
            Rules.GetRules(ref sAutoId, fldIds, tsNode);

            if (!string.IsNullOrEmpty(sAutoId))
            {
                Rules rule = new Rules(this, this.m_conn);
                string rEvents = "", rFreshens = "";
                // bHasOps and bExpanded are passed by reference so the caller learns what the
                // rules did; a rule failure returns false.
                if (!rule.Rule_Apply("first", sAutoId.Split(',').ToList(), null, ref bHasOps, ref bExpanded, ref rEvents, ref rFreshens, false, fld.sheetId, r, c, -1, -1, true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置二代身份证工具分析后的数据
        /// </summary>
        /// <param name="rtfId"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="IdCardInfo"></param>
        /// <param name="bHasOps"></param>
        /// <param name="bExpanded"></param>
        /// <param name="photoRtfId"></param>
        /// <returns></returns>
        internal bool SetIdCardInfo(int rtfId, int r, int c, string IdCardInfo, ref bool bHasOps, ref bool bExpanded, ref int photoRtfId)
        {
            XlField fld = this.m_oTabs.GetFld(rtfId);

            // Segment i pairs directly with binding i, unlike the barcode path, which maps
            // segments through part numbers.
            string[] arr = IdCardInfo.Split(new string[] { "|" }, StringSplitOptions.None);

            cESParams pm = new cESParams();
            pm.SetText(0, "kk", this.thisBook.kk);

            //整理发生赋值的那些区域
            Dictionary<string, string> areas = new Dictionary<string, string>();
            string sAutoId = "";

            //逐个子段赋值
            for (int i = 0; i <= fld.m_oFldIdBinds.Count - 1; i++)
            {
                ESRtFldStd_BindTo bind = fld.m_oFldIdBinds[i];
                int lFldBindRtfId = bind.BindRtfId;
                if (lFldBindRtfId == 0) continue;

                XlField fldBind = this.m_oTabs.GetFld(lFldBindRtfId);
                XlTable tab = fldBind.Parent;
                // For string fields an empty segment is skipped, so existing text is not blanked;
                // fields of other types still get written.
                if (arr[i] == "" && fldBind.BaseType == CESEnum_BaseType.br_String)
                {
                    continue;
                }
                object o = arr[i];
                //转换文本为实际值
                bool bSuc = false;
                moBaseBook.xl_getV(ref o, fldBind.BaseType, ref bSuc);
                // When binding 10 holds a picture field, segment 10 is treated as a file path. It
                // is stored through UpdateFile at the target cell, placed as in FilePropBind and
                // given zero-based because UpdateFile adds one, and the cell value becomes the
                // bare file name.
                if (i == 10 && fldBind.BaseType == CESEnum_BaseType.br_Pic)
                {
                    int photoRow = fldBind.Rng.r1;
                    int photoCol = fldBind.Rng.c1;
                    if (tab.Style == CESEnum_TabStyle.row)
                    {
                        photoRow = r;
                    }
                    else if (tab.Style == CESEnum_TabStyle.col)
                    {
                        photoCol = c;
                    }
                    UpdateFile("pic", fldBind.sheetId - 1, photoRow - 1, photoCol - 1, Path.GetFileName(arr[i]), arr[i],"");
                    o = Path.GetFileName(arr[i]);
                    //备注：是否需要记录undo/redo？答：设计器录制不能记录文件字段的undo/redo
                }
                //本函数不记录redo/undo，所以此处不需要处理此事
         
                //记录影响到的数据表
                string sTable = tab.LocalName;
                if (areas.ContainsKey(sTable))
                {
                    areas[sTable] += "," + fldBind.LocalName;
                }
                else
                {
                    areas.Add(sTable, fldBind.LocalName);

                    //数据表需要清空&数据增加
                    if (tab.Style != CESEnum_TabStyle.block)
                    {
                        this.localDba.DeleteTable(sTable, pm);
                        //先增加具备一对多关系的标志记录
                        cESParams pm2 = new cESParams();
                        pm2.SetText(0, "kk", this.thisBook.kk);
                        pm2.SetInt(1, "mark", 1);
                        cESParams pm3 = new cESParams();
                        pm3.SetText(0, "kk", this.thisBook.kk);
                        pm3.SetInt(1, "mark", 1);
                        if (tab.Style == CESEnum_TabStyle.row)
                        {
                            pm2.SetInt(2, "rn", r - tab.Rng.r1 + 1);
                            this.localDba.InsertTable(sTable, pm2);
                        }
                        else if (tab.Style == CESEnum_TabStyle.col)
                        {
                            pm2.SetInt(2, "rn", c - tab.Rng.c1 + 1);
                            this.localDba.InsertTable(sTable, pm2);
                        }
                        else
                        {
                            pm3.SetInt(2, "rn", r - tab.Rng.r1 + 1);
                            pm3.SetInt(3, "cn", c - tab.Rng.c1 + 1);
                            this.localDba.InsertTable(sTable, pm3);
                        }
                    }
                }

                //向数据库提交
                cESParams pmOut = new cESParams();
                switch (dbType_(fldBind.BaseType))
                {
                    case ESDataTypes.dtDateTime:
                        DateTime dt;
                        bool bDt = DateTime.TryParse(o.ToString(), out dt);
                        pmOut.SetDate(0, fldBind.LocalName, dt, !bDt);
                        break;
                    case ESDataTypes.dtNumeric:
                        double d;
                        bool bD = double.TryParse(o.ToString(), out d);
                        pmOut.SetDouble(0, fldBind.LocalName, d, !bD);
                        break;
                    case ESDataTypes.dtString:
                        pmOut.SetText(0, fldBind.LocalName, o.ToString());
                        break;
                }
                this.localDba.UpdateTable(sTable, pmOut, pm);
            }



            //头像赋值
            ESRtFldStd_BindTo photoRealRtf = fld.m_oFldIdBinds[10];
            int photoRtfId1 = photoRealRtf.BindRtfId;
            if (photoRtfId1 != 0)
            {
                photoRtfId = photoRtfId1;
            }




            //循环结束后，统一处理一次界面显示
            string fldIds = "";
            foreach (string key in areas.Keys)
            {
                // Builds the same "table:fields;table:fields" string as the barcode path, here
                // joined directly.
                if (fldIds == "")
                {
                    fldIds = key + ":" + areas[key];
                }
                else
                {
                    fldIds += ";" + key + ":" + areas[key];
                }
            }

            this.showDataOnFlds(fldIds, false, true, false, false, true);
            if (NeedCalFormulas)
            {
                CalFormulas();
            }

            //然后统一处理一次规则
            XmlElement tsNode = (XmlElement)this.moTpRoot.SelectSingleNode("ts");
            // Rules are collected and applied once for all changed fields, after the display and
            // formulas are current.
            Rules.GetRules(ref sAutoId, fldIds, tsNode);

            if (!string.IsNullOrEmpty(sAutoId))
            {
                Rules rule = new Rules(this, this.m_conn);
                string rEvents = "", rFreshens = "";
                if (!rule.Rule_Apply("first", sAutoId.Split(',').ToList(), null, ref bHasOps, ref bExpanded, ref rEvents, ref rFreshens, false, fld.sheetId, r, c, -1, -1, true))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
