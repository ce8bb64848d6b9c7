/*
 * Loads recordset data into the in-memory sheet grid of a web workbook and keeps merged cells and
 * formulas consistent around it. showData_n_ writes records in sequence from a start row, and
 * showData_match places each record by the ids it carries. When the book is visible, both split
 * merged field ranges with xl_UnMerge, write each cell through ProcOneCell_, and then re-merge
 * runs of equal values with xl_setMerge, including fields whose merging depends on another field;
 * collected formula values go to InsertFormula after all cells are written. Split cells are also
 * recorded in mhResult through PushMerge and PushIn whenever that map is not null.
 * EncodeOnFldChged groups field names by sheet, measures each field with GetFldSize, requests
 * barcodes and then redisplays those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarsaLio.Models;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
namespace GarsaLio.Utility.ESWebCore{
    public partial class WebBookRepo:ESBaseObj  
    {
        /// <summary>
        /// 取数据，显示数据
        /// </summary>
        public int showData_n_(XlTable t, bool CallOnOpenCase = false, string flds = "", string formulaFlds = "", int startRn = 1, string lockFlds = "", string orderBy = "", bool delBlankRows = false, bool isNullLock = false, bool isUnLock = false, bool appendUpdStack = false)
        {
            int f = 0, fldc = 0;
            XlField oFld;
            string fld = "";
            CESEnum_TabStyle flag;
            XlRng oMergeRng = null;
            int top = 0, bottom = 0, left = 0, right = 0;

            int recCnt = 0, fldSeq = 0;
            // top and left are passed by ref to showData_getRs and are later overwritten by
            // GetRngInfo for each field.
            IESRecordset rs = this.showData_getRs(ref t, flds, false, false, ref top, ref left, orderBy);
            try
            {
                // An empty recordset returns 0 at once; the finally block still disposes it.
                if (rs.eof) { return 0; }
                recCnt = rs.rowCount;


                fldc = rs.fieldCount;
                flag = t.Style;
                // MaxRn only grows: with startRn 3 and 10 records it is raised to at least 12.
                if (t.MaxRn < startRn + recCnt - 1) { t.MaxRn = startRn + recCnt - 1; }
                // Merged field ranges are split before writing so each record gets its own cell;
                // merged fields are merged again at the end over the new values.
                if (this.thisBook.Visible)
                {
                    for (f = 0; f < fldc; f++)
                    {
                        //如果是合并列
                        fld = rs.get_fieldName(f);
                        oFld = t.Fld(fld);
                        if (oFld != null && oFld.IsMerge)
                        {
                            oMergeRng = oFld.Rng;
                            xl_UnMerge(oMergeRng, flag);//先解合并                    
                        }
                    }
                }

                //显示数据，循环，每个字段为一行，写入，
                int newlyAdd = startRn + recCnt - 1 - t.RecNum;
                // newlyAdd is how many records exceed the current record count: startRn 1, 10
                // records and RecNum 7 give 10 - 7 = 3 slots to add, while a negative value means
                // surplus slots.
                if (newlyAdd > 0)
                {
                    int rc = 0;
                    // rc is the last row of the table range for CommonTabHasCol and the last
                    // column otherwise; when writing starts inside the existing records and there
                    // are more than two, the expansion point moves one back.
                    rc = flag == CESEnum_TabStyle.CommonTabHasCol ? t.Rng.r2 : t.Rng.c2;
                    if (startRn < t.RecNum && t.RecNum > 2) { rc--; }

                    // The table's node in moTsNode is found by its TabId through the i attribute
                    // and handed to ExpandForm.
                    XmlElement tsNode = this.moTsNode.SelectSingleNode("t[@i='" + t.TabId + "']") as XmlElement;
                    ExpandForm(flag == CESEnum_TabStyle.CommonTabHasCol ? "r" : "c", newlyAdd, rc, tsNode, true);
                }
                else if (delBlankRows && newlyAdd < 0)
                {
                    // Surplus trailing slots are deleted only when delBlankRows is set: with field
                    // 0 ending at row 20 and newlyAdd -3, deletion starts at 20 - 3 + 1 = 18 and
                    // removes three rows, 18 to 20.
                    DelRC(flag == CESEnum_TabStyle.CommonTabHasCol ? "r" : "c", newlyAdd * -1, (t.Style == CESEnum_TabStyle.CommonTabHasCol ? t.Fld(0).Rng.r2 : t.Fld(0).Rng.c2) + newlyAdd + 1, t.Fld(0).fldId, 0, 0, 0, true);
                }
                // arr is indexed field first and record second, as arr.GetValue(f, idx) below
                // shows.
                Array arr = rs.GetRows(0, 0, false) as Array;

                bool isUnLockCol = false, isLockCol = false, isNoOp = false;
                string newVal;
                int r, c, sheetId = t.SheetId - 1;
                cell oCell;
                List<List<cell>> arrTab = this.m_oXlBookData.cells[sheetId];
                bool hasMergedBefore = false;
                // Keys are sheetId-row-col strings, which InsertFormula later splits on '-' to get
                // the cell position.
                Dictionary<string, string> hInsertFormula = new Dictionary<string, string>();
                for (f = 0; f < fldc; f++)
                {
                    fld = rs.get_fieldName(f);
                    oFld = t.Fld(fld);
                    if (oFld == null) { continue; }

                    // Values of fields listed in formulaFlds are also collected as formulas for
                    // their cells.
                    isNoOp = Util.ItemExists(formulaFlds, fld, ",");
                    fldSeq = (int)oFld.BaseType;
                    if (lockFlds.Length > 0)
                    {
                        isLockCol = Pubfunc.f_itemExists(fld, lockFlds, ",");
                    }
                    else
                    {
                        isLockCol = false;
                    }

                    // isUnLockCol is derived before the SumWriter rule below, so the lock forced
                    // by that rule does not change it.
                    isUnLockCol = isUnLock && !isLockCol;
                    // For a SumWriter login every field with a nonzero LocType is locked, whatever
                    // lockFlds says.
                    if (oFld.LocType != 0 && this.m_conn.loginInfo.loginType == CESEnum_LoginType.SumWriter)
                    {
                        isLockCol = true;
                    }

                    // The field's range is recomputed for recCnt records starting at startRn, and
                    // its bounds replace top, left, bottom and right.
                    oMergeRng = GetXlRngOnFld_(ref oFld, flag, recCnt, startRn);

                    object tmpValue;
                    int idx = -1;
                    oMergeRng.GetRngInfo(ref top, ref left, ref bottom, ref right);

                    // CommonTabHasCol tables write record idx down column left, one row per
                    // record; all other styles write it across row top, one column per record.
                    if (flag == CESEnum_TabStyle.CommonTabHasCol)
                    {
                        for (r = top; r <= bottom; r++)
                        {
                            idx++;


                            // Date values that are not already DateTime are parsed; if parsing
                            // fails Util.getVal reads the value again, and the result is formatted
                            // as yyyy/MM/dd HH:mm:ss, with null written as an empty string.
                            if (rs.get_fieldType(f) == ESDataTypes.Date)
                            {
                                tmpValue = arr.GetValue(f, idx);
                                if (tmpValue != null && tmpValue.GetType() != typeof(DateTime))
                                {
                                    DateTime time;
                                    if (DateTime.TryParse(tmpValue.ToString(), out time))
                                    {
                                        tmpValue = time;
                                    }
                                    else
                                    {
                                        tmpValue = Util.getVal(rs, idx, f);
                                    }
                                }
                                if (tmpValue == null)
                                {
                                    newVal = "";
                                }
                                else
                                {
                                    DateTime val = (DateTime)tmpValue;
                                    newVal = val.ToString("yyyy/MM/dd HH:mm:ss");
                                }
                            }
                            else
                            {
                                newVal = ConvertHelper.ToString(arr.GetValue(f, idx));
                            }

                            oCell = Util.GetCell(arrTab, r, left);
                            // Only the first value seen for a cell key is kept as its formula.
                            if (isNoOp && !string.IsNullOrEmpty(newVal))
                            {
                                if (!hInsertFormula.ContainsKey(t.SheetId + "-" + r + "-" + left))
                                {
                                    hInsertFormula.Add(t.SheetId + "-" + r + "-" + left, newVal);
                                }
                            }

                            // Cells that form the body of a merge, marked by mergedR or mergedC,
                            // are not written, although their formula value above is still
                            // collected.
                            if (string.IsNullOrWhiteSpace(oCell.mergedR) && string.IsNullOrWhiteSpace(oCell.mergedC))
                            {
                                ProcOneCell_(ref hasMergedBefore, oCell, newVal, oFld, CallOnOpenCase, sheetId, r, left, isLockCol, false, "", 0, false, false, false, true, isUnLockCol, appendUpdStack);
                            }
                        }
                    }
                    else
                    {
                        // Same per-record work as the CommonTabHasCol branch, with the column
                        // advancing instead of the row.
                        c = left;
                        for (c = left; c <= right; c++)
                        {
                            idx++;

                            if (rs.get_fieldType(f) == ESDataTypes.Date)
                            {

                                tmpValue = arr.GetValue(f, idx);
                                if (tmpValue != null && tmpValue.GetType() != typeof(DateTime))
                                {
                                    DateTime time;
                                    if (DateTime.TryParse(tmpValue.ToString(), out time))
                                    {
                                        tmpValue = time;
                                    }
                                    else
                                    {
                                        tmpValue = Util.getVal(rs, idx, f);
                                    }
                                }
                                if (tmpValue == null)
                                {
                                    newVal = "";
                                }
                                else
                                {
                                    DateTime val = (DateTime)tmpValue;
                                    newVal = val.ToString("yyyy/MM/dd HH:mm:ss");
                                }
                            }
                            else
                            {
                                newVal = ConvertHelper.ToString(arr.GetValue(f, idx));
                            }

                            oCell = Util.GetCell(arrTab, top, c);
                            if (isNoOp && !string.IsNullOrEmpty(newVal))
                            {
                                if (!hInsertFormula.ContainsKey(t.SheetId + "-" + top + "-" + c))
                                {
                                    hInsertFormula.Add(t.SheetId + "-" + top + "-" + c, newVal);
                                }
                            }

                            if (string.IsNullOrWhiteSpace(oCell.mergedR) && string.IsNullOrWhiteSpace(oCell.mergedC))
                            {
                                ProcOneCell_(ref hasMergedBefore, oCell, newVal, oFld, CallOnOpenCase, sheetId, top, c, isLockCol, false, "", 0, false, false, false, true, isUnLockCol, appendUpdStack);
                            }
                        }
                    }
                }
                // Formulas are inserted only after all cells are written; dependent changes are
                // then recalculated and formula depths stored.
                if (hInsertFormula.Count > 0)
                {
                    InsertFormula(hInsertFormula);
                    this.getAutoChgByFormulors(true);
                    WebContentHelper.UpdFsDeepth(this.m_oLocalDba, this.thisBook.kk, this.m_hAllFormula);
                }
                // FldsList is split on commas to find fields whose merging depends on the current
                // one.
                string[] arrayFlds = t.FldsList.Split(',');
                if (this.thisBook.Visible)
                {
                    for (f = 0; f < fldc; f++)
                    {
                        //如果是合并列
                        XlRng mergeXlrngLimit = null;
                        XlField oMergeFldLimit = null;
                        bool hasMergeDepend = false;
                        XlField mergeField = null;
                        fld = rs.get_fieldName(f);
                        oFld = t.Fld(fld);
                        if (oFld == null) { continue; }
                        // A merged field is merged again over its range; if MergeDependFld names
                        // another field (as F plus its id), that field's range, sized for the same
                        // records, limits the merge so runs also break where that field's value
                        // changes.
                        if (oFld.IsMerge)
                        {
                            int mergeLimitFldID = oFld.MergeDependFld;
                            if (mergeLimitFldID != 0)
                            {
                                oMergeFldLimit = t.Fld("F" + mergeLimitFldID);
                            }
                            if (oMergeFldLimit != null)
                            {
                                hasMergeDepend = true;
                                mergeXlrngLimit = GetXlRngOnFld_(ref oMergeFldLimit, t.Style, recCnt, startRn);
                            }

                            oMergeRng = oFld.Rng;
                            xl_setMerge(oMergeRng, flag, hasMergeDepend, mergeXlrngLimit);
                        }

                        // Each field depending on the current one is split and merged again within
                        // the current field's range, so its runs follow the new merges of the
                        // field it depends on.
                        foreach (string tmpFieldName in arrayFlds)
                        {
                            mergeField = t.Fld(tmpFieldName);
                            if (mergeField.MergeDependFld == oFld.fldId)
                            {
                                XlRng tmpXlRng2 = mergeField.Rng;
                                xl_UnMerge(tmpXlRng2, flag);//先解合并

                                xl_setMerge(mergeField.Rng, flag, hasMergeDepend: true, xlRngMerge: oFld.Rng);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The recordset is disposed on every path, including the early return for an empty
                // result.
                rs.Dispose();
            }
                
            // Returns the number of records read, which is 0 when there were none.
            return recCnt;
        }

        /// <summary>
        /// Splits every merge that starts in the first column (CommonTabHasCol) or the first row
        /// (CommonTabHasRow) of a range, along the table's direction only. For the six view-type
        /// logins listed it does nothing. When a merge runs past the range end, the range is
        /// widened in place to cover it, which changes the XlRng object the caller passed.
        /// </summary>
        private void xl_UnMerge(XlRng xlRng, CESEnum_TabStyle flag)
        {
            if (this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewOnly ||
                    this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewDeepOnly ||
                    this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewOnly_NoData || this.m_conn.loginInfo.loginType == CESEnum_LoginType.ListView ||
                    this.m_conn.loginInfo.loginType == CESEnum_LoginType.ListViewTrack || this.m_conn.loginInfo.loginType == CESEnum_LoginType.SheetViewTrack)
            {
                return;
            }
            cell oTmpCell;
            int i;
            int oR1 = 0, oC1 = 0, oR2 = 0, oC2 = 0;
            // sheetIdx is zero-based here, matching the index into m_oXlBookData.cells.
            int sheetIdx = xlRng.sheetIdx - 1;
            List<List<cell>> arrTab = this.m_oXlBookData.cells[sheetIdx];
            xlRng.GetRngInfo(ref oR1, ref oC1, ref oR2, ref oC2, ref sheetIdx);

            if (flag == CESEnum_TabStyle.CommonTabHasCol)
            {
                int mergeToR = oR1;
                // The index advances inside the body: a merge top at row 5 with rowSpan 3 is
                // split, and scanning resumes at row 8, skipping the body rows.
                for (i = oR1; i <= oR2; )
                {
                    // Scanning stops at the end of the sheet's row list.
                    if (i >= arrTab.Count) { break; }
                    oTmpCell = Util.GetCell(arrTab, i, oC1);
                    if (!string.IsNullOrEmpty(oTmpCell.rowSpan))
                    {
                        mergeToR = i + Convert.ToInt32(oTmpCell.rowSpan) - 1;
                        xl_UnMerge_Cell(ref oTmpCell, flag, sheetIdx, i, oC1, ref arrTab);

                        i = mergeToR + 1;
                    }
                    else
                    {
                        i++;
                    }

                }

                // mergeToR holds the end of the last merge that was split; if it lies past the
                // range end, r2 is extended to it.
                if (mergeToR > oR2) { xlRng.r2 = mergeToR; }
            }
            else if (flag == CESEnum_TabStyle.CommonTabHasRow)
            {
                // Same scan across row oR1, using colSpan and the length of that row.
                int mergeToC = oC1;
                for (i = oC1; i <= oC2; )
                {
                    if (i >= arrTab[oR1].Count) { break; }
                    oTmpCell = Util.GetCell(arrTab, oR1, i);
                    // A null or empty colSpan counts as unmerged, as rowSpan does above.
                    if (!string.IsNullOrEmpty(oTmpCell.colSpan))
                    {
                        mergeToC = i + Convert.ToInt32(oTmpCell.colSpan) - 1;
                        xl_UnMerge_Cell(ref oTmpCell, flag, sheetIdx, oR1, i, ref arrTab);

                        i = mergeToC + 1;
                    }
                    else
                    {
                        i++;
                    }
                }
                // c2 is extended the same way when the last split merge ends past the range.
                if (mergeToC > oC2) { xlRng.c2 = mergeToC; }
            }
        }

        /// <summary>
        /// Returns the entry for cell (sh, r, c) in h, keyed by ESCalculator.joinId. A new entry
        /// starts with the keys t, r and c holding the position and is stored, so repeated calls
        /// for one cell share one dictionary.
        /// </summary>
        public static Dictionary<string, object> PushIn(ref Dictionary<string, Dictionary<string, object>> h, int sh, int r, int c)
        {

            string cId = ESCalculator.joinId(sh, r, c);
            Dictionary<string, object> oCh;

            if (h.ContainsKey(cId))
            {
                oCh = h[cId];
            }
            else
            {
                oCh = new Dictionary<string, object>();
                oCh.Add("t", sh);
                oCh.Add("r", r);
                oCh.Add("c", c);
                h.Add(cId, oCh);
            }
            return oCh;
        }

        /// <summary>
        /// Makes a deep copy by serializing obj with BinaryFormatter into memory and reading it
        /// back; obj's type must be serializable or BinaryFormatter throws. copynum is not read.
        /// </summary>
        public object CloneObject(object obj, int copynum = 1)
        {
            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
            binaryFormatter.Serialize(memStream, obj);
            memStream.Seek(0, SeekOrigin.Begin);
            object cloneObj = binaryFormatter.Deserialize(memStream);
            memStream.Close();
            return cloneObj;
        }

        /// <summary>
        /// Records display and span data for one cell in h through PushIn. A span of 1 is stored as
        /// 0, and a negative span such as the default -1 is not stored: rowSpan 1 writes 0, while
        /// rowSpan -1 writes nothing. v and txt are always passed on; s, css (under the key xl),
        /// mergedR and mergedC are passed only when not empty.
        /// </summary>
        public void PushMerge(ref Dictionary<string, Dictionary<string, object>> h, int sh, int r, int c, string v, string txt, string s = "", int rowSpan = -1, int colSpan = -1, string css = "", string mergedR = "", string mergedC = "")
        {

            Dictionary<string, object> oCh = PushIn(ref h, sh, r, c);
            if (rowSpan == 1) { rowSpan = 0; }
            if (colSpan == 1) { colSpan = 0; }
            Util.AppendProp(oCh, "v", v);
            Util.AppendProp(oCh, "txt", txt);
            if (s.Length > 0) { Util.AppendProp(oCh, "s", s); }
            if (rowSpan >= 0) { Util.AppendProp(oCh, "rowSpan", rowSpan); }
            if (colSpan >= 0) { Util.AppendProp(oCh, "colSpan", colSpan); }
            if (!string.IsNullOrEmpty(css)) { Util.AppendProp(oCh, "xl", css); }
            if (!string.IsNullOrEmpty(mergedR)) { Util.AppendProp(oCh, "mergedR", mergedR); }
            if (!string.IsNullOrEmpty(mergedC)) { Util.AppendProp(oCh, "mergedC", mergedC); }
        }

        /// <summary>
        /// Splits one merge along the table's direction: CommonTabHasCol loses rowSpan, other
        /// styles lose colSpan, and the span in the other direction is kept. Each new leading cell
        /// gets a clone of the top-left cell, so every former body row or column shows the same
        /// value. For example, in CommonTabHasCol a top-left cell at row 4 with rowSpan 3 and
        /// colSpan 2 puts clones at rows 5 and 6 in its column, each still spanning two columns.
        /// </summary>
        private void xl_UnMerge_Cell(ref cell oCellTopLeft, CESEnum_TabStyle flag, int sh, int r1, int c1, ref List<List<cell>> arrTab)
        {
            cell oCellBody;
            int rInd, tmpC;
            // Missing or empty spans count as 1.
            int rSpan = Util.IntVal(oCellTopLeft.rowSpan, 1);
            int cSpan = Util.IntVal(oCellTopLeft.colSpan, 1);
            // The span is cleared before any clone is made, so the clones carry no span in the
            // split direction.
            if (flag == CESEnum_TabStyle.CommonTabHasCol)
            {
                oCellTopLeft.rowSpan = "";
            }
            else
            {
                oCellTopLeft.colSpan = "";
            }
            string v = oCellTopLeft.v;
            string txt = oCellTopLeft.txt;
            string s = oCellTopLeft.s;
            string css = oCellTopLeft.css;
            // When mhResult is being collected, the top-left cell is recorded with span 0 in the
            // split direction and no span in the other.
            if (mhResult != null)
                PushMerge(ref mhResult, sh, r1, c1, v, txt, "", flag == CESEnum_TabStyle.CommonTabHasCol ? 0 : -1, flag == CESEnum_TabStyle.CommonTabHasRow ? 0 : -1);
            // CommonTabHasCol starts at the second row and the first column, while CommonTabHasRow
            // starts at the first row and the second column, so the top-left cell itself is never
            // cloned.
            for (rInd = flag == CESEnum_TabStyle.CommonTabHasCol ? 1 : 0; rInd < rSpan; rInd++)
            {
                for (tmpC = flag == CESEnum_TabStyle.CommonTabHasRow ? 1 : 0; tmpC < cSpan; tmpC++)
                {
                    oCellBody = Util.GetCell(arrTab, r1 + rInd, c1 + tmpC);
                    if (rInd != 0 || tmpC != 0)
                    {
                        // Only the leading column of each new row (CommonTabHasCol) or the leading
                        // row of each new column (CommonTabHasRow) is replaced by a clone; the
                        // rest of the body is only cleared.
                        if (tmpC == 0 && flag == CESEnum_TabStyle.CommonTabHasCol ||
                            rInd == 0 && flag == CESEnum_TabStyle.CommonTabHasRow)
                        {
                            cell clonedCell = (cell)CloneObject(oCellTopLeft, 1);
                            Util.SetCell(arrTab, r1 + rInd, c1 + tmpC, clonedCell);
                            // Clones are recorded with the span kept in the other direction, plus
                            // s and css.
                            if (mhResult != null)
                                PushMerge(ref mhResult, sh, r1 + rInd, c1 + tmpC, v, txt, s, flag == CESEnum_TabStyle.CommonTabHasRow ? rSpan : -1, flag == CESEnum_TabStyle.CommonTabHasCol ? cSpan : -1, css);
                        }

                    }
                    // Merge markers in the split direction are cleared on every cell visited.
                    if (flag == CESEnum_TabStyle.CommonTabHasCol)
                    {
                        oCellBody.rowSpan = "";
                        oCellBody.mergedR = "";
                    }
                    else
                    {
                        oCellBody.colSpan = "";
                        oCellBody.mergedC = "";
                    }
                }
            }
        }

        /// <summary>
        /// 合并数据单元
        /// </summary>
        public void xl_setMerge(XlRng xlRng, CESEnum_TabStyle flag, bool hasMergeDepend = false, XlRng xlRngMerge = null)
        {
            // Merges runs of equal consecutive values in a field range along the table's
            // direction; the six view-type logins leave merges unchanged.
            if (this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewOnly ||
                 this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewDeepOnly ||
                 this.m_conn.loginInfo.loginType == CESEnum_LoginType.ViewOnly_NoData || this.m_conn.loginInfo.loginType == CESEnum_LoginType.ListView ||
                 this.m_conn.loginInfo.loginType == CESEnum_LoginType.ListViewTrack || this.m_conn.loginInfo.loginType == CESEnum_LoginType.SheetViewTrack)
            {
                return;
            }
            string newVal = "";
            string oldVal = "";
            int r = 0;
            int oR1 = 0, oC1 = 0, oR2 = 0, oC2 = 0, fromR = 0, fromC = 0, toR = 0, toC = 0;
            int sheetIdx = xlRng.sheetIdx - 1;
            List<List<cell>> arrTab = this.m_oXlBookData.cells[sheetIdx];
            xlRng.GetRngInfo(ref oR1, ref oC1, ref oR2, ref oC2, ref sheetIdx);

            string newValByMergeDepend = "";
            string oldValByMergeDepend = "";

            int c, mergedIdx, mergedIdxDepend;
            int mergeLimitR = 0, mergeLimitC = 0, mergeLimitR2 = 0, mergeLimitC2 = 0;
            // Only the top-left of xlRngMerge is used: its column (CommonTabHasCol) or its row
            // (CommonTabHasRow) supplies the dependency value at each position.
            if (xlRngMerge != null)
            {
                xlRngMerge.GetRngInfo(ref mergeLimitR, ref mergeLimitC, ref mergeLimitR2, ref mergeLimitC2, ref sheetIdx);
            }


            // A run is tracked as fromR..toR, with oldVal as its value; oldVal starts empty, so
            // leading empty cells form a run that is never merged.
            if (flag == CESEnum_TabStyle.CommonTabHasCol)
            {
                oldVal = "";
                oldValByMergeDepend = "";
                fromR = oR1; toR = oR1;

                for (r = oR1; r <= oR2; r++)
                {
                    if (r >= arrTab.Count) { break; }
                    cell oCell = Util.GetCell(arrTab, r, oC1);
                    // A merge body cell (non-empty mergedR) keeps newVal from the previous cell,
                    // so it extends the current run.
                    mergedIdx = string.IsNullOrEmpty(oCell.mergedR) ? -1 : Convert.ToInt32(oCell.mergedR);
                    if (mergedIdx < 0) { newVal = oCell.v; }
                    if (hasMergeDepend)
                    {
                        cell oCellMergeDepend = Util.GetCell(arrTab, r, mergeLimitC);
                        mergedIdxDepend = string.IsNullOrEmpty(oCellMergeDepend.mergedR) ? -1 : Convert.ToInt32(oCellMergeDepend.mergedR);
                        if (mergedIdxDepend < 0) { newValByMergeDepend = oCellMergeDepend.v; }
                    }

                    // A row extends the run when its value matches and, with a dependency, the
                    // dependency value matches too.
                    if (newVal == oldVal && (!hasMergeDepend || (hasMergeDepend && newValByMergeDepend == oldValByMergeDepend)))
                    {
                        toR = r; continue;
                    }

                    // A finished run is merged across all columns of the range only if it spans
                    // more than one row and its value is not empty. For values A, A, B, B, B and
                    // an empty value in rows 10 to 15, rows 10 to 11 and 12 to 14 are merged, and
                    // row 15 is not.
                    if (toR > fromR)
                    {
                        if (oldVal != null && oldVal.Length > 0)
                        {
                            setMergeCell(sheetIdx, fromR, oC1, toR, oC2);
                        }
                    }
                    oldVal = newVal;
                    oldValByMergeDepend = newValByMergeDepend;
                    fromR = r;
                    toR = r;
                }
                // The run still open at the end is merged under the same conditions, with newVal
                // as its value.
                if (toR > fromR && !string.IsNullOrEmpty(newVal))
                {
                    setMergeCell(sheetIdx, fromR, oC1, toR, oC2);
                }
            }
            else if (flag == CESEnum_TabStyle.CommonTabHasRow)
            {
                // Same run detection across the columns of row oR1, with the dependency read from
                // row mergeLimitR.
                oldVal = "";
                oldValByMergeDepend = "";
                fromC = oC1; toC = oC1;
                for (c = oC1; c <= oC2; c++)
                {
                    if (c >= arrTab[oR1].Count) { break; }
                    cell oCell = Util.GetCell(arrTab, oR1, c);
                    mergedIdx = string.IsNullOrEmpty(oCell.mergedC) ? -1 : Convert.ToInt32(oCell.mergedC);
                    if (mergedIdx < 0) { newVal = oCell.v; }
                    if (hasMergeDepend)
                    {
                        cell oCell2 = Util.GetCell(arrTab, mergeLimitR, c);
                        mergedIdxDepend = string.IsNullOrEmpty(oCell2.mergedC) ? -1 : Convert.ToInt32(oCell2.mergedC);
                        if (mergedIdxDepend < 0) { newValByMergeDepend = oCell2.v; }
                    }
                    // String.Compare here compares by the current culture's rules, while the
                    // CommonTabHasCol branch uses ordinal ==.
                    if (String.Compare(newVal, oldVal)==0 && (!hasMergeDepend || (hasMergeDepend && String.Compare(newValByMergeDepend,oldValByMergeDepend) == 0)))
                    {
                        toC = c; continue;
                    }

                    if (toC > fromC)
                    {
                        if (oldVal != null && oldVal.Length > 0)
                        {
                            setMergeCell(sheetIdx, oR1, fromC, oR2, toC);
                        }
                    }

                    oldVal = newVal;
                    oldValByMergeDepend = newValByMergeDepend;
                    fromC = c; toC = c;
                }
                if (toC > fromC && !string.IsNullOrEmpty(newVal))
                {
                    setMergeCell(sheetIdx, oR1, fromC, oR2, toC);
                }
            }
        }


        /// <summary>
        /// 动态显示数据
        /// </summary>
        /// <param name="t">位置范围</param>
        /// <param name="flds">字段列表</param> 
        /// <param name="withmark">是否包含主键</param>
        /// <param name="formulaFlds">包含公式的列</param>
        public void showData_match(XlTable t, bool CallOnOpenCase = false, string flds = "", bool withmark = false, string formulaFlds = "", string lockFlds = "", bool isCleared = false, bool isNullLock = false, bool isUnLock = false, bool appendUpdStack = false)
        {
            bool isLockCol, isUnLockCol;


            int idFrom = 0, idTo = 0;
            // The true argument asks showData_getRs for id columns, and it fills idFrom and idTo,
            // which set the column window for CommonTabHasColId.
            IESRecordset rs = this.showData_getRs(ref t, flds, withmark, true, ref idFrom, ref idTo);
            try
            {
                if (rs.eof) { return; }
                // Data fields start after the id columns: column 0 holds the row id, and for
                // CommonTabHasColId column 1 holds the column id.
                int idStart = (t.Style == CESEnum_TabStyle.CommonTabHasColId ? 2 : 1);

                Array arr = rs.GetRows(0, 0, false) as Array;
                XlRng oMergeRng;
                cell oCell;

                CESEnum_TabStyle flag = t.Style;
                int rowCount = 0, idStart2 = 0, rowCnt2 = 0, colCnt2 = 0, startC = 0;
                rowCount = rs.rowCount;
                // idStart2 is the first record's id, with 0 treated as 1; rowCnt2 spans from the
                // first record's id to the last, so ids 3, 5 and 9 give idStart2 3 and rowCnt2 7.
                idStart2 = Convert.ToInt32(arr.GetValue(0, 0));
                if (idStart2 == 0) { idStart2 = 1; }
                rowCnt2 = Convert.ToInt32(arr.GetValue(0, rowCount - 1)) - Convert.ToInt32(arr.GetValue(0, 0)) + 1;
                // colCnt2 counts column ids from idFrom to idTo, so 2 to 5 gives 4; other styles
                // use a single column.
                if (flag == CESEnum_TabStyle.CommonTabHasColId)
                {
                    colCnt2 = idTo - idFrom + 1;
                    startC = idFrom;
                }
                else { colCnt2 = 1; }

                int r, c, sheetIdx = t.SheetId - 1;
                List<List<cell>> arrTab = this.m_oXlBookData.cells[sheetIdx];
                // The number of records is the second dimension of arr.
                int innerArrLength = arr.GetLength(1);
                bool hasMergedBefore = false;

                string tmpField, newVal;
                object tmpValue;
                bool isFormulaCol;
                XlField oFld;
                Dictionary<string, string> hFormulas = new Dictionary<string, string>();
                for (int tmpCol = idStart; tmpCol < rs.fieldCount; tmpCol++)
                {
                    tmpField = rs.get_fieldName(tmpCol);
                    oFld = t.Fld(tmpField);
                    if (oFld == null) { continue; }

                    int fldSeq = (int)oFld.BaseType;
                    isFormulaCol = Pubfunc.f_itemExists(tmpField, formulaFlds, ",");

                    if (lockFlds.Length > 0)
                    {
                        isLockCol = Pubfunc.f_itemExists(tmpField, lockFlds, ",");
                    }
                    else
                    {
                        isLockCol = false;
                    }
                    isUnLockCol = isUnLock && !isLockCol;

                    // The field range covers the id span computed above, not just the record
                    // count, so gaps between ids stay inside it.
                    oMergeRng = GetXlRngOnFld_(ref oFld, flag, rowCnt2, idStart2, colCnt2, startC);
                    if (oFld.IsMerge && this.thisBook.Visible) { xl_UnMerge(oMergeRng, flag); }
                    for (int i = 0; i < innerArrLength; i++)
                    {
                        tmpValue = arr.GetValue(tmpCol, i);
                        newVal = tmpValue == null ? string.Empty : tmpValue.ToString();

                        // Each record is placed by its id: in CommonTabHasCol, id 3 in a field
                        // starting at row 5 lands on row 5 + 3 - 1 = 7.
                        if (flag == CESEnum_TabStyle.CommonTabHasCol)
                        {
                            r = Convert.ToInt32(arr.GetValue(0, i)) + (oFld.Rng.r1) - 1;//ID在数据中的第一列
                            c = oFld.Rng.c1;
                        }
                        else if (flag == CESEnum_TabStyle.CommonTabHasRow)
                        {
                            r = oFld.Rng.r1;
                            c = Convert.ToInt32(arr.GetValue(0, i)) + (oFld.Rng.c1) - 1;//ID在数据中的第一列
                        }
                        else
                        {
                            // Other styles take the row from column 0 and the column from column
                            // 1.
                            r = Convert.ToInt32(arr.GetValue(0, i)) + (oFld.Rng.r1) - 1;//ID在数据中的第一列
                            c = Convert.ToInt32(arr.GetValue(1, i)) + (oFld.Rng.c1) - 1;//ID在数据中的第一列
                        }
                        oCell = Util.GetCell(arrTab, r, c);

                        if (isFormulaCol && !string.IsNullOrEmpty(newVal))
                        {
                            if (!hFormulas.ContainsKey(t.SheetId + "-" + r + "-" + c))
                            {
                                hFormulas.Add(t.SheetId + "-" + r + "-" + c, newVal);
                            }
                        }

                        // Unlike in showData_n_, cells here are written even when they belong to a
                        // merge body, and no SumWriter lock is applied.
                        ProcOneCell_(ref hasMergedBefore, oCell, newVal, oFld, CallOnOpenCase, sheetIdx, r, c, isLockCol, false, "", 0, false, false, false, true, isUnLockCol, appendUpdStack);
                    }
                    if (oFld.IsMerge && this.thisBook.Visible)
                    {
                        //合并单元格
                        bool hasMergeDepend = false;
                        XlRng mergeXlrngLimit = null;
                        XlField oMergeFldLimit = null;

                        int mergeLimitFldID = oFld.MergeDependFld;
                        if (mergeLimitFldID != 0)
                        {
                            oMergeFldLimit = t.Fld("F" + mergeLimitFldID);
                        }
                        if (oMergeFldLimit != null)
                        {
                            hasMergeDepend = true;
                            // The dependency field's range is taken with the fixed arguments 0, 1,
                            // 0, 1 rather than with this call's id span.
                            mergeXlrngLimit = GetXlRngOnFld_(ref oMergeFldLimit, t.Style, 0, 1, 0, 1);
                        }

                        xl_setMerge(oMergeRng, flag, hasMergeDepend, mergeXlrngLimit);
                        XlRng tmpXlRng;
                        // Visible fields whose merging depends on this one are split and merged
                        // again within this field's range.
                        foreach (XlField tmpField1 in t.Flds)
                        {
                            if (!tmpField1.isHidden && oFld.IsMerge && tmpField1.MergeDependFld == oFld.fldId)
                            {
                                tmpXlRng = tmpField1.Rng;
                                xl_UnMerge(tmpXlRng, flag);//先解合并

                                xl_setMerge(tmpField1.Rng, flag, hasMergeDepend: true, xlRngMerge: oFld.Rng);
                            }
                        }
                    }
                }
                // Formulas are processed as in showData_n_, after every field has been written.
                if (hFormulas.Count > 0)
                {
                    InsertFormula(hFormulas);
                    this.getAutoChgByFormulors(true);
                    WebContentHelper.UpdFsDeepth(this.m_oLocalDba, this.thisBook.kk, this.m_hAllFormula);

                }
            }
            finally
            {
                rs.Dispose();
            }
        }

        /// <summary>
        /// 将cell中公式插入到ESWebFormula中
        /// </summary>
        /// <param name="insertFormulas">sheet-row-col</param>
        private void InsertFormula(Dictionary<string, string> insertFormulas)
        {
            List<ESWebFormula> allNeedInsert = new List<ESWebFormula>();
            ESWebFormula oNewFormula;
            string[] tagers;
            // Each key is split on '-' into sheet, row and column; the calculator returns a
            // formula object for that cell, and cells that return null are dropped.
            foreach (string k in insertFormulas.Keys)
            {
                tagers = k.Split('-');
                oNewFormula = this.moCalculator.InsertFormula(insertFormulas[k], int.Parse(tagers[0]), int.Parse(tagers[1]), int.Parse(tagers[2]));
                if (oNewFormula != null)
                    allNeedInsert.Add(oNewFormula);
            }

            // The formulas are stored through WebContentHelper, then added to or replaced in both
            // m_hAllFormula and m_hFormulaCells by id.
            if (allNeedInsert.Count > 0)
            {
                WebContentHelper.InsertFormula(this.m_oLocalDba, this.thisBook.kk, allNeedInsert);
                foreach (ESWebFormula tmpFormulaCell in allNeedInsert)
                {
                    if (this.m_hAllFormula.ContainsKey(tmpFormulaCell.id))
                    {
                        this.m_hAllFormula[tmpFormulaCell.id] = tmpFormulaCell;
                    }
                    else
                    {
                        this.m_hAllFormula.Add(tmpFormulaCell.id, tmpFormulaCell);
                    }
                    if (this.m_hFormulaCells.ContainsKey(tmpFormulaCell.id))
                    {
                        this.m_hFormulaCells[tmpFormulaCell.id] = tmpFormulaCell;
                    }
                    else
                    {
                        this.m_hFormulaCells.Add(tmpFormulaCell.id, tmpFormulaCell);
                    }
                   
                }
                // Dependent cells are gathered in a second pass, so each lookup sees every new
                // formula already in m_hAllFormula.
                foreach (ESWebFormula tmpFormulaCell in allNeedInsert)
                {
                    this.moCalculator.getNeedCalCellsByParam(tmpFormulaCell.sh, tmpFormulaCell.r, tmpFormulaCell.c, this.m_hAllFormula, ref this.m_hFormulaCells);
                }


                // Once any formula was inserted, the book's current TpXml is copied to
                // moBaseBook.thisBook.
                this.moBaseBook.thisBook.TpXml = TpXml;
            }

        }

        /// <summary>
        /// Sums row heights and column widths over a 1-based cell block on sheet sh (also 1-based);
        /// an r2 or c2 of 0 means one row or column. Each row or column uses the first rowsHeight
        /// or colsWidth entry whose zero-based range contains it, or else the sheet default. With a
        /// default height of 20 and one entry of height 30 covering zero-based row 1, rows 2 to 3
        /// give 30 + 20 = 50. Totals are truncated to int.
        /// </summary>
        private Size GetCellSize(int sh, int r1, int c1, int r2 = 0, int c2 = 0)
        {
            if (r2 == 0) { r2 = r1; }
            if (c2 == 0) { c2 = c1; }
            sheet oSheet = this.m_oXlBookData.sheets[sh - 1];
            double w = 0, h = 0;
            RowHeight r;
            for (int i = r1; i <= r2; i++)
            {
                r = oSheet.rowsHeight.Where(row => row.r1 <= i - 1 && i - 1 <= row.r2).FirstOrDefault();
                if (r == null)
                {
                    h += oSheet.rowHeight;
                }
                else
                {
                    h += r.height;
                }
            }

            ColWidth c;
            for (int i = c1; i <= c2; i++)
            {
                c = oSheet.colsWidth.Where(col => col.c1 <= i - 1 && i - 1 <= col.c2).FirstOrDefault();
                if (c == null)
                {
                    w += oSheet.colWidth;
                }
                else
                {
                    w += c.width;
                }
            }
            return new Size((int)w, (int)h);
        }
        /// <summary>
        /// Builds fld|width\height for a field named F plus its id, measured on the sheet and
        /// reduced by 2 in each dimension, so F12 measuring 120 by 40 gives F12|118\38. A name that
        /// does not parse, or an unknown id, keeps w and h. CommonTabHasCol measures only the first
        /// row of the range, CommonTabHasRow only the first column, and styles other than
        /// CommonTabHasColAndRow only the top-left cell.
        /// </summary>
        private string _GetFldSize(string fld, int w, int h)
        {
            Size oFldSize = new Size(w, h);
            int tmpFld;
            if (int.TryParse(fld.TrimStart('F'), out tmpFld))
            {
                XlField oTmpFld = this.xlTables.GetFld(tmpFld);
                if (oTmpFld != null)
                {
                    oFldSize = new Size(w, h); ;
                    if (oTmpFld.Parent.Style == CESEnum_TabStyle.CommonTabHasColAndRow)
                    {
                        oFldSize = GetCellSize(oTmpFld.sheetId, oTmpFld.Rng.r1, oTmpFld.Rng.c1, oTmpFld.Rng.r2, oTmpFld.Rng.c2);
                    }
                    else if (oTmpFld.Parent.Style == CESEnum_TabStyle.CommonTabHasCol)
                    {
                        oFldSize = GetCellSize(oTmpFld.sheetId, oTmpFld.Rng.r1, oTmpFld.Rng.c1, oTmpFld.Rng.r1, oTmpFld.Rng.c2);
                    }
                    else if (oTmpFld.Parent.Style == CESEnum_TabStyle.CommonTabHasRow)
                    {
                        oFldSize = GetCellSize(oTmpFld.sheetId, oTmpFld.Rng.r1, oTmpFld.Rng.c1, oTmpFld.Rng.r2, oTmpFld.Rng.c1);
                    }
                    else
                    {
                        oFldSize = GetCellSize(oTmpFld.sheetId, oTmpFld.Rng.r1, oTmpFld.Rng.c1, oTmpFld.Rng.r1, oTmpFld.Rng.c1);
                    }
                }
            }
            return fld + "|" + (oFldSize.Width - 2) + "\\" + (oFldSize.Height - 2);
        }
        /// <summary>
        /// Turns sheet:fld,fld;sheet:fld into the same shape, with every field replaced by its
        /// sized form from _GetFldSize at a default of 300 by 300, so S1:F2 can become
        /// S1:F2|298\298. Each segment must contain a colon, and a sheet that appears in two
        /// segments makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private string GetFldSize(string flds)
        {
            int w = 300, h = 300;
            string[] arrflds;
            string tmpSheet, tmpFlds, tmpFld2;
            int shLenth, fldLength;
            shLenth = flds.Split(';').Length;
            Dictionary<string, string> h2 = new Dictionary<string, string>();

            for (int i = 0; i < shLenth; i++)
            {
                tmpSheet = flds.Split(';')[i].Split(':')[0];
                tmpFlds = flds.Split(';')[i].Split(':')[1];
                arrflds = tmpFlds.Split(',');
                fldLength = arrflds.Length;
                tmpFlds = "";
                for (int j = 0; j < fldLength; j++)
                {
                    tmpFld2 = this._GetFldSize(arrflds[j], w, h);
                    Pubfunc.f_appItemToList(tmpFld2, ref tmpFlds);
                }

                h2.Add(tmpSheet, tmpFlds);
            }
            if (h2.Count > 0)
            {
                flds = this.joinHash(ref h2, ";", ":", true);
            }
            else
            {
                flds = "";
            }

            return flds;

        }

        /// <summary>
        /// Joins entries with itemSpe. An entry is written as key, keyValSpe and value (value first
        /// when keyIsFirst is false) only if the value and keyValSpe are non-empty and the value
        /// differs from the key; otherwise the key is written alone. With ';', ':' and keyIsFirst,
        /// {S1: F2, S2: empty} gives S1:F2;S2.
        /// </summary>
        public string joinHash(ref Dictionary<string, string> objHash, string itemSpe = "", string keyValSpe = "", bool keyIsFirst = false)
        {
            string result = "";
            int itemCnt = 0;
            string item = "";
            string val;
            foreach (string key in objHash.Keys)
            {
                val = objHash[key];
                if (val.Length > 0 && keyValSpe.Length > 0 && key != val)
                {
                    if (keyIsFirst)
                    {
                        item = key + keyValSpe + val;
                    }
                    else
                    {
                        item = val + keyValSpe + key;
                    }
                }
                else
                {
                    item = key;
                }
                if (itemCnt > 0) { result += itemSpe; }
                result += item;
                itemCnt++;
            }
            return result;
        }

        /// <summary>
        /// 在字段修改时，需要对特定字段进行加密,生成条码
        /// </summary>
        public void EncodeOnFldChged(string fldsHasEncode, string bindTabs, XlRng rngLimit = null, bool hasMatchRng = false)
        {
            string flds = "";

            Dictionary<string, string> h = new Dictionary<string, string>();
            // The sheet data is pushed to the local database before the barcode request reads it.
            this.moBaseBook.xl_2_localDb(rngLimit, bindTabs, hasMatchRng);
            // Entries of the form sheet.field are grouped by sheet, so S1.F2,S1.F3,S2.F1 gives
            // S1:F2,F3 and S2:F1, passed to f_appItemToList with ';'. An entry without a dot makes
            // fldinfo[1] throw IndexOutOfRangeException.
            foreach (string oneFld in fldsHasEncode.Split(','))
            {
                string[] fldinfo = oneFld.Split('.');
                string sheetname = fldinfo[0];
                if (h.ContainsKey(sheetname))
                {
                    h[sheetname] = h[sheetname] + "," + fldinfo[1];
                    continue;
                }
                h.Add(sheetname, fldinfo[1]);
            }
            foreach (string sheet in h.Keys)
            {
                Pubfunc.f_appItemToList(sheet + ":" + h[sheet], ref flds, ";");
            }
            // The unsized list is kept for the redisplay at the end; only the sized copy goes to
            // CreBarcode.
            string fldsLimit = flds;

            string flds2 = GetFldSize(flds);

            cESM oESM = new cESM();
            oESM.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            // A failed barcode request throws with the ErrDescription reported by cESM, and the
            // fields are then not redisplayed.
            if (!oESM.CreBarcode(this.thisBook.kk, this.thisBook.RtId, this.thisBook.wftId, this.thisBook.RcId,
                flds2))
            {
                throw new Exception(oESM.ErrDescription);
            }
            if (!string.IsNullOrEmpty(fldsLimit))
            {
                // Fields are redisplayed from the unsized sheet:field list, with callForEncode
                // set.
                this.showDataOnFlds(fldsLimit, withmark: false, callForEncode: true);
            }
        }
    }
}
