// Stands in for the maker's CESTBase.CESEnum: the platform's enumerations. Names that the
// project's files use for one same kind share its value.
namespace CESTBase
{
    public static class CESEnum
    {
        public enum CESEnum_BaseType
        {
            esTypeNum = 1, NUM = 1, Integer = 1, esTypeReal = 1, CESType_BaseType_Num = 1,
            esTypeString = 2, br_String = 2,
            esTypeDate = 3, Date = 3, CESType_BaseType_Date = 3,
            esTypePic = 6, esTypeImg = 6, PIC = 6, Picture = 6, Image = 6, br_Pic = 6, 具备图形 = 6,
            esTypeLink = 7, LNK = 7, Link = 7, Attachment = 7, 具备超链 = 7,
            esTypeMemo = 8,
            INT = 9,
        }

        public enum CESEnum_TabStyle
        {
            None = 0, NotTable = 0,
            // one record
            OneRow = 1, SingleRecord0 = 1, eTsOneRow = 1, esTabStyle_1 = 1, sm1 = 1, block = 1, Estl_Perpendicular = 1,
            // records down the rows, a field a column
            Rows = 2, row = 2, ListInCol = 2, NRrecordsFiledYdirection = 2, eStMulRow = 2, CESRow = 2, Horizontal = 2,
            CommonTabHasCol = 2, sm2 = 2, Estl_NoneMultiRow = 2,
            // records across the columns, a field a row
            Columns = 3, col = 3, ListInRow = 3, NRecordsFiledXdirection = 3, CESColumn = 3, Vertical = 3,
            CommonTabHasRow = 3, sm3 = 3, Estl_MultiColNone = 3,
            // cross tables: a left head, a top head and a body
            Crosstab = 4, VertiHori = 4, BiComplex = 4, esTabStyle_x = 4, HeatMap = 4, MundaneMatrix = 4, arrow = 4,
            Estl_PerpendiculasTwo = 4, CommonTabHasColAndRow = 4,
            CommonTabHasColId = 5,
        }

        public enum CESEnum_StdType
        {
            esStdTypeList = 1, esStdTypeDropDown = 2, esStdTypeTree = 3, esStdTypeCalendar = 4, esStdTypeForm = 5,
            esStdTypeBarCode = 6, esStdTypeSignature = 7, esStdTypeInfoCollection = 8, StatisticsAll = 9, StatisticsGroup = 10,
        }

        public enum CESEnum_ProtectType { eNone = 0, ePartion = 1, protect_formula = 1, eAll = 2, protect_all = 2 }
        public enum CESEnum_IMesop { send_wi = 1, terminate_ses = 2, UtilAutoSave = 3, CESIM_ExcuteOK = 4 }
        public enum CESEnum_IMmsgType { chat = 1 }
        public enum CESEnum_ErrType { ERR_NORMAL = 0, Ordinary = 0 }
        public enum CESEnum_TimeFmt { ALL = 0, date = 1, time = 2 }
        public enum CESEnum_PicOrLink { Picture = 1, Link = 2 }
        public enum CESEnum_linkOpenType { ele_linkTrans_allFld = 1, ele_linkTransFill_allFld = 2 }
        public enum CESEnum_SpecialBaseType { MAX_VALUE = 100 }
        public enum CESEnum_SysId { SYS_ID_NONE = 0 }
        public static class CESEnum_FldLocType { public const int unlocked = 0; }
        public enum CESEnum_FldState { eState_ReadOnly = 1, eState_Invisible = 2 }
        public enum CESEnum_WaterMarkingUseFor { PlaceText = 1 }
        public enum CESEnum_WaterMarkingUseType { OnCase = 1 }
        public enum CESEnum_cRuleInsType { cRuleMailDT = 1 }
        public static class CESEnum_isFirst { public const int FIRST = 1; }
        public enum CESEnum_wftaskCoManner { Team = 1 }
        public enum CESEnum_PromptPrint { eDisAble = 0 }
        public enum CESEnum_CSRuleType { eCSLoad = 1, eCSReboot = 2, eCSInputVar = 3 }
        public static class CESEnum_ExtBaseType { public const int Cust_EVbQsjlCode = 1; }
        public enum CESEnum_filterRuleSched { enumFSched_Pre = 1, enumFSched_Write = 2, enumFSched_RefFile = 3 }
        public enum CESEnum_TimeUnit { Minute = 1, 小时 = 2 }
        public enum CESEnum_OpTriggers { T_AutoTrigger = 1 }

        public enum CESEnum_RuleOp
        {
            OpenCase = 1, OpenNewCase = 2, OpenCaseWhileCollecting = 4, Save = 8, PreSaveGet = 16, PreSaveNew = 32,
            PreSaveProc = 64, FillWhenBlank = 128, NeedTrigger = 256, Intervaled = 512,
        }

        public enum CESEnum_LoginType
        {
            admin = 0, ListView = 1, ListViewTrack = 2, SheetViewTrack = 3, SinglePageSys = 4, SinglePageUser = 5, SumWriter = 6,
            ViewDeepOnly = 7, ViewOnly = 8, ViewOnly_NoData = 9, WPS = 10, esBimFm = 11, esBimService = 12, esDataRui = 13,
        }

        public enum CESEnum_LoginErrResult { OK = 0 }
        public enum CESEnum_OrdType { None = 0 }
        public enum CESEnum_YmdStyle { None = 0 }
        public enum CESEnum_IdPartType { None = 0 }
        public enum CESEnum_IdSysVar { None = 0 }
        public enum CESEnum_FldMeanForFpMatch { None = 0 }
        public enum CESEnum_RtnTypeOnFpMatched { None = 0 }
        public enum CESEnum_ScopeOfFpMatch { None = 0 }
        public enum CESEnum_StdFormControlType { None = 0 }
        public enum CESEnum_fileFormat { None = 0 }
        public enum CesEnum_FilterDateType { None = 0 }
        public enum Enum_URecType { RECENT_RT = 1 }
        public enum Enum_LinkType { eltNone = 0 }
        public enum Enum_RuleType { 自动计算 = 1, 自动编号 = 2, 生成word = 3 }
        public enum Enum_RuleFillOp { None = 0 }
        public enum Enum_ExpDataType { None = 0 }
        public enum FilePropType { Typ_OriginalName = 1, Typ_ExtName = 2, Typ_FileSize = 3, Typ_FileLastDate = 4, Typ_FileMD5 = 5, Typ_FileBinary = 6 }
    }
}

namespace ES
{
    public enum Enum_SpecialBaseType { esSTypeTJ_Date = 1, esSTypeTJ_Time = 2 }
}
