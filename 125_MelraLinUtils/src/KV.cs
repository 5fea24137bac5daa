/*
 * Pairs a string key with a string value; FromExpression takes the key from
 * ReflectionExtensions.GetMemberName and the value by running the lambda.
 */
using System;
using System.Linq.Expressions;
using MelraLin.Utils.Extensions;

namespace MelraLin.Utils
{
    public struct KV
    {
        public static KV FromExpression(Expression<Func<string>> arg)
        {
            var name = ReflectionExtensions.GetMemberName(arg);
            // Compiles the expression tree on every call before invoking it.
            var value = arg.Compile().Invoke();

            return new KV(name, value);
        }

        public KV(string variable, string value) : this()
        {
            Key = variable;
            Value = value;
        }

        public string Key { get; private set; }

        public string Value { get; private set; }

    }
}
