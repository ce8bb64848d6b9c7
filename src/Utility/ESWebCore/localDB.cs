/*
 * Opens the local database and moves case data, keyed by kk, between XML and local tables. NewDB
 * creates the connection. GetCboDatas, GetOpsHash and GetFormControlDatas read stored dropdown
 * lists and form-control settings back into dictionaries. RcXml2LocalDB writes a whole case inside
 * one transaction on the given connection. It loads the table definitions for rtId and sends each
 * table node, by its style, to the single-row, multi-row or cross-table writer. It can also
 * replace the case's links and pictures. Then it commits, or rolls back on any failure.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    public class localDB
    {
        /// <summary>
        /// Numbers and dates keep their own storage types, while string, memo, link and picture all
        /// become esTxt3. A base type that is not listed also ends up as esTxt3, through dbType_.
        /// </summary>
        private static Dictionary<CESEnum_BaseType, ESDataTypes> dataTypeDic = new Dictionary<CESEnum_BaseType, ESDataTypes>
        {
            { CESEnum_BaseType.esTypeNum, ESDataTypes.esNum },
            { CESEnum_BaseType.esTypeDate, ESDataTypes.esDate },
            { CESEnum_BaseType.esTypeString, ESDataTypes.esTxt3 },
            { CESEnum_BaseType.esTypeMemo, ESDataTypes.esTxt3 },
            { CESEnum_BaseType.esTypeLink, ESDataTypes.esTxt3 },
            { CESEnum_BaseType.esTypePic, ESDataTypes.esTxt3 },
        };

        /// <summary>
        /// Gets the local key from the state and creates the accessor from it. When st.assigned is
        /// nonzero and st.db is non-empty, it also connects a cESM with the same key, opens the
        /// local db and creates the tables on conn. Any exception returns null, so callers must
        /// check for null.
        /// </summary>
        public static IDBAccessor NewDB(CESTypeConnState st)
        {
            try
            {
                //连接本地库
                string key2LocalDb = Util.localDbKey(st);
                IDBAccessor conn = DBHelper.CreateDba2Local(key2LocalDb);
                if (st.assigned != 0 && !String.IsNullOrEmpty(st.db)) 
                {
                    cESM es = new cESM();
                    es.Connect(st, "", key2LocalDb);
                    es.OpenLocalDB();

                    WebContentHelper.CreateTab(conn);
                }
                return conn;
            }
            catch (Exception )
            {
                return null;
            }

        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, and turns null
        /// into an empty string. Example: O'B becomes O''B.
        /// </summary>
        private static string SqlStr(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        /// <summary>
        /// 获取所有级联表的所有值
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        internal static Dictionary<string, List<string>> GetCboDatas(IDBAccessor conn, string kk)
        {
            // Maps each cboName to its list of values. The query orders by cboName, so rows with
            // the same name arrive together, and a new list is started whenever the name changes.
            // Example: rows (A,1),(A,2),(B,3) give A -> ["",1,2] and B -> ["",3].
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            var param = new cESParams();
            using (var recordset = conn.ExecQuery("select cboName,v from case_dd_v where kk='" + SqlStr(kk) + "' order by cboName ", param))
            {
                // With no rows for kk, the result is an empty dictionary rather than null.
                if (recordset.eof)
                {
                    return dic;
                }
                string key = "";
                List<string> items = new List<string>();
                while (!recordset.eof)
                {
                    string cboName = recordset.get_fieldsText(0);
                    string v = recordset.get_fieldsText(1);
                    // A null field value is stored as an empty string, so the lists hold no nulls.
                    if (v ==null)
                        v = "";
                    if (cboName!=key)
                    {
                        items = new List<string>();//添加一个元素""，与服务器条件一致，客户端可以根据这个判断是否从服务器抓取数据
                        items.Add("");
                        dic.Add(cboName, items);
                        key = cboName;
                    }
                    items.Add(v);

                    recordset.MoveNext();
                }

            }
            return dic;
        }
        /// <summary>
        /// Groups rows the same way as GetCboDatas, but keeps each value as the object returned by
        /// get_fields instead of as text. It returns a public ArrayList per name.
        /// </summary>
        public static Dictionary<string, ArrayList> GetOpsHash(IDBAccessor conn, string kk)
        {
            Dictionary<string, ArrayList> dic = new Dictionary<string, ArrayList>();
            var param = new cESParams();
            using (var recordset = conn.ExecQuery("select cboName,v from case_dd_v where kk='" + SqlStr(kk) + "' order by cboName ", param))
            {
                if (recordset.eof)
                {
                    return dic;
                }
                string key = "";
                ArrayList items = new ArrayList();
                while (!recordset.eof)
                {
                    string cboName = recordset.get_fields(0, "").ToString();
                    // A null value becomes "" just as in GetCboDatas, and any other value is added
                    // unchanged.
                    object V = recordset.get_fields(1, "") ;
                    if (V == null)
                        V = "";
                    if (cboName != key)
                    {
                        items = new ArrayList();//添加一个元素""，与服务器条件一致，客户端可以根据这个判断是否从服务器抓取数据
                        items.Add("");
                        dic.Add(cboName, items);
                        key = cboName;
                    }
                    items.Add(V);

                    recordset.MoveNext();
                }

            }
            return dic;
        }
        /// <summary>
        /// Builds one FormControlInfo per case_formcontrol row for kk, keyed by rtfId as text.
        /// rtfId must be unique within a kk, because dic.Add throws on a repeated key.
        /// </summary>
        internal static Dictionary<string, FormControlInfo> GetFormControlDatas(IDBAccessor conn, string kk)
        {
            Dictionary<string, FormControlInfo> dic = new Dictionary<string, FormControlInfo>();
            var param = new cESParams();
            using (var recordset = conn.ExecQuery("select stdId,ct,maxOfRow,rtfId,data from case_formcontrol where kk='" + SqlStr(kk) + "'", param))
            {
                while (!recordset.eof)
                {
                    int rtfId = recordset.get_fieldsInt("rtfId");
                    string d = recordset.get_fieldsText("data");
                    // ct is read through the enum type, and its integer value is what gets stored
                    // in fi.ct.
                    CESEnum_StdFormControlType ct = (CESEnum_StdFormControlType)recordset.get_fieldsInt("ct");
                    int maxOfRow = recordset.get_fieldsInt("maxOfRow");
                    FormControlInfo fi = new FormControlInfo();
                    fi.ct = (int)ct;
                    fi.data = d;
                    fi.maxOfRow = maxOfRow;
                    dic.Add(rtfId.ToString(), fi);
                    recordset.MoveNext(); 
                }

            }
            return dic;
        }

        /// <summary>
        /// Everything below runs in one transaction begun on conn. The table definitions are loaded
        /// from the local store named by localDBKey.
        /// </summary>
        [CLSCompliant(false)]
        public static void RcXml2LocalDB(System.Xml.XmlElement root, string rtId, string kk, IDBAccessor conn, string localDBKey, bool saveLinkAndPic=false, bool onSaveByXl=false)
        { 
            conn.BeginTrans();
            try
            {
                ESRtTables ts = new ESRtTables();

                ESRtTableRepo cfg = new ESRtTableRepo();

                cfg.ConnectLocal(localDBKey);
                ts = cfg.GetAll_Local(rtId, conn);

                // The root may be the "d" element itself or contain one as a child. With no "d"
                // element, the transaction is rolled back and the method returns without error.
                System.Xml.XmlElement rcXmlRoot = (root.Name != "d") ? (System.Xml.XmlElement)root.SelectSingleNode("d") : root;
                if (rcXmlRoot == null)
                {
                    conn.RollbackTrans();
                    return;
                }
                foreach (System.Xml.XmlElement oTNode in rcXmlRoot.ChildNodes)
                {
                    // Only "t" elements that have children are written. The "i" attribute selects
                    // the definition "T"+i, and a table with no definition is skipped.
                    if (oTNode.Name != "t" || oTNode.ChildNodes.Count == 0)
                        continue;
                    string tI = oTNode.GetAttribute("i");

                    ESRtTable t = ts["T" + tI];
                    if (t != null)
                    {
                        // A single-row table writes only its first row element.
                        if (t.Style == CESEnum_TabStyle.esTabStyle_1)
                        {
                            // An empty first row in a single-row table is skipped like an empty
                            // table; the later tables are still written.
                            if (oTNode.FirstChild.ChildNodes.Count == 0)
                                continue;
                            RcXml2LocalDB_1(conn, t, (System.Xml.XmlElement)oTNode.FirstChild,kk,onSaveByXl);
                        }
                        else if (t.Style == CESEnum_TabStyle.esTabStyle_x)
                        {
                            // A cross table is written to three separate tables: the left header
                            // part (1), the right header part (2), and the body, which uses the
                            // default 0.
                            RcXml2LocalDB_x(conn, t, oTNode, kk, 1);
                            RcXml2LocalDB_x(conn, t, oTNode, kk, 2);
                            RcXml2LocalDB_x(conn, t, oTNode, kk);

                        }
                        else
                            RcXml2LocalDB_n(conn, t, oTNode, kk);
                    }
                }
                // Links and pictures are replaced only on request. Each helper deletes the old
                // rows for kk even when its XML node is missing.
                if (saveLinkAndPic)
                {
                    Link2LocalDB(conn, (System.Xml.XmlElement)root.SelectSingleNode("links"), kk);
                    Pic2LocalDB(conn, (System.Xml.XmlElement)root.SelectSingleNode("pics"), kk);                   
                }
                conn.CommitTrans();
            }
            catch (Exception ex)
            {
                // Rolling back undoes every table already written in this call, and then the error
                // is rethrown to the caller.
                conn.RollbackTrans();
                throw ex ;
            }
        }
        /// <summary>
        /// Replaces the case_link rows for kk. One buffered row is built per child element at index
        /// i, and all of them are inserted by a single Add2DB. state is always 1, and r and c come
        /// from parsing the rng attribute with CellInterpreter.
        /// </summary>
        private static void Link2LocalDB(IDBAccessor dba, System.Xml.XmlElement root, string kk)
        {
            BOTable l = new BOTable();
            l.SetTableName("case_link");
            l.AddField("kk", ESDataTypes.esTxt3);
            l.AddField("no", ESDataTypes.esTxt3);
            l.AddField("state", ESDataTypes.esInt);

            l.AddField("name", ESDataTypes.esTxt3);
            l.AddField("type", ESDataTypes.esTxt3);
            l.AddField("path", ESDataTypes.esTxt3);
            l.AddField("rtfId", ESDataTypes.esTxt3);
            l.AddField("sh", ESDataTypes.esTxt3);
            l.AddField("r", ESDataTypes.esTxt3);
            l.AddField("c", ESDataTypes.esTxt3);
            l.AddField("display", ESDataTypes.esTxt3);
            l.AddField("fileName", ESDataTypes.esTxt3);
            l.Connect(dba);
            l.SetFilter("kk", kk);
            l.Delete();

            // The delete has already run by this point, so a missing or empty links node leaves
            // the case with no links.
            if (root == null || root.ChildNodes.Count == 0)
                return;
            l.ClearValuesAndFilter();
            int i = 0;
            int r = 0;
            int c = 0;
            foreach (System.Xml.XmlElement item in root.ChildNodes)
            {
                l.SetFldValue("kk", kk, i);
                l.SetFldValue("no", item.GetAttribute("i"), i);
                l.SetFldValue("state", 1, i);
                l.SetFldValue("name", item.GetAttribute("name"), i);
                l.SetFldValue("type", item.GetAttribute("type"), i);
                l.SetFldValue("path", item.GetAttribute("path"), i);
                l.SetFldValue("rtfId", item.GetAttribute("fId"), i);
                l.SetFldValue("sh", item.GetAttribute("sh"), i);

                string rng = item.GetAttribute("rng");
                VBFuncs.CellInterpreter(rng, ref r, ref c);
                l.SetFldValue("r", r, i);
                l.SetFldValue("c", c, i);
                l.SetFldValue("display", item.GetAttribute("display"), i);
                // fileName receives the same display attribute as display.
                l.SetFldValue("fileName", item.GetAttribute("display"), i);
                
                i++;
            }
            l.Add2DB();
        }

        /// <summary>
        /// Works the same way as Link2LocalDB but for case_pic. The differences: state is declared
        /// as text, rtfId is read from the "rtfId" attribute rather than "fId", and there are no
        /// display or fileName columns.
        /// </summary>
        private static void Pic2LocalDB(IDBAccessor dba, System.Xml.XmlElement root, string kk)
        {
            BOTable l = new BOTable();
            l.SetTableName("case_pic");
            l.AddField("kk", ESDataTypes.esTxt3);
            l.AddField("no", ESDataTypes.esTxt3);
            l.AddField("state", ESDataTypes.esTxt3);
            l.AddField("name", ESDataTypes.esTxt3);
            l.AddField("type", ESDataTypes.esTxt3);
            l.AddField("path", ESDataTypes.esTxt3);
            l.AddField("rtfId", ESDataTypes.esTxt3);
            l.AddField("sh", ESDataTypes.esTxt3);
            l.AddField("r", ESDataTypes.esTxt3);
            l.AddField("c", ESDataTypes.esTxt3);
            l.Connect(dba);
            l.SetFilter("kk", kk);
            l.Delete();

            if (root == null || root.ChildNodes.Count == 0)
                return;
            l.ClearValuesAndFilter();
            int i = 0;
            int r = 0;
            int c = 0;
            foreach (System.Xml.XmlElement item in root.ChildNodes)
            {
                l.SetFldValue("kk", kk, i);
                l.SetFldValue("no", item.GetAttribute("i"), i);
                l.SetFldValue("state", 1, i);
                l.SetFldValue("name", item.GetAttribute("name"), i);
                l.SetFldValue("type", item.GetAttribute("type"), i);
                l.SetFldValue("path", item.GetAttribute("path"), i);
                l.SetFldValue("rtfId", item.GetAttribute("rtfId"), i);
                l.SetFldValue("sh", item.GetAttribute("sh"), i);

                string rng = item.GetAttribute("rng");
                VBFuncs.CellInterpreter(rng, ref r, ref c);
                l.SetFldValue("r", r, i);
                l.SetFldValue("c", c, i);

                i++;
            }
            l.Add2DB();
        }

        /// <summary>
        /// Writes one row for kk into table "T"+Id. Each cell adds a column "F"+i, typed from its
        /// bt attribute. The row is then written by Update2DB with "kk" passed as its column
        /// argument.
        /// </summary>
        private static void RcXml2LocalDB_1(IDBAccessor conn, ESRtTable t, System.Xml.XmlElement oRNode, string kk, bool onSaveByXl=false)
        {
            if (oRNode.ChildNodes.Count == 0)
                return;

            BOTable dt = new BOTable();
            dt.SetTableName("T" + t.Id);
            dt.JoinTrans(conn);

            foreach (System.Xml.XmlElement item in oRNode.ChildNodes)
            {
                string level = item.GetAttribute("i");
                // int.Parse throws if bt is missing or not an integer, and that failure rolls back
                // the whole save in RcXml2LocalDB.
                int bt = int.Parse(item.GetAttribute("bt"));
                string v = item.GetAttribute("v");
                // When saving from a spreadsheet, empty cells are skipped, so their columns are
                // not part of the write at all.
                if (onSaveByXl && string.IsNullOrEmpty(v))
                {
                    continue;
                }
                dt.AddField("F" + level, dbType_((CESEnum_BaseType)bt));
                // A date-typed cell whose v is numeric is converted with numToDate. Any other
                // value is stored as given.
                if (dbType_((CESEnum_BaseType)bt) == ESDataTypes.esDate && VBFuncs.IsNumeric(v))
                {
                    dt.SetFldValue("F" + level, VBFuncs.numToDate(v), 0, false,null);
                }
                else
                {
                    dt.SetFldValue("F" + level, v, 0, false,null);
                }
            }
            dt.AddField("kk", ESDataTypes.esTxt3);
            dt.SetFldValue("kk", kk, kk, 0);
            dt.Update2DB(-1, "kk");
        }

        /// <summary>
        /// Replaces every row for kk in "T"+Id. The columns come from the cells of the first row
        /// element, and each kept row element becomes one buffered row, with rn taken from its n
        /// attribute.
        /// </summary>
        private static void RcXml2LocalDB_n(IDBAccessor conn, ESRtTable t, System.Xml.XmlElement oTNode, string kk)
        {

            BOTable dt = new BOTable();
            dt.SetTableName("T" + t.Id);

            // RcXml2LocalDB skips "t" nodes without children, so the first child exists here and
            // serves as the column template.
            System.Xml.XmlElement r0 = (System.Xml.XmlElement)oTNode.FirstChild;

            dt.AddField("kk", ESDataTypes.esTxt3);
            dt.AddField("rn", ESDataTypes.esTxt3);

            foreach (System.Xml.XmlElement item in r0.ChildNodes)
            {
                dt.AddField("F" + item.GetAttribute("i"), dbType_(item.GetAttribute("bt")));
            }
            dt.JoinTrans(conn);
            dt.SetFilter("kk", kk);
            // The delete runs before any rows are inspected, so a table whose rows are all skipped
            // ends up empty for kk.
            dt.Delete();
            dt.ClearValuesAndFilter();

            if (oTNode.ChildNodes.Count == 0)
                return;
            int rc = 0;
            foreach (System.Xml.XmlElement rnode in oTNode.ChildNodes)
            {
                // Rows flagged nu="1" are skipped, and rc counts only kept rows, so buffer indices
                // stay contiguous. Example: rows n=1 (nu=1), n=2 and n=3 fill indices 0 and 1,
                // with rn 2 and 3.
                if (rnode.HasAttribute("nu") && rnode.GetAttribute("nu") == "1")
                    continue;
                int rn = int.Parse(rnode.GetAttribute("n"));
                rc++;

                dt.SetFldValue("kk", kk, kk, rc - 1);
                dt.SetFldValue("rn", rn, rn, rc - 1);

                rn = int.Parse(rnode.GetAttribute("n"));
                foreach (System.Xml.XmlElement item in rnode.ChildNodes)
                {
                    if (dbType_((CESEnum_BaseType)int.Parse(item.GetAttribute("bt"))) == ESDataTypes.esDate && VBFuncs.IsNumeric(item.GetAttribute("v")))
                    {
                        dt.SetFldValue("F" + item.GetAttribute("i"),
                            VBFuncs.numToDate(item.GetAttribute("v")), rc - 1);
                    }
                    else
                    {
                        dt.SetFldValue("F" + item.GetAttribute("i"), item.GetAttribute("v"), rc - 1);
                    }
                }
            }
            // Add2DB is called only when at least one row was kept.
            if (rc != 0)
                dt.Add2DB();
        }
        /// <summary>
        /// 抛出异常
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="t"></param>
        /// <param name="oTNode"></param>
        /// <param name="kk"></param>
        /// <param name="headmark">0体表  1左表 2右表</param>
        private static void RcXml2LocalDB_x(IDBAccessor conn, ESRtTable t, System.Xml.XmlElement oTNode, string kk, int headmark = 0)
        {
            // m collects the ids of fields whose HeadMark equals headmark; only those columns are
            // written. cnField keeps the id and type of the body field (HeadMark 0), and if there
            // are several, the last one wins.
            Dictionary<string, int> m = new Dictionary<string, int>();
            long cnField = 0;
            CESEnum_BaseType cnFieldBaseType = 0;
            foreach (ESRtField item in t.Fields)
            {
                if (item.HeadMark == 0)
                {
                    cnField = item.Id;
                    cnFieldBaseType = item.BaseType;
                }
                if (item.HeadMark == headmark)
                {
                    m.Add(item.Id.ToString(), 0);
                }
            }
            BOTable dt = new BOTable();
            string tName = "T" + t.Id;
            // The table names are T{Id}_0 for the body, T{Id}_1 for the left header and T{Id}_2
            // for the right header.
            if (headmark == 0)
            {
                tName = tName + "_" + headmark.ToString();
            }
            else if (headmark == 1)
            {
                tName = tName + "_1";
            }
            else
                tName = tName + "_2";

            dt.SetTableName(tName);

            System.Xml.XmlElement r0 = (System.Xml.XmlElement)oTNode.FirstChild;

            dt.AddField("kk", ESDataTypes.esTxt3);
            dt.AddField("rn", ESDataTypes.esTxt3);
            // Only the body table has a cn column, because a body cell is placed by both its row
            // and its column.
            if (headmark == 0)
            {
                dt.AddField("cn", ESDataTypes.esTxt3);
            }

            // Only cells of the first row whose i is in m become columns.
            foreach (System.Xml.XmlElement item in r0.ChildNodes)
            {
                if (m.ContainsKey(item.GetAttribute("i")))
                {
                    dt.AddField("F" + item.GetAttribute("i"),
                        dbType_(item.GetAttribute("bt")));
                }
            }

            // Existing rows for kk are deleted even if no new row follows.
            dt.JoinTrans(conn);
            dt.SetFilter("kk", kk);
            dt.Delete();
            dt.ClearValuesAndFilter();

            if (oTNode.ChildNodes.Count == 0)
                return;

            // rc starts at 1 and rc-1 is the buffer index. It advances only after a non-empty row,
            // so a skipped row's slot is reused by the next one.
            int rc = 1;
            System.Xml.XmlNodeList xRs = null;
            // x0 and y0 are the first row's x and y attributes, defaulting to 1. Stored positions
            // are measured from them.
            int x0 = Util.GetAttributeInt(r0, "x", 1);
            int y0 = Util.GetAttributeInt(r0, "y", 1);
            // The left header takes rows on the first row's y, and the right header takes rows on
            // its x. The body takes every f cell with i equal to cnField from all rows. In XPath,
            // @nu=0 fails when nu is missing, so header rows without a nu attribute are not
            // selected.
            if (headmark == 1)
            {
                xRs = oTNode.SelectNodes("r[@y=" + y0 + " and @nu=0]");
            }
            else if (headmark == 2)
            {
                xRs = oTNode.SelectNodes("r[@x=" + x0 + " and @nu=0]");
            }
            else if (headmark == 0)
            {
                xRs = oTNode.SelectNodes("r/f[@i=" + cnField + "]");
            }

            bool b;

            // b means "still empty". It starts true and turns false as soon as one written value
            // counts as non-empty.
            foreach (System.Xml.XmlElement item in xRs)
            {
                b = true;
                if (headmark == 0)
                {
                    string v = item.GetAttribute("v");
                    // A body entry is a single cell: it is tested, and written to F{cnField} only
                    // when non-empty.
                    xl_getV(ref v, cnFieldBaseType, ref b);
                    if (!b)
                    {
                        if (dbType_(cnFieldBaseType) == ESDataTypes.esDate && VBFuncs.IsNumeric(v))
                        {
                            dt.SetFldValue("F" + cnField,
                                VBFuncs.numToDate(v), rc - 1);
                        }
                        else
                        {
                            dt.SetFldValue("F" + cnField, v, rc - 1);
                        }
                    }

                }
                else
                {
                    // For header rows, every cell whose id is in m is tested. Any non-empty cell
                    // keeps the row, and empty cells are left unset.
                    foreach (System.Xml.XmlElement rNode in item.ChildNodes)
                    {
                        bool b2 = true;
                        if (m.ContainsKey(rNode.GetAttribute("i")))
                        {
                            string bt = rNode.GetAttribute("bt");
                            string v = rNode.GetAttribute("v");
                            xl_getV(ref v, (CESEnum_BaseType)int.Parse(bt), ref b2);
                            if (!b2)
                            {
                                b = false;
                            }
                            if (!b2)
                            {
                                if (dbType_(bt) == ESDataTypes.esDate && VBFuncs.IsNumeric(v))
                                {
                                    dt.SetFldValue("F" + rNode.GetAttribute("i"), VBFuncs.numToDate(v), rc - 1);
                                }
                                else
                                {
                                    dt.SetFldValue("F" + rNode.GetAttribute("i"), v, rc - 1);
                                }
                            }
                        }
                    }
                }

                if (!b)
                {
                    int rn = 0, cn = 0;
                    dt.SetFldValue("kk", kk, kk, rc - 1);
                    if (headmark == 1)
                    {
                        // Positions are stored counted from 1. Example: with x0=3, a row at x=5
                        // gets rn 3. The left header uses x, the right header uses y, and the body
                        // uses its parent row's x for rn and y for cn.
                        rn = Util.GetAttributeInt(item, "x", 1) - x0 + 1;
                    }
                    else if (headmark == 2)
                    {
                        rn = Util.GetAttributeInt(item, "y", 1) - y0 + 1;
                    }
                    else
                    {
                        rn = Util.GetAttributeInt(item.ParentNode, "x", 1) - x0 + 1;
                        cn = Util.GetAttributeInt(item.ParentNode, "y", 1) - y0 + 1;
                    }
                    dt.SetFldValue("rn", rn, rc - 1);
                    if (headmark == 0)
                    {
                        dt.SetFldValue("cn", cn, rc - 1);
                    }
                    rc++;
                }
            }
            // After the decrement, rc is the number of kept rows, and Add2DB runs only when there
            // is at least one.
            rc--;
            if (rc != 0)
                dt.Add2DB();
        }

        /// <summary>
        /// Clears a value that is a lone tab or a lone ideographic space (U+3000). If bIsNull is
        /// already false, it returns after that. For numbers, a value counts as non-empty only when
        /// it is numeric and not exactly "0": "0" and "abc" stay empty, while "0.0" counts. For
        /// other types, any text of length above 0 counts.
        /// </summary>
        private static void xl_getV(ref string v, CESEnum_BaseType bt, ref bool bIsNull)
        {
            if (v == "\t")
                v = "";
            if (v == "\u3000")
                v = "";
            if (!bIsNull)
                return;

            if (bt == CESEnum_BaseType.esTypeNum)
            {
                if (VBFuncs.IsNumeric(v) && v != "0")
                    bIsNull = false;
            }
            else if (v.Length>0)
                bIsNull = false;
        }
        /// <summary>
        /// Parses bt as an integer base type code. A non-integer string throws FormatException.
        /// </summary>
        private static CLDBCommon.ESDataTypes dbType_(string bt)
        {
            return dbType_((CESEnum_BaseType)int.Parse(bt));
        }
        /// <summary>
        /// Looks up the storage type and falls back to esTxt3 for any base type not in the table.
        /// </summary>
        private static ESDataTypes dbType_(CESEnum_BaseType bt)
        {
            ESDataTypes t = ESDataTypes.esTxt3;
            if (!dataTypeDic.TryGetValue(bt, out t))
                return ESDataTypes.esTxt3;
            return t;
        }
    }


    /// <summary>
    /// 本地值定义，处理各种整型，字符型，对象类型，日期型，逻辑类型
    /// </summary>
    public class ConstVal
    {
        /// <summary>
        /// Integer value-type codes, with 0 meaning none. The codes 20 to 24 form a separate range
        /// after the basic codes 0 to 7.
        /// </summary>
        public const int esTypeNum = 1;
        public const int esTypeString = 2;
        public const int esTypeDate = 3;
        public const int esTypeLogic = 4;
        public const int esTypeVar = 5;
        public const int esTypeNone = 0;
        public const int esTypePic = 6;
        public const int esTypeLink = 7;

        public const int esTypeUrl = 20;
        public const int esTypeFp = 21;
        public const int esType2dBarcode = 22;
        public const int esTypeEncode = 23;
        public const int esTypeSign = 24;
    }
}
