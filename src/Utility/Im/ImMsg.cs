/*
 * Builds chat-type IM messages stamped with the sender's jid and display name from a connection
 * state, then either returns them as XML or posts them through a short-lived DBAgent. Work-item
 * notices carry their ids in ESWiId, while session-termination notices carry theirs in StopSesIds.
 * Both send methods return early when the id string is null or empty.
 */
using System;
using System.Text;

namespace GarsaLio.Utility.Im
{
    public static class ImMsg
    {
        // 向ES服务器发送工作项到达通知消息
        public static void SendWiMsg2ESServer(CESTypeConnState st, string wiIds)
        {
            if (string.IsNullOrEmpty(wiIds))
                return;
            cMsgInfo msg = CreateImMsg(st, CESEnum_IMesop.send_wi, wiIds);
            SendMsg(st, msg);
        }

        // 返回工作项到达通知Im消息的XML
        public static string CreateWiImMsg(CESTypeConnState st, string wiIds)
        {
            // Unlike the send path, there is no empty check here, so empty or null ids still
            // produce a message XML.
            cMsgInfo msg = CreateImMsg(st, CESEnum_IMesop.send_wi, wiIds);
            return msg.ToXml();
        }

        private static cMsgInfo CreateImMsg(CESTypeConnState st, CESEnum_IMesop sop, string wiIds = "", string stopSesIds = "")
        {
            cMsgInfo msg = new cMsgInfo();
            msg.Tag = "message";
            msg.MsgType = CESEnum_IMmsgType.chat;
            // For example, uid 5, server "s", db "d" and sesId "x" give "5@s|d/x".
            msg.FromJid = conJid(st.loginInfo.userId, st.server, st.db, st.loginInfo.sesId);
            msg.FromDisp = st.loginInfo.userName;
            msg.ESop = sop;
            msg.ESRcId = "";
            msg.ESWiId = wiIds;
            msg.Subject = "";
            msg.Body = "";
            msg.StopSesIds = stopSesIds;
            return msg;
        }

        private static void SendMsg(CESTypeConnState st, cMsgInfo imMsg)
        {
            // Any exception from setting up or sending is discarded, so callers get no sign that
            // the send failed.
            try
            {
                using (DBAgent database = new DBAgent())
                {
                    // The endpoint string is the server and port joined by a colon.
                    database.Init(st.server + ":" + st.port, st.proxy, "", false, null);
                    database.SendMsg(imMsg.ToXml());
                }
            }
            catch (System.Exception)
            {
            }
        }

        // 向ES服务器发送会话终止消息
        public static void SendSesTerminateMsg2ESServer(CESTypeConnState st, string sesIds)
        {
            if (!String.IsNullOrEmpty(sesIds))
            {
                cMsgInfo msg = CreateImMsg(st, CESEnum_IMesop.terminate_ses, "", sesIds);
                SendMsg(st, msg);
            }
        }

        #region jid conversion

        public static string conJid(int uid, string server, string db = "", string sesId = "", string ip="", int localPort=0)
        {
            StringBuilder sb = new StringBuilder();
            // A uid of 0 drops the user part, and the server is written only when db is set.
            if (uid != 0)
                sb.Append(uid).Append("@");
            if (!String.IsNullOrEmpty(db))
                sb.Append(server).Append("|").Append(db);
            if(!String.IsNullOrEmpty(sesId))
            {
                sb.Append("/").Append(sesId);
                // The ip and port are appended only after a session id, so conJid(7, "srv", "db",
                // "s1", "h", 80) gives "7@srv|db/s1:h:80".
                if (!String.IsNullOrEmpty(ip))
                    sb.Append(":").Append(ip).Append(":").Append(localPort);
            }

            return sb.ToString();
        }

        #endregion
    }

}
