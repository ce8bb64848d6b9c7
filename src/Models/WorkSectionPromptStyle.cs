/*
 * Parses an XML style description into the cell styles used for editable and non-editable cells.
 * FromXml picks the two cellstyle elements by their target attribute and hands each to
 * CellStyle.FromXmlNode, which reads font, fill and borders. Borders go through BorderStyles,
 * which looks up one border element per side and passes it to BorderStyle. Each level returns null
 * for a missing element, so any part of the result can be null.
 */
using System.Xml;

namespace GarsaLio.Models {
    public class WorkSectionPromptStyle {
        public CellStyle Editable { get; set; }
        public CellStyle NonEditable { get; set; }

        public static WorkSectionPromptStyle FromXml(string xml) {
            // Returns null for empty input and, through the catch below, for malformed XML or any
            // other exception during parsing, so callers get the same null in both cases.
            if (string.IsNullOrEmpty(xml)) return null;
            try {
                WorkSectionPromptStyle style = new WorkSectionPromptStyle();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // The paths start from the document, so the root element must be named cellstyles;
                // a cellstyle whose target is neither enabledit nor unabledit is ignored.
                style.Editable = CellStyle.FromXmlNode(doc.SelectSingleNode("cellstyles/cellstyle[@target='enabledit']") as XmlElement);
                style.NonEditable = CellStyle.FromXmlNode(doc.SelectSingleNode("cellstyles/cellstyle[@target='unabledit']") as XmlElement);
                return style;
            }
            catch {}
            return null;
        }
    }

    public class BorderStyle {
        public string Line { get; set; } //LineContinuous,LineDash,LineDashDot,LineDashDotDot,LineDot,LineDouble,LineNone
        public string Color { get; set; } //rgb(255,0,0)
        public string Weight { get; set; } //--HairlineBorder StyleLine,HairlineBorderWeight 细线宽
        //--ThinBorderWeight StyleLine,ThinBorderWeight 中线宽
        //--MediumBorderWeight StyleLine,MediumBorderWeight 粗线宽
        //--ThickBorderWeight StyleLine,ThickBorderWeight 加粗线宽

        public static BorderStyle FromXmlNode(XmlElement el) {
            if (el == null) return null;
            
            BorderStyle style = new BorderStyle();
            // Line and Weight default to empty strings, but Color stays null unless a non-empty
            // color attribute is present.
            style.Line = Util.Attr(el, "linestyle", "");
            style.Weight = Util.Attr(el, "weight", "");
            string strColor = Util.Attr(el, "color", "");
            if (!string.IsNullOrEmpty(strColor))
                style.Color = Util.ToRgbString(strColor);

            return style;
        }
    }

    public class BorderStyles {
        public BorderStyle Top { get; set; }
        public BorderStyle Right { get; set; }
        public BorderStyle Bottom { get; set; }
        public BorderStyle Left { get; set; }

        public static BorderStyles FromXmlNode(XmlElement el) {
            if (el == null) return null;
            return new BorderStyles {
                Top = BorderStyle.FromXmlNode(el.SelectSingleNode("border[@position='Top']") as XmlElement)
              ,
                Right = BorderStyle.FromXmlNode(el.SelectSingleNode("border[@position='Right']") as XmlElement)
              ,
                Bottom = BorderStyle.FromXmlNode(el.SelectSingleNode("border[@position='Bottom']") as XmlElement)
              ,
                Left = BorderStyle.FromXmlNode(el.SelectSingleNode("border[@position='Left']") as XmlElement)
            };
        }
    }

    public class CellStyle {
        public string FontStyle { get; set; } //italic,bold and italic
        public string Color { get; set; } //rgb(255,0,0)
        public string BgColor { get; set; } //rgb(255,0,0)
        public BorderStyles Borders { get; set; }

        public static CellStyle FromXmlNode(XmlElement el) {
            if (el == null) return null;

            CellStyle style = new CellStyle();
            var elem_font = el.SelectSingleNode("font") as XmlElement;
            if(elem_font != null){
                // The font attribute is a code: 1 gives italic, 2 bold, 3 bold italic; a missing
                // attribute, 0 or any other value leaves FontStyle null.
                switch (Util.GetAttributeInt(elem_font, "font", 0)) {
                    case 1: style.FontStyle = "italic"; break;
                    case 2: style.FontStyle = "bold"; break;
                    case 3: style.FontStyle = "bold italic"; break;
                    default: break;
                }
                // This overload takes a namespace URI, so it reads the color attribute with no
                // namespace and yields an empty string when absent, leaving Color null.
                string strColor = elem_font.GetAttribute("color", "");
                if (!string.IsNullOrEmpty(strColor))
                    style.Color = Util.ToRgbString(strColor);
            }
            
            var fill_el = el.SelectSingleNode("fill") as XmlElement;
            if (fill_el != null) {
                string strColor = fill_el.GetAttribute("color", "");
                if (!string.IsNullOrEmpty(strColor))
                    style.BgColor = Util.ToRgbString(strColor);
            }
                
            style.Borders = BorderStyles.FromXmlNode(el.SelectSingleNode("borders") as XmlElement);
                
            return style;
        }
    }
}
