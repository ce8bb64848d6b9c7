// The jobs on cases: creating, opening and saving them.
using System;
using System.Collections.Generic;
using System.Linq;
using CLDBCommon;
using ESBasic.Helpers;
using GarsaLio;
using GarsaLio.Utility;

namespace Example
{
    static partial class Program
    {
        static string ServerRows(string db, string sql)
        {
            using (IESRecordset rs = DBHelper.CreateDba(DBHelper.GetConnBeforeLogin("127.0.0.1", Port, "", db)).ExecQuery(sql))
                return Show(rs.ToDataTable());
        }

        static partial void CaseJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // newcase DB TRANSFERXML [notnull]: a new case of the sample template, with initial values (<d><f i="F11" v="..."/></d>), saved
            jobs["newcase"] = a =>
            {
                LoadSample(a[0]);
                ESWebBook book = new ESWebBook();
                book.conn("127.0.0.1", Port);
                string wiMsg = "";
                if (!book.NewCase(a[0], "1", 1, ref wiMsg, a[1], 0, a.Length > 2 && a[2] == "notnull", false, true))
                    return "failed: " + book.errDesc();
                return "saved" + Environment.NewLine + ServerRows(a[0], "select * from sample_main order by cast(rcId as integer) desc limit 1");
            };
        }
    }
}
