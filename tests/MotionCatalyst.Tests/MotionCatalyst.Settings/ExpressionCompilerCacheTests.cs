/*
 * Checks that ExpressionCompilerCache.Process hands back the right delegate for each expression
 * when several share a parameter and overall shape. upper and lower differ only in the called
 * method, plusOne and plusTwo only in the added constant, so each pair must keep its own compiled
 * delegate. The last call repeats upper after the others have been processed and still expects the
 * upper-case result.
 */
using System.Linq.Expressions;
using MotionCatalyst.Settings.ExpressionUtil;
using Xunit;

namespace MotionCatalyst.Tests.Settings
{
    /// <summary>
    /// ExpressionCompilerCache (behind UpdateAndSaveIfNeeded): a cached delegate is only reused for
    /// an expression of the same shape, so two different expressions never share a result.
    /// </summary>
    public sealed class ExpressionCompilerCacheTests
    {
        [Fact]
        public void Expressions_over_one_parameter_that_differ_in_method_or_constant_keep_their_own_delegates()
        {
            var cache = new ExpressionCompilerCache();
            var s = Expression.Parameter(typeof(string), "s");
            var upper = Expression.Lambda<Func<string, string>>(Expression.Call(s, typeof(string).GetMethod(nameof(string.ToUpperInvariant), Type.EmptyTypes)), s);
            var lower = Expression.Lambda<Func<string, string>>(Expression.Call(s, typeof(string).GetMethod(nameof(string.ToLowerInvariant), Type.EmptyTypes)), s);
            var length = Expression.Property(s, nameof(string.Length));
            // Same tree as plusTwo apart from the constant: "abc" has length 3, so the expected
            // results are 4 and 5.
            var plusOne = Expression.Lambda<Func<string, int>>(Expression.Add(length, Expression.Constant(1)), s);
            var plusTwo = Expression.Lambda<Func<string, int>>(Expression.Add(length, Expression.Constant(2)), s);

            Assert.Equal("ABC", cache.Process(upper)("aBc"));
            Assert.Equal("abc", cache.Process(lower)("aBc"));
            Assert.Equal(4, cache.Process(plusOne)("abc"));
            Assert.Equal(5, cache.Process(plusTwo)("abc"));
            Assert.Equal("ABC", cache.Process(upper)("aBc"));
        }
    }
}
