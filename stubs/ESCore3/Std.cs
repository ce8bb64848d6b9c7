// Stands in for the maker's ESCore3 field standards: signatures of a case (ESSignRcInfo and its
// repository), 2D barcodes, auto numbers, OCR, code lists (ESStdList) and query fields.
using System.Collections.Generic;
using System.Linq;
using ESW.CSTR.RT;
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
        /// <summary>The signatures that the server keeps for case rcId, keyed by their field's local name.</summary>
        public ESSignRcInfos GetListByRcId(string rcId)
        {
            ESSignRcInfos infos = new ESSignRcInfos();
            using (CLDBCommon.IESRecordset rs = Query(Server, "select rtId, rttId, rtfId, signId, bindRtfIds, protectContent from sign_rc where rcId=?", rcId))
                for (; !rs.eof; rs.MoveNext())
                    infos.Add("F" + rs.get_fieldsInt(2), new ESSignRcInfo
                    {
                        RcId = rcId, RtId = rs.get_fieldsText(0), RttId = rs.get_fieldsInt(1), RtfId = rs.get_fieldsInt(2), SignId = rs.get_fieldsInt(3),
                        BindRtfIds = rs.get_fieldsText(4), ProtectContent = rs.get_fieldsText(5)
                    });
            return infos;
        }

        public bool Save(ESSignRcInfo info)
        {
            Exec(Server, "insert or replace into sign_rc (rcId, rtId, rttId, rtfId, signId, bindRtfIds, protectContent) values (?, ?, ?, ?, ?, ?, ?)",
                info.RcId, info.RtId, info.RttId, info.RtfId, info.SignId, info.BindRtfIds, info.ProtectContent);
            return true;
        }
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
        /// <summary>The 2D barcode standard std (its id or name): its code type, and its parts, one for each entry of its list, in order, parted by its splitChars.</summary>
        public ESStd2dBarCode GetOne(object std)
        {
            using (CLDBCommon.IESRecordset rs = Query(Server, "select id, stdType, splitChars from std where id=? or name=?", std, std))
            {
                if (rs.eof)
                {
                    SetErr(-1, "The barcode standard " + std + " does not exist.");
                    return null;
                }
                ESStd2dBarCode code = new ESStd2dBarCode { CodeType = rs.get_fieldsInt(1), SplitChars = rs.get_fieldsText(2) };
                using (CLDBCommon.IESRecordset ps = Query(Server, "select ord from std_v where stdId=? order by ord", rs.get_fieldsInt(0)))
                    for (; !ps.eof; ps.MoveNext()) code.Parts.Add(new ESStd2dBarCodePart { Id = ps.get_fieldsInt(0), No = code.Parts.Count + 1 });
                return code;
            }
        }
    }

    public class ESStdAutoIdRepo : ESRepo
    {
        /// <summary>Frees the numbers that a session has reserved for a case: this server gives numbers only as a case is saved, so no session holds any.</summary>
        public void FreeOrdered(string rcId, string wiId, string sesId) { }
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
        /// <summary>The OCR standard stdName: the parts it reads, one for each entry of its list, in order.</summary>
        public ESStdOCR GetOne(string stdName)
        {
            ESStdOCR ocr = new ESStdOCR();
            using (CLDBCommon.IESRecordset rs = Query(Server, "select v from std_v join std on std.id = std_v.stdId where std.name=? order by ord", stdName))
                for (; !rs.eof; rs.MoveNext()) ocr.ResultParts.Add(new ESStdOCRPart { PartName = rs.get_fieldsText(0) });
            return ocr;
        }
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
