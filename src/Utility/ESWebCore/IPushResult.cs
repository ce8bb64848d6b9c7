/*
 * Contract for pushing a cell's value and display text into a nested string-keyed dictionary,
 * addressed by the sh, r and c integers.
 */
using System.Collections.Generic;

namespace GarsaLio.Utility.ESWebCore
{

    public interface IPushResult
    {
        /// <summary>
        /// h is passed by ref, so an implementation may replace the outer dictionary itself, not
        /// only add entries to it.
        /// </summary>
        void PushV(ref Dictionary<string, Dictionary<string, object>> h, int sh, int r, int c, string v, string txt, int fId, int trigger = 0);

        /// <summary>
        /// PushCell carries more attributes than PushV; callers may omit auto and appendUpdStack.
        /// </summary>
        void PushCell(ref Dictionary<string, Dictionary<string, object>> h, int sh, int r, int c, int bt, int fId, string v, string txt, bool createdropdown, string s,
           string sn, int mia, string src, string auto = "", bool appendUpdStack = false);
    }
}
