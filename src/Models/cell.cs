using System;

namespace GarsaLio.Models
{
    /// <summary>
    /// 单元格定义
    /// </summary>
    [Serializable]
    public class cell
    {
        /// <summary>
        /// css样式号
        /// </summary>
        public string css;
        /// <summary>
        /// 单元格值
        /// </summary>
        public string v;
        /// <summary>
        /// 单元格格式化后的显示字串（如小数点后自动显示0）
        /// </summary>
        public string txt;
        /// <summary>
        /// 跨行数
        /// </summary>
        public string rowSpan;
        /// <summary>
        /// 跨列数
        /// </summary>
        public string colSpan;
        /// <summary>
        /// 单元格背景色（如隔行变色时第一行两单元格一种背景色，第二行为另一种）
        /// </summary>
        public string s;
        /// <summary>
        /// 单元格临时背景色（如mouseenter和mouseleave时）
        /// </summary>
        public string sOld;
        /// <summary>
        /// 单元格背景色号
        /// </summary>
        public string sn;
        /// <summary>
        /// 填报单元格、计算单元格元数间映射号
        /// 见GetFld中flds.mia注释说明
        /// </summary>
        public string mia;
        /// <summary>
        /// 字段号
        /// </summary>
        public string fid;
        /// <summary>
        /// 公式
        /// </summary>
        public string e;
        /// <summary>
        /// 单元格基本类型
        /// </summary>
        public string bt;
        /// <summary>
        /// Sks工作表类型
        /// </summary>
        public string sbt;
        /// <summary>
        /// Sks子表标签
        /// </summary>
        public string st;
        /// <summary>
        /// 单元格链接
        /// </summary>
        public string link;
        /// <summary>
        /// 单元格链接或cboData范围
        /// </summary>
        public string src;
        /// <summary>
        /// 二级填报号
        /// </summary>
        public string auto;
        /// <summary>
        /// 合并单元格列表中哪个合并单元格号
        /// </summary>
        public string mergedR;
        /// <summary>
        /// 合并单元格列表中哪个合并单元格列号
        /// </summary>
        public string mergedC;
        /// <summary>
        /// 动态表类型
        /// </summary>
        public string dvt;
        /// <summary>
        /// 动态表行属性
        /// </summary>
        public string dvsi;
        /// <summary>
        /// 动态表列类型
        /// </summary>
        public string dvit;
        /// <summary>
        /// 动态表列映射号
        /// </summary>
        public string dvim;
        /// <summary>
        /// 默认输入值，主要由用户在定义中设置
        /// </summary>
        public string ime;
        /// <summary>
        /// 打印条码号
        /// </summary>
        public string barcodeMia;
        /// <summary>
        /// 二维码
        /// </summary>
        public string fld2dBarCodeType;
        /// <summary>
        /// The fields below carry no description. Every field in this class is a string, so spans
        /// and numbers are held as text and unset fields are null. Because of [Serializable],
        /// renaming or removing a field changes the serialized form.
        /// </summary>
        public string multi;
        public string igc;
        public string tk;
        public string fpb;
        public string fp;
        public string autos;
        public string dyns;
        public string ts;
        public string ddm;
    }
}
