namespace MelraLin.MotionCatalyst.DomainModel
{
    /// <summary>
    /// Unit system used when formatting results. Imperial is value 0 and so is the default.
    /// </summary>
    public enum UnitSystemType
    {
        Imperial,
        Metric,

        // Other names callers use for Imperial (110 UnitValue/*); ToString may print an alias.
        Us = Imperial,
        English = Imperial,
        Standard = Imperial
    }
}
