using System.Collections.Generic;

namespace GarsaLio.Models
{
    /// <summary>
    /// Login request and result state. IsAdmin and feature are static, so one value is shared by
    /// every instance and every request in the process, not kept per login.
    /// </summary>
    public class LoginInfoParam
    {
        /// <summary>
        /// 登陆时是需要输入验证码
        /// </summary>
        public const int kloginNeedVerCode = 15;

        /// <summary>
        /// 登录时输入验证码错误
        /// </summary>
        public const int kloginVerCodeErr = 16;

        /// <summary>
        /// 是否管理员
        /// </summary>
        public static bool IsAdmin;

        /// <summary>
        /// 功能分割标识
        /// </summary>
        public static int feature;

        /// <summary>
        /// 服务端名称or地址
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 服务端服务名称or地址
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// 服务端端口号
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string Db { get; set; }

        /// <summary>
        /// 数据库列表
        /// </summary>
        public List<string> DbList { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string Uid { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        private string m_sPwd = "";
        /// <summary>
        /// The backing field starts as an empty string, so Pwd reads empty rather than null until
        /// it is set. Assigning null does store null.
        /// </summary>
        public string Pwd { get { return m_sPwd; } set { m_sPwd = value; } }

        public int WxAgentId { get; set; }
        public long DingAgentId { get; set; }
        public string FromMenuId { get; set; }

        /// <summary>
        /// 是否记忆密码
        /// </summary>
        public bool RememberPwd { get; set; }

        /// <summary>
        /// 工作总行应用服务器（解决负载均衡问题）
        /// </summary>
        public string AppServer { get; set; }

        /// <summary>
        /// 新闻公告配置
        /// </summary>
        public string NewsUrl { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        private string m_sVerCode = "";
        /// <summary>
        /// Same as Pwd: empty until set, and null only if null is assigned.
        /// </summary>
        public string VerCode { get { return m_sVerCode; } set { m_sVerCode = value; } }

        /// <summary>
        /// 登录错误提示
        /// </summary>
        private CESEnum_LoginErrResult m_iLoginErr;
        /// <summary>
        /// Until it is assigned, LoginErr holds the enum's zero value.
        /// </summary>
        public CESEnum_LoginErrResult LoginErr { get { return m_iLoginErr; } set { m_iLoginErr = value; } }

        public string MiniOpenId { get; set; }

        /// <summary>
        /// 是否绑定OpenId(移动办公为WxOpenId，工作总行为MiniOpenId)
        /// </summary>
        public bool BindWxOpenId { get; set; }

        public string WxUid { get; set; }

        /// <summary>
        /// 是否绑定Uid
        /// </summary>
        public bool BindWxUid { get; set; }

        public string MobilePhone { get; set; }
        public string VCode { get; set; }
    }

    /// <summary>
    /// Pairs an expression with a name; no logic.
    /// </summary>
    public class AttchFldParam
    {
        public string Expr { get; set; }
        public string Name { get; set; }
    }
}
