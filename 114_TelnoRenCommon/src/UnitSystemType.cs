namespace TelnoRen.Common
{
    // IMPORTANT: UnitSystemType Natural Ordering is the UI order
    public enum UnitSystemType
    {
        /// <summary>
        /// Imperial is value 0, so an unset unit system reads as Imperial.
        /// </summary>
        Imperial,
        Metric,
    }
}
