// The jobs on a template's rules: a query rule filling a case as a user picks it, update and
// insert rules writing to the server's data on save, and the rule mails.
using System;
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using ESCore3;
using Es.Types;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;

namespace Example
{
    static partial class Program
    {
        /// <summary>The sample's Items as the book's cells show them: "Item Qty" of each record that holds any.</summary>
        static string Items(WebBookRepo repo)
        {
            XlField item = repo.Tabs.GetFld(21), qty = repo.Tabs.GetFld(22);
            List<List<cell>> cells = repo.m_oXlBookData.cells[item.sheetId - 1];
            List<string> rows = Enumerable.Range(item.Rng.r1, item.Rng.r2 - item.Rng.r1 + 1)
                .Select(r => (cells[r - 1][item.Rng.c1 - 1].v + " " + cells[r - 1][qty.Rng.c1 - 1].v).Trim()).Where(s => s != "").ToList();
            return rows.Count == 0 ? "(none)" : string.Join("; ", rows);
        }

        static partial void RuleJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // rulequery DB TITLE [TITLE2]: a case of Title TITLE saved, opened for the page and the query rule applied, as a
            // user picks it from the menu of rules: the Items it filled; then, with TITLE2, the Title changed and the rule applied again
            jobs["rulequery"] = a =>
            {
                WebBookRepo maker = Page(a[0], out CESTypeConnState st);
                if (!maker.CaseNew("1")) return "failed: " + maker.ErrDescription;
                string text = Save(maker, st, new[] { "B1=" + a[1] });
                WebBookRepo.CheckInBook(st, maker.GetBookProp, false);
                WebBookRepo page = Page(a[0], out st);
                if (!page.CaseOpen(maker.GetBookProp.RcId, IsReadOnly: false)) return "failed: " + page.ErrDescription;
                CaseBookRuleManul rule = page.GetBookProp.RulesManul.First();
                foreach (string title in a.Skip(1))
                {
                    page.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = 0, c = 1, v = title, txt = "" } }, true);
                    page.ApplyRules("", new List<string> { rule.Id }, null);
                    text += Environment.NewLine + "Title " + title + ", rule '" + rule.Name + "' applied: Items " + Items(page);
                }
                WebBookRepo.CheckInBook(st, page.GetBookProp, false);
                return text;
            };
            // rulesave DB TITLE AMOUNT: a new case of Title and Amount saved (ESWebBook.NewCase), which applies the update and
            // insert rules before it saves; the server's customers and mails after
            jobs["rulesave"] = a =>
            {
                LoadSample(a[0]);
                ESWebBook book = new ESWebBook();
                book.conn("127.0.0.1", Port);
                string wiMsg = "";
                if (!book.NewCase(a[0], "1", 1, ref wiMsg, "<d><f i='Title' v='" + a[1] + "'/><f i='Amount' v='" + a[2] + "'/></d>", 0, false, false, true))
                    return "failed: " + book.errDesc();
                return "saved" + Environment.NewLine + ServerRows(a[0], "select * from sample_customers") + Environment.NewLine + ServerRows(a[0], "select * from sample_mail");
            };
            // rulemails DB: the sample template's rule mails (GetRulesMail)
            jobs["rulemails"] = a =>
            {
                WebBookRepo page = Page(a[0], out CESTypeConnState st);
                cRuleInsDTs mails = page.GetRulesMail(new CESType_FilterRule { rtIds = "1", RuleType = ((int)CESTBase.CESEnum.CESEnum_cRuleInsType.cRuleMailDT).ToString() });
                return string.Join(Environment.NewLine, mails.Select(m => m.RuleName + (m.AttForm ? " (the form attached, fields " + m.AttShowRtfIds + ")" : " (no form attached)")));
            };
        }
    }
}
