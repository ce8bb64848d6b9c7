// Stands in for the maker's CLDBCommon.CESTypeConnState and CESTypeLoginInfo: a session's
// connection to the server (address, database) and who is logged in through it.
using System;
using static CESTBase.CESEnum;

namespace CLDBCommon
{
    [Serializable]
    public class CESTypeConnState
    {
        public string server, proxy, db;
        public int port;
        /// <summary>Not 0 once the state has been filled by a connection to the server.</summary>
        public int assigned;
        /// <summary>The local database's key when set; otherwise the key comes from the session and db.</summary>
        public string webLocalDBKey;
        [NonSerialized] public IDBAccessor dba;
        public CESTypeLoginInfo loginInfo = new CESTypeLoginInfo();
    }

    [Serializable]
    public class CESTypeLoginInfo
    {
        public int userId, appId, appNo, feature, agentId, userLinkId;
        public string userName, sesId, workDir, agentName;
        public bool isAdmin, isDesigner, isProcessAdmin, workAsAgent;
        public CESEnum_LoginType loginType;
    }
}
