// Stands in for the maker's ESCore3 template objects: a template (cTmp) with its properties
// (cTmpProp), the template repository (cTmpRepo), a template's protection (ESTmpSafe), sheet
// properties, a user's rights on a template (cACMgr, cUserTmpAcl) and its watermark (MbFuncInfo).
using Stubs;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class cTmp
    {
        public string RtId;
        public string Name = "";
        public string RtName = "";
        public bool QryOnly;
        public int FileFormat;
        public string DesignerIds = "";
        public cTmpProp Prop = new cTmpProp();
    }

    public class cTmpProp
    {
        public CESEnum_ProtectType ProtectType;
        public string ProtectPwd = "";
        public bool LockFormula;
        public bool SaveFile;
        public bool PopWinOnSave;
        public bool QrySaveLocal;
        public bool WebFillable = true;
        public bool NoSaveNoPrint;
        public CESEnum_PromptPrint PromptPrint;
        public bool PromptNext;
        public bool PromptNextSilent;
        public bool CheckValid;
        public bool CheckDataType;
        public bool CloseAfterSave;
        public bool NoPromptAfterSave;
        public bool TimingSave;
        public int TimingSaveInterval;
        public CESEnum_TimeUnit TimingSaveIntervalUnit;
        public bool SelLockedCell;
        public bool SetFormat;
        public bool LocalUnprotect;
        public bool NoPaste;
        public bool PasteVOnly;
        public bool CalculationFormula;
        public bool CalculationFormulaUpd;
        public bool ForbiddenCopyNew;
        public string AutoSaveFillRtfIds = "";
        public bool EnableShareDoc;
        public bool LockSyncData;
        public bool ProtectOnExport;
        public bool ProtectOnExportChg;
    }

    public class cTmpRepo : ESRepo
    {
        public cTmp GetOne_Local(string rtId, string localKey) { throw NotYet.Case(); }
        public bool GetProp_Local(string localKey, ref cTmp tmp) { throw NotYet.Case(); }
        public string GetCss(string rtId, bool fromLocal) { throw NotYet.Case(); }
        public bool SaveCss(string rtId, string css) { throw NotYet.Case(); }
        public void GetDesigners(ref cTmp tmp, string name) { throw NotYet.Case(); }
        public bool GetTmpFile(string rtId, ref string path, ref string guideFile, CESEnum_fileFormat format) { throw NotYet.WorkItems(); }
    }

    public class ESTmpSafe
    {
        public bool AllowUnprotect;
    }

    public class ESTmpSafeRepo : ESRepo
    {
        public ESTmpSafe GetOne() { throw NotYet.Case(); }
        public bool GetPwd(string sesId, out string pwd) { throw NotYet.Case(); }
    }

    public class ESSheetPropRepo : ESRepo
    {
        public void Init(string rtId, int sheetId) { throw NotYet.Case(); }
        public void Load() { throw NotYet.Case(); }
        public string Prop() { throw NotYet.Case(); }
    }

    public class cUserTmpAcl
    {
        public bool create = true;
        public bool print = true;
        public bool export = true;
        public bool saveLocal;
        public bool deleteDetail = true;
        public bool canUnLock;
    }

    public class cACMgr : ESRepo
    {
        public bool UserTmpAcl(int userId, string rtId, out cUserTmpAcl acl) { throw NotYet.Case(); }
    }

    public class MbFuncInfo
    {
        public CESEnum_WaterMarkingUseType WaterMarkingUseType;
        public string WaterMarkingUseRange = "";
        public ESWaterMarkingInfo ESWaterMarking;
    }

    public class ESWaterMarkingInfo
    {
        public CESEnum_WaterMarkingUseFor UseFor;
        public ESWaterMarkingText WaterMarking = new ESWaterMarkingText();
    }

    public class ESWaterMarkingText
    {
        public string Word = "";
    }
}
