using MelveZo;
using Xunit;

namespace Tests
{
    // The number rules that the cleaner's settings, the log reader and the Excel export rest on.
    public class MelveZoTests
    {
        [Theory]
        [InlineData("12.5", true)]
        [InlineData("12,5", true)]
        [InlineData("1 234,5 %", true)]
        [InlineData("", false)]
        [InlineData("abc", false)]
        public void IsNumber_takes_point_comma_spaces_and_percent(string value, bool expected)
        {
            Assert.Equal(expected, MathUsefull.IsNumber(value));
        }

        [Fact]
        public void Decimals_and_percentages_are_read_from_the_text()
        {
            Assert.Equal(3, MathUsefull.GetDecimalCount("1,234.567", MathUsefull.POINT));
            Assert.Equal(0, MathUsefull.GetDecimalCount("x", MathUsefull.POINT));
            Assert.True(MathUsefull.IsPercentage("12 %"));
            Assert.False(MathUsefull.IsPercentage("12"));
        }

        [Fact]
        public void A_point_decimal_keeps_its_value_where_the_point_groups_thousands()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(12.5, Converter.ToDouble("12.5"));
                Assert.Equal(12.5, Converter.ToDouble("12,5"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
