// Stands in for the maker's template table repository: reads a template's data tables and
// fields from the server (GetAll) or from the copy that the session's local database keeps of
// them (GetAll_Local, filled by cESM.OpenLocalDB).
using CLDBCommon;
using ESBasic.Helpers;
using ESCore3;
using Stubs;
using static CESTBase.CESEnum;

namespace ESW.CSTR.RT
{
    public class ESRtTableRepo : ESRepo
    {
        public void ConnectLocal(string localKey, string option = "") { m_localKey = localKey; }

        public ESRtTables GetAll(string rtId, bool withFields, bool option1, bool option2)
        {
            return Read(DBHelper.CreateDba(m_conn), rtId);
        }

        public ESRtTables GetAll_Local(string rtId, IDBAccessor local, CESEnum_TabStyle style = 0, bool option1 = false, bool option2 = false)
        {
            return Read(local ?? DBHelper.CreateDba2Local(m_localKey), rtId);
        }

        /// <summary>The tables of template rtId with their fields, as the rtt and rtf tables of dba hold them.</summary>
        internal static ESRtTables Read(IDBAccessor dba, string rtId)
        {
            ESRtTables tables = new ESRtTables();
            cESParams p = new cESParams();
            p.SetText(0, "rtId", rtId);
            using (IESRecordset rs = dba.ExecQuery("select id,name,style,sheetId,refName from rtt where rtId=? order by id", p))
                for (; !rs.eof; rs.MoveNext())
                    tables.Add(new ESRtTable
                    {
                        Id = rs.get_fieldsInt(0), Name = rs.get_fieldsText(1), Style = (CESEnum_TabStyle)rs.get_fieldsInt(2),
                        SheetId = rs.get_fieldsInt(3), RefName = rs.get_fieldsText(4)
                    });
            foreach (ESRtTable t in tables)
            {
                p.Clear();
                p.SetInt(0, "rttId", t.Id);
                using (IESRecordset rs = dba.ExecQuery("select id,name,alias,baseType,isPk,headMark,l from rtf where rttId=? order by id", p))
                    for (; !rs.eof; rs.MoveNext())
                        t.Fields.Add(new ESRtField
                        {
                            Id = rs.get_fieldsInt(0), Name = rs.get_fieldsText(1), Alias = rs.get_fieldsText(2), BaseType = (CESEnum_BaseType)rs.get_fieldsInt(3),
                            IsPk = rs.get_fieldsInt(4) != 0, HeadMark = rs.get_fieldsInt(5), L = rs.get_fieldsInt(6), RttId = t.Id, SheetId = t.SheetId
                        });
            }
            return tables;
        }

        public string GenerateXML(ESRtTables tables, bool withFields, int wftId, string wftAcl, string rtId, string lockIds) { throw NotYet.Case(); }
    }
}
