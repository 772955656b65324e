using System.IO;
using NPOI.XSSF.UserModel;
using VelsaTix.Export;
using Xunit;

namespace Tests
{
    // The Excel export job: a data table goes through the xlsgen engine into a real .xlsx.
    public class EnginesTests
    {
        [Fact]
        public void Export_writes_the_table_into_an_xlsx_stream()
        {
            IExportDataTable table = ExportDataTableFactory.GetDataTable("Counts");
            IExportDataRow header = table.NewRow();
            IExportDataCell title = ExportDataTableFactory.GetCell("Gender");
            title.Colspan = 2;
            header.Add(title);
            IExportDataRow row = table.NewRow();
            row.Add(ExportDataTableFactory.GetCell("Man"));
            row.Add(ExportDataTableFactory.GetCell(12));

            var output = new MemoryStream();
            var export = new ExportToXlsGen(null, output);
            Assert.True(export.AddSheet(table));
            export.Close();

            var sheet = new XSSFWorkbook(new MemoryStream(output.ToArray())).GetSheet("Counts");
            Assert.Equal("Gender", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("A1:B1", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("Man", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(12, sheet.GetRow(1).GetCell(1).NumericCellValue);
        }

        [Fact]
        public void Export_keeps_the_number_format_on_every_sheet()
        {
            var output = new MemoryStream();
            var export = new ExportToXlsGen(null, output);
            foreach (string name in new[] { "First", "Second" })
            {
                IExportDataTable table = ExportDataTableFactory.GetDataTable(name);
                table.NewRow().Add(ExportDataTableFactory.GetCell("12.5%"));
                Assert.True(export.AddSheet(table));
            }
            export.Close();

            var book = new XSSFWorkbook(new MemoryStream(output.ToArray()));
            Assert.Equal("0.0%", book.GetSheet("Second").GetRow(0).GetCell(0).CellStyle.GetDataFormatString());
        }

        [Fact]
        public void Export_names_the_sheet_of_a_table_whose_name_holds_a_slash()
        {
            IExportDataTable table = ExportDataTableFactory.GetDataTable("Tea/Coffee");
            table.NewRow().Add(ExportDataTableFactory.GetCell("Man"));

            var output = new MemoryStream();
            var export = new ExportToXlsGen(null, output);
            Assert.True(export.AddSheet(table));
            export.Close();

            Assert.NotNull(new XSSFWorkbook(new MemoryStream(output.ToArray())).GetSheet("Tea Coffee"));
        }
    }
}
