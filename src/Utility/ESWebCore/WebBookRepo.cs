/*
 * Holds the state of one case book for the web layer: its book info, cell data, template XML
 * roots, table definitions, rules and local database accessors. CaseOpen and CaseNew rebuild that
 * state. Each gets record and work-item details through cESM, loads the template design and starts
 * an empty XlBookData. Each then reads workflow task flags, applies carried-over data, builds and
 * processes the template XML, loads tables, runs open-time rules and attaches combo and
 * form-control data. The session constructor restores the same state from a SessionCaseBook.
 * CaseSave checks checkout, writes signatures and a temporary record file, saves through cESM,
 * then updates the shared-document stack and checks the record back in.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GarsaLio.Models;
using Newtonsoft.Json;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// 此类是一个开始装载数据的轻体类. 支持 XlBook, HtmlBook等基础类的装载.
    /// </summary>
    public partial class WebBookRepo : ESBaseObj
    {
        //ESConst
        private const int kDpi = 96;
        /// <summary>
        /// Screen pixels per inch over typographic points per inch; at this ratio a 12 pt length
        /// corresponds to 12 * 96 / 72 = 16 px.
        /// </summary>
        private const int kPtPerInch = 72;
        
        /// <summary>
        /// Book-level flags and identifiers (RcId, RtId, kk, WiId and others); CaseOpen and CaseNew
        /// replace this object, and CaseSave reads and updates it.
        /// </summary>
        public CaseBookInfo thisBook;
        private const int cstRows = 0;
        private const int cstCols = 0;
        private const string cstHeaderHeight = "22px";
        private const string cstHeaderWidth = "38px";

        /// <summary>
        /// Cell grid, sheets and style tables sent to the page; CaseOpen and CaseNew assign a new
        /// instance with empty collections.
        /// </summary>
        public GarsaLio.Models.XlBookData m_oXlBookData;

        private cTmp m_oTmp;
        public ESCalculator moCalculator;
        private ESRtTables m_oESTabs;
        private XlTables m_oTabs;

        private cRules m_oRule = new cRules();   //过滤功能与规则无关行为
        private cRuleQrys m_oRuleQrys;
        private cRules m_oRuleUpds;

        internal CESTypeConnState m_conn;
        private const int cstWidthExcursion = 0;
        private const int cstHeightExcursion = 0;
        internal System.Xml.XmlElement moBkRoot;
        internal System.Xml.XmlElement moTsNode;
        internal System.Xml.XmlElement moWebContentRoot;
        internal System.Xml.XmlElement moCsRoot;

        internal System.Xml.XmlElement moCssRoot;

        internal System.Xml.XmlElement moTpRoot;
        /// <summary>
        /// CaseOpen and CaseNew point this at the same element object as moTpRoot; the session
        /// constructor loads it from its own XML string. CaseSave builds the temporary record file
        /// from it.
        /// </summary>
        internal System.Xml.XmlElement moTpRoot_old;

        private System.Xml.XmlElement moOptions = null;
        private System.Xml.XmlElement moChartsRoot = null;
        private System.Xml.XmlElement moStsRoot = null;
        private System.Xml.XmlElement moAutoFilter = null;
        private Dictionary<string, string> m_hBarcodeTabs = new Dictionary<string, string>();

        private List<object> chartList = new List<object>();

        private System.Resources.ResourceManager mRm = Resources.res.ResourceManager;

        private IDBAccessor m_oLocalDba;
        public ESFormat moFormat;
        public ESFormat moIfFormat;
        private IPushResult m_oPushResult;
        /// <summary>
        /// Stays null until the session constructor is asked to cache changed cells or
        /// SetPushResult runs.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> mhResult;
        public Dictionary<string, ESWebFormula> m_hFormulaCells = new Dictionary<string, ESWebFormula>();
        public ESWebAllFormula m_hAllFormula = new ESWebAllFormula();
        private ESSignRcInfos m_oSignRcs;
        private bool m_bExpended = false;
        private CESType_FillProp m_oFillProp;

        /// <summary>
        /// 保存时改动此值
        /// </summary>
        public string m_sFldsHasAuth;
        /// <summary>
        /// 共享数据区更新堆栈
        /// </summary>
        public ESShareDocUpdStack m_oESShareDocUpdStack;
        /// <summary>
        /// 数据打开时间
        /// </summary>
        public DateTime m_dOpenTime;

        public string TpXml
        {
            // Dereferences moTpRoot directly, so reading it before a template root has been set
            // throws.
            get { return moTpRoot.OuterXml; }
        }
        public string TpXml_old
        {
            // Throws when moTpRoot_old is null, which is the case after the session constructor if
            // the book had no old template XML.
            get { return moTpRoot_old.OuterXml; }
        }
        internal XlTables xlTables
        {
            // Same field as Tabs; two names for one reference.
            get { return m_oTabs; }
        }
        internal ESRtTables rtTables
        {
            get { return m_oESTabs; }
        }
        public XlTables Tabs
        {
            get { return m_oTabs; }
        }

        internal cRuleQrys RuleQrys { get { return m_oRuleQrys; } }

        public System.Xml.XmlElement BkRoot { get { return moBkRoot; } }

        public System.Xml.XmlElement GetTpRoot() { return moTpRoot; }
        public System.Xml.XmlElement GetTsNode() { return moTsNode; }

        public ESRtTables EsTables { get { return this.m_oESTabs; } }
        public CaseBookInfo GetBookProp { get { return this.thisBook; } }

        private IDBAccessor _localDba;
        /// <summary>
        /// Created on first read and then cached. It is separate from m_oLocalDba, which Init
        /// creates with the same local key; MakeUpdStackPicsForShareDoc queries through this one,
        /// while CaseOpen and CaseNew use m_oLocalDba.
        /// </summary>
        internal IDBAccessor localDba
        {
            get
            {
                if (this._localDba == null)
                {
                    this._localDba = DBHelper.CreateDba2Local(Util.localDbKey(m_conn), "");
                }
                return _localDba;
            }
        }


        XlCaseBook _moBaseBook;
        /// <summary>
        /// Built once, on first access, from the references held at that moment. If m_oXlBookData,
        /// thisBook, m_oTabs or moCalculator are later assigned new objects, the cached base book
        /// keeps the earlier ones.
        /// </summary>
        internal XlCaseBook moBaseBook
        {
            get
            {
                if (this._moBaseBook == null)
                {
                    this._moBaseBook = new XlCaseBook();
                    this._moBaseBook.m_oXlBookData = this.m_oXlBookData;
                    this._moBaseBook.thisBook = this.thisBook;
                    this._moBaseBook.m_oTabs = this.Tabs;
                    this._moBaseBook.m_oDba = this.localDba;
                    this._moBaseBook.moCalculator = this.moCalculator;

                }
                return _moBaseBook;
            }
        }

        /// <summary>
        /// Shares one push-result sink between this repo and its calculator and resets mhResult to
        /// an empty dictionary; moCalculator must already be set.
        /// </summary>
        internal void SetPushResult(IPushResult result)
        {
            m_oPushResult = result;
            moCalculator.m_oPushResult = result;
            this.mhResult = new Dictionary<string, Dictionary<string, object>>();
        }

        /// <summary>
        /// Only sets the connection and default push result and local accessor; book data comes
        /// later from CaseOpen or CaseNew.
        /// </summary>
        public WebBookRepo(CESTypeConnState conn)
        {
            this.Init(conn);
        }

        /// <summary>
        /// Restores a book kept in the session instead of reopening it through cESM.
        /// </summary>
        public WebBookRepo(CESTypeConnState conn, SessionCaseBook sessionBk, bool pCacheCellsChanged = false)
        {
            this.Init(conn);
            this.thisBook = sessionBk.bookInfo;
            this.m_oXlBookData = sessionBk.xlBookData;
            this.m_oTabs = sessionBk.xlTables;
            ESRtTableRepo rt = new ESRtTableRepo();
            rt.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            // Runtime tables are read from the local database for the book's RtId through a
            // freshly created local accessor.
            this.m_oESTabs = rt.GetAll_Local(this.thisBook.RtId, DBHelper.CreateDba2Local(Util.localDbKey(this.m_conn), ""));//服务器端这边已经处理了工作表保护问题
            // When changed cells are to be cached, the push result that Init created is replaced
            // and an empty result map is prepared.
            if (pCacheCellsChanged)
            {
                this.mhResult = new Dictionary<string, Dictionary<string, object>>();
                this.m_oPushResult = new GarsaLioPushResult();
            }

            // The old template is parsed only when the current one exists; otherwise moTpRoot_old
            // stays null.
            if (!string.IsNullOrEmpty(this.thisBook.TpXml))
            {
                this.LoadTpRoot(this.thisBook.TpXml);
                if (!string.IsNullOrEmpty(this.thisBook.TpXml_old))
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(this.thisBook.TpXml_old);
                    this.moTpRoot_old = doc.DocumentElement;
                }
            }
        }

        /// <summary>
        /// Called by both constructors. m_oLocalDba and the push result are ready before any other
        /// member runs.
        /// </summary>
        private void Init(CESTypeConnState conn)
        {
            this.m_oPushResult = new GarsaLioPushResult();
            this.m_conn = conn;
            this.m_oLocalDba = DBHelper.CreateDba2Local(Util.localDbKey(m_conn), "");

        }

        /// <summary>
        /// Returns false with errMsg for checked failures; a failed check-in at the end throws
        /// instead. The order matters: checkout check, signatures, temporary file, server save,
        /// then share-doc and check-in steps.
        /// </summary>
        public bool CaseSave(bool saveTempWi, string sNextWfts, ref string openIds, ref string savePrompt, int hidMbHasNextTask, ref string errMsg, int userId = 0, string location = "", cTmp cTmp = null, bool keepTmpCheckout = false, CLDBCommon.DBAgent dbAgent = null, ESShareDocUpdStack updStack = null, string picNamesForShareDoc = "", string linkNamesForShareDoc = "")
        {
            cESM oConn;

            oConn = new cESM();
            oConn.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));


            bool bCheckout = false;
            // The checkout check is skipped for new books, shared-document books and books without
            // a work item id; otherwise the session must hold the checkout.
            if (!this.thisBook.IsNew && !this.thisBook.EnableShareDoc && !string.IsNullOrEmpty(this.thisBook.WiId))
            {
                if (!oConn.CheckoutState(thisBook.RcId, thisBook.WiId, m_conn.loginInfo.sesId, ref bCheckout))
                {
                    errMsg = oConn.ErrDescription;
                    return false;
                }
                if (!(bCheckout))
                {
                    errMsg = this.mRm.GetString("R84099");
                    return false;
                }
            }

            string sChangedFlds = "";
            // Next-task ids are passed on only when hidMbHasNextTask is 1; any other value clears
            // them.
            sNextWfts = (hidMbHasNextTask == 1) ? sNextWfts : "";

            string sCurrWfts = "";

            string tmpFile = "";

            // Signatures are saved before anything is written, so a failure here leaves no
            // temporary file behind.
            if (!this.SaveSign())
            {
                errMsg = mRm.GetString("R84215");
                return false;
            }
            // Work directory and kk joined with a backslash; the same path is removed on each
            // later failure and on success.
            string tmpPath = this.m_conn.loginInfo.workDir + "\\" + this.thisBook.kk;
            string tErr;

            // Final saves of non-WPS books build the record file from the old template root; a
            // non-empty tErr means failure.
            if ((!saveTempWi) && (!this.thisBook.isWps))
            {
                tErr = "";
                tmpFile = CreateRcFile(moTpRoot_old, tmpPath, true, ref tErr, "", cTmp);
                if (!string.IsNullOrEmpty(tErr))
                {
                    this.DeleteRcFile(tmpPath);
                    errMsg = tErr;
                    return false;
                }
            }
            if ((!saveTempWi) && (this.thisBook.isWps))
            {
                // WPS books use a file named kk plus an underscore, for example kk "ab" and
                // XlsFilePath "x.xlsx" gives "ab_" renamed to "ab_.xlsx". If that file is absent,
                // tmpFile stays empty.
                string filePath_ = m_conn.loginInfo.workDir + "\\" + thisBook.kk + "_";
                if (System.IO.File.Exists(filePath_))
                {
                    tmpFile = filePath_ + System.IO.Path.GetExtension(this.thisBook.XlsFilePath);
                    System.IO.File.Copy(filePath_, tmpFile, true);
                    System.IO.File.Delete(filePath_);
                }
            }

            string sUpdRuleDone = "";
            string msg = "";
            //先做这一步，如果成功进行下一步
            if (!oConn.CaseSave(thisBook.kk, thisBook.RtId, thisBook.RcId, ref sChangedFlds, ref savePrompt, ref openIds, ref sCurrWfts, ref msg, ref sUpdRuleDone,
                thisBook.IsNew, thisBook.WiId, thisBook.wftId, thisBook.wftName, saveTempWi, userId, sNextWfts, thisBook.bWiIsReadOnly, tmpFile, location, false,dbAgent,updStack))
            {
                // Server save failed: the temporary file is removed and the connection's error
                // text returned.
                this.DeleteRcFile(tmpPath);
                errMsg = oConn.ErrDescription;
                return false;
            }
            // A non-empty list from the server save is re-saved through ESWebBook with mode 1 for
            // the current app.
            if (!string.IsNullOrEmpty(sUpdRuleDone))
            {
                ESWebBook oWebBook = new ESWebBook();
                oWebBook.connect(this.m_conn);
                oWebBook.ReSave(m_conn.db, sUpdRuleDone, 1, this.m_conn.loginInfo.appId);
            }
            // Stored before the next call, which returns at once when this stack is null.
            this.m_oESShareDocUpdStack = updStack;

            this.MakeUpdStackPicsForShareDoc(picNamesForShareDoc,linkNamesForShareDoc);
            // Both values are seeded with local time and then overwritten by GetSysDate through
            // ref; the start time becomes the new open time.
            DateTime openTime = DateTime.Today;
            DateTime startTime = DateTime.Now;
            DBHelper.GetSysDate(DBHelper.CreateDba(m_conn, ""), ref openTime, ref startTime);
            this.m_dOpenTime = startTime;
            // The shared document is updated only when sharing is on and at least one picture or
            // link name was given.
            if (thisBook.EnableShareDoc)
            {
                if(!string.IsNullOrEmpty(picNamesForShareDoc) || !string.IsNullOrEmpty(linkNamesForShareDoc))
                {
                    ESShareDocRepo oRepo = new ESShareDocRepo();
                    oRepo.Connect(m_conn, "", "", "");
                    oRepo.Update(this.m_oESShareDocUpdStack);//不应该使用dbagent(暂时)
                }
            }

            // Clearing IsNew makes a later save go through the checkout check.
            if (this.thisBook.IsNew) this.thisBook.IsNew = false;
            this.DeleteRcFile(tmpPath);
            // Changed fields returned by the save are pushed back into the cell data, except for
            // WPS books.
            if ((!String.IsNullOrEmpty(sChangedFlds)) && !(this.thisBook.isWps))
            {
                showDataOnFlds(sChangedFlds, false, true, true, false, false);
            }
            if (!saveTempWi)
            {
                // Final save: a held work item is checked in, and failure throws an Exception with
                // the connection's error text. The current work item id is then appended to the
                // comma list before messages are sent.
                if (!String.IsNullOrEmpty(this.thisBook.WiId) && !oConn.CheckIn(this.thisBook.RcId, this.thisBook.WiId, false, true))
                {
                    throw new Exception(oConn.ErrDescription);
                }
                Pubfunc.f_appItemToList(this.thisBook.WiId, ref sCurrWfts, ",", false);
                GarsaLio.Utility.Im.ImMsg.SendWiMsg2ESServer(this.m_conn, sCurrWfts);
            }
            else if (keepTmpCheckout)
            {
                // A temporary save that keeps its checkout checks the record out again; RcId and
                // WiId are passed by ref and may be updated.
                DateTime aclTime = DateTime.Now;
                
                if (!oConn.CheckOut(ref aclTime, false, ref this.thisBook.RcId , ref this.thisBook.WiId, false))
                {
                    errMsg = oConn.ErrDescription;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds picture and link rows to the shared-document update stack as JSON. The existing
        /// JSON list is read, one PIC or LNK entry is appended per matching local row, and the list
        /// is written back.
        /// </summary>
        private void MakeUpdStackPicsForShareDoc(string picNamesForShareDoc, string linkNamesForShareDoc)
        {
            if (this.m_oESShareDocUpdStack == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(picNamesForShareDoc) && string.IsNullOrEmpty(linkNamesForShareDoc))
            {
                return;
            }
            cESRecordset _recordData;
            cESParams oParafilt;
            List<tUpdInfo> tUpdInfoList = new List<tUpdInfo>();
            string sUpdStack = this.m_oESShareDocUpdStack.UpdStack;
            if (!string.IsNullOrEmpty(sUpdStack))
            {
                // An empty stack starts from an empty list.
                tUpdInfoList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<tUpdInfo>>(sUpdStack);
            }
            if (!string.IsNullOrEmpty(picNamesForShareDoc))
            {
                oParafilt = new cESParams();
                DBHelper.SetCol(ref oParafilt, "kk", this.thisBook.kk, ESDataTypes.CHAR, false, null, false);
                if (picNamesForShareDoc.Contains(","))
                {
                    // A comma list becomes an SQL IN list after single quotes are doubled, for
                    // example a,b'c becomes ('a','b''c'); a single name is matched by equality.
                    picNamesForShareDoc = "('" + picNamesForShareDoc.Replace("'", "''").Replace(",", "','") + "')";
                    DBHelper.SetCol(ref oParafilt, "name", picNamesForShareDoc, ESDataTypes.CHAR, false, " in ", true);
                }
                else
                {
                    DBHelper.SetCol(ref oParafilt, "name", picNamesForShareDoc, ESDataTypes.CHAR, false, null, false);
                }
                _recordData = (cESRecordset)(localDba.SelectTable("case_pic", "no,rtfId,sh,r,c", oParafilt, null, null, null));
                while (!_recordData.eof)
                {
                    var rng = new XlRng();
                    // Row, column and sheet default to 1 when missing; the -1 end row and column
                    // leave a single-cell range.
                    rng.SetRng(_recordData.GetInt32("r", 1), _recordData.GetInt32("c", 1), -1, -1, _recordData.GetInt32("sh", 1));

                    object[,] val = new object[1, 1];
                    val[0, 0] = _recordData.GetString("no", "");
                    tUpdInfoList.Add(new tUpdInfo
                    {
                        Rng = rng,
                        Bt = CESEnum_BaseType.PIC,
                        Val = val,
                        fId = _recordData.GetInt32("rtfId", 0),
                        Lock = thisBook.LockSyncData || Util.GetCell(this.m_oXlBookData.cells, rng.sheetIdx, rng.r1, rng.c1).s == "-1"
                    });
                    _recordData.MoveNext();
                }
            }
            if (!string.IsNullOrEmpty(linkNamesForShareDoc))
            {
                oParafilt = new cESParams();
                DBHelper.SetCol(ref oParafilt, "kk", this.thisBook.kk, ESDataTypes.CHAR, false, null, false);
                if (linkNamesForShareDoc.Contains(","))
                {
                    linkNamesForShareDoc = "('" + linkNamesForShareDoc.Replace("'", "''").Replace(",", "','") + "')";
                    // Links are keyed by rtfId, row and column joined with underscores, for
                    // example rtfId 5, row 3, column 2 gives "5_3_2".
                    DBHelper.SetCol(ref oParafilt, "[rtfId]||'_'||[r]||'_'||[c]", linkNamesForShareDoc, ESDataTypes.CHAR, false, " in ", true);
                }
                else
                {
                    DBHelper.SetCol(ref oParafilt, "[rtfId]||'_'||[r]||'_'||[c]", linkNamesForShareDoc, ESDataTypes.CHAR, false, null, false);
                }
                var _recordLinkData = (cESRecordset)(localDba.SelectTable("case_link", "no,rtfId,sh,r,c", oParafilt, null, null, null));
                while (!_recordLinkData.eof)
                {
                    var rng = new XlRng();
                    rng.SetRng(_recordLinkData.GetInt32("r", 1), _recordLinkData.GetInt32("c", 1), -1, -1, _recordLinkData.GetInt32("sh", 1));

                    object[,] val = new object[1, 1];
                    val[0, 0] = _recordLinkData.GetString("no", "");
                    tUpdInfoList.Add(new tUpdInfo
                    {
                        Rng = rng,
                        Bt = CESEnum_BaseType.LNK,
                        Val = val,
                        fId = _recordLinkData.GetInt32("rtfId", 0),
                        Lock = thisBook.LockSyncData || Util.GetCell(this.m_oXlBookData.cells, rng.sheetIdx, rng.r1, rng.c1).s == "-1"
                    });
                    _recordLinkData.MoveNext();
                }
            }
            // Written back even when no rows matched, re-serializing the list read above.
            this.m_oESShareDocUpdStack.UpdStack = JsonConvert.SerializeObject(tUpdInfoList);
        }

        /// <summary>
        /// Applies only to books with a work item that are not read-only; returns false only when
        /// the workflow repo reports an error, with m_err set. It only switches flags on and never
        /// clears one.
        /// </summary>
        private bool GetWiTaskInfo_(ref CaseBookInfo thisBook)
        {
            if (!string.IsNullOrWhiteSpace(thisBook.WiId) && !thisBook.IsReadOnly)
            {
                cWorkflowRepo oWft = new cWorkflowRepo();
                oWft.Connect(this.m_oLocalDba);
                cWfTask oTask = oWft.GetOneTask(thisBook.wftId, false);
                if (oWft.ErrNumber != 0) { m_err = oWft.ErrInfo; return false; }
                // Temporary saving is allowed unless the task is a team task.
                if (!(oTask.Flag == CESEnum_wftaskCoManner.Team)) thisBook.CanSaveTempWi = true;
                if (oTask.NoTempSave) thisBook.NoTempSave = true;
                // Returning the work item requires an existing book, a returnable task and a step
                // that is not the first.
                if (!(thisBook.IsNew) && oTask.CanReturn && thisBook.isFirst != CESEnum_isFirst.FIRST)
                {
                    thisBook.CanUntreadWi = true;
                }
                if (!(thisBook.IsNew))
                {
                    thisBook.IsNewWi = !(thisBook.WiIsTempSaved);
                }
                if (oTask.SaveCaption.Length > 0) thisBook.BtnSaveCaption = oTask.SaveCaption;
            }
            return true;
        }

        /// <summary>
        /// The checks run in order, so a book that is both read-only and new gets the view caption,
        /// and query-only applies only to books that are neither.
        /// </summary>
        private string GetCaption_(string tmpName)
        {
            if (thisBook.IsReadOnly) return VBFuncs.GetString(mRm, "R80404", "查看") + ": " + tmpName;
            else if (thisBook.IsNew) return VBFuncs.GetString(mRm, "R80755", "填报: ") + tmpName;
            else if (thisBook.QryOnly) return VBFuncs.GetString(mRm, "R80366", "查询: ") + tmpName;
            else return VBFuncs.GetString(mRm, "R80257", "编辑") + ": " + tmpName;
        }
        /// <summary>
        /// Returns false with m_err when marking or opening fails. Later steps read thisBook and
        /// m_oTmp, so they cannot be reordered ahead of the calls that fill them.
        /// </summary>
        public bool CaseOpen(string rcId, string wiId = "", bool onlyShowCompletedFlds = false, string lastKK = "", Dictionary<string, System.Collections.ArrayList> TransPara = null, bool IsReadOnly = true, bool isLink = false, bool isNotice = false,
            bool getFile = false, string localPath = "", bool ignoreNfsErr = false, bool forExport = false, cESM esm = null, bool enableShareDoc = false)
        {
            string lockFlds, hideFlds, changedFlds;

            cOpenResult objOpenRe = new cOpenResult();

            cESM oConn;
            // A caller-supplied cESM is reused; otherwise a new one connects with the local key.
            if (esm != null)
            {
                oConn = esm;
            }
            else
            {
                oConn = new cESM();
                oConn.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            }

            bool bPreMarked = false;
            if (!oConn.MarkOpen(rcId, wiId, IsReadOnly, ref bPreMarked))
            {
                this.m_err = oConn.ErrInfo;
                return false;
            }

            // A WPS login gives an invisible book that is handled as WPS, unless it is opened for
            // export.
            thisBook = new CaseBookInfo(){RcId= rcId, WiId= wiId, IsReadOnly= IsReadOnly, IsNotice = isNotice , IsLink=isLink, IsNew= false, Visible = (m_conn.loginInfo.loginType == CESEnum_LoginType.WPS ? false : true) , isWps = (m_conn.loginInfo.loginType == CESEnum_LoginType.WPS && !forExport)};
            
            if (isLink) if (TransPara != null) thisBook.hasTransData = true;

            // On failure the file-storage error is kept on the book so the caller can show it.
            if (!oConn.CaseOpen(ref objOpenRe, rcId, thisBook.IsReadOnly, thisBook.WiId, thisBook.IsNotice || thisBook.IsLink, onlyShowCompletedFlds, getFile, localPath, false, ignoreNfsErr, enableShareDoc, false))
            {
                thisBook.NfsErr = objOpenRe.nfsErr;
                this.m_err = oConn.ErrInfo;
                return false;
            }
            thisBook.RtId = objOpenRe.rtId;
            thisBook.kk = objOpenRe.kk;
            thisBook.wftId = objOpenRe.wftId; thisBook.wftName = objOpenRe.wftName; thisBook.piId = objOpenRe.piId;
            lockFlds = objOpenRe.lockFlds;
            hideFlds = objOpenRe.hideFlds;
            thisBook.WiIsTempSaved = objOpenRe.wiIsTempSaved;
            thisBook.isFirst = objOpenRe.isFirst;
            thisBook.bLogoutAfterCommit = objOpenRe.logoutAfterCommit;
            thisBook.bSaveRetData = objOpenRe.saveRetData;
            thisBook.bWiIsReadOnly = objOpenRe.taskReadOnly;
            thisBook.XlsFilePath = objOpenRe.fileName;
            thisBook.CaseLocked = objOpenRe.locked;
            changedFlds = objOpenRe.changedFlds;
            this.m_dOpenTime = objOpenRe.openTime;

            // The next lines read m_oTmp.RtName, so m_oTmp has to be set once this call succeeds.
            if (!GetTmpDesignInfo(false, null)) return false;
            this.m_oXlBookData = new GarsaLio.Models.XlBookData();
            this.m_oXlBookData.kk = thisBook.kk;
            this.m_oXlBookData.tmpName = this.m_oTmp.RtName;
            this.m_oXlBookData.caption = this.GetCaption_(this.m_oTmp.RtName);
            this.m_oXlBookData.cells = new List<List<List<cell>>>();
            this.m_oXlBookData.sheets = new List<sheet>();
            this.m_oXlBookData.cssLst = new Dictionary<string ,cssXl>();
            this.m_oXlBookData.cssFonts = new Dictionary<string, cssfont>();
            this.m_oXlBookData.cssBorders = new Dictionary<string, cssborder>();

            if (!this.GetWiTaskInfo_(ref thisBook))
            {
                return false;
            }

            bool bNoClearDetail = false;

            // May add fields to changedFlds. From here IsNew is false, so only the transfer-data
            // part can run.
            ProcTransData_(ref changedFlds, thisBook.RtId, lastKK, ref bNoClearDetail, TransPara);

            System.Collections.Generic.Dictionary<int, string> hArrvFlds_ = new System.Collections.Generic.Dictionary<int, string>();

            // Template XML is built and processed only for non-WPS books; moTpRoot_old then refers
            // to the same element object as moTpRoot, not a copy.
            if (!thisBook.isWps)
            {
                if (!this.MakeTpRoot_(ref moTpRoot, hArrvFlds_))
                {
                    return false;
                }
                moTpRoot_old = this.moTpRoot;

                XmlElement rootForPagingForm = null;
                if (thisBook.Visible)
                {
                    ProcView_(ref rootForPagingForm, bNoClearDetail, lockFlds, hideFlds);
                }
                thisBook.TpXml = this.TpXml;
                thisBook.TpXml_old = this.TpXml_old;
                // Json.NET marks attributes with an @ prefix; removing it turns {"@id":"1"} into
                // {"id":"1"}.
                thisBook.StsXmlToJson = Newtonsoft.Json.JsonConvert.SerializeXmlNode(moStsRoot).Replace("\"@", "\"");
            }
            GetTables();//会有额外对CaseBook.moTpRoot重置 谨慎
            // Runs only on open; CaseNew has no matching step.
            this.GetAutoSaveFillRtfValFromLocal();
            if (!thisBook.isWps)
            {
                // Opening passes an empty changed-field list here, while CaseNew passes
                // changedFlds.
                MakeArrv(hArrvFlds_, "");
                XmlElement tsRoot = this.moTpRoot.SelectSingleNode("ts") as System.Xml.XmlElement;//可填报字段节点集
                string autoCompleteFlds = "";
                // Open-time rules fill autoCompleteFlds; when any are found, they run as
                // "PageLoad" for visible books and "autofilling" otherwise.
                Rules.GetOpenDoRule_(ref m_oRuleQrys, this.thisBook, tsRoot, ref autoCompleteFlds, changedFlds);
                if (autoCompleteFlds.Length > 0)
                    this.ApplyRules(this.thisBook.Visible ? "PageLoad" : "autofilling"
                        , new List<string>(autoCompleteFlds.Split(',')), null, -1, -1, -1, false, false);
            }
            this.InitRules_();
            this.m_oXlBookData.cboDatas = localDB.GetCboDatas(m_oLocalDba, thisBook.kk);
            // Form-control data is loaded only when the login feature level is 7 or higher.
            if (m_conn.loginInfo.feature >= 7)
            {
                this.m_oXlBookData.formControlDatas = localDB.GetFormControlDatas(m_oLocalDba, thisBook.kk);
            }

            return true;
        }
        /// <summary>
        /// Creates a record for template rtId; cESM.CaseNew fills RcId, WiId, kk and the other ids
        /// directly into thisBook through ref arguments.
        /// </summary>
        public bool CaseNew(string rtId,string lastKK= "", Dictionary<string, System.Collections.ArrayList> TransPara = null,bool isLink =false,int userId=0,
            int recentUseNum=0,bool isWps=false, cESM esm = null, cUserTmpAcl userTmpAcl = null, int wftId = 0)
        {
            cESM oConn;
            
            if (esm != null)
            {
                oConn = esm;
            }
            else
            {
                oConn = new cESM();
                oConn.Connect(this.m_conn, "", Util.localDbKey(this.m_conn));
            }

            // Unlike CaseOpen, a WPS login always marks the book as WPS, and the caller's wftId is
            // stored before the server call may replace it.
            thisBook = new CaseBookInfo(){RtId= rtId, IsLink=isLink,  Visible = (m_conn.loginInfo.loginType != CESEnum_LoginType.WPS), isWps = (m_conn.loginInfo.loginType == CESEnum_LoginType.WPS), wftId = wftId};
            if (isLink) if (TransPara != null) thisBook.hasTransData = true;

            string lockFlds = "", hideFlds = "";
            string changedFlds = "";
            if (!oConn.CaseNew(rtId, ref thisBook.XlsFilePath, ref thisBook.RcId, ref thisBook.WiId, ref thisBook.piId, ref thisBook.wftId, ref thisBook.wftName,
                ref thisBook.kk, ref lockFlds, ref hideFlds, ref changedFlds, ref thisBook.bLogoutAfterCommit,userId))
            {
                this.m_err = oConn.ErrInfo;
                return false;
            }

            // The new-record form of the template load, with the user's template access passed
            // along.
            if (!GetTmpDesignInfo(true, userTmpAcl)) return false;
            this.m_oXlBookData = new GarsaLio.Models.XlBookData();
            this.m_oXlBookData.kk = thisBook.kk;
            this.m_oXlBookData.tmpName = this.m_oTmp.RtName;
            this.m_oXlBookData.caption = this.GetCaption_(this.m_oTmp.RtName);
            this.m_oXlBookData.cells = new List<List<List<cell>>>();
            this.m_oXlBookData.sheets = new List<sheet>();
            this.m_oXlBookData.cssLst = new Dictionary<string ,cssXl>();
            this.m_oXlBookData.cssFonts = new Dictionary<string , cssfont>();
            this.m_oXlBookData.cssBorders = new Dictionary<string , cssborder>();
            
            if (!this.GetWiTaskInfo_(ref thisBook))
            {
                return false;
            }

            bool bNoClearDetail = false;

            // rtId is passed as the previous template, so continuous entry runs when lastKK names
            // a book of the same template.
            ProcTransData_(ref changedFlds, rtId, lastKK, ref bNoClearDetail, TransPara);

            System.Collections.Generic.Dictionary<int, string> hArrvFlds_ = new System.Collections.Generic.Dictionary<int, string>();

            if (!thisBook.isWps)
            {
                if (!this.MakeTpRoot_(ref moTpRoot, hArrvFlds_)) return false;
                moTpRoot_old = this.moTpRoot;

                XmlElement rootForPagingForm = null;
                if (thisBook.Visible)
                {
                    ProcView_(ref rootForPagingForm, bNoClearDetail, lockFlds, hideFlds);
                }
                thisBook.TpXml = this.TpXml;
                thisBook.TpXml_old = this.TpXml_old;
                thisBook.StsXmlToJson = Newtonsoft.Json.JsonConvert.SerializeXmlNode(moStsRoot).Replace("\"@", "\"");
            }
            
            GetTables();
            if (!thisBook.isWps)
            {
                // Changed fields from creation and carried data are passed here.
                MakeArrv(hArrvFlds_, changedFlds);
                XmlElement tsRoot = this.moTpRoot.SelectSingleNode("ts") as System.Xml.XmlElement;//可填报字段节点集
                string autoCompleteFlds = "";
                Rules.GetOpenDoRule_(ref m_oRuleQrys, this.thisBook, tsRoot, ref autoCompleteFlds, changedFlds);
                if (autoCompleteFlds.Length > 0)
                    this.ApplyRules(this.thisBook.Visible ? "PageLoad" : "autofilling"
                        , new List<string>(autoCompleteFlds.Split(',')), null, -1, -1, -1, false, false);
            }
            this.InitRules_();

            this.m_oXlBookData.cboDatas = localDB.GetCboDatas(m_oLocalDba, thisBook.kk);
            if (m_conn.loginInfo.feature >= 7)
            {
                this.m_oXlBookData.formControlDatas = localDB.GetFormControlDatas(m_oLocalDba, thisBook.kk);
            }
            // Recent-use bookkeeping runs only for a positive count and only after every other
            // step has succeeded.
            if (recentUseNum > 0) oConn.SaveURecent(m_conn.loginInfo.userId, Enum_URecType.RECENT_RT, rtId, recentUseNum);
            return true;
        }

        /// <summary>
        /// 连打
        /// </summary>
        /// <param name="lastRepref"></param>
        /// <param name="lastKK"></param>
        /// <param name="TransPara"></param>
        private void ProcTransData_(ref string changedFlds, string lastRepref, string lastKK, ref bool bNoClearDetail, System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> TransPara)
        {
            //连打
            if (!(this.thisBook.IsLink) && this.thisBook.IsNew && !string.IsNullOrWhiteSpace(lastRepref)
                && !string.IsNullOrWhiteSpace(lastKK) && lastRepref == thisBook.RtId && lastKK.Length > 0)
            {
                // Continuous entry: a new non-link book of the same template as the previous one,
                // with a previous kk. noClear gets the old and new kk and may set bNoClearDetail
                // and extend changedFlds.
                noClear(lastKK, thisBook.kk, ref bNoClearDetail, ref changedFlds);
            }

            // Carried data is applied to link books or books flagged with transfer data, and only
            // when TransPara is not null.
            if (thisBook.hasTransData || thisBook.IsLink)
            {
                if (TransPara != null)
                    TransData(TransPara, ref changedFlds, thisBook.kk);
            }
        }
    }
}
