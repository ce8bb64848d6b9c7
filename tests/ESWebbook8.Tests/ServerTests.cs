/*
 * Exercises server-facing helpers: reaching the server, the settings file, value display and
 * number formats from cell styles, recordset-to-DataTable conversion, filter text parsing, posting
 * a case into the local database, and messages sent to the server. Session gives each caller a
 * fresh database named with a GUID suffix, logs in as user 1 with session s1, and loads the sample
 * scripts in a fixed order. Tests that need a database call Session first and build their
 * accessors from the state it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using CESTBase;
using CLDBCommon;
using ESBasic.Helpers;
using ESCore3;
using GarsaLio;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using GarsaLio.Utility.Im;
using Xunit;

namespace ESWebbook8.Tests
{
    public class ServerTests
    {
        /// <summary>A session on a server database of its own, with the sample template loaded.</summary>
        internal static CESTypeConnState Session(string db)
        {
            // The "N" GUID suffix (32 hex digits, no dashes) gives every call a database of its
            // own, so tests never share data.
            CESTypeConnState st = DBHelper.GetConnBeforeLogin("127.0.0.1", 8080, "", db + Guid.NewGuid().ToString("N"));
            st.loginInfo.userId = 1;
            st.loginInfo.userName = "tester";
            st.loginInfo.sesId = "s1";
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server");
            // Runs sample.sql first, then sample_form.sql, then every other sample_*.sql in name
            // order. sample_form.sql is filtered out of the wildcard so it runs only once.
            foreach (string file in new[] { "sample.sql", "sample_form.sql" }.Select(f => Path.Combine(dir, f))
                .Concat(Directory.GetFiles(dir, "sample_*.sql").Where(f => Path.GetFileName(f) != "sample_form.sql").OrderBy(f => f)))
            {
                string sql = File.ReadAllText(file);
                DBHelper.CreateDba(st).ExecSql(ref sql);
            }
            return st;
        }

        [Fact]
        public void LoginReachesOnlyThisMachine()
        {
            ESWebBook book = new ESWebBook();
            Assert.True(book.conn("127.0.0.1", 8080));
            // The .invalid domain is reserved and never resolves, so the connection must fail and
            // errDesc must say why.
            Assert.False(book.conn("example.invalid", 8080));
            Assert.Contains("cannot be reached", book.errDesc());
        }

        [Fact]
        public void SettingsFileRoundTrip()
        {
            string path = Path.GetTempFileName();
            new WebSocketSetting { Name = "alice", Pw = "s3cret", Ssl = true, Cert = new byte[] { 1, 2, 3 } }.ToXmlFile(path);
            WebSocketSetting s = WebSocketSetting.FromXmlFile(path);
            Assert.Equal(("alice", "s3cret", true), (s.Name, s.Pw, s.Ssl));
            Assert.Equal(new byte[] { 1, 2, 3 }, s.Cert);
            // The password must not appear in plain text in the saved file, even though it reads
            // back unchanged.
            Assert.DoesNotContain("s3cret", File.ReadAllText(path));
            // A missing file yields a setting with default members rather than an exception.
            WebSocketSetting none = WebSocketSetting.FromXmlFile(path + ".missing");
            Assert.Equal((null, null, false, null), (none.Name, none.Pw, none.Ssl, none.Cert));
        }

        static string Display(string t, string nfl, string s, string v)
        {
            XmlDocument doc = new XmlDocument();
            // Builds one style entry for field 7, with its type t, the same format in nf and nfl,
            // and a style name s.
            doc.LoadXml("<sts><st flds='7' t='" + t + "' nf='" + nfl + "' nfl='" + nfl + "' s='" + s + "'/></sts>");
            string text = "", style = "";
            new ESFormat(doc.DocumentElement).getValByStyle("7", ref v, ref text, ref style);
            // Returns the text with any style appended, so a colour chosen by the format shows up
            // after the value, as in "(5.00)textcolor:#FF0000".
            return text + style;
        }

        [Fact]
        public void FieldDisplayByCellStyle()
        {
            Assert.Equal("1,234.50", Display("1", "#,##0.00", "", "1234.5"));
            Assert.Equal("(5.00)textcolor:#FF0000", Display("0", "0.00;[红色](0.00)", "", "-5"));
            Assert.Equal("二〇二四年三月二十八日", Display("3", "", "d1", "2024-03-28"));
            Assert.Equal("二〇二四年十月二十日", Display("3", "", "d1", "2024-10-20"));
            Assert.Equal("12:30 PM", Display("0", "hh:mm AM/PM", "", "2024-03-05 12:30"));
            Assert.Equal("12:30 AM", Display("0", "hh:mm AM/PM", "", "2024-03-05 00:30"));
            Assert.Equal("01:30 pm", Display("0", "hh:mm am/pm", "", "2024-03-05 13:30"));
            Assert.Equal("13:30", Display("0", "h:mm", "", "2024-03-05 13:30"));
            // A value that does not parse as a number comes back unchanged under a number format.
            Assert.Equal("abc", Display("1", "0.00", "", "abc"));
        }

        [Fact]
        public void CellNumberFormatFollowsTheFieldOverTheCell()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r><ts><t><f i='7' sh='1' r1='2' r2='4' c1='3' c2='3'/></t></ts><sts><st flds='7' nf='0.0%' nfl='0.0%'/></sts></r>");
            ESFormat format = new ESFormat((XmlElement)doc.SelectSingleNode("r/sts"));
            string local = "";
            // Field 7 covers sheet 1, rows 2 to 4, column 3. Cell (1, 3, 3) falls inside and takes
            // the field's format, while row 5 lies outside and gets "".
            Assert.Equal("0.0%", format.getCellNumberFormat(doc.DocumentElement, 1, 3, 3, ref local));
            Assert.Equal("", format.getCellNumberFormat(doc.DocumentElement, 1, 5, 3, ref local));
        }

        [Fact]
        public void RecordSetIntoDataTable()
        {
            IDBAccessor local = DBHelper.CreateDba2Local("t-" + Guid.NewGuid().ToString("N"));
            string sql = "create table p (name text, price double, day datetime); insert into p values ('pen', 1.25, '2024-03-05'), ('ink', 12, 'never')";
            local.ExecSql(ref sql);
            DataTable t = local.ExecQuery("select name, price, day from p").ToDataTable();
            // Column types follow the declared SQL types: double becomes decimal and datetime
            // becomes DateTime.
            Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(DateTime) }, t.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(new object[] { "pen", 1.25m, new DateTime(2024, 3, 5) }, t.Rows[0].ItemArray);
            // The text 'never' cannot be read as a date, so it comes out as DBNull.
            Assert.Equal(DBNull.Value, t.Rows[1]["day"]);
        }

        static ESStdList List()
        {
            ESStdList std = new ESStdList();
            std.Flds.Add(new ESStdListFld { FldId = 1, RealName = "Title", BaseType = 2 });
            // BaseType 1 maps to esTypeNum, as the check on the first condition below shows.
            std.Flds.Add(new ESStdListFld { FldId = 2, RealName = "Amount", BaseType = 1 });
            return std;
        }

        [Fact]
        public void FilterTextsIntoConditions()
        {
            // A plain keyword becomes a contains pattern, while a leading "=" keeps it as an exact
            // match.
            Assert.Equal("%pen%", "pen".ToKeywordFilter());
            Assert.Equal("=pen", "=pen".ToKeywordFilter());
            CESType_DataFilterCond cond = "<c><c rtfId='2' op1='between' v1='1' v2='9' logic='and'/><c rtfId='1' v1='pen'/></c>".ToFilterCond(List());
            // rtfId selects the field by FldId. The second condition has no op and gets "=". The
            // Replace collapses the double spaces left by empty parts.
            Assert.Equal(new[] { "Amount between 1 9 and", "Title = pen " }, cond.CondList.Select(c => $"{c.FName} {c.op} {c.v} {c.v1} {c.Logic}".Replace("  ", " ")));
            Assert.Equal(CESEnum.CESEnum_BaseType.esTypeNum, cond.CondList[0].BaseType);
            CESType_DataFilterCond grp = "F1:red pen,F1:ink,F2:3".ToGrpCond(List());
            // The two F1 values merge into one Title condition whose value text holds both, while
            // F2 keeps a separate condition.
            Assert.Equal(new[] { "Title=red pen|*1+|-0|ink", "Amount=3" }, grp.CondList.Select(c => c.FName + c.op + c.v));
        }

        [Fact]
        public void PostedCaseIntoLocalDatabase()
        {
            CESTypeConnState st = Session("local");
            IDBAccessor local = localDB.NewDB(st);
            // Options for two keys. Only those of k1 should come back from GetOpsHash.
            string sql = "insert into case_dd_v (kk, cboName, v) values ('k1', 'Unit', 'box'), ('k1', 'Unit', 'piece'), ('k2', 'Unit', 'other')";
            local.ExecSql(ref sql);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><d><t i='2'><r n='1'><f i='21' bt='2' v='apple'/><f i='22' bt='1' v='3'/></r><r n='2' nu='1'><f i='21' bt='2' v=''/></r>"
                + "<r n='3'><f i='21' bt='2' v='pear'/><f i='22' bt='1' v='5'/></r></t></d></root>");
            // Writes table 2's records into T2, keyed by kk, with one column per field id (F21,
            // F22).
            localDB.RcXml2LocalDB(doc.DocumentElement, "1", "k1", local, Util.localDbKey(st));
            DataTable rows = local.ExecQuery("select rn, F21, F22 from T2 where kk='k1' order by rn").ToDataTable();
            // Record 2, marked nu='1', is not stored, so only records 1 and 3 remain.
            Assert.Equal(new[] { "1 apple 3", "3 pear 5" }, rows.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            Dictionary<string, System.Collections.ArrayList> ops = localDB.GetOpsHash(local, "k1");
            // The option list for Unit starts with an empty entry, followed by the k1 options in
            // insert order.
            Assert.Equal(new object[] { "", "box", "piece" }, ops["Unit"].ToArray());
        }

        [Fact]
        public void PostedCaseWithoutRecordsEndsItsTransaction()
        {
            CESTypeConnState st = Session("localempty");
            IDBAccessor local = localDB.NewDB(st);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root/>");
            localDB.RcXml2LocalDB(doc.DocumentElement, "1", "k1", local, Util.localDbKey(st));
            // A post with no records must not leave a transaction open.
            Assert.False(local.inTrans);
            // Table 1's record has no fields. The write must still commit table 2's record and
            // close its transaction.
            doc.LoadXml("<root><d><t i='1'><r n='1'/></t><t i='2'><r n='1'><f i='21' bt='2' v='fig'/></r></t></d></root>");
            localDB.RcXml2LocalDB(doc.DocumentElement, "1", "k1", local, Util.localDbKey(st));
            Assert.False(local.inTrans);
            Assert.Equal("fig", local.ExecQuery("select F21 from T2 where kk='k1'").get_fieldsText(0));
        }

        [Fact]
        public void MessagesReachTheServer()
        {
            CESTypeConnState st = Session("msg");
            IDBAccessor server = DBHelper.CreateDba(st, "esserver");
            int before = server.ExecQuery("select count(1) from msg").get_fieldsInt(0);
            // The call with an empty id list adds no row, so only two of the three calls reach the
            // msg table.
            ImMsg.SendWiMsg2ESServer(st, "5,6");
            ImMsg.SendWiMsg2ESServer(st, "");
            ImMsg.SendSesTerminateMsg2ESServer(st, "s9");
            // Reads the last two rows by id: the work-item message, then the termination message.
            IESRecordset rs = server.ExecQuery("select xml from msg where id > (select max(id) - 2 from msg) order by id");
            Assert.Equal(before + 2, server.ExecQuery("select count(1) from msg").get_fieldsInt(0));
            XmlDocument wi = new XmlDocument();
            wi.LoadXml(rs.get_fieldsText(0));
            // from combines the user id, the host, the database and the session id.
            Assert.Equal(("5,6", "1", "1@127.0.0.1|" + st.db + "/s1"), (wi.DocumentElement.GetAttribute("wiId"), wi.DocumentElement.GetAttribute("esop"), wi.DocumentElement.GetAttribute("from")));
            rs.MoveNext();
            Assert.Contains("stopSesIds=\"s9\"", rs.get_fieldsText(0));
        }
    }
}
