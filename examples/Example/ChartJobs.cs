// The jobs on a case's charts: the images drawn on open and again after an edit.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using CLDBCommon;
using GarsaLio.Models;
using GarsaLio.Utility.ESWebCore;
using GarsaLio.Utility.GarsaLioCore;

namespace Example
{
    static partial class Program
    {
        /// <summary>Each chart's image as the page gets it (id, size in pixels, file) and the detail rows it is drawn from.</summary>
        static string Charts(WebBookRepo repo)
        {
            List<string> lines = new List<string>();
            foreach (XmlElement ch in repo.GetTpRoot().SelectNodes("WebContent/charts/chart"))
                using (Image img = Image.FromFile(ch.GetAttribute("fileName")))
                    lines.Add("chartImg" + ch.GetAttribute("sheet") + "_" + ch.GetAttribute("no") + ": type " + ch.GetAttribute("ChartType") + ", "
                        + img.Width + "x" + img.Height + " PNG " + ch.GetAttribute("fileName"));
            List<List<cell>> cells = repo.m_oXlBookData.cells[0];
            lines.Add("rows: " + string.Join(", ", Enumerable.Range(6, 3).Select(r => cells[r][0].v + "=" + cells[r][1].v)));
            lines.Add("chart error: " + (EsMsChart.m_sErr == "" ? "none" : EsMsChart.m_sErr));
            return string.Join(Environment.NewLine, lines);
        }

        static partial void ChartJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // chartopen DB RCID: a saved case opened for the page, which draws the template's charts
            jobs["chartopen"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                return repo.CaseOpen(a[1]) ? Charts(repo) : "failed: " + repo.ErrDescription;
            };
            // chartedit DB RCID CELL=VALUE...: a saved case opened for editing and the cells changed, each recalculated as the page's edit is (ExecCal), which draws the charts over it again
            jobs["chartedit"] = a =>
            {
                WebBookRepo repo = Page(a[0], out CESTypeConnState st);
                if (!repo.CaseOpen(a[1], IsReadOnly: false)) return "failed: " + repo.ErrDescription;
                string opened = Charts(repo);
                foreach (string edit in a.Skip(2)) Edit(repo, edit);
                WebBookRepo.CheckInBook(st, repo.GetBookProp, false);
                return "opened:" + Environment.NewLine + opened + Environment.NewLine + "edited:" + Environment.NewLine + Charts(repo);
            };
        }
    }
}
