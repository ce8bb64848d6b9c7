// Stands in for the maker's CLDBCommon.BOTable: one table's rows set field by field in memory,
// then written through an accessor: inserted (Add2DB), updated by key (Update2DB) or the rows
// that the filter selects deleted (Delete). A failed write returns false and leaves its error in
// ErrInfo.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CLDBCommon
{
    public class BOTable
    {
        sealed class Cell { public object Value, Key; public bool IsNull; }

        IDBAccessor dba;
        string table;
        readonly Dictionary<string, ESDataTypes> fields = new Dictionary<string, ESDataTypes>(StringComparer.OrdinalIgnoreCase);
        readonly List<Dictionary<string, Cell>> rows = new List<Dictionary<string, Cell>>();
        readonly cESParams filter = new cESParams();

        public cErrInfo ErrInfo { get; } = new cErrInfo();
        public int RecordNum => rows.Count;

        /// <summary>The further names the platform takes (owner, database, ...) are not needed here.</summary>
        public void SetTableName(string name, params string[] more) => table = name;

        /// <summary>The further field attributes the platform takes (caption, key, length, ...) are not needed here.</summary>
        public void AddField(string name, ESDataTypes type, params object[] more) => fields[name] = type;

        public void Connect(IDBAccessor dba) => this.dba = dba;
        /// <summary>Writes through dba, and so inside any transaction open on it.</summary>
        public void JoinTrans(IDBAccessor dba) => this.dba = dba;

        public void SetFilter(string name, object value) => filter.Set(filter.count, name, value, TypeOf(name), false);

        public void ClearValuesAndFilter()
        {
            rows.Clear();
            filter.Clear();
        }

        /// <summary>Sets field name of row row (from 0); keyValue, when given, is the value Update2DB finds the row by.</summary>
        public void SetFldValue(string name, object value, int row = 0, bool isNull = false, object keyValue = null)
        {
            while (rows.Count <= row) rows.Add(new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase));
            rows[row][name] = new Cell { Value = value, Key = keyValue, IsNull = isNull };
        }

        public void SetFldValue(string name, object value, object keyValue, int row) => SetFldValue(name, value, row, false, keyValue);

        public bool Add2DB() => Write(() =>
        {
            var ps = new cESParams();
            foreach (var r in rows) Params(ps, r);
            dba.InsertTable(table, ps);
        });

        /// <summary>Updates row row (every row when -1) where the keyFields (comma separated) hold their key values and the filter holds.</summary>
        public bool Update2DB(int row, string keyFields) => Write(() =>
        {
            var keys = keyFields.Split(',').Select(k => k.Trim()).ToList();
            foreach (var r in row < 0 ? rows : rows.Skip(row).Take(1))
            {
                var set = new cESParams();
                Params(set, r);
                var where = new cESParams();
                foreach (var kv in r.Where(kv => keys.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)))
                    where.Set(where.count, kv.Key, kv.Value.Key ?? kv.Value.Value, TypeOf(kv.Key), false);
                foreach (var p in filter.First) where.Set(where.count, p.Name, p.Value, p.Type, p.IsNull);
                dba.UpdateTable(table, set, where);
            }
        });

        public bool Delete() => Write(() => dba.DeleteTable(table, filter));

        /// <summary>Adds row to ps as a new row of params.</summary>
        void Params(cESParams ps, Dictionary<string, Cell> row)
        {
            int i = 0;
            foreach (var kv in row) ps.Set(i++, kv.Key, kv.Value.Value, TypeOf(kv.Key), kv.Value.IsNull);
        }

        ESDataTypes TypeOf(string name) => fields.TryGetValue(name, out var t) ? t : ESDataTypes.STRING;

        bool Write(Action write)
        {
            try
            {
                write();
                ErrInfo.ErrNumber = 0;
                ErrInfo.ErrDescription = "";
                return true;
            }
            catch (Exception ex)
            {
                ErrInfo.ErrNumber = -1;
                ErrInfo.ErrDescription = ex.Message;
                return false;
            }
        }
    }

    /// <summary>The error of an object's last call.</summary>
    public class cErrInfo
    {
        public int ErrNumber;
        public string ErrDescription = "";
    }
}
