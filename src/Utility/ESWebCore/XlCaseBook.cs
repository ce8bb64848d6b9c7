/*
 * Copies cell values from an in-memory workbook grid into local database tables and describes the
 * sheet layout that drives the copy through XlTable, XlField and XlRng. xl_2_localDb walks m_oTabs
 * inside one transaction: single-record tables are updated in place by xl_2_localDb_1, and
 * multi-record tables are deleted and reinserted by xl_2_localDb_nx. That method hands row
 * building to xl_2_localDb_n for records laid out by row or by column, or to xl_2_localDb_x for a
 * two-dimensional grid. Every cell value passes through xl_getV, which normalizes text,
 * percentages and dates and decides whether the value is stored as non-null. thisBook, m_oTabs,
 * m_oXlBookData and m_oDba must be set before a save, and an optional range limit narrows a
 * re-save to the records it covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    public class modEnum
    {
    }

    /// <summary>
    /// Save methods report failures through SetErr and return false. Exceptions from xl_2_localDb_1
    /// and case_clearObject surface in the catch block of xl_2_localDb.
    /// </summary>
    public class XlCaseBook : ESBaseObj
    {
        /// <summary>
        /// Supplies RtId for the field query in case_clearObject and kk, which every save writes
        /// into its rows and uses to select rows to update or delete.
        /// </summary>
        public CaseBookInfo thisBook;
        /// <summary>
        /// Cell grid indexed as cells[sheet - 1][row - 1][column - 1]. Sheet, row and column
        /// numbers in XlTable and XlRng are 1-based, so every read subtracts one.
        /// </summary>
        public XlBookData m_oXlBookData;
        /// <summary>
        /// Used only in xl_2_localDb_n, to ask whether a zero-valued numeric cell holds a formula.
        /// </summary>
        public ESCalculator moCalculator;
        
        /// <summary>
        /// The tables to save. xl_2_localDb walks them by index, and case_clearObject resolves
        /// field ids through them.
        /// </summary>
        public XlTables m_oTabs;

        //Local DB
        public IDBAccessor m_oDba;
        
        /// <summary>
        /// Supplies the localized text of the missing-field error raised in xl_2_localDb_nx.
        /// </summary>
        System.Resources.ResourceManager mRm = Resources.res.ResourceManager;
       
        /// <summary>
        /// Leaves m_oDba null, so it must be assigned before any save method runs.
        /// </summary>
        public XlCaseBook()
        {
        }

        public XlCaseBook(IDBAccessor localDba)
        {
            m_oDba = localDba;
        }

        /// <summary>
        /// Builds the accessor from a key through DBHelper.CreateDba2Local instead of receiving a
        /// ready one.
        /// </summary>
        public XlCaseBook(string localDbkey)
        {
            m_oDba = DBHelper.CreateDba2Local(localDbkey);
        }

        /// <summary>
        /// Saves every table in m_oTabs in a single transaction and returns true only if all
        /// succeed. detailTabs is a comma-separated list of local table names that limits which
        /// multi-record tables are written. hasMatchRng with rngLimit narrows each multi-record
        /// save to the records inside the limit. With no tables the method returns true without
        /// opening a transaction.
        /// </summary>
        public bool xl_2_localDb(XlRng rngLimit = null, string detailTabs = "", bool hasMatchRng = false)
        {
            try
            {
                var tabn = m_oTabs.Count;
                if (tabn == 0)
                {
                    return true;
                }

                // The transaction opens only after the empty check, so an empty book never starts
                // one.
                m_oDba.BeginTrans();

                XlTable t;
                for (int i = 0; i < tabn; i++)
                {
                    t = m_oTabs.Item(i);

                    //主表
                    if (t.Style == CESEnum_TabStyle.SingleRecord0)
                    {
                        // Single-record tables are saved before the detailTabs filter is applied,
                        // so they are written on every call even when detailTabs names only detail
                        // tables. Any failure rolls back everything written so far in this call.
                        if (!xl_2_localDb_1(t))
                        {
                            m_oDba.RollbackTrans();
                            return false;
                        }
                        continue;
                    }

                    //指定了明细表时，只处理列表中的明细表
                    if (!string.IsNullOrEmpty(detailTabs) && !Util.ItemExists(detailTabs, t.LocalName, ","))
                    {
                        // Skips a multi-record table whose LocalName Util.ItemExists does not find
                        // in detailTabs. With detailTabs empty, every table passes; with
                        // detailTabs "T3,T7", only T3 and T7 are saved.
                        continue;
                    }

                    // Passes an empty field list, so every field of the table is written.
                    if (!xl_2_localDb_nx(t, "", hasMatchRng, rngLimit))
                    {
                        m_oDba.RollbackTrans();
                        return false;
                    }
                }

                // Committing before case_clearObject puts the picture and link clean-up outside
                // the transaction; its failure cannot undo the table data already committed.
                m_oDba.CommitTrans();

                // The clean-up runs only on a full save, with no range limit and no detail filter.
                // Its delete compares against the current table contents, which match the sheet
                // only after every table has been rewritten.
                if (!hasMatchRng && string.IsNullOrEmpty(detailTabs))
                {
                    //新建的整体案卷：清除pic, link中没有的就删除
                    case_clearObject();
                }
                //Result: true
                return true;
            }
            catch (Exception ex)
            {
                // An exception may come from case_clearObject after the commit. At that point no
                // transaction is open, so a rollback is attempted only while one is still active.
                if (m_oDba.inTrans)
                {
                    m_oDba.RollbackTrans();
                }
                //Result: false
                SetErr("Error in xl_2_localDb: " + ex.Message, CESEnum_ErrType.ERR_NORMAL);
                return false;
            }
        }

        /// <summary>
        /// For each image or attachment field of the book's RtId, deletes rows in case_pic (images)
        /// or case_link (attachments) for this kk and field whose name no longer appears in that
        /// field's column. For example, if field 12 stores "a.png" in its table and case_pic holds
        /// a.png and b.png for field 12, only b.png is deleted.
        /// </summary>
        void case_clearObject()
        {
            var dbWS = new cESParams();
            dbWS.SetText(0, "rtid", Convert.ToString(thisBook.RtId));
            // The two base-type enum values are written into the SQL as integers, so the query
            // matches the stored numeric basetype column.
            string sSql = "select rtfid from es_v_rtfs where rtid=@rtid and (basetype="+((int)CESEnum_BaseType.Image)+" or baseType="+((int)CESEnum_BaseType.Attachment)+" )";
            IESRecordset arrRS = m_oDba.ExecQuery(sSql, dbWS);
            using (arrRS)
            {
                // Returns when the book has no image or attachment fields.
                if (arrRS.eof)
                {
                    return;
                }
                var delWS = new cESParams();
                delWS.SetText(0, "kk", thisBook.kk);
                while (!arrRS.eof)
                {
                    int rtfId;
                    rtfId = Convert.ToInt32(arrRS.get_fields(0));
                    // Resolves the rtfId to its XlField. f.Parent supplies the table whose column
                    // the delete's subquery reads.
                    XlField f = m_oTabs.GetFld(rtfId);
                    XlTable t = f.Parent;
                    string strTabDel = f.BaseType == CESEnum_BaseType.Image ? "case_pic" : "case_link";
                    // The name-not-in subquery keeps every file row still referenced by the
                    // field's column for the same kk.
                    sSql = "delete from " + strTabDel + " where kk=@kk and rtfId='" + f.fldId + "' and name not in (select " + f.LocalName +
                                    " from " + t.LocalName + " where kk=@kk) ";
                    m_oDba.ExecSql(ref sSql, delWS);
                    arrRS.MoveNext();
                }
            }
        }

        /// <summary>
        /// Writes a single-record table: for each field, it reads only the top-left cell of the
        /// field's range, converts it with xl_getV, and updates the rows of "T" + TabId that match
        /// kk. A non-empty fldIds holds comma-separated LocalNames and restricts the write to those
        /// fields. The method itself always returns true; any failure arrives as an exception for
        /// the caller to catch.
        /// </summary>
        internal bool xl_2_localDb_1(XlTable t, string fldIds = "")
        {
            int i;
            int n = t.FieldNum;
            // hasAssFld true means all fields are walked by index; false means only the named
            // fields are looked up by LocalName.
            bool hasAssFld = true;
            string[] arrFldIds = null;
            if (!string.IsNullOrEmpty(fldIds))
            {
                hasAssFld = false;
                arrFldIds = fldIds.Split(',');
                n = arrFldIds.Length;
            }

            object vFld = null;
            var oCols = new cESParams();

            // SheetId is 1-based, and the cell grid is 0-based.
            var si1 = t.SheetId - 1;

            XlField f;
            for (i = 0; i < n; i++)
            {
                if (hasAssFld)
                {
                    f = t.Fld(i);
                }
                else
                {
                    f = t.Fld(arrFldIds[i]);
                }
                // Only cell (r1, c1) is read, even when the field's range spans more cells.
                vFld = m_oXlBookData.cells[si1][f.Rng.r1 - 1][f.Rng.c1 - 1].v;
                bool bIsNull = true;
                // zeroIsNull is false here, so a cell holding 0 is stored as 0 rather than as
                // null.
                xl_getV(ref vFld, f.BaseType, ref bIsNull, false, f.TimeFmt);
                DBHelper.SetColObject(ref oCols, f.LocalName, vFld, dbType_(f.BaseType), bIsNull);
            }

            // This is the same name the TabId setter gives LocalName, unless LocalName was
            // overwritten afterwards.
            string sTabName = "T" + t.TabId;
            var pTabIndex = new cESParams();
            pTabIndex.SetText(0, "kk", thisBook.kk);

            m_oDba.UpdateTable(sTabName, oCols, pTabIndex);

            return true;
        }

        /// <summary>
        /// Saves a multi-record table by deleting its rows and inserting rebuilt ones, then raises
        /// t.MaxRn to the largest stored rn. It does not roll back on error. It reports through
        /// SetErr, returns false, and leaves the rollback to the caller's transaction.
        /// </summary>
        internal bool xl_2_localDb_nx(XlTable t, string fldIds = ""
            , bool hasMatchRng = false, XlRng rngLimit = null, bool ruleExecCon = false)
        {
            try
            {
                var hasAssFld = true;
                var n = t.FieldNum;
                string[] arrFldIds = null;
                if (!string.IsNullOrEmpty(fldIds))
                {
                    hasAssFld = false;
                    arrFldIds = fldIds.Split(',');
                    n = arrFldIds.Length;
                }

                //字段检查
                int i;
                XlField f;
                for (i = 0; i < n; i++)
                {
                    if (hasAssFld)
                    {
                        f = t.Fld(i);
                    }
                    else
                    {
                        f = t.Fld(arrFldIds[i]);
                    }

                    // Only the name lookup can return null. A missing name aborts the save before
                    // any row is deleted, so the table is left untouched.
                    if (f == null)
                    {
                        throw new Exception(VBFuncs.GetString(mRm, "R82803", "字段不存在。"));
                    }
                }


                //明细表：准备插入数据
                //先清除，再插入
                var tabFullName = t.LocalName;
                var dbku = new cESParams();

                dbku.SetText(0, "kk", thisBook.kk);
                // Multi-record tables are replaced wholesale: all rows for kk are deleted first,
                // then the non-empty rows are reinserted, so rows left blank in the sheet
                // disappear. A save limited to rngLimit replaces only the records (rn) of the rows
                // or columns it covers, as xl_2_localDb_n reinserts only those.
                if (hasMatchRng && t.Style != CESEnum_TabStyle.BiComplex)
                {
                    // Field 0's range clamped to rngLimit sets the span of records to replace, and
                    // xl_2_localDb_n clamps the same way.
                    XlRng rng = getFinalRng(t, t.Fld(0), hasMatchRng, rngLimit);
                    bool byRow = t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection;
                    var dbRn = new cESParams();
                    dbRn.SetText(0, "kk", thisBook.kk);
                    // Example: a by-row table whose first field starts at row 5, saved with
                    // rngLimit rows 8 to 10, gives rn1 = 8 - 5 + 1 = 4 and rn2 = 10 - 5 + 1 = 6.
                    // Tables laid out by column use column numbers the same way.
                    dbRn.SetInt(1, "rn1", byRow ? rng.r1 - t.Fld(0).Rng.r1 + 1 : rng.c1 - t.Fld(0).Rng.c1 + 1);
                    dbRn.SetInt(2, "rn2", byRow ? rng.r2 - t.Fld(0).Rng.r1 + 1 : rng.c2 - t.Fld(0).Rng.c1 + 1);
                    // The cast makes the between comparison numeric. If the limit lies outside the
                    // table, rn1 exceeds rn2 and no row is deleted.
                    string sDel = "delete from " + tabFullName + " where kk=@kk and cast(rn as integer) between @rn1 and @rn2";
                    m_oDba.ExecSql(ref sDel, dbRn);
                }
                else
                {
                    // BiComplex tables always take this path, so they are fully replaced even when
                    // hasMatchRng is set.
                    m_oDba.DeleteTable(tabFullName, dbku);
                }

                cESParams oCols = null;
                int recNum = 0;

                // The BiComplex path reads only field 0 and ignores fldIds and rngLimit.
                if (t.Style != CESEnum_TabStyle.BiComplex)
                {
                    xl_2_localDb_n(t, fldIds, ref oCols, ref recNum, hasMatchRng, rngLimit, ruleExecCon);
                }
                else
                {
                    xl_2_localDb_x(ref oCols, t, t.Fld(0), ref recNum, ruleExecCon);
                }

                // The insert is skipped when no record was built. That happens when every row was
                // blank and ruleExecCon was false.
                if (recNum > 0)
                {
                    m_oDba.InsertTable(tabFullName, oCols);
                }

                // ifnull turns an empty result into 0 when the table has no rows for kk.
                string sSql = "select ifnull(max(rn),0) as maxRn from " + tabFullName + " where kk=@kk ";

                var arrRS = m_oDba.ExecQuery(sSql, dbku);
                using (arrRS)
                {
                    // MaxRn only grows here. Deleting rows never lowers it.
                    if (arrRS.get_fieldsInt(0) > t.MaxRn)
                    {
                        t.MaxRn = arrRS.get_fieldsInt(0);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                SetErr("Error in xl_2_localdb_nx: " + ex.Message, CESEnum_ErrType.ERR_NORMAL);
                return false;
            }
        }

        //x方向记录集
        void xl_2_localDb_x(ref cESParams oCols, XlTable t, XlField f, ref int recNum, bool ruleExecCon = false)
        {
            // Builds the rows of a two-dimensional table from the single field f: each non-empty
            // cell of f.Rng becomes one row keyed by kk, rn (1-based row offset inside the range)
            // and cn (1-based column offset). For example, with Rng rows 4 to 6 and columns 2 to
            // 3, a value in cell (5, 3) gives rn 2 and cn 2.
            oCols = new cESParams();

            var rng = f.Rng.Clone();
            int i, j, recNumTot;
            CESEnum_BaseType bt = f.BaseType;
            var dbt = dbType_(f.BaseType);
            recNumTot = rng.r2 - rng.r1 + 1;
            var fn = rng.c2 - rng.c1 + 1;
            // k starts at 1 and grows once per stored cell, so recNum ends as k - 1.
            int k = 1;
            object vFld;
            var bIsNull = false;

            var si1 = f.sheetId - 1;
            var arrS = m_oXlBookData.cells[si1];
            List<cell> arrR = null;
            for (i = 1; i <= recNumTot; i++)
            {
                arrR = Util.GetRow(arrS, rng.r1 + i - 1);

                for (j = 1; j <= fn; j++)
                {
                    bIsNull = true;
                    vFld = Util.GetCell(arrR, rng.c1 + j - 1).v;
                    // zeroIsNull is false, so a cell holding 0 still produces a row.
                    xl_getV(ref vFld, bt, ref bIsNull, false, f.TimeFmt);
                    if (!bIsNull)
                    {   //非空记录
                        oCols.SetText(0, "kk", thisBook.kk);

                        oCols.SetInt(1, "rn", i);
                        oCols.SetInt(2, "cn", j);

                        DBHelper.SetColObject(ref oCols, f.LocalName, vFld, dbt, false, null, false, 3);
                        k++;
                    }
                } //for j
            } //For i

            //因为允许空记录,所以记录数不一定大于1
            if (k == 1)
            {   //记录总数为0 
                // With no non-empty cell and ruleExecCon set, a key-only row at rn 1, cn 1 is
                // added so that the caller still inserts one row.
                if (ruleExecCon)
                {   //计算过程中需要初始化新记录，插入/修改
                    oCols.SetText(0, "kk", thisBook.kk);
                    oCols.SetInt(1, "rn", 1);
                    oCols.SetInt(2, "cn", 1);
                    k++;    //记录数不为0
                }
            }

            //减1
            recNum = k - 1;
        }

        /// <summary>
        /// Normalizes a raw cell value in place and reports through bIsNull whether it should be
        /// stored as non-null. Callers pass bIsNull as true. The null checks run only while it is
        /// true; a caller that passes false gets the normalized value back with the flag left
        /// unchanged. A null input becomes "".
        /// </summary>
        internal void xl_getV(ref object v, CESEnum_BaseType bt, ref bool bIsNull
            , bool zeroIsNull = true, CESEnum_TimeFmt timeFmt = CESEnum_TimeFmt.ALL)
        {
            if (v == null)
            {
                v = "";
            }
            //占据单元格的特殊值，处理为''
            try
            {
                // A single tab or a full-width space holds a cell without content and is treated
                // as empty text.
                if (v.ToString() == '\t'.ToString())
                {
                    v = "";
                }

                if (v.ToString() == '\u3000'.ToString())
                {
                    v = "";
                }

                #region 百分比处理
                //2009.7.20:百分比格式处理
                if (bt == CESEnum_BaseType.Integer && v != null && v.ToString().EndsWith("%"))
                {
                    // For Integer fields a trailing percent sign is stripped and the number
                    // divided by 100: "12.5%" becomes 0.125. Text such as "abc%" keeps the
                    // stripped form "abc".
                    v = v.ToString().Replace("%", "");

                    if (Util.IsNumeric(v.ToString()))
                    {
                        double tmpNum;
                        double.TryParse(v.ToString(), out tmpNum);
                        v = tmpNum / 100;
                    }
                }
                #endregion
            }
            catch (Exception)
            {
            }

            if (bIsNull && v != null)
            {
                // Integer text that is not numeric, such as "n/a", leaves bIsNull true and is
                // stored as null.
                if (bt == CESEnum_BaseType.Integer)
                {
                    if (Util.IsNumeric(v.ToString()))
                    {
                        double tmp;
                        double.TryParse(v.ToString(), out tmp);

                        if (tmp != 0)    //Excel中非空单元格且不是0值；保存到lib的相应字段不为NULL；但可以是空串
                        {
                            bIsNull = false;
                            return;
                        }
                        else    //0值：zeroIsNull为false时也视为非空
                        {
                            if (!zeroIsNull)
                            {
                                bIsNull = false;
                                return;
                            }
                        }
                    }
                }
                else if (bt == CESEnum_BaseType.Date)
                {
                    //"", "0"
                    bool bx;
                    // "" and "0" count as no date.
                    if (v.ToString().Trim() == "" || v.ToString().Trim() == "0")
                    {
                        bx = false;
                    }
                    else
                    {
                        //是日期
                        if (Util.IsDate(v.ToString()))
                        {
                            DateTime tmp;
                            DateTime.TryParse(v.ToString(), out tmp);
                            // A parsed date at or before 1899-12-30 00:00 has an OLE Automation
                            // value of 0 or less and counts as empty.
                            if (tmp.ToOADate() <= 0)
                            {
                                bx = false;
                            }
                            else
                            {
                                bx = true;
                            }

                            if (bx && (timeFmt == CESEnum_TimeFmt.time ||
                                (timeFmt == CESEnum_TimeFmt.ALL &&
                                    System.Text.RegularExpressions.Regex.IsMatch(v.ToString(), @"^\d+:\d+:\d+$"))))
                            {
                                // A time-only value is pinned to 1899-12-30, the date ToOADate
                                // maps to 0. For example, "8:30:00" with timeFmt ALL becomes
                                // "1899-12-30 08:30:00". This applies when timeFmt is time, or
                                // when it is ALL and the text is digits:digits:digits.
                                v = "1899-12-30 " + string.Format("{0:HH:mm:ss}", tmp);
                            }
                        }
                        //是数值
                        else if (Util.IsNumeric(v.ToString()))
                        {
                            // A numeric serial is turned into date text. For example, 1.5 becomes
                            // "1899-12-31 12:00:00 ". A negative serial yields "" and therefore no
                            // date.
                            v = F_NumToDate(Convert.ToDouble(v), 0, timeFmt);
                            if (v != null && ((string)v).Length > 0 && Util.IsDate(v.ToString()))
                            {
                                bx = true;
                            }
                            else
                            {
                                bx = false;
                            }
                        }
                        else
                        {
                            bx = false;
                        }
                    }

                    // A recognized date marks the value non-null.
                    if (bx)
                    {
                        bIsNull = false;
                        return;
                    }
                    {
                        // Anything else in a Date field is replaced with null and flagged null, so
                        // unparsable text is not stored.
                        v = null;
                        bIsNull = true;
                        return;
                    }
                }
                else
                {
                    //非数值：Excel中非空单元格相应的字段值不为NULL(可以为'')
                    if (v != null && !string.IsNullOrEmpty(v.ToString()))
                    {
                        // Any non-empty text counts, including "0" or a single space, for every
                        // base type other than Integer and Date.
                        bIsNull = false;
                        return;
                    }
                }
            }
        }

        //日期格式化输出
        public static string F_NumToDate(double x, int fmt = 0, CESEnum_TimeFmt timeFmt = CESEnum_TimeFmt.ALL)
        {
            // Turns an OLE Automation serial number into date text, or returns "" for a negative
            // value or one DateTime.FromOADate rejects. timeFmt date gives "yyyy-MM-dd 0:0:0", and
            // time gives "1899-12-30 HH:mm:ss". Any other format gives "yyyy-MM-dd HH:mm:ss"
            // followed by a space, because ss2 stays empty.
            if (x < 0)
            {
                return "";
            }

            try
            {
                // FromOADate throws for values outside its range, and the catch below turns that
                // into "".
                var oDate = DateTime.FromOADate(x);

                var ss = oDate.ToString("yyyy-MM-dd HH:mm:ss");
                var ss2 = "";
                if (timeFmt == CESEnum_TimeFmt.date)
                {
                    ss = oDate.ToString("yyyy-MM-dd");
                    ss2 = "0:0:0";
                }
                if (timeFmt == CESEnum_TimeFmt.time)
                {
                    ss = "1899-12-30";
                    ss2 = oDate.ToString("HH:mm:ss");
                }

                return ss + " " + ss2;
            }
            catch
            {
                return "";
            }
        }

        //n:记录表
        void xl_2_localDb_n(XlTable t, string fldIds, ref cESParams oCols, ref int recNum,
            bool hasMatchRng = false, XlRng rngLimit = null, bool ruleExecCon = false)
        {
            // Builds the records of a multi-record table. NRrecordsFiledYdirection has one record
            // per sheet row, with each field's column taken from its range; the other style has
            // one record per column, with each field's row taken from its range. A record is kept
            // only when at least one field is non-null after xl_getV. Its rn is its 1-based
            // position within the table's full range, so a range-limited save assigns the same rn
            // as a full save.
            oCols = new cESParams();

            // Field 0's range, clamped when hasMatchRng is set, fixes how many records are read
            // for every field.
            var rng = getFinalRng(t, t.Fld(0), hasMatchRng, rngLimit);

            var n = t.FieldNum;
            string[] arrFldIds;
            if (!string.IsNullOrEmpty(fldIds))
            {
                // The fields come from fldIds when given, otherwise from t.FldsList. Both are
                // comma-separated LocalNames, and n is recounted from the list.
                arrFldIds = fldIds.Split(',');
            }
            else
            {
                arrFldIds = t.FldsList.Split(',');
            }
            n = arrFldIds.Length;
            string[] arrBt, arrR1, arrC1, arrLv, arrDk, arrTf;

            int i;
            XlField f;
            var sBt = "";
            var sR1 = "";
            var sC1 = "";
            var sLv = "";
            var sDk = "";
            var sTf = "";
            // Per-field attributes are gathered once into parallel comma strings and split below,
            // so entry i of each array belongs to field arrFldIds[i].
            for (i = 0; i < n; i++)
            {
                f = t.Fld(arrFldIds[i]);

                if (i > 0)
                {
                    sBt += ",";
                    sR1 += ",";
                    sC1 += ",";
                    sLv += ",";
                    sDk += ",";
                    sTf += ",";
                }

                sBt += ((int)f.BaseType).ToString();
                sR1 += f.Rng.r1;
                sC1 += f.Rng.c1;
                sLv += f.LocalName;
                sDk += (int)dbType_(f.BaseType);
                sTf += (int)f.TimeFmt;
            }
            arrBt = sBt.Split(',');
            arrR1 = sR1.Split(',');
            arrC1 = sC1.Split(',');
            arrLv = sLv.Split(',');
            arrDk = sDk.Split(',');
            arrTf = sTf.Split(',');
            f = t.Fld(0);

            int iOft;
            if (hasMatchRng)
            {
                // Example: by-row field 0 starts at row 5 and the clamped range starts at row 8,
                // so iOft = 3 and the first record gets rn 4. This matches the rn1 that
                // xl_2_localDb_nx deleted.
                iOft = t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection ?
                    rng.r1 - f.Rng.r1 : rng.c1 - f.Rng.c1;
            }
            else
            {
                iOft = 0;
            }

            // Record count. For example, field 0 spanning rows 5 to 14 in a by-row table gives r =
            // 10.
            var r = t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection ?
                rng.r2 - rng.r1 + 1 : rng.c2 - rng.c1 + 1;

            int rn0 = 0, cn0 = 0;
            object v;
            bool bx;
            bool bFldNull;

            int si1 = t.SheetId - 1;
            var arrS = m_oXlBookData.cells[si1];
            List<cell> arrR = null;

            // l starts one before the first record's row or column and is advanced at the top of
            // each pass.
            int l = t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection ?
                rng.r1 - 1 : rng.c1 - 1;
            int k = 1;
            int baseType = 0;
            bool bMath = false;
            var valEx = new object[n];
            int fldIndex = 0;

            double vnum;
            var mt = "";
            for (i = 1; i <= r; i++)
            {
                bx = true;
                l++;

                if (t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection)
                {
                    // By row, the sheet row is fetched once per record. rn0 is that row, and each
                    // field's column comes from arrC1.
                    arrR = arrS[l - 1];
                    rn0 = l;
                }
                else
                {
                    // By column, cn0 is the record's column. Each field's row comes from arrR1,
                    // and that row is fetched per field.
                    cn0 = l;
                }

                for (fldIndex = 0; fldIndex < n; fldIndex++)
                {
                    int.TryParse(arrBt[fldIndex], out baseType);
                    if (t.Style == CESEnum_TabStyle.NRrecordsFiledYdirection)
                    {
                        int.TryParse(arrC1[fldIndex], out cn0);
                    }
                    else
                    {
                        int.TryParse(arrR1[fldIndex], out rn0);
                        arrR = arrS[rn0 - 1];
                    }

                    // Indices passed are 0-based. The helper follows merged cells back to their
                    // top-left cell.
                    v = getValFmArrv(ref mt, arrR, arrS, rn0 - 1, cn0 - 1);

                    bMath = false;
                    if (v != null)
                    {
                        // A zero in a numeric cell that comes from a formula counts as null
                        // (bMath is passed as zeroIsNull), so a blank row whose formulas give 0 is
                        // no record; a zero typed in is kept.
                        if (baseType == ConstVal.esTypeNum && Util.IsNumeric(v.ToString()))
                        {
                            if (double.TryParse(v.ToString(), out vnum))
                            {
                                if (vnum == 0)
                                {
                                    // cellHasFormula takes the 1-based sheet, row and column.
                                    if (moCalculator.cellHasFormula(t.SheetId, rn0, cn0))
                                    {
                                        bMath = true;
                                    }
                                }
                            }
                        }
                    }

                    bFldNull = true;
                    xl_getV(ref v, (CESEnum_BaseType)baseType, ref bFldNull, bMath, (CESEnum_TimeFmt)(int.Parse(arrTf[fldIndex])));

                    // bx stays true only if every field of the record is null, and such a record
                    // is skipped.
                    bx = bx && bFldNull;
                    // valEx holds the converted values of the current record and is overwritten
                    // for each record.
                    valEx[fldIndex] = v;
                }

                if (!bx)
                {
                    oCols.SetText(0, "kk", thisBook.kk);
                    oCols.SetInt(1, "rn", iOft + i);

                    for (fldIndex = 0; fldIndex < n; fldIndex++)
                    {
                        int iBt;
                        int.TryParse(arrDk[fldIndex], out iBt);
                        // Field values take positions 2 + fldIndex, after kk and rn at positions 0
                        // and 1.
                        DBHelper.SetColObject(ref oCols, arrLv[fldIndex], valEx[fldIndex], (ESDataTypes)iBt, false, null, false, 2 + fldIndex);
                    }
                    k++;
                }
            } //For i

            //因为允许空记录,所以记录数不一定大于1
            if (k == 1)
            {   //记录总数为0 
                // With no record kept and ruleExecCon set, a single key-only entry is added. Only
                // kk is set here, unlike the rn and cn set in xl_2_localDb_x.
                if (ruleExecCon)
                {   //计算过程中需要初始化新记录，插入/修改
                    oCols.SetText(0, "kk", thisBook.kk);

                    k++;    //记录数不为0
                }
            }

            //减1
            recNum = k - 1;
        }

        //静态匹配的单元格内容暂时以数组中的值为准（可以解决日期型，和cell公式之外的问题）
        public static object getValFmArrv(ref string txt, List<cell> arrTr, List<List<cell>> arrTab, int r, int c)
        {
            // Reads a cell's stored value from the grid, where r and c are 0-based. A merged cell
            // carries mergedR and mergedC offsets that are subtracted to reach the area's top-left
            // cell. For example, r 6 and c 3 with mergedR "2" and mergedC "1" read arrTab[4][2].
            // With only mergedC set, the row passed in as arrTr is kept.
            var cl = arrTr[c];
            string v;

            bool hasMr = false;
            if (!string.IsNullOrEmpty(cl.mergedR))
            {
                hasMr = true;
                int r1;
                int.TryParse(cl.mergedR, out r1);
                arrTr = arrTab[r - r1];
            }

            if (!string.IsNullOrEmpty(cl.mergedC))
            {
                hasMr = true;
                int c1;
                int.TryParse(cl.mergedC, out c1);
                c -= c1;
            }

            if (hasMr)
            {
                cl = arrTr[c];
            }

            v = cl.v;

            // txt receives the cell's display text, or "" when there is none.
            if (!string.IsNullOrEmpty(cl.txt))
            {
                txt = cl.txt;
            }
            else
            {
                txt = "";
            }

            if (!string.IsNullOrEmpty(v) && !string.IsNullOrEmpty(cl.bt))
            {
                int vf;
                int.TryParse(cl.bt, out vf);
                // A numeric cell whose value ends in "%" returns a number: "15%" gives 0.15. A
                // non-numeric prefix fails TryParse and gives 0.
                if (vf == ConstVal.esTypeNum && v.EndsWith("%"))
                {
                    v = v.Substring(0, v.Length - 1);
                    double tmpNum;
                    double.TryParse(v, out tmpNum);
                    return tmpNum / 100;
                }
            }

            // Otherwise the stored string is returned as is, including null.
            return v;
        }

        /// <summary>
        /// Chooses the local column type for a base type: Integer maps to ES_FLOAT, Date maps to
        /// ES_DATE, and every other base type maps to ES_STRING.
        /// </summary>
        private ESDataTypes dbType_(CESEnum_BaseType bt)
        {
            if (bt == CESEnum_BaseType.Integer)
            {
                return ESDataTypes.ES_FLOAT;
            }

            if (bt == CESEnum_BaseType.Date)
            {
                return ESDataTypes.ES_DATE;
            }
            return ESDataTypes.ES_STRING;
        }

        /// <summary>
        /// Returns a copy of a field's range, clamped to rngLimit when hasMatchRng is set. Rows are
        /// clamped for NRrecordsFiledYdirection, columns for NRecordsFiledXdirection, and both for
        /// BiComplex; other styles come back unchanged. Example: field rows 5 to 14 with limit rows
        /// 8 to 20 give rows 8 to 14. A limit wholly outside leaves r1 greater than r2, and the
        /// record count computed from it is zero or less.
        /// </summary>
        public static XlRng getFinalRng(XlTable t, XlField f, bool hasMatchRng, XlRng rngLimit)
        {
            // Cloning keeps the clamping from altering the field's own Rng.
            var rng0 = f.Rng.Clone();
            var style = t.Style;

            if (!hasMatchRng)
            {   //不是重新保存
                return rng0;
            }

            if (style == CESEnum_TabStyle.NRrecordsFiledYdirection)
            {
                rng0.r1 = Math.Max(rng0.r1, rngLimit.r1);
                rng0.r2 = Math.Min(rng0.r2, rngLimit.r2);
            }
            else if (style == CESEnum_TabStyle.NRecordsFiledXdirection)
            {
                rng0.c1 = Math.Max(rng0.c1, rngLimit.c1);
                rng0.c2 = Math.Min(rng0.c2, rngLimit.c2);
            }
            else if (style == CESEnum_TabStyle.BiComplex)
            {
                rng0.r1 = Math.Max(rng0.r1, rngLimit.r1);
                rng0.r2 = Math.Min(rng0.r2, rngLimit.r2);
                rng0.c1 = Math.Max(rng0.c1, rngLimit.c1);
                rng0.c2 = Math.Min(rng0.c2, rngLimit.c2);
            }

            return rng0;
        }
    } //class XlCaseBook

    /// <summary>
    /// Describes one sheet field and its many display and rule settings. The save code reads only
    /// fldId, LocalName, BaseType, TimeFmt, Rng and Parent.
    /// </summary>
    public class XlField
    {
        /// <summary>
        /// Written as the rtfId value in the case_pic and case_link deletes of case_clearObject.
        /// </summary>
        public int fldId;

        //字段名称
        public string FldName;

        //字段本地库列名称
        public string LocalName;

        //字段类型
        public CESEnum_BaseType BaseType;

        //时间类型
        public CESEnum_TimeFmt TimeFmt;

        /****************************
            定位方式：
            0：不定位；
            1：定位左上角；
            2：定位右上角；
            3：定位左下角；
            4：定位右下角；
            5：定位最下部；
            **************************/
        public int LocType;

        //字段所在sheet号
        public int sheetId;

        //表头标记：引用其他字段时使用
        public int headMark;

        //标准名称
        public string stdName;

        //是否包含计算公式
        public bool hasFormula;

        //是否非空
        public bool NotNull;

        //非空时的提示
        public string notNullPrompt;

        //非空时的条件规则编号列表
        public string notNullCondSpec;

        //非空时的规则是否为均不相like
        public bool notNullCondDistinct;

        //依赖其他表时使用
        public int l;

        //锁定非公式类字段
        public bool isLock;

        //是否隐藏该字段
        public bool isHidden;

        //字段链接类型:
        public Enum_LinkType linkType;

        //链接流程编号
        public string linkRtId;

        //链接流程名称（非存储字段）
        public string linkRtName;

        //linkUrl:地址，可能是通过链接获取的地址
        public string linkUrl;

        //自定义参数替换
        public string linkPara;

        //新对象保存时是否交由相应流程接口处理
        public int linkEditMode;

        //触发规则代码
        public string triggerRule;

        //链接表单Sql前提条件改写
        public string linkRtSql;

        //辅助动作
        public int linkRtAciU;

        //迭代字段值对象，用于临时缓存字段值。依赖计算等会使用
        public object stdObject;

        //2011-08-18:标准树分开填充省,市
        public bool TreeSeparateFill;

        public int StdId;

        //标准类型
        public CESEnum_StdType StdType;

        //2008.12.12：字段内容标准对应的过滤条件
        public string StdFilter;

        //2009.7.28：字段内容标准对应的额外过滤条件
        public string StdFilterSpec;

        //字段为基本数据类型时，在标准表中的匹配点；0：全部匹配，1：同一stdid中标记为1的子标准、2：同一stdid中标记为2的子标准
        public int StdMia;

        //2007.12.30：标准多级下拉列表填充
        public string ListFill;

        //不自动清空定位表下列表元素
        public bool NoClear;

        //合并标记
        public bool IsMerge;

        //被合并依赖的字段
        public int MergeDependFld;

        //单元格文本中，多选列表为true
        public Boolean multiSelList;

        //2010-9-20:导入多tab的cell引用其他cell时使用
        [Newtonsoft.Json.JsonIgnore]
        public XlTable Parent;

        //2008-09-20:可输入值备选项说明
        public editStyle EditStyle;

        //2008.12.12：字段解析后存储标准列表，我们随时可以获取此表的拷贝进而操作（因为唯一的存储格式为：字段编号、运算符编号、值编号[流程编号:字段编号】、标准编号，得到列表后就和流程中是完全一致的了）
        public ESRtFldStds m_oFldStdList;

        //2008.12.12:字段的标准，内容操作，原始定义字段
        public string opCondSpec; //规则附加字段属性

        public ESRtFldStdBindList m_oFldIdBinds;

        //9.28 扩展btWithStd属性
        public Boolean isUrl;

        //2009.5.15:2维码支持，由系统自动生成数据
        public Boolean Is2dBarcode;

        //2009.5.15:签名支持
        public Boolean IsSignature;

        //导入RmS时有效
        public Boolean InputFingerPrint;

        public CESEnum_RtnTypeOnFpMatched RtnTypeOnFpMatched;
        public string RtnOnFpMatched;
        public string RtnOnFpMatchFail;
        public CESEnum_ScopeOfFpMatch ScopeOfFpMatch;
        public int RtfIdForFpMatch;
        public CESEnum_FldMeanForFpMatch FldMeanForFpMatch;
        public string TriggerAutoId;
        public string TriggerEncode;
        public int SpecialBaseType;
        public string IgnoreChar;
        //文件属性字段名前缀
        public ESRtFldFilePropBinds FilePropBinds;
        //日期控件提示信息（如：""yyyy'年'mm'月'dd'日'"）
        public string FillPrompt;
        //自动填充日期值
        public bool ShowFillDate = true;
        public bool DropdownMode;
        public CESxlEnum_ctlType CtlType;
        public bool HasDD;//确定是否有内容

        private XlRng m_rng0 = new XlRng();

        public XlRng Rng0
        {
            get
            {
                return m_rng0;
            }
            set
            {
                m_rng0 = value;
            }
        }

        private XlRng m_rng = new XlRng();

        /// <summary>
        /// The range the save code reads. Single-record saves use only its top-left cell;
        /// multi-record saves use its full span, with field 0's span fixing the record count.
        /// </summary>
        public XlRng Rng
        {
            get
            {
                return m_rng;
            }
            set
            {
                m_rng = value;
            }
        }

        /// <summary>
        /// Example: 12 gives "F12". XlTable.AddFld indexes fields by LocalName, which is the name
        /// t.Fld(string) looks up.
        /// </summary>
        public static string MakeLocalName(int rtfId)
        {
            return "F" + rtfId;
        }
    } //class XlField

    /// <summary>
    /// A rectangle of cells with 1-based, inclusive row and column bounds, plus a sheet index.
    /// </summary>
    [Serializable]
    public class XlRng
    {
        public int r1;

        public int c1;

        public int r2;

        public int c2;

        public int sheetIdx;

        /*********************************
        描述：设置Excel定位区域；此过程之后：定位区域自动发生更改！！！
        
        参数：r1_	开始行号（为1首行首列）	int
            c1_	开始列号	int
            r2_（可选）	结束行号（相对于r1_定位）	int
            c2_（可选）	结束列号	int
            
        返回值：
            无
        *********************************/
        public void SetRng(int r1_, int c1_, int r2_ = -1, int c2_ = -1, int sheetIdx_ = -1)
        {
            // SetRng keeps the previous r1, c1 and sheetIdx when given values of 0 or less. A
            // negative r2_ or c2_ collapses the range to one cell, while 0 is stored as given. For
            // example, SetRng(3, 2) yields rows 3 to 3 and columns 2 to 2.
            if (r1_ > 0)
            {
                r1 = r1_;
            }

            if (c1_ > 0)
            {
                c1 = c1_;
            }

            if (r2_ < 0)
            {
                r2 = r1;
            }
            else
            {
                r2 = r2_;
            }

            if (c2_ < 0)
            {
                c2 = c1;
            }
            else
            {
                c2 = c2_;
            }

            if (sheetIdx_ > 0)
            {
                sheetIdx = sheetIdx_;
            }
        }

        /*********************************
        描述：获取定位区域信息
        
        参数：r1_ （可选）：返回定位区域开始行;int
            c1_（可选）：返回定位区域开始列;int
            r2_（可选）：返回定位区域结束行;int
            c2_（可选）：返回定位区域结束列;int
            
        返回值：
            无
        *********************************/
        public void GetRngInfo(ref int r1_, ref int c1_, ref int r2_, ref int c2_)
        {
            r1_ = r1;
            c1_ = c1;
            r2_ = r2;
            c2_ = c2;
        }

        public void GetRngInfo(ref int r1_, ref int c1_, ref int r2_, ref int c2_, ref int sheetIdx_)
        {
            r1_ = r1;
            c1_ = c1;
            r2_ = r2;
            c2_ = c2;
            sheetIdx_ = sheetIdx;
        }

        /*********************************
        描述：返回左上角单元格地址
        
        参数：
            
        返回值：
            地址	指定区域左上角的单元格地址;string
        *********************************/
        public String Address(bool onlyLeftTopCell = false)
        {
            // Gives only the top-left cell's address when asked, otherwise the full range address
            // from xlFunc.RngAddress.
            if (onlyLeftTopCell)
            {
                return xlFunc.CellCombiner(r1, c1);
            }

            return xlFunc.RngAddress(r1, c1, r2, c2);
        }

        /*********************************
        描述：深拷贝：整个结构类型的深拷贝
        
        参数：
            
        返回值：
            *对象实例	整个结构深拷贝产生的一个新的对象;返回值
        *********************************/
        //返回一个深拷贝
        public XlRng Clone()
        {
            // Copies through SetRng. Zeros copy as zeros because a new XlRng starts at 0, but a
            // stored negative r2 or c2 comes back equal to r1 or c1.
            var x = new XlRng();
            x.SetRng(r1, c1, r2, c2, sheetIdx);

            return x;
        }
    }

    //ES_Rtf0: 流程表：RtCode:ES_RtDef
    //ES_S$ESRt_Rf: 表：RtfCode:ES_RtFields:ES_RtDef
    //ES_S$ESRt_Tag: 表：TabCode:ES_RtTabs:ES_RtDef
    public class XlTable
    {
        /// <summary>
        /// One table laid out on a sheet: its id and local name, style, sheet number, ranges,
        /// record counts, and fields kept both in order and by LocalName.
        /// </summary>
        private int m_iTabId;
        public int TabId
        {
            get
            {
                return m_iTabId;
            }
            set
            {
                m_iTabId = value;
                // Setting TabId also rewrites LocalName to "T" + value, so any custom LocalName
                // must be set afterwards.
                m_sLocalName = "T" + value;
            }
        }

        private string m_sTabName;
        public string TabName
        {
            get
            {
                return m_sTabName;
            }
            set
            {
                m_sTabName = value;
            }
        }

        private string m_sLocalName;
        public string LocalName
        {
            get
            {
                return m_sLocalName;
            }
            set
            {
                m_sLocalName = value;
            }
        }

        //表风格
        private CESEnum_TabStyle m_iStyle;
        public CESEnum_TabStyle Style
        {
            get
            {
                return m_iStyle;
            }
            set
            {
                m_iStyle = value;
            }
        }

        //所在sheet序号
        private int m_iSheetId;
        public int SheetId
        {
            get
            {
                return m_iSheetId;
            }
            set
            {
                m_iSheetId = value;
            }
        }

        private XlRng m_oRng0 = new XlRng();
        public XlRng Rng0
        {
            get
            {
                return m_oRng0;
            }
            set
            {
                m_oRng0 = value;
            }
        }

        private XlRng m_oRng = new XlRng();
        public XlRng Rng
        {
            get
            {
                return m_oRng;
            }
            set
            {
                m_oRng = value;
            }
        }

        /// <summary>
        /// Set by InitRng from the table's style and range.
        /// </summary>
        private int m_iRecNum0;
        public int RecNum0
        {
            get
            {
                return m_iRecNum0;
            }
            set
            {
                m_iRecNum0 = value;
            }
        }

        private int m_iRecNum;
        public int RecNum
        {
            get
            {
                return m_iRecNum;
            }
            set
            {
                m_iRecNum = value;
            }
        }

        private int m_iStep;
        internal int Step_Renamed
        {
            get
            {
                return m_iStep;
            }
            set
            {
                m_iStep = value;
            }
        }

        private List<XlField> m_oCFlds = new List<XlField>();
        public int FieldNum
        {
            get
            {
                return m_oCFlds.Count();
            }
        }

        /// <summary>
        /// FieldCount falls back to the actual number of fields while it is unset (0) and Status is
        /// true.
        /// </summary>
        private int m_iFldCount;
        public int FieldCount
        {
            get
            {
                if (m_iFldCount == 0 & m_bStatus)
                {
                    return m_oCFlds.Count();
                }
                return m_iFldCount;
            }
            set
            {
                m_iFldCount = value;
            }
        }

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException, whereas the name lookup
        /// below returns null.
        /// </summary>
        public XlField Fld(int index)
        {
            return m_oCFlds[index];
        }

        public List<XlField> Flds
        {
            get
            {
                return m_oCFlds;
            }
        }

        /// <summary>
        /// Maps a field's LocalName to its position in m_oCFlds and is filled only by AddFld.
        /// </summary>
        private Dictionary<string, int> m_hFldIdx = new Dictionary<string, int>();
        public XlField Fld(string name)
        {
            if (!m_hFldIdx.ContainsKey(name))
            {
                return null;
            }

            int index = m_hFldIdx[name];
            return m_oCFlds[index];
        }

        private bool m_bIsCross;
        public bool IsCross
        {
            get
            {
                return m_bIsCross;
            }
            set
            {
                m_bIsCross = value;
            }
        }

        //Downward可扩展0:不可扩展;1:扩展方向受限制;2:扩展方向无限制
        private int m_iExtendable;
        /// <summary>
        /// Only a stored value of 1 reads as true. The setter stores only 1 or 0.
        /// </summary>
        public bool ExtDownward
        {
            get
            {
                return m_iExtendable == 1;
            }
            set
            {
                m_iExtendable = value ? 1 : 0;
            }
        }

        private int m_iExtendable1;
        public bool ExtRightward
        {
            get
            {
                return m_iExtendable1 == 1;
            }
            set
            {
                m_iExtendable1 = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Raised by xl_2_localDb_nx to the largest rn saved, and never lowered there.
        /// </summary>
        private int m_iMaxRn;
        public int MaxRn
        {
            get
            {
                return m_iMaxRn;
            }
            set
            {
                m_iMaxRn = value;
            }
        }

        /// <summary>
        /// Comma-separated LocalNames that xl_2_localDb_n walks when no field list is passed.
        /// </summary>
        private string m_sFlds;
        public string FldsList
        {
            get
            {
                return m_sFlds;
            }
            set
            {
                m_sFlds = value;
            }
        }

        private bool m_bCreated;
        public bool Created
        {
            get
            {
                return m_bCreated;
            }
            set
            {
                m_bCreated = value;
            }
        }

        /// <summary>
        /// Defaults to true, which lets FieldCount fall back to the real field count.
        /// </summary>
        private bool m_bStatus = true;
        public bool Status
        {
            get
            {
                return m_bStatus;
            }
            set
            {
                m_bStatus = value;
            }
        }

        /*********************************
        描述：XlTable拷贝类型时，添加表中字段，暂可忽略此属性
        
        参数：itm	标准的XL字段（标准的XlRtf._Rtf_Field类型的被字段类型所派生）	*XlField类型
            
        返回值：
            无
        *********************************/
        public void AddFld(XlField itm)
        {
            m_oCFlds.Add(itm);
            // A duplicate LocalName makes Dictionary.Add throw after the list has already grown,
            // so that field can be reached by index but not by name.
            m_hFldIdx.Add(itm.LocalName, m_oCFlds.Count - 1);
        }

        private bool m_bRequired;
        public bool Required
        {
            get
            {
                return m_bRequired;
            }
            set
            {
                m_bRequired = value;
            }
        }

        //2009.7.18：按r1+c1定义区域
        /*********************************
        描述：设置表的取值区域范围
        
        参数：r1_	取值区域开始行	int
            c1_	取值区域开始列	int
            r2_	取值区域结束行	int
            c2_	取值区域结束列	int
            
        返回值：
            无
        *********************************/
        public void InitRng(int r1_, int c1_, int r2_, int c2_)
        {
            // Rng0 and Rng start with identical bounds. The sheet index is copied only when
            // SheetId is already above 0, so SheetId must be set first.
            m_oRng0.SetRng(r1_, c1_, r2_, c2_, m_iSheetId);

            //以后会根据取值范围的变化而变化
            m_oRng.SetRng(r1_, c1_, r2_, c2_, m_iSheetId);

            //表类型：单记录
            if (m_iStyle == CESEnum_TabStyle.SingleRecord0)
            {
                // RecNum0 depends on style: 1 for a single record, the row count for by-row tables
                // (rows 5 to 14 give 10), and the column count for by-column tables. Other styles
                // leave it unchanged.
                m_iRecNum0 = 1;
            }
            else if (m_iStyle == CESEnum_TabStyle.NRrecordsFiledYdirection)
            {
                m_iRecNum0 = r2_ - r1_ + 1;
            }
            else if (m_iStyle == CESEnum_TabStyle.NRecordsFiledXdirection)
            {
                m_iRecNum0 = c2_ - c1_ + 1;
            }

            // The current record count restarts from the initial one on every InitRng call.
            m_iRecNum = m_iRecNum0;
        }

        /*********************************
        描述：生成表的本地库名
        
        参数：rttId	
            
        返回值：
            表的本地库名
        *********************************/
        internal static string MakeLocalName(int rttId)
        {
            // Produces the same "T" + id form that the TabId setter assigns to LocalName.
            return "T" + rttId;
        }

        /*********************************
        描述：根据单元格位置查找字段
        
        参数：r	单元格行位置	int
            c	单元格列位置	int
            
        返回值：
            *XLFIELD:字段结构类型	指定位置的单元格所属于的表中的字段;返回值
        *********************************/
        public XlField FindFldByPos(int r, int c)
        {
            // Returns the first field, in the order fields were added, whose inclusive range
            // contains (r, c). Overlapping fields therefore resolve to the earliest one, and no
            // match returns null.
            foreach (XlField f in m_oCFlds)
            {
                if (f.Rng.r1 <= r && r <= f.Rng.r2 && f.Rng.c1 <= c && c <= f.Rng.c2)
                {
                    return f;
                }
            }
            return null;
        }
    }
}
