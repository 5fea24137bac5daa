/*
 * Fluent helpers that add a disposable to a DisposableGroup and return that same instance, either
 * group-first or item-first.
 */
namespace TelnoRen.Utilities;

public static class DisposableExtensions
{
    public static T Add<T>(this DisposableGroup cd, T disposable)
        where T : IDisposable
    {
        cd.Add(disposable);
        return disposable;
    }

    public static T AddTo<T>(this T disposable, DisposableGroup cd)
        where T : IDisposable
    {
        cd.Add(disposable);
        return disposable;
    }
}
