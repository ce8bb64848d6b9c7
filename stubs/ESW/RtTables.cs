// Stands in for the maker's template definition objects (ESW.CSTR.RT): a template's data tables
// (ESRtTable), their fields (ESRtField) and what hangs on a field: its links, standards (code
// lists, barcodes, signatures, OCR), the fields a standard fills and the file properties bound.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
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
        /// <summary>
        /// The tables as the template's ts XML: a t element for each table (i, n, s: its style, sh,
        /// r1 c1 r2 c2: its cells, ev and eh: whether it grows down or right) holding, with
        /// withFields, an f element for each field (i, n, bt: its base type, sh, r1 c1 r2 c2, hm:
        /// its head mark, std, sn and sdt: its code list and that list's type, nn: must be
        /// filled, l: its longest text, rules: the rules that a change to it runs). The fields in lockIds get s="-1": not editable.
        /// </summary>
        public string GenerateXML(bool withFields, string wftAcl, string lockIds, Dictionary<string, string> props)
        {
            List<string> locked = (lockIds ?? "").Split(',').ToList();
            XElement ts = new XElement("ts");
            foreach (ESRtTable t in this)
            {
                XElement te = new XElement("t", new XAttribute("i", t.Id), new XAttribute("n", t.Name), new XAttribute("s", (int)t.Style),
                    new XAttribute("sh", t.SheetId), new XAttribute("r1", t.R1), new XAttribute("c1", t.C1), new XAttribute("r2", t.R2),
                    new XAttribute("c2", t.C2), new XAttribute("ev", t.Ev ? 1 : 0), new XAttribute("eh", t.Eh ? 1 : 0));
                if (withFields)
                    foreach (ESRtField f in t.Fields)
                    {
                        XElement fe = new XElement("f", new XAttribute("i", f.Id), new XAttribute("n", f.Name), new XAttribute("bt", (int)f.BaseType),
                            new XAttribute("sh", t.SheetId), new XAttribute("r1", f.R1), new XAttribute("c1", f.C1), new XAttribute("r2", f.R2),
                            new XAttribute("c2", f.C2), new XAttribute("hm", f.HeadMark), new XAttribute("nn", f.NotNull ? 1 : 0), new XAttribute("l", f.L));
                        if (f.StdId != 0)
                            fe.Add(new XAttribute("std", f.StdId), new XAttribute("sn", f.StdId + "_0"), new XAttribute("sdt", (int)f.FldStdList[0].StdType));
                        if (f.Rules != "") fe.Add(new XAttribute("rules", f.Rules));
                        if (locked.Contains(f.Id.ToString())) fe.Add(new XAttribute("s", -1));
                        te.Add(fe);
                    }
                ts.Add(te);
            }
            return ts.ToString(SaveOptions.DisableFormatting);
        }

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
        /// <summary>The table's cells on its sheet, and whether it grows down (Ev) or right (Eh).</summary>
        public int R1, C1, R2, C2;
        public bool Ev, Eh;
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
        /// <summary>The field's cells on its table's sheet, its code list and whether it must be filled.</summary>
        public int R1, C1, R2, C2;
        public int StdId;
        public bool NotNull;
        /// <summary>What a change to the field sets going: the rules it runs (ids, comma-separated), and the fields ("T1.F14,...") that get the next auto number or their code.</summary>
        public string Rules = "";
        public string TriggerAutoId = "";
        public string TriggerEncode = "";
        /// <summary>Whether the field holds a link, or takes a fingerprint.</summary>
        public bool IsUrl;
        public bool InputFingerPrint;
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
        /// <summary>The fields that the standard fills (of a 2D barcode) or protects (of a signature), in order.</summary>
        public ESRtFldStdBindList FldIdBinds = new ESRtFldStdBindList();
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
