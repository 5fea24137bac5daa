/*
 * Returns the member name from a lambda such as () => item.Name, giving "Name"; any other body
 * kind fails the cast with InvalidCastException.
 */
using System;
using System.Linq.Expressions;

namespace MelraLin.Utils.Extensions
{

    public static class ReflectionExtensions
    {
        public static string GetMemberName<T>(this Expression<Func<T>> memberExpression)
        {
            var expressionBody = (MemberExpression)memberExpression.Body;
            return expressionBody.Member.Name;
        }
    }

}
