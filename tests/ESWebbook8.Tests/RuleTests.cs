/*
 * Checks the sample template's rules: a query rule that fills the item rows from the title, the
 * same rule fired when the title is edited, a query that finds nothing, update and insert rules
 * that run when a case is saved, and the listing of mail rules. Cases are created through
 * ESWebBook.NewCase on the local server and then opened for editing through CaseTests.Page.
 */
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using Es.Types;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class RuleTests
    {
        /// <summary>A case of the sample saved with the values of xml (ESWebBook.NewCase).</summary>
        static void NewCase(CESTypeConnState st, string xml)
        {
            ESWebBook book = new ESWebBook();
            book.conn("127.0.0.1", 8080);
            string msg = "";
            // The result of NewCase is asserted, and errDesc supplies the failure message when it
            // returns false.
            Assert.True(book.NewCase(st.db, "1", 1, ref msg, xml, 0, false, false, true), book.errDesc());
        }

        /// <summary>A case saved with the values of xml, then opened for the page's session.</summary>
        static WebBookRepo Opened(CESTypeConnState st, string xml)
        {
            NewCase(st, xml);
            // Switches the session id before opening, so the page holds the case under a session
            // other than the one set up by ServerTests.Session.
            st.loginInfo.sesId = "page";
            WebBookRepo page = CaseTests.Page(st);
            Assert.True(page.CaseOpen("1", IsReadOnly: false), page.ErrDescription);
            return page;
        }

        /// <summary>The Items that the book's cells show (A7:B9), "Item Qty" of each record that holds any.</summary>
        static string[] Items(WebBookRepo page)
        {
            List<List<cell>> cells = page.m_oXlBookData.cells[0];
            // Covers zero-based rows 6 to 8, which are sheet rows 7 to 9. For a blank record the
            // joined text is a lone space, which Trim empties and Where then drops.
            return Enumerable.Range(6, 3).Select(r => (cells[r][0].v + " " + cells[r][1].v).Trim()).Where(s => s != "").ToArray();
        }

        /// <summary>The page's menu rule (the sample's query rule) applied to the book.</summary>
        static void ApplyQueryRule(WebBookRepo page)
        {
            // Applies every rule listed in RulesManul by id.
            page.ApplyRules("", page.GetBookProp.RulesManul.Select(r => r.Id).ToList(), null);
        }

        [Fact]
        public void QueryRuleFillsItemsAndAgainAfterTheTitleChanges()
        {
            WebBookRepo page = Opened(ServerTests.Session("rulequery"), "<d><f i='Title' v='Ann'/></d>");
            ApplyQueryRule(page);
            Assert.Equal(new[] { "apple 3", "pear 5" }, Items(page));
            // Posts Bob into B1 (zero-based row 0, column 1) without running the rule. The next
            // ApplyQueryRule replaces the two earlier rows with a single one.
            page.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = 0, c = 1, v = "Bob", txt = "" } }, true);
            ApplyQueryRule(page);
            Assert.Equal(new[] { "plum 2" }, Items(page));
        }

        [Fact]
        public void TitleEditedRunsItsQueryRuleAndTheTotalOverItsItems()
        {
            WebBookRepo page = Opened(ServerTests.Session("ruletrigger"), "<d><f i='Amount' v='1'/></d>");
            Dictionary<string, Dictionary<string, object>> changed = CalcTests.Edit(page, 0, 1, "Ann");
            // Editing the title fires its query rule by itself. Ann brings pear into A8, and the
            // total in B10 becomes 3 + 5 = 8.
            Assert.Equal(("pear", "8"), (changed["A8"]["v"], changed["B10"]["v"]));
            changed = CalcTests.Edit(page, 0, 1, "Bob");
            // For Bob the rule writes plum into A7 and clears A8, and the total drops to 2.
            Assert.Equal(("plum", "", "2"), (changed["A7"]["v"], changed["A8"]["v"], changed["B10"]["v"]));
            Assert.Equal(new[] { "plum 2" }, Items(page));
        }

        [Fact]
        public void QueryRuleFindingNothingEmptiesTheItems()
        {
            WebBookRepo page = Opened(ServerTests.Session("rulenone"), "<d><f i='Item' v='apple'/><f i='Qty' v='3'/></d>");
            page.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = 0, c = 1, v = "Nobody", txt = "" } }, true);
            // Posting a title through UpdateArrV does not run the query rule, so the saved apple
            // record is still shown.
            Assert.Equal(new[] { "apple 3" }, Items(page));
            ApplyQueryRule(page);
            Assert.Empty(Items(page));
            // An empty query result clears the rows without setting an error.
            Assert.Equal("", page.ErrDescription);
        }

        [Fact]
        public void UpdateAndInsertRulesWriteOnSave()
        {
            CESTypeConnState st = ServerTests.Session("rulesave");
            // Creating the case is enough for the update and insert rules to write, with no page
            // or explicit save involved.
            NewCase(st, "<d><f i='Title' v='Bob'/><f i='Amount' v='40'/></d>");
            Assert.Equal("40", CaseTests.Value(st, "select Total from sample_customers where Name='Bob'"));
            // The expected text shows the two selected columns joined by a bar.
            Assert.Equal("Bob|40", CaseTests.Value(st, "select Subject, Amount from sample_mail"));
        }

        [Fact]
        public void RuleMailsOfTheTemplate()
        {
            WebBookRepo page = new WebBookRepo(ServerTests.Session("rulemail"));
            // A repository built straight from the session, with no case open, can still list the
            // template's mail rules for template 1 and rule type 1.
            Assert.Equal(new[] { "Mail of the case" }, page.GetRulesMail(new CESType_FilterRule { rtIds = "1", RuleType = "1" }).Select(m => m.RuleName));
        }
    }
}
