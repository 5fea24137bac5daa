/*
 * Checks two unit helpers: a yard distance format built from default general settings, with and
 * without a side suffix, and the mass unit picked for each unit system.
 */
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.UnitValue;
using UnitsNet;
using UnitsNet.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// Launch-monitor distances such as "Offline Carry" carry the side (" L"/" R") as a suffix after the unit.
/// </summary>
public sealed class FormatConfigLengthTests
{
    [Theory]
    [InlineData(" L", "12.5 yd L")]
    [InlineData(null, "12.5 yd")]
    public void DistanceFormatShowsTheUnitSuffixAfterTheUnit(string? unitSuffix, string expected)
    {
        // The invariant culture keeps the decimal point fixed, so "12.5" is expected whatever the
        // machine's locale.
        var config = new FormatConfigLength(new GeneralSettings())
            .GetDistanceFormatConfig(LengthUnit.Yard, CultureInfo.InvariantCulture, unitSuffix);

        // The suffix " L" brings its own leading space, which is why the expected text is "12.5 yd
        // L" and not "12.5 ydL".
        Assert.Equal(expected, config.FormatValue(Length.FromYards(12.5), true));
    }

    [Theory]
    [InlineData(UnitSystemType.Metric, MassUnit.Kilogram)]
    [InlineData(UnitSystemType.Us, MassUnit.Pound)]
    public void MassUnitFollowsTheUnitSystem(UnitSystemType units, MassUnit expected)
    {
        // GetMassUnit is called as an extension on the enum; only Metric and Us are checked here.
        Assert.Equal(expected, units.GetMassUnit());
    }
}
