/*
 * Loads a report template's design and builds the XML and book settings the web editor shows for
 * one record, keyed by kk. It also copies or writes field values into local tables named T plus a
 * table id, with columns named F plus a field id. GetTmpDesignInfo fills the shared state (m_oTmp,
 * m_oESTabs, m_oRuleQrys, m_oRuleUpds and the flags on thisBook). MakeTpRoot_ assembles a tp
 * element from the stored WebContent XML and the generated table XML, then sets up formats, the
 * calculator and autofilter data. ProcView_ reads moTpRoot to set field states, css and styles,
 * and collects rule input variables and link fields. noClear and TransData each run inside a
 * local-db transaction; TransData resolves names to fields through GetFldObj, and both report
 * touched fields back through changedFlds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
  public partial class WebBookRepo : ESBaseObj
  {
    /// <summary>
    /// Doubles each single quote so a value fits inside a quoted SQL literal, so it's becomes
    /// it''s; Convert.ToString turns null into an empty string, which gives ''.
    /// </summary>
    private static string SqlStr(object value)
    {
      return Convert.ToString(value).Replace("'", "''");
    }

    /// <summary>
    /// Copies the fields marked NoClear from the record sLastKK into the new record kk, then adds
    /// those fields to changedFlds. One-row tables are updated in place, and detail tables get the
    /// old rows copied as new rows. bNoClearDetail becomes true when any detail table has such
    /// fields. changedFlds has the form table:fields;table:fields, for example T3:F1,F2;T5:F7.
    /// </summary>
    private bool noClear(string sLastKK, string kk, ref bool bNoClearDetail, ref string changedFlds)
    {
      Dictionary<string, string> hFld = new Dictionary<string, string>();
      // Each entry must contain a colon and each table may appear only once. Otherwise
      // Split(':')[1] or Add throws, before the transaction starts and outside the try.
      if (changedFlds.Length > 0)
      {
        string[] ff = changedFlds.Split(';');
        foreach (string f in ff)
          hFld.Add(f.Split(':')[0], f.Split(':')[1]);
      }

      {
        #region 填写明清理者

        try
        {

          m_oLocalDba.BeginTrans();
          cESParams para = new cESParams();
          // Splitting ",," gives three empty buckets, one for each part of a multi-part detail
          // table. A field's HeadMark picks its bucket, so HeadMark must be 0, 1 or 2. The buckets
          // last for the whole call, across all tables.
          string sFlds = ",,";
          string[] aFlds = sFlds.Split(',');
          foreach (ESRtTable tab in m_oESTabs)
          {
            string fs = "";
            string fs2 = "";
            string sTable = "T" + tab.Id;
            for (int i = 0; i < tab.Fields.Count; i++)
            {
              ESRtField fld = tab.Fields.Item(i);
              if (fld.NoClear == true)
              {
                string sFld = "F" + fld.Id;
                // For a one-row table the value is copied only when the old record holds a
                // non-empty value; an empty old value leaves the new record as it is.
                if (tab.Style == CESEnum_TabStyle.eTsOneRow)
                {
                  string s2 = "select " + sFld + " from " + sTable + " where kk='" + SqlStr(sLastKK) + "'";
                  using (IESRecordset re = m_oLocalDba.ExecQuery(s2, para))
                  {
                    if (Convert.ToString(re.get_fields(0)) != "")
                    {
                      // Placeholders are replaced in turn, so table T2 and field F4 give: update
                      // T2 set F4=(select F4 from T2 where kk='old') where kk='new'.
                      s2 = "update @t set @f=(select @f from @t where kk='@kk0') where kk='@kk1' ";
                      s2 = s2.Replace("@t", sTable);
                      s2 = s2.Replace("@f", sFld);
                      s2 = s2.Replace("@kk0", SqlStr(sLastKK));
                      s2 = s2.Replace("@kk1", SqlStr(kk));
                      m_oLocalDba.ExecSql(ref s2, para);
                    }
                  }
                }
                // 表身表可能没有入表英
                Pubfunc.f_appItemToList(sFld, ref fs, ",");
                // fs is reused below as the column list for the insert, so fs2 keeps a plain copy
                // of the fields for changedFlds.
                Pubfunc.f_appItemToList(sFld, ref fs2, ",");//for update js
                if (tab.Style == CESEnum_TabStyle.eStMulRow)
                {
                  Pubfunc.f_appItemToList(sFld, ref aFlds[fld.HeadMark], ",");
                }
              }
            }
            if (tab.Style != CESEnum_TabStyle.eTsOneRow && fs.Length > 0)
            {
              bNoClearDetail = true;
              // A multi-part table takes three passes, one for each part 0 to 2, each with its own
              // bucket. Other detail tables take a single pass with the whole fs.
              int count = tab.Style == CESEnum_TabStyle.eStMulRow ? 2 : 0;
              for (int i = 0; i <= count; i++)
              {
                string sPartTable = sTable;
                if (tab.Style == CESEnum_TabStyle.eStMulRow)
                {
                  fs = aFlds[i];
                  // Each pass targets its own part, T5_0, T5_1, T5_2, while the hFld key below
                  // stays the table's name, T5.
                  sPartTable = sTable + "_" + i;
                }
                if (string.IsNullOrEmpty(fs))
                  continue;

                // rn keeps each copied row's number, and part 0 also carries cn. Example: T5 with
                // F7 at HeadMark 1 gives, on pass 1, insert into T5_1 (kk,rn,F7) select
                // 'new',rn,F7 from T5_1 where kk='old'.
                fs = "rn," + fs;
                if (tab.Style == CESEnum_TabStyle.eStMulRow && i == 0)
                {
                  fs = "cn," + fs;
                }
                string s2 = "insert into @t (kk,@f) select '@kk1',@f from @t where kk='@kk0' ";
                s2 = s2.Replace("@t", sPartTable);
                s2 = s2.Replace("@f", fs);
                s2 = s2.Replace("@kk0", SqlStr(sLastKK));
                s2 = s2.Replace("@kk1", SqlStr(kk));
                m_oLocalDba.ExecSql(ref s2, para);
              }
            }
            // The fields are merged by f_mergeSet into the list already parsed for this table, or
            // added as a new entry.
            if (fs2.Length > 0)
            {
              if (hFld.ContainsKey(sTable))
              {
                string ft = hFld[sTable];
                Pubfunc.f_mergeSet(ft, ref fs2);
                hFld[sTable] = fs2;
              }
              else
              {
                hFld.Add(sTable, fs2);
              }
            }
          }
          m_oLocalDba.CommitTrans();
        }
        catch (Exception e)
        {
          // An error rolls back every copy and is not passed on. changedFlds is still rebuilt from
          // hFld, and the method returns true either way.
          m_oLocalDba.RollbackTrans();
        }
        // changedFlds is rejoined with the same ';' and ':' separators it was parsed with, and
        // left as it is when hFld is empty.
        if (hFld.Count > 0)
          changedFlds = joinHash(ref hFld, ";", ":", true);
        #endregion
        return true;
      }
    }
    /// <summary>
    /// 检查表Fields中是否有FldName字段，若有返回ESRtField obj
    /// </summary>
    /// <param name="tab"></param>
    /// <param name="FldName"></param>
    /// <returns></returns>
    public ESRtField GetFldObj(string FldName, ESRtTables tabs, ref ESRtTable tab)
    {
      string sName = "";
      // The text before the first dot is dropped, so T3.amount looks up amount. A dot at position
      // 0 is not taken as a prefix, and with more than one dot only the second segment is kept.
      if (FldName.IndexOf(".") > 0)
      {
        sName = FldName.Split('.')[1];
      }
      else
      {
        sName = FldName;
      }
      ESRtTable DefTab = null; ;
      ESRtField DefFld = null;
      for (int iTab = 0; iTab < tabs.Count; iTab++)
      {
        for (int iFld = 0; iFld < tabs[iTab].Fields.Count; iFld++)
        {
          // A name that IsNumeric accepts is matched against field Ids, and any other name against
          // field Names. So 12 finds the field whose Id is 12, never a field named 12.
          if (Pubfunc.IsNumeric(sName)) 
          {
            if (tabs[iTab].Fields[iFld].Id.ToString() != sName)
            {
              continue;
            }
            else 
            {
              DefTab = tabs[iTab];
              DefFld = tabs[iTab].Fields[iFld];
              break;
            }
          }
          else if (tabs[iTab].Fields[iFld].Name == sName)
          {
            DefTab = tabs[iTab];
            DefFld = tabs[iTab].Fields[iFld];
            break;
          }
        }
        // The first match in table order wins, and later tables are not searched.
        if (DefTab != null)
          break;
      }
      // When nothing matches, null is returned and tab keeps whatever the caller passed. tab is
      // set only together with a found field.
      if (DefFld == null)
      {
        return null;
      }
      tab = DefTab;
      return DefFld;
    }

    /// <summary>
    /// Writes the values in TransPara (a field key mapped to a list of values) into record kk
    /// within one transaction, and adds the touched fields to changedFlds. A one-row table gets an
    /// update from the first value, and a detail table gets one new row per value.
    /// </summary>
    private void TransData(Dictionary<string, ArrayList> TransPara, ref string changedFlds, string kk)
    {
      Dictionary<string, string> hFld = new Dictionary<string, string>();
      Dictionary<string, string> hMultiKeys = new Dictionary<string, string>();
      ESRtTable tab = new ESRtTable();
      if (changedFlds.Length > 0)
      {
        string[] ff = changedFlds.Split(';');
        foreach (string f in ff)
          hFld.Add(f.Split(':')[0], f.Split(':')[1]);
      }

      // bTrans holds what BeginTrans returned, and the commit and rollback below run only when it
      // is true.
      bool bTrans = false;
      try
      {
        bTrans = m_oLocalDba.BeginTrans();
        cESParams oPars = new cESParams();
        foreach (string key in TransPara.Keys)
        {
          if (key == "")
          {
            continue;
          }
          // A key that matches no field is skipped, as an empty key is.
          ESRtField fld = this.GetFldObj(key, m_oESTabs, ref tab);
          if (fld == null)
          {
            continue;
          }
          // Only the first value is used for a one-row field. An empty list throws here, so the
          // whole call rolls back.
          object s = TransPara[key][0];
          string sTabId = "T" + tab.Id;
          string sFldId = "F" + fld.Id;
          if (tab.Style == CESEnum_TabStyle.eTsOneRow)
          {
            // A null or empty value leaves the stored value unchanged, but the field is still
            // listed in changedFlds below.
            if (s != null && s.ToString() != "")
            {
              string sql0 = "update " + sTabId + " set " + sFldId + "='" + s.ToString().Replace("'", "''") + "' where kk='" + SqlStr(kk) + "' ";
              m_oLocalDba.ExecSql(ref sql0, oPars);
            }
          }
          else
          {
            // Keys for detail tables are gathered per table as a comma list, such as T4 ->
            // qty,price, and inserted after this loop.
            if (hMultiKeys.ContainsKey(sTabId))
            {
              hMultiKeys[sTabId] = hMultiKeys[sTabId] + "," + key;
            }
            else
            {
              hMultiKeys.Add(sTabId, key);
            }
          }
          if (hFld.ContainsKey(sTabId))
          {
            string sBefore = hFld[sTabId];
            Pubfunc.f_appItemToList(sFldId, ref sBefore, ",");
            hFld[sTabId] = sBefore;
          }
          else
          {
            hFld.Add(sTabId, sFldId);
          }
        }
        // changedFlds is rewritten here, before the detail inserts, so it keeps the new value even
        // when a later insert throws.
        if (hFld.Count > 0)
          changedFlds = joinHash(ref hFld, ";", ":", true);
        if (hMultiKeys.Count == 0)
        {
          if (bTrans)
            m_oLocalDba.CommitTrans();
          return;
        }
        foreach (string key in hMultiKeys.Keys)
        {
          string sFlds = "";
          string sValues = "";
          string sTableName = key;
          // GetFldObj below sets tab again for each key, to the table that field belongs to.
          tab = m_oESTabs.Item(sTableName);
          string[] tmpKeys = hMultiKeys[key].Split(',');
          // The number of rows comes from the first key's value list. A shorter list for a later
          // key throws out of range, and the whole call rolls back and throws.
          int m = TransPara[tmpKeys[0]].Count;

          //首先处理需要插入数据的值
          for (int j = 0; j < tmpKeys.Length; j++)//添加标识列及行号列
          {
            string s_key = tmpKeys[j];
            ESRtField fld = GetFldObj(s_key, m_oESTabs, ref tab);
            if (j == 0)
            {
              // The columns are kk and rn, then cn for multi-part tables, then the F ids in key
              // order. The values built below follow the same order.
              sFlds = "kk,rn";
              if (tab.Style == CESEnum_TabStyle.eStMulRow)
              {
                sFlds += ",cn";
              }
            }
            sFlds = sFlds + ",F" + fld.Id;
          }
          //初始化值串
          for (int i = 1; i <= m; i++)
          {
            for (int j = 0; j < tmpKeys.Length; j++)
            {
              string s_key = tmpKeys[j];
              ESRtField fld = GetFldObj(s_key, m_oESTabs, ref tab);
              if (j == 0)
              {
                // rn counts from 1 for each row, and cn is always 1.
                sValues = "'" + SqlStr(kk) + "', " + i.ToString();
                if (tab.Style == CESEnum_TabStyle.eStMulRow)
                {
                  sValues += ", 1";
                }
              }
              object s;
              s = TransPara[s_key][i - 1];
              // Every value is written as a quoted string through SqlStr, whatever the column
              // type, and null becomes ''.
              sValues = sValues + ", '" + SqlStr(s) + "'";
            }
            //构造SQL语句
            string sql = "insert into @t1(@f1) values( @f0 )";
            sql = sql.Replace("@t1", sTableName);
            sql = sql.Replace("@f1", sFlds);
            sql = sql.Replace("@f0", sValues);
            m_oLocalDba.ExecSql(ref sql, oPars);
          }
        }
        if (bTrans)
          m_oLocalDba.CommitTrans();
      }
      catch (Exception err)
      {
        // Errors are thrown on after the rollback, so the caller does not go on as if the values
        // were stored.
        if (bTrans)
          m_oLocalDba.RollbackTrans();
        throw;
      }
    }
    // new version. ts=all, case.
    public void ProcView_(ref XmlElement inputsRoot, bool bNoClearDetail, string sLockFlds, string sHideFlds)
    {
      try
      {
        // canPrintCase arrives here already set from the ACL by GetTmpDesignInfo. This block can
        // only narrow it, using the print flags of a workflow task.
        if (thisBook.canPrintCase == true)
        {
          cWorkflowRepo wfRepo = new cWorkflowRepo();
          wfRepo.Connect(m_oLocalDba);
          // When there is a work item, the current task decides: PrtReadEnabled for a read-only
          // book, PrtEnabled otherwise.
          if (!string.IsNullOrWhiteSpace(thisBook.WiId))
          {
            cWfTask wft = wfRepo.GetOneTask(thisBook.wftId, false);
            if (wfRepo.ErrNumber != 0)
              EchoErr(wfRepo);
            if (thisBook.IsReadOnly)
            {
              thisBook.canPrintCase = wft.PrtReadEnabled;
            }
            else
            {
              thisBook.canPrintCase = wft.PrtEnabled;
            }
          }
          else
          {
            // Without a work item, the repo is reconnected to m_conn and the last completed task
            // of the record decides. When there is no such task, the ACL value stays.
            wfRepo.Connect(m_conn);
            cWfTask cWft = wfRepo.GetLastCompleteTask(thisBook.RcId);
            if (wfRepo.ErrNumber != 0)
              EchoErr(wfRepo);
            if (cWft != null)
            {
              thisBook.canPrintCase = cWft.PrtReadEnabled;
            }
          }
        }
        // 允许打印
        if (thisBook.canPrintCase == true)
        {
          ESSheetPropRepo repo = new ESSheetPropRepo();
          repo.Connect(m_conn);
          repo.Init(thisBook.RtId, 0);
          repo.Load();
          // PrintProp keeps its earlier value when the stored sheet property is empty.
          if (!string.IsNullOrEmpty(repo.Prop()))
          {
            thisBook.PrintProp = repo.Prop();
          }
        }
         XmlElement tsNode = moTpRoot.SelectSingleNode("ts") as XmlElement;
        // Lock and hide states are set on the f elements first. setFldCss and setFldFormat then
        // add xl and st attributes to those same elements.
        case_setArea(ref tsNode, sLockFlds, sHideFlds, thisBook.IsReadOnly, thisBook.bWiIsReadOnly);
        //css // 写wps的格式,不写文本域的,文本域通过js来处理
        XmlElement cssNode = moTpRoot.SelectSingleNode("WebContent/css") as XmlElement;// ts我们构造,css从后台取
        if (cssNode != null)
          setFldCss(ref tsNode, ref cssNode);
        XmlElement chartsNode = moTpRoot.SelectSingleNode("WebContent/charts") as XmlElement;
        XmlElement bkNode = moTpRoot.SelectSingleNode("WebContent/bk") as XmlElement;
        //格式st
        XmlElement stsNode = moTpRoot.SelectSingleNode("WebContent/sts") as XmlElement;// ts我们构造,css从后台取
        setFldFormat(ref stsNode, ref tsNode);


        // The caller's inputsRoot is replaced with a new element, so the element it pointed to
        // before is left untouched.
        GetInputParaInRules(ref inputsRoot);
        thisBook.LinkFlds = GetLinkFlds();
      }
      catch (Exception err)
      {
        // The error is thrown again as a plain Exception carrying only the message, so the
        // original type and stack trace are not kept.
        throw new Exception(err.Message);
      }
    }
    private string GetLinkFlds()
    {
      // Builds a comma list of the ids of every field whose link type is not eltNone, in table
      // order and then field order, such as 4,9. It stays empty when no field has a link type.
      string sLinkFieldAll = "";
      for (int i = 0; i < m_oESTabs.Count; i++)
      {
        ESRtTable tab = m_oESTabs.Item(i);
        for (int j = 0; j < tab.Fields.Count; j++)
        {
          ESRtField fld = tab.Fields.Item(j);
          if (fld.LinkType != Enum_LinkType.eltNone)
          {
            Pubfunc.f_appItemToList(fld.Id.ToString(), ref sLinkFieldAll, ",");
          }
        }
      }
      return sLinkFieldAll;
    }

    /// <summary>
    /// For each xl element with a flds list, sets xl to that element's id on the t/f elements whose
    /// i is in the list. Listed ids with no field are skipped, and when two xl elements list the
    /// same field, the later one wins.
    /// </summary>
    private void setFldCss(ref XmlElement tsNode, ref XmlElement cssNode)
    {
      if (cssNode == null)
        return;
      // The predicate leaves out xl elements that have no flds attribute as well as those whose
      // flds is empty.
      XmlNodeList objList = cssNode.SelectNodes("xl[@flds!='']");
      foreach (XmlElement xlNode in objList)
      {
        string xl_id = xlNode.Attributes["id"].Value;
        string f_ids = xlNode.GetAttribute("flds");
        string[] f_id = f_ids.Split(',');
        for (int i = 0; i < f_id.Length; i++)
        {
          XmlNode node = tsNode.SelectSingleNode("t/f[@i='" + f_id[i] + "']");
          if (node != null)
            Util.SetAttribute(node, "xl", xl_id);
        }//fld循环结束
      }
    }
    void setFldFormat(ref XmlElement stsRoot, ref XmlElement tsNode)
    {
      // Matches fields the same way setFldCss does, but uses st elements and writes their id into
      // the st attribute. A missing sts root leaves ts unchanged.
      if (stsRoot == null)
        return;
      foreach (XmlElement stsNode in stsRoot.SelectNodes("st[@flds!='']"))
      {
        string style_id = stsNode.Attributes["id"].Value;
        string f_ids = stsNode.GetAttribute("flds");
        string[] f_id = f_ids.Split(',');
        for (int i = 0; i < f_id.Length; i++)
        {
          XmlNode node = tsNode.SelectSingleNode("t/f[@i='" + f_id[i] + "']");
          Util.SetAttribute(node, "st", style_id);
        }//fld循环结束
      }
    }
    /// <summary>
    /// 获取能算rule中的InputVar参数
    /// </summary>
    /// <param name="inputsRoot"></param>
    private void GetInputParaInRules(ref XmlElement inputsRoot)
    {
      XmlDocument xmlDoc = new XmlDocument();
      // The new element belongs to a new XmlDocument but is never set as that document's root; it
      // only holds the InputVars elements.
      inputsRoot = xmlDoc.CreateElement("allInputVars");
      cRuleAgent ruleAgent = new cRuleAgent();
      for (int i = 0; i < m_oRuleQrys.Count; i++)
      {
        cRuleQry rule = m_oRuleQrys.Item(i);
        // getInputVar returns entries such as a:1,b:3. Each entry must contain a colon, because
        // Substring(0, -1) throws otherwise. A rule with no input variables gets no InputVars
        // element.
        string inVars = ruleAgent.getInputVar(rule.RuleSpec);
        if(!string.IsNullOrWhiteSpace(inVars))
        {
          XmlElement rule_node = xmlDoc.CreateElement("InputVars");
         
          inputsRoot.AppendChild(rule_node);//添加
          rule_node.SetAttribute("id", rule.RuleId);
          rule_node.SetAttribute("rulename", rule.RuleName);
          string[] str = inVars.Split(',');  //多个inputvar
          for (int j = 0; j < str.Length; j++)
          {
            XmlElement var_node = xmlDoc.CreateElement("InputVar");
            // Splits at the first colon, so x:y:z gives name x and bt y:z.
            int pos = str[j].IndexOf(":");
            string varname = str[j].Substring(0, pos);
            string varbt = str[j].Substring(pos + 1);
            var_node.SetAttribute("name", varname);
            var_node.SetAttribute("bt", varbt);
            rule_node.AppendChild(var_node);
          }
        }
      }
    }
    private void case_setArea(ref XmlElement tsNode,
  string sLockFlds, string sHiddenFlds, bool isReadOnly, bool wiReadOnly = false)
    {
      // Sets each field's s attribute in ts in this order: all fields read-only when wiReadOnly,
      // then the locked fields read-only, then the hidden fields invisible. So a field that is
      // both locked and hidden ends up invisible.
      string sHiddenFldIds = ",";//方便匹配整个字符串;
      if (wiReadOnly)
      {
        XmlNodeList fldNodes = tsNode.SelectNodes("t/f");
        foreach (XmlElement fNode in fldNodes)
          fNode.SetAttribute("s", ((int)CESEnum_FldState.eState_ReadOnly).ToString());
      }
      {
        if (isReadOnly == false && !string.IsNullOrWhiteSpace(sLockFlds) && sLockFlds.Length > 0)
        {
          // Ids match only as whole items. sLockFlds 3,12 becomes ,3,12, which contains ,12, for i
          // 12 but not ,1, for i 1. Locks are skipped when isReadOnly, though wiReadOnly may
          // already have made every field read-only.
          XmlNodeList fldNodes = tsNode.SelectNodes("t/f[contains('," + sLockFlds + ",',concat(',',@i,','))]");
          foreach (XmlElement fNode in fldNodes)
            fNode.SetAttribute("s", ((int)CESEnum_FldState.eState_ReadOnly).ToString());
        }
        #region 处理需求隐藏
        {
          if (sHiddenFlds != null && sHiddenFlds.Length > 0)
          {
            string[] fldHiddens = sHiddenFlds.Split(';');
            if (fldHiddens.Length > 0)
              for (int i = 0; i < fldHiddens.Length; i++)
              {
                // Each ;-separated entry adds the text after its first colon, or the whole entry
                // when it has none, so T1:5;T2:9 gives ,5,9,.
                if (fldHiddens[i].Length > 0)
                  sHiddenFldIds = sHiddenFldIds + fldHiddens[i].Substring(fldHiddens[i].IndexOf(":") + 1) + ",";
              }
            XmlNodeList fldNodes = tsNode.SelectNodes("t/f[contains('" + sHiddenFldIds + "',concat(',',@i,','))]");
            foreach (XmlElement fNode in fldNodes)
              fNode.SetAttribute("s", ((int)CESEnum_FldState.eState_Invisible).ToString());
          }
        }
        #endregion
      }
    }
    private void GetProtectSheetInfo(string rtId, cTmpProp prop)
    {
      // Sets ProtectSheetIds to * for full protection, to a comma list of sheet ids for partial
      // protection, and to empty otherwise. ProtectPwd is set only when some sheet is protected.
      string sheetIds = "";
      if (prop.ProtectType == CESEnum_ProtectType.eAll)
        sheetIds = "*";
      else if (prop.ProtectType == CESEnum_ProtectType.ePartion)
      {
        sheetIds = "";
        cESParams cespr = new cESParams();
        cespr.SetText(0, "RtId", rtId);
        cespr.SetInt(1, "ifProtect", 1);
        // Reads sheetId from es_tmpsheet, passing RtId and ifProtect 1 as parameters. When no rows
        // come back the list stays empty, and no password is set.
        using (IESRecordset re = m_oLocalDba.SelectTable("es_tmpsheet", "sheetId", cespr, null, null, null))
        {
          while (!re.eof)
          {
            Pubfunc.f_appItemToList(re.get_fieldsInt(0, 1).ToString(), ref sheetIds, ",");
            re.MoveNext();
          }
        }
      }
      else
        sheetIds = "";
      // Runs after GetTmpDesignInfo has copied LockFormula, so eNone together with LockFormula
      // turns formula locking off on the book.
      if (prop.ProtectType == CESEnum_ProtectType.eNone && prop.LockFormula == true)
      {
        thisBook.LockFormula = false;
      }
      string protectPwd = "";
      if (!string.IsNullOrEmpty(sheetIds))
      {
        protectPwd = prop.ProtectPwd;
        // An empty template password is replaced by the one ESTmpSafeRepo returns for the session,
        // connecting with ESSystem when userLinkId is above 0. A failed lookup throws with the
        // repo's description.
        if (string.IsNullOrEmpty(protectPwd))
        {
          string sPwd = "";
          ESTmpSafeRepo oE = new ESTmpSafeRepo();
          if (m_conn.loginInfo.userLinkId > 0)
          {
            oE.Connect(m_conn, "ESSystem");
          }
          else
          {
            oE.Connect(m_conn);
          }
          if (!oE.GetPwd(m_conn.loginInfo.sesId, out sPwd))
          {
            throw new Exception(oE.ErrDescription);
          }
          protectPwd = sPwd;
        }
        thisBook.ProtectPwd = protectPwd;
      }
      thisBook.ProtectSheetIds = sheetIds;
    }
    private bool GetTmpDesignInfo(bool onCaseNew, cUserTmpAcl userTmpAcl = null)
    {
      // Loads the template, its tables, its rules and the user's permissions from the local
      // database, then copies the template properties onto thisBook. A failed template, property
      // or rule load returns false with m_err set. ACL errors go to EchoErr, and a missing safety
      // record throws.
      m_oTmp = new cTmp();
      cTmpRepo repoT = new cTmpRepo();
      repoT.Connect(m_conn, overRideKey: Util.localDbKey(m_conn));
      m_oTmp = repoT.GetOne_Local(thisBook.RtId, Util.localDbKey(m_conn));
      if (repoT.ErrNumber != 0)
      {
        m_err = repoT.ErrInfo;
        return false;
      }
      if (!repoT.GetProp_Local(Util.localDbKey(m_conn),ref m_oTmp))
      {
        m_err = repoT.ErrInfo;
        return false;
      }
      m_oESTabs = new ESRtTables();
      ESRtTableRepo resrt = new ESRtTableRepo();
      resrt.Connect(m_conn, overRideKey: Util.localDbKey(m_conn));
      m_oESTabs = resrt.GetAll_Local(thisBook.RtId, DBHelper.CreateDba2Local(Util.localDbKey(m_conn), ""), (CESEnum_TabStyle)0, false, false);

      thisBook.QryOnly = m_oTmp.QryOnly;
      // LockFormula is copied before GetProtectSheetInfo runs, because that call may turn it off
      // again.
      thisBook.LockFormula = m_oTmp.Prop.LockFormula;
      if (thisBook.isWps)
      {
        this.GetProtectSheetInfo(thisBook.RtId, m_oTmp.Prop);
      }

      cRuleQryRepo ruleQ = new cRuleQryRepo();
      ruleQ.Connect(m_oLocalDba);
      Es.Types.CESType_FilterRule filter = new Es.Types.CESType_FilterRule();
      filter.rtIds = thisBook.RtId; //限定模板Id
      // RuleType becomes a comma list of the numeric values of eCSLoad, eCSReboot and eCSInputVar.
      // The wftId filter is added only when the book has a task id above 0.
      filter.RuleType = ((int)CESEnum_CSRuleType.eCSLoad).ToString();  //过滤查询填报类公式
      filter.RuleType += "," + ((int)CESEnum_CSRuleType.eCSReboot).ToString();  //过滤启动类公式
      filter.RuleType += "," + ((int)CESEnum_CSRuleType.eCSInputVar).ToString();  //过滤参数变量公式
      if (thisBook.wftId > 0)
      {
        filter.wftId = thisBook.wftId;
      }
      m_oRuleQrys = ruleQ.GetAll(filter);
      if (ruleQ.ErrNumber != 0)
      {
        m_err = ruleQ.ErrInfo;
        return false;
      }

      m_oRuleUpds = new cRules();
      cRuleUpdRepo ruleU = new cRuleUpdRepo();
      ruleU.Connect(m_oLocalDba);
      // A new filter is used, so the RuleType list above does not carry over to the update rules.
      filter = new Es.Types.CESType_FilterRule();
      filter.rtIds = thisBook.RtId; //限定模板Id
      filter.RuleType = "";
      filter.SuperRuleType = 2;  //无条件启动
      if (thisBook.wftId > 0)
      {
        filter.wftId = thisBook.wftId;
      }
      m_oRuleUpds = ruleU.GetAll(filter);
      if (ruleU.ErrNumber != 0)
      {
        m_err = ruleU.ErrInfo;
        return false;
      }
      //处理权限，prop
      cTmp tmp = m_oTmp;
      // A caller that already holds the ACL can pass it in and skip the lookup.
      if (userTmpAcl == null)
      {
        cACMgr acMgr = new cACMgr();
        acMgr.Connect(m_conn);
        if (!acMgr.UserTmpAcl(m_conn.loginInfo.userId, thisBook.RtId, out userTmpAcl))
        {
          EchoErr(acMgr);
        }
      }
      thisBook.canPrintCase = userTmpAcl.print;
      thisBook.CanDeleteDetails = userTmpAcl.deleteDetail;
      thisBook.PopWinOnSave = tmp.Prop.PopWinOnSave;
      thisBook.NoSaveNoPrint = tmp.Prop.NoSaveNoPrint;
      // PromptPrint needs print permission as well as a template prompt setting other than
      // eDisAble.
      thisBook.PromptPrint = thisBook.canPrintCase && tmp.Prop.PromptPrint != CESEnum_PromptPrint.eDisAble;//保持和case一样
      thisBook.PromptNext = tmp.Prop.PromptNext;
      thisBook.PromptNextSilent = tmp.Prop.PromptNextSilent;
      thisBook.CheckValid = tmp.Prop.CheckValid;
      thisBook.CheckDataType = tmp.Prop.CheckDataType;
      thisBook.CloseAfterSave = tmp.Prop.CloseAfterSave;
      thisBook.NoPromptAfterSave = tmp.Prop.NoPromptAfterSave;
      thisBook.TimingSave = tmp.Prop.TimingSave;
      thisBook.TimingSaveInterval = tmp.Prop.TimingSaveInterval;
      thisBook.TimingSaveIntervalUnit = (int)tmp.Prop.TimingSaveIntervalUnit;
      thisBook.SelLockedCell = tmp.Prop.SelLockedCell;
      thisBook.SetFormat = tmp.Prop.SetFormat;
      thisBook.SaveFile = tmp.Prop.SaveFile;
      thisBook.LocalUnprotect = tmp.Prop.LocalUnprotect;
      thisBook.NoPaste = tmp.Prop.NoPaste;
      thisBook.PasteVOnly = tmp.Prop.PasteVOnly;
      thisBook.CalculationFormula = tmp.Prop.CalculationFormula;
      thisBook.CalculationFormulaUpd = tmp.Prop.CalculationFormulaUpd; 
      thisBook.ProtectType = tmp.Prop.ProtectType;

      thisBook.ForbiddenCopyNew = tmp.Prop.ForbiddenCopyNew;
      thisBook.AutoSaveFillRtfIds = tmp.Prop.AutoSaveFillRtfIds;
      thisBook.EnableShareDoc = tmp.Prop.EnableShareDoc;
      thisBook.LockSyncData = tmp.Prop.LockSyncData;
      // For a query-only template, export protection follows ProtectType unless LocalUnprotect is
      // set, and Export is off. SaveLocal comes from QrySaveLocal, and WebFillable is not set in
      // this branch.
      if (tmp.QryOnly)
      {
        thisBook.ProtectOnExport = (tmp.Prop.ProtectType != CESEnum_ProtectType.eNone);
        if (tmp.Prop.LocalUnprotect)
        {
          thisBook.ProtectOnExport = false;
        }
        thisBook.ProtectOnExportChg = false;
        thisBook.SaveLocal = tmp.QryOnly && tmp.Prop.QrySaveLocal;
        thisBook.Export = false;
      }
      else
      {
        thisBook.ProtectOnExport = tmp.Prop.ProtectOnExport;
        thisBook.ProtectOnExportChg = tmp.Prop.ProtectOnExportChg;
        thisBook.SaveLocal = userTmpAcl.saveLocal;
        thisBook.Export = userTmpAcl.export;
        // WebFillable needs both the template flag and the ACL's create permission.
        thisBook.WebFillable = m_oTmp.Prop.WebFillable && userTmpAcl.create ;
      }
      // 新增权限，可解锁的人的控制
      if (onCaseNew == false && thisBook.IsReadOnly == true)
      {
        thisBook.CanUnLock = userTmpAcl.canUnLock;
      }

      if (tmp.Prop.ProtectType != CESEnum_ProtectType.eNone)
      {
        //处理管理员和设计员权限
        if (m_conn.loginInfo.isAdmin || m_conn.loginInfo.isDesigner)
        {
          ESTmpSafeRepo esr = new ESTmpSafeRepo();
          if (this.m_conn.loginInfo.userLinkId > 0)
          {
            esr.Connect(this.m_conn, "ESSystem");
          }
          else
          {
            esr.Connect(this.m_conn);
          }
          ESTmpSafe est = esr.GetOne();
          if (est == null)
          {
            throw (new Exception(esr.ErrDescription));
          }
          bool allowEdit = est.AllowUnprotect;
          if (allowEdit)
          {
            //设计员插入
            repoT.GetDesigners(ref tmp, tmp.Name);
            thisBook.CanUnprotect = Pubfunc.ItemExists(m_conn.loginInfo.userId.ToString(), tmp.DesignerIds, ",");
          }
        }
      }

      return true;
    }

    /// <summary>
    /// 获得图片
    /// </summary>
    /// <returns></returns>
    public List<Object> getTmpPics()
    {
      // Returns null when there is no pics node. It returns an empty list when the node holds no
      // pictures with utype 1.
      XmlNode picNode = moTpRoot.SelectSingleNode("WebContent/pics");
      if (picNode == null)
        return null;
      else
      {
        List<Object> result = new List<Object>();
        foreach (XmlElement pNode in picNode.ChildNodes)
        {
          if (pNode.GetAttribute("utype") != "1") continue;
          // sh counts from 1, so sh 2 gives sheetPos 1, and a missing sh gives -1.
          int sheetPos = (Util.GetAttributeInt(pNode, "sh", 0) - 1);
          string path = pNode.GetAttribute("path");
          // Each missing or unparsable l, t, h or w value becomes 0 before Pt2Px converts it.
          double left = Pt2Px(Util.ParseDftDouble(pNode.GetAttribute("l"), 0));
          double top = Pt2Px(Util.ParseDftDouble(pNode.GetAttribute("t"), 0));
          double height = Pt2Px(Util.ParseDftDouble(pNode.GetAttribute("h"), 0));
          double width = Pt2Px(Util.ParseDftDouble(pNode.GetAttribute("w"), 0));
          string reserve = pNode.GetAttribute("r");
          string currentCell = pNode.GetAttribute("c");
          // The picture path is served under chart/ followed by the session id.
          result.Add(new { sheetPos = sheetPos, path = "chart/" + m_conn.loginInfo.sesId + "/" + path, left = left, top = top, height = height, width = width, reserve = reserve, currentCell = currentCell });
        }
        return result;
      }

    }
    // create moWbRoot
    public bool MakeTpRoot_(ref XmlElement TpRoot, Dictionary<int, string> hFldsCss)
    {
      cTmp oTmp = new cTmp();
      cTmpRepo repoT = new cTmpRepo();
      repoT.Connect(m_conn);
      // An empty result fails with R84216, the literal value a with R84217, and text that is not
      // valid XML with R84218 plus the parser message. In each of these cases TpRoot is left as
      // the caller passed it.
      string RtfCss = repoT.GetCss(thisBook.RtId, false);

      if (string.IsNullOrEmpty(RtfCss))
      {
        m_err.SetError(-1, mRm.GetString("R84216"));
        return false;
      }
      else if (RtfCss == "a")
      {
        m_err.SetError(-1, mRm.GetString("R84217"));
        return false;
      }
      XmlDocument xmlCss = new XmlDocument();
      try
      {
        xmlCss.LoadXml(RtfCss);
      }
      catch (Exception e)
      {
        m_err.SetError(-1, mRm.GetString("R84218") + e.Message);
        return false;
      }
      XmlElement root_1 = xmlCss.DocumentElement; //得到根节点        
      // TpRoot is created by xmlCss, and root_1 moves out of the document and under it. The ts XML
      // is later loaded into this same xmlCss, so root_2 has the same owner document and
      // AppendChild works without ImportNode.
      TpRoot = xmlCss.CreateElement("tp");
      TpRoot.AppendChild(root_1);

      moWebContentRoot = root_1;

      // Each cached child is null when the WebContent XML lacks it. MakeAutoFilterInfo and
      // setFldFormat return early on null.
      moCsRoot = (XmlElement)root_1.SelectSingleNode("cs");
      moBkRoot = (XmlElement)root_1.SelectSingleNode("bk");
      moCssRoot = (XmlElement)root_1.SelectSingleNode("css");
      moOptions = (XmlElement)root_1.SelectSingleNode("options");
      moAutoFilter = (XmlElement)root_1.SelectSingleNode("autofilter");
      moChartsRoot = (XmlElement)root_1.SelectSingleNode("charts");
      moStsRoot = (XmlElement)root_1.SelectSingleNode("sts");
      //format
      moFormat = new ESFormat(moStsRoot);

      string sLockIds = "";
      string sWftAcl = case_FillPropFromLocal_(thisBook.RtId, thisBook.wftId, ref sLockIds);
      ESRtTableRepo repoTS = new ESRtTableRepo();
      repoTS.ConnectLocal(Util.localDbKey(m_conn), "");
      // The ts XML is generated from the tables, the workflow task id, the task's ACL string and
      // the lock ids that case_FillPropFromLocal_ returned.
      string ts = repoTS.GenerateXML(m_oESTabs, true, thisBook.wftId, sWftAcl, thisBook.RtId, sLockIds);

      xmlCss.LoadXml(ts);
      XmlElement root_2 = xmlCss.DocumentElement; //得到根节点
      TpRoot.AppendChild(root_2);
      moTsNode = root_2;

      // WebContent的设计的内容写入本地数据库
      bool is_first = false;
      WebContentHelper.LoadWebContent2DB(m_oLocalDba, ref TpRoot, thisBook.kk, ref is_first);
      // When LoadWebContent2DB reports a first load, the WebContent XML is saved back through
      // SaveCss. A failed save returns false with the repo's error.
      if (is_first == true)
      {
        string wc = TpRoot.SelectSingleNode("WebContent").OuterXml;
        if (repoT.SaveCss(thisBook.RtId, wc) == false)
        {
          m_err.SetError(repoT.ErrNumber, repoT.ErrDescription);
          return false;
        }
      }
      this.m_hAllFormula = WebContentHelper.GetAllFormula(m_oLocalDba, thisBook.kk);

      // The recordset is disposed as soon as the ESFormat constructor returns, so moIfFormat must
      // read what it needs during construction.
      using (IESRecordset re = WebContentHelper.GetIfsts(m_oLocalDba, thisBook.kk))
      {
        moIfFormat = new ESFormat(re);
      }
      MakeSheetInfo();
      // The calculator receives m_oXlBookData.cells and sheets, so it is built after
      // MakeSheetInfo. MakeCssInfo and MakeAutoFilterInfo run after it.
      moCalculator = new ESCalculator(ref TpRoot, ref m_oXlBookData.cells, ref moFormat, ref moIfFormat, this.m_oXlBookData.sheets, m_oPushResult, m_hAllFormula);
      MakeCssInfo(hFldsCss);//合并原来的正常css
      MakeAutoFilterInfo();
      return true;
    }

    private void MakeAutoFilterInfo()
    {
      // The list is always replaced, so it is empty rather than null when there is no autofilter
      // node.
      m_oXlBookData.autoFilterInfo = new List<AutoFilterInfo>();
      if (moAutoFilter == null) return;
      foreach (XmlNode fNode in moAutoFilter.ChildNodes)
      {
        int r = Convert.ToInt32(Util.GetAttribute(fNode, "r"));
        int c = Convert.ToInt32(Util.GetAttribute(fNode, "c"));
        // The i attribute becomes the sheet index sh of each AutoFilterInfo.
        int i = Convert.ToInt32(Util.GetAttribute(fNode, "i"));
        m_oXlBookData.autoFilterInfo.Add(new AutoFilterInfo() { sh = i, r = r, c = c });
      }
    }
  }
}
