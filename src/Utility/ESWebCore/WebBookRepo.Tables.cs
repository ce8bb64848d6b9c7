using System;
using System.Collections.Generic;
using GarsaLio.Models;
using System.Xml;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The steps of WebBookRepo that read the template's tables into the book, their records from
    /// the local database and their ranges, and mark the cells with what a change to them sets
    /// going.
    /// </summary>
    public partial class WebBookRepo
    {
        /// <summary>The book's tables (m_oTabs) from the template's tables, a cross table as its three parts, handed to the calculator.</summary>
        private void GetTables()
        {
            m_oTabs = new XlTables();
            for (int i = 0; i < m_oESTabs.Count; i++)
            {
                ESRtTable oTab = m_oESTabs[i];
                foreach (int part in oTab.Style == CESEnum_TabStyle.HeatMap ? new[] { 1, 2, 0 } : new[] { -1 })
                {
                    XlTable oXlTab = new XlTable();
                    initTables_1Tab_(ref oXlTab, ref oTab, "", part, "");
                    m_oTabs.Add(oXlTab);
                }
            }
            AdjustXlDtRngFromXml();
            moCalculator.SetXlTables(m_oTabs);
        }

        /// <summary>
        /// One table of the book from a template table and its t node in ts: its range, and a field
        /// for each of its fields (of a cross table, those whose head mark is part) in flds (all
        /// when empty); the fields in lockFlds are locked.
        /// </summary>
        private void initTables_1Tab_(ref XlTable xlTab, ref ESRtTable tab, string flds, int part, string lockFlds)
        {
            XmlElement tNode = (XmlElement)moTsNode.SelectSingleNode("t[@i='" + tab.Id + "']");
            xlTab.TabId = tab.Id;
            if (part >= 0) xlTab.LocalName = "T" + tab.Id + "_" + part;
            xlTab.TabName = tab.Name;
            xlTab.Style = tab.Style;
            xlTab.SheetId = tab.SheetId;
            xlTab.IsCross = part >= 0;
            xlTab.ExtDownward = tNode.GetAttribute("ev") == "1";
            xlTab.ExtRightward = tNode.GetAttribute("eh") == "1";
            xlTab.InitRng(Util.GetAttributeInt(tNode, "r1"), Util.GetAttributeInt(tNode, "c1"), Util.GetAttributeInt(tNode, "r2"), Util.GetAttributeInt(tNode, "c2"));
            string names = "";
            foreach (ESRtField f in tab.Fields)
            {
                string local = XlField.MakeLocalName(f.Id);
                if ((part >= 0 && f.HeadMark != part) || (flds != "" && !Pubfunc.f_itemExists(local, flds, ","))) continue;
                XmlElement fNode = (XmlElement)tNode.SelectSingleNode("f[@i='" + f.Id + "']");
                XlField fld = new XlField
                {
                    fldId = f.Id, FldName = f.Name, LocalName = local, BaseType = f.BaseType, sheetId = tab.SheetId, headMark = f.HeadMark,
                    l = f.L, NotNull = f.NotNull, NoClear = f.NoClear, IsMerge = f.IsMerge, IgnoreChar = f.IgnoreChar, StdId = f.StdId,
                    StdType = f.FldStdList.Count > 0 ? f.FldStdList[0].StdType : 0, m_oFldStdList = f.FldStdList,
                    m_oFldIdBinds = f.FldStdList.Count > 0 ? f.FldStdList[0].FldIdBinds : new ESRtFldStdBindList(),
                    TriggerAutoId = f.TriggerAutoId, TriggerEncode = f.TriggerEncode, isUrl = f.IsUrl, InputFingerPrint = f.InputFingerPrint, isLock = Pubfunc.f_itemExists(f.Id.ToString(), lockFlds, ","), Parent = xlTab
                };
                fld.Is2dBarcode = fld.StdType == CESEnum_StdType.esStdTypeBarCode;
                fld.IsSignature = fld.StdType == CESEnum_StdType.esStdTypeSignature;
                fld.Rng0.SetRng(Util.GetAttributeInt(fNode, "r1"), Util.GetAttributeInt(fNode, "c1"), Util.GetAttributeInt(fNode, "r2"), Util.GetAttributeInt(fNode, "c2"), tab.SheetId);
                fld.Rng.SetRng(fld.Rng0.r1, fld.Rng0.c1, fld.Rng0.r2, fld.Rng0.c2, tab.SheetId);
                xlTab.AddFld(fld);
                Pubfunc.f_appItemToList(local, ref names, ",");
            }
            xlTab.FldsList = names;
        }

        /// <summary>The ranges of the book's tables and fields, and their record counts, as the ts nodes hold them now.</summary>
        private void AdjustXlDtRngFromXml()
        {
            foreach (XlTable t in m_oTabs.Tables)
            {
                XmlElement tNode = (XmlElement)moTsNode.SelectSingleNode("t[@i='" + t.TabId + "']");
                int r1 = Util.GetAttributeInt(tNode, "r1"), c1 = Util.GetAttributeInt(tNode, "c1"), r2 = Util.GetAttributeInt(tNode, "r2"), c2 = Util.GetAttributeInt(tNode, "c2");
                t.Rng.SetRng(r1, c1, r2, c2, t.SheetId);
                t.RecNum = t.Style == CESEnum_TabStyle.Rows ? r2 - r1 + 1 : t.Style == CESEnum_TabStyle.Columns ? c2 - c1 + 1 : t.RecNum0;
                foreach (XlField f in t.Flds)
                {
                    XmlElement fNode = (XmlElement)tNode.SelectSingleNode("f[@i='" + f.fldId + "']");
                    f.Rng.SetRng(Util.GetAttributeInt(fNode, "r1"), Util.GetAttributeInt(fNode, "c1"), Util.GetAttributeInt(fNode, "r2"), Util.GetAttributeInt(fNode, "c2"), t.SheetId);
                }
            }
        }

        /// <summary>Grows each repeating table of the form to hold the records that the local database has for the case.</summary>
        private void InsRCOnOpenCase_()
        {
            foreach (XlTable t in m_oTabs.Tables)
            {
                if (t.Style != CESEnum_TabStyle.Rows && t.Style != CESEnum_TabStyle.Columns) continue;
                cESParams p = new cESParams();
                p.SetText(0, "kk", thisBook.kk);
                int recs;
                using (IESRecordset rs = m_oLocalDba.ExecQuery("select count(1) from " + t.LocalName + " where kk=?", p))
                    recs = rs.get_fieldsInt(0);
                if (recs > t.RecNum)
                {
                    string flag = t.Style == CESEnum_TabStyle.Rows ? "r" : "c";
                    ExpandForm(flag, recs - t.RecNum, flag == "r" ? t.Rng.r2 : t.Rng.c2, (XmlElement)moTsNode.SelectSingleNode("t[@i='" + t.TabId + "']"), true);
                }
            }
        }

        /// <summary>The template's auto-save-fill fields (AutoSaveFillRtfIds) shown from the values that the local database holds for them.</summary>
        private void GetAutoSaveFillRtfValFromLocal()
        {
            string flds = "";
            foreach (string id in thisBook.AutoSaveFillRtfIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XlField f = m_oTabs.GetFld(Convert.ToInt32(id));
                if (f != null) Pubfunc.f_appItemToList(f.Parent.LocalName + ":" + f.LocalName, ref flds, ";");
            }
            if (flds != "") showDataOnFlds(flds, true);
        }

        /// <summary>
        /// The case's records of table t from the local database in record order: the fields flds
        /// (all of t's when empty), after the record's position (rn, and cn for a table with column
        /// ids) when match asks for it; from and to get the first and last position.
        /// </summary>
        private IESRecordset showData_getRs(ref XlTable t, string flds, bool withmark, bool match, ref int from, ref int to, string orderBy = "")
        {
            bool colId = t.Style == CESEnum_TabStyle.CommonTabHasColId;
            string cols = string.IsNullOrEmpty(flds) ? t.FldsList : flds;
            if (match) cols = (colId ? "rn, cn, " : "rn, ") + cols;
            cESParams p = new cESParams();
            p.SetText(0, "kk", thisBook.kk);
            string pos = colId ? "cast(cn as integer)" : "cast(rn as integer)";
            using (IESRecordset rs = m_oLocalDba.ExecQuery("select min(" + pos + "), max(" + pos + ") from " + t.LocalName + " where kk=?", p))
            {
                from = rs.get_fieldsInt(0);
                to = rs.get_fieldsInt(1);
            }
            return m_oLocalDba.ExecQuery("select " + cols + " from " + t.LocalName + " where kk=? order by "
                + (string.IsNullOrEmpty(orderBy) ? "cast(rn as integer), cast(cn as integer)" : orderBy), p);
        }

        /// <summary>
        /// The cells of recCnt records of field fld from record startRn (and, across, colCnt
        /// from startC): down its column when the table repeats by row, along its row when it
        /// repeats by column; all of the field's cells when recCnt is -1.
        /// </summary>
        private XlRng GetXlRngOnFld_(ref XlField fld, CESEnum_TabStyle style, int recCnt = -1, int startRn = 1, int colCnt = 1, int startC = 1)
        {
            XlRng rng = new XlRng();
            XlRng f = fld.Rng;
            if (recCnt < 0 || style == CESEnum_TabStyle.OneRow)
                rng.SetRng(f.r1, f.c1, f.r2, f.c2, f.sheetIdx);
            else if (style == CESEnum_TabStyle.Columns)
                rng.SetRng(f.r1, f.c1 + startRn - 1, f.r2, f.c1 + startRn + recCnt - 2, f.sheetIdx);
            else if (style == CESEnum_TabStyle.CommonTabHasColId || style == CESEnum_TabStyle.HeatMap)
                rng.SetRng(f.r1 + startRn - 1, f.c1 + startC - 1, f.r1 + startRn + recCnt - 2, f.c1 + startC + colCnt - 2, f.sheetIdx);
            else
                rng.SetRng(f.r1 + startRn - 1, f.c1, f.r1 + startRn + recCnt - 2, f.c2, f.sheetIdx);
            return rng;
        }

        /// <summary>
        /// The book's cells marked with what a change to them sets going (their auto bits: rules,
        /// charts, conditional formats, auto numbers, codes, barcode decoding), and the values and
        /// texts that the open's own steps gave cells (mhResult: t the sheet from 0, r and c from
        /// 1) written into them.
        /// </summary>
        private void AppendAuto2ArrV()
        {
            getAutoChgByRule();
            getAutoChgByChart();
            getAutoChgByFmtCondition();
            GetAutoChgByAutoIdBind();
            GetAutoChgByEncode();
            GetAutoChgByDecode();
            if (mhResult == null) return;
            foreach (Dictionary<string, object> ch in mhResult.Values)
            {
                cell oCell = Util.GetCell(m_oXlBookData.cells, Convert.ToInt32(ch["t"]) + 1, Convert.ToInt32(ch["r"]), Convert.ToInt32(ch["c"]));
                if (ch.ContainsKey("v")) oCell.v = Convert.ToString(ch["v"]);
                if (ch.ContainsKey("txt")) oCell.txt = Convert.ToString(ch["txt"]);
            }
        }

        /// <summary>Recalculates every formula of the book (all), or the ones already queued.</summary>
        private void getAutoChgByFormulors(bool all)
        {
            if (all)
                foreach (KeyValuePair<string, ESWebFormula> f in m_hAllFormula)
                    if (!m_hFormulaCells.ContainsKey(f.Key)) m_hFormulaCells.Add(f.Key, f.Value);
            CalFormulas();
        }
    }
}
