/*
 * Shared helpers for opening, saving and querying cases, with tests of cases made from transferred
 * values, re-saving by id, a page opening, editing and saving a case under a lock, row-limited
 * saves, and new page cases. Value runs SQL on the session's server database. Page readies a work
 * folder and a new local database before it builds a repository. OpenSaved chains a server-side
 * NewCase with Page and an editable CaseOpen. Save posts cells, copies the book into the local
 * database and only then saves the case to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLDBCommon;
using ESBasic.Helpers;
using GarsaLio;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class CaseTests
    {
        internal static string Value(CESTypeConnState st, string sql, params string[] args)
        {
            cESParams p = new cESParams();
            // Parameter i gets args[i] with no name, so the values match the '?' placeholders in
            // order.
            for (int i = 0; i < args.Length; i++) p.SetText(i, "", args[i]);
            using (IESRecordset rs = DBHelper.CreateDba(st).ExecQuery(sql, p))
                return rs.eof ? null : string.Join("|", Enumerable.Range(0, rs.fieldCount).Select(i => rs.get_fieldsText(i)));
        }

        static ESWebBook Book(CESTypeConnState st)
        {
            ESWebBook book = new ESWebBook();
            book.conn("127.0.0.1", 8080);
            return book;
        }

        internal static WebBookRepo Page(CESTypeConnState st)
        {
            // All page sessions share one temp folder; CreateDirectory does nothing when the
            // folder exists, while NewDB is called for every new page.
            st.loginInfo.workDir = Path.Combine(Path.GetTempPath(), "eswebtests");
            Directory.CreateDirectory(st.loginInfo.workDir);
            localDB.NewDB(st);
            return new WebBookRepo(st);
        }

        /// <summary>Case 1 of the sample, saved with the transferred values on a server database of its own, opened for editing by a page session.</summary>
        internal static WebBookRepo OpenSaved(string name, string values, out CESTypeConnState st)
        {
            st = ServerTests.Session(name);
            string msg = "";
            ESWebBook book = Book(st);
            Assert.True(book.NewCase(st.db, "1", 1, ref msg, values, 0, false, false, true), book.errDesc());
            WebBookRepo repo = Page(st);
            // Opening with IsReadOnly false locks the case to the session, which the page test
            // sees in rc.lockSes.
            Assert.True(repo.CaseOpen("1", IsReadOnly: false), repo.ErrDescription);
            return repo;
        }

        internal static bool Save(WebBookRepo repo, CESTypeConnState st, params PostCell[] cells)
        {
            repo.UpdateArrV(cells.ToList(), true);
            // The case book shares the repository's book data, properties, tables and calculator,
            // so xl_2_localDb writes the values just posted.
            XlCaseBook book = new XlCaseBook(Util.localDbKey(st)) { m_oXlBookData = repo.m_oXlBookData, thisBook = repo.GetBookProp, m_oTabs = repo.Tabs, moCalculator = repo.moCalculator };
            string openIds = "", prompt = "", err = "";
            // The && means CaseSave runs only after the local copy succeeds; otherwise false comes
            // back and the server is not written.
            return book.xl_2_localDb() && repo.CaseSave(false, "", ref openIds, ref prompt, 0, ref err, 1);
        }

        [Fact]
        public void NewCaseFromTransferredValuesRunsTheTitlesRule()
        {
            CESTypeConnState st = ServerTests.Session("new");
            ESWebBook book = Book(st);
            string msg = "";
            // Fields are named by name ("Title") or by id ("12", read back as Amount). The items
            // read back are apple and pear, not the posted fig, so a rule run on the new case
            // replaced them. The new case also gets a workflow item at step Fill, state 0.
            Assert.True(book.NewCase(st.db, "1", 1, ref msg, "<d><f i='Title' v='Ann'/><f i='12' v='12.5'/><f i='Item' v='fig'/><f i='Qty' v='1'/></d>", 0, true, false, true), book.errDesc());
            Assert.Equal("Ann|12.5", Value(st, "select Title, Amount from sample_main"));
            Assert.Equal("apple|3|pear|5", Value(st, "select group_concat(Item || '|' || cast(Qty as integer), '|') from (select * from sample_items order by Item)"));
            Assert.Equal("Fill:0", Value(st, "select group_concat(wft.name || ':' || wi.state) from wi join wft on wft.id = wi.wftId"));
            // A transfer without Title is refused and leaves an error description.
            Assert.False(book.NewCase(st.db, "1", 1, ref msg, "<d><f i='Amount' v='3'/></d>", 0, true, false, true));
            Assert.NotEqual("", book.errDesc());
            // Two Item values against one Qty are refused.
            Assert.False(book.NewCase(st.db, "1", 1, ref msg, "<d><f i='Title' v='Bo'/><f i='Item' v='fig'/><f i='Item' v='kiwi'/><f i='Qty' v='1'/></d>", 0, false, false, true));
        }

        [Fact]
        public void ReSaveById()
        {
            CESTypeConnState st = ServerTests.Session("resave");
            ESWebBook book = Book(st);
            string msg = "";
            Assert.True(book.NewCase(st.db, "1", 1, ref msg, "<d><f i='Title' v='Hello'/></d>", 0, false, false, true));
            // The saved flag is cleared and the detail rows are deleted, so that ReSave can be
            // seen to set saved to 1 again, leave no lock and keep Title.
            string sql = "update rc set saved=0; delete from sample_items";
            DBHelper.CreateDba(st).ExecSql(ref sql);
            Assert.True(book.ReSave(st.db, "1", 1), book.errDesc());
            Assert.Equal("1||Hello", Value(st, "select saved, ifnull(lockSes, ''), Title from rc join sample_main on rcId=id"));
            // An unknown case id fails, and the message names the id.
            Assert.False(book.ReSave(st.db, "99", 1));
            Assert.Contains("99", book.errDesc());
        }

        [Fact]
        public void CaseOpenedForThePageEditedAndSaved()
        {
            CESTypeConnState st = ServerTests.Session("page");
            string msg = "";
            Assert.True(Book(st).NewCase(st.db, "1", 1, ref msg, "<d><f i='Title' v='Hello'/><f i='Amount' v='12.5'/></d>", 0, false, false, true));
            // The lock records sesId, so it is set before the editing page opens.
            st.loginInfo.sesId = "page";

            WebBookRepo view = Page(st);
            Assert.True(view.CaseOpen("1"), view.ErrDescription);
            List<List<cell>> cells = view.m_oXlBookData.cells[0];
            // On sheet 0, B2 keeps the value 12.5 but shows "12.50", and B5 is its double, 25.
            Assert.Equal(("Hello", "12.5", "12.50", "25"), (cells[0][1].v, cells[1][1].v, cells[1][1].txt, cells[4][1].v));
            Assert.Contains("<ts>", view.GetBookProp.TpXml);
            // The code list is keyed as its StdId plus "_0", the sn that GenerateXML writes, and
            // starts with an empty choice.
            Assert.Equal(new[] { "", "apple", "pear", "plum" }, view.m_oXlBookData.cboDatas["1_0"]);

            WebBookRepo edit = Page(st);
            Assert.True(edit.CaseOpen("1", IsReadOnly: false), edit.ErrDescription);
            Assert.Equal("page", Value(st, "select lockSes from rc where id='1'"));
            Assert.True(Save(edit, st, new PostCell { t = 0, r = 1, c = 1, v = "40", txt = "" }));
            Assert.Equal("40", Value(st, "select Amount from sample_main where rcId='1'"));
            // Checking the book in clears the lock that the editing open set.
            WebBookRepo.CheckInBook(st, edit.GetBookProp, false);
            Assert.Equal("", Value(st, "select ifnull(lockSes, '') from rc where id='1'"));
        }

        [Fact]
        public void SaveLimitedToOneRowKeepsTheOtherRows()
        {
            WebBookRepo repo = OpenSaved("rowsave", "<d><f i='Item' v='apple'/><f i='Qty' v='3'/><f i='Item' v='pear'/><f i='Qty' v='5'/><f i='Item' v='plum'/><f i='Qty' v='7'/></d>", out CESTypeConnState st);
            // Row 7 from 0 is B8, the second item's Qty; it changes from 5 to 6.
            repo.UpdateArrV(new List<PostCell> { new PostCell { t = 0, r = 7, c = 1, v = "6", txt = "" } }, true);
            XlRng row = new XlRng();
            // SetRng counts from 1, so rows 8 to 8 and columns 1 to 2 cover just that item row.
            row.SetRng(8, 1, 8, 2, 1);
            Assert.True(repo.moBaseBook.xl_2_localDb(row, "T2", true), repo.moBaseBook.ErrDescription);
            cESParams kk = new cESParams();
            kk.SetText(0, "", repo.GetBookProp.kk);
            // Rows are ordered by rn as integers, so apple and plum are kept while only pear
            // changes.
            using (IESRecordset rs = repo.localDba.ExecQuery("select group_concat(F21 || ' ' || cast(F22 as integer), ',') from (select * from T2 where kk=? order by cast(rn as integer))", kk))
                Assert.Equal("apple 3,pear 6,plum 7", rs.get_fieldsText(0));
        }

        [Fact]
        public void LinkAndFingerprintFieldsShowTheirKinds()
        {
            List<List<cell>> cells = OpenSaved("kinds", "<d><f i='Title' v='Hello'/></d>", out _).m_oXlBookData.cells[0];
            // The link cell D3 and the fingerprint cell C4 carry their fields' base types in bt.
            Assert.Equal(("20", "21"), (cells[2][3].bt, cells[3][2].bt));
        }

        [Fact]
        public void NewCaseForThePageGetsItsId()
        {
            CESTypeConnState st = ServerTests.Session("pagenew");
            WebBookRepo repo = Page(st);
            Assert.True(repo.CaseNew("1"), repo.ErrDescription);
            Assert.True(Save(repo, st, new PostCell { t = 0, r = 0, c = 1, v = "Fresh", txt = "" }));
            Assert.Equal("Fresh", Value(st, "select Title from sample_main where rcId=?", repo.GetBookProp.RcId));
            // After its first save, the case is no longer new, and its workflow item id matches
            // the book's WiId.
            Assert.False(repo.GetBookProp.IsNew);
            Assert.Equal(repo.GetBookProp.WiId + "|1|Fill:0", Value(st, "select group_concat(wi.id || '|' || wi.wftId || '|' || wft.name || ':' || wi.state) from wi join wft on wft.id = wi.wftId"));
            Assert.Equal("Fill", repo.GetBookProp.wftName);
        }
    }
}
