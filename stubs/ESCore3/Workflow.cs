// Stands in for the maker's ESCore3 workflow objects: a flow's task (cWfTask) and the workflow
// repository that reads tasks.
using CLDBCommon;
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
        private const string Cols = "wft.id, wft.canReturn, wft.noTempSave, wft.saveCaption, wft.prtEnabled, wft.prtReadEnabled";

        /// <summary>The flow step wftId; null, with the error set, when there is none.</summary>
        public cWfTask GetOneTask(int wftId, bool option)
        {
            using (IESRecordset rs = Query(Db, "select " + Cols + " from wft where id=?", wftId))
            {
                if (rs.eof) SetErr(-1, "The flow step " + wftId + " does not exist.");
                return Task(rs);
            }
        }

        /// <summary>The step of the case's last work item that is done; null when none is.</summary>
        public cWfTask GetLastCompleteTask(string rcId)
        {
            using (IESRecordset rs = Query(Db, "select " + Cols + " from wi join wft on wft.id = wi.wftId where wi.rcId=? and wi.state=1 order by wi.rowid desc limit 1", rcId))
                return Task(rs);
        }

        private static cWfTask Task(IESRecordset rs)
        {
            if (rs.eof) return null;
            return new cWfTask
            {
                Id = rs.get_fieldsInt(0), CanReturn = rs.get_fieldsInt(1) != 0, NoTempSave = rs.get_fieldsInt(2) != 0,
                SaveCaption = rs.get_fieldsText(3), PrtEnabled = rs.get_fieldsInt(4) != 0, PrtReadEnabled = rs.get_fieldsInt(5) != 0
            };
        }
    }
}
