using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using NCalc;
using GarsaLio.Models;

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

        /// <summary>Whether the cell (sheet from 1) holds a formula.</summary>
        public bool cellHasFormula(int sh, int r, int c) { return m_allFormula.ContainsKey(joinId(sh, r, c)); }

        /// <summary>Adds to need the formulas that the cell (sheet from 1) feeds, and the ones that those feed in turn.</summary>
        public void getNeedCalCellsByParam(int sh, int r, int c, ESWebAllFormula all, ref Dictionary<string, ESWebFormula> need)
        {
            foreach (ESWebFormula f in all.GetFsByParam(sh, r, c))
            {
                string k = joinId(f.sh, f.r, f.c);
                if (need.ContainsKey(k)) continue;
                need.Add(k, f);
                getNeedCalCellsByParam(f.sh, f.r, f.c, all, ref need);
            }
        }

        /// <summary>Adds to need the formulas that the cells of the fields fldIds (comma-separated ids) feed.</summary>
        public void getNeedCalCellsByFlds(string fldIds, ESWebAllFormula all, ref Dictionary<string, ESWebFormula> need)
        {
            foreach (string id in (fldIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XlField f = m_tables.GetFld(id.TrimStart('F'));
                if (f == null) continue;
                for (int r = f.Rng.r1; r <= f.Rng.r2; r++)
                    for (int c = f.Rng.c1; c <= f.Rng.c2; c++)
                        getNeedCalCellsByParam(f.sheetId, r, c, all, ref need);
            }
        }

        /// <summary>
        /// Evaluates the formulas, shallowest first, on the book's current cell values, writes
        /// each value and its text into its cell and pushes them into result (keyed as joinId with
        /// the sheet from 0); a formula that cannot be evaluated on its values gives #VALUE!.
        /// </summary>
        public void doCalculate(Dictionary<string, ESWebFormula> cells, ref Dictionary<string, Dictionary<string, object>> result)
        {
            if (result == null) result = new Dictionary<string, Dictionary<string, object>>();
            foreach (ESWebFormula f in cells.Values.OrderBy(x => x.deep).ToList())
            {
                string v = Evaluate(f), txt = v, style = "";
                XmlElement fNode = (XmlElement)m_tpRoot.SelectSingleNode("ts/t/f[@sh='" + f.sh + "' and @r1<=" + f.r + " and @r2>=" + f.r + " and @c1<=" + f.c + " and @c2>=" + f.c + "]");
                int fId = fNode == null ? 0 : Convert.ToInt32(fNode.GetAttribute("i"));
                if (fId != 0) m_format.getValByStyle(fId.ToString(), ref v, ref txt, ref style);
                cell oCell = m_cells[f.sh - 1][f.r - 1][f.c - 1];
                oCell.v = v;
                oCell.txt = txt;
                m_oPushResult.PushV(ref result, f.sh - 1, f.r, f.c, v, txt, fId);
            }
        }

        private static readonly Regex RefPattern = new Regex(@"'[^']*'|""[^""]*""|\$?([A-Z]{1,3})\$?(\d+)(?::\$?([A-Z]{1,3})\$?(\d+))?");

        /// <summary>
        /// The formula's value as text. Its k-th cell or range reference reads the cells of its
        /// k-th parameter range (which moves when rows or columns are inserted) or, where it has
        /// none, the cells that the reference names; a range becomes the list of its values.
        /// </summary>
        internal string Evaluate(ESWebFormula f)
        {
            string text = (f.txt ?? "").TrimStart('=');
            int k = 0;
            text = RefPattern.Replace(text, m =>
            {
                if (!m.Groups[1].Success) return m.Value.StartsWith("'") ? m.Value : "'" + m.Value.Trim('"') + "'";
                ESWebFormulaPa pa = f.pas.FirstOrDefault(p => p.i == k + 1);
                k++;
                int r1 = int.Parse(m.Groups[2].Value), c1 = VBFuncs.ColInterpreter(m.Groups[1].Value), sh = f.sh;
                int r2 = m.Groups[3].Success ? int.Parse(m.Groups[4].Value) : r1, c2 = m.Groups[3].Success ? VBFuncs.ColInterpreter(m.Groups[3].Value) : c1;
                if (pa != null) { sh = pa.sh; r1 = pa.r1_pc; c1 = pa.c1_pc; r2 = pa.r2_pc; c2 = pa.c2_pc; }
                List<string> vals = new List<string>();
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        vals.Add(Literal(r - 1 < m_cells[sh - 1].Count && c - 1 < m_cells[sh - 1][r - 1].Count ? m_cells[sh - 1][r - 1][c - 1].v : ""));
                return string.Join(", ", vals);
            });
            Expression e = new Expression(text, ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            e.EvaluateFunction += (name, args) =>
            {
                List<double> nums = Enumerable.Range(0, args.Parameters.Count).Select(i => args.Parameters.Evaluate(i)).Where(x => x is IConvertible && !(x is string) && !(x is bool)).Select(x => Convert.ToDouble(x)).ToList();
                switch (name.ToUpperInvariant())
                {
                    case "SUM": args.Result = nums.Sum(); break;
                    case "AVERAGE": args.Result = nums.Count == 0 ? 0 : nums.Average(); break;
                    case "COUNT": args.Result = nums.Count; break;
                    case "MAX": args.Result = nums.Count == 0 ? 0 : nums.Max(); break;
                    case "MIN": args.Result = nums.Count == 0 ? 0 : nums.Min(); break;
                }
            };
            object v;
            try
            {
                v = e.Evaluate();
            }
            catch (Exception)
            {
                return "#VALUE!";
            }
            if (v is bool b) return b ? "TRUE" : "FALSE";
            if (v is string str) return str;
            return Convert.ToDouble(v).ToString("0.##########", CultureInfo.InvariantCulture);
        }

        /// <summary>A cell value as a literal: its number, 0 when empty, else quoted text.</summary>
        private static string Literal(string v)
        {
            if (string.IsNullOrEmpty(v)) return "0";
            return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d.ToString("R", CultureInfo.InvariantCulture) : "'" + v.Replace("'", "\\'") + "'";
        }
        /// <summary>A formula for the cell (sheet from 1) from its text, with a parameter range for each cell or range reference in it, in order.</summary>
        public ESWebFormula InsertFormula(string formula, int sh, int r, int c)
        {
            ESWebFormula f = new ESWebFormula { sh = sh, r = r, c = c, id = joinId(sh, r, c), txt = formula, txt1 = formula };
            foreach (Match m in RefPattern.Matches(formula.TrimStart('=')))
            {
                if (!m.Groups[1].Success) continue;
                int r1 = int.Parse(m.Groups[2].Value), c1 = VBFuncs.ColInterpreter(m.Groups[1].Value);
                int r2 = m.Groups[3].Success ? int.Parse(m.Groups[4].Value) : r1, c2 = m.Groups[3].Success ? VBFuncs.ColInterpreter(m.Groups[3].Value) : c1;
                f.pas.Add(new ESWebFormulaPa { sh = sh, id = f.id, i = f.pas.Count + 1, r1_pc = r1, c1_pc = c1, r2_pc = r2, c2_pc = c2, r1_pa = r1.ToString(), c1_pa = c1.ToString(), r2_pa = r2.ToString(), c2_pa = c2.ToString() });
            }
            return f;
        }
        public void appFmtCondition(Dictionary<string, ESWebFmtCond> fcs, ref Dictionary<string, Dictionary<string, object>> result)
        {
            foreach (ESWebFmtCond fc in fcs.Values) calFormatConditions(fc, ref result);
        }

        /// <summary>
        /// Judges the conditional format's items, in order, on its cell's value and pushes the
        /// style (xl) of the first that holds, or the cell's own style when none does.
        /// </summary>
        public void calFormatConditions(ESWebFmtCond fc, ref Dictionary<string, Dictionary<string, object>> result)
        {
            if (result == null) result = new Dictionary<string, Dictionary<string, object>>();
            string v = m_cells[fc.sh - 1][fc.r - 1][fc.c - 1].v, xl = fc.xl;
            foreach (ESWebFmtCondItem item in fc.fcs.OrderBy(x => x.i))
                if (item.type == 1 ? Holds(v, item.op, item.fm1, item.fm2) : Truth(Evaluate(item.fm1)))
                {
                    xl = item.xl;
                    break;
                }
            Util.AppendProp(WebBookRepo.PushIn(ref result, fc.sh - 1, fc.r, fc.c), "xl", xl);
        }

        /// <summary>
        /// Judges the cell's value (newVal when given) by its validation rule: its type (1 whole
        /// number, 2 number, 3 one of a list, 4 date, 6 text length, 7 a formula that holds, any
        /// other anything) and operator, and pushes the rule with re telling whether it holds.
        /// </summary>
        public void calDataValidation(ESWebDv dv, ref Dictionary<string, Dictionary<string, object>> result, string newVal)
        {
            if (result == null) result = new Dictionary<string, Dictionary<string, object>>();
            string v = newVal ?? m_cells[dv.sh - 1][dv.r - 1][dv.c - 1].v ?? "";
            bool ok = v == "";
            if (!ok)
                switch (dv.t)
                {
                    case 1: ok = long.TryParse(v, out _) && Holds(v, dv.op, dv.fm1, dv.fm2); break;
                    case 2: ok = double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Holds(v, dv.op, dv.fm1, dv.fm2); break;
                    case 3: ok = Evaluate(dv.fm1).Split(',').Select(x => x.Trim()).Contains(v); break;
                    case 4: ok = DateTime.TryParse(v, out DateTime d) && Holds(d.ToOADate().ToString(CultureInfo.InvariantCulture), dv.op, dv.fm1, dv.fm2); break;
                    case 6: ok = Holds(v.Length.ToString(), dv.op, dv.fm1, dv.fm2); break;
                    case 7: ok = Truth(Evaluate(dv.fm1)); break;
                    default: ok = true; break;
                }
            WebBookRepo.PushDv(ref result, dv.sh - 1, dv.r, dv.c, dv.it, dv.im, (byte)dv.as_, dv.et, dv.em, dv.ib == "1", dv.si == "1", dv.se == "1", byte.TryParse(dv.ime, out byte ime) ? ime : (byte)0, ok);
        }

        /// <summary>Whether v stands to the values of fm1 and fm2 as the operator says (1 between, 2 not between, 3 equal, 4 not equal, 5 greater, 6 less, 7 greater or equal, 8 less or equal).</summary>
        private bool Holds(string v, int op, ESWebFormula fm1, ESWebFormula fm2)
        {
            string a = fm1 == null ? "" : Evaluate(fm1), b = fm2 == null ? "" : Evaluate(fm2);
            bool num = double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
            double y = 0, z = 0;
            num = num && double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out y) && (op > 2 || double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out z));
            int c1 = num ? x.CompareTo(y) : string.CompareOrdinal(v, a), c2 = num ? x.CompareTo(z) : string.CompareOrdinal(v, b);
            switch (op)
            {
                case 1: return c1 >= 0 && c2 <= 0;
                case 2: return c1 < 0 || c2 > 0;
                case 3: return c1 == 0;
                case 4: return c1 != 0;
                case 5: return c1 > 0;
                case 6: return c1 < 0;
                case 7: return c1 >= 0;
                case 8: return c1 <= 0;
                default: return false;
            }
        }

        private static bool Truth(string v) { return v == "TRUE" || (double.TryParse(v, out double d) && d != 0); }
    }
}
