/*
 * Numeric constants for axes, border weights, category scales, chart groups and types, validation
 * alerts, blank display, tick marks and time units, plus a second chart-type numbering in
 * owcChartType. The enums hold no logic and every value is set explicitly, so conversions to or
 * from int depend on these exact numbers, not on declaration order. Within each enum no two
 * members share a value, so turning a number back into a name is unambiguous.
 */
namespace GarsaLio.Utility.ESWebCore
{
    /// <summary>
    /// Starts at 1, so default(XlAxisGroup) is 0 and matches no member.
    /// </summary>
    public enum XlAxisGroup
    {
        xlPrimary = 1,
        xlSecondary = 2
    }

    /// <summary>
    /// Sorting by value puts xlMedium (-4138) first rather than between xlThin and xlThick.
    /// </summary>
    public enum XlBorderWeight
    {
        xlHairline = 1,
       
        xlThin = 2,
   
        xlThick = 4,
  
        xlMedium = -4138
    }

    public enum XlCategoryType
    {
        xlCategoryScale = 2,
       
        xlAutomaticScale = -4105,

        xlTimeScale = 3
    }

    /// <summary>
    /// Numbered 1 to 6 in declaration order; the trailing comma after PieGroups adds no member.
    /// </summary>
    public enum XlChartGroupsType
    {
        AreaGroups = 1,
        
        BarGroups = 2,
    
        ColumnGroups = 3,
     
        DoughnutGroups = 4,
     
        LineGroups = 5,
    
        PieGroups = 6,
    }

    /// <summary>
    /// Members are grouped by chart family, not sorted by value, and several have large negative
    /// values (xl3DColumn is -4100, xlXYScatter is -4169), so a simple range check such as 1 to 120
    /// would reject valid members.
    /// </summary>
    public enum XlChartType
    {
        xlColumnClustered = 51,
      
        xlColumnStacked = 52,
    
        xlColumnStacked100 = 53,
    
        xl3DColumnClustered = 54,
      
        xl3DColumnStacked = 55,
   
        xl3DColumnStacked100 = 56,
       
        xl3DColumn = -4100,
      
        xlCylinderColClustered = 92,
     
        xlCylinderColStacked = 93,
    
        xlCylinderColStacked100 = 94,
        
        xlCylinderCol = 98,
     
        xlConeColClustered = 99,
      
        xlConeColStacked = 100,
      
        xlConeColStacked100 = 101,
    
        xlConeCol = 105,
     
        xlPyramidColClustered = 106,
      
        xlPyramidColStacked = 107,
       
        xlPyramidColStacked100 = 108,
     
        xlPyramidCol = 112,

        xlLine = 4,
     
        xlLineStacked = 63,
     
        xlLineStacked100 = 64,
   
        xlLineMarkers = 65,
     
        xlLineMarkersStacked = 66,
   
        xlLIneMarkersStacked100 = 67,
       
        xl3DLine = -4101,
     
        xlPie = 5,
   
        xl3Dpie = -4102,
      
        xlPieOfPie = 68,
     
        xlPieExploded = 69,
    
        xl3DPieExploded = 70,
    
        xlBarOfPie = 71,

        xlBarClustered = 57,
   
        xlBarStacked = 58,
   
        xlBarStacked100 = 59,
       
        xl3DBarClustered = 60,
   
        xl3DBarStacked = 61,
      
        xl3DBarStacked100 = 62,
     
        xlCylinderBarClustered = 95,
   
        xlCylinderBarStacked = 96,
    
        xlCylinderBarStacked100 = 97,
      
        xlConeBarClustered = 102,
    
        xlConeBarStacked = 103,
    
        xlConeBarStacked100 = 104,
      
        xlPyramidBarClustered = 109,
      
        xlPyramidBarStacked = 110,
       
        xlPyramidBarStacked100 = 111,

        xlArea = 1,
      
        xlAreaStacked = 76,
    
        xlAreaStacked100 = 77,
     
        xl3DArea = -4098,
      
        xl3DAreaStacked = 78,
  
        xl3DAreaStacked100 = 79,

        xlXYScatter = -4169,
       
        xlXYScatterLines = 74,
     
        xlXYScatterLinesNoMarkers = 75,
     
        xlXYScatterSmooth = 72,
    
        xlXYScatterSmoothNoMarkers = 73,

        xlStockHLC = 88,
     
        xlStockOHLC = 89,
    
        xlStockVHLC = 90,
      
        xlStockVOHLC = 91,

        xlSurface = 83,
     
        xlSurfaceWireframe = 84,
     
        xlSurfaceTopView = 85,
     
        xlSurfaceTopViewWireframe = 86,

        xlDoughnut = -4120,
       
        xlDoughnutExploded = 80,

        xlBubble = 15,
    
        xlBubble3DEffect = 87,

        xlRadar = -4151,
        
        xlRadarMarkers = 81,
   
        xlRadarFilled = 82,

        /// <summary>
        /// xlTree and xlSunBurst stand apart at 117 and 120, leaving gaps after 112.
        /// </summary>
        xlTree = 117,

        xlSunBurst = 120
    }

    /// <summary>
    /// Only XlDVAlertStyle, XlTimeUnit and owcChartType give 0 to a member, so only their default
    /// value is a named member.
    /// </summary>
    public enum XlDVAlertStyle
    {
        xlValidAlertNone = 0,
       
        xlValidAlertStop = 1,
     
        xlValidAlertWarning = 2,
      
        xlValidAlertInformation = 3
    }


    /// <summary>
    /// Declared in the order 3, 1, 2; the number, not the position, identifies each option.
    /// </summary>
    public enum XlDisplayBlanksAs
    {
        xlInterpolated = 3,
      
        xlNotPlotted = 1,
     
        xlZero = 2
    }

    /// <summary>
    /// xlTickMarkNone is -4142 while the other marks are 2 to 4.
    /// </summary>
    public enum XlTickMark
    {
        xlTickMarkInside = 2,
    
        xlTickMarkOutside = 3,
    
        xlTickMarkCross = 4,
     
        xlTickMarkNone = -4142
    }

    /// <summary>
    /// Values 0 to 2 follow declaration order, so an int in that range casts directly to a member.
    /// </summary>
    public enum XlTimeUnit
    {
        xlDays = 0,
      
        xlMonths = 1,
     
        xlYears = 2
    }


    /// <summary>
    /// A separate numbering in which a clustered column is 0 here but 51 in XlChartType, so
    /// converting between the two enums needs an explicit mapping, not a cast.
    /// </summary>
    public enum owcChartType
    {
        chChartTypeColumnClustered = 0,
       
        chChartTypeColumnStacked = 1,
    
        chChartTypeColumnStacked100 = 2,
 
        /// <summary>
        /// Line members fill 6 to 11 but are declared as 6, 8, 10, 7, 9, 11, with each marker
        /// variant one above its plain form.
        /// </summary>
        chChartTypeLine = 6,
     
        chChartTypeLineStacked = 8,
   
        chChartTypeLineStacked100 = 10,
   
        chChartTypeLineMarkers = 7,
     
        chChartTypeLineStackedMarkers = 9,
  
        chChartTypeLineStacked100Markers = 11,

        chChartTypePie = 18,
      
        chChartTypePieExploded = 19,

        chChartTypeBarClustered = 3,
     
        chChartTypeBarStacked = 4,
  
        chChartTypeBarStacked100 = 5,

        chChartTypeArea = 29,
       
        chChartTypeAreaStacked = 30,
     
        chChartTypeAreaStacked100 = 31,

        /// <summary>
        /// Scatter members cover 21 to 25, declared as 21, 24, 25, 22, 23.
        /// </summary>
        chChartTypeScatterMarkers = 21,
     
        chChartTypeScatterLineMarkers = 24,
     
        chChartTypeScatterLine = 25,
    
        chChartTypeScatterSmoothLineMarkers = 22,
     
        chChartTypeScatterSmoothLine = 23,

        chChartTypeStockHLC = 39,
      
        chChartTypeStockOHLC = 40,

        chChartTypeDoughnut = 32,
       
        chChartTypeDoughnutExploded = 33,

        chChartTypeBubble = 27,

        chChartTypeRadarLine = 34,
       
        chChartTypeRadarLineMarkers = 35,

        /// <summary>
        /// Tree and sunburst take 36 and 37, directly after the radar values 34 and 35.
        /// </summary>
        chChartTypeTree = 36,


        chChartSunBurst = 37
    }
}
