// Stand-in for KineticCore: channel selector of the combined-plate queries. X/Y/Z are the older
// names of the force axes (callers use both forms).
namespace KineticCore.AnalysisModel
{
    public enum Axis
    {
        ForceX,
        ForceY,
        ForceZ,
        MomentX,
        MomentY,
        MomentZ,
        X = ForceX,
        Y = ForceY,
        Z = ForceZ,
    }
}
