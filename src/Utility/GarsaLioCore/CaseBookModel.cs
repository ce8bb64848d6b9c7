using System;
using System.Collections.Generic;

namespace GarsaLio.Utility.GarsaLioCore
{
    /// <summary>
    /// 客户端工作簿初始化信息
    /// </summary>
    public class CaseBook
    {
        /// <summary>
        /// 工作定义ID
        /// </summary>
        public string RtId;
        /// <summary>
        /// 表单ID
        /// </summary>
        public string RcId;
        /// <summary>
        /// 工作编号
        /// </summary>
        public string WiId;
        /// <summary>
        /// 开启工作编辑
        /// </summary>
        public string Flag;
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly;
        /// <summary>
        /// 工作名
        /// </summary>
        public string RtName;
        /// <summary>
        /// 工作是否保存在临时表中
        /// </summary>
        public bool WiIsTempSaved;
        /// <summary>
        /// 工作流实例
        /// </summary>
        public string piId;
        /// <summary>
        /// 工作流节点ID
        /// </summary>
        public int wftId;
        /// <summary>
        /// 当前工作流节点
        /// </summary>
        public string wftName;
        /// <summary>
        /// 客户级参数，在各表单客户端脚本函数中根据此参数作不同操作处理
        /// </summary>
        public string kk;
        /// <summary>
        /// 开启工作编辑附加参数
        /// </summary>
        public string Para;
        /// <summary>
        /// 应用服务器地址 
        /// </summary>
        public string AepUrl;
        /// <summary>
        /// 工作是否是表单填报通知工作
        /// </summary>
        public bool IsNotice;
        /// <summary>
        /// 工作是否是连接表单
        /// </summary>
        public bool IsLink;
        /// <summary>
        /// 会签表目的行不为空时为真，否则为假
        /// </summary>
        public bool hasTransData;
        /// <summary>
        /// 能否暂存工作到待办中
        /// </summary>
        public bool CanSaveTempWi;
        /// <summary>
        /// 能否取消已办即退回待办
        /// </summary>
        public bool CanUntreadWi;
        /// <summary>
        /// 强制以非暂存方式保存工作
        /// </summary>
        public bool NoTempSave;
        /// <summary>
        /// 初始打开的工作是否是新的工作
        /// </summary>
        public bool IsNewWi;
        /// <summary>
        /// 禁止复制表单及工作
        /// </summary>
        public bool ForbidCopy;
        /// <summary>
        /// 连接表单的关联字段列表
        /// </summary>
        public string LinkFlds;
        /// <summary>
        /// 只读打开连接表单数据
        /// </summary>
        public bool QryOnly;
        /// <summary>
        /// 在工作保存成功后多久（微秒）取消读写工作资源（记录在记录锁表中）
        /// microseconds
        /// 如为0则取消资源
        /// </summary>
        public long TipDelay;
        /// <summary>
        /// 能否打印本表单
        /// </summary>
        public bool canPrintCase;
        /// <summary>
        /// No default; null until the server fills it in.
        /// </summary>
        public string fn;
        /// <summary>
        /// 版本号
        /// </summary>
        public long version;
        /// <summary>
        /// 表单目的表用户指定动作显示列表及动作执行命令
        /// </summary>
        public string RulesManul;
        /// <summary>
        /// 表单目的表在菜单中显示执行的命令列表
        /// </summary>
        public string RulesMenu;
        /// <summary>
        /// 表单计时器方式执行规则列表
        /// </summary>
        public string RulesInterval;
        /// <summary>
        /// 工作流中规则内容为保存时，显示按钮提示为
        /// </summary>
        public string BtnSaveCaption;
        // ------------...............-------------- WebBook
        /// <summary>
        /// 表单是否第一次使用
        /// 表单模板第一次保存后
        /// 表单实例第一次保存后
        /// 设置本标志
        /// </summary>
        public int isFirst;
        /// <summary>
        /// 在工作保存且处理完工作事务后关闭工作表单
        /// </summary>
        public bool bLogoutAfterCommit;
        /// <summary>
        /// 会签表表记录是否等于MArr表记录的数据
        /// </summary>
        public bool RCIsEqualMArrV;
        /// <summary>
        /// 是否打开工作表单时修改还是复写工作
        /// </summary>
        public bool bCaseEdit;
        /// <summary>
        /// 是否打开工作表单时重填工作
        /// </summary>
        public bool bCaseRedo;
        /// <summary>
        /// 在工作保存中弹出工作成功的窗口
        /// </summary>
        public bool bSaveRetData;
        /// <summary>
        /// 工作本身已经被阅读
        /// </summary>
        public bool bWiIsReadOnly;
        /// <summary>
        /// 删除表身记录标志
        /// </summary>
        public bool CanDeleteDetails;
        /// <summary>
        /// 节点提示为工作人员选择可以继续进入的"下一工作"
        /// </summary>
        public bool PromptNext;
        /// <summary>
        /// "下一工作"提示后，自动下一工作，不给予提示
        /// </summary>
        public bool PromptNextSilent;
        /// <summary>
        /// 表单提交后，工作列表行不出现
        /// </summary>
        public bool NoPromptAfterSave;
        /// <summary>
        /// 用户是否能跟踪工作流的流程
        /// </summary>
        public bool CanWatchWfProc;
        /// <summary>
        /// 工作通知工作打开工作后，对应工作的工作实例号
        /// </summary>
        public string OpenWiId;
        /// <summary>
        /// 禁止表单运行中重新计算状态
        /// </summary>
        public bool LockFormula;

        /// <summary>
        /// Visible and IsNew are the only fields that start true. Every other field starts at its
        /// type default (false, 0 or null).
        /// </summary>
        public bool Visible = true;

        public bool IsNew = true;
    }

    /// <summary>
    /// 规则输入参数
    /// </summary>
    public class RuleInputParam
    {
        /// <summary>
        /// 字段Id
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// 字段名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 字段原始数据
        /// </summary>
        public string Val { get; set; }
    }

    /// <summary>
    /// 运行时规则
    /// </summary>
    public class CaseBookRule
    {
        /// <summary>
        /// 规则Id
        /// </summary>
        public string Id;
        /// <summary>
        /// 规则名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 规则类型（选择，反选，清除）
        /// </summary>
        public Enum_RuleType Type;
        /// <summary>
        /// 简化公式
        /// </summary>
        public string Op;
        /// <summary>
        /// 填充字段
        /// </summary>
        public List<int> FillFlds;
    }

    /// <summary>
    /// 运行时表单手动执行规则
    /// </summary>
    public class CaseBookRuleManul
    {
        /// <summary>
        /// 规则Id
        /// </summary>
        public string Id;
        /// <summary>
        /// 规则名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 规则类型（选择，反选，清除）
        /// </summary>
        public Enum_RuleType Type;
        /// <summary>
        /// 规则描述
        /// </summary>
        public string Desc;
        /// <summary>
        /// 是否隐藏
        /// </summary>
        public bool Hide;
        /// <summary>
        /// 菜单是否追加规则
        /// </summary>
        public bool Menu;
    }

    /// <summary>
    /// 运行时定时规则
    /// </summary>
    public class CaseBookRuleInterval
    {
        /// <summary>
        /// 规则Id
        /// </summary>
        public string Id;
        /// <summary>
        /// 规则名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 执行间隔时间
        /// 单位：秒
        /// </summary>
        public int Sec;
        /// <summary>
        /// 是否有结束条件
        /// </summary>
        public bool HasStopCond;
        /// <summary>
        /// 是否可以启动
        /// </summary>
        public bool CanStart;
    }

    /// <summary>
    /// Width and height in whole units for one field. BarcodeSize holds a list of these.
    /// </summary>
    public class FldCellSize {
        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
    
    /// <summary>
    /// Because of [Serializable], binary serialization needs every reachable object to be
    /// serializable as well. That includes the rule lists and every value placed in vInDb. Many
    /// field names match CaseBook, but here RulesManul and RulesInterval are typed lists, while in
    /// CaseBook they are strings, so copying between the two needs conversion.
    /// </summary>
    [Serializable]
    public class CaseBookInfo
    {
        /// <summary>
        /// 表单定义
        /// </summary>
        public string TpXml;
        /// <summary>
        /// 原表单定义
        /// </summary>
        public string TpXml_old;
        /// <summary>
        /// No default; null until set.
        /// </summary>
        public string StsXmlToJson;
        /// <summary>
        /// 工作定义ID
        /// </summary>
        public string RtId;
        /// <summary>
        /// 表单ID
        /// </summary>
        public string RcId;
        /// <summary>
        /// 工作编号
        /// </summary>
        public string WiId;
        /// <summary>
        /// 开启工作编辑
        /// </summary>
        public string Flag;
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly;
        /// <summary>
        /// 工作名
        /// </summary>
        public string RtName;
        /// <summary>
        /// 工作是否保存在临时表中
        /// </summary>
        public bool WiIsTempSaved;
        /// <summary>
        /// 工作流实例
        /// </summary>
        public string piId;
        /// <summary>
        /// 工作流节点ID
        /// </summary>
        public int wftId;
        /// <summary>
        /// 当前工作流节点
        /// </summary>
        public string wftName;
        /// <summary>
        /// 客户级参数，在各表单客户端脚本函数中根据此参数作不同操作处理
        /// </summary>
        public string kk;
        /// <summary>
        /// 开启工作编辑附加参数
        /// </summary>
        public string Para;
        /// <summary>
        /// 应用服务器地址 
        /// </summary>
        public string AepUrl;
        /// <summary>
        /// 工作是否是表单填报通知工作
        /// </summary>
        public bool IsNotice;
        /// <summary>
        /// 工作是否是连接表单
        /// </summary>
        public bool IsLink;
        /// <summary>
        /// 会签表目的行不为空时为真，否则为假
        /// </summary>
        public bool hasTransData;

        // ------------...............-------------- TableBook
        /// <summary>
        /// 能否打印本表单
        /// </summary>
        public bool canPrintCase;
        /// <summary>
        /// 弹出工作成功保存的窗口
        /// </summary>
        public bool PopWinOnSave;
        /// <summary>
        /// 打印时提示
        /// </summary>
        public bool PromptPrint;
        /// <summary>
        /// fn and version start as null and 0.
        /// </summary>
        public string fn;
        /// <summary>
        /// 版本号
        /// </summary>
        public long version;
        /// <summary>
        /// 表单提交后，工作列表行不出现
        /// </summary>
        public bool NoPromptAfterSave;

        // ------------...............-------------- Case
        /// <summary>
        /// 能否暂存工作到待办中
        /// </summary>
        public bool CanSaveTempWi;
        /// <summary>
        /// 能否取消已办即退回待办
        /// </summary>
        public bool CanUntreadWi;
        /// <summary>
        /// 强制以非暂存方式保存工作
        /// </summary>
        public bool NoTempSave;
        /// <summary>
        /// 初始打开的工作是否是新的工作
        /// </summary>
        public bool IsNewWi;
        /// <summary>
        /// 禁止复制表单及工作
        /// </summary>
        public bool ForbidCopy;
        /// <summary>
        /// 连接表单的关联字段列表
        /// </summary>
        public string LinkFlds;
        /// <summary>
        /// 只读打开连接表单数据
        /// </summary>
        public bool QryOnly;
        /// <summary>
        /// 在工作保存成功后多久（微秒）取消读写工作资源（记录在记录锁表中）
        /// microseconds
        /// 如为0则取消资源
        /// </summary>
        public long TipDelay;
        /// <summary>
        /// 不保存就退出
        /// </summary>
        public bool NoSaveNoPrint;
        /// <summary>
        /// 定时保存
        /// </summary>
        public bool TimingSave;
        /// <summary>
        /// 定时保存的时间
        /// </summary>
        public int TimingSaveInterval;
        /// <summary>
        /// 定时保存的时间单位-秒/分钟
        /// </summary>
        public int TimingSaveIntervalUnit;
        /// <summary>
        /// 选定已锁定的单元格
        /// </summary>
        public bool SelLockedCell;
        /// <summary>
        /// 设置单元格格式
        /// </summary>
        public bool SetFormat;
        /// <summary>
        /// 另存为文件
        /// </summary>
        public bool SaveFile;
        /// <summary>
        /// 本地撤销工作表保护
        /// </summary>
        public bool LocalUnprotect;
        /// <summary>
        /// 公式计算值
        /// </summary>
        public bool CalculationFormula;
        /// <summary>
        /// 公式及计算值均可修改
        /// </summary>
        public bool CalculationFormulaUpd;
        /// <summary>
        /// 保护工作表类型
        /// </summary>
        public CESEnum_ProtectType ProtectType;
        /// <summary>
        /// 工作流中规则内容为保存时，显示按钮提示为
        /// </summary>
        public string BtnSaveCaption;
        /// <summary>
        /// 工作表单运行规则输入参数
        /// </summary>
        public List<RuleInputParam> RulesParam;
        /// <summary>
        /// 运行时工作表单规则列表
        /// </summary>
        public List<CaseBookRule> RulesAll;
        /// <summary>
        /// 表单目的表用户指定动作显示列表及动作执行命令
        /// </summary>
        public List<CaseBookRuleManul> RulesManul;
        /// <summary>
        /// 表单目的表在菜单中显示执行的命令列表
        /// </summary>
        public List<CaseBookRule> RulesOnOpen;
        /// <summary>
        /// Same element type as RulesOnOpen and RulesPreSave; null until assigned.
        /// </summary>
        public List<CaseBookRule> MailRulesOnSave;
        /// <summary>
        /// 表单计时器方式执行规则列表
        /// </summary>
        public List<CaseBookRuleInterval> RulesInterval;
        /// <summary>
        /// 工作保存之前对工作数据调整事先要执行的规则列表，规则影响当前工作，并不写数据库
        /// </summary>
        public List<CaseBookRule> RulesPreSave;
        /// <summary>
        /// onOpen事件中的linkCheck函数中，对不同的filter设置的不同条码值
        /// tTag/tNZ  cm和filter中寄存条码值的单元格突出显示（通过条码正反来作为突出区分）
        /// 在前台仅当mia相同时则两个单元格都给barcodeSize赋值后加1000
        /// zh-CN：包裹单元格及值单元格都设置60X30。临时修改样式（删除临时样式，置回原始值，临时属性不保存到数据库）来达到突出显示
        /// </summary>
        public List<FldCellSize> BarcodeSize;
        
        /// <summary>
        /// IsNew and Visible start true. ProtectPwd, XlsFilePath, AutoSaveFillRtfIds and
        /// ProtectSheetIds start as empty strings, and all other fields start at their type
        /// default.
        /// </summary>
        public bool IsNew = true;

        /// <summary>
        /// Same defaults as in CaseBook, so objects built from either class start out visible and
        /// new.
        /// </summary>
        public bool Visible = true;
        // ------------...............-------------- WebBook
        /// <summary>
        /// 表单是否第一次使用
        /// 表单模板第一次保存后
        /// 表单实例第一次保存后
        /// 设置本标志
        /// </summary>
        public int isFirst;
        /// <summary>
        /// 在工作保存且处理完工作事务后关闭工作表单
        /// </summary>
        public bool bLogoutAfterCommit;
        /// <summary>
        /// 会签表表记录是否等于MArr表记录的数据
        /// </summary>
        public bool RCIsEqualMArrV;
        /// <summary>
        /// 禁止表单运行中重新计算状态
        /// </summary>
        public bool LockFormula;
        /// <summary>
        /// 是否打开工作表单时修改还是复写工作
        /// </summary>
        public bool bCaseEdit;
        /// <summary>
        /// 是否打开工作表单时重填工作
        /// </summary>
        public bool bCaseRedo;
        /// <summary>
        /// 在工作保存中弹出工作成功的窗口
        /// </summary>
        public bool bSaveRetData;
        /// <summary>
        /// 工作本身已经被阅读
        /// </summary>
        public bool bWiIsReadOnly;
        /// <summary>
        /// 删除表身记录标志
        /// </summary>
        public bool CanDeleteDetails;
        /// <summary>
        /// 节点提示为工作人员选择可以继续进入的"下一工作"
        /// </summary>
        public bool PromptNext;
        /// <summary>
        /// "下一工作"提示后，自动下一工作，不给予提示
        /// </summary>
        public bool PromptNextSilent;
        /// <summary>
        /// 用户是否能跟踪工作流的流程
        /// </summary>
        public bool CanWatchWfProc;
        /// <summary>
        /// 工作通知工作打开工作后，对应工作的工作实例号
        /// </summary>
        public string OpenWiId;

        /// <summary>
        /// Null until set, unlike the string fields below that start empty.
        /// </summary>
        public string PrintProp;
        /// <summary>
        /// 打开表单时进行验证完整性
        /// </summary>
        public bool CheckValid;
        /// <summary>
        /// 检查数据类型
        /// </summary>
        public bool CheckDataType;

        /// <summary>
        /// 保存后关闭表单
        /// </summary>
        public bool CloseAfterSave;

        /// <summary>
        /// 导出时保护
        /// </summary>
        public bool ProtectOnExport;

        /// <summary>
        /// 流程内容修改也保护
        /// </summary>
        public bool ProtectOnExportChg;

        /// <summary>
        /// 本地保存
        /// </summary>
        public bool SaveLocal;

        /// <summary>
        /// 导出
        /// </summary>
        public bool Export;

        /// <summary>
        /// 移动端可填报
        /// </summary>
        public bool WebFillable;

        /// <summary>
        /// 工作任务解锁
        /// </summary>
        public bool CanUnLock;
        /// <summary>
        /// 工作已锁定
        /// </summary>
        public bool CaseLocked;

        /// <summary>
        /// 有附件浏览不到提示
        /// </summary>
        public bool NfsErr;

        /// <summary>
        /// 可撤销表单保护
        /// </summary>
        public bool CanUnprotect;

        /// <summary>
        /// 禁止复制新的文件
        /// </summary>
        public bool ForbiddenCopyNew;

        /// <summary>
        /// 是不是WPS客户端
        /// </summary>
        public bool isWps;

        /// <summary>
        /// 禁止表单运行中粘贴。（仅指PC端按钮，移动端和ctrl-v的对外模式不作控制）
        /// </summary>
        public bool NoPaste;
        /// <summary>
        /// 禁止表单运行中粘贴全部。（指向对外提供模式中的ctrl-v操作）
        /// </summary>
        public bool PasteVOnly;
        /// <summary>
        /// 保护表单时的工作表单密码
        /// </summary>
        public string ProtectPwd = "";

        /// <summary>
        /// 行业背景改变时重载表单
        /// </summary>
        public string XlsFilePath = "";
        /// <summary>
        /// 首次保存的时候需要对工作保存任务信息进行保存
        /// 临时字段,打开表单时解析带来的信息,用于首次组织Sks
        /// </summary>
        public Dictionary<string, object> vInDb;
        /// <summary>
        /// 表单服表单文档是否支持共享
        /// </summary>
        public bool EnableShareDoc;
        /// <summary>
        /// 锁定，在本地与服务带交互时锁定，防止并发操作
        /// </summary>
        public bool LockSyncData;

        /// <summary>
        /// 自动保存需要填充的工作
        /// </summary>
        public string AutoSaveFillRtfIds = "";

        /// <summary>
        /// 需要特殊处理的表单Id
        /// </summary>
        public string ProtectSheetIds = "";
    }
}
