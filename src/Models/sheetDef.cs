/*
 * Per-sheet layout and display settings for a workbook: dimensions, visibility, header and
 * gridline flags, default and per-range row heights and column widths, split positions, font and
 * protection.
 */
using System.Collections.Generic;

namespace GarsaLio.Models
{
    public class sheet
    {
        public string name;
        public int no;
        public int index;
        public bool isHide;
        public int rows;
        public int cols;
        public bool displayHeader;
        public bool displayGridline;
        public string bg = "";
        public int rowsLoaded;
        public double rowHeight;
        public double colWidth;
        public int rngMergedColMinR1;
        public int rngMergedColMaxR2;
        public int rngMergedRowMinC1;
        public int rngMergedRowMaxC2;
        public int rngPramsR1;
        public int rngPramsC1;
        public int rngPramsR2;
        public int rngPramsC2;
        public List<RowHeight> rowsHeight;
        public List<ColWidth> colsWidth;

        public string fontname;
        public string fontsize;
        public int zero;
        public int splitHorizontal;
        public int splitVertical;
        public bool protect;

        public List<string> useStandardHeight;

    }
    /// <summary>
    /// Each entry gives one height to the whole run of rows from r1 to r2, and ColWidth does the
    /// same for columns, so equal neighbours need only one entry.
    /// </summary>
    public class RowHeight{
        public int r1;
        public int r2;
        public double height;
    }
    public class ColWidth{
        public int c1;
        public int c2;
        public double width;
    }
}
