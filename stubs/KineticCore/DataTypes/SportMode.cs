// Stand-in for KineticCore: the activity the analysis model is set up for (AnalysisModelFactory.Mode).
namespace KineticCore.DataTypes
{
    public enum SportMode
    {
        Golf,
        Baseball,
        CounterMovementJump,
        SquatJump,
        ISOMETRIC,
        RepeatedHops,
        StaticBalance,
        DynamicBalance,
        UpperBodyPlank,
        PUSH_UPS,
        PlyoPushUp,
    }
}
