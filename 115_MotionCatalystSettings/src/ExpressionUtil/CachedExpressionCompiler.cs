/*
 * Turns lambdas of the form model => value into delegates, and reuses delegates compiled earlier
 * where it can. The static entry point forwards to one shared ExpressionCompilerCache, which keeps
 * one InstanceCompiler per (model, value) type pair. Each compiler tries a fixed series of
 * shortcuts in order: identity lambda, constant body, member path from the parameter, static
 * member, then a structural fingerprint of the body. When none applies, it compiles the expression
 * directly. The static Compiler<TIn, TOut> class runs the same series over static dictionaries,
 * and also supplies the member-path walk and closure check that the instance compilers borrow.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MotionCatalyst.Settings.ExpressionUtil
{
    /// <summary>
    /// Static front end whose calls all go to a single cache object.
    /// </summary>
    internal static class CachedExpressionCompiler
    {
        /// <summary>
        /// Process-wide cache behind Process and ClearCache, so every caller of this static class
        /// shares the same compiled delegates.
        /// </summary>
        private static readonly ExpressionCompilerCache _defaultCache = new ExpressionCompilerCache();

        /// <summary>
        /// Returns a delegate for the lambda, either freshly compiled or taken from the default
        /// cache, so equivalent lambdas can get back the same delegate instance.
        /// </summary>
        public static Func<TModel, TValue> Process<TModel, TValue>(
            Expression<Func<TModel, TValue>> lambdaExpression)
        {
            return _defaultCache.Process(lambdaExpression);
        }

        /// <summary>
        /// Empties the cached delegates for one (TModel, TValue) pair in the default cache, and
        /// other type pairs keep theirs.
        /// </summary>
        public static void ClearCache<TModel, TValue>()
        {
            _defaultCache.ClearCache<TModel, TValue>();
        }

        /// <summary>
        /// Shared by both compilers; it does not depend on their type arguments.
        /// </summary>
        internal static bool HasClosureConstant(ExpressionFingerprintChain fp)
        {
            // True when any non-null element is a constant whose own type carries
            // CompilerGeneratedAttribute, such as the object holding captured locals; inherited
            // attributes are not looked at.
            return fp.Elements.Any(e => e != null && e.NodeType == ExpressionType.Constant &&
                e.Type.IsDefined(typeof(CompilerGeneratedAttribute), false));
        }

        /// <summary>
        /// Static twin of InstanceCompiler that runs the same shortcut series, but its dictionaries
        /// exist once per closed generic type for the whole process rather than per cache object.
        /// </summary>
        internal static class Compiler<TIn, TOut>
        {
            /// <summary>
            /// Built and compiled only on first use, then handed out for every m =&gt; m lambda;
            /// Lazy makes that first creation thread-safe in its default mode.
            /// </summary>
            private static readonly Lazy<Func<TIn, TOut>> IdentityFunc = new Lazy<Func<TIn, TOut>>(() =>
            {
                var param = Expression.Parameter(typeof(TIn), "model");
                var expr = Expression.Lambda<Func<TIn, TOut>>(param, param);
                return expr.Compile();
            });

            /// <summary>
            /// Keyed by the accessed static member alone, so two lambdas reading the same static
            /// field or property share one delegate.
            /// </summary>
            private static readonly ConcurrentDictionary<MemberInfo, Func<TIn, TOut>> SimpleMemberAccessDict = new();
            private static readonly ConcurrentDictionary<MemberInfo, Func<object, TOut>> ConstMemberAccessDict = new();
            /// <summary>
            /// Keyed by model type, value type and member path, so m =&gt; m.A.B written in two
            /// places maps to one delegate.
            /// </summary>
            private static readonly ConcurrentDictionary<NestedMemberAccessKey, Func<TIn, TOut>> NestedMemberAccessDict = new();

            /// <summary>
            /// One compiled hoisted delegate per fingerprint chain, called with the model plus a
            /// list of constant values.
            /// </summary>
            private static readonly ConcurrentDictionary<ExpressionFingerprintChain, Hoisted<TIn, TOut>> FingerprintedCache = new();
            /// <summary>
            /// One wrapper per (fingerprint chain, constant values) pair, each binding a single
            /// constant list to the shared hoisted delegate.
            /// </summary>
            private static readonly ConcurrentDictionary<(ExpressionFingerprintChain, RuntimeConstantsKey), Func<TIn, TOut>> WrapperCache = new();

            public static Func<TIn, TOut> Compile(Expression<Func<TIn, TOut>> expr)
            {
                // The cheap checks on the body shape run first, and each returns null to pass the
                // lambda on. CompileSlow always compiles, so the chain always yields a delegate.
                // The member-path step runs before the static check; a static member has no
                // parameter at its root, so it falls through that step.
                return CompileFromIdentityFunc(expr)
                    ?? CompileFromConstLookup(expr)
                    ?? CompileFromInstanceMemberAccess(expr)
                    ?? CompileFromStaticMemberAccess(expr)
                    ?? CompileFromFingerprint(expr)
                    ?? CompileSlow(expr);
            }

            private static Func<TIn, TOut> CompileFromConstLookup(Expression<Func<TIn, TOut>> expr)
            {
                // Example: m => 5 gives a delegate that ignores the model and returns 5; nothing
                // is cached, and the delegate is rebuilt on each call.
                if (expr.Body is ConstantExpression constExpr)
                {
                    var value = constExpr.Value;
                    // Unboxing null into a non-nullable value type would throw inside the
                    // delegate, so that case is left to the later steps instead.
                    if (value is null && default(TOut) is not null) return null;
                    return _ => (TOut)value;
                }
                return null;
            }

            private static Func<TIn, TOut> CompileFromIdentityFunc(Expression<Func<TIn, TOut>> expr)
            {
                // Matches only when the body is the very parameter object, as in m => m; a body
                // wrapped in a Convert is a different node and falls through.
                if (ReferenceEquals(expr.Body, expr.Parameters[0]))
                {
                    return IdentityFunc.Value;
                }
                return null;
            }

            private static Func<TIn, TOut> CompileFromInstanceMemberAccess(Expression<Func<TIn, TOut>> expr)
            {
                var body = expr.Body;
                // A single plain Convert wrapper is peeled off, so m => (object)m.A
                // keys on the same member path as m.A.
                if (body is UnaryExpression unary &&
                    unary.NodeType == ExpressionType.Convert)
                {
                    body = unary.Operand;
                }

                // The path must end at this lambda's own parameter, so a chain rooted at a
                // captured variable or a static member fails the walk and moves on. The delegate
                // stored is compiled from the first lambda seen with the key, and later lambdas
                // with the same path reuse it.
                if (body is MemberExpression &&
                    TryGetMemberAccessPath(body, expr.Parameters[0], out var path) &&
                    path.Count > 0)
                {
                    var key = new NestedMemberAccessKey(typeof(TIn), typeof(TOut), path);
                    return NestedMemberAccessDict.GetOrAdd(key, _ => expr.Compile());
                }
                return null;
            }

            private static Func<TIn, TOut> CompileFromFingerprint(Expression<Func<TIn, TOut>> expr)
            {
                // Hoist constants so MemberInit bodies differing only in literal values can share one compiled delegate.
                var (hoistedExpr, runtimeConstants) = HoistingExpressionVisitor<TIn, TOut>.Hoist(expr);

                // The chain is taken from the original body, not the hoisted one, with true as the
                // second argument. A null chain sends the lambda on to CompileSlow.
                var fp = FingerprintingExpressionVisitor.GetFingerprintChain(expr.Body, true, out var parameters);
                // A tree that holds a closure is built anew with each call, so it gets new keys
                // every time; it is compiled the slow way and nothing of it is kept.
                if (fp != null && !HasClosureConstant(fp))
                {
                    // Compiled only for the first lambda with this chain; later lambdas with an
                    // equal chain reuse it, and their own hoisted tree goes unused.
                    var hoistedDelegate = FingerprintedCache.GetOrAdd(fp, _ => hoistedExpr.Compile());
                    // The constant list is copied into the key, so the same chain with different
                    // constant values gets its own wrapper, while equal values share one.
                    var key = (fp, new RuntimeConstantsKey(runtimeConstants));
                    return WrapperCache.GetOrAdd(key, _ =>
                    {
                        // The wrapper closes over this call's constant list and passes it as the
                        // second argument on every invocation.
                        var capturedDelegate = hoistedDelegate;
                        var capturedConstants = runtimeConstants;
                        return model => capturedDelegate(model, capturedConstants);
                    });
                }
                return null;
            }

            private static Func<TIn, TOut> CompileFromStaticMemberAccess(Expression<Func<TIn, TOut>> expr)
            {
                // Peels one Convert for the same reason as the member-path step, so m =>
                // (object)SomeType.Field keys on the field.
                var body = expr.Body;
                if (body is UnaryExpression unary &&
                    unary.NodeType == ExpressionType.Convert)
                {
                    body = unary.Operand;
                }

                // Handle static member access (e.g., constants from nested generic types)
                if (body is MemberExpression { Expression: null } staticMember)
                {
                    // Static member access - handle directly without parameter extraction
                    return SimpleMemberAccessDict.GetOrAdd(staticMember.Member, _ => expr.Compile());
                }
                return null;
            }

            private static Func<TIn, TOut> CompileSlow(Expression<Func<TIn, TOut>> expr)
            {
                // Last resort: it compiles on every call and caches nothing.
                return expr.Compile();
            }

            public static void ClearCache()
            {
                // Forwards to CachedExpressionCompiler.ClearCache, which acts on the default
                // cache's compiler for this type pair.
                CachedExpressionCompiler.ClearCache<TIn, TOut>();
            }

            internal static bool TryGetMemberAccessPath(Expression expression, ParameterExpression parameter, out List<MemberInfo> path)
            {
                // path stays null on failure, and callers read it only after a true result.
                path = null;
                var current = expression;
                var reversed = new List<MemberInfo>();

                // Walks from the outermost member inward: for m.Address.City it collects City,
                // then Address, and stops at m.
                while (current is MemberExpression memberExpression)
                {
                    reversed.Add(memberExpression.Member);
                    current = memberExpression.Expression;
                }

                // Rejects chains rooted anywhere else, such as a constant or the null root of a
                // static member. A bare parameter with no member access passes with an empty list,
                // which callers then reject through the Count check.
                if (!ReferenceEquals(current, parameter))
                {
                    return false;
                }

                // Turned into root-first order, so the example yields [Address, City].
                reversed.Reverse();
                path = reversed;
                return true;
            }

        }
    }

    /// <summary>
    /// Value-equality key over a snapshot of hoisted constant values, paired with a fingerprint
    /// chain in the wrapper caches.
    /// </summary>
    internal readonly struct RuntimeConstantsKey : IEquatable<RuntimeConstantsKey>
    {
        private readonly ReadOnlyMemory<object> _values;

        public RuntimeConstantsKey(List<object> list)
        {
            // Copies the list into a new array, so later changes to the list do not alter the key;
            // null and empty lists both become Empty and compare equal.
            _values = list == null || list.Count == 0 ? ReadOnlyMemory<object>.Empty : list.ToArray();
        }

        public bool Equals(RuntimeConstantsKey other)
        {
            // Lengths must match, and each element is compared position by position with its own
            // Equals.
            return _values.Span.SequenceEqual(other._values.Span);
        }

        public override bool Equals(object obj)
        {
            return obj is RuntimeConstantsKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines every element in order, so equal sequences hash alike, which keeps the hash
            // consistent with Equals.
            var hash = new HashCode();
            foreach (var item in _values.Span)
            {
                hash.Add(item);
            }
            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// Expression compiler cache that uses per-type-pair instances instead of static generic members.
    /// </summary>
    public sealed class ExpressionCompilerCache : IExpressionCompilerCache
    {
        /// <summary>
        /// Values are typed as object because each pair needs a differently closed
        /// InstanceCompiler. Only Process adds entries, so the casts on read match.
        /// </summary>
        private readonly ConcurrentDictionary<(Type TModel, Type TValue), object> _compilerInstances = new();

        public Func<TModel, TValue> Process<TModel, TValue>(Expression<Func<TModel, TValue>> lambdaExpression)
        {
            var key = (typeof(TModel), typeof(TValue));
            
            // Under contention GetOrAdd may run the factory more than once, but only one compiler
            // is stored and returned to all callers.
            var compiler = (InstanceCompiler<TModel, TValue>)_compilerInstances.GetOrAdd(key, _ =>
            {
                return new InstanceCompiler<TModel, TValue>();
            });
            
            return compiler.Compile(lambdaExpression);
        }

        public void ClearCache<TModel, TValue>()
        {
            var key = (typeof(TModel), typeof(TValue));
            // A pair that was never processed has no compiler and nothing to clear.
            if (_compilerInstances.TryGetValue(key, out var compiler))
            {
                if (compiler is InstanceCompiler<TModel, TValue> typedCompiler)
                {
                    // Clears the compiler's dictionaries but keeps the compiler and its identity
                    // delegate, so later Process calls reuse the same instance.
                    typedCompiler.ClearCache();
                }
            }
        }

        public void ClearAllCaches()
        {
            // Iterates over a snapshot, so pairs added during the loop do not disturb it and are
            // not cleared.
            foreach (var kvp in _compilerInstances.ToList())
            {
                if (kvp.Value is IClearable clearable)
                {
                    clearable.ClearCache();
                }
            }
        }

        /// <summary>
        /// Lets ClearAllCaches reach each compiler without knowing its type arguments.
        /// </summary>
        private interface IClearable
        {
            void ClearCache();
        }

        /// <summary>
        /// Per-cache counterpart of Compiler&lt;TIn, TOut&gt;; its dictionaries belong to this
        /// instance, so separate caches never share compiled delegates.
        /// </summary>
        private sealed class InstanceCompiler<TIn, TOut> : IClearable
        {
            private readonly Lazy<Func<TIn, TOut>> _identityFunc = new Lazy<Func<TIn, TOut>>(() =>
            {
                var param = Expression.Parameter(typeof(TIn), "model");
                var expr = Expression.Lambda<Func<TIn, TOut>>(param, param);
                return expr.Compile();
            });

            private readonly ConcurrentDictionary<MemberInfo, Func<TIn, TOut>> _simpleMemberAccessDict = new();
            private readonly ConcurrentDictionary<MemberInfo, Func<object, TOut>> _constMemberAccessDict = new();
            private readonly ConcurrentDictionary<NestedMemberAccessKey, Func<TIn, TOut>> _nestedMemberAccessDict = new();
            private readonly ConcurrentDictionary<ExpressionFingerprintChain, Hoisted<TIn, TOut>> _fingerprintedCache = new();
            private readonly ConcurrentDictionary<(ExpressionFingerprintChain, RuntimeConstantsKey), Func<TIn, TOut>> _wrapperCache = new();

            public Func<TIn, TOut> Compile(Expression<Func<TIn, TOut>> expr)
            {
                // Same order and fall-through rules as the static compiler's Compile.
                return CompileFromIdentityFunc(expr)
                    ?? CompileFromConstLookup(expr)
                    ?? CompileFromInstanceMemberAccess(expr)
                    ?? CompileFromStaticMemberAccess(expr)
                    ?? CompileFromFingerprint(expr)
                    ?? CompileSlow(expr);
            }

            /// <summary>
            /// Delegates already handed out keep working after this; only later lookups compile
            /// again.
            /// </summary>
            public void ClearCache()
            {
                _simpleMemberAccessDict.Clear();
                _constMemberAccessDict.Clear();
                _nestedMemberAccessDict.Clear();
                _fingerprintedCache.Clear();
                _wrapperCache.Clear();
            }

            private Func<TIn, TOut> CompileFromConstLookup(Expression<Func<TIn, TOut>> expr)
            {
                if (expr.Body is ConstantExpression constExpr)
                {
                    var value = constExpr.Value;
                    // Same guard as the static version: a null constant for a non-nullable value
                    // type is left to the later steps.
                    if (value is null && default(TOut) is not null) return null;
                    return _ => (TOut)value;
                }
                return null;
            }

            private Func<TIn, TOut> CompileFromIdentityFunc(Expression<Func<TIn, TOut>> expr)
            {
                if (ReferenceEquals(expr.Body, expr.Parameters[0]))
                {
                    return _identityFunc.Value;
                }
                return null;
            }

            private Func<TIn, TOut> CompileFromInstanceMemberAccess(Expression<Func<TIn, TOut>> expr)
            {
                var body = expr.Body;
                if (body is UnaryExpression unary &&
                    unary.NodeType == ExpressionType.Convert)
                {
                    body = unary.Operand;
                }

                // Borrows the static compiler's path walk; only the dictionary that holds the
                // result belongs to this instance.
                if (body is MemberExpression &&
                    CachedExpressionCompiler.Compiler<TIn, TOut>.TryGetMemberAccessPath(body, expr.Parameters[0], out var path) &&
                    path.Count > 0)
                {
                    var key = new NestedMemberAccessKey(typeof(TIn), typeof(TOut), path);
                    return _nestedMemberAccessDict.GetOrAdd(key, _ => expr.Compile());
                }
                return null;
            }

            private Func<TIn, TOut> CompileFromFingerprint(Expression<Func<TIn, TOut>> expr)
            {
                // Hoist constants so MemberInit bodies differing only in literal values can share one compiled delegate.
                var (hoistedExpr, runtimeConstants) = HoistingExpressionVisitor<TIn, TOut>.Hoist(expr);

                var fp = FingerprintingExpressionVisitor.GetFingerprintChain(expr.Body, true, out var parameters);
                // Uses the shared closure check, so a chain holding a closure constant is compiled
                // by CompileSlow and not cached.
                if (fp != null && !CachedExpressionCompiler.HasClosureConstant(fp))
                {
                    var hoistedDelegate = _fingerprintedCache.GetOrAdd(fp, _ => hoistedExpr.Compile());
                    var key = (fp, new RuntimeConstantsKey(runtimeConstants));
                    return _wrapperCache.GetOrAdd(key, _ =>
                    {
                        var capturedDelegate = hoistedDelegate;
                        var capturedConstants = runtimeConstants;
                        return model => capturedDelegate(model, capturedConstants);
                    });
                }
                return null;
            }

            private Func<TIn, TOut> CompileFromStaticMemberAccess(Expression<Func<TIn, TOut>> expr)
            {
                var body = expr.Body;
                if (body is UnaryExpression unary &&
                    unary.NodeType == ExpressionType.Convert)
                {
                    body = unary.Operand;
                }

                // Handle static member access (e.g., constants from nested generic types)
                if (body is MemberExpression { Expression: null } staticMember)
                {
                    // Static member access - handle directly without parameter extraction
                    return _simpleMemberAccessDict.GetOrAdd(staticMember.Member, _ => expr.Compile());
                }
                return null;
            }

            private Func<TIn, TOut> CompileSlow(Expression<Func<TIn, TOut>> expr)
            {
                // Compiles afresh on each call and stores nothing.
                return expr.Compile();
            }
        }
    }
}
