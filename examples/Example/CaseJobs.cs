// The jobs on cases: creating, opening and saving them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLDBCommon;
using ESCore3;
using GarsaLio.Models;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using ESBasic.Helpers;
using GarsaLio;
using GarsaLio.Utility;

namespace Example
{
    static partial class Program
    {
        /// <summary>The rows of sql on server database db (args bound in order to its ? marks) as a table.</summary>
        static string ServerRows(string db, string sql, params string[] args)
        {
            using (IESRecordset rs = ServerQuery(db, sql, args))
                return Show(rs.ToDataTable());
        }

        /// <summary>A web page's session (sesId page) on database db, with the sample template loaded.</summary>
        static WebBookRepo Page(string db, out CESTypeConnState st)
        {
            LoadSample(db);
            st = DBHelper.GetConnBeforeLogin("127.0.0.1", Port, "", db);
            st.loginInfo.userId = 1;
            st.loginInfo.sesId = "page";
            st.loginInfo.workDir = Path.Combine(Path.GetTempPath(), "eswebpage");
            Directory.CreateDirectory(st.loginInfo.workDir);
            localDB.NewDB(st);
            return new WebBookRepo(st);
        }

        /// <summary>What the page shows of the open book: its caption, the cells that hold values (by address), the dropdowns' options and the count of css styles.</summary>
        static string Content(WebBookRepo repo)
        {
            XlBookData b = repo.m_oXlBookData;
            List<string> lines = new List<string> { "caption: " + b.caption, "template: " + repo.GetBookProp.TpXml.Length + " characters of XML" };
            for (int sh = 0; sh < b.cells.Count; sh++)
                for (int r = 0; r < b.cells[sh].Count; r++)
                    for (int c = 0; c < b.cells[sh][r].Count; c++)
                        if (!string.IsNullOrEmpty(b.cells[sh][r][c].v))
                            lines.Add(b.sheets[sh].name + "!" + xlFunc.CellCombiner(r + 1, c + 1) + " = " + b.cells[sh][r][c].v + (b.cells[sh][r][c].txt != b.cells[sh][r][c].v ? " (" + b.cells[sh][r][c].txt + ")" : ""));
            lines.Add("cells of their own kind (bt 20 a link, 21 a fingerprint): " + string.Join(", ", b.cells.SelectMany((rows, sh) => rows.SelectMany((row, r) => row
                .Select((cl, c) => int.TryParse(cl.bt, out int bt) && bt >= 20 ? xlFunc.CellCombiner(r + 1, c + 1) + " bt " + bt : null))).Where(x => x != null)));
            lines.Add("dropdowns: " + string.Join("; ", b.cboDatas.Select(d => d.Key + ": " + string.Join(",", d.Value.Where(v => v != "")))));
            lines.Add("css styles: " + b.cssLst.Count);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>The page's edits ("A1=text" on the first sheet) put into the book and its cells stored in the local database.</summary>
        static bool Post(WebBookRepo repo, CESTypeConnState st, IEnumerable<string> edits, out string err)
        {
            List<PostCell> ps = new List<PostCell>();
            foreach (string edit in edits)
            {
                int r = 0, c = 0;
                VBFuncs.CellInterpreter(edit.Substring(0, edit.IndexOf('=')), ref r, ref c);
                ps.Add(new PostCell { t = 0, r = r - 1, c = c - 1, v = edit.Substring(edit.IndexOf('=') + 1), txt = "" });
            }
            repo.UpdateArrV(ps, true);
            XlCaseBook book = new XlCaseBook(Util.localDbKey(st)) { m_oXlBookData = repo.m_oXlBookData, thisBook = repo.GetBookProp, m_oTabs = repo.Tabs, moCalculator = repo.moCalculator };
            bool ok = book.xl_2_localDb();
            err = book.ErrDescription;
            return ok;
        }

        /// <summary>One edit of the page ("A1=text" on the first sheet) put into the book and recalculated, validated and what the cell's auto bits name run (rules, charts, conditional formats, auto numbers, codes, barcode decoding); the changed cells are left in mhResult.</summary>
        static void Edit(WebBookRepo repo, string edit)
        {
            int r = 0, c = 0;
            VBFuncs.CellInterpreter(edit.Substring(0, edit.IndexOf('=')), ref r, ref c);
            int.TryParse(repo.m_oXlBookData.cells[0][r - 1][c - 1].auto, out int auto);
            repo.SetPushResult(new GarsaLioPushResult());
            repo.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = r - 1, c = c - 1, v = edit.Substring(edit.IndexOf('=') + 1), txt = "" } }, true);
            bool ops = false, expanded = false, word = false;
            string openIds = "", startRules = "";
            repo.ExecCal(new CalParamModel { auto = auto | 1 | 16, t = 0, r = r - 1, c = c - 1 }, "", new System.Collections.ArrayList(), ref ops, ref expanded, ref openIds, ref word, ref startRules);
        }

        /// <summary>The page's edits put into the book, the auto numbers given, and the case saved: temporarily (temp), or sent on to the flow steps of ids next.</summary>
        static string Save(WebBookRepo repo, CESTypeConnState st, IEnumerable<string> edits, bool temp = false, string next = "")
        {
            if (!Post(repo, st, edits, out string err)) return "failed: " + err;
            repo.CalFormulasOnAutoIdsBeforeSave(new System.Collections.ArrayList());
            string openIds = "", prompt = "";
            return Post(repo, st, new string[0], out err) && repo.CaseSave(temp, next, ref openIds, ref prompt, next == "" ? 0 : 1, ref err, 1) ? "saved case " + repo.GetBookProp.RcId : "failed: " + err;
        }

        static partial void CaseJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // pageopen DB RCID: a saved case opened read-only for the web page, and the page's content
            jobs["pageopen"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                return repo.CaseOpen(a[1]) ? Content(repo) : "failed: " + repo.ErrDescription;
            };
            // pageedit DB RCID [temp|next=STEP,...] CELL=VALUE...: a saved case opened for editing at its open work item, the cells changed and saved (temporarily,
            // or sent on to the flow steps named), and the case checked in; the case's work items and the messages that the save sent the server after it
            jobs["pageedit"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                string wiId = ServerList(a[0], "select id from wi where rcId=? and state=0 order by rowid limit 1", a[1]).FirstOrDefault() ?? "";
                if (!repo.CaseOpen(a[1], wiId, IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                string next = string.Join(",", a.Where(x => x.StartsWith("next=")).SelectMany(x => x.Substring(5).Split(','))
                    .Select(step => ServerList(a[0], "select id from wft where rtId='1' and name=?", step).FirstOrDefault() ?? step));
                string last = ServerList("esserver", "select ifnull(max(id), 0) from msg")[0];
                string saved = Save(repo, st, a.Skip(2).Where(x => x != "temp" && !x.StartsWith("next=")), a.Contains("temp"), next)
                    + Environment.NewLine + "work items: " + string.Join(", ", ServerList(a[0], "select wft.name || case wi.state when 0 then ' open ' else ' done ' end || wi.id"
                        + " from wi join wft on wft.id = wi.wftId where wi.rcId=? order by wi.rowid", a[1]))
                    + Environment.NewLine + "sent: " + string.Join(Environment.NewLine, ServerList("esserver", "select xml from msg where id>? order by id", last));
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return saved + Environment.NewLine + ServerRows(a[0], "select * from sample_main where rcId=?", a[1])
                    + Environment.NewLine + ServerRows(a[0], "select id, lockSes from rc where id=?", a[1]);
            };
            // pagenew DB CELL=VALUE...: a new case opened for the page, filled and saved, and the work item it stands at
            jobs["pagenew"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseNew("1")) return "failed: " + repo.ErrDescription;
                string saved = Save(repo, st, a.Skip(1))
                    + Environment.NewLine + "work item " + repo.GetBookProp.WiId + " at step " + repo.GetBookProp.wftName + "; work items: " + WorkItems(a[0], repo.GetBookProp.RcId);
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return saved + Environment.NewLine + ServerRows(a[0], "select * from sample_main where rcId=?", repo.GetBookProp.RcId);
            };
            // edit DB RCID CELL=VALUE...: a case opened for editing, each cell changed in turn, recalculated, validated and what its auto bits name run, the changed cells shown
            jobs["edit"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1], IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                List<string> lines = new List<string>();
                foreach (string edit in a.Skip(2))
                {
                    Edit(repo, edit);
                    lines.Add(edit + ":");
                    foreach (Dictionary<string, object> ch in repo.mhResult.Values)
                        lines.Add("  " + xlFunc.CellCombiner(Convert.ToInt32(ch["r"]), Convert.ToInt32(ch["c"])) + " " + string.Join(" ", ch.Where(p => !"t r c".Split(' ').Contains(p.Key)).Select(p => p.Key + "=" + p.Value)));
                }
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return string.Join(Environment.NewLine, lines);
            };
            // validnotnull DB RCID [CELL=VALUE...]: a case opened for editing, cells changed, and its required fields checked
            jobs["validnotnull"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1], IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                if (!Post(repo, st, a.Skip(2), out string err)) return "failed: " + err;
                bool ok = false;
                int sheet = -1;
                System.Collections.ArrayList errs = new System.Collections.ArrayList();
                repo.ValidNotNull(ref ok, ref sheet, ref errs);
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return ok ? "all required fields are filled" : "required fields empty on sheet " + sheet + ": " + Newtonsoft.Json.JsonConvert.SerializeObject(errs);
            };
            // rows DB RCID addrow|delrow ROW N [CELL=VALUE...] or addcol|delcol COL N [CELL=VALUE...]: N rows inserted at, or deleted from, ROW of the detail table
            // of a case opened for editing (N columns at COL of the table repeating by column), cells filled, and the case saved
            jobs["rows"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1], IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                int at = int.Parse(a[3]), n = int.Parse(a[4]);
                bool byRow = a[2].EndsWith("row");
                string err = "";
                if (a[2].StartsWith("del") && !repo.CanDelRC(0, byRow ? "r" : "c", at, n, ref err)) return "refused: " + err;
                int row = byRow ? at : repo.Tabs.Tables.First(t => t.Style == CESTBase.CESEnum.CESEnum_TabStyle.Columns).Rng.r1;
                repo.ExpandRowCol(a[2], n, 0, row - 1, byRow ? 0 : at - 1);
                foreach (string edit in a.Skip(5)) Edit(repo, edit);
                string saved = Save(repo, st, new string[0]);
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return saved + Environment.NewLine + Content(repo) + Environment.NewLine + ServerRows(a[0], byRow ? "select Item, Qty from sample_items where rcId=?" : "select Month, Plan from sample_months where rcId=? order by rn", a[1]);
            };
            // resave DB RCIDS: saved cases opened, saved and checked in again by id (ESWebBook.ReSave)
            jobs["resave"] = a =>
            {
                LoadSample(a[0]);
                ESWebBook book = new ESWebBook();
                book.conn("127.0.0.1", Port);
                return book.ReSave(a[0], a[1], 1) ? "resaved " + a[1] : "failed: " + book.errDesc();
            };
            // newcase DB TRANSFERXML [notnull]: a new case of the sample template, with initial values (<d><f i="F11" v="..."/></d>), saved, and its work items
            jobs["newcase"] = a =>
            {
                LoadSample(a[0]);
                ESWebBook book = new ESWebBook();
                book.conn("127.0.0.1", Port);
                string wiMsg = "";
                if (!book.NewCase(a[0], "1", 1, ref wiMsg, a[1], 0, a.Length > 2 && a[2] == "notnull", false, true))
                    return "failed: " + book.errDesc();
                return "saved" + Environment.NewLine + ServerRows(a[0], "select * from sample_main order by cast(rcId as integer) desc limit 1")
                    + Environment.NewLine + "work items: " + WorkItems(a[0], ServerList(a[0], "select max(cast(id as integer)) from rc")[0]);
            };
        }
    }
}
