// Stands in for the maker's case manager (cESM), its part for work items and deletion: dealing
// with work items forward or back, taking one back, deleting cases, and the values that a
// signature protects.
using Stubs;

namespace ESCore3
{
    public partial class cESM
    {
        public string GetSignFldsValues(string kk, string rtId, string rtfIds) { throw NotYet.WorkItems(); }
        public bool CaseDelete(string rcId, string rtId, ref cSaveResult result, bool option, string reason, bool keepFile, bool checkAcl) { throw NotYet.WorkItems(); }
        public bool DealWis(string rtId, string wiIds, string xml, string rcIds) { throw NotYet.WorkItems(); }
        public bool BatchBackWorkItem(string rtId, string wiIds, string xml, string rcIds, ref string parasNeedModifies, ref cSaveResult dataToSave) { throw NotYet.WorkItems(); }
        public bool NextStepsHasCom(string wiId) { throw NotYet.WorkItems(); }
        public bool Undo(string wiId, ref string dataCopyUrl, ref string info, ref cSaveResult dataToSave, bool force) { throw NotYet.WorkItems(); }
    }
}
