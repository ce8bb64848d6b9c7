/*
 * Drives cell edits through a page session's repository the way the page does, and checks what
 * comes back: recalculated formulas, conditional formats and validation messages, auto numbers and
 * codes set going by a field's change, barcode values split into their bound fields, and
 * required-field checks. Most tests open their own saved case through CaseTests.OpenSaved, on a
 * server database named for the test. Edit is the shared path: it posts one cell, reads that
 * cell's auto bits, runs the calculation with them, and returns the changed cells keyed by A1
 * address. ChartTests reuses Edit to change chart data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using ESCore3;
using GarsaLio;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class CalcTests
    {
        /// <summary>A saved case of the sample (Title Hello, Amount 12.5) opened for editing.</summary>
        static WebBookRepo Open(string name, out CESTypeConnState st)
        {
            return CaseTests.OpenSaved(name, "<d><f i='Title' v='Hello'/><f i='Amount' v='12.5'/></d>", out st);
        }

        /// <summary>The cell (r, c from 0 on the first sheet) edited, recalculated, validated and what its auto bits name run, as the page does; the changed cells by their A1 address.</summary>
        internal static Dictionary<string, Dictionary<string, object>> Edit(WebBookRepo repo, int r, int c, string v)
        {
            repo.SetPushResult(new GarsaLioPushResult());
            repo.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = r, c = c, v = v, txt = "" } }, true);
            // TryParse leaves auto at 0 when the cell's auto text is empty or not a number, so
            // then only the bits added below reach ExecCal.
            int.TryParse(repo.m_oXlBookData.cells[0][r][c].auto, out int auto);
            bool ops = false, expanded = false, word = false;
            string openIds = "", startRules = "";
            // The cell's own bits are OR-ed with 1 and 16, so an auto of 4 is passed as 21 and an
            // auto of 0 as 17. The ref flags and strings are outputs this helper ignores.
            repo.ExecCal(new CalParamModel { auto = auto | 1 | 16, t = 0, r = r, c = c }, "", new ArrayList(), ref ops, ref expanded, ref openIds, ref word, ref startRules);
            // Keys are A1 addresses of the 0-based row and column, so r 4, c 1 becomes "B5".
            // ToDictionary throws if two changed cells share an address.
            return repo.mhResult.Values.ToDictionary(ch => xlFunc.CellCombiner((int)ch["r"], (int)ch["c"]), ch => ch);
        }

        [Fact]
        public void EditedNumberRecalculatesItsFormulas()
        {
            WebBookRepo repo = Open("edit", out _);
            // B2 (row 1, column 1) feeds B5, which reads double its value here: 150 gives 300 and
            // 20 gives 40; a non-number gives "#VALUE!".
            Dictionary<string, Dictionary<string, object>> changed = Edit(repo, 1, 1, "150");
            Assert.Equal(("300", "300"), ((string)changed["B5"]["v"], (string)changed["B5"]["txt"]));
            Assert.Equal("40", Edit(repo, 1, 1, "20")["B5"]["v"]);
            // Row 6, column 1 is B7; B10 follows it with the same value.
            Assert.Equal("7", Edit(repo, 6, 1, "7")["B10"]["v"]);
            Assert.Equal("#VALUE!", Edit(repo, 1, 1, "abc")["B5"]["v"]);
        }

        [Fact]
        public void ConditionalFormatFollowsTheValueAndValidationReportsFailures()
        {
            WebBookRepo repo = Open("fmt", out _);
            // The amount cell carries its validation setting from the moment the case opens,
            // before any edit.
            Assert.Equal("2", repo.m_oXlBookData.cells[0][1][1].dvt);
            Dictionary<string, object> b2 = Edit(repo, 1, 1, "150")["B2"];
            // The format index in "xl" follows the value: 150 gives "2" and 20 gives "1", and both
            // pass validation ("re" true).
            Assert.Equal(("2", true), (b2["xl"], b2["re"]));
            b2 = Edit(repo, 1, 1, "20")["B2"];
            Assert.Equal(("1", true), (b2["xl"], b2["re"]));
            b2 = Edit(repo, 1, 1, "2000")["B2"];
            // A value outside the range fails validation, and "em" carries the message.
            Assert.Equal((false, "Amount must be from 0 to 1000."), (b2["re"], b2["em"]));
        }

        [Fact]
        public void SavedCasesGetTheNextAutoNumbers()
        {
            // Both cases share one session, so the second save sees the number the first one took.
            CESTypeConnState st = ServerTests.Session("autoid");
            foreach (string title in new[] { "One", "Two" })
            {
                WebBookRepo repo = CaseTests.Page(st);
                Assert.True(repo.CaseNew("1"));
                repo.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = 0, c = 1, v = title, txt = "" } });
                // The auto-id formulas run before each save, so the cases get No 1 and 2 in save
                // order.
                repo.CalFormulasOnAutoIdsBeforeSave(new ArrayList());
                Assert.True(CaseTests.Save(repo, st));
            }
            Assert.Equal("One|1|Two|2", CaseTests.Value(st, "select group_concat(Title || '|' || No, '|') from (select * from sample_main order by No)"));
        }

        [Fact]
        public void ChangedDayGivesRefTheNextAutoNumber()
        {
            WebBookRepo repo = Open("trigautoid", out CESTypeConnState st);
            Assert.Equal("1", Edit(repo, 2, 1, "2026-12-01")["C3"]["v"]);
            // A second page on the same session starts a new case, and its changed day takes the
            // next number, 2.
            WebBookRepo other = CaseTests.Page(st);
            Assert.True(other.CaseNew("1"));
            Assert.Equal("2", Edit(other, 2, 1, "2026-12-02")["C3"]["v"]);
        }

        [Fact]
        public void ChangedAmountGivesCodeItsCode()
        {
            // Changing Amount rebuilds C2's code from Title and the new amount, giving "Hello;20".
            Assert.Equal("Hello;20", Edit(Open("trigencode", out _), 1, 1, "20")["C2"]["v"]);
        }

        [Fact]
        public void ScannedBarcodeFillsItsFieldsAndAShorterOneClearsTheRest()
        {
            WebBookRepo repo = Open("trigdecode", out _);
            // Editing D2 (row 1, column 3) splits the scanned text at ';' into B1 and B2.
            Dictionary<string, Dictionary<string, object>> changed = Edit(repo, 1, 3, "Cy;42");
            Assert.Equal(("Cy", "42"), (changed["B1"]["v"], changed["B2"]["v"]));
            // A value with one part fills B1 and clears B2. A leading empty part, as in ";7",
            // clears B1 and fills B2.
            changed = Edit(repo, 1, 3, "Dan");
            Assert.Equal(("Dan", ""), (changed["B1"]["v"], changed["B2"]["v"]));
            changed = Edit(repo, 1, 3, ";7");
            Assert.Equal(("", "7"), (changed["B1"]["v"], changed["B2"]["v"]));
        }

        [Fact]
        public void RequiredFieldLeftEmptyIsNamedWithItsSheet()
        {
            WebBookRepo repo = Open("notnull", out CESTypeConnState st);
            bool ok = false;
            int sheet = -1;
            ArrayList errs = new ArrayList();
            // With Title filled, ValidNotNull returns true with ok set. After Title is saved
            // empty, ok turns false, sheet names sheet 0, and the first error names field 11.
            Assert.True(repo.ValidNotNull(ref ok, ref sheet, ref errs) && ok);
            Assert.True(CaseTests.Save(repo, st, new PostCell { t = 0, r = 0, c = 1, v = "", txt = "" }));
            repo.ValidNotNull(ref ok, ref sheet, ref errs);
            Assert.Equal((false, 0), (ok, sheet));
            Assert.Equal(11, ((Dictionary<string, object>)errs[0])["fId"]);
        }
    }
}
