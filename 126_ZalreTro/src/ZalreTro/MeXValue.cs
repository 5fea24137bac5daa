/*
 * Pairs a double reading with its BrisaVoDataUnits; ToString joins the value and the units with
 * one space.
 */
namespace ZalreTro
{
    /// <summary>
    /// A measured value with its units.
    /// </summary>
    public struct MeXValue
    {
        public MeXValue(double value, BrisaVoDataUnits units)
        {
            Value = value;
            Units = units;
        }

        public double Value { get; set; }

        public BrisaVoDataUnits Units { get; set; }

        public override string ToString()
        {
            return Value + " " + Units;
        }
    }
}
