/*
 * Carries the outcome of a server query or save: a success flag, an error code and two texts.
 */
namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// 返回服务器查询或保存结果
    /// </summary>
    public class Result
    {
        public bool result;
        public int err;
        public string desc;
        public string msg;
        

        public void SetError()
        {

        }

    }
}
