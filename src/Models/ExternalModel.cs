/*
 * Plain result holder; ps is marked NonSerialized, so formatter-based serialization skips it.
 */
using System;

namespace GarsaLio.Models
{
    public class ExternalModel
    {
        public int code;//结果返回代码
        public string msg;//返回结果说明
        public Object obj;//返回结果
        [NonSerialized]
        public Object ps;
    }
}
