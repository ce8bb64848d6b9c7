/*
 * Plain data containers for a workbook: sheet definitions, a three-level list of cells, keyed
 * style tables for cell formats, fonts and borders, combo-box data, signatures, form controls and
 * auto-filter positions. tUpdInfo describes a single update to a range, carrying a two-dimensional
 * value array alongside operation, count and type codes. None of the classes hold logic, and every
 * field is public and starts at its default value.
 */
using System.Collections.Generic;

namespace GarsaLio.Models
{
    public class SignInfo
    {
        public int rtfId;
        public string rtId;
        public int rttId;
        public int signId;
    }

    public class XlBookData
    {
        public string kk;
        public string tmpName;
        public string caption;

        public List<sheet> sheets;
        public List<List<List<cell>>> cells;
        public Dictionary<string, cssXl> cssLst;
        public Dictionary<string, cssfont> cssFonts;
        public Dictionary<string, cssborder> cssBorders;

        public Dictionary<string, List<string>> cboDatas;
        public List<SignInfo> signs;

        public Dictionary<string, FormControlInfo> formControlDatas; //form control 表单控件，书签

        public List<AutoFilterInfo> autoFilterInfo; 
    }

    public class AutoFilterInfo
    {
        public int sh;
        public int r;
        public int c;
    }

    public class FormControlInfo
    {
        public int ct; //控件类型
        //1: Option Button 选项按钮
        //2: CheckBox 复选框
        //3: Combo Box 组合框
        //4: Spin button 数值调节钮
        //5: Grouping box 分组框
        //6: Hyperlink fields 超链接字段
        //z: Link 书签
        public int maxOfRow;
        public string data; //内存数据
    }

    public class tUpdInfo
    {
        public XlRng Rng;
        public object[,] Val;
        public int UpdOp;
        public int NofInsOrDel;
        public CESEnum_BaseType Bt;
        public CESEnum_TabStyle tSty;
        public int fId;
        public bool Lock;
    }
}
