using System;
using System.Collections.Generic;
using System.Linq;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The steps of WebBookRepo that apply a template's rules to the book.
    /// </summary>
    public partial class WebBookRepo
    {
        /// <summary>Whether rule ruleId may start: it has no start condition (StartCondText, a spec), or that finds a row for the case.</summary>
        private bool ExecStartCond(string ruleId)
        {
            cRuleQry rule = m_oRuleQrys.FirstOrDefault(r => r.RuleId == ruleId);
            if (rule == null || string.IsNullOrEmpty(rule.StartCondText)) return true;
            cRuleAgent agent = new Rules(this, m_conn).Agent(null);
            using (IESRecordset rs = agent.ApplySimple(rule.StartCondText, 1, enumDataFormat.Txt, "", "", thisBook.RtId, thisBook.kk, null, false))
            {
                if (agent.ErrNumber != 0) EchoErr(agent);
                return !rs.eof;
            }
        }

        /// <summary>
        /// Applies the rules ruleIds to the book (useBy: PageLoad or autofilling on open, presave
        /// before a save, "" for a changed field or a user's pick) and recalculates the formulas
        /// that the cells they filled feed. Gives what they did to the form (hasOps: cells changed,
        /// expanded: records added, msg, url); throws when a rule cannot be run.
        /// </summary>
        public object ApplyRules(string useBy, List<string> ruleIds, object para, int sh = -1, int r = -1, int c = -1, bool refreshCells = false, bool option = false)
        {
            bool hasOps = false, expanded = false;
            string msg = "", url = "";
            if (!new Rules(this, m_conn).Rule_Apply(useBy, ruleIds, para, ref hasOps, ref expanded, ref msg, ref url, refreshCells, sh, r, c, -1, -1, option))
                throw new Exception(msg);
            if (NeedCalFormulas) CalFormulas();
            return new Dictionary<string, object> { { "hasOps", hasOps }, { "expanded", expanded }, { "msg", msg }, { "url", url } };
        }

        /// <summary>The rules that the fields numbered before save (the template's fill properties) trigger, applied before the save.</summary>
        public void ApplyRulesOnAutoIdsBeforeSave()
        {
            Case_FillPropFromLocal1();
            string ruleIds = "";
            if (m_oFillProp != null) Rules.GetRules(ref ruleIds, m_oFillProp.fldIdsHasAutoIdBeforeSave, moTsNode);
            if (ruleIds != "") ApplyRules("presave", ruleIds.Split(',').ToList(), null);
        }
    }
}
