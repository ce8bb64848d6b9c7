/*
 * Edits an XML document of rtt elements keyed by their id attribute, each holding hidden field
 * ids, a field order list and rtf child elements with id/ordType pairs. The indexer only looks up,
 * while Add looks up or creates. Both hand out RtTable wrappers over the live node, so anything
 * set through a wrapper shows in Xml. DataOptionParam holds the same three lists in detached form,
 * starting empty. TimeOutExceptionUsersParam converts appId/userIds pairs to and from a root/user
 * XML list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GarsaLio.Models
{
    public class XmlDataOption
    {
        XmlDocument doc;
        /// <summary>
        /// Null or empty input starts from an empty &lt;root&gt;; malformed XML makes LoadXml
        /// throw.
        /// </summary>
        public XmlDataOption(string xml)
        {
            doc = new XmlDocument();
            if (!string.IsNullOrEmpty(xml))
                doc.LoadXml(xml);
            else
                doc.LoadXml("<root></root>");
        }

        /// <summary>
        /// Takes the first rtt child of the root whose id matches, or returns null when none does.
        /// Each call builds a new wrapper over the same live node.
        /// </summary>
        public RtTable this[int id]
        {
            get
            {
                XmlNode node = doc.DocumentElement.SelectSingleNode("./rtt[@id='" + id + "']");
                if (node == null) return null;
                return new RtTable(node);
            }
        }

        /// <summary>
        /// Unlike the indexer, appends a new rtt element when none matches. Calling twice with the
        /// same id wraps the same node and adds no duplicate.
        /// </summary>
        public RtTable Add(int id)
        {
            XmlNode node = doc.DocumentElement.SelectSingleNode("./rtt[@id='" + id + "']");
            if (node == null)
            {
                node = doc.CreateElement("rtt");
                Util.SetAttribute(node, "id", id);
                doc.DocumentElement.AppendChild(node);
            }
            return new RtTable(node);
        }

        /// <summary>
        /// Serialises the root as it stands now, including every change made through RtTable
        /// wrappers.
        /// </summary>
        public string Xml { get { return doc.DocumentElement.OuterXml; } }

        public class RtTable
        {
            XmlNode node;
            public RtTable(XmlNode node)
            {
                this.node = node;
            }

            /// <summary>
            /// Stored as a comma-joined "hidden" attribute, so {3, 7} is written as "3,7". Parsing
            /// is left to Util.ToList, and setting replaces the whole attribute.
            /// </summary>
            public List<int> HiddenFlds
            {
                get
                {
                    return Util.ToList<int>(Util.GetAttribute(node, "hidden"), ',');
                }
                set
                {
                    Util.SetAttribute(node, "hidden", string.Join(",", value));
                }
            }

            public List<int> FldsOrd
            {
                get
                {
                    return Util.ToList<int>(Util.GetAttribute(node, "fldsord"), ',');
                }
                set
                {
                    Util.SetAttribute(node, "fldsord", string.Join(",", value));
                }
            }

            /// <summary>
            /// The getter reads every rtf child as an id/ordType pair. int.Parse throws if either
            /// attribute is missing or not an integer.
            /// </summary>
            public List<NameValueParam<int, int>> Ords
            {
                get
                {
                    var rtfOrd = node.SelectNodes("./rtf").Cast<XmlNode>().Select(t => new NameValueParam<int, int>
                            {
                                Name = int.Parse(Util.GetAttribute(t, "id")),
                                Value = int.Parse(Util.GetAttribute(t, "ordType"))
                            });

                    return rtfOrd.ToList();
                }
                set
                {
                    // Removes every child node, not only rtf elements, counting down from the end
                    // so each removal leaves the indexes still to be visited unchanged. One rtf
                    // element is then appended per pair.
                    for (int i = node.ChildNodes.Count; i > 0; i--)
                        node.RemoveChild(node.ChildNodes[i - 1]);

                    foreach (NameValueParam<int, int> p in value)
                    {
                        Util.AppendChild(node, "rtf", new NameValueParam<string, string>("id", p.Name.ToString()),
                            new NameValueParam<string, string>("ordType", p.Value.ToString()));
                    }
                }
            }
        }

    }

    public class DataOptionParam
    {
        /// <summary>
        /// All three lists start empty, so they are non-null until a caller assigns null.
        /// </summary>
        public DataOptionParam()
        {
            HiddenFlds = new List<int>();
            FldsOrd = new List<int>();
            Ords = new List<NameValueParam<int, int>>();
        }

        public int Id { get; set; }

        public List<int> HiddenFlds { get; set; }

        public List<int> FldsOrd { get; set; }

        public List<NameValueParam<int, int>> Ords { get; set; }
    }



    public class TimeOutExceptionUsersParam
    {
        public int AppId { get; set; }

        public string UserIds { get; set; }

        /// <summary>
        /// Null or empty input gives an empty list. Every child of the root needs an integer appId
        /// and a userIds attribute, otherwise parsing throws.
        /// </summary>
        public static List<TimeOutExceptionUsersParam> FromXml(string xml)
        {
            List<TimeOutExceptionUsersParam> list = new List<TimeOutExceptionUsersParam>();
            if (!string.IsNullOrEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode xe in doc.DocumentElement)
                {
                    TimeOutExceptionUsersParam p = new TimeOutExceptionUsersParam
                    {
                        AppId = int.Parse(xe.Attributes["appId"].Value),
                        UserIds = xe.Attributes["userIds"].Value
                    };
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// A null or empty list gives "". Otherwise the output has the form &lt;root&gt;&lt;user
        /// appId=".." userIds=".." /&gt;...&lt;/root&gt;, with no declaration.
        /// </summary>
        public static string ToXml(List<TimeOutExceptionUsersParam> list)
        {
            string xml = "";
            if (list != null && list.Count > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("root"));

                foreach (TimeOutExceptionUsersParam p in list)
                {
                    XmlElement xe = doc.CreateElement("user");
                    xe.SetAttribute("appId", p.AppId.ToString());
                    xe.SetAttribute("userIds", p.UserIds);
                    doc.DocumentElement.AppendChild(xe);
                }

                xml = doc.InnerXml;
            }
            return xml;
        }
    }
}
