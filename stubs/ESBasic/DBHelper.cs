// Stands in for the maker's ESBasic.Helpers.DBHelper: reaching the server's databases and the
// session's local database, filling params, the server's clock, and the settings ciphers.
// The server is stood in for by one SQLite file per database name, in the folder that the
// environment variable ESWEB_SERVER_DIR names (by default eswebserver in the temp folder), made
// from Server/schema.sql beside this assembly when it does not exist yet. Only this machine
// (127.0.0.1 or localhost) is reached; any other server is refused as an unreachable one would
// be. Local databases are files in the folder's "local" subfolder, one per key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using CLDBCommon;
using Org.BouncyCastle.Security;

namespace ESBasic.Helpers
{
    public static class DBHelper
    {
        /// <summary>The database the server keeps for itself: the instant messages it receives.</summary>
        internal const string ServerDb = "esserver";

        internal static string ServerDir =>
            Environment.GetEnvironmentVariable("ESWEB_SERVER_DIR") is string d && d != "" ? d : Path.Combine(Path.GetTempPath(), "eswebserver");

        /// <summary>A state connected to server:port (database db when given, created when new), nobody logged in yet.</summary>
        public static CESTypeConnState GetConnBeforeLogin(string server, int port, string proxy, string db)
        {
            Reach(server, port);
            if (!string.IsNullOrEmpty(db)) ServerDba(server, port, db);
            return new CESTypeConnState { server = server, port = port, proxy = proxy, db = db, assigned = 1 };
        }

        /// <summary>An accessor to the server database db (st.db when db is empty).</summary>
        public static IDBAccessor CreateDba(CESTypeConnState st, string db = "") => ServerDba(st.server, st.port, string.IsNullOrEmpty(db) ? st.db : db);

        /// <summary>An accessor to the local database of key (to the file fileName when given).</summary>
        public static IDBAccessor CreateDba2Local(string key, string fileName = "") =>
            new cSqliteDBAccessor(string.IsNullOrEmpty(fileName) ? Path.Combine(ServerDir, "local", FileName(key)) : fileName);

        internal static IDBAccessor ServerDba(string server, int port, string db)
        {
            Reach(server, port);
            if (string.IsNullOrEmpty(db)) throw new ArgumentException("No database of the server " + server + " is named.");
            string schema = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DBHelper).Assembly.CodeBase).LocalPath), "Server", "schema.sql");
            return new cSqliteDBAccessor(Path.Combine(ServerDir, FileName(db)), schema);
        }

        internal static void Reach(string server, int port)
        {
            if (server != "127.0.0.1" && !string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase))
                throw new COMException("The server " + server + ":" + port + " cannot be reached.", unchecked((int)0x800706BA));
        }

        static string FileName(string key) => string.Concat(key.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".db3";

        /// <summary>The database's clock: date gets today, now the time.</summary>
        public static void GetSysDate(IDBAccessor dba, ref DateTime date, ref DateTime now)
        {
            using (var rs = dba.ExecQuery("select datetime('now','localtime')")) now = rs.get_fieldsDate(0);
            date = now.Date;
        }

        /// <summary>The texts of field index from the current row to the last, joined by separator.</summary>
        public static string LinkFldValue(IESRecordset rs, int index, string separator)
        {
            var values = new List<string>();
            for (; !rs.eof; rs.MoveNext()) values.Add(rs.get_fieldsText(index));
            return string.Join(separator, values);
        }

        /// <summary>Adds a param after the current row's last; op (default "=") and raw (value put into the SQL as written) serve filters.</summary>
        public static void SetCol(ref cESParams ps, string name, object value, ESDataTypes type, bool isNull, string op, bool raw) =>
            SetColObject(ref ps, name, value, type, isNull, op, raw);

        /// <summary>As SetCol, at place index when it is 0 or more.</summary>
        public static void SetColObject(ref cESParams ps, string name, object value, ESDataTypes type, bool isNull, string op = null, bool raw = false, int index = -1) =>
            ps.Set(index < 0 ? ps.count : index, name, value, type, isNull, op, raw);

        // The ciphers: key = MD5 of the key's UTF-8 bytes; ECB with PKCS7 padding; text as UTF-8,
        // cipher text as Base64. Empty cipher text gives empty text.
        public static string Decrypt3(string text, string key) => Decrypt("DESede", text, key);
        public static string DecryptSM4(string text, string key) => Decrypt("SM4", text, key);
        public static string EncryptSM4(string text, string key) => Convert.ToBase64String(Crypt("SM4", true, key, Encoding.UTF8.GetBytes(text ?? "")));

        static string Decrypt(string algorithm, string text, string key) =>
            string.IsNullOrEmpty(text) ? "" : Encoding.UTF8.GetString(Crypt(algorithm, false, key, Convert.FromBase64String(text)));

        static byte[] Crypt(string algorithm, bool encrypt, string key, byte[] data)
        {
            byte[] k;
            using (var md5 = MD5.Create()) k = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            var cipher = CipherUtilities.GetCipher(algorithm + "/ECB/PKCS7Padding");
            cipher.Init(encrypt, ParameterUtilities.CreateKeyParameter(algorithm, k));
            return cipher.DoFinal(data);
        }
    }
}
