// Not a stand-in: the members that only a later issue's job reaches throw this, naming that
// issue; each issue's work replaces them. None stays once every issue is done.
using System;

namespace Stubs
{
    public static class NotYet
    {
        public static NotSupportedException Case() { return New("Create, open and save a case from a template"); }
        public static NotSupportedException Calc() { return New("Edit a cell and recalculate; the required-field check"); }
        public static NotSupportedException Rows() { return New("Insert and delete rows of a repeating table"); }
        public static NotSupportedException Rules() { return New("Rules: query, update and insert rules on open, on save and by hand"); }
        public static NotSupportedException WorkItems() { return New("Work items, deletion, signatures, case files and template preview"); }
        public static NotSupportedException Import() { return New("Batch import of records into a template's tables"); }

        static NotSupportedException New(string issue) { return new NotSupportedException("Not yet done here; issue: " + issue); }
    }
}
