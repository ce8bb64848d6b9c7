/*
 * Carries one posted cell: a workbook index, row and column numbers, and string properties for its
 * value, text and other data.
 */
namespace GarsaLio.Utility.ESWebCore
{
    public class PostCell
    {
        public int t{get;set;}//工作薄索引
        public int r{get;set;}
        public int c{get;set;}
        public string v{get;set;}
        /// <summary>
        /// 需txt则用它表达
        /// </summary>
        public string txt{get;set;}
        public string src{get;set;}
        public string s{get;set;}
    }
}
