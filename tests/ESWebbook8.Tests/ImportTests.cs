/*
 * Tests InitData importing XML documents into the sample's server tables. Each test opens a
 * session on the database named "import". Doc builds the root with para and datas; Table writes
 * one t element per template table, with its rows; Main and Items fix the field ids of the two
 * tables. Rows reads back a whole query, fields joined by '|' and rows by ';'. The tests show
 * key-based updates, detail rows placed under main rows that have no case yet, batch numbering
 * past 5000, aliases, tables without keys, failure rollback and making cases from imported rows.
 */
using System.Linq;
using CLDBCommon;
using ESBasic.Helpers;
using GarsaLio.Utility;
using Xunit;

namespace ESWebbook8.Tests
{
    public class ImportTests
    {
        static ESWebBook Book(out CESTypeConnState st)
        {
            st = ServerTests.Session("import");
            ESWebBook book = new ESWebBook();
            book.conn("127.0.0.1", 8080);
            return book;
        }

        /// <summary>An import document: para's attributes and relations, then the tables' rows.</summary>
        static string Doc(string para, string rels, params string[] tables) => "<r><para " + para + ">" + rels + "</para><datas>" + string.Concat(tables) + "</datas></r>";

        /// <summary>Rows of table rttId, each its fields' values (fldIds in order) split by '|'.</summary>
        static string Table(int rttId, int[] fldIds, params string[] rows) => "<t rttId='" + rttId + "'>"
            + string.Concat(rows.Select(r => "<r>" + string.Concat(r.Split('|').Select((v, i) => "<c id='F" + fldIds[i] + "' v='" + v + "'/>")) + "</r>")) + "</t>";

        /// <summary>
        /// The queries read Main's fields 11, 12 and 13 back as Title, Amount and Day, and Items'
        /// fields 21 and 22 as Item and Qty.
        /// </summary>
        static string Main(params string[] rows) => Table(1, new[] { 11, 12, 13 }, rows);
        static string Items(params string[] rows) => Table(2, new[] { 21, 22 }, rows);

        static string Rows(CESTypeConnState st, string sql)
        {
            using (IESRecordset rs = DBHelper.CreateDba(st).ExecQuery(sql))
                return string.Join(";", Enumerable.Range(0, rs.rowCount).Select(_ =>
                {
                    string r = string.Join("|", Enumerable.Range(0, rs.fieldCount).Select(i => rs.get_fieldsText(i)));
                    // Each row is read before the move to the next, rowCount times.
                    rs.MoveNext();
                    return r;
                }));
        }

        [Fact]
        public void ImportUpdatesRowsByKeyAndInsertsTheRest()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Main("pen|1.5|2024-03-05", "ink|12|2024-03-06", "cap|3|2024-03-07"))), book.errDesc());
            // The second import updates ink by its key, Title, and inserts nib. The empty Amount
            // is stored as 0, and days gain a zero time. ink keeps row number 2 from the first
            // import, while nib, second in the new one, also gets 2.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Main("ink|14|2024-03-08", "nib||2024-03-09"))), book.errDesc());
            Assert.Equal("cap|3|2024-03-07 00:00:00|3;ink|14|2024-03-08 00:00:00|2;nib|0|2024-03-09 00:00:00|2;pen|1.5|2024-03-05 00:00:00|1",
                Rows(st, "select Title, Amount, Day, ExcelServerRn from sample_main order by Title"));
        }

        [Fact]
        public void UnknownTemplateFailsAndEmptyTableImportsNothing()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            Assert.False(book.InitData(st.db, 1, "9", Doc("ds='1' mt='Main'", "", Main("pen|1|2024-03-05"))));
            Assert.Contains("The template 9 does not exist", book.errDesc());
            // A table with no rows succeeds and adds nothing.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Main())));
            Assert.Equal("0", Rows(st, "select count(1) from sample_main"));
        }

        [Fact]
        public void DetailRowsGoOnlyUnderMainRowsThatAreInNoCase()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Main("pen|1|2024-03-05", "ink|2|2024-03-05"))), book.errDesc());
            string sql = "update sample_main set rcId = 'rc1' where Title = 'ink'";
            DBHelper.CreateDba(st).ExecSql(ref sql);
            // The relation joins Items.Item to Main.Title. ink's main row already has a case and
            // cap has no main row, so only pen's detail is imported.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "<t name='Items'><f pk='Title' fk='Item'/></t>", Items("pen|5", "ink|6", "cap|7"))), book.errDesc());
            Assert.Equal("pen|5", Rows(st, "select Item, Qty from sample_items"));
        }

        [Fact]
        public void RowsPastABatchOf5000AreEachImportedOnce()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            // 5001 rows carrying only Amount get distinct row numbers 1 to 5001, with none lost or
            // repeated at the 5000 batch boundary.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Table(1, new[] { 12 }, Enumerable.Repeat("1", 5001).ToArray()))), book.errDesc());
            Assert.Equal("5001|5001|5001", Rows(st, "select count(1), count(distinct ExcelServerRn), max(ExcelServerRn) from sample_main"));
        }

        [Fact]
        public void AliasedFieldIsImported()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            // Giving field 12 the alias Amt still lets its F12 values through.
            string sql = "update rtf set alias = 'Amt' where id = 12";
            DBHelper.CreateDba(st).ExecSql(ref sql);
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "", Main("pen|3|2024-03-05", "ink|7|2024-03-06"))), book.errDesc());
            Assert.Equal("ink|7;pen|3", Rows(st, "select Title, Amount from sample_main order by Title"));
        }

        [Fact]
        public void TableWithoutKeyTakesEveryRow()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            // Items has no key field, so two identical rows are both inserted.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Items'", "", Items("pen|5", "pen|5"))), book.errDesc());
            Assert.Equal("pen|5;pen|5", Rows(st, "select Item, Qty from sample_items"));
        }

        [Fact]
        public void FailedImportEndsItsTransaction()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            // An Items row without its Item value fails under the relation, and the session is
            // left with no open transaction.
            Assert.False(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", "<t name='Items'><f pk='Title' fk='Item'/></t>", Table(2, new[] { 22 }, "5"))));
            Assert.False(DBHelper.CreateDba(st).inTrans);
        }

        [Fact]
        public void CasesAreMadeOfMainRowsThatAreInNoCase()
        {
            ESWebBook book = Book(out CESTypeConnState st);
            string rel = "<t name='Items'><f pk='Title' fk='Item'/></t>";
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='1' mt='Main'", rel, Main("pen|1|2024-03-05", "ink|2|2024-03-05"), Items("pen|5"))), book.errDesc());
            // A second call with ds '0', the table name and no data makes a case for each main row
            // without one. Both rows get a saved case, and pen's item takes its main row's rcId.
            Assert.True(book.InitData(st.db, 1, "1", Doc("ds='0' mt='sample_main'", rel)), book.errDesc());
            Assert.Equal("ink|1;pen|1", Rows(st, "select Title, saved from sample_main join rc on rc.id = rcId order by Title"));
            Assert.Equal("pen|5", Rows(st, "select Title, Qty from sample_items i join sample_main m on m.rcId = i.rcId"));
        }
    }
}
