// Stands in for the maker's ESCore3 template objects: a template (cTmp) with its properties
// (cTmpProp), the template repository (cTmpRepo), a template's protection (ESTmpSafe), sheet
// properties, a user's rights on a template (cACMgr, cUserTmpAcl) and its watermark (MbFuncInfo).
using System;
using CLDBCommon;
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
        /// <summary>The template from the local database's copy of the templates; null, with the error set, when it is not there.</summary>
        public cTmp GetOne_Local(string rtId, string localKey)
        {
            m_localKey = localKey;
            using (IESRecordset rs = Query(Local, "select name, designerIds from rt where id=?", rtId))
            {
                if (rs.eof)
                {
                    SetErr(-1, "The template " + rtId + " does not exist.");
                    return null;
                }
                return new cTmp { RtId = rtId, Name = rs.get_fieldsText(0), RtName = rs.get_fieldsText(0), DesignerIds = rs.get_fieldsText(1) };
            }
        }

        public bool GetProp_Local(string localKey, ref cTmp tmp)
        {
            if (tmp == null) return Fail("No template to read the properties of.");
            return true;
        }

        /// <summary>The template's form (its WebContent XML), as the server keeps it.</summary>
        public string GetCss(string rtId, bool fromLocal)
        {
            using (IESRecordset rs = Query(Server, "select cssXml from rt where id=?", rtId))
                return rs.eof ? "" : rs.get_fieldsText(0);
        }

        public bool SaveCss(string rtId, string css)
        {
            Exec(Server, "update rt set cssXml=? where id=?", css, rtId);
            return true;
        }

        public void GetDesigners(ref cTmp tmp, string name)
        {
            using (IESRecordset rs = Query(Server, "select designerIds from rt where id=?", tmp.RtId))
                tmp.DesignerIds = rs.eof ? "" : rs.get_fieldsText(0);
        }

        /// <summary>Readies folder path for the files of a case of template rtId; this server keeps no workbook of a template to fetch into it.</summary>
        public bool GetTmpFile(string rtId, ref string path, ref string guideFile, CESEnum_fileFormat format)
        {
            using (IESRecordset rs = Query(Server, "select count(1) from rt where id=?", rtId))
                if (rs.get_fieldsInt(0) == 0) return Fail("The template " + rtId + " does not exist.");
            System.IO.Directory.CreateDirectory(path);
            return true;
        }
    }

    public class ESTmpSafe
    {
        public bool AllowUnprotect;
    }

    public class ESTmpSafeRepo : ESRepo
    {
        /// <summary>The system's protection settings: this server lets no one lift a template's protection.</summary>
        public ESTmpSafe GetOne() { return new ESTmpSafe(); }
        /// <summary>The password that lifts a template's protection for a session: this server keeps none, so it is empty.</summary>
        public bool GetPwd(string sesId, out string pwd)
        {
            pwd = "";
            return true;
        }
    }

    /// <summary>A template's print properties.</summary>
    public class ESSheetPropRepo : ESRepo
    {
        private string m_rtId = "", m_prop = "";

        public void Init(string rtId, int sheetId) { m_rtId = rtId; }

        public void Load()
        {
            using (IESRecordset rs = Query(Server, "select printProp from rt where id=?", m_rtId))
                m_prop = rs.eof ? "" : rs.get_fieldsText(0);
        }

        public string Prop() { return m_prop; }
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

    /// <summary>A user's rights on templates: this server gives every user the rights that cUserTmpAcl starts with.</summary>
    public class cACMgr : ESRepo
    {
        public bool UserTmpAcl(int userId, string rtId, out cUserTmpAcl acl)
        {
            acl = new cUserTmpAcl();
            return true;
        }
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
