// Stands in for the maker's case manager (cESM), its part for batch imports: a template's
// tables for an import, the import of records and the auto numbers after it.
using ESW.CSTR.RT;
using Stubs;

namespace ESCore3
{
    public partial class cESM
    {
        public bool InitMaxAutoId(string rtId) { throw NotYet.Import(); }
        public bool GetBenchTmpTable(ref ESRtTables rtts, ref cUserTmpAcl acl, string rtId, int userId) { throw NotYet.Import(); }
        public bool initData(string xml, ESRtTables rtts, ref string insertRcIds, ref string modifyRcIds, ref string createRcIds, int batch, int userId) { throw NotYet.Import(); }
    }
}
