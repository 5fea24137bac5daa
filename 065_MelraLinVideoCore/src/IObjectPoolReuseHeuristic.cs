/*
 * Decides whether a pooled object can be reused for a given parameter.
 */
namespace MelraLin.Video.Core
{
	public interface IObjectPoolReuseHeuristic<in TObject, in TParam>
	{
		bool CanReuse(TObject obj, TParam param);
	}
}
