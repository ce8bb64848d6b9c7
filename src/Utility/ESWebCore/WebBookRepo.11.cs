using System.Collections.Generic;
using System.Xml;
using Stubs;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The step of WebBookRepo that writes a case's file for a rule mail.
    /// </summary>
    public partial class WebBookRepo
    {
        private string _CreateRepCase(XmlElement tpRoot, string rootPath, string exportPath, string showRtfIds, string fileName) { throw NotYet.WorkItems(); }
    }
}
