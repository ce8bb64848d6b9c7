// Util's picture, file and JSON helpers, as the web pages call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarsaLio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Example
{
    static partial class Program
    {
        static partial void UtilJobs(Dictionary<string, Func<string[], string>> jobs)
        {
            // compressimage PATH SIZE: shrinks the picture at PATH in place under the limit read from SIZE
            jobs["compressimage"] = a =>
            {
                string path = Path.GetFullPath(a[0]);
                long limit = Util.GetFileSizeLimit(a[1]);
                long before = new FileInfo(path).Length;
                bool ok = Util.CompressImage(path, limit);
                return "limit " + limit + ": " + before + " -> " + new FileInfo(path).Length + " bytes, " + (ok ? "fits" : "does not fit");
            };
            // md5 PATH: the MD5 of a file's content
            jobs["md5"] = a => Util.ComputeMd5(a[0]);
            // deleteold DIR: removes the old chart images of a folder and lists what is left
            jobs["deleteold"] = a =>
            {
                Util.DeleteOldFileInDir(a[0]);
                return "left: " + string.Join(" ", Directory.GetFiles(a[0]).Select(Path.GetFileName).OrderBy(f => f));
            };
            // mergejson JSON JSON2 [NAME...]: JSON with the named (or all) properties of JSON2 merged in
            jobs["mergejson"] = a => a[0].MergeJson(a[1], a.Skip(2).ToArray());
            // mixin NAME DATE JSON: an object with the extra properties of JSON mixed in
            jobs["mixin"] = a => JsonConvert.SerializeObject(new { Name = a[0], Date = DateTime.Parse(a[1]) }.Mixin(JObject.Parse(a[2])));
            // xmljson XML: a small XML as JSON
            jobs["xmljson"] = a => a[0].ToJsonNode() ?? "null";
            // mask TEXT: the text masked but for its last four characters
            jobs["mask"] = a => a[0].Mask();
        }
    }
}
