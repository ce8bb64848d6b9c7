// Stands in for the maker's ESCore3 case objects: the case manager (cESM) that creates, opens,
// checks out, saves and checks in cases between the session's local database and the server,
// the results it gives (cOpenResult, cSaveResult), the case repository (cRepCaseRepo), shared
// documents and the files of a case (ESCasePic).
using System;
using CLDBCommon;
using ESBasic.Helpers;
using ESW.CSTR.RT;
using Stubs;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class cOpenResult
    {
        public string rtId;
        public string kk = "";
        public int wftId;
        public string wftName = "";
        public string piId;
        public string lockFlds = "";
        public string hideFlds = "";
        public string changedFlds = "";
        public bool wiIsTempSaved;
        public int isFirst;
        public bool logoutAfterCommit;
        public bool saveRetData;
        public bool taskReadOnly;
        public string fileName = "";
        public bool locked;
        public bool nfsErr;
        public DateTime openTime;
    }

    public class cSaveResult
    {
    }

    public class cRepCase
    {
        public string RcId;
        public string RtId;
        public bool Locked;
    }

    public class cRepCaseRepo : ESRepo
    {
        public cRepCase GetOne(string rcId) { throw NotYet.Case(); }
    }

    public partial class cESM : ESRepo
    {
        public IDBAccessor dba { get { return m_dba; } }

        /// <summary>
        /// Readies the session's local database: the case tables common to every book, a copy of
        /// the server's template tables and fields, and a table of rows for each template table
        /// (kk, rn, cn and a column F&lt;id&gt; for each field; a cross table has three, _0 to _2).
        /// </summary>
        public void OpenLocalDB()
        {
            IDBAccessor local = DBHelper.CreateDba2Local(m_localKey), server = DBHelper.CreateDba(m_conn);
            string sql = "create table if not exists rtt (id integer primary key, rtId text, name text, style integer, sheetId integer, refName text);"
                + "create table if not exists rtf (id integer primary key, rttId integer, name text, alias text, baseType integer, isPk integer, headMark integer, l integer);"
                + "create table if not exists case_dd (kk text, cboName text, waiting integer);"
                + "create table if not exists case_dd_rf (kk text, cboName text, rtfId integer);"
                + "create table if not exists case_dd_v (kk text, cboName text, v text);"
                + "create table if not exists case_formcontrol (kk text, stdId integer, ct integer, maxOfRow integer, rtfId integer, data text);"
                + "create table if not exists case_pic (kk text, no text, state text, name text, type text, path text, rtfId text, sh text, r text, c text);"
                + "create table if not exists case_link (kk text, no text, state integer, name text, type text, path text, rtfId text, sh text, r text, c text, display text, fileName text);"
                + "delete from rtt; delete from rtf;";
            local.ExecSql(ref sql);
            foreach (string table in new[] { "rtt", "rtf" })
            {
                using (IESRecordset rs = server.ExecQuery("select * from " + table))
                    for (; !rs.eof; rs.MoveNext())
                    {
                        cESParams row = new cESParams();
                        for (int i = 0; i < rs.fieldCount; i++) row.SetText(i, rs.get_fieldName(i), rs.get_fieldsText(i));
                        local.InsertTable(table, row);
                    }
            }
            using (IESRecordset rs = local.ExecQuery("select id,style from rtt"))
                for (; !rs.eof; rs.MoveNext())
                {
                    string id = rs.get_fieldsText(0), cols = "";
                    cESParams p = new cESParams();
                    p.SetText(0, "rttId", id);
                    using (IESRecordset f = local.ExecQuery("select id from rtf where rttId=?", p))
                        for (; !f.eof; f.MoveNext()) cols += ", F" + f.get_fieldsText(0);
                    string[] names = rs.get_fieldsInt(1) == (int)CESEnum_TabStyle.VertiHori ? new[] { "T" + id + "_0", "T" + id + "_1", "T" + id + "_2" } : new[] { "T" + id };
                    foreach (string name in names)
                    {
                        string create = "create table if not exists " + name + " (kk text, rn text, cn text" + cols + ")";
                        local.ExecSql(ref create);
                    }
                }
        }

        public bool CaseNew(string rtId, ref string fileName, ref string rcId, ref string wiId, ref string piId, ref int wftId, ref string wftName,
            ref string kk, ref string lockFlds, ref string hideFlds, ref string changedFlds, ref bool logoutAfterCommit, int userId)
        { throw NotYet.Case(); }

        public bool CaseOpen(ref cOpenResult result, string rcId, bool readOnly, string wiId, bool noticeOrLink, bool onlyShowCompletedFlds,
            bool getFile, string localPath, bool forExport, bool ignoreNfsErr, bool enableShareDoc, bool option)
        { throw NotYet.Case(); }

        public bool CaseSave(string kk, string rtId, string rcId, ref string changedFlds, ref string savePrompt, ref string openIds, ref string currWfts,
            ref string msg, ref string updRuleDone, bool isNew, string wiId, int wftId, string wftName, bool saveTempWi, int userId, string nextWfts,
            bool wiReadOnly, string tmpFile, string location, bool option, DBAgent dbAgent, ESShareDocUpdStack updStack)
        { throw NotYet.Case(); }

        public bool MarkOpen(string rcId, string wiId, bool readOnly, ref bool preMarked) { throw NotYet.Case(); }
        public bool CheckOut(ref DateTime aclTime, bool option, ref string rcId, ref string wiId, bool force) { throw NotYet.Case(); }
        public bool CheckoutState(string rcId, string wiId, string sesId, ref bool checkedOut) { throw NotYet.Case(); }
        public bool CheckIn(string rcId, string wiId, bool keepLock = false, bool option = true) { throw NotYet.Case(); }
        public void SaveURecent(int userId, Enum_URecType type, string rtId, int num) { throw NotYet.Case(); }
        public string GetSignFldsValues(string kk, string rtId, string rtfIds) { throw NotYet.WorkItems(); }
        public bool CreAutoIdBeforeSave(string kk, string rtId, int wftId, string rcId, string wiId, ref string flds, string userDefinedFields = "") { throw NotYet.Calc(); }
        public bool CreBarcode(string kk, string rtId, int wftId, string rcId, string flds) { throw NotYet.Calc(); }
        public bool CaseDelete(string rcId, string rtId, ref cSaveResult result, bool option, string reason, bool keepFile, bool checkAcl) { throw NotYet.WorkItems(); }
        public bool DealWis(string rtId, string wiIds, string xml, string rcIds) { throw NotYet.WorkItems(); }
        public bool BatchBackWorkItem(string rtId, string wiIds, string xml, string rcIds, ref string parasNeedModifies, ref cSaveResult dataToSave) { throw NotYet.WorkItems(); }
        public bool NextStepsHasCom(string wiId) { throw NotYet.WorkItems(); }
        public bool Undo(string wiId, ref string dataCopyUrl, ref string info, ref cSaveResult dataToSave, bool force) { throw NotYet.WorkItems(); }
        public string picToLocal(string no, int type) { throw NotYet.Case(); }
    }

    public class ESShareDocUpdStack
    {
        public string UpdStack = "";
    }

    public class ESShareDocRepo : ESRepo
    {
        public bool Update(ESShareDocUpdStack stack) { throw NotYet.Case(); }
    }

    public class ESCasePic : ESRepo
    {
        public bool SaveRcFile_(string rtId, string rcId, string file) { throw NotYet.WorkItems(); }
    }
}
