/*
 * Turns the base builder's tabular Data and Template into a chart image through the N3DCHARTLib
 * chart control. CreateGraph validates the properties and builds a fresh chart. It loads row
 * captions as categories, column captions as levels, and each cell as one point of a single
 * series. It then either styles everything from the template definition or only rewrites the texts
 * of a loaded custom template file. The fields nMaxTextLengthInRow, nMaxValueLength, m_nDigits and
 * m_isUsePercentageSign are filled while categories and data load and are read later by the axis
 * and annotation styling, so data must be loaded before styling. Bar charts take the non-default
 * orientation, which changes axis mapping, titles, walls and label offsets; the control then
 * writes the image and only its file name is kept.
 */
using System;
using System.IO;

namespace DranoRo
{
    /// <summary>
    /// Concrete ChartBuilder that renders through N3DCHARTLib; Data, Template, ChartWidth,
    /// ChartHeight, TemporaryDirectoryPath, Interpret, m_strFileName and m_MyLastException come
    /// from the base class.
    /// </summary>
    public class ChartToNevron : ChartBuilder
    {
        #region Constant 

        /// <summary>
        /// Pie elevation: 90 when the pie is drawn flat, 40 when Is3dView is set; every other chart
        /// type gets 0 from GetNevronElevation.
        /// </summary>
        private const float PIE_ELEVATION_2D = 90f;
        private const float PIE_ELEVATION_3D = 40f;
        private const float DEFAULT_ELEVATION = 0f;

        /// <summary>
        /// Absolute margins applied in InitTemplate together with MarginStrategy
        /// nLeftRightTopBottomAbsolute.
        /// </summary>
        private const float LEFT_MARGIN = 15f;
        private const float RIGHT_MARGIN = 15f;
        private const float TOP_MARGIN = 15f;
        private const float BOTTOM_MARGIN = 15f;

        private const float HORIZONTAL_LIGHT_POSITION_X = -15f;
        private const float CHART_DEPTH = 1f;

        /// <summary>
        /// Legend box is sized at 20 percent of the chart in both directions, centred horizontally
        /// and anchored at the top, with these X and Y margins.
        /// </summary>
        private const float LEGEND_PERCENT = 20f;
        private const float LEGEND_MARGINX = 95f;
        private const float LEGEND_MARGINY = 5f;

        /// <summary>
        /// Line group widths chosen in InitTemplate by the LinePresentStyle taken from the template
        /// style value.
        /// </summary>
        private const float LINE_STYLE_LINE_WIDTH = 0.06f;
        private const float LINE_STYLE_TAPE_WIDTH = 0.6f;
        private const float LINE_STYLE_TUBE_WIDTH = 0.08f;

        /// <summary>
        /// IsPreviewMode compares ChartWidth against the preview width of 400; the preview height
        /// is not consulted anywhere.
        /// </summary>
        private const int CHART_WIDTH = 650;
        private const int CHART_HEIGHT = 450;

        private const int CHART_WIDTH_FOR_PREVIEW = 400;
        private const int CHART_HEIGHT_FOR_PREVIEW = 320;

        /// <summary>
        /// Title offsets for axis titles, each with a preview variant where the preview size needs
        /// tighter placement; the Y-axis title values are also used as thresholds in the graduation
        /// font helpers.
        /// </summary>
        private const int POSITION_TOP_FOR_TITLE_X = -30;
        private const int POSITION_LEFT_FOR_TITLE_X = -220;
        private const int POSITION_LEFT_FOR_TITLE_X_FOR_PREVIEW = -120;

        private const int POSITION_RIGHT_FOR_TITLE_X = 220;
        private const int POSITION_RIGHT_FOR_TITLE_X_FOR_PREVIEW = 120;

        private const int POSITION_LEFT_FOR_TITLE_Y = 30;
        private const int POSITION_TOP_FOR_TITLE_Y = 140;
        private const int POSITION_TOP_FOR_TITLE_Y_FOR_PREVIEW = 80;

        private const int POSITION_BOTTOM_FOR_TITLE_Y = -140;
        private const int POSITION_BOTTOM_FOR_TITLE_Y_FOR_PREVIEW = -80;

        private const int ORIENTATION_FOR_TITLE_Y = 90;

        private const int POSITION_TOP_FOR_TITLE_X_HORIZ = -25;
        private const int POSITION_LEFT_FOR_VALUES_Y_HORIZ = -5;
        private const int POSITION_TOP_FOR_VALUES_X_HORIZ = -10;
        private const int POSITION_TOP_FOR_VALUES_X = -5;

        /// <summary>
        /// Compared case-insensitively in GetColor and used for the legend shadow colour.
        /// </summary>
        private const string HEXA_BLACK_COLOR = "#000000"; 
        #endregion

        #region Attribut
        /// <summary>
        /// The chart control instance; a new one is created on every CreateGraph call, and every
        /// helper reaches it through the IDualChart interface.
        /// </summary>
        private N3DCHARTLib.NChart m_MyNevronChart;
        /// <summary>
        /// Length in characters of the longest row caption, updated by InitCategories and read by
        /// the graduation font size and orientation helpers.
        /// </summary>
        private int nMaxTextLengthInRow;
        /// <summary>
        /// Length of the longest cell value as formatted by double.ToString, updated by InitData.
        /// </summary>
        private int nMaxValueLength;
        /// <summary>
        /// Becomes true once any cell string is recognised as a percentage;
        /// GetAnnotationFormatString then appends a percent marker.
        /// </summary>
        private bool m_isUsePercentageSign;
        MelveZo.ILanguage m_MyLanguage;
        /// <summary>
        /// Decimal count taken from the first cell whose count is nonzero; it stays 0 if every
        /// value has no decimals.
        /// </summary>
        private int m_nDigits;  
        #endregion

        #region Constructor 
        public ChartToNevron() {}
        #endregion

        #region Public Method
        /// <summary>
        /// Permet de créer le graphique
        /// </summary>
        /// <returns></returns>
        public override bool CreateGraph()
        {
            // VerifyProperties belongs to the base class; a false result ends the call before any
            // chart object is created.
            if (!VerifyProperties())
                return false;
            // The language is resolved first because InitData reads its DecimalSymbol and
            // GetAnnotationFormatString reads its ThousandSeparator.
            MelveZo.Translation oDef = MelveZo.AppContext.GetTranslation();
            m_MyLanguage = MelveZo.LanguageFactory.GetLanguage(oDef.LanguageId);

           // Nothing here resets the measuring fields, so a second CreateGraph on the same
           // instance starts from the maxima, percent flag and digit count left by the previous
           // call.
           m_MyNevronChart = new  N3DCHARTLib.NChartClass();

            // For a custom template, a template file is loaded into the chart before the data
            // collections are cleared, so the file supplies styling while the data always comes
            // from Data.
            if (Template.TemplateType == eTemplateType.Custom)
            {
                object oTemplatePath = (object)Template.GetTemplateFilePath();
                // An empty template path fails the call with an exception stored in
                // m_MyLastException rather than thrown.
                if (oTemplatePath.ToString() == string.Empty)
                {
                    m_MyLastException = new Exception("Cannot found the template file");
                    return false;
                }
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).ImportExport().Load(ref oTemplatePath);
            }

            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Redraw = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Categories().RemoveAll();
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Series().RemoveAll();
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Levels().RemoveAll();
         
            // Categories and levels must exist before InitData, which addresses points by category
            // index and level index.
            InitCategories();
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Series().Add("", false);
            // Only one series is ever added, so InitData always writes series index 0; the grid's
            // columns are laid out as levels instead.
            InitLevels();
            // InitData must run before InitTemplate, because the axis and annotation styling read
            // the lengths, digit count and percent flag it records.
            InitData();
            // A GUI template is built entirely in code; any other template type only has the texts
            // of the loaded file passed through Interpret.
            if (Template.TemplateType == eTemplateType.GUI)
                InitTemplate();
            else
                InterpretTextInCustomTemplate();
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).AspManager().TempDirectory = TemporaryDirectoryPath; 
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Redraw = true;

            ((N3DCHARTLib.IDualChart)m_MyNevronChart).AspManager().ImageTemplateTag = "<image_file>";

            // PNG is the default output; Jpeg and Tiff override it, and any other ImageFormat
            // value keeps PNG.
            N3DCHARTLib.HTMLTag oTag = N3DCHARTLib.HTMLTag.nUsePng;

            if (Template.ImageFormat == eImageFormat.Jpeg)
                oTag = N3DCHARTLib.HTMLTag.nUseJpeg; 
            if (Template.ImageFormat == eImageFormat.Tiff)
                oTag = N3DCHARTLib.HTMLTag.nUseTiff;

            // EmbedInHtml renders at the requested ChartWidth and ChartHeight and returns the path
            // of the produced image.
            string path = ((N3DCHARTLib.IDualChart)m_MyNevronChart).AspManager().EmbedInHtml(ChartWidth, ChartHeight, oTag ,"","");
            try
            {
                // Only the file name part of the returned path is kept in m_strFileName; a path
                // FileInfo rejects, such as null or one with invalid characters, is caught below
                // and reported as a false result.
                FileInfo oNevronFile = new FileInfo(path);
                this.m_strFileName = oNevronFile.Name;

                return true;
            }
            catch (Exception e)
            {
                // Failures are reported through m_MyLastException and a false return, never by
                // throwing.
                m_MyLastException = e;
                return false;
            }
        }
        #endregion
      
        #region Private Method 
        /// <summary>
        /// Permet d'intialiser les Categories du graphiques
        /// </summary>
        private void InitCategories()
        {
            // Each row caption becomes a category in order, so category index i matches row i of
            // Data.
            for (int i = 0; i < Data.CaptionsInRow.Count; i++)
            {
                string sLabel = Data.CaptionsInRow[i].ToString();
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).Categories().Add(sLabel, true);

                // Tracks the longest caption; for example captions "North" and "South-East region"
                // leave 17.
                if (sLabel.Length > nMaxTextLengthInRow)
                    nMaxTextLengthInRow = sLabel.Length;
            }
        }

        /// <summary>
        /// Permet d'intiliser les Levels du graphiques
        /// </summary>
        private void InitLevels()
        {
            // Column captions become levels in order, so level index i matches column i of Data.
            for (int i = 0; i < Data.CaptionsInCol.Count; i++)
            {
                string sLabel = Data.CaptionsInCol[i].ToString();
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).Levels().Add(sLabel, true);
            }
        }

        /// <summary>
        /// Permet d'intialiser les points du graphiques
        /// </summary>
        private void InitData()
        {
            // Walks every cell: iSeries runs over columns, which are the levels, and iLabel over
            // rows, which are the categories.
            for (int iSeries = 0; iSeries < Data.CaptionsInCol.Count; iSeries++)
            {
                for (int iLabel = 0; iLabel < Data.CaptionsInRow.Count; iLabel++)
                {
                    // Non-numeric cells are plotted as 0 but still get a label.
                    double fValue = 0;
                    string sValue = Data.GetData(iLabel, iSeries);

                    //Si c'est un nombre ???
                    if (MelveZo.MathUsefull.IsNumber(sValue))
                        fValue = MelveZo.Converter.ToDouble(sValue);

                    // By default a point is labelled with its column caption.
                    string sLabel = Data.CaptionsInCol[iSeries].ToString();

                    //Modfication pour que les pies fonctionnent correctement
                    if (Template.Definition != null && Template.Definition.ChartType == eChartType.Pie)
                    {
                        // For pies the row caption is used instead, so each slice carries its
                        // category name.
                        sLabel = Data.CaptionsInRow[iLabel].ToString();
                    }

                    ((N3DCHARTLib.IDualChart)m_MyNevronChart).DataAt(iLabel, 0, iSeries).Label = sLabel;
                    ((N3DCHARTLib.IDualChart)m_MyNevronChart).DataAt(iLabel, 0, iSeries).Value1 = fValue;

                    // The percent check and the decimal count read the raw cell string, not the
                    // parsed double.
                    if (!m_isUsePercentageSign && MelveZo.MathUsefull.IsPercentage(Data.GetData(iLabel, iSeries)))
                        m_isUsePercentageSign = true;
                    // Once a cell yields a nonzero decimal count, later cells are not inspected;
                    // for example cells "3", "4.25", "5.1" give 2.
                    if (m_nDigits == 0)
                        m_nDigits = MelveZo.MathUsefull.GetDecimalCount(Data.GetData(iLabel, iSeries), m_MyLanguage.DecimalSymbol);

                    // Measured from the parsed double, so "1 234,50" parsed as 1234.5 counts as 6
                    // characters under a culture that prints "1234.5".
                    if (fValue.ToString().Length > nMaxValueLength)
                        nMaxValueLength = fValue.ToString().Length;
                }
            }
        }

        /// <summary>
        /// Permet d'interpreter les textes dans les balises du template Personnalisé
        /// </summary>
        private void InterpretTextInCustomTemplate()
        {
            //Mettre les labels dans les legendes
            N3DCHARTLib.IDualLegendCollection oLegendCollection = ((N3DCHARTLib.IDualChart)m_MyNevronChart).LegendCollection();
            // Legend header and footer texts from the loaded file are passed through Interpret in
            // place.
            int iCount = oLegendCollection.GetCount();
            for (int i = 0; i < iCount; i++)
            {
                N3DCHARTLib.IDualLegend oLegend = oLegendCollection.GetAt(i);
                oLegend.Header = Interpret(oLegend.Header);
                oLegend.Footer = Interpret(oLegend.Footer);
            }
            //Mettre les labels dans les titres des axes
            //Axe des Unités 
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis).Title);
            //Axe des Catgories (On ne le change surtout pas de place ou bien le placer à la fin d'une méthode privée)
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis).Title);
            //Axe des Séries/Niveaux
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis).Title);
            //Axe Secondaire des Catgories
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis2).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis2).Title);
            //Axe Secondaire des Unités 
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis2).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis2).Title);
            //Axe Secondaire Series/Niveaux
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis2).Title = Interpret(((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis2).Title);

            //mettre les texts dans les labels
            N3DCHARTLib.NLabelCollection oLabelCollection = ((N3DCHARTLib.IDualChart)m_MyNevronChart).LabelCollection();
            // Every free label in the template file gets the same treatment as the legends and
            // axis titles above.
            int iLabelCount = oLabelCollection.GetCount();
            for (int i = 0; i < iLabelCount; i++)
            {
                N3DCHARTLib.NLabel oLabel = oLabelCollection.GetAt(i);
                oLabel.Text = Interpret(oLabel.Text);
            }
        }

        /// <summary>
        /// Pemet d'intialiser le template prédéfinis
        /// </summary>
        private void InitTemplate()
        {
            // Initialize Data Chart Types variable
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().RemoveAll();
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().Add(GetNevronChartType());
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).Range().InfiniteX = true;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).Range().InfiniteY = true;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).Range().InfiniteZ = true;

            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Get3DView().SetPredefinedProjection(GetNevronProjection());
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Get3DView().Elevation = GetNevronElevation();

            // Lighting is configured only for 3D views; a 2D view leaves the light model as the
            // control defaults it.
            if (Template.Definition.Is3dView)
            {
                //on l'active que que pour le 3D
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).LightModel().EnableLighting = true;
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).LightModel().LightSourceCollection().RemoveAll();
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).LightModel().SetLightScheme(N3DCHARTLib.LightScheme.nLightScheme_CornerStrong); //nLightScheme_CornerStrong
            }

            ((N3DCHARTLib.IDualChart)m_MyNevronChart).MarginStrategy = N3DCHARTLib.MarginStrategy.nLeftRightTopBottomAbsolute;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).LeftMargin = LEFT_MARGIN;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).TopMargin = TOP_MARGIN;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).RightMargin = RIGHT_MARGIN;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).BottomMargin = BOTTOM_MARGIN;
          
            // Initialize Data Session
            InitSeries();

            // Initialize Legend and Annotation...
            InitLegend();
            InitAnnotation();

            // Initialize Axis
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis).Visible = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_XAxis2).Visible = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis).Visible = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis).Visible = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis2).Visible = false;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_ZAxis2).Visible = false;
        
            // Bar charts hide the bottom wall and show the back wall, where their value gridlines
            // are drawn by InitAxis.
            if (!IsDefaultOrientation())
            {
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).Walls(N3DCHARTLib.ChartWallType.nWallBottom).Visible = false;
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).Walls(N3DCHARTLib.ChartWallType.nWallBackSide).Visible = true;
            }
            
            // All six axes are hidden first and InitAxis then sets visibility on the two that
            // GetNevronAxis maps, so only those can appear.
            InitAxis(eAxis.X);
            InitAxis(eAxis.Y);
     
            // The casts below rely on GetNevronChartType: Column or Bar give nBar or nBar_Stack,
            // matching NBarPresentGroup or NStackBarPresentGroup for the single group at index 0.
            if (Template.Definition.ChartType == eChartType.Column || Template.Definition.ChartType == eChartType.Bar)
            {
                if (!Template.Definition.IsStack)
                {
                    // The template Style number is cast straight to the library's BarStyle, so the
                    // two enumerations must share numbering.
                    N3DCHARTLib.NBarPresentGroup oBarGroup = (N3DCHARTLib.NBarPresentGroup)((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetAt(0);
                    oBarGroup.BarStyle = (N3DCHARTLib.BarStyle)Template.Definition.Style;
                }
            }

            if (Template.Definition.ChartType == eChartType.Column || Template.Definition.ChartType == eChartType.Bar)
            {
                if (Template.Definition.IsStack)
                {
                    // Stacked bars default to nStackTop; only StackedPercent switches to percent
                    // stacking.
                    N3DCHARTLib.NStackBarPresentGroup oStackBarGroup = (N3DCHARTLib.NStackBarPresentGroup)((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetAt(0);
                    oStackBarGroup.BarStyle = (N3DCHARTLib.BarStyle)Template.Definition.Style;
                    oStackBarGroup.StackStyle = N3DCHARTLib.StackStyle.nStackTop;
                    if (Template.Definition.StackStyle == eStackStyle.StackedPercent)
                        oStackBarGroup.StackStyle = N3DCHARTLib.StackStyle.nStackPercent;
                }
            }

            // Pie style is likewise a direct numeric cast of the template Style.
            if (Template.Definition.ChartType == eChartType.Pie )
            {
                N3DCHARTLib.NPiePresentGroup oPieGroup = (N3DCHARTLib.NPiePresentGroup)((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetAt(0);
                oPieGroup.PieStyle = (N3DCHARTLib.PieStyle)Template.Definition.Style;
            }

            // Line groups get a width from the constants according to the cast LinePresentStyle; a
            // style not listed in the switch keeps the control's width.
            if (Template.Definition.ChartType == eChartType.Line)
            {
                N3DCHARTLib.NLinePresentGroup oLineGroup = (N3DCHARTLib.NLinePresentGroup)((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetAt(0);
                oLineGroup.LineStyle = (N3DCHARTLib.LinePresentStyle)Template.Definition.Style;
                switch ((N3DCHARTLib.LinePresentStyle)Template.Definition.Style)
                {
                    case N3DCHARTLib.LinePresentStyle.nLineStyle_Tape:
                        oLineGroup.LineWidth = LINE_STYLE_LINE_WIDTH;
                        break;
                    case N3DCHARTLib.LinePresentStyle.nLineStyle_Line:
                        oLineGroup.LineWidth = LINE_STYLE_TAPE_WIDTH;
                        break;
                    case N3DCHARTLib.LinePresentStyle.nLineStyle_Tube:
                        oLineGroup.LineWidth = LINE_STYLE_TUBE_WIDTH;
                        break;
                }
            }
        }

        /// <summary>
        /// Permet de savoir si le graphique est en Horizontal ou Vertical 
        /// </summary>
        /// <returns></returns>
        private bool IsDefaultOrientation() 
        {
            // Only Bar is non-default; Column, Pie and Line all use the default orientation.
            return !(Template.Definition.ChartType == eChartType.Bar);
        }

        /// <summary>
        /// Permet de savoir si on est en mode d'aperçu ou pas 
        /// </summary>
        /// <returns></returns>
        private bool IsPreviewMode()
        {
            // Preview mode is inferred from width alone: a width of 400 counts as preview whatever
            // the height.
            return (ChartWidth == CHART_WIDTH_FOR_PREVIEW);
        }

        /// <summary>
        /// Permet d'obtenir le type de graphique (Nevron) 
        /// </summary>
        /// <returns></returns>
        private N3DCHARTLib.PresentGroupType GetNevronChartType()
        {
            // Column and Bar share present group types and differ only in orientation; IsStack
            // picks the stacked variant.
            if (Template.Definition.ChartType == eChartType.Column || Template.Definition.ChartType == eChartType.Bar)
            {
                if (!Template.Definition.IsStack)
                    return N3DCHARTLib.PresentGroupType.nBar;
                else
                    return N3DCHARTLib.PresentGroupType.nBar_Stack;
            }
            if (Template.Definition.ChartType == eChartType.Pie)
            {
                return N3DCHARTLib.PresentGroupType.nPie;
            }
            if (Template.Definition.ChartType == eChartType.Line)
            {
                return N3DCHARTLib.PresentGroupType.nLine;
            }

            // Any chart type not listed falls back to a plain bar group.
            return N3DCHARTLib.PresentGroupType.nBar;
        }

        /// <summary>
        /// Permet d'obtenir la projection pour le type de graphique dans Nevron
        /// </summary>
        /// <returns></returns>
        private N3DCHARTLib.PredefinedProjection GetNevronProjection()
        {
            // Column and Line use the custom projection in 3D and a front view in 2D.
            if (Template.Definition.ChartType == eChartType.Column || Template.Definition.ChartType == eChartType.Line)
            {
                if (Template.Definition.Is3dView)
                    return N3DCHARTLib.PredefinedProjection.nProjection_Custom;
                else
                    return N3DCHARTLib.PredefinedProjection.nProjection_Front;
            }

            // Bar uses its own custom projection in 3D and a top view in 2D, which works with the
            // swapped axes set up in InitAxis.
            if (Template.Definition.ChartType == eChartType.Bar )
            {
                if (Template.Definition.Is3dView)
                    return N3DCHARTLib.PredefinedProjection.nProjection_Custom_Bar;
                return N3DCHARTLib.PredefinedProjection.nProjection_Top;
            }

            return N3DCHARTLib.PredefinedProjection.nProjection_Front; 
        }

        /// <summary>
        /// Permet d'obtenir l'elevation en fonction du graphique
        /// </summary>
        /// <returns></returns>
        private float GetNevronElevation()
        {
            // Only pies get an elevation; for example a 3D pie is tilted at 40, a flat pie at 90.
            if (Template.Definition.ChartType == eChartType.Pie)
            {
                if (Template.Definition.Is3dView)
                    return PIE_ELEVATION_3D;
                else
                    return PIE_ELEVATION_2D;
            }
            return 0;
        }

        /// <summary>
        /// Permet d'obtenir une couleur non transparente
        /// </summary>
        /// <param name="ColorHexa"></param>
        /// <returns></returns>
        private uint GetColor(string ColorHexa)
        {
            // An input of "#000000" in any letter case is replaced by "#000001" before conversion;
            // every other colour is converted unchanged.
            if (ColorHexa.ToLower() == HEXA_BLACK_COLOR.ToLower())
                return MelveZo.Converter.HexToUInt("#000001");
            return MelveZo.Converter.HexToUInt(ColorHexa);
        }

        /// <summary>
        /// Permet d'initialiser l'effect de remplissage
        /// </summary>
        /// <param name="NevronFx"></param>
        /// <param name="SyvonixFx"></param>
        private void InitFillEffect(ref N3DCHARTLib.NFillEffect NevronFx, IChartFillEffect SyvonixFx)
        {
            // The fill type and transparency are copied first; the matching colour fields are then
            // set according to that type.
            NevronFx.Type = SyvonixFx.Type;
            NevronFx.Transparency = SyvonixFx.Transparency;
            if (SyvonixFx.Type == eFillEffectType.Color)
            {
                NevronFx.Color = GetColor(SyvonixFx.HexaColor);
            }
            if (SyvonixFx.Type == eFillEffectType.Gradient)
            {
                NevronFx.GradientColor1 = GetColor(SyvonixFx.HexaColorBegin);
                NevronFx.GradientColor2 = GetColor(SyvonixFx.HexaColorEnd);
                // An out-of-range gradient style is reset to Horizontal, and the template's own
                // effect object is changed too, so the corrected value persists.
                if (SyvonixFx.GradientStyle < eGradientStyle.Horizontal || SyvonixFx.GradientStyle > eGradientStyle.VerticalRight)
                    SyvonixFx.GradientStyle = eGradientStyle.Horizontal;
                NevronFx.GradientStyle = SyvonixFx.GradientStyle;
                // Same clamping for the variant: anything outside Variant1..Variant4 becomes
                // Variant1 in both objects.
                if (SyvonixFx.GradientVariant < eGradientVariant.Variant1 || SyvonixFx.GradientVariant > eGradientVariant.Variant4)
                    SyvonixFx.GradientVariant = eGradientVariant.Variant1;
                NevronFx.GradientVariant = SyvonixFx.GradientVariant;
            }
            if (SyvonixFx.Type == eFillEffectType.AdvancedGradient)
            {
                // The AdvancedGradientId is cast directly to the library's predefined scheme, so
                // the ids must follow that enumeration's numbering.
                NevronFx.SetPredefinedAdvancedGradient((N3DCHARTLib.PAGradientScheme)SyvonixFx.AdvancedGradientId, 1);
            }
        }
        
        /// <summary>
        /// Permet d'initialiser la font d'un Texte
        /// </summary>
        /// <param name="NevronText"></param>
        /// <param name="SyvonixFont"></param>
        private void InitFont(ref N3DCHARTLib.NTextEx NevronText, MelveZo.IFont SyvonixFont)
        {
            // Every text goes through this helper, so all chart text is switched to 2D rendering.
            NevronText.Use2DText = true;
            NevronText.Font.Name = SyvonixFont.FontName;
            NevronText.Font.Size = SyvonixFont.Size; 
            NevronText.Font.Bold = SyvonixFont.isBold ;
            NevronText.Font.Italic = SyvonixFont.isItalic ;
            NevronText.Font.Underline = SyvonixFont.isUnderline;
            // Fore and back colours pass through GetColor, so black in either is handled like any
            // other black in this class.
            NevronText.FillEffect().Color = GetColor(SyvonixFont.HexaForeColor);
            NevronText.Backplane().FillEffect().Color = GetColor(SyvonixFont.HexaBackColor);
        }

        /// <summary>
        /// Permet d'intialiser les ligne dans les Axes
        /// </summary>
        /// <param name="NevronLine"></param>
        /// <param name="SyvonixLine"></param>
        private void InitLine(ref N3DCHARTLib.NLineProperties NevronLine, IChartLine SyvonixLine)
        {
            // Axis and legend-mark lines: visibility, colour, width and a numeric cast of the line
            // type.
            NevronLine.EnableLines = SyvonixLine.IsVisible;
            NevronLine.Color = GetColor(SyvonixLine.HexaColor);
            NevronLine.Width = SyvonixLine.Size; 
            NevronLine.Style = (N3DCHARTLib.LineStyle) SyvonixLine.LineType;
        }

        /// <summary>
        /// Permet d'initialiser les lignes pour les Cadres
        /// </summary>
        /// <param name="NevronFrame"></param>
        /// <param name="SyvonixLine"></param>
        private void InitLine(ref N3DCHARTLib.NFrameProperties NevronFrame, IChartLine SyvonixLine)
        {
            // Frame variant of InitLine: the same four template values mapped onto border, colour,
            // line width and style of a backplane frame.
            NevronFrame.HasBorder = SyvonixLine.IsVisible;
            NevronFrame.Color = GetColor(SyvonixLine.HexaColor);
            NevronFrame.LineWidth = SyvonixLine.Size;
            NevronFrame.LineStyle = (N3DCHARTLib.LineStyle)SyvonixLine.LineType;
        }
        /// <summary>
        /// Permet d'initialiser les Legende dans Nevron
        /// </summary>
        private void InitLegend()
        {
           // A hidden legend is switched off and none of the styling or entries below are applied.
           if (!Template.Definition.Legend.IsVisible)
           {
               ((N3DCHARTLib.IDualChart)m_MyNevronChart).Legend().LegendMode = N3DCHARTLib.LegendMode.nLegendMode_NoLegend;
               return;
           }

            ((N3DCHARTLib.IDualChart)m_MyNevronChart).Legend().LegendMode = N3DCHARTLib.LegendMode.nLegendMode_Default;
            // The legend interface is cast to the concrete class to reach size and alignment
            // properties.
            N3DCHARTLib.NLegendClass oLegend = (N3DCHARTLib.NLegendClass)((N3DCHARTLib.IDualChart)m_MyNevronChart).Legend();
            oLegend.WidthPercent = LEGEND_PERCENT;
            oLegend.HeightPercent = LEGEND_PERCENT;
            oLegend.HorizontalAlign = N3DCHARTLib.HorizontalAlign.nAlignCenter;
            oLegend.VerticalAlign = N3DCHARTLib.VerticalAlign.nAlignTop;
            oLegend.MarginX = LEGEND_MARGINX;
            oLegend.MarginY = LEGEND_MARGINY;
            N3DCHARTLib.NTextEx oLegendFont = oLegend.TextEx();
            InitFont(ref oLegendFont, Template.Definition.Legend.DataFont);
            oLegend.Header = Interpret(Template.Definition.Legend.Header);
            N3DCHARTLib.NTextEx oLegendHeaderFont = oLegend.HeaderTextEx();
            InitFont(ref oLegendHeaderFont, Template.Definition.Legend.HeaderFont);
            oLegend.Footer = Interpret(Template.Definition.Legend.Footer);
            N3DCHARTLib.NTextEx oLegendFooterFont = oLegend.FooterTextEx();
            InitFont(ref oLegendFooterFont, Template.Definition.Legend.FooterFont);
            oLegend.Backplane().Style = Template.Definition.Legend.Style;
            N3DCHARTLib.NFillEffect oLegendFillEffect = oLegend.Backplane().FillEffect();
            InitFillEffect(ref oLegendFillEffect, Template.Definition.Legend.FillEffect);
            N3DCHARTLib.NFrameProperties oLegendFrame = oLegend.Backplane().Frame();
            InitLine(ref oLegendFrame, Template.Definition.Legend.FillEffect.Border );

            // The shadow reuses the legend's backplane style with a solid black fill; without
            // IsShadowBackground it is left untouched.
            if (Template.Definition.Legend.IsShadowBackground)
            {
                oLegend.ShadowBackplane().Style = Template.Definition.Legend.Style;
                oLegend.ShadowBackplane().FillEffect().Type = N3DCHARTLib.FEType.nFEType_Solid;
                oLegend.ShadowBackplane().FillEffect().Color = GetColor(HEXA_BLACK_COLOR);
                oLegend.ShadowBackplane().Visible = true;
            }

            // Entries are cleared and rebuilt by hand, so the legend never shows the control's
            // automatic items.
            N3DCHARTLib.NLegendDataCollection oLegendDataCollection = ((N3DCHARTLib.IDualChart)m_MyNevronChart).Legend().LegendDataCollection();
            oLegendDataCollection.RemoveAll();
            // Columns lists column captions, Rows lists row captions, and All or Values lists one
            // entry per cell; any other DataFormat, such as RowsAndValues, leaves the legend with
            // no entries.
            if (Template.Definition.Legend.DataFormat == eLegendDataType.Columns)
                InitLegendDataColumns(ref oLegendDataCollection);
            if (Template.Definition.Legend.DataFormat == eLegendDataType.Rows)
                InitLegendDataRows(ref oLegendDataCollection);
            if (Template.Definition.Legend.DataFormat == eLegendDataType.All || Template.Definition.Legend.DataFormat == eLegendDataType.Values)
                InitLegendDataAll(ref oLegendDataCollection);
        }
        
        /// <summary>
        /// Permet d'initialiser les données de la légende 
        /// </summary>
        /// <param name="LegendData"></param>
        private void InitLegendDataColumns(ref N3DCHARTLib.NLegendDataCollection LegendData)
        {
            // One entry per column, with fill effects cycling through the template list via the
            // returned index.
            int SerieIndex = 0;
            for (int i = 0; i < Data.CaptionsInCol.Count; i++)
            {
                N3DCHARTLib.NLegendData oData = LegendData.Add();
                oData.Text = Data.CaptionsInCol[i].ToString();
                SerieIndex = InitLegendDataFillEffect(ref oData, SerieIndex);
            }
        }

        /// <summary>
        /// Permet d'initialiser les données de la légende
        /// </summary>
        /// <param name="LegendData"></param>
        private void InitLegendDataRows(ref N3DCHARTLib.NLegendDataCollection LegendData)
        {
            // One entry per row; this method advances the fill index itself and ignores the
            // helper's returned value.
            int SerieIndex = 0;
            for (int i = 0; i < Data.CaptionsInRow.Count; i++)
            {
                N3DCHARTLib.NLegendData oData = LegendData.Add();
                oData.Text = Data.CaptionsInRow[i].ToString();
                // The index advances only for pies or data that is not cross-tab; for cross-tab
                // non-pie data every row entry keeps fill effect 0.
                InitLegendDataFillEffect(ref oData, SerieIndex);
                // With no fill effects the index keeps growing without wrapping, but it is never
                // read because the helper returns early.
                if (Template.Definition.ChartType == eChartType.Pie || !Data.IsCrossTab())
                {
                    SerieIndex++;
                    if (SerieIndex == Template.Definition.FillEffects.Count)
                        SerieIndex = 0;
                }
            }
        }

        /// <summary>
        /// Permet d'initialiser les données de la légende 
        /// </summary>
        /// <param name="LegendData"></param>
        private void InitLegendDataAll(ref N3DCHARTLib.NLegendDataCollection LegendData)
        {
            // Non-pie charts list every cell row by row.
            if (Template.Definition.ChartType != eChartType.Pie)
            {
                for (int iRow = 0; iRow < Data.CaptionsInRow.Count; iRow++)
                {
                    // The fill index restarts on each row, so the same column always gets the same
                    // effect: with 2 columns and 3 effects each row uses effects 0 and 1.
                    int SerieIndex = 0;
                    for (int iCol = 0; iCol < Data.CaptionsInCol.Count; iCol++)
                    {
                        N3DCHARTLib.NLegendData oData = LegendData.Add();
                        if (Template.Definition.Legend.DataFormat == eLegendDataType.Values)
                            oData.Text = Data.GetData(iRow, iCol);
                        if (Template.Definition.Legend.DataFormat == eLegendDataType.All)
                            oData.Text = Data.CaptionsInRow[iRow].ToString() + " " + Data.CaptionsInCol[iCol] + " " + Data.GetData(iRow, iCol);
                        SerieIndex = InitLegendDataFillEffect(ref oData, SerieIndex);
                    }
                }
            }
            // Pies list one entry per row using only column 0, in the form "row caption value",
            // cycling through the fill effects.
            if (Template.Definition.ChartType == eChartType.Pie)
            {
                int SerieIndex = 0;
                for (int iRow = 0; iRow < Data.CaptionsInRow.Count; iRow++)
                {
                    N3DCHARTLib.NLegendData oData = LegendData.Add();
                    // Only the first column's value appears, matching a pie built from a single
                    // column of data.
                    oData.Text = Data.CaptionsInRow[iRow].ToString() + " " + Data.GetData(iRow, 0);
                    SerieIndex = InitLegendDataFillEffect(ref oData, SerieIndex);
                }
            }
        }

        /// <summary>
        /// Permet de retourner les remplissages de la légende dans un format propre à Nevron
        /// </summary>
        /// <param name="data"></param>
        /// <param name="SerieIndex"></param>
        /// <returns></returns>
        private int InitLegendDataFillEffect(ref N3DCHARTLib.NLegendData data, int SerieIndex)
        {
            // With no fill effects the legend mark keeps the chart's own appearance.
            if (Template.Definition.FillEffects.Count == 0)
                return SerieIndex;
            // The mark fill and border come from the same template fill effect, chosen by the
            // cyclic index.
            N3DCHARTLib.NFillEffect oFx = data.MarkFillEffect();
            InitFillEffect(ref oFx, Template.Definition.FillEffects[SerieIndex]);
            N3DCHARTLib.NLineProperties oLine = data.MarkLineProperties();
            InitLine(ref oLine, Template.Definition.FillEffects[SerieIndex].Border);
            // Fill effects are reused in a cycle: with 3 effects, entries 0,1,2,3,4 get effects
            // 0,1,2,0,1. An empty FillEffects list is handled by the early return above.
            SerieIndex++;
            if (SerieIndex == Template.Definition.FillEffects.Count)
                SerieIndex = 0;
            return SerieIndex;
        }

        /// <summary>
        /// Permet d'initialiser les Annotations dans nevron
        /// </summary>
        private void InitAnnotation()
        {
            if (!Template.Definition.Annotation.IsVisible)
            {
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).MarkType = N3DCHARTLib.MarkType.nMarkType_None;
                return;
            }
            // Visible annotations use the template-driven format string on uniform marks.
            N3DCHARTLib.NPresentGroupCommon oPresentCommon = ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0);
            oPresentCommon.FormatString = GetAnnotationFormatString();
            oPresentCommon.UniformMarks = true;

            // These three are filled by the style branch and styled together after it.
            N3DCHARTLib.NLineProperties oLine = null;
            N3DCHARTLib.NTextEx oText = null; 
            N3DCHARTLib.NFillEffect oFillEffect = null; 
            // Plain draws labels with a visible backplane, and its frame border also gets the
            // template border.
            if (Template.Definition.Annotation.Style == eAnnotationStyle.Plain)
            {
                oPresentCommon.MarkType = N3DCHARTLib.MarkType.nMarkType_Label;
                oPresentCommon.ArrowLength = 0.2f;
                N3DCHARTLib.NFrameProperties oBorder = oPresentCommon.TextEx().Backplane().Frame();
                InitLine(ref oBorder, Template.Definition.Annotation.FillEffect.Border);
                oLine = oPresentCommon.ArrowLine();
                oText = oPresentCommon.TextEx();
                oText.Backplane().Visible = true;
                oFillEffect = oText.Backplane().FillEffect();
            }
            else if (Template.Definition.Annotation.Style == eAnnotationStyle.Arrow || Template.Definition.Annotation.Style == eAnnotationStyle.Balloon)
            {
                oPresentCommon.MarkType = N3DCHARTLib.MarkType.nMarkType_Annotation;
                // The annotation type is the style's numeric value minus one, so reordering
                // eAnnotationStyle changes which annotation type is chosen.
                oPresentCommon.Annotation().AnnotationType = (N3DCHARTLib.AnnotationType)(Template.Definition.Annotation.Style - 1);
                oPresentCommon.Annotation().ArrowLength = 25; 
                oLine = oPresentCommon.Annotation().Border();
                oText = oPresentCommon.Annotation().TextEx();
                oFillEffect = oPresentCommon.Annotation().FillEffect();
            }
            // The border, font and fill are applied after the branch to whichever objects it
            // selected.
            InitLine(ref oLine, Template.Definition.Annotation.FillEffect.Border);
            InitFont(ref oText, Template.Definition.Annotation.DataFont);
            InitFillEffect(ref oFillEffect, Template.Definition.Annotation.FillEffect);
        }

        /// <summary>
        /// Permet d'obtenir la propriété FormatString de Nevron en fonction du template
        /// </summary>
        /// <returns></returns>
        private string  GetAnnotationFormatString()
        {
            // The thousands flag is "True" only when the language uses a comma separator.
            string Thousandth = "False";
            if (m_MyLanguage.ThousandSeparator == ",")
                Thousandth = "True";
            string Percent = string.Empty;
            if (m_isUsePercentageSign) 
                Percent = "%%";

            // For example with m_nDigits 2, a comma separator and percentages present, Values
            // gives "%1(2,True,1)%%" and RowsAndValues gives "%L %1(2,True,1)%%".
            if (Template.Definition.Annotation.DataFormat == eLegendDataType.Rows)
                return "%L";
            if (Template.Definition.Annotation.DataFormat == eLegendDataType.Values)
                return string.Format("%1({0},{1},1){2}", m_nDigits, Thousandth, Percent);
            
            if (Template.Definition.Annotation.DataFormat == eLegendDataType.RowsAndValues)
                return "%L " + string.Format("%1({0},{1},1){2}", m_nDigits, Thousandth, Percent);
            // Any other DataFormat yields an empty format string.
            return "";
        }
        /// <summary>
        /// Permet d'initialiser les Series dans Nevron
        /// </summary>
        private void InitSeries()
        {
            // Uniform appearance is enabled even when the template has no fill effects; in that
            // case the control keeps its own appearances.
            N3DCHARTLib.NPresentGroupCommon oPresentGroup = ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0);
            oPresentGroup.EnableUniformAppearance = true;
            // Existing appearances are cleared only when there are fill effects to replace them.
            if (Template.Definition.FillEffects.Count == 0)
                return;
            ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).UniformAppearances().RemoveAll();
            for (int i = 0; i < Template.Definition.FillEffects.Count; i++)
            {
                // One appearance per template fill effect, named by its index "0", "1" and so on.
                N3DCHARTLib.NAppearance oAppearance = oPresentGroup.UniformAppearances().Add(i.ToString());
                N3DCHARTLib.NFillEffect oFillEffect = oAppearance.FillEffect();
                IChartFillEffect oSyvonixFileEffect = Template.Definition.FillEffects[i];
                InitFillEffect(ref oFillEffect, oSyvonixFileEffect);
                // The material colour always comes from HexaColor, even when the fill itself is a
                // gradient or advanced gradient.
                oAppearance.Material().SetAmbientDiffuseColor(GetColor(oSyvonixFileEffect.HexaColor));
                oAppearance.Material().GrayScaleType = N3DCHARTLib.GrayScaleType.nGrayScaleNormal;

                N3DCHARTLib.NLineProperties oLine = oAppearance.Border();
                InitLine(ref oLine, oSyvonixFileEffect.Border);
            }
        }

        /// <summary>
        /// Permet d'initialiser l'Axe
        /// </summary>
        /// <param name="Index"></param>
        private void InitAxis(eAxis Index)
        {
            // The template axis is mapped to a control axis by GetNevronAxis; for bar charts
            // template X lands on the control's Z axis.
            N3DCHARTLib.NAxis oAxis = (N3DCHARTLib.NAxis)((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(GetNevronAxis(Index));
            // The template axis object is passed on and may be modified, since SetAxisProperties
            // caps its MaxOfUnits.
            IChartAxis oDranoRoAxis = Template.Definition.Axis[Index];

            SetAxisProperties(ref oAxis, oDranoRoAxis, Index);
            //Pour le graphique horizontal ???
            if (Index == eAxis.X && !IsDefaultOrientation())
            {
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).PresentGroups().GetCommonAt(0).DisplayOnAxis(N3DCHARTLib.AxisType.nCat_ZAxis, true);
                // In the horizontal layout, gridlines for this axis are drawn on the back wall
                // according to the template's line visibility.
                oAxis.SetMinorShowAtWall(N3DCHARTLib.ChartWallType.nWallBackSide, oDranoRoAxis.SubUnitsLine.IsVisible);
                oAxis.SetMajorShowAtWall(N3DCHARTLib.ChartWallType.nWallBackSide, oDranoRoAxis.UnitsLine.IsVisible);
                oAxis.TextEx().OffsetX = 0;
                oAxis.TextEx().OffsetY = POSITION_TOP_FOR_VALUES_X_HORIZ;
                oAxis.TextEx().HorzAlign = N3DCHARTLib.HorizontalAlign.nAlignLeft;
              
                // The secondary Y axis and the bottom wall are hidden so only the back-wall grid
                // remains for bars.
                N3DCHARTLib.NAxis oAxisCategory = (N3DCHARTLib.NAxis)((N3DCHARTLib.IDualChart)m_MyNevronChart).Axes(N3DCHARTLib.AxisType.nCat_YAxis2);
                oAxisCategory.SetMinorShowAtWall(N3DCHARTLib.ChartWallType.nWallBottom, false);
                oAxisCategory.SetMajorShowAtWall(N3DCHARTLib.ChartWallType.nWallBottom, false);
                oAxisCategory.SetMinorShowAtWall(N3DCHARTLib.ChartWallType.nWallFloor, false);
                oAxisCategory.SetMajorShowAtWall(N3DCHARTLib.ChartWallType.nWallFloor, false);
                ((N3DCHARTLib.IDualChart)m_MyNevronChart).Walls(N3DCHARTLib.ChartWallType.nWallBottom).Visible = false;
                oAxisCategory.Visible = false;
            }

            // Horizontal value labels are right aligned and pulled 5 units left.
            if (Index == eAxis.Y && !IsDefaultOrientation())
            {
                oAxis.TextEx().HorzAlign = N3DCHARTLib.HorizontalAlign.nAlignRight;
                oAxis.TextEx().OffsetY = 0;
                oAxis.TextEx().OffsetX = POSITION_LEFT_FOR_VALUES_Y_HORIZ;
                oAxis.TextEx().TextOverlapsImage = false;
            }
            // In the default layout the category label placement depends on rotation: rotated
            // labels are right aligned and offset by -5, unrotated ones left aligned and dropped
            // by 20.
            if (Index == eAxis.X && IsDefaultOrientation())
            {
                // Rotation is nonzero when the longest caption is at least 20 characters with
                // values over 5 characters, or when it is at least 30.
                if (GetAxisGraduationFontOrientation(Index) > 0)
                {
                    oAxis.TextEx().HorzAlign = N3DCHARTLib.HorizontalAlign.nAlignRight;
                    oAxis.TextEx().OffsetX = 0;
                    oAxis.TextEx().OffsetY = POSITION_LEFT_FOR_VALUES_Y_HORIZ;
                }
                else
                {
                    oAxis.TextEx().HorzAlign = N3DCHARTLib.HorizontalAlign.nAlignLeft;
                    oAxis.TextEx().OffsetX = 0;
                    oAxis.TextEx().OffsetY = -20;
                }
            }
        }

        /// <summary>
        /// Permet d'obtenir la taille de la graduation de l'Axe en fonction de la longueur des valeurs ou des libellés
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        private int GetAxisGraduationFontSize(eAxis Index)
        {
            // The template's graduation font size is the starting value, lowered only for long
            // texts.
            IChartAxis oDranoRoAxis = Template.Definition.Axis[Index];

            int iFontSize = oDranoRoAxis.GraduationFont.Size;
            // The category axis is X by default and Y for bars; its size depends on caption
            // length.
            if ((Index == eAxis.X && IsDefaultOrientation()) || (Index == eAxis.Y && !IsDefaultOrientation()))
            {
                // A longest caption of 30 to 39 characters gives size 7, and 40 or more gives size
                // 6; later checks override earlier ones.
                if (nMaxTextLengthInRow >= POSITION_LEFT_FOR_TITLE_Y)
                    iFontSize = 7;
                if (nMaxTextLengthInRow >= 40)
                    iFontSize = 6;
            }
            // The value axis of a bar chart shrinks only when more than 5 units are shown.
            if (Index == eAxis.X && !IsDefaultOrientation()) 
            {
              
                // For example 8 units with values of 5 characters give 7, and with 7 characters
                // give 6; MaxOfUnits has already been capped at 10 by SetAxisProperties.
                if (oDranoRoAxis.MaxOfUnits > 5 && nMaxValueLength > 4)
                    iFontSize = 7;
                if (oDranoRoAxis.MaxOfUnits > 5 && nMaxValueLength > 6)
                    iFontSize = 6;
            }
            return iFontSize;
        }

        /// <summary>
        /// Permet d'obtenir l'orientation de la graduation de l'axe en fonction de la longueur des valeurs ou des libellés
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        private int GetAxisGraduationFontOrientation(eAxis Index)
        {
            // Returns a rotation, with 0 meaning the font's orientation is not changed.
            IChartAxis oDranoRoAxis = Template.Definition.Axis[Index];
            int iFontOrietation = 0;

            // Bar category labels rotate in steps as captions grow: 50 or more gives 20, 60 gives
            // 30, 70 gives 40, and 80 or more gives 50.
            if (Index == eAxis.Y && !IsDefaultOrientation())
            {
                if (nMaxTextLengthInRow >= 50)
                    iFontOrietation = 20;
                if (nMaxTextLengthInRow >= 60)
                    iFontOrietation = POSITION_LEFT_FOR_TITLE_Y;
                if (nMaxTextLengthInRow >= 70)
                    iFontOrietation = 40;
                // Each later condition overrides the previous, so the highest threshold reached
                // wins.
                if (nMaxTextLengthInRow >= POSITION_TOP_FOR_TITLE_Y_FOR_PREVIEW)
                    iFontOrietation = 50;
                    
            }
            //oDranoRoAxis.MaxOfUnits >= 5 pour Vert si non il met un blanc
            if (Index == eAxis.X && !IsDefaultOrientation())
            {
                // Bar value labels rotate by 30 once more than 5 units are shown and values reach
                // 6 characters.
                if (oDranoRoAxis.MaxOfUnits > 5 && nMaxValueLength >= 6)
                    iFontOrietation = POSITION_LEFT_FOR_TITLE_Y;
            }
            // Default category labels: captions of 20 or more with values over 5 characters give
            // 20, and captions of 30 or more give 40 whatever the values.
            if (Index == eAxis.X && IsDefaultOrientation())
            {
                if (nMaxTextLengthInRow >= 20 && nMaxValueLength > 5)
                    iFontOrietation = 20;
                if (nMaxTextLengthInRow >= POSITION_LEFT_FOR_TITLE_Y)
                    iFontOrietation = 40;
            }
            // Default value axis: values over 6 characters give 30, over 8 give 50.
            if (Index == eAxis.Y && IsDefaultOrientation())
            {
                if (nMaxValueLength > 6)
                    iFontOrietation = POSITION_LEFT_FOR_TITLE_Y;
                if (nMaxValueLength > 8)
                    iFontOrietation = 50;
            }
            // A result of 0 leaves the orientation set by InitFont in place.
            return iFontOrietation;
        }

        /// <summary>
        /// Permet de mettre à jour les propriétés de l'Axe
        /// </summary>
        /// <param name="NevronAxis"></param>
        /// <param name="SyvonixAxis"></param>
        /// <param name="Index"></param>
        private void SetAxisProperties(ref N3DCHARTLib.NAxis NevronAxis, IChartAxis SyvonixAxis, eAxis Index)
        {
                // The title comes through GetAxisTitle, which swaps X and Y titles for bar charts.
                NevronAxis.Title = GetAxisTitle(Index);
                NevronAxis.Visible = SyvonixAxis.Line.IsVisible;
                NevronAxis.Width = MelveZo.Converter.ToFloat(SyvonixAxis.Line.Size);

                N3DCHARTLib.NLineProperties oLine = NevronAxis.Border();
                oLine.EnableLines = true;
                oLine.Color = GetColor(SyvonixAxis.Line.HexaColor);
                oLine.Style = N3DCHARTLib.LineStyle.nLineStyle_Solid;
                // At most 10 major ticks; a larger value is capped and written back into the
                // template axis.
                if (SyvonixAxis.MaxOfUnits > 10)
                    SyvonixAxis.MaxOfUnits = 10;
                NevronAxis.MaxTickCount = SyvonixAxis.MaxOfUnits;
                NevronAxis.MinorTickCount = SyvonixAxis.MaxOfSubUnits;
                // Auto scaling switches min and max together; the fixed Min and Max are set anyway
                // and only matter when auto scaling is off.
                NevronAxis.AutoMin = SyvonixAxis.IsAutoScale;
                NevronAxis.Min = SyvonixAxis.ScaleMin;
                NevronAxis.AutoMax = SyvonixAxis.IsAutoScale;
                NevronAxis.Max = SyvonixAxis.ScaleMax;

            // Without graduation the format string is emptied; otherwise a fixed value format is
            // used.
            if (!SyvonixAxis.IsGraduation)
            {
                NevronAxis.FormatString = string.Empty ;
            }
            else
            {
                NevronAxis.FormatString = "%V(0,TRUE,1)";
            }

            N3DCHARTLib.NLineProperties oMinorLine = NevronAxis.MinorLineBorder();
            InitLine(ref oMinorLine, SyvonixAxis.SubUnitsLine);
            N3DCHARTLib.NLineProperties oMajorLine = NevronAxis.MajorLineBorder();
            InitLine(ref oMajorLine, SyvonixAxis.UnitsLine);

            // Floor gridlines follow the visibility of the unit and sub-unit lines.
            NevronAxis.SetMajorShowAtWall(N3DCHARTLib.ChartWallType.nWallFloor, SyvonixAxis.UnitsLine.IsVisible);
            NevronAxis.SetMinorShowAtWall(N3DCHARTLib.ChartWallType.nWallFloor, SyvonixAxis.SubUnitsLine.IsVisible);

            N3DCHARTLib.NTextEx oTitleFont = NevronAxis.TitleTextEx();
            InitFont(ref oTitleFont, SyvonixAxis.TitleFont);
            oTitleFont.HorzAlign = N3DCHARTLib.HorizontalAlign.nAlignLeft;
            oTitleFont.VertAlign = N3DCHARTLib.VerticalAlign.nAlignLeft;
            // Title placement is handled per axis after the title font is applied.
            if (Index == eAxis.X)
                SetAxisTitlePositionForX(ref oTitleFont, SyvonixAxis);
            if (Index == eAxis.Y)
                SetAxisTitlePositionForY(ref oTitleFont, SyvonixAxis); 
             N3DCHARTLib.NTextEx oAxisFont = NevronAxis.TextEx();
                InitFont(ref oAxisFont, SyvonixAxis.GraduationFont);

                // The size and rotation helpers run after the graduation font, so they override
                // the template size and rotation.
                oAxisFont.Font.Size = GetAxisGraduationFontSize(Index);
                int iOrientation = GetAxisGraduationFontOrientation(Index);
                // A zero result keeps the orientation set by InitFont.
                if (iOrientation != 0)
                    oAxisFont.Orientation = iOrientation;
        }
        /// <summary>
        /// Permet de placer correctement le titre de l'axe des X pour tous les graphiques et tous les templates predefinis
        /// </summary>
        /// <param name="NevronTitle"></param>
        /// <param name="SyvonixAxis"></param>
        private void SetAxisTitlePositionForX(ref N3DCHARTLib.NTextEx NevronTitle, IChartAxis SyvonixAxis)
        {
            // Default-orientation X titles sit 30 below; Align 1 moves them left by 220, or 120 in
            // preview, and Align 2 right by the same amounts.
            if (IsDefaultOrientation())
            {
                NevronTitle.OffsetY = POSITION_TOP_FOR_TITLE_X;
                // Align values other than 1 and 2 leave OffsetX as the control set it.
                if (SyvonixAxis.TitleFont.Align == 1)
                {
                    NevronTitle.OffsetX = !IsPreviewMode() ? POSITION_LEFT_FOR_TITLE_X : POSITION_LEFT_FOR_TITLE_X_FOR_PREVIEW;
                    
                }
                if (SyvonixAxis.TitleFont.Align == 2)
                {
                    NevronTitle.OffsetX = !IsPreviewMode() ? POSITION_RIGHT_FOR_TITLE_X : POSITION_RIGHT_FOR_TITLE_X_FOR_PREVIEW;
                }
            }
            else
            {
                    // Bar X titles only get a vertical offset of -25.
                    NevronTitle.OffsetY = POSITION_TOP_FOR_TITLE_X_HORIZ;
            }
        }

        /// <summary>
        /// Permet de placer correctement le titre de l'axe des Y pour tous les graphiques et tous les templates prédifinis
        /// </summary>
        /// <param name="NevronTitle"></param>
        /// <param name="SyvonixAxis"></param>
        private void SetAxisTitlePositionForY(ref N3DCHARTLib.NTextEx NevronTitle, IChartAxis SyvonixAxis)
        {
            // Default-orientation Y titles shift along X: Align 1 gives 140 or 80 in preview,
            // Align 2 gives -140 or -80.
            if (IsDefaultOrientation())
            {
                if (SyvonixAxis.TitleFont.Align == 1)
                {
                    NevronTitle.OffsetX = !IsPreviewMode() ? POSITION_TOP_FOR_TITLE_Y : POSITION_TOP_FOR_TITLE_Y_FOR_PREVIEW;
                }
                if (SyvonixAxis.TitleFont.Align == 2)
                {
                    NevronTitle.OffsetX = !IsPreviewMode() ? POSITION_BOTTOM_FOR_TITLE_Y : POSITION_BOTTOM_FOR_TITLE_Y_FOR_PREVIEW;
                }
            }
            // Every Y title, in both orientations, is offset by 30 and rotated to 90.
            NevronTitle.OffsetY = POSITION_LEFT_FOR_TITLE_Y;
            NevronTitle.Orientation = ORIENTATION_FOR_TITLE_Y;
        }

        /// <summary>
        /// Permet d'obtenir l'axe de Nevron
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        private N3DCHARTLib.AxisType GetNevronAxis(eAxis Index)
        {
            // Default layout: template X is the category X axis and template Y is the secondary Y
            // axis.
            if (IsDefaultOrientation())
            {
                if (Index == eAxis.X)
                    return N3DCHARTLib.AxisType.nCat_XAxis;
                if (Index == eAxis.Y)
                    return N3DCHARTLib.AxisType.nCat_YAxis2;
            }
            else
            {
                // Bar layout: template X goes to the Z axis and everything else to the X axis.
                if (Index == eAxis.X)
                    return N3DCHARTLib.AxisType.nCat_ZAxis; 
                return N3DCHARTLib.AxisType.nCat_XAxis;
            }
            // Reached only in the default layout for an eAxis value other than X or Y.
            return N3DCHARTLib.AxisType.nCat_XAxis;
        }

        /// <summary>
        /// Permet de Retourner le title pour une axe
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        private string GetAxisTitle(eAxis Index)
        {
            // Default orientation uses each axis's own title; bars swap them, so the X position
            // shows the Y title and vice versa.
            if (IsDefaultOrientation())
                return Interpret(Template.Definition.Axis[Index].Title);
            else
            {
                if (Index == eAxis.X)
                    return Interpret(Template.Definition.Axis[eAxis.Y].Title);
                return Interpret(Template.Definition.Axis[eAxis.X].Title);
            }
        } 
        #endregion
    }
}
