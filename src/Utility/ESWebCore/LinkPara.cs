namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// Describes one condition that links data by a field.
    /// </summary>
    public class LinkPara
    {
        /// <summary>
        /// 关联列
        /// </summary>
        public string fld;
        public CESEnum_BaseType bt;
        /// <summary>
        /// 只为日期数据类型需这个变量
        /// </summary>
        public string val;
        /// <summary>
        /// 关联条件
        /// </summary>
        public int cond;
        /// <summary>
        /// 填充数据值
        /// 1按批定义，2按组批定义
        /// </summary>
        public int fill;

    }
}
