/*
 * Stores a template's formulas, conditional formats, data validations and ifsts entries in SQLite
 * tables keyed by kk and a "sheet-row-column" id, and keeps those rows in step with the template
 * XML when rows or columns are inserted or deleted. LoadWebContent2DB first upgrades old XML
 * through SplitFm and SplitDvs, then turns each XML section into batched inserts. The Get* readers
 * rebuild ESWeb* objects from the same tables. ExpandTableForWeb edits the template, lock-area,
 * print and style XML, then deletes, shifts and copies the matching rows. The private helpers all
 * work through the static m_oDba and m_sKK, which an entry point has to set first.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.IO;


namespace GarsaLio.Utility.ESWebCore
{
  /// <summary>
  /// 文件名：WebContentHelper.cs
  /// 功　能：Web版WebContent 处理库
  /// </summary>
  internal static class WebContentHelper
  {
    /// <summary>
    /// Accessor used by every private helper. CreateTab, LoadWebContent2DB, InsertFormula and
    /// ExpandTableForWeb set it, so a helper always works on the accessor the last of those calls
    /// stored.
    /// </summary>
    static CLDBCommon.IDBAccessor m_oDba;
    /// <summary>
    /// Key of the template being edited. Only ExpandTableForWeb sets it. The row and column move,
    /// copy and delete helpers either bind it as a parameter or format it into SQL text through
    /// EscapeSql.
    /// </summary>
    static string m_sKK;


    #region 创建WebContent数据表以及导入导出Excel
    /// <summary>
    /// Runs a script of several statements by splitting it at every ';' and executing the pieces in
    /// order. A semicolon inside a string literal would cut that statement in two, so scripts sent
    /// here may use ';' only as a separator. Null or empty input does nothing.
    /// </summary>
    private static void ExecMultiSql(string sql)
    {
      if (string.IsNullOrEmpty(sql))
      {
        return;
      }
      string[] sqls = sql.Split(new[] { ';' });
      for (int i = 0; i < sqls.Length; i++)
      {
        m_oDba.ExecSql(ref sqls[i]);
      }
    }

    /// <summary>
    /// Creates the formula, conditional-format and data-validation table groups. Every statement
    /// uses 'if not exists', so running this against a database that already has the tables changes
    /// nothing. It stores dba in m_oDba before the three helpers run, because ExecMultiSql reads
    /// that field.
    /// </summary>
    internal static void CreateTab(CLDBCommon.IDBAccessor dba)
    {
      m_oDba = dba;
      CreateTab_fs();
      CreateTab_fcs();
      CreateTab_dvs();
    }

    /// <summary>
    /// 建立计算数据库
    /// </summary>
    private static void CreateTab_fs()
    {
      // wc_fm holds one row per formula cell: id is the 'sh-r-c' text from joinId, and t is the
      // formula kind (0 for table formulas, 1 and 2 for validation formulas, 3 and 4 for
      // conditional-format formulas). wc_fm_pa holds one row per range a formula reads and is
      // matched on kk, id and t. Its _pc columns are numeric bounds and its _pa columns keep the
      // text form, where a leading 0, + or - marks a part that moves with the formula. flag is a
      // scratch marker that the move helpers set and clear.
      System.Text.StringBuilder oSb = new System.Text.StringBuilder();
      oSb.Append(" create table if not exists wc_fm ( ");
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id varchar(50) not null ");
      oSb.Append(" ,t integer null ");
      oSb.Append(" ,sh integer null ");
      oSb.Append(" ,i integer null ");
      oSb.Append(" ,txt text null ");
      oSb.Append(" ,txt1 text null ");
      oSb.Append(" ,r integer null ");
      oSb.Append(" ,c integer null ");
      oSb.Append(" ,deep integer null ");
      oSb.Append(");");
      oSb.Append(" create index if not exists IE1_wc_fm ");//sheet到公式的索引
      oSb.Append(" on wc_fm ");
      oSb.Append(" ( ");
      oSb.Append(" kk ");
      oSb.Append(" ,id ");
      oSb.Append(" ,t ");
      oSb.Append(" ); ");

      oSb.Append(" create table if not exists wc_fm_pa ( ");
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id varchar(50) not null ");
      oSb.Append(" ,t integer null ");
      oSb.Append(" ,sh_pc integer null ");
      oSb.Append(" ,r1_pc integer null ");
      oSb.Append(" ,c1_pc integer null ");
      oSb.Append(" ,r2_pc integer null ");
      oSb.Append(" ,c2_pc integer null ");
      oSb.Append(" ,r1_pa varchar(20) null ");
      oSb.Append(" ,c1_pa varchar(20) null ");
      oSb.Append(" ,r2_pa varchar(20) null ");
      oSb.Append(" ,c2_pa varchar(20) null ");
      oSb.Append(" ,i integer null ");
      oSb.Append(" ,txt_pa text null ");
      oSb.Append(" ,flag integer null ");
      oSb.Append(" ); ");
      oSb.Append(" create index if not exists IE1_wc_fm_pa ");//sheet到引用公式的单元格的索引
      oSb.Append(" on wc_fm_pa ");
      oSb.Append(" ( ");
      oSb.Append(" kk ");
      oSb.Append(" ,id ");
      oSb.Append(" ,t ");
      oSb.Append(" ); ");
      ExecMultiSql(oSb.ToString());
    }

    /// <summary>
    /// 建立条件格式数据表
    /// </summary>
    private static void CreateTab_fcs()
    {
      System.Text.StringBuilder oSb = new System.Text.StringBuilder();

      // wc_fcs has one row per conditional-format range, stored at its top-left cell. wc_fcs_fc
      // has one row per rule of that range, numbered by i, and its flag column is the scratch
      // marker used by MoveFcs. The rules' formulas are kept in wc_fm with t 3 or 4.
      oSb.Append(" create table if not exists wc_fcs ( ");
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id varchar(50) not null ");
      oSb.Append(" ,sh integer null ");
      oSb.Append(" ,r integer null ");
      oSb.Append(" ,c integer null ");
      oSb.Append(" ,xl varchar(10) null ");
      oSb.Append(");");
      oSb.Append(" create index if not exists IE1_wc_fcs ");//sheet到条件格式的索引
      oSb.Append(" on wc_fcs ");
      oSb.Append(" ( ");
      oSb.Append(" kk ");
      oSb.Append(" ,id ");
      oSb.Append(" ); ");

      oSb.Append(" create table if not exists wc_fcs_fc ( ");
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id varchar(50) not null ");
      oSb.Append(" ,i integer null ");
      oSb.Append(" ,type integer null ");
      oSb.Append(" ,op integer null ");
      oSb.Append(" ,xl varchar(10) null ");
      oSb.Append(" ,stopIfTrue integer null ");
      oSb.Append(" ,t text null ");
      oSb.Append(" ,top text null ");
      oSb.Append(" ,flag integer null ");
      oSb.Append(");");
      oSb.Append(" create index if not exists IE1_wc_fcs_fc ");
      oSb.Append(" on wc_fcs_fc ");
      oSb.Append(" ( ");
      oSb.Append(" kk ");
      oSb.Append(" ,id ");
      oSb.Append(" ); ");

      // wc_ifsts is the only table here with a primary key, so two st nodes with the same id under
      // one kk collide on insert.
      oSb.Append(" create table if not exists wc_ifsts ( "); //2020-03-04 增加指标集到库
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id integer null ");
      oSb.Append(" ,nf text null ");
      oSb.Append(" ,nfl text null "); //指标名称？
      oSb.Append(" ,t integer null ");// 类型
      oSb.Append(" ,flds text null ");//表格数据库及表名

      oSb.Append(" ,d integer null "); //数据源
      oSb.Append(" ,c integer null "); //类别
      oSb.Append(" ,m text null "); //指标模型
      oSb.Append(" ,s text null "); //简朴

      oSb.Append(" ,primary key (kk,id) ");
      oSb.Append(");");
      ExecMultiSql(oSb.ToString());
    }

    /// <summary>
    /// 数据验证数据表
    /// </summary>
    private static void CreateTab_dvs()
    {
      // One row per validated range, stored at its top-left cell. [as] is bracketed because AS is
      // an SQL keyword. The validation's own formulas are kept in wc_fm with t 1 and 2.
      System.Text.StringBuilder oSb = new System.Text.StringBuilder();

      oSb.Append(" create table if not exists wc_dvs ( ");
      oSb.Append(" kk varchar(50) not null ");
      oSb.Append(" ,id varchar(50) not null ");
      oSb.Append(" ,sh integer null ");
      oSb.Append(" ,r integer null ");
      oSb.Append(" ,c integer null ");
      oSb.Append(" ,t integer null ");
      oSb.Append(" ,op integer null ");
      oSb.Append(" ,it varchar(10) null ");
      oSb.Append(" ,im varchar(10) null ");
      oSb.Append(" ,[as] integer null ");
      oSb.Append(" ,et varchar(10) null ");
      oSb.Append(" ,em varchar(10) null ");
      oSb.Append(" ,ib varchar(10) null ");
      oSb.Append(" ,si varchar(10) null ");
      oSb.Append(" ,se varchar(10) null ");
      oSb.Append(" ,ime varchar(10) null ");
      oSb.Append(");");
      oSb.Append(" create index if not exists IE1_wc_dvs ");
      oSb.Append(" on wc_dvs ");
      oSb.Append(" ( ");
      oSb.Append(" kk ");
      oSb.Append(" ,id ");
      oSb.Append(" ); ");
      ExecMultiSql(oSb.ToString());
    }

    /// <summary>
    /// 2020-01-16，对老的表格公式进行拆分
    /// </summary>
    /// <param name="fs"></param>
    private static void SplitFm(ref XmlNode fs)
    {
      // Rewrites an old fs section so that each fm holds exactly one single-cell rc. An fm whose
      // rcs has one rc covering one cell is copied as it is. Every other rc is expanded cell by
      // cell into its own fm clone. The i attribute is renumbered from 1 across the whole section,
      // in output order.
      if (fs == null || !fs.HasChildNodes)
      {
        return;
      }
      // RemoveAll strips fs of its children and its attributes. The loop therefore reads the
      // original fm nodes from this deep copy and appends its results to the emptied fs.
      XmlNode newFs = fs.CloneNode(deep: true);
      fs.RemoveAll();

      int iI = 1;
      XmlNodeList fms = newFs.SelectNodes("fm/rcs/rc");
      foreach (XmlNode fm in fms)
      {
        int iR1 = Pubfunc.getNodeAttr(fm, "r1", 0);
        int iC1 = Pubfunc.getNodeAttr(fm, "c1", 0);
        int iR2 = Pubfunc.getNodeAttr(fm, "r2", 0);
        int iC2 = Pubfunc.getNodeAttr(fm, "c2", 0);

        // An fm whose rcs holds just one single-cell rc needs no split. The rc gets the next i,
        // and its whole fm, the grandparent, is copied with its txt and pas.
        if (fm.ParentNode.ChildNodes.Count == 1 && iR1 == iR2 && iC1 == iC2)
        {
          Util.SetAttribute(fm, "i", iI);
          fs.AppendChild(fm.ParentNode.ParentNode.CloneNode(deep: true));
          iI++;
        }
        else
        {
          // itmp counts the cells already produced from this rc and is the offset added to the pc
          // and pa bounds. It grows by one per cell across columns as well as rows. Example: an rc
          // over rows 2..4 in column 3, with a pc of r1=10 and r1_n=3, gives r1 10 at row 2 and 11
          // at row 3 (since 3>=3). Row 4 keeps 10, because 3>=4 fails.
          int itmp = 0;
          for (int iR = iR1; iR <= iR2; iR++)
          {
            for (int iC = iC1; iC <= iC2; iC++)
            {
              XmlNode newRc = fm.CloneNode(deep: true);
              Util.SetAttribute(newRc, "i", iI);
              Util.SetAttribute(newRc, "r1", iR);
              Util.SetAttribute(newRc, "c1", iC);
              Util.SetAttribute(newRc, "r2", iR);
              Util.SetAttribute(newRc, "c2", iC);
              ((XmlElement)newRc).RemoveAttribute("step");

              foreach (XmlElement pcOrPa in newRc.ChildNodes)
              { //处理pc,pa的行列变化
                if (pcOrPa.HasAttribute("r1_n") && int.Parse(pcOrPa.GetAttribute("r1_n")) >= iR)
                {
                  Util.SetAttribute(pcOrPa, "r1", int.Parse(pcOrPa.GetAttribute("r1")) + itmp);
                }
                if (pcOrPa.HasAttribute("r2_n") && int.Parse(pcOrPa.GetAttribute("r2_n")) >= iR)
                {
                  Util.SetAttribute(pcOrPa, "r2", int.Parse(pcOrPa.GetAttribute("r2")) + itmp);
                }
                if (pcOrPa.HasAttribute("c1_n") && int.Parse(pcOrPa.GetAttribute("c1_n")) >= iC)
                {
                  Util.SetAttribute(pcOrPa, "c1", int.Parse(pcOrPa.GetAttribute("c1")) + itmp);
                }
                if (pcOrPa.HasAttribute("c2_n") && int.Parse(pcOrPa.GetAttribute("c2_n")) >= iC)
                {
                  Util.SetAttribute(pcOrPa, "c2", int.Parse(pcOrPa.GetAttribute("c2")) + itmp);
                }
                // The _n limits are needed only while splitting, so they are removed from every pc
                // and pa once the offset has been applied.
                pcOrPa.RemoveAttribute("r1_n");
                pcOrPa.RemoveAttribute("r2_n");
                pcOrPa.RemoveAttribute("c1_n");
                pcOrPa.RemoveAttribute("c2_n");
              }
              itmp++;

              // Each produced cell gets a copy of the whole fm whose rcs is cleared and refilled
              // with just the new rc, so txt and pas travel with every copy.
              XmlNode oNewFs = fm.ParentNode.ParentNode.CloneNode(deep: true);
              XmlNode onewRcs = oNewFs.SelectSingleNode("rcs");
              onewRcs.RemoveAll();
              onewRcs.AppendChild(newRc);
              fs.AppendChild(oNewFs);
              iI++;
            }
          }
        }
      }
    }

    /// <summary>
    /// 2020-01-16，将webcontent旧结构拆分到新结构
    /// </summary>
    /// <param name="dvsallNode"></param>
    private static void SplitDvs(ref XmlNode dvsallNode)
    {
      // Upgrades an old dvsall section in three steps. Each dvs gains t=1 and t=2 formulas when
      // another dvs in the old section has one covering this range's top-left cell. The pc bounds
      // of those formulas are moved from the source rc's origin to this range's origin. Every
      // formula rc is then set to its range's top-left cell. The old section is read from a deep
      // copy because dvsallNode is emptied and refilled.
      if (dvsallNode == null || !dvsallNode.HasChildNodes)
      {
        return;
      }
      XmlNode newDvsallNode = dvsallNode.CloneNode(deep: true);
      dvsallNode.RemoveAll();

      foreach (XmlNode dvsNode in newDvsallNode.SelectNodes("dvs"))
      {
        XmlNode newDvsNode = dvsNode.CloneNode(deep: true);
        XmlNode rngNode = newDvsNode.SelectSingleNode("rng");
        string sSh = Util.GetAttribute(rngNode, "sh");
        string sR1 = Util.GetAttribute(rngNode, "r1");
        string sC1 = Util.GetAttribute(rngNode, "c1");
        XmlNode dvFm1Node = newDvsNode.SelectSingleNode("dv/fm[@t=1]");

        if (dvFm1Node == null)
        {
          // The XPath finds any t=1 rc on the same sheet whose r1..r2 and c1..c2 contain this
          // range's top-left cell, and the first match's fm is copied in. The attribute values are
          // pasted into the expression unquoted, so they must be plain numbers.
          XmlNode oTmpNode = newDvsallNode.SelectSingleNode("dvs/dv/fm[@t=1]/rcs/rc" +
            "[@sh=" + sSh + " and @r1<=" + sR1 + " and @r2>=" + sR1 + " and @c1<=" + sC1 + " and @c2>=" + sC1 + "]");
          if (oTmpNode != null)
          {
            dvFm1Node = oTmpNode.ParentNode.ParentNode.CloneNode(deep: true);
            newDvsNode.SelectSingleNode("dv").AppendChild(dvFm1Node);
          }
        }

        if (dvFm1Node != null && dvFm1Node.SelectSingleNode("rcs/rc/pc") != null)
        {//调整，因为webcontent中，t=1的条件公式，一个pa只能引用到一个的pc，旧的webcontent.xml没有考虑完整
          XmlElement oRc = (XmlElement)dvFm1Node.SelectSingleNode("rcs/rc");
          XmlElement pc = (XmlElement)oRc.SelectSingleNode("pc");
          int iR1 = Pubfunc.getNodeAttr(pc, "r1", 0);
          int iC1 = Pubfunc.getNodeAttr(pc, "c1", 0);
          int iR2 = Pubfunc.getNodeAttr(pc, "r2", 0);
          int iC2 = Pubfunc.getNodeAttr(pc, "c2", 0);

          //上移
          if (Convert.ToInt64(oRc.HasAttribute("r2") ? oRc.GetAttribute("r2") : "0") > Convert.ToInt64(oRc.GetAttribute("r1")) && pc.Attributes.GetNamedItem("r1_n") != null)
          {
            if (iR1 < Convert.ToInt64(pc.GetAttribute("r1_n")))
            {
              iR1 = iR1 + Convert.ToInt32(sR1) - Convert.ToInt32(oRc.GetAttribute("r1"));
            }
            if (iR2 < Convert.ToInt64(pc.GetAttribute("r2_n")))
            {
              iR2 = iR2 + Convert.ToInt32(sR1) - Convert.ToInt32(oRc.GetAttribute("r1"));
            }
          }
          //左侧
          if (Convert.ToInt64(oRc.HasAttribute("c2") ? oRc.GetAttribute("c2") : "0") > Convert.ToInt64(oRc.GetAttribute("c1")) && pc.Attributes.GetNamedItem("c1_n") != null)
          {
            if (iC1 < Convert.ToInt64(pc.GetAttribute("c1_n")))
            {
              iC1 = iC1 + Convert.ToInt32(sC1) - Convert.ToInt32(oRc.GetAttribute("c1"));
            }
            if (iC2 < Convert.ToInt64(pc.GetAttribute("c2_n")))
            {
              iC2 = iC2 + Convert.ToInt32(sC1) - Convert.ToInt32(oRc.GetAttribute("c1"));
            }
          }
          //跨行或跨列的，在上移或左侧在，上面代码已经移动了
          if (iR2 < iR1)
          {
            // Moving only one end can leave it before the other. The end is then raised to the
            // start so the range covers at least one line; for example, r1 moved to 6 with r2
            // still 4 gives 6..6.
            iR2 = iR1;
          }
          if (iC2 < iC1)
          {
            iC2 = iC1;
          }
          //最终确定
          Util.SetAttribute(pc, "r1", iR1);
          Util.SetAttribute(pc, "c1", iC1);
          Util.SetAttribute(pc, "r2", iR2);
          Util.SetAttribute(pc, "c2", iC2);
        }
        // The t=2 formula gets the same lookup and pc adjustment as t=1 above. The two blocks
        // differ only in the t they select.
        XmlNode dvFm2Node = newDvsNode.SelectSingleNode("dv/fm[@t=2]");

        //端点在数据验证范围内
        if (dvFm2Node == null)
        {
          XmlNode oTmpNode = newDvsallNode.SelectSingleNode("dvs/dv/fm[@t=2]/rcs/rc" +
            "[@sh=" + sSh + " and @r1<=" + sR1 + " and @r2>=" + sR1 + " and @c1<=" + sC1 + " and @c2>=" + sC1 + "]");
          if (oTmpNode != null)
          {
            dvFm2Node = oTmpNode.ParentNode.ParentNode.CloneNode(deep: true);
            newDvsNode.SelectSingleNode("dv").AppendChild(dvFm2Node);
          }
        }

        if (dvFm2Node != null && dvFm2Node.SelectSingleNode("rcs/rc/pc") != null)
        {//如果是数据验证中包含pc，则需要调整pc的位置，将原点从数据验证的1，1调整到数据验证实际的1，1
          XmlElement oRc = (XmlElement)dvFm2Node.SelectSingleNode("rcs/rc");
          XmlElement pc = (XmlElement)oRc.SelectSingleNode("pc");
          int iR1 = Pubfunc.getNodeAttr(pc, "r1", 0);
          int iC1 = Pubfunc.getNodeAttr(pc, "c1", 0);
          int iR2 = Pubfunc.getNodeAttr(pc, "r2", 0);
          int iC2 = Pubfunc.getNodeAttr(pc, "c2", 0);

          //上移
          if (Convert.ToInt64(oRc.HasAttribute("r2") ? oRc.GetAttribute("r2") : "0") > Convert.ToInt64(oRc.GetAttribute("r1")) && pc.Attributes.GetNamedItem("r1_n") != null)
          {
            if (iR1 < Convert.ToInt64(pc.GetAttribute("r1_n")))
            {
              iR1 = iR1 + Convert.ToInt32(sR1) - Convert.ToInt32(oRc.GetAttribute("r1"));
            }
            if (iR2 < Convert.ToInt64(pc.GetAttribute("r2_n")))
            {
              iR2 = iR2 + Convert.ToInt32(sR1) - Convert.ToInt32(oRc.GetAttribute("r1"));
            }
          }
          //左侧
          if (Convert.ToInt64(oRc.HasAttribute("c2") ? oRc.GetAttribute("c2") : "0") > Convert.ToInt64(oRc.GetAttribute("c1")) && pc.Attributes.GetNamedItem("c1_n") != null)
          {
            if (iC1 < Convert.ToInt64(pc.GetAttribute("c1_n")))
            {
              iC1 = iC1 + Convert.ToInt32(sC1) - Convert.ToInt32(oRc.GetAttribute("c1"));
            }
            if (iC2 < Convert.ToInt64(pc.GetAttribute("c2_n")))
            {
              iC2 = iC2 + Convert.ToInt32(sC1) - Convert.ToInt32(oRc.GetAttribute("c1"));
            }
          }
          //跨行或跨列的，在上移或左侧在，上面代码已经移动了
          if (iR2 < iR1)
          {
            iR2 = iR1;
          }
          if (iC2 < iC1)
          {
            iC2 = iC1;
          }
          //最终确定
          Util.SetAttribute(pc, "r1", iR1);
          Util.SetAttribute(pc, "c1", iC1);
          Util.SetAttribute(pc, "r2", iR2);
          Util.SetAttribute(pc, "c2", iC2);
        }
        dvsallNode.AppendChild(newDvsNode);
      }
      //调整数据验证的rc内容，因为以前，1-1的结尾
      foreach (XmlNode dvsNode in dvsallNode.ChildNodes)
      {
        // This pass runs only after every dvs has been rebuilt, because the lookups above match
        // against the original rc ranges in newDvsallNode. Each formula rc is collapsed to its
        // range's top-left cell. That is the same cell LoadWebContent_dvs and LoadWebContent_fs
        // build the id from, so a validation and its formulas share one id.
        XmlNode rngNode = dvsNode.SelectSingleNode("rng");
        string sR1 = Util.GetAttribute(rngNode, "r1");
        string sC1 = Util.GetAttribute(rngNode, "c1");

        XmlNode closeFmNode = dvsNode.SelectSingleNode("dv/fm[@t=1]/rcs/rc");
        if (closeFmNode != null)
        {
          Util.SetAttribute(closeFmNode, "r1", sR1);
          Util.SetAttribute(closeFmNode, "c1", sC1);
          Util.SetAttribute(closeFmNode, "r2", sR1);
          Util.SetAttribute(closeFmNode, "c2", sC1);
        }
        closeFmNode = dvsNode.SelectSingleNode("dv/fm[@t=2]/rcs/rc");
        if (closeFmNode != null)
        {
          Util.SetAttribute(closeFmNode, "r1", sR1);
          Util.SetAttribute(closeFmNode, "c1", sC1);
          Util.SetAttribute(closeFmNode, "r2", sR1);
          Util.SetAttribute(closeFmNode, "c2", sC1);
        }
      }
    }

    /// <summary>
    /// 2020-01-15 导入WebContent专用函数，导入单个表格
    /// </summary>
    /// <param name="dba"></param>
    /// <param name="tp"></param>
    /// <param name="kk"></param>
    /// <param name="change"></param>
    internal static void LoadWebContent2DB(CLDBCommon.IDBAccessor dba, ref XmlElement tp, string kk, ref bool change)
    {
      // Loads one template's WebContent into the tables within a single transaction. change tells
      // the caller whether tp was rewritten by the version upgrade. A ver above 1 skips the
      // upgrade. A missing ver counts as 1.0, and unparsable text leaves fVer at 0 after TryParse
      // fails, which also takes the upgrade path.
      try
      {
        m_oDba = dba;
        m_oDba.BeginTrans();

        //2020-01-16 拆分公式处理
        float fVer = 1f;
        float.TryParse(Pubfunc.getNodeAttr(tp.SelectSingleNode("WebContent"), "ver", "1.0"), out fVer);
        change = false;

        if (fVer <= 1)
        {
          //表格公式拆分定义(改变表格结构？？？)
          change = true;
          XmlNode oNodeFm = tp.SelectSingleNode("WebContent/fs");
          SplitFm(ref oNodeFm);
          //数据验证公式的拆分（可能改变表格结构？？？）
          XmlNode oNodeDvs = tp.SelectSingleNode("WebContent/dvsall");
          SplitDvs(ref oNodeDvs);

          // Stamping ver 1.1 keeps a later load of the same XML from splitting it a second time.
          Util.SetAttribute(tp.SelectSingleNode("WebContent"), "ver", "1.1");

        }

        XmlNodeList fms = tp.SelectNodes("WebContent/fs/fm");
        LoadWebContent_fs(fms, kk);

        XmlNodeList fcss = tp.SelectNodes("WebContent/fcsall/fcs");
        LoadWebContent_fcs(fcss, kk);

        XmlNodeList ifsts = tp.SelectNodes("WebContent/ifsts/st");
        LoadWebContent_ifsts(ifsts, kk);

        XmlNodeList dvss = tp.SelectNodes("WebContent/dvsall/dvs");
        LoadWebContent_dvs(dvss, kk);
        // Data-validation formulas sit under dvsall/dvs/dv rather than fs, so they go through
        // LoadWebContent_fs separately. Their t attribute (1 or 2) becomes wc_fm.t.
        fms = tp.SelectNodes("WebContent/dvsall/dvs/dv/fm");
        LoadWebContent_fs(fms, kk);
        m_oDba.CommitTrans();
      }
      catch (Exception ex)
      {
        // A failure rolls back every insert of this load, including those already made for earlier
        // sections.
        m_oDba.RollbackTrans();
        throw ex;
      }
    }

    /// <summary>
    /// Writes fm nodes to wc_fm and their pc ranges to wc_fm_pa. The id comes from the first
    /// rcs/rc's sh, r1 and c1, which after SplitFm or SplitDvs is the formula's only cell, and the
    /// i column is always written as 0. Each node's values are added to two parameter sets. After
    /// the loop, each table gets one insert call, wc_fm before wc_fm_pa.
    /// </summary>
    private static void LoadWebContent_fs(XmlNodeList fms, string kk)
    {
      if (fms == null || fms.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams();
      CLDBCommon.cESParams oxrp = new CLDBCommon.cESParams();
      for (int i = 0; i < fms.Count; i++)
      {
        XmlElement fm = (XmlElement)fms.Item(i);
        XmlNode rc = fm.SelectSingleNode("rcs/rc");
        XmlNode txtNode = fm.SelectSingleNode("txt");
        XmlNode txt1Node = fm.SelectSingleNode("txt1");
        string id = joinId(Pubfunc.getNodeAttr(rc, "sh", 0), Pubfunc.getNodeAttr(rc, "r1", 0), Pubfunc.getNodeAttr(rc, "c1", 0));
        oxrs.SetText(0/*kk*/, "", kk);
        oxrs.SetText(1/*id*/, "", id);
        oxrs.SetInt(2/*t*/, "", Pubfunc.getNodeAttr(fm, "t", 0));
        oxrs.SetInt(3/*sh*/, "", Pubfunc.getNodeAttr(rc, "sh", 0));
        oxrs.SetInt(4/*i*/, "", 0);
        oxrs.SetText(5/*txt*/, "", txtNode.InnerText);
        oxrs.SetText(6/*txt1*/, "", txt1Node.InnerText);
        oxrs.SetInt(7/*r*/, "", Pubfunc.getNodeAttr(rc, "r1", 0));
        oxrs.SetInt(8/*c*/, "", Pubfunc.getNodeAttr(rc, "c1", 0));
        oxrs.SetInt(9/*deep*/, "", Pubfunc.getNodeAttr(rc, "deep", 0));
        if (rc.HasChildNodes)
        {
          XmlNodeList pcs = rc.SelectNodes("pc");
          XmlNodeList pas = fm.SelectNodes("pas/pa");
          // The j-th pc under the rc is paired with the j-th pas/pa of the fm by position. The two
          // lists must therefore be in the same order, and pas needs at least as many entries as
          // there are pcs.
          for (int j = 0; j < pcs.Count; j++)
          {
            XmlElement pc = (XmlElement)pcs.Item(j);
            XmlElement pa = (XmlElement)pas.Item(j);
            oxrp.SetText(0, "", kk);
            oxrp.SetText(1, "", id);
            oxrp.SetInt(2/*t*/, "", Pubfunc.getNodeAttr(fm, "t", 0));
            oxrp.SetInt(3/*sh*/, "", Pubfunc.getNodeAttr(pc, "sh", 0));
            oxrp.SetInt(4/*rs1*/, "", Pubfunc.getNodeAttr(pc, "r1", 0));
            oxrp.SetInt(5/*cs1*/, "", Pubfunc.getNodeAttr(pc, "c1", 0));
            oxrp.SetInt(6/*rs2*/, "", Pubfunc.getNodeAttr(pc, "r2", 0));
            oxrp.SetInt(7/*cs2*/, "", Pubfunc.getNodeAttr(pc, "c2", 0));
            oxrp.SetText(8/*rn1*/, "", Pubfunc.getNodeAttr(pa, "r1", ""));
            oxrp.SetText(9/*cn1*/, "", Pubfunc.getNodeAttr(pa, "c1", ""));
            oxrp.SetText(10/*rn2*/, "", Pubfunc.getNodeAttr(pa, "r2", ""));
            oxrp.SetText(11/*cn2*/, "", Pubfunc.getNodeAttr(pa, "c2", ""));
            oxrp.SetInt(12/*i*/, "", Pubfunc.getNodeAttr(pc, "i", 0));
            oxrp.SetText(13/*txt_pa*/, "", pa.InnerText);
          }
        }
      }
      string sql = "insert into wc_fm(kk,id,t,sh,i,txt,txt1,r,c,deep)values(?,?,?,?,?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
      sql = "insert into wc_fm_pa(kk,id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxrp.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrp);
      }
    }

    /// <summary>
    /// Replaces table formulas for the ids in fms. Rows in wc_fm_pa and wc_fm with those ids and
    /// t=0 are deleted, then every formula and its pas are inserted. The i column goes in as 0, and
    /// each reference row takes its t from the formula, not from the pa. Only InsertFormula calls
    /// this, after setting m_oDba.
    /// </summary>
    private static void LoadWebContent_fm(List<ESWebFormula> fms, string kk)
    {
      if (fms == null || fms.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams();
      CLDBCommon.cESParams oxrp = new CLDBCommon.cESParams();
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      oxr.SetInt(1/*t*/, "", 0);
      string sql;
      // {0} is filled with a quoted, comma-separated id list. kk and t are bound through oxr, with
      // t fixed at 0.
      string sqlWt = "delete from wc_fm_pa where kk=? and id in ({0}) and t=?";
      string sqlWt1 = "delete from wc_fm where kk=? and id in ({0}) and t=?";
      // Ids are collected into an IN list and flushed every 2000 formulas, so no single delete
      // carries more than 2000 ids. Example: with 4500 formulas, deletes run after the 2000th and
      // the 4000th, and for the last 500 after the loop. With exactly 2000, iNum is 0 after the
      // loop and no extra delete runs.
      string inids = "";// 每2000次入库
      string id;
      int iNum = 0;
      foreach (ESWebFormula fm in fms)
      {
        iNum++;
        id = fm.id;
        oxrs.SetText(0/*kk*/, "", kk);
        oxrs.SetText(1/*id*/, "", id);
        oxrs.SetInt(2/*t*/, "", fm.t);
        oxrs.SetInt(3/*sh*/, "", fm.sh);
        oxrs.SetInt(4/*i*/, "", 0);
        oxrs.SetText(5/*txt*/, "", fm.txt);
        oxrs.SetText(6/*txt1*/, "", fm.txt1);
        oxrs.SetInt(7/*r*/, "", fm.r);
        oxrs.SetInt(8/*c*/, "", fm.c);
        oxrs.SetInt(9/*deep*/, "", fm.deep);
        if (fm.pas.Count > 0)
        {
          foreach (ESWebFormulaPa pa in fm.pas)
          {
            oxrp.SetText(0, "", kk);
            oxrp.SetText(1, "", id);
            oxrp.SetInt(2/*t*/, "", fm.t);
            oxrp.SetInt(3/*sh*/, "", pa.sh);
            oxrp.SetInt(4/*rs1*/, "", pa.r1_pc);
            oxrp.SetInt(5/*cs1*/, "", pa.c1_pc);
            oxrp.SetInt(6/*rs2*/, "", pa.r2_pc);
            oxrp.SetInt(7/*cs2*/, "", pa.c2_pc);
            oxrp.SetText(8/*rn1*/, "", pa.r1_pa);
            oxrp.SetText(9/*cn1*/, "", pa.c1_pa);
            oxrp.SetText(10/*rn2*/, "", pa.r2_pa);
            oxrp.SetText(11/*cn2*/, "", pa.c2_pa);
            oxrp.SetInt(12/*i*/, "", pa.i);
            oxrp.SetText(13/*txt_pa*/, "", pa.txt);
          }
        }
        // Each id is escaped and single-quoted because it is pasted into the SQL text. The leading
        // comma is cut off with Substring(1) before use.
        inids += string.Format(",'{0}'", EscapeSql(id));
        if (iNum >= 2000)
        {
          inids = inids.Substring(1);
          sql = string.Format(sqlWt, inids);
          m_oDba.ExecSql(ref sql, oxr);
          sql = string.Format(sqlWt1, inids);
          m_oDba.ExecSql(ref sql, oxr);
          inids = "";
          iNum = 0;
        }
      }
      if (iNum > 0)
      {
        inids = inids.Substring(1);
        sql = string.Format(sqlWt, inids);
        m_oDba.ExecSql(ref sql, oxr);
        sql = string.Format(sqlWt1, inids);
        m_oDba.ExecSql(ref sql, oxr);
      }

      // The inserts run only after all deletes, so the old rows for these ids are gone before the
      // new ones are written.
      sql = "insert into wc_fm(kk,id,t,sh,i,txt,txt1,r,c,deep)values(?,?,?,?,?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
      sql = "insert into wc_fm_pa(kk,id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxrp.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrp);
      }
    }

    /// <summary>
    /// Writes conditional formats in four parts: the range to wc_fcs, each fc rule to wc_fcs_fc,
    /// each rule's fm children to wc_fm and their pc ranges to wc_fm_pa. All of them use the id of
    /// the range's top-left cell. The four tables are inserted in that order, one call each, after
    /// all nodes have been read.
    /// </summary>
    private static void LoadWebContent_fcs(XmlNodeList fcsList, string kk)
    {
      if (fcsList == null || fcsList.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams(); //条件格式
      CLDBCommon.cESParams oxrsfc = new CLDBCommon.cESParams(); //条件格式项目
      CLDBCommon.cESParams oxrsfm = new CLDBCommon.cESParams(); //条件格式公式
      CLDBCommon.cESParams oxrpfm = new CLDBCommon.cESParams(); //引用单元格
      for (int i = 0; i < fcsList.Count; i++)
      {
        XmlElement fcs = (XmlElement)fcsList.Item(i);
        XmlNode rng = fcs.SelectSingleNode("rng");
        string id = joinId(Pubfunc.getNodeAttr(rng, "sh", 0), Pubfunc.getNodeAttr(rng, "r1", 0), Pubfunc.getNodeAttr(rng, "c1", 0));
        oxrs.SetText(0/*kk*/, "", kk);
        oxrs.SetText(1/*id*/, "", id);
        oxrs.SetInt(2/*sh*/, "", Pubfunc.getNodeAttr(rng, "sh", 0));
        oxrs.SetInt(3/*r*/, "", Pubfunc.getNodeAttr(rng, "r1", 0));
        oxrs.SetInt(4/*c*/, "", Pubfunc.getNodeAttr(rng, "c1", 0));
        oxrs.SetText(5/*xl*/, "", Pubfunc.getNodeAttr(rng, "xl", ""));

        XmlNodeList fcis = fcs.SelectNodes("fc");
        for (int j = 0; j < fcis.Count; j++)
        {
          XmlElement fci = (XmlElement)fcis.Item(j);
          oxrsfc.SetText(0/*kk*/, "", kk);
          oxrsfc.SetText(1/*id*/, "", id);
          oxrsfc.SetInt(2/*i*/, "", Pubfunc.getNodeAttr(fci, "i", 0));
          oxrsfc.SetInt(3/*type*/, "", Pubfunc.getNodeAttr(fci, "type", 0));
          oxrsfc.SetInt(4/*op*/, "", Pubfunc.getNodeAttr(fci, "op", 0));
          oxrsfc.SetText(5/*xl*/, "", Pubfunc.getNodeAttr(fci, "xl", ""));
          oxrsfc.SetInt(6/*stopIfTrue*/, "", Pubfunc.getNodeAttr(fci, "stopIfTrue", 0));
          oxrsfc.SetText(7/*t*/, "", Pubfunc.getNodeAttr(fci, "t", ""));
          oxrsfc.SetText(8/*top*/, "", Pubfunc.getNodeAttr(fci, "top", ""));

          XmlNodeList fms = fci.SelectNodes("fm");
          for (int k = 0; k < fms.Count; k++)
          {
            XmlElement fm = (XmlElement)fms.Item(k);
            oxrsfm.SetText(0/*kk*/, "", kk);
            oxrsfm.SetText(1/*id*/, "", id);
            // A formula with i=1 is stored as t=3 and any other as t=4, and GetAllFcs later hangs
            // t=3 on fm1 and t=4 on fm2. The formula's wc_fm.i is the rule's i, which is how
            // GetAllFcs finds the rule again. Its r and c are the range's top-left cell.
            oxrsfm.SetInt(2/*t*/, "", Pubfunc.getNodeAttr(fm, "i", 0) == 1 ? 3 : 4);
            oxrsfm.SetInt(3/*sh*/, "", Pubfunc.getNodeAttr(rng, "sh", 0));
            oxrsfm.SetInt(4/*i*/, "", Pubfunc.getNodeAttr(fci, "i", 0));
            // Unlike table formulas, txt and txt1 here come from attributes of the fm node rather
            // than from child elements.
            oxrsfm.SetText(5/*txt*/, "", Pubfunc.getNodeAttr(fm, "txt", ""));
            oxrsfm.SetText(6/*txt1*/, "", Pubfunc.getNodeAttr(fm, "txt1", ""));
            oxrsfm.SetInt(7/*r*/, "", Pubfunc.getNodeAttr(rng, "r1", 0));
            oxrsfm.SetInt(8/*c*/, "", Pubfunc.getNodeAttr(rng, "c1", 0));
            oxrsfm.SetInt(9/*deep*/, "", 0);
            if (fm.HasChildNodes)
            {
              XmlNodeList pcs = fm.SelectNodes("pc");
              for (int p = 0; p < pcs.Count; p++)
              {
                XmlElement pc = (XmlElement)pcs.Item(p);
                // Here a pa is found by the pc's i attribute, not by position as in
                // LoadWebContent_fs, so each pc needs a pa with the same i.
                XmlElement pa = (XmlElement)fm.SelectSingleNode("pa[@i='" + pc.GetAttribute("i") + "']");
                oxrpfm.SetText(0, "", kk);
                oxrpfm.SetText(1, "", id);
                oxrpfm.SetInt(2/*t*/, "", Pubfunc.getNodeAttr(fm, "i", 0) == 1 ? 3 : 4);
                oxrpfm.SetInt(3/*sh*/, "", Pubfunc.getNodeAttr(pc, "sh", 0));
                oxrpfm.SetInt(4/*rs1*/, "", Pubfunc.getNodeAttr(pc, "r1", 0));
                oxrpfm.SetInt(5/*cs1*/, "", Pubfunc.getNodeAttr(pc, "c1", 0));
                oxrpfm.SetInt(6/*rs2*/, "", Pubfunc.getNodeAttr(pc, "r2", 0));
                oxrpfm.SetInt(7/*cs2*/, "", Pubfunc.getNodeAttr(pc, "c2", 0));
                oxrpfm.SetText(8/*rn1*/, "", Pubfunc.getNodeAttr(pa, "r1", ""));
                oxrpfm.SetText(9/*cn1*/, "", Pubfunc.getNodeAttr(pa, "c1", ""));
                oxrpfm.SetText(10/*rn2*/, "", Pubfunc.getNodeAttr(pa, "r2", ""));
                oxrpfm.SetText(11/*cn2*/, "", Pubfunc.getNodeAttr(pa, "c2", ""));
                oxrpfm.SetInt(12/*i*/, "", Pubfunc.getNodeAttr(pc, "i", 0));
                oxrpfm.SetText(13/*txt_pa*/, "", pa.InnerText);
              }
            }
          }
        }
      }
      string sql = "insert into wc_fcs(kk,id,sh,r,c,xl)values(?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
      sql = "insert into wc_fcs_fc(kk,id,i,type,op,xl,stopIfTrue,t,top)values(?,?,?,?,?,?,?,?,?)";
      if (oxrsfc.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrsfc);
      }
      sql = "insert into wc_fm(kk,id,t,sh,i,txt,txt1,r,c,deep)values(?,?,?,?,?,?,?,?,?,?)";
      if (oxrsfm.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrsfm);
      }
      sql = "insert into wc_fm_pa(kk,id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxrpfm.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrpfm);
      }
    }

    /// <summary>
    /// Inserts one wc_ifsts row per st node, taking each column from the st attribute of the same
    /// name, with the defaults given to getNodeAttr where an attribute is absent.
    /// </summary>
    private static void LoadWebContent_ifsts(XmlNodeList ifsts, string kk)
    {
      if (ifsts == null || ifsts.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams(); //指标集
      for (int i = 0; i < ifsts.Count; i++)
      {
        XmlElement ifst = (XmlElement)ifsts.Item(i);
        oxrs.SetText(0/*kk*/, "", kk);
        oxrs.SetInt(1/*id*/, "", Pubfunc.getNodeAttr(ifst, "id", 0));
        oxrs.SetText(2/*nf*/, "", Pubfunc.getNodeAttr(ifst, "nf", ""));
        oxrs.SetText(3/*nfl*/, "", Pubfunc.getNodeAttr(ifst, "nfl", ""));
        oxrs.SetInt(4/*t*/, "", Pubfunc.getNodeAttr(ifst, "t", 0));
        oxrs.SetText(5/*flds*/, "", Pubfunc.getNodeAttr(ifst, "flds", ""));
        oxrs.SetInt(6/*d*/, "", Pubfunc.getNodeAttr(ifst, "d", 0));
        oxrs.SetInt(7/*c*/, "", Pubfunc.getNodeAttr(ifst, "c", 0));
        oxrs.SetText(8/*m*/, "", Pubfunc.getNodeAttr(ifst, "m", ""));
        oxrs.SetText(9/*s*/, "", Pubfunc.getNodeAttr(ifst, "s", ""));
      }
      string sql = "insert into wc_ifsts(kk,id,nf,nfl,t,flds,d,c,m,s)values(?,?,?,?,?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
    }

    /// <summary>
    /// Inserts one wc_dvs row per dvs node. The id and position come from its rng's top-left cell,
    /// and the rule settings from the dv attributes. The validation formulas are loaded separately
    /// by LoadWebContent2DB.
    /// </summary>
    private static void LoadWebContent_dvs(XmlNodeList dvsList, string kk)
    {
      if (dvsList == null || dvsList.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams(); //数据验证
      for (int i = 0; i < dvsList.Count; i++)
      {
        XmlElement dvs = (XmlElement)dvsList.Item(i);
        XmlNode dv = dvs.SelectSingleNode("dv");
        XmlNode rng = dvs.SelectSingleNode("rng");
        string id = joinId(Pubfunc.getNodeAttr(rng, "sh", 0), Pubfunc.getNodeAttr(rng, "r1", 0), Pubfunc.getNodeAttr(rng, "c1", 0));
        oxr.SetText(0/*kk*/, "", kk);
        oxr.SetText(1/*id*/, "", id);
        oxr.SetInt(2/*sh*/, "", Pubfunc.getNodeAttr(rng, "sh", 0));
        oxr.SetInt(3/*r*/, "", Pubfunc.getNodeAttr(rng, "r1", 0));
        oxr.SetInt(4/*c*/, "", Pubfunc.getNodeAttr(rng, "c1", 0));
        oxr.SetInt(5/*t*/, "", Pubfunc.getNodeAttr(dv, "t", 0));
        oxr.SetInt(6/*op*/, "", Pubfunc.getNodeAttr(dv, "op", 0));
        oxr.SetText(7/*it*/, "", Pubfunc.getNodeAttr(dv, "it", ""));
        oxr.SetText(8/*im*/, "", Pubfunc.getNodeAttr(dv, "im", ""));
        oxr.SetInt(9/*as*/, "", Pubfunc.getNodeAttr(dv, "as", 0));
        oxr.SetText(10/*et*/, "", Pubfunc.getNodeAttr(dv, "et", ""));
        oxr.SetText(11/*em*/, "", Pubfunc.getNodeAttr(dv, "em", ""));
        oxr.SetText(12/*ib*/, "", Pubfunc.getNodeAttr(dv, "ib", ""));
        oxr.SetText(13/*si*/, "", Pubfunc.getNodeAttr(dv, "si", ""));
        oxr.SetText(14/*se*/, "", Pubfunc.getNodeAttr(dv, "se", ""));
        oxr.SetText(15/*ime*/, "", Pubfunc.getNodeAttr(dv, "ime", ""));
      }
      string sql = "insert into wc_dvs(kk,id,sh,r,c,t,op,it,im,[as],et,em,ib,si,se,ime)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxr.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxr);
      }
    }

    /// <summary>
    /// Builds the 'sh-r-c' id used as the key in every wc_ table; for example, sheet 1, row 5,
    /// column 3 gives 1-5-3. The SQL in MoveFsByRow, MoveFsByCol, MoveDv and MoveFcs builds the
    /// same text with ||, so both formats must stay identical or moved rows stop matching their
    /// lookups.
    /// </summary>
    private static string joinId(int sh, int r, int c)
    {
      return sh + "-" + r + "-" + c;
    }

    /// <summary>
    /// 文本放入SQL字符串前转义单引号
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string EscapeSql(string value)
    {
      // Doubles each single quote so the value can sit inside a '...' literal, e.g. a'b becomes
      // a''b. Null stays null.
      return value == null ? null : value.Replace("'", "''");
    }
    #endregion

    /// <summary>
    /// 数据相关函数
    /// </summary>
    /// <param name="dba"></param>
    /// <param name="kk"></param>
    /// <param name="sh"></param>
    /// <param name="r1"></param>
    /// <param name="c1"></param>
    /// <param name="r2"></param>
    /// <param name="c2"></param>


    internal static void GetParmasRng_fs(CLDBCommon.IDBAccessor dba, string kk, int sh, ref int r1, ref int c1, ref int r2, ref int c2)
    {
      // Returns the smallest start and largest end over all t=0 references on sheet sh: the
      // bounding box of every cell that table formulas there read. All four outputs start at 0 in
      // case no row is read.
      r1 = 0;
      c1 = 0;
      r2 = 0;
      c2 = 0;
      string sql = "select min(r1_pc),min(c1_pc),max(r2_pc),max(c2_pc) from wc_fm_pa where kk=? and sh_pc=? and t=0";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);
      oxr.SetInt(1, "", sh);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        if (!rs.eof)
        {
          r1 = rs.get_fieldsInt(0);
          c1 = rs.get_fieldsInt(1);
          r2 = rs.get_fieldsInt(2);
          c2 = rs.get_fieldsInt(3);
        }
      }
    }

    /// <summary>
    /// 计算范围
    /// </summary>
    /// <param name="dba"></param>
    /// <param name="kk"></param>
    /// <param name="sh"></param>
    /// <param name="rn"></param>
    /// <param name="cn"></param>
    internal static void GetParmasRng_fcs(CLDBCommon.IDBAccessor dba, string kk, int sh, ref int rn, ref int cn)
    {
      // Gives the largest row and column reached by conditional-format formula references (t 3 and
      // 4) on sheet sh. An aggregate query returns one row even when nothing matches, with NULL
      // values, so eof alone cannot detect the empty case. The text check leaves rn and cn at 0 in
      // that case.
      rn = 0;
      cn = 0;
      string sql = "select max(r2_pc),max(c2_pc) from wc_fm_pa where kk=? and sh_pc=? and t in (3,4)";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);
      oxr.SetInt(1, "", sh);//2020-04-17 当sheet上没有公式时，运行出现参数错误，处理如下
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        if (!rs.eof && rs.fields_Item(0) != null && !string.IsNullOrEmpty(rs.get_fieldsText(0)))
        {
          rn = rs.get_fieldsInt(0);
          cn = rs.get_fieldsInt(1);
        }
      }
    }

    /// <summary>
    /// 取不含引用单元格的公式
    /// </summary>
    /// <param name="kk"></param>
    /// <returns></returns>
    internal static Dictionary<string, ESWebFormula> GetFs_NotExistsPc(CLDBCommon.IDBAccessor dba, string kk)
    {
      // Returns table formulas (t=0) that have no reference rows at all. The subquery matches on
      // id, kk and t, so references stored under another t do not count. The recordset is disposed
      // only after Rs2ESWebFormulas has read it fully.
      string sql = "select id,t,sh,r,c,deep,txt,txt1,i from wc_fm where kk=? and t=0";
      sql += " and not exists (select 1 from wc_fm_pa where wc_fm_pa.id = wc_fm.id and wc_fm_pa.kk = wc_fm.kk and wc_fm_pa.t = wc_fm.t)";

      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        return Rs2ESWebFormulas(rs);
      }
    }

    /// <summary>
    /// Loads every table formula of kk with its references. The first query fills the dictionary by
    /// id. The second, ordered by id and i, appends each reference to its formula in i order and
    /// skips references whose id has no formula.
    /// </summary>
    internal static ESWebAllFormula GetAllFormula(CLDBCommon.IDBAccessor dba, string kk)
    {
      Dictionary<string, ESWebFormula> allFormulas = new Dictionary<string, ESWebFormula>();

      string sql = "select id,t,sh,txt,txt1,r,c,deep,i";
      sql += " from wc_fm";
      sql += " where kk=? and t=0";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        allFormulas = Rs2ESWebFormulas(rs);
      }

      sql = "select id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa";
      sql += " from wc_fm_pa";
      sql += " where kk=? and t=0";
      sql += " order by id,i";
      oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        Rs2ESWebFormulaPa(rs, ref allFormulas);
      }
      return new ESWebAllFormula(allFormulas);
    }

    /// <summary>
    /// Reads the formula of one cell and kind t, or returns null when there is none. References are
    /// loaded only when the formula exists, and they come in i order.
    /// </summary>
    internal static ESWebFormula GetOneFormula(CLDBCommon.IDBAccessor dba, string kk, int sh, int r, int c, int t)
    {
      ESWebFormula formula = new ESWebFormula();

      string sql = "select id,t,sh,i,txt,txt1,r,c,deep";
      sql += " from wc_fm";
      sql += " where kk=? and id=? and t=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      oxr.SetText(1/*id*/, "", joinId(sh, r, c));
      oxr.SetInt(2/*t*/, "", t);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        formula = Rs2ESWebFormula(rs);
      }
      if (formula == null)
      {
        return null;
      }

      sql = "select id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa";
      sql += " from wc_fm_pa";
      sql += " where kk=? and id=? and t=?";
      sql += " order by id,i";
      oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      oxr.SetText(1/*id*/, "", joinId(sh, r, c));
      oxr.SetInt(2/*t*/, "", t);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        Rs2ESWebFormulaPa(rs, ref formula);
      }
      return formula;
    }

    /// <summary>
    /// Returns kk's formulas as a list. They can be narrowed by a raw t list such as "1,2" and by
    /// sh, r and c, where 0 means no filter, so row or column 0 cannot be selected. The reference
    /// query applies only kk and t; Rs2FsPa then keeps the rows whose id is in the list.
    /// </summary>
    private static List<ESWebFormula> GetAllFs(CLDBCommon.IDBAccessor dba, string kk, string t = "", int sh = 0, int r = 0, int c = 0)
    {
      List<ESWebFormula> list = new List<ESWebFormula>();

      string sql = "select id,t,sh,i,txt,txt1,r,c,deep";
      sql += " from wc_fm";
      sql += " where kk=?";
      if (!string.IsNullOrEmpty(t))
      {
        // t is pasted into the SQL as is. The callers in this file pass "1,2", "3,4" or an empty
        // string.
        sql += " and t in (" + t + ")";
      }
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      // idx tracks the next parameter slot, so the bound values line up with the ? marks appended
      // in the same order.
      int idx = 1;
      if (sh != 0)
      {
        sql += " and sh=?";
        oxr.SetInt(idx, "", sh);
        idx++;
      }
      if (r != 0)
      {
        sql += " and r=?";
        oxr.SetInt(idx, "", r);
        idx++;
      }
      if (c != 0)
      {
        sql += " and c=?";
        oxr.SetInt(idx, "", c);
        idx++;
      }
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        list = Rs2Fs(rs);
      }

      sql = "select id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa";
      sql += " from wc_fm_pa";
      sql += " where kk=?";
      if (!string.IsNullOrEmpty(t))
      {
        sql += " and t in (" + t + ")";
      }
      sql += " order by id,i";
      oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", kk);
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        Rs2FsPa(rs, ref list);
      }
      return list;
    }

    /// <summary>
    /// Returns table formulas whose txt contains func anywhere, through LIKE '%func%'. Any % or _
    /// inside func also acts as a LIKE wildcard. References are not loaded.
    /// </summary>
    internal static Dictionary<string, ESWebFormula> GetFsByFunc(CLDBCommon.IDBAccessor dba, string kk, string func)
    {
      string sql = "select id,t,sh,r,c,deep,txt,txt1,i from wc_fm where kk=? and t=0 and txt like ?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);
      oxr.SetText(1, "", "%" + func + "%");
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        return Rs2ESWebFormulas(rs);
      }
    }

    /// <summary>
    /// Sets the accessor, then replaces the given formulas. It begins no transaction of its own, so
    /// whether the deletes and inserts commit together depends on the caller.
    /// </summary>
    internal static void InsertFormula(CLDBCommon.IDBAccessor dba, string kk, List<ESWebFormula> fms)
    {
      m_oDba = dba;
      LoadWebContent_fm(fms, kk);
    }

    /// <summary>
    /// Returns the open recordset of the listed wc_dvs columns. The caller owns it and has to
    /// dispose it, as the readers in this file do with using.
    /// </summary>
    internal static CLDBCommon.IESRecordset GetAllDvsRs(CLDBCommon.IDBAccessor dba, string kk)
    {
      string sql = " select id,t,si,it,im,ime from wc_dvs where kk=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);

      return dba.ExecQuery(sql, oxr);

    }

    /// <summary>
    /// Loads kk's data validations keyed by id, optionally narrowed by sh, r and c (0 means no
    /// filter). With getFs, all t=1 and t=2 formulas of kk are read, and each one whose id matches
    /// a loaded validation is set as fm1 (t=1) or fm2 (t=2). An empty result returns before that
    /// second read.
    /// </summary>
    internal static Dictionary<string, ESWebDv> GetAllDvs(CLDBCommon.IDBAccessor dba, string kk, int sh = 0, int r = 0, int c = 0, bool getFs = true)
    {
      string sql = "select id,sh,r,c,t,si,it,im,ime,[as],et,em,ib,si,se,op from wc_dvs where kk=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);

      int idx = 1;
      if (sh != 0)
      {
        sql += " and sh=?";
        oxr.SetInt(idx, "", sh);
        idx++;
      }
      if (r != 0)
      {
        sql += " and r=?";
        oxr.SetInt(idx, "", r);
        idx++;
      }

      if (c != 0)
      {
        sql += " and c=?";
        oxr.SetInt(idx, "", c);
        idx++;
      }

      Dictionary<string, ESWebDv> dvs;
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        dvs = Rs2ESWebDvs(rs);
      }
      if (dvs.Count == 0)
      {
        return dvs;
      }
      if (getFs)
      {
        // All validation formulas of kk are read whatever the sh, r and c filters were. Those
        // whose id has no validation in dvs are ignored.
        List<ESWebFormula> fms = GetAllFs(dba, kk, "1,2");
        foreach (ESWebFormula fm in fms)
        {
          if (dvs.ContainsKey(fm.id))
          {
            ESWebDv dv = dvs[fm.id];
            if (fm.t == 1)
            {
              dv.fm1 = fm;
            }
            else
            {
              dv.fm2 = fm;
            }
          }
        }
      }
      return dvs;
    }

    /// <summary>
    /// Reads one validation by cell, or returns null. It then fills fm1 and fm2 with GetOneFormula
    /// for t 1 and 2; either may be null.
    /// </summary>
    internal static ESWebDv GetOneDvs(CLDBCommon.IDBAccessor dba, string kk, int sh, int r, int c)
    {
      string sql = "select id,sh,r,c,t,si,it,im,ime,[as],et,em,ib,si,se,op from wc_dvs where kk=? and id=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);
      oxr.SetText(1, "", joinId(sh, r, c));

      ESWebDv dv;
      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        dv = Rs2ESWebDv(rs);
      }
      if (dv == null)
      {
        return null;
      }
      dv.fm1 = GetOneFormula(dba, kk, sh, r, c, 1);
      dv.fm2 = GetOneFormula(dba, kk, sh, r, c, 2);
      return dv;
    }

    /// <summary>
    /// Loads conditional formats the way GetAllDvs loads validations. Ranges are keyed by id, then
    /// every rule of kk is appended in i order to its range, so a range's fcs list follows i. With
    /// getFs, each t=3 or t=4 formula goes to the first rule of its range with the same i, as fm1
    /// for t=3 and fm2 for t=4.
    /// </summary>
    internal static Dictionary<string, ESWebFmtCond> GetAllFcs(CLDBCommon.IDBAccessor dba, string kk, int sh = 0, int r = 0, int c = 0, bool getFs = true)
    {
      Dictionary<string, ESWebFmtCond> fcs;
      string sql = "select id,sh,r,c,xl from wc_fcs where kk=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);

      int idx = 1;
      if (sh != 0)
      {
        sql += " and sh=?";
        oxr.SetInt(idx, "", sh);
        idx++;
      }
      if (r != 0)
      {
        sql += " and r=?";
        oxr.SetInt(idx, "", r);
        idx++;
      }

      if (c != 0)
      {
        sql += " and c=?";
        oxr.SetInt(idx, "", c);
        idx++;
      }

      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        fcs = Rs2ESWebFcs(rs);
      }
      if (fcs.Count == 0)
      {
        return fcs;
      }
      // Rules are read for the whole kk, not just the filtered ranges. Rules whose id is not in
      // fcs are skipped.
      sql = "select id,i,type,op,xl,stopIfTrue,t,top from wc_fcs_fc where kk=? order by i";
      oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);

      using (CLDBCommon.IESRecordset rs = dba.ExecQuery(sql, oxr))
      {
        while (!rs.eof)
        {
          ESWebFmtCondItem item = Rs2ESWebFcsItem(rs);
          if (item != null && fcs.ContainsKey(item.id))
          {
            fcs[item.id].fcs.Add(item);
          }
          rs.MoveNext();
        }
      }
      if (getFs)
      {
        // A formula is attached only if its range loaded rules. A formula whose i matches no rule
        // is not kept.
        List<ESWebFormula> fms = GetAllFs(dba, kk, "3,4");
        foreach (ESWebFormula fm in fms)
        {
          if (fcs.ContainsKey(fm.id))
          {
            ESWebFmtCond fc = fcs[fm.id];
            if (fc.fcs.Count != 0)
            {
              foreach (ESWebFmtCondItem item in fc.fcs)
              {
                if (item.i != fm.i)
                {
                  continue;
                }
                //fm.t=3表示正文公式，=4表示条件格式公式
                if (fm.t == 3)
                {
                  item.fm1 = fm;
                }
                else
                {
                  item.fm2 = fm;
                }
                break;
              }
            }
          }
        }
      }
      return fcs;
    }

    /// <summary>
    /// Returns the open recordset of kk's wc_ifsts rows. The caller has to dispose it.
    /// </summary>
    internal static CLDBCommon.IESRecordset GetIfsts(CLDBCommon.IDBAccessor dba, string kk)
    {
      string sql = "select id,nf,nfl,t,flds,d,c,m,s from wc_ifsts where kk=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0, "", kk);

      return dba.ExecQuery(sql, oxr);
    }


    /// <summary>
    /// 插入行，是指定行r之后插入n行（n为负数时删除）
    /// </summary>
    /// <param name="sh"></param>
    /// <param name="r"></param>
    /// <param name="n"></param>
    private static void MoveFsByRow(int sh, int r, int n)
    {
      // Moves database rows for an insert (n>0) or delete (n<0) of rows after row r on sheet sh.
      // Each reference row is first relabelled to its formula's new id, then the wc_fm ids and
      // rows move. Next, reference bounds are stretched, cut or shifted. Last, the text columns of
      // references not marked with 0, + or - are resynced with the numbers. Formulas in deleted
      // rows must already be gone, which ExpandTable0_formula ensures by calling DeleteFs first.
      string sql = string.Format("select sh || '-' || (r+{0}) || '-' || c as newId,id as oldId from wc_fm where r>{1} and sh={2} and kk='{3}'", n, r, sh, EscapeSql(m_sKK));
      using (CLDBCommon.IESRecordset rs = m_oDba.ExecQuery(sql))
      {
        if (!rs.eof)
        {
          // flag=1 marks reference rows already relabelled, so that a later old id equal to an
          // earlier new id does not catch them again. Example: inserting 1 row after row 5 moves
          // 1-6-2 to 1-7-2 and 1-7-2 to 1-8-2. If 1-6-2 is handled first, the rows just renamed to
          // 1-7-2 would otherwise be renamed once more. The flags are reset to 0 afterwards.
          sql = "update wc_fm_pa set id='{0}',flag=1 where id='{1}' and kk='{2}' and (flag is null or flag=0)";
          while (!rs.eof)
          {
            string sqlEx = string.Format(sql, EscapeSql(rs.get_fieldsText("newId")), EscapeSql(rs.get_fieldsText("oldId")), EscapeSql(m_sKK));
            m_oDba.ExecSql(ref sqlEx);
            rs.MoveNext();
          }
          sql = string.Format("update wc_fm_pa set flag=0 where kk='{0}' and flag=1", EscapeSql(m_sKK));
          m_oDba.ExecSql(ref sql);
        }
      }

      //先调整下面数据宽度
      sql = string.Format("update wc_fm set id=sh || '-' || (r+{0}) || '-' || c,r=r+{0} where r>{1} and sh={2} and kk='{3}'", n, r, sh, EscapeSql(m_sKK));
      // wc_fm id and r change in one statement, so they stay consistent. This runs after the
      // relabelling above, because that step reads the old ids from wc_fm.
      m_oDba.ExecSql(ref sql);


      string sql1 = "";
      if (n > 0)
      {//插入步进为整数
       //如果插入在公式的pc中间，则改变pc的范围
        sql1 = "update wc_fm_pa set r1_pc=r1_pc+{0} where sh_pc={1} and kk='{2}' and r1_pc>{3}";
        // On insert, references starting below row r shift down by n. A range ending below r
        // stretches by n at its end, as does a multi-row range ending exactly at r whose formula
        // is not on row r. Example: r=5, n=2: 6..8 becomes 8..10, and 3..5 becomes 3..7 unless its
        // formula sits on row 5.
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r);
        m_oDba.ExecSql(ref sql);
        sql1 = "update wc_fm_pa set r2_pc=r2_pc+{0} where sh_pc={1} and kk='{2}' and (r2_pc>{3} or (r1_pc<>r2_pc and r2_pc={3} and id not like '{1}-{3}-%'))";
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r);
        m_oDba.ExecSql(ref sql);

        //pa引用的单元格在这一行或上一行，移动相对单元格引用的位置
        sql1 = "update wc_fm_pa set r1_pc=r1_pc+{0},r2_pc=r2_pc+{0} where sh_pc={1} and kk='{2}' and r1_pc<={3} and r1_pc = r2_pc and r1_pc - r1_pa >{3} and r1_pa ='-1'";
        // A single-row reference on row r whose r1_pa is '-1' also moves by n. With r1_pa of -1,
        // r1_pc - r1_pa > r means r1_pc >= r, and together with r1_pc <= r that is exactly row r.
        // SQLite converts the text r1_pa to a number for the subtraction.
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r);
        m_oDba.ExecSql(ref sql);
      }
      else
      {
        // Deleting: rows `r+1` through `r-n` go away. For example, with r=5 and n=-2, rows 6 and 7
        // are removed.
        //pa引用的单元格在这一行或上一行，移动相对单元格引用的位置
        sql1 = "update wc_fm_pa set r1_pc=r1_pc+{0},r2_pc=r2_pc+{0} where sh_pc={1} and kk='{2}' and r1_pc<={3} and r1_pc - r1_pa >{3} and r1_pa<>0";
        // On delete, {3} is r-n, the last deleted row. A reference starting at or before that row,
        // whose start minus its numeric r1_pa lies past it and whose r1_pa is not zero, moves up
        // by -n. Example: r=5, n=-2, last deleted row 7: a one-row reference at row 7 with r1_pa
        // '-1' gives 7+1=8>7 and moves to 5.
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r + -n);
        m_oDba.ExecSql(ref sql);

        sql1 = "update wc_fm_pa set r1_pc=r1_pc-(r1_pc-{0}),r2_pc=r2_pc+{1} where sh_pc={2} and kk='{3}' and r1_pc>{4} and r1_pc<={5} and r2_pc>{5}";
        // A range starting inside the deleted block and ending after it keeps its surviving rows
        // and now starts at r+1. Example: r=5, n=-2 (rows 6 and 7 deleted): 7..10 becomes 6..8.
        sql = string.Format(sql1, r + 1, n, sh, EscapeSql(m_sKK), r, r + -n);
        m_oDba.ExecSql(ref sql);

        sql1 = "update wc_fm_pa set r2_pc=r2_pc-(r2_pc-{0}) where sh_pc={1} and kk='{2}' and r1_pc<={3} and r2_pc>{3} and r2_pc<{4}";
        // A range starting at or before r and ending inside the block is cut to end at r, so 3..6
        // becomes 3..5. The bound is strict, so an end on the last deleted row is left to the next
        // statement.
        sql = string.Format(sql1, r, sh, EscapeSql(m_sKK), r, r + -n);
        m_oDba.ExecSql(ref sql);

        sql1 = "update wc_fm_pa set r2_pc=r2_pc+{0} where sh_pc={1} and kk='{2}' and r1_pc<={3} and r2_pc>{3} and r2_pc>={4}";
        // A range running from at or before r to at or past the last deleted row shrinks by -n:
        // 3..7 becomes 3..5 and 3..10 becomes 3..8.
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r, r + -n);
        m_oDba.ExecSql(ref sql);

        // References starting after row `r-n` move up by -n, last, so that none of the updates
        // above takes a moved one for a reference into the deleted block.
        sql1 = "update wc_fm_pa set r1_pc=r1_pc+{0},r2_pc=r2_pc+{0} where sh_pc={1} and kk='{2}' and r1_pc>{3}";
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), r + -n);
        m_oDba.ExecSql(ref sql);
      }

      // References whose r1_pa text does not start with 0, + or - get r1_pa rewritten to the new
      // r1_pc. r2_pa is treated the same way but an empty or null r2_pa is left alone, so a
      // one-cell reference gains no end. This runs over every sheet of kk, not only sh.
      sql1 = "update wc_fm_pa set r1_pa=r1_pc where kk='{0}' and not (r1_pa like '0%' or r1_pa like '+%' or r1_pa like '-%')";
      sql = string.Format(sql1, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);
      sql1 = "update wc_fm_pa set r2_pa=r2_pc where kk='{0}' and not (r2_pa like '0%' or r2_pa like '+%' or r2_pa like '-%' or r2_pa is null or r2_pa = '')";
      sql = string.Format(sql1, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);
    }

    /// <summary>
    /// Column counterpart of MoveFsByRow: relabel references, move wc_fm ids and c, adjust c1_pc
    /// and c2_pc, then resync c1_pa and c2_pa. On insert only two rules apply. Starts after c shift
    /// by n. Ends after c, and multi-column ranges ending at c, stretch by n.
    /// </summary>
    private static void MoveFsByCol(int sh, int c, int n)
    {
      string sql = string.Format("select sh || '-' || r || '-' || (c+{0}) as newId,id as oldId from wc_fm where c>{1} and sh={2} and kk='{3}'", n, c, sh, EscapeSql(m_sKK));
      using (CLDBCommon.IESRecordset rs = m_oDba.ExecQuery(sql))
      {
        if (!rs.eof)
        {
          // Same relabel-and-flag pass as in MoveFsByRow, with new ids built from the shifted
          // column.
          sql = "update wc_fm_pa set id='{0}',flag=1 where id='{1}' and kk='{2}' and (flag is null or flag=0)";
          while (!rs.eof)
          {
            string sqlEx = string.Format(sql, EscapeSql(rs.get_fieldsText("newId")), EscapeSql(rs.get_fieldsText("oldId")), EscapeSql(m_sKK));
            m_oDba.ExecSql(ref sqlEx);
            rs.MoveNext();
          }
          sql = string.Format("update wc_fm_pa set flag=0 where kk='{0}' and flag=1", EscapeSql(m_sKK));
          m_oDba.ExecSql(ref sql);
        }
      }

      //先调整下面数据宽度
      sql = string.Format("update wc_fm set id=sh || '-' || r || '-' || (c+{0}),c=c+{0} where c>{1} and sh={2} and kk='{3}'", n, c, sh, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);

      string sql1 = "";
      if (n > 0)
      {//插入步进为整数
       //如果插入在公式的pc中间，则改变pc的范围
        sql1 = "update wc_fm_pa set c1_pc=c1_pc+{0} where sh_pc={1} and kk='{2}' and c1_pc>{3}";
        // Example: c=3, n=2: 4..5 becomes 6..7, 2..3 becomes 2..5, and a one-column reference at
        // column 3 stays in place.
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), c);
        m_oDba.ExecSql(ref sql);
        sql1 = "update wc_fm_pa set c2_pc=c2_pc+{0} where sh_pc={1} and kk='{2}' and (c2_pc>{3} or (c1_pc<>c2_pc and c2_pc={3}))";
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), c);
        m_oDba.ExecSql(ref sql);

      }
      else
      {
        sql1 = "update wc_fm_pa set c1_pc=c1_pc-(c1_pc-{0}),c2_pc=c2_pc+{1} where sh_pc={2} and kk='{3}' and c1_pc>{4} and c1_pc<={5} and c2_pc>{5}";
        // On delete, a range starting inside the deleted block (c+1..c-n) and ending after it now
        // starts at c+1 and loses -n at its end. With c=3 and n=-2, 5..8 becomes 4..6.
        sql = string.Format(sql1, c + 1, n, sh, EscapeSql(m_sKK), c, c + -n);
        m_oDba.ExecSql(ref sql);

        // A range that ends inside the deleted block is cut back to end at `c`, the last column kept.
        // With c=3 and n=-2, columns 2..4 become 2..3.
        sql1 = "update wc_fm_pa set c2_pc=c2_pc-(c2_pc-{0}) where sh_pc={1} and kk='{2}' and c1_pc<={3} and c2_pc>{3} and c2_pc<{4}";
        sql = string.Format(sql1, c, sh, EscapeSql(m_sKK), c, c + -n);
        m_oDba.ExecSql(ref sql);

        // A range that straddles the whole deleted block shrinks by the number of columns removed.
        // With c=3 and n=-2, columns 2..6 become 2..4.
        sql1 = "update wc_fm_pa set c2_pc=c2_pc+{0} where sh_pc={1} and kk='{2}' and c1_pc<={3} and c2_pc>{3} and c2_pc>={4}";
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), c, c + -n);
        m_oDba.ExecSql(ref sql);

        // References starting after column `c-n` move left by -n, last, as in MoveFsByRow.
        sql1 = "update wc_fm_pa set c1_pc=c1_pc+{0},c2_pc=c2_pc+{0} where sh_pc={1} and kk='{2}' and c1_pc>{3}";
        sql = string.Format(sql1, n, sh, EscapeSql(m_sKK), c + -n);
        m_oDba.ExecSql(ref sql);
      }

      // As in MoveFsByRow, c1_pa and c2_pa of references not marked with 0, + or - are reset to
      // the new numbers across all of kk.
      sql1 = "update wc_fm_pa set c1_pa=c1_pc where kk='{0}' and not (c1_pa like '0%' or c1_pa like '+%' or c1_pa like '-%')";
      sql = string.Format(sql1, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);
      sql1 = "update wc_fm_pa set c2_pa=c2_pc where kk='{0}' and not (c2_pa like '0%' or c2_pa like '+%' or c2_pa like '-%' or c2_pa is null or c2_pa = '')";
      sql = string.Format(sql1, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);
    }

    /// <summary>
    /// Fills newly inserted lines by copying every formula of the base row (insertAt "r") or base
    /// column to each of the n new ones, whatever its t. It runs after MoveFsByRow or MoveFsByCol,
    /// so the base line has not moved and the lines baserc+1..baserc+n are empty. Example:
    /// baserc=5, n=2: the formula at 1-5-3 is copied to 1-6-3 and 1-7-3.
    /// </summary>
    private static void CopyFs(int sh, int baserc, int n, string insertAt)
    {
      int r, c;
      if (insertAt == "r")
      {
        r = baserc;
        c = 0;
      }
      else
      {
        r = 0;
        c = baserc;
      }
      // Passing 0 for the other axis makes GetAllFs skip that filter, so the whole row or column
      // is read.
      List<ESWebFormula> list = GetAllFs(m_oDba, m_sKK, "", sh, r, c);
      if (list == null || list.Count == 0)
      {
        return;
      }
      List<ESWebFormula> newList = new List<ESWebFormula>();
      for (int i = 0; i < n; i++)
      {
        ESWebFormula newFm;
        foreach (ESWebFormula fm in list)
        {
          newFm = Util.Clone<ESWebFormula>(fm);
          if (insertAt == "r")
          {
            newFm.r = newFm.r + (i + 1);
          }
          else
          {
            newFm.c = newFm.c + (i + 1);
          }
          newFm.id = joinId(newFm.sh, newFm.r, newFm.c);
          foreach (ESWebFormulaPa pa in newFm.pas)
          {
            pa.id = newFm.id;
            if (insertAt == "r")
            {
              // Only bounds whose text is 0 or starts with + or - move with the copy; the others
              // keep pointing at the same cell. Example: the second new row (i=1) adds 2, so a
              // moving r1_pc of 4 becomes 6 while a fixed one stays 4. If only the start moves
              // past the end, the end is raised to match it.
              if (pa.r1_pa == "0" || pa.r1_pa.StartsWith("+") || pa.r1_pa.StartsWith("-"))
              {
                pa.r1_pc = pa.r1_pc + (i + 1);
              }
              if (pa.r2_pa == "0" || pa.r2_pa.StartsWith("+") || pa.r2_pa.StartsWith("-"))
              {
                pa.r2_pc = pa.r2_pc + (i + 1);
              }
              if (pa.r2_pc < pa.r1_pc)
              {
                pa.r2_pc = pa.r1_pc;
              }
            }
            else
            {
              if (pa.c1_pa == "0" || pa.c1_pa.StartsWith("+") || pa.c1_pa.StartsWith("-"))
              {
                pa.c1_pc = pa.c1_pc + (i + 1);
              }
              if (pa.c2_pa == "0" || pa.c2_pa.StartsWith("+") || pa.c2_pa.StartsWith("-"))
              {
                pa.c2_pc = pa.c2_pc + (i + 1);
              }
              if (pa.c2_pc < pa.c1_pc)
              {
                pa.c2_pc = pa.c1_pc;
              }
            }
          }
          newList.Add(newFm);
        }
      }
      // Formula2Db inserts without deleting first, which relies on the target cells having been
      // emptied by the move.
      Formula2Db(newList);
    }

    /// <summary>
    /// Removes formulas of every t whose cell lies in baserc+1..baserc+n along insertAt. References
    /// go first, because they are found through wc_fm, then the formulas themselves. Example:
    /// baserc=5 and n=2 remove rows 6 and 7.
    /// </summary>
    private static void DeleteFs(int sh, string insertAt, int baserc, int n)
    {
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", m_sKK);
      oxr.SetInt(1/*sh*/, "", sh);
      oxr.SetInt(2/*r1*/, "", baserc);
      oxr.SetInt(3/*r2*/, "", baserc + n);

      string sql = "delete from wc_fm_pa where kk=?";
      sql += " and exists (select 1 from wc_fm where wc_fm_pa.id = wc_fm.id and wc_fm_pa.kk = wc_fm.kk and wc_fm_pa.t = wc_fm.t and wc_fm.sh=?";
      if (insertAt == "r")
      {
        sql += " and wc_fm.r>? and wc_fm.r<=?";
      }
      else
      {
        sql += " and wc_fm.c>? and wc_fm.c<=?";
      }
      sql += ")";
      m_oDba.ExecSql(ref sql, oxr);

      // The same four parameters serve both statements, since both take kk, sh and the two bounds
      // in that order.
      sql = "delete from wc_fm where kk=? and sh=?";
      if (insertAt == "r")
      {
        sql += " and r>? and r<=?";
      }
      else
      {
        sql += " and c>? and c<=?";
      }
      m_oDba.ExecSql(ref sql, oxr);
    }

    /// <summary>
    /// Shifts every validation after baserc along insertAt by n in one statement, updating id, r
    /// and c together; the other axis gets +0. The validations' formulas are moved separately by
    /// MoveFsByRow or MoveFsByCol, which cover every t.
    /// </summary>
    private static void MoveDv(int sh, int baserc, int n, string insertAt)
    {
      string sqlDV = "update wc_dvs set id=sh || '-' || (r+{0}) || '-' || (c+{1}),r=r+{0},c=c+{1} where {2}>{3} and sh={4} and kk='{5}'";
      int r, c;
      if (insertAt == "r")
      {
        r = n;
        c = 0;
      }
      else
      {
        r = 0;
        c = n;
      }
      sqlDV = string.Format(sqlDV, r, c, insertAt == "r" ? "r" : "c", baserc, sh, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sqlDV);
    }

    /// <summary>
    /// Copies each validation of the base row or column to each of the n inserted lines, as CopyFs
    /// does. Formulas are not loaded here (getFs false), because CopyFs already copies the t=1 and
    /// t=2 rows. Example: baserc=4, n=1: a validation at 1-4-2 is copied to 1-5-2.
    /// </summary>
    private static void CopyDv(int sh, int baserc, int n, string insertAt)
    {
      int r, c;
      if (insertAt == "r")
      {
        r = baserc;
        c = 0;
      }
      else
      {
        r = 0;
        c = baserc;
      }
      Dictionary<string, ESWebDv> dvs = GetAllDvs(m_oDba, m_sKK, sh, r, c, getFs: false);
      if (dvs == null || dvs.Count == 0)
      {
        return;
      }
      List<ESWebDv> newList = new List<ESWebDv>();
      for (int i = 0; i < n; i++)
      {
        ESWebDv newdv;
        foreach (string key in dvs.Keys)
        {
          newdv = Util.Clone<ESWebDv>(dvs[key]);
          if (insertAt == "r")
          {
            newdv.r = newdv.r + (i + 1);
          }
          else
          {
            newdv.c = newdv.c + (i + 1);
          }
          newdv.id = joinId(newdv.sh, newdv.r, newdv.c);
          newList.Add(newdv);
        }
      }
      Dv2Db(newList);
    }

    /// <summary>
    /// Deletes validations whose row or column lies in baserc+1..baserc+n. Their formulas are
    /// removed by DeleteFs.
    /// </summary>
    private static void DeleteDv(int sh, string insertAt, int baserc, int n)
    {
      string sql = "delete from wc_dvs where kk=? and sh=?";
      if (insertAt == "r")
      {
        sql += " and r>? and r<=?";
      }
      else
      {
        sql += " and c>? and c<=?";
      }
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", m_sKK);
      oxr.SetInt(1/*sh*/, "", sh);
      oxr.SetInt(2/*r1*/, "", baserc);
      oxr.SetInt(3/*r2*/, "", baserc + n);
      m_oDba.ExecSql(ref sql, oxr);
    }

    /// <summary>
    /// Moves conditional formats after baserc by n. It first runs the same relabel-and-flag pass as
    /// MoveFsByRow on wc_fcs_fc, then updates wc_fcs ids and positions in one statement. The rules'
    /// formulas in wc_fm are moved by MoveFsByRow or MoveFsByCol.
    /// </summary>
    private static void MoveFcs(int sh, int baserc, int n, string insertAt)
    {
      int r, c;
      if (insertAt == "r")
      {
        r = n;
        c = 0;
      }
      else
      {
        r = 0;
        c = n;
      }
      // Each range after the base yields its old and new id. Rule rows are renamed to the new id
      // and flagged, so a chain of renames touches each of them only once, and the flags are
      // cleared afterwards.
      string sql = string.Format("select sh || '-' || (r+{0}) || '-' || (c+{1}) as newId,id as oldId from wc_fcs where {2}>{3} and sh={4} and kk='{5}'",
        r, c, insertAt == "r" ? "r" : "c", baserc, sh, EscapeSql(m_sKK));
      using (CLDBCommon.IESRecordset rs = m_oDba.ExecQuery(sql))
      {
        if (!rs.eof)
        {
          sql = "update wc_fcs_fc set id='{0}',flag=1 where id='{1}' and kk='{2}' and (flag is null or flag=0)";
          while (!rs.eof)
          {
            string sqlEx = string.Format(sql, EscapeSql(rs.get_fieldsText("newId")), EscapeSql(rs.get_fieldsText("oldId")), EscapeSql(m_sKK));
            m_oDba.ExecSql(ref sqlEx);
            rs.MoveNext();
          }
          sql = string.Format("update wc_fcs_fc set flag=0 where kk='{0}' and flag=1", EscapeSql(m_sKK));
          m_oDba.ExecSql(ref sql);
        }
      }

      //先调整下面数据宽度
      sql = "update wc_fcs set id=sh || '-' || (r+{0}) || '-' || (c+{1}),r=r+{0},c=c+{1} where {2}>{3} and sh={4} and kk='{5}'";
      sql = string.Format(sql, r, c, insertAt == "r" ? "r" : "c", baserc, sh, EscapeSql(m_sKK));
      m_oDba.ExecSql(ref sql);

    }

    /// <summary>
    /// Copies each conditional format of the base line, with its rules, to each inserted line. Rule
    /// ids are set to the new range id, so Fcs2Db writes them under it. Formulas are not loaded
    /// here (getFs false); they come from CopyFs.
    /// </summary>
    private static void CopyFcs(int sh, int baserc, int n, string insertAt)
    {
      int r, c;
      if (insertAt == "r")
      {
        r = baserc;
        c = 0;
      }
      else
      {
        r = 0;
        c = baserc;
      }
      Dictionary<string, ESWebFmtCond> list = GetAllFcs(m_oDba, m_sKK, sh, r, c, getFs: false);
      if (list == null || list.Count == 0)
      {
        return;
      }
      List<ESWebFmtCond> newList = new List<ESWebFmtCond>();
      for (int i = 0; i < n; i++)
      {
        ESWebFmtCond newfcs;
        foreach (string key in list.Keys)
        {
          newfcs = Util.Clone<ESWebFmtCond>(list[key]);
          if (insertAt == "r")
          {
            newfcs.r = newfcs.r + (i + 1);
          }
          else
          {
            newfcs.c = newfcs.c + (i + 1);
          }
          newfcs.id = joinId(newfcs.sh, newfcs.r, newfcs.c);
          foreach (ESWebFmtCondItem item in newfcs.fcs)
          {
            item.id = newfcs.id;
          }
          newList.Add(newfcs);
        }
      }
      Fcs2Db(newList);
    }

    /// <summary>
    /// Deletes conditional-format rules, then ranges, in baserc+1..baserc+n. Rules go first because
    /// they are found through the ranges in wc_fcs.
    /// </summary>
    private static void DeleteFcs(int sh, string insertAt, int baserc, int n)
    {
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      oxr.SetText(0/*kk*/, "", m_sKK);
      oxr.SetInt(1/*sh*/, "", sh);
      oxr.SetInt(2/*r1*/, "", baserc);
      oxr.SetInt(3/*r2*/, "", baserc + n);

      string sql = "delete from wc_fcs_fc where kk=?";
      sql += " and exists (select 1 from wc_fcs where wc_fcs_fc.id = wc_fcs.id and wc_fcs_fc.kk = wc_fcs.kk and wc_fcs.sh=?";
      if (insertAt == "r")
      {
        sql += " and wc_fcs.r>? and wc_fcs.r<=?";
      }
      else
      {
        sql += " and wc_fcs.c>? and wc_fcs.c<=?";
      }
      sql += ")";
      m_oDba.ExecSql(ref sql, oxr);

      sql = "delete from wc_fcs where kk=? and sh=?";
      if (insertAt == "r")
      {
        sql += " and r>? and r<=?";
      }
      else
      {
        sql += " and c>? and c<=?";
      }
      m_oDba.ExecSql(ref sql, oxr);
    }
    /// <summary>
    /// Inserts formulas and their references as given, under m_sKK, keeping fm.i and each pa's own
    /// t. Unlike LoadWebContent_fm it deletes nothing first, so any rows already at the target ids
    /// remain alongside the new ones.
    /// </summary>
    private static void Formula2Db(List<ESWebFormula> fs)
    {
      if (fs == null || fs.Count == 0)
      {
        return;
      }

      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams();
      CLDBCommon.cESParams oxrp = new CLDBCommon.cESParams();
      foreach (ESWebFormula fm in fs)
      {//公式
        oxrs.SetText(0/*kk*/, "", m_sKK);
        oxrs.SetText(1/*id*/, "", fm.id);
        oxrs.SetInt(2/*t*/, "", fm.t);
        oxrs.SetInt(3/*sh*/, "", fm.sh);
        oxrs.SetInt(4/*i*/, "", fm.i);
        oxrs.SetText(5/*txt*/, "", fm.txt);
        oxrs.SetText(6/*txt1*/, "", fm.txt1);
        oxrs.SetInt(7/*r*/, "", fm.r);
        oxrs.SetInt(8/*c*/, "", fm.c);
        oxrs.SetInt(9/*deep*/, "", fm.deep);

        if (fm.pas != null && fm.pas.Count > 0)
        {
          foreach (ESWebFormulaPa pa in fm.pas)
          {
            oxrp.SetText(0, "", m_sKK);
            oxrp.SetText(1, "", fm.id);
            oxrp.SetInt(2/*t*/, "", pa.t);
            oxrp.SetInt(3/*sh*/, "", pa.sh);
            oxrp.SetInt(4/*rs1*/, "", pa.r1_pc);
            oxrp.SetInt(5/*cs1*/, "", pa.c1_pc);
            oxrp.SetInt(6/*rs2*/, "", pa.r2_pc);
            oxrp.SetInt(7/*cs2*/, "", pa.c2_pc);
            oxrp.SetText(8/*rn1*/, "", pa.r1_pa);
            oxrp.SetText(9/*cn1*/, "", pa.c1_pa);
            oxrp.SetText(10/*rn2*/, "", pa.r2_pa);
            oxrp.SetText(11/*cn2*/, "", pa.c2_pa);
            oxrp.SetInt(12/*i*/, "", pa.i);
            oxrp.SetText(13/*txt_pa*/, "", pa.txt);
          }
        }
      }

      string sql = "insert into wc_fm(kk,id,t,sh,i,txt,txt1,r,c,deep)values(?,?,?,?,?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
      sql = "insert into wc_fm_pa(kk,id,t,sh_pc,r1_pc,c1_pc,r2_pc,c2_pc,r1_pa,c1_pa,r2_pa,c2_pa,i,txt_pa)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxrp.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrp);
      }
    }

    /// <summary>
    /// Inserts validations as given under m_sKK with one insert call. Nothing is deleted first.
    /// </summary>
    private static void Dv2Db(List<ESWebDv> dvs)
    {
      if (dvs == null || dvs.Count == 0)
      {
        return;
      }

      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      foreach (ESWebDv dv in dvs)
      {//数据验证参数
        oxr.SetText(0/*kk*/, "", m_sKK);
        oxr.SetText(1/*id*/, "", dv.id);
        oxr.SetInt(2/*sh*/, "", dv.sh);
        oxr.SetInt(3/*r*/, "", dv.r);
        oxr.SetInt(4/*c*/, "", dv.c);
        oxr.SetInt(5/*t*/, "", dv.t);
        oxr.SetInt(6/*op*/, "", dv.op);
        oxr.SetText(7/*it*/, "", dv.it);
        oxr.SetText(8/*im*/, "", dv.im);
        oxr.SetInt(9/*as*/, "", dv.as_);
        oxr.SetText(10/*et*/, "", dv.et);
        oxr.SetText(11/*em*/, "", dv.em);
        oxr.SetText(12/*ib*/, "", dv.ib);
        oxr.SetText(13/*si*/, "", dv.si);
        oxr.SetText(14/*se*/, "", dv.se);
        oxr.SetText(15/*ime*/, "", dv.ime);
      }
      string sql = "insert into wc_dvs(kk,id,sh,r,c,t,op,it,im,[as],et,em,ib,si,se,ime)values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
      if (oxr.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxr);
      }
    }

    /// <summary>
    /// Inserts conditional-format ranges and their rules under m_sKK, each rule under its range's
    /// id. Ranges go in before rules.
    /// </summary>
    private static void Fcs2Db(List<ESWebFmtCond> fcs)
    {
      if (fcs == null || fcs.Count == 0)
      {
        return;
      }
      CLDBCommon.cESParams oxrs = new CLDBCommon.cESParams(); //条件格式
      CLDBCommon.cESParams oxrsfc = new CLDBCommon.cESParams(); //条件格式项目
      foreach (ESWebFmtCond fc in fcs)
      {//条件格式
        oxrs.SetText(0/*kk*/, "", m_sKK);
        oxrs.SetText(1/*id*/, "", fc.id);
        oxrs.SetInt(2/*sh*/, "", fc.sh);
        oxrs.SetInt(3/*r*/, "", fc.r);
        oxrs.SetInt(4/*c*/, "", fc.c);
        oxrs.SetText(5/*xl*/, "", fc.xl);
        foreach (ESWebFmtCondItem item in fc.fcs)
        {//条件格式项目
          oxrsfc.SetText(0/*kk*/, "", m_sKK);
          oxrsfc.SetText(1/*id*/, "", fc.id);
          oxrsfc.SetInt(2/*i*/, "", item.i);
          oxrsfc.SetInt(3/*type*/, "", item.type);
          oxrsfc.SetInt(4/*op*/, "", item.op);
          oxrsfc.SetText(5/*xl*/, "", item.xl);
          oxrsfc.SetInt(6/*stopIfTrue*/, "", item.stopIfTrue);
          oxrsfc.SetText(7/*t*/, "", item.t);
          oxrsfc.SetText(8/*top*/, "", item.top);
        }
      }

      string sql = "insert into wc_fcs(kk,id,sh,r,c,xl)values(?,?,?,?,?,?)";
      if (oxrs.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrs);
      }
      sql = "insert into wc_fcs_fc(kk,id,i,type,op,xl,stopIfTrue,t,top)values(?,?,?,?,?,?,?,?,?)";
      if (oxrsfc.count > 0)
      {
        m_oDba.ExecSql(ref sql, oxrsfc);
      }
    }

    #region 各种转换函数
    /// <summary>
    /// Turns every row of a wc_fm query into a formula, in read order, with 0 or an empty string
    /// for missing columns. Repeated ids are kept, and pas is left for Rs2FsPa to fill.
    /// </summary>
    private static List<ESWebFormula> Rs2Fs(CLDBCommon.IESRecordset rs)
    {
      List<ESWebFormula> formulas = new List<ESWebFormula>();
      while (!rs.eof)
      {
        ESWebFormula fs = new ESWebFormula();
        fs.id = rs.get_fieldsText("id", "");
        fs.t = rs.get_fieldsInt("t", 0);
        fs.i = rs.get_fieldsInt("i", 0);
        fs.txt = rs.get_fieldsText("txt", "");
        fs.txt1 = rs.get_fieldsText("txt1", "");
        fs.sh = rs.get_fieldsInt("sh", 0);
        fs.r = rs.get_fieldsInt("r", 0);
        fs.c = rs.get_fieldsInt("c", 0);
        fs.deep = rs.get_fieldsInt("deep", 0);
        formulas.Add(fs);
        rs.MoveNext();
      }
      return formulas;
    }

    /// <summary>
    /// Appends each reference row to every formula in the list that has the same id, using a linear
    /// scan per row. References with no matching formula are dropped.
    /// </summary>
    private static void Rs2FsPa(CLDBCommon.IESRecordset rs, ref List<ESWebFormula> list)
    {
      while (!rs.eof)
      {
        string id = rs.get_fieldsText("id", "");
        foreach (ESWebFormula fs in list)
        {
          if (fs.id == id)
          {
            ESWebFormulaPa pa = new ESWebFormulaPa();
            pa.id = rs.get_fieldsText("id", "");
            pa.t = rs.get_fieldsInt("t", 0);
            pa.sh = rs.get_fieldsInt("sh_pc", 0);
            pa.r1_pc = rs.get_fieldsInt("r1_pc", 0);
            pa.c1_pc = rs.get_fieldsInt("c1_pc", 0);
            pa.r2_pc = rs.get_fieldsInt("r2_pc", 0);
            pa.c2_pc = rs.get_fieldsInt("c2_pc", 0);
            pa.r1_pa = rs.get_fieldsText("r1_pa", "");
            pa.c1_pa = rs.get_fieldsText("c1_pa", "");
            pa.r2_pa = rs.get_fieldsText("r2_pa", "");
            pa.c2_pa = rs.get_fieldsText("c2_pa", "");
            pa.i = rs.get_fieldsInt("i", 0);
            pa.txt = rs.get_fieldsText("txt_pa", "");
            fs.pas.Add(pa);
          }
        }
        rs.MoveNext();
      }
    }

    /// <summary>
    /// Reads only the current row, and returns null when the recordset is empty.
    /// </summary>
    private static ESWebFormula Rs2ESWebFormula(CLDBCommon.IESRecordset rs)
    {
      if (rs.eof)
      {
        return null;
      }
      ESWebFormula formula = new ESWebFormula()
      {
        id = rs.get_fieldsText("id", ""),
        t = rs.get_fieldsInt("t", 0),
        i = rs.get_fieldsInt("i", 0),
        txt = rs.get_fieldsText("txt", ""),
        txt1 = rs.get_fieldsText("txt1", ""),
        sh = rs.get_fieldsInt("sh", 0),
        r = rs.get_fieldsInt("r", 0),
        c = rs.get_fieldsInt("c", 0),
        deep = rs.get_fieldsInt("deep", 0)
      };
      return formula;
    }

    /// <summary>
    /// Appends every remaining row to f.pas in the order read.
    /// </summary>
    private static void Rs2ESWebFormulaPa(CLDBCommon.IESRecordset rs, ref ESWebFormula f)
    {
      while (!rs.eof)
      {
        ESWebFormulaPa pa = new ESWebFormulaPa();
        pa.id = rs.get_fieldsText("id", "");
        pa.t = rs.get_fieldsInt("t", 0);
        pa.sh = rs.get_fieldsInt("sh_pc", 0);
        pa.r1_pc = rs.get_fieldsInt("r1_pc", 0);
        pa.c1_pc = rs.get_fieldsInt("c1_pc", 0);
        pa.r2_pc = rs.get_fieldsInt("r2_pc", 0);
        pa.c2_pc = rs.get_fieldsInt("c2_pc", 0);
        pa.r1_pa = rs.get_fieldsText("r1_pa", "");
        pa.c1_pa = rs.get_fieldsText("c1_pa", "");
        pa.r2_pa = rs.get_fieldsText("r2_pa", "");
        pa.c2_pa = rs.get_fieldsText("c2_pa", "");
        pa.i = rs.get_fieldsInt("i", 0);
        pa.txt = rs.get_fieldsText("txt_pa", "");
        f.pas.Add(pa);
        rs.MoveNext();
      }
    }

    /// <summary>
    /// Builds a dictionary keyed by id, keeping the first row for each id and skipping later ones.
    /// </summary>
    private static Dictionary<string, ESWebFormula> Rs2ESWebFormulas(CLDBCommon.IESRecordset rs)
    {
      Dictionary<string, ESWebFormula> fms = new Dictionary<string, ESWebFormula>();
      if (rs.eof)
      {
        return fms;
      }
      ESWebFormula f = null;
      while (!rs.eof)
      {
        string id = rs.get_fieldsText("id", "");
        if (!fms.ContainsKey(id))
        {
          f = new ESWebFormula();
          f.id = rs.get_fieldsText("id", "");
          f.t = rs.get_fieldsInt("t", 0);
          f.txt = rs.get_fieldsText("txt", "");
          f.txt1 = rs.get_fieldsText("txt1", "");
          f.i = rs.get_fieldsInt("i", 0);
          f.sh = rs.get_fieldsInt("sh", 0);
          f.r = rs.get_fieldsInt("r", 0);
          f.c = rs.get_fieldsInt("c", 0);
          f.deep = rs.get_fieldsInt("deep", 0);
          fms.Add(id, f);
        }
        rs.MoveNext();
      }
      return fms;
    }

    /// <summary>
    /// Attaches each reference row to its formula by id. Rows whose id is not in formulas are
    /// skipped, and MoveNext is called on both paths so the loop always advances.
    /// </summary>
    private static void Rs2ESWebFormulaPa(CLDBCommon.IESRecordset rs, ref Dictionary<string, ESWebFormula> formulas)
    {
      while (!rs.eof)
      {
        string id = rs.get_fieldsText("id", "");
        if (!formulas.ContainsKey(id))
        {
          rs.MoveNext();
          continue;
        }
        ESWebFormula formula = formulas[id];
        ESWebFormulaPa pa = new ESWebFormulaPa();
        pa.id = rs.get_fieldsText("id", "");
        pa.t = rs.get_fieldsInt("t", 0);
        pa.sh = rs.get_fieldsInt("sh_pc", 0);
        pa.r1_pc = rs.get_fieldsInt("r1_pc", 0);
        pa.c1_pc = rs.get_fieldsInt("c1_pc", 0);
        pa.r2_pc = rs.get_fieldsInt("r2_pc", 0);
        pa.c2_pc = rs.get_fieldsInt("c2_pc", 0);
        pa.r1_pa = rs.get_fieldsText("r1_pa", "");
        pa.c1_pa = rs.get_fieldsText("c1_pa", "");
        pa.r2_pa = rs.get_fieldsText("r2_pa", "");
        pa.c2_pa = rs.get_fieldsText("c2_pa", "");
        pa.i = rs.get_fieldsInt("i", 0);
        pa.txt = rs.get_fieldsText("txt_pa", "");
        formula.pas.Add(pa);
        rs.MoveNext();
      }
    }

    /// <summary>
    /// One validation per id, the first row winning. as_ is read from the as column.
    /// </summary>
    private static Dictionary<string, ESWebDv> Rs2ESWebDvs(CLDBCommon.IESRecordset rs)
    {
      Dictionary<string, ESWebDv> dvs = new Dictionary<string, ESWebDv>();
      if (rs.eof)
      {
        return dvs;
      }
      while (!rs.eof)
      {
        string id = rs.get_fieldsText("id", "");
        if (!dvs.ContainsKey(id))
        {
          ESWebDv dv = new ESWebDv();
          dv.id = id;
          dv.sh = rs.get_fieldsInt("sh", 0);
          dv.r = rs.get_fieldsInt("r", 0);
          dv.c = rs.get_fieldsInt("c", 0);
          dv.t = rs.get_fieldsInt("t", 0);
          dv.op = rs.get_fieldsInt("op", 0);
          dv.it = rs.get_fieldsText("it", "");
          dv.im = rs.get_fieldsText("im", "");
          dv.as_ = rs.get_fieldsInt("as", 0);
          dv.et = rs.get_fieldsText("et", "");
          dv.em = rs.get_fieldsText("em", "");
          dv.ib = rs.get_fieldsText("ib", "");
          dv.si = rs.get_fieldsText("si", "");
          dv.se = rs.get_fieldsText("se", "");
          dv.ime = rs.get_fieldsText("ime", "");
          dvs.Add(id, dv);
        }
        rs.MoveNext();
      }
      return dvs;
    }

    /// <summary>
    /// Maps the current row only, and returns null on an empty recordset.
    /// </summary>
    private static ESWebDv Rs2ESWebDv(CLDBCommon.IESRecordset rs)
    {
      if (rs.eof)
      {
        return null;
      }
      ESWebDv dv = new ESWebDv()
      {
        id = rs.get_fieldsText("id", ""),
        sh = rs.get_fieldsInt("sh", 0),
        r = rs.get_fieldsInt("r", 0),
        c = rs.get_fieldsInt("c", 0),
        t = rs.get_fieldsInt("t", 0),
        op = rs.get_fieldsInt("op", 0),
        it = rs.get_fieldsText("it", ""),
        im = rs.get_fieldsText("im", ""),
        as_ = rs.get_fieldsInt("as", 0),
        et = rs.get_fieldsText("et", ""),
        em = rs.get_fieldsText("em", ""),
        ib = rs.get_fieldsText("ib", ""),
        si = rs.get_fieldsText("si", ""),
        se = rs.get_fieldsText("se", ""),
        ime = rs.get_fieldsText("ime", "")
      };
      return dv;
    }

    /// <summary>
    /// One conditional-format range per id, the first row winning. Rules are added by the caller.
    /// </summary>
    private static Dictionary<string, ESWebFmtCond> Rs2ESWebFcs(CLDBCommon.IESRecordset rs)
    {
      Dictionary<string, ESWebFmtCond> fcs = new Dictionary<string, ESWebFmtCond>();
      if (rs.eof)
      {
        return fcs;
      }
      while (!rs.eof)
      {
        string id = rs.get_fieldsText("id", "");
        if (!fcs.ContainsKey(id))
        {
          ESWebFmtCond fc = new ESWebFmtCond();
          fc.id = id;
          fc.sh = rs.get_fieldsInt("sh", 0);
          fc.r = rs.get_fieldsInt("r", 0);
          fc.c = rs.get_fieldsInt("c", 0);
          fc.xl = rs.get_fieldsText("xl", "");
          fcs.Add(id, fc);
        }
        rs.MoveNext();
      }
      return fcs;
    }

    /// <summary>
    /// Maps the current row without advancing; GetAllFcs calls MoveNext after it.
    /// </summary>
    private static ESWebFmtCondItem Rs2ESWebFcsItem(CLDBCommon.IESRecordset rs)
    {
      if (rs.eof)
      {
        return null;
      }
      ESWebFmtCondItem item = new ESWebFmtCondItem()
      {
        id = rs.get_fieldsText("id", ""),
        i = rs.get_fieldsInt("i", 0),
        type = rs.get_fieldsInt("type", 0),
        op = rs.get_fieldsInt("op", 0),
        xl = rs.get_fieldsText("xl", ""),
        stopIfTrue = rs.get_fieldsInt("stopIfTrue", 0),
        t = rs.get_fieldsText("t", ""),
        top = rs.get_fieldsText("top", "")
      };
      return item;
    }
    #endregion

    #region 插入删除行列
    /// <summary>
    /// 表格插入或删除行列，同时调整模板、锁定区域、打印设置以及库中的公式、条件格式与数据验证
    /// </summary>
    public static bool ExpandTableForWeb(CLDBCommon.IDBAccessor dba, string kk, ref string tpXml, int tId, ref string lockAreaXml, ref string printProp, int insertRowNum, string insertAt, ref int insertBase, int deleteAt, bool belowLastRow = false, string sD = "")
    {
      // Parses the template, lock-area, print and data XML, runs ExpandTable0 on them inside one
      // transaction, and writes the edited XML back through the ref strings. insertRowNum above 0
      // inserts that many rows or columns (insertAt "r" or "c"); below 0 it deletes. insertBase
      // returns the base line used. A lockAreaXml of "" or "*" is left untouched.
      try
      {
        m_sKK = kk;
        m_oDba = dba;
        m_oDba.BeginTrans();
        XmlDocument oDoc = new XmlDocument();
        // With XmlResolver set to null, the loader resolves no external DTD or entity references.
        oDoc.XmlResolver = null;
        XmlElement tpRoot, tNode;
        XmlElement lockAreaRoot = null;
        XmlElement printRoot = null;
        oDoc.LoadXml(tpXml);
        tpRoot = oDoc.DocumentElement;
        tNode = (XmlElement)tpRoot.SelectSingleNode("ts/t[@i=" + tId.ToString() + "]");
        if (!string.IsNullOrEmpty(lockAreaXml) && lockAreaXml != "*")
        {
          // Each LoadXml replaces the document's content. The roots already taken keep their
          // subtrees, are edited while detached, and are serialized back separately.
          oDoc.LoadXml(lockAreaXml);
          lockAreaRoot = oDoc.DocumentElement;
        }
        if (!string.IsNullOrEmpty(printProp))
        {
          oDoc.LoadXml(printProp);
          printRoot = oDoc.DocumentElement;
        }
        XmlElement dNode;
        if (!string.IsNullOrEmpty(sD))
        {
          oDoc.LoadXml(sD);
          dNode = oDoc.DocumentElement;
        }
        else
        {
          // An empty d element gives ExpandTable0_mergeRng no data values. All values then compare
          // equal, so each inf merge becomes one run over its whole range.
          dNode = oDoc.CreateElement("d");
        }
        bool useForPrint = false;
        bool result = ExpandTable0(ref tpRoot, ref tNode, ref lockAreaRoot, ref printRoot, insertRowNum, insertAt, ref insertBase, deleteAt, belowLastRow, useForPrint, dNode);
        tpXml = tpRoot.OuterXml;
        if (lockAreaRoot != null)
        {
          lockAreaXml = lockAreaRoot.OuterXml;
        }
        if (printRoot != null)
        {
          printProp = printRoot.OuterXml;
        }
        m_oDba.CommitTrans();
        return result;
      }
      catch (Exception ex)
      {
        // A failure anywhere, in the XML or the database, undoes the database changes. The ref
        // strings are assigned only after ExpandTable0 returns, so on failure they keep their
        // input values.
        m_oDba.RollbackTrans();
        throw ex;
      }
    }

    /// <summary>
    /// Applies one insert or delete to the template and its rows. It adjusts table and field
    /// ranges, other tables on the sheet, lock areas, sheet size, row heights or column widths,
    /// styles, print properties and charts, then the database rows. iBase is the last line before
    /// the change: lines past it move by insertRowNum, and ranges straddling it change length. With
    /// useForPrint it stops after the print properties.
    /// </summary>
    private static bool ExpandTable0(ref XmlElement tpRoot, ref XmlElement tNode, ref XmlElement lockAreaRoot, ref XmlElement printProp, int insertRowNum, string insertAt, ref int insertBase, int deleteAt, bool belowLastRow = false, bool useForPrint = false, XmlElement DNode = null)
    {
      XmlNodeList nodes;
      XmlElement node;
      // Field children whose hm equals this value (2 for rows, 1 for columns) are not stretched.
      // Only in s=4 tables is such a field lying past iBase shifted.
      string sFixedHm = insertAt == "r" ? "2" : "1";
      int iStart, iEnd;
      // For an s=3 table, the main field (hm=0) gives the start and end; otherwise the table's own
      // r1/r2 or c1/c2 do.
      if (tNode.GetAttribute("s") == "3")
      {
        XmlNode mainF = tNode.SelectSingleNode("f[@hm=0]");
        iStart = int.Parse(mainF.Attributes.GetNamedItem(insertAt + "1").InnerText);
        iEnd = int.Parse(mainF.Attributes.GetNamedItem(insertAt + "2").InnerText);
      }
      else
      {
        iStart = int.Parse(tNode.GetAttribute(insertAt + "1"));
        iEnd = int.Parse(tNode.GetAttribute(insertAt + "2"));
      }
      int iTableId = int.Parse(tNode.GetAttribute("i"));
      int iBase;
      // Without a base, a delete starts at the table's first line + 1 and an insert goes after
      // line end - 1. A given insertBase counts from 1, so the base is insertBase - 1. A base
      // before the start is moved to start + 1. Example: table rows 3..10, insertBase 0, insert:
      // iBase 9. With insertBase 2: iBase 1, raised to 4.
      if (insertBase <= 0)
      {
        if (insertRowNum < 0)
        {
          iBase = int.Parse(tNode.GetAttribute(insertAt + "1")) + 1;
        }
        else
        {
          iBase = int.Parse(tNode.GetAttribute(insertAt + "2")) - 1;
        }
      }
      else
      {
        iBase = insertBase - 1;
      }
      if (iStart > iBase)
      {
        iBase = iStart + 1;
      }
      string sSh = tNode.GetAttribute("sh");
      // The table's own end grows or shrinks by insertRowNum before its fields are visited.
      tNode.SetAttribute(insertAt + "2", (int.Parse(tNode.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      //当前表格的区域
      for (int i = 0; i < tNode.ChildNodes.Count; i++)
      {
        node = (XmlElement)tNode.ChildNodes[i];
        if (node.GetAttribute("hm") != sFixedHm)
        {
          node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
        }
        else if (tNode.GetAttribute("s") == "4" && int.Parse(node.GetAttribute(insertAt + "1")) > iBase)
        {
          node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
          node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
        }
      }
      //同一sheet上的其它表格
      nodes = tpRoot.SelectNodes(string.Format("ts/t[@i!='{0}' and @sh = '{1}' and @{2}1 > {3}]", iTableId, sSh, insertAt, iBase));
      // Other tables on the sheet that start after iBase move as a whole. Those spanning it (start
      // <= iBase < end) only change their end. The next two queries treat the fields of other
      // tables the same way.
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      nodes = tpRoot.SelectNodes(string.Format("ts/t[@i!='{0}' and @sh = '{1}' and (@{2}1<={3} and @{2}2>{3})]", iTableId, sSh, insertAt, iBase));
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      nodes = tpRoot.SelectNodes(string.Format("ts/t/f[../@i!='{0}' and @sh='{1}' and @{2}1>{3}]", iTableId, sSh, insertAt, iBase));
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      nodes = tpRoot.SelectNodes(string.Format("ts/t/f[../@i!='{0}' and @sh='{1}' and (@{2}1<={3} and @{2}2>{3})]", iTableId, sSh, insertAt, iBase));
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      //锁定区域
      if (lockAreaRoot != null)
      {
        int iLockBase;
        // When belowLastRow is set and the insert is at the table's last line, the lock base is
        // the table end rather than iBase. Cells starting after the base shift their start, and
        // cells ending at or after it shift their end. A one-cell lock at the base gains an end
        // covering the new lines. Example: base 9, insert 2: a cell r1=9 with no r2 gets r2=11.
        if (belowLastRow && insertBase == iEnd)
        {
          iLockBase = iEnd;
        }
        else
        {
          iLockBase = iBase;
        }
        nodes = lockAreaRoot.SelectNodes("sh/cell[../@i=" + sSh + " and @" + insertAt + "1>" + iLockBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
        }
        nodes = lockAreaRoot.SelectNodes("sh/cell[../@i=" + sSh + " and @" + insertAt + "2>=" + iLockBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
        }
        nodes = lockAreaRoot.SelectNodes("sh/cell[../@i=" + sSh + " and @" + insertAt + "1=" + iLockBase + " and not(@" + insertAt + "2)]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
        }
      }
      //sheet的行列数、行高与列宽
      XmlElement shNode = (XmlElement)tpRoot.SelectSingleNode("WebContent/bk/sh[@i='" + sSh + "']");
      // rn or cn, the sheet's line count, follows the insert or delete.
      shNode.SetAttribute(insertAt + "n", (int.Parse(shNode.GetAttribute(insertAt + "n")) + insertRowNum).ToString());
      if (insertAt == "r")
      {
        // Row-height entries starting after iBase shift their start. In a separate step, entries
        // ending after it shift their end, so an entry spanning the base grows.
        nodes = shNode.SelectNodes("att/rows/rowheight/row[@r1>" + iBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute("r1", (int.Parse(node.GetAttribute("r1")) + insertRowNum).ToString());
        }
        nodes = shNode.SelectNodes("att/rows/rowheight/row[@r2>" + iBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute("r2", (int.Parse(node.GetAttribute("r2")) + insertRowNum).ToString());
        }
        node = (XmlElement)shNode.SelectSingleNode("att/rows[@useStandardHeight]");
        if (node != null && !string.IsNullOrEmpty(node.GetAttribute("useStandardHeight")))
        {
          // The comma-separated useStandardHeight row list is rebuilt. Rows before iBase stay. On
          // insert, the base row is repeated once for each new row; on delete, it is dropped.
          // Later rows shift by insertRowNum when the result is not before iBase. Example: iBase
          // 5, insert 2: 3,5,8 becomes 3,5,6,7,10. Delete 2: 3,5,6,8 becomes 3,6.
          List<int> rows = new List<int>();
          string[] items = node.GetAttribute("useStandardHeight").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
          foreach (int row in items.Select(t => int.Parse(t)))
          {
            if (row < iBase)
            {
              rows.Add(row);
            }
            else if (row == iBase)
            {
              if (insertRowNum >= 0)
              {
                for (int j = 0; j <= insertRowNum; j++)
                {
                  rows.Add(row + j);
                }
              }
            }
            else if (row > iBase && row + insertRowNum >= iBase)
            {
              rows.Add(row + insertRowNum);
            }
          }
          node.SetAttribute("useStandardHeight", string.Join<int>(",", rows));
        }
      }
      if (insertAt == "c")
      {
        // Column widths follow the same two-step rule as row heights.
        nodes = shNode.SelectNodes("att/cols/colwidth/col[@c1>" + iBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute("c1", (int.Parse(node.GetAttribute("c1")) + insertRowNum).ToString());
        }
        nodes = shNode.SelectNodes("att/cols/colwidth/col[@c2>" + iBase + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          node = (XmlElement)nodes.Item(i);
          node.SetAttribute("c2", (int.Parse(node.GetAttribute("c2")) + insertRowNum).ToString());
        }
      }
      //单元格样式
      // On delete, styles and print props are given the first deleted row or column, `iBase + 1`,
      // from which their deletion branches and `delRc_procNode` count.
      XmlElement csNode = (XmlElement)tpRoot.SelectSingleNode("WebContent/cs/cssh[@i=" + sSh + "]");
      if (csNode != null)
      {
        ExpandTable0_cs(csNode, insertAt, sSh, insertRowNum < 0 ? iBase + 1 : iBase, insertRowNum, ref tpRoot, ref DNode);
      }
      //打印设置
      if (printProp != null)
      {
        node = (XmlElement)printProp.SelectSingleNode("RT/Sheet[@sh=" + sSh + "]");
        if (node != null)
        {
          ExpandTable0_print(node, insertAt, sSh, insertRowNum < 0 ? iBase + 1 : iBase, insertRowNum);
        }
      }
      // ExpandTableForWeb always passes false, so the chart and database steps always run there.
      if (useForPrint)
      {
        return true;
      }
      //图表
      XmlElement chartsNode = (XmlElement)tpRoot.SelectSingleNode("WebContent/charts");
      // Chart captions past iBase move their start. Items past it move both ends.
      nodes = chartsNode.SelectNodes(".//caption[@sheet=" + sSh + " and @" + insertAt + "1>" + iBase + "]");
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
      }
      nodes = chartsNode.SelectNodes(".//item[@sheet=" + sSh + " and @" + insertAt + "1>" + iBase + "]");
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      nodes = chartsNode.SelectNodes(".//item[@sheet=" + sSh + " and (@" + insertAt + "1<=" + iBase + " and @" + insertAt + "2>" + iBase + ")]");
      if (nodes.Count > 0)
      {
        node = (XmlElement)nodes.Item(0);
        // The first chart item straddling iBase gives the stretch ratio 1 + n / (end - start),
        // which is stored as ins on its fourth ancestor. For example, an item over 3..7 with 2
        // lines inserted gives 1 + 2/4 = 1.5. Every straddling item's end then grows by n.
        double dRatio = 1d + (double)insertRowNum / (double)(int.Parse(node.GetAttribute(insertAt + "2")) - int.Parse(node.GetAttribute(insertAt + "1")));
        node = (XmlElement)node.ParentNode.ParentNode.ParentNode.ParentNode;
        node.SetAttribute("ins", dRatio.ToString());
      }
      for (int i = 0; i < nodes.Count; i++)
      {
        node = (XmlElement)nodes.Item(i);
        node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
      }
      //库中的公式、条件格式与数据验证
      int baserc;
      // A delete uses deleteAt - 1, so that baserc+1..baserc+n is the removed block. An insert
      // uses iBase, the line whose formulas are copied. Example: deleteAt 6, deleting two rows:
      // baserc 5, so rows 6 and 7 are removed.
      if (insertRowNum < 0)
      {
        baserc = deleteAt - 1;
      }
      else
      {
        baserc = iBase;
      }
      ExpandTable0_formula(insertAt, int.Parse(sSh), baserc, insertRowNum);
      ExpandTable0_formatCon(insertAt, int.Parse(sSh), baserc, insertRowNum);
      ExpandTable0_formulaDataValidation(insertAt, int.Parse(sSh), baserc, insertRowNum);
      // Hands the base line back to the caller through the ref parameter.
      insertBase = iBase;
      return true;
    }

    /// <summary>
    /// Deletes first, so the removed cells are gone before later ones move onto their ids. Then it
    /// shifts, and on insert copies the base line into the gap the shift opened. Formulas and
    /// conditional formats use the same order.
    /// </summary>
    private static void ExpandTable0_formulaDataValidation(string insertAt, int sh, int baserc, int insertRowNum)
    {
      if (insertRowNum < 0)
      {
        DeleteDv(sh, insertAt, baserc, -insertRowNum);
      }
      MoveDv(sh, baserc, insertRowNum, insertAt);
      if (insertRowNum > 0)
      {
        CopyDv(sh, baserc, insertRowNum, insertAt);
      }
    }

    /// <summary>
    /// Same delete, move, copy order as ExpandTable0_formulaDataValidation, applied to wc_fcs and
    /// wc_fcs_fc.
    /// </summary>
    private static void ExpandTable0_formatCon(string insertAt, int sh, int baserc, int insertRowNum)
    {
      if (insertRowNum < 0)
      {
        DeleteFcs(sh, insertAt, baserc, -insertRowNum);
      }
      MoveFcs(sh, baserc, insertRowNum, insertAt);
      if (insertRowNum > 0)
      {
        CopyFcs(sh, baserc, insertRowNum, insertAt);
      }
    }

    /// <summary>
    /// Formulas of every t are deleted, moved and copied here, including those of validations and
    /// conditional formats, since DeleteFs, MoveFsByRow, MoveFsByCol and CopyFs do not filter on t.
    /// </summary>
    private static void ExpandTable0_formula(string insertAt, int sh, int baserc, int insertRowNum)
    {
      if (insertRowNum < 0)
      {
        DeleteFs(sh, insertAt, baserc, -insertRowNum);
      }
      if (insertAt == "r")
      {
        MoveFsByRow(sh, baserc, insertRowNum);
      }
      else
      {
        MoveFsByCol(sh, baserc, insertRowNum);
      }
      if (insertRowNum > 0)
      {
        CopyFs(sh, baserc, insertRowNum, insertAt);
      }
    }

    /// <summary>
    /// Adjusts the Prop ranges of one print sheet. iOldR2 is the base on insert and the first
    /// deleted line on delete. An insert shifts Props starting at or after the base and stretches
    /// multi-line Props spanning it. A delete hands Props crossing the block's start, starting
    /// inside it, or lying after it to delRc_procNode.
    /// </summary>
    private static void ExpandTable0_print(XmlNode propNode, string insertAt, string sh, int iOldR2, int insertRowNum)
    {
      XmlNodeList nodes;
      XmlElement prop;
      if (insertRowNum > 0)
      {
        nodes = propNode.SelectNodes("Prop[@" + insertAt + "1>=" + iOldR2 + "]");
        for (int i = 0; i < nodes.Count; i++)
        {
          prop = (XmlElement)nodes.Item(i);
          prop.SetAttribute(insertAt + "1", (int.Parse(prop.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
          if (prop.Attributes.GetNamedItem(insertAt + "2") != null)
          {
            prop.SetAttribute(insertAt + "2", (int.Parse(prop.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
          }
        }
        // Only multi-line Props spanning the base stretch here. A one-line Prop exactly at the
        // base was already shifted by the first query, and a Prop starting at the base now starts
        // past it.
        nodes = propNode.SelectNodes("Prop[(@" + insertAt + "1<=" + iOldR2 + " and @" + insertAt + "2>=" + iOldR2 + ") and @" + insertAt + "1!=@" + insertAt + "2]");
        for (int i = 0; i < nodes.Count; i++)
        {
          prop = (XmlElement)nodes.Item(i);
          prop.SetAttribute(insertAt + "2", (int.Parse(prop.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
        }
        return;
      }
      insertRowNum = Math.Abs(insertRowNum);
      nodes = propNode.SelectNodes("Prop[@" + insertAt + "1<" + iOldR2 + " and @" + insertAt + "2>=" + iOldR2 + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, iOldR2, insertRowNum, "up");
      }
      nodes = propNode.SelectNodes("Prop[@" + insertAt + "1>=" + iOldR2 + " and @" + insertAt + "1<" + (iOldR2 + insertRowNum) + " and @" + insertAt + "2>=" + (iOldR2 + insertRowNum) + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, iOldR2, insertRowNum, "middle");
      }
      nodes = propNode.SelectNodes("Prop[@" + insertAt + "1>=" + (iOldR2 + insertRowNum) + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, iOldR2, insertRowNum, "down");
      }
    }

    /// <summary>
    /// Adjusts the style cells c of one sheet; oldR2 is the base on insert and the first deleted
    /// line on delete. On insert, cells past the base shift, one-line cells at the base are cloned
    /// onto each new line, and ranges spanning the base grow. Growing ranges that carry inf are
    /// re-split by ExpandTable0_mergeRng.
    /// </summary>
    private static void ExpandTable0_cs(XmlNode oCsNode, string insertAt, string sh, int oldR2, int insertRowNum, ref XmlElement tpNode, ref XmlElement DNode)
    {
      XmlNodeList nodes;
      XmlElement cell;
      if (insertRowNum > 0)
      {
        //基准之后的样式整体移动
        nodes = oCsNode.SelectNodes("c[@" + insertAt + "1>" + oldR2 + "]");
        // The shift must run before cloning: the clones start after the base and would be shifted
        // again if they already existed here.
        for (int i = 0; i < nodes.Count; i++)
        {
          cell = (XmlElement)nodes.Item(i);
          cell.SetAttribute(insertAt + "1", (int.Parse(cell.GetAttribute(insertAt + "1")) + insertRowNum).ToString());
          if (nodes.Item(i).Attributes.GetNamedItem(insertAt + "2") != null)
          {
            cell.SetAttribute(insertAt + "2", (int.Parse(cell.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
          }
        }
        //基准行列的样式复制到插入的行列
        nodes = oCsNode.SelectNodes("c[@" + insertAt + "1=" + oldR2 + " and not(@" + insertAt + "2) ]");
        // Example: base 5, insert 2: a style cell at row 5 with no end is cloned to rows 6 and 7,
        // and the clones are appended to the end of the sheet's style list.
        for (int i = 0; i < nodes.Count; i++)
        {
          for (int j = 1; j <= insertRowNum; j++)
          {
            XmlElement newCell = (XmlElement)nodes.Item(i).CloneNode(true);
            oCsNode.AppendChild(newCell);
            newCell.SetAttribute(insertAt + "1", (int.Parse(newCell.GetAttribute(insertAt + "1")) + j).ToString());
            if (newCell.Attributes.GetNamedItem(insertAt + "2") != null)
            {
              newCell.SetAttribute(insertAt + "2", (int.Parse(newCell.GetAttribute(insertAt + "2")) + j).ToString());
            }
          }
        }
        //跨越基准的样式范围扩大
        nodes = oCsNode.SelectNodes("c[(@" + insertAt + "1<=" + oldR2 + " and @" + insertAt + "2>=" + oldR2 + ") and @" + insertAt + "1!=@" + insertAt + "2]");
        // Only ranges spanning the base with distinct ends stretch; one-line cells at the base
        // were handled by cloning above.
        for (int i = 0; i < nodes.Count; i++)
        {
          cell = (XmlElement)nodes.Item(i);
          cell.SetAttribute(insertAt + "2", (int.Parse(cell.GetAttribute(insertAt + "2")) + insertRowNum).ToString());
          if (nodes.Item(i).Attributes.GetNamedItem("inf") != null && DNode != null)
          {
            ExpandTable0_mergeRng(nodes.Item(i), tpNode, DNode, insertAt);
          }
        }
        return;
      }
      insertRowNum = Math.Abs(insertRowNum);
      //完全在删除范围内的样式
      nodes = oCsNode.SelectNodes("c[@" + insertAt + "1>=" + oldR2 + " and @" + insertAt + "1<" + (oldR2 + insertRowNum) + " and (not(@" + insertAt + "2) or @" + insertAt + "2>=" + oldR2 + " and @" + insertAt + "2<" + (oldR2 + insertRowNum) + " ) ]");
      if (nodes.Count > 0)
      {
        for (int i = 0; i < nodes.Count; i++)
        {
          oCsNode.RemoveChild(nodes.Item(i));
        }
      }
      nodes = oCsNode.SelectNodes("c[@" + insertAt + "1<" + oldR2 + " and @" + insertAt + "2>=" + oldR2 + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, oldR2, insertRowNum, "up");
      }
      nodes = oCsNode.SelectNodes("c[@" + insertAt + "1>=" + oldR2 + " and @" + insertAt + "1<" + (oldR2 + insertRowNum) + " and @" + insertAt + "2>=" + (oldR2 + insertRowNum) + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, oldR2, insertRowNum, "middle");
      }
      nodes = oCsNode.SelectNodes("c[@" + insertAt + "1>=" + (oldR2 + insertRowNum) + "]");
      if (nodes.Count > 0)
      {
        delRc_procNode(nodes, insertAt, oldR2, insertRowNum, "down");
      }
    }

    /// <summary>
    /// 删除行列时调整节点范围，flag：up 跨越删除起点，middle 起点在删除范围内，down 在删除范围之后
    /// </summary>
    private static void delRc_procNode(XmlNodeList oNl, string insertAt, int oldR2, int insertRowNum, string flag)
    {
      // Adjusts nodes for a delete of insertRowNum lines starting at oldR2. up: an end on or past
      // the last deleted line loses n; otherwise it is cut to oldR2-1, and an end no greater than
      // the start is removed so the node becomes one line. middle: nodes ending inside the block
      // are removed, the others start at oldR2 and lose n at the end. down: both ends move up by
      // n.
      if (oNl.Count <= 0)
      {
        return;
      }
      XmlElement node;
      if (flag == "up")
      {
        for (int i = 0; i < oNl.Count; i++)
        {
          node = (XmlElement)oNl.Item(i);
          if (int.Parse(node.GetAttribute(insertAt + "2")) >= oldR2 + insertRowNum - 1)
          {
            node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) - insertRowNum).ToString());
          }
          else
          {
            node.SetAttribute(insertAt + "2", (oldR2 - 1).ToString());
            if (int.Parse(node.GetAttribute(insertAt + "2")) <= int.Parse(node.GetAttribute(insertAt + "1")))
            {
              node.RemoveAttribute(insertAt + "2");
            }
          }
        }
        return;
      }
      if (flag == "middle")
      {
        for (int i = 0; i < oNl.Count; i++)
        {
          node = (XmlElement)oNl.Item(i);
          // Example: oldR2 6, n 2: 7..10 becomes 6..8. The callers in this file pass only nodes
          // ending at or past oldR2+n to this branch.
          if (int.Parse(node.GetAttribute(insertAt + "2")) < oldR2 + insertRowNum)
          {
            node.ParentNode.RemoveChild(node);
          }
          else
          {
            node.SetAttribute(insertAt + "1", oldR2.ToString());
            node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) - insertRowNum).ToString());
            if (int.Parse(node.GetAttribute(insertAt + "2")) <= int.Parse(node.GetAttribute(insertAt + "1")))
            {
              node.RemoveAttribute(insertAt + "2");
            }
          }
        }
        return;
      }
      if (flag == "down")
      {
        for (int i = 0; i < oNl.Count; i++)
        {
          node = (XmlElement)oNl.Item(i);
          node.SetAttribute(insertAt + "1", (int.Parse(node.GetAttribute(insertAt + "1")) - insertRowNum).ToString());
          if (oNl.Item(i).Attributes.GetNamedItem(insertAt + "2") != null)
          {
            node.SetAttribute(insertAt + "2", (int.Parse(node.GetAttribute(insertAt + "2")) - insertRowNum).ToString());
          }
        }
      }
    }

    /// <summary>
    /// 浮动表的合并单元格，按数据中相同的值重新拆分合并范围
    /// </summary>
    private static void ExpandTable0_mergeRng(XmlNode node, XmlNode tpNode, XmlNode DNode, string insertAt)
    {
      // Splits a merged style range tied to a field with hm other than 0 in an s=3 table into runs
      // of equal data values along insertAt. Values come from DNode f elements with that field's i
      // whose parent position lies in the range and whose cross coordinate equals the main field's
      // c1 (rows) or r1 (columns). Empty and "0" values stay null, so blank lines join one run. A
      // one-line run gets no merge node.
      if (node.Attributes.GetNamedItem("inf") == null)
      {
        return;
      }
      int iInf = int.Parse(((XmlElement)node).GetAttribute("inf"));
      XmlNode fNode = tpNode.SelectSingleNode("ts/t/f[@i=" + iInf + "]");
      if (fNode == null)
      {
        return;
      }
      XmlNode tNode = fNode.ParentNode;
      if (int.Parse(((XmlElement)tNode).GetAttribute("s")) != 3)
      {
        return;
      }
      if (int.Parse(((XmlElement)fNode).GetAttribute("hm")) == 0)
      {
        return;
      }
      XmlNode templateNode = node.CloneNode(true);
      XmlNode parentNode = node.ParentNode;
      int iStart = int.Parse(((XmlElement)node).GetAttribute(insertAt + "1"));
      int iEnd = int.Parse(((XmlElement)node).GetAttribute(insertAt + "2"));
      XmlNode mainF = tNode.SelectSingleNode("f[@hm=0]");
      int iCount = iEnd - iStart;
      string[] values = new string[iCount + 1];
      string sPosAttr, sCrossAttr;
      int iCrossPos;
      if (insertAt == "r")
      {
        sPosAttr = "x";
        sCrossAttr = "y";
        iCrossPos = int.Parse(((XmlElement)mainF).GetAttribute("c1"));
      }
      else
      {
        sPosAttr = "y";
        sCrossAttr = "x";
        iCrossPos = int.Parse(((XmlElement)mainF).GetAttribute("r1"));
      }
      XmlNodeList nodes = DNode.SelectNodes(".//f[@i=" + iInf + " and (../@" + sPosAttr + ">=" + iStart + " and ../@" + sPosAttr + "<=" + iEnd + ")]");
      int iFound = -1;
      for (int i = 0; i < nodes.Count; i++)
      {
        XmlNode dataNode = nodes.Item(i);
        if (dataNode.ParentNode.Attributes.GetNamedItem(sCrossAttr).InnerText == iCrossPos.ToString())
        {
          iFound++;
          // idx is the line's offset inside the range. iFound stops the scan once iCount+1
          // matching cells, one per line, have been seen.
          int idx = int.Parse(dataNode.ParentNode.Attributes.GetNamedItem(sPosAttr).InnerText) - iStart;
          string sValue = ((XmlElement)dataNode).GetAttribute("v");
          if (sValue != "" && sValue != "0")
          {
            values[idx] = sValue;
          }
          if (iFound == iCount)
          {
            break;
          }
        }
      }
      string sPrev = values[0];
      int iSegStart = iStart;
      for (int i = 1; i < values.Length; i++)
      {
        string sCur = values[i];
        int iPos = iStart + i;
        // A run closes when the value changes or the last line is reached. The original node is
        // removed at the first close, and each run longer than one line is appended as a clone of
        // it. Example: range 3..6 with values A, A, B, B gives 3..4 and 5..6. A, B, B, B gives
        // only 4..6.
        if (sCur != sPrev || iPos == iEnd)
        {
          if (node != null)
          {
            parentNode.RemoveChild(node);
            node = null;
          }
          XmlElement newNode;
          if (iPos != iSegStart && iPos == iEnd)
          {
            newNode = (XmlElement)templateNode.CloneNode(true);
            newNode.SetAttribute(insertAt + "1", iSegStart.ToString());
            newNode.SetAttribute(insertAt + "2", iPos.ToString());
            parentNode.AppendChild(newNode);
          }
          else if (iPos - 1 != iSegStart)
          {
            newNode = (XmlElement)templateNode.CloneNode(true);
            newNode.SetAttribute(insertAt + "1", iSegStart.ToString());
            newNode.SetAttribute(insertAt + "2", (iPos - 1).ToString());
            parentNode.AppendChild(newNode);
          }
          iSegStart = iPos;
          sPrev = sCur;
        }
      }
    }
    #endregion

    /// <summary>
    /// Writes the wc_ tables of m_oDba to a fixed local file through CopyDbToFile.
    /// </summary>
    private static void DumpDB()
    {
      string fileName = "d:\\WebContent.db";
      CopyDbToFile(m_oDba, fileName);
    }

    /// <summary>
    /// Replaces fileName with a new local database holding copies of the wc_ tables. The target
    /// connection is closed even when copying fails.
    /// </summary>
    private static void CopyDbToFile(CLDBCommon.IDBAccessor sourceDba, string fileName)
    {
      CLDBCommon.IDBAccessor targetDba = null;
      try
      {
        if (File.Exists(fileName))
        {
          File.Delete(fileName);
        }
        CLDBCommon.cDBAccessorCreator creator = new CLDBCommon.cDBAccessorCreator();
        targetDba = creator.CreateAccessor_Local("dump1", fileName);
        CopyDB_(sourceDba, targetDba);
      }
      finally
      {
        if (targetDba != null)
        {
          targetDba.CloseConn();
        }
      }
    }

    /// <summary>
    /// Recreates each wc_ table or view on the target from its CREATE text in sqlite_master, then
    /// copies its rows. All of it happens in one target transaction, begun once the first schema
    /// row is found. Indexes are outside the selection, so they are not recreated.
    /// </summary>
    private static void CopyDB_(CLDBCommon.IDBAccessor sourceDba, CLDBCommon.IDBAccessor targetDba)
    {
      bool beginTran = false;
      try
      {
        string sql = "select type,name,sql from sqlite_master";
        sql += " where (type='table' or type='view') and name<>'sqlite_sequence'";
        using (CLDBCommon.IESRecordset rs = sourceDba.ExecQuery(sql))
        {
          if (rs.eof)
          {
            return;
          }
          beginTran = targetDba.BeginTrans();
          CLDBCommon.cESParams pms;
          string tableName;
          int i, fCount;
          while (!rs.eof)
          {
            // pms is created per table, and each row sets its values by column position. One
            // InsertTable call per table then writes what was gathered.
            pms = new CLDBCommon.cESParams();
            tableName = rs.get_fieldsText("name");
            sql = rs.get_fieldsText("sql", "");
            if (!tableName.StartsWith("wc_"))
            {
              rs.MoveNext();
              continue;
            }
            targetDba.ExecSql(ref sql);
            sql = " SELECT * from " + tableName;
            using (CLDBCommon.IESRecordset rs1 = sourceDba.ExecQuery(sql))
            {
              if (rs1 != null && !rs1.eof)
              {
                fCount = rs1.fieldCount;
                while (!rs1.eof)
                {
                  for (i = 0; i < fCount; i++)
                  {
                    // A null or empty-text value is written as NULL whatever the column type, so
                    // an empty string does not survive the copy as an empty string.
                    if (rs1.get_fields(i, System.Reflection.Missing.Value) == null || string.IsNullOrEmpty(rs1.get_fields(i, System.Reflection.Missing.Value).ToString()))
                    {
                      pms.SetNull(i, rs1.get_fieldName(i), rs1.get_fieldType(i));
                    }
                    else if (rs1.get_fieldType(i) == CLDBCommon.ESDataTypes.STRING)
                    {
                      pms.SetText(i, rs1.get_fieldName(i), rs1.get_fieldsText(i, ""));
                    }
                    else if (rs1.get_fieldType(i) == CLDBCommon.ESDataTypes.INT)
                    {
                      pms.SetInt(i, rs1.get_fieldName(i), rs1.get_fieldsInt(i, 0));
                    }
                    else if (rs1.get_fieldType(i) == CLDBCommon.ESDataTypes.DOUBLE)
                    {
                      pms.SetDouble(i, rs1.get_fieldName(i), rs1.get_fieldsDouble(i, 0));
                    }
                    else if (rs1.get_fieldType(i) == CLDBCommon.ESDataTypes.DATETIME)
                    {
                      pms.SetDate(i, rs1.get_fieldName(i), rs1.get_fieldsDate(i, DateTime.MinValue));
                    }
                    else
                    {
                      pms.SetNull(i, rs1.get_fieldName(i), rs1.get_fieldType(i));
                    }
                  }
                  rs1.MoveNext();
                }
                targetDba.InsertTable(tableName, pms);
              }
            }
            rs.MoveNext();
          }
        }
        if (beginTran)
        {
          targetDba.CommitTrans();
        }
      }
      catch (Exception ex)
      {
        if (beginTran)
        {
          targetDba.RollbackTrans();
        }
        throw ex;
      }

    }

    /// <summary>
    /// Picks the conditional formats relevant to the given cells: those anchored at a cell, and
    /// those whose fm1 or fm2 references cover it. A reverse index from each referenced 'sh-r-c'
    /// cell to format ids is built first, walking every reference range cell by cell. Example: a
    /// format at 1-2-2 reading 1-5-1..1-6-1 indexes both cells, so the cell 1-6-1 returns that
    /// format. Each format appears once, keyed by its id.
    /// </summary>
    internal static Dictionary<string, ESWebFmtCond> getFmtConditionByParam(Dictionary<string, ESWebFmtCond> fcs, IEnumerable<string> cells)
    {
      Dictionary<string, ESWebFmtCond> fcsByParam = new Dictionary<string, ESWebFmtCond>();
      if (fcs == null || fcs.Count == 0)
      {
        return fcsByParam;
      }

      Dictionary<string, List<string>> fcsByFormula = new Dictionary<string, List<string>>();
      foreach (string idFc in fcs.Keys)
      {
        ESWebFmtCond fc = fcs[idFc];
        foreach (ESWebFmtCondItem item in fc.fcs)
        {
          // Both formulas of each rule are scanned, and an unset one is skipped.
          ESWebFormula[] fms = { item.fm1, item.fm2 };
          foreach (ESWebFormula fm in fms)
          {
            if (fm == null)
            {
              continue;
            }
            foreach (ESWebFormulaPa pa in fm.pas)
            {
              string idPc;
              for (int r = pa.r1_pc; r <= pa.r2_pc; r++)
              {
                for (int c = pa.c1_pc; c <= pa.c2_pc; c++)
                {
                  idPc = string.Format("{0}-{1}-{2}", pa.sh, r, c);
                  if (!fcsByFormula.ContainsKey(idPc))
                  {
                    fcsByFormula.Add(idPc, new List<string> { idFc });
                  }
                  else
                  {
                    fcsByFormula[idPc].Add(idFc);
                  }
                }
              }
            }
          }
        }
      }
      //如果引用公式和当前单元格相同，则引用条件格式
      foreach (string cell in cells)
      {
        // A cell that is itself a format's anchor brings in that format even if no formula reads
        // the cell.
        if (fcs.ContainsKey(cell) && !fcsByParam.ContainsKey(cell))
        {
          fcsByParam.Add(cell, fcs[cell]);
        }
        if (fcsByFormula.ContainsKey(cell))
        {
          foreach (string id in fcsByFormula[cell])
          {
            if (!fcsByParam.ContainsKey(id))
            {
              fcsByParam.Add(id, fcs[id]);
            }
          }
        }
      }

      return fcsByParam;
    }

    /// <summary>
    /// Computes depths for every formula in allFormula, then writes them to wc_fm by id and kk. One
    /// parameter row per formula is gathered, and one ExecSql call runs the update with them. The t
    /// column is not part of the filter.
    /// </summary>
    internal static void UpdFsDeepth(CLDBCommon.IDBAccessor dba, string kk, ESWebAllFormula allFormula)
    {
      Dictionary<string, int> deeps = new Dictionary<string, int>();
      CalculateFsDeepth(allFormula, deeps);
      string sql = "update wc_fm set deep=? where id=? and kk=?";
      CLDBCommon.cESParams oxr = new CLDBCommon.cESParams();
      foreach (string key in deeps.Keys)
      {
        oxr.SetInt(0/*deep*/, "deep", deeps[key]);
        oxr.SetText(1/*id*/, "key", key);
        oxr.SetText(2/*kk*/, "kk", kk);
      }
      dba.ExecSql(ref sql, oxr);
    }

    /// <summary>
    /// Fills deeps with the depth of every formula. The recursive overload returns a formula
    /// already in deeps as it stands, so each depth is computed once.
    /// </summary>
    public static void CalculateFsDeepth(ESWebAllFormula allFormula, Dictionary<string, int> deeps)
    {
      foreach (string key in allFormula.Keys)
      {
        CalculateFsDeepth(key, allFormula, deeps, null);
      }
    }
    /// <summary>
    /// A formula's depth is 1, plus the largest depth among formulas inside the ranges it reads,
    /// plus one for each reference leading back into an unfinished formula. Finished formulas are
    /// found in deeps first, so an id found in ids is an unfinished ancestor, that is, a cycle.
    /// Example: B reads nothing and A reads B, so B=1 and A=2. If A reads B and B reads A, B counts
    /// A once and gets 0+1+1=2, and A gets 2+0+1=3.
    /// </summary>
    private static int CalculateFsDeepth(string key, ESWebAllFormula allFormula, Dictionary<string, int> deeps, List<string> ids = null)
    {
      if (deeps.ContainsKey(key))
      {
        return deeps[key];
      }
      int deepAdd = 0;//本层公式死循环的个数
      int deepResult = 0;//本层公式的深度
      ESWebFormula fs = allFormula[key];
      if (ids == null)
      {
        ids = new List<string>();
      }
      ids.Add(fs.id);
      foreach (ESWebFormulaPa pa in fs.pas)
      {
        //计算范围
        int r1 = pa.r1_pc;
        int c1 = pa.c1_pc;
        int r2 = pa.r2_pc;
        int c2 = pa.c2_pc;
        int sh = pa.sh;
        int deepPa = 0;
        List<string> keys = allFormula.GetFsByRng(sh, r1, c1, r2, c2);
        if (keys.Count() == 0)
        {
          deepPa = 0;
        }
        else
        {
          foreach (string keyInRng in keys)
          {
            if (!deeps.ContainsKey(keyInRng))
            {

              if (ids.Contains(allFormula[keyInRng].id))
              {//如果id已经在列表中，则死循环了
                deepPa = 0;
                deepAdd++;
              }
              else
              {
                deepPa = CalculateFsDeepth(keyInRng, allFormula, deeps, ids);
              }
            }
            else
            {
              deepPa = deeps[keyInRng];
            }
            if (deepResult < deepPa)
            {
              deepResult = deepPa;
            }
          }
        }
      }
      deepResult = deepResult + deepAdd + 1;
      if (!deeps.ContainsKey(key))
      {
        deeps.Add(key, deepResult);

      }
      deeps[key] = deepResult;
      // The depth is also stored on the formula object, so allFormula reflects it without a
      // reload.
      allFormula[key].deep = deepResult;
      return deepResult;
    }
  }
}
