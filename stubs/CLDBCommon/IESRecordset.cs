// Stands in for the maker's CLDBCommon.IESRecordset and cESRecordset: the rows a query gave, read
// whole when the query runs, with a cursor over them. A field is named by its place (from 0) or
// by its name; past the last row, or for a NULL, the value is null and the typed reads give their
// default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace CLDBCommon
{
    public interface IESRecordset : IDisposable
    {
        bool eof { get; }
        int fieldCount { get; }
        int rowCount { get; }
        void MoveFirst();
        void MoveLast();
        void MoveNext();
        string get_fieldName(int index);
        ESDataTypes get_fieldType(int index);
        /// <summary>The number of decimals a numeric(p,s) column declares; 0 for others.</summary>
        int get_fieldScale(int index);
        bool get_fieldIsNull(int index);
        object fields_Item(object index);
        /// <summary>The value, or dft when it is null (null when dft is Missing).</summary>
        object get_fields(object index, object dft = null);
        string get_fieldsText(object index, string dft = "");
        int get_fieldsInt(object index, int dft = 0);
        double get_fieldsDouble(object index, double dft = 0);
        DateTime get_fieldsDate(object index, DateTime dft = default);
        /// <summary>Values as [field, row]: count rows (all when 0 or less) from row start (from the current row when fromCurrent).</summary>
        object GetRows(int count, int start, bool fromCurrent);
    }

    public class cESRecordset : IESRecordset
    {
        readonly string[] names;
        readonly ESDataTypes[] types;
        readonly int[] scales;
        readonly List<object[]> rows = new List<object[]>();
        int pos;

        internal cESRecordset(SqliteDataReader r)
        {
            int n = r.FieldCount;
            names = Enumerable.Range(0, n).Select(r.GetName).ToArray();
            var declared = Enumerable.Range(0, n).Select(i => r.GetDataTypeName(i) ?? "").ToArray();
            var netTypes = Enumerable.Range(0, n).Select(i => declared[i] == "" ? null : r.GetFieldType(i)).ToArray();
            while (r.Read()) rows.Add(Enumerable.Range(0, n).Select(i => Read(r, i)).ToArray());
            types = Enumerable.Range(0, n).Select(i => Kind(netTypes[i] ?? rows.Select(x => x[i]).FirstOrDefault(v => v != null)?.GetType())).ToArray();
            scales = declared.Select(d => Regex.Match(d, @",\s*(\d+)\s*\)") is Match m && m.Success ? int.Parse(m.Groups[1].Value) : 0).ToArray();
        }

        /// <summary>NULL as null; numbers as double (as long in an integer column, when whole); a value that
        /// its column's declared type does not fit (text in a number column, a number in a date column) as stored.</summary>
        static object Read(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i)) return null;
            var kind = Kind(r.GetFieldType(i));
            try
            {
                if (kind != ESDataTypes.INT && kind != ESDataTypes.DOUBLE) return r.GetValue(i);
                double d = r.GetDouble(i);
                return kind == ESDataTypes.INT && d == Math.Floor(d) && Math.Abs(d) < 1e15 ? (object)(long)d : d;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                try { return r.GetString(i); }
                catch (InvalidCastException) { return r.GetDouble(i); }
            }
        }

        static ESDataTypes Kind(Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: return ESDataTypes.INT;
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return ESDataTypes.DOUBLE;
                case TypeCode.DateTime: return ESDataTypes.DATETIME;
                default: return ESDataTypes.STRING;
            }
        }

        public bool eof => pos >= rows.Count;
        public int fieldCount => names.Length;
        public int rowCount => rows.Count;
        public void MoveFirst() => pos = 0;
        public void MoveLast() => pos = Math.Max(rows.Count - 1, 0);
        public void MoveNext() => pos = Math.Min(pos + 1, rows.Count);
        public void Dispose() { }

        public string get_fieldName(int index) => names[index];
        public ESDataTypes get_fieldType(int index) => types[index];
        public int get_fieldScale(int index) => scales[index];
        public bool get_fieldIsNull(int index) => Value(index) == null;
        public object fields_Item(object index) => Value(index);
        public object get_fields(object index, object dft = null) => Value(index) ?? (dft is Missing ? null : dft);
        public string get_fieldsText(object index, string dft = "") => Text(Value(index)) ?? dft;
        public int get_fieldsInt(object index, int dft = 0) => cESParams.TryNum(Value(index), out double n) ? (int)n : dft;
        public double get_fieldsDouble(object index, double dft = 0) => cESParams.TryNum(Value(index), out double n) ? n : dft;

        public DateTime get_fieldsDate(object index, DateTime dft = default)
        {
            object v = Value(index);
            if (v is DateTime d || DateTime.TryParse(Text(v), CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return dft;
        }

        public object GetRows(int count, int start, bool fromCurrent)
        {
            int from = fromCurrent ? pos : start, n = Math.Max(0, rows.Count - from);
            if (count > 0) n = Math.Min(n, count);
            var a = new object[fieldCount, n];
            for (int r = 0; r < n; r++)
                for (int f = 0; f < fieldCount; f++) a[f, r] = rows[from + r][f];
            return a;
        }

        public int GetInt32(string name, int dft) => get_fieldsInt(name, dft);
        public string GetString(string name, string dft) => get_fieldsText(name, dft);

        object Value(object index) => eof ? null : rows[pos][Index(index)];

        int Index(object index)
        {
            if (!(index is string name)) return Convert.ToInt32(index);
            int i = Array.FindIndex(names, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException("The recordset has no field " + name + ".");
            return i;
        }

        static string Text(object v) => v is DateTime d ? d.ToString(cESParams.DateFormat, CultureInfo.InvariantCulture) : v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
