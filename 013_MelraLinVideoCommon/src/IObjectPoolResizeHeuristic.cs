/*
 * Decides whether an object made for one parameter can serve another.
 */
namespace MelraLin.Video.Common;

public interface IObjectPoolResizeHeuristic<TParam> {
    bool CanReuse(TParam a, TParam b);
}
