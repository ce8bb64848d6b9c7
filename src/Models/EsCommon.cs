/*
 * Defines plain data classes for site and login page settings, home page layout, batch update and
 * work item parameters, file payloads, and designer authorization records. Most classes only hold
 * properties. The few with logic convert their data: BatchDoWiParam builds an XML string,
 * BatchUpdParam builds a dictionary, and QryFldLinkParam copies to and from cQryFldLink.
 * Constructors create some collections and leave others null, so callers must check the null ones
 * before use.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GarsaLio.Models
{
    public class WebSettingLayout
    {
        /// <summary>
        /// Strings start empty and Colors starts as an empty dictionary, but Styles stays null
        /// until assigned.
        /// </summary>
        public WebSettingLayout()
        {
            this.Theme = "";
            this.Title = "";
            this.Icon = "";
            this.Colors = new Dictionary<string,string>();
        }

        public int MenuPosition { get; set; }
        public int TodoPosition { get; set; }
        public string Theme { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public DateTime LastUpdTime { get; set; }
        public Dictionary<string, string> Colors { get; set; }
        public List<CssStyle> Styles { get; set; }
    }

    public class WebSetting
    {
        /// <summary>
        /// Layout and Home are created here; Ads and Login stay null until set.
        /// </summary>
        public WebSetting()
        {
            this.Layout = new WebSettingLayout();
            this.Home = new HomeLayout();
        }

        public WebSettingLayout Layout { get; set; }
        public HomeLayout Home { get; set; }
        public List<Ad> Ads { get; set; }
        public LoginSetting Login { get; set; }
    }

    public class LoginSetting
    {
        public string Title { get; set; }
        public string Footer { get; set; }

        public bool ShowNews { get; set; }
        public bool ShowNotices { get; set; }
        public bool ShowAppName { get; set; }
        public bool ShowAd { get; set; }

        public bool SavePw { get; set; }
        public bool AutoLogin { get; set; }
        public bool Reg { get; set; }
        public bool ResetPwd { get; set; }

        public bool AppLink { get; set; }
        public bool LoginCenter { get; set; }
        public int InputTitlePos { get; set; }
        public string InputTitleWidth { get; set; }
        //自定义样式
        public List<CssStyle> Styles { get; set; }

        /// <summary>
        /// AppLink is the only setting that defaults to true; the other flags start false and
        /// Styles starts null.
        /// </summary>
        public LoginSetting()
        {
            this.AppLink = true;
        }
    }

    public class CssStyle
    {
        public string Selecter { get; set; }
        public string Content { get; set; }
    }

    public class HomeLayout
    {
        //0 卡片id
        //1 链接
        //2 HTML文本
        public HomeLayout()
        {
            // Layout starts as an empty list; Type and ObjId default to 0.
            this.Layout = new List<HomeLayoutItem>();
        }

        public int Type { get; set; }
        public int ObjId { get; set; }
        public List<HomeLayoutItem> Layout { get; set; }
    }

    public class HomeLayoutItem
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }
        public int I { get; set; }
        //cardAll当前身份简单版（esUI-z-card-mini）
        //cardMini当前身份完整版（esUI-z-card-mini）
        //cardAll下的所有身份列表（easyui-accordion）
        //myJobs所有待办卡片（我的工作）home-mywork
        //myApply创建的单据home-form
        //openGrid打开新窗口表格界面
        //deskTopGrid手机端表格界面
        //              cardId 界面卡片id
        //              cardWiId  界面卡片工作项
        //              qryId  表格id
        //              title  标题
        //              rcId  当前选中行记录
        //              onlyExistRc  只有当前教师存在界面卡片时才出现（如教师成绩查询）
        //              authType  只有符合某种权限的用户才显示（如年级查看全体学生成绩）
        //              fixedArgs  固定查询条件，多个条件之间用@@@分割（如班级年级信息用于年级查看班级）
        //              fixedArgFlds  对应条件的固定值，多个字段之间用@@@分割

        public string Type { get; set; }
        /// <summary>
        /// Param is not created by this class, so it is null until a caller assigns it.
        /// </summary>
        public Dictionary<string, string> Param { get; set; }
    }

    public class InputFldParam
    {
        public string Name { get; set; }
        public bool NotNull { get; set; }
        public CESEnum_StdType StdType { get; set; }
        public int StdId { get; set; }
        public bool Mia { get; set; }
        public int Id { get; set; }
        public CESEnum_BaseType BaseType { get; set; }
        public string Val { get; set; }
    }

    public class BatchDoWiParam
    {
        public string RtId { get; set; }
        public int TId { get; set; }
        public List<WiItemParam> Items { get; set; }
        public BatchDoWiParam()
        {
            // Both lists start empty, so ToXml can read Vals without a null check unless a caller
            // replaces the list.
            this.Items = new List<WiItemParam>();
            this.Vals = new List<FldValue>();
        }

        public List<FldValue> Vals { get; set; }

        public string ToXml()
        {
            // Returns string.Empty when there are no values, not an empty root element.
            if (this.Vals.Count == 0)
            {
                return string.Empty;
            }
            // Each value becomes a Data element with the attributes Id and v, and the root's outer
            // XML is returned without the root being added to the document. For example, Id 5 with
            // "a" gives <Datas><Data Id="5" v="a" /></Datas>, and the XML writer escapes the
            // attribute values.
            XmlDocument doc = new XmlDocument();
            XmlElement eleRoot = doc.CreateElement("Datas");
            foreach (FldValue keyValue in this.Vals)
            {
                XmlElement eleFld = (XmlElement)eleRoot.AppendChild(doc.CreateElement("Data"));
                eleFld.SetAttribute("Id", keyValue.Id.ToString());
                eleFld.SetAttribute("v", keyValue.Value);
                // The element was already appended by the earlier AppendChild; appending it again
                // moves it to the end, where it already is, so each value yields one Data element.
                eleRoot.AppendChild(eleFld);
            }
            return eleRoot.OuterXml;
        }

        /// <summary>
        /// A separate type from BatchUpdParam.FldValue, though the two have the same shape.
        /// </summary>
        public class FldValue
        {
            public int Id { get; set; }
            public string Value { get; set; }
        }
    }

    public class BatchUpdParam
    {
        public string RtId { get; set; }
        public string RcIds { get; set; }
        public List<FldValue> Vals { get; set; }

        public BatchUpdParam()
        {
            this.Vals = new List<FldValue>();
        }

        public Dictionary<int, string> ToDic()
        {
            // Returns null, not an empty dictionary, when Vals is empty.
            if (this.Vals.Count == 0)
            {
                return null;
            }
            Dictionary<int, string> dic = new Dictionary<int, string>();
            foreach (FldValue keyValue in this.Vals)
            {
                // Dictionary.Add throws on a repeated Id, so each field may appear only once in
                // Vals.
                dic.Add(keyValue.Id, keyValue.Value);
            }
            return dic;
        }

        public class FldValue
        {
            public int Id { get; set; }
            public string Value { get; set; }
        }
    }

    public class WiItemParam
    {
        public string RcId { get; set; }
        public string WiId { get; set; }
    }

    [Serializable]
    public class MultiFile
    {
        /// <summary>
        /// Size is set by the caller and is not derived from Content.
        /// </summary>
        public long Size;
        public string Name;
        public byte[] Content;
    }

    /// <summary>
    /// 设计器使用的临时表对象
    /// </summary>
    public class TmpAuth
    {
        /// <summary>
        /// 被授权的对象类型
        ///0按身份
        ///1按部门
        ///2主部门的所有相关身份
        /// </summary>
        public int AuthBy { get; set; }

        /// <summary>
        /// 获取或设置 属性
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 获取或设置 属性
        /// </summary>
        public int DeptScope { get; set; }


        /// <summary>
        /// 获取或设置 属性
        /// </summary>
        public string DeptIds { get; set; }


        /// <summary>
        /// 获取或设置 属性
        /// </summary>
        public string DeptNames { get; set; }


        /// <summary>
        /// 获取或设置创建权限
        /// </summary>
        public bool C { get; set; }


        /// <summary>
        /// 获取或设置更改权限
        /// </summary>
        public bool U { get; set; }


        /// <summary>
        /// 获取或设置删除权限
        /// </summary>
        public bool D { get; set; }


        /// <summary>
        /// 获取或设置阅读权限
        /// </summary>
        public bool R { get; set; }


        /// <summary>
        /// 获取或设置打印权限
        /// </summary>
        public bool Prt { get; set; }


        /// <summary>
        /// 可锁定工作项
        /// </summary>
        public bool CanLock { get; set; }


        /// <summary>
        /// 可解锁工作项
        /// </summary>
        public bool CanUnlock { get; set; }


        /// <summary>
        /// 可保存到本地
        /// </summary>
        public bool SaveLocal { get; set; }


        /// <summary>
        /// 可导出
        /// </summary>
        public bool Export { get; set; }


        /// <summary>
        /// 可导出
        /// </summary>
        public bool ExportList { get; set; }


        /// <summary>
        /// 可初始化数据
        /// </summary>
        public bool InitData { get; set; }


        /// <summary>
        /// 可删除明细
        /// </summary>
        public bool DeleteDetails { get; set; }


        /// <summary>
        /// 可初始化图片
        /// </summary>
        public bool InitPic { get; set; }


        /// <summary>
        /// 可查看流程实例
        /// </summary>
        public bool CanWatchWfProc { get; set; }


        /// <summary>
        /// 读取时范围
        /// </summary>
        public int ReadScope { get; set; }


        /// <summary>
        /// 可部分参与
        /// </summary>
        public bool PartInProc { get; set; }


        /// <summary>
        /// 可通过下级查询赋值
        /// </summary>
        public bool FillBySub { get; set; }


        /// <summary>
        /// 上级赋值方式
        /// </summary>
        public int FillBySuper { get; set; }


        /// <summary>
        /// 允许更新的字段列表
        /// </summary>
        public string FillFlds { get; set; }


        /// <summary>
        /// 隐藏的字段列表
        /// </summary>
        public string HiddenFlds { get; set; }


        /// <summary>
        /// 授权Id
        /// </summary>
        public int AuthId { get; set; }


        /// <summary>
        /// 节点Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 工作项本人可修改
        /// </summary>
        public bool SelfUpd { get; set; }
        public string ByFlds { get; set; }

        public string ExpSpec { get; set; }

        public string ExpDesc { get; set; }

        public bool RelaDoc { get; set; }

        public string ExpDts { get; set; }
        public string ExpJoinCond { get; set; }
        public bool BatchUpd { get; set; }
    }

    public class TmpCopyTabModel
    {
        public string Name { get; set; }
        public string Name2 { get; set; }
        public bool Created { get; set; }

    }

    [Serializable]
    public class CacheFile
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// 导出时用于显示进度
        /// </summary>
        public int Process { get; set; }
        public string Msg { get; set; }
        public string Err { get; set; }

        public CacheFile(System.IO.MemoryStream ms, string name, string type, int process = 100)
        {
            // ToArray copies the stream's bytes into a new array, so the stream can be disposed
            // afterwards; Path stays null and Process defaults to 100.
            this.Content = ms.ToArray();
            this.Name = name;
            this.ContentType = type;
            this.Process = process;
        }

        public CacheFile(string path, string name, string type, int process = 100)
        {
            // Stores only the path. Content stays null, and Size stays 0 with either constructor
            // unless set later.
            this.Path = path;
            this.Name = name;
            this.ContentType = type;
            this.Process = process;
        }
    }

    public class AuthParam
    {
        public int AuthBy { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class DgnAuthParam
    {
        public string DesignerName { get; set; }
        public bool Dgn { get; set; }
        public bool Qry { get; set; }
        public bool Rewrite { get; set; }
        public bool Map { get; set; }
        public int DesignerId { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// 保存字段时
    /// </summary>
    public class QryTabFldsParam
    {
        /// <summary>
        /// tableId表示只保存合计选项
        /// </summary>
        public List<QryFldParam> Flds { get; set; }
    }

    public class QryFldLinkParam
    {
        public string LinkRtId { get; set; }

        public string LinkRtName { get; set; }
        /// <summary>
        /// 编辑模式
        /// </summary>
        public CESEnum_linkOpenType LinkEditMode { get; set; }


        /// <summary>
        /// 忽略赋值
        /// </summary>
        public bool LinkIgnoreFill { get; set; }


        /// <summary>
        /// 检查授权
        /// </summary>
        public bool CheckAuth { get; set; }

        /// <summary>
        /// 链接参数
        /// </summary>
        public string LinkPara { get; set; }

        /// <summary>
        /// 链接Url
        /// </summary>
        public string LinkToUrl { get; set; }

        /// <summary>
        /// 获取或设置条件
        /// </summary>
        public string OpCond { get; set; }

        public cQryFldLink ToQryFldLink()
        {
            // Copies all eight properties to a new cQryFldLink. A property added to this class
            // must also be added in FromQryFldLink to survive a round trip.
            return new cQryFldLink() {
                CheckAuth = this.CheckAuth,
                OpCond = this.OpCond,
                LinkEditMode = this.LinkEditMode,
                LinkIgnoreFill = this.LinkIgnoreFill,
                LinkPara = this.LinkPara,
                LinkRtId = this.LinkRtId,
                LinkRtName = this.LinkRtName,
                LinkToUrl = this.LinkToUrl
            };
        }

        public static QryFldLinkParam FromQryFldLink(cQryFldLink link)
        {
            // Reads every property from link, so a null link throws a NullReferenceException.
            return new QryFldLinkParam()
            {
                CheckAuth = link.CheckAuth,
                LinkEditMode = link.LinkEditMode,
                LinkIgnoreFill = link.LinkIgnoreFill,
                LinkPara = link.LinkPara,
                LinkRtId = link.LinkRtId,
                LinkRtName = link.LinkRtName,
                LinkToUrl = link.LinkToUrl,
                OpCond = link.OpCond
            };
        }
    }
}
