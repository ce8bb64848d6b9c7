/*
 * Checks that inserting and deleting rows or columns of a saved sample case moves cells, merges,
 * notes, print ranges and formulas together, and that saving then stores the changed records. Each
 * test opens a case through CaseTests.OpenSaved, calls ExpandRowCol with an operation name, a
 * count and a zero-based row and column, and then reads the cell grid, the changed cells that
 * CalcTests.Edit returns, or a SQL value after CaseTests.Save. CanDelRC is checked for deletions
 * that would cut into a table repeating the other way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CLDBCommon;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class RowTests
    {
        /// <summary>A saved case of the sample with the detail rows apple 3, pear 5, plum 7, opened for editing.</summary>
        static WebBookRepo Open(string name, out CESTypeConnState st)
        {
            // The detail records fill rows 7 to 9 in columns A and B, with the Total row at 10.
            // The later tests bear this out: one deleted row puts Total at 9, and two inserted
            // rows put it at 12.
            return CaseTests.OpenSaved(name, "<d><f i='Item' v='apple'/><f i='Qty' v='3'/><f i='Item' v='pear'/><f i='Qty' v='5'/><f i='Item' v='plum'/><f i='Qty' v='7'/></d>", out st);
        }

        /// <summary>
        /// Takes one-based column c and rows r1..r2 and maps them onto the zero-based sheet-0 grid.
        /// For example, Column(repo, 1, 7, 9) joins cells[0][6..8][0].v with commas.
        /// </summary>
        static string Column(WebBookRepo repo, int c, int r1, int r2)
        {
            return string.Join(",", Enumerable.Range(r1, r2 - r1 + 1).Select(r => repo.m_oXlBookData.cells[0][r - 1][c - 1].v));
        }

        [Fact]
        public void RowsInsertedMoveTheRowsBelowAndJoinTheSum()
        {
            WebBookRepo repo = Open("addrow", out CESTypeConnState st);
            // Inserts two rows at zero-based row 7, which is one-based row 8, just before pear.
            // Edit uses zero-based coordinates too, so rows 7 and 8 are the new blank rows.
            repo.ExpandRowCol("addrow", 2, 0, 7, 0);
            CalcTests.Edit(repo, 7, 0, "fig");
            CalcTests.Edit(repo, 7, 1, "1");
            CalcTests.Edit(repo, 8, 0, "kiwi");
            // B12 is the Total moved down from B10, and its sum widened to take in the new rows: 3
            // + 1 + 2 + 5 + 7 = 18.
            Assert.Equal("18", CalcTests.Edit(repo, 8, 1, "2")["B12"]["v"]);
            Assert.Equal("apple,fig,kiwi,pear,plum,Total", Column(repo, 1, 7, 12));
            Assert.True(CaseTests.Save(repo, st));
            // Sorting by Item in the query keeps the check independent of the order in which the
            // save stores the five records.
            Assert.Equal("apple|fig|kiwi|pear|plum", CaseTests.Value(st, "select group_concat(Item, '|') from (select Item from sample_items order by Item)"));
        }

        [Fact]
        public void RowDeletedMovesTheRowsBelowUpUnlessItReachesATableRepeatingByColumn()
        {
            WebBookRepo repo = Open("delrow", out _);
            string err = "";
            // The one-row deletion at 8 stays clear of any table that repeats by column, so it is
            // allowed and err is left as it was.
            Assert.True(repo.CanDelRC(0, "r", 8, 1, ref err));
            // Notes beside rows 7 and 8 and print props over rows 7..9 and 8..9: row 7's stay, row 8's go.
            repo.GetTpRoot().SelectSingleNode("WebContent/cs/cssh").InnerXml += "<c r1='7' c1='3'><val>seven</val></c><c r1='8' c1='3'><val>eight</val></c>";
            repo.GetBookProp.PrintProp = "<p><RT><Sheet sh='1'><Prop r1='7' r2='9'/><Prop r1='8' r2='9'/></Sheet></RT></p>";
            // Deletes zero-based row 7, which is one-based row 8 (pear). Apple stays in row 7,
            // plum moves to row 8 and Total moves to row 9, so the sum becomes 3 + 7 = 10.
            repo.ExpandRowCol("delrow", 1, 0, 7, 0);
            Assert.Equal(("apple,plum,Total", "3,7,10"), (Column(repo, 1, 7, 9), Column(repo, 2, 7, 9)));
            // Only entries with a val in rows 7 to 9 are listed, in document order. The moved
            // Total label shows up at row 9, row 7's note survives, and row 8's note is gone with
            // its row.
            Assert.Equal("9 Total,7 seven", string.Join(",", repo.GetTpRoot().SelectNodes("WebContent/cs/cssh/c[val and @r1>6 and @r1<10]").Cast<XmlElement>().Select(c => c.GetAttribute("r1") + " " + c.InnerText)));
            // The 7..9 range shrinks to 7..8. The 8..9 range loses its deleted first row and
            // becomes row 8 alone, written without r2.
            Assert.Contains("<Prop r1=\"7\" r2=\"8\" /><Prop r1=\"8\" />", repo.GetBookProp.PrintProp);
            // A three-row deletion from 9 reaches the table that repeats by column, so it is
            // refused and the message names that table.
            Assert.False(repo.CanDelRC(0, "r", 9, 3, ref err));
            Assert.Contains("[Months]", err);
        }

        [Theory]
        [InlineData(4, 8, 2, "1,8,9", "a|d")]
        [InlineData(5, 9, 2, "1,2,16,19", "a|b|e")]
        [InlineData(5, 8, 3, "1,16,17", "a|e")]
        public void RowsDeletedRightAboveTheLastRecordLeaveItInTheSum(int records, int row, int n, string qtys, string items)
        {
            // Gives record i the Qty 1 << i, so every total names exactly the records that
            // survive. For example, with records=4 (a1 b2 c4 d8), row 8 and n=2 delete rows 8..9
            // (b and c), which leaves 1, 8 and a total of 9.
            string values = string.Concat("abcde".Take(records).Select((item, i) => "<f i='Item' v='" + item + "'/><f i='Qty' v='" + (1 << i) + "'/>"));
            WebBookRepo repo = CaseTests.OpenSaved("delsum", "<d>" + values + "</d>", out CESTypeConnState st);
            // row is one-based, so row - 1 is the zero-based start. The last record sits just
            // below the deleted block and must still count in the total.
            repo.ExpandRowCol("delrow", n, 0, row - 1, 0);
            // Reads column B from row 7 for as many cells as there are expected values, the last
            // of which is the Total.
            Assert.Equal(qtys, Column(repo, 2, 7, 6 + qtys.Split(',').Length));
            Assert.True(CaseTests.Save(repo, st));
            Assert.Equal(items, CaseTests.Value(st, "select group_concat(Item, '|') from (select Item from sample_items order by Item)"));
        }

        [Fact]
        public void ColumnsInsertedIntoATableRepeatingByColumnMoveTheColumnsToTheRight()
        {
            WebBookRepo repo = CaseTests.OpenSaved("addcol", "<d><f i='Title' v='Cols'/><f i='Month' v='Jan'/><f i='Plan' v='1'/><f i='Month' v='Apr'/><f i='Plan' v='4'/><f i='Month' v='May'/><f i='Plan' v='5'/></d>", out CESTypeConnState st);
            // A11:E11 is one merged cell; the inserted columns widen it, a deleted one narrows it.
            string Merge() => repo.m_oXlBookData.cells[0][10][0].colSpan + ":" + string.Join(",", repo.m_oXlBookData.cells[0][10].Skip(1).Select(cell => cell.mergedC));
            // "5:1,2,3,4," means A11 spans five columns, B11 to E11 hold their offsets 1 to 4
            // inside the merge, and F11 lies outside it.
            Assert.Equal("5:1,2,3,4,", Merge());
            // Inserts two columns into the month row (zero-based row 11). The next two edits fill
            // them with Feb and Mar, and the merge above grows to seven columns.
            repo.ExpandRowCol("addcol", 2, 0, 11, 2);
            Assert.Equal("7:1,2,3,4,5,6,", Merge());
            CalcTests.Edit(repo, 11, 2, "Feb");
            CalcTests.Edit(repo, 11, 3, "Mar");
            Assert.True(CaseTests.Save(repo, st));
            Assert.Equal("Signer", repo.m_oXlBookData.cells[0][0][4].v);
            // Ordering by rn gives the months in their stored record order rather than
            // alphabetical order, so the check follows the sheet's column order.
            const string months = "select group_concat(Month, '|') from (select Month from sample_months order by rn)";
            Assert.Equal("Jan|Feb|Mar|Apr|May", CaseTests.Value(st, months));
            // Deleting one column at zero-based column 3 removes Mar and narrows the merge from 7
            // columns to 6.
            repo.ExpandRowCol("delcol", 1, 0, 11, 3);
            Assert.Equal("6:1,2,3,4,5,", Merge());
            Assert.True(CaseTests.Save(repo, st));
            Assert.Equal("Jan|Feb|Apr|May", CaseTests.Value(st, months));
        }

        [Theory]
        [InlineData(3, 2, "1,8,9", "Jan|Apr")]
        [InlineData(5, 1, "1,2,4,7", "Jan|Feb|Mar")]
        public void ColumnsDeletedBeforeTheLastMonthLeaveItInTheSum(int col, int n, string plans, string months)
        {
            WebBookRepo repo = CaseTests.OpenSaved("delcolsum", "<d><f i='Month' v='Jan'/><f i='Plan' v='1'/><f i='Month' v='Feb'/><f i='Plan' v='2'/><f i='Month' v='Mar'/><f i='Plan' v='4'/></d>", out CESTypeConnState st);
            // Adds a fifth month column. Apr and its plan of 8 are then entered, so F13 sums 1 + 2
            // + 4 + 8 = 15.
            repo.ExpandRowCol("addcol", 1, 0, 11, 3);
            CalcTests.Edit(repo, 11, 4, "Apr");
            Assert.Equal("15", CalcTests.Edit(repo, 12, 4, "8")["F13"]["v"]);
            // col is one-based, so col - 1 is the zero-based start. With col=3 and n=2, the
            // columns of Feb and Mar go, which leaves plans 1 and 8 and a total of 9.
            repo.ExpandRowCol("delcol", n, 0, 11, col - 1);
            // Reads row 13 from column B onward, taking as many cells as the expected text has
            // values.
            Assert.Equal(plans, string.Join(",", repo.m_oXlBookData.cells[0][12].Skip(1).Take(plans.Split(',').Length).Select(cell => cell.v)));
            Assert.True(CaseTests.Save(repo, st));
            Assert.Equal(months, CaseTests.Value(st, "select group_concat(Month, '|') from (select Month from sample_months order by rn)"));
        }

        /// <summary>
        /// A range that starts right after the deleted row (or column) moves up (or left) whole: the formula =SUM(RANGE)
        /// added to the template in cell (r, c) over rows r1..r2 and columns c1..c2 (all from 1), in cell moved after the
        /// deletion, still sums both of its cells, 4 at its end and 6 at its start.
        /// </summary>
        [Theory]
        [InlineData("delrow", 6, 0, 10, 3, 8, 2, 9, 2, "C9")]
        [InlineData("delcol", 11, 1, 11, 1, 13, 3, 13, 4, "A11")]
        public void RangeStartingRightAfterTheDeletedBlockMovesWhole(string op, int atR, int atC, int r, int c, int r1, int c1, int r2, int c2, string moved)
        {
            CaseTests.OpenSaved("delafter", "<d><f i='Item' v='apple'/><f i='Qty' v='3'/><f i='Item' v='pear'/><f i='Qty' v='5'/><f i='Item' v='plum'/><f i='Qty' v='7'/>"
                + "<f i='Month' v='Jan'/><f i='Plan' v='1'/><f i='Month' v='Feb'/><f i='Plan' v='2'/><f i='Month' v='Mar'/><f i='Plan' v='4'/></d>", out CESTypeConnState st);
            // Turns a one-based row and column into an A1 reference. It uses a single letter, so
            // col must stay within 1 to 26.
            string A(int row, int col) => (char)('A' + col - 1) + row.ToString();
            string fm = "=SUM(" + A(r1, c1) + ":" + A(r2, c2) + ")";
            // Edits the stored template directly. It appends a formula entry (text, referring cell
            // and range) before the closing fs tag, and a cell at (r, c) tied to it through fs
            // before the closing cssh tag.
            string sql = string.Format("update rt set cssXml = replace(replace(cssXml, '</fs>', '<fm t=\"0\"><txt>{0}</txt><txt1>{0}</txt1><rcs><rc sh=\"1\" r1=\"{1}\" c1=\"{2}\">"
                + "<pc i=\"1\" sh=\"1\" r1=\"{3}\" c1=\"{4}\" r2=\"{5}\" c2=\"{6}\"/></rc></rcs><pas><pa r1=\"{3}\" c1=\"{4}\" r2=\"{5}\" c2=\"{6}\"/></pas></fm></fs>'),"
                + " '</cssh>', '<c r1=\"{1}\" c1=\"{2}\" fs=\"1\"/></cssh>')", fm, r, c, r1, c1, r2, c2);
            // The SQL runs against the server database, so the page opened next reads the altered
            // template.
            ESBasic.Helpers.DBHelper.CreateDba(st).ExecSql(ref sql);
            WebBookRepo repo = CaseTests.Page(st);
            Assert.True(repo.CaseOpen("1", IsReadOnly: false), repo.ErrDescription);
            // Writing 4 into the range's last cell recalculates the formula, so the formula's cell
            // is among the changed keys.
            Assert.Contains(A(r, c), CalcTests.Edit(repo, r2 - 1, c2 - 1, "4").Keys);
            repo.ExpandRowCol(op, 1, 0, atR, atC);
            int up = op == "delrow" ? 1 : 0;
            // For the delrow case, the formula is at C10 over B8:B9, and the deletion is at
            // zero-based row 6 (apple). Afterwards the range is B7:B8, the edit goes to (6, 1),
            // which is B7 = 6, and C9 shows 6 + 4 = 10. For columns, up is 0, so the column shifts
            // left instead of the row.
            Assert.Equal("10", CalcTests.Edit(repo, r1 - 1 - up, c1 - 2 + up, "6")[moved]["v"]);
        }

        [Fact]
        public void ColumnDeletionReachingATableRepeatingByRowIsRefused()
        {
            WebBookRepo repo = Open("delcol", out _);
            string err = "";
            // A column deletion that reaches the table repeating by row is refused, and the
            // message names that table.
            Assert.False(repo.CanDelRC(0, "c", 2, 1, ref err));
            Assert.Contains("[Items]", err);
        }
    }
}
