using System.Linq.Expressions;

namespace MotionCatalyst.Settings.ExpressionUtil
{
    /// <summary>
    /// Callers get back a plain Func. Any constants pulled out of the expression are supplied
    /// inside that Func.
    /// </summary>
    public interface IExpressionCompilerCache
    {
        /// <summary>
        /// Compiles an expression with caching support.
        /// Identical expressions (after constant extraction) will reuse cached compiled delegates.
        /// </summary>
        Func<TModel, TValue> Process<TModel, TValue>(Expression<Func<TModel, TValue>> lambdaExpression);

        /// <summary>
        /// Clears cached compiled expressions for a specific type combination.
        /// </summary>
        void ClearCache<TModel, TValue>();

        /// <summary>
        /// Clears all cached compiled expressions.
        /// </summary>
        void ClearAllCaches();
    }
}
