/*
 * Holds the connection state kept for one user login. Login details such as the session id, user
 * id and agent data are read through m_stateForEsCore3.loginInfo instead of being stored a second
 * time. The local database accessor is built on demand from _localDBKey, so after deserialization,
 * which skips the accessor, it is rebuilt on the next read.
 */
using System;

namespace GarsaLio.Models
{
    [Serializable]
    public class ConnInfo
    {
        public string UserLoginName;
        public int connCount = 0;
        public bool addLogOnLogout = false;
        public int AcctDay;
        public bool HasWorkFlow;
        public string loginAppName;
        public string loginInfoForShow;
        public CESType_UserOption m_oUserOption;
        /// <summary>
        /// Excluded from serialization; both localDba and localDBKey recreate it when it is null
        /// and a key is set.
        /// </summary>
        [NonSerialized()]
        private IDBAccessor _localDba;
        private string _localDBKey;
        public CESTypeConnState m_stateForEsCore3;
        public string DftRtId;

        /// <summary>
        /// 0 免费版
        /// 1 无限版
        /// 2 授权版
        /// 3 租赁版
        /// 4 试用版
        /// </summary>
        public int feature;
        public string clnVersion;
        public int un;
        public int licType = 0;
        public bool workByReplacer { get { return m_stateForEsCore3.loginInfo.workAsAgent; } }
        public int replacerId { get { return (m_stateForEsCore3.loginInfo.agentId != 0) ? m_stateForEsCore3.loginInfo.agentId : 0; } }
        public string replacerName { get { return m_stateForEsCore3.loginInfo.agentName; } }

        internal IDBAccessor localDba
        {
            get
            {
                // Only creates the accessor. If this is read before localDBKey, the accessor is no
                // longer null, so the connect and table setup in localDBKey's getter does not run.
                if (_localDba == null && _localDBKey != null)
                {
                    _localDba = DBHelper.CreateDba2Local(_localDBKey, "");
                }
                return _localDba;
            }
            set
            {
                _localDba = value;
            }
        }

        public string localDBKey
        {
            get
            {
                //如果是支持离线，但考虑到开始打开时多了点时间，这里第一次时打开一下
                if (!string.IsNullOrEmpty(_localDBKey) && _localDba == null)
                {
                    // Reading the key has side effects: the first read with a key set connects,
                    // opens the local database, creates the accessor and creates its tables, in
                    // that order.
                    cESM esm = new cESM();
                    esm.Connect(m_stateForEsCore3, "", _localDBKey);
                    esm.OpenLocalDB();
                    _localDba = DBHelper.CreateDba2Local(_localDBKey, "");
                    WebContentHelper.CreateTab(_localDba);
                }
                return _localDBKey;
            }
            set
            {
                _localDBKey = value;
            }
        }

        public string SesId
        {
            get
            {
                return m_stateForEsCore3.loginInfo.sesId;
            }
        }

        public int UserId
        {
            get
            {
                return m_stateForEsCore3.loginInfo.userId;
            }
        }

        /// <summary>
        /// Static, so one value is shared by every connection in the process and is not serialized
        /// with an instance.
        /// </summary>
        public static bool NewPage = true;
    }

    /// <summary>
    /// Carries the same three values as ConnInfo's feature, un and licType fields, as properties.
    /// </summary>
    class aaInfo
    {
        public int feature { get; set; }
        public int un { get; set; }
        public int licType { get; set; }
    }
}
