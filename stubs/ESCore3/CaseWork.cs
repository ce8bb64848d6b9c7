// Stands in for the maker's case manager (cESM), its part for work items and deletion: dealing
// with work items forward or back, taking one back, deleting cases, and the values that a
// signature protects. A work item (server table wi) is open (state 0) or done (1); dealing with it
// makes it done and makes an open item (its nextWiId) at the template's next flow step (wft.step),
// or at the step before when it is sent back. The stand-in writes no data with the items (xml).
using System;
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using ESW.CSTR.RT;

namespace ESCore3
{
    public partial class cESM
    {
        /// <summary>The values that the case (kk) holds in the local database for the fields rtfIds: each field's values in record order, joined by ',', the fields by ';'.</summary>
        public string GetSignFldsValues(string kk, string rtId, string rtfIds)
        {
            ESRtTables tables = ESRtTableRepo.Read(Local, rtId);
            return string.Join(";", rtfIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id =>
            {
                ESRtField f = tables.FindFld(Convert.ToInt32(id));
                List<string> values = new List<string>();
                using (IESRecordset rs = Query(Local, "select F" + f.Id + " from T" + f.RttId + " where kk=? order by cast(rn as integer)", kk))
                    for (; !rs.eof; rs.MoveNext()) values.Add(rs.get_fieldsText(0));
                return string.Join(",", values);
            }));
        }

        /// <summary>Case rcId of template rtId removed from the server: its rows in the template's tables, its work items, signatures, files and itself.</summary>
        public bool CaseDelete(string rcId, string rtId, ref cSaveResult result, bool option, string reason, bool keepFile, bool checkAcl)
        {
            IDBAccessor server = Server;
            using (IESRecordset rs = Query(server, "select rtId, lockSes from rc where id=?", rcId))
            {
                if (rs.eof) return Fail("The case " + rcId + " does not exist.");
                if (rs.get_fieldsText(0) != rtId) return Fail("The case " + rcId + " is not of the template " + rtId + ".");
                if (rs.get_fieldsText(1) != "" && rs.get_fieldsText(1) != m_conn.loginInfo.sesId) return Fail("The case " + rcId + " is checked out by another session.");
            }
            return InTrans(server, () =>
            {
                foreach (ESRtTable t in ESRtTableRepo.Read(server, rtId))
                    using (IESRecordset rs = Query(server, "select count(1) from sqlite_master where type='table' and name=?", t.RefName))
                        if (rs.get_fieldsInt(0) > 0) Exec(server, "delete from " + t.RefName + " where rcId=?", rcId);
                foreach (string table in new[] { "wi", "sign_rc", "rc_file" })
                    Exec(server, "delete from " + table + " where rcId=?", rcId);
                Exec(server, "delete from rc where id=?", rcId);
            });
        }

        public bool DealWis(string rtId, string wiIds, string xml, string rcIds) { return Deal(rtId, wiIds, false); }

        public bool BatchBackWorkItem(string rtId, string wiIds, string xml, string rcIds, ref string parasNeedModifies, ref cSaveResult dataToSave) { return Deal(rtId, wiIds, true); }

        /// <summary>
        /// Each of the open work items wiIds of template rtId made done, with an open item for its case at the next
        /// step (none after the last), or, back, at the step before, for the user who last had that step of the case.
        /// An item at the first step, or at a step that allows no return, cannot be sent back. All or none are dealt with.
        /// </summary>
        private bool Deal(string rtId, string wiIds, bool back)
        {
            IDBAccessor server = Server;
            return InTrans(server, () =>
            {
                foreach (string wiId in wiIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string rcId;
                    int step;
                    using (IESRecordset rs = Query(server, "select wi.state, wi.rcId, ifnull(wft.step, 0), ifnull(wft.canReturn, 0) from wi join rc on rc.id = wi.rcId"
                        + " left join wft on wft.id = wi.wftId where wi.id=? and rc.rtId=?", wiId, rtId))
                    {
                        if (rs.eof || rs.get_fieldsInt(0) != 0) throw new InvalidOperationException("The work item " + wiId + " is not an open work item of the template " + rtId + ".");
                        if (back && rs.get_fieldsInt(3) == 0) throw new InvalidOperationException("The step of the work item " + wiId + " allows no return.");
                        rcId = rs.get_fieldsText(1);
                        step = rs.get_fieldsInt(2);
                    }
                    string nextId = null;
                    using (IESRecordset rs = Query(server, "select id from wft where rtId=? and " + (back ? "step<? order by step desc" : "step>? order by step") + " limit 1", rtId, step))
                        if (!rs.eof)
                        {
                            nextId = "wi" + Guid.NewGuid().ToString("N");
                            Exec(server, "insert into wi (id, rcId, wftId, userId, state) values (?, ?, ?, ifnull((select userId from wi where rcId=? and wftId=? order by rowid desc limit 1), ?), 0)",
                                nextId, rcId, rs.get_fieldsInt(0), rcId, rs.get_fieldsInt(0), m_conn.loginInfo.userId);
                        }
                        else if (back) throw new InvalidOperationException("The work item " + wiId + " is at the first step.");
                    Exec(server, "update wi set state=1, nextWiId=? where id=?", nextId, wiId);
                }
            });
        }

        /// <summary>Whether the work item that dealing wiId made is done.</summary>
        public bool NextStepsHasCom(string wiId)
        {
            using (IESRecordset rs = Query(Server, "select count(1) from wi w join wi n on n.id = w.nextWiId where w.id=? and n.state=1", wiId))
                return rs.get_fieldsInt(0) > 0;
        }

        /// <summary>
        /// The done work item wiId taken back: open again, and the items made after it removed. With checkNext it is
        /// refused, with no error set, when the item it made is done already.
        /// </summary>
        public bool Undo(string wiId, ref string dataCopyUrl, ref string info, ref cSaveResult dataToSave, bool checkNext)
        {
            IDBAccessor server = Server;
            string next;
            using (IESRecordset rs = Query(server, "select state, nextWiId from wi where id=?", wiId))
            {
                if (rs.eof || rs.get_fieldsInt(0) != 1) return Fail("The work item " + wiId + " is not a work item that was sent.");
                next = rs.get_fieldsText(1);
            }
            if (checkNext && NextStepsHasCom(wiId)) return false;
            return InTrans(server, () =>
            {
                for (string id = next; id != ""; )
                {
                    using (IESRecordset rs = Query(server, "select nextWiId from wi where id=?", id))
                        next = rs.eof ? "" : rs.get_fieldsText(0);
                    Exec(server, "delete from wi where id=?", id);
                    id = next;
                }
                Exec(server, "update wi set state=0, nextWiId=null where id=?", wiId);
            });
        }

        /// <summary>Runs work on db in a transaction (its own, unless db is in one); false, with the error set, when it throws, its own transaction rolled back.</summary>
        private bool InTrans(IDBAccessor db, Action work)
        {
            bool own = db.BeginTrans();
            try
            {
                work();
                if (own) db.CommitTrans();
                return true;
            }
            catch (Exception e)
            {
                if (own) db.RollbackTrans();
                return Fail(e.Message);
            }
        }
    }
}
