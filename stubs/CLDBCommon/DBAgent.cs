// Stands in for the maker's CLDBCommon.DBAgent: a short connection to the server that sends it
// instant messages. The stand-in server keeps each message it gets in the msg table of its own
// database (DBHelper's "esserver", or the database Init names); a server other than this machine
// is refused as an unreachable one would be.
using System;
using ESBasic.Helpers;

namespace CLDBCommon
{
    public class DBAgent : IDisposable
    {
        IDBAccessor dba;

        /// <summary>Connects to address ("server:port"); the proxy and the platform's further options are not needed here.</summary>
        public bool Init(string address, string proxy, string db = "", params object[] more)
        {
            int colon = address.LastIndexOf(':');
            string server = colon < 0 ? address : address.Substring(0, colon);
            int.TryParse(colon < 0 ? "" : address.Substring(colon + 1), out int port);
            dba = DBHelper.ServerDba(server, port, string.IsNullOrEmpty(db) ? DBHelper.ServerDb : db);
            return true;
        }

        public bool SendMsg(string xml)
        {
            var ps = new cESParams();
            ps.SetText(0, "xml", xml);
            string sql = "insert into msg (xml, rcvTime) values (@xml, datetime('now','localtime'))";
            dba.ExecSql(ref sql, ps);
            return true;
        }

        public void Dispose() => dba?.CloseConn();
    }
}
