/*
 * Static helpers for spreadsheet-style values: numeric and date tests, resource lookups with a
 * fallback, weekday names, date serials and A1 cell references. CellInterpreter splits a reference
 * into column letters and row digits, then hands the letters to ColInterpreter.
 */
using System;
using System.Resources;
using System.Globalization;

namespace GarsaLio.Utility.GarsaLioCore
{
    public static class VBFuncs
    {
        public static bool IsNumeric(string exp)
        {
            double result;
            return double.TryParse(exp, out result);
        }

        public static bool IsDate(string exp)
        {
            DateTime result;
            return DateTime.TryParse(exp, out result);
        }

        public static string GetString(this ResourceManager rm, string code, string defaultVal = "")
        {
            // Both a null and an empty resource value fall back to defaultVal.
            string v = rm.GetString(code);
            if (string.IsNullOrEmpty(v))
                return defaultVal;

            return v;
        }


        public static string WeekdayName(int weekday)
        { 
            DateTimeFormatInfo dfi = CultureInfo.CurrentCulture.GetFormat(typeof(DateTimeFormatInfo)) as DateTimeFormatInfo;
            // Weekday 1 maps to DayOfWeek 0 (Sunday) in the current culture; 8 wraps back to
            // Sunday.
            return dfi.GetDayName((DayOfWeek)((weekday-1)%7)); 
        }

        internal static string numToDate(string v)
        {
            // The text is parsed in the current culture as an OLE Automation date serial, so "1.5"
            // gives 1899-12-31 12:00:00.
            return DateTime.FromOADate(double.Parse(v)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static bool CellInterpreter(string CellAddr, ref int rn, ref int cn)
        {
            string cell = CellAddr.Replace("$", "");

            if (cell.Length == 0)
                return false;

            string strcn = "";
            string strrn = "";

            foreach (char ch in cell)
            {
                if (ch >= '0' && ch <= '9')
                {
                    // The first digit ends the column letters, and IndexOf finds that same digit,
                    // so "B12" yields column text "B" and row text "12".
                    strrn = cell.Substring(cell.IndexOf(ch));
                    break;
                }
                else
                    strcn += ch;
            }
            
            // A reference with no digits leaves the row text empty and returns false here.
            if (!(Int32.TryParse(strrn, out rn)))
                return false;

            if (rn > 65535)
                return false;

            cn = ColInterpreter(strcn);
            
            return true;
        }

        public static int ColInterpreter(string colA)
        {
            string cola = colA.Replace("$", "");

            int length = cola.Length;
            if (length == 0)
                return 0;

            char ch;
            int cn = 0;
            int chA = (int)'A';

            for (int i = 0; i < cola.Length; i++)
            {
                ch = cola[i];
                // Letters are read as base 26 with A as 1: "AB" gives 1*26+2 = 28.
                cn = cn * 26 + ((int)ch - chA + 1);
            }

            return cn;
        }


    }

}
