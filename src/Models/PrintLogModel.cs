/*
 * Plain property holders with no behaviour: a print log record, a class of four integer
 * properties, and a signature record with id, name, path and desc. Nothing here validates or
 * converts values, so callers fill and read them directly.
 */
using System;

namespace GarsaLio.Models
{
    public class PrintLogModel
    {
        public Int32 PrtId
        {
            get;
            set;
        }

        public DateTime PrtTime
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Client
        {
            get;
            set;
        }

        public string TName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Four integers under one-letter names; each starts at zero, and the class adds no other
    /// default or check.
    /// </summary>
    public class CalParamModel
    {
        public int auto { set; get; }
        public int t { set; get; }
        public int r { set; get; }
        public int c { set; get; }
    }

    public class SignatureModel
    {
        public int id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public string path
        {
            get;
            set;
        }
        public string desc
        {
            get;
            set;
        }
    }
}
