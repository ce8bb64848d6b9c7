/*
 * Exercises WebBookRepo against a server session made for each test. Page creates cases through
 * ESWebBook over a local connection, prepares the work folder and local database, and returns a
 * repository for that session. The tests drive deletion, dealing work items forward and back,
 * undo, saving with a named next step, signatures, case files and previews. They check the results
 * by querying tables through Rows, which flattens any query to one string. Items and Open read
 * only case 1, so most tests make a single case and rely on its id being 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CLDBCommon;
using GarsaLio;
using ESBasic.Helpers;
using ESCore3;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class WorkTests
    {
        /// <summary>The rows of sql on the session's server, each its columns split by '|', the rows by ';'.</summary>
        static string Rows(CESTypeConnState st, string sql)
        {
            using (IESRecordset rs = DBHelper.CreateDba(st).ExecQuery(sql))
            {
                List<string> rows = new List<string>();
                // Each row's fields are read as text by index, from 0 to fieldCount - 1. Two rows
                // (1, a) and (2, b) give "1|a;2|b", and an empty result gives "".
                for (; !rs.eof; rs.MoveNext()) rows.Add(string.Join("|", Enumerable.Range(0, rs.fieldCount).Select(i => rs.get_fieldsText(i))));
                return string.Join(";", rows);
            }
        }

        /// <summary>A session on a server of its own with cases of the sample template titled titles, saved (ids 1, 2, ...), and a page of it.</summary>
        static WebBookRepo Page(out CESTypeConnState st, params string[] titles)
        {
            st = ServerTests.Session("work");
            ESWebBook book = new ESWebBook();
            book.conn("127.0.0.1", 8080);
            string msg = "";
            foreach (string title in titles)
                Assert.True(book.NewCase(st.db, "1", 1, ref msg, "<d><f i='Title' v='" + title + "'/></d>", 0, false, false, true), book.errDesc());
            // CreateDirectory returns the folder if it already exists, so every test reuses the
            // same eswebwork folder under the temp path.
            st.loginInfo.workDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eswebwork")).FullName;
            localDB.NewDB(st);
            return new WebBookRepo(st);
        }

        /// <summary>Case 1's work items in the order they were made: step name and state.</summary>
        static string Items(CESTypeConnState st) => Rows(st, "select wft.name || ':' || wi.state from wi join wft on wft.id = wi.wftId where rcId='1' order by wi.rowid");

        /// <summary>
        /// If several items were open, their ids would come back joined by ';'. The tests call this
        /// only when one item is open, so the result is a single id.
        /// </summary>
        static string Open(CESTypeConnState st) => Rows(st, "select id from wi where state=0 and rcId='1'");

        [Fact]
        public void CasesDeletedById()
        {
            WebBookRepo page = Page(out CESTypeConnState st, "One", "Two", "Kept");
            // Deleting cases 1 and 2 leaves only case 3. The join with sample_main shows that the
            // case row and its data row both survive only for case 3.
            Assert.True(page.Delete(new List<string> { "1", "2" }, "1"), page.ErrDescription);
            Assert.Equal("3|Kept", Rows(st, "select id, Title from rc join sample_main on rcId=id"));
            // An unknown id makes the call fail, and the error text names that id.
            Assert.False(page.Delete(new List<string> { "9" }, "1"));
            Assert.Contains("9", page.ErrDescription);
        }

        [Fact]
        public void WorkItemsDealtForwardAndBack()
        {
            WebBookRepo page = Page(out CESTypeConnState st, "One");
            string fill = Open(st);
            // With the trailing flag set, dealing the Fill item fails. On Approve below, the same
            // flag closes Approve and opens a new Fill item, so the flag sends the work back a
            // step.
            Assert.False(page.DealWis("1", "1", fill, "", true));
            Assert.True(page.DealWis("1", "1", fill, ""), page.ErrDescription);
            Assert.Equal("Fill:1;Approve:0", Items(st));
            Assert.True(page.DealWis("1", "1", Open(st), "", true), page.ErrDescription);
            // The new Fill item is appended after the closed ones, because Items orders by rowid.
            Assert.Equal("Fill:1;Approve:1;Fill:0", Items(st));
        }

        [Fact]
        public void UndoTakesBackWhileTheNextStepIsUntouched()
        {
            WebBookRepo page = Page(out CESTypeConnState st, "One");
            string fill = Open(st);
            Assert.True(page.DealWis("1", "1", fill, ""));
            // Undo reopens Fill and removes the Approve item while it is still untouched.
            Assert.True(page.Undo("1", fill), page.ErrDescription);
            Assert.Equal("Fill:0", Items(st));
            Assert.True(page.DealWis("1", "1", fill, ""));
            Assert.True(page.DealWis("1", "1", Open(st), ""));
            // Once Approve has been dealt, undoing Fill fails, sets an error and leaves both items
            // closed.
            Assert.False(page.Undo("1", fill));
            Assert.NotEqual("", page.ErrDescription);
            Assert.Equal("Fill:1;Approve:1", Items(st));
        }

        [Fact]
        public void SaveSendsTheCaseOnToTheStepNamed()
        {
            WebBookRepo page = Page(out CESTypeConnState st, "One");
            string fill = Open(st), openIds = "", prompt = "", err = "";
            Assert.True(page.CaseOpen("1", fill, IsReadOnly: false), page.ErrDescription);
            // Neither saving with the first flag set nor saving with no target moves the case on,
            // as the next line shows.
            Assert.True(page.CaseSave(true, "2", ref openIds, ref prompt, 1, ref err, 1) && page.CaseSave(false, "", ref openIds, ref prompt, 1, ref err, 1), err);
            Assert.Equal("Fill:0", Items(st));
            // Naming step "2" with the flag clear closes Fill and opens Approve.
            Assert.True(page.CaseSave(false, "2", ref openIds, ref prompt, 1, ref err, 1), err);
            Assert.Equal("Fill:1;Approve:0", Items(st));
            cESParams p = new cESParams();
            // The LIKE pattern looks for one message whose xml holds wiId set to the new Approve
            // id followed by the Fill id.
            p.SetText(0, "", "%wiId=\"" + Open(st) + "," + fill + "\"%");
            using (IESRecordset rs = DBHelper.CreateDba(st, "esserver").ExecQuery("select count(1) from msg where xml like ?", p))
                Assert.Equal(1, rs.get_fieldsInt(0));
        }

        /// <summary>Case 1 opened for editing, D1 (Signer) signed with signId unless it is 0, the cells changed and saved, and checked in; then opened again: D1.</summary>
        static string SaveAndReopen(CESTypeConnState st, int signId, params PostCell[] cells)
        {
            WebBookRepo page = new WebBookRepo(st);
            Assert.True(page.CaseOpen("1", IsReadOnly: false), page.ErrDescription);
            // 15 is the rtfId that the sign_rc check below reads.
            if (signId > 0) page.SetSignContent(15, signId);
            Assert.True(CaseTests.Save(page, st, cells));
            // The book is checked in before a fresh repository reopens the case, so the returned
            // value is what was stored.
            WebBookRepo.CheckInBook(st, page.GetBookProp, false);
            WebBookRepo again = new WebBookRepo(st);
            Assert.True(again.CaseOpen("1"), again.ErrDescription);
            // Sheet 0, row 0, column 3 is the cell that Signer posts to.
            return again.m_oXlBookData.cells[0][0][3].v;
        }

        /// <summary>
        /// Posts "tester" into sheet 0, row 0, column 3, the cell SaveAndReopen reads back.
        /// </summary>
        static readonly PostCell Signer = new PostCell { t = 0, r = 0, c = 3, v = "tester", txt = "" };

        [Fact]
        public void SignatureStandsWithTheCaseAndKeepsTheFieldsItBinds()
        {
            Page(out CESTypeConnState st, "One");
            Assert.Equal("tester", SaveAndReopen(st, 7, Signer, new PostCell { t = 0, r = 1, c = 1, v = "5", txt = "" }));
            // protectContent holds the Title and the posted 5, joined by ';', next to signature 7
            // and its bound ids.
            Assert.Equal("7|11,12|One;5", Rows(st, "select signId, bindRtfIds, protectContent from sign_rc where rcId='1' and rtfId=15"));
        }

        [Fact]
        public void BoundFieldChangedWithoutANewSignatureBreaksIt()
        {
            Page(out CESTypeConnState st, "One");
            SaveAndReopen(st, 7, Signer);
            // After the bound cell changes from 5 to 9 with no new signature, the signer cell
            // reopens showing resource string R84051 instead of "tester".
            Assert.Equal(GarsaLio.Resources.res.ResourceManager.GetString("R84051"),
                SaveAndReopen(st, 0, new PostCell { t = 0, r = 1, c = 1, v = "9", txt = "" }));
        }

        [Fact]
        public void NewSignatureAfterAChangeHoldsAgain()
        {
            Page(out CESTypeConnState st, "One");
            SaveAndReopen(st, 7, Signer);
            SaveAndReopen(st, 0, new PostCell { t = 0, r = 1, c = 1, v = "9", txt = "" });
            // Signing again with id 8 after the change makes the signer cell show "tester" again.
            Assert.Equal("tester", SaveAndReopen(st, 8, Signer));
        }

        [Fact]
        public void CaseFileWrittenAndRemoved()
        {
            WebBookRepo page = Page(out CESTypeConnState st, "One");
            Assert.True(page.CaseOpen("1"), page.ErrDescription);
            string dir = Path.Combine(st.loginInfo.workDir, st.db), err = "";
            // Single() throws unless exactly one file was written anywhere under dir.
            string file = page.CreateRcFile(page.moTpRoot_old, dir, true, ref err, "", new cTmp { RtId = "1", Name = "Sample", Prop = { SaveFile = true } });
            Assert.Equal("Sample.xml", Path.GetFileName(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Single()));
            Assert.Contains("<val v=\"One\">One</val>", File.ReadAllText(file));
            page.DeleteRcFile(dir);
            // DeleteRcFile removes the whole case folder, not just the file.
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void EmptyFormForPreview()
        {
            // No cases are made here; the preview works from template 1 alone.
            WebBookRepo page = Page(out CESTypeConnState st);
            Assert.True(page.NewBookForPreview("1"), page.ErrDescription);
            List<List<cell>> cells = page.m_oXlBookData.cells[0];
            // A null in column 3 is treated as "", so the signer cell must be empty in the blank
            // form.
            Assert.Equal(("Title", "Signer", "", "Qty"), (cells[0][0].v, cells[0][2].v, cells[0][3].v ?? "", cells[5][1].v));
            Assert.NotEmpty(page.m_oXlBookData.cssLst);
            string sql = "update rt set cssXml = replace(cssXml, '<rows/>', '')";
            DBHelper.CreateDba(st).ExecSql(ref sql);
            // The preview still builds after every '<rows/>' is removed from the templates'
            // cssXml.
            Assert.True(page.NewBookForPreview("1"), page.ErrDescription);
            // An unknown template id makes the call fail with an error text.
            Assert.False(page.NewBookForPreview("9"));
            Assert.NotEqual("", page.ErrDescription);
        }
    }
}
