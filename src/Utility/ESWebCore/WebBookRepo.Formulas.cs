/*
 * Shows a case's tables, runs barcode trigger rules, and recalculates formulas when a case opens
 * or its rows and columns change. It also fills per-cell validation, picture and link data, and
 * keeps merged spans consistent when rows or columns are inserted. Cell positions are resolved to
 * fields for auto-id, encode and decode, and the print XML is trimmed to the sheets being printed.
 * Pending formulas collect in m_hFormulaCells, filled by the GetNeedCal* helpers or
 * getFomulaCellsOnPageLoad. CalFormulas then evaluates them into mhResult and empties the set, so
 * the collectors must run before it.
 */
using System;
using System.Collections.Generic;
using System.Xml; //XmlElement;
using GarsaLio.Models;
using System.Linq;


namespace GarsaLio.Utility.ESWebCore
{
    public partial class WebBookRepo : ESBaseObj
    {
        /// <summary>
        /// Calls InsRCOnOpenCase_ first, then shows every tab in m_oTabs order. For each tab that
        /// has a barcode entry, it runs the trigger rules right after that tab is shown. Barcodes
        /// produced by all tabs are gathered and encoded together in one call at the end.
        /// </summary>
        public void showDataOnOpenCase_(bool CallOnOpenCase = false, bool callForShowAutoId = false, bool callForEncode = false, bool callForDecode = false)
        {
            InsRCOnOpenCase_();

            // Reset after each use, so a tab with no entry in m_hBarcodeTabs never reuses the
            // previous tab's barcode.
            string barcode = "";
            string triggerBarcodes = "";
            string triggerBarcodeLinks = "";
            for (int i = 0; i < m_oTabs.Count; i++)
            {
                XlTable tab = m_oTabs.Item(i);
                // Barcode tabs are keyed by "T" followed by the tab id, for example "T12".
                if (m_hBarcodeTabs.ContainsKey("T" + tab.TabId))
                {
                    barcode = m_hBarcodeTabs["T" + tab.TabId];
                }
                // OneRow tabs go to showData_1_, MundaneMatrix tabs to showData_match, and every
                // other style to showData_n_.
                if (tab.Style == CESEnum_TabStyle.OneRow)
                {
                    showData_1_(tab, CallOnOpenCase);
                }
                else if (tab.Style != CESEnum_TabStyle.MundaneMatrix)
                {
                    showData_n_(tab, CallOnOpenCase);
                }
                else
                {
                    showData_match(tab, CallOnOpenCase);
                }
                if (!string.IsNullOrEmpty(barcode))
                {
                    // Creates a new Rules object for each barcode tab, so TriggerList holds only
                    // that tab's results.
                    Rules osRule = new Rules(this, m_conn);
                    osRule.Rule_TriggerRule(barcode, tab);
                    barcode = "";
                    if (osRule.TriggerList.Brcodes.Count > 0)
                    {
                        // Full barcodes are appended comma-separated. The link list keeps only the
                        // text before the first '.', de-duplicated within one tab. For example,
                        // "5.1" and "5.2" add "5.1,5.2" and "5". A prefix produced by two
                        // different tabs appears twice.
                        triggerBarcodes += (!string.IsNullOrEmpty(triggerBarcodes) ? "," : "") + string.Join(",", osRule.TriggerList.Brcodes);
                        triggerBarcodeLinks += (!string.IsNullOrEmpty(triggerBarcodeLinks) ? "," : "") +
                            string.Join(",", osRule.TriggerList.Brcodes.Select(it => it.Split('.')[0]).Distinct());
                    }
                }
            }
            // Skipped when no rule produced a barcode. Otherwise encoding runs once with an empty
            // XlRng and false as the last argument.
            if (!string.IsNullOrEmpty(triggerBarcodes))
            {
                XlRng rng = new XlRng();
                EncodeOnFldChged(triggerBarcodes, triggerBarcodeLinks, rng, false);
            }
        }

        /// <summary>
        /// Returns at once when nothing is pending. Otherwise doCalculate writes results into
        /// mhResult, and the pending set is cleared, so each collected cell is calculated once per
        /// collection.
        /// </summary>
        public void CalFormulas()
        {
            if (m_hFormulaCells.Count == 0)
            {
                return;
            }
            moCalculator.doCalculate(m_hFormulaCells, ref mhResult);
            m_hFormulaCells.Clear();
        }

        /// <summary>
        /// True while collected formula cells are still waiting for CalFormulas.
        /// </summary>
        public bool NeedCalFormulas
        {
            get
            {
                return m_hFormulaCells.Count > 0;
            }
        }


        /// <summary>
        /// Collects the cells that need calculation on page load and evaluates them only if any
        /// were found.
        /// </summary>
        private void calFomulasOnPageLoad(bool expandedForm = false)
        {
            getFomulaCellsOnPageLoad();
            if (NeedCalFormulas)
            {
                CalFormulas();
            }
        }

        private void ProcCellDataValidation()
        {

            // Each record id has the form "sheet-row-col" in 1-based numbers, as GetCell takes
            // them. A malformed id makes int.Parse throw.
            using (IESRecordset rs = WebContentHelper.GetAllDvsRs(m_oLocalDba, thisBook.kk))
            {
                // Walks every validation record of the current book (thisBook.kk) and copies its
                // settings onto the matching cell of m_oXlBookData.
                while (!rs.eof)
                {
                    string cId = rs.get_fieldsText("id");
                    string[] cIds = cId.Split('-');
                    int sh = int.Parse(cIds[0]);
                    int r = int.Parse(cIds[1]);
                    int c = int.Parse(cIds[2]);
                    int dvt = rs.get_fieldsInt("t");

                    cell oCell = Util.GetCell(m_oXlBookData.cells, sh, r, c);

                    // Records with a type of zero or less leave the cell unchanged.
                    if (dvt > 0)
                    {
                        oCell.dvt = dvt.ToString();

                        string dvsi = rs.get_fieldsText("si");
                        // The si field is compared with the literal text "True". Only then are it
                        // and im copied, while ime is copied for every positive type.
                        if (dvsi == "True")
                        {
                            string dvit = rs.get_fieldsText("it");
                            string dvim = rs.get_fieldsText("im");

                            oCell.dvsi = dvsi;
                            oCell.dvit = dvit;
                            oCell.dvim = dvim;
                        }
                        oCell.ime = rs.get_fieldsText("ime");
                    }
                    rs.MoveNext();
                }
            }

        }

        /// <summary>
        /// True for a new book, or for a book whose work item id is non-empty, isFirst is nonzero
        /// and IsNewWi is set.
        /// </summary>
        private bool calAllFormulas_()
        {
            return thisBook.IsNew || (thisBook.WiId != "" && thisBook.isFirst != 0 && thisBook.IsNewWi);
        }



        /// <summary>
        /// Looks up the case_pic row by book key and picture name v. With no row, src is emptied
        /// and nothing is written. Otherwise src gets the relative path, and r and c are stored
        /// back into that same row to record where the picture is shown.
        /// </summary>
        private void ProcOneCell_pic_(ref cell oCell, string v, int r, int c)
        {
            cESParams pars = new cESParams();
            pars.SetText(0, "kk", thisBook.kk);
            pars.SetText(1, "name", v);
            using (IESRecordset rs = m_oLocalDba.SelectTable("case_pic", "path", pars))
            {
                if (rs.eof)
                {
                    oCell.src = "";
                    return;
                }

                string picPath = rs.get_fields("path", "").ToString();

                oCell.src = Util.MakeRelative(picPath);
            }
            cESParams p = new cESParams();
            p.SetInt(0, "r", r);
            p.SetInt(1, "c", c);
            m_oLocalDba.UpdateTable("case_pic", p, pars);
        }

        /// <summary>
        /// Looks up the case_link row by book key and name. With no row, the cell is left
        /// untouched, unlike the picture case. Otherwise src, txt and the stored r,c position are
        /// set the same way as for pictures.
        /// </summary>
        private void ProcOneCell_link_(ref cell oCell, string v, int r, int c)
        {
            cESParams pars = new cESParams();
            pars.SetText(0, "kk", thisBook.kk);
            pars.SetText(1, "name", v);
            string linkPath = "";
            string linkDisp = "";
            using (IESRecordset rs = m_oLocalDba.SelectTable("case_link", "path,type,display", pars))
            {
                if (rs.eof)
                {
                    return;
                }

                linkPath = rs.get_fields("path", "").ToString();

                // Paths containing "http:" (any case) are kept as they are. Otherwise a path is
                // made relative unless its type is "@URL" or it is empty.
                if (!linkPath.ToLower().Contains("http:"))//情况1是http路径，就不MakeRelative
                {
                    if ((rs.get_fields("type", "") + "") != "@URL" && !string.IsNullOrEmpty(linkPath))//2.情况2是URL
                        linkPath = Util.MakeRelative(linkPath);
                }

                linkDisp = rs.get_fields("display", "").ToString();

                // An empty path gets a token: the Md5 of the link name joined with the current
                // session id.
                if (string.IsNullOrEmpty(linkPath))
                {
                    oCell.tk = Util.Md5(v + m_conn.loginInfo.sesId);
                }
            }
            // The display text wins. When it is empty, the path itself is shown.
            string showV = linkDisp == "" ? linkPath : linkDisp;

            oCell.src = linkPath;
            oCell.txt = showV;
            cESParams p = new cESParams();
            p.SetInt(0, "r", r);
            p.SetInt(1, "c", c);
            m_oLocalDba.UpdateTable("case_link", p, pars);
        }

        /// <summary>
        /// Loads the sign records for thisBook.RcId on the first call and caches them in m_oSignRcs
        /// for later calls. Returns false when the field has no sign record. Otherwise it rebuilds
        /// the signed value and compares it with ProtectContent.
        /// </summary>
        private bool validSign(XlField f)
        {
            if (m_oSignRcs == null)
            {
                ESSignRcRepo signRcr = new ESSignRcRepo();
                signRcr.Connect(m_conn);
                m_oSignRcs = signRcr.GetListByRcId(thisBook.RcId);
            }
            ESSignRcInfo signRc = m_oSignRcs.Item(f.LocalName);
            if (signRc == null)
            {
                return false;
            }
            cESM oEsm = new cESM();
            oEsm.Connect(m_conn, "", Util.localDbKey(m_conn));
            string v = "";
            // The record's own bound ids are used first. Failing that, the ids come from the sign
            // binding of the field's first standard. When both BindRtfIds and ProtectContent are
            // empty, v stays "" and the method returns true.
            if (signRc.BindRtfIds != "")
            {
                v = oEsm.GetSignFldsValues(thisBook.kk, thisBook.RtId, signRc.BindRtfIds);
            }
            else
            {
                if (signRc.ProtectContent != "")
                {
                    XlTable tb = f.Parent;
                    ESRtField eRf = m_oESTabs.Item("T" + tb.TabId).Fields.Item(f.LocalName);
                    v = oEsm.GetSignFldsValues(thisBook.kk, thisBook.RtId, eRf.FldStdList[0].FldSign.BindRtfIds); ;
                }
            }

            return v.Equals(signRc.ProtectContent); ;
        }

        /// <summary>
        /// Runs when insNum rows are inserted inside a vertical merge. It widens the rowSpan of the
        /// merge's start cell and shifts the mergedR offsets of the cells below. sC lists the
        /// columns already handled, so each merged column is widened only once per insertion.
        /// </summary>
        private void expandArrV0_setMergeR(cell oCell, List<List<cell>> arrTab, List<cell> arrTrOld, List<cell> arrTrBase,
            ref string sC, int r, int c, int insNum)
        {
            if (Pubfunc.f_itemExists(c.ToString(), sC, ","))
            {
                return;
            }
            cell startCell;
            // When the cell itself starts the merge, the start is taken from the old row. The
            // cell's own rowSpan is cleared and its s is set to -5, which SetShapeInfoForPrint
            // later skips.
            if (!string.IsNullOrWhiteSpace(oCell.rowSpan))
            {
                startCell = arrTrOld[c];
                oCell.rowSpan = "";
                oCell.s = (-5).ToString();
            }
            else
            {
                startCell = Util.GetCell(arrTab, r - Convert.ToInt32(oCell.mergedR), c);
            }
            // For example, a rowSpan of 3 with insNum 2 becomes 5.
            startCell.rowSpan = (Convert.ToInt32(startCell.rowSpan) + insNum).ToString();
            // colNum is the number of extra columns the merge covers. With a colSpan of 3 it
            // becomes 2, so columns c, c+1 and c+2 are marked in the base row and added to sC.
            int colNum = string.IsNullOrWhiteSpace(startCell.colSpan) ? 1 : Convert.ToInt32(startCell.colSpan);
            colNum--;
            for (int i = 0; i <= colNum; i++)
            {
                if (string.IsNullOrEmpty(Util.GetCell(arrTrBase, c + i).mergedR))
                {
                    Util.GetCell(arrTrBase, c + i).mergedR = "0";
                }
            }
            if (sC.Length > 0)
            {
                sC += ",";
            }
            sC += c;
            for (int i = 1; i <= colNum; i++)
            {
                sC = sC + "," + (c + i);
            }
            // Counts the rows below r that were in the merge before widening. For example, an
            // original rowSpan of 4 is now 6; with mergedR 1 and insNum 2 this gives 6-1-1-2 = 2,
            // so rows r+1 and r+2 have their mergedR raised by 2.
            int rowNum = Convert.ToInt32(startCell.rowSpan) - Convert.ToInt32(oCell.mergedR) - 1 - insNum;
            for (int i = 1; i <= rowNum; i++)
            {
                for (int j = 0; j <= colNum; j++)
                {
                    // Rows past the end of arrTab are skipped.
                    if (arrTab.Count >= r + i)
                    {
                        cell cc = Util.GetCell(arrTab, r + i, c + j);
                        if (!string.IsNullOrEmpty(cc.mergedR))
                        {
                            cc.mergedR = (Convert.ToInt32(cc.mergedR) + insNum).ToString();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The column counterpart of expandArrV0_setMergeR. It widens the start cell's colSpan by
        /// insNum and shifts the mergedC offsets of the cells to the right. It returns false,
        /// changing nothing, when the computed start cell has no colSpan, and true otherwise.
        /// </summary>
        private bool expandArrV0_setMergeC(cell oCell, List<List<cell>> arrTab, List<cell> arrTrOld, ref string sR, int r, int c, int insNum)
        {
            cell startCell;
            int rowIdx = r;
            if (!string.IsNullOrWhiteSpace(oCell.colSpan))
            {
                startCell = Util.GetCell(arrTrOld, c);
                oCell.colSpan = "";
                oCell.s = (-5).ToString();
            }
            else
            {
                rowIdx = r - oCell.mergedR.ToInt32();
                startCell = Util.GetCell(arrTab[rowIdx], c - oCell.mergedC.ToInt32());
                if (string.IsNullOrWhiteSpace(startCell.colSpan))
                {
                    return false;
                }
            }
            // sR records the row indices whose start cell has already been widened, so each merge
            // row grows only once.
            if (!Pubfunc.f_itemExists(rowIdx.ToString(), sR, ","))
            {
                startCell.colSpan = (startCell.colSpan.ToInt32() + insNum).ToString();
                if (sR.Length > 0)
                {
                    sR += ",";
                }
                sR += rowIdx;
            }
            if (string.IsNullOrWhiteSpace(oCell.mergedC))
            {
                oCell.mergedC = "0";
            }
            // Counts the cells right of c that were in the merge before widening. For example, a
            // colSpan of 5 after adding 2, with mergedC 0, leaves 5-0-1-2 = 2 cells whose mergedC
            // rises by 2.
            int colNum = Convert.ToInt32(startCell.colSpan) - Convert.ToInt32(oCell.mergedC) - 1 - insNum;
            for (int i = 1; i <= colNum; i++)
            {
                cell cc = Util.GetCell(arrTrOld, c + i);
                cc.mergedC = (Convert.ToInt32(cc.mergedC) + insNum).ToString();
            }
            return true;
        }
        /// <summary>
        /// Queues every known formula whose row (flag "r") or column (any other flag) lies in the
        /// inclusive range rng1..rng2. It also queues the formulas that depend on it.
        /// </summary>
        private void GetNeedCalOnRng(string flag, int iSheetNo, int rng1, int rng2)
        {
            if (m_hAllFormula.Count == 0)
            {
                return;
            }
            string k;
            ESWebFormula oF;
            foreach (String key in m_hAllFormula.Keys)
            {
                oF = m_hAllFormula[key];
                if (flag == "r")
                {
                    if (oF.r < rng1)
                    {
                        continue;
                    }
                    if (oF.r > rng2)
                    {
                        continue;
                    }
                }
                else
                {
                    if (oF.c < rng1 || oF.c > rng2)
                    {
                        continue;
                    }
                }
                k = ESCalculator.joinId(oF.sh, oF.r, oF.c);
                // A formula already queued is skipped, which also avoids walking its dependents
                // again.
                if (!m_hFormulaCells.ContainsKey(k))
                {
                    m_hFormulaCells.Add(k, oF);
                    moCalculator.getNeedCalCellsByParam(oF.sh, oF.r, oF.c, m_hAllFormula, ref m_hFormulaCells);
                }
            }
        }
        /// <summary>
        /// Walks every cell of the inclusive rectangle r1..r2 by c1..c2 and queues the formulas
        /// that use that cell as a parameter. Cells that are themselves already queued are skipped.
        /// </summary>
        private void GetNeedCalParamOnRng(int iSheetNo, int r1, int c1, int r2, int c2)
        {
            for (int i = r1; i <= r2; i++)
            {
                for (int j = c1; j <= c2; j++)
                {
                    string k = ESCalculator.joinId(iSheetNo, i, j);
                    if (!m_hFormulaCells.ContainsKey(k))
                    {
                        moCalculator.getNeedCalCellsByParam(iSheetNo, i, j, m_hAllFormula, ref m_hFormulaCells);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the formulas affected by inserting or removing lNum rows or columns at
        /// insertIdx, then calculates them once. For example, an insertIdx of 5 with lNum 3 covers
        /// rows 5 to 7.
        /// </summary>
        private void calFormulasOnExpened(bool isInsert, string insertFlag, int insertIdx, Int32 lNum, int iSheetNo)
        {
            if (m_hAllFormula.Count == 0)
            {
                return;
            }
            GetNeedCalOnRng(insertFlag, iSheetNo, insertIdx, insertIdx + lNum - 1);
            int npRr1, npRr2, npRc1, npRc2;
            // Only when isInsert is false, the sheet's parameter range is cut to the changed span
            // and widened by one row or column before it. In the example above this scans rows 4
            // to 7 across the sheet's parameter columns.
            if (!isInsert)
            {
                if (insertFlag == "r")
                {
                    npRr1 = insertIdx;
                    npRr2 = insertIdx + lNum - 1;
                    npRc1 = m_oXlBookData.sheets[iSheetNo - 1].rngPramsC1;
                    npRc2 = m_oXlBookData.sheets[iSheetNo - 1].rngPramsC2;
                }
                else
                {
                    npRr1 = m_oXlBookData.sheets[iSheetNo - 1].rngPramsR1;
                    npRr2 = m_oXlBookData.sheets[iSheetNo - 1].rngPramsR2;
                    npRc1 = insertIdx;
                    npRc2 = insertIdx + lNum - 1;
                }
                // Any bound of zero or less skips the parameter scan.
                if (npRr1 > 0 && npRr2 > 0 && npRc1 > 0 && npRc2 > 0)
                {
                    GetNeedCalParamOnRng(iSheetNo, insertFlag == "r" ? npRr1 - 1 : npRr1, insertFlag != "r" ? npRc1 - 1 : npRc1, npRr2, npRc2);
                }
            }

            // Formulas using ROW() or COLUMN() for the changed direction are queued wherever they
            // sit, together with their dependents, before the single calculation.
            string funcInc = insertFlag == "r" ? "ROW()" : "COLUMN()";
            Dictionary<string, ESWebFormula> hashFunc = WebContentHelper.GetFsByFunc(m_oLocalDba, thisBook.kk, funcInc);
            ESWebFormula oF;
            foreach (var key in hashFunc.Keys)
            {
                oF = hashFunc[key];
                GetNeedCalOnRCNode(oF.sh, oF.r, oF.c, false);
            }
            if (NeedCalFormulas)
            {
                CalFormulas();
            }
        }



        /// <summary>
        /// Splits the comma list of field names and, for each merged field found, either undoes the
        /// merge or reapplies it. Returns true if at least one field was merged. A hidden book or
        /// an empty list returns false without any change.
        /// </summary>
        private bool UnmergeOrMergeFlds(string fldLocalNames, bool unmerge)
        {
            bool merged = false;
            if (!thisBook.Visible)
            {
                return merged;
            }
            if (string.IsNullOrEmpty(fldLocalNames))
            {
                return merged;
            }
            string[] fs = fldLocalNames.Split(',');
            foreach (string localName in fs)
            {
                XlField fld = m_oTabs.GetFld(localName);
                if (fld != null && fld.IsMerge)
                {
                    if (unmerge)
                    {
                        //先撤销掉合并单元格的样式
                        XlRng rng = fld.Rng;
                        xl_UnMerge(rng, fld.Parent.Style);
                        fld.Rng = rng;
                    }
                    else
                    {
                        xl_setMergeByMergeDepend(fld);
                    }
                    merged = true;
                }
            }
            return merged;
        }

        /// <summary>
        /// Finds the field's node in moTsNode by id. When it has a nonzero mergeDependFld, the
        /// merge uses that field's r1,c1,r2,c2 on this field's sheet. Otherwise the field's own
        /// range is used.
        /// </summary>
        private void xl_setMergeByMergeDepend(XlField fld)
        {
            //如果有依赖字段时，以依赖字段的区域为依据进行合并单元格，因为依赖字段的区域可能是合并的
            XlRng rng1 = null;
            bool usedDependRng = false;
            XmlNode fldNodeInTs = moTsNode.SelectSingleNode("t/f[@i='" + fld.fldId + "']");
            if (fldNodeInTs != null)
            {
                int dependFldid = Convert.ToInt32(Util.GetAttribute(fldNodeInTs, "mergeDependFld"));
                if (dependFldid != 0)
                {
                    XmlNode dependFldNodeInTs = moTsNode.SelectSingleNode("t/f[@i='" + dependFldid + "']");
                    int r1 = Convert.ToInt32(Util.GetAttribute(dependFldNodeInTs, "r1"));
                    int c1 = Convert.ToInt32(Util.GetAttribute(dependFldNodeInTs, "c1"));
                    int r2 = Convert.ToInt32(Util.GetAttribute(dependFldNodeInTs, "r2"));
                    int c2 = Convert.ToInt32(Util.GetAttribute(dependFldNodeInTs, "c2"));
                    rng1 = new XlRng();
                    rng1.SetRng(r1, c1, r2, c2, fld.Rng.sheetIdx);
                    usedDependRng = true;
                }
            }
            xl_setMerge(fld.Rng, fld.Parent.Style, usedDependRng, rng1);
        }

        /// <summary>
        /// INT maps to ESInteger, NUM to ESNumeric, and every other base type to ESString.
        /// </summary>
        private ESDataTypes dbType_(CESEnum_BaseType bt)
        {
            if (bt == CESEnum_BaseType.INT)
            {
                return ESDataTypes.ESInteger;
            }
            if (bt == CESEnum_BaseType.NUM)
            {
                return ESDataTypes.ESNumeric;
            }

            return ESDataTypes.ESString;
        }


        /// <summary>
        /// Finds the first t/f node on sheet sh whose rectangle contains row r and column c, then
        /// resolves it by its id. Throws with message R84052 when nothing matches, so it never
        /// returns null.
        /// </summary>
        public XlField GetFldWithPosition(int sh, int r, int c)
        {
            XlField fld = null;
            XmlNode fNode = moTsNode.SelectSingleNode("t/f[@sh='" + sh + "' and @r1<=" + r + " and @r2>=" + r + " and " +
                "@c1<=" + c + " and @c2>=" + c + "]");
            if (fNode != null)
            {
                int fldId = Convert.ToInt32(Util.GetAttribute(fNode, "i"));
                fld = m_oTabs.GetFld(fldId);
            }

            if (fld == null)
            {
                throw new Exception(mRm.GetString("R84052").RmFunc(sh.ToString(), r.ToString(), c.ToString()));
            }
            return fld;
        }

        /// <summary>
        /// First writes in-memory values to the local database for the bound tabs within rngLimit,
        /// then asks for auto ids on the listed fields. Failure throws with ErrDescription. Any
        /// fields returned are shown again through showDataOnFlds.
        /// </summary>
        public void MakeAutoIdOnFldChged(string fldsHasAutoId, string bindTabs, bool hasMatchRng = false, XlRng rngLimit = null)
        {

            moBaseBook.xl_2_localDb(rngLimit, bindTabs,hasMatchRng);
            // 将内存中的关键字段的值写入数据库，因为以前笔记本模式下的框架表中的关键字段值被赋给了阳光系统中关键字的控件了，而这时值还在框架表中，没有写到数据库中。
            //在此需要将框架表中的关键字的值写入数据库中日后把关键字的框架字段删除。

            //获取userDefinedFields
            string userDefinedFields = "";
            Dictionary<string, string> bindInfo = new Dictionary<string, string>();
            // Each entry must be "tab.field", or indexing binds[1] throws. For example,
            // "1.3,1.4,2.7" groups into "1:3,4;2:7".
            string[] fs = fldsHasAutoId.Split(',');
            foreach (string f in fs)
            {
                string[] binds = f.Split('.');
                if (bindInfo.ContainsKey(binds[0]))
                {
                    bindInfo[binds[0]] += "," + binds[1];
                }
                else
                {
                    bindInfo.Add(binds[0], binds[1]);
                }
            }
            foreach (string tabId in bindInfo.Keys)
            {
                Pubfunc.f_appItemToList(tabId + ":" + bindInfo[tabId], ref userDefinedFields, ";");
            }


            //userDefinedFields数据格式：   表1ID:字段ID1,字段ID2,……;表2ID:字段ID3,字段ID4,字段ID5,……  注：这里的表1.2……的ID是表数据中记录的ID，也就是xml中对应的ID

            cESM oEM = new cESM();
            oEM.Connect(m_conn, "", Util.localDbKey(m_conn));
            string rsFldTable = "";
            if (!oEM.CreAutoIdBeforeSave(thisBook.kk, thisBook.RtId, thisBook.wftId, thisBook.RcId,
                thisBook.WiId, ref rsFldTable, userDefinedFields))
            {
                //编码时将异常提示给用户。
                throw new Exception(oEM.ErrDescription);
            }
            if (!string.IsNullOrEmpty(rsFldTable))
            {
                showDataOnFlds(rsFldTable, false, true, true, false, false);
            }
        }

        /// <summary>
        /// Resolves the field at the position. The limit range starts at that cell, with -1 for the
        /// end row and column, and matching by range is turned on.
        /// </summary>
        public void MakeAutoIdByPosition(int sheetId, int r1, int c1)
        {
            XlField fld = GetFldWithPosition(sheetId, r1, c1);
            if (fld == null)
            {
                return;
            }
            XlRng rngLimit = new XlRng();
            rngLimit.SetRng(r1, c1, -1, -1, sheetId);
            MakeAutoIdOnFldChged(fld.TriggerAutoId, fld.Parent.LocalName, true, rngLimit);
        }


        /// <summary>
        /// Resolves the field at the position and encodes the fields it triggers. The range starts
        /// at that cell with -1 ends, and true is passed as the last argument.
        /// </summary>
        public void EncodeByPosition(int sheetId, int r1, int c1)
        {
            XlField fld = GetFldWithPosition(sheetId, r1, c1);
            if (fld == null)
            {
                return;
            }
            XlRng rng = new XlRng();
            rng.SetRng(r1, c1, -1, -1, sheetId);
            EncodeOnFldChged(fld.TriggerEncode, fld.Parent.LocalName, rng, true);
        }

        /// <summary>
        /// Splits the barcode stored in the field's first cell and writes the i-th piece into the
        /// i-th bound field, pushing each change into mhResult. Returns early unless the first
        /// standard has BarcodeMia set.
        /// </summary>
        public void DecodeByPosition(int sheetId, int r1, int c1)
        {
            XlField fld = GetFldWithPosition(sheetId, r1, c1);
            if (fld == null)
            {
                return;
            }
            List<List<cell>> cells = m_oXlBookData.cells[sheetId - 1];
                cell cBarcode = cells[fld.Rng.r1 - 1][fld.Rng.c1 - 1];
            if (!fld.m_oFldStdList[0].BarcodeMia)
            {
                return;
            }
            string barcode = cBarcode.v;
            if (barcode.Length > 0)
            {
                ESStd2dBarCodeRepo std2dBarRepo = new ESStd2dBarCodeRepo();
                std2dBarRepo.Connect(m_conn);
                ESStd2dBarCode barCode = std2dBarRepo.GetOne(fld.StdId);
                if (std2dBarRepo.ErrNumber != 0)
                {
                    throw (new Exception(std2dBarRepo.ErrDescription));
                }
                // Empty pieces are kept, so each value goes to the bound field of its place.
                string[] barcodeParts = barcode.Split(new string[] { barCode.SplitChars },
                        StringSplitOptions.None);
            int fCnt = fld.m_oFldIdBinds.Count;
                int rCnt = barcodeParts.Length;
                if (fCnt != 0)
                {
                    for (int i = 0; i < fCnt; i++)
                    {
                        XlField oFBind = m_oTabs.GetFld(fld.m_oFldIdBinds[i].BindRtfId);
                        if (oFBind != null)
                        {
                            //如果有绑定字段
                            cell c = m_oXlBookData.cells[oFBind.sheetId - 1][oFBind.Rng.r1 - 1][oFBind.Rng.c1 - 1];
                            // Bound fields beyond the piece count are blanked. With pieces "A","B"
                            // and three bound fields, the third gets empty v, txt and dyns. Extra
                            // pieces are ignored.
                            if (i >= rCnt)
                            {
                                c.v = "";
                                c.txt = "";
                                c.dyns = "";
                            }
                            else
                            {
                                c.v = barcodeParts[i];
                                // Builds the shown text and dynamic style from the raw value using
                                // the cell's format id.
                                moFormat.getValByStyle(c.fid, ref c.v, ref c.txt, ref c.dyns);
                            }
                            m_oPushResult.PushV(ref mhResult, oFBind.sheetId - 1, oFBind.Rng.r1, oFBind.Rng.c1, c.v, c.txt, oFBind.fldId, 1);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Unlike most helpers here, sheet, row and column are used as zero-based indexes with no
        /// adjustment.
        /// </summary>
        private string getValForXml(int sheetNo, int r, int c, ref string txt)
        {
            cell oCell = m_oXlBookData.cells[sheetNo][r][c];
            txt = oCell.txt;
            return oCell.v;
        }

        /// <summary>
        /// Removes from the print XML every sheet other than sh (unless sh is -1), plus every
        /// hidden sheet. For each removed sheet it drops the ts/t nodes and their matching DNode t
        /// entries, the WebContent sheet nodes and the cssh style nodes.
        /// </summary>
        private void print_cutSheet(ref XmlElement tpRoot, ref XmlElement DNode, int sh)
        {
            //==剔除其它表单
            XmlNodeList nodes;
            string partSheets = "";
            if (sh > -1)//sh=-1表示印出全部页签
            {
                nodes = tpRoot.SelectNodes("WebContent/bk/sh[@i!=" + sh + "]");

                if (nodes.Count > 0)
                {
                    foreach (XmlElement sheetNodeInWc in nodes)
                    {
                        Pubfunc.f_appItemToList(sheetNodeInWc.GetAttribute("i"), ref partSheets);
                    }
                }
            }
            nodes = tpRoot.SelectNodes("WebContent/bk/sh[@hide=1]");
            if (nodes.Count > 0)//隐藏的表单也要删除掉
            {
                foreach (XmlElement sheetNodeInWc in nodes)
                {
                    Pubfunc.f_appItemToList(sheetNodeInWc.GetAttribute("i"), ref partSheets);
                }
            }

            if (partSheets != "")
            {
                // The list is wrapped in commas and each id is matched as ",id,". With "2,3",
                // sheet 12 does not match ",2,".
                string exceptShCond = "[contains(',"+partSheets+",',concat(',',@sh,','))]";
                nodes = tpRoot.SelectNodes("ts/t" + exceptShCond);
                // The node list is copied before removal so deleting nodes does not disturb the
                // loop.
                foreach (XmlElement tNode in nodes.Cast<XmlElement>().ToList())
                {
                    tNode.ParentNode.RemoveChild(tNode);
                    XmlNode dNode = DNode.SelectSingleNode("t[@i=" + tNode.GetAttribute("i") + "]");
                    if (dNode != null)
                    {
                        dNode.ParentNode.RemoveChild(dNode);
                    }
                }
                exceptShCond = "[contains(',"+partSheets+",',concat(',',@i,','))]";
                nodes = tpRoot.SelectNodes("WebContent/bk/sh"+ exceptShCond);
                foreach (XmlElement sheetNodeInWc in nodes.Cast<XmlElement>().ToList())
                {
                    sheetNodeInWc.ParentNode.RemoveChild(sheetNodeInWc);
                }
                nodes = tpRoot.SelectNodes("WebContent/cs/cssh" + exceptShCond);
                foreach (XmlElement csshNodeInWc in nodes.Cast<XmlElement>().ToList())
                {
                    csshNodeInWc.ParentNode.RemoveChild(csshNodeInWc);
                }
            }
        }

        /// <summary>
        /// For each cell node with fs=1 that is not in a field (no inf, or inf=0), copies the
        /// current value and text from the book data. The sheet comes from the parent cssh's i
        /// attribute; both it and r1,c1 are one-based.
        /// </summary>
        private void makeRcXml_getCellNotInFld(XmlElement csRoot, int sh)
        {
            XmlNodeList nodes = csRoot.SelectNodes("cssh/c[(not(@inf) or @inf=0) and @fs=1 ]");
            int sheetIdx;
            int r;
            int c;
            string v;
            string txt;
            foreach (XmlElement cNode in nodes)
            {
                sheetIdx = Convert.ToInt32(cNode.ParentNode.Attributes.GetNamedItem("i").InnerText) - 1;
                r = Convert.ToInt32(cNode.GetAttribute("r1"));
                c = Convert.ToInt32(cNode.GetAttribute("c1"));
                v = m_oXlBookData.cells[sheetIdx][r - 1][c - 1].v;
                txt = m_oXlBookData.cells[sheetIdx][r - 1][c - 1].txt;
                cNode.SetAttribute("v", v);
                cNode.SetAttribute("txt", txt);
            }
        }

        /// <summary>
        /// sh is zero-based, while r and c are one-based. Cells with s below -1, such as the -5 set
        /// on covered merge cells, get nothing. The written range ends at r+rowSpan-1; for example,
        /// a rowSpan of 3 at row 4 gives r2 = 6.
        /// </summary>
        private void SetShapeInfoForPrint(XmlNode vNode, int sh, int r, int c)
        {
            cell cImg = m_oXlBookData.cells[sh][r - 1][c - 1];
            if (Convert.ToInt16(cImg.s) < -1)
            {
                return;
            }
            Util.SetAttribute(vNode, "src", cImg.src);
            Util.SetAttribute(vNode, "sh", sh + 1);
            Util.SetAttribute(vNode, "r1", r);
            Util.SetAttribute(vNode, "c1", c);
            if (string.IsNullOrWhiteSpace(cImg.rowSpan))
            {
                Util.SetAttribute(vNode, "r2", r);
            }
            else
            {
                Util.SetAttribute(vNode, "r2", r + Convert.ToInt32(cImg.rowSpan) - 1);
            }
            if (string.IsNullOrWhiteSpace(cImg.colSpan))
            {
                Util.SetAttribute(vNode, "c2", c);
            }
            else
            {
                Util.SetAttribute(vNode, "c2", c + Convert.ToInt32(cImg.colSpan) - 1);
            }
        }
    }
}
