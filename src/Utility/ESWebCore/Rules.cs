using System.Collections.Generic;
using System.Xml;
using CLDBCommon;
using Stubs;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// Runs a template's rules on an open case of a WebBookRepo: finds the rules that fields
    /// trigger, applies them and keeps what they trigger in turn (TriggerList).
    /// </summary>
    public class Rules
    {
        private readonly WebBookRepo m_book;
        private readonly CESTypeConnState m_conn;

        public Triggers TriggerList = new Triggers();

        public Rules(WebBookRepo book, CESTypeConnState conn)
        {
            m_book = book;
            m_conn = conn;
        }

        public static List<RuleInputParam> GetInputParaInRules(cRuleQrys rules) { throw NotYet.Rules(); }

        public static void GetOpenDoRule_(ref cRuleQrys rules, CaseBookInfo book, XmlElement tsRoot, ref string autoCompleteFlds, string changedFlds) { throw NotYet.Rules(); }

        public static void GetRules(ref string ruleIds, string fldIds, XmlElement tsNode) { throw NotYet.Rules(); }

        public bool Rule_Apply(string useBy, List<string> ruleIds, object para, ref bool hasOps, ref bool expanded, ref string msg, ref string url,
            bool refreshCells, int sh, int r, int c, int r2 = -1, int c2 = -1, bool option = false)
        { throw NotYet.Rules(); }

        public void Rule_GetRepVar(string repVar, int rttId, bool scoped, XlRng rng, bool option) { throw NotYet.Rules(); }

        public void Rule_TriggerRule(string fldIds, XlTable table) { throw NotYet.Rules(); }

        public void Rule_TriggerRule(List<string> fldIds, XlTable table) { Rule_TriggerRule(string.Join(",", fldIds), table); }
    }
}
