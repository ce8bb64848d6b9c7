using System;
using System.IO;
using System.Xml;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The step of WebBookRepo that writes a case's file for a rule mail.
    /// </summary>
    public partial class WebBookRepo
    {
        /// <summary>
        /// The case's file: the form of tpRoot (its WebContent) with the values of the case's fields (those of
        /// showRtfIds, when it names any) in their cells, written as fileName.xml into exportPath, the folder that the
        /// template's file was fetched into; its path, or "" with the error set when it cannot be written.
        /// </summary>
        private string _CreateRepCase(XmlElement tpRoot, string rootPath, string exportPath, string showRtfIds, string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = (XmlElement)doc.AppendChild(doc.ImportNode(tpRoot.SelectSingleNode("WebContent"), true));
                XmlElement cs = (XmlElement)root.SelectSingleNode("cs") ?? (XmlElement)root.AppendChild(doc.CreateElement("cs"));
                foreach (XmlElement f in tpRoot.SelectNodes("ts/t/f"))
                {
                    if (!string.IsNullOrEmpty(showRtfIds) && !Pubfunc.f_itemExists(f.GetAttribute("i"), showRtfIds, ",")) continue;
                    string sh = f.GetAttribute("sh");
                    XmlElement sheet = (XmlElement)cs.SelectSingleNode("cssh[@i='" + sh + "']");
                    if (sheet == null)
                    {
                        sheet = (XmlElement)cs.AppendChild(doc.CreateElement("cssh"));
                        sheet.SetAttribute("i", sh);
                    }
                    for (int r = f.GetAttributeInt("r1"); r <= f.GetAttributeInt("r2"); r++)
                        for (int c = f.GetAttributeInt("c1"); c <= f.GetAttributeInt("c2"); c++)
                        {
                            cell oCell = m_oXlBookData.cells.GetCell(int.Parse(sh), r, c);
                            if (string.IsNullOrEmpty(oCell.v)) continue;
                            XmlElement ce = (XmlElement)sheet.SelectSingleNode("c[@r1='" + r + "' and @c1='" + c + "']");
                            if (ce == null)
                            {
                                ce = (XmlElement)sheet.AppendChild(doc.CreateElement("c"));
                                ce.SetAttribute("r1", r.ToString());
                                ce.SetAttribute("c1", c.ToString());
                            }
                            foreach (XmlNode old in ce.SelectNodes("val")) ce.RemoveChild(old);
                            XmlElement val = (XmlElement)ce.AppendChild(doc.CreateElement("val"));
                            val.SetAttribute("v", oCell.v);
                            val.InnerText = oCell.txt ?? oCell.v;
                        }
                }
                Directory.CreateDirectory(exportPath);
                string path = Path.Combine(exportPath, fileName + ".xml");
                doc.Save(path);
                return path;
            }
            catch (Exception e)
            {
                SetErr(-1, e.Message);
                return "";
            }
        }
    }
}
