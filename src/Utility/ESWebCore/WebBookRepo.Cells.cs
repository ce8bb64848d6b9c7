/*
 * Manages the per-cell state of the workbook grid m_oXlBookData.cells, which is indexed as sheet,
 * row and column from zero, while most callers here pass 1-based rows and columns. ProcCellInTab_
 * walks the table definitions in moTsNode and gives every covered cell its field, type and edit
 * style through ProcCellInTab_setAtt_, and setMergeCell merges ranges. ProcCellInCs_ then applies
 * stored values and css from moCsRoot. ProcOneCell_ stores a new value through ProcOneCell_SetV_,
 * which also queues dependent formulas, then adjusts the edit style kept as a string in s/sOld,
 * formats the display text and pushes the change into mhResult. ExpandRowCol and ExpandForm
 * regenerate the template, grow the in-memory grid with expandArrV0_R/C, and then recalculate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// 使用智能群审案引擎的工作簿仓储类,(Case Book Repository)类
    /// </summary>
    public partial class WebBookRepo : ESBaseObj
    {
        /// <summary>
        /// 执行 PHP 无此函数，尝试下面的办法处理 2022.12.28
        /// 2022.12.29，删除大部分所谓保障措施。
        /// ProcOneCell_ 函数就两个调用。procOneCell_输出 thisBook 的  转成的displayedTab.json，以及判断修改后重算
        /// 但PushPadWebBook 中处理关联数据时找cell的话又调用它来处理cell。
        /// PHP 中没有处理的那部分，C# 中也要删除，否则出错。
        /// </summary>
        /// <param name="valChged"></param>
        /// <param name="oCell"></param>
        /// <param name="v"></param>
        /// <param name="f"></param>
        /// <param name="CallOnOpenCase"></param>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
		private void ProcOneCell_(ref bool valChged, cell oCell, string v, XlField f,
            bool CallOnOpenCase, int sh, int r, int c,
			bool doLock = false, bool createdropdown = false,
			string sn = "", int mia = 0, bool doUnlock = false, bool clearDD = false,
		    bool callForDecode = false, bool nullLock = false, bool unLock = false,
            bool appendUpdStack = false)
		{
			// Reset first so that the early returns below (merged cell, invisible book) report no
			// change to the caller.
			valChged = false;// 缺省为没有变化
            // Cells covered by a merge carry mergedR/mergedC, which setMergeCell sets; only the
            // top-left cell of a merge holds a value, so covered cells are ignored entirely.
            if (!string.IsNullOrEmpty(oCell.mergedR) || !string.IsNullOrEmpty(oCell.mergedC))
            {
                return;
            }

		    // setCellVal starts as the real change flag from ProcOneCell_SetV_. callForDecode can
		    // later force it true so that the display text is rebuilt and pushed even when the
		    // value did not change.
		    Boolean setCellVal = false;

            //签名不能录入自定义值必须使用系统签名的账户签名
            if ((v != "") && (f.IsSignature == true) && !validSign(f))
            {
                // A non-empty value in a signature field that fails validSign is replaced by a
                // resource string before anything is stored.
                v = mRm.GetString("R84051");
            }

            //先处理值
            ProcOneCell_SetV_(ref v, ref setCellVal, oCell, f, CallOnOpenCase, sh, r, c,
                    createdropdown, mia, sn);
		    // The caller's flag reflects only a real value change. The callForDecode override
		    // below affects only formatting and pushing.
		    valChged = setCellVal;
		    if( callForDecode != false ) 
		    {
		        setCellVal = true;
		    }

		    // For an invisible book the value is already stored and formulas are queued, so the
		    // style, display and push work is skipped.
		    if( !thisBook.Visible ) { return; }

			//////////////// 这一段还是要的 ////////////////

			String cs = oCell.s;
		    // tds is the numeric edit style parsed from oCell.s; it stays 0 when s is empty or not
		    // a number.
		    int tds = 0;

			// 这里:一定要放在最前面,要不然单元格格式全空的,没有初值.
            Boolean doChStyle = false;
            Boolean isBarcodeTd = false;
            // In this method, styles of -3 and below count as barcode cells. No style branch runs
            // for them, their display text is blanked, and they usually return before the push.
            if( !string.IsNullOrEmpty(cs) && int.TryParse(cs, out tds) && tds<=-3)
            {
                isBarcodeTd = true;
            }
		    if( !isBarcodeTd )
		    {
		        // Only one branch runs, in this priority: dropdown creation, then lock, then
		        // clearing a dropdown on unlock, then a plain unlock that restores sOld.
		        if( createdropdown && sn.Length>0 ) 
		        {
		            // Style 1 is the style given to a created dropdown here; the list name and mia
		            // are recorded on the cell so the push can rebuild it.
		            tds = 1;
		            doChStyle = true;
		            oCell.sn = sn;
		            oCell.mia = mia+"";
		        } 
		        else if( doLock )
		        {
		            // Locking sets style -1 only for a non-empty value (or when nullLock is set)
		            // and only when the current style is not already negative, so locked and
		            // barcode styles stay as they are.
		            if( ( !String.IsNullOrEmpty(v) || nullLock==true ) && tds>-1 )
		            {
		                tds = -1 ;
		                doChStyle = true ; 
		            }
		        }
		        else if( clearDD && doUnlock!=false )
		        {
		            // Clearing applies only to a cell at style 1. A dropdown-type field goes back
		            // to 0 and any other field goes back to its EditStyle.
		            if ( tds==1 )
		            {
		                if( f.StdType == CESEnum_StdType.esStdTypeDropDown )
		                {
		                     tds = 0;
		                }
		                else
		                {
		                    tds = (int)f.EditStyle;
		                }

		                doChStyle = true;
		            }
		        }
		        else if( doUnlock && !String.IsNullOrEmpty(oCell.sOld)  )
		        {
		            // The style saved in sOld is restored. If that style is 1, the dropdown flag
		            // and list name are raised again so the push recreates the list. sOld is
		            // cleared even when the style was already equal, so a second unlock does
		            // nothing.
		            int iOld = 0;
		            Int32.TryParse(oCell.sOld, out iOld);
		            if (tds != iOld )
		            {
		                tds = iOld;
		                if( tds == 1 )
		                {
		                    createdropdown = true ;
		                    sn = oCell.sn;
		                }
		                doChStyle = true ;
		            }
		            oCell.sOld = null;
		        }
		        if( doChStyle )
		        {
		            // The previous style is saved only when sOld is empty and no unlock is
		            // running, so repeated locks keep the original. Example: s "5", lock gives
		            // sOld "5" and s "-1"; unlock then gives s "5" and sOld null.
		            if (!doUnlock && String.IsNullOrEmpty(oCell.sOld) && !String.IsNullOrEmpty(oCell.s))
		            {
		                oCell.sOld = oCell.s;
		            }
		            oCell.s = tds+"";
		        }

		        // C/S和B/S联动:能来的格式的会存储起来，这里自动解锁需要还原格式的地方跳过去不然又把格式干成 -1 了
		        if ( unLock == true )
		        {
		            // Only a cell at exactly -1 is unlocked here, and its style comes from the
		            // field's standard type rather than from sOld. sOld is filled only when empty.
		            if ( oCell.s == "-1" )
		            {
		                tds = (int) stdType2TdStyleNew(f);

		                if (String.IsNullOrEmpty(oCell.sOld) && !String.IsNullOrEmpty(oCell.s))
		                {
		                    oCell.sOld = tds + "";
		                }

		                doChStyle = true;
		                oCell.s = tds+"";
		            }

		        }
		    }
		    //End 先处理值

			// 格式化计算结果
			String v1 = v;
			//当筛选时如果通过 EBbind 改值时此处调用时需要重新格式化
			String txt = setCellVal ? v1 : oCell.v;
            int fid = f.fldId;
		    CESEnum_BaseType bt= f.BaseType;

            String src = "";
			// Formatting runs only when a case is opened or a value was set (or forced by
			// callForDecode).
			if( CallOnOpenCase || setCellVal)
			{
			    if( isBarcodeTd ) 
			    {
			        txt = "";
			    } 
			    else 
			    {
                    // getValByStyle may rewrite both v1 and txt according to the field's format
                    // and fill oCell.dyns. Empty, image and link values skip it. A failure is
                    // rethrown with the field name in the message.
                    if( v1!=null && v1.Length>0 && bt!=CESEnum_BaseType.esTypeImg && bt!=CESEnum_BaseType.esTypeLink )
                    {
                        try {
                            moFormat.getValByStyle(fid+"", ref v1, ref txt, ref oCell.dyns );

                        } catch (Exception e) {
                            throw new Exception( m_err.GetErrMsg(VBFuncs.GetString(mRm,"R84677","对字段 @ 格式化显示值时出错" )+":"+e.Message, f.FldName));
                        }
                    }
                    // The stored value is the formatted v1, so it can differ from what
                    // ProcOneCell_SetV_ stored.
                    oCell.v = v1;

                    // With DontDisplayZeros, only the exact string "0" shows as empty text; for
                    // example "0.0" keeps its text because the comparison is on the string.
                    if(moCalculator.DontDisplayZeros && Pubfunc.IsNumeric(v) ) 
                    {
                        txt = v=="0" ? "" : txt;
                    }
                    // C#的模板样式用的是 txt ； PHP 是通过在RenderControl中用value替换（字符串Replace）来处理，所以要存为txt
			    }

                oCell.txt = txt;

			    // Barcode cells leave here without any push unless the login type is one of the
			    // three listed; for those types, flow goes on to the push block.
			    if( isBarcodeTd  ) 
			    {
			        if( m_conn.loginInfo.loginType !=  CESEnum_LoginType.esDataRui 
			            && m_conn.loginInfo.loginType !=  CESEnum_LoginType.esBimFm
			            && m_conn.loginInfo.loginType !=  CESEnum_LoginType.esBimService
			            )
			        {
			            return; 
			        }
			    }
                else if( bt == CESEnum_BaseType.esTypeImg ) 
                {
                    // ProcOneCell_pic_ fills oCell.src for a non-empty image value; an empty value
                    // clears src. src is forwarded in the push either way.
                    if( v1 != "" ) 
                    {                        
                        ProcOneCell_pic_(ref oCell, v1, r, c ); 
                    } 
                    else 
                    {
                        oCell.src = "";
                    }

                    src = oCell.src;
                }else if( bt == CESEnum_BaseType.esTypeLink ) 
                {
                    // ProcOneCell_link_ may rewrite oCell.txt, so txt is read back from the cell
                    // before the push.
                    if( v1.Length>0 ) 
                    {
                        ProcOneCell_link_(ref oCell, v1, r, c );
                        txt = oCell.txt;
                    }
                    src = oCell.src;
                }
		    }
			
            // A push needs a result collector and a visible sheet, plus a value or style change.
            // The style string is sent only when the style changed; otherwise an empty string goes
            // out.
            if (mhResult != null && !m_oXlBookData.sheets[sh].isHide)
            {
                if (setCellVal || doChStyle)
                {
                    //计算和工单影响到了cell的场合，开始将更改结果推送到前台，前台负责空刷所有cell.
                    m_oPushResult.PushCell(ref mhResult, sh, r, c,
                        (int)bt, fid, v1, txt, createdropdown, doChStyle ? tds + "" : ""
                         , sn, mia, src, "", appendUpdStack);

                    // 处理工作流关联数据(没有格式前先推送)

                    if (bt == CESEnum_BaseType.esTypeLink)
                    {
                        if (v1.Length > 0)
                        {
                            // A link value starting with "L" gets an extra "tk" property on its
                            // pushed entry: the MD5 of the value joined with the session id.
                            if (v1.StartsWith("L"))
                            {
                                var dic = PushIn(ref mhResult, sh, r, c);
                                Util.AppendProp(dic, "tk", Util.Md5(v1 + m_conn.loginInfo.sesId));
                            }
                        }
                    }
                }
            }
		}


        /// <summary>
        /// Normalises the incoming value, decides whether it differs from the cell, queues
        /// dependent formulas, converts the value to its stored form and writes oCell.v. v is
        /// passed by ref so that ProcOneCell_ continues with the stored form.
        /// </summary>
        private void ProcOneCell_SetV_(ref string v, ref bool valChged, cell oCell, XlField f,
            bool CallOnOpenCase, int sh, int r, int c,
            bool createDropdown = false, int mia = 0 ,string sn = "")
        {
            if (!string.IsNullOrEmpty(oCell.mergedR) || !string.IsNullOrEmpty(oCell.mergedC))
            {
                return;
            }
            // A null value is treated as empty from here on.
            if (v == null ) { v = ""; }

            valChged = false; // 缺省为没有变化

			// 加下面这一块，装载工作流审批事项，默认值没有了，补上，original数据的时候也要传回去啊
		    if( CallOnOpenCase && thisBookIsNewOrTransWi_() && v=="" && !string.IsNullOrEmpty(oCell.v) ) {
		        // When a new book or a new workflow item is opened with an empty value, the cell's
		        // existing default is kept and counted as a change, so it is formatted and pushed.
		        v = oCell.v ;
		        valChged = true;
		    } 
		    else if (v != oCell.v)
		    {
		        // Any textual difference from the stored value counts as a change at this point;
		        // the stored-form check at the end can undo it.
		        valChged = true;
		    }

		    // 下拉框根据配置检查允许未配置的值（判断点：选项是不是在普键库中）
		    // 如果不存在，则置空。 2022.12.23
		    // 测试方法。 1,建合同；2,进实际付款单进行选择合同； 3,随便个人一个合同录入实际付款
		    if( createDropdown && mia==0 && !String.IsNullOrEmpty(v) ) 
		    {
		        // For a created dropdown with mia 0, a non-empty value that is missing from
		        // case_dd_v for this book key and list name is cleared. Single quotes are doubled
		        // inside the literals. If the query returns no row, the value is kept.
		        var param = new cESParams();
		        var sql = "";
		        sql = "select count(1) ";
		        sql += " from case_dd_v " ;
		        sql += " where kk='" + (thisBook.kk ?? "").Replace("'", "''") + "' and cboName='" + (sn ?? "").Replace("'", "''") + "' and v='" + v.Replace("'", "''") + "'";
		        using( var rs0 = m_oLocalDba.ExecQuery(sql, param ) ) 
		        {
		            // A count of 0 means the option is not configured, so the value is emptied and
		            // reported as changed.
		            if( !rs0.eof && rs0.get_fieldsInt(0,0) == 0 ) {
		                v = "";
		                valChged = true;
		            }
		        }
		    }

			// Dependent formula cells are collected into m_hFormulaCells using the 1-based sheet
			// sh+1. When a case is being opened, this is skipped unless calAllFormulas_ asks for a
			// full recalculation.
			if (valChged)
			{
				// 如果是工作流初始化或者信息补录，打开案件文件的时候计算过了一次，再计算一次就重复计算啦,不计算直接情况oNeedCalCcell信息
				if (!CallOnOpenCase || calAllFormulas_())
				{
					// 【输入框被修改的场合】找到与这个cell绑定的公式cell并计算
					moCalculator.getNeedCalCellsByParam(sh + 1, r, c, m_hAllFormula, ref m_hFormulaCells);
				}
			}



            // 格式化保存的格式
		    string vTemp = v;
		    // The code below converts the value to the form kept in oCell.v. Image and link
		    // values, and empty ones, are stored as given.
		    CESEnum_BaseType bt = f.BaseType;

		    if( !String.IsNullOrEmpty(vTemp) && bt!=CESEnum_BaseType.esTypeImg
		        && bt!=CESEnum_BaseType.esTypeLink 
		       ) 
		    {
                // Only the text "00:00:00" is removed, so a space before it remains in vTemp. The
                // next check handles the single-digit-hour form " 0:00:00", including its leading
                // space.
                if( bt == CESEnum_BaseType.esTypeDate && vTemp.IndexOf("00:00:00") != -1 )
		        {
		            vTemp = vTemp.Replace("00:00:00", "");
		        }

                if ( bt == CESEnum_BaseType.esTypeDate && vTemp.IndexOf(" 0:00:00") != -1)
                {
                    vTemp = vTemp.Replace(" 0:00:00", "");
                }

                DateTime dt2 = DateTime.Now;
                // Time-only and date-only special types are rewritten with the current culture's
                // long-time or short-date format. A value that does not parse as a date is left
                // unchanged.
                if (bt == CESEnum_BaseType.esTypeDate && f.SpecialBaseType == Convert.ToInt32(ES.Enum_SpecialBaseType.esSTypeTJ_Time) && DateTime.TryParse(vTemp, out dt2))
                {
                    vTemp = dt2.ToLongTimeString();
                }

                DateTime dt3 = DateTime.Now;
                if (bt == CESEnum_BaseType.esTypeDate && f.SpecialBaseType == Convert.ToInt32(ES.Enum_SpecialBaseType.esSTypeTJ_Date) && DateTime.TryParse(vTemp, out dt3))
                {
                    vTemp = dt3.ToShortDateString();
                }

                if( bt == CESEnum_BaseType.esTypeDate )
		        {
		            double td = 0;
		            // A date value that parses as a number is read as an OLE Automation date and
		            // replaced by DateTime.ToString() of that moment.
		            if( Double.TryParse( vTemp,out td ) ) 
		            {
		                vTemp = DateTime.FromOADate(td).ToString();
		            }
		        } 
		        else if( bt == CESEnum_BaseType.esTypeReal ) 
		        {
		            double td = 0;
		            if( Double.TryParse(vTemp,out td ) ) 
		            {
                        // Reals are rewritten in DftFormat.DftCulture. For example, "1.50" becomes
                        // "1.5" when both cultures use a dot, so different spellings of the same
                        // number store alike.
                        vTemp = td.ToString(DftFormat.DftCulture);
		            }
		        }
		    }
		    // When the stored form equals the old value, the change flag is cleared. Formulas were
		    // already queued above, so a value that differs only in spelling still queues its
		    // dependents.
		    if( oCell.v == vTemp ) 
		    {
		        valChged = false;
		    }
		    oCell.v = vTemp;
		    v = vTemp;
		}


        //注意，此函数中使用的变量和BS.RTGoto使用的变量要保持一致
        private bool thisBookIsNewOrTransWi_()
        {
            // && binds tighter than ||. The result is true for a new book, or for a book with a
            // non-empty WiId, a non-zero isFirst and IsNewWi set.
            return (thisBook.IsNew || thisBook.WiId != "" && (thisBook.isFirst != 0) && thisBook.IsNewWi);
        }

        /// <summary>
        /// 让工作簿对所有格子 的属性初始化
        /// </summary>
        /// <param name="hFldsCss"></param>
        private void ProcCellInTab_(Dictionary<int, string> hFldsCss)
        {
            // Visits each table node t in moTsNode and each field range f under it. It normalises
            // the range's edit style, writes that style back to the XML, and hands the cells to
            // ProcCellInTab_setAtt_ according to the table style. Merges are set by setMergeCell.
            bool mergedCell;

            string ev;
            string eh;
            string expandRC;
            string sCss = "";

            int r1, c1, r2, c2;

            int nR;
            int nC;

            int sh;      // 这张表所在的 sheet 的索引
            CESEnum_TabStyle s;
            foreach (XmlElement tNode in moTsNode.GetElementsByTagName("t"))
            {
                // The sh attribute is 1-based, while the cell grid is indexed from zero.
                sh = Convert.ToInt32(tNode.GetAttribute("sh"))-1;
                s = (CESEnum_TabStyle)Convert.ToInt32(tNode.GetAttribute("s"));  // 这张表的类型，一维表之类的
                ev = tNode.GetAttribute("ev");
                eh = tNode.GetAttribute("eh");
                // The expansion flags are joined into two characters, for example ev "1" and eh
                // "0" give "10". The value "00" means no expansion and is not stored on the cell.
                expandRC = ev + eh;
                foreach (XmlElement FNode in tNode.ChildNodes)
                {

                    r1 = Convert.ToInt32(FNode.GetAttribute("r1"));
                    c1 = Convert.ToInt32(FNode.GetAttribute("c1"));
                    r2 = Convert.ToInt32(FNode.GetAttribute("r2"));
                    c2 = Convert.ToInt32(FNode.GetAttribute("c2")); // 表的区间吧 ？

                    int hm = Convert.ToInt32(FNode.GetAttribute("hm"));

                    // A range without an s attribute gets cantEdit in a read-only book and textbox
                    // otherwise. That value is written back to the node, because
                    // ProcCellInTab_setAtt_ reads s from it.
                    editStyle tdstyle = thisBook.IsReadOnly ? editStyle.cantEdit : editStyle.textbox;
                    if (FNode.Attributes.GetNamedItem("s") != null && FNode.GetAttribute("s") != "")
                    {
                        tdstyle = (editStyle)Convert.ToInt32(FNode.GetAttribute("s"));
                        // A read-only book overrides only editable styles (above -1); negative
                        // styles from the template are kept.
                        if (thisBook.IsReadOnly && (int)tdstyle > -1)
                        {
                            tdstyle = editStyle.cantEdit;
                            Util.SetAttribute(FNode, "s", (int)tdstyle);
                        }
                    }
                    else
                    {
                        Util.SetAttribute(FNode, "s", (int)tdstyle);
                    }

                    switch (s)
                    {
                        // A perpendicular table gives attributes only to its top-left cell, with
                        // no expansion, and merges the whole range into that cell.
                        case CESEnum_TabStyle.Estl_Perpendicular:
                            mergedCell = (r2 > r1 || c2 > c1);

                            ProcCellInTab_setAtt_(sh, r1, c1, FNode, "00", "", true);
                            if (mergedCell)
                            {
                                setMergeCell(sh, r1, c1, r2, c2);
                            }

                            break;

                        case CESEnum_TabStyle.Estl_NoneMultiRow:  //一维多纵 bug预算DEBUG.xlwl

                            // Each row from r1 to r2 becomes its own cell at c1, with columns
                            // c1..c2 merged on that row. firstRow is true only for r1, so only
                            // that cell receives fp.
                            mergedCell = (c2 > c1);

                            for (nR = r1; nR <= r2; nR++)
                            {
                                ProcCellInTab_setAtt_(sh, nR, c1, FNode, ev + eh, sCss, (nR == r1));
                                if (mergedCell)
                                {
                                    setMergeCell(sh, nR, c1, nR, c2);
                                }
                            }
                            break;

                        case CESEnum_TabStyle.Estl_MultiColNone:  //一维多纵

                            // This is the column counterpart: each column becomes a cell at r1,
                            // with rows r1..r2 merged in that column.
                            mergedCell = (r2 > r1);

                            for (nC = c1; nC <= c2; nC++)
                            {
                                ProcCellInTab_setAtt_(sh, r1, nC, FNode, ev + eh, sCss, (nC == c1));
                                if (mergedCell)
                                {
                                    setMergeCell(sh, r1, nC, r2, nC);
                                }
                            }

                            break;

                        case CESEnum_TabStyle.Estl_PerpendiculasTwo://二维表

                            // In a 2-D table, hm 0 sets every cell with no merges. hm 1 walks
                            // rows, merges columns and drops eh from the flags. hm 2 walks
                            // columns, merges rows and drops ev. Any other hm value sets nothing.
                            switch (hm)
                            {
                                case 0: //全部

                                    mergedCell = false;
                                    expandRC = ev + eh;

                                    for (nR = r1; nR <= r2; nR++)
                                    {
                                        for (nC = c1; nC <= c2; nC++)
                                        {
                                            ProcCellInTab_setAtt_(sh, nR, nC, FNode, expandRC, sCss,
                                                (nR == r1 && nC == c1));
                                        }
                                    }

                                    break;

                                case 1:	//列不合并

                                    mergedCell = (c2 > c1);
                                    expandRC = ev + "0";

                                    for (nR = r1; nR <= r2; nR++)
                                    {
                                        ProcCellInTab_setAtt_(sh, nR, c1, FNode, expandRC, sCss, (nR == r1));

                                        if (mergedCell)
                                        {
                                            setMergeCell(sh, nR, c1, nR, c2);
                                        }
                                    }

                                    break;

                                case 2:	//行不变化

                                    mergedCell = (r2 > r1);
                                    expandRC = "0" + eh;

                                    for (nC = c1; nC <= c2; nC++)
                                    {
                                        ProcCellInTab_setAtt_(sh, r1, nC, FNode, expandRC, sCss, (nC == c1));
                                        if (mergedCell)
                                        {
                                            setMergeCell(sh, r1, nC, r2, nC);
                                        }
                                    }

                                    break;

                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 一个单元格的属性设置
        /// </summary>
        /// <param name="sh"></param>
        /// <param name="r"></param>
        /// <param name="c"></param>
        /// <param name="FNode"></param>
        /// <param name="expandRC"></param>
        /// <param name="cssName"></param>
        /// <param name="firstRow"></param>
        private void ProcCellInTab_setAtt_(int sh, int r, int c, XmlElement FNode,
            string expandRC = "00", string cssName = "", Boolean firstRow = true)
        {
            Int32 rCellToSet = r - 1;   // 要设置的格子 r坐标 （为什么需要减一呢？因为下面的格子结构xl[sheetno][rCellToSet][c-1]是从数组0开始）
            Int32 cCellToSet = c - 1;   // 要设置的格子 c坐标 
            Int32 iShToSet = sh;        // 要设置的格子所在的 Sheet 的 index
            // The cell is read directly from the grid, so a range lying outside the sheet's rows
            // or columns throws here.
            GarsaLio.Models.cell oCell = m_oXlBookData.cells[iShToSet][rCellToSet][cCellToSet];

            string sFid = FNode.GetAttribute("i");
            string cellcss = FNode.GetAttribute("xl");
            if (!string.IsNullOrEmpty(cellcss))
            {
                oCell.css = cellcss;
            }

            // 这个格子要设置的内容 Fld 字段
            GarsaLio.Models.Enum_baseType bt = GarsaLio.Models.Enum_baseType.esTypeNone;   // 这个格子(cell)的类型，字符串啊，数值啊
            // The field id comes from the i attribute; Convert.ToInt32 throws when the attribute
            // is missing or not a number.
            XlField oFld = m_oTabs.GetFld(Convert.ToInt32(sFid)); // 得到这个格子在的字段

            //ts
            oCell.ts = ((int)oFld.Parent.Style).ToString();
            bt = (GarsaLio.Models.Enum_baseType)oFld.BaseType;
            oCell.bt = ((int)bt).ToString();
            oCell.sbt = oFld.SpecialBaseType + "";
			// fpb is "1" only when the field has file property bindings; otherwise it is null.
			oCell.fpb = (oFld.FilePropBinds != null && oFld.FilePropBinds.Count > 0) ? "1" : null;
			//ignoreChar enc
            if (bt == GarsaLio.Models.Enum_baseType.esTypeString && !string.IsNullOrEmpty(FNode.GetAttribute("ignoreChar")))
            {
                oCell.igc = FNode.GetAttribute("ignoreChar");
            }

			// fp goes only to the first cell of a repeated range; every other cell gets an empty
			// fp.
			if (FNode.HasAttribute("fp") && firstRow!=false ) { oCell.fp = FNode.GetAttribute("fp"); }
			else { oCell.fp = ""; }

			// 检查是不是启用配置控制下拉范围 
			oCell.ddm = oFld.DropdownMode ? "1" : null;

            // 如果是连接串 链接
            if (oFld.isUrl == true)
            {
                // Only the first matching case is applied: URL, then fingerprint input, then 2-D
                // barcode.
                oCell.bt =  (int)GarsaLio.Models.Enum_baseType.esTypeUrl + "";
            } else if( oFld.InputFingerPrint ) { 
                 oCell.bt =  (int)GarsaLio.Models.Enum_baseType.esTypeFp + "";
            }else if( oFld.Is2dBarcode ) 
			{
				// The barcode standard is loaded by the field's StdId, and a missing standard
				// raises the repository's error. Its code type is stored on the cell. Barcode
				// entries used as barcodes also set barcodeMia to "1" or "0".
				var or = new ESStd2dBarCode(); 
				var ro = new ESStd2dBarCodeRepo();
				ro.Connect(m_conn, "", Util.localDbKey(m_conn));
				or = ro.GetOne(oFld.StdId);
				if( or == null ) { ThrowError(ro.ErrInfo); }
				oCell.fld2dBarCodeType = ((int)or.CodeType) + "";

				foreach (ESRtFldStd orr in oFld.m_oFldStdList)
				{
					if (orr.StdType == CESEnum_StdType.esStdTypeBarCode)
					{
					    if( orr.UseTypeOf2dBarcode == CesEnum_UseTypeOf2dBarcode.esCntUse2dBarcodeAsBarcode ) 
					    {
					        bt = GarsaLio.Models.Enum_baseType.esType2dBarcode;
					        oCell.barcodeMia = orr.BarcodeMia ? "1" : "0";
						}
						else if( orr.UseTypeOf2dBarcode == CesEnum_UseTypeOf2dBarcode.esCntUse2dBarcodeAsEncode) {
							bt = GarsaLio.Models.Enum_baseType.esTypeEncode;
						}
                    }
				}
            }

			// 关联字段
			if (thisBook.LinkFlds != "" && Util.ItemExists(thisBook.LinkFlds, sFid, ",")) {
				// The cell is marked as linked when its field id appears in the comma-separated
				// LinkFlds list.
				oCell.link = sFid;
			}

			// tdstyle
			{
				editStyle iStyle = editStyle.cantEdit;
                // A style of -3 or below already on the cell is kept. Otherwise the node's style
                // is used, and any non-negative style is replaced by the one derived from the
                // field's standard type; for example, "0" on a dropdown field becomes the dropdown
                // style.
                if ( !string.IsNullOrWhiteSpace(oCell.s) && Convert.ToInt32(oCell.s) <= -3)
                {
                    iStyle = (editStyle)Convert.ToInt32(oCell.s);
                }
                else
                {
	                iStyle = (editStyle)Convert.ToInt32(FNode.GetAttribute("s"));
	                if ((int)iStyle > -1)
	                {
	                    iStyle = stdType2TdStyleNew(oFld);
	                }
	                oCell.s = ((int)iStyle) + "";
                }

				// 通用多人签名
				oCell.fid = sFid;
				// autos is "1" when the format helper reports automatic values for this field id,
				// otherwise "0".
				oCell.autos = moFormat.HasAutos(sFid) ? "1" : "0";
				if (FNode.Attributes.GetNamedItem("multi") != null && FNode.GetAttribute("multi") != "")  // attribute 要判断null 不然可能找不到
				{
					oCell.multi = FNode.GetAttribute("multi");
				}
				// 材料补录
				if (FNode.Attributes.GetNamedItem("st") != null && FNode.GetAttribute("st") != "")  // attribute 要判断null 不然可能找不到
				{
					oCell.st = FNode.GetAttribute("st");
				}
				// Cells with style -1 or lower stop here, so they get no expansion flags, list
				// name or mia.
				if ((int)iStyle <= -1) { return; }

				// 动态扩展的数据块
				if (expandRC != "00")
				{
					oCell.e = expandRC;
				}

				// 如果是 标准数据
				if (FNode.Attributes.GetNamedItem("sn") != null && FNode.GetAttribute("sn")  != "")
				{
					// With an sn attribute, the list name is StdId_SpecialBaseType. For tree and
					// list styles it is overwritten below as StdId,fieldId.
					oCell.sn = oFld.StdId + "_" + oFld.SpecialBaseType;
				}

				// dropdown系列的单元格加缓存摘要信息  refOut:2022-01-27 bugfree1553615-附件:资料柜编辑条件下拉显示异常.zip中的类型输出空
				if (iStyle == editStyle.dropdown || iStyle == editStyle.tree || iStyle == editStyle.list)
				{
					// mia is copied only when it is "1", and only for dropdown, tree and list
					// styles.
					if (FNode.Attributes.GetNamedItem("mia") != null && FNode.GetAttribute("mia") == "1")
					{
						oCell.mia = FNode.GetAttribute("mia");
					}
				}

				if (iStyle == editStyle.tree || iStyle == editStyle.list)
				{
					oCell.sn = oFld.StdId + "," + sFid;
				}

			} // End // tdstyle

        }


        /// <summary>
        /// 根据 字段标准类型 判断格式，旧文件不做自动升级，适合兼容
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        internal editStyle stdType2TdStyleNew(XlField f)
        {
            // Maps the field's standard type to an edit style, with textbox for every type that is
            // not listed. A barcode field uses the decode style unless its first standard entry is
            // set for encoding.
            editStyle tdstyle = editStyle.textbox;
            var stdt = f.StdType;
            switch (stdt)
            {
                case CESEnum_StdType.esStdTypeDropDown://常量下拉
                    tdstyle = editStyle.dropdown;
                    break;
                case CESEnum_StdType.esStdTypeTree://树辅助界面
                    tdstyle = editStyle.tree;
                    break;
                case CESEnum_StdType.esStdTypeList://列表辅助界面
                    tdstyle = editStyle.list;
                    break;
                case CESEnum_StdType.esStdTypeCalendar://动态下拉
                    tdstyle = editStyle.@dynamic;
                    break;
                case CESEnum_StdType.esStdTypeBarCode://条码
                    tdstyle = editStyle.k2dBarcodeUseTypeDecode;
                    if (f.m_oFldStdList != null && f.m_oFldStdList.Item(0).UseTypeOf2dBarcode == CesEnum_UseTypeOf2dBarcode.esCntUse2dBarcodeAsEncode)
                    {
                        tdstyle = editStyle.k2dBarcodeUseTypeEncode;
                    }
                    break;
                case CESEnum_StdType.esStdTypeSignature://签署
                    tdstyle = editStyle.sign;
                    break;
                case CESEnum_StdType.esStdTypeInfoCollection://填报项
                    tdstyle = editStyle.infoCollection;
                    break;
                case CESEnum_StdType.esStdTypeForm://表单
                    tdstyle = editStyle.formControl;
                    break;
                default:
                    if ((int)stdt > 0) { tdstyle = editStyle.textbox; }
                    break;
            }
            return tdstyle;
        }

        /// <summary>
        /// 设置列的属性
        /// </summary>
        private void ProcCellInCs_()
        {
            // Copies the stored value, display text and css from each entry under moCsRoot onto
            // its cell and merges the ranges that span more than one cell. Nothing happens when
            // there is no root.
            XmlElement showproperties = moCsRoot;

            if (showproperties == null) { return; }

            XmlElement vNode;
            int shindex, r1, c1, r2, c2;
            string val;
            string txt;
            string a_xl;
            GarsaLio.Models.cell td;

            foreach (XmlElement tNode in showproperties.ChildNodes)
            {
				// The sheet attribute i is 1-based. When it cannot be parsed, the index stays 0
				// and becomes -1 after the decrement.
				int.TryParse(tNode.GetAttribute("i"), out shindex);
                shindex -= 1;    //sheet 的长度会+1

                foreach (XmlElement cNode in tNode.ChildNodes)
                {
                    val = "";

                    int.TryParse(cNode.GetAttribute("r1"), out r1);
                    int.TryParse(cNode.GetAttribute("c1"), out c1);

					var moSheetData = m_oXlBookData.cells[shindex];
					List<GarsaLio.Models.cell> row = moSheetData[r1-1];
					td = row[c1-1];

                    vNode = (XmlElement)cNode.SelectSingleNode("val");
                    if (vNode != null)
                    {
                        val = vNode.GetAttribute("v");
                        // The value comes from the v attribute. The display text comes from the
                        // node's inner text, falling back to the value when that text is empty.
                        td.v = val;

                        txt = vNode.InnerText;
                        if (txt == "") { txt = val; }
                        // Excel设置了不显示0的好理解，那对于原来的js呢，这个东西得到的是css样式，然后就有了这个。
                        if (moCalculator.DontDisplayZeros && Pubfunc.IsNumeric(val))
                        {
                            txt = val == "0" ? "" : txt;
                        }
                        td.txt = txt;
                    }

                    a_xl = cNode.GetAttribute("xl");
                    // css is replaced only when the entry carries a non-empty xl attribute;
                    // otherwise the cell keeps its css.
                    if (a_xl.Length > 0)
                    {
                        td.css = a_xl;
                    }

                    if (cNode.HasAttribute("r2"))
                    {
                        int.TryParse(cNode.GetAttribute("r2"), out r2);
                    }
                    else
                    {
                        // A missing r2 or c2 means the range is a single cell, so no merge is
                        // made.
                        r2 = r1;
                    }

                    if (cNode.HasAttribute("c2"))
                    {
                        int.TryParse(cNode.GetAttribute("c2"), out c2);
                    }
                    else
                    {
                        c2 = c1;
                    }

					if (r2 > r1 || c2 > c1)
					{
						setMergeCell(shindex, r1, c1, r2, c2);
					}
               }
            }
        }

        /// <summary>
        /// The top-left cell gets rowSpan/colSpan as strings, and each covered cell gets style
        /// "-5", cleared value, text and spans, plus its offsets mergedR/mergedC. Example: r1=2,
        /// c1=3, r2=3, c2=4 gives spans "2"/"2" at (2,3), mergedC "1" at (2,4), mergedR "1" at
        /// (3,3), and both "1" at (3,4).
        /// </summary>
        private void setMergeCell(int sheetNo, int r1, int c1, int r2, int c2)
        {
            int r;
            int c;
			int r3, c3;

            // 拿到每个sheet
            List<List<GarsaLio.Models.cell>> arrtab = m_oXlBookData.cells[sheetNo];

            //先设置主格的性质
            GarsaLio.Models.cell td = Util.GetCell(arrtab, r1, c1);

            //这个格子不能合并；需要跳过（PHP没有此逻辑，移过来的） 2022.12.10
            if (!String.IsNullOrEmpty(td.s))
            {
                // A top-left cell with style "-4" is never merged; it gets no spans and no pushes.
                if (td.s == "-4")
                {
                    return;
                }
            }
			
			//记录会全局使用范围的合并单元格
			if( r2 > r1 ) { td.rowSpan =( r2 - r1 + 1) + ""; }
            // A span is recorded only in a direction that has more than one cell, so a one-row
            // merge leaves rowSpan unset.
            if (c2 > c1) { td.colSpan =( c2 - c1 + 1)+""; }

            //附加结果集
            if (mhResult != null)
            {
                // The top-left cell is pushed with the full span sizes and its current value, text
                // and css.
                PushMerge(ref mhResult, sheetNo, r1, c1, td.v, td.txt, "", r2 - r1 + 1, c2 - c1 + 1, td.css, "", "");
            }
			
			//合并格子
			GarsaLio.Models.cell relTo;
			List<GarsaLio.Models.cell> row;
            for (r = 0; r <= (r2 - r1); r++)
            {
                r3 = r1 + r;
                // r3 is 1-based, so a merge running past the last row of the sheet ends the
                // method there.
                if (r3 > arrtab.Count) { return; }

                row = arrtab[r3-1];
                for (c = 0; c <= (c2 - c1); c++)
                {
                    if (r == 0 && c == 0)
                    {
                        //主表自身不需要属性
                    }
                    else //被合并表属性设置
                    {
                        c3 = c1 + c;

                        // Same 1-based check for columns: once c3 passes row.Count the rest of
                        // this row is skipped, but later rows are still processed.
                        if (c3 > row.Count) { break; }

                        //原有的相对关系,分别按照是否首行、右侧是否存在来做以来关系
                        relTo = Util.GetCell(arrtab, r3, c3);

                        // Covered cells get style "-5" and lose their content. An offset is
                        // written only in a direction where it is non-zero, so a cell in the first
                        // row gets only mergedC.
                        relTo.s = "-5";
						relTo.v = relTo.txt = null; 
						relTo.rowSpan = relTo.colSpan = null ;

						if(r > 0) { relTo.mergedR = r + ""; }
                        if(c > 0) { relTo.mergedC = c + ""; }
                        //附加结果集
                        if (mhResult != null) {
                            if (r != 0 || c != 0) {
                                PushMerge(ref mhResult, sheetNo, r3, c3, "", "", "-5", 0, 0, "", relTo.mergedR, relTo.mergedC);
                            }
                        }
                    }
                }
            }
        }

        private double Pt2Px(double v) //convert point to px
        {
            // Divides by points per inch and multiplies by the output dots per inch, using the two
            // constants named here.
            return v / kPtPerInch * kDpi;       //(print point/72)*96; 
        }
    
		public void ExpandRowCol(string type, int val, int sh, int r, int c)
		{
            // "addrow" and "delrow" act on rows; every other type, including unknown ones, acts on
            // columns. sh, r and c are 0-based here, as the +1 in the XPath below shows.
            string insertFlag = type == "delrow" || type == "addrow" ? "r" : "c";

			int rc = insertFlag == "r" ? r : c ;
            rc++;	// 从插入进去的第一行就一起合并,删除的时候r|c|n = site

            //删除表格的行或列
            if (type == (insertFlag == "r" ? "delrow" : "delcol")) //delrow||delcol
            {
                // Deletes are handed over entirely to DelRC and nothing else runs.
                DelRC(insertFlag, val, rc, 0, sh, r, c);
                return;
            }

            // 寻找控制助插入的单元格是否属于二维表格插入一行或者列的时候，受影响考号行或列
            string sXpath = "t/f[@sh='{0}' and @r1<={1} and  {1}<=@r2 and @c1<={2} and {2}<=@c2]";
            sXpath = string.Format(sXpath, sh + 1, r + 1, c + 1);
            // The field range f whose rectangle contains the clicked cell is located in 1-based
            // coordinates, and its parent table is the one expanded.
            XmlNode pnode = moTsNode.SelectSingleNode(sXpath);
            XmlElement tNode = (XmlElement)(pnode.ParentNode);

            //受影响的相对偏移
            if (rc > Util.GetAttributeInt(pnode, "" + insertFlag + "1", 0) && rc < Util.GetAttributeInt(pnode, "" + insertFlag + "2", 0))
            {
                rc -= 1;
            }
            ExpandForm(insertFlag, val, rc, tNode);
        }


    	/// <summary>
		/// 是否能删除某一行或者一列，如果 aOrR为1(按行)，当r1 和r2 之间有t的cell，那么不能删除；为2的话就不行了
		/// 并且扩展方向(insertAt)与tsNode的ev和eh都是相反的
		/// </summary>
		/// <param name="sh">Sheet 的序号</param>
		/// <param name="insertAt">按照行 r 还是列 c 扩展</param>
		/// <param name="baseRC">你点的那个cell对应的 行r或者列c</param>
		/// <param name="delNum">你要退</param>
		/// <param name="errMsg">对话框的信息</param>
		/// <returns></returns>
		public bool CanDelRC(int sh, string insertAt, int baseRC, int delNum, ref string errMsg)
		{
			// The range to delete is 1-based and inclusive, for example baseRC 5 with delNum 2
			// covers 5..6.
			int bRC = baseRC;
			int eRC = baseRC + delNum - 1;

            // Refuses the delete if the 1-based range [baseRC, baseRC+delNum-1] overlaps a table
            // repeating the other way, including one lying wholly inside the range.
            string exprXPath = "t[@sh={0} and @s={1} and @{2}1<={4} and {3}<=@{2}2 ]";
            exprXPath = String.Format(exprXPath,
			    sh+1,					//当前插入数据块所在的sheet的编号sheet
			    insertAt == "r" ? 3 : 2,// 3标识按行重复
			    insertAt,   //按照行r或者按列c
			    bRC, 		//扩展的cell所在的行r｜c
				eRC
			);

            XmlNode tNode = moTsNode.SelectSingleNode(exprXPath);
            if (tNode != null)
            {
				// errMsg is set only when the delete is refused; the table's n attribute is put
				// into the message chosen for the direction.
				string str = insertAt == "r" ? VBFuncs.GetString(mRm,"R84302", "删除范围中包含了按列循环的数据表 @ 的字段,不能删除。" )
                    : VBFuncs.GetString(mRm,"R84303","删除范围中包含了按行循环的数据表 @ 的字段,不能删除");
                errMsg = m_err.GetErrMsg(str, Util.GetAttribute(tNode, "n") );
                return false;
            }
            return true;
        }

		/// <summary>
		/// 增减行或列（插入n行、列，对于二维表(n行)增行则增加列）
		/// </summary>
		/// <param name="insertFlag">增减方向，按照行r增加那么第二个值为c且第三个值为列</param>
		/// <param name="insertRowNum">插入的行数｜列数</param>
		/// <param name="CopyFromRc">插入行的拷贝位置，显示从哪边复制格式</param>
		/// <param name="tNode">定位之后的插入块</param>
		/// <param name="insertBlankRow">插入空行的标识</param>
		/// <param name="CallOnOpenCase">工作簿的 CreateUpdStk endsWith CallOnOpenCase 留着号吗</param>
		public void ExpandForm(string insertFlag, int insertRowNum, int CopyFromRc, XmlNode tNode, Boolean insertBlankRow = true, 
            Boolean CallOnOpenCase = false)
		{
			// sh is converted to the 0-based sheet index; i is the table index passed to the
			// template expansion.
			int sh = Util.GetAttributeInt(tNode, "sh", 0) - 1;
			int i = Util.GetAttributeInt(tNode, "i", 0);
			Boolean isIns2LastRow = false;
			int END_LOOP_RC;

			if( Util.GetAttribute(tNode, "s") == "1" || Util.GetAttribute(tNode, "s") == "1" ) 
			{
				 // For a table with s "1", the end row or column comes from the table node;
				 // otherwise it comes from the field range with hm 0.
				 END_LOOP_RC = Util.GetAttributeInt(tNode, insertFlag+"2", 0);
			} else { 
				XmlNode f = tNode.SelectSingleNode("f[@hm=0]");
				END_LOOP_RC = Util.GetAttributeInt(f, insertFlag+"2", 0);
			}

			// CopyFromRc 0 means copy from the row before the end. Example: end 10 gives
			// CopyFromRc 9 and startrc 10. CopyFromRc 10 marks an insert at the last row and
			// startrc stays 10. CopyFromRc 5 gives startrc 6.
			if( CopyFromRc==0) { CopyFromRc = END_LOOP_RC-1; }
			if( CopyFromRc == END_LOOP_RC ) { isIns2LastRow = true; }

			// 处理插行（连之前的表格都有使用） 2022-10-13
			int startrc = CopyFromRc;
            if( startrc < END_LOOP_RC) { startrc++; }		// 三种情况：1, 最后一行｜列之前；2，最后一行｜列；3，右键菜单：最后一行之后的一行
            bool HasMergedFld = false;
            // 拿出来合并的行
            var rcFlds = m_oTabs.GetIsMergeFldsOnRC( insertFlag, startrc );
            if( !string.IsNullOrEmpty(rcFlds) ) 
            {
                // Merged fields on the start row or column are unmerged before the template is
                // expanded and merged again at the end, but only when the unmerge reports that
                // something was merged.
                HasMergedFld = UnmergeOrMergeFlds( rcFlds, true );
            }

        	string s_TpRoot = moTpRoot.OuterXml;
			string html="";
			//对CopyFromRc比END_LOOP_RC小的情况做特殊处理（实CopyFromRc位于END_LOOP_RC之上不远处,)
            WebContentHelper.ExpandTableForWeb( m_oLocalDba, thisBook.kk, ref s_TpRoot, i, ref html, ref thisBook.PrintProp, insertRowNum, insertFlag, ref startrc, startrc, isIns2LastRow );


            // Sheet size is read before the template is reloaded, so the growth can be measured
            // afterwards.
            int oldrows = m_oXlBookData.sheets[sh].rows;
            int oldcols = m_oXlBookData.sheets[sh].cols;
	
			// The expanded template XML is reloaded and the formula depths are updated before the
			// cell grid itself is grown.
			LoadTpRoot(s_TpRoot);
			//2022-05-12 增加 一个标签多页面上公式无法计算的问题
			WebContentHelper.UpdFsDeepth(m_oLocalDba, thisBook.kk, m_hAllFormula);

            var rows = m_oXlBookData.sheets[sh].rows;
            int ddrows = rows - oldrows;
            var cols = m_oXlBookData.sheets[sh].cols;
            int dccols = cols - oldcols;
			if( insertFlag == "r" ) {
				expandArrV0_R(m_oXlBookData.cells[sh], CopyFromRc, insertRowNum, insertBlankRow );

                // If the reloaded sheet grew by more rows than were requested, the surplus is
                // appended as blank rows after the copied ones. Example: old 20, insert 2, new 25
                // copies 2 rows and then adds 3 blank rows at 22.
                if( ddrows > insertRowNum ) { 
                    expandArrV0_R(m_oXlBookData.cells[sh], oldrows+insertRowNum, ddrows-insertRowNum, true );
                }
			} else {
				expandArrV0_C(m_oXlBookData.cells[sh], CopyFromRc, insertRowNum, insertBlankRow );
                if( dccols > insertRowNum ) { 
                    expandArrV0_C(m_oXlBookData.cells[sh], oldcols+insertRowNum, dccols-insertRowNum, true );
                }
			}

            if (HasMergedFld)
            {
                UnmergeOrMergeFlds(rcFlds, false);
            }

			// 触发公式再次计算
			if( !CallOnOpenCase) 
			{
				// 新建工作簿的场景，在 optCase 的时候调用过一次了这里算就重复了
				calFormulasOnExpened( true, insertFlag, CopyFromRc < END_LOOP_RC ? CopyFromRc+1 : CopyFromRc , 
                       CopyFromRc < END_LOOP_RC ? insertRowNum : insertRowNum+1, sh+1);
            

				// All conditional formats are re-evaluated after the formulas, and both are
				// skipped while a case is being opened.
				calFormatConditions_All();
			}
		}

		/// <summary>
		/// 前台改变每一行的格式： （修改不了之前的和宽度高度）
		/// </summary>
		/// <param name="arrTab">目标数组：要吧第几行扩展 insertNum 份</param>
		/// <param name="baseRC">从哪一行开始</param>
		/// <param name="insertNum">从哪一行开始，扩展的行数</param>
		/// <param name="insertBlankRow">是否空行</param>
		private void expandArrV0_R(List<List<GarsaLio.Models.cell>> arrTab,
				int baseRC, int insertNum , Boolean insertBlankRow = true)
		{
			// Row baseRC is the template: merged cells on it are fixed up through
			// expandArrV0_setMergeR, and its column indexes are recorded in mergedIts. insertNum
			// clones are then inserted at baseRC+1, each with mergedR raised by its j, e.g. "1"
			// with j=2 becomes "3".
			List<GarsaLio.Models.cell> row = Util.GetRow(arrTab, baseRC);

			List<GarsaLio.Models.cell> rrow = Util.Clone(row);

			//遍历这些cell需要处理的cell合并情况
			string mergedIts = "";

            // Cells are addressed 1-based; a column already listed in the comma list mergedIts is
            // not processed twice.
            for (Int32 i = 1; i <= rrow.Count; i++)
			{
                GarsaLio.Models.cell td = Util.GetCell(rrow, i);
                //2021.12.7适合将 mergedIts.split(',')中的对象做处理 ，因为会重复,
                if (!Pubfunc.f_itemExists(i.ToString(), mergedIts, ","))
                {
                    if (!String.IsNullOrEmpty(td.rowSpan) || !String.IsNullOrEmpty(td.mergedR))
                    {
                        expandArrV0_setMergeR(td, arrTab, row, rrow, ref mergedIts, baseRC, i, insertNum);
                    }
                }

				// Blank inserts lose their value, text, link source and fp. A locked cell gets
				// back the style saved in sOld.
				if (insertBlankRow) {
					if( !String.IsNullOrEmpty( td.v ) ) { td.v = ""; }
					if( !String.IsNullOrEmpty( td.txt ) ) { td.txt = ""; }

					//链接单元格处理
					td.src = null;
					if( !String.IsNullOrEmpty( td.sOld ) && td.s == Util.Val(editStyle.cantEdit) ) {
						td.s = td.sOld ;
					}
	            	td.fp = ""; //置空
				}
            }

		    string[] mergedCellRows =  null;
            if (mergedIts.Length > 0)
            {
                mergedCellRows = mergedIts.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            int m = baseRC;	//先考虑增行只作用在首行且扩行范围不超过一行的特殊情况，当想增大行间距时倒插便可解决
            m++;
            // j counts down from insertNum, and each clone is inserted at the same position m.
            for (int j = insertNum; j > 0; j--)
            {
                List<GarsaLio.Models.cell> arrTrNew = Util.Clone(rrow);
                String str = mergedIts;
                GarsaLio.Models.cell cl(string it) {
                    return Util.GetCell(arrTrNew, int.Parse(it));
                }
                foreach (GarsaLio.Models.cell tr in str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select<string, GarsaLio.Models.cell>(it => cl(it)))
                {
                    tr.mergedR = (int.Parse(tr.mergedR) + j) + "";
                }

                //2021.12.09	注意啦，思路没有对！逐行插入的方式不能跟公式的计算相匹配
                Util.InsertRow(arrTab, m, arrTrNew);
            }
        }

		private void expandArrV0_C(List<List<GarsaLio.Models.cell>> arrTab,
			int baseRC, int insertNum, Boolean insertBlankRow = true)
		{
			// Every row of the sheet gets insertNum clones of its cell at column baseRC, inserted
			// at baseRC+1. When that cell carries merge data, expandArrV0_setMergeC fixes the
			// merge and tells whether the clones need their mergedC shifted.
			int m = baseRC;
			m++;	// 不知道为什么，现在前台也有这个插入2次的东西

			//遍历这些cell需要处理的cell合并情况
			string mergedIts = "";
			int rowCnt = 0;

			//轮循行！！ ， 逐一行插入格子,适合将所有行中的格子都插入该单元
			foreach (List<GarsaLio.Models.cell> row in arrTab)
			{
				Boolean hasmergeinfo = false;

				var rr = Util.Clone(Util.GetCell(row, baseRC));

				//处理插列时的合并依赖情况
				if( !string.IsNullOrEmpty( rr.colSpan ) || !string.IsNullOrEmpty( rr.mergedC ) || !string.IsNullOrEmpty( rr.mergedR ) ) {
					hasmergeinfo = expandArrV0_setMergeC( rr,arrTab,row,ref mergedIts,rowCnt,baseRC,insertNum);
				}
				// Blanking follows the same rules as for rows: value, text, link source and fp are
				// cleared, and a locked style is restored from sOld.
				if(insertBlankRow){
					rr.v = "";
					rr.txt = "";
					rr.src = null;

					if( rr.sOld != null &&rr.s == Util.Val(editStyle.cantEdit) ) {
						rr.s = rr.sOld ;
					}
					rr.fp = "";
				}

				for ( int j = insertNum ; j >= 1; j -- )
				{
					var cell = Util.Clone(rr);

					// 跟合并单元格关联
					if( hasmergeinfo ) {
						// mergedC is a string, so it is parsed and j added, e.g. "1" with j=2
						// gives "3".
						cell.mergedC = (int.Parse(cell.mergedC) + j) + "";
					}
                    //注意卡片式的表格如何插入列的问题，被插入的cell所在的行xx数量，要影响位于此行上其他的格子的强制插入， update2022-10-20插入右侧一个新列后右侧的数据丢失问题
					Util.InsertCell( row, m ,cell ) ; 
				} 
				// rowCnt is the 0-based index of the current row and is passed on for the merge
				// fix-up.
				rowCnt ++ ;
			} 
		}//end func

    }
}
