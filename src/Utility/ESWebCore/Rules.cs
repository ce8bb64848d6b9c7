using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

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

        /// <summary>The platform's rule agent, readied for the book's case.</summary>
        internal cRuleAgent Agent(object para, bool option = false)
        {
            CaseBookInfo book = m_book.GetBookProp;
            cRuleAgent agent = new cRuleAgent();
            agent.Connect(m_conn, "", Util.localDbKey(m_conn));
            agent.InitForApp(book.RtId, m_conn.loginInfo.userId, book.RcId, book.kk, book.wftName, m_book.rtTables, para, option);
            return agent;
        }

        /// <summary>
        /// Applies the book's rules ruleIds in their order: the agent runs each rule's spec on the
        /// values that the book's cells hold for the fields it names; the rows that it finds for
        /// fields of the book (a query rule's) take the place of the case's records of their table.
        /// With refreshCells, the formulas that the filled cells feed are recalculated after them.
        /// False, with msg set, when a rule cannot be run.
        /// </summary>
        public bool Rule_Apply(string useBy, List<string> ruleIds, object para, ref bool hasOps, ref bool expanded, ref string msg, ref string url,
            bool refreshCells, int sh, int r, int c, int r2 = -1, int c2 = -1, bool option = false)
        {
            cRuleAgent agent = Agent(para, option);
            foreach (string id in ruleIds)
            {
                cRuleQry rule = m_book.RuleQrys.FirstOrDefault(q => q.RuleId == id);
                if (rule == null) continue;
                Rule_GetRepVar(agent.getRepVar(rule.RuleSpec), 0, false, null, option);
                using (IESRecordset rs = agent.ApplySimple(rule.RuleSpec, 0, enumDataFormat.Txt, "", "", m_book.GetBookProp.RtId, m_book.GetBookProp.kk, para, false))
                {
                    if (rs == null)
                    {
                        msg = agent.ErrDescription;
                        return false;
                    }
                    XlField f = rs.fieldCount == 0 ? null : m_book.Tabs.GetFld(rs.get_fieldName(0));
                    if (f == null) continue;
                    expanded |= f.Parent.Style != CESEnum_TabStyle.OneRow && rs.rowCount > f.Parent.RecNum;
                    Fill(f.Parent, rs);
                    hasOps = true;
                }
            }
            if (refreshCells && m_book.NeedCalFormulas) m_book.CalFormulas();
            return true;
        }

        /// <summary>
        /// The rows rs (a column for each field it fills) as the case's records of table t, in the
        /// local database and in the book's cells: a one-record table takes the first row (none
        /// empties the fields); another has its records and cells cleared and takes every row.
        /// </summary>
        private void Fill(XlTable t, IESRecordset rs)
        {
            cESParams kk = new cESParams(), row = new cESParams();
            kk.SetText(0, "kk", m_book.GetBookProp.kk);
            if (t.Style == CESEnum_TabStyle.OneRow)
            {
                for (int i = 0; i < rs.fieldCount; i++) row.SetText(i, rs.get_fieldName(i), rs.get_fieldsText(i, null));
                m_book.localDba.UpdateTable(t.LocalName, row, kk);
            }
            else
            {
                m_book.localDba.DeleteTable(t.LocalName, kk);
                for (int n = 1; !rs.eof; rs.MoveNext(), n++)
                {
                    row.SetText(0, "kk", m_book.GetBookProp.kk);
                    row.SetInt(1, "rn", n);
                    for (int i = 0; i < rs.fieldCount; i++) row.SetText(i + 2, rs.get_fieldName(i), rs.get_fieldsText(i, null));
                }
                if (row.count > 0) m_book.localDba.InsertTable(t.LocalName, row);
                foreach (XlField f in t.Flds) m_book.ClearRngVal(f, f.Rng);
            }
            m_book.showDataOnFlds(t.LocalName + ":" + string.Join(",", Enumerable.Range(0, rs.fieldCount).Select(rs.get_fieldName)), false);
        }

        /// <summary>
        /// The values that the book's cells hold for the fields repVar (local names, comma-separated)
        /// written to the case's records in the local database, where the rule agent reads them: the
        /// main tables' and those of the tables of those fields (only the cells in rng when scoped).
        /// </summary>
        public void Rule_GetRepVar(string repVar, int rttId, bool scoped, XlRng rng, bool option)
        {
            string tabs = "";
            foreach (string name in repVar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XlField f = m_book.Tabs.GetFld(name);
                if (f != null) Pubfunc.f_appItemToList(f.Parent.LocalName, ref tabs, ",", false);
            }
            if (tabs != "" && !m_book.moBaseBook.xl_2_localDb(scoped ? rng : null, tabs, scoped)) throw new Exception(m_book.moBaseBook.ErrDescription);
        }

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
