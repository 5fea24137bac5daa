/*
 * Checks DataInfo, a value that carries a unit text and a time: how it formats, how its operators
 * combine two instances, and how equality and the null instance behave.
 */
using System.Globalization;
using TelnoRen.Common;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommon
{
    public class DataInfoTests
    {
        [Theory]
        [InlineData("%", "12 %")]
        [InlineData("m", "12.35 m")]
        public void Percentages_show_no_decimals_other_units_two(string unit, string expected)
        {
            var info = new DataInfo(unit, 12.345, TimeSpan.Zero);

            // InvariantCulture fixes the decimal point. With a "%" unit, 12.345 shows as "12 %",
            // and with any other unit it shows as "12.35 m".
            Assert.Equal(expected, info.GetValueString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Arithmetic_keeps_the_left_unit_and_time()
        {
            var left = new DataInfo("m", 5, TimeSpan.FromSeconds(1));
            var right = new DataInfo("m", 3, TimeSpan.FromSeconds(5));

            // 5 + 3 = 8 keeps the left time of 1 s and drops the right time of 5 s.
            Assert.Equal(new DataInfo("m", 8, TimeSpan.FromSeconds(1)), left + right);
            Assert.Equal(new DataInfo("m", 2, TimeSpan.FromSeconds(1)), left - right);
            // Adding a plain double changes only the value.
            Assert.Equal(new DataInfo("m", 7, TimeSpan.FromSeconds(1)), left + 2.0);
        }

        [Fact]
        public void Arithmetic_on_different_units_throws()
        {
            var metres = new DataInfo("m", 5, TimeSpan.Zero);
            var kilos = new DataInfo("kg", 3, TimeSpan.Zero);

            // Assert.Throws<Exception> needs exactly System.Exception, so a subclass thrown for a
            // unit mismatch would fail this test.
            Assert.Throws<Exception>(() => metres + kilos);
            Assert.Throws<Exception>(() => metres - kilos);
        }

        [Fact]
        public void Equality_needs_unit_value_and_time_and_treats_NaN_as_equal()
        {
            var a = new DataInfo("N", double.NaN, TimeSpan.FromSeconds(1));

            // NaN must equal NaN here, unlike double ==, and a different unit or time breaks
            // equality.
            Assert.Equal(new DataInfo("N", double.NaN, TimeSpan.FromSeconds(1)), a);
            Assert.NotEqual(new DataInfo("kN", double.NaN, TimeSpan.FromSeconds(1)), a);
            Assert.NotEqual(new DataInfo("N", double.NaN, TimeSpan.FromSeconds(2)), a);
            Assert.True(DataInfo.NullInstance.IsNull);
            // A zero value is still a real reading, not the null instance.
            Assert.False(new DataInfo("N", 0, TimeSpan.Zero).IsNull);
        }
    }
}
