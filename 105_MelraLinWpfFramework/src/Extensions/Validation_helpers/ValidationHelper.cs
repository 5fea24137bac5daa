using System;
using System.Linq.Expressions;

namespace MelraLin.WpfFramework.Extensions.Validation_helpers;

/// <summary>
/// Argument checks that throw ArgumentNullException with the parameter's name.
/// </summary>
internal static class ValidationHelper
{
    public static void NotNull<T>([ValidatedNotNull] T obj, string parameterName) where T : class
    {
        if (obj is null)
            throw new ArgumentNullException(parameterName);
    }

    /// <summary>The parameter's name is read from the expression, e.g. () => obj.</summary>
    public static void NotNull<T>([ValidatedNotNull] T obj, Expression<Func<T>> parameterExpression) where T : class
    {
        if (obj is null)
            throw new ArgumentNullException(((MemberExpression)parameterExpression.Body).Member.Name);
    }
}
