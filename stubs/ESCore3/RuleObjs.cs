// Stands in for the maker's ESCore3 rule objects: a template's rules (query rules cRuleQry,
// update rules in cRules, rule mails cRuleInsDT) as read by their repositories, and the rule
// agent that runs a rule's condition.
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using Es.Types;
using ESW.CSTR.RT;
using Stubs;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public enum enumDataFormat { Txt = 0 }

    public class cRuleFill
    {
        public int RtfIdDest;
    }

    public class cRuleQry
    {
        public string RuleId = "";
        public string RuleName = "";
        public string RuleSpec = "";
        public string RuleDesc = "";
        public Enum_RuleType RuleType;
        /// <summary>The moments the rule runs at (CESEnum_RuleOp values), comma-separated.</summary>
        public string Op = "";
        public bool AppHide;
        public bool AppMenu;
        public int AppOrder;
        public bool AppVBA;
        public List<cRuleFill> FillManner = new List<cRuleFill>();
        public int HInterval;
        public CESEnum_TimeUnit IntervalUnit;
        public string StartCondText = "";
        public string StopCondText = "";
    }

    public class cRuleQrys : List<cRuleQry>
    {
        public cRuleQry Item(int index) { return this[index]; }
    }

    public class cRules : List<cRuleQry> { }

    public class cRuleQryRepo : ESRepo
    {
        /// <summary>The query rules of the filter's template (and flow step, when it names one).</summary>
        public cRuleQrys GetAll(CESType_FilterRule filter)
        {
            cRuleQrys rules = new cRuleQrys();
            rules.AddRange(Read(Db, "qry", filter));
            return rules;
        }

        internal static IEnumerable<cRuleQry> Read(IDBAccessor db, string kind, CESType_FilterRule filter)
        {
            List<cRuleQry> rules = new List<cRuleQry>();
            using (IESRecordset rs = Query(db, "select id, name, ruleType, op, spec from rules where rtId=? and kind=? and (wftId=0 or ?=0 or wftId=?) order by id",
                filter.rtIds, kind, filter.wftId, filter.wftId))
                for (; !rs.eof; rs.MoveNext())
                    rules.Add(new cRuleQry
                    {
                        RuleId = rs.get_fieldsText(0), RuleName = rs.get_fieldsText(1), RuleType = (Enum_RuleType)rs.get_fieldsInt(2),
                        Op = rs.get_fieldsText(3), RuleSpec = rs.get_fieldsText(4)
                    });
            return rules;
        }
    }

    public class cRuleUpdRepo : ESRepo
    {
        /// <summary>The update rules of the filter's template (and flow step, when it names one).</summary>
        public cRules GetAll(CESType_FilterRule filter)
        {
            cRules rules = new cRules();
            rules.AddRange(cRuleQryRepo.Read(Db, "upd", filter));
            return rules;
        }
    }

    public class cRuleInsDT
    {
        public string RuleName = "";
        public bool AttForm;
        public string AttShowRtfIds = "";
    }

    public class cRuleInsDTs : List<cRuleInsDT> { }

    public class cRuleInsDTRepo : ESRepo
    {
        public cRuleInsDTs GetList(CESType_FilterRule filter) { throw NotYet.Rules(); }
    }

    public class cRuleAgent : ESRepo
    {
        public void InitForApp(string rtId, int userId, string rcId, string kk, string wftName, ESRtTables tables, object vars, bool option = false) { throw NotYet.Rules(); }
        public IESRecordset ApplySimple(string cond, int maxRows, object format, string a, string b, object rtId, object kk, object vars, bool distinct) { throw NotYet.Rules(); }
        public string getRepVar(string cond) { throw NotYet.Rules(); }
        /// <summary>The input variables that a rule's spec asks for, as "name:bt" comma-separated: each {name:bt} in the spec.</summary>
        public string getInputVar(string spec)
        {
            return string.Join(",", System.Text.RegularExpressions.Regex.Matches(spec ?? "", @"\{(\w+:\d+)\}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }
    }
}

namespace Es.Types
{
    public class CESType_FilterRule
    {
        public string rtIds;
        public int wftId;
        public string Ids = "";
        public string RuleType = "";
        public int SuperRuleType;
        public string Op = "";
    }
}
