// Stands in for the maker's CLDBCommon.cESParams: values to bind to a statement, each with the
// column or parameter name it goes with. It holds one or more rows: setting place 0 when the
// current row already has values starts a new row, and a statement given several rows runs once
// for each; setting any other place fills or replaces it in the current row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CLDBCommon
{
    public class cESParams
    {
        internal sealed class Param
        {
            public string Name, Op;
            public object Value;
            public ESDataTypes Type;
            public bool IsNull, Raw;

            /// <summary>The value as it is written: converted to its kind, or as given when it does not convert.</summary>
            public object DbValue => IsNull ? DBNull.Value : ToDb(Value, Type);
        }

        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        internal readonly List<List<Param>> Rows = new List<List<Param>>();

        /// <summary>The number of places in the current row.</summary>
        public int count => Rows.Count == 0 ? 0 : Rows[Rows.Count - 1].Count;

        public void SetText(int index, string name, string value) => Set(index, name, value, ESDataTypes.STRING, false);
        public void SetInt(int index, string name, int value) => Set(index, name, value, ESDataTypes.INT, false);
        public void SetDouble(int index, string name, double value, bool isNull = false) => Set(index, name, value, ESDataTypes.DOUBLE, isNull);
        public void SetDate(int index, string name, DateTime value, bool isNull = false) => Set(index, name, value, ESDataTypes.DATETIME, isNull);
        public void SetNull(int index, string name, ESDataTypes type) => Set(index, name, null, type, true);
        public void Clear() => Rows.Clear();

        /// <summary>op and raw serve filters: "name op value", with value put into the SQL as written when raw.</summary>
        internal void Set(int index, string name, object value, ESDataTypes type, bool isNull, string op = null, bool raw = false)
        {
            if (Rows.Count == 0 || (index == 0 && count > 0)) Rows.Add(new List<Param>());
            var row = Rows[Rows.Count - 1];
            while (row.Count <= index) row.Add(null);
            row[index] = new Param { Name = name ?? "", Value = value, Type = type, IsNull = isNull || value == null || value is DBNull, Op = op, Raw = raw };
        }

        /// <summary>The set places of each row.</summary>
        internal IEnumerable<List<Param>> Each => Rows.Select(r => r.Where(p => p != null).ToList());

        /// <summary>The set places of the first row; none when there are no rows.</summary>
        internal List<Param> First => Each.FirstOrDefault() ?? new List<Param>();

        /// <summary>Text as text (dates as yyyy-MM-dd HH:mm:ss), numbers as numbers, dates as that text; blank non-text is null.</summary>
        internal static object ToDb(object v, ESDataTypes type)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (type == ESDataTypes.STRING) return v is DateTime t ? t.ToString(DateFormat, CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
            if (v is string s && s.Trim() == "") return DBNull.Value;
            if (type == ESDataTypes.DATETIME)
            {
                if (v is DateTime d || DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                return v;
            }
            if (!TryNum(v, out double n)) return v;
            return type == ESDataTypes.INT ? (object)Convert.ToInt64(n) : n;
        }

        internal static bool TryNum(object v, out double n)
        {
            n = 0;
            if (v is string s) return double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out n);
            if (v is DateTime || !(v is IConvertible)) return false;
            n = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return true;
        }
    }
}
