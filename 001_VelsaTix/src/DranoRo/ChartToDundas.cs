/*
 * Turns a grid of values with row and column captions, plus a chart template, into a Dundas chart
 * image saved to a temporary file, together with its HTML image map. CreateGraph runs four virtual
 * steps in a fixed order, and each one forwards to a protected Base method that a subclass can
 * wrap or replace. InitDundasChart builds a fresh chart, either with one default area or loaded
 * from a custom XML template. LoadData then adds one series per column with one point per row,
 * LoadTemplate styles what exists, and WriteChart saves the image. All steps share
 * m_MyDundasChart, and failures return false with the cause stored in m_MyLastException.
 */
using MelveZo;
using DundasChart = Dundas.Charting.WebControl;

namespace DranoRo
{
    /// <summary>
    /// Inputs come from inherited members such as Template, Data, ChartWidth, ChartHeight and
    /// TemporaryDirectoryPath, and results go back through inherited fields: m_strFileName for the
    /// saved image, m_strMap for the image map and m_MyLastException for the last failure.
    /// </summary>
    public class ChartToDundas : ChartBuilder
    {
        /// <summary>
        /// Nom de la zone de rendu 
        /// </summary>
        const string DEFAULT_CHARTAREA_NAME = "Default";
        /// <summary>
        /// Nom de la légende par défaut
        /// </summary>
        const string DEFAULT_LEGEND_NAME = "Default";

        /// <summary>
        /// Contenu du Graphique Dundas
        /// </summary>
        protected DundasChart.Chart m_MyDundasChart = new DundasChart.Chart();

        /// <summary>
        /// Si le graphiquue est en mode template, il est nécessaire d'avoir
        /// un graphique de référence
        /// </summary>
        private DundasChart.Chart m_MyDundasCustomTemplate;

        #region Constructeurs
        /// <summary>
        /// Constructeur
        /// </summary>
        public ChartToDundas()
        {
        }
        #endregion

        #region CreateGraph()
        /// <summary>
        /// Point d'entrée pour la construction du graphique
        /// </summary>
        public override bool CreateGraph()
        {
            // Initialization must succeed first because LoadData and LoadTemplate work on the
            // chart object it creates, and in custom mode also on the template copy it loads.
            if (!InitDundasChart())
            {
                // Returning here skips data loading, styling and saving, so no file is written and
                // m_strFileName and m_strMap keep whatever values they held before.
                return false;
            }

            // Charge les donnees dans le graphique
            LoadData();

            // Charge le template
            LoadTemplate();

            // Affiche le graphique 
            return WriteChart();
        }

        /// <summary>
        /// Maps the template's image format to a Dundas format and a file extension, saves the
        /// chart under a generated name in the temporary directory, then records the bare file name
        /// and the image map markup. If Save throws, neither field changes. If only the map call
        /// throws, the file exists and m_strFileName is already updated, but the method still
        /// returns false.
        /// </summary>
        protected bool WriteChartBase()
        {
            // Récupère le Type de format
            DundasChart.ChartImageFormat ImageFormat = GetImageType();

            // Si l'image est au format FLASH, son chargement dans le navigateur est effectué dynamiquement
            // il faut dont charger les transitions en mode FLASH
            m_MyDundasChart.AnimationTheme = DundasChart.AnimationTheme.Default;
            // Default is assigned first, so only Flash and SVG output end up with the Schedule
            // animation theme and every other format keeps Default.
            if ((ImageFormat == DundasChart.ChartImageFormat.Flash) || (ImageFormat == DundasChart.ChartImageFormat.Svg))
            {
                m_MyDundasChart.AnimationTheme = DundasChart.AnimationTheme.Schedule;
            }

            // Choix de l'extension du fichier de sortie selon le format de l'image
            string strExtension = ".png";
            // The extension has to agree with the format passed to Save. Flash gives .swf, Jpeg
            // .jpg and Svg .svg, and every other format, Png included, keeps the .png set above.
            // For example, a template set to Jpeg produces a generated name ending in .jpg.
            if (ImageFormat == DundasChart.ChartImageFormat.Flash)
            {
                strExtension = ".swf";
            }
            else if (ImageFormat == DundasChart.ChartImageFormat.Jpeg)
            {
                strExtension = ".jpg";
            }
            else if (ImageFormat == DundasChart.ChartImageFormat.Svg)
            {
                strExtension = ".svg";
            }

            // Nom du fichier de sortie 
            string strPath = FileIO.GenerateFileName(TemporaryDirectoryPath, strExtension);

            // Sauvegarde du fichier
            try
            {
                // Save receives the full path. FileInfo is used only to strip the directory, so
                // m_strFileName holds just the generated name and extension.
                m_MyDundasChart.Save(strPath, ImageFormat);
                
                // Nom du fichier de sortie
                System.IO.FileInfo MyFileInfo = new System.IO.FileInfo(strPath);
                m_strFileName = MyFileInfo.Name;

                // Chaine de la MAP
                m_strMap = m_MyDundasChart.GetHtmlImageMap(ChartBuilder.DEFAULT_MAP_ID);
                // Success is reported only after both the file name and the map string have been
                // stored. The map uses the shared DEFAULT_MAP_ID, so whoever renders the image can
                // refer to the map by that id.
                return true;
            }
            catch (System.Exception e)
            {
                // The exception is kept instead of rethrown, so a caller of CreateGraph sees only
                // false and has to read the stored exception to learn the cause.
                m_MyLastException = e;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Initialise le graphique pour the Dundas Charting.
        /// </summary>
        /// <returns>true si l'initialisation c'est bien passé</returns>
        protected bool InitDundasChartBase()
        {
            // Verifie que les propriétés sont OK
            if (!VerifyProperties())
            {
                // A failed property check returns before the chart field is replaced, so
                // m_MyDundasChart still refers to the chart it held before this call.
                return false;
            }

            // Création d'un nouveau graphique

            m_MyDundasChart = new DundasChart.Chart();

            // Si le template n'est pas custom, utilise celui les proprietés du template
            if (Template.TemplateType != eTemplateType.Custom)
            {
                // Non-custom templates need only the single default chart area at this stage.
                // Series, axes and legend are styled later in LoadTemplateBase from the template
                // definition, and InitAxis depends on this area existing under its default name.
                InitAreas();
            }
            // Sinon, utilise le template relatif a l'élement du template a transfere
            else
            {
                // Only an exactly empty path is rejected here. A new exception is created for it,
                // so the caller still gets a reason through m_MyLastException.
                string strCustomTemplateFilePath = Template.GetTemplateFilePath();
                if (strCustomTemplateFilePath == System.String.Empty)
                {
                    m_MyLastException = new System.Exception("Cannot obtain the template file path");
                    return false;
                }

                // Both charts are loaded from the same file with identical serializer settings:
                // XML format, all content, unknown XML attributes ignored and template mode on.
                // The settings are assigned before each Load call because they govern how that
                // load reads the file.
                try
                {
                    m_MyDundasChart.Serializer.Content = DundasChart.SerializationContent.All;
                    m_MyDundasChart.Serializer.IgnoreUnknownXmlAttributes = true;
                    m_MyDundasChart.Serializer.Format = DundasChart.SerializationFormat.Xml;
                    m_MyDundasChart.Serializer.TemplateMode = true;

                    // The working chart receives the template's legends, areas, titles and series.
                    // LoadDataBase later clears its series and builds new ones, so the template's
                    // series survive only as a source of appearance, read from the second copy.
                    m_MyDundasChart.Serializer.Load(strCustomTemplateFilePath);

                    // A separate copy is needed because the working chart's series are cleared by
                    // LoadDataBase. InitSeriesByTemplate later reads series types and appearance
                    // from this copy by position.
                    m_MyDundasCustomTemplate = new DundasChart.Chart();
                    m_MyDundasCustomTemplate.Serializer.Content = DundasChart.SerializationContent.All;
                    m_MyDundasCustomTemplate.Serializer.IgnoreUnknownXmlAttributes = true;
                    m_MyDundasCustomTemplate.Serializer.Format = DundasChart.SerializationFormat.Xml;
                    m_MyDundasCustomTemplate.Serializer.TemplateMode = true;
                    m_MyDundasCustomTemplate.Serializer.Load(strCustomTemplateFilePath);

                }
                catch (System.Exception e)
                {
                    // Any load or parse error ends initialization with false. The working chart
                    // may already hold partly loaded content, but CreateGraph stops before using
                    // it.
                    m_MyLastException = e;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recupere le type d'image a generer
        /// </summary>
        /// <returns>The ChartImageFormat.</returns>
        private DundasChart.ChartImageFormat GetImageType()
        {
            // Any image format other than Flash, Jpeg or Svg falls through to Png, so an
            // unrecognized template setting still produces a PNG instead of an error.
            if (Template.ImageFormat == eImageFormat.Flash)
            {
                return DundasChart.ChartImageFormat.Flash;
            }
            else if (Template.ImageFormat == eImageFormat.Jpeg)
            {
                return DundasChart.ChartImageFormat.Jpeg;
            }
            else if (Template.ImageFormat == eImageFormat.Svg)
            {
                return DundasChart.ChartImageFormat.Svg;
            }
            else
            {
                // Format PNG par default
                return DundasChart.ChartImageFormat.Png;
            }
        }

        /// <summary>
        /// Initialise le graphique
        /// </summary>
        /// <returns>true si l'initialisation c'est bien passé</returns>
        protected virtual bool InitDundasChart()
        {
            // Each virtual step forwards to its protected Base counterpart. An override can run
            // its own work before or after calling the Base method, or skip it entirely.
            return InitDundasChartBase();
        }

        /// <summary>
        /// Charge les données dans le graphique
        /// </summary>
        protected virtual void LoadData()
        {
            // An override that skips LoadDataBase leaves the series collection as initialization
            // left it. For custom templates, those are the series loaded from the template file.
            LoadDataBase();
        }
        
        /// <summary>
        /// Charge le template
        /// </summary>
        protected virtual void LoadTemplate()
        {
            // Runs after LoadData, so styling here can rely on the series just created. The series
            // count determines how many series InitSeries and InitSeriesByTemplate visit.
            LoadTemplateBase();
        }

        /// <summary>
        /// Sauvegarde le graphique au format demande
        /// </summary>
        protected virtual bool WriteChart()
        {
            // Last step of CreateGraph; its return value becomes CreateGraph's result.
            return WriteChartBase();
        }

        /// <summary>
        /// Charge les donnees dans le graphique
        /// </summary>
        protected void LoadDataBase()
        {
            // Efface le contenu des Series du graphe
            m_MyDundasChart.Series.Clear();

            // Recupere les colonnes
            for (int nCol = 0; nCol < Data.CaptionsInCol.Count; nCol++)
            {
                // Cree une nouvelle serie
                DundasChart.Series MyNewSerie = new DundasChart.Series();
                // Column order fixes series order: series nCol holds data column nCol. The legend
                // builders rely on this when they read Series[j].Points[i] for column j and row i.
                MyNewSerie.Name = Data.CaptionsInCol[nCol].ToString();

                // Recupere les lignes
                for (int nRow = 0; nRow < Data.CaptionsInRow.Count; nRow++)
                {
                    // Ajoute un point a la serie
                    DundasChart.DataPoint MyNewPoint = new DundasChart.DataPoint();
                    // y values
                    double rData = 0;
                    // Cells are read as strings. An empty cell becomes a Y value of zero instead
                    // of being skipped, so every series keeps exactly one point per row and a
                    // point's index always equals its row index.
                    string value = Data.GetData(nRow, nCol);

                    // A non-empty cell is converted and rounded to two decimals; for example, a
                    // cell holding 3.14159 becomes 3.14.
                    if (value != string.Empty)
                        rData = System.Math.Round(Converter.ToDouble(Data.GetData(nRow, nCol)), 2);
                    // The legend value cells later read this same first Y value back, so they show
                    // the rounded number, not the raw cell text.
                    MyNewPoint.YValues[0] = rData;
                    // x values
                    MyNewPoint.AxisLabel = Data.CaptionsInRow[nRow].ToString();

                    // Check to use legend data format ( Value, Value + Iterations, Value + Questions)
                    if (Template.TemplateType == eTemplateType.GUI)
                    {
                        // Per-point labels are built only for GUI templates with visible
                        // annotations. Other template types leave the point's Label unset here.
                        if (Template.Definition.Annotation.IsVisible)
                        {
                            // AxisLabel is assigned before this call because InitDataPoints reads
                            // it as the label text for single-series charts.
                            InitDataPoints(MyNewPoint, nRow, nCol);
                        }
                    }

                    // Recupere les propriétés html (href)
                    string Href = Data.GetHrefProperty(nRow, nCol);
                    // An empty href leaves the point without a link, so only cells that carry an
                    // href property get one. These links are part of the HTML image map that
                    // WriteChartBase requests.
                    if (Href != string.Empty)
                    {
                        MyNewPoint.Href = Href;
                    }

                    // Ajoute le point a la serie
                    MyNewSerie.Points.Add(MyNewPoint);
                }
                // Ajoute la serie au graphe
                m_MyDundasChart.Series.Add(MyNewSerie);

                // Si le graph a plusieurs series, affche seulement la premiere
                if (IsSingleSeries())
                {
                    // For pie charts, or data with a single column, in non-custom mode, the loop
                    // ends once the first series is added, so later columns are never loaded. For
                    // example, a pie over three columns shows only column 0.
                    return;
                }
            }
        }

        /// <summary>
        /// Charge le template
        /// </summary>
        protected void LoadTemplateBase()
        {
            // Si le template n'est pas custom
            if (Template.TemplateType != eTemplateType.Custom)
            {
                // Series are styled first. InitAxis then looks up the default chart area by name,
                // which exists only because the non-custom branch of InitDundasChartBase created
                // it.
                InitSeries();
                InitAxis(eAxis.X);
                InitAxis(eAxis.Y);
                // InitSeries has already turned off ShowInLegend for every series, so the legend
                // shows only the custom items InitLegend builds.
                InitLegend();
            }
            // Template Custom
            else
            {
                // Custom templates take series appearance from the stored template copy, then
                // substitute parameterized text in the legends, axes and titles already loaded
                // from the file. Axes and legend are not rebuilt in this branch.
                InitSeriesByTemplate();
                InterpretTextInCustomTemplate();
            }

            // Largeur du graphique 
            m_MyDundasChart.Width = System.Web.UI.WebControls.Unit.Pixel(ChartWidth);
            // Hauteur du graphique
            m_MyDundasChart.Height = System.Web.UI.WebControls.Unit.Pixel(ChartHeight);
            // Modes d'affichages
            m_MyDundasChart.AntiAliasing = DundasChart.AntiAliasing.All;
            // Size and anti-aliasing are applied in both modes after the mode-specific styling, so
            // they replace any width, height or anti-aliasing values a custom template file
            // loaded.
            m_MyDundasChart.TextAntiAliasingQuality = DundasChart.TextAntiAliasingQuality.Normal;
        }

        /// <summary>
        /// Passes the visible texts of the loaded template through Interpret and writes each result
        /// back in place: legend titles, axis titles and tooltips in every chart area, and the
        /// text, tooltip and link of every title. Series texts are not visited.
        /// </summary>
        private void InterpretTextInCustomTemplate()
        {
            //
            // Interpretation of "parameterized" strings in the development environment chart styles
            //
            // for legend customisation
            foreach (DundasChart.Legend myDundasLagend in m_MyDundasChart.Legends)
                myDundasLagend.Title = Interpret(myDundasLagend.Title);

            // for chart area customisation
            foreach (DundasChart.ChartArea myDundasChartArea in m_MyDundasChart.ChartAreas)
            {
                // Title and tooltip are interpreted separately, so a parameter in either one is
                // substituted independently of the other.
                foreach (DundasChart.Axis myDundasAxis in myDundasChartArea.Axes)
                {
                    // interpret axis title - variable HTML inside !!!
                    myDundasAxis.Title = Interpret(myDundasAxis.Title);
                    myDundasAxis.ToolTip = Interpret(myDundasAxis.ToolTip);
                }
            }
            // for title customisation			
            foreach (DundasChart.Title myDundasTitle in m_MyDundasChart.Titles)
            {
                myDundasTitle.Text = Interpret(myDundasTitle.Text);
                myDundasTitle.ToolTip = Interpret(myDundasTitle.ToolTip);
                // The link goes through Interpret too, so a title's link in the template can carry
                // parameters just like its text.
                myDundasTitle.Href = Interpret(myDundasTitle.Href);
            }
        }

        /// <summary>
        /// Initialise la zone d'affichage du graphique
        /// </summary>
        private void InitAreas()
        {
            // Efface les zones d'affichage du graphique
            m_MyDundasChart.ChartAreas.Clear();

            // Pour l'instant on utilise que la zone par défaut
            DundasChart.ChartArea MyChartArea = m_MyDundasChart.ChartAreas.Add(DEFAULT_CHARTAREA_NAME);

            // Only the 3D setting adds configuration; a flat chart keeps the library's area
            // defaults. The area must keep DEFAULT_CHARTAREA_NAME because GetAxis looks it up by
            // that name.
            if (Template.Definition.Is3dView)
            {
                MyChartArea.Area3DStyle.Enable3D = true;
                MyChartArea.Area3DStyle.WallWidth = 1;
                MyChartArea.Area3DStyle.Light = DundasChart.LightStyle.Realistic;
                MyChartArea.Area3DStyle.Clustered = true;
            }
        }

        /// <summary>
        /// Initialise les séries à afficher
        /// </summary>
        private void InitSeries()
        {
            // Définit le type de graphique a afficher
            DundasChart.SeriesChartType DundasChartType = GetSerieType();

            // Affiche les colonnes a 100% des lignes
            if (IsSingleSeries())
            {
                // Convertit le type de graphique Syvonix en type Dundas
                m_MyDundasChart.Series[0].Type = DundasChartType;
                // With a single series, colors are set per point, not per series. InitSingleSeries
                // walks the points of Series[0] and cycles through the fill effects, so each slice
                // or bar can get its own color. This branch indexes Series[0], which exists only
                // if LoadDataBase found at least one column caption.
                InitSingleSeries();

                // Pas de légende
                m_MyDundasChart.Series[0].ShowInLegend = false;

                // Affichage des annotations pour pie-chart
                if (Template.Definition.ChartType == eChartType.Pie)
                {
                    // Library pie labels are turned off first. If annotations are visible,
                    // InitAnnotations just below sets PieLabelStyle to Outside, so the final value
                    // depends on that flag and on this order.
                    m_MyDundasChart.Series[0]["PieLabelStyle"] = "Disabled";
                }

                // Affichage des annotations
                if (Template.Definition.Annotation.IsVisible)
                {
                    // Annotation styling runs after the pie label setting above, so its Outside
                    // value takes effect for pie charts with visible annotations.
                    InitAnnotations(m_MyDundasChart.Series[0], 0);
                }// End annotation

                if (Template.Definition.ChartType == eChartType.Bar)
                {
                    // Bar series are bound to the secondary Y axis. InitAxis still styles only the
                    // primary X and Y axes returned by GetAxis.
                    m_MyDundasChart.Series[0].YAxisType = DundasChart.AxisType.Secondary;
                }
            }
            else
            {
                // iFill cycles through the template's fill effects independently of the series
                // index. With three effects and five series, the series get effects 0, 1, 2, 0, 1.
                // The list must hold at least one effect, since index 0 is read before any wrap
                // check.
                int iFill = 0;
                // Affiche les colonnes par série
                for (int nSer = 0; nSer < m_MyDundasChart.Series.Count; nSer++)
                {
                    // Convertit le type de graphique Syvonix en type Dundas
                    m_MyDundasChart.Series[nSer].Type = DundasChartType;
                    // Appearance is set on the whole series here, whereas the single-series branch
                    // colors individual points.
                    InitAppearence(m_MyDundasChart.Series[nSer], Template.Definition.FillEffects[iFill]);

                    // Pas de légende
                    m_MyDundasChart.Series[nSer].ShowInLegend = false;

                    // Affichage des annotations
                    if (Template.Definition.Annotation.IsVisible)
                    {
                        // Every series receives the same annotation font, color and label
                        // background, because InitAnnotations reads them from the one template
                        // annotation.
                        InitAnnotations(m_MyDundasChart.Series[nSer], nSer);
                    }// End annotation	

                    if (Template.Definition.ChartType == eChartType.Bar)
                    {
                        m_MyDundasChart.Series[nSer].YAxisType = DundasChart.AxisType.Secondary;
                    }

                    iFill++;
                    if (iFill >= Template.Definition.FillEffects.Count)
                    {
                        iFill = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the graph has more than one serie.
        /// </summary>
        /// <returns>TRUE if the graph has one serie</returns>
        private bool IsSingleSeries()
        {
            // Custom templates always count as multi-series. Their data loading therefore keeps
            // every column, and the single-series label paths are never taken for them.
            if (Template.TemplateType == eTemplateType.Custom)
            {
                return false;
            }
            else
            {
                // Otherwise a pie chart is single-series whatever the column count, and any other
                // chart type is single-series only with exactly one column caption. Zero columns
                // gives false.
                return ((Template.Definition.ChartType == eChartType.Pie) || (Data.CaptionsInCol.Count == 1));
            }
        }

        /// <summary>
        /// Initialise les appearences
        /// </summary>
        private void InitSingleSeries()
        {
            // Initialisation des proprietes des colonnes
            int nFillIndex = 0;
            // Runs after Series[0] has its chart type. One fill effect is applied per point in row
            // order, wrapping to the start of the list; for example, four points over two effects
            // use 0, 1, 0, 1.
            for (int nPoint = 0; nPoint < m_MyDundasChart.Series[0].Points.Count; nPoint++)
            {
                // A DataPoint resolves to the DataPointAttributes overload, so the color, gradient
                // and border are stored on the point itself.
                InitAppearence(m_MyDundasChart.Series[0].Points[nPoint], Template.Definition.FillEffects[nFillIndex]);

                // Cherche le prochain fill effect
                nFillIndex++;
                if (nFillIndex >= Template.Definition.FillEffects.Count)
                {
                    nFillIndex = 0;
                }
            }
        }

        /// <summary>
        /// Initialise les séries suivant le template custom
        /// </summary>
        private void InitSeriesByTemplate()
        {
            // Parcours des séries du graphe a afficher
            int iLocalSerieIndex = 0;
            // Pairs each data series with a template series by position, wrapping when the
            // template has fewer. With two template series and five data series, the template
            // indices used are 0, 1, 0, 1, 0. The template must contain at least one series, since
            // index 0 is read before the wrap check.
            for (int iSerie = 0; iSerie < m_MyDundasChart.Series.Count; iSerie++)
            {
                // The chart type and label-as-value setting come from the template series, not
                // from the template definition used in non-custom mode.
                m_MyDundasChart.Series[iSerie].Type = m_MyDundasCustomTemplate.Series[iLocalSerieIndex].Type;
                m_MyDundasChart.Series[iSerie].ShowLabelAsValue = m_MyDundasCustomTemplate.Series[iLocalSerieIndex].ShowLabelAsValue;

                // Indique le type de label pour PIE chart
                if (m_MyDundasChart.Series[iSerie].Type == DundasChart.SeriesChartType.Pie)
                {
                    // The pie label style is copied only when the copied type is Pie. The
                    // appearance copy below also assigns the template's whole CustomAttributes
                    // string, which includes this attribute.
                    m_MyDundasChart.Series[iSerie]["PieLabelStyle"] = m_MyDundasCustomTemplate.Series[iLocalSerieIndex]["PieLabelStyle"];
                }

                // Both arguments are Series, so this call resolves to the private overload that
                // copies properties from one series to another.
                InitAppearence(m_MyDundasChart.Series[iSerie], m_MyDundasCustomTemplate.Series[iLocalSerieIndex]);

                iLocalSerieIndex++;
                if (iLocalSerieIndex >= m_MyDundasCustomTemplate.Series.Count)
                {
                    iLocalSerieIndex = 0;
                }
            }
        }

        /// <summary>
        /// Initialise les effets de remplissage
        /// </summary>
        /// <param name="DundasSeries">Instance de la serie dundas a initialiser</param>
        /// <param name="SyvonixFx">Proprietes de l'effet de remplissage a affecter</param>
        protected void InitAppearence(DundasChart.Series DundasSeries, IChartFillEffect SyvonixFx)
        {
            // The cast only selects the DataPointAttributes overload, so series and individual
            // points go through one and the same mapping from fill effect to Dundas properties.
            InitAppearence((DundasChart.DataPointAttributes)DundasSeries, SyvonixFx);
        }

        /// <summary>
        /// Initialise les effets de remplissage
        /// </summary>
        /// <param name="DundasPoint">Instance du marqueur dundas a initialiser</param>
        /// <param name="SyvonixFx">Proprietes de l'effet de remplissage a affecter</param>
        protected void InitAppearence(DundasChart.DataPointAttributes DundasPoint, IChartFillEffect SyvonixFx)
        {
            // Couleur des colonnes
            if (SyvonixFx.Type == eFillEffectType.Color)
            {
                // A solid fill sets only Color, with the effect's transparency passed to
                // Converter.HexToColor alongside the hex string. A fill type that is neither Color
                // nor Gradient leaves Color unchanged.
                DundasPoint.Color = Converter.HexToColor(SyvonixFx.HexaColor, SyvonixFx.Transparency);
            }
            else if (SyvonixFx.Type == eFillEffectType.Gradient)
            {
                // A gradient uses the begin color as Color and the end color as the gradient's end
                // color, both with the same transparency.
                DundasPoint.Color = Converter.HexToColor(SyvonixFx.HexaColorBegin, SyvonixFx.Transparency);
                DundasPoint.BackGradientEndColor = Converter.HexToColor(SyvonixFx.HexaColorEnd, SyvonixFx.Transparency);
                // Each of the five gradient styles maps to one Dundas gradient type. Any other
                // style leaves BackGradientType as it was.
                if (SyvonixFx.GradientStyle == eGradientStyle.FromCenter)
                {
                    DundasPoint.BackGradientType = DundasChart.GradientType.Center;
                }
                else if (SyvonixFx.GradientStyle == eGradientStyle.Vertical)
                {
                    DundasPoint.BackGradientType = DundasChart.GradientType.VerticalCenter;
                }
                else if (SyvonixFx.GradientStyle == eGradientStyle.DiagonalDown)
                {
                    DundasPoint.BackGradientType = DundasChart.GradientType.DiagonalLeft;
                }
                else if (SyvonixFx.GradientStyle == eGradientStyle.DiagonalUp)
                {
                    DundasPoint.BackGradientType = DundasChart.GradientType.DiagonalRight;
                }
                else if (SyvonixFx.GradientStyle == eGradientStyle.Horizontal)
                {
                    DundasPoint.BackGradientType = DundasChart.GradientType.HorizontalCenter;
                }
            }

            // Bordures des colonnes
            if (SyvonixFx.Border.IsVisible)
            {
                // The border width is the template size truncated to an int, so a size of 1.8
                // gives a width of 1.
                DundasPoint.BorderColor = Converter.HexToColor(SyvonixFx.HexaColor);
                DundasPoint.BorderWidth = (int)SyvonixFx.Border.Size;
                // Only Solid and Dotted produce a visible dash style; every other line type maps
                // to NotSet.
                if (SyvonixFx.Border.LineType == eLineType.Solid)
                {
                    DundasPoint.BorderStyle = DundasChart.ChartDashStyle.Solid;
                }
                else if (SyvonixFx.Border.LineType == eLineType.Dotted)
                {
                    DundasPoint.BorderStyle = DundasChart.ChartDashStyle.Dot;
                }
                else
                {
                    DundasPoint.BorderStyle = DundasChart.ChartDashStyle.NotSet;
                }
            }
            else
            {
                // With the border hidden, only the style is reset to NotSet; border color and
                // width keep whatever they held.
                DundasPoint.BorderStyle = DundasChart.ChartDashStyle.NotSet;
            }
        }

        /// <summary>
        /// Initialise les effets de remplissage pour le mode Custom
        /// </summary>
        /// <param name="DundasFx">Fill Effect issu du template</param>
        /// <param name="CustomTemplateFx">Fill Effect issu de un template custom</param>
        private void InitAppearence(DundasChart.DataPointAttributes DundasFx, DundasChart.DataPointAttributes CustomTemplateFx)
        {
            // Copies a fixed set of appearance properties from a template series onto a data
            // series; anything not assigned here keeps its current value. CustomAttributes is
            // replaced as one string, so every custom attribute of the target is replaced by the
            // template's set.
            DundasFx.CustomAttributes = CustomTemplateFx.CustomAttributes;
            DundasFx.ShowLabelAsValue = CustomTemplateFx.ShowLabelAsValue;
            DundasFx.LabelBorderWidth = CustomTemplateFx.MarkerBorderWidth;
            DundasFx.MarkerBorderColor = CustomTemplateFx.LabelBorderColor;
            DundasFx.LabelBorderStyle = CustomTemplateFx.LabelBorderStyle;
            DundasFx.LabelBackColor = CustomTemplateFx.LabelBackColor;
            DundasFx.FontColor = CustomTemplateFx.FontColor;
            DundasFx.Font = CustomTemplateFx.Font;
            DundasFx.Color = CustomTemplateFx.Color;
            DundasFx.BorderWidth = CustomTemplateFx.BorderWidth;
            DundasFx.BorderStyle = CustomTemplateFx.BorderStyle;
            DundasFx.BorderColor = CustomTemplateFx.BorderColor;
            DundasFx.BackGradientEndColor = CustomTemplateFx.BackGradientEndColor;
            DundasFx.BackGradientType = CustomTemplateFx.BackGradientType;
            DundasFx.BackGradientType = CustomTemplateFx.BackGradientType;
            DundasFx.ToolTip = CustomTemplateFx.ToolTip;

            // pour les courbes
            DundasFx.MarkerStyle = CustomTemplateFx.MarkerStyle;
            DundasFx.MarkerSize = CustomTemplateFx.MarkerSize;
        }

        /// <summary>
        /// Détermine le type de graphique a afficher
        /// </summary>
        /// <param name="SyvonixSerieType">Type de graphique</param>
        /// <returns>Le type de graphique a afficher</returns>
        protected DundasChart.SeriesChartType GetSerieType(eChartType SyvonixSerieType)
        {
            // The single-argument form never stacks. The Stacked style passed along has no effect
            // because IsStack is false.
            return GetSerieType(SyvonixSerieType, false, eStackStyle.Stacked);
        }

        /// <summary>
        /// Détermine le type de graphique a afficher
        /// </summary>
        /// <param name="SyvonixSerieType">Type de graphique</param>
        /// <param name="IsStack">Stacked Charts</param>
        /// <param name="StackStyle">Stack style</param>
        /// <returns>Le type de graphique a afficher</returns>
        protected DundasChart.SeriesChartType GetSerieType(eChartType SyvonixSerieType, bool IsStack, eStackStyle StackStyle)
        {
            // Bar, Column and Area honor stacking. IsStack false gives the plain type, and IsStack
            // true gives the 100% variant for StackedPercent or the plain stacked variant for any
            // other style. For example, Column with IsStack true and StackedPercent becomes
            // StackedColumn100.
            if (SyvonixSerieType == eChartType.Bar)
            {
                if (!IsStack)
                {
                    return DundasChart.SeriesChartType.Bar;
                }
                else
                {
                    if (StackStyle == eStackStyle.StackedPercent)
                    {
                        return DundasChart.SeriesChartType.StackedBar100;
                    }
                    else
                    {
                        return DundasChart.SeriesChartType.StackedBar;
                    }
                }
            }
            else if (SyvonixSerieType == eChartType.Column)
            {
                if (!IsStack)
                {
                    return DundasChart.SeriesChartType.Column;
                }
                else
                {
                    if (StackStyle == eStackStyle.StackedPercent)
                    {
                        return DundasChart.SeriesChartType.StackedColumn100;
                    }
                    else
                    {
                        return DundasChart.SeriesChartType.StackedColumn;
                    }
                }
            }
            else if (SyvonixSerieType == eChartType.Line)
            {
                // Line and Pie ignore both stacking parameters. Any chart type not matched in this
                // chain falls back to Column.
                return DundasChart.SeriesChartType.Line;
            }
            else if (SyvonixSerieType == eChartType.Pie)
            {
                return DundasChart.SeriesChartType.Pie;
            }
            else if (SyvonixSerieType == eChartType.Area)
            {
                if (!IsStack)
                {
                    return DundasChart.SeriesChartType.Area;
                }
                else
                {
                    if (StackStyle == eStackStyle.StackedPercent)
                    {
                        return DundasChart.SeriesChartType.StackedArea100;
                    }
                    else
                    {
                        return DundasChart.SeriesChartType.StackedArea;
                    }
                }
            }
            else
            {
                // Type par defaut
                return DundasChart.SeriesChartType.Column;
            }
        }
        /// <summary>
        /// Determine le type de serie
        /// </summary>
        /// <returns>Le type de serie</returns>
        private DundasChart.SeriesChartType GetSerieType()
        {
            // Chart type and stacking come from the template definition, so in non-custom mode
            // every series receives the same Dundas type.
            return GetSerieType(Template.Definition.ChartType, Template.Definition.IsStack, Template.Definition.StackStyle);
        }

        /// <summary>
        /// Initialise les axes de valeurs
        /// </summary>
        /// <param name="Index">eAxis.X ou eAxis.Y</param>
        private void InitAxis(eAxis Index)
        {
            // Récupérer l'axe à initialiser
            DundasChart.Axis MyAxis = GetAxis(Index);

            // Graphique de type Histogramme, on inverse les axes X et Y par rapport aux autres graphiques
            if ((Index == eAxis.X) && (Template.Definition.ChartType == eChartType.Bar))
            {
                // Inverse l'ordre des valeurs
                MyAxis.Reverse = true;
            }

            // Marge des axes par rapport aux valeurs
            MyAxis.IntervalAutoMode = DundasChart.IntervalAutoMode.FixedCount;
            // FixedCount auto-interval mode is set on both axes. The X axis also gets a fixed
            // interval of 1, so a label slot is kept for every row.
            if (Index == eAxis.X)
            {
                MyAxis.Interval = 1;
            }

            // Deactive le AutoScaling
            if (!Template.Definition.Axis[Index].IsAutoScale)
            {
                // Fixed bounds are used only when autoscaling is off. Otherwise Minimum and
                // Maximum keep the library's automatic values, and the major grid interval below
                // is computed from that Maximum.
                MyAxis.Minimum = (double)Template.Definition.Axis[Index].ScaleMin;
                MyAxis.Maximum = (double)Template.Definition.Axis[Index].ScaleMax;
            }
            // Titre de l'axe 
            if (Template.Definition.Axis[Index].Title != string.Empty)
            {
                // The title and all its styling are applied only when the template title is
                // non-empty. The text goes through Interpret, like the texts of custom templates.
                MyAxis.Title = Interpret(Template.Definition.Axis[Index].Title);

                // Alignement du titre
                if (Template.Definition.Axis[Index].TitleFont.Align == 0)
                {
                    // Centré
                    MyAxis.TitleAlignment = System.Drawing.StringAlignment.Center;
                }
                else if (Template.Definition.Axis[Index].TitleFont.Align == 1)
                {
                    // A gauche
                    if (Index == eAxis.Y)
                    {
                        // Align codes 0, 1 and 2 select centered, left and right. On the Y axis,
                        // left maps to Far and right to Near; on the X axis, left is Near and
                        // right is Far. Any other code leaves the alignment unset.
                        MyAxis.TitleAlignment = System.Drawing.StringAlignment.Far;
                    }
                    else
                    {
                        MyAxis.TitleAlignment = System.Drawing.StringAlignment.Near;
                    }
                }
                else if (Template.Definition.Axis[Index].TitleFont.Align == 2)
                {
                    // A droite
                    if (Index == eAxis.Y)
                    {
                        MyAxis.TitleAlignment = System.Drawing.StringAlignment.Near;
                    }
                    else
                    {
                        MyAxis.TitleAlignment = System.Drawing.StringAlignment.Far;
                    }
                }

                // Bold, italic and underline add 1, 2 and 4, which are the
                // System.Drawing.FontStyle flag values, so bold with underline gives 5, meaning
                // Bold and Underline together.
                int iFontOption = 0;
                if (Template.Definition.Axis[Index].TitleFont.isBold)
                {
                    iFontOption = iFontOption + 1;
                }
                if (Template.Definition.Axis[Index].TitleFont.isItalic)
                {
                    iFontOption = iFontOption + 2;
                }
                if (Template.Definition.Axis[Index].TitleFont.isUnderline)
                {
                    iFontOption = iFontOption + 4;
                }

                // A new Font is built from the template's font name and size. This constructor
                // takes the size in points.
                MyAxis.TitleFont = new System.Drawing.Font(Template.Definition.Axis[Index].TitleFont.FontName,
                    Template.Definition.Axis[Index].TitleFont.Size, (System.Drawing.FontStyle)iFontOption);
                MyAxis.TitleColor = Converter.HexToColor(Template.Definition.Axis[Index].TitleFont.HexaForeColor);
            }

            // Affichage de l'axe
            MyAxis.Enabled = DundasChart.AxisEnabled.Auto;
            // Couleur de l'axe
            MyAxis.LineColor = Converter.HexToColor(Template.Definition.Axis[Index].Line.HexaColor);
            // Epaisseur de l'axe
            MyAxis.LineWidth = (int)(Template.Definition.Axis[Index].Line.Size * 100);
            // Type de bordures de l'axe
            MyAxis.LineStyle = DundasChart.ChartDashStyle.Solid;

            // Ajoute des messages pour les graduations
            if (Template.Definition.Axis[Index].IsGraduation)
            {
                // Graduation labels get their own font, built with the same flag sum as the title.
                // LabelsAutoFit lets the library adjust the labels so they fit.
                MyAxis.LabelStyle.Enabled = true;

                // Style de la police
                int iFontOption = 0;
                if (Template.Definition.Axis[Index].GraduationFont.isBold)
                {
                    iFontOption = iFontOption + 1;
                }
                if (Template.Definition.Axis[Index].GraduationFont.isItalic)
                {
                    iFontOption = iFontOption + 2;
                }
                if (Template.Definition.Axis[Index].GraduationFont.isUnderline)
                {
                    iFontOption = iFontOption + 4;
                }

                MyAxis.LabelStyle.Font = new System.Drawing.Font(Template.Definition.Axis[Index].GraduationFont.FontName, 
                    Template.Definition.Axis[Index].GraduationFont.Size, (System.Drawing.FontStyle)iFontOption);
                MyAxis.LabelStyle.FontColor = Converter.HexToColor(Template.Definition.Axis[Index].GraduationFont.HexaForeColor);
                MyAxis.LabelsAutoFit = true;

            }
            else
            {
                // With graduation off the labels are hidden, and the major tick marks set below
                // follow the same flag.
                MyAxis.LabelStyle.Enabled = false;
            }

            // Ajout des grilles pour les unités (majeur)
            MyAxis.MajorGrid.Enabled = Template.Definition.Axis[Index].UnitsLine.IsVisible;
            MyAxis.MajorTickMark.Enabled = Template.Definition.Axis[Index].IsGraduation;
            // Ratio pour les grilles
            if (Template.Definition.Axis[Index].MaxOfUnits > 0)
            {
                // The major grid interval splits Maximum into MaxOfUnits parts; for example, a
                // maximum of 100 with 4 units gives an interval of 25.
                MyAxis.MajorGrid.Interval = MyAxis.Maximum / (double)Template.Definition.Axis[Index].MaxOfUnits;
            }
            else
            {
                // A zero or negative unit count turns off both the major grid and its tick marks,
                // overriding the visibility set just above.
                MyAxis.MajorGrid.Enabled = false;
                MyAxis.MajorTickMark.Enabled = false;
            }

            // Style de la ligne de grille
            MyAxis.MajorGrid.LineColor = Converter.HexToColor(Template.Definition.Axis[Index].UnitsLine.HexaColor);
            // The major grid width is the template size truncated to an int; for example, 2.6
            // gives 2.
            MyAxis.MajorGrid.LineWidth = (int)Template.Definition.Axis[Index].UnitsLine.Size;
            if (Template.Definition.Axis[Index].UnitsLine.LineType == eLineType.Solid)
            {
                MyAxis.MajorGrid.LineStyle = DundasChart.ChartDashStyle.Solid;
            }
            else if (Template.Definition.Axis[Index].UnitsLine.LineType == eLineType.Dotted)
            {
                MyAxis.MajorGrid.LineStyle = DundasChart.ChartDashStyle.Dot;
            }
            else
            {
                MyAxis.MajorGrid.LineStyle = DundasChart.ChartDashStyle.NotSet;
            }

            // Ajout des grilles pour les sous unités (mineur)
            MyAxis.MinorGrid.Enabled = Template.Definition.Axis[Index].SubUnitsLine.IsVisible;
            // Minor tick marks are always off; only minor grid lines can appear.
            MyAxis.MinorTickMark.Enabled = false;
            // Style de la ligne de grille
            MyAxis.MinorGrid.LineColor = Converter.HexToColor(Template.Definition.Axis[Index].SubUnitsLine.HexaColor);
            // Minor grid width, color and style follow the same rules as the major grid, read from
            // the sub-units line settings.
            MyAxis.MinorGrid.LineWidth = (int)Template.Definition.Axis[Index].SubUnitsLine.Size;
            if (Template.Definition.Axis[Index].SubUnitsLine.LineType == eLineType.Solid)
            {
                MyAxis.MinorGrid.LineStyle = DundasChart.ChartDashStyle.Solid;
            }
            else if (Template.Definition.Axis[Index].SubUnitsLine.LineType == eLineType.Dotted)
            {
                MyAxis.MinorGrid.LineStyle = DundasChart.ChartDashStyle.Dot;
            }
            else
            {
                MyAxis.MinorGrid.LineStyle = DundasChart.ChartDashStyle.NotSet;
            }
            // Ratio pour les grilles mineur (ne prend en compte que les grilles majeur)
            if (Template.Definition.Axis[Index].MaxOfSubUnits > 0)
            {
                // The minor interval divides whatever MajorGrid.Interval holds at this point; for
                // example, a major interval of 25 with 5 sub-units gives 5.
                MyAxis.MinorGrid.Interval = MyAxis.MajorGrid.Interval / (double)Template.Definition.Axis[Index].MaxOfSubUnits;
            }
            else
            {
                // With no sub-units the minor grid stays off, whatever SubUnitsLine.IsVisible
                // says.
                MyAxis.MinorGrid.Enabled = false;
            }

            // Rupture d'échelle
            MyAxis.ScaleBreakStyle.Enabled = true;
            // Scale breaks are enabled on both axes with a wave break line and a collapsible-space
            // threshold of 60. Whether the scale starts from zero is left to the library.
            MyAxis.ScaleBreakStyle.BreakLineType = DundasChart.BreakLineType.Wave;
            MyAxis.ScaleBreakStyle.CollapsibleSpaceThreshold = 60;
            MyAxis.ScaleBreakStyle.StartFromZero = DundasChart.AutoBool.Auto;
        }

        /// <summary>
        /// Gets the specified axis
        /// </summary>
        /// <param name="Index">eAxis.X or eAxis.Y</param>
        /// <returns>L'axe désiré</returns>
        private DundasChart.Axis GetAxis(eAxis Index)
        {
            // Only eAxis.Y returns AxisY; any other value, X included, returns AxisX. The lookup
            // uses DEFAULT_CHARTAREA_NAME, so it needs the area that InitAreas added.
            if (Index == eAxis.Y)
            {
                return m_MyDundasChart.ChartAreas[DEFAULT_CHARTAREA_NAME].AxisY;
            }
            return m_MyDundasChart.ChartAreas[DEFAULT_CHARTAREA_NAME].AxisX;
        }

        /// <summary>
        /// Point de données à afficher: affichage de types de données en étiquettes
        /// </summary>
        /// <param name="Point">DataPoint</param>
        /// <param name="RowIndex">Ligne courante</param>
        /// <param name="ColumnIndex">Colonne courante</param> 
        protected void InitDataPoints(DundasChart.DataPoint Point, int RowIndex, int ColumnIndex)
        {
            // Cast le type de données
            eAnnotationDataType dataFormat = (eAnnotationDataType)Template.Definition.Annotation.DataFormat;

            // Initialisation d'un DataPoint pour un graph horizontal -> type de données
            if (dataFormat == eAnnotationDataType.Values)
            {
                // Valeur 
                Point.Label = Data.GetData(RowIndex, ColumnIndex);
            }
            else if (dataFormat == eAnnotationDataType.ColumnsAndValues)
            {
                // Valeur + Itération
                if (!IsSingleSeries())
                {
                    // Multi-series labels put the column caption, cut to its first 15 characters,
                    // on one line and the cell text on the next. A caption "Regional revenue
                    // total" becomes "Regional revenu". The cell text is the raw string, not the
                    // rounded Y value, so the two can differ.
                    if (Data.CaptionsInCol[ColumnIndex].ToString().Length > 15)
                    {
                        Point.Label = Data.CaptionsInCol[ColumnIndex].ToString().Substring(0, 15) 
                            + System.Environment.NewLine + Data.GetData(RowIndex, ColumnIndex);
                    }
                    else
                    {
                        Point.Label = Data.CaptionsInCol[ColumnIndex].ToString() 
                            + System.Environment.NewLine + Data.GetData(RowIndex, ColumnIndex);
                    }
                }
                else
                {
                    // Graphique pie ou avec une seule colonne
                    Point.Label = Point.AxisLabel;
                    // For single-series charts, the row caption already stored in AxisLabel
                    // replaces the column caption, with the same 15-character cut and the cell
                    // text on a second line.
                    if (Point.Label.Length > 15)
                    {
                        Point.Label = Point.Label.Substring(0, 15) 
                            + System.Environment.NewLine + Data.GetData(RowIndex, ColumnIndex);
                    }
                    else
                    {
                        Point.Label = Point.Label + System.Environment.NewLine + Data.GetData(RowIndex, ColumnIndex);
                    }
                }
            }

            // Variables disponible
            if (Template.Definition.Annotation.DataFormat == eLegendDataType.Rows)
            {
                // attention : pour pie chart axislabel != labels
                if (!IsSingleSeries())
                {
                    // When the annotation format equals the Rows legend type, the label becomes
                    // the caption alone, cut to 15 characters. Multi-series charts use the column
                    // caption and single-series charts the row caption. Any label set above is
                    // replaced.
                    if (Data.CaptionsInCol[ColumnIndex].ToString().Length > 15)
                    {
                        Point.Label = Data.CaptionsInCol[ColumnIndex].ToString().Substring(0, 15);
                    }
                    else
                    {
                        Point.Label = Data.CaptionsInCol[ColumnIndex].ToString();
                    }
                }
                else
                {
                    // Captions of 15 characters or fewer are used whole; an empty AxisLabel yields
                    // an empty label.
                    if (Point.AxisLabel.Length > 15)
                    {
                        Point.Label = Point.AxisLabel.Substring(0, 15);
                    }
                    else
                    {
                        Point.Label = Point.AxisLabel;
                    }
                }
            }
        }

        /// <summary>
        /// Initialise les annotations
        /// </summary>
        /// <param name="MySeries">Serie courante</param>
        /// <param name="nSer">Index de la serie courante</param>
        private void InitAnnotations(DundasChart.Series MySeries, int nSer)
        {
            // Active les annotations
            MySeries.SmartLabels.Enabled = true;
            // Recouvrement des éléments
            MySeries.SmartLabels.AllowOutsidePlotArea = DundasChart.LabelOutsidePlotAreaStyle.Yes;

            // Smart labels were enabled just above and may extend outside the plot area. Pies then
            // get outside labels, and every other type gets labels above its points through the
            // LabelStyle custom attribute.
            if (Template.Definition.ChartType == eChartType.Pie)
            {
                MySeries["PieLabelStyle"] = "Outside";
            }
            else
            {
                MySeries["LabelStyle"] = "Top";
            }

            // Font flags are summed as for the axis titles: bold 1, italic 2, underline 4.
            int iFontOption = 0;
            if (Template.Definition.Annotation.DataFont.isBold)
            {
                iFontOption = iFontOption + 1;
            }
            if (Template.Definition.Annotation.DataFont.isItalic)
            {
                iFontOption = iFontOption + 2;
            }
            if (Template.Definition.Annotation.DataFont.isUnderline)
            {
                iFontOption = iFontOption + 4;
            }

            // Style des labels
            MySeries.Font = new System.Drawing.Font(Template.Definition.Annotation.DataFont.FontName,
                Template.Definition.Annotation.DataFont.Size, (System.Drawing.FontStyle)iFontOption);
            MySeries.FontColor = Converter.HexToColor(Template.Definition.Annotation.DataFont.HexaForeColor);
            // The label background uses the annotation fill color with its transparency, while the
            // label border color is converted without transparency.
            MySeries.LabelBackColor = Converter.HexToColor(Template.Definition.Annotation.FillEffect.HexaColor, Template.Definition.Annotation.FillEffect.Transparency);
            MySeries.LabelBorderColor = Converter.HexToColor(Template.Definition.Annotation.FillEffect.Border.HexaColor);
            // None clears the border style, and Solid and Dotted each set a visible style. Any
            // other line type leaves the style unchanged.
            if (Template.Definition.Annotation.FillEffect.Border.LineType == eLineType.None)
            {
                MySeries.LabelBorderStyle = DundasChart.ChartDashStyle.NotSet;
            }
            else if (Template.Definition.Annotation.FillEffect.Border.LineType == eLineType.Solid)
            {
                MySeries.LabelBorderStyle = DundasChart.ChartDashStyle.Solid;
            }
            else if (Template.Definition.Annotation.FillEffect.Border.LineType == eLineType.Dotted)
            {
                MySeries.LabelBorderStyle = DundasChart.ChartDashStyle.Dash;
            }
            // The width is the border size truncated to an int, and it is set even when the style
            // is NotSet.
            MySeries.LabelBorderWidth = (int)Template.Definition.Annotation.FillEffect.Border.Size;
        }

        /// <summary>
        /// Initialise la legende
        /// </summary>
        private void InitLegend()
        {
            // Efface les zones de legendes
            m_MyDundasChart.Legends.Clear();

            // Affiche la legende seulement sil est activé
            if (!Template.Definition.Legend.IsVisible)
            {
                // Legends are cleared before this check, so a hidden legend leaves the chart with
                // no legend at all.
                return;
            }

            // Affichage de la legende
            m_MyDundasChart.Legends.Add(DEFAULT_LEGEND_NAME);

            // Background
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackColor =
                Converter.HexToColor(Template.Definition.Legend.FillEffect.HexaColor,
                Template.Definition.Legend.FillEffect.Transparency);

            // Ombre
            if (Template.Definition.Legend.IsShadowBackground)
            {
                // A shadow offset of 4 is set only when requested; otherwise the library's default
                // offset stays.
                m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].ShadowOffset = 4;
            }

            // Border
            if (Template.Definition.Legend.FillEffect.Border.IsVisible)
            {
                // Border styles follow the same mapping as fill-effect borders: Solid, Dotted, and
                // NotSet for anything else.
                if (Template.Definition.Legend.FillEffect.Border.LineType == eLineType.Solid)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BorderStyle = DundasChart.ChartDashStyle.Solid;
                }
                else if (Template.Definition.Legend.FillEffect.Border.LineType == eLineType.Dotted)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BorderStyle = DundasChart.ChartDashStyle.Dot;
                }
                else
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BorderStyle = DundasChart.ChartDashStyle.NotSet;
                }

                m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BorderWidth = (int)Template.Definition.Legend.FillEffect.Border.Size;
                // Unlike the point borders in InitAppearence, this border color also receives the
                // fill transparency.
                m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BorderColor =
                    Converter.HexToColor(Template.Definition.Legend.FillEffect.Border.HexaColor,
                    Template.Definition.Legend.FillEffect.Transparency);
            }

            // Gradients
            if (Template.Definition.Legend.FillEffect.Type == eFillEffectType.Gradient)
            {
                // For gradients, the BackColor set above from HexaColor is overwritten with the
                // begin color, so the plain color matters only for non-gradient fills.
                m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackColor =
                    Converter.HexToColor(Template.Definition.Legend.FillEffect.HexaColorBegin,
                    Template.Definition.Legend.FillEffect.Transparency);
                m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientEndColor =
                    Converter.HexToColor(Template.Definition.Legend.FillEffect.HexaColorEnd,
                    Template.Definition.Legend.FillEffect.Transparency);

                // Each of the five gradient styles maps to one Dundas gradient type. Any other
                // style leaves the gradient type unset.
                if (Template.Definition.Legend.FillEffect.GradientStyle == eGradientStyle.FromCenter)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientType = DundasChart.GradientType.Center;
                }
                else if (Template.Definition.Legend.FillEffect.GradientStyle == eGradientStyle.Horizontal)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientType = DundasChart.GradientType.HorizontalCenter;
                }
                else if (Template.Definition.Legend.FillEffect.GradientStyle == eGradientStyle.Vertical)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientType = DundasChart.GradientType.VerticalCenter;
                }
                else if (Template.Definition.Legend.FillEffect.GradientStyle == eGradientStyle.DiagonalDown)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientType = DundasChart.GradientType.DiagonalRight;
                }
                else if (Template.Definition.Legend.FillEffect.GradientStyle == eGradientStyle.DiagonalUp)
                {
                    m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].BackGradientType = DundasChart.GradientType.DiagonalLeft;
                }
            }

            // Titre de la Legend
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].Title = Interpret(Template.Definition.Legend.Header);
            // Header and data fonts are built separately from their own template settings, each
            // with the same 1, 2, 4 flag sum.
            int iFontOption = 0;
            if (Template.Definition.Legend.HeaderFont.isBold)
            {
                iFontOption = iFontOption + 1;
            }
            if (Template.Definition.Legend.HeaderFont.isItalic)
            {
                iFontOption = iFontOption + 2;
            }
            if (Template.Definition.Legend.HeaderFont.isUnderline)
            {
                iFontOption = iFontOption + 4;
            }
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].TitleFont =
                new System.Drawing.Font(Template.Definition.Legend.HeaderFont.FontName, 
                Template.Definition.Legend.HeaderFont.Size, (System.Drawing.FontStyle)iFontOption);
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].TitleColor =
                Converter.HexToColor(Template.Definition.Legend.HeaderFont.HexaForeColor);

            // Legend Data
            int iOption = 0;
            if (Template.Definition.Legend.DataFont.isBold)
            {
                iOption = iOption + 1;
            }
            if (Template.Definition.Legend.DataFont.isItalic)
            {
                iOption = iOption + 2;
            }
            if (Template.Definition.Legend.DataFont.isUnderline)
            {
                iOption = iOption + 4;
            }
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].Font = new System.Drawing.Font(Template.Definition.Legend.DataFont.FontName,
                Template.Definition.Legend.DataFont.Size, (System.Drawing.FontStyle)iOption);
            m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME].FontColor = Converter.HexToColor(Template.Definition.Legend.DataFont.HexaForeColor);

            // DataFormat chooses which custom items fill the legend. With a format outside these
            // four no items are added, and because every series has ShowInLegend off, the legend
            // then shows no series entries.
            if (Template.Definition.Legend.DataFormat == eLegendDataType.Columns)
            {
                // Colonnes
                InitLegendDataColumns(m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME]);
            }
            else if (Template.Definition.Legend.DataFormat == eLegendDataType.Rows)
            {
                // Lignes
                InitLegendDataRows(m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME]);
            }
            else if (Template.Definition.Legend.DataFormat == eLegendDataType.Values)
            {
                // Valeurs
                InitLegendDataValues(m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME]);
            }
            else if (Template.Definition.Legend.DataFormat == eLegendDataType.All)
            {
                // Tous
                InitLegendDataAll(m_MyDundasChart.Legends[DEFAULT_LEGEND_NAME]);
            }
        }

        /// <summary>
        /// Initialise les données de la legende pour les colonnes
        /// </summary>
        /// <param name="LegendData">The legend data.</param>
        private void InitLegendDataColumns(DundasChart.Legend LegendData)
        {
            // Efface les données de la legende
            LegendData.CellColumns.Clear();
            // Efface les items par défaut de la legende
            LegendData.CustomItems.Clear();

            // One entry per column caption, colored from the fill effects in order with
            // wraparound. This is the same cycling InitSeries uses, so entry colors line up with
            // series colors.
            int iLocalFillIndex = 0;

            // Ajout des labels
            for (int i = 0; i < Data.CaptionsInCol.Count; i++)
            {
                // Nouvel item pour la legende
                DundasChart.LegendItem item = new DundasChart.LegendItem();
                // A gradient effect is represented by its begin color alone, since a legend item
                // here gets a single color.
                IChartFillEffect fx = Template.Definition.FillEffects[iLocalFillIndex];
                if (fx.Type == eFillEffectType.Gradient)
                {
                    item.Color = Converter.HexToColor(fx.HexaColorBegin, fx.Transparency);
                }
                else
                {
                    item.Color = Converter.HexToColor(fx.HexaColor, fx.Transparency);
                }

                // Each item holds a symbol cell followed by a text cell with the caption cut to
                // its first 15 characters.
                item.Cells.Add(DundasChart.LegendCellType.SeriesSymbol, "", System.Drawing.ContentAlignment.MiddleCenter);
                if (Data.CaptionsInCol[i].ToString().Length > 15)
                {
                    item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[i].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                }
                else
                {
                    item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[i].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                }
                // Ajoute l'item a la legende
                LegendData.CustomItems.Add(item);

                iLocalFillIndex++;

                if (iLocalFillIndex == Template.Definition.FillEffects.Count)
                {
                    iLocalFillIndex = 0;
                }

                // Cas particulier pour le graphique pie
                if (Template.Definition.ChartType == eChartType.Pie)
                {
                    // For pie charts the loop index is pushed to the end after the first entry, so
                    // only column 0 gets an item, matching the single series LoadDataBase kept.
                    i = Data.CaptionsInCol.Count;
                }
            }

            // Nouvelle légende
            LegendData.Enabled = true;
        }

        /// <summary>
        /// Initialise les données de la legende pour les lignes
        /// </summary>
        /// <param name="LegendData">The legend data.</param>
        private void InitLegendDataRows(DundasChart.Legend LegendData)
        {
            // Efface les données de la legende
            LegendData.CellColumns.Clear();

            // One entry per row caption, with colors cycling from the first fill effect as in
            // InitSingleSeries, so each entry matches the color of its point.
            int iLocalFillIndex = 0;

            // Ajout des labels
            for (int i = 0; i < Data.CaptionsInRow.Count; i++)
            {
                // Nouvel item pour la legende
                DundasChart.LegendItem item = new DundasChart.LegendItem();
                IChartFillEffect fx = Template.Definition.FillEffects[iLocalFillIndex];
                if (fx.Type == eFillEffectType.Gradient)
                {
                    item.Color = Converter.HexToColor(fx.HexaColorBegin, fx.Transparency);
                }
                else
                {
                    item.Color = Converter.HexToColor(fx.HexaColor, fx.Transparency);
                }

                // Same cell layout as the column legend: a symbol, then the row caption cut to 15
                // characters.
                item.Cells.Add(DundasChart.LegendCellType.SeriesSymbol, "", System.Drawing.ContentAlignment.MiddleCenter);
                if (Data.CaptionsInRow[i].ToString().Length > 15)
                {
                    item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                }
                else
                {
                    item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                }

                // Ajoute l'item a la legende
                LegendData.CustomItems.Add(item);

                iLocalFillIndex++;
                if (iLocalFillIndex == Template.Definition.FillEffects.Count)
                    iLocalFillIndex = 0;
            }

            // Nouvelle legende
            LegendData.Enabled = true;
        }

        /// <summary>
        /// Initialise les données de la legende pour les valeurs
        /// </summary>
        /// <param name="LegendData">The legend data.</param>
        private void InitLegendDataValues(DundasChart.Legend LegendData)
        {
            // Efface les données de la legende
            LegendData.CellColumns.Clear();

            // For pies, each row gets one entry with its caption and the value of its point in the
            // first series. For other charts, rows are the outer loop and columns the inner one,
            // so each pair gets an entry with the column caption and the value of series j at
            // point i.
            int iLocalFillIndex = 0;

            // Ajout des labels des valeurs
            for (int i = 0; i < Data.CaptionsInRow.Count; i++)
            {
                // Cas du pie chart, un seul label par point
                if (Template.Definition.ChartType == eChartType.Pie)
                {
                    // Nouvel item pour la legende
                    DundasChart.LegendItem item = new DundasChart.LegendItem();

                    // Couleur du symbole
                    int j = 0;
                    // Pie entries cycle fill effects across rows, as InitSingleSeries does. j
                    // stays 0, so values come from the only loaded series.
                    IChartFillEffect fx = Template.Definition.FillEffects[iLocalFillIndex];
                    if (fx.Type == eFillEffectType.Gradient)
                    {
                        item.Color = Converter.HexToColor(fx.HexaColorBegin, fx.Transparency);
                    }
                    else
                    {
                        item.Color = Converter.HexToColor(fx.HexaColor, fx.Transparency);
                    }

                    item.Cells.Add(DundasChart.LegendCellType.SeriesSymbol, "", System.Drawing.ContentAlignment.MiddleCenter);
                    if (Data.CaptionsInRow[i].ToString().Length > 15)
                    {
                        item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                    }
                    else
                    {
                        item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                    }

                    // Colonne
                    item.Cells.Add(DundasChart.LegendCellType.Text, System.Convert.ToString(System.Math.Round(m_MyDundasChart.Series[j].Points[i].YValues[0], 2)), System.Drawing.ContentAlignment.MiddleRight);

                    // Ajoute l'item a la legende
                    LegendData.CustomItems.Add(item);

                    iLocalFillIndex++;
                    if (iLocalFillIndex == Template.Definition.FillEffects.Count)
                    {
                        iLocalFillIndex = 0;
                    }
                }
                else
                {
                    // Efface la colonne courante
                    iLocalFillIndex = 0;
                    // Affiche les valeurs pour chaque colonnes
                    for (int j = 0; j < Data.CaptionsInCol.Count; j++)
                    {
                        // Nouvel item pour la legende
                        DundasChart.LegendItem item = new DundasChart.LegendItem();
                        // Couleur du symbole
                        IChartFillEffect fx = Template.Definition.FillEffects[iLocalFillIndex];
                        // For non-pie charts the fill index restarts at each row, so entries take
                        // the same effect as their series. With two rows, three columns and at
                        // least three effects, the six entries use 0, 1, 2, 0, 1, 2.
                        if (fx.Type == eFillEffectType.Gradient)
                        {
                            item.Color = Converter.HexToColor(fx.HexaColorBegin, fx.Transparency);
                        }
                        else
                        {
                            item.Color = Converter.HexToColor(fx.HexaColor, fx.Transparency);
                        }

                        // Values are read back from the chart, not from Data, so they reflect the
                        // rounding done in LoadDataBase. Convert.ToString formats them with the
                        // current culture's decimal separator.
                        item.Cells.Add(DundasChart.LegendCellType.SeriesSymbol, "", System.Drawing.ContentAlignment.MiddleCenter);
                        // Ligne
                        if (Data.CaptionsInCol[j].ToString().Length > 15)
                        {
                            // Limit 15 caracteres
                            item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[j].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                        }
                        else
                        {
                            item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[j].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                        }

                        // Colonne
                        item.Cells.Add(DundasChart.LegendCellType.Text, System.Convert.ToString(System.Math.Round(m_MyDundasChart.Series[j].Points[i].YValues[0], 2)), System.Drawing.ContentAlignment.MiddleRight);

                        // Ajoute l'item a la legende
                        LegendData.CustomItems.Add(item);

                        iLocalFillIndex++;
                        if (iLocalFillIndex == Template.Definition.FillEffects.Count)
                            iLocalFillIndex = 0;
                    }
                }
            }

            // Nouvelle legende
            LegendData.Enabled = true;
        }

        /// <summary>
        /// Initialise les données de la legende pour toutes les données
        /// </summary>
        /// <param name="LegendData">The legend data.</param>
        private void InitLegendDataAll(DundasChart.Legend LegendData)
        {
            // Ajout des labels des valeurs
            int iLocalFillCount = 0;
            // One entry per row and column pair, or per row for pies. Each entry has a symbol, the
            // row caption, the column caption when there is more than one column, and the rounded
            // value of series j at point i.
            for (int i = 0; i < Data.CaptionsInRow.Count; i++)
            {
                // Non-pie charts restart the fill index at each row so colors follow the column.
                // Pies keep counting across rows, so each slice takes the next effect.
                if (Template.Definition.ChartType != eChartType.Pie)
                {
                    iLocalFillCount = 0;
                }

                for (int j = 0; j < Data.CaptionsInCol.Count; j++)
                {
                    // Nouvel item pour la legende
                    DundasChart.LegendItem item = new DundasChart.LegendItem();
                    IChartFillEffect fx = Template.Definition.FillEffects[iLocalFillCount];
                    if (fx.Type == eFillEffectType.Gradient)
                    {
                        item.Color = Converter.HexToColor(fx.HexaColorBegin, fx.Transparency);
                    }
                    else
                    {
                        item.Color = Converter.HexToColor(fx.HexaColor, fx.Transparency);
                    }

                    // Cells are added in a fixed order (symbol, row caption, optional column
                    // caption, value), so single-column charts produce items one cell shorter than
                    // multi-column ones.
                    item.Cells.Add(DundasChart.LegendCellType.SeriesSymbol, "", System.Drawing.ContentAlignment.MiddleCenter);

                    // Ligne
                    if (Data.CaptionsInRow[i].ToString().Length > 15)
                    {
                        // Limit 15 caracteres
                        item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                    }
                    else
                    {
                        item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInRow[i].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                    }

                    // Colonne
                    if (Data.CaptionsInCol.Count > 1)
                    {
                        // Pas de colonne pour les pie charts
                        if (Data.CaptionsInCol[j].ToString().Length > 15)
                        {
                            // Limit 15 caracteres
                            item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[j].ToString().Substring(0, 15), System.Drawing.ContentAlignment.MiddleLeft);
                        }
                        else
                        {
                            item.Cells.Add(DundasChart.LegendCellType.Text, (string)Data.CaptionsInCol[j].ToString(), System.Drawing.ContentAlignment.MiddleLeft);
                        }
                    }

                    // Valeur
                    item.Cells.Add(DundasChart.LegendCellType.Text, System.Convert.ToString(System.Math.Round(m_MyDundasChart.Series[j].Points[i].YValues[0], 2)), System.Drawing.ContentAlignment.MiddleRight);

                    // Ajoute l'item a la legende
                    LegendData.CustomItems.Add(item);

                    // The index only ever grows by one from zero, so the equality test is enough
                    // to wrap it back to the first effect.
                    iLocalFillCount++;
                    if (iLocalFillCount == Template.Definition.FillEffects.Count)
                        iLocalFillCount = 0;

                    // Cas particulier pour le graphique pie
                    if (Template.Definition.ChartType == eChartType.Pie)
                    {
                        // Pies end the inner loop after column 0, so each row contributes exactly
                        // one entry, valued from Series[0].
                        j = Data.CaptionsInCol.Count;
                    }
                }
            }

            // Nouvelle legende
            LegendData.Enabled = true;
        }
    }
}
