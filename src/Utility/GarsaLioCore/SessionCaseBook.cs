/*
 * Groups a case book's info, workbook data and tables into one serializable object; both
 * constructors only pass their arguments to the base class.
 */
using System;

using GarsaLio.Models;

namespace GarsaLio.Utility.GarsaLioCore
{
    [Serializable]
    public class SessionCaseBook : JsonSerializeObj
    {
        public CaseBookInfo bookInfo;
        public XlBookData xlBookData;
        public XlTables xlTables;

        public SessionCaseBook() : base()
        {
        }

        public SessionCaseBook(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

    }
}
