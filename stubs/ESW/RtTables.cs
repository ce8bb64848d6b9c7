// Stands in for the maker's template definition objects (ESW.CSTR.RT): a template's data tables
// (ESRtTable), their fields (ESRtField) and what hangs on a field: its links, standards (code
// lists, barcodes, signatures, OCR), the fields a standard fills and the file properties bound.
using System.Collections.Generic;
using System.Linq;
using static CESTBase.CESEnum;

namespace ESW.CSTR.RT
{
    public class ESRtTables : List<ESRtTable>
    {
        /// <summary>A table by its local name ("T" and its id) or by its name; null if none.</summary>
        public ESRtTable Item(string key) { return this.FirstOrDefault(t => "T" + t.Id == key || t.Name == key); }
        [System.Runtime.CompilerServices.IndexerName("ByKey")]
        public ESRtTable this[string key] { get { return Item(key); } }
        public ESRtTable Item(int index) { return this[index]; }
        public ESRtTable ItemById(int id) { return this.FirstOrDefault(t => t.Id == id); }
        public string GenerateXML(bool withFields, string wftAcl, string lockIds, System.Collections.Generic.Dictionary<string, string> props) { throw Stubs.NotYet.Case(); }

        public ESRtField FindFld(int fldId)
        {
            return this.SelectMany(t => t.Fields).FirstOrDefault(f => f.Id == fldId);
        }
    }

    public class ESRtTable
    {
        public int Id;
        public string Name = "";
        /// <summary>The name of the table that holds its rows in the server's database.</summary>
        public string RefName = "";
        public int SheetId;
        public CESEnum_TabStyle Style;
        public ESRtFields Fields = new ESRtFields();
    }

    public class ESRtFields : List<ESRtField>
    {
        /// <summary>A field by its local name ("F" and its id) or by its name; null if none.</summary>
        public ESRtField Item(string key) { return this.FirstOrDefault(f => "F" + f.Id == key || f.Name == key); }
        public ESRtField Item(int index) { return this[index]; }
        public ESRtField ItemById(int id) { return this.FirstOrDefault(f => f.Id == id); }
        public ESRtField FindByNameOrAlias(string name) { return this.FirstOrDefault(f => f.Name == name || f.Alias == name); }
    }

    public class ESRtField
    {
        public int Id;
        public int RttId;
        public int SheetId;
        public string Name = "";
        public string Alias = "";
        public CESEnum_BaseType BaseType;
        public string InnerType = "";
        /// <summary>The longest text the field takes; 0 for no limit.</summary>
        public int L;
        public bool IsPk;
        public bool IsMerge;
        public bool NoClear;
        /// <summary>0 for the body of a cross table, 1 for its left head, 2 for its top head.</summary>
        public int HeadMark;
        public string IgnoreChar = "";
        public Enum_LinkType LinkType;
        public string OpCondSpecLinkRt = "";
        public ESRtFldLinks FldLinks = new ESRtFldLinks();
        public ESRtFldStds FldStdList = new ESRtFldStds();
    }

    public class ESRtFldLinks : List<ESRtFldLink>
    {
        public ESRtFldLink Item(string name) { return this.FirstOrDefault(l => l.Name == name); }
    }

    public class ESRtFldLink
    {
        public string Name = "";
        public string LinkToUrl = "";
        public string LinkPara = "";
        public CESEnum_linkOpenType LinkEditMode;
    }

    public enum CesEnum_UseTypeOf2dBarcode { esCntUse2dBarcodeAsBarcode = 1, esCntUse2dBarcodeAsEncode = 2 }

    public class ESRtFldStds : List<ESRtFldStd>
    {
        public ESRtFldStd Item(int index) { return this[index]; }
    }

    public class ESRtFldStd
    {
        public CESEnum_StdType StdType;
        public bool BarcodeMia;
        public CesEnum_UseTypeOf2dBarcode UseTypeOf2dBarcode;
        public ESRtFldSign FldSign = new ESRtFldSign();
    }

    public class ESRtFldSign
    {
        /// <summary>The ids of the fields whose values a signature protects, comma-separated.</summary>
        public string BindRtfIds = "";
    }

    public class ESRtFldStdBindList : List<ESRtFldStd_BindTo> { }

    public class ESRtFldStd_BindTo
    {
        public int BindRtfId;
        public int PartId;
        public int OCRPartType;
        public string Content = "";
    }

    public class ESRtFldFilePropBinds : List<ESRtFldFilePropBind> { }

    public class ESRtFldFilePropBind
    {
        public int BindRtfId;
        public FilePropType Type;
    }
}
