// Stand-in for KineticCore (the force-plate vendor's analysis SDK): the analysis model factory that
// the SDK hands out. No member is called yet by the parts built so far.
namespace KineticCore.Models
{
    public interface IAnalysisModelFactory
    {
    }
}
