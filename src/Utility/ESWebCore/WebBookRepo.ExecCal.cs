/*
 * Runs the follow-up work for a web workbook cell, either before saving or after a click:
 * recalculating formulas, auto numbering, encoding and decoding, applying rules, re-exporting
 * chart images, and re-evaluating condition formats and data validation. ExecCal chooses its steps
 * from a bit mask, or for a click runs rules only, and reports back through its ref parameters and
 * the arrCharts list. It reads and writes WebBookRepo instance state, chiefly m_hFormulaCells and
 * mhResult, whose cell entries drive the chart and condition format refresh. The classes below are
 * data holders for formulas, their referenced ranges, validation results and condition formats.
 * ESWebAllFormula adds a reverse index from each referenced cell to the formulas that read it.
 */
using System;
using System.Collections;
using System.Collections.Generic; 
using System.Xml;
using System.Linq;
using GarsaLio.Models;

namespace GarsaLio.Utility.ESWebCore
{
	public partial class WebBookRepo:ESBaseObj
	{
		#region auto
        /// <summary>
        /// Positions in ps are zero-based and become one-based t1, r1, c1 for every step; r2 and c2
        /// reach Rule_Apply only on the second path.
        /// </summary>
        internal void ExecCal(CalParamModel ps,string sUseBy,ArrayList arrCharts,ref bool bHasOps,ref bool expanded,ref string openIds,ref bool creWord,ref string startRules,int r2=-1,int c2=-1)//sUseBy:first:保存前;second:点击cell后
		{            
			// On a click only rule execution stays on, and cell refresh in Rule_Apply is turned
			// off; every other flag keeps its false default.
			bool bRefreshCells=true,bExecRules=false,bFmt=false,bDv=false;
			bool bAutoId=false,bEnc=false,bDec=false;
			bool bCalCells=false,bFmtChart=false;

			if (sUseBy=="second") //点击cell后
			{
				bExecRules=true;
				bRefreshCells=false;
				bCalCells=false;
			}
			else
			{ 				
                // Each bit of auto switches one step: 1 calculate, 2 rules, 4 charts at the cell,
                // 8 condition format at the cell, 16 validation, 32 auto id, 64 encode, 128
                // decode. For example auto=10 (8+2) runs rules and formats the cell.
                int auto = ps.auto;
				bCalCells=(auto&1)==1;                
                bExecRules = (auto & 2) == 2;
                bFmtChart = (auto & 4) == 4;
                bFmt = (auto & 8) == 8;
                bDv = (auto & 16) == 16;
                bAutoId = (auto & 32) == 32;
                bEnc = (auto & 64) == 64;
                bDec = (auto & 128) == 128;
			}
			// The chart and format keys below add the same +1 to the sheet of each mhResult entry
			// but use its r and c unchanged.
			int t1 = ps.t+1;
			int r1 = ps.r+1;
			int c1 = ps.c+1;

			if (bCalCells)
			{
				// Fills m_hFormulaCells for this cell; CalFormulas runs only when NeedCalFormulas
				// reports work.
				moCalculator.getNeedCalCellsByParam(t1,r1,c1,m_hAllFormula,ref m_hFormulaCells);//由单元格参数取得待计算列表
                
				if( NeedCalFormulas){
					CalFormulas();
				}
			}
            if (bAutoId)
            {//自动编号
                MakeAutoIdByPosition(t1, r1, c1);
                
            }
            if (bEnc)
            {                
                EncodeByPosition(t1, r1, c1);                
            }
            if (bDec)
            {
                DecodeByPosition(t1, r1, c1);
            }
            

			if (bExecRules) //执行规则
			{					
				//标识tag
				string rules="";
				// Finds the f range on sheet t1 that contains the cell. When none matches, the
				// method returns at once, so charts, condition formats and validation are skipped
				// as well.
				XmlElement fnode = GetTsNode().SelectSingleNode("t/f[@sh='"+t1+"' and @r1<="+r1+" and @r2>="+r1+" and @c1<="+c1+" and @c2>="+c1+"]") as XmlElement;
				if(fnode==null) return ;
				if (fnode.Attributes.GetNamedItem("rules")!=null)
					rules= fnode.GetAttribute("rules");
				if (rules!="")
				{
					// For the three rule types listed, Op item 8 with a passing ExecStartCond
					// queues the id in startRules, and unless Op holds 1 or 5 the id is dropped
					// from rules so Rule_Apply never sees it. Ids missing from RulesAll are
					// skipped but stay in rules.
					string[] ids=rules.Split(',');
					foreach(var ruleId in ids){
                        CaseBookRule it = thisBook.RulesAll.Find(o => o.Id==ruleId);
						if(it==null)continue;
                        if (it.Type == Enum_RuleType.生成word || it.Type == Enum_RuleType.自动计算 || it.Type == Enum_RuleType.自动编号)
						{
                            if (Pubfunc.f_itemExists("8", it.Op, ",") && ExecStartCond(ruleId))
                            {
                                Pubfunc.f_appItemToList(ruleId, ref startRules);
                            }

							if(!Pubfunc.f_itemExists("1",it.Op,",") && !Pubfunc.f_itemExists("5",it.Op,","))
								Pubfunc.f_removeItemFromList( ruleId ,ref rules); 
						}
					}
				}
                if (rules != "")
				{
					int t2=-1,s2=-1;
					// Click positions are forwarded only on the second path; otherwise both stay
					// -1.
					if(sUseBy=="second"){ t2=r2;s2=c2; }
                    Rules oR = new Rules(this, m_conn);
					string openid="",wordFile="";
					oR.Rule_Apply( sUseBy,new List<string>(rules.Split(',')), null,ref bHasOps,
                        ref expanded,ref openid,ref wordFile, 
						bRefreshCells, t1, r1, c1, t2, s2,true);
					// A non-empty word file from the applied rules sets creWord, and the returned
					// openid is merged into openIds for the caller.
					if(!string.IsNullOrEmpty(wordFile))
						creWord=true;

					Pubfunc.f_appItemToList(openid,ref openIds);//各规则计算后要求展开的模板id
					if(sUseBy=="second")
						expanded=true;
				}
			}//end 执行规则

			// hChartIds makes each chart image export once per call. iChartCnt is zero when there
			// is no charts element, which keeps both chart loops from using a null cs.
			XmlNode cs= GetTpRoot().GetElementsByTagName("charts").Item(0);
			Dictionary<string,string> hChartIds=new Dictionary<string,string>();
            int iChartCnt = 0; 
            string sCid="";
			if (cs!=null)    iChartCnt=  cs.ChildNodes.Count;
			if(mhResult!=null &&mhResult.Count>0 && hChartIds.Count<iChartCnt)
			{ 
				foreach ( Dictionary<string,object> cellInfo in mhResult.Values) 
				{
					int cellt = Convert.ToInt32(cellInfo["t"])+1;
					int cellr = Convert.ToInt32(cellInfo["r"]);
					int cellc =Convert.ToInt32(cellInfo["c"]);
					// Matches charts with a type 0 item on the result cell's sheet whose r1..r2
					// and c1..c2 include the cell. The name added to arrCharts joins sheet and
					// chart number, e.g. chartImg1_3.
					XmlNodeList arrCharts1=cs.SelectNodes("chart[descendant::item[@type=0 and @sheet="+cellt+" and @r1<="+cellr+" and @r2>="+cellr+" and @c1<="+cellc+" and @c2>="+cellc+"]]");
					foreach(XmlElement it in arrCharts1)
					{
						sCid= it.GetAttribute("no");
						if(!hChartIds.ContainsKey(sCid))
						{
							hChartIds.Add(sCid,sCid);
							ESFormat oFormatX=new ESFormat((XmlElement)GetTpRoot().SelectSingleNode("WebContent").SelectSingleNode("sts"));
							EsMsChart.ExportOneChartImage((XmlElement)it,m_oXlBookData.cells,oFormatX,GetTpRoot());
							arrCharts.Add("chartImg"+it.GetAttribute("sheet")+"_"+it.GetAttribute("no"));
							// Together with the outer break, this stops scanning once every chart
							// has been exported.
							if(hChartIds.Count>=iChartCnt)
								break;
						}
					}
					if(hChartIds.Count>=iChartCnt)
						break;
				}
			}
            if (bFmtChart && hChartIds.Count < iChartCnt)
			{
				// Same lookup for the ps cell itself; it runs only with bit 4 set while some chart
				// is still unexported.
				XmlNodeList chartNodes= cs.SelectNodes("chart[descendant::item[@type=0 and @sheet="+t1+" and @r1<="+r1+" and @r2>="+r1+" and @c1<="+c1+" and @c2>="+c1+"]]");
				foreach(XmlElement it in chartNodes)
				{
					sCid= it.GetAttribute("no");
					if(!hChartIds.ContainsKey(sCid))
					{
						hChartIds.Add(sCid,sCid);
						ESFormat oFormatX=new ESFormat((XmlElement)GetTpRoot().SelectSingleNode("WebContent").SelectSingleNode("sts"));
						EsMsChart.ExportOneChartImage((XmlElement)it,m_oXlBookData.cells,oFormatX,GetTpRoot());
						arrCharts.Add("chartImg"+it.GetAttribute("sheet")+"_"+it.GetAttribute("no"));
					}
				}
			}
			//强制进行条件格式设置
            Dictionary<string, ESWebFmtCond> hFcs = WebContentHelper.GetAllFcs(
                m_oLocalDba,
                this.thisBook.kk
                , 0, 0, 0, true);//条件格式缓存

            // Condition formats are re-applied whenever any are cached, even without bit 8; bit 8
            // only adds the ps cell to the keys.
            if (hFcs != null && hFcs.Count > 0)
            {
                List<String> cks = new List<string>();
                if (mhResult != null && mhResult.Count > 0)
                {
                    // Keys are sheet-row-column with the one-based sheet, e.g. t=0, r=5, c=3 gives
                    // 1-5-3; they pick which cached condition formats are applied to mhResult.
                    cks = mhResult.Values.Select(t => string.Format("{0}-{1}-{2}", Convert.ToInt32(t["t"]) + 1, t["r"], t["c"])).ToList();
                }
                if(bFmt)
                    cks.Add(string.Format("{0}-{1}-{2}", t1, r1, c1));
                Dictionary<string, ESWebFmtCond> hFcCpy = WebContentHelper.getFmtConditionByParam(hFcs, cks);
                if (hFcCpy.Count > 0)
                {
                    moCalculator.appFmtCondition(hFcCpy, ref mhResult);
                }
            }
            if (bDv) { 
                // Validation is checked at the one-based ps cell, and its outcome goes into
                // mhResult.
                CalDataValidation(ref mhResult, t1, r1, c1);
            }
            
		}
		#endregion

        #region 优化 ddddd
        //-----返回FillAllFieldCells所需的数据源typeId,fldIdsHasAutoIdBeforeSave,fldsHasBarcodeBefSave等
        internal class CESType_FillProp
        {
            public int  tId=0;
            public string rtId="";             
            public string fldsHasAuth="";
            public string fldsHasAutoIdBefsave="";
            public string IndexSpec="";
            public string fldIdsHasAutoIdBeforeSave=""; 
            public String  fldsHasBarcodeBefSave="";
        }
	#endregion

    }

	#region spark2013 20130123
	//应用于公式、数据有效性条件、条件格式的array	
	//保留到工作表级
	public class ESWebAllFormula : Dictionary<string,ESWebFormula>
	{
		/// <summary>
		/// Reverse index keyed by sheet-row-column of each cell named in a formula's pas; each list
		/// holds, without duplicates, the keys of the formulas that reference that cell.
		/// </summary>
		private Dictionary<string, List<string>> maps = new Dictionary<string, List<string>>();
        public ESWebAllFormula()
        {
			
		}
		#region
		/// <summary>
		/// Hides Dictionary.Add so entries are also indexed in maps. The indexer setter, or Add
		/// through a base Dictionary reference, skips maps. base.Add throws on a duplicate key
		/// before maps is touched.
		/// </summary>
		public new void Add(string key,ESWebFormula value)
		{
			base.Add(key,value);
			AddMapItem(key, value);
		}
		private void AddMapItem(string key, ESWebFormula it)
		{
			if (it.HasPa)
			{
				int r, c;
				string sCk;
				foreach (var pa in it.pas)
				{
					// Bounds are inclusive and walked cell by cell, so rows 1..3 by columns 2..4
					// add nine keys; an inverted range adds none.
					for (r = pa.r1_pc; r <= pa.r2_pc; r++)
					{
						for (c = pa.c1_pc; c <= pa.c2_pc; c++)
						{
							sCk = string.Format("{0}-{1}-{2}", pa.sh, r, c);
							if (!maps.ContainsKey(sCk))
							{
								maps.Add(sCk, new List<string> { key });
							}
							else if (!maps[sCk].Contains(key))
							{
								maps[sCk].Add(key);
							}
						}
					}
				}
			}
		}
        #endregion
        //20130225 根据jsob.mFormulaCells构造ESWebAllFormula
        public ESWebAllFormula(Dictionary<string,ESWebFormula> dic)
        {
            // Going through this.Add builds maps for every copied entry.
            foreach (string key in dic.Keys)
            {
                ESWebFormula it = dic[key];
                this.Add(key, it);
            }            
        }

        /// <summary>
        /// Looks the cell up in maps and returns the formulas that reference it; empty when none
        /// do.
        /// </summary>
        internal List<ESWebFormula> GetFsByParam(int sh, int r, int c)
        {
            List<ESWebFormula> rs = new List<ESWebFormula>();
            if (this.Count == 0) return rs;
            string sCk = string.Format("{0}-{1}-{2}", sh, r, c);
            if (maps.ContainsKey(sCk))
            {
                foreach (var key in maps[sCk])
                {
                    rs.Add(this[key]);
                }
            }
            return rs;
        }


        /// <summary>
        /// Unlike GetFsByParam this ignores maps and tests the dictionary's own keys, returning
        /// only keys stored in sheet-row-column form inside the inclusive rectangle.
        /// </summary>
        internal List<string> GetFsByRng(int sh, int r1, int c1, int r2, int c2)
        {
            List<string> rs = new List<string>();
            if (this.Count == 0) return rs;
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    string sCk = string.Format("{0}-{1}-{2}", sh, r, c);
                    if (this.ContainsKey(sCk))
                    {
                        rs.Add(sCk);
                    }
                }
            }
            return rs;
        }

    }
	//t,sh编号务必不同
	public class ESWebFormula
	{
        public int t = 0;
        public int i = 0;
        public int sh = 0;
        public int r = 0;
        public int c = 0;
        public int deep = 0;
        public string id = "";
        public string txt = "";
        public string txt1 = "";
        /// <summary>
        /// HasPa is true once pas has an entry, and only then does ESWebAllFormula index the
        /// formula.
        /// </summary>
        public List<ESWebFormulaPa> pas=new List<ESWebFormulaPa>();
        public bool HasPa
        {
            get { return pas.Count > 0; }
        }
	}
	//公式相对地址
	public class ESWebFormulaPa
	{
        public int t = 0;
        public int sh = 0;
        /// <summary>
        /// AddMapItem indexes the rows and columns between these _pc bounds, inclusive; the string
        /// _pa fields are not read there.
        /// </summary>
        public int r1_pc = 0;
        public int c1_pc = 0;
        public int r2_pc = 0;
        public int c2_pc = 0;
        public int i = 0;
        public string id = "";
        public string r1_pa = "";
        public string c1_pa = "";
        public string r2_pa = "";
        public string c2_pa = "";
        public string txt = "";
	}
	//数据有效性检测结果	
	public class ESWebDv
	{
        public int sh = 0;
        public int r = 0;
        public int c = 0;
        public int t = 0;
        public int op = 0;
        public int as_ = 0;
        public ESWebFormula fm1 = null;
        public ESWebFormula fm2 = null;
        public string id = "";
        public string it = "";
        public string im = "";
        public string et = "";
        public string em = "";
        public string ib = "";
        public string si = "";
        public string se = "";
        public string ime = "";
    }
	//条件格式对象
	public class ESWebFmtCond
	{
        public int sh = 0;
        public int r = 0;
        public int c = 0;
        public string id = "";
        public string xl = "";
        /// <summary>
        /// Each ESWebFmtCond groups the condition items for one cell sh, r, c, and each item can
        /// carry two formulas in fm1 and fm2.
        /// </summary>
        public List<ESWebFmtCondItem> fcs = new List<ESWebFmtCondItem>();
	}
	//20130331 条件格式替换
	public class ESWebFmtCondItem
	{
        public int i = 0;
        public int type = 0;        
        public int op = 0;
        public int stopIfTrue = 0;        
        public ESWebFormula fm1 = null;
        public ESWebFormula fm2 = null;
        public string id = "";
        public string xl = "";        
        public string t = "";        
        public string top = "";
	}
	#endregion

}
