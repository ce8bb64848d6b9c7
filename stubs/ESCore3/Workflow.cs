// Stands in for the maker's ESCore3 workflow objects: a flow's task (cWfTask) and the workflow
// repository that reads tasks.
using Stubs;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class cWfTask
    {
        public int Id;
        public CESEnum_wftaskCoManner Flag;
        public bool NoTempSave;
        public bool CanReturn;
        public string SaveCaption = "";
        public bool PrtEnabled = true;
        public bool PrtReadEnabled = true;
    }

    public class cWorkflowRepo : ESRepo
    {
        public cWfTask GetOneTask(int wftId, bool option) { throw NotYet.WorkItems(); }
        public cWfTask GetLastCompleteTask(string rcId) { throw NotYet.WorkItems(); }
    }
}
