using System.Collections.Generic;
using System.Xml;
using Stubs;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The steps of WebBookRepo that apply a template's rules to the book.
    /// </summary>
    public partial class WebBookRepo
    {
        private bool ExecStartCond(string ruleId) { throw NotYet.Rules(); }

        public object ApplyRules(string useBy, List<string> ruleIds, object para, int sh = -1, int r = -1, int c = -1, bool refreshCells = false, bool option = false) { throw NotYet.Rules(); }

        public void ApplyRulesOnAutoIdsBeforeSave() { throw NotYet.Rules(); }
    }
}
