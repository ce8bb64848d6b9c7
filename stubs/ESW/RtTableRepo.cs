// Stands in for the maker's template table repository: reads a template's data tables and
// fields from the server (GetAll) or from the copy that the session's local database keeps of
// them (GetAll_Local, filled by cESM.OpenLocalDB).
using CLDBCommon;
using ESBasic.Helpers;
using ESCore3;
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
        internal static ESRtTables Read(IDBAccessor dba, string rtId) { return Select(dba, "where rtId=?", rtId); }

        internal static ESRtTables ReadAll(IDBAccessor dba) { return Select(dba, ""); }

        private static ESRtTables Select(IDBAccessor dba, string where, params object[] args)
        {
            ESRtTables tables = new ESRtTables();
            using (IESRecordset rs = Query(dba, "select id,name,style,sheetId,refName,r1,c1,r2,c2,ev,eh from rtt " + where + " order by id", args))
                for (; !rs.eof; rs.MoveNext())
                    tables.Add(new ESRtTable
                    {
                        Id = rs.get_fieldsInt(0), Name = rs.get_fieldsText(1), Style = (CESEnum_TabStyle)rs.get_fieldsInt(2),
                        SheetId = rs.get_fieldsInt(3), RefName = rs.get_fieldsText(4), R1 = rs.get_fieldsInt(5), C1 = rs.get_fieldsInt(6),
                        R2 = rs.get_fieldsInt(7), C2 = rs.get_fieldsInt(8), Ev = rs.get_fieldsInt(9) != 0, Eh = rs.get_fieldsInt(10) != 0
                    });
            foreach (ESRtTable t in tables)
                using (IESRecordset rs = Query(dba, "select id,name,alias,baseType,isPk,headMark,l,r1,c1,r2,c2,stdId,mustFill,"
                    + "rules,triggerAutoId,triggerEncode,isUrl,fingerPrint,useType2d,barcodeMia,binds from rtf where rttId=? order by id", t.Id))
                    for (; !rs.eof; rs.MoveNext())
                    {
                        ESRtField f = new ESRtField
                        {
                            Id = rs.get_fieldsInt(0), Name = rs.get_fieldsText(1), Alias = rs.get_fieldsText(2), BaseType = (CESEnum_BaseType)rs.get_fieldsInt(3),
                            IsPk = rs.get_fieldsInt(4) != 0, HeadMark = rs.get_fieldsInt(5), L = rs.get_fieldsInt(6), R1 = rs.get_fieldsInt(7), C1 = rs.get_fieldsInt(8),
                            R2 = rs.get_fieldsInt(9), C2 = rs.get_fieldsInt(10), StdId = rs.get_fieldsInt(11), NotNull = rs.get_fieldsInt(12) != 0, RttId = t.Id, SheetId = t.SheetId,
                            Rules = rs.get_fieldsText(13), TriggerAutoId = rs.get_fieldsText(14), TriggerEncode = rs.get_fieldsText(15),
                            IsUrl = rs.get_fieldsInt(16) != 0, InputFingerPrint = rs.get_fieldsInt(17) != 0
                        };
                        if (f.StdId != 0)
                            using (IESRecordset std = Query(dba, "select stdType from std where id=?", f.StdId))
                            {
                                ESRtFldStd fs = new ESRtFldStd
                                {
                                    StdType = std.eof ? CESEnum_StdType.esStdTypeDropDown : (CESEnum_StdType)std.get_fieldsInt(0),
                                    UseTypeOf2dBarcode = (CesEnum_UseTypeOf2dBarcode)rs.get_fieldsInt(18), BarcodeMia = rs.get_fieldsInt(19) != 0
                                };
                                fs.FldSign.BindRtfIds = rs.get_fieldsText(20);
                                foreach (string id in fs.FldSign.BindRtfIds.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                                    fs.FldIdBinds.Add(new ESRtFldStd_BindTo { BindRtfId = int.Parse(id) });
                                f.FldStdList.Add(fs);
                            }
                        t.Fields.Add(f);
                    }
            return tables;
        }

        public string GenerateXML(ESRtTables tables, bool withFields, int wftId, string wftAcl, string rtId, string lockIds)
        {
            return tables.GenerateXML(withFields, wftAcl, lockIds, null);
        }
    }
}
