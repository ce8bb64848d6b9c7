/*
 * Holds an ordered list of report tables together with a name index, and searches across them.
 * Tables are found by position, table id, local name, a field id or name, or a sheet and cell
 * position. Field and position searches scan the tables in the order they were added and return
 * the first hit. GetIsMergeFldsOnRC collects the merged fields of row-style or column-style tables
 * that cover a given row or column. Add and Clear keep the list and the index in step.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace GarsaLio.Utility.GarsaLioCore
{
    /// <summary>
    /// XlTable的集合类
    /// </summary>
    public class XlTables : IEnumerable
    {
        /// <summary>
        /// XlTable集合
        /// </summary>
        public List<XlTable> Tables
        {
            get
            {
                // Returns the live list, so changes made through it bypass the name index kept by
                // Add.
                return m_oSet;
            }
        }
        /// <summary>
        /// 通过配置名称返回对应的报表对象
        /// </summary>
        /// <param name="localName">配置名称，例如T23</param>
        /// <returns>返回XlTable报表对象</returns>
        public XlTable GetByName(string localName)
        {
            // The first table whose LocalName matches, or null.
            return m_oSet.FirstOrDefault((t) => { return t.LocalName == localName;});
        }

        /// <summary>
        /// XlTable集合项数
        /// </summary>
        public int Count
        {
            get
            {
                // Count() on a List uses the list's Count property directly.
                return m_oSet.Count();
            }
        }

        public bool HasNoClearFlds { get; set; }

        /// <summary>
        /// 按索引判断元素是否存在
        /// </summary>
        /// <param name="index">索引名称</param>
        /// <returns>存在返回true,否则返回false</returns>
        public bool Exists(string index)
        {
            // Keyed by LocalName as given to Add. Tables added straight to Tables are not found
            // here.
            return m_hTabIndex.ContainsKey(index);
        }
        /// <summary>
        /// 按报表顺序索引返回XlTable报表对象
        /// </summary>
        /// <param name="index">索引（从0开始）</param>
        /// <returns>返回XlTable报表对象</returns>
        public XlTable Item(int index)
        {
            // Zero-based. An index out of range throws ArgumentOutOfRangeException.
            return m_oSet[index];
        }
        /// <summary>
        /// 按报表ID返回XlTable报表对象
        /// </summary>
        /// <param name="tabId">报表ID</param>
        /// <returns>返回XlTable报表对象</returns>
        public XlTable ItemById(int tabId)
        {
            // Linear scan. The first table with the id wins, and null means none matched.
            foreach (XlTable tab in m_oSet)
            {
                if (tab.TabId == tabId)
                {
                    return tab;
                }
            }
            // 没找到
            return null;
        }
        public XlTable ItemById(string localTName)
        {
            // The first character is dropped and the rest read as the id, so "T23" looks up table
            // 23.
            var tId = localTName.Substring(1);
            return this.ItemById(ConvertHelper.ToInt32(tId));
        }
        /// <summary>
        /// IEnumerable接口定义，实现枚举器
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            // 调用List<XlTable>的枚举器
            return m_oSet.GetEnumerator();
        }
        /// <summary>
        /// 新对象项添加到集合中
        /// </summary>
        /// <param name="itm">新的XlTable对象</param>
        public void Add(XlTable itm)
        {
            m_oSet.Add(itm);
            // The index stores the list count after the add, so the first table maps to 1.
            // Dictionary.Add throws on a repeated LocalName, and that happens after the table is
            // already in the list.
            m_hTabIndex.Add(itm.LocalName, m_oSet.Count);
        }
        /// <summary>
        /// 清空集合
        /// </summary>
        public void Clear()
        {
            // Both containers are cleared together so that the name index never refers to removed
            // tables.
            m_oSet.Clear();
            m_hTabIndex.Clear();
        }

        public XlField GetFld(int rtfId)
        {
            XlTable t = null;
            XlField fld = null;
            for (int i=0;i<m_oSet.Count();i++)
            {
                t = m_oSet[i];
                // Fields of this kind are named "F" plus the id, so 57 looks up "F57". The first
                // table that has it wins.
                fld = t.Fld("F" + rtfId);
                if (fld!=null)
                {
                    return fld;
                }
            }
            return null;
        }
        /// <summary>
        /// 按指标ID（数据项+日期周期）在报表集中搜索匹配的指标项
        /// </summary>
        /// <param name="localName">指标ID(数据项+日期周期)</param>
        /// <returns>返回匹配的指标项对象</returns>
        public XlField GetFld(string localName)
        {
            // A numeric name is treated as a field id and goes through the "F"-prefixed lookup.
            if (Pubfunc.IsNumeric(localName))
            {
                return this.GetFld(System.Convert.ToInt32(localName));
            }
            for (int i = 0; i < m_oSet.Count(); i++)
            {
                XlTable t = m_oSet[i];
                XlField fld = t.Fld(localName);
                if (fld != null)
                {
                    return fld;
                }
            }
            return null;
        }
        public string GetIsMergeFldsOnRC(string flag,int ROrC)
        {
            string mergeFlds = "";
            bool valid = false;
            foreach (XlTable t in m_oSet)
            {
                // The flag "r" scans only row-style tables and checks the row range. The flag "c"
                // scans only column-style tables and checks the column range. Any other flag
                // matches nothing and gives "".
                if ((t.Style == CESEnum_TabStyle.CESRow && flag == "r") || (t.Style == CESEnum_TabStyle.CESColumn && flag == "c"))
                {
                    for (int i = 0; i < t.FieldNum; i++)
                    {
                        XlField fld = t.Fld(i);
                        if (fld.IsMerge)
                        {
                            if (flag == "r")
                            {
                                // Inclusive range: a merged field spanning rows 4–6 matches ROrC
                                // values 4, 5 and 6.
                                valid = fld.Rng.r1 <= ROrC && fld.Rng.r2 >= ROrC;
                            }
                            else
                            {
                                valid = fld.Rng.c1 <= ROrC && fld.Rng.c2 >= ROrC;
                            }
                            if (valid)
                            {
                                // The names are joined into one comma-separated string, in table
                                // and field order.
                                Pubfunc.f_appItemToList(fld.LocalName, ref mergeFlds, ",", false);
                            }
                        }
                    }
                }
            }
            return mergeFlds;
        }

        /// <summary>
        /// 通过工作表顺序号和报表行列号检索指标字段
        /// </summary>
        /// <param name="sheet">工作表顺序号</param>
        /// <param name="r">行号</param>
        /// <param name="c">列号</param>
        /// <returns>以指标字段形式返回的所需数据</returns>
        public XlField FindFldByPos(int sheet, int r, int c)
        {
            XlField fld;
            foreach (XlTable tb in m_oSet)
            {
                // Only tables on the given sheet are asked. The first non-null hit is returned.
                if (tb.SheetId == sheet)
                {
                    fld = tb.FindFldByPos(r, c);
                    if (fld != null)
                    {
                        return fld;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 报表列表类
        /// 保存所有的报表
        /// </summary>
        private List<XlTable> m_oSet = new List<XlTable>();
        /// <summary>
        /// 报表索引类
        /// 保存所有的报表序号和枚举结构中索引--加快报表查找定位
        /// </summary>
        private Dictionary<string, int> m_hTabIndex = new Dictionary<string, int>();
    }

}
