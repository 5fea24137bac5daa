namespace TelnoRen.Common.Interfaces
{
    /// <summary>
    /// A plain number together with the unit it is measured in.
    /// </summary>
    public interface ISIValue
    {
        double Value { get; }

        SIUnitTypes Unit { get; }
    }
}
