using System;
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

        /// <summary>The input variables ("name:bt") that the rules' specs ask the user for.</summary>
        public static List<RuleInputParam> GetInputParaInRules(cRuleQrys rules)
        {
            List<RuleInputParam> inputs = new List<RuleInputParam>();
            cRuleAgent agent = new cRuleAgent();
            foreach (cRuleQry rule in rules ?? new cRuleQrys())
                foreach (string v in agent.getInputVar(rule.RuleSpec).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    inputs.Add(new RuleInputParam { Id = rule.RuleId, Name = v.Split(':')[0], Val = "" });
            return inputs;
        }

        /// <summary>
        /// The rules to run as the book opens: those that run on opening a case (a new one, when
        /// the book is new), and those that the fields changed on opening trigger.
        /// </summary>
        public static void GetOpenDoRule_(ref cRuleQrys rules, CaseBookInfo book, XmlElement tsRoot, ref string ruleIds, string changedFlds)
        {
            string op = ((int)(book.IsNew ? CESEnum_RuleOp.OpenNewCase : CESEnum_RuleOp.OpenCase)).ToString();
            foreach (cRuleQry rule in rules ?? new cRuleQrys())
                if (Pubfunc.f_itemExists(op, rule.Op, ","))
                    Pubfunc.f_appItemToList(rule.RuleId, ref ruleIds, ",", false);
            if (!string.IsNullOrEmpty(changedFlds))
                GetRules(ref ruleIds, changedFlds, tsRoot);
        }

        /// <summary>Adds to ruleIds the rules that the fields fldIds ("T1:F11,F12;T2:F21", or bare field names) trigger, as their rules attributes in ts name them.</summary>
        public static void GetRules(ref string ruleIds, string fldIds, XmlElement tsNode)
        {
            foreach (string part in (fldIds ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                foreach (string fld in part.Substring(part.IndexOf(':') + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    XmlElement f = (XmlElement)tsNode.SelectSingleNode("t/f[@i='" + fld.TrimStart('F') + "']");
                    if (f == null) continue;
                    foreach (string id in f.GetAttribute("rules").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        Pubfunc.f_appItemToList(id, ref ruleIds, ",", false);
                }
        }

        public bool Rule_Apply(string useBy, List<string> ruleIds, object para, ref bool hasOps, ref bool expanded, ref string msg, ref string url,
            bool refreshCells, int sh, int r, int c, int r2 = -1, int c2 = -1, bool option = false)
        { throw NotYet.Rules(); }

        public void Rule_GetRepVar(string repVar, int rttId, bool scoped, XlRng rng, bool option) { throw NotYet.Rules(); }

        /// <summary>
        /// Keeps in TriggerList what the fields fldIds of table (all its fields when empty) trigger
        /// when they change: the rules that their rules attributes in ts name, and the auto
        /// numbers and codes ("table.field") that they feed.
        /// </summary>
        public void Rule_TriggerRule(string fldIds, XlTable table)
        {
            XmlElement tsNode = m_book.GetTsNode();
            foreach (XlField f in table.Flds)
            {
                if (!string.IsNullOrEmpty(fldIds) && !Pubfunc.f_itemExists(f.LocalName, fldIds, ",")) continue;
                XmlElement fNode = (XmlElement)tsNode.SelectSingleNode("t/f[@i='" + f.fldId + "']");
                foreach (string id in (fNode == null ? "" : fNode.GetAttribute("rules")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    if (!TriggerList.Rules.Contains(id)) TriggerList.Rules.Add(id);
                if (!string.IsNullOrEmpty(f.TriggerAutoId) && !TriggerList.AutoIds.Contains(f.TriggerAutoId)) TriggerList.AutoIds.Add(f.TriggerAutoId);
                if (!string.IsNullOrEmpty(f.TriggerEncode) && !TriggerList.Brcodes.Contains(f.TriggerEncode)) TriggerList.Brcodes.Add(f.TriggerEncode);
            }
        }

        public void Rule_TriggerRule(List<string> fldIds, XlTable table) { Rule_TriggerRule(string.Join(",", fldIds), table); }
    }
}
