namespace GarsaLio.Models
{
    public class FilePropBindModel
    {
        /// <summary>
        /// 0:页面指标只读;1:页面文字只读;2:页面指标修改;3:页面文字修改;4:首页文字;5:首页指标  与FilePropType的顺序是一致的，9空闲
        /// </summary>
        public FilePropType Type
        {
            get;
            set;
        }

        /// <summary>
        /// 绑定关系A:当前页面指标(绑定A1表里面的A模板) B:当前页面绑的表(绑定A2的A模板) C:全部模板指标(不绑定)
        /// </summary>
        public int BindRtfId
        {
            get;
            set;
        }
    }
}
