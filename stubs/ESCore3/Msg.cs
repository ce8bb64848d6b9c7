// Stands in for the maker's instant-message objects: a message to the workflow server
// (cMsgInfo) in its XML form, and cSendMessage, which sends one to the server.
using System.Xml.Linq;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class cMsgInfo
    {
        public string Tag = "message";
        public CESEnum_IMmsgType MsgType;
        public string FromJid = "";
        public string FromDisp = "";
        public CESEnum_IMesop ESop;
        public string ESRcId = "";
        public string ESWiId = "";
        public string Subject = "";
        public string Body = "";
        public string StopSesIds = "";

        public string ToXml()
        {
            return new XElement(Tag, new XAttribute("type", MsgType), new XAttribute("from", FromJid), new XAttribute("fromDisp", FromDisp ?? ""),
                new XAttribute("esop", (int)ESop), new XAttribute("rcId", ESRcId), new XAttribute("wiId", ESWiId),
                new XAttribute("stopSesIds", StopSesIds), new XElement("subject", Subject), new XElement("body", Body)).ToString(SaveOptions.DisableFormatting);
        }
    }

    public static class cSendMessage
    {
        private static string s_server = "", s_proxy = "", s_db = "";
        private static int s_port;

        public static void Init(string server, int port, string proxy, string db)
        {
            s_server = server; s_port = port; s_proxy = proxy; s_db = db;
        }

        public static bool SendESMsg(CESEnum_IMesop op, string rcId, string wiId, string subject, string body, string fromDisp, string stopSesIds, int userId, string sesId)
        {
            cMsgInfo msg = new cMsgInfo
            {
                ESop = op, ESRcId = rcId, ESWiId = wiId, Subject = subject, Body = body, FromDisp = fromDisp, StopSesIds = stopSesIds,
                MsgType = CESEnum_IMmsgType.chat, FromJid = userId + "@" + s_server + "|" + s_db + "/" + sesId
            };
            using (CLDBCommon.DBAgent agent = new CLDBCommon.DBAgent())
                return agent.Init(s_server + ":" + s_port, s_proxy, "") && agent.SendMsg(msg.ToXml());
        }
    }
}
