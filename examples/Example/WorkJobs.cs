// The jobs on work items, deletion, signatures, case files and template preview.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CLDBCommon;
using ESBasic.Helpers;
using ESCore3;
using GarsaLio;
using GarsaLio.Models;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;

namespace Example
{
    static partial class Program
    {
        /// <summary>The rows of sql on server database db, args bound in order to its ? marks.</summary>
        static IESRecordset ServerQuery(string db, string sql, params string[] args)
        {
            cESParams p = new cESParams();
            for (int i = 0; i < args.Length; i++) p.SetText(i, "", args[i]);
            return DBHelper.CreateDba(DBHelper.GetConnBeforeLogin("127.0.0.1", Port, "", db)).ExecQuery(sql, p);
        }

        /// <summary>The first column of sql's rows on server database db, args bound in order to its ? marks.</summary>
        static List<string> ServerList(string db, string sql, params string[] args)
        {
            List<string> list = new List<string>();
            using (IESRecordset rs = ServerQuery(db, sql, args))
                for (; !rs.eof; rs.MoveNext()) list.Add(rs.get_fieldsText(0));
            return list;
        }

        /// <summary>The work items of case rcId in the order they were made: their step and whether they are open or done.</summary>
        static string WorkItems(string db, string rcId)
        {
            return string.Join(", ", ServerList(db, "select wft.name || case wi.state when 0 then ' open' else ' done' end from wi join wft on wft.id = wi.wftId where wi.rcId=? order by wi.rowid", rcId));
        }

        static partial void WorkJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // delete DB RCIDS: cases of the sample template deleted by id (comma-separated), and the cases that the server still has
            jobs["delete"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                string done = repo.Delete(a[1].Split(',').ToList(), "1") ? "deleted " + a[1] : "failed: " + repo.ErrDescription;
                return done + Environment.NewLine + ServerRows(a[0], "select rc.id, Title from rc left join sample_main on rcId = rc.id order by cast(rc.id as integer)");
            };
            // flow DB RCID forward|back|undo[=STEP]...: the case's open work items dealt with forward or back, or its last sent one (at STEP) taken
            // back, in turn, and its work items after each
            jobs["flow"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                List<string> lines = new List<string> { "start: " + WorkItems(a[0], a[1]) };
                foreach (string act in a.Skip(2))
                {
                    string step = act.StartsWith("undo=") ? act.Substring(5) : "";
                    bool ok = act.StartsWith("undo")
                        ? repo.Undo(a[1], ServerList(a[0], "select wi.id from wi join wft on wft.id = wi.wftId where wi.rcId=? and wi.state=1 and ? in ('', wft.name)"
                            + " order by wi.rowid desc limit 1", a[1], step).FirstOrDefault() ?? "")
                        : repo.DealWis("1", a[1], string.Join(",", ServerList(a[0], "select id from wi where rcId=? and state=0", a[1])), "", act == "back");
                    lines.Add(act + ": " + (ok ? WorkItems(a[0], a[1]) : "failed: " + repo.ErrDescription));
                }
                return string.Join(Environment.NewLine, lines);
            };
            // sign DB RCID SIGNER SIGNID [CELL=VALUE...]: the sample's signature field (D1) of a case signed by SIGNER with signature SIGNID and saved; then the case opened
            // again; with edits, they are saved without a new signature and the case opened again once more
            jobs["sign"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1], IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                repo.SetSignContent(15, int.Parse(a[3]));
                string saved = Save(repo, st, new[] { "D1=" + a[2] });
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                WebBookRepo again = Page(a[0], out st);
                if (!again.CaseOpen(a[1])) return saved + Environment.NewLine + "failed: " + again.ErrDescription;
                ESSignRcRepo signs = new ESSignRcRepo();
                signs.Connect(st);
                string lines = saved + Environment.NewLine + "opened again: D1 = " + again.m_oXlBookData.cells[0][0][3].v + Environment.NewLine + string.Join(Environment.NewLine,
                    signs.GetListByRcId(a[1]).Select(s => "signature of field " + s.RtfId + ": sign " + s.SignId + ", protecting fields '" + s.BindRtfIds + "' = '" + s.ProtectContent + "'"));
                if (a.Length == 4) return lines;
                WebBookRepo edit = Page(a[0], out st);
                if (!edit.CaseOpen(a[1], IsReadOnly: false)) return lines + Environment.NewLine + "failed: " + edit.ErrDescription;
                lines += Environment.NewLine + string.Join(" ", a.Skip(4)) + " " + Save(edit, st, a.Skip(4));
                WebBookRepo.CheckInBook(st, edit.GetBookProp, false);
                WebBookRepo last = Page(a[0], out st);
                return last.CaseOpen(a[1]) ? lines + Environment.NewLine + "opened again: D1 = " + last.m_oXlBookData.cells[0][0][3].v : lines + Environment.NewLine + "failed: " + last.ErrDescription;
            };
            // rcfile DB RCID DIR: the file of a case written under folder DIR (the template set to save case files), its cells' values, and the folder removed again
            jobs["rcfile"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1])) return "failed: " + repo.ErrDescription;
                cTmp tmp = new cTmpRepo().GetOne_Local(repo.GetBookProp.RtId, Util.localDbKey(st));
                tmp.Prop.SaveFile = true;
                string err = "";
                string file = repo.CreateRcFile(repo.moTpRoot_old, a[2], true, ref err, "", tmp);
                if (file == "") return "failed: " + err + repo.ErrDescription;
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                string cells = string.Join(", ", doc.SelectNodes("WebContent/cs/cssh/c[val]").Cast<XmlElement>()
                    .Select(c => xlFunc.CellCombiner(int.Parse(c.GetAttribute("r1")), int.Parse(c.GetAttribute("c1"))) + "=" + c["val"].GetAttribute("v")));
                repo.DeleteRcFile(a[2]);
                return "written: " + file + Environment.NewLine + "cells: " + cells + Environment.NewLine + "folder removed: " + !Directory.Exists(a[2]);
            };
            // preview DB RTID: a template's empty form built for preview, as the page shows it
            jobs["preview"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.NewBookForPreview(a[1])) return "failed: " + repo.ErrDescription;
                XlBookData b = repo.m_oXlBookData;
                return string.Join(Environment.NewLine, b.sheets.Select((sh, i) => sh.name + ": " + b.cells[i].Count + " rows, " + string.Join(", ", b.cells[i]
                    .SelectMany((row, r) => row.Select((c, col) => (c, at: xlFunc.CellCombiner(r + 1, col + 1)))).Where(x => !string.IsNullOrEmpty(x.c.v)).Select(x => x.at + "=" + x.c.v)))
                    .Concat(new[] { "css styles: " + string.Join(", ", b.cssLst.Keys) }));
            };
        }
    }
}
