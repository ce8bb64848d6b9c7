/*
 * Part of WebBookRepo that deletes record rows or columns from a web workbook, reads field and
 * table ranges, clears cell values and builds the book's rule lists. It also applies posted cell
 * edits and queues formulas for recalculation. DelRC drives a deletion. It finds the table's
 * record band in the XML nodes and clamps the request. It shrinks and reloads the template through
 * WebContentHelper, then removes the rows or columns from the in-memory grid m_oXlBookData.cells.
 * delRowInArrV and delColInArrV repair merge markers before removing anything: the anchor cell
 * keeps rowSpan/colSpan and covered cells keep mergedR/mergedC offsets back to it. Recalculation
 * goes through m_hAllFormula and m_hFormulaCells; GetNeedCalOnRCNode is the shared step that adds
 * a formula and its dependents to the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    public partial class WebBookRepo: ESBaseObj
    {
        /// <summary>
        /// Deletes delNum records of one table, starting at 1-based baseRc, along rows when
        /// insertFlag is "r" and along columns when it is "c". The table is found by field id, or
        /// by the 0-based sheet, row and column of a cell when fldId is 0. At least two records
        /// always stay in the grid; records that would have been deleted beyond that are blanked
        /// instead.
        /// </summary>
        public void DelRC(string insertFlag, int delNum, int baseRc = 0, int fldId = 0, int sh = 0, int r = 0, int c = 0, bool unMergeDone = false)
        {
            XmlElement oTNode;
            XmlNode oFNode;
            // The XPath adds one to the 0-based sh, r and c and matches the field whose rectangle
            // contains that cell.
            if (fldId == 0)
            {//删除
                string sFldFilter = "t/f[@sh='" + (sh + 1) + "' and @r1<=" + (r + 1) + " and " + (r + 1) + "<=@r2 and @c1<=" + (c + 1) + " and " + (c + 1) + "<=@c2 ]";
                oFNode = moTsNode.SelectSingleNode(sFldFilter);
                oTNode = oFNode.ParentNode as XmlElement;
                fldId = Util.GetAttributeInt(oFNode, "i", 0);
            }
            else
            {//增加
                // When a field id is given, the 0-based sheet comes from the table node's 1-based
                // sh attribute.
                oFNode = moTsNode.SelectSingleNode("t/f[@i=" + fldId + "]");
                oTNode = oFNode.ParentNode as XmlElement;
                sh = Util.GetAttributeInt(oTNode, "sh", 0) - 1;
            }

            XlField fld = m_oTabs.GetFld(fldId);

            XlTable t = fld.Parent;
            // insertFlag picks the r1/r2 or c1/c2 attributes, which give the table's record band
            // in 1-based numbers.
            int rn1 = Util.GetAttributeInt(oTNode, insertFlag + "1", 0);
            int rn2 = Util.GetAttributeInt(oTNode, insertFlag + "2", 0);
            // For a crosstab, the band comes from its field with hm=0 rather than from the table
            // node.
            if (oTNode.GetAttribute("s") == Util.Val(CESEnum_TabStyle.Crosstab))
            {
                XmlNode oOneRec = oTNode.SelectSingleNode("f[@hm=0]");
                rn1 = Util.GetAttributeInt(oOneRec, insertFlag + "1", 0);
                rn2 = Util.GetAttributeInt(oOneRec, insertFlag + "2", 0);
            }

            // Clamps the request into the band. Example: band 5..9, baseRc 3, delNum 10 gives
            // baseRc 5 and delNum 5.
            if (baseRc < rn1) baseRc = rn1;
            if (rn2 - baseRc + 1 < delNum) delNum = rn2 - baseRc + 1;

            bool markMerge = false;
            // With a band of exactly two records, the template shrink and unmerge are skipped and
            // only the grid work below runs.
            if (rn2 - rn1 + 1 != 2)
            {//多记录，或只有一条记录被删
                int baseRC_toCal = baseRc;
                int delNum_toCal = delNum;
                // The first record is kept for the template calculation, so the start moves down
                // one and the count is clamped again. Example: band 5..9, baseRc 5, delNum 5 gives
                // start 6 and count 4.
                if (baseRC_toCal == rn1)
                {//从第一行删除
                    baseRC_toCal++;
                    if (rn2 - baseRC_toCal + 1 < delNum_toCal) delNum_toCal = rn2 - baseRC_toCal + 1;
                }
                // If the deletion would reach the band's end, one record must stay to carry
                // totals. Continuing the example, start 6 equals rn1+1, so the count drops to 3; a
                // start further down is instead moved back one.
                if (rn2 - baseRC_toCal + 1 == delNum_toCal)
                {//删尽了，只剩标题行，标题行成为首行，用首行计算汇总等
                    if (baseRC_toCal == rn1 + 1)
                        delNum_toCal--;
                    else
                        baseRC_toCal--;
                }

                ////回退unmerge的函数，只还原样式
                if (!unMergeDone)
                {
                    // For a crosstab, the row or column part is looked up by the name T{table
                    // id}_1 or T{table id}_2.
                    if (t.IsCross)
                    {
                        t = m_oTabs.GetByName("T" + oTNode.GetAttribute("i") + "_" + (insertFlag == "r" ? "1" : "2"));
                    }
                    if (t == null) throw new Exception("数据表T" + oTNode.GetAttribute("i") + "不存在");
                    // Merges are undone before the grid shifts; markMerge records that they must
                    // be rebuilt after the deletion.
                    foreach (XlField f in t.Flds.Where(it => it.IsMerge))
                    {
                        xl_UnMerge(f.Rng, t.Style);
                        markMerge = true;
                    }
                }

                // The template text is copied, shrunk by the negative count at baseRC_toCal and
                // reloaded, and then formula depths are refreshed for the book key kk.
                string sXm = "";
                string sNewTp = TpXml;
                WebContentHelper.ExpandTableForWeb(m_oLocalDba, thisBook.kk, ref sNewTp, t.TabId, ref sXm, ref thisBook.PrintProp, -delNum_toCal, insertFlag, ref baseRC_toCal, baseRc, false, "");
                LoadTpRoot(sNewTp);
                WebContentHelper.UpdFsDeepth(m_oLocalDba, thisBook.kk, m_hAllFormula);
            }

            int sh_toCal = 0;
            // At most band size minus two records leave the grid. Example: band 5..9 and delNum 5
            // give min(5, 3) = 3.
            int numToDel_ = Math.Min(delNum, rn2 - rn1 + 1 - 2);
            int r1ToClear_ = 0, r2ToClear_ = 0;
            {//集算
                // Records that must stay but were asked to be deleted are blanked instead.
                // Example: band 5..9, baseRc 5, delNum 5 and numToDel_ 3 set r1ToClear_ 5 and
                // r2ToClear_ 9 - 3 = 6. Rows 5 to 7 are removed, and the old rows 8 and 9, now at
                // 5 and 6, are cleared.
                if (baseRc == rn1 && numToDel_ < delNum)
                    r1ToClear_ = rn1;
                if (baseRc + delNum - 1 >= rn2 && baseRc <= rn1 + 1)
                    r2ToClear_ = rn2 - numToDel_;
            }
            try
            {
                // The grid helpers take the 0-based sheet index and the 1-based first record.
                if (insertFlag == "r") { delRowInArrV(sh, baseRc, numToDel_); }
                else { delColInArrV(sh, baseRc, numToDel_); }

                List<int> oRows = new List<int>();
                if (r1ToClear_ > 0) oRows.Add(r1ToClear_);
                if (r2ToClear_ > 0) oRows.Add(r2ToClear_);
                // Clearing runs after the removal, so the row numbers refer to the shrunk grid.
                if (oRows.Count > 0) clearRow(t, oRows);

                // Merges undone earlier are rebuilt from each merged field's merge dependency.
                if (markMerge)
                {
                    foreach (XlField f in t.Flds)
                    {
                        if (f.IsMerge) xl_setMergeByMergeDepend(f);
                    }
                    markMerge = false;
                }

                // The table node's sh attribute is 1-based; formulas are recalculated for the band
                // shifted by numToDel_.
                sh_toCal = Util.GetAttributeInt(oTNode, "sh", 0);
                calFormulasOnExpened(false, insertFlag, baseRc, numToDel_, sh_toCal);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Builds a field's range from its node under moTsNode; the sheet index is the parent table
        /// node's sh attribute. Missing attributes read as 0.
        /// </summary>
        public XlRng GetFldRng(int fldId)
        {
            XmlNode oCsFld = moTsNode.SelectSingleNode("t/f[@i=" + fldId + "]");
            return new XlRng
            {
                r1 = Util.GetAttributeInt(oCsFld, "r1", 0),
                c1 = Util.GetAttributeInt(oCsFld, "c1", 0),
                r2 = Util.GetAttributeInt(oCsFld, "r2", 0),
                c2 = Util.GetAttributeInt(oCsFld, "c2", 0),
                sheetIdx = Util.GetAttributeInt(oCsFld.ParentNode, "sh", 0)
            };
        }

        /// <summary>
        /// Same as GetFldRng but for a table node under the template root moTpRoot.
        /// </summary>
        public XlRng GetTabRng(int tabId)
        {
            XmlNode oTp = moTpRoot.SelectSingleNode("ts/t[@i=" + tabId + "]");
            return new XlRng
            {
                r1 = Util.GetAttributeInt(oTp, "r1", 0),
                c1 = Util.GetAttributeInt(oTp, "c1", 0),
                r2 = Util.GetAttributeInt(oTp, "r2", 0),
                c2 = Util.GetAttributeInt(oTp, "c2", 0),
                sheetIdx = Util.GetAttributeInt(oTp, "sh", 0)
            };
        }
        /// <summary>
        /// 数据行乱码的问题
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="rowLst"></param>
        private void clearRow(XlTable tab, List<int> rowLst)
        {
            // Each field's range is cloned once and, for every listed number, narrowed to that one
            // row (row-style tables) or one column (other styles), keeping the field's extent on
            // the other axis. Example: a field spanning rows 5..20 in column 3 of a column-style
            // table, with number 6, clears column 6 rows 5..20.
            foreach (XlField f in tab.Flds)
            {
                XlRng xlRng_ = f.Rng.Clone();
                foreach (int rd in rowLst)
                {
                    if (tab.Style == CESEnum_TabStyle.Rows)
                    {
                        xlRng_.r1 = rd;
                        xlRng_.r2 = rd;
                    }
                    else
                    {
                        xlRng_.c1 = rd;
                        xlRng_.c2 = rd;
                    }
                    ClearRngVal(f, xlRng_, false, true, false);
                }
            }
        }

        /// <summary>
        /// Clears the cells of xlRng that belong to field f and returns whether any cell had a
        /// value removed. xlRng's sheet, row and column numbers are all 1-based.
        /// </summary>
        public bool ClearRngVal(XlField f, XlRng xlRng, bool unlockRng = false, bool clearVal = true, bool clearDD = false)
        //返回：是否清了数据
        {
            bool rt = false;
            CESEnum_BaseType bt = f.BaseType;
            List<Tuple<string, int, int>> arl = new List<Tuple<string, int, int>>();

            var sheetArrIdx = xlRng.sheetIdx - 1;
            var arr = m_oXlBookData.cells[sheetArrIdx];

            for (int r = xlRng.r1; r <= xlRng.r2; r++)
            {
                for (int c = xlRng.c1; c <= xlRng.c2; c++)
                {
                    var oCell = arr[r - 1][c - 1];
                    // Cells covered by a merge are skipped; only unmerged cells and merge anchors
                    // are processed.
                    if (!(!string.IsNullOrEmpty(oCell.mergedR) || !string.IsNullOrEmpty(oCell.mergedC)))
                    {
                        string sV = oCell.v;
                        // A cell is processed when it has a value to clear, or whenever unlocking
                        // or clearDD is requested.
                        if ((clearVal && !string.IsNullOrEmpty(sV))
                        || unlockRng || clearDD)
                        {
                            if (clearVal && !string.IsNullOrEmpty(sV))
                            {
                                rt = true;
                                // Hyperlink and picture fields keep the old value so the matching
                                // stored records can be removed after the loop.
                                if (bt == CESEnum_BaseType.具备超链 || bt == CESEnum_BaseType.具备图形)
                                {
                                    arl.Add(new Tuple<string, int, int>(sV, r, c));
                                }
                                sV = "";
                                if (!string.IsNullOrEmpty(oCell.src))
                                {
                                    oCell.src = null;
                                }
                            }
                            // The (possibly emptied) value is written back through ProcOneCell_,
                            // which receives rt by reference.
                            ProcOneCell_(ref rt, oCell, sV, f, false, sheetArrIdx, r, c,
                                false, false, "", 0, unlockRng, clearDD, false, false, false, false);
                        }
                    }
                }
            }

            // Rows in case_pic or case_link are deleted by book key, old value, row and column;
            // the parameter set is cleared after each delete so it can be reused.
            if (bt == CESEnum_BaseType.具备超链 || bt == CESEnum_BaseType.具备图形)
            {
                if (arl.Count > 0)
                {
                    string tableName = bt == CESEnum_BaseType.具备图形 ? "case_pic" : "case_link";
                    cESParams ps = new cESParams();
                    foreach (var link in arl)
                    {
                        ps.SetText(0, "kk", thisBook.kk);
                        ps.SetText(1, "name", link.Item1);
                        ps.SetInt(2, "r", link.Item2);
                        ps.SetInt(3, "c", link.Item3);
                        m_oLocalDba.DeleteTable(tableName, ps);
                        ps.Clear();
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Removes delNum rows starting at 1-based baseRC from sheet index sh, first repairing
        /// merges that cross the deleted band. The first pass handles merges that include the first
        /// deleted row. The second pass handles merges that begin inside the band and continue past
        /// it.
        /// </summary>
        void delRowInArrV(int sh, int baseRC, int delNum)
        {
            List<List<cell>> oArr = m_oXlBookData.cells[sh];
            // The merge column bounds are 1-based; minC1 of 0 skips both merge passes.
            int minC1 = m_oXlBookData.sheets[sh].rngMergedRowMinC1, maxC2 = m_oXlBookData.sheets[sh].rngMergedRowMaxC2;

            #region 先取出要删除行的各格号，以便判定下一行有无在其上的合并拆分标记
            List<int> arrCol = new List<int>();
            List<int> arrCol2 = new List<int>();
            {
                if ((baseRC - 1) >= 0 && minC1 > 0)
                {
                    List<cell> row = oArr[baseRC - 1];
                    for (var c = minC1 - 1; c < maxC2; c++)
                    {
                        // arrCol holds columns already handled through a wider merge, so each
                        // merge is adjusted once.
                        if (arrCol.Contains(c)) continue;
                        cell oCell = row[c];
                        if (!(string.IsNullOrEmpty(oCell.rowSpan) && string.IsNullOrEmpty(oCell.mergedR)))
                        {
                            cell oCell2;
                            if (oCell.rowSpan != null)
                                oCell2 = oCell;
                            else
                            {
                                // A covered cell finds its anchor mergedR rows up. If that merge
                                // ends on the first deleted row, nothing follows the band and the
                                // column is skipped.
                                oCell2 = oArr[(baseRC - 1) - int.Parse(oCell.mergedR)][c];
                                if (((baseRC - 1) - int.Parse(oCell.mergedR) + int.Parse(string.IsNullOrEmpty(oCell2.rowSpan) ? "1" : oCell2.rowSpan) - 1) < (baseRC))
                                {
                                    continue;
                                }
                            }
                            int colSpan = (oCell2.colSpan == null ? 1 : int.Parse(oCell2.colSpan)) - 1;
                            for (int jj = 0; jj <= colSpan; jj++)
                                arrCol.Add(c + jj);

                            int rowSpan = Util.IntVal(oCell2.rowSpan, 0);
                            // Rows of the merge still left after the deleted band. Example:
                            // rowSpan 5, offset 1, delNum 2 gives 5-1-2 = 2 rows, whose offsets
                            // drop by 2.
                            int rest = rowSpan - Util.IntVal(oCell.mergedR, 0) - delNum;
                            // The anchor loses delNum rows of span; a span of one or less clears
                            // the attribute.
                            rowSpan -= delNum;
                            oCell2.rowSpan = rowSpan > 1 ? rowSpan.ToString() : null;

                            // arrCol2 marks columns already renumbered, so the second pass leaves
                            // them alone.
                            if (rest > 0)
                            {
                                for (int jj = 0; jj <= colSpan; jj++)
                                    arrCol2.Add(c + jj);
                                for (int ii = 0; ii <= (rest - 1); ii++)
                                {
                                    for (int jj = 0; jj <= colSpan; jj++)
                                    {
                                        oArr[baseRC - 1 + delNum + ii][c + jj].mergedR = (Util.IntVal(oCell.mergedR, 0) - delNum).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            {
                // The second pass looks at the first row after the band, which becomes row baseRC
                // after removal.
                if ((baseRC - 1 + delNum) <= oArr.Count - 1 && minC1 > 0)
                {
                    List<cell> row = oArr[baseRC - 1 + delNum];
                    for (var c = minC1 - 1; c < maxC2; c++)
                    {
                        if (arrCol2.Contains(c)) continue;
                        cell oCell0 = row[c];
                        if (string.IsNullOrEmpty(oCell0.mergedR)) continue;

                        // A covered cell here that was not marked by the first pass belongs to a
                        // merge whose anchor lies inside the band. That anchor will be removed, so
                        // a new one is needed.
                        cell oCell = oArr[(baseRC - 1 + delNum - Util.IntVal(oCell0.mergedR, 0))][c];
                        int colSpan = Util.IntVal(oCell.colSpan, 1) - 1;
                        for (int jj = 0; jj <= colSpan; jj++)
                            arrCol2.Add(c + jj);

                        int rowSpan = Util.IntVal(oCell.rowSpan, 0);
                        // Example: delete rows 5 to 7 with an anchor at row 6 spanning 4. Row 8
                        // has offset 2, so rest2 is 2 and the span becomes 2.
                        int rest2 = rowSpan - Util.IntVal(oCell0.mergedR, 0);
                        rowSpan -= Util.IntVal(oCell0.mergedR, 0);
                        oCell.rowSpan = rowSpan > 1 ? rowSpan.ToString() : null;

                        // The covered cell is replaced by a copy of the anchor with value, text
                        // and source blanked; it becomes the new anchor with the shortened span.
                        row.Remove(oCell0);
                        oCell0 = Util.Clone(oCell);
                        oCell0.v = "";
                        oCell0.txt = "";
                        oCell0.src = null;
                        row.Insert(c, oCell0);

                        // The rows still in the merge get fresh offsets: none on the new anchor,
                        // then 1, 2 and so on.
                        for (int ii = 0; ii <= rest2 - 1; ii++)
                        {
                            for (int jj = 0; jj <= colSpan; jj++)
                            {
                                oArr[baseRC - 1 + delNum + ii][c + jj].mergedR = ii == 0 ? null : ii.ToString();
                            }
                        }
                    }
                }
            }
            #endregion

            // Rows are removed last, because the merge repairs above use pre-deletion indexes.
            oArr.RemoveRange(baseRC - 1, delNum);
        }

        /// <summary>
        /// Removes delNum columns starting at 1-based baseRC from sheet index sh. It mirrors
        /// delRowInArrV with rows and columns swapped: colSpan on anchors, mergedC on covered
        /// cells, and the merge row bounds rngMergedColMinR1/MaxR2.
        /// </summary>
        void delColInArrV(int sh, int baseRC, int delNum)
        {
            List<List<cell>> oArr = m_oXlBookData.cells[sh];
            int minR1 = m_oXlBookData.sheets[sh].rngMergedColMinR1, maxR2 = m_oXlBookData.sheets[sh].rngMergedColMaxR2;

            #region 先取出要删除行的各格号，以便判定下一行有无在其左边的合并拆分标记
            List<int> arrRow = new List<int>();
            List<int> arrRow2 = new List<int>();
            {
                if ((baseRC - 1) >= 0 && minR1 > 0)
                {
                    for (int r = minR1 - 1; r < maxR2; r++)
                    {
                        if (arrRow.Contains(r)) continue;
                        List<cell> row = oArr[r];
                        // Each row in the merge bounds is checked at the first deleted column.
                        cell oCell = row[(baseRC - 1)];
                        if (!(string.IsNullOrEmpty(oCell.colSpan) && string.IsNullOrEmpty(oCell.mergedC)))
                        {
                            cell oCell2;
                            if (!string.IsNullOrEmpty(oCell.colSpan))
                                oCell2 = oCell;
                            else
                            {
                                // A covered cell finds its anchor mergedC columns to the left; a
                                // merge ending on the first deleted column is skipped.
                                oCell2 = oArr[r][(baseRC - 1) - Util.IntVal(oCell.mergedC)];
                                if (((baseRC - 1) - Util.IntVal(oCell.mergedC) + Util.IntVal(oCell2.colSpan)
                                    - 1) < (baseRC))
                                {
                                    continue;
                                }
                            }
                            int rowSpan = Util.IntVal(oCell2.rowSpan, 1) - 1;
                            
                            {
                                for (int ii = 0; ii <= rowSpan; ii++)
                                    arrRow.Add(r + ii);
                                int colSpan = Util.IntVal(oCell2.colSpan);
                                // rest counts the merge's columns left after the band; the
                                // anchor's span shrinks by delNum, and a span of one or less
                                // clears the attribute.
                                int rest = colSpan - Util.IntVal(oCell.mergedC) - delNum;
                                colSpan -= delNum;
                                oCell2.colSpan = colSpan > 1 ? colSpan.ToString() : null;
                                if (rest > 0)
                                {
                                    for (int ii = 0; ii <= rowSpan; ii++)
                                        arrRow2.Add(r + ii);
                                    for (int ii = 0; ii <= rowSpan; ii++)
                                    {
                                        for (int jj = 0; jj <= rest - 1; jj++)
                                        {
                                            oCell = oArr[r + ii][baseRC - 1 + delNum + jj];
                                            oCell.mergedC = (Util.IntVal(oCell.mergedC) 
                                                - delNum).ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            {
                // The second pass checks the first column after the band for merges whose anchor
                // lies inside the band.
                if ((baseRC - 1 + delNum) <= oArr[minR1].Count - 1 && minR1 > 0)
                {
                    for (int r = minR1 - 1; r < maxR2; r++)
                    {
                        if (arrRow2.Contains(r)) continue;
                        List<cell> row = oArr[r];
                        cell oCell0 = oArr[r][baseRC - 1 + delNum];
                        if (!string.IsNullOrEmpty(oCell0.mergedC))
                        {
                            // The anchor's span is reduced by the covered cell's offset, leaving
                            // the columns from this cell to the merge's end.
                            cell oCell = row[baseRC - 1 + delNum - Util.IntVal(oCell0.mergedC)];
                            int rowSpan = Util.IntVal(oCell.rowSpan, 1) - 1;
                            for (int ii = 0; ii <= rowSpan; ii++)
                                arrRow2.Add(r + ii);
                            int colSpan = Util.IntVal(oCell.colSpan);
                            int rest = colSpan - Util.IntVal(oCell0.mergedC);
                            colSpan -= Util.IntVal(oCell0.mergedC);
                            oCell.colSpan = colSpan > 1 ? colSpan.ToString() : null;

                            // A blanked copy of the anchor replaces the covered cell, and each row
                            // of the merge gets fresh offsets from none upward.
                            row.Remove(oCell0);
                            oCell0 = Util.Clone(oCell);
                            oCell0.v = "";
                            oCell0.txt = "";
                            oCell0.src = null;
                            row.Insert(baseRC - 1 + delNum, oCell0);
                            for (int ii = 0; ii <= rowSpan; ii++)
                            {
                                List<cell> row_ = oArr[r + ii];
                                for (int jj = 0; jj < rest; jj++)
                                {
                                    oCell0 = row_[baseRC - 1 + delNum + jj];
                                    oCell0.mergedC = jj == 0 ? null : jj.ToString();
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Columns are removed from every row of the sheet, not only the rows inside the merge
            // bounds.
            int cn = oArr.Count;
            for (int r = 0; r < cn; r++)
            {
                oArr[r].RemoveRange(baseRC - 1, delNum);
            }
        }

        /// <summary>
        /// Deletes the rows marked with mark=1 for the current book key from the table's local
        /// store.
        /// </summary>
        internal void Rule_delMarkedInLocalDB(XlTable t)
        {
            cESParams aPara = new cESParams();
            aPara.SetText(0, "kk", thisBook.kk);
            string sSql = "delete from " + t.LocalName
                 + " where kk=?"
                 + " and mark=1 ";
            m_oLocalDba.ExecSql(ref sSql, aPara);
        }

        /// <summary>
        /// Turns the error description held by obj into a thrown exception.
        /// </summary>
        void EchoErr(ESBaseObj obj)
        {
            throw new Exception(obj.ErrDescription);
        }

        /// <summary>
        /// Finds the first field on sheetId whose range overlaps the rectangle r1,c1..r2,c2,
        /// searching only table t when t is given. On a hit it sets f, t, style and singleFld and
        /// returns true. With no hit it returns false, and only singleFld is changed (set to true).
        /// </summary>
        internal bool CheckCellInFld(int sheetId, int r1, int c1, int r2, int c2,
            ref XlField f, ref CESEnum_TabStyle style, ref XlTable t, ref bool singleFld)
        {
            singleFld = true;
            bool r = false;
            foreach (XlTable t1 in m_oTabs)
            {
                if (t1.SheetId != sheetId)
                    continue;
                if (t != null && t.TabId != t1.TabId)
                    continue;
                foreach (XlField ofld in t1.Flds)
                {
                    XlRng rng = ofld.Rng;
                    // Overlap test on inclusive ranges: the rectangles share a cell when each
                    // starts no later than the other ends.
                    if (r1 <= rng.r2 && c1 <= rng.c2 && r2 >= rng.r1 && c2 >= rng.c1)
                    {
                        r = true;
                        // A crosstab field reports Rows when headMark is 1, Columns when it is 2,
                        // and Crosstab otherwise.
                        if (t1.Style == CESEnum_TabStyle.Crosstab)
                        {
                            if (ofld.headMark == 1)
                                style = CESEnum_TabStyle.Rows;
                            else if (ofld.headMark == 2)
                                style = CESEnum_TabStyle.Columns;
                            else
                                style = CESEnum_TabStyle.Crosstab;
                        }
                        else
                        {
                            style = t1.Style;
                        }
                        f = ofld;
                        t = t1;
                        // singleFld is true only when the whole rectangle lies inside this one
                        // field. Example: field rows 3..10 and rectangle rows 5..12 give false.
                        singleFld = r1 >= rng.r1 && c1 >= rng.c1 && r2 <= rng.r2 && c2 <= rng.c2;
                        return r;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Splits insBatch on "," and ":" into order and count pairs and expands the table by each
        /// count. It returns the total added, which is also added to t.MaxRn.
        /// </summary>
        internal int Rule_insBatch(XlTable t, string insBatch)
        {
            var insParams = Util.ToKeyValuePair(insBatch, ",", ":");

            XmlNode oTNode = moTsNode.SelectSingleNode("t[@i='" + t.TabId + "']");

            int insNum = 0;
            foreach (var p in insParams)
            {
                // The position is the table's first row (row-style) or first column (other styles)
                // plus order minus one. Example: r1 4 and pair 3:2 expand 2 records at row 6.
                int intpOrder = int.Parse(p.Key), 
                    recNum = int.Parse(p.Value),
                    base_ = (t.Style == CESEnum_TabStyle.Rows ? t.Rng.r1 : t.Rng.c1) + intpOrder - 1;
                ExpandForm(t.Style == CESEnum_TabStyle.Rows ? "r" : "c", recNum, base_, oTNode);
                insNum += recNum;
            }
            if (insNum == 0) return insNum;
            t.MaxRn = t.MaxRn + insNum;
            return insNum;
        }

        /// <summary>
        /// Grows a range's end by recordNum rows for row-style or columns for column-style; other
        /// styles leave it unchanged.
        /// </summary>
        internal void ExpandRng(XlRng rng, CESEnum_TabStyle style, int recordNum)
        {
            if (style == CESEnum_TabStyle.Rows)
                rng.r2 = rng.r2 + recordNum;
            else if (style == CESEnum_TabStyle.Columns)
                rng.c2 = rng.c2 + recordNum;
        }

        /// <summary>
        /// Reads a rule spec in XML and returns the referenced field ids: the digits in paramname
        /// of every param with paramsymbol 7, plus the id of every rtts/t/f node.
        /// </summary>
        List<int> GetSpecPara(string spec)
        {
            var arl = new List<int>();
            XmlDocument oDoc = new XmlDocument();
            oDoc.LoadXml(spec);
            var oNLst = oDoc.SelectNodes("//params/param[@paramsymbol=7]");
            foreach (XmlNode n in oNLst)
            {
                // The first run of digits in the name is taken; a name with no digits gives 0.
                arl.Add(Util.IntVal(Regex.Match(Util.GetAttribute(n, "paramname"), "\\d+").Value, 0));
            }
            oNLst = oDoc.SelectNodes("//rtts/t/f");//新指标引擎是通过字段特性来指定引用关系的
            foreach (XmlNode n in oNLst)
            {
                arl.Add(Util.GetAttributeInt(n, "id", 0));
            }

            return arl;
        }

        /// <summary>
        /// Returns null unless op includes the NeedTrigger code; otherwise returns the field ids
        /// referenced by the rule spec.
        /// </summary>
        internal List<int> GetTriggerFlds(string op, string ruleSpec)
        {
            if (!Util.HasIntersection(op, ((int)CESEnum_RuleOp.NeedTrigger).ToString())) return null;
            return GetSpecPara(ruleSpec);
        }

        /// <summary>
        /// Fills the book's rule lists from the query rules m_oRuleQrys and update rules
        /// m_oRuleUpds. Op strings are matched by code with Util.HasIntersection. Each LINQ query
        /// runs when its list is built.
        /// </summary>
        private void InitRules_()
        {
            // Only query rules carry FillFlds, the destination fields of their fill manner.
            thisBook.RulesParam = Rules.GetInputParaInRules(m_oRuleQrys);
            var rtsOnM = from r in m_oRuleQrys
                         select new CaseBookRule
                         {
                             Id = r.RuleId,
                             Name = r.RuleName,
                             Type = r.RuleType,
                             Op = r.Op,
                             FillFlds = r.FillManner.Select(f => f.RtfIdDest).ToList()
                         };
            var all = rtsOnM.Union(
                        from r in m_oRuleUpds
                        select new CaseBookRule
                        {
                            Id = r.RuleId,
                            Name = r.RuleName,
                            Type = r.RuleType,
                            Op=r.Op
                        }
                      );
            thisBook.RulesAll = new List<CaseBookRule>(all);

            // Manual rules are query rules that fill blanks and do not run VBA, plus update rules
            // run before save, sorted by AppOrder; hidden ones get an empty description.
            var rts = from r in m_oRuleQrys
                      where Util.HasIntersection(r.Op, ((int)CESEnum_RuleOp.FillWhenBlank).ToString())
                      && !r.AppVBA //处理规则遇前端过程上就中断
                      select r;

            var m = from r in m_oRuleUpds
                    where Util.HasIntersection(r.Op, ((int)CESEnum_RuleOp.PreSaveProc).ToString())
                    select r;

            var rrs = rts.Union(m).OrderBy(r => r.AppOrder).Select(r => new CaseBookRuleManul
            {
                Id = r.RuleId,
                Name = r.RuleName,
                Hide = r.AppHide,
                Menu = r.AppMenu,
                Type = r.RuleType,
                Desc = r.AppHide?"": Util.ToJsonNode(r.RuleDesc)
            });
            thisBook.RulesManul = new List<CaseBookRuleManul>(rrs);

            // Interval rules: HInterval is multiplied by 60 when the unit is hours and used as is
            // otherwise. ExecStartCond runs only for rules that have a start condition.
            var inys = from r in m_oRuleQrys
                       where Util.HasIntersection(r.Op, ((int)CESEnum_RuleOp.Intervaled).ToString())
                       select new CaseBookRuleInterval
                       {
                           Id = r.RuleId,
                           Name = r.RuleName,
                           Sec = r.IntervalUnit == CESEnum_TimeUnit.小时 ? r.HInterval * 60 : r.HInterval,
                           HasStopCond = !string.IsNullOrEmpty(r.StopCondText),
                           CanStart = string.IsNullOrEmpty(r.StartCondText) || ExecStartCond(r.RuleId)
                       };
            thisBook.RulesInterval = new List<CaseBookRuleInterval>(inys);

            // New books take rules marked PreSaveNew, existing ones PreSaveGet.
            var rtsOnCS = from r in m_oRuleQrys
                          where Util.HasIntersection(r.Op, ((int)(
                          thisBook.IsNew ? CESEnum_RuleOp.PreSaveNew : CESEnum_RuleOp.PreSaveGet)).ToString())
                          select new CaseBookRule
                          {
                              Id = r.RuleId,
                              Name = r.RuleName
                          };
            thisBook.RulesPreSave = new List<CaseBookRule>(rtsOnCS);

            // The open and mail rule lists are filled only for WPS books; otherwise they are left
            // as they were.
            if (!thisBook.isWps) return;

            //触发时机的规则ID
            var hi = new { op = ((int)CESEnum_RuleOp.OpenCase).ToString()
                + (thisBook.WiIsTempSaved ? "," + ((int)CESEnum_RuleOp.OpenCaseWhileCollecting) : "")};
            
            // A new book takes only OpenNewCase rules; otherwise OpenCase, plus
            // OpenCaseWhileCollecting when the work item was temp-saved.
            if(thisBook.IsNew)
                hi = new { op = ((int)CESEnum_RuleOp.OpenNewCase).ToString() }; //直接打开文件的新案例

            var onOpens = from r in m_oRuleQrys
                          where Util.HasIntersection(r.Op, (hi.op))
                          select r;

            var rs = from r in onOpens
                     select new CaseBookRule
                     {
                         Id = r.RuleId,
                         Name = r.RuleName,
                         Type = r.RuleType
                     };
            thisBook.RulesOnOpen = new List<CaseBookRule>(rs);

            //发送邮件规则
            if (!thisBook.IsReadOnly)
            {
                //触发时机的规则ID
                var upd = new
                {
                    op = ((int)CESEnum_RuleOp.Save).ToString()
                };
                if (thisBook.IsNew) //要发送邮件，必须是案件已创建后
                    upd = new { op = ((int)CESEnum_RuleOp.Save).ToString() + ","
                        + ((int)CESEnum_RuleOp.FillWhenBlank).ToString() };

                // Mail rules are update rules with the Save code, or FillWhenBlank as well for a
                // new book; read-only books leave this list as it was.
                var mailOnSaves = from r in m_oRuleUpds
                                  where Util.HasIntersection(r.Op, (upd.op))
                                  select r;
                var mars = from r in mailOnSaves
                           select new CaseBookRule
                           {
                               Id = r.RuleId,
                               Name = r.RuleName,
                               Type = r.RuleType
                           };
                thisBook.MailRulesOnSave = new List<CaseBookRule>(mars);
            }
        }

        /// <summary>
        /// Writes posted cells into the grid. For each cell it sets the value and copies a
        /// non-blank source. It takes the posted text, or formats the text from the cell's format
        /// id when getTxt is set.
        /// </summary>
        public void UpdateArrV(List<PostCell> ps, bool getTxt = false)
        {
            string txt = "";
            int t, r, c;
            string v;
            cell oCell = null;
            foreach (PostCell d in ps)
            {
                t = d.t;
                r = d.r;
                c = d.c;
                v = d.v;
                // Sheet, row and column of a posted cell index the grid directly, with no shift.
                oCell = m_oXlBookData.cells[t][r][c];
                oCell.v = v;
                if (!string.IsNullOrWhiteSpace(d.src)) oCell.src = d.src;

                if (d.txt != "")
                {
                    oCell.txt = d.txt;
                }
                else if (getTxt)
                {
                    txt = "";
                    moFormat.getValByStyle(oCell.fid, ref v, ref txt, ref oCell.dyns);
                    oCell.txt = txt;
                }

                // Style ids compare as integers and the posted one wins only when smaller; the
                // replaced id is kept in sOld. A null style converts to 0.
                if (!string.IsNullOrWhiteSpace(d.s) && Convert.ToInt32(d.s) < Convert.ToInt32(oCell.s))
                {
                    oCell.sOld = oCell.s;
                    oCell.s = d.s;
                }
            }
        }

        /// <summary>
        /// Queues the formula at 1-based sheet sh, row r1 and column c1, together with the cells
        /// that depend on it. When onlyCalBlank is set, it is queued only if its cell value is
        /// empty. An already-queued formula is skipped, so dependents are not collected twice.
        /// </summary>
        public void GetNeedCalOnRCNode(int sh, int r1, int c1, bool onlyCalBlank = true)
        {
            var sArr = sh - 1;
            List<cell> oRow = null;
            List<List<cell>> arr = m_oXlBookData.cells[sArr];
            if (onlyCalBlank)
            {
                oRow = Util.GetRow(arr, r1);
            }

            cell oCell = null;
            //是update的公式，记录有该公式格
            var sId = ESCalculator.joinId(sh, r1, c1);
            if (!m_hFormulaCells.ContainsKey(sId))
            {
                if (onlyCalBlank)
                {
                    oCell = Util.GetCell(oRow, c1);
                }
                if (!onlyCalBlank || oCell.v == "")
                {
                    ESWebFormula webF = m_hAllFormula[sId];
                    m_hFormulaCells.Add(sId, webF);
                    // Adds the cells that depend on this formula to m_hFormulaCells.
                    moCalculator.getNeedCalCellsByParam(webF.sh, webF.r, webF.c, m_hAllFormula, ref m_hFormulaCells);
                }
            }
        }
        //根据文件来初步判定各格是否被录入过，以及那些格外加了公式
        private void getFomulaCellsOnPageLoad()
        {
            // Does nothing when the book has no formulas.
            if (m_hAllFormula.Count == 0) return;
            // && binds tighter than ||, so this is a new book, or a work item whose first-load
            // flag is set and which is new.
            bool isFirstLoad = thisBook.IsNew || thisBook.WiId != "" && thisBook.isFirst != 0 && thisBook.IsNewWi;
            XmlNodeList oNLst = moCsRoot.SelectNodes("cssh/c[@fs=1 and not(@inf)]");// 不包括新增数据行
            int sh, r, c;
            string k;
            ESWebFormula webF;
            foreach (XmlElement csC in oNLst)
            {
                sh = Convert.ToInt32((csC.ParentNode as XmlElement).GetAttribute("i"));
                r = Convert.ToInt32(csC.GetAttribute("r1"));
                c = Convert.ToInt32(csC.GetAttribute("c1"));
                k = ESCalculator.joinId(sh, r, c);
                if (!m_hFormulaCells.ContainsKey(k))
                {
                    webF = m_hAllFormula[k];
                    m_hFormulaCells.Add(k, webF);
                    // On a first load only the formula cell is queued here; dependents are
                    // gathered from filled cells below.
                    if (!isFirstLoad)
                        moCalculator.getNeedCalCellsByParam(webF.sh, webF.r, webF.c, m_hAllFormula, ref m_hFormulaCells);
                }
            }

            if (isFirstLoad)
            {
                // Formulas returned by GetFs_NotExistsPc for this book are queued when their cells
                // are blank.
                var ws = WebContentHelper.GetFs_NotExistsPc(m_oLocalDba,thisBook.kk);
                foreach(string rk in ws.Keys)
                {
                    var wsF = ws[rk];
                    GetNeedCalOnRCNode(wsF.sh, wsF.r, wsF.c);
                }
                // Every cell whose stored value is neither empty nor "0" queues its dependent
                // formulas.
                var cse = moCsRoot.SelectNodes("cssh/c[./val[@v!='' and @v!='0']]");
                //因为上面集算没有优选含有非0值的格子，所以返回的用于刷新的格子的集合中，不但少，而且会把包含错误的FormulaCell集合(集合值是memory中的)也覆盖掉。这个也可能是导致客户端个格子加上合并格公式会乱码的关键。
                foreach (XmlElement csC in cse)
                {
                    sh = Convert.ToInt32((csC.ParentNode as XmlElement).GetAttribute("i"));
                    r = Convert.ToInt32(csC.GetAttribute("r1"));
                    c = Convert.ToInt32(csC.GetAttribute("c1"));
                    moCalculator.getNeedCalCellsByParam(sh, r, c, m_hAllFormula, ref m_hFormulaCells);
                }
            }
            else
            {
                //若集算重算功能开着，记录下需要初始化的公式
                bool trigerOpenF = thisBook.IsReadOnly && thisBook.CalculationFormula
                  || !thisBook.IsReadOnly && thisBook.CalculationFormulaUpd;
                foreach (string key in m_hAllFormula.Keys)
                {
                    var allF = m_hAllFormula[key];
                    var protectedS = m_oXlBookData.sheets
                        .Exists(t => t.protect && t.index == allF.sh - 1);
                    // A formula on an unprotected sheet queues only when blank; each formula is
                    // judged by its own sheet.
                    bool trigerF = !protectedS?false:trigerOpenF;
                    // Example: on a protected sheet with recalculation on, every formula is
                    // queued; with it off, only blank ones.
                    GetNeedCalOnRCNode(allF.sh, allF.r, allF.c, !trigerF);
                }
            }
        }

        /// <summary>
        /// Queues every formula whose cell is blank, with its dependents.
        /// </summary>
        public void GetNullFormulaCells()
        {
            foreach (string key in m_hAllFormula.Keys)
            {
                var webF = m_hAllFormula[key];
                GetNeedCalOnRCNode(webF.sh, webF.r, webF.c);
            }
        }
    }
}
