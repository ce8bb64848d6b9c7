/*
 * Records cell changes for the web book in a nested dictionary. WebBookRepo.PushIn returns the
 * property dictionary for the cell at sh, r, c inside h, and each Util.AppendProp call adds one
 * named value to it.
 */
using System.Collections.Generic;

namespace GarsaLio.Utility.GarsaLioCore
{
    /// <summary>
    /// 仅对web book 使用
    /// 推送至服务器端保存结果
    /// </summary>
    public class GarsaLioPushResult : IPushResult
    {
        public void PushV(ref Dictionary<string, Dictionary<string, object>> h
            , int sh, int r, int c, string v, string txt, int fId, int trigger=0)
        {
            Dictionary<string,object> hCell = WebBookRepo.PushIn(ref h, sh, r, c);
            Util.AppendProp(hCell, "v", v);
            Util.AppendProp(hCell, "txt", txt);
            // trigger is always written, so with the default it is recorded as 0.
            Util.AppendProp(hCell, "trigger", trigger);
        }

        public void PushCell(ref Dictionary<string, Dictionary<string, object>> h
            , int sh, int r, int c
            , int bt, int f
            , string v, string txt, bool createdropdown
            , string s, string sn, int mia
            , string src, string auto = "", bool appendUpdStack=false)
        {
            Dictionary<string, object> hCell = WebBookRepo.PushIn(ref h, sh, r, c);

            Util.AppendProp(hCell, "bt", bt);
            Util.AppendProp(hCell, "f", f);
            // auto and the aus flag are added only when they are supplied.
            if(!string.IsNullOrEmpty(auto))Util.AppendProp(hCell, "auto", auto);
            if(appendUpdStack)Util.AppendProp(hCell, "aus", true);
            // With createdropdown, v, txt, s, sn and mia are written unconditionally; otherwise sn
            // and mia are skipped, s only when non-empty and src only when not null.
            if(createdropdown){
                Util.AppendProp(hCell, "v", v);
                Util.AppendProp(hCell, "txt", txt);
                Util.AppendProp(hCell, "s", s);
                Util.AppendProp(hCell, "sn", sn);
                Util.AppendProp(hCell, "mia", mia);
            }else{
                if(s.Length > 0) Util.AppendProp(hCell, "s", s);
                Util.AppendProp(hCell, "v", v);
                Util.AppendProp(hCell, "txt", txt);
                if (src != null) Util.AppendProp(hCell, "src", src);
            }
        }
    }
}
