// Stands in for the maker's ESCore3 repository base: what each of the platform's repositories
// does on Connect (keeps the session's connection state and the database it works on), and the
// queries they share.
using System;
using CLDBCommon;
using ESBasic.Helpers;

namespace ESCore3
{
    public class ESRepo : ESBaseObj
    {
        protected CESTypeConnState m_conn;
        protected string m_localKey = "";
        protected IDBAccessor m_dba;

        public void Connect(CESTypeConnState st, string user = "", string overRideKey = "", string option = "")
        {
            m_conn = st;
            m_localKey = overRideKey ?? "";
            m_dba = null;
        }

        public void Connect(IDBAccessor dba) { m_dba = dba; }

        /// <summary>The database the repository was connected to, else the server's.</summary>
        protected IDBAccessor Db { get { return m_dba ?? Server; } }

        protected IDBAccessor Server { get { return DBHelper.CreateDba(m_conn); } }

        /// <summary>The session's local database: the key given on Connect, else the session's own.</summary>
        protected IDBAccessor Local
        {
            get
            {
                string key = m_localKey;
                if (key == "" && m_conn != null)
                    key = !string.IsNullOrEmpty(m_conn.webLocalDBKey) ? m_conn.webLocalDBKey
                        : string.IsNullOrEmpty(m_conn.loginInfo.sesId) ? m_conn.db : m_conn.loginInfo.sesId + " " + m_conn.db;
                return DBHelper.CreateDba2Local(key);
            }
        }

        /// <summary>Runs sql on db with args bound in order to its ? marks.</summary>
        internal static IESRecordset Query(IDBAccessor db, string sql, params object[] args)
        {
            return db.ExecQuery(sql, Params(args));
        }

        internal static void Exec(IDBAccessor db, string sql, params object[] args)
        {
            db.ExecSql(ref sql, Params(args));
        }

        internal static cESParams Params(object[] args)
        {
            cESParams p = new cESParams();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null || args[i] is DBNull) p.SetNull(i, "", ESDataTypes.STRING);
                else if (args[i] is int n) p.SetInt(i, "", n);
                else if (args[i] is double d) p.SetDouble(i, "", d);
                else if (args[i] is DateTime t) p.SetDate(i, "", t);
                else p.SetText(i, "", Convert.ToString(args[i]));
            }
            return p;
        }
    }
}
