/*
 * Creates, re-saves and bulk-imports records of a template against one shared connection state.
 * Either connect or conn must run before the other public methods, because those methods read st.
 * NewCase, ReSave and InitData rewrite st's database, appId and userId, so each call leaves those
 * values for the next call. Failures come back as a false return, with the details kept in
 * errNumber and errDesc. InitData either stages XML rows in a temporary table and updates and
 * inserts them in chunks, or builds records through cESM in steps of 1000 and then hands the new
 * record ids to ReSave.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GarsaLio.Utility
{
    public class ESWebBook
    {
        public const string ClassId = "A84271BA-84F7-471C-BF60-2DA7B0AAEC18";
        public const string InterfaceId = "E32E9BA4-D99C-49BD-8939-9535E8CBE729";
        public const string EventsId = "DC2CD103-8307-4BC7-960A-0EDD464FFE4D";


        /// <summary>
        /// Last failure, written by pushErr_; NewCase is the only method here that clears it first,
        /// so after a successful ReSave or InitData an older error can still be read.
        /// </summary>
        private int _errNumber;
        private string _errDesc;

        IDBAccessor localDba;
        /// <summary>
        /// Connection state shared by every operation; the public methods write db, appId and
        /// userId into it before working.
        /// </summary>
        CESTypeConnState st;

        #region ErrInfo

        public int errNumber()
        {
            return _errNumber;
        }
        public string errDesc()
        {
            return _errDesc;
        }
        /// <summary>
        /// Zero with an empty description is the no-error state.
        /// </summary>
        private void ResetErr_()
        {
            _errNumber = 0;
            _errDesc = "";
        }
        private void pushErr_(int num, string desc)
        {
            _errNumber = num;
            _errDesc = desc;
        }
        #endregion

        #region connect 连接数据库
        /// <summary>
        /// 内部使用
        /// </summary>
        /// <param name="conn"></param>
        public void connect(CESTypeConnState conn)
        {
            // The accessor is built from the state just stored, so the two always describe the
            // same database at this point.
            st = conn;
            localDba = GarsaLio.Utility.ESWebCore.localDB.NewDB(st);
        }
        #endregion

        /// <summary>根据data中的键值参数组装TransPara</summary>
        /// <param name="TransPara"></param>
        /// <param name="data"></param>
        void MakeTransPara_(Dictionary<string, System.Collections.ArrayList> TransPara, string data)
        {
            // Each child element of the root adds its v attribute under its i key, and repeated
            // keys append in document order, e.g. children (i=a,v=1), (i=a,v=2), (i=b,v=3) give a
            // → [1,2], b → [3]; a missing attribute reads as an empty string.
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.LoadXml(data);
            System.Xml.XmlElement root = xd.DocumentElement;
            foreach (System.Xml.XmlElement chd in root.ChildNodes)
            {
                string i = chd.GetAttribute("i");
                string v = chd.GetAttribute("v");
                System.Collections.ArrayList vv;
                if (TransPara.ContainsKey(i))
                {
                    vv = TransPara[i];

                }
                else
                {
                    vv = new System.Collections.ArrayList();
                    TransPara.Add(i, vv);
                }
                vv.Add(v);
            }
        }

        #region NewCase 新建
        /// <summary>单据转换，转换数据在initData(XML)中包含
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rtId"></param>
        /// <param name="userId"></param>
        /// <param name="wiMsgToServer">消息内容</param>
        /// <param name="initData">XML转换数据：子节点属性i为键，属性v为值</param>
        /// <param name="appId"></param>
        /// <param name="validNotNull">是否验证必填项</param>
        /// <param name="saveTempWi">是否暂存</param>
        /// <param name="isLink">是否链接单据</param>
        /// <returns></returns>
        public bool NewCase(string db, string rtId, int userId, ref string wiMsgToServer, string initData = "", int appId = 0, bool validNotNull = false, bool saveTempWi = false, bool isLink = false, int wftId = 0)
        {
            // Stays null when initData is empty, so the other overload receives no transfer
            // parameters.
            Dictionary<string, System.Collections.ArrayList> TransPara = null;
            if (!string.IsNullOrEmpty(initData))
            {
                TransPara = new Dictionary<string, System.Collections.ArrayList>();
                MakeTransPara_(TransPara, initData);
            }          
            return NewCase(db, rtId, userId, ref wiMsgToServer, TransPara, appId, validNotNull, saveTempWi, isLink, wftId);
        }

        public bool NewCase(string db, string rtId, int userId, ref string wiMsgToServer, Dictionary<string, System.Collections.ArrayList> transPara = null, int appId = 0, bool validNotNull = false, bool saveTempWi = false, bool isLink = false, int wftId = 0)
        {
            ResetErr_();
            const string strErrFmt_ = @"Error in ESWebBook.NewCase:{0}-{1}-{2}-{3},{4}";
            try
            {
                #region 连接数据库

                // Reconnects only when the database name changes; appId is applied only on such a
                // switch, so it is ignored when db already matches.
                if (this.st.db != db)
                {
                    this.st.db = db;
                    this.st.loginInfo.appId = appId;
                    localDba = GarsaLio.Utility.ESWebCore.localDB.NewDB(st);
                }
                // Written on every call, whether or not the database changed.
                st.loginInfo.userId = userId;
                wiMsgToServer = "";
                #endregion

                #region 新建并保存单据
                // A fresh repository over the shared state is used per call, so nothing carries
                // over from a previous case.
                ESWebCore.WebBookRepo ebr = new ESWebCore.WebBookRepo(this.st);
                // The error text puts the failing step, database, template id, template name and
                // detail into strErrFmt_'s five slots.
                if (!ebr.CaseNew(rtId, "", transPara, isLink, userId, 0, false, null, null, wftId))
                {
                    pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "CaseNew", db, rtId, ebr.thisBook.RtName, ebr.ErrDescription));
                    return false;
                }

                // The new book's content goes to the local store before validation, and the same
                // write is repeated after the presave rules below.
                if (!ebr.moBaseBook.xl_2_localDb(null, "", false))
                {
                    pushErr_(-1, ebr.moBaseBook.ErrDescription);
                    return false;
                }

                #region 验证必填项及预保存内容
                // Only isOk decides the outcome; failNums and invFlds are filled but not reported,
                // so the error text names no field.
                if (validNotNull)
                {
                    System.Collections.ArrayList invFlds = new System.Collections.ArrayList();
                    int failNums = -1;
                    bool isOk = false;
                    ebr.ValidNotNull(ref isOk, ref failNums, ref invFlds);
                    if (!isOk)
                    {
                        pushErr_(-1, "valid not null fail");
                        return false;
                    }
                }

                // Auto ids are applied before the rules, and every presave rule id is then passed
                // in the template's list order.
                if (ebr.thisBook.RulesPreSave != null && ebr.thisBook.RulesPreSave.Count > 0)
                {

                    ebr.ApplyRulesOnAutoIdsBeforeSave();
                    ebr.ApplyRules("presave", ebr.thisBook.RulesPreSave.Select(t => t.Id).ToList(), null);
                    if (!ebr.moBaseBook.xl_2_localDb(null, "", false))
                    {
                        pushErr_(-1, ebr.moBaseBook.ErrDescription);
                        return false;
                    }
                }
                #endregion
                string sWiMsg = "";
                string sFailMsg = "";
                if (!ebr.CaseSave(
                    saveTempWi,
                    "",
                    ref sWiMsg,
                    ref sWiMsg,
                    0,
                    ref sFailMsg,
                    userId))
                {
                    // sFailMsg, filled by CaseSave, becomes the detail part of the message.
                    pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "CaseSave", db, rtId, ebr.thisBook.RtName, sFailMsg));
                    return false;
                }
                #endregion
                return true;
            }
            catch (Exception e)
            {
                // Any exception thrown in the steps above ends as code -124 with the exception's
                // message.
                pushErr_(-124, e.Message);
                return false;
            }
        }
        #endregion

        #region ReSave 单据二次保存
        /// <summary>单据二次保存，保存集成单前置Sql所用的值。两次保存,走的接口是登录方式，不是免登陆方式，所以保存此单据的人就会出现维护基表情形</summary>
        /// <param name="db"></param>
        /// <param name="rcIds"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool ReSave(string db, string rcIds, int userId, int appId = 0)
        {
            // An empty id list counts as success without touching st or the error state.
            if (string.IsNullOrEmpty(rcIds))
            {
                return true;
            }
            const string strErrFmt_ = @"Error in ESWebBook.ReSave:{0}-{1}-{2}-{3},{4}";
            try
            {
                #region 连接数据库

                if (this.st.db != db)
                {
                    this.st.db = db;
                    this.st.loginInfo.appId = appId;
                    localDba = GarsaLio.Utility.ESWebCore.localDB.NewDB(st);
                }
                st.loginInfo.userId = userId;
                #endregion

                //获取并判断是否被锁定
                var RcRepo = new cRepCaseRepo();
                RcRepo.Connect(this.st, "", "");

                // Ids are split on commas without trimming, so "1, 2" passes " 2" to GetOne.
                var ids = rcIds.Split(new char[] { ',' });
                foreach (var id in ids)
                {
                    // A missing record stops the run; records handled earlier in the loop have
                    // already been saved and stay saved.
                    cRepCase RcRecord = RcRepo.GetOne(id);
                    if (RcRecord == null)
                    {

                        pushErr_(RcRepo.ErrNumber, string.Format(strErrFmt_, "ReSave", db, id, "", RcRepo.ErrDescription));
                        return false;
                    }
                    // Locked records are skipped without any error and still count toward success.
                    if (!RcRecord.Locked)
                    {
                        #region 打开单据并保存
                        ESWebCore.WebBookRepo ebr = new ESWebCore.WebBookRepo(this.st);
                        // The fetched record is reopened as a book so its rules and save path run
                        // as for an interactive save.
                        if (!ebr.CaseOpen(id, "", false, "", null, false, true))
                        {
                            pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "ReSave", db, id, ebr.thisBook != null ? ebr.thisBook.RtName : "", ebr.ErrDescription));
                            return false;
                        }

                        if (!ebr.moBaseBook.xl_2_localDb(null, "", false))
                        {
                            pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "ReSave", db, id, ebr.thisBook.RtName, ebr.moBaseBook.ErrDescription));
                            return false;
                        }

                        // Same auto-id and presave sequence as NewCase, followed by a second write
                        // to the local store.
                        if (ebr.thisBook.RulesPreSave != null && ebr.thisBook.RulesPreSave.Count > 0)//resave 需要用到预保存内容
                        {
                            ebr.ApplyRulesOnAutoIdsBeforeSave();
                            ebr.ApplyRules("presave", ebr.thisBook.RulesPreSave.Select(t => t.Id).ToList(), null);
                            if (!ebr.moBaseBook.xl_2_localDb(null, "", false))
                            {
                                pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "ReSave", db, id, ebr.thisBook.RtName, ebr.moBaseBook.ErrDescription));
                                return false;
                            }
                        }
                        string sWiMsg = "";
                        string savePrompt = "";
                        string sFailMsg = "";

                        if (!ebr.CaseSave(
                            false,
                            "",
                            ref sWiMsg,
                            ref savePrompt,
                            0,
                            ref sFailMsg,
                            userId))
                        {
                            pushErr_(ebr.ErrNumber, string.Format(strErrFmt_, "ReSave", db, id, ebr.thisBook.RtName, sFailMsg));
                            return false;
                        }
                        #endregion

                        // After a successful save the case is checked back in by its record and
                        // work item ids; a failure throws and is turned into code -124 below.
                        cESM repo = new cESM();
                        repo.Connect(st, "", Util.localDbKey(st));
                        if (!repo.CheckIn(ebr.thisBook.RcId, ebr.thisBook.WiId))
                        {
                            throw new Exception(repo.ErrDescription);
                        }
                    }
                }


                return true;
            }
            catch (Exception e)
            {
                pushErr_(-124, e.Message);
                return false;
            }
        }
        #endregion

        #region InitData 批量，做单据批量转换用
        /// <summary>批量集成，做单据批量转换用</summary>
        /// <param name="db">目标数据库</param>
        /// <param name="userId">需要集成成单的用户</param>
        /// <param name="rtId">目标集成单ID</param>
        /// <param name="xmlData">xml格式的数据，满足public bool initData(string xmlData, cESType_RtTables rtts, ref string insertRcIds, ref string modifyRcIds, ref string createRcIds, int initAmount = 50)格式要求就可以，1表示以column条件关联，0表示批量新建单据.如果字段重名,想关联不同字段,用一对多关联</param>
        /// <param name="appId"></param>
        /// <param name="needResave">需要是否需要二次保存</param>
        /// <returns></returns>
        public bool InitData(string db, int userId, string rtId, string xmlData, int appId = 0, bool needResave = false)
        {
            // Declared outside the try so the catch can roll back an open transaction.
            cESM repo = null;
            try
            {
                const string strErrFmt_ = @"Error in ESWebBook.InitData:{0}-{1}-{2},{3}";
                #region 连接数据库

                if (this.st.db != db)
                {
                    this.st.db = db;
                    this.st.loginInfo.appId = appId;
                    localDba = GarsaLio.Utility.ESWebCore.localDB.NewDB(st);
                }
                st.loginInfo.userId = userId;
                #endregion

                repo = new cESM();
                repo.Connect(st, "", Util.localDbKey(st));

                #region 获取表定义
                ESRtTables rtts = new ESRtTables();
                cUserTmpAcl acl = new cUserTmpAcl();
                // Loads the template's table definitions and the user's access list; rtts drives
                // every table and field lookup that follows.
                if (!repo.GetBenchTmpTable(ref rtts, ref acl, rtId, st.loginInfo.userId))
                {
                    pushErr_(repo.ErrNumber, string.Format(strErrFmt_, "InitData", db, rtId, repo.ErrDescription));
                    return false;
                }
                #endregion

                // The root must hold a para element; its ds attribute selects the mode, and values
                // other than 0 and 1 run neither branch and return true.
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                xd.LoadXml(xmlData);
                System.Xml.XmlElement rootNode = xd.DocumentElement;

                System.Xml.XmlElement paraNode = (System.Xml.XmlElement)rootNode.SelectSingleNode("para");
                int isBatch = Pubfunc.getNodeAttr(paraNode, "ds", 0);

                #region 插入或更新 1表示以column条件关联，0表示批量新建单据
                if (isBatch == 1)
                {
                    cESParams ceslp = new cESParams();
                    // The datas section becomes one DataTable per template table id, plus the main
                    // table id and sub-table join fields.
                    ESWebBook.InitDataModel init = GetInitData(rtts, rootNode);

                    foreach (int tblId in init.Tables.Keys)
                    {
                        // t is the template table whose id matches this data table's key.
                        var t = rtts.Where(x => x.Id == tblId).FirstOrDefault();
                        DataTable table = init.Tables[tblId];
                        // Tables without rows are skipped, so no temporary table is built for
                        // them.
                        if (table.Rows.Count == 0)
                        {
                            continue;
                        }

                        string sRefreshSql = "";
                        // Imported columns are matched by alias, or by name when a field has none,
                        // while every SQL statement below uses the field name.
                        var flds = t.Fields.Where(f => init.Tables[tblId].Columns.Contains(string.IsNullOrEmpty(f.Alias) ? f.Name : f.Alias));
                        #region 做临时表
                        // sRefreshSql receives the create statement; it runs at the start of each
                        // chunk's transaction.
                        BOTable tt = _tempTableDef(t.Name, flds, ref sRefreshSql);
                        tt.JoinTrans(repo.dba);
                        #endregion

                        #region 拼刷对应已存在数据SQL
                        // select * depends on the temporary table listing the same fields in the
                        // same order with ExcelServerRn last, which _tempTableDef builds that way.
                        string insertSql = "insert into {0}({1},ExcelServerRn) select * from #{2} as temp";
                        insertSql = string.Format(insertSql, t.RefName, string.Join(",", flds.Select(f => f.Name)), t.Name);
                        string whereSqlCloumn = "";
                        // With key fields, the insert skips rows whose key already exists in the
                        // server table; without keys every staged row is inserted.
                        var pks = flds.Where(f => f.IsPk).Select(f => string.Concat("dt.", f.Name, " = temp.", f.Name));
                        if (pks.Count() > 0)
                        {
                            whereSqlCloumn = " not exists (select 1 from " + t.RefName + " as dt where " + string.Join(" and ", pks) + ")";
                        }
                        // rows that already stand by their key take the imported values; the insert adds only the rest
                        string keys = string.Join(" and ", flds.Where(f => f.IsPk).Select(f => string.Concat(t.RefName, ".", f.Name, " = temp.", f.Name)));
                        // Empty when there is no key or nothing but keys; e.g. key Code and field
                        // Name give "update T set Name = (select temp.Name from #t as temp where
                        // T.Code = temp.Code) where exists (...)".
                        string updateSql = keys.Length == 0 || flds.All(f => f.IsPk) ? "" : string.Format("update {0} set {1} where exists (select 1 from #{2} as temp where {3})", t.RefName,
                            string.Join(",", flds.Where(f => !f.IsPk).Select(f => string.Format("{0} = (select temp.{0} from #{1} as temp where {2})", f.Name, t.Name, keys))), t.Name, keys);

                        var mainTblCon = "";
                        // Sub-table rows are inserted only when a main-table row matches through
                        // the join fields and has no excelserverrcid yet.
                        if (init.MainTblId != tblId)
                        {
                            var mainTable = rtts.Where(x => x.Id == init.MainTblId).FirstOrDefault();
                            mainTblCon = string.Join(" and ", init.Rels[tblId].Select(r => "temp.[" + r.SubFld + "] = main.[" + r.MainFld + "]"));
                            mainTblCon += " and main.excelserverrcid Is null";
                            whereSqlCloumn += (whereSqlCloumn.Length > 0 ? " and " : "") + " exists (select 1 from [" + mainTable.RefName + "] as main where " + mainTblCon + ")";
                        }
                        // The where clause is added only when a key or main-table condition
                        // exists.
                        insertSql += whereSqlCloumn.Length > 0 ? " where " + whereSqlCloumn : "";
                        #endregion

                        // i advances inside the inner loop; 12000 rows give chunks of 5000, 5000
                        // and 2000, with ExcelServerRn numbering 1 to 12000 across chunks while
                        // index restarts at 0.
                        for (int i = 0; i <= table.Rows.Count - 1;)
                        {
                            // Clears the previous chunk's values so the staged rows hold only this
                            // chunk.
                            tt.ClearValuesAndFilter();
                            for (int index = 0; index < 5000 && i < table.Rows.Count; i++, index++)
                            {
                                foreach (ESRtField f in flds)
                                {
                                    object vv = table.Rows[i][string.IsNullOrEmpty(f.Alias) ? f.Name : f.Alias];
                                    // Listed characters are stripped from the value before it is
                                    // staged.
                                    IgnoreChar(f.IgnoreChar, ref vv);
                                    tt.SetFldValue(f.Name, vv, index);
                                }
                                tt.SetFldValue("ExcelServerRn", i + 1, index);
                            }
                            // Each chunk runs in its own transaction: create the temporary table,
                            // stage rows, update, insert, commit; chunks committed earlier stay
                            // when a later one fails.
                            repo.dba.BeginTrans();
                            repo.dba.ExecSql(ref sRefreshSql, ceslp);
                            if (tt.RecordNum > 0)
                            {
                                // A staging failure rolls back the chunk and reports the BOTable's
                                // own error.
                                if (!tt.Add2DB())
                                {
                                    repo.dba.RollbackTrans();
                                    pushErr_(tt.ErrInfo.ErrNumber, String.Format(strErrFmt_, "InitData", db, rtId, tt.ErrInfo.ErrDescription));
                                    return false;
                                }

                            }
                            // The update runs before the insert within the same transaction.
                            if (updateSql.Length > 0)
                            {
                                repo.dba.ExecSql(ref updateSql, ceslp);
                            }
                            repo.dba.ExecSql(ref insertSql, ceslp);
                            try
                            {
                                // Only the commit is guarded here; errors from the statements
                                // above reach the outer catch.
                                repo.dba.CommitTrans();
                            }
                            catch (Exception ex)
                            {
                                #region 提示字段超长相关
                                // A commit message containing 8152 is reported as an over-length
                                // field value, with the offending values listed.
                                if (ex.Message.IndexOf("8152") > -1)
                                {
                                    List<string> errMsg = new List<string>();

                                    foreach (var f in flds)
                                    {
                                        // Only string fields with a positive length limit are
                                        // checked.
                                        if (f.BaseType == CESEnum_BaseType.esTypeString && f.L > 0)
                                        {
                                            // Scans just the current chunk: with i = 10000 and
                                            // RecordNum = 5000, rows 5000 to 9999; the break
                                            // reports at most one value per field.
                                            for (int j = Math.Max(i - tt.RecordNum, 0); j < i; j++)
                                            {
                                                string fName = string.IsNullOrEmpty(f.Alias) ? f.Name : f.Alias;
                                                string v = table.Rows[j][fName].ToString();
                                                if (v.Length > f.L)
                                                {
                                                    errMsg.Add(string.Format("字段 {0} 的限定长度是 {1}, 赋值内容 {2} 超长。", fName, f.L, v));
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Rolls back only if the failed commit left the transaction
                                    // open.
                                    if (repo.dba.inTrans)
                                    {
                                        repo.dba.RollbackTrans();
                                    }
                                    pushErr_(-1, string.Format(strErrFmt_, "InitData", db, rtId, string.Join("", errMsg)));
                                    return false;
                                }
                                #endregion
                                else
                                {
                                    // Other commit errors go to the outer catch, which rolls back
                                    // and reports code -124.
                                    throw ex;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region 根据sql批量新建单据
                if (isBatch == 0)
                {
                    int totalCount = 0;
                    // mt names the server table of one of the template's tables; only such a name goes into the SQL
                    string mtName = Pubfunc.getNodeAttr(paraNode, "mt", "");
                    // The match against RefName ignores case.
                    ESRtTable mtTable = rtts.FirstOrDefault(x => string.Equals(x.RefName, mtName, StringComparison.OrdinalIgnoreCase));
                    if (mtTable == null)
                    {
                        pushErr_(-1, string.Format(strErrFmt_, "InitData", db, rtId, "No table of the template is kept in " + mtName + "."));
                        return false;
                    }
                    // The row count decides how many initData calls follow.
                    IESRecordset rs = repo.dba.ExecQuery(string.Format("select count(1) from {0}", mtTable.RefName));
                    using (rs)
                    {
                        if (!rs.eof)
                        {
                            totalCount = int.Parse(rs.get_fields(0).ToString());
                        }
                    }

                    // An empty source table is a success with no records built.
                    if (totalCount == 0)
                    {
                        return true;
                    }
                    #region 单据批量插入数据
                    int currentCount = 0;
                    string insertRcIds = "", modifyRcIds = "", createRcIds = "";
                    // The loop ends by count rather than by what initData reports: a total of 2500
                    // gives three calls of 1000; the same three id strings go to every call.
                    while (currentCount < totalCount)
                    {

                        if (repo.initData(paraNode.OuterXml, rtts, ref insertRcIds, ref modifyRcIds, ref createRcIds, 1000, userId))
                        {
                            currentCount += 1000;
                        }
                        else
                        {
                            pushErr_(repo.ErrNumber, string.Format(strErrFmt_, "InitData", db, rtId, repo.ErrDescription));
                            return false;
                        }
                    }
                    #endregion

                    // Runs once after every record is built.
                    if (!repo.InitMaxAutoId(rtId))
                    {
                        pushErr_(repo.ErrNumber, string.Format(strErrFmt_, "InitData", db, rtId, repo.ErrDescription));
                        return false;
                    }

                    // Newly created records are always re-saved; modified ones are re-saved only
                    // when needResave is set; ReSave writes its errors into the same fields.
                    if (!string.IsNullOrEmpty(createRcIds) &&
                        !ReSave(db, createRcIds, userId, appId))
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(modifyRcIds))
                    {
                        if (needResave)
                        {
                            if (!ReSave(db, modifyRcIds, userId, appId))
                            {
                                return false;
                            }
                        }
                    }
                }
                #endregion

                return true;
            }
            catch (Exception e)
            {
                // a statement of a batch that throws leaves its transaction open
                if (repo != null && repo.dba.inTrans)
                {
                    // Undoes the chunk whose statement threw, so the connection is not left
                    // mid-transaction.
                    repo.dba.RollbackTrans();
                }
                pushErr_(-124, e.Message);
                return false;
            }
        }

        /// <summary>根据给定的数据生成InitDataModel</summary>
        /// <param name="rtts">目标单据下所有表定义</param>
        /// <param name="rootNode">传入参数的根节点</param>
        /// <returns></returns>
        private ESWebBook.InitDataModel GetInitData(ESRtTables rtts, System.Xml.XmlElement rootNode)
        {
            ESWebBook.InitDataModel init = new ESWebBook.InitDataModel();
            System.Xml.XmlElement paraNode = (System.Xml.XmlElement)rootNode.SelectSingleNode("para");

            //获取主表配置
            ESRtTable mt = rtts.Item(Pubfunc.getNodeAttr(paraNode, "mt", ""));
            init.MainTblId = mt.Id;

            #region 解析字段关联
            // Each para child names a sub-table, and each of its children pairs a main field (pk)
            // with a sub field (fk); a sub-table listed twice makes Rels.Add throw.
            foreach (System.Xml.XmlElement p in paraNode)
            {
                ESRtTable st = rtts.Item(Pubfunc.getNodeAttr(p, "name", ""));
                List<ESWebBook.InitDataRelModel> rels = new List<InitDataRelModel>();
                foreach (System.Xml.XmlElement x in p)
                {
                    string mainFld = mt.Fields.Item(Pubfunc.getNodeAttr(x, "pk", "")).Name;
                    string subFld = st.Fields.Item(Pubfunc.getNodeAttr(x, "fk", "")).Name;
                    rels.Add(new InitDataRelModel() { MainFld = mainFld, SubFld = subFld });
                }
                init.Rels.Add(st.Id, rels);
            }
            #endregion

            // Each child of datas is one table, picked by rttId, whose children are rows made of
            // cells with id and v attributes.
            System.Xml.XmlElement datas = (System.Xml.XmlElement)rootNode.SelectSingleNode("datas");
            foreach (System.Xml.XmlElement tbl in datas.ChildNodes)
            {
                #region 遍历表
                int tid = Pubfunc.getNodeAttr(tbl, "rttId", 0);
                ESRtTable t = rtts.ItemById(tid);
                DataTable dtTbl = new DataTable();
                dtTbl.TableName = t.Name;
                foreach (System.Xml.XmlElement row in tbl.ChildNodes)
                {
                    #region 遍历行
                    // Columns come from the first row's cells, so a later row with a field missing
                    // from the first row fails when that cell is assigned.
                    if (dtTbl.Columns.Count == 0)
                    {
                        foreach (System.Xml.XmlElement cul in row.ChildNodes)
                        {
                            // The first character of id is dropped and the rest parsed, e.g. "x12"
                            // gives field 12.
                            int fldId = int.Parse(Pubfunc.getNodeAttr(cul, "id", "").Substring(1));
                            ESRtField f = t.Fields.ItemById(fldId);
                            dtTbl.Columns.Add(string.IsNullOrEmpty(f.Alias) ? f.Name : f.Alias);
                        }
                    }
                    DataRow drRow = dtTbl.NewRow();
                    foreach (System.Xml.XmlElement cul in row.ChildNodes)
                    {
                        int fldId = int.Parse(Pubfunc.getNodeAttr(cul, "id", "").Substring(1));
                        ESRtField f = t.Fields.ItemById(fldId);
                        object dv = Pubfunc.getNodeAttr(cul, "v", "");

                        //excel中的日期格式需要特别处理
                        if (f.BaseType == CESEnum_BaseType.esTypeDate)
                        {
                            double vv = 0;
                            // A purely numeric value is read as an OLE Automation date serial,
                            // whole part days and fraction time of day, and stored as that date's
                            // string; other text is kept as given.
                            if (System.Text.RegularExpressions.Regex.IsMatch(dv.ToString(), @"^\d+(\.)?(\d+)?$") && double.TryParse(dv.ToString(), out vv))
                            {
                                DateTime v = DateTime.FromOADate(vv);
                                dv = v.ToString();
                            }
                        }
                        else if (f.BaseType == CESEnum_BaseType.esTypeNum)
                        {
                            // Empty numeric cells become 0 so the staged double column always gets
                            // a number.
                            if (dv == null || string.IsNullOrEmpty(dv.ToString()))
                            {
                                dv = 0;
                            }
                        }
                        drRow[string.IsNullOrEmpty(f.Alias) ? f.Name : f.Alias] = dv;
                    }
                    dtTbl.Rows.Add(drRow);
                    #endregion
                }
                // Keyed by rttId; the same rttId appearing twice makes Add throw.
                init.Tables.Add(tid, dtTbl);
                #endregion
            }
            return init;
        }

        /// <summary>
        /// One join pair, with field names taken from the sub-table and main table definitions.
        /// </summary>
        public class InitDataRelModel
        {
            public string SubFld { get; set; }
            public string MainFld { get; set; }
        }

        /// <summary>
        /// Parsed import: rows per table id, the main table id, and the join pairs per sub-table
        /// id.
        /// </summary>
        public class InitDataModel
        {
            public InitDataModel()
            {
                Tables = new Dictionary<int, DataTable>();
                Rels = new Dictionary<int, List<InitDataRelModel>>();
            }
            public Dictionary<int, DataTable> Tables { get; set; }
            public int MainTblId { get; set; }
            public Dictionary<int, List<InitDataRelModel>> Rels { get; set; }
        }

        /// <summary>定义临时表,注意需要在sqlserver db下运行</summary>
        /// <param name="tabName"></param>
        /// <param name="flds"></param>
        /// <returns></returns>
        BOTable _tempTableDef(string tabName, IEnumerable<ESRtField> flds, ref string createSql)
        {
            // The BOTable binding and the create statement list the same fields in the same order,
            // with ExcelServerRn last in both.
            StringBuilder sb = new StringBuilder();
            BOTable tab = new BOTable();
            tab.SetTableName(String.Format("[#{0}]", tabName), "", "", "", "");
            foreach (ESRtField f in flds)
            {
                string fld = f.Name;
                // Only the BOTable binding uses this mapping: dates become DateTime, numbers
                // Double, everything else text; the create statement takes each field's InnerType
                // instead.
                ESDataTypes dt = ESDataTypes.esText;
                if (f.BaseType == CESEnum_BaseType.esTypeDate)
                {
                    dt = ESDataTypes.esDateTime;
                }
                if (f.BaseType == CESEnum_BaseType.esTypeNum)
                {
                    dt = ESDataTypes.esDouble;
                }
                tab.AddField(fld, dt, "", "", 0, f.IsPk, CESEnum_SysId.SYS_ID_NONE, false, "", "", 0,
                    false, true, "", 0, "", "", false, false, true, true, "", false, false);

                sb.Append(fld).Append(" ").Append(f.InnerType).Append(",");
            }
            // The row-number column is the one InitData fills with i + 1 per staged row.
            tab.AddField("ExcelServerRn", ESDataTypes.esInt, "", "", 0);
            sb.Append("ExcelServerRn int");

            createSql = String.Format("create table [#{0}] ({1})", tabName, sb.ToString());
            return tab;
        }

        /// <summary>
        /// ignoreChar is a comma list; CHAR(10) and CHAR(32), in any case, remove line feeds and
        /// spaces, and any other entry is removed literally, e.g. "char(10),-" turns "a-b\nc" into
        /// "abc".
        /// </summary>
        void IgnoreChar(string ignoreChar, ref object v)
        {
            // Null or empty values, or an empty list, leave v unchanged.
            if (string.IsNullOrEmpty(ignoreChar))
            {
                return;
            }
            if (v == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(v.ToString()))
            {
                return;
            }
            // Splitting on commas means a comma itself can never be listed for removal.
            var chars = ignoreChar.Split(new char[] { ',' });
            foreach (var c in chars)
            {
                if (c.ToUpper() == "CHAR(10)")
                {
                    v = v.ToString().Replace("\n", "");
                }
                else if (c.ToUpper() == "CHAR(32)")
                {
                    v = v.ToString().Replace(" ", "");
                }
                else
                {
                    v = v.ToString().Replace(c, "");
                }
            }
        }
        #endregion


        #region conn 连接数据库
        /// <summary>给BookOpen用的，用于报表连接</summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool conn(string server, int port)
        {
            try
            {
                // Replaces st with a state built before any login; localDba is not rebuilt here.
                this.st = DBHelper.GetConnBeforeLogin(server, port, "", "");
                st.loginInfo.appNo = 3;
                // Work files go to a Temp folder under the application's base directory.
                st.loginInfo.workDir = AppDomain.CurrentDomain.BaseDirectory + "Temp";
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM failures keep their own error code and are prefixed with the failing type
                // and method; any other failure is reported as -64.
                pushErr_(ex.ErrorCode, ex.TargetSite.DeclaringType.FullName + '.' + ex.TargetSite.Name + ": " + ex.Message);
                return false;
            }
            catch (Exception e)
            {
                pushErr_(-64, e.Message);
                return false;
            }
            return true;

        }
        #endregion
    }
}
