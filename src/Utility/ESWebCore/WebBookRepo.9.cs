using System.Collections.Generic;
using System.Xml;
using CLDBCommon;
using Stubs;

namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// The steps of WebBookRepo that its other parts call and no part holds: reading the
    /// template's tables into the book, their records from the local database, their ranges, and
    /// applying rules.
    /// </summary>
    public partial class WebBookRepo
    {
        private void GetTables() { throw NotYet.Case(); }

        private void initTables_1Tab_(ref XlTable xlTab, ref ESRtTable tab, string flds, int part, string lockFlds) { throw NotYet.Case(); }

        private void AdjustXlDtRngFromXml() { throw NotYet.Case(); }

        private void InsRCOnOpenCase_() { throw NotYet.Case(); }

        private void GetAutoSaveFillRtfValFromLocal() { throw NotYet.Case(); }

        private IESRecordset showData_getRs(ref XlTable t, string flds, bool withmark, bool match, ref int from, ref int to, string orderBy = "") { throw NotYet.Case(); }

        private XlRng GetXlRngOnFld_(ref XlField fld, CESEnum_TabStyle style, int recCnt = 1, int startRn = 1, int colCnt = 1, int startC = 1) { throw NotYet.Case(); }

        private void AppendAuto2ArrV() { throw NotYet.Case(); }

        private void getAutoChgByFormulors(bool all) { throw NotYet.Calc(); }

        private bool ExecStartCond(string ruleId) { throw NotYet.Rules(); }

        public object ApplyRules(string useBy, List<string> ruleIds, object para, int sh = -1, int r = -1, int c = -1, bool refreshCells = false, bool option = false) { throw NotYet.Rules(); }

        public void ApplyRulesOnAutoIdsBeforeSave() { throw NotYet.Rules(); }

        private string _CreateRepCase(XmlElement tpRoot, string rootPath, string exportPath, string showRtfIds, string fileName) { throw NotYet.WorkItems(); }
    }
}
