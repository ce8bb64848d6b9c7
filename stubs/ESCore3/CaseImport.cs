// Stands in for the maker's case manager (cESM), its part for batch imports: a template's
// tables for an import, the import of records and the auto numbers after it.
using System;
using System.Linq;
using System.Xml;
using CLDBCommon;
using ESW.CSTR.RT;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public partial class cESM
    {
        /// <summary>Each auto-number field of template rtId brought up to the highest number that its server table holds,
        /// so that the numbers given on save go on after the imported ones.</summary>
        public bool InitMaxAutoId(string rtId)
        {
            ResetErr();
            try
            {
                ESRtTables rtts = ESRtTableRepo.Read(Db, rtId);
                using (IESRecordset rs = Query(Db, "select fldIdsHasAutoIdBeforeSave from Rt_FillProp where RtId=?", rtId))
                    for (; !rs.eof; rs.MoveNext())
                        foreach (int id in rs.get_fieldsText(0).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))
                        {
                            ESRtTable t = rtts.First(x => x.Fields.ItemById(id) != null);
                            string col = t.Fields.ItemById(id).Name;
                            using (IESRecordset c = Query(Db, "select count(1) from pragma_table_info(?) where name=?", t.RefName, col))
                                if (c.get_fieldsInt(0) == 0) continue;
                            Exec(Db, "insert or replace into autoid (rtId, rtfId, maxId) select ?, ?, max(ifnull((select maxId from autoid where rtId=? and rtfId=?), 0),"
                                + " ifnull(max(cast(" + col + " as integer)), 0)) from " + t.RefName, rtId, id, rtId, id);
                        }
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        /// <summary>The tables of template rtId with their fields, each field with the column type it has on the server
        /// (InnerType). The server keeps no rights, so acl stays.</summary>
        public bool GetBenchTmpTable(ref ESRtTables rtts, ref cUserTmpAcl acl, string rtId, int userId)
        {
            ResetErr();
            using (IESRecordset rs = Query(Db, "select count(1) from rt where id=?", rtId))
                if (rs.get_fieldsInt(0) == 0) return Fail("The template " + rtId + " does not exist.");
            rtts = ESRtTableRepo.Read(Db, rtId);
            foreach (ESRtField f in rtts.SelectMany(t => t.Fields))
                f.InnerType = f.BaseType == CESEnum_BaseType.esTypeNum ? "float" : f.BaseType == CESEnum_BaseType.esTypeDate ? "datetime"
                    : "nvarchar(" + (f.L > 0 ? f.L : 4000) + ")";
            return true;
        }

        /// <summary>
        /// Makes a case of each of up to batch rows of the para's main table mt (the server table of one of rtts) that are in
        /// none yet: the case, its id on the row and on the rows (numbered in turn) of the tables that the para's children
        /// relate to it (a child per table, by name, with an element per pair of fields pk = fk). Each case made goes into
        /// the three lists: its record inserted, its rows modified, the case created.
        /// </summary>
        public bool initData(string xml, ESRtTables rtts, ref string insertRcIds, ref string modifyRcIds, ref string createRcIds, int batch, int userId)
        {
            ResetErr();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement para = doc.DocumentElement;
            ESRtTable mt = rtts.FirstOrDefault(t => t.RefName == para.GetAttribute("mt"));
            if (mt == null) return Fail("No table of the template is kept in " + para.GetAttribute("mt") + ".");
            var rels = para.ChildNodes.OfType<XmlElement>().Select(e => (t: rtts.Item(e.GetAttribute("name")), on: e.ChildNodes.OfType<XmlElement>().ToList()))
                .Select(r => (r.t.RefName, pk: r.on.Select(x => mt.Fields.Item(x.GetAttribute("pk")).Name).ToList(), fk: r.on.Select(x => r.t.Fields.Item(x.GetAttribute("fk")).Name).ToList()))
                .ToList();
            string cols = string.Concat(rels.SelectMany(r => r.pk).Select(c => "," + c));
            IDBAccessor db = Db;
            bool own = db.BeginTrans();
            try
            {
                int next;
                using (IESRecordset rs = db.ExecQuery("select coalesce(max(cast(id as integer)), 0) from rc")) next = rs.get_fieldsInt(0);
                using (IESRecordset rs = db.ExecQuery("select rowid" + cols + " from " + mt.RefName + " where rcId is null limit " + batch))
                    for (; !rs.eof; rs.MoveNext())
                    {
                        string rcId = (++next).ToString();
                        Exec(db, "insert into rc (id, rtId, userId, createTime) select ?, rtId, ?, ? from rtt where id=?", rcId, userId, DateTime.Now, mt.Id);
                        Exec(db, "update " + mt.RefName + " set rcId=? where rowid=?", rcId, rs.get_fieldsInt(0));
                        int c = 1;
                        foreach (var r in rels)
                        {
                            Exec(db, "update " + r.RefName + " set rcId=? where rcId is null" + string.Concat(r.fk.Select(f => " and " + f + "=?")),
                                new object[] { rcId }.Concat(r.fk.Select(f => rs.get_fields(c++))).ToArray());
                            Exec(db, "update " + r.RefName + " set rn=(select count(1) from " + r.RefName + " x where x.rcId=" + r.RefName + ".rcId and x.rowid<="
                                + r.RefName + ".rowid) where rcId=?", rcId);
                        }
                        insertRcIds += (insertRcIds == "" ? "" : ",") + rcId;
                        modifyRcIds += (modifyRcIds == "" ? "" : ",") + rcId;
                        createRcIds += (createRcIds == "" ? "" : ",") + rcId;
                    }
                if (own) db.CommitTrans();
                return true;
            }
            catch (Exception ex)
            {
                if (own) db.RollbackTrans();
                return Fail(ex.Message);
            }
        }
    }
}
