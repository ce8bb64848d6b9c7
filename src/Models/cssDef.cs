/*
 * Style records for a workbook's formatting: borders, fonts and per-cell formats. Each keeps a
 * color both as given and as color_RGB; wrapText and shrinkToFit are integer flags.
 */
namespace GarsaLio.Models
{
    public class cssborder
    {
        public int style;
        public int weight;
        public string color;
        public string color_RGB;
    }

    public class cssfont
    {
        public string name;
        public string size;
        public string color;
        public string color_RGB;
        public string style;
    }
    
    public class cssXl
    {
        public string border;
        public string fontid;
        public int wrapText;
        public string align;
        public string color;
        public string color_RGB;
        public int shrinkToFit;
    }
}
