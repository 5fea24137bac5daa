/*
 * Extension methods over Option<T> that branch on IsSome or IsNone. Each one either passes the
 * held Value to a delegate or falls back to a default, another Option or a callback. The delegate
 * for the branch not taken is not invoked, so fallbacks given as Func run only when needed, while
 * plain default values are evaluated by the caller up front. Execute and ExecuteIfNone return the
 * same option for chaining, while IfSome and IfNone return nothing.
 */
using static MelraLin.Utils.Maybe.Option;

namespace MelraLin.Utils.Maybe;

public static class OptionExtensions
{
    public static T OrElse<T>(this Option<T> option, T ifNone)
    {
        // Uses the general OrElse with an identity selector, so Some(x) yields x itself.
        return option.OrElse(x => x, ifNone);
    }

    public static T OrElse<T>(this Option<T> option, Func<T> ifNone)
    {
        return option.OrElse(x => x, ifNone);
    }

    public static TK OrElse<T, TK>(this Option<T> option, Func<T, TK> ifSome, TK defaultValue)
    {
        return option.IsSome ? ifSome(option.Value) : defaultValue;
    }

    public static TK OrElse<T, TK>(this Option<T> option, Func<T, TK> ifSome, Func<TK> ifNone)
    {
        return option.IsSome ? ifSome(option.Value) : ifNone();
    }

    public static Option<T> Where<T>(this Option<T> option, Predicate<T> predicate)
    {
        if (option.IsNone) return option;
        // Example: Some(5) with x > 10 gives None, while Some(15) returns the same option
        // unchanged.
        return predicate(option.Value) ? option : (Option<T>)None;
    }

    public static Option<TK> Select<T, TK>(this Option<T> option, Func<T, TK> selector)
    {
        // The selector returns a plain value that is converted to Option<TK>, while SelectOptional
        // returns the selector's Option as is, so no nesting arises.
        return option.IsNone ? None : selector(option.Value);
    }

    public static Option<TK> SelectOptional<T, TK>(this Option<T> option, Func<T, Option<TK>> selector)
    {
        return option.IsNone ? None : selector(option.Value);
    }

    public static Option<T> Execute<T>(this Option<T> option, Action<T> action)
    {
        if (option.IsSome) action(option.Value);
        return option;
    }

    public static Option<T> Execute<T>(this Option<T> option, Action action)
    {
        if (option.IsSome) action();
        return option;
    }

    public static Option<T> ExecuteIfNone<T>(this Option<T> option, Action action)
    {
        if (option.IsNone) action();
        return option;
    }

    public static void IfSome<T>(this Option<T> option, Action<T> action)
    {
        if (option.IsNone) return;
        action(option.Value);
    }

    public static void IfNone<T>(this Option<T> option, Action action)
    {
        if (option.IsSome) return;
        action();
    }

    public static Option<T> Or<T>(this Option<T> option, Func<T> ifNone)
    {
        // ifNone runs only for None, and its result goes through Option.From.
        return !option.IsNone ? option : Option.From(ifNone());
    }

    /// <summary>
    ///     Return <em>fallback</em> if <em>option</em> is <see cref="Option.None" />
    /// </summary>
    public static Option<T> Or<T>(this Option<T> option, Option<T> fallback)
    {
        return !option.IsNone ? option : fallback;
    }

    /// <summary>
    ///     Compute alternative Option if the current one is none.
    /// </summary>
    public static Option<T> Or<T>(this Option<T> option, Func<Option<T>> ifNone)
    {
        return !option.IsNone ? option : ifNone();
    }

    public static void IfSomeOrElse<T>(this Option<T> option, Action<T> ifSome, Action ifNone)
    {
        if (option.IsSome)
            ifSome(option.Value);
        else
            ifNone();
    }

    public static TE IfSomeOrElse<TE, T>(this Option<T> option, Func<T, TE> ifSome, Func<TE> ifNone)
    {
        return option.IsSome ? ifSome(option.Value) : ifNone();
    }

    /// <summary>
    ///     Convert Option to singular-length or empty List.
    /// </summary>
    public static List<T> ToList<T>(this Option<T> option)
    {
        // Example: Some(3) gives [3] and None gives []. Each call builds its own lists, so callers
        // may change the result.
        return option.OrElse<T, List<T>>(value => new List<T> { value }, new List<T>());
    }
}
