// Stands in for the maker's ESCore3 repository base: what each of the platform's repositories
// does on Connect (keeps the session's connection state and the database it works on).
using CLDBCommon;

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
    }
}
