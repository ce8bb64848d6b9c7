/*
 * Checks the chart images drawn for the sample. A saved case is opened in a folder of its own, the
 * chart elements are found in the template's web content, and each chart's image file is loaded
 * and measured by pixel colour. Drawn counts, for each pixel column, the pixels of one colour. A
 * bar is where green starts after a column with none, and pie slices are the total pixels of three
 * palette colours. Both are scaled to tenths of the largest, so the checks depend on the
 * proportions, not on pixel sizes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using CLDBCommon;
using GarsaLio.Models;
using GarsaLio.Utility;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;
using Xunit;

namespace ESWebbook8.Tests
{
    public class ChartTests
    {
        /// <summary>Case 1 of the sample template, saved with the transferred values, opened for editing by a page session in a folder of its own.</summary>
        static WebBookRepo Open(string db, string values)
        {
            CESTypeConnState st = ServerTests.Session(db);
            ESWebBook book = new ESWebBook();
            book.conn("127.0.0.1", 8080);
            string msg = "";
            Assert.True(book.NewCase(st.db, "1", 1, ref msg, values, 0, false, false, true), book.errDesc());
            st.loginInfo.sesId = "page";
            // Each database gets its own work folder, so chart files from different tests don't
            // overwrite each other.
            st.loginInfo.workDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eswebcharts-" + db)).FullName;
            localDB.NewDB(st);
            WebBookRepo repo = new WebBookRepo(st);
            Assert.True(repo.CaseOpen("1", IsReadOnly: false), repo.ErrDescription);
            return repo;
        }

        static List<XmlElement> Charts(WebBookRepo repo) => repo.GetTpRoot().SelectNodes("WebContent/charts/chart").Cast<XmlElement>().ToList();

        /// <summary>
        /// Each value becomes round(10 × value / largest), so 3,5,2 gives 6,10,4. An empty list
        /// gives "", since Max is only reached inside the lazy Select.
        /// </summary>
        static string Tenths(List<int> v) => string.Join(",", v.Select(x => (int)Math.Round(10.0 * x / v.Max())));

        /// <summary>The image's size, the heights of its green columns and the areas of its first three pie slices (palette colours), in tenths of the largest.</summary>
        static string Drawn(XmlElement chart)
        {
            using (Bitmap bmp = new Bitmap(chart.GetAttribute("fileName")))
            {
                Func<Color, int, int> count = (c, x) => Enumerable.Range(0, bmp.Height).Count(y => bmp.GetPixel(x, y).ToArgb() == c.ToArgb());
                List<int> h = Enumerable.Range(0, bmp.Width).Select(x => count(Green, x)).ToList();
                // x runs from 1 to Width-3, so x-1 and x+2 stay in range. Each bar's height is
                // read two pixels past its left edge.
                List<int> columns = Enumerable.Range(1, bmp.Width - 3).Where(x => h[x] > 0 && h[x - 1] == 0).Select(x => h[x + 2]).ToList();
                // Where n > 0 drops colours that aren't drawn, so a bar chart gives an empty slice
                // list.
                List<int> slices = new[] { Color.SteelBlue, Color.IndianRed, Color.OliveDrab }.Select(c => Enumerable.Range(0, bmp.Width).Sum(x => count(c, x))).Where(n => n > 0).ToList();
                return bmp.Width + "x" + bmp.Height + " columns " + Tenths(columns) + " slices " + Tenths(slices);
            }
        }

        static readonly Color Green = ColorTranslator.FromHtml("#2E8B57");

        [Fact]
        public void ChartsDrawnOnOpenAndAgainAfterAnEdit()
        {
            WebBookRepo repo = Open("chart", "<d><f i='Item' v='apple'/><f i='Qty' v='3'/><f i='Item' v='pear'/><f i='Qty' v='5'/><f i='Item' v='plum'/><f i='Qty' v='2'/></d>");
            List<XmlElement> charts = Charts(repo);
            Assert.Equal(2, charts.Count);
            // Qty 3, 5 and 2 scale to 6,10,4, both as bar heights and as pie slice areas.
            Assert.Equal("400x200 columns 6,10,4 slices ", Drawn(charts[0]));
            Assert.Equal("300x200 columns  slices 6,10,4", Drawn(charts[1]));

            // Setting B8 (pear's Qty) to 1 gives 3,1,2, which scales to 10,3,7 (10·1/3 ≈ 3.3
            // rounds to 3).
            CalcTests.Edit(repo, 7, 1, "1");
            Assert.Equal("400x200 columns 10,3,7 slices ", Drawn(charts[0]));
            Assert.Equal("300x200 columns  slices 10,3,7", Drawn(charts[1]));
        }

        [Fact]
        public void SeriesCaptionWithoutItsCellIsSkippedAsTheBookOpens()
        {
            CESTypeConnState st = Open("chartcaption", "<d><f i='Item' v='apple'/><f i='Qty' v='3'/></d>").m_conn;
            // The caption loses its sheet and cell, and the case is opened again on the same
            // session to show that the open still succeeds.
            string sql = "update rt set cssXml = replace(cssXml, '<caption type=\"0\" sheet=\"1\" r1=\"6\" c1=\"2\"/>', '<caption type=\"0\"/>')";
            ESBasic.Helpers.DBHelper.CreateDba(st).ExecSql(ref sql);
            WebBookRepo repo = new WebBookRepo(st);
            Assert.True(repo.CaseOpen("1", IsReadOnly: false), repo.ErrDescription);
            Assert.Equal("4", repo.m_oXlBookData.cells[0][6][1].auto);
        }

        [Fact]
        public void EmptyDataRangeGivesAnImageWithoutPoints()
        {
            WebBookRepo repo = Open("chartempty", "<d><f i='Title' v='Nothing yet'/></d>");
            // With no item rows, drawing sets no error, and both images keep their size but have
            // no bars or slices.
            Assert.Equal("", EsMsChart.m_sErr);
            Assert.Equal("400x200 columns  slices ", Drawn(Charts(repo)[0]));
            Assert.Equal("300x200 columns  slices ", Drawn(Charts(repo)[1]));
        }
    }
}
