using System.Collections.Generic;
using System.Xml;
using GarsaLio.Models;
using Stubs;

namespace GarsaLio.Utility.GarsaLioCore
{
    /// <summary>
    /// The calculator of an open case: the formula cells that an edited cell feeds, the formulas
    /// evaluated on the book's cell values, conditional formats and data validation.
    /// </summary>
    public class ESCalculator
    {
        private XmlElement m_tpRoot;
        private List<List<List<cell>>> m_cells;
        private ESFormat m_format;
        private ESFormat m_ifFormat;
        private List<sheet> m_sheets;
        private ESWebAllFormula m_allFormula;
        private XlTables m_tables;

        public IPushResult m_oPushResult;
        public bool DontDisplayZeros;

        public ESCalculator(ref XmlElement tpRoot, ref List<List<List<cell>>> cells, ref ESFormat format, ref ESFormat ifFormat,
            List<sheet> sheets, IPushResult pushResult, ESWebAllFormula allFormula)
        {
            m_tpRoot = tpRoot;
            m_cells = cells;
            m_format = format;
            m_ifFormat = ifFormat;
            m_sheets = sheets;
            m_oPushResult = pushResult;
            m_allFormula = allFormula;
        }

        /// <summary>The key of a cell in the formula and result maps: "sh-r-c".</summary>
        public static string joinId(int sh, int r, int c) { return sh + "-" + r + "-" + c; }

        public void SetXlTables(XlTables tables) { m_tables = tables; }

        public bool cellHasFormula(int sh, int r, int c) { throw NotYet.Calc(); }
        public void getNeedCalCellsByParam(int sh, int r, int c, ESWebAllFormula all, ref Dictionary<string, ESWebFormula> need) { throw NotYet.Calc(); }
        public void getNeedCalCellsByFlds(string fldIds, ESWebAllFormula all, ref Dictionary<string, ESWebFormula> need) { throw NotYet.Calc(); }
        public void doCalculate(Dictionary<string, ESWebFormula> cells, ref Dictionary<string, Dictionary<string, object>> result) { throw NotYet.Calc(); }
        public ESWebFormula InsertFormula(string formula, int sh, int r, int c) { throw NotYet.Rows(); }
        public void appFmtCondition(Dictionary<string, ESWebFmtCond> fcs, ref Dictionary<string, Dictionary<string, object>> result) { throw NotYet.Calc(); }
        public void calFormatConditions(ESWebFmtCond fc, ref Dictionary<string, Dictionary<string, object>> result) { throw NotYet.Calc(); }
        public void calDataValidation(ESWebDv dv, ref Dictionary<string, Dictionary<string, object>> result, string newVal) { throw NotYet.Calc(); }
    }
}
