// Stands in for the maker's ESCore3 rule objects: a template's rules (cRuleQry; update rules in
// cRules, rule mails cRuleInsDT) as read by their repositories from the server's rules table, and
// the rule agent that runs a rule's spec on the server's data tables with a case's values.
// A spec is XML: its root, select, update or insert, names the server's data table (table);
// each where element a filter, the table's column col equal to the case's field f; each col
// element a column name and the field f that it fills (select) or that gives its value (update,
// insert). An insert rule's form="1" attaches the case's form to its mail, of the fields formFields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CLDBCommon;
using Es.Types;
using ESW.CSTR.RT;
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
        /// <summary>
        /// The rules that a case's book runs of the filter's template (and flow step, when it names one):
        /// query, update and insert rules, for the book applies each by its id, on open, before save or by hand.
        /// </summary>
        public cRuleQrys GetAll(CESType_FilterRule filter)
        {
            cRuleQrys rules = new cRuleQrys();
            foreach (string kind in new[] { "qry", "upd", "ins" }) rules.AddRange(Read(Db, kind, filter));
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
        /// <summary>
        /// The insert rules of the filter's template and flow step, of its rule ids and its types
        /// (CESEnum_cRuleInsType) when it names them. The stand-in keeps no schedule for a mail's
        /// file (the filter's Op): each rule serves every one.
        /// </summary>
        public cRuleInsDTs GetList(CESType_FilterRule filter)
        {
            cRuleInsDTs list = new cRuleInsDTs();
            foreach (cRuleQry r in cRuleQryRepo.Read(Db, "ins", filter))
                if ((string.IsNullOrEmpty(filter.Ids) || Pubfunc.f_itemExists(r.RuleId, filter.Ids)) && (string.IsNullOrEmpty(filter.RuleType) || Pubfunc.f_itemExists(((int)r.RuleType).ToString(), filter.RuleType)))
                {
                    XElement spec = XElement.Parse(r.RuleSpec);
                    list.Add(new cRuleInsDT { RuleName = r.RuleName, AttForm = (string)spec.Attribute("form") == "1", AttShowRtfIds = (string)spec.Attribute("formFields") ?? "" });
                }
            return list;
        }
    }

    public class cRuleAgent : ESRepo
    {
        private string m_rtId = "", m_kk = "";
        private ESRtTables m_tables;

        /// <summary>Readies the agent for a case: its template, its tables, and its records (kk) in the session's local database.</summary>
        public void InitForApp(string rtId, int userId, string rcId, string kk, string wftName, ESRtTables tables, object vars, bool option = false)
        {
            m_rtId = rtId;
            m_kk = kk;
            m_tables = tables;
        }

        /// <summary>
        /// Runs a spec with the values of the case's records (kk; InitForApp's when empty) in the local
        /// database. A select gives the rows (distinct ones, at most maxRows when above 0) whose where
        /// columns equal the fields' values in their first records, a column F&lt;id&gt; for each col; an
        /// update sets, and an insert adds, rows once for each record of the table of its first col
        /// field (a field of another table gives its first record's value), and gives how many (n).
        /// Null, with the error set, when the spec cannot be run.
        /// </summary>
        public IESRecordset ApplySimple(string cond, int maxRows, object format, string a, string b, object rtId, object kk, object vars, bool distinct)
        {
            ResetErr();
            try
            {
                XElement spec = XElement.Parse(cond);
                string table = (string)spec.Attribute("table"), key = Convert.ToString(kk) == "" ? m_kk : Convert.ToString(kk);
                List<(string col, ESRtField f)> where = Fields(spec, "where", "col"), cols = Fields(spec, "col", "name");
                string filter = where.Count == 0 ? "" : " where " + string.Join(" and ", where.Select(w => w.col + "=?"));
                if (spec.Name == "select")
                    return Query(Server, "select " + (distinct ? "distinct " : "") + string.Join(", ", cols.Select(c => c.col + " as F" + c.f.Id)) + " from " + table
                        + filter + (maxRows > 0 ? " limit " + maxRows : ""), where.Select(w => Values(w.f, key).FirstOrDefault()).ToArray());
                string sql = spec.Name == "update" ? "update " + table + " set " + string.Join(", ", cols.Select(c => c.col + "=?")) + filter
                    : "insert into " + table + " (" + string.Join(", ", cols.Select(c => c.col)) + ") values (" + string.Join(", ", cols.Select(c => "?")) + ")";
                List<(string col, ESRtField f)> all = spec.Name == "update" ? cols.Concat(where).ToList() : cols;
                List<List<object>> values = all.Select(c => Values(c.f, key)).ToList();
                int n = 0;
                for (int i = 0; i < values[0].Count; i++)
                {
                    string s = sql;
                    n += Server.ExecSql(ref s, Params(all.Select((c, j) => c.f.RttId == all[0].f.RttId ? values[j][i] : values[j].FirstOrDefault()).ToArray()));
                }
                return Query(Server, "select ? as n", n);
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return null;
            }
        }

        /// <summary>The case's fields that a spec names, as F&lt;id&gt; comma-separated.</summary>
        public string getRepVar(string cond)
        {
            return string.IsNullOrEmpty(cond) ? "" : string.Join(",", XElement.Parse(cond).Elements().Select(e => "F" + (string)e.Attribute("f")).Distinct());
        }

        /// <summary>The input variables that a rule's spec asks for, as "name:bt" comma-separated: each {name:bt} in the spec.</summary>
        public string getInputVar(string spec)
        {
            return string.Join(",", System.Text.RegularExpressions.Regex.Matches(spec ?? "", @"\{(\w+:\d+)\}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        /// <summary>The spec's elements named name: each the column its attribute col names, and the case's field f.</summary>
        private List<(string, ESRtField)> Fields(XElement spec, string name, string col)
        {
            ESRtTables tables = m_tables ?? ESRtTableRepo.Read(Local, m_rtId);
            return spec.Elements(name).Select(e => ((string)e.Attribute(col), tables.FindFld((int)e.Attribute("f")) ?? throw new ArgumentException("The template has no field " + (string)e.Attribute("f") + "."))).ToList();
        }

        /// <summary>The values of field f in the case's records (kk), in record order.</summary>
        private List<object> Values(ESRtField f, string kk)
        {
            List<object> values = new List<object>();
            using (IESRecordset rs = Query(Local, "select F" + f.Id + " from T" + f.RttId + " where kk=? order by cast(rn as integer)", kk))
                for (; !rs.eof; rs.MoveNext()) values.Add(rs.get_fields(0));
            return values;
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
