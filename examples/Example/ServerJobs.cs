// The jobs on the stand-in server and the session's local database.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using CLDBCommon;
using CESTBase;
using ESBasic.Helpers;
using ESCore3;
using GarsaLio;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using GarsaLio.Utility.Im;

namespace Example
{
    static partial class Program
    {
        const int Port = 8080;

        /// <summary>A session on database db of the stand-in server, with the sample template loaded when it is not there.</summary>
        static CESTypeConnState Server(string db = "demo")
        {
            CESTypeConnState st = DBHelper.GetConnBeforeLogin("127.0.0.1", Port, "", db);
            st.loginInfo.userId = 1;
            st.loginInfo.userName = "demo";
            st.loginInfo.sesId = "s1";
            LoadSample(db);
            return st;
        }

        /// <summary>The sample template (stubs/Server/sample*.sql) loaded into server database db when it is not there.</summary>
        static void LoadSample(string db)
        {
            IDBAccessor dba = DBHelper.CreateDba(DBHelper.GetConnBeforeLogin("127.0.0.1", Port, "", db));
            using (IESRecordset rs = dba.ExecQuery("select count(1) from rt where id='1'"))
                if (rs.get_fieldsInt(0) > 0) return;
            foreach (string file in SampleFiles())
            {
                string sql = File.ReadAllText(file);
                dba.ExecSql(ref sql);
            }
        }

        /// <summary>The sample template's files: sample.sql, sample_form.sql, then the other sample_*.sql by name.</summary>
        internal static IEnumerable<string> SampleFiles()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server");
            return new[] { "sample.sql", "sample_form.sql" }.Select(f => Path.Combine(dir, f))
                .Concat(Directory.GetFiles(dir, "sample_*.sql").Where(f => Path.GetFileName(f) != "sample_form.sql").OrderBy(f => f));
        }

        static string Show(DataTable t)
        {
            return string.Join(Environment.NewLine, new[] { string.Join(" | ", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType.Name)) }
                .Concat(t.Rows.Cast<DataRow>().Select(r => string.Join(" | ", r.ItemArray))));
        }

        static ESStdList SampleList()
        {
            ESStdList std = new ESStdList();
            std.Flds.Add(new ESStdListFld { FldId = 1, RealName = "Title", BaseType = 2 });
            std.Flds.Add(new ESStdListFld { FldId = 2, RealName = "Amount", BaseType = 1 });
            return std;
        }

        static string Conds(CESType_DataFilterCond cond)
        {
            return string.Join(Environment.NewLine, cond.CondList.Select(c => c.LeftBracket + c.FName + " " + c.op + " " + c.v + (c.v1 == "" ? "" : " .. " + c.v1) + c.RightBracket + " " + c.Logic));
        }

        static partial void ServerJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // login SERVER: ESWebBook.conn to the stand-in server
            jobs["login"] = a =>
            {
                ESWebBook book = new ESWebBook();
                return book.conn(a[0], Port) ? "connected" : "failed: " + book.errDesc();
            };
            // wssetting FILE NAME PASSWORD SSL(0|1) [CERTTEXT]: the settings file written and read back; a missing FILE gives the defaults
            jobs["wssetting"] = a =>
            {
                if (a.Length > 1)
                    new WebSocketSetting { Name = a[1], Pw = a[2], Ssl = a[3] == "1", Cert = a.Length > 4 ? System.Text.Encoding.UTF8.GetBytes(a[4]) : null }.ToXmlFile(a[0]);
                WebSocketSetting s = WebSocketSetting.FromXmlFile(a[0]);
                return "name=" + s.Name + " pw=" + s.Pw + " ssl=" + s.Ssl + " cert=" + (s.Cert == null ? "(none)" : System.Text.Encoding.UTF8.GetString(s.Cert));
            };
            // fieldformat VALUE T NFL [S]: a field's display value by its cell style (t: 0 custom, 1 number, 3 date with style S)
            jobs["fieldformat"] = a =>
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<r><ts><t><f i='7' sh='1' r1='2' r2='2' c1='3' c2='3'/></t></ts><sts><st flds='7'/></sts></r>");
                XmlElement st = (XmlElement)doc.SelectSingleNode("r/sts/st");
                st.SetAttribute("t", a[1]);
                st.SetAttribute("nf", a[2]);
                st.SetAttribute("nfl", a[2]);
                st.SetAttribute("s", a.Length > 3 ? a[3] : "");
                ESFormat format = new ESFormat((XmlElement)doc.SelectSingleNode("r/sts"));
                string v = a[0], text = "", style = "", local = "";
                format.getValByStyle("7", ref v, ref text, ref style);
                return text + (style == "" ? "" : "  (" + style + ")") + "  cell C2 format: " + format.getCellNumberFormat(doc.DocumentElement, 1, 2, 3, ref local);
            };
            // datatable: rows of a query on the local database read into a DataTable
            jobs["datatable"] = a =>
            {
                IDBAccessor local = DBHelper.CreateDba2Local("datatable-demo");
                string sql = "create table if not exists prices (name text, price double, day datetime); delete from prices;"
                    + "insert into prices values ('pen', 1.25, '2024-03-05'), ('ink', 12, null);";
                local.ExecSql(ref sql);
                using (IESRecordset rs = local.ExecQuery("select name, price, day from prices"))
                    return Show(rs.ToDataTable());
            };
            // filter TEXT: a search text as a keyword filter, and as group conditions on the list (F1 Title, F2 Amount)
            jobs["filter"] = a => "keyword: " + a[0].ToKeywordFilter() + Environment.NewLine + Conds(a[0].ToGrpCond(SampleList()));
            // filtercond XML: filter conditions (<c rtfId op1 v1 v2 logic leftBracket rightBracket/>) on the list
            jobs["filtercond"] = a => Conds(a[0].ToFilterCond(SampleList()));
            // localdb XMLFILE KK: a case's posted XML stored in the local database, its detail rows and dropdown options read back
            jobs["localdb"] = a =>
            {
                CESTypeConnState st = Server();
                IDBAccessor local = localDB.NewDB(st);
                string sql = "delete from case_dd_v where kk=?; insert into case_dd_v (kk, cboName, v) values (?, 'Unit', 'box'), (?, 'Unit', 'piece')";
                cESParams p = new cESParams();
                for (int i = 0; i < 3; i++) p.SetText(i, "", a[1]);
                local.ExecSql(ref sql, p);
                XmlDocument doc = new XmlDocument();
                doc.Load(a[0]);
                localDB.RcXml2LocalDB(doc.DocumentElement, "1", a[1], local, Util.localDbKey(st), true);
                cESParams k = new cESParams();
                k.SetText(0, "kk", a[1]);
                using (IESRecordset rs = local.ExecQuery("select rn, F21, F22 from T2 where kk=? order by rn", k))
                    return Show(rs.ToDataTable()) + Environment.NewLine + "options: "
                        + string.Join("; ", localDB.GetOpsHash(local, a[1]).Select(d => d.Key + "=" + string.Join(",", d.Value.Cast<object>())));
            };
            // immsg WIIDS SESIDS: a work-item message and a session-end message sent to the server, and what it keeps
            jobs["immsg"] = a =>
            {
                CESTypeConnState st = Server();
                ImMsg.SendWiMsg2ESServer(st, a[0]);
                ImMsg.SendSesTerminateMsg2ESServer(st, a[1]);
                using (IESRecordset rs = DBHelper.CreateDba(st, "esserver").ExecQuery("select xml from msg order by id desc limit 2"))
                    return string.Join(Environment.NewLine, Enumerable.Range(0, rs.rowCount).Select(i => { string x = rs.get_fieldsText(0); rs.MoveNext(); return x; }).Reverse());
            };
        }
    }
}
