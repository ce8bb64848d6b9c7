// Stands in for the maker's ESCore3 field standards: signatures of a case (ESSignRcInfo and its
// repository), 2D barcodes, auto numbers, OCR, code lists (ESStdList) and query fields.
using System.Collections.Generic;
using System.Linq;
using ESW.CSTR.RT;
using Stubs;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class ESSignRcInfo
    {
        public string RcId;
        public string RtId;
        public int RttId;
        public int RtfId;
        public int SignId;
        public string BindRtfIds = "";
        public string ProtectContent = "";
        public bool changed;
    }

    /// <summary>A case's signatures keyed by their field's local name; enumerates the signatures.</summary>
    public class ESSignRcInfos : IEnumerable<ESSignRcInfo>
    {
        private readonly Dictionary<string, ESSignRcInfo> m_items = new Dictionary<string, ESSignRcInfo>();
        public int Count { get { return m_items.Count; } }
        public void Add(string key, ESSignRcInfo info) { m_items.Add(key, info); }
        public bool ContainsKey(string key) { return m_items.ContainsKey(key); }
        public void Remove(string key) { m_items.Remove(key); }
        public ESSignRcInfo Item(string key) { return m_items.TryGetValue(key, out ESSignRcInfo v) ? v : null; }
        public IEnumerator<ESSignRcInfo> GetEnumerator() { return m_items.Values.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ESSignRcRepo : ESRepo
    {
        public ESSignRcInfos GetListByRcId(string rcId) { throw NotYet.WorkItems(); }
        public bool Save(ESSignRcInfo info) { throw NotYet.WorkItems(); }
    }

    public class ESStd2dBarCodePart
    {
        public int Id;
        public int No;
    }

    public class ESStd2dBarCode
    {
        public int CodeType;
        public string SplitChars = ",";
        public List<ESStd2dBarCodePart> Parts = new List<ESStd2dBarCodePart>();
        public ESStd2dBarCodePart GetPartById(int id) { return Parts.FirstOrDefault(p => p.Id == id); }
    }

    public class ESStd2dBarCodeRepo : ESRepo
    {
        public ESStd2dBarCode GetOne(object std) { throw NotYet.Calc(); }
    }

    public class ESStdAutoIdRepo : ESRepo
    {
        public void FreeOrdered(string rcId, string wiId, string sesId) { throw NotYet.Calc(); }
    }

    public class ESStdOCRPart
    {
        public string PartName = "";
    }

    public class ESStdOCR
    {
        public List<ESStdOCRPart> ResultParts = new List<ESStdOCRPart>();
    }

    public class ESStdOCRRepo : ESRepo
    {
        public ESStdOCR GetOne(string stdName) { throw NotYet.Case(); }
    }

    public class OCRInfo
    {
        public Dictionary<string, string> Infos = new Dictionary<string, string>();
        public List<object> Items = new List<object>();
    }

    public class ESStdListFld
    {
        public int FldId;
        public string RealName = "";
        public int BaseType;
    }

    public class ESStdList
    {
        public List<ESStdListFld> Flds = new List<ESStdListFld>();
        public List<ESStdListFld> GetStdFlds() { return Flds; }
        /// <summary>A field of the list by its id.</summary>
        public ESStdListFld ListFld(string id) { return Flds.FirstOrDefault(f => f.FldId.ToString() == id); }
    }
}
