/*
 * Renders chart definitions from a report template's XML as PNG images, using the
 * System.Web.UI.DataVisualization chart control and taking series data from a three-level
 * sheet/row/column cell array. ExportChartImages walks each chart element and calls
 * ExportOneChartImage for it. ExportOneChartImage builds a Chart, applies border and background,
 * and adds one Series per datasource/series node through ExportOneSeries. It then sets title, axes
 * and legend, sizes the control and saves the file named by the fileName attribute. Along the way,
 * Excel-style chart, marker, label, tick, border and number-format codes are mapped onto
 * chart-control settings. The format helper and template root sit in static fields that getValues
 * reads, so they persist across calls.
 */
namespace GarsaLio.Utility.GarsaLioCore
{
    using CLDBCommon;
    using GarsaLio.Models;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Resources;
    using System.Web.UI.DataVisualization.Charting;
    using System.Xml;

    /// <summary>
    /// All members are static, and the empty constructor below does nothing, so every export call
    /// in the process reads and writes the same fields declared here: the type table, the format
    /// helper, the template root and the error text.
    /// </summary>
    public class EsMsChart
    {
        public EsMsChart()
        {
        }
        /// <summary>
        /// Maps the numeric chart-type codes read from a chartType element to the XlChartType
        /// values understood by SetSerisPropByXlChartType; it starts empty and is filled once, on
        /// first lookup, by InitOwCType.
        /// </summary>
        private static Dictionary<owcChartType, XlChartType> m_hOwcChartTypes = new Dictionary<owcChartType, XlChartType>();
        /// <summary>
        /// Cell number-format helper that getValues asks for the format of a value range's first
        /// cell; it is replaced only when an export entry point receives a non-null argument, so it
        /// keeps the last one passed.
        /// </summary>
        private static ESFormat m_oEsFormat;
        /// <summary>
        /// Report template root; getValues queries it for the ts/t/f node covering a range to
        /// decide whether values become dates, and hands it to the format helper. Like the helper
        /// above, it is overwritten only by non-null arguments.
        /// </summary>
        private static XmlElement m_oTpRoot;
        /// <summary>
        /// Resource strings: the message substituted for one load error in ExportChartImages, and
        /// the year, month, day, hour, minute, second and AM/PM words used to recognise localized
        /// date and time formats.
        /// </summary>
        private static ResourceManager mRm = GarsaLio.Resources.res.ResourceManager;
        /// <summary>
        /// 错误信息
        /// </summary>
        public static string m_sErr = "";

        #region 导出报表图形图像

        /// <summary>
        /// 导出报表图形
        /// </summary>
        /// <param name="ChartsNode">报表图形所在节点</param>
        /// <param name="arrTotal">图表所引用的数据</param>
        /// <param name="esFormat">数据格式化类</param>
        /// <param name="tpRoot">报表模板根节点</param>
        /// <returns>是否成功</returns>
        public static bool ExportChartImages(XmlElement ChartsNode, List<List<List<cell>>> arrTotal, ESFormat esFormat, XmlElement tpRoot)
        {
            // Only non-null arguments replace the shared helper and template root, so a caller may
            // pass null to reuse those from an earlier call.
            if (esFormat != null)
            {
                m_oEsFormat = esFormat;
            }
            if (tpRoot != null)
            {
                m_oTpRoot = tpRoot;
            }
            // The error text is cleared on each call, so a message left by an earlier failed
            // export is not reported after a later success.
            m_sErr = "";
            // An absent charts node, or one with no child elements, counts as success because
            // there is nothing to render.
            if (ChartsNode == null || ChartsNode.ChildNodes.Count == 0)
            {
                return true;
            }
            try
            {
                // Charts are rendered in document order. The first exception ends the loop, so
                // charts after a failing one are not produced, while image files saved for earlier
                // charts remain on disk.
                foreach (XmlElement ChartNode in ChartsNode)
                {
                    // No helper or template root is passed here, so ExportOneChartImage and
                    // getValues use the fields set at the top of this method.
                    ExportOneChartImage(ChartNode, arrTotal);
                }
            }
            catch (Exception ex)
            {
                m_sErr = ex.Message;
                // A type-load failure whose message names both mscorlib and System.DateTimeOffset
                // is replaced by the resource message R84100; any other exception message is kept
                // as it is.
                if (m_sErr.IndexOf("System.TypeLoadException") >= 0 && m_sErr.IndexOf("mscorlib") >= 0 && m_sErr.IndexOf("System.DateTimeOffset") >= 0)
                {
                    m_sErr = mRm.GetString("R84100");
                }
                // Failure is reported only as false with m_sErr holding the message; the exception
                // is not rethrown to the caller.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否为饼形图或环形图
        /// </summary>
        /// <param name="ChartType"></param>
        /// <returns></returns>
        private static bool IsPieOrDoughnutChart(SeriesChartType ChartType)
        {
            // Pie and doughnut series get shared special handling elsewhere: separate stacked
            // chart areas when there are several series, slice angle, doughnut radius, and the
            // PieLabelStyle property.
            return (ChartType == SeriesChartType.Pie || ChartType == SeriesChartType.Doughnut);
        }

        /// <summary>
        /// 是否为柱形图
        /// </summary>
        /// <param name="ChartType"></param>
        /// <returns></returns>
        private static bool IsColoumnChart(SeriesChartType ChartType)
        {
            // Only the plain Column type counts here; stacked column types return false, so
            // ExportChartGroup skips its gap-width handling for them.
            return (ChartType == SeriesChartType.Column);
        }

        /// <summary>
        /// 导出一个图形
        /// </summary>
        /// <param name="ChartNode">图形所在的xml节点</param>
        /// <param name="mArrV">取报表相对应数据区域的数据</param>
        /// <param name="esFormat">数据格式化类</param>
        /// <param name="tpRoot">报表模板根节点</param>
        public static void ExportOneChartImage(XmlElement ChartNode, List<List<List<cell>>> mArrV, ESFormat esFormat = null, XmlElement tpRoot = null)
        {
            // As in ExportChartImages, the shared helper and template root change only when
            // non-null arguments are given, which lets a caller render a single chart with its own
            // settings.
            if (esFormat != null)
            {
                m_oEsFormat = esFormat;
            }
            if (tpRoot != null)
            {
                m_oTpRoot = tpRoot;
            }
            // A fresh control per chart. Its one default area receives the plot background, the 3D
            // style and the axes; several pie or doughnut series replace it with their own areas.
            Chart oChartCtl = new Chart();
            ChartArea oChartArea = oChartCtl.ChartAreas.Add("DefaultArea");


            #region 设置边框

            // RoundedCorners selects the embossed skin and ignores any Border child. Otherwise a
            // Border child sets the outline, and when there is none a solid, semi-transparent dark
            // line (alpha 64) is drawn.
            if (Util.GetXmlAttrBool(ChartNode, "RoundedCorners", false))
            {
                oChartCtl.BorderSkin.SkinStyle = BorderSkinStyle.Emboss;
            }
            else
            {
                if (!SetBorder(ref ChartNode, ref oChartCtl))
                {
                    oChartCtl.BorderlineDashStyle = ChartDashStyle.Solid;
                    oChartCtl.BorderlineColor = Color.FromArgb(64, 64, 64, 64);
                }
            }
            #endregion

            #region 整体背景色

            string sBgColor = Util.GetXmlAttrStr(ChartNode, "bgColor", "");
            if (!string.IsNullOrEmpty(sBgColor))
            {
                // ColorTranslator.FromHtml accepts forms such as #RRGGBB or named colors; a value
                // it cannot parse raises an exception that ends the batch.
                oChartCtl.BackColor = ColorTranslator.FromHtml(sBgColor);
            }
            #endregion

            #region 图标区域背景色

            string sBgColorPlot = Util.GetXmlAttrStr(ChartNode, "bgColorPlot", "");
            // The plot area falls back to the overall background color when bgColorPlot is empty,
            // so setting only bgColor colors both the chart and its plot area.
            if (!string.IsNullOrEmpty(sBgColorPlot) || !string.IsNullOrEmpty(sBgColor))
            {
                oChartArea.BackColor = ColorTranslator.FromHtml(string.IsNullOrEmpty(sBgColorPlot) ? sBgColor : sBgColorPlot);
            }
            #endregion

            #region 逐个设定系列属性

            // Series are read from datasource/series under the chart node; an empty list still
            // produces an image with title, axes and legend but no data.
            XmlNodeList seriesNodes = ChartNode.SelectNodes("datasource/series");
            // These two flags are passed by reference into every series and only ever raised, so
            // one 3D or clustered-3D series switches the whole default area.
            bool is3D = false;
            bool Area3DStyleIsClustered = false;

            // The chart-wide type comes from a ChartType attribute, read directly as an
            // XlChartType code, or else from the text of a chartType child. That text is treated
            // as an owcChartType code and translated through the lookup table; non-numeric text
            // leaves the code at 0.
            int iChartType = 0;
            if (ChartNode.HasAttribute("ChartType"))
            {
                iChartType = ConvertHelper.ToInt32(ChartNode.Attributes["ChartType"].Value);
            }
            else
            {
                XmlElement chartTypeNode = ChartNode.SelectSingleNode("chartType") as XmlElement;
                if (VBFuncs.IsNumeric(chartTypeNode.InnerText))
                {
                    iChartType = ConvertHelper.ToInt32(chartTypeNode.InnerText);
                    // GetowCType2xlType indexes a dictionary, so a code missing from InitOwCType
                    // raises KeyNotFoundException, which the batch turns into a failure.
                    iChartType = (int)EsMsChart.GetowCType2xlType((owcChartType)iChartType);
                }
            }

            int seriesIndex = 0;
            // DisplayBlanksAs defaults to xlNotPlotted and decides how empty value cells are
            // stored by getValues; categories always use xlNotPlotted regardless of this setting.
            XlDisplayBlanksAs DisplayBlanksAs = (XlDisplayBlanksAs)Util.GetXmlAttrInt(ChartNode, "DisplayBlanksAs", (int)XlDisplayBlanksAs.xlNotPlotted);
            foreach (XmlElement seriesNode in seriesNodes)
            {
                // seriesIndex drives the automatic marker cycle and the ring layout of
                // multi-series pie or doughnut charts; seriesNodes.Count is passed so that layout
                // can divide the available space.
                ExportOneSeries(oChartCtl, seriesNode, mArrV, seriesIndex, seriesNodes.Count, iChartType, DisplayBlanksAs, ref is3D, ref Area3DStyleIsClustered);
                seriesIndex++;
            }
            // 3D and clustering are applied to the default area only after every series has
            // reported its flags.
            if (is3D)
            {
                oChartArea.Area3DStyle.Enable3D = true;
            }
            if (Area3DStyleIsClustered)
            {
                oChartArea.Area3DStyle.IsClustered = true;
            }
            #endregion

            // Title, axes and legend are read from chartOption and axes children of the chart
            // node; ExportAxes targets the area created above, not the per-series areas added for
            // pie rings.
            ExportTitle(oChartCtl, ChartNode);
            ExportAxes(oChartArea, ChartNode);
            ExportLegend(oChartCtl, ChartNode);

            // Width and height are converted with Util.Pt2Px; a non-positive result falls back to
            // 100 pixels on that side.
            int iWidth = Util.Pt2Px(ChartNode.Attributes["width"].Value);
            int iHeight = Util.Pt2Px(ChartNode.Attributes["height"].Value);
            iWidth = iWidth <= 0 ? 100 : iWidth;
            iHeight = iHeight <= 0 ? 100 : iHeight;
            oChartCtl.Width = iWidth;
            oChartCtl.Height = iHeight;
            // The finished chart is written as PNG to the path held in the fileName attribute.
            oChartCtl.SaveImage(ChartNode.GetAttribute("fileName"), ChartImageFormat.Png);
        }

        /// <summary>
        /// 导出一个系列图形
        /// </summary>
        /// <param name="chartCtl">图形控件</param>
        /// <param name="seriesNode">一个系列数据</param>
        /// <param name="mArrV">报表相对应数据区域的数据</param>
        /// <param name="idx">序列号从0开始</param>
        /// <param name="seriesCount">序列数票</param>
        /// <param name="totalChartType">图形类型</param>
        /// <param name="displayBlanksAs">设置空单元格的显示方式</param>
        /// <param name="is3D"></param>
        /// <param name="Area3DStyleIsClustered"></param>

        private static void ExportOneSeries(Chart chartCtl, XmlElement seriesNode, List<List<List<cell>>> mArrV, int idx, int seriesCount, int totalChartType, XlDisplayBlanksAs displayBlanksAs, ref bool is3D, ref bool Area3DStyleIsClustered)
        {
            // A caption of type 0 is a cell reference: sheet, r1 and c1 are 1-based and shifted to
            // 0-based indexes into mArrV. Any other type, or a missing type attribute (default 1),
            // uses the caption's inner text.
            XmlElement oNodeCaption = seriesNode.SelectSingleNode("caption") as XmlElement;
            string sCaption = "";
            int iSheetIndex, iRow, iCol;
            if (Util.GetXmlAttrInt(oNodeCaption, "type", 1) == 0)
            {
                iSheetIndex = System.Convert.ToInt32(oNodeCaption.GetAttribute("sheet")) - 1;
                iRow = System.Convert.ToInt32(oNodeCaption.GetAttribute("r1")) - 1;
                iCol = System.Convert.ToInt32(oNodeCaption.GetAttribute("c1")) - 1;
                // If the referenced cell lies outside the data, the method returns before the
                // Series is added, so the whole series is left out of the chart. Example: sheet=1,
                // r1=3, c1=2 reads mArrV[0][2][1].
                if (iSheetIndex < mArrV.Count && iRow < mArrV[iSheetIndex].Count && iCol < mArrV[iSheetIndex][iRow].Count)
                {
                    sCaption = mArrV[iSheetIndex][iRow][iCol].v;
                }
                else
                {
                    return;
                }
            }
            else
            {
                sCaption = oNodeCaption.InnerText;
            }

            if (!string.IsNullOrEmpty(sCaption))
            {
                sCaption = sCaption.Trim();
            }

            // IsXValueIndexed places points by their index, so categories are spaced evenly and
            // text category values can be bound as X values.
            Series oChartSeri = chartCtl.Series.Add(sCaption);
            oChartSeri.IsXValueIndexed = true;
            #region 设置图形类型和图形样式

            int iChartType = 0;
            // A ChartType attribute on the series overrides the chart-wide type, which allows
            // combination charts; the value is read as an XlChartType code.
            if (seriesNode.HasAttribute("ChartType"))
            {
                iChartType = System.Convert.ToInt32(seriesNode.GetAttribute("ChartType"));
            }
            else
            {
                iChartType = totalChartType;
            }

            bool bExploredPie = false;
            bool bShowMarker = false;
            bool bIs3D = false;
            // SetSerisPropByXlChartType sets the series type and drawing style and reports through
            // its ref flags whether the series is 3D, exploded or marked; it may also raise the
            // shared clustered flag. An unsupported code throws and fails the batch.
            SetSerisPropByXlChartType((XlChartType)iChartType, ref bIs3D, oChartSeri, ref Area3DStyleIsClustered, ref bExploredPie, ref bShowMarker);

            // bIs3D belongs to this series; only a true value is copied out, so the caller's flag
            // accumulates over the series loop.
            if (bIs3D)
            {
                is3D = true;
            }

            // Markers take their style from the series MarkerStyle attribute or the automatic
            // cycle, and their size from MarkerSize (default 7) converted by Util.Pt2Px.
            if (bShowMarker)
            {
                oChartSeri["ShowMarkerLines"] = "true";
                oChartSeri.MarkerStyle = XlMarkerStyle2MarkerStyle(seriesNode, idx);
                oChartSeri.MarkerSize = Util.Pt2Px(Util.GetXmlAttrInt(seriesNode, "MarkerSize", 7));
            }

            // Lines and splines are drawn 2.25 points wide, converted by Util.Pt2Px; a Border
            // child handled at the end of this method replaces this width through SetBorder.
            if (oChartSeri.ChartType == SeriesChartType.Line || oChartSeri.ChartType == SeriesChartType.Spline)
            {
                oChartSeri.BorderWidth = Util.Pt2Px(2.25f);
            }

            // With more than one series, each pie or doughnut series gets its own full-size
            // transparent area with a shrinking inner plot, so the series draw as concentric
            // rings. The first series clears all areas, including the default area created by the
            // caller.
            if (seriesCount > 1 && IsPieOrDoughnutChart(oChartSeri.ChartType))
            {
                //饼图Doughnut.  多个图形使用同一个绘图区
                if (idx == 0)
                {
                    chartCtl.ChartAreas.Clear();
                }
                int totalPercent = 100;
                if (oChartSeri.ChartType == SeriesChartType.Doughnut)
                {
                    // Inside this branch the series is a doughnut, so the selector resolves to the
                    // doughnut ChartGroup under the chart node, whose DoughnutHoleSize reduces the
                    // space shared by the rings.
                    XmlElement oChartGroupNode = seriesNode.ParentNode.ParentNode.SelectSingleNode("ChartGroups/ChartGroup[@type=" + (oChartSeri.ChartType == SeriesChartType.Pie ? (int)XlChartGroupsType.PieGroups : (int)XlChartGroupsType.DoughnutGroups) + "]") as XmlElement;
                    totalPercent = 100 - Util.GetXmlAttrInt(oChartGroupNode, "DoughnutHoleSize", 0);
                }
                // totalPercent / seriesCount is integer division before widening to float.
                // Example: a pie with 2 series gives 50; series 0 gets inner plot (0,0,100,100)
                // and series 1 gets (25,25,50,50). A doughnut with hole 50 and 2 series gives 25,
                // so series 1 gets (12.5,12.5,75,75).
                float intervalPercent = totalPercent / seriesCount;
                float currInnerPercent = 100 - intervalPercent * idx;
                ChartArea oChartArea = new ChartArea("AREA" + idx);
                oChartArea.Position = new ElementPosition(0, 0, 100f, 100f);
                oChartArea.InnerPlotPosition = new ElementPosition((100 - currInnerPercent) / 2, (100 - currInnerPercent) / 2, currInnerPercent, currInnerPercent);
                oChartArea.BackColor = Color.Transparent;
                chartCtl.ChartAreas.Add(oChartArea);

                // The series is tied to its area by name, so this must match the AREA-plus-index
                // name given to the area above.
                oChartSeri.ChartArea = "AREA" + idx;
            }
            #endregion

            #region 设置坐标值

            // Categories and values come from the same cell array. arrValues is still null during
            // the category pass; getValues does not touch it when gathering categories.
            List<object> arrCatagory = new List<object>();
            List<object> arrValues = null;

            string numberFormat = "";
            string numberFormatLocal = "";

            XmlNodeList nodes = seriesNode.SelectNodes("catagory/item");
            foreach (XmlElement oNodeC in nodes)
            {
                // Category cells always use xlNotPlotted, and empty categories are replaced by
                // runs of spaces inside getValues.
                getValues(oNodeC, mArrV, "catagory", ref arrCatagory, ref arrValues, ref numberFormat, ref numberFormatLocal, XlDisplayBlanksAs.xlNotPlotted);
            }
            arrValues = new List<object>();
            XmlNodeList itemNodes = seriesNode.SelectNodes("values/item");
            foreach (XmlElement itemNode in itemNodes)
            {
                // Each value item may overwrite numberFormat and numberFormatLocal, so the last
                // value item's first cell decides the format later used for value labels.
                getValues(itemNode, mArrV, "value", ref arrCatagory, ref arrValues, ref numberFormat, ref numberFormatLocal, displayBlanksAs);
            }
            #region 设置X和Y坐标值

            // When both lists have entries, the longer one is cut to the shorter length before
            // binding. Example: 5 categories and 3 values bind categories 0 to 2 with the 3
            // values. Without categories, values bind by index alone; with no values, the series
            // has no points.
            if (arrCatagory.Count > 0)
            {
                if (arrCatagory.Count > arrValues.Count)
                {
                    oChartSeri.Points.DataBindXY(arrCatagory.GetRange(0, arrValues.Count), arrValues);
                }
                else if (arrCatagory.Count < arrValues.Count)
                {
                    oChartSeri.Points.DataBindXY(arrCatagory, arrValues.GetRange(0, arrCatagory.Count));
                }
                else
                {
                    oChartSeri.Points.DataBindXY(arrCatagory, arrValues);
                }
            }
            else if (arrValues.Count > 0)
            {
                oChartSeri.Points.DataBindY(arrValues);
            }
            #endregion

            // Exploded chart types set the Exploded custom property on every bound point, which is
            // why this step follows data binding.
            if (bExploredPie)
            {
                foreach (DataPoint p in oChartSeri.Points)
                {
                    p["Exploded"] = "true";
                }
            }
            #endregion

            #region 数据标签设置

            // The dataLabel child may be missing; ExportDataLabel then disables pie and doughnut
            // labels and leaves other types unchanged.
            XmlElement dlNode = seriesNode.SelectSingleNode("dataLabel") as XmlElement;

            ExportDataLabel(dlNode, oChartSeri, numberFormat, numberFormatLocal);

            #endregion

            if (Util.GetXmlAttrBool(seriesNode, "HasLeaderLines", false))
            {
                // HasLeaderLines colors pie connector lines black by writing the ARGB integer as
                // the PieLineColor custom property.
                oChartSeri["PieLineColor"] = Color.Black.ToArgb().ToString();
            }

            // AxisGroup 2 moves the series onto the secondary Y axis; any other value keeps it on
            // the primary axis.
            if (Util.GetXmlAttrInt(seriesNode, "AxisGroup", 1) == 2)
            {
                oChartSeri.YAxisType = AxisType.Secondary;
            }

            // ChartGroups is looked up two levels up, on the chart node that holds datasource.
            // seriesNode.ParentNode, the datasource element, is passed so column groups can count
            // their sibling series.
            XmlElement oChartGroupsNode = seriesNode.ParentNode.ParentNode.SelectSingleNode("ChartGroups") as XmlElement;
            if (oChartGroupsNode != null)
            {
                ExportChartGroup(oChartSeri, oChartGroupsNode, seriesNode.ParentNode as XmlElement, idx, seriesCount);
            }
            // The series Border child is applied last, so its width replaces the line width set
            // above.
            SetBorder(ref seriesNode, ref oChartSeri);
        }

        /// <summary>
        /// 转换标记类型
        /// </summary>
        /// <param name="seriesNode"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private static MarkerStyle XlMarkerStyle2MarkerStyle(XmlElement seriesNode, int idx)
        {
            // Diamond is the result for any marker code not listed in the switch below.
            MarkerStyle markerStyle = MarkerStyle.Diamond;
            XlMarkerStyle oXlMarkerStyle = (XlMarkerStyle)Util.GetXmlAttrInt(seriesNode, "MarkerStyle", (int)XlMarkerStyle.xlMarkerStyleAutomatic);
            if (oXlMarkerStyle == XlMarkerStyle.xlMarkerStyleAutomatic)
            {
                // Automatic markers cycle through this ten-entry table by series index. Example:
                // series 11 gets 11 % 10 = 1, Square.
                MarkerStyle[] styles = new MarkerStyle[] { MarkerStyle.Diamond, MarkerStyle.Square, MarkerStyle.Triangle, MarkerStyle.Cross, MarkerStyle.Star4, MarkerStyle.Circle, MarkerStyle.Cross, MarkerStyle.None, MarkerStyle.Star5, MarkerStyle.Star6 };
                markerStyle = styles[idx % styles.Length];
            }
            else
            {
                // Codes without a direct counterpart are approximated: picture and plus draw
                // squares, dot draws no marker, and dash draws a diamond.
                switch (oXlMarkerStyle)
                {
                    case XlMarkerStyle.xlMarkerStyleX:
                        markerStyle = MarkerStyle.Cross;
                        break;

                    case XlMarkerStyle.xlMarkerStylePicture:
                    case XlMarkerStyle.xlMarkerStyleSquare:
                    case XlMarkerStyle.xlMarkerStylePlus:
                        markerStyle = MarkerStyle.Square;
                        break;

                    case XlMarkerStyle.xlMarkerStyleNone:
                    case XlMarkerStyle.xlMarkerStyleDot:
                        markerStyle = MarkerStyle.None;
                        break;

                    case XlMarkerStyle.xlMarkerStyleDash:
                    case XlMarkerStyle.xlMarkerStyleDiamond:
                        markerStyle = MarkerStyle.Diamond;
                        break;

                    case XlMarkerStyle.xlMarkerStyleStar:
                        markerStyle = MarkerStyle.Star4;
                        break;

                    case XlMarkerStyle.xlMarkerStyleCircle:
                        markerStyle = MarkerStyle.Circle;
                        break;

                    case XlMarkerStyle.xlMarkerStyleTriangle:
                        markerStyle = MarkerStyle.Triangle;
                        break;
                }
            }

            return markerStyle;
        }

        /// <summary>
        /// Applies ChartGroup settings found under the chart's ChartGroups element: slice angle and
        /// doughnut radius for pie and doughnut series, point width for plain column series. A
        /// missing matching ChartGroup leaves the series unchanged.
        /// </summary>
        private static void ExportChartGroup(Series seri, XmlElement chartGroupsRoot, XmlElement seriesParentNode, int idx, int seriesCount)
        {
            XmlElement chartGroupNode = null;
            if (IsPieOrDoughnutChart(seri.ChartType))
            {
                chartGroupNode = chartGroupsRoot.SelectSingleNode("ChartGroup[@type=" + (seri.ChartType == SeriesChartType.Pie ? (int)XlChartGroupsType.PieGroups : (int)XlChartGroupsType.DoughnutGroups) + "]") as XmlElement;
                if (chartGroupNode == null)
                {
                    return;
                }
                int firstSliceAngle = Util.GetXmlAttrInt(chartGroupNode, "FirstSliceAngle", 0);
                // FirstSliceAngle is shifted by 270 degrees and wrapped. Example: 0 becomes 270,
                // and 90 becomes 0. The start angle is written only when the result lies between 1
                // and 359, so a result of 0 leaves the control's own start angle.
                firstSliceAngle = (firstSliceAngle + 270) % 360;

                if (firstSliceAngle > 0 && firstSliceAngle < 360)
                {
                    seri["PieStartAngle"] = firstSliceAngle.ToString();
                }

                if (seri.ChartType == SeriesChartType.Doughnut)
                {
                    // With one series the radius is 100 minus DoughnutHoleSize; for example, a
                    // hole of 40 gives 60. With several series the integer formula below applies.
                    // Example: 2 series with hole 0 give interval 50; series 0 gets 50 * (100 /
                    // 100) = 50, and series 1 gets 50 * (100 / 50) = 100.
                    int totalPercent = 100 - Util.GetXmlAttrInt(chartGroupNode, "DoughnutHoleSize", 0);
                    if (seriesCount > 1)
                    {
                        int intervalPercent = totalPercent / seriesCount;
                        totalPercent = intervalPercent * (100 / (100 - intervalPercent * idx));
                    }
                    // Only radii strictly between 0 and 100 are written as DoughnutRadius; 100, as
                    // in the second series of the example above, is not written.
                    if (totalPercent > 0 && totalPercent < 100)
                    {
                        seri["DoughnutRadius"] = totalPercent.ToString();
                    }
                }
            }
            else if (IsColoumnChart(seri.ChartType))
            {
                chartGroupNode = chartGroupsRoot.SelectSingleNode("ChartGroup[@type=" + XlChartGroupsType.ColumnGroups + "]") as XmlElement;
                if (chartGroupNode == null)
                {
                    return;
                }
                int Overlap = Util.GetXmlAttrInt(chartGroupNode, "Overlap", 0);
                double ovp = 0.4;
                // Counts the sibling series whose ChartType attribute matches one of the clustered
                // column or bar types listed in this XPath.
                int subSeriesCount = seriesParentNode.SelectNodes("series[@ChartType=" + XlChartType.xlColumnClustered +
                        " or @ChartType=" + XlChartType.xlCylinderColClustered +
                        " or @ChartType=" + XlChartType.xlConeColClustered +
                        " or @ChartType=" + XlChartType.xlPyramidColClustered +
                        " or @ChartType=" + XlChartType.xlBarClustered +
                        " or @ChartType=" + XlChartType.xl3DBarClustered +
                        " or @ChartType=" + XlChartType.xlCylinderBarClustered +
                        " or @ChartType=" + XlChartType.xlConeBarClustered +
                        " or @ChartType=" + XlChartType.xlPyramidBarClustered + "]").Count;
                // PointWidth is each series' share of a category slot, scaled by the clustered
                // series count. Example: 2 clustered series with GapWidth 150 give 1 / (2 + 1.5) ≈
                // 0.286, so PointWidth is about 0.571. With no matching series the width is 0.
                ovp = 1 / (subSeriesCount + Util.GetXmlAttrInt(chartGroupNode, "GapWidth", 150) / 100.0);
                seri["PointWidth"] = (ovp * subSeriesCount).ToString();
            }
        }

        /// <summary>
        /// 数据标签设置
        /// </summary>
        /// <param name="node">图形数据标签节点</param>
        /// <param name="seri">一个系列图形</param>
        /// <param name="numberFormat">数字格式</param>
        /// <param name="numberFormatLocal">本地化格式</param>
        private static void ExportDataLabel(XmlElement node, Series seri, string numberFormat, string numberFormatLocal)
        {
            // With no dataLabel node, or with ifHas false, pie and doughnut slices get
            // PieLabelStyle Disabled so no labels appear, and other chart types keep their
            // defaults.
            if (node == null || !Util.GetXmlAttrBool(node, "ifHas", false))
            {
                if (seri.ChartType == SeriesChartType.Pie || seri.ChartType == SeriesChartType.Doughnut)
                {
                    seri["PieLabelStyle"] = "Disabled";
                }
                return;
            }
            // Labels are built as a chart-control keyword template: #SER for the series name,
            // #VALX for the category, #VAL with an optional {format}, and #PERCENT{P0} for
            // whole-number percentages. Each part is added through Pubfunc.f_appItemToList with
            // the node's Separator.
            seri.IsValueShownAsLabel = true;
            string strTemp = "";

            string separator = Util.GetXmlAttrStr(node, "Separator", "");
            if (Util.GetXmlAttrBool(node, "ShowSeriesName", false))
            {
                Pubfunc.f_appItemToList("#SER", ref strTemp, separator, false);
            }
            if (Util.GetXmlAttrBool(node, "ShowCategoryName", false))
            {
                Pubfunc.f_appItemToList("#VALX", ref strTemp, separator, false);
            }
            if (Util.GetXmlAttrBool(node, "ShowValue", false))
            {
                string sDataLabel = "#VAL";
                // When NumberFormatLinked is false, the label's own NumberFormat and
                // NumberFormatLocal replace the cell format gathered from the data; when true, the
                // cell format passed in is kept.
                if (!Util.GetXmlAttrBool(node, "NumberFormatLinked", false))
                {
                    numberFormat = Util.GetXmlAttrStr(node, "NumberFormat", "");
                    numberFormatLocal = Util.GetXmlAttrStr(node, "NumberFormatLocal", "");
                }

                // An empty conversion result leaves #VAL without a format. Example: a cell format
                // of 0.00 gives F2, so the token becomes #VAL{F2}.
                string msChartFormat = XlFormat2MsChartFormat(numberFormat, numberFormatLocal);
                if (!string.IsNullOrEmpty(msChartFormat))
                {
                    sDataLabel += "{" + msChartFormat + "}";
                }
                Pubfunc.f_appItemToList(sDataLabel, ref strTemp, separator, false);
            }
            if (Util.GetXmlAttrBool(node, "ShowPercentage", false))
            {
                Pubfunc.f_appItemToList("#PERCENT{P0}", ref strTemp, separator, false);
            }
            // A template of only #VAL is not assigned, because IsValueShownAsLabel already shows
            // the plain value; any other non-empty template replaces the label text.
            if (!string.IsNullOrEmpty(strTemp) && strTemp != "#VAL")
            {
                seri.Label = strTemp;
                // For pie and doughnut series, each bound point's legend text is set to its axis
                // label, the category bound to that point.
                if (IsPieOrDoughnutChart(seri.ChartType))
                {
                    foreach (DataPoint p in seri.Points)
                    {
                        p.LegendText = p.AxisLabel;
                    }
                }
            }

            #region 设置标签位置

            // Position mapping runs even when no label parts were chosen.
            SetDataLabelPosition(node, seri);

            #endregion

            #region 设置文本属性

            // A Font child sets the font and color on each bound point. Without ShowValue the
            // color becomes transparent, which hides the label text.
            if (node.SelectSingleNode("Font") != null)
            {
                Color foreColor = Color.Black;
                Font thisFont = ExportFont(node, ref foreColor, false);
                if (Util.GetXmlAttrBool(node, "ShowValue", false) == false)
                {
                    foreColor = Color.Transparent;
                }

                foreach (DataPoint p in seri.Points)
                {
                    p.Font = thisFont;
                    p.LabelForeColor = foreColor;
                }
            }
            #endregion
        }

        /// <summary>
        /// 设置数据标签位置
        /// </summary>
        /// <param name="dlNode"></param>
        /// <param name="seri"></param>
        private static void SetDataLabelPosition(XmlElement dlNode, Series seri)
        {
            // Position defaults to best fit. The mapping depends on the series type, and positions
            // with no mapping leave the custom property unset. Example: a bar series with best fit
            // sets nothing, while a column series with best fit gets LabelStyle Center.
            XlDataLabelPosition position = (XlDataLabelPosition)Util.GetXmlAttrInt(dlNode, "Position", (int)XlDataLabelPosition.xlLabelPositionBestFit);

            string style = "";
            switch (seri.ChartType)
            {
                // Horizontal bars use BarLabelStyle, which offers left, right and center
                // placement.
                case SeriesChartType.Bar:
                    switch (position)
                    {
                        case XlDataLabelPosition.xlLabelPositionCenter:
                        case XlDataLabelPosition.xlLabelPositionCustom:
                            style = "Center";
                            break;

                        case XlDataLabelPosition.xlLabelPositionLeft:
                        case XlDataLabelPosition.xlLabelPositionMixed:
                            style = "Left";
                            break;

                        case XlDataLabelPosition.xlLabelPositionRight:
                        case XlDataLabelPosition.xlLabelPositionOutsideEnd:
                            style = "Right";
                            break;
                    }
                    if (!string.IsNullOrEmpty(style))
                    {
                        seri["BarLabelStyle"] = style;
                    }
                    break;

                // Point-based, line, column, area, range and polar types share the LabelStyle
                // property; every listed position except best fit and center maps to Top or
                // Bottom.
                case SeriesChartType.Point:
                case SeriesChartType.Bubble:
                case SeriesChartType.Line:
                case SeriesChartType.Spline:
                case SeriesChartType.StepLine:
                case SeriesChartType.Column:
                case SeriesChartType.Area:
                case SeriesChartType.SplineArea:
                case SeriesChartType.Range:
                case SeriesChartType.SplineRange:
                case SeriesChartType.Radar:
                case SeriesChartType.Polar:
                    style = "";
                    switch (position)
                    {
                        case XlDataLabelPosition.xlLabelPositionCenter:
                        case XlDataLabelPosition.xlLabelPositionBestFit:
                            style = "Center";
                            break;

                        case XlDataLabelPosition.xlLabelPositionLeft:
                        case XlDataLabelPosition.xlLabelPositionOutsideEnd:
                        case XlDataLabelPosition.xlLabelPositionCustom:
                        case XlDataLabelPosition.xlLabelPositionMixed:
                            style = "Top";
                            break;

                        case XlDataLabelPosition.xlLabelPositionAbove:
                            style = "Top";
                            break;

                        case XlDataLabelPosition.xlLabelPositionBelow:
                        case XlDataLabelPosition.xlLabelPositionInsideBase:
                        case XlDataLabelPosition.xlLabelPositionInsideEnd:
                            style = "Bottom";
                            break;
                    }
                    if (!string.IsNullOrEmpty(style))
                    {
                        seri["LabelStyle"] = style;
                    }
                    break;

                // Stacked and other types fall here. Only pie and doughnut get a PieLabelStyle:
                // Inside for center, custom and inside-end, and Outside for outside-end.
                default:
                    if (seri.ChartType == SeriesChartType.Pie || seri.ChartType == SeriesChartType.Doughnut)
                    {
                        switch (position)
                        {
                            case XlDataLabelPosition.xlLabelPositionCenter:
                            case XlDataLabelPosition.xlLabelPositionCustom:
                            case XlDataLabelPosition.xlLabelPositionInsideEnd:
                                style = "Inside";
                                break;

                            case XlDataLabelPosition.xlLabelPositionOutsideEnd:
                                style = "Outside";
                                break;
                        }
                        if (!string.IsNullOrEmpty(style))
                        {
                            seri["PieLabelStyle"] = style;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// 图形标题设置
        /// </summary>
        /// <param name="chartCtl">图形控件</param>
        /// <param name="chartNode">图形所在的xml节点</param>
        private static void ExportTitle(Chart chartCtl, XmlElement chartNode)
        {
            #region 图形标题

            // A title is added only when chartOption/title exists with a non-empty caption;
            // without a Font child it uses 14-point bold Trebuchet MS in black.
            XmlElement oChartTitleNode = chartNode.SelectSingleNode("chartOption/title") as XmlElement;
            if (oChartTitleNode == null)
            {
                return;
            }

            if (oChartTitleNode.Attributes["caption"] == null || oChartTitleNode.Attributes["caption"].Value == "")
            {
                return;
            }

            Color foreColor = Color.Black;
            Font thisFont = ExportFont(oChartTitleNode, ref foreColor, true);

            Title oChartTitle = chartCtl.Titles.Add(oChartTitleNode.Attributes["caption"].Value);
            oChartTitle.Font = thisFont;
            oChartTitle.ForeColor = foreColor;
            #endregion
        }

        /// <summary>
        /// 边框设置
        /// </summary>
        /// <param name="oBorderNode"></param>
        /// <param name="lineStyle"></param>
        /// <param name="lineWidth"></param>
        /// <param name="lineColor"></param>
        private static void ExportBorder(XmlElement oBorderNode, ref ChartDashStyle lineStyle, ref int lineWidth, ref Color lineColor)
        {
            // The outputs are reset to a 1-pixel solid black line first, so each missing attribute
            // keeps that default whatever the caller passed in.
            lineWidth = 1;
            lineStyle = ChartDashStyle.Solid;
            lineColor = Color.Black;

            if (oBorderNode.HasAttribute("Weight"))
            {
                // Only xlMedium (2) and xlThick (3) widen the line; every other weight code gives
                // a width of 1.
                XlBorderWeight borderWeight = (XlBorderWeight)ConvertHelper.ToInt32(oBorderNode.GetAttribute("Weight"));
                int iWeight = 1;
                if (borderWeight == XlBorderWeight.xlMedium)
                {
                    iWeight = 2;
                }
                else if (borderWeight == XlBorderWeight.xlThick)
                {
                    iWeight = 3;
                }
                lineWidth = iWeight;
            }

            if (oBorderNode.HasAttribute("LineStyle"))
            {
                XlLineStyle lineStyleSource = (XlLineStyle)ConvertHelper.ToInt32(oBorderNode.GetAttribute("LineStyle"));
                ChartDashStyle cds = ChartDashStyle.Solid;
                // Slanted dash-dot is drawn as plain DashDot, and codes not listed here fall back
                // to Solid.
                switch (lineStyleSource)
                {
                    case XlLineStyle.xlDash:
                        cds = ChartDashStyle.Dash;
                        break;

                    case XlLineStyle.xlDot:
                        cds = ChartDashStyle.Dot;
                        break;

                    case XlLineStyle.xlDashDot:
                    case XlLineStyle.xlSlantDashDot:
                        cds = ChartDashStyle.DashDot;
                        break;

                    case XlLineStyle.xlDashDotDot:
                        cds = ChartDashStyle.DashDotDot;
                        break;
                }
                lineStyle = cds;
            }

            if (oBorderNode.HasAttribute("Color"))
            {
                // The Color attribute is parsed with ColorTranslator.FromHtml; an unparsable value
                // throws and ends the batch.
                lineColor = ColorTranslator.FromHtml(oBorderNode.GetAttribute("Color"));
            }
        }

        /// <summary>
        /// 设置字体属性
        /// </summary>
        /// <param name="parentNode">字体所在节点的父节点</param>
        /// <param name="foreColor">颜色</param>
        /// <param name="isTitle">是否是标题</param>
        /// <returns></returns>
        private static Font ExportFont(XmlElement parentNode, ref Color foreColor, bool isTitle = false)
        {
            System.Drawing.Font thisFont;
            // The font comes from a Font child of parentNode. FontSize defaults to 14pt for titles
            // and 10pt otherwise; a non-numeric size loses its last two characters before parsing,
            // so 10.5pt becomes 10.5.
            XmlElement oFontNode = parentNode.SelectSingleNode("Font") as XmlElement;
            if (oFontNode != null)
            {
                string FontSize = Util.GetXmlAttrStr(oFontNode, "FontSize", isTitle ? "14pt" : "10pt");
                FontStyle fontStyle = GetFontStyle(oFontNode);
                if (!VBFuncs.IsNumeric(FontSize))
                {
                    FontSize = FontSize.Substring(0, FontSize.Length - 2);
                }

                thisFont = new Font(Util.GetXmlAttrStr(oFontNode, "FontName", "Trebuchet MS"),
                                    (float)Convert.ToDouble(FontSize),
                                    fontStyle);

                // foreColor changes only when the Font has a ForeColor attribute, so callers
                // preset it, in this file always to black.
                if (oFontNode.HasAttribute("ForeColor"))
                {
                    foreColor = ColorTranslator.FromHtml(oFontNode.GetAttribute("ForeColor"));
                }
            }
            else
            {
                // Without a Font child the defaults are 14-point bold for titles and 10-point
                // regular otherwise, and foreColor is left as the caller set it.
                if (isTitle)
                {
                    thisFont = new System.Drawing.Font("Trebuchet MS", 14, FontStyle.Bold);
                }
                else
                {
                    thisFont = new System.Drawing.Font("Trebuchet MS", 10, FontStyle.Regular);
                }
            }
            return thisFont;
        }

        /// <summary>
        /// 导出x,y坐标轴
        /// </summary>
        /// <param name="area">图形区域</param>
        /// <param name="chartNode">图形节点</param>
        private static void ExportAxes(ChartArea area, XmlElement chartNode)
        {
            // Axis nodes are read from chartOption/axes first, and from axes/axis only when the
            // first query finds none; the two forms are never combined.
            XmlNodeList oAxisNodes = chartNode.SelectNodes("chartOption/axes");
            if (oAxisNodes == null || oAxisNodes.Count == 0)
            {
                oAxisNodes = chartNode.SelectNodes("axes/axis");
            }
            if (oAxisNodes == null || oAxisNodes.Count == 0)
            {
                return;
            }

            foreach (XmlElement oAxisNode in oAxisNodes)
            {
                ExportAxis(oAxisNode, area);
            }
        }

        /// <summary>
        /// 导出坐标轴
        /// </summary>
        /// <param name="axisNode">坐标节点</param>
        /// <param name="area">图形区域</param>
        private static void ExportAxis(XmlElement axisNode, ChartArea area)
        {
            Axis ax = null;
            bool isX = false;
            bool isY = false;
            XmlElement axisTitleNode;
            // The type attribute, compared in lower case, picks the axis, and AxisGroup 2 selects
            // the secondary X or Y axis. A z axis or any other type returns without changing
            // anything.
            switch (axisNode.Attributes["type"].Value.ToLower())
            {
                case "x":
                    if (Util.GetXmlAttrInt(axisNode, "AxisGroup", 1) == 2)
                    {
                        ax = area.AxisX2;
                    }
                    else
                    {
                        ax = area.AxisX;
                    }
                    isX = true;
                    break;

                case "y":
                    if (Util.GetXmlAttrInt(axisNode, "AxisGroup", 1) == 2)
                    {
                        ax = area.AxisY2;
                    }
                    else
                    {
                        ax = area.AxisY;
                    }
                    isY = true;
                    break;

                case "z":
                    ax = null;
                    break;
            }

            if (ax == null)
            {
                return;
            }
            #region 坐标轴标题

            // The title text comes from title/@caption, but its font comes from a Font child of
            // the axis node itself, not of the title node.
            axisTitleNode = axisNode.SelectSingleNode("title") as XmlElement;
            if (axisTitleNode != null && axisTitleNode.HasAttribute("caption"))
            {
                ax.Title = axisTitleNode.Attributes["caption"].Value;
                if (axisNode.SelectSingleNode("Font") != null)
                {
                    Color foreColor = Color.Black;
                    Font thisFont = ExportFont(axisNode, ref foreColor);
                    ax.TitleFont = thisFont;
                    ax.TitleForeColor = foreColor;
                }
            }
            #endregion

            // Gridlines are solid when the matching flag is true and NotSet otherwise; enabled
            // lines get the same semi-transparent gray (alpha 64) as the default chart border.
            ax.MajorGrid.LineDashStyle = Util.GetXmlAttrBool(axisNode, "HasMajorGridlines", false) ? ChartDashStyle.Solid : ChartDashStyle.NotSet;
            ax.MinorGrid.LineDashStyle = Util.GetXmlAttrBool(axisNode, "HasMinorGridlines", false) ? ChartDashStyle.Solid : ChartDashStyle.NotSet;
            if (ax.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
            {
                ax.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
            }
            if (ax.MinorGrid.LineDashStyle != ChartDashStyle.NotSet)
            {
                ax.MinorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
            }

            #region 坐标刻度设置

            if (axisNode.HasAttribute("MajorTickMark"))
            {
                ax.MajorTickMark.TickMarkStyle = XlTickMark2MsChartTickMark((XlTickMark)Convert.ToInt32(axisNode.GetAttribute("MajorTickMark")));
            }

            // Minor tick marks are also switched on whenever their converted style is not None.
            if (axisNode.HasAttribute("MinorTickMark"))
            {
                ax.MinorTickMark.TickMarkStyle = XlTickMark2MsChartTickMark((XlTickMark)Convert.ToInt32(axisNode.GetAttribute("MinorTickMark")));
                if (ax.MinorTickMark.TickMarkStyle != TickMarkStyle.None)
                {
                    ax.MinorTickMark.Enabled = true;
                }
            }
            #endregion

            #region 坐标轴范围

            // An explicit maximum or minimum is applied only when its IsAuto flag is false and the
            // scale is a positive integer, so zero or negative limits leave automatic scaling.
            // Example: MinimumScaleIsAuto=false with MinimumScale=0 keeps the automatic minimum.
            if (!Util.GetXmlAttrBool(axisNode, "MaximumScaleIsAuto", true) && Util.GetXmlAttrInt(axisNode, "MaximumScale", 0) > 0)
            {
                ax.Maximum = Util.GetXmlAttrInt(axisNode, "MaximumScale", 0);
            }

            if (!Util.GetXmlAttrBool(axisNode, "MinimumScaleIsAuto", true) && Util.GetXmlAttrInt(axisNode, "MinimumScale", 0) > 0)
            {
                ax.Minimum = Util.GetXmlAttrInt(axisNode, "MinimumScale", 0);
            }
            #endregion

            double dMulti = 0;
            if (isX)
            {
                #region X可以设置刻度单位

                dMulti = 0;
                // For category (X) axes, TickLabelSpacing sets the label interval and
                // TickMarkSpacing the major tick interval; values of 0 or less leave the control's
                // defaults.
                if (Util.GetXmlAttrInt(axisNode, "TickLabelSpacing", 0) > 0)
                {
                    dMulti = Util.GetXmlAttrInt(axisNode, "TickLabelSpacing", 0);
                }
                if (dMulti > 0)
                {
                    ax.LabelStyle.Interval = dMulti;
                }

                dMulti = 0;
                if (Util.GetXmlAttrInt(axisNode, "TickMarkSpacing", 0) > 0)
                {
                    dMulti = Util.GetXmlAttrInt(axisNode, "TickMarkSpacing", 0);
                }
                if (dMulti > 0)
                {
                    ax.MajorTickMark.Interval = dMulti;
                }
                #endregion
            }
            else if (isY)
            {
                #region 设置Y坐标轴刻度信息

                dMulti = 0;
                // For value (Y) axes, a HasAutoMajorUnit attribute decides on its own when
                // present, with 0 meaning manual; otherwise MajorUnitIsAuto=false means manual. A
                // manual positive MajorUnit sets the interval of major gridlines, major ticks and
                // labels together.
                if (axisNode.HasAttribute("HasAutoMajorUnit"))
                {
                    if (Convert.ToDouble(axisNode.GetAttribute("HasAutoMajorUnit")) == 0 && Util.GetXmlAttrInt(axisNode, "MajorUnit", 0) > 0)
                    {
                        dMulti = Convert.ToDouble(axisNode.GetAttribute("MajorUnit"));
                    }
                }
                else if (!Util.GetXmlAttrBool(axisNode, "MajorUnitIsAuto", true) && Util.GetXmlAttrInt(axisNode, "MajorUnit", 0) > 0)
                {
                    dMulti = Convert.ToDouble(axisNode.GetAttribute("MajorUnit"));
                }
                if (dMulti > 0)
                {
                    ax.MajorGrid.Interval = dMulti;
                    ax.MajorTickMark.Interval = dMulti;
                    ax.LabelStyle.Interval = dMulti;
                }

                dMulti = 0;
                // A manual positive MinorUnit sets the minor gridline and minor tick intervals;
                // labels keep their interval.
                if (!Util.GetXmlAttrBool(axisNode, "MinorUnitIsAuto", true) && Util.GetXmlAttrInt(axisNode, "MinorUnit", 0) > 0)
                {
                    dMulti = Convert.ToDouble(axisNode.GetAttribute("MinorUnit"));
                }
                if (dMulti > 0)
                {
                    ax.MinorGrid.Interval = dMulti;
                    ax.MinorTickMark.Interval = dMulti;
                }
                #endregion
            }

            // Only a time-scale category axis gets date interval types. CategoryType defaults to
            // 2, and BaseUnit, MajorUnitScale and MinorUnitScale default to -1, which leaves each
            // interval type unchanged.
            if (isX && Util.GetXmlAttrInt(axisNode, "CategoryType", 2) == (int)XlCategoryType.xlTimeScale)
            {
                ax.LabelStyle.IntervalType = XlUnitScale2IntervalType(Util.GetXmlAttrInt(axisNode, "BaseUnit", -1), ax.LabelStyle.IntervalType);
                ax.MajorGrid.IntervalType = XlUnitScale2IntervalType(Util.GetXmlAttrInt(axisNode, "MajorUnitScale", -1), ax.MajorGrid.IntervalType);
                ax.MajorTickMark.IntervalType = XlUnitScale2IntervalType(Util.GetXmlAttrInt(axisNode, "MajorUnitScale", -1), ax.MajorTickMark.IntervalType);
                ax.MinorGrid.IntervalType = XlUnitScale2IntervalType(Util.GetXmlAttrInt(axisNode, "MinorUnitScale", -1), ax.MinorGrid.IntervalType);
                ax.MinorTickMark.IntervalType = XlUnitScale2IntervalType(Util.GetXmlAttrInt(axisNode, "MinorUnitScale", -1), ax.MinorTickMark.IntervalType);
            }

            ExportTickLabels(ax, axisNode);
            // Labels at the two ends of the axis are hidden after tick labels are styled.
            ax.LabelStyle.IsEndLabelVisible = false;
        }

        /// <summary>
        /// 导出坐标轴刻度标签
        /// </summary>
        /// <param name="ax">坐标轴</param>
        /// <param name="axisNode">坐标轴节点</param>
        private static void ExportTickLabels(Axis ax, XmlElement axisNode)
        {
            #region 设置坐标轴上的标签属性

            // Without a TickLabels child the axis keeps the control's default label font and
            // format.
            XmlElement oTickLabelsNode = axisNode.SelectSingleNode("TickLabels") as XmlElement;
            if (oTickLabelsNode == null)
            {
                return;
            }

            #region 格式
            string numberFormat = Util.GetXmlAttrStr(oTickLabelsNode, "NumberFormat", "");
            string numberFormatLocal = Util.GetXmlAttrStr(oTickLabelsNode, "NumberFormatLocal", "");
            string msChartFormat = XlFormat2MsChartFormat(numberFormat, numberFormatLocal);
            if (!string.IsNullOrEmpty(msChartFormat))
            {
                ax.LabelStyle.Format = msChartFormat;
            }
            #endregion

            Color foreColor = Color.Black;
            // ExportFont falls back to 10-point regular Trebuchet MS in black, so any TickLabels
            // node replaces the control's default label font, unlike legends, which change font
            // only with a Font child.
            Font thisFont = ExportFont(oTickLabelsNode, ref foreColor);
            ax.LabelStyle.Font = thisFont;
            ax.LabelStyle.ForeColor = foreColor;

            // Auto-fit lets the control adjust the label font and layout to fit the axis.
            ax.IsLabelAutoFit = true;
            #endregion
        }

        /// <summary>
        /// Excel图形格式转换为MsChart格式
        /// </summary>
        /// <param name="sNumberFormat"></param>
        /// <param name="sNumberFormatLocal"></param>
        /// <returns></returns>
        private static string XlFormat2MsChartFormat(string sNumberFormat, string sNumberFormatLocal)
        {
            // Both the invariant and the local form are needed. If either is empty, or the format
            // is General or the ;;; form, an empty string is returned and callers keep default
            // formatting.
            if (string.IsNullOrEmpty(sNumberFormat) || string.IsNullOrEmpty(sNumberFormatLocal))
            {
                return "";
            }
            if (sNumberFormat.ToLower() == "general")
            {
                return "";
            }
            if (sNumberFormat.ToLower() == ";;;")
            {
                return "";
            }

            int ifLen = 0, i = 0;
            string sCurrencySymbol = "";
            int bThousandsSep = 0;
            string sTempFormat = "";
            string msChartFormat = "";
            #region 百分数

            // Percent: the decimal count is the run of 0 characters in the local form right after
            // the position of the first dot in the invariant form. Example: 0.00% with the same
            // local form gives P2, and 0% gives P0.
            if (sNumberFormat.EndsWith("%"))
            {
                ifLen = 0;
                i = sNumberFormat.IndexOf(".");
                if (i != -1 && i != sNumberFormatLocal.Length)
                {
                    for (i = i + 1; i < sNumberFormatLocal.Length; i++)
                    {
                        if (sNumberFormatLocal.Substring(i, 1) != "0")
                        {
                            break;
                        }
                        ifLen++;
                    }
                }
                msChartFormat = "P" + ifLen;
            }
            #endregion 百分数

            #region 数字

            else if (sNumberFormat.IndexOf("0") > -1 || sNumberFormat.IndexOf("#") > -1)
            {
                // Numbers: a leading $ takes the first local character as currency symbol and
                // selects C; otherwise a comma after the first character selects N, else F.
                // Decimals are counted as for percentages. Examples: #,##0.00 gives N2, $#,##0
                // gives C0, 0.0 gives F1.
                if (sNumberFormat.StartsWith("$"))
                {
                    sCurrencySymbol = sNumberFormatLocal.Substring(0, 1);
                }
                else
                {
                    sCurrencySymbol = "";
                }

                ifLen = 0;
                i = sNumberFormat.IndexOf('.');
                if (i != -1 && i != sNumberFormatLocal.Length)
                {
                    for (i = i + 1; i < sNumberFormatLocal.Length; i++)
                    {
                        if (sNumberFormatLocal.Substring(i, 1) != "0")
                        {
                            break;
                        }
                        ifLen++;
                    }
                }

                if (sNumberFormat.IndexOf(",") > 0)
                {
                    bThousandsSep = 1;
                }
                else
                {
                    bThousandsSep = 0;
                }

                if (sCurrencySymbol != "")
                {
                    msChartFormat = "C";
                }
                else if (bThousandsSep == 1)
                {
                    msChartFormat = "N";
                }
                else
                {
                    msChartFormat = "F";
                }

                msChartFormat = msChartFormat + ifLen;
            }
            #endregion 数字

            #region 日期

            else
            {
                sTempFormat = "";
                // Dates and times: only the section before the first semicolon is kept from each
                // form, when the semicolon is not the first character.
                if (sNumberFormat.IndexOf(";") > 0)
                {
                    sNumberFormat = sNumberFormat.Split(';')[0];
                }
                if (sNumberFormatLocal.IndexOf(";") > 0)
                {
                    sNumberFormatLocal = sNumberFormatLocal.Split(';')[0];
                }
                // Known invariant patterns get a d or t code. The code's first letter only
                // decides, further down, whether month letters are uppercased; the returned format
                // is always built from the local form.
                switch (sNumberFormat)
                {
                    case "aaaa":
                        sTempFormat = "d7";
                        break;
                    case "aaa":
                        sTempFormat = "d8";
                        break;
                    case "m/d/yyyy":
                        sTempFormat = "d9";
                        break;
                    case "yyyy/m/d h:mm AM/PM":
                        sTempFormat = "d10";
                        break;
                    case "m/d/yyyy h:mm":
                        sTempFormat = "d11";
                        break;
                    case "yy/m/d":
                        sTempFormat = "d12";
                        break;
                    case "m/d":
                        sTempFormat = "d13";
                        break;
                    case "m/d/yy":
                        sTempFormat = "d14";
                        break;
                    case "mm/dd/yy":
                        sTempFormat = "d15";
                        break;
                    case "d-mmm":
                        sTempFormat = "d16";
                        break;
                    case "d-mmm-yy":
                        sTempFormat = "d17";
                        break;
                    case "dd/mmm/yy":
                        sTempFormat = "d18";
                        break;
                    case "mmm-yy":
                        sTempFormat = "d19";
                        break;
                    case "mmmmm/yy":
                        sTempFormat = "d20";
                        break;
                    case "mmmmm":
                        sTempFormat = "d21";
                        break;
                    case "yyyy/m/d h:mm":
                        sTempFormat = "d23";
                        break;
                    case "h:mm":
                        sTempFormat = "t1";
                        break;
                    case "h:mm AM/PM":
                        sTempFormat = "t2";
                        break;
                    case "h:mm:ss":
                        sTempFormat = "t3";
                        break;
                    case "h:mm:ss AM/PM":
                        sTempFormat = "t4";
                        break;
                    case "yyyy/m/d":
                        sTempFormat = "d";
                        break;
                    default:
                        // Localized patterns are recognized by inserting the resource words for
                        // year, month, day, hour, minute, second and the AM/PM marker as quoted
                        // literals; [DBNum1] variants are matched as separate patterns.
                        string sYear = mRm.GetString("R84025");
                        string sMonth = mRm.GetString("R84026");
                        string sDay = mRm.GetString("R84027");
                        string sHour = mRm.GetString("R84028");
                        string sMinute = mRm.GetString("R84029");
                        string sSecond = mRm.GetString("R84030");
                        string sAmPm = mRm.GetString("R84257");
                        if (sNumberFormat == "[DBNum1]yyyy\"" + sYear + "\"m\"" + sMonth + "\"d\"" + sDay + "\"")
                        {
                            sTempFormat = "d1";
                        }
                        else if (sNumberFormat == "[DBNum1]yyyy\"" + sYear + "\"m\"" + sMonth + "\"")
                        {
                            sTempFormat = "d2";
                        }
                        else if (sNumberFormat == "[DBNum1]m\"" + sMonth + "\"d\"" + sDay + "\"")
                        {
                            sTempFormat = "d3";
                        }
                        else if (sNumberFormat == "m\"" + sMonth + "\"d\"" + sDay + "\"yyyy\"" + sYear + "\"")
                        {
                            sTempFormat = "d4";
                        }
                        else if (sNumberFormat == "yyyy\"" + sYear + "\"m\"" + sMonth + "\"")
                        {
                            sTempFormat = "d5";
                        }
                        else if (sNumberFormat == "m\"" + sMonth + "\"d\"" + sDay + "\"")
                        {
                            sTempFormat = "d6";
                        }
                        else if (sNumberFormat == "h\"" + sHour + "\"mm\"" + sMinute + "\"")
                        {
                            sTempFormat = "t5";
                        }
                        else if (sNumberFormat == "h\"" + sHour + "\"mm\"" + sMinute + "\"ss\"" + sSecond + "\"")
                        {
                            sTempFormat = "t6";
                        }
                        else if (sNumberFormat == sAmPm + "h\"" + sHour + "\"mm\"" + sMinute + "\"")
                        {
                            sTempFormat = "t7";
                        }
                        else if (sNumberFormat == sAmPm + "h\"" + sHour + "\"mm\"" + sMinute + "\"ss\"" + sSecond + "\"")
                        {
                            sTempFormat = "t8";
                        }
                        else if (sNumberFormat == "[DBNum1]h\"" + sHour + "\"mm\"" + sMinute + "\"")
                        {
                            sTempFormat = "t9";
                        }
                        else if (sNumberFormat == "[DBNum1]" + sAmPm + "h\"" + sHour + "\"mm\"" + sMinute + "\"")
                        {
                            sTempFormat = "t10";
                        }
                        break;
                }
                // msChartFormat is still empty here, so the local form becomes the result. For
                // date codes, m is uppercased because .NET reads m as minutes and M as months;
                // with a space, only the part before it changes, and h after it becomes H.
                // Example: yyyy/m/d h:mm becomes yyyy/M/d H:mm.
                if (string.IsNullOrEmpty(msChartFormat))
                {
                    //当无匹配不报错，直接给值
                    if (sTempFormat.StartsWith("d"))  //如果是日期格式时将出来的月都改为大写M
                    {
                        if (sNumberFormatLocal.IndexOf(" ") > 0)
                        {
                            string sFront = sNumberFormatLocal.Substring(0, sNumberFormatLocal.IndexOf(" "));
                            string sBack = sNumberFormatLocal.Substring(sNumberFormatLocal.IndexOf(" "));
                            sFront = sFront.Replace("m", "M");
                            sBack = sBack.Replace("h", "H");
                            sNumberFormatLocal = sFront + sBack;
                        }
                        else
                        {
                            sNumberFormatLocal = sNumberFormatLocal.Replace("m", "M");
                        }
                    }
                    // Time codes and unmatched patterns return the local form unchanged.
                    msChartFormat = sNumberFormatLocal;
                }
            }
            #endregion 日期

            return msChartFormat;
        }

        /// <summary>
        /// 设置定刻度类型
        /// </summary>
        /// <param name="XlUnitScale"></param>
        /// <param name="intervalType"></param>
        /// <returns></returns>
        private static DateTimeIntervalType XlUnitScale2IntervalType(int XlUnitScale, DateTimeIntervalType intervalType)
        {
            int iValue = -1;
            // Days, months and years map to the matching DateTimeIntervalType values; any other
            // code, including the -1 that callers pass when an attribute is missing, returns the
            // incoming interval type.
            switch (XlUnitScale)
            {
                case (int)XlTimeUnit.xlDays:
                    iValue = 5;
                    break;

                case (int)XlTimeUnit.xlMonths:
                    iValue = 3;
                    break;

                case (int)XlTimeUnit.xlYears:
                    iValue = 2;
                    break;
            }
            if (iValue > -1)
            {
                intervalType = (DateTimeIntervalType)iValue;
            }
            return intervalType;
        }

        /// <summary>
        /// 设置刻度样式
        /// </summary>
        /// <param name="iMajorTickMark"></param>
        /// <returns></returns>
        private static TickMarkStyle XlTickMark2MsChartTickMark(XlTickMark iMajorTickMark)
        {
            // Tick mark codes not listed below keep the OutsideArea default.
            TickMarkStyle tickMarkStyle = TickMarkStyle.OutsideArea;

            switch (iMajorTickMark)
            {
                case XlTickMark.xlTickMarkNone:
                    tickMarkStyle = TickMarkStyle.None;
                    break;

                case XlTickMark.xlTickMarkOutside:
                    tickMarkStyle = TickMarkStyle.OutsideArea;
                    break;

                case XlTickMark.xlTickMarkCross:
                    tickMarkStyle = TickMarkStyle.AcrossAxis;
                    break;

                case XlTickMark.xlTickMarkInside:
                    tickMarkStyle = TickMarkStyle.InsideArea;
                    break;
            }

            return tickMarkStyle;
        }

        /// <summary>
        /// 设置图例属性
        /// </summary>
        /// <param name="chartCtl"></param>
        /// <param name="chartNode"></param>
        private static void ExportLegend(Chart chartCtl, XmlElement chartNode)
        {
            #region 图形图例

            // A legend is added only when chartOption/legend exists with a non-zero ifHas;
            // otherwise the chart has no Legend object at all.
            XmlElement oLegendNode = chartNode.SelectSingleNode("chartOption/legend") as XmlElement;
            if (oLegendNode == null || Convert.ToInt32(oLegendNode.Attributes["ifHas"].Value) == 0)
            {
                return;
            }

            Legend legend = chartCtl.Legends.Add("Default");

            // Position codes 1 to 4 dock the legend at top, bottom, left and right; 0, a missing
            // attribute or any other code keep the control's default docking.
            if (oLegendNode.Attributes["position"] != null && oLegendNode.GetAttribute("position") != "0")
            {
                switch (Convert.ToInt32(oLegendNode.Attributes["position"].Value))
                {
                    case 1:
                        legend.Docking = Docking.Top;
                        break;

                    case 2:
                        legend.Docking = Docking.Bottom;
                        break;

                    case 3:
                        legend.Docking = Docking.Left;
                        break;

                    case 4:
                        legend.Docking = Docking.Right;
                        break;
                }
            }

            #region 设置字体属性

            // The legend font changes only when a Font child exists; otherwise the control's
            // default legend font stays.
            if (oLegendNode.SelectSingleNode("Font") != null)
            {
                Color foreColor = Color.Black;
                Font thisFont = ExportFont(oLegendNode, ref foreColor);
                legend.Font = thisFont;
                legend.ForeColor = foreColor;
            }
            #endregion

            #region 设置图例背景色

            if (oLegendNode.HasAttribute("BGColor"))
            {
                legend.BackColor = ColorTranslator.FromHtml(oLegendNode.GetAttribute("BGColor"));
            }
            // The result is not checked: a legend without a Border child keeps the control's
            // default border.
            SetBorder(ref oLegendNode, ref legend);

            #endregion

            #endregion
        }

        /// <summary>
        /// 设置边框
        /// </summary>
        /// <param name="borderParentNode"></param>
        /// <param name="oChartCtl"></param>
        /// <returns></returns>
        private static bool SetBorder(ref XmlElement borderParentNode, ref Chart oChartCtl)
        {
            // Returns false when there is no Border child and leaves the chart outline untouched,
            // so the caller can apply its own default. The ref parameters are never reassigned.
            XmlElement oBorderNode = borderParentNode.SelectSingleNode("Border") as XmlElement;
            if (oBorderNode == null)
            {
                return false;
            }

            int lineWidth = 1;
            ChartDashStyle lineStyle = ChartDashStyle.Solid;
            Color lineColor = Color.Black;

            ExportBorder(oBorderNode, ref lineStyle, ref lineWidth, ref lineColor);
            oChartCtl.BorderlineWidth = lineWidth;
            oChartCtl.BorderlineDashStyle = lineStyle;
            oChartCtl.BorderlineColor = lineColor;
            return true;
        }

        /// <summary>
        /// 设置边框
        /// </summary>
        /// <param name="borderParentNode"></param>
        /// <param name="oLegend"></param>
        /// <returns></returns>
        private static bool SetBorder(ref XmlElement borderParentNode, ref Legend oLegend)
        {
            // Same logic as the chart overload, writing width, dash style and color to the legend
            // border.
            XmlElement oBorderNode = borderParentNode.SelectSingleNode("Border") as XmlElement;
            if (oBorderNode == null)
            {
                return false;
            }

            int lineWidth = 1;
            ChartDashStyle lineStyle = ChartDashStyle.Solid;
            Color lineColor = Color.Black;

            ExportBorder(oBorderNode, ref lineStyle, ref lineWidth, ref lineColor);
            oLegend.BorderWidth = lineWidth;
            oLegend.BorderDashStyle = lineStyle;
            oLegend.BorderColor = lineColor;
            return true;
        }

        /// <summary>
        /// 设置边框
        /// </summary>
        /// <param name="borderParentNode"></param>
        /// <param name="oSeri"></param>
        /// <returns></returns>
        private static bool SetBorder(ref XmlElement borderParentNode, ref Series oSeri)
        {
            // Same logic for a series; its BorderWidth replaces any line width set earlier in
            // ExportOneSeries.
            XmlElement oBorderNode = borderParentNode.SelectSingleNode("Border") as XmlElement;
            if (oBorderNode == null)
            {
                return false;
            }

            int lineWidth = 1;
            ChartDashStyle lineStyle = ChartDashStyle.Solid;
            Color lineColor = Color.Black;

            ExportBorder(oBorderNode, ref lineStyle, ref lineWidth, ref lineColor);
            oSeri.BorderWidth = lineWidth;
            oSeri.BorderDashStyle = lineStyle;
            oSeri.BorderColor = lineColor;
            return true;
        }

        /// <summary>
        /// 根据图形类型设置属性
        /// </summary>
        /// <param name="xlType"></param>
        /// <param name="is3D"></param>
        /// <param name="seri"></param>
        /// <param name="Area3DStyleIsClustered"></param>
        /// <param name="isExploredPie"></param>
        /// <param name="showMarker"></param>
        /// <returns></returns>
        private static SeriesChartType SetSerisPropByXlChartType(XlChartType xlType, ref bool is3D, Series seri, ref bool Area3DStyleIsClustered, ref bool isExploredPie, ref bool showMarker)
        {
            // The per-series flags are reset first, but Area3DStyleIsClustered is only ever set to
            // true, so it accumulates across the series of one chart. chartType starts at -1 as a
            // not-found marker.
            isExploredPie = false;
            showMarker = false;
            string drawingStyle = "";
            bool thisIs3D = false;
            is3D = false;
            SeriesChartType chartType = (SeriesChartType)(-1);
            string AreaDrawingStyle = "";

            switch (xlType)
            {
                // Column and bar variants keep their stacking. Cylinder, cone and pyramid shapes
                // become the Cylinder, Emboss and Wedge drawing styles on 3D series, and clustered
                // 3D forms raise the clustered flag.
                case XlChartType.xlColumnClustered:
                    chartType = SeriesChartType.Column;
                    break;

                case XlChartType.xlColumnStacked:
                    chartType = SeriesChartType.StackedColumn;
                    break;

                case XlChartType.xlColumnStacked100:
                    chartType = SeriesChartType.StackedColumn100;
                    break;

                case XlChartType.xl3DColumnClustered:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xl3DColumnStacked:
                    chartType = SeriesChartType.StackedColumn;
                    thisIs3D = true;
                    break;

                case XlChartType.xl3DColumnStacked100:
                    chartType = SeriesChartType.StackedColumn100;
                    thisIs3D = true;
                    break;

                case XlChartType.xl3DColumn:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    break;

                case XlChartType.xlCylinderColClustered:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    drawingStyle = "Cylinder";
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xlCylinderColStacked:
                    chartType = SeriesChartType.StackedColumn;
                    thisIs3D = true;
                    drawingStyle = "Cylinder";
                    break;

                case XlChartType.xlCylinderColStacked100:
                    chartType = SeriesChartType.StackedColumn100;
                    thisIs3D = true;
                    drawingStyle = "Cylinder";
                    break;

                case XlChartType.xlCylinderCol:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    drawingStyle = "Cylinder";
                    break;

                case XlChartType.xlConeColClustered:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    drawingStyle = "Emboss";
                    break;

                case XlChartType.xlConeColStacked:
                    chartType = SeriesChartType.StackedColumn;
                    thisIs3D = true;
                    drawingStyle = "Emboss";
                    break;

                case XlChartType.xlConeColStacked100:
                    chartType = SeriesChartType.StackedColumn100;
                    thisIs3D = true;
                    drawingStyle = "Emboss";
                    break;

                case XlChartType.xlConeCol:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    drawingStyle = "Emboss";
                    break;

                case XlChartType.xlPyramidColClustered:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    drawingStyle = "Wedge";
                    break;

                case XlChartType.xlPyramidColStacked:
                    chartType = SeriesChartType.StackedColumn;
                    thisIs3D = true;
                    drawingStyle = "Wedge";
                    break;

                case XlChartType.xlPyramidColStacked100:
                    chartType = SeriesChartType.StackedColumn100;
                    thisIs3D = true;
                    drawingStyle = "Wedge";
                    break;

                case XlChartType.xlPyramidCol:
                    chartType = SeriesChartType.Column;
                    thisIs3D = true;
                    drawingStyle = "Wedge";
                    break;

                case XlChartType.xlLine:
                    chartType = SeriesChartType.Line;
                    break;

                // Stacked line variants are drawn as plain, unstacked lines; the marker variants
                // only add markers.
                case XlChartType.xlLineStacked:
                    chartType = SeriesChartType.Line;
                    break;

                case XlChartType.xlLineStacked100:
                    chartType = SeriesChartType.Line;
                    break;

                case XlChartType.xlLineMarkers:
                    chartType = SeriesChartType.Line;
                    showMarker = true;
                    break;

                case XlChartType.xlLineMarkersStacked:
                    chartType = SeriesChartType.Line;
                    showMarker = true;
                    break;

                case XlChartType.xlLIneMarkersStacked100:
                    chartType = SeriesChartType.Line;
                    showMarker = true;
                    break;

                case XlChartType.xl3DLine:
                    chartType = SeriesChartType.Line;
                    thisIs3D = true;
                    break;

                case XlChartType.xlPie:
                    chartType = SeriesChartType.Pie;
                    break;

                case XlChartType.xl3Dpie:
                    chartType = SeriesChartType.Pie;
                    thisIs3D = true;
                    break;

                // Pie-of-pie and bar-of-pie are drawn as a single plain pie.
                case XlChartType.xlPieOfPie:
                    chartType = SeriesChartType.Pie;
                    break;

                case XlChartType.xlPieExploded:
                    chartType = SeriesChartType.Pie;
                    isExploredPie = true;
                    break;

                case XlChartType.xl3DPieExploded:
                    chartType = SeriesChartType.Pie;
                    thisIs3D = true;
                    isExploredPie = true;
                    break;

                case XlChartType.xlBarOfPie:
                    chartType = SeriesChartType.Pie;
                    break;

                case XlChartType.xlBarClustered:
                    chartType = SeriesChartType.Bar;
                    break;

                case XlChartType.xlBarStacked:
                    chartType = SeriesChartType.StackedBar;
                    break;

                case XlChartType.xlBarStacked100:
                    chartType = SeriesChartType.StackedBar100;
                    break;

                case XlChartType.xl3DBarClustered:
                    chartType = SeriesChartType.Bar;
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xl3DBarStacked:
                    chartType = SeriesChartType.StackedBar;
                    thisIs3D = true;
                    break;

                case XlChartType.xl3DBarStacked100:
                    chartType = SeriesChartType.StackedBar100;
                    thisIs3D = true;
                    break;

                case XlChartType.xlCylinderBarClustered:
                    chartType = SeriesChartType.Bar;
                    drawingStyle = "Cylinder";
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xlCylinderBarStacked:
                    chartType = SeriesChartType.StackedBar;
                    drawingStyle = "Cylinder";
                    thisIs3D = true;
                    break;

                case XlChartType.xlCylinderBarStacked100:
                    chartType = SeriesChartType.StackedBar100;
                    drawingStyle = "Cylinder";
                    thisIs3D = true;
                    break;

                case XlChartType.xlConeBarClustered:
                    chartType = SeriesChartType.Bar;
                    drawingStyle = "Emboss";
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xlConeBarStacked:
                    chartType = SeriesChartType.StackedBar;
                    drawingStyle = "Emboss";
                    thisIs3D = true;
                    break;

                case XlChartType.xlConeBarStacked100:
                    chartType = SeriesChartType.StackedBar100;
                    drawingStyle = "Emboss";
                    thisIs3D = true;
                    break;

                case XlChartType.xlPyramidBarClustered:
                    chartType = SeriesChartType.Bar;
                    drawingStyle = "Wedge";
                    thisIs3D = true;
                    Area3DStyleIsClustered = true;
                    break;

                case XlChartType.xlPyramidBarStacked:
                    chartType = SeriesChartType.StackedBar;
                    drawingStyle = "Wedge";
                    thisIs3D = true;
                    break;

                case XlChartType.xlPyramidBarStacked100:
                    chartType = SeriesChartType.StackedBar100;
                    drawingStyle = "Wedge";
                    thisIs3D = true;
                    break;

                case XlChartType.xlArea:
                    chartType = SeriesChartType.Area;
                    break;

                case XlChartType.xlAreaStacked:
                    chartType = SeriesChartType.StackedArea;
                    break;

                case XlChartType.xlAreaStacked100:
                    chartType = SeriesChartType.StackedArea100;
                    break;

                case XlChartType.xl3DArea:
                    chartType = SeriesChartType.Area;
                    thisIs3D = true;
                    break;

                case XlChartType.xl3DAreaStacked:
                    chartType = SeriesChartType.StackedArea;
                    thisIs3D = true;
                    break;

                case XlChartType.xl3DAreaStacked100:
                    chartType = SeriesChartType.StackedArea100;
                    thisIs3D = true;
                    break;

                // Scatter types become Point, Line or Spline, with markers unless the type name
                // says NoMarkers.
                case XlChartType.xlXYScatter:
                    chartType = SeriesChartType.Point;
                    showMarker = true;
                    break;

                case XlChartType.xlXYScatterLines:
                    chartType = SeriesChartType.Line;
                    showMarker = true;
                    break;

                case XlChartType.xlXYScatterLinesNoMarkers:
                    chartType = SeriesChartType.Line;
                    break;

                case XlChartType.xlXYScatterSmooth:
                    chartType = SeriesChartType.Spline;
                    showMarker = true;
                    break;

                case XlChartType.xlXYScatterSmoothNoMarkers:
                    chartType = SeriesChartType.Spline;
                    break;

                // Stock types with an open price become Candlestick, and the others become Stock.
                case XlChartType.xlStockHLC:
                    chartType = SeriesChartType.Stock;
                    break;

                case XlChartType.xlStockOHLC:
                    chartType = SeriesChartType.Candlestick;
                    break;

                case XlChartType.xlStockVHLC:
                    chartType = SeriesChartType.Stock;
                    break;

                case XlChartType.xlStockVOHLC:
                    chartType = SeriesChartType.Candlestick;
                    break;

                // Every surface type is drawn as a doughnut.
                case XlChartType.xlSurface:
                case XlChartType.xlSurfaceWireframe:
                case XlChartType.xlSurfaceTopView:
                case XlChartType.xlSurfaceTopViewWireframe:
                    chartType = SeriesChartType.Doughnut;
                    break;

                case XlChartType.xlDoughnut:
                    chartType = SeriesChartType.Doughnut;
                    break;

                case XlChartType.xlDoughnutExploded:
                    chartType = SeriesChartType.Doughnut;
                    isExploredPie = true;
                    break;

                case XlChartType.xlBubble:
                    chartType = SeriesChartType.Bubble;
                    break;

                case XlChartType.xlBubble3DEffect:
                    chartType = SeriesChartType.Bubble;
                    thisIs3D = true;
                    break;

                // Plain radar sets its area drawing style through AreaDrawingStyle, applied after
                // the switch; the marker and filled forms write the same property directly.
                case XlChartType.xlRadar:
                    chartType = SeriesChartType.Radar;
                    AreaDrawingStyle = "Polygon";
                    seri["RadarDrawingStyle"] = "Line";
                    break;

                case XlChartType.xlRadarMarkers:
                    chartType = SeriesChartType.Radar;
                    seri["AreaDrawingStyle"] = "Polygon";
                    seri["RadarDrawingStyle"] = "Line";
                    showMarker = true;
                    break;

                case XlChartType.xlRadarFilled:
                    chartType = SeriesChartType.Radar;
                    seri["AreaDrawingStyle"] = "Polygon";
                    seri["RadarDrawingStyle"] = "Area";
                    break;
            }
            // An unlisted code throws; ExportChartImages reports the message through m_sErr and
            // stops the batch.
            if (chartType == (SeriesChartType)(-1))
            {
                throw new Exception("类型 " + xlType + " 不支持。");
            }

            // The series type is set first, then DrawingStyle and AreaDrawingStyle only when a
            // case chose them. The type is also returned.
            seri.ChartType = chartType;
            if (!string.IsNullOrEmpty(drawingStyle))
            {
                seri["DrawingStyle"] = drawingStyle;
            }
            if (!string.IsNullOrEmpty(AreaDrawingStyle))
            {
                seri["AreaDrawingStyle"] = AreaDrawingStyle;
            }
            is3D = thisIs3D;
            return chartType;
        }

        /// <summary>
        /// 取值
        /// </summary>
        /// <param name="oNodeC"></param>
        /// <param name="mArrV"></param>
        /// <param name="flag"></param>
        /// <param name="arrCatagory"></param>
        /// <param name="arrValues"></param>
        /// <param name="numberFormat"></param>
        /// <param name="numberFormatLocal"></param>
        /// <param name="displayBlanksAs"></param>
        private static void getValues(XmlElement oNodeC, List<List<List<cell>>> mArrV, string flag, ref List<object> arrCatagory, ref List<object> arrValues, ref string numberFormat, ref string numberFormatLocal, XlDisplayBlanksAs displayBlanksAs = XlDisplayBlanksAs.xlNotPlotted)
        {
            int R1;
            int R2;
            int C1;
            int C2;
            int iSheetIndex;
            int iRow;
            int iCol;
            object sValue;
            string oldSV = "";

            // Item type 0 is a cell range: sheet, r1, r2, c1 and c2 are 1-based, and cells are
            // read row by row, left to right. Any other type contributes the item's inner text as
            // one string. Example: sheet=1, r1=2, r2=3, c1=1, c2=2 reads [0][1][0], [0][1][1],
            // [0][2][0], [0][2][1].
            if (oNodeC.Attributes["type"].Value == "0") //$得到列名称,从报表计算区域里取
            {
                R1 = Util.GetAttributeInt(oNodeC, "r1", 0);
                R2 = Util.GetAttributeInt(oNodeC, "r2", 0);
                C1 = Util.GetAttributeInt(oNodeC, "c1", 0);
                C2 = Util.GetAttributeInt(oNodeC, "c2", 0);
                iSheetIndex = System.Convert.ToInt32(oNodeC.Attributes["sheet"].Value);
                // For value items, the number format of the range's first cell is fetched from the
                // shared format helper; category items never change the formats.
                if (flag == "value" && m_oEsFormat != null)
                {
                    numberFormat = m_oEsFormat.getCellNumberFormat(m_oTpRoot, iSheetIndex, R1, C1, ref numberFormatLocal);
                }

                bool bDate = false;
                // If a template node on the same sheet has an r1..r2 and c1..c2 span covering the
                // first cell and a bt attribute equal to 3, the range is treated as dates. Values
                // that Util.IsDate accepts are then converted to DateTime.
                if (m_oTpRoot != null)
                {
                    XmlElement tNode = m_oTpRoot.SelectSingleNode("ts/t/f[@sh='" + iSheetIndex + "' and @r1<=" + R1 + " and @r2>=" + R1 + " and @c1<=" + C1 + " and @c2>=" + C1 + "]") as XmlElement;
                    if (tNode != null)
                    {
                        bDate = tNode.GetAttribute("bt") == "3";
                    }
                }

                for (int r = R1; r <= R2; r++)
                {
                    for (int c = C1; c <= C2; c++)
                    {
                        int iSheet = iSheetIndex - 1;
                        iRow = r - 1;
                        iCol = c - 1;

                        // Cells beyond the data's sheet, row or column bounds are skipped, so a
                        // range may yield fewer entries than its size.
                        if (iSheet < mArrV.Count && iRow < mArrV[iSheet].Count && iCol < mArrV[iSheet][iRow].Count)
                        {
                            sValue = mArrV[iSheet][iRow][iCol].v;
                            if (bDate && sValue != null && Util.IsDate(sValue.ToString()))
                            {
                                sValue = Convert.ToDateTime(sValue);
                            }

                            if (flag == "catagory")
                            {
                                // Empty categories become a growing run of spaces within one item,
                                // so they stay distinct labels: the first empty cell gives one
                                // space, the second two.
                                if (sValue == null || sValue.ToString() == "")
                                {
                                    oldSV += " ";
                                    sValue = oldSV;
                                }
                                arrCatagory.Add(sValue);
                            }
                            else if (flag == "value")
                            {
                                bool addValue = true;
                                //防止有空节点图形错乱的问题
                                if (sValue != null && sValue.ToString() == "" && sValue.ToString() == "0")
                                {
                                    if (arrCatagory.Count > arrValues.Count)
                                    {
                                        if (arrCatagory[arrValues.Count].ToString() == "" || arrCatagory[arrValues.Count].ToString() == "0")
                                        {
                                            addValue = false;
                                            arrCatagory.RemoveAt(arrValues.Count);
                                        }
                                    }
                                }
                                if (addValue)
                                {
                                    // An empty value becomes null when blanks are not plotted,
                                    // leaving a gap in the series; otherwise it is kept as an
                                    // empty string.
                                    if (sValue != null && string.IsNullOrEmpty(sValue.ToString()))
                                    {
                                        if (displayBlanksAs == XlDisplayBlanksAs.xlNotPlotted)
                                        {
                                            sValue = null;
                                        }
                                        else
                                        {
                                            sValue = "";
                                        }
                                    }
                                    arrValues.Add(sValue);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A literal item adds its text unconverted, so numeric values arrive as strings.
                sValue = oNodeC.InnerText;

                if (flag == "catagory")
                {
                    arrCatagory.Add(sValue);
                }
                else if (flag == "value")
                {
                    arrValues.Add(sValue);
                }
            }
        }

        private static FontStyle GetFontStyle(XmlElement fontNode)
        {
            FontStyle fontStyle = FontStyle.Regular;
            string sFontStyle = Util.GetXmlAttrStr(fontNode, "FontStyle", "");
            if (string.IsNullOrEmpty(sFontStyle))
            {
                return fontStyle;
            }

            // Matching is a case-sensitive substring test, so bold italic gives Bold plus Italic,
            // while Bold with a capital letter is not recognized.
            if (sFontStyle.IndexOf("bold") >= 0)
            {
                fontStyle |= FontStyle.Bold;
            }
            if (sFontStyle.IndexOf("italic") >= 0)
            {
                fontStyle |= FontStyle.Italic;
            }
            if (sFontStyle.IndexOf("underline") >= 0)
            {
                fontStyle |= FontStyle.Underline;
            }

            return fontStyle;
        }


        /// <summary>
        /// owc的Chart
        /// </summary>
        /// <param name="owCType"></param>
        /// <returns></returns>
        public static XlChartType GetowCType2xlType(owcChartType owCType)
        {
            // Fills the table on first use; a code missing from the table makes the dictionary
            // indexer throw KeyNotFoundException.
            InitOwCType();
            return m_hOwcChartTypes[owCType];
        }

        /// <summary>
        /// xl的Chart
        /// </summary>
        /// <param name="xlCType"></param>
        /// <returns></returns>
        public static owcChartType GetxlType2owCType(XlChartType xlCType)
        {
            InitOwCType();
            // Reverse lookup by linear search over the table. The first matching key is returned,
            // and an unmapped type falls back to the clustered-column code.
            foreach (owcChartType owType in m_hOwcChartTypes.Keys)
            {
                if (m_hOwcChartTypes[owType] == xlCType)
                {
                    return owType;
                }
            }
            return owcChartType.chChartTypeColumnClustered;
        }


        /// <summary>
        /// owc的Chart赋值
        /// </summary>
        private static void InitOwCType()
        {
            // Runs once, since a non-empty table means it was already filled. Each entry pairs a
            // supported code with its Excel chart type, and Add throws if a key is added twice.
            if (m_hOwcChartTypes.Count > 0)
            {
                return;
            }
            m_hOwcChartTypes.Add(owcChartType.chChartTypeColumnClustered, XlChartType.xlColumnClustered);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeColumnStacked, XlChartType.xlColumnStacked);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeColumnStacked100, XlChartType.xlColumnStacked100);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLine, XlChartType.xlLine);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLineStacked, XlChartType.xlLineStacked);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLineStacked100, XlChartType.xlLineStacked100);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLineMarkers, XlChartType.xlLineMarkers);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLineStackedMarkers, XlChartType.xlLineMarkersStacked);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeLineStacked100Markers, XlChartType.xlLIneMarkersStacked100);
            m_hOwcChartTypes.Add(owcChartType.chChartTypePie, XlChartType.xlPie);
            m_hOwcChartTypes.Add(owcChartType.chChartTypePieExploded, XlChartType.xlPieExploded);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeBarClustered, XlChartType.xlBarClustered);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeBarStacked, XlChartType.xlBarStacked);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeBarStacked100, XlChartType.xlBarStacked100);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeArea, XlChartType.xlArea);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeAreaStacked, XlChartType.xlAreaStacked);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeAreaStacked100, XlChartType.xlAreaStacked100);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeScatterMarkers, XlChartType.xlXYScatter);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeScatterLineMarkers, XlChartType.xlXYScatterLines);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeScatterLine, XlChartType.xlXYScatterLinesNoMarkers);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeScatterSmoothLineMarkers, XlChartType.xlXYScatterSmooth);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeScatterSmoothLine, XlChartType.xlXYScatterSmoothNoMarkers);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeStockHLC, XlChartType.xlStockHLC);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeStockOHLC, XlChartType.xlStockOHLC);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeDoughnut, XlChartType.xlDoughnut);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeDoughnutExploded, XlChartType.xlDoughnutExploded);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeBubble, XlChartType.xlBubble);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeRadarLine, XlChartType.xlRadar);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeRadarLineMarkers, XlChartType.xlRadarMarkers);
            m_hOwcChartTypes.Add(owcChartType.chChartTypeTree, XlChartType.xlTree);
            m_hOwcChartTypes.Add(owcChartType.chChartSunBurst, XlChartType.xlSunBurst);
        }

        #endregion
    }
}
