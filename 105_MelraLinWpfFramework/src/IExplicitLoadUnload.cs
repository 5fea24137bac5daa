/*
 * Contract with two methods for running load and unload steps on request.
 */
namespace MelraLin.WpfFramework;

public interface IExplicitLoadUnload
{
    void ExplicitLoad();
    void ExplicitUnload();
}
