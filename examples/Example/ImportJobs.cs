// The jobs of batch imports into a template's tables.
using System;
using System.Collections.Generic;
using CLDBCommon;
using ESBasic.Helpers;
using GarsaLio;
using GarsaLio.Utility;

namespace Example
{
    static partial class Program
    {
        static partial void ImportJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // import DB RTID XML [RESAVE]: the XML document imported into template RTID (ESWebBook.InitData) on server
            // database DB, then the rows of the sample template's tables
            jobs["import"] = a =>
            {
                CESTypeConnState st = Server(a[0]);
                ESWebBook book = new ESWebBook();
                book.conn("127.0.0.1", Port);
                if (!book.InitData(st.db, 1, a[1], a[2], 0, a.Length > 3 && a[3] == "1"))
                    return "failed: " + book.errDesc();
                IDBAccessor dba = DBHelper.CreateDba(st);
                using (IESRecordset main = dba.ExecQuery("select Title, Amount, Day, rcId from sample_main"), items = dba.ExecQuery("select Item, Qty, rcId from sample_items"))
                    return Show(main.ToDataTable()) + Environment.NewLine + Show(items.ToDataTable());
            };
        }
    }
}
