// Stands in for the maker's ESCore3 case objects: the case manager (cESM) that creates, opens,
// checks out, saves and checks in cases between the session's local database and the server,
// the results it gives (cOpenResult, cSaveResult), the case repository (cRepCaseRepo), shared
// documents and the files of a case (ESCasePic).
using System;
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using ESBasic.Helpers;
using ESW.CSTR.RT;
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
        /// <summary>The case rcId as the server keeps it; null, with the error set, when there is none.</summary>
        public cRepCase GetOne(string rcId)
        {
            using (IESRecordset rs = Query(Server, "select rtId, lockSes from rc where id=?", rcId))
            {
                if (rs.eof)
                {
                    SetErr(-1, "The case " + rcId + " does not exist.");
                    return null;
                }
                return new cRepCase { RcId = rcId, RtId = rs.get_fieldsText(0), Locked = rs.get_fieldsText(1) != "" };
            }
        }
    }

    public partial class cESM : ESRepo
    {
        public IDBAccessor dba { get { return Server; } }

        private static readonly string[] DefinitionTables = { "rt", "rtt", "rtf", "std", "wft", "rules", "Rt_FillProp" };

        /// <summary>
        /// Readies the session's local database: the case tables common to every book, a copy of
        /// the server's template definitions, and a table of rows for each template table (kk,
        /// rn, cn and a column F&lt;id&gt; for each field; a cross table has three, _0 to _2).
        /// </summary>
        public void OpenLocalDB()
        {
            IDBAccessor local = Local, server = Server;
            string sql = "create table if not exists case_dd (kk text, cboName text, waiting integer);"
                + "create table if not exists case_dd_rf (kk text, cboName text, rtfId integer);"
                + "create table if not exists case_dd_v (kk text, cboName text, v text);"
                + "create table if not exists case_formcontrol (kk text, stdId integer, ct integer, maxOfRow integer, rtfId integer, data text);"
                + "create table if not exists case_pic (kk text, no text, state text, name text, type text, path text, rtfId text, sh text, r text, c text);"
                + "create table if not exists case_link (kk text, no text, state integer, name text, type text, path text, rtfId text, sh text, r text, c text, display text, fileName text);";
            local.ExecSql(ref sql);
            foreach (string table in DefinitionTables)
                using (IESRecordset rs = server.ExecQuery("select * from " + table))
                {
                    string[] cols = new string[rs.fieldCount];
                    for (int i = 0; i < cols.Length; i++) cols[i] = rs.get_fieldName(i);
                    string create = "create table if not exists " + table + " (" + string.Join(", ", cols) + "); delete from " + table;
                    local.ExecSql(ref create);
                    for (; !rs.eof; rs.MoveNext())
                    {
                        cESParams row = new cESParams();
                        for (int i = 0; i < cols.Length; i++)
                        {
                            object v = rs.get_fields(i);
                            if (v == null) row.SetNull(i, cols[i], ESDataTypes.STRING);
                            else if (v is long || v is int) row.SetInt(i, cols[i], Convert.ToInt32(v));
                            else if (v is double) row.SetDouble(i, cols[i], (double)v);
                            else row.SetText(i, cols[i], Convert.ToString(v));
                        }
                        local.InsertTable(table, row);
                    }
                }
            sql = "create view if not exists es_v_rtfs as select rtt.rtId as rtid, rtt.id as rttid, rtf.id as rtfid, rtf.name as name, rtf.baseType as basetype"
                + " from rtt join rtf on rtf.rttId = rtt.id";
            local.ExecSql(ref sql);
            foreach (ESRtTable t in ESRtTableRepo.ReadAll(local))
                foreach (string name in LocalNames(t))
                {
                    string create = "create table if not exists " + name + " (kk text, rn text, cn text";
                    foreach (ESRtField f in t.Fields) create += ", F" + f.Id;
                    create += ")";
                    local.ExecSql(ref create);
                }
        }

        private static string[] LocalNames(ESRtTable t)
        {
            return t.Style == CESEnum_TabStyle.VertiHori ? new[] { "T" + t.Id + "_0", "T" + t.Id + "_1", "T" + t.Id + "_2" } : new[] { "T" + t.Id };
        }

        /// <summary>
        /// A new case of template rtId: its id on the server, checked out to this session, and its empty records in the local database under a new kk;
        /// for a template with a flow, its open work item at the flow's first step (wiId, wftId, wftName).
        /// </summary>
        public bool CaseNew(string rtId, ref string fileName, ref string rcId, ref string wiId, ref string piId, ref int wftId, ref string wftName,
            ref string kk, ref string lockFlds, ref string hideFlds, ref string changedFlds, ref bool logoutAfterCommit, int userId)
        {
            IDBAccessor server = Server;
            using (IESRecordset rs = Query(server, "select count(1) from rt where id=?", rtId))
                if (rs.get_fieldsInt(0) == 0) return Fail("The template " + rtId + " does not exist.");
            using (IESRecordset rs = server.ExecQuery("select coalesce(max(cast(id as integer)), 0) + 1 from rc"))
                rcId = rs.get_fieldsText(0);
            Exec(server, "insert into rc (id, rtId, userId, createTime, lockSes) values (?, ?, ?, ?, ?)", rcId, rtId, userId, DateTime.Now, m_conn.loginInfo.sesId);
            using (IESRecordset rs = Query(server, "select id, name from wft where rtId=? order by step limit 1", rtId))
                if (!rs.eof)
                {
                    wiId = "wi" + Guid.NewGuid().ToString("N");
                    wftId = rs.get_fieldsInt(0);
                    wftName = rs.get_fieldsText(1);
                    Exec(server, "insert into wi (id, rcId, wftId, userId, state) values (?, ?, ?, ?, 0)", wiId, rcId, wftId, m_conn.loginInfo.userId);
                }
            kk = Guid.NewGuid().ToString("N");
            IDBAccessor local = Local;
            foreach (ESRtTable t in ESRtTableRepo.Read(local, rtId))
                if (t.Style == CESEnum_TabStyle.OneRow)
                    Exec(local, "insert into T" + t.Id + " (kk) values (?)", kk);
            FillDropdowns(local, rtId, kk);
            return true;
        }

        /// <summary>Case rcId read from the server's data tables into the local database under a new kk; opened at its work item wiId, that item's step (wftId, wftName).</summary>
        public bool CaseOpen(ref cOpenResult result, string rcId, bool readOnly, string wiId, bool noticeOrLink, bool onlyShowCompletedFlds,
            bool getFile, string localPath, bool forExport, bool ignoreNfsErr, bool enableShareDoc, bool option)
        {
            IDBAccessor server = Server, local = Local;
            using (IESRecordset rs = Query(server, "select rtId, lockSes from rc where id=?", rcId))
            {
                if (rs.eof) return Fail("The case " + rcId + " does not exist.");
                result.rtId = rs.get_fieldsText(0);
                result.locked = rs.get_fieldsText(1) != "" && rs.get_fieldsText(1) != m_conn.loginInfo.sesId;
            }
            if (!string.IsNullOrEmpty(wiId))
                using (IESRecordset rs = Query(server, "select wft.id, wft.name from wi join wft on wft.id = wi.wftId where wi.id=? and wi.rcId=?", wiId, rcId))
                    if (!rs.eof)
                    {
                        result.wftId = rs.get_fieldsInt(0);
                        result.wftName = rs.get_fieldsText(1);
                    }
            if (!readOnly)
            {
                if (result.locked) return Fail("The case " + rcId + " is checked out by another session.");
                Exec(server, "update rc set lockSes=? where id=?", m_conn.loginInfo.sesId, rcId);
            }
            result.kk = Guid.NewGuid().ToString("N");
            result.openTime = DateTime.Now;
            foreach (ESRtTable t in ESRtTableRepo.Read(local, result.rtId))
            {
                if (t.RefName == "" || LocalNames(t).Length > 1) continue;
                bool any = false;
                bool rows = HasRn(server, t);
                using (IESRecordset rs = Query(server, "select * from " + t.RefName + " where rcId=?" + (rows ? " order by rn" : ""), rcId))
                    for (int n = 1; !rs.eof; rs.MoveNext(), n++)
                    {
                        cESParams row = new cESParams();
                        row.SetText(0, "kk", result.kk);
                        string rn = rows ? rs.get_fieldsText("rn") : "";
                        row.SetText(1, "rn", rn == "" ? n.ToString() : rn);
                        int i = 2;
                        foreach (ESRtField f in t.Fields) row.SetText(i++, "F" + f.Id, rs.get_fieldsText(f.Name, null));
                        local.InsertTable("T" + t.Id, row);
                        any = true;
                    }
                if (!any && t.Style == CESEnum_TabStyle.OneRow)
                    Exec(local, "insert into T" + t.Id + " (kk) values (?)", result.kk);
            }
            FillDropdowns(local, result.rtId, result.kk);
            return true;
        }

        /// <summary>The options of the template's dropdown fields, from their code lists, as the case's dropdown values (named stdId_0 as the cells name them).</summary>
        private void FillDropdowns(IDBAccessor local, string rtId, string kk)
        {
            Exec(local, "delete from case_dd_v where kk=?", kk);
            foreach (ESRtTable t in ESRtTableRepo.Read(local, rtId))
                foreach (ESRtField f in t.Fields)
                {
                    if (f.StdId == 0) continue;
                    using (IESRecordset rs = Query(Server, "select v from std_v where stdId=? order by ord", f.StdId))
                        for (; !rs.eof; rs.MoveNext())
                            Exec(local, "insert into case_dd_v (kk, cboName, v) values (?, ?, ?)", kk, f.StdId + "_0", rs.get_fieldsText(0));
                }
        }

        private static bool HasRn(IDBAccessor server, ESRtTable t)
        {
            using (IESRecordset rs = Query(server, "select count(1) from pragma_table_info(?) where name='rn'", t.RefName))
                return rs.get_fieldsInt(0) > 0;
        }

        /// <summary>
        /// The case's records in the local database (kk) written into the server's data tables, replacing what they held for rcId. A save that is not
        /// temporary and names next steps (nextWfts, the flow steps' ids, comma-separated) makes the case's open work item wiId done, with an open
        /// item at each step named, their ids in currWfts (the done item's nextWiId the first of them); any other save leaves the work items as they are.
        /// </summary>
        public bool CaseSave(string kk, string rtId, string rcId, ref string changedFlds, ref string savePrompt, ref string openIds, ref string currWfts,
            ref string msg, ref string updRuleDone, bool isNew, string wiId, int wftId, string wftName, bool saveTempWi, int userId, string nextWfts,
            bool wiReadOnly, string tmpFile, string location, bool option, DBAgent dbAgent, ESShareDocUpdStack updStack)
        {
            IDBAccessor server = Server, local = Local;
            try
            {
                foreach (ESRtTable t in ESRtTableRepo.Read(local, rtId))
                {
                    if (t.RefName == "" || LocalNames(t).Length > 1) continue;
                    string create = "create table if not exists " + t.RefName + " (rcId text, rn integer";
                    foreach (ESRtField f in t.Fields) create += ", " + f.Name;
                    create += ")";
                    server.ExecSql(ref create);
                    foreach (ESRtField f in t.Fields)
                        using (IESRecordset rs = Query(server, "select count(1) from pragma_table_info(?) where name=?", t.RefName, f.Name))
                            if (rs.get_fieldsInt(0) == 0)
                            {
                                string add = "alter table " + t.RefName + " add column " + f.Name;
                                server.ExecSql(ref add);
                            }
                    bool rows = HasRn(server, t);
                    Exec(server, "delete from " + t.RefName + " where rcId=?", rcId);
                    using (IESRecordset rs = Query(local, "select * from T" + t.Id + " where kk=? order by cast(rn as integer)", kk))
                        for (; !rs.eof; rs.MoveNext())
                        {
                            cESParams row = new cESParams();
                            row.SetText(0, "rcId", rcId);
                            int i = 1;
                            if (rows)
                            {
                                if (rs.get_fieldsText("rn") == "") row.SetNull(i++, "rn", ESDataTypes.INT);
                                else row.SetInt(i++, "rn", rs.get_fieldsInt("rn"));
                            }
                            foreach (ESRtField f in t.Fields)
                            {
                                string v = rs.get_fieldsText("F" + f.Id, null);
                                if (v == null) row.SetNull(i++, f.Name, ESDataTypes.STRING);
                                else row.SetText(i++, f.Name, v);
                            }
                            server.InsertTable(t.RefName, row);
                        }
                }
                Exec(server, "update rc set saved=1 where id=?", rcId);
                if (saveTempWi || string.IsNullOrEmpty(nextWfts)) return true;
                string made = "";
                if (!InTrans(server, () =>
                {
                    foreach (string step in nextWfts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        using (IESRecordset rs = Query(server, "select id from wft where id=? and rtId=?", step, rtId))
                        {
                            if (rs.eof) throw new InvalidOperationException("The flow step " + step + " is not of the template " + rtId + ".");
                            string id = "wi" + Guid.NewGuid().ToString("N");
                            Exec(server, "insert into wi (id, rcId, wftId, userId, state) values (?, ?, ?, ?, 0)", id, rcId, rs.get_fieldsInt(0), m_conn.loginInfo.userId);
                            Pubfunc.f_appItemToList(id, ref made);
                        }
                    Exec(server, "update wi set state=1, nextWiId=? where id=? and rcId=? and state=0", made.Split(',')[0], wiId, rcId);
                })) return false;
                currWfts = made;
                return true;
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        public bool MarkOpen(string rcId, string wiId, bool readOnly, ref bool preMarked)
        {
            using (IESRecordset rs = Query(Server, "select lockSes from rc where id=?", rcId))
            {
                if (rs.eof) return Fail("The case " + rcId + " does not exist.");
                preMarked = rs.get_fieldsText(0) != "";
            }
            return true;
        }

        /// <summary>Checks the case out to this session, unless another session has it.</summary>
        public bool CheckOut(ref DateTime aclTime, bool option, ref string rcId, ref string wiId, bool force)
        {
            bool mine = false;
            if (!CheckoutState(rcId, wiId, m_conn.loginInfo.sesId, ref mine)) return false;
            if (!mine && !force) return Fail("The case " + rcId + " is checked out by another session.");
            Exec(Server, "update rc set lockSes=? where id=?", m_conn.loginInfo.sesId, rcId);
            aclTime = DateTime.Now;
            return true;
        }

        /// <summary>checkedOut tells whether session sesId may write the case: it holds it, or nobody does.</summary>
        public bool CheckoutState(string rcId, string wiId, string sesId, ref bool checkedOut)
        {
            using (IESRecordset rs = Query(Server, "select lockSes from rc where id=?", rcId))
            {
                if (rs.eof) return Fail("The case " + rcId + " does not exist.");
                string ses = rs.get_fieldsText(0);
                checkedOut = ses == "" || ses == sesId;
            }
            return true;
        }

        /// <summary>Releases the case that this session has checked out.</summary>
        public bool CheckIn(string rcId, string wiId, bool keepLock = false, bool option = true)
        {
            if (!keepLock) Exec(Server, "update rc set lockSes=null where id=? and lockSes=?", rcId, m_conn.loginInfo.sesId);
            return true;
        }

        public void SaveURecent(int userId, Enum_URecType type, string rtId, int num)
        {
            string sql = "create table if not exists urecent (userId integer, type integer, rtId text, num integer)";
            Server.ExecSql(ref sql);
            Exec(Server, "insert into urecent values (?, ?, ?, ?)", userId, (int)type, rtId, num);
        }

        /// <summary>
        /// Gives the auto-number fields (userDefinedFields, "T1:F14,F15;T2:F21", else the
        /// template's fill properties for flow step wftId) of the case's records in the local
        /// database (kk) that have none yet the template's next numbers; flds gets the fields
        /// numbered, as "T1:F14;...".
        /// </summary>
        public bool CreAutoIdBeforeSave(string kk, string rtId, int wftId, string rcId, string wiId, ref string flds, string userDefinedFields = "")
        {
            IDBAccessor local = Local, server = Server;
            List<string> ids = new List<string>();
            if (!string.IsNullOrEmpty(userDefinedFields))
                foreach (string part in userDefinedFields.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    ids.AddRange(part.Substring(part.IndexOf(':') + 1).Split(',').Select(f => f.TrimStart('F')));
            else
                using (IESRecordset rs = Query(local, "select fldIdsHasAutoIdBeforeSave from Rt_FillProp where RtId=? and TId=?", rtId, wftId))
                    if (!rs.eof) ids.AddRange(rs.get_fieldsText(0).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            flds = "";
            foreach (string id in ids)
            {
                ESRtTable t = ESRtTableRepo.Read(local, rtId).FirstOrDefault(x => x.Fields.Any(f => f.Id.ToString() == id));
                if (t == null) return Fail("The field " + id + " is not in the template " + rtId + ".");
                string col = "F" + id;
                List<string> rows = new List<string>();
                using (IESRecordset rs = Query(local, "select rowid from T" + t.Id + " where kk=? and ifnull(" + col + ", '')='' order by cast(rn as integer)", kk))
                    for (; !rs.eof; rs.MoveNext()) rows.Add(rs.get_fieldsText(0));
                if (rows.Count == 0) continue;
                int next;
                using (IESRecordset rs = Query(server, "select ifnull(max(maxId), 0) from autoid where rtId=? and rtfId=?", rtId, int.Parse(id)))
                    next = rs.get_fieldsInt(0);
                foreach (string row in rows)
                    Exec(local, "update T" + t.Id + " set " + col + "=? where rowid=?", (++next).ToString(), row);
                Exec(server, "insert or replace into autoid (rtId, rtfId, maxId) values (?, ?, ?)", rtId, int.Parse(id), next);
                flds += (flds == "" ? "" : ";") + "T" + t.Id + ":" + col;
            }
            return true;
        }
        /// <summary>
        /// Gives each code field of flds ("T1:F16|W\H,...;...", a field and the size of its
        /// picture) of the case (kk) its code: the values of the fields that its standard binds,
        /// from the first record of each, joined by the standard's splitChars. The stand-in draws
        /// no picture.
        /// </summary>
        public bool CreBarcode(string kk, string rtId, int wftId, string rcId, string flds)
        {
            IDBAccessor local = Local;
            ESRtTables tables = ESRtTableRepo.Read(local, rtId);
            foreach (string part in flds.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                foreach (string fld in part.Substring(part.IndexOf(':') + 1).Split(','))
                {
                    ESRtField f = tables.FindFld(int.Parse(fld.Split('|')[0].TrimStart('F')));
                    if (f == null || f.FldStdList.Count == 0) return Fail("The field " + fld + " has no barcode standard.");
                    List<string> values = new List<string>();
                    foreach (ESRtFldStd_BindTo bind in f.FldStdList[0].FldIdBinds)
                    {
                        ESRtField b = tables.FindFld(bind.BindRtfId);
                        using (IESRecordset rs = Query(local, "select F" + b.Id + " from T" + b.RttId + " where kk=? order by cast(rn as integer) limit 1", kk))
                            values.Add(rs.eof ? "" : rs.get_fieldsText(0));
                    }
                    using (IESRecordset rs = Query(Server, "select splitChars from std where id=?", f.StdId))
                        Exec(local, "update T" + f.RttId + " set F" + f.Id + "=? where kk=?", string.Join(rs.get_fieldsText(0), values), kk);
                }
            return true;
        }

        /// <summary>The server's file no of kind type (a CESEnum_PicOrLink) written to the session's work folder as no_name; its path, or "" when the server has none.</summary>
        public string picToLocal(string no, int type)
        {
            using (IESRecordset rs = Query(Server, "select name, content from rc_file where no=? and type=?", no, type))
            {
                if (rs.eof) return "";
                string path = System.IO.Path.Combine(m_conn.loginInfo.workDir, no + "_" + rs.get_fieldsText(0));
                System.IO.File.WriteAllBytes(path, Convert.FromBase64String(rs.get_fieldsText(1)));
                return path;
            }
        }
    }

    public class ESShareDocUpdStack
    {
        public string UpdStack = "";
    }

    public class ESShareDocRepo : ESRepo
    {
        /// <summary>Keeps a shared document's stack of updates on the server, for the other sessions that share it.</summary>
        public bool Update(ESShareDocUpdStack stack)
        {
            string sql = "create table if not exists sharedoc_upd (id integer primary key autoincrement, updStack text, time datetime)";
            Server.ExecSql(ref sql);
            Exec(Server, "insert into sharedoc_upd (updStack, time) values (?, ?)", stack.UpdStack, DateTime.Now);
            return true;
        }
    }

    public class ESCasePic : ESRepo
    {
        /// <summary>The file of case rcId (the server's file rcId of kind 0) replaced by file.</summary>
        public bool SaveRcFile_(string rtId, string rcId, string file)
        {
            if (!System.IO.File.Exists(file)) return Fail("The file " + file + " does not exist.");
            Exec(Server, "insert or replace into rc_file (no, type, rcId, rtId, name, content) values (?, 0, ?, ?, ?, ?)",
                rcId, rcId, rtId, System.IO.Path.GetFileName(file), Convert.ToBase64String(System.IO.File.ReadAllBytes(file)));
            return true;
        }
    }
}
