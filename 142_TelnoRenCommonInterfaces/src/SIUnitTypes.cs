namespace TelnoRen.Common.Interfaces
{
    /// <summary>
    /// The units a measured value can carry. Each physical unit has one number; the other names
    /// of a unit (Meters, meter, kg, Kilograms, Mass, SIMass, Newtons, F, Torque, ...) are aliases
    /// of that number, so they compare equal and convert alike. The numbers are stored in saved
    /// data, so they must not change.
    /// </summary>
    public enum SIUnitTypes
    {
        Unknown = 0,
        Count = 1,
        Probability = 2,

        Meter = 3,
        Meters = Meter,
        meter = Meter,
        Centimeter = 4,
        Centimeters = Centimeter,

        Meter_Per_Second = 5,

        Kilogram = 6,
        Kilograms = Kilogram,
        kg = Kilogram,
        Mass = Kilogram,
        SIMass = Kilogram,

        Newton = 7,
        Newtons = Newton,
        F = Newton,
        KiloNewton = 8,

        NewtonMeter = 9,
        Torque = NewtonMeter,
    }
}
