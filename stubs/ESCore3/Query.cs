// Stands in for the maker's query definitions: a query's fields (cESQryFld), their links
// (cQryFldLink), list fields, data filter conditions and a user's options.
using System.Collections.Generic;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class cQryFldLink
    {
        public bool CheckAuth;
        public string OpCond = "";
        public CESEnum_linkOpenType LinkEditMode;
        public bool LinkIgnoreFill;
        public string LinkPara = "";
        public string LinkRtId = "";
        public string LinkRtName = "";
        public string LinkToUrl = "";
    }

    public class cQryFldLinks : List<cQryFldLink>
    {
        public Enum_LinkType LinkType;
    }

    public class cESQryFld
    {
        public int DtId;
        public int FldId;
        public string FldName = "";
        public string Alias = "";
        public CESEnum_OrdType OrdType;
        public bool IsFilter;
        public bool Hidden;
        public int StdId;
        public bool IsGrp;
        public string DataFormat = "";
        public Enum_LinkType LinkType;
        public cQryFldLinks FldLinks = new cQryFldLinks();
    }
}

namespace CESTBase
{
    public class CESType_ListFld
    {
        public int FldId;
        public string FldName = "";
        public CESEnum.CESEnum_OrdType OrdType;
        public bool Hidden;
        public bool IsReturnText;
        public string DispName = "";
        public bool DispTotal;
        public bool IsGrp;
        public int TreeId;
        public string TreeName = "";
        public int TreeFldId;
    }

    public class CESType_DataFilterCondItem
    {
        public string FName = "";
        public CESEnum.CESEnum_BaseType BaseType;
        public string op = "";
        public string v = "";
        public string v1 = "";
        public CESEnum.CesEnum_FilterDateType DateValueType;
        public string LeftBracket = "";
        public string RightBracket = "";
        public string Logic = "";
    }

    public class CESType_DataFilterCond
    {
        public List<CESType_DataFilterCondItem> CondList = new List<CESType_DataFilterCondItem>();
    }

    public class CESType_UserOption
    {
    }
}
