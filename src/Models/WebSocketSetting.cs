/*
 * Loads and saves WebSocket connection settings (SSL flag, name, password, certificate bytes) as
 * attributes of a single XML element. The password and certificate are stored encrypted under the
 * class's fixed key. FromXmlFile and ToXmlFile are counterparts: saving always writes the SM4 form
 * and marks it with a type attribute of 1. Loading also accepts files without that mark and reads
 * them with Decrypt3.
 */
using System;
using System.IO;
using System.Xml;

namespace GarsaLio.Models{
    public class WebSocketSetting{
        private const string key = "<settings-encryption-key>";

        public bool Ssl { get;set; }

        public string Name { get;set; }

        public string Pw { get; set; }

        public byte[] Cert { get; set; }

        public static WebSocketSetting FromXmlFile(string path) {
            WebSocketSetting model = new WebSocketSetting();
            // A missing file is not an error; the caller gets an empty model with Ssl false and
            // null strings.
            if (!File.Exists(path)) return model;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            var el = doc.DocumentElement;
            model.Ssl = Util.GetAttributeInt(el, "ssl", 0) == 1;
            model.Name = el.GetAttribute("name");
            if (el.HasAttribute("pwType") && el.GetAttribute("pwType") == "1")
                model.Pw = DBHelper.DecryptSM4(el.GetAttribute("pw"), key);
            else
                model.Pw = DBHelper.Decrypt3(el.GetAttribute("pw"), key);
            // The certificate is base64 text before encryption, so it is decrypted first and then
            // base64-decoded back to bytes; an absent or empty attribute leaves Cert null.
            string strCert = el.GetAttribute("cert");
            if (!string.IsNullOrEmpty(strCert)) {
                if (el.HasAttribute("certType") && el.GetAttribute("certType") == "1")
                    model.Cert = Convert.FromBase64String(DBHelper.DecryptSM4(el.GetAttribute("cert"), key));
                else
                    model.Cert = Convert.FromBase64String(DBHelper.Decrypt3(el.GetAttribute("cert"), key));
            }
            return model;
        }

        public void ToXmlFile(string path) {
            XmlDocument doc = new XmlDocument();
            XmlElement el = doc.CreateElement("ws");
            el.SetAttribute("ssl", Ssl ? "1" : "0");
            el.SetAttribute("name", Name);
            el.SetAttribute("pw", DBHelper.EncryptSM4(Pw, key));
            el.SetAttribute("pwType", "1");
            if (Cert != null) {
                el.SetAttribute("cert", DBHelper.EncryptSM4(Convert.ToBase64String(Cert), key));
                el.SetAttribute("certType", "1");
            }
            using (StreamWriter sw = new StreamWriter(path, false)) {
                sw.Write(el.OuterXml);
                sw.Close();
            }
        }
    }
}
