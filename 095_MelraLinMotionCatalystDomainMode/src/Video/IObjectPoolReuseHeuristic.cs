/*
 * Decides whether a pooled object can be reused for a given parameter.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

public interface IObjectPoolReuseHeuristic<in TObject, in TParam>
{
    public bool CanReuse(TObject obj, TParam param);
}
