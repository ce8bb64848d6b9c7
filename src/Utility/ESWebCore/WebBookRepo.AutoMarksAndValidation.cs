/*
 * Marks workbook cells for later recalculation or refresh, checks required fields and
 * data-validation rules, saves conclusion signatures, builds case files from mail rules, and
 * checks a book back in. Each marking method walks table fields, XML rule nodes, chart nodes or
 * conditional formats and sends every covered cell to pushInHashTable, which ORs a flag into the
 * cell's auto string: 2 for rules, 4 for charts, 8 for conditional formats, 32 for auto-id
 * binding, 64 for encoding, 128 for decoding and 256 for watermarks. The not-null checks query the
 * local database tables behind each sheet and append one dictionary per failing cell to errSpec.
 * CalFormulasOnAutoIdsBeforeSave must load fill properties before it copies sheets to the local
 * database, generates ids, shows them and recalculates. CheckInBook releases the book and then
 * deletes its local rows inside one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using System.IO;

namespace GarsaLio.Utility.ESWebCore
{
    public partial class WebBookRepo : ESBaseObj
    {
        #region 底稿规则设置

        #region 标识规则

        /// <summary>
        /// 用特定值标识绑定自动编号的单元格
        /// </summary>
        private void GetAutoChgByAutoIdBind()
        {
            // With no tables loaded there is nothing to mark.
            if (this.xlTables == null)
            {
                return;
            }
            int shtNo;
            int r;
            int c;
            foreach (XlTable t in xlTables)
            {
                shtNo = t.SheetId;
                foreach (XlField f in t.Flds)
                {
                    // Only fields with a non-empty TriggerAutoId are marked.
                    if (!string.IsNullOrEmpty(f.TriggerAutoId))
                    {
                        // Ranges are inclusive on both ends; for example r1=3, r2=4, c1=2, c2=2
                        // marks cells (3,2) and (4,2). If r2 is below r1 the loop marks nothing.
                        for (r = f.Rng.r1; r <= f.Rng.r2; r++)
                        {
                            for (c = f.Rng.c1; c <= f.Rng.c2; c++)
                            {
                                // Flag 32; upd is false, so only the cell's auto string changes
                                // and nothing is pushed to the result set.
                                this.pushInHashTable(shtNo, r, c, 32, false);
                            }
                        }
                    }
                }//foreach(XlField f in t.Flds)
            }//foreach (XlTable t in xlTables)
        }

        /// <summary>
        /// 用特定值标识需要自动编码的单元格
        /// </summary>
        private void GetAutoChgByEncode()
        {
            // With no tables loaded there is nothing to mark.
            if (this.xlTables == null)
            {
                return;
            }
            int shtNo;
            int r;
            int c;
            foreach (XlTable t in xlTables)
            {
                shtNo = t.SheetId;
                foreach (XlField f in t.Flds)
                {
                    // Only fields with a non-empty TriggerEncode are marked.
                    if (!string.IsNullOrEmpty(f.TriggerEncode))
                    {
                        for (r = f.Rng.r1; r <= f.Rng.r2; r++)
                        {
                            for (c = f.Rng.c1; c <= f.Rng.c2; c++)
                            {
                                // Flag 64, set on every cell of the field's inclusive range.
                                this.pushInHashTable(shtNo, r, c, 64, false);
                            }
                        }
                    }
                }//foreach(XlField f in t.Flds)
            }//foreach (XlTable t in xlTables)
        }

        /// <summary>
        /// 用特定值标识需要自动解码的单元格
        /// </summary>
        private void GetAutoChgByDecode()
        {
            if (this.xlTables == null)
            {
                return;
            }
            int shtNo;
            int r;
            int c;
            foreach (XlTable t in xlTables)
            {
                shtNo = t.SheetId;
                foreach (XlField f in t.Flds)
                {
                    // The Count check guards the [0] index, so a 2D barcode field with no std
                    // entries is skipped rather than failing.
                    if (f.Is2dBarcode && f.m_oFldStdList.Count > 0 && f.m_oFldStdList[0].BarcodeMia)
                    {
                        for (r = f.Rng.r1; r <= f.Rng.r2; r++)
                        {
                            for (c = f.Rng.c1; c <= f.Rng.c2; c++)
                            {
                                // Flag 128, set on every cell of the field's inclusive range.
                                this.pushInHashTable(shtNo, r, c, 128, false);
                            }
                        }
                    }
                }//foreach(XlField f in t.Flds)
            }//foreach (XlTable t in xlTables)
        }

        /// <summary>
        /// 用特定值标识设置了水印的区域
        /// </summary>
        public void GetAutoChgByWaterMarking(MbFuncInfo mbfunc)
        {
            // Each of the following guards stops the marking silently; all of them must pass
            // before any cell is flagged.
            if (!this.thisBook.Visible)
            {
                return;
            }

            // Only the OnCase use type marks cells.
            if (mbfunc.WaterMarkingUseType != CESEnum_WaterMarkingUseType.OnCase)
            {
                return;
            }

            if (mbfunc.ESWaterMarking == null)
            {
                return;
            }

            // Only watermarks of type PlaceText carry field placeholders to look for.
            if (mbfunc.ESWaterMarking.UseFor != CESEnum_WaterMarkingUseFor.PlaceText)
            {
                return;
            }

            // This is a substring test, so any range string that contains the character 2 anywhere
            // passes, for example "1,2" or "12".
            if (mbfunc.WaterMarkingUseRange.IndexOf("2") < 0)
            {
                return;
            }

            // The watermark text is read before the table check, so the later Contains calls
            // search this one string.
            string strWaterMarking = mbfunc.ESWaterMarking.WaterMarking.Word;
            if (this.xlTables == null)
            {
                return;
            }
            int shtNo;
            int r;
            int c;
            foreach (XlTable t in xlTables)
            {
                shtNo = t.SheetId;
                foreach (XlField f in t.Flds)
                {
                    // A field is marked when the text holds its placeholder in the form
                    // <table.field>; with table LocalName T5 and field F2 the text must contain
                    // "<T5.F2>". The match is case-sensitive.
                    if (strWaterMarking.Contains("<" + t.LocalName + "." + f.LocalName + ">"))
                    //如果水印内容实例涉及到该字段则标识为需要计算； 
                    {
                        for (r = f.Rng.r1; r <= f.Rng.r2; r++)
                        {
                            for (c = f.Rng.c1; c <= f.Rng.c2; c++)
                            {
                                // Flag 256 on every cell of the matched field's inclusive range.
                                this.pushInHashTable(shtNo, r, c, 256, false);
                            }
                        }
                    }
                }//foreach(XlField f in t.Flds)
            }//foreach (XlTable t in xlTables)
        }

        /// <summary>
        /// 用特定值标识满足执行锁定公式规则的单元格，执行锁定
        /// </summary>
        private void case_LockFormula()
        {
            // With no formulas there is nothing to change.
            if (this.m_hAllFormula.Count == 0)
            {
                return;
            }
            bool isLock = false;
            int sh;
            int r;
            int c;
            ESWebFormula formula;
            foreach (string key in this.m_hAllFormula.Keys)
            {
                formula = m_hAllFormula[key];
                // Formula coordinates are 1-based, while cells is indexed from 0, so 1 is taken
                // from each.
                sh = formula.sh - 1;
                r = formula.r - 1;
                c = formula.c - 1;
                isLock = false;

                // A cell whose s is empty, or parses to 0 or more, is rewritten to "-1"; one
                // already negative is left unchanged. For example "3" becomes "-1" and "-2" stays
                // "-2".
                if (!string.IsNullOrEmpty(m_oXlBookData.cells[sh][r][c].s))
                {
                    if (ConvertHelper.ToInt32(m_oXlBookData.cells[sh][r][c].s) > -1)
                    {
                        isLock = true;
                    }
                }
                else
                {
                    isLock = true;
                }

                if (isLock)
                {
                    m_oXlBookData.cells[sh][r][c].s = (-1).ToString();
                }
            }//foreach(string key in this.m_hAllFormula.Keys)
        }

        /// <summary>
        /// 暂时将单元格放入需要激活的列表，用于数据审核等
        /// </summary>
        /// <param name="sSheet">sheet2 表序号，从1开始</param>
        /// <param name="r">row</param>
        /// <param name="c">col</param>
        /// <param name="boundType">
        /// 为了防止绑定单元格计算后返回值中漏掉该单元格导致Excel中绑定单元格也未更新的问题
        /// 需要将这部分单元格放入需要激活的列表中</param>
        /// <param name="upd">是否更新单元格的“自动标识”状态</param>
        private void pushInHashTable(int sSheet, int r, int c, int boundType = 1, bool upd = false)
        {
            // The sheet, row and column are 1-based, so each index is compared with 1 and Count
            // before 1 is subtracted. Cells outside the book are skipped without error.
            if (sSheet >= 1 && r >= 1 && c >= 1 &&
                sSheet <= m_oXlBookData.cells.Count &&
                r <= m_oXlBookData.cells[sSheet - 1].Count &&
                c <= m_oXlBookData.cells[sSheet - 1][r - 1].Count)
            {
                // GetCell receives the same 1-based coordinates that were range-checked above.
                GarsaLio.Models.cell cll = Util.GetCell(m_oXlBookData.cells, sSheet, r, c);
                int i = 0;
                // If auto is empty or not a number, TryParse leaves i at 0, so the flag starts
                // from a clean value.
                int.TryParse(cll.auto, out i);
                // The flag counts as already set only when all of boundType's bits are present.
                // Example: auto "36" (32|4) with boundType 4 gives 36|4 = 36, so true; with
                // boundType 8 it gives 44, so false.
                bool bAlreadyPush = (i == (i | boundType));
                i = i | boundType;
                // The value is written back even when no bit was added, which leaves the cell
                // unchanged.
                cll.auto = i.ToString();
                if (!bAlreadyPush)
                {
                    // UpdAutoChg runs only when a new bit was added and upd is true; every call in
                    // this file leaves upd false.
                    if (upd)
                    {
                        this.UpdAutoChg(sSheet, r, c, i);
                    }
                }
            }
        }

        private void UpdAutoChg(int sSheet, int r, int c, int auto)
        {
            // Nothing is pushed when there is no result dictionary or when the sheet is hidden;
            // sheets is indexed from 0, hence sSheet - 1.
            if (this.mhResult == null || this.m_oXlBookData.sheets[sSheet - 1].isHide)
            {
                return;
            }
            GarsaLio.Models.cell cll = Util.GetCell(m_oXlBookData.cells, sSheet, r, c);
            // Cells with no fid are not pushed.
            if (string.IsNullOrEmpty(cll.fid))
            {
                return;
            }
            // The sheet goes to PushCell 0-based while row and column stay as given. int.Parse
            // throws if bt or fid is not numeric.
            this.m_oPushResult.PushCell(ref this.mhResult, sSheet - 1, r, c, int.Parse(cll.bt), int.Parse(cll.fid), cll.v, cll.txt, false, "", "", 0, "", auto.ToString(), false); //auto要大于0才更新
        }

        private void getAutoChgByRule()
        {
            // No rule XML, or XML with no children, means no marking.
            if (this.moTsNode == null || this.moTsNode.ChildNodes.Count <= 0)
            {
                return;
            }
            int sheet;
            string rules;
            int r1;
            int c1;
            int r2;
            int c2;
            int hm;
            // Selects field nodes under table nodes whose rules attribute is present and
            // non-empty; fields without the attribute are not matched.
            XmlNodeList moFs = this.moTsNode.SelectNodes("t/f[@rules!='']");
            foreach (XmlNode moF in moFs)
            {
                sheet = Util.GetAttributeInt(moF, "sh");
                rules = Util.GetAttribute(moF, "rules");
                r1 = Util.GetAttributeInt(moF, "r1");
                c1 = Util.GetAttributeInt(moF, "c1");
                // By default each rule field covers one cell; the table style below can stretch it
                // to r2 or c2.
                r2 = r1;
                c2 = c1;
                // The style is read from the parent table node. Horizontal tables extend down the
                // rows, vertical tables extend across the columns, and VertiHori tables use hm: 0
                // or 2 extend the columns, 1 extends the rows, and any other value keeps a single
                // cell.
                switch ((CESEnum_TabStyle)Util.GetAttributeInt(moF.ParentNode, "s"))
                {
                    case CESEnum_TabStyle.Horizontal:
                        r2 = Util.GetAttributeInt(moF, "r2");
                        break;
                    case CESEnum_TabStyle.Vertical:
                        c2 = Util.GetAttributeInt(moF, "c2");
                        break;
                    case CESEnum_TabStyle.VertiHori:
                        hm = Util.GetAttributeInt(moF, "hm");
                        if (hm == 0 || hm == 2)
                        {
                            c2 = Util.GetAttributeInt(moF, "c2");
                        }
                        else if (hm == 1)
                        {
                            r2 = Util.GetAttributeInt(moF, "r2");
                        }
                        break;
                    default:
                        break;
                }
                for (int r = r1; r <= r2; r++)
                {
                    for (int c = c1; c <= c2; c++)
                    {
                        // Flag 2 on every cell of the resolved range.
                        this.pushInHashTable(sheet, r, c, 2, false);
                    }
                }
            }
        }

        private void getAutoChgByChart()
        {
            if (this.moChartsRoot == null || this.moChartsRoot.ChildNodes.Count <= 0)
            {
                return;
            }
            int sheet;
            int r;
            int c;
            int r2;
            int c2;
            // Series captions bound to a cell (type 0) mark one cell each. Attributes that are
            // missing fall back to 0, and pushInHashTable skips a sheet, row or column of 0.
            foreach (XmlNode moChart in this.moChartsRoot.SelectNodes("chart/datasource/series/caption[@type=0]"))
            {
                sheet = Util.GetAttributeInt(moChart, "sheet"); 
                r = Util.GetAttributeInt(moChart, "r1", 0);
                c = Util.GetAttributeInt(moChart, "c1", 0);
                this.pushInHashTable(sheet, r, c, 4);
            }
            // Items of type 0 at any depth cover a rectangle. A missing r2 or c2 reads as 0, so
            // the loop marks nothing when r1 or c1 is at least 1. With the values in the trailing
            // example, row 13 columns 3 to 18, it marks 16 cells.
            foreach (XmlNode moChart in this.moChartsRoot.SelectNodes(".//item[@type=0]")) // <item type="0" sheet="1" r1="13" c1="3" r2="13" c2="18" defaultvalue="10010101"/>
            {
                sheet = Util.GetAttributeInt(moChart, "sheet");
                r = Util.GetAttributeInt(moChart, "r1", 0);
                c = Util.GetAttributeInt(moChart, "c1", 0);
                r2 = Util.GetAttributeInt(moChart, "r2", 0);
                c2 = Util.GetAttributeInt(moChart, "c2", 0);
                for (int row = r; row <= r2; row++)
                {
                    for (int col = c; col <= c2; col++)
                    {
                        this.pushInHashTable(sheet, row, col, 4);
                    }
                }
            }
        }

        /// <summary>
        /// 标识条件格式及其绑定区域的单元格
        /// </summary>
        private void getAutoChgByFmtCondition()
        {
            // Loads every conditional format stored locally for this book's key; a null or empty
            // result marks nothing.
            Dictionary<string, ESWebFmtCond> hFcs = WebContentHelper.GetAllFcs(localDba, this.thisBook.kk, 0, 0, 0, true);

            if (hFcs != null && hFcs.Count > 0)
            {
                ESWebFmtCond fc;
                int sheetIndex;
                int r1, c1, r2, c2;
                int sheetIndex_pc;
                int r1_pc, c1_pc, r2_pc, c2_pc;

                foreach (string key in hFcs.Keys)
                {
                    fc = hFcs[key];
                    //标注条件格式本身
                    sheetIndex = fc.sh;
                    // Flag 8 first goes on the cell that holds the conditional format itself.
                    this.pushInHashTable(sheetIndex, fc.r, fc.c, 8,false);

                    //找到此条件格式绑定的区域
                    foreach (ESWebFmtCondItem item in fc.fcs)
                    {
                        // Every parameter range of the first formula is marked cell by cell,
                        // inclusive on both ends; the range can point to another sheet through
                        // pa.sh.
                        if (item.fm1 != null)
                        {
                            foreach (ESWebFormulaPa pa in item.fm1.pas)
                            {
                                r1_pc = pa.r1_pc;
                                c1_pc = pa.c1_pc;
                                r2_pc = pa.r2_pc;
                                c2_pc = pa.c2_pc;
                                sheetIndex_pc = pa.sh;

                                for (r1 = r1_pc; r1 <= r2_pc; r1++)
                                {
                                    for (c1 = c1_pc; c1 <= c2_pc; c1++)
                                    {
                                        this.pushInHashTable(sheetIndex_pc, r1, c1, 8, false);
                                    }
                                }
                            }
                        }
                        // The second formula's parameter ranges are marked the same way, also with
                        // flag 8.
                        if (item.fm2 != null)
                        {
                            foreach (ESWebFormulaPa pa in item.fm2.pas)
                            {
                                r1_pc = pa.r1_pc;
                                c1_pc = pa.c1_pc;
                                r2_pc = pa.r2_pc;
                                c2_pc = pa.c2_pc;
                                sheetIndex_pc = pa.sh;

                                for (r1 = r1_pc; r1 <= r2_pc; r1++)
                                {
                                    for (c1 = c1_pc; c1 <= c2_pc; c1++)
                                    {
                                        this.pushInHashTable(sheetIndex_pc, r1, c1, 8, false);
                                    }
                                }
                            }
                        }
                    }
                }//foreach (string key in hFcs.Keys)
            }
        }

        /// <summary>
        /// 添加数据有效性单元格
        /// </summary>
        /// <param name="h"></param>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="it"></param>
        /// <param name="im"></param>
        /// <param name="alertStyle"></param>
        /// <param name="et"></param>
        /// <param name="em"></param>
        /// <param name="ib"></param>
        /// <param name="si"></param>
        /// <param name="se"></param>
        /// <param name="ime"></param>
        /// <param name="re"></param>
        public static void PushDv(ref Dictionary<string, Dictionary<string, object>> h,
            int sh, int r, int c, string it, string im, byte alertStyle, string et, string em,
            bool ib, bool si, bool se, byte ime, bool re)
        {
            // PushIn returns the per-cell dictionary for sh, r, c; the ten validation properties
            // are then written into it under short keys.
            Dictionary<string, object> resultValues = PushIn(ref h, sh, r, c);

            //将数据有效性审核的信息放入到resultValues中，以适应系统的接口；
            Util.AppendProp(resultValues, "it", it);
            Util.AppendProp(resultValues, "im", im);
            // The alert style is stored under the key "as".
            Util.AppendProp(resultValues, "as", alertStyle);
            Util.AppendProp(resultValues, "et", et);
            Util.AppendProp(resultValues, "em", em);
            Util.AppendProp(resultValues, "ib", ib);
            Util.AppendProp(resultValues, "si", si);
            Util.AppendProp(resultValues, "se", se);
            Util.AppendProp(resultValues, "ime", ime);
            Util.AppendProp(resultValues, "re", re);
        }

        #endregion 标识规则

        #region NotNull规则

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bIsValid"></param>
        /// <param name="SheetNo">第一个不满足学习审计规则的sheet表的序号（用来跳转到指定sheet2表）</param>
        /// <param name="errSpec">空规则验证错误信息</param>
        /// <returns></returns>
        public bool ValidNotNull(ref bool bIsValid, ref int SheetNo, ref ArrayList errSpec)
        {
            // pp is shared by all fields in this call; each validation call that fails may
            // overwrite it with that field's prompt.
            string pp = "";
            // The rule agent is created and connected lazily the first time a field has a not-null
            // condition, and it is then reused for every later field.
            cRuleAgent ruleAgent = null;
            // bIsValid starts true, and SheetNo is set only on the first failure, so it holds the
            // 0-based sheet of the first failing table. Every failure still adds its entries to
            // errSpec.
            bIsValid = true;
            string nullCellRow;
            string nullCellCol;

            for (int i = 0; i < this.m_oTabs.Count; i++)
            {
                XlTable t = this.m_oTabs.Item(i);
                int sheet = t.SheetId - 1;
                // Required tables are checked only for having at least one row for this book;
                // their fields are skipped by the continue.
                if (t.Required)
                {
                    if (!this.ValidNotNull_DetailTable(t, this.thisBook.kk, ref errSpec))
                    {
                        if (bIsValid)
                        {
                            SheetNo = sheet;
                            bIsValid = false;
                        }
                    }
                    continue;
                }
                int fieldNum = t.FieldNum;
                for (int j = 0; j < fieldNum; j++)
                {
                    XlField fld = t.Fld(j);
                    if (fld.NotNull && fld.SpecialBaseType != 11)
                    {
                        // "*" means no row or column restriction: every row is checked.
                        nullCellRow = "*";
                        nullCellCol = "*";
                        if (!string.IsNullOrEmpty(fld.notNullCondSpec))
                        {
                            if (ruleAgent == null)
                            {
                                ruleAgent = new cRuleAgent();
                                ruleAgent.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
                                ruleAgent.InitForApp(this.thisBook.RtId, this.m_conn.loginInfo.userId, this.thisBook.RcId, this.thisBook.kk, this.thisBook.wftName, this.m_oESTabs, null);
                            }
                            // The condition expression is evaluated to decide which rows, and for
                            // cross tables which columns, must be non-empty.
                            using (IESRecordset rst = ruleAgent.ApplySimple(fld.notNullCondSpec,
                                    0, //只是为了表达中不存在“[m_nf2]格式的假变量；
                                    enumDataFormat.Txt,
                                    "", "",
                                    this.thisBook.RtId,
                                    this.thisBook.kk,
                                    null,
                                    fld.notNullCondDistinct))
                            {
                                // The field is skipped when the result's first column is not named
                                // rn, or when its first row's first value is 0 (false). An empty
                                // result with an rn column keeps the "*" defaults.
                                if (rst.get_fieldName(0) != "rn" ||
                                    (!rst.eof && !Convert.ToBoolean(rst.get_fieldsInt(0, 0))))
                                {
                                    continue;
                                }
                                if (!rst.eof)
                                {
                                    // Column 0 is joined across rows with commas, for example rn
                                    // values 2 and 5 give "2,5". MoveFirst rewinds the recordset
                                    // before the column-1 values are joined the same way.
                                    nullCellRow = DBHelper.LinkFldValue(rst, 0, ",");
                                    rst.MoveFirst();
                                    nullCellCol = DBHelper.LinkFldValue(rst, 1, ",");
                                }
                            }
                        }
                        // Table-styled sheets check each listed row or column; a NotTable sheet
                        // checks the field as one cell.
                        if (t.Style != CESEnum_TabStyle.NotTable)
                        {
                            if (!this.ValidNotNull_n(ref t, ref fld, ref pp, ref errSpec, nullCellRow, nullCellCol))
                            {
                                if (bIsValid)
                                {
                                    SheetNo = sheet;
                                    bIsValid = false;
                                }
                            }
                        }
                        else
                        {
                            if (t.Style == CESEnum_TabStyle.NotTable && !this.ValidNotNull_1(ref t, ref fld, ref pp, ref errSpec))
                            {
                                if (bIsValid)
                                {
                                    SheetNo = sheet;
                                    bIsValid = false;
                                }
                            }
                        }
                    }
                }
            }
            // The return value is true on every path that returns; the outcome is carried in
            // bIsValid, SheetNo and errSpec.
            return true;
        }

        /// <summary>
        /// 记录集
        /// </summary>
        /// <param name="t"></param>
        /// <param name="kk"></param>
        /// <param name="errSpec"></param>
        /// <returns></returns>
        private bool ValidNotNull_DetailTable(XlTable t, string kk, ref ArrayList errSpec)
        {
            cESParams oESParams = new cESParams();
            oESParams.SetText(0, "kk", kk);

            using (IESRecordset rst = this.m_oLocalDba.SelectTable(t.LocalName, "count(*)", oESParams, null, null, null))
            {
                // No result row, or a count of 0 for this book's key, fails the table. It adds one
                // entry with trequired 1, the table's address and the top-left cell of the first
                // field.
                if (rst.eof || rst.get_fieldsInt(0, 0) == 0)
                {
                    //在ESCore中errSpec中元素的类型为cESKeyValues。此处统一为Dictionary<string, object>,以适应系统的接口；
                    Dictionary<string, object> kvs = new Dictionary<string, object>();
                    kvs.Add("t", t.SheetId - 1);
                    kvs.Add("tId", t.TabId);
                    kvs.Add("trequired", 1);
                    kvs.Add("rng", t.Rng.Address());
                    // t.Fld(0) needs the table to have at least one field.
                    kvs.Add("r", t.Fld(0).Rng.r1);
                    kvs.Add("c", t.Fld(0).Rng.c1);
                    kvs.Add("err", "*");
                    errSpec.Add(kvs);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 当规则表不是一维表时：验证表中指定列非空；
        /// </summary>
        /// <param name="t"></param>
        /// <param name="fld"></param>
        /// <param name="pp"></param>
        /// <param name="errSpec"></param>
        /// <param name="rnrng">比如rn=2 只验证第二行</param>
        /// <param name="cnrng">比如cn=2 只验证第二列</param>
        /// <returns></returns>
        private bool ValidNotNull_n(ref XlTable t, ref XlField fld, ref string pp, ref ArrayList errSpec, string rnrng = "*", string cnrng = "*")
        {
            string strSql = "";
            cESParams oESParams = new cESParams();
            oESParams.SetText(0, "kk", this.thisBook.kk);
            // Cross (VertiHori) tables also select cn so both coordinates can be rebuilt; the
            // other styles select only rn.
            if (t.Style != CESEnum_TabStyle.VertiHori)
            {
                strSql = "select rn from " + t.LocalName + " where kk=@kk and ";
                // A row list restricts the check, for example rnrng "2,5" adds "rn in (2,5) and ".
                if (rnrng != "*")
                {
                    strSql += "rn in (" + rnrng + ") and ";
                }
                // A value counts as empty when it is null, an empty string or a single tab
                // character (char 9).
                strSql += " (@fld is null or @fld='' or @fld='" + (char)9 + "') order by rn ";
            }
            else
            {
                strSql = "select rn,cn from " + t.LocalName + " where kk=@kk and ";
                // For cross tables the restriction applies only when both a row list and a column
                // list are given; otherwise every row and column is checked.
                if (rnrng != "*" && cnrng != "*")
                {
                    strSql += "rn in (" + rnrng + ") and cn in (" + cnrng + ") and ";
                }
                strSql += " (@fld is null or @fld='' or @fld='" + (char)9 + "') order by rn,cn ";
            }
            // @fld is replaced in the text with the field's column name, while @kk stays a bound
            // parameter. Example for table T5 and field F2: "select rn from T5 where kk=@kk and
            // (F2 is null or F2='' or F2='\t') order by rn".
            strSql = strSql.Replace("@fld", fld.LocalName);
            IESRecordset rst = this.m_oLocalDba.ExecQuery(strSql, oESParams);
            try
            {
                // No empty rows means the field passes; the finally block still disposes the
                // recordset.
                if (rst.rowCount == 0)
                {
                    return true;
                }
                pp = fld.notNullPrompt;
                int cn = 0;
                int r = fld.Rng.r1;
                int c = fld.Rng.c1;
                int sheet = t.SheetId - 1;
                while (!rst.eof)
                {
                    // rn is 1-based, so it becomes an offset from the field's first cell.
                    int valueInt = Convert.ToInt32(rst.get_fields(0, 1)) - 1;
                    if (t.Style == CESEnum_TabStyle.VertiHori)
                    {
                        cn = Convert.ToInt32(rst.get_fields(1, 1)) - 1;
                    }

                    // Horizontal tables move down the rows, vertical ones across the columns, and
                    // cross tables both. Example: a horizontal field at r1=10 with rn=3 gives
                    // r=12.
                    if (t.Style == CESEnum_TabStyle.Horizontal)
                    {
                        r = fld.Rng.r1 + valueInt;
                    }
                    else if (t.Style == CESEnum_TabStyle.Vertical)
                    {
                        c = fld.Rng.c1 + valueInt;
                    }
                    else
                    {
                        r = fld.Rng.r1 + valueInt;
                        c = fld.Rng.c1 + cn;
                    }

                    //在ESCore中errSpec中元素的类型为cESKeyValues。此处统一为System.Collections.Generic.Dictionary<string, object>,以适应系统的接口；
                    Dictionary<string, object> kvs = new Dictionary<string, object>();
                    kvs.Add("t", sheet);
                    kvs.Add("tId", t.TabId);
                    kvs.Add("fId", fld.fldId);
                    kvs.Add("r", r);
                    kvs.Add("c", c);
                    kvs.Add("err", "*");
                    // An entry carries the prompt under "pp" when one is set, otherwise the field
                    // name under "f".
                    if (pp != "")
                    {
                        kvs.Add("pp", pp);
                    }
                    else
                    {
                        kvs.Add("f", fld.FldName);
                    }
                    errSpec.Add(kvs);
                    rst.MoveNext();
                }
            }
            finally
            {
                if (rst != null)
                {
                    rst.Dispose();
                }
            }
            // Reached only after at least one empty row was recorded.
            return false;
        }

        /// <summary>
        /// 验证指定表中指定列非空；
        /// </summary>
        /// <param name="t"></param>
        /// <param name="fld"></param>
        /// <param name="pp"></param>
        /// <param name="errSpec"></param>
        /// <returns></returns>
        private bool ValidNotNull_1(ref XlTable t, ref XlField fld, ref string pp, ref ArrayList errSpec)
        {
            cESParams oESParams = new cESParams();
            oESParams.SetText(0, "kk", this.thisBook.kk);
            // Counts the rows for this book's key whose value is null, an empty string or a tab;
            // @fld is swapped for the column name below.
            string strSql = "select count(*) from " + t.LocalName + " where kk=@kk and ";
            strSql += " (@fld is null or @fld='' or @fld='" + (char)9 + "') ";
            strSql = strSql.Replace("@fld", fld.LocalName);
            IESRecordset rst = this.m_oLocalDba.ExecQuery(strSql, oESParams);
            try
            {
                // A count of 0 means the field is filled. Returning here still disposes the
                // recordset through the finally block.
                if (Convert.ToInt32(rst.get_fields(0, Type.Missing)) == 0)
                {
                    return true;
                }
            }
            finally
            {
                if (rst != null)
                {
                    rst.Dispose();
                }
            }
            // A single entry is recorded at the field's top-left cell, because a NotTable field is
            // one value.
            pp = fld.notNullPrompt;
            
            //在ESCore中errSpec中元素的类型为cESKeyValues。此处统一为System.Collections.Generic.Dictionary<string, object>,以适应系统的接口；
            Dictionary<string, object> kvs = new Dictionary<string, object>();
            kvs.Add("t", t.SheetId - 1);
            kvs.Add("tId", t.TabId);
            kvs.Add("fId", fld.fldId);
            kvs.Add("r", fld.Rng.r1);
            kvs.Add("c", fld.Rng.c1);
            kvs.Add("err", "*");
            if (pp != "")
            {
                kvs.Add("pp", pp);
            }
            else
            {
                kvs.Add("f", fld.FldName);
            }
            errSpec.Add(kvs);

            return false;
        }

        #endregion

        #region 读取绑定了审核规则、自动编码规则的指定列

        private void Case_FillPropFromLocal1()
        {
            //读取本地库中保存的属性信息
            cESParams oESParams = new cESParams();
            // Fill properties are looked up by template id and wftId.
            oESParams.SetText(0, "rtId", this.thisBook.RtId);
            oESParams.SetInt(1, "TId", this.thisBook.wftId);
            using (IESRecordset rst = this.m_oLocalDba.SelectTable("Rt_FillProp", "*", oESParams, null, null, null))
            {
                // When no row matches, m_oFillProp keeps whatever value it had before this call.
                if (rst.eof)
                {
                    return;
                }
                // A new object replaces the previous one; columns 0 to 4 are read by position and
                // TId by name.
                this.m_oFillProp = new CESType_FillProp();
                this.m_oFillProp.rtId = rst.get_fields(0, Type.Missing).ToString();
                this.m_oFillProp.fldsHasAuth = rst.get_fields(1, Type.Missing).ToString();
                this.m_oFillProp.fldsHasAutoIdBefsave = rst.get_fields(2, Type.Missing).ToString();
                this.m_oFillProp.IndexSpec = rst.get_fields(3, Type.Missing).ToString();
                this.m_oFillProp.fldIdsHasAutoIdBeforeSave = rst.get_fields(4, Type.Missing).ToString();
                this.m_oFillProp.tId = Convert.ToInt32(rst.get_fields("TId", Type.Missing));
            }
        }

        public void CalFormulasOnAutoIdsBeforeSave(ArrayList resArrV)
        {
            // Read-only books get no ids and no recalculation.
            if (this.thisBook.IsReadOnly)
            {
                return;
            }
            this.Case_FillPropFromLocal1();
            if (string.IsNullOrWhiteSpace(this.m_oFillProp.fldIdsHasAutoIdBeforeSave))
            {
                return;
            }
            // Collects the formula cells that depend on the listed fields into m_hFormulaCells.
            this.moCalculator.getNeedCalCellsByFlds(this.m_oFillProp.fldIdsHasAutoIdBeforeSave, this.m_hAllFormula, ref this.m_hFormulaCells);
            string sheetsStr = "";
            // The list is comma-separated field ids; ids with no matching field are skipped.
            string[] arrFldIds = this.m_oFillProp.fldIdsHasAutoIdBeforeSave.Split(',');
            for (int i = 0; i < arrFldIds.Length; i++)
            {
                XlField fld = this.m_oTabs.GetFld(arrFldIds[i]);
                if (fld == null)
                {
                    continue;
                }

                XlTable t = fld.Parent;
                // Only table-styled sheets are added to the comma-separated sheetsStr; NotTable
                // fields add nothing.
                if (t.Style != CESEnum_TabStyle.NotTable)
                {
                    Pubfunc.f_appItemToList(t.LocalName, ref sheetsStr, ",", false);
                }
            }
            // The collected sheets are copied from the workbook to the local database first, and
            // the id generation then runs through a manager connected to that local database.
            this.moBaseBook.xl_2_localDb(null, sheetsStr, false);
            string fldsIds = "";
            cESM m = new cESM();
            m.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            // On failure the manager's error is echoed and nothing else runs; fldsIds receives the
            // fields that got ids.
            if (!m.CreAutoIdBeforeSave(this.thisBook.kk, this.thisBook.RtId, this.thisBook.wftId, this.thisBook.RcId, this.thisBook.WiId, ref fldsIds))
            {
                this.EchoErr(m);
                return;
            }
            if (string.IsNullOrEmpty(fldsIds))
            {
                return;
            }
            // Shows the new values on those fields, then recalculates only when NeedCalFormulas is
            // set.
            this.showDataOnFlds(fldsIds, false, true, true, false);
            if (this.NeedCalFormulas)
            {
                this.CalFormulas();
            }
            // Any results gathered in mhResult are appended to the caller's list.
            if (this.mhResult.Values.Count > 0)
            {
                resArrV.AddRange(this.mhResult.Values);
            }
        }

        #endregion

        #region 数据有效性

        public void AppDataValidation(ref Dictionary<string, Dictionary<string, object>> arrResult)
        {
            // Loads every data-validation rule stored locally for this book and evaluates each one
            // into arrResult.
            Dictionary<string, ESWebDv> thisHash = WebContentHelper.GetAllDvs(this.m_oLocalDba, this.thisBook.kk,0,0,0, true);
            ESWebDv item;
            Dictionary<string, object> dic;
            foreach (string key in thisHash.Keys)
            {
                item = thisHash[key];
                this.moCalculator.calDataValidation(item, ref arrResult, null);
                // The entry is looked up by a key built from the 0-based sheet, row and column.
                // When its re flag is true the entry is removed, so only entries with re false
                // remain.
                dic = arrResult[ESCalculator.joinId(item.sh-1, item.r, item.c)];
                if (dic != null)
                {
                    if (Convert.ToBoolean(dic["re"]))
                    {
                        arrResult.Remove(ESCalculator.joinId(item.sh - 1, item.r, item.c));
                    }
                }
            }
        }

        /// <summary>
        /// 当录入、修改数据时验证数据有效性
        /// </summary>
        /// <param name="arrResult"></param>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="newVal"></param>
        public void CalDataValidation(ref Dictionary<string, Dictionary<string, object>> arrResult, int sh, int r, int c, string newVal = null)
        {
            // Only the rule on the given cell is evaluated; if the cell has none, arrResult is
            // untouched. newVal is passed through and defaults to null.
            ESWebDv item = WebContentHelper.GetOneDvs(this.m_oLocalDba, this.thisBook.kk, sh, r, c);
            if (item == null)
            {
                return;
            }
            this.moCalculator.calDataValidation(item, ref arrResult, newVal);
        }

        #endregion

        /// <summary>
        /// 保存结论签名
        /// </summary>
        /// <returns></returns>
        public bool SaveSign()
        {
            //此处需要将基础数据库中绑定的结论签名信息取出来动态的追加到m_oSignRcs中；
            if (this.m_oSignRcs == null)
            {
                // Stored signature records for this RcId are loaded once and reused while
                // m_oSignRcs is set.
                ESSignRcRepo ssrr = new ESSignRcRepo();
                ssrr.Connect(this.m_conn, "", "");
                this.m_oSignRcs = ssrr.GetListByRcId(this.thisBook.RcId);
            }

            if (this.m_oXlBookData.signs != null && this.m_oXlBookData.signs.Count > 0)
            {
                // Each signature in the book data becomes a changed record keyed "F" plus RtfId.
                foreach (GarsaLio.Models.SignInfo signInfo in this.m_oXlBookData.signs)
                {
                    if (this.m_oSignRcs==null)
                    {
                        this.m_oSignRcs = new ESSignRcInfos();
                    }
                    ESSignRcInfo info = new ESSignRcInfo();
                    info.RtfId = signInfo.rtfId; 
                    info.RtId = signInfo.rtId;
                    info.RttId = signInfo.rttId; 
                    info.SignId = signInfo.signId; 
                    info.changed = true; 
                    // Removing before adding lets a later signature for the same field replace an
                    // earlier one instead of failing on a duplicate key.
                    if (this.m_oSignRcs.ContainsKey("F" + info.RtfId))
                    {
                        this.m_oSignRcs.Remove("F" + info.RtfId);
                    }
                    this.m_oSignRcs.Add("F" + info.RtfId, info);
                }
            }
            //保存对象关联表信息
            if (this.m_oSignRcs.Count > 0)
            {
                cESM mgr = new cESM();
                ESSignRcRepo oSignRcRepo = new ESSignRcRepo();
                oSignRcRepo.Connect(this.m_conn, "", "");
                // Every record gets the book's RcId, but only changed records are saved.
                foreach (ESSignRcInfo oSignRc in this.m_oSignRcs)
                {
                    oSignRc.RcId = this.thisBook.RcId;
                    if (oSignRc.changed)
                    {
                        int tId = oSignRc.RttId;
                        int fId = oSignRc.RtfId;
                        // The table is looked up as "T" plus RttId and the field as "F" plus
                        // RtfId; the bound field ids come from the field's first std entry.
                        ESRtTable t = this.m_oESTabs.Item("T" + tId);
                        ESRtField f = t.Fields.Item("F" + fId);
                        string fStr = f.FldStdList[0].FldSign.BindRtfIds;
                        mgr.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
                        // The protected content is the values of the bound fields, read through a
                        // local-database connection.
                        oSignRc.ProtectContent = mgr.GetSignFldsValues(this.thisBook.kk, this.thisBook.RtId, fStr);
                        oSignRc.BindRtfIds = fStr;
                        // The first failed save stops the loop with false; records saved before it
                        // keep changed cleared.
                        if (!oSignRcRepo.Save(oSignRc))
                        {
                            return false;
                        }
                        // Cleared after a successful save, so a later call does not save the
                        // record again.
                        oSignRc.changed = false;
                    }
                }
            }
            return true;
        }

        #region 审计规则邮

        public cRuleInsDTs GetRulesMail(CESType_FilterRule filter)
        {
            cRuleInsDTRepo oRuleInsDTRepo = new cRuleInsDTRepo();
            oRuleInsDTRepo.Connect(this.m_conn, "", "");
            cRuleInsDTs oRuleInsDTs = oRuleInsDTRepo.GetList(filter);
            // A null list is returned to the caller after the repository's error is echoed.
            if (oRuleInsDTs == null)
            {
                this.EchoErr(oRuleInsDTRepo);
            }
            return oRuleInsDTs;
        }

        /// <summary>
        /// 保存结果存储到application表的OSDT字段上
        /// 考虑保存效率，读取审计文件模板时只解析一次；
        /// </summary>
        /// <param name="rootPath">存储路径</param>
        /// <param name="saveCase">是否保存底稿附件表和Application表</param>
        /// <param name="err"></param>
        /// <param name="ruleIds"></param>
        /// <param name="cTmp"></param>
        /// <returns></returns>
        public string CreateRcFile(XmlElement moTpRootOld, string rootPath, bool saveCase, ref string err, string ruleIds, cTmp cTmp = null)
        {
            cTmpRepo oTmpRepo = new cTmpRepo();
            oTmpRepo.Connect(this.m_conn, "", "");
            // When no template object is passed, it and its properties are loaded from the local
            // database.
            if (cTmp == null)
            {
                cTmp = oTmpRepo.GetOne_Local(this.thisBook.RtId, Util.localDbKey(this.m_conn));
                oTmpRepo.GetProp_Local(Util.localDbKey(this.m_conn), ref cTmp);
            }
            // Templates whose properties do not ask for a saved file produce no file.
            if (!cTmp.Prop.SaveFile)
            {
                return "";
            }
            string guideFile = "";
            Random oRn = new Random();
            float fRn = (float)oRn.NextDouble();
            // The export folder is rootPath plus the seconds since midnight plus a random
            // fraction. For example 3600.25 seconds and 0.5 give rootPath\3600.75.
            string exportRcPath = rootPath + @"\" + (DateTime.Now.TimeOfDay.TotalSeconds + fRn).ToString();
            // GetTmpFile may change exportRcPath and guideFile through ref; on failure no file is
            // produced.
            if (!oTmpRepo.GetTmpFile(this.thisBook.RtId, ref exportRcPath, ref guideFile, (CESEnum_fileFormat)cTmp.FileFormat))
            {
                return "";
            }

            string canOcxFile = "";

            string strFile = "";
            string refFile = "";

            CESType_FilterRule filter = new CESType_FilterRule();
            filter.rtIds = this.thisBook.RtId;
            //支持配合规则绑定方式
            filter.Ids = ruleIds;//规则ID
            // The rule type filter is the mail-rule enum's hash code, written as a string.
            filter.RuleType = CESEnum_cRuleInsType.cRuleMailDT.GetHashCode().ToString();//规则类型
            // When saving the case, rules scheduled for Write or Pre are selected, as two
            // comma-separated values; otherwise only RefFile rules are selected.
            filter.Op = saveCase ? (((int)CESEnum_filterRuleSched.enumFSched_Write).ToString() + "," + ((int)CESEnum_filterRuleSched.enumFSched_Pre).ToString()) : ((int)CESEnum_filterRuleSched.enumFSched_RefFile).ToString();//调用方式
            if (this.thisBook.wftId > 0)
            {
                filter.wftId = this.thisBook.wftId;
            }
            cRuleInsDTs rulesMail = this.GetRulesMail(filter);

            ESCasePic oCasePic = new ESCasePic();
            oCasePic.Connect(this.m_conn, "", "");
            foreach (cRuleInsDT mailRule in rulesMail)
            {
                // Only rules with AttForm create a file, named after the rule. An empty result
                // aborts the whole method with "".
                if (mailRule.AttForm)
                {
                    strFile = mailRule.RuleName;
                    strFile = this._CreateRepCase(moTpRootOld, rootPath, exportRcPath, mailRule.AttShowRtfIds, strFile);
                    if (string.IsNullOrWhiteSpace(strFile))
                    {
                        return "";
                    }
                    // A rule without AttShowRtfIds produces the reference file; when the case is
                    // not being saved, that file is stored for this RcId at once.
                    if (string.IsNullOrEmpty(mailRule.AttShowRtfIds))
                    {
                        refFile = strFile;
                        if (!saveCase)
                        {
                            oCasePic.SaveRcFile_(this.thisBook.RtId, this.thisBook.RcId, refFile);
                        }
                    }
                }
            }
            // Without saveCase the path of the last file created is returned, or "" when no rule
            // created one.
            if (!saveCase)
            {
                return strFile;
            }
            // With saveCase the reference file is preferred; if there is none, a file named after
            // the template is built with no field list.
            canOcxFile = refFile;
            if (string.IsNullOrEmpty(canOcxFile))
            {
                canOcxFile = cTmp.Name;
                canOcxFile = this._CreateRepCase(moTpRootOld, rootPath, exportRcPath, "", canOcxFile);
                if (string.IsNullOrWhiteSpace(canOcxFile))
                {
                    return "";
                }
            }

            return canOcxFile;
        }

        #endregion 审计规则邮

        public void DeleteRcFile(string rootPath)
        {
            // Deletes the folder and everything in it, recursively.
            if (Directory.Exists(rootPath))
            {
                Directory.Delete(rootPath, true);
            }
        }


        #region 底稿激活保存

        public static void CheckInBook(GarsaLio.Models.ConnInfo thisConn, CaseBookInfo thisBook, bool removeBookFromSession = true)
        {
            // Takes the connection state and local accessor from the connection info and forwards
            // to the main overload.
            WebBookRepo.CheckInBook(thisConn.m_stateForEsCore3, thisBook, removeBookFromSession, thisConn.localDba);
        }

        /// <summary>
        /// 在审计底稿附件sheet表锁定本地用户信息
        /// </summary>
        public static void CheckInBook(CESTypeConnState st, CaseBookInfo thisBook, bool removeBookFromSession = true, 
            IDBAccessor localDba = null)
        {
            try
            {
                string wiId = "";
                string rcId = "";
                // Read-only books keep both ids empty, so no check-in or id release happens for
                // them.
                if (!thisBook.IsReadOnly)
                {
                    wiId = thisBook.WiId;
                    rcId = thisBook.RcId;
                    if (string.IsNullOrWhiteSpace(wiId))
                    {
                        wiId = "";
                    }
                    if (string.IsNullOrWhiteSpace(rcId))
                    {
                        rcId = "";
                    }
                }
                // Checks in when either id is present. A failed check-in throws, the catch below
                // ignores it, and the ordered-id release is then skipped.
                if (wiId.Length > 0 || rcId.Length > 0)
                {
                    cESM oESM = new cESM();
                    oESM.Connect(st, "", Util.localDbKey(st));
                    if (!oESM.CheckIn(rcId, wiId, false, true))
                    {
                        throw new Exception(oESM.ErrDescription);
                    }
                    ESStdAutoIdRepo idOne = new ESStdAutoIdRepo();
                    idOne.Connect(st, "", "");
                    // Frees the auto ids that were ordered for this record under the current
                    // session.
                    idOne.FreeOrdered(rcId, wiId, st.loginInfo.sesId);
                }
            }
            catch (Exception)
            {
                //ignore err
            }

            // When the book stays in the session, its local rows are kept.
            if (!removeBookFromSession)
            {
                return;
            }
            try
            {
                // Without a supplied accessor, one is created for the local database of this
                // connection state.
                if (localDba == null)
                {
                    localDba = ESBasic.Helpers.DBHelper.CreateDba2Local(Util.localDbKey(st), "");
                }
                localDba.BeginTrans();
                // The base case tables are always cleared. Each cross (VertiHori) table adds three
                // tables and each other table adds one; for example a VertiHori table with Id 7
                // adds ",T7_0,T7_1,T7_2" and a horizontal one adds ",T7".
                string sTabNames = "case_dd,case_dd_rf,case_dd_v,case_pic,case_link";
                ESRtTables oTables = new ESRtTables();
                ESRtTableRepo oESRtMgr = new ESRtTableRepo();
                oTables = oESRtMgr.GetAll_Local(thisBook.RtId, localDba);
                for (int i = 0; i < oTables.Count; i++)
                {
                    if (oTables[i].Style == CESEnum_TabStyle.VertiHori)
                    {
                        sTabNames = sTabNames + ",T" + oTables[i].Id + "_0";
                        sTabNames = sTabNames + ",T" + oTables[i].Id + "_1";
                        sTabNames = sTabNames + ",T" + oTables[i].Id + "_2";
                    }
                    else
                        sTabNames = sTabNames + ",T" + oTables[i].Id;
                }

                f_delLocalTabBykk(sTabNames, thisBook.kk, localDba);
            }
            catch (Exception)
            {
                // Any error rolls back every delete made so far; the finally block commits only if
                // a transaction is still open.
                if (localDba != null && localDba.inTrans)
                {
                    localDba.RollbackTrans();
                }
            }
            finally
            {
                if (localDba != null && localDba.inTrans)
                {
                    localDba.CommitTrans();
                }
            }
        }

        /// <summary>
        /// 按kk删除本地库中指定表的数据
        /// </summary>
        private static void f_delLocalTabBykk(string tabNames, string kk, IDBAccessor conn)
        {
            // An empty list deletes nothing.
            if (tabNames.Length == 0)
            {
                return;
            }
            string[] arrTabNames = tabNames.Split(',');
            string strSql;
            foreach (string tabName in arrTabNames)
            {
                cESParams oESParams = new cESParams();
                oESParams.SetText(0, "kk", kk);
                // The table name is concatenated into the SQL and the key is bound as @kk; each
                // table is cleared with its own statement.
                strSql = "delete from " + tabName + " where kk=@kk";
                conn.ExecSql(ref strSql, oESParams, null, false, null);
            }
        }

        #endregion

        #endregion
    }
}
