// Stands in for the maker's shared helper functions (Pubfunc, xlFunc): separated item lists,
// XML attributes, file contents and cell addresses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ESCore3
{
    public static class Pubfunc
    {
        public static string File2Base64(string path) { return Convert.ToBase64String(File.ReadAllBytes(path)); }

        public static string GetRndName() { return Guid.NewGuid().ToString("N"); }

        public static bool IsNumeric(object v) { return double.TryParse(Convert.ToString(v), out _); }

        public static bool ItemExists(string item, string list, string sep = ",") { return f_itemExists(item, list, sep); }

        public static bool f_itemExists(string item, string list, string sep = ",")
        {
            return !string.IsNullOrEmpty(list) && list.Split(new[] { sep }, StringSplitOptions.None).Contains(item);
        }

        /// <summary>Appends item to the list; with allowRepeat false an item already there is not added again.</summary>
        public static void f_appItemToList(string item, ref string list, string sep = ",", bool allowRepeat = true)
        {
            if (!allowRepeat && f_itemExists(item, list, sep)) return;
            list = string.IsNullOrEmpty(list) ? item : list + sep + item;
        }

        public static void f_removeItemFromList(string item, ref string list, string sep = ",")
        {
            if (string.IsNullOrEmpty(list)) return;
            list = string.Join(sep, list.Split(new[] { sep }, StringSplitOptions.None).Where(x => x != item));
        }

        /// <summary>Adds to the comma-separated set every item of items that it lacks.</summary>
        public static void f_mergeSet(string items, ref string set)
        {
            if (string.IsNullOrEmpty(items)) return;
            foreach (string item in items.Split(','))
                f_appItemToList(item, ref set, ",", false);
        }

        public static string getNodeAttr(XmlNode node, string name, string dft)
        {
            XmlAttribute a = node?.Attributes?[name];
            return a == null ? dft : a.Value;
        }

        public static int getNodeAttr(XmlNode node, string name, int dft)
        {
            return int.TryParse(getNodeAttr(node, name, null), out int v) ? v : dft;
        }
    }

    public static class xlFunc
    {
        /// <summary>A cell's A1 address from its row and column, both counted from 1.</summary>
        public static string CellCombiner(int r, int c)
        {
            string col = "";
            for (; c > 0; c = (c - 1) / 26) col = (char)('A' + (c - 1) % 26) + col;
            return col + r;
        }

        public static string RngAddress(int r1, int c1, int r2, int c2)
        {
            string a = CellCombiner(r1, c1);
            return r1 == r2 && c1 == c2 ? a : a + ":" + CellCombiner(r2, c2);
        }
    }
}
