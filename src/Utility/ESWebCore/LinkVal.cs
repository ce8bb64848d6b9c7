/*
 * Link value holding display text, path and number. A plain string converts to one that holds only
 * the number, and its text prefers the display text.
 */
using System;

namespace GarsaLio.Utility.ESWebCore
{
    public class LinkVal
    {
        public string Disp;
        public string Path;
        public string No;
        public static implicit operator LinkVal(string val)
        {
            return new LinkVal { No = val };
        }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Disp))
                return Disp;
            return No;
        }
    }
}
