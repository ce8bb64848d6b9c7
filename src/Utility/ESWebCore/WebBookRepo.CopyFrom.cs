/*
 * Holds the case-book operations of WebBookRepo: it writes recognised OCR results into bound
 * fields and list tables, records a signature, passes deletion, work-item handling and undo to
 * cESM, builds a read-only preview book from a template and its table definitions, merges fields,
 * and copies cell values, pictures and links from another repo. The methods share the repo's
 * state: thisBook and its kk key, the local database, the table set m_oTabs, the cell grid in
 * m_oXlBookData, the template root moTpRoot and the calculator moCalculator. NewBookForPreview is
 * the method here that fills that state. SetOCRInfo, mergeAll and CopyFrom read the tables, the
 * cells and the calculator, so these need the state set up in the way NewBookForPreview does it.
 * CopyFrom then calls mergeAll and ExecCal once it has copied the cells.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.IO;

using Newtonsoft.Json;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    public partial class WebBookRepo : ESBaseObj {

        /// <summary>
        /// Walks every bind of the target field. For each bind it adds the bound field to flds and
        /// makes sure a list record exists for position r, c. It writes single-value parts
        /// (OCRPartType 0) into that record and gathers the tables of multi-row parts (OCRPartType
        /// 1). Afterwards it inserts one record per OCR item into each gathered table, redisplays
        /// the touched fields, recalculates formulas when needed and applies the rules those fields
        /// trigger. It returns false only when Rule_Apply fails, and by then all data writes are
        /// already done.
        /// </summary>
        internal bool SetOCRInfo(int rtfId, int r, int c,OCRInfo oInfo, ref bool bHasOps, ref bool bExpanded)
        {
            XlField oTargetFld = m_oTabs.GetFld(rtfId);
            XlTable oXlTab = oTargetFld.Parent;
            string ruleIds = "";
            Dictionary<string,string> flds = new Dictionary<string,string>();
            // primary is the key for select and update. Slot 0 holds kk. Slot 1 holds rn or cn,
            // and it is set only in the list-table branch below, so a later bind without that
            // branch reuses the value an earlier bind left there.
            CLDBCommon.cESParams primary = new cESParams();
            string strFlds = "";
            primary.SetText(0, "kk", thisBook.kk);
            ESStdOCRRepo oOcrRepo = new ESStdOCRRepo();
            ESStdOCR oFldStd=new ESStdOCR();
            oOcrRepo.Connect(this.m_conn, "", "");
            // oFldStd.ResultParts is indexed with the same position j as m_oFldIdBinds in the
            // multi-row loop, so both lists must stay in the same order.
            oFldStd = oOcrRepo.GetOne(oTargetFld.stdName);
            // 多行
            List<XlTable> mltTabs = new List<XlTable>();
            for (int i = 0; i <= oTargetFld.m_oFldIdBinds.Count - 1; i++)
            {
                ESRtFldStd_BindTo oBind = oTargetFld.m_oFldIdBinds[i];

                int bindFld = oBind.BindRtfId;
                if (bindFld != 0)
                {
                    XlField oBindFld = m_oTabs.GetFld(bindFld);
                    XlTable oTargetTab = oBindFld.Parent;

                    string targetTab = oTargetTab.LocalName;

                    // flds maps a table's local name to its comma-joined field names. For example,
                    // binds to fields A and B of table T give T -> "A,B".
                    if (flds.ContainsKey(targetTab))
                        flds[targetTab] = flds[targetTab] + "," + oBindFld.LocalName;
                    else
                        flds.Add(targetTab, oBindFld.LocalName);

                    //定位时，光来的记录可能不存在，因此根据情况需要增加记录。
                    if (oBind.OCRPartType == 0 && oTargetTab.Style != CESEnum_TabStyle.None)
                    {
                        if (oTargetTab.Style == CESEnum_TabStyle.HeatMap)
                        {
                            throw new Exception("交叉表暂未实现。");
                        }
                        else
                        {
                            // recno counts from 1, measured from the bound field's first row
                            // (ListInCol) or its first column (ListInRow). Example: a ListInCol
                            // field starting at row 5 with r = 7 gives 7 - 5 + 1 = 3.
                            int recno = oTargetTab.Style == CESEnum_TabStyle.ListInCol ?
                                r - oBindFld.Rng.r1 + 1 : c - oBindFld.Rng.c1 + 1;

                            primary.SetInt(1, oTargetTab.Style == CESEnum_TabStyle.ListInCol ? "rn" : "cn", recno);
                            // The select asks for the fields gathered so far for this table under
                            // kk and recno. When no row comes back, a record with mark 1 is
                            // inserted so the update below has a row to write into.
                            using (IESRecordset recordset = localDba.SelectTable(targetTab, flds[targetTab], primary))
                            {
                                if (recordset.rowCount == 0)
                                {
                                    cESParams recordM = new cESParams();
                                    recordM.SetText(0, "kk", thisBook.kk);
                                    recordM.SetInt(1, "mark", 1);
                                    if (oTargetTab.Style == CESEnum_TabStyle.ListInCol)
                                    {
                                        // Passing recordM.count as the index appends after kk and
                                        // mark, so rn or cn lands in slot 2.
                                        recordM.SetInt(recordM.count, "rn", recno);
                                    }
                                    else if (oTargetTab.Style == CESEnum_TabStyle.ListInRow)
                                    {
                                        recordM.SetInt(recordM.count, "cn", recno);
                                    }
                                    else
                                    {
                                        throw new Exception("交叉表暂未实现。");
                                    }
                                    localDba.InsertTable(targetTab, recordM);
                                }
                            }
                        }
                    }

                    // OCR中为命中的信息不会保存
                    if (oBind.BindRtfId != 0)
                    {
                        // A content key that the recognised result lacks was not hit, and is not
                        // written.
                        if (oBind.OCRPartType == 0 && oInfo.Infos.ContainsKey(oBind.Content))
                        {
                            cESParams primaryM = new cESParams();
                            // Base types other than date, double and text set nothing on primaryM.
                            ESDataTypes bDtIntMain = dbType_(oBindFld.BaseType);
                            switch (bDtIntMain)
                            {
                                case ESDataTypes.dt_Date_Ver3:
                                    // Text that is no date or number is written as null, as the
                                    // multi-row fill below does.
                                    DateTime dtMain;
                                    bool bDtMain = DateTime.TryParse(oInfo.Infos[oBind.Content], out dtMain);
                                    primaryM.SetDate(0, oBindFld.LocalName, dtMain, !bDtMain);
                                    break;
                                case ESDataTypes.dt_Double_Ver3:
                                    double dMain;
                                    bool bDMain = Double.TryParse(oInfo.Infos[oBind.Content], out dMain);
                                    primaryM.SetDouble(0, oBindFld.LocalName, dMain, !bDMain);
                                    break;
                                case ESDataTypes.dt_Text_Ver3:
                                    primaryM.SetText(0, oBindFld.LocalName, oInfo.Infos[oBind.Content]);
                                    break;
                            }
                            // The update is keyed by primary, which is kk plus the rn or cn set
                            // for this bind.
                            localDba.UpdateTable(targetTab,
                                primaryM,
                                primary);
                        }
                        else if(oBind.OCRPartType == 1)
                        {
                            // A table is added to mltTabs only once, even when several multi-row
                            // parts bind to it, so its records are inserted once per item and not
                            // once per part.
                            if (mltTabs.FirstOrDefault(o=>o.TabId==oTargetTab.TabId)==null)
                                mltTabs.Add(oTargetTab);
                        }
                    }
                }
            }

            // OCR 多行则自动增加行
            foreach (XlTable oTab in mltTabs)
            {
                // OCR中识别到的信息保存到关联的多行文本中
                for (int i = 0; i < oInfo.Items.Count; i++)
                {
                    object item = oInfo.Items[i];
                    cESParams primaryM = new cESParams();
                    // Each item becomes a new record under kk with mark 1, numbered from 1. For
                    // example, three items give records 1, 2 and 3.
                    primaryM.SetText(0, "kk", thisBook.kk);
                    primaryM.SetInt(1, "mark", 1);
                    if (oTab.Style == CESEnum_TabStyle.ListInCol)
                    {
                        primaryM.SetInt(primaryM.count, "rn", i + 1);
                    }
                    else if (oTab.Style == CESEnum_TabStyle.ListInRow)
                    {
                        primaryM.SetInt(primaryM.count, "cn", i + 1);
                    }
                    else
                    {
                        throw new Exception("交叉表暂未实现。");
                    }
                        
                    for (int j = 0; j <= oTargetFld.m_oFldIdBinds.Count - 1; j++)
                    {
                        ESRtFldStd_BindTo oBind = oTargetFld.m_oFldIdBinds[j];
                        if (oBind.BindRtfId != 0)
                        {
                            XlField oBindFld = m_oTabs.GetFld(oBind.BindRtfId);
                            // Only binds whose field lies in the table being filled contribute
                            // values to this record.
                            if (oTab.TabId == oBindFld.Parent.TabId)
                            {
                                string targetTab = oBindFld.LocalName;
                                if (oBind.BindRtfId != 0 && oBind.OCRPartType == 1)
                                {
                                    string propName = oFldStd.ResultParts[j].PartName;
                                    // The item's value is read by reflection from the property
                                    // named by the result part at the same position as the bind,
                                    // then turned into text.
                                    string val = item.GetType().GetProperty(propName).GetValue(item, null).ToString();
                                    switch (dbType_(oBindFld.BaseType))
                                    {
                                        case ESDataTypes.dt_Date_Ver3:
                                            DateTime dt;
                                            bool bDDt = DateTime.TryParse(val, out dt);
                                            // When parsing fails, the last argument is true,
                                            // following the single-value case above where such
                                            // text is written as null.
                                            primaryM.SetDate(primaryM.count, oBindFld.LocalName, dt, !bDDt);
                                            break;
                                        case ESDataTypes.dt_Double_Ver3:
                                            double d;
                                            bool bDD = double.TryParse(val, out d);
                                            primaryM.SetDouble(primaryM.count, oBindFld.LocalName, d, !bDD);
                                            break;
                                        case ESDataTypes.dt_Text_Ver3:
                                            primaryM.SetText(primaryM.count, oBindFld.LocalName, val);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    // Each record is inserted with whatever columns the matching binds added after
                    // kk, mark and the record number.
                    localDba.InsertTable(
                        oTab.LocalName,
                        primaryM);
                }
            }

            // strFlds joins flds as "table:fields" pairs separated by semicolons. For example, T
            // -> "A,B" and U -> "C" give "T:A,B;U:C". The same string selects the fields to
            // redisplay and the rules to look up.
            foreach (string key in flds.Keys)
            {
                if (strFlds == "")
                    strFlds = key + ":" + flds[key];
                else
                    strFlds += ";" + key + ":" + flds[key];
            }

            showDataOnFlds(strFlds, false);
            if (NeedCalFormulas)
            {
                CalFormulas();
            }

            // 规则计算公式引用规则执行
            XmlElement tsNode = ((XmlElement)moTpRoot.SelectSingleNode("ts"));
            // GetRules fills ruleIds with a comma-separated list of rule ids, found from strFlds
            // and the ts node of the template root.
            Rules.GetRules(ref ruleIds, strFlds, tsNode);

            if (!string.IsNullOrEmpty(ruleIds))
            {
                Rules rules = new Rules(this, m_conn);
                string msg = "", url = "";
                // The rules run at the target field's sheet with the given r and c. A failed apply
                // returns false, and bHasOps and bExpanded carry back whatever the rules set.
                if (!rules.Rule_Apply("first", ruleIds.Split(',').ToList(), null,
                    ref bHasOps, ref bExpanded, ref msg, ref url, false, oTargetFld.sheetId, r, c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a sign entry for field fId, creating the list on first use. It also marks the
        /// field's loaded sign record as changed, so later code can see it. The method always
        /// returns true.
        /// </summary>
        public bool SetSignContent(int fId, int SignId)
        {
            int rttId = rtTables.FindFld(fId).RttId;
            if (m_oXlBookData.signs == null)
                m_oXlBookData.signs = new List<SignInfo>();
            m_oXlBookData.signs.Add(new SignInfo()
            {
                rtfId = fId,
                rtId = thisBook.RtId,
                rttId = rttId,
                signId = SignId
            });
            if (m_oSignRcs != null)
            {
                // Only the first record with this RtfId is flagged.
                ESSignRcInfo sri = m_oSignRcs.FirstOrDefault(o => o.RtfId == fId);
                if (sri != null)
                    sri.changed = true;
            }
            return true;
        }

        /// <summary>
        /// Opens each case with MarkOpen and then deletes it. The first failure copies cESM's error
        /// and returns false, and cases earlier in the list stay deleted. oResult is reused across
        /// all ids.
        /// </summary>
        public bool Delete(List<string> rcIds, string rtId)
        {
            cESM md = new cESM();
            md.Connect(m_conn, "", "");

            bool bDefaultNeedCopy = false;
            cSaveResult oResult = new cSaveResult();
            foreach(string rcId in rcIds){
                if (!md.MarkOpen(rcId, "", false, ref bDefaultNeedCopy))
                {
                    SetErr(md.ErrInfo);
                    return false;
                }

                if (!(md.CaseDelete(rcId, rtId, ref oResult, false, "", false, true)))
                {
                    SetErr(md.ErrInfo);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// isBack picks between sending the work items back and dealing with them. Either failure
        /// copies cESM's error and returns false.
        /// </summary>
        public bool DealWis(string rtId, string rcIds, string wiIds, string xml, bool isBack=false)
        {
            cESM md = new cESM();
            md.Connect(m_conn, "", "");

            if (isBack)
            {
                string strParasNeedModifies = "";
                cSaveResult dataToSave = new cSaveResult();
                if (!md.BatchBackWorkItem(rtId, wiIds, xml, rcIds, ref strParasNeedModifies, ref dataToSave))
                {
                    SetErr(md.ErrInfo);
                    return false;
                }
            }
            else
            {
                if (!(md.DealWis(rtId, wiIds, xml, rcIds)))
                {
                    SetErr(md.ErrInfo);
                    return false;
                }
            }
            return true;
        }

        public bool Undo(string rcId, string wiId)
        {
            // 登记旧的案件数据(DataCopyURL)
            cESM oESM = new cESM();
            oESM.Connect(this.m_conn, "", "");
            bool bCanUndo = false;

            // Only a process admin or an admin is checked with NextStepsHasCom. Everyone else
            // keeps bCanUndo false, so the last argument passed to oESM.Undo is true for them.
            if (m_conn.loginInfo.isProcessAdmin || m_conn.loginInfo.isAdmin)
            {
                bCanUndo = oESM.NextStepsHasCom(wiId);
            }

            string sDataCopyURL = "";
            string info = "";
            cSaveResult dataToSave = new cSaveResult();
            if (!oESM.Undo(wiId, ref sDataCopyURL, ref info, ref dataToSave, !bCanUndo))
            {
                // When cESM reports a failure without an error number, the resource message is
                // used instead.
                if (oESM.ErrNumber != 0)
                {
                    SetErr(oESM.ErrInfo);
                }
                else
                {
                    SetErr(-1, VBFuncs.GetString(mRm, "R84281", "本工作项目下一步已处理，不能撤回。"));
                }
                return false;
            }
            // A non-blank data-copy URL from the undo is sent on as an auto-save message.
            if (!string.IsNullOrWhiteSpace(sDataCopyURL))
            {
                Util.SendESMsg(m_conn, CESEnum_IMesop.UtilAutoSave, sDataCopyURL);
            }
            return true;
        }

        /// <summary>
        /// Builds a read-only book under a random kk. It loads the table definitions and the
        /// template XML, puts the template root and the generated table XML under a new tp element,
        /// and loads the web content into the local database. It then prepares the formats,
        /// formulas, sheet data, calculator, styles and XlTables. It returns false with an error
        /// when the template is empty, equals "a" or is not valid XML.
        /// </summary>
        public bool NewBookForPreview(string rtId)
        {
            // 新建表单
            string kk = Pubfunc.GetRndName();
            thisBook = new CaseBookInfo()
            {
                RtId = rtId,
                IsReadOnly = true,
                kk = kk
            };
            ESRtTableRepo oRepo = new ESRtTableRepo();
            oRepo.Connect(m_conn, "", "");
            m_oESTabs = oRepo.GetAll(rtId, true, false, false);
            m_oXlBookData = new XlBookData()
            {
                kk = kk,
                cells = new List<List<List<cell>>>(),
                sheets= new List<sheet>(),
                cssLst = new Dictionary<string, cssXl>(),
                cssFonts = new Dictionary<string, cssfont>(),
                cssBorders = new Dictionary<string, cssborder>()
            };
            Dictionary<int, string> hFldsCss = new Dictionary<int, string>();
            //获取案件预览样式数据
            cTmp oTmp = new cTmp();
            cTmpRepo oTmpRp = new cTmpRepo();
            oTmpRp.Connect(m_conn, "", "");
            string TPXmlCase = oTmpRp.GetCss(thisBook.RtId, false);
            if (string.IsNullOrEmpty(TPXmlCase))
            {
                m_err.SetError(-1, mRm.GetString("R84216"), "", CESEnum_ErrType.Ordinary);
                return false;
            }
            // The empty template and this value each get their own resource message.
            if (TPXmlCase == "a")
            {
                m_err.SetError(-1, mRm.GetString("R84217"), "", CESEnum_ErrType.Ordinary);
                return false;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(TPXmlCase);
            }
            catch (Exception e)
            {
                m_err.SetError(-1, mRm.GetString("R84218") + e.Message, "", CESEnum_ErrType.Ordinary);
                return false;
            }
            XmlElement root = doc.DocumentElement;
            // moTpRoot is created by doc but never appended to it, so the template root moved
            // under it is not in doc's child list.
            moTpRoot = doc.CreateElement("tp");
            moTpRoot.AppendChild(root);
            moWebContentRoot = root;
            moCsRoot = ((XmlElement)root.SelectSingleNode("cs"));
            moBkRoot = ((XmlElement)root.SelectSingleNode("bk"));
            moCssRoot = ((XmlElement)root.SelectSingleNode("css"));
            moOptions = ((XmlElement)root.SelectSingleNode("options"));
            moChartsRoot = ((XmlElement)root.SelectSingleNode("charts"));
            moStsRoot = ((XmlElement)root.SelectSingleNode("sts"));
            moFormat = new ESFormat(moStsRoot);

            string aTableXml = m_oESTabs.GenerateXML(true,"","",new Dictionary<string,string>());
            // Reloading doc replaces only its own children, so root stays under moTpRoot. The
            // table root then becomes moTpRoot's second child.
            doc.LoadXml(aTableXml);
            XmlElement root1 = doc.DocumentElement;
            moTpRoot.AppendChild(root1);
            moTsNode = root1;
            bool oldVersion = false;
            //获取案件预览样式数据
            WebContentHelper.LoadWebContent2DB(m_oLocalDba, ref moTpRoot, thisBook.kk, ref oldVersion);

            using (IESRecordset rstIfsts = WebContentHelper.GetIfsts(m_oLocalDba, thisBook.kk))
            {
                moIfFormat = new ESFormat(rstIfsts);
            }
            m_hAllFormula = WebContentHelper.GetAllFormula(m_oLocalDba, thisBook.kk);
            //生成简化Sheet数据并加载替换内容
            MakeSheetInfo();

            // The calculator is built only after the formats, the formulas and MakeSheetInfo have
            // run, since it takes their results as arguments. Its tables are handed over later
            // with SetXlTables.
            moCalculator=new ESCalculator(
                ref moTpRoot,
                ref m_oXlBookData.cells,
                ref moFormat,
                ref moIfFormat,
                m_oXlBookData.sheets,
                m_oPushResult,
                m_hAllFormula);

            //生成样式简化数据
            MakeCssInfo(hFldsCss);
            // This assigns the same XmlElement, not a copy, so both fields point to one tree.
            moTpRoot_old = moTpRoot;

            thisBook.TpXml = TpXml;
            thisBook.TpXml_old = TpXml_old;
            // Json.NET writes XML attributes as "@name" keys. The Replace drops the "@" after each
            // quote, so an attribute key like "@w" comes out as "w".
            thisBook.StsXmlToJson = JsonConvert.SerializeXmlNode(moStsRoot).Replace("\"@", "\"");
            //转存Table到XlTable

            m_oTabs = new XlTables();
            XlTable oXlTab;

            // Each table other than HeatMap yields one XlTable. A HeatMap table yields three,
            // built with parts 1, 2 and 0 in that order.
            for (int idxTab = 0; idxTab < m_oESTabs.Count; idxTab++)
            {
                ESRtTable oTab = m_oESTabs[idxTab];
                if (oTab.Style != CESEnum_TabStyle.HeatMap)
                {
                    oXlTab = new XlTable();
                    initTables_1Tab_(ref oXlTab, ref oTab, "", -1, "");
                    m_oTabs.Add(oXlTab);
                }
                else //交叉表作特殊处理
                {
                    string sTbTypes = "1,2,0";
                    foreach (string iTbTp in sTbTypes.Split(','))
                    {
                        oXlTab = new XlTable();
                        initTables_1Tab_(ref oXlTab, ref oTab, "", Convert.ToInt32(iTbTp), "");
                        m_oTabs.Add(oXlTab);
                    }
                }
            }
            AdjustXlDtRngFromXml();

            // SetXlTables runs only after m_oTabs is filled and its ranges are adjusted from the
            // XML.
            moCalculator.SetXlTables(m_oTabs);

            MakeArrv(hFldsCss, "");
            return true;
        }

        /// <summary>
        /// For each visible merged field, merges its range in the table's style. When
        /// MergeDependFld names a field "F" plus that id in the same table, the merge is done by
        /// value, with that field's range as the reference.
        /// </summary>
        internal void mergeAll()
        {
            foreach (XlTable ot in Tabs.Tables)
            {
                foreach (XlField of in ot.Flds)
                {
                    if (!of.isHidden && of.IsMerge)
                    {
                        XlRng FldDependRng = null;
                        XlField dependFld = null;
                        bool IsMergeByVal = false;
                        if (of != null && of.IsMerge)
                        {
                            int dependFldId = of.MergeDependFld;
                            // An id of 0 means there is no dependent field, and the range is
                            // merged plainly.
                            if (dependFldId != 0)
                            {
                                dependFld = ot.Fld("F" + dependFldId);
                            }
                            if (dependFld != null)
                            {
                                IsMergeByVal = true; //有依赖栏位
                                FldDependRng = GetXlRngOnFld_(ref dependFld, ot.Style);
                            }
                            XlRng FldMergeRng = of.Rng;
                            xl_setMerge(FldMergeRng, ot.Style, IsMergeByVal, FldDependRng);
                        }
                    }
                }
            }
        }

        // The last number given to a copied picture, link or file, so that copies made within
        // one tick of the clock still get numbers of their own.
        private long m_lastFileNo;

        /// <summary>
        /// Returns the clock ticks, or the last number plus one when the clock has not moved on.
        /// Example: the last number is 1000 and Ticks is still 1000, so it returns 1001 and stores
        /// it.
        /// </summary>
        private long NextFileNo()
        {
            return m_lastFileNo = Math.Max(DateTime.Now.Ticks, m_lastFileNo + 1);
        }

        /// <summary>
        /// Looks in the work directory for a file whose name starts with no. If none is found, it
        /// asks cESM to bring the file local, and returns "" if that yields nothing. It then copies
        /// the file under a new numbered name and returns the new path.
        /// </summary>
        private string GetPicOrLinkFile(string no, CESEnum_PicOrLink type)
        {
            string ext = "";
            string[] files = Directory.GetFiles(m_conn.loginInfo.workDir).Where(t => Path.GetFileName(t).StartsWith(no)).ToArray();
            string file = files.FirstOrDefault();
            if (string.IsNullOrEmpty(file))
            {
                cESM esm = new cESM();
                esm.Connect(m_conn, "", "");
                file = esm.picToLocal(no, (int)type);
                if (string.IsNullOrEmpty(file)) return "";
            }
            bool isPic = Regex.IsMatch(file, @"(bmp|jpg|jpeg|png|gif)$", RegexOptions.IgnoreCase);
            string fileName = Path.GetFileName(file);
            if (type == CESEnum_PicOrLink.Link)
            {
                // For links, the name is cut after the first underscore, so "123_report.pdf"
                // becomes "report.pdf". A name without an underscore is kept whole, since IndexOf
                // returns -1.
                fileName = fileName.Substring(fileName.IndexOf("_") + 1);
            }
            // The ticks prefix, one more than the last number where the clock has not moved on,
            // gives each copy a new name, so File.Copy does not hit an existing file.
            string newfile = m_conn.loginInfo.workDir + "\\" + NextFileNo() + "_" + fileName;
            File.Copy(file, newfile);
            return newfile;
        }

        // 复制上传文件转存到新文件表
        private void CopyFile(CESEnum_PicOrLink type, string path, string kk, string name, int fldId, int sh, int r, int c,string disp="")
        {
            // Slots 0 to 9 are shared by pictures and links, with an empty no and state 1. Links
            // add display and fileName in slots 10 and 11 and go to case_link. Pictures go to
            // case_pic.
            cESParams CP = new cESParams();
            CP.SetText(0, "kk", kk);
            CP.SetText(1, "no", "");
            CP.SetInt(2, "state", 1);
            CP.SetText(3, "name", name);
            CP.SetText(4, "type", Path.GetExtension(path));
            CP.SetText(5, "path", path);
            CP.SetInt(6, "rtfId", fldId);
            CP.SetInt(7, "sh", sh);
            CP.SetInt(8, "r", r);
            CP.SetInt(9, "c", c);
            if (type == CESEnum_PicOrLink.Picture)
            {
                m_oLocalDba.InsertTable("case_pic", CP);
            }
            else
            {
                CP.SetText(10, "display", disp);
                CP.SetText(11, "fileName", Path.GetFileName(path));
                m_oLocalDba.InsertTable("case_link", CP);
            }
        }

        // 将单元格中的相对地址映射为工作目录下的物理路径
        private string MapCellSrc(HttpServerUtility server, string src)
        {
            // src is URL-decoded and mapped under the application root. With an empty src or
            // workDir, the mapped path is returned unchecked. Otherwise the full path must lie
            // inside workDir or an exception is thrown.
            string path = server.MapPath("~/" + server.UrlDecode(src));
            string workDir = m_conn.loginInfo.workDir;
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(workDir))
                return path;
            string fullPath = Path.GetFullPath(path);
            // The trailing separator keeps a sibling folder from passing. For example, with
            // workDir C:\work, C:\workx\a.png does not start with C:\work\ and is refused.
            string baseDir = Path.GetFullPath(workDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("文件不在工作目录内：" + src);
            return fullPath;
        }

        // 合并单元格时，取有值的源单元格
        private cell GetMergeCell(cell cell, List<List<cell>> tab, int r, int c)
        {
            // mergedR and mergedC are offsets back to the merged block's source cell, and r and c
            // are 1-based. Example: r = 5, c = 3 with mergedR "2" and mergedC empty gives
            // tab[2][2], which is row 3, column 3.
            int mergedR = string.IsNullOrEmpty(cell.mergedR) ? 0 : int.Parse(cell.mergedR);
            int mergedC = string.IsNullOrEmpty(cell.mergedC) ? 0 : int.Parse(cell.mergedC);
            return tab[r - 1 - mergedR][c - 1 - mergedC];
        }

        /// <summary>
        /// Makes two passes over the source tables. The first expands this book's list tables that
        /// have editable fields so they hold at least as many records as the source. The second
        /// copies cell values of editable fields, giving pictures and links new numbers and file
        /// records, and queues changed auto cells. It then merges fields, builds the rule intervals
        /// and recalculates the queued cells.
        /// </summary>
        internal void CopyFrom(WebBookRepo src)
        {
            HttpServerUtility Server = HttpContext.Current.Server;
            List<string> calCells = new List<string>();

            foreach (XlTable tab in src.Tabs)
            {
                XlTable tab1 = Tabs.GetByName(tab.LocalName);
                if (tab1.Style != CESEnum_TabStyle.None)
                {
                    bool hasEditFld = tab1.Flds.Exists(f => ((int)f.EditStyle) >= 0);
                    if (hasEditFld && tab.RecNum > tab1.RecNum)
                    {
                        // The table grows by the difference, using 0-based sheet, row and column.
                        // For example, 5 source records against 3 here adds 2 rows or columns. The
                        // source table's style picks between rows and columns.
                        ExpandRowCol(tab.Style == CESEnum_TabStyle.ListInCol ? "addrow" : "addcol", tab.RecNum - tab1.RecNum, tab1.SheetId - 1,
                            tab1.Rng.r1 - 1, tab1.Rng.c1 - 1);
                    }
                }
            }

            List<CalParamModel> refCalCells = new List<CalParamModel>();

            foreach (XlTable tab in src.Tabs)
            {
                XlTable tab1 = Tabs.GetByName(tab.LocalName);
                bool hasEditFld = tab1.Flds.Exists(f => ((int)f.EditStyle) >= 0);
                if(hasEditFld)
                {
                    tab1.MaxRn = tab.MaxRn;

                    foreach (XlField fld in tab1.Flds)
                    {
                        // Fields skipped here are statistic fields, fields whose first cell holds
                        // a formula, and fields with EditStyle below zero.
                        if (fld.StdType == CESEnum_StdType.StatisticsGroup || fld.StdType == CESEnum_StdType.StatisticsAll || moCalculator.cellHasFormula(tab1.SheetId, fld.Rng.r1, fld.Rng.c1) || ((int)fld.EditStyle) < 0)
                            continue;
                                                
                        XlField fld1 = tab.Fld(fld.LocalName);

                        // rCount and cCount are the extra rows and columns beyond the first cell,
                        // taken from the source field's range. Example: ListInCol with r1 = 4 and
                        // r2 = 6 visits r = 0 to 2, so three cells. A None-style table copies only
                        // the first cell.
                        int rCount = tab1.Style == CESEnum_TabStyle.ListInCol || tab1.Style == CESEnum_TabStyle.HeatMap ? fld1.Rng.r2 - fld1.Rng.r1 : 0;
                        int cCount = tab1.Style == CESEnum_TabStyle.ListInRow ||
                                     tab1.Style == CESEnum_TabStyle.HeatMap
                            ? fld1.Rng.c2 - fld1.Rng.c1
                            : 0;

                        for (int r = 0; r <= rCount; r++)
                        {
                            for (int c = 0; c <= cCount; c++)
                            {
                                cell cell1 = Util.GetCell(m_oXlBookData.cells, fld.sheetId, fld.Rng.r1 + r, fld.Rng.c1 + c);
                                cell cell2 = Util.GetCell(src.m_oXlBookData.cells, fld1.sheetId, fld1.Rng.r1 + r, fld1.Rng.c1 + c);
                                if (fld.IsMerge)
                                {
                                    // For merged fields the source value is taken from the merged
                                    // block's source cell, not from the covered cell.
                                    cell2 = GetMergeCell(cell2, src.m_oXlBookData.cells[fld1.sheetId - 1], fld1.Rng.r1 + r, fld1.Rng.c1 + c);
                                }
                                // The change is measured before the overwrite, and only changed
                                // cells are queued for recalculation.
                                bool hasChanged = cell1.v != cell2.v;
                                cell1.v = cell2.v;
                                cell1.txt = cell2.txt;


                                if (!string.IsNullOrEmpty(cell1.v))
                                {
                                    if (fld1.BaseType == CESEnum_BaseType.Picture) // 照片
                                    {
                                        // Pictures and links get a new ticks-based number as their
                                        // value (one more than the last where the clock has not
                                        // moved on), so the copy gets its own file record and does
                                        // not share the source's. A picture without a source path
                                        // has no file to record.
                                        cell1.v = NextFileNo().ToString();
                                        cell1.src = cell2.src;
                                        if (!string.IsNullOrEmpty(cell2.src))
                                            CopyFile(CESEnum_PicOrLink.Picture, MapCellSrc(Server, cell1.src),thisBook.kk,cell1.v,fld.fldId,fld.sheetId,fld.Rng.r1+r,fld.Rng.c1+c); 
                                    }
                                    if (fld1.BaseType == CESEnum_BaseType.Link)
                                    {
                                        // As with pictures, the link gets a new number as its
                                        // value, and a record is written only when a file is
                                        // found.
                                        cell1.v = NextFileNo().ToString();
                                        cell1.src = cell2.src;
                                        if (!string.IsNullOrEmpty(cell2.src))
                                        {
                                            string path = MapCellSrc(Server, cell1.src);
                                            string fileName = Path.GetFileName(path);
                                            // The copy is named with the new number in front of
                                            // the source name taken after its first underscore.
                                            // For example, "77_a.doc" becomes "<new
                                            // number>_a.doc".
                                            fileName = fileName.Substring(fileName.IndexOf("_") + 1);
                                            string newfileName = m_conn.loginInfo.workDir + "\\" + cell1.v + "_" + fileName;
                                            System.IO.File.Copy(path, newfileName);
                                            CopyFile(CESEnum_PicOrLink.Link, newfileName, thisBook.kk, cell1.v, fld.fldId, fld.sheetId, fld.Rng.r1 + r, fld.Rng.c1 + c, cell1.txt);
                                        }
                                        else if (!(string.IsNullOrEmpty(cell2.v) || !string.IsNullOrEmpty(cell2.src)))
                                        {
                                            // This is reached when the source cell has a value but
                                            // no path. The file is then fetched by the old value,
                                            // copied, recorded, and its relative path stored on
                                            // the cell.
                                            var path = GetPicOrLinkFile(cell2.v, CESEnum_PicOrLink.Link);
                                            if (!string.IsNullOrEmpty(path))
                                            {
                                                CopyFile(CESEnum_PicOrLink.Link, path, thisBook.kk, cell1.v, fld.fldId, fld.sheetId, fld.Rng.r1 + r, fld.Rng.c1 + c, cell1.txt);
                                                cell1.src = Util.MakeRelative(path);
                                            }
                                        }
                                    }
                                }

                                if (hasChanged && !string.IsNullOrEmpty(cell1.auto))
                                {
                                    // The queued position is 0-based, so sheet 1, row 4, column 2
                                    // becomes t = 0, r = 3, c = 1.
                                    CalParamModel calParam = new CalParamModel
                                    {
                                        t = fld.sheetId-1,
                                        r = fld.Rng.r1 + r - 1,
                                        c = fld.Rng.c1 + c - 1,
                                        auto = int.Parse(cell1.auto)
                                    };
                                    refCalCells.Add(calParam);
                                }
                            }
                        }
                    }
                }
            }

            // Merging runs once, after every value has been copied.
            mergeAll();

            // 判断是否可停止
            var reIntervals = m_oRuleQrys.Where(r => Util.HasIntersection(r.Op, CESEnum_OpTriggers.T_AutoTrigger.GetHashCode().ToString(), ","))
                .Select(r => new CaseBookRuleInterval { Id = r.RuleId,
                    Name = r.RuleName,
                    Sec = r.IntervalUnit == CESEnum_TimeUnit.Minute? r.HInterval * 60 : r.HInterval,
                    HasStopCond = !string.IsNullOrEmpty(r.StopCondText),
                    CanStart = string.IsNullOrEmpty(r.StartCondText) || ExecStartCond(r.RuleId)});

            // The query is lazy, so ExecStartCond runs here, when the list is built.
            thisBook.RulesInterval = new List<CaseBookRuleInterval>(reIntervals);

            string startRules = "";
            // The queued cells are recalculated after merging. startRules collects the
            // rules whose start condition passes across all calls.
            foreach (CalParamModel calItem in refCalCells)
            {
                bool expanded = false;
                bool hasOps = false;
                string openIds = "";
                bool creWord = false;
                ArrayList arrCharts = new ArrayList();
                // Each queued cell gets fresh flags, chart list and open ids. The two trailing -1
                // arguments are the same for every call.
                ExecCal(
                    calItem
                    , ""
                    , arrCharts
                    , ref hasOps
                    , ref expanded
                    , ref openIds
                    , ref creWord
                    , ref startRules
                    , -1
                    , -1
                );
            }
        }
    }
}
