/*
 * Pins down the static SIUnits helper over SIUnitTypes: converting within one kind of unit,
 * refusing conversion across kinds, grouping compatible units, telling mass from force, and
 * reading unit text back with Parse. Every test calls SIUnits directly and shares no state, so the
 * tests can run in any order. Spellings such as Meters, meter, kg, Mass, SIMass and F are used
 * next to Meter, Kilogram and Newton and must behave as the same unit.
 */
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenCommonUnits
{
    public class SIUnitsTests
    {
        // DataInfo.ConvertTo and the force plate views convert readings with ToUnit.
        [Theory]
        [InlineData(150.0, SIUnitTypes.Centimeter, SIUnitTypes.Meter, 1.5)]
        [InlineData(1.5, SIUnitTypes.Meters, SIUnitTypes.Centimeters, 150.0)]
        [InlineData(1.0, SIUnitTypes.Kilogram, SIUnitTypes.Newtons, 9.80665)]
        [InlineData(9.80665, SIUnitTypes.Newton, SIUnitTypes.kg, 1.0)]
        [InlineData(0.980665, SIUnitTypes.KiloNewton, SIUnitTypes.Mass, 100.0)]
        [InlineData(2.0, SIUnitTypes.KiloNewton, SIUnitTypes.Newton, 2000.0)]
        [InlineData(-3.0, SIUnitTypes.Torque, SIUnitTypes.NewtonMeter, -3.0)]
        [InlineData(42.0, SIUnitTypes.Count, SIUnitTypes.Count, 42.0)]
        public void ToUnit_converts_between_units_of_one_kind(double value, SIUnitTypes from, SIUnitTypes to, double expected)
        {
            // The precision 9 rounds both sides to nine decimals before comparing. Mass and force
            // convert through 9.80665: 1 kg gives 9.80665 N, and 0.980665 kN is 980.665 N, which
            // divided by 9.80665 gives 100 kg. A negative torque passes through unchanged, and
            // Count to Count is the identity.
            Assert.Equal(expected, SIUnits.ToUnit(value, from, to), 9);
        }

        // DataInfo.ConvertTo turns exactly this exception into its null instance.
        [Theory]
        [InlineData(SIUnitTypes.Meter, SIUnitTypes.Kilogram)]
        [InlineData(SIUnitTypes.NewtonMeter, SIUnitTypes.Newton)]
        [InlineData(SIUnitTypes.Unknown, SIUnitTypes.Meter)]
        [InlineData(SIUnitTypes.Meter_Per_Second, SIUnitTypes.Meter)]
        public void ToUnit_between_kinds_throws_InvalidCast(SIUnitTypes from, SIUnitTypes to)
        {
            // Any other exception type would get past DataInfo.ConvertTo. Unknown and a speed are
            // refused just like a length against a mass.
            Assert.Throws<InvalidCastException>(() => SIUnits.ToUnit(1.0, from, to));
        }

        /// <summary>
        /// Force and mass form one group (kN with kg), and length scales form another (cm with
        /// meter). Force and torque do not match, and neither do count and probability.
        /// </summary>
        [Theory]
        [InlineData(SIUnitTypes.KiloNewton, SIUnitTypes.kg, true)]
        [InlineData(SIUnitTypes.Kilograms, SIUnitTypes.Newton, true)]
        [InlineData(SIUnitTypes.NewtonMeter, SIUnitTypes.Torque, true)]
        [InlineData(SIUnitTypes.Centimeter, SIUnitTypes.meter, true)]
        [InlineData(SIUnitTypes.Meter, SIUnitTypes.Kilogram, false)]
        [InlineData(SIUnitTypes.Newton, SIUnitTypes.NewtonMeter, false)]
        [InlineData(SIUnitTypes.Count, SIUnitTypes.Probability, false)]
        public void IsCompatible_groups_lengths_and_weights(SIUnitTypes a, SIUnitTypes b, bool expected)
        {
            Assert.Equal(expected, SIUnits.IsCompatible(a, b));
            // Checking both argument orders makes the relation symmetric.
            Assert.Equal(expected, SIUnits.IsCompatible(b, a));
        }

        // PlatformComputation accepts a reading that is a force or a mass.
        [Theory]
        [InlineData(SIUnitTypes.SIMass, true, false)]
        [InlineData(SIUnitTypes.F, false, true)]
        [InlineData(SIUnitTypes.KiloNewton, false, true)]
        [InlineData(SIUnitTypes.Meter, false, false)]
        public void IsMass_and_IsForce(SIUnitTypes unit, bool isMass, bool isForce)
        {
            Assert.Equal(isMass, SIUnits.IsMass(unit));
            // A unit can be a mass, a force, or neither (Meter), and SIMass is not a force.
            Assert.Equal(isForce, SIUnits.IsForce(unit));
        }

        // ChannelsView and the torque boxes convert through these two.
        [Fact]
        public void ToKilogram_and_ToNewtonmeter_convert_or_refuse()
        {
            // 2 × 9.80665 = 19.6133 N, and dividing by 9.80665 gives 2 kg.
            Assert.Equal(2.0, SIUnits.ToKilogram(2.0 * 9.80665, SIUnitTypes.Newton), 9);
            // There is no precision argument here, so a value already in newton-metres must come
            // back exactly.
            Assert.Equal(12.5, SIUnits.ToNewtonmeter(12.5, SIUnitTypes.NewtonMeter));
            Assert.Throws<InvalidCastException>(() => SIUnits.ToNewtonmeter(1.0, SIUnitTypes.Newton));
        }

        // DataVector writes "value abbreviation" and reads the unit back with Parse; the take
        // exporter writes the enum name and the importers read it back with Parse.
        [Fact]
        public void Parse_reads_back_every_abbreviation_and_enum_name()
        {
            // Enum.GetValues covers every declared member, so a new unit that Parse cannot read
            // from both its abbreviation and its name fails here.
            foreach (SIUnitTypes unit in Enum.GetValues(typeof(SIUnitTypes)))
            {
                Assert.Equal(unit, SIUnits.Parse(SIUnits.GetAbbreviation(unit)));
                Assert.Equal(unit, SIUnits.Parse(unit + ""));
            }
        }

        /// <summary>
        /// Parse ignores case ("KILOGRAMS") and surrounding spaces (" m/s "), and it maps empty
        /// text to Unknown instead of throwing.
        /// </summary>
        [Theory]
        [InlineData("kg", SIUnitTypes.Kilogram)]
        [InlineData("KILOGRAMS", SIUnitTypes.Kilogram)]
        [InlineData("N", SIUnitTypes.Newton)]
        [InlineData("kN", SIUnitTypes.KiloNewton)]
        [InlineData(" m/s ", SIUnitTypes.Meter_Per_Second)]
        [InlineData("cm", SIUnitTypes.Centimeter)]
        [InlineData("", SIUnitTypes.Unknown)]
        public void Parse_reads_abbreviations_and_names(string text, SIUnitTypes expected)
        {
            Assert.Equal(expected, SIUnits.Parse(text));
        }

        [Theory]
        [InlineData("furlong")]
        [InlineData("42")]
        public void Parse_rejects_unknown_text(string text)
        {
            // A bare number is refused as well, so numeric text is not read as an enum value.
            Assert.Throws<FormatException>(() => SIUnits.Parse(text));
        }
    }
}
