using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using VelsaTix.Activity;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Exceptions;
using VelsaTix.Layout;
using VelsaTix.User;
using Xunit;

namespace Tests
{
    // Tab styles (LESS compiled to CSS, saved, exported as a zip), chart templates (exported,
    // refused when malformed) and the activity log of the requests.
    [Collection("Database")]
    public class PresentationTests
    {
        public PresentationTests(SqlServerFixture server)
        {
            // the tab style's record reads its columns from the main database, as at the start
            // of the programs (VelsaTixApi.Initialize)
            AppSettings.GetInstance()[AppSettings.eKey.DbMain] = server.ConnectionString;
            QueryFactory.InitializeSyvonixVistaDatabase();
        }

        private static ITabStyle NewStyle(string definition)
        {
            ITabStyle style = TabStyleFactory.GetTabStyle((IContext)null);
            style.RootClassName = "blue";
            style.Definition = definition;
            return style;
        }

        // as the programs start (VelsaTixApi.Initialize); the report database is the same server here
        private static void StartLikeThePrograms()
        {
            AppSettings.GetInstance()[AppSettings.eKey.DbReport] = AppSettings.GetInstance()[AppSettings.eKey.DbMain];
            VelsaTixApi.Initialize();
        }

        // a user whose right has these permissions, as the programs start
        private static IContext UserContext(string permissions, string login)
        {
            StartLikeThePrograms();
            Query query = QueryFactory.GetQuery();
            int rightId = 0, userId = 0;
            query.Execute("INSERT INTO AV_Rights (RightName, Authorizations, Version, isDeleted) VALUES ('" + login + "', '{\"permissions\":" + permissions + "}', 102, 0)", ref rightId, "AV_Rights", "RightId");
            query.Execute("INSERT INTO AV_Users (UserName, UserLogin, UserPassword, RightId, CompanyId, GroupId, isDeleted) VALUES ('" + login + "', '" + login + "', 'x', " + rightId + ", 1, 1, 0)", ref userId, "AV_Users", "UserId");
            return ContextFactory.CreateNewContext(UserFactory.GetUser(null, userId));
        }

        private static Dictionary<string, string> ReadZip(MemoryStream zip)
        {
            var files = new Dictionary<string, string>();
            using (var input = new ZipInputStream(new MemoryStream(zip.ToArray())))
            {
                ZipEntry entry;
                while ((entry = input.GetNextEntry()) != null)
                    files[entry.Name] = new StreamReader(input).ReadToEnd();
            }
            return files;
        }

        [Fact]
        public void A_tab_style_exports_a_sample_page_and_its_css_with_the_legacy_classes_renamed_as_a_zip()
        {
            var zip = new MemoryStream();
            NewStyle(".NBR {color:#0000FF;} .title { font-weight:bold; }").Export(eTabStyleFormat.CSS, zip);

            var files = ReadZip(zip);
            Assert.Contains("<link rel=\"stylesheet\" href=\"blue.css\" />", files["blue/index.html"]);
            string css = files["blue/blue.css"];
            Assert.Contains("table.askiatable .number", css);
            Assert.Contains("table.askiatable .first-cell", css);
            Assert.DoesNotContain("nbr", css);
            Assert.DoesNotContain("askiatable.blue", css);
        }

        [Fact]
        public void A_chart_template_exports_a_page_with_its_definition()
        {
            IChartTemplate template = ChartTemplateFactory.GetDefaultTemplate();
            template.Name = "Sales (Q1)";
            var zip = new MemoryStream();
            template.Export(zip);

            var files = ReadZip(zip);
            Assert.Contains("<title>Sales (Q1)</title>", files["salesq1/index.html"]);
            Assert.Contains("\"chartType\"", files["salesq1/chart.json"]);
        }

        [Fact]
        public void A_chart_template_with_a_malformed_definition_is_not_saved()
        {
            IChartTemplate template = ChartTemplateFactory.GetChartTemplate((IContext)null);
            template.Name = "Broken";
            template.Definition = "{\"name\":\"Highcharts\",\"options\":";

            Assert.False(template.Save());
            Assert.IsType<InvalidJSONFormatException>(template.LastException);
        }

        [Fact]
        public void Activity_stats_count_the_queries_of_the_user_per_action()
        {
            IContext context = UserContext("{\"activity\":1}", "reporter");
            ActivityFactory.CreateNewActivityEvent(context, "AjaxEmbedHandler", "getTabStyles", "/a");
            ActivityFactory.CreateNewActivityEvent(context, "AjaxEmbedHandler", "getTabStyles", "/b");
            ActivityFactory.CreateNewActivityEvent(context, "AjaxEmbedHandler", "getChartTemplates", "/c");
            // a query of nobody in particular, which this user may not see
            ActivityFactory.CreateNewActivityEvent(ContextFactory.CreateNewContext("AjaxEmbed", null), "AjaxEmbedHandler", "getTabStyles", "/d");

            IActivityStatsDefinition definition = ActivityFactory.GetStatsDefinition();
            definition.GroupBy = ActivityStatsGroupBy.Action;
            definition.AddMetric(ActivityStatsMetric.Queries);
            IActivityStats stats = ActivityFactory.GetStats(context, definition);

            Assert.True(stats.Execute(), stats.LastException == null ? "" : stats.LastException.ToString());
            // the user's right lets them see their own queries only
            string json = stats.Result.ResultToJSON();
            Assert.Contains("{\"name\":\"Total\", \"queries\":3}", json);
            Assert.Contains("{\"name\":\"getTabStyles\", \"queries\":2}", json);
            Assert.Contains("{\"name\":\"getChartTemplates\", \"queries\":1}", json);
        }

        [Fact]
        public void A_tab_style_is_saved_only_when_all_its_selectors_start_with_the_table()
        {
            IContext context = UserContext("{\"tabStyles\":2}", "designer");

            ITabStyle style = TabStyleFactory.GetTabStyle(context);
            style.Name = "My Style #2";
            style.Definition = "table.askiatable { td { color:red; } } td.number { color:blue; }";
            Assert.False(style.Save());
            Assert.IsType<InvalidDefinitionException>(style.LastException);

            style.Definition = "table.askiatable { td { color:red; } td.number { color:blue; } }";
            Assert.True(style.Save(), style.LastException == null ? "" : style.LastException.ToString());
            ITabStyle saved = TabStyleFactory.GetTabStyle(context, style.Id);
            Assert.Equal("mystyle2", saved.RootClassName);
            Assert.Contains("table.askiatable.mystyle2 td.number{color:blue}", saved.GetCompiledDefinition());
        }
    }
}
