// The caller's part: takes a job's name and its input, runs the job through the library and
// prints what it returned. Run with no arguments for the list of jobs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarsaLio;
using GarsaLio.Utility.GarsaLioCore;

namespace Example
{
    static partial class Program
    {
        static readonly Dictionary<string, Func<string[], string>> Jobs = new Dictionary<string, Func<string[], string>>
        {
            // cellformat VALUE FORMAT: a cell's text under a custom cell format
            ["cellformat"] = a =>
            {
                Hashtable style = null;
                string msg = "";
                string text = new CellCustomStyle().TransForm(a[0], a[1], ref style, ref msg);
                return msg == "" ? text + "  (section " + style["used"] + ")" : "error: " + msg;
            },
            // numberformat VALUE FORMAT: a value under an Excel number format
            ["numberformat"] = a => Number.numberFormat(a[0], a[1]),
            // celladdress ADDRESS: a cell address read into row and column
            ["celladdress"] = a =>
            {
                int r = 0, c = 0;
                return VBFuncs.CellInterpreter(a[0], ref r, ref c) ? "row " + r + ", column " + c : "rejected";
            },
        };

        // Each issue's jobs are added by a part of Program in a file of its own.
        static partial void ServerJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void UtilJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void CaseJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void WorkJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void ChartJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void ImportJobs(Dictionary<string, Func<string[], string>> jobs);
        static partial void RuleJobs(Dictionary<string, Func<string[], string>> jobs);

        static int Main(string[] args)
        {
            ServerJobs(Jobs);
            UtilJobs(Jobs);
            CaseJobs(Jobs);
            WorkJobs(Jobs);
            ChartJobs(Jobs);
            ImportJobs(Jobs);
            RuleJobs(Jobs);
            if (args.Length == 0 || !Jobs.ContainsKey(args[0]))
            {
                Console.WriteLine("jobs: " + string.Join(" ", Jobs.Keys));
                return 2;
            }
            try
            {
                Console.WriteLine(Jobs[args[0]](args.Skip(1).ToArray()));
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed: " + e.Message);
                return 1;
            }
        }
    }
}
