// Stands in for the maker's CLDBCommon.IDBAccessor and its accessors: a connection to one
// database, here an SQLite file through Mono.Data.Sqlite. All accessors of one file share one
// connection and so one transaction, as the session's several accessors to its local database
// would see each other's writes. SQL takes parameters as '?' (bound in order) or as @name (bound
// by the name of a cESParams place). SQL Server's [name] quoting SQLite takes as it is; a #name
// table is a temporary table of the connection, as in SQL Server, and since the one connection
// outlives the uses that SQL Server would give connections of their own, creating it replaces
// any that an earlier use left.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace CLDBCommon
{
    public interface IDBAccessor
    {
        bool inTrans { get; }
        /// <summary>False, and nothing done, when a transaction is already open.</summary>
        bool BeginTrans();
        void CommitTrans();
        void RollbackTrans();
        void CloseConn();
        /// <summary>Runs sql once for each row of ps (once when ps has none); the rows run in one transaction.</summary>
        int ExecSql(ref string sql, cESParams ps = null, params object[] more);
        /// <summary>The rows sql gives, with the first row of ps bound.</summary>
        IESRecordset ExecQuery(string sql, cESParams ps = null);
        /// <summary>Rows of table whose columns equal the places of where (or meet their op).</summary>
        IESRecordset SelectTable(string table, string fields, cESParams where, params object[] more);
        /// <summary>Inserts each row of values, its places naming the columns.</summary>
        int InsertTable(string table, cESParams values);
        /// <summary>Sets the columns that the first row of values names, in the rows where selects.</summary>
        int UpdateTable(string table, cESParams values, cESParams where);
        int DeleteTable(string table, cESParams where, params object[] more);
    }

    /// <summary>An accessor to one SQLite file (the extra arguments that the platform's methods take are not needed here).</summary>
    public class cSqliteDBAccessor : IDBAccessor
    {
        sealed class Db { public SqliteConnection Conn; public bool InTrans; }
        static readonly Dictionary<string, Db> dbs = new Dictionary<string, Db>();
        readonly Db db;

        /// <summary>Opens file, creating it (and running schemaFile's SQL in it, when given) when it does not exist.</summary>
        internal cSqliteDBAccessor(string file, string schemaFile = null)
        {
            file = Path.GetFullPath(file);
            lock (dbs)
            {
                if (dbs.TryGetValue(file, out db) && File.Exists(file)) return;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                string schema = schemaFile != null && !File.Exists(file) ? File.ReadAllText(schemaFile) : null;
                db = dbs[file] = new Db { Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ConnectionString) };
                db.Conn.Open();
                if (schema != null) Run(schema, null, c => c.ExecuteNonQuery());
            }
        }

        public bool inTrans => db.InTrans;

        public bool BeginTrans()
        {
            lock (db)
            {
                if (db.InTrans) return false;
                Run("begin", null, c => c.ExecuteNonQuery());
                return db.InTrans = true;
            }
        }

        public void CommitTrans() => End("commit");
        public void RollbackTrans() => End("rollback");

        void End(string sql)
        {
            lock (db)
            {
                if (!db.InTrans) return;
                db.InTrans = false;
                Run(sql, null, c => c.ExecuteNonQuery());
            }
        }

        /// <summary>Closes the shared connection unless a transaction is open; the next call opens it again.</summary>
        public void CloseConn()
        {
            lock (db) if (!db.InTrans) db.Conn.Close();
        }

        public int ExecSql(ref string sql, cESParams ps = null, params object[] more)
        {
            string s = sql;
            if (string.IsNullOrWhiteSpace(s)) return 0;
            var rows = ps == null ? new List<List<cESParams.Param>>() : ps.Each.ToList();
            if (rows.Count <= 1) return Run(s, Args(s, rows.FirstOrDefault()), c => c.ExecuteNonQuery());
            return Batch(rows.Select(r => (s, Args(s, r))));
        }

        public IESRecordset ExecQuery(string sql, cESParams ps = null) => Query(sql, Args(sql, ps?.First));

        public IESRecordset SelectTable(string table, string fields, cESParams where, params object[] more)
        {
            var args = new List<KeyValuePair<string, object>>();
            return Query("select " + fields + " from " + table + Where(where, args), args);
        }

        public int InsertTable(string table, cESParams values) => Batch(values.Each.Where(r => r.Count > 0).Select(r =>
        {
            var args = r.Select((p, i) => new KeyValuePair<string, object>("@v" + i, p.DbValue)).ToList();
            return ("insert into " + table + " (" + string.Join(",", r.Select(p => Col(p.Name))) + ") values ("
                + string.Join(",", args.Select(a => a.Key)) + ")", args);
        }));

        public int UpdateTable(string table, cESParams values, cESParams where)
        {
            var set = values.First;
            if (set.Count == 0) return 0;
            var args = set.Select((p, i) => new KeyValuePair<string, object>("@v" + i, p.DbValue)).ToList();
            string sql = "update " + table + " set " + string.Join(",", set.Select((p, i) => Col(p.Name) + "=" + args[i].Key));
            return Run(sql + Where(where, args), args, c => c.ExecuteNonQuery());
        }

        public int DeleteTable(string table, cESParams where, params object[] more)
        {
            var args = new List<KeyValuePair<string, object>>();
            return Run("delete from " + table + Where(where, args), args, c => c.ExecuteNonQuery());
        }

        /// <summary>" where ..." from the first row of where (empty when it has none), its values added to args.</summary>
        static string Where(cESParams where, List<KeyValuePair<string, object>> args)
        {
            var conds = (where?.First ?? new List<cESParams.Param>()).Select(p =>
            {
                string op = string.IsNullOrEmpty(p.Op) ? "=" : p.Op;
                if (p.Raw) return Col(p.Name) + op + Convert.ToString(p.Value);
                if (p.IsNull) return Col(p.Name) + " is null";
                args.Add(new KeyValuePair<string, object>("@w" + args.Count, p.DbValue));
                return Col(p.Name) + op + args[args.Count - 1].Key;
            }).ToList();
            return conds.Count == 0 ? "" : " where " + string.Join(" and ", conds);
        }

        /// <summary>A plain column name in brackets; anything else (an expression) as written.</summary>
        static string Col(string name) => Regex.IsMatch(name, @"^\w+$") ? "[" + name + "]" : name;

        /// <summary>Each place bound by its name where sql has @name, otherwise in order to the '?'s.</summary>
        static List<KeyValuePair<string, object>> Args(string sql, List<cESParams.Param> row) =>
            (row ?? new List<cESParams.Param>()).Select(p => new KeyValuePair<string, object>(
                p.Name != "" && Regex.IsMatch(sql, "@" + Regex.Escape(p.Name) + @"\b") ? "@" + p.Name : null, p.DbValue)).ToList();

        int Batch(IEnumerable<(string sql, List<KeyValuePair<string, object>> args)> statements)
        {
            lock (db)
            {
                bool own = BeginTrans();
                try
                {
                    int n = statements.Sum(s => Run(s.sql, s.args, c => c.ExecuteNonQuery()));
                    if (own) CommitTrans();
                    return n;
                }
                catch
                {
                    if (own) RollbackTrans();
                    throw;
                }
            }
        }

        IESRecordset Query(string sql, List<KeyValuePair<string, object>> args) =>
            Run(sql, args, c => { using (var r = c.ExecuteReader()) return new cESRecordset(r); });

        T Run<T>(string sql, List<KeyValuePair<string, object>> args, Func<SqliteCommand, T> f)
        {
            lock (db)
            {
                if (db.Conn.State != ConnectionState.Open) db.Conn.Open();
                using (var cmd = db.Conn.CreateCommand())
                {
                    cmd.CommandText = sql.IndexOf('#') < 0 ? sql : Regex.Replace(sql,
                        @"(--[^\n]*|'(?:[^']|'')*'|""[^""]*"")|(\bcreate\s+table\s+)?(?:\[#([^\]]+)\]|(?<![\w\]])#(\w+))", m =>
                        {
                            if (m.Groups[1].Success) return m.Value;
                            string t = "[#" + m.Groups[3].Value + m.Groups[4].Value + "]";
                            return m.Groups[2].Success ? "drop table if exists temp." + t + "; create temp table " + t : t;
                        }, RegexOptions.IgnoreCase);
                    foreach (var a in args ?? new List<KeyValuePair<string, object>>())
                    {
                        var p = cmd.CreateParameter();
                        if (a.Key != null) p.ParameterName = a.Key;
                        p.Value = a.Value;
                        cmd.Parameters.Add(p);
                    }
                    return f(cmd);
                }
            }
        }
    }

    /// <summary>Stands in for the maker's accessor factory.</summary>
    public class cDBAccessorCreator
    {
        /// <summary>An accessor to the local database file fileName (the key's own file when fileName is empty).</summary>
        public IDBAccessor CreateAccessor_Local(string key, string fileName) => ESBasic.Helpers.DBHelper.CreateDba2Local(key, fileName);
    }
}
