// Stands in for the maker's ESCore3 base object: the error state that the platform's objects
// and the project's WebBookRepo and XlCaseBook keep (m_err, ErrNumber, ErrDescription), and the
// point-to-pixel conversion.
using System;
using static CESTBase.CESEnum;

namespace ESCore3
{
    public class CESErrInfo
    {
        public int ErrNumber;
        public string ErrDescription = "";
        public string ErrSource = "";
        public CESEnum_ErrType ErrType;

        public void SetError(int num, string desc, string source = "", CESEnum_ErrType type = CESEnum_ErrType.Ordinary)
        {
            ErrNumber = num;
            ErrDescription = desc ?? "";
            ErrSource = source ?? "";
            ErrType = type;
        }

        /// <summary>The message with each "@" after its first character replaced, in order, by "[name]".</summary>
        public string GetErrMsg(string msg, params string[] names)
        {
            foreach (string name in names)
            {
                int pos = msg.IndexOf('@', 1);
                if (pos <= 0) break;
                msg = msg.Substring(0, pos) + "[" + name + "]" + msg.Substring(pos + 1);
            }
            return msg;
        }
    }

    public class ESBaseObj
    {
        public CESErrInfo m_err = new CESErrInfo();

        public CESErrInfo ErrInfo { get { return m_err; } }
        public int ErrNumber { get { return m_err.ErrNumber; } }
        public string ErrDescription { get { return m_err.ErrDescription; } }

        protected void ResetErr() { m_err = new CESErrInfo(); }
        protected void SetErr(CESErrInfo err) { m_err = err ?? new CESErrInfo(); }
        protected void SetErr(int num, string desc) { m_err.SetError(num, desc); }
        protected void SetErr(string desc, CESEnum_ErrType type) { m_err.SetError(-1, desc, "", type); }
        protected bool Fail(string desc) { m_err.SetError(-1, desc); return false; }
        protected void ThrowError(CESErrInfo err) { throw new Exception(err.ErrDescription); }

        /// <summary>Points (1/72 inch) to screen pixels at 96 per inch.</summary>
        public double Pt2Px(double pt) { return pt * 96 / 72; }
    }
}
