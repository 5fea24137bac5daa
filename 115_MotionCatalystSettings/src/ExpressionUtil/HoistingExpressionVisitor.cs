using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;


namespace MotionCatalyst.Settings.ExpressionUtil
{
    /// <summary>
    /// Rewrites a single-parameter lambda so hoistable constants are read from a list passed at
    /// call time, so bodies that differ only in constant values share one shape.
    /// </summary>
    internal sealed class HoistingExpressionVisitor<TIn, TOut> : ExpressionVisitor
    {
        private readonly ParameterExpression _delegateParameter;
        private readonly List<object> _capturedConstants = new();
        private readonly ParameterExpression _closureParameter = Expression.Parameter(typeof(List<object>), "__capturedConstants");
        private readonly Dictionary<ConstantExpression, ParameterExpression> _constantToParameterMap = new();

        private HoistingExpressionVisitor(Expression<Func<TIn, TOut>> expression)
        {
            // Single throws unless the lambda has exactly one parameter, which matches Func<TIn,
            // TOut>.
            _delegateParameter = expression.Parameters.Single();
        }

        public static (Expression<Hoisted<TIn, TOut>> Expression, List<object> Constants) Hoist(Expression<Func<TIn, TOut>> expression)
        {
            var visitor = new HoistingExpressionVisitor<TIn, TOut>(expression);
            // Visit returns the same body instance when no node was replaced, which the comparison
            // below relies on.
            var body = visitor.Visit(expression.Body);

            // Both branches build the same delegate shape with the closure list as the second
            // parameter, so callers always pass a constants list, even an empty one.
            var hoistedExpression = body != expression.Body
                ? Expression.Lambda<Hoisted<TIn, TOut>>(
                    body,
                    visitor._delegateParameter,
                    visitor._closureParameter)
                : Expression.Lambda<Hoisted<TIn, TOut>>(
                    expression.Body,
                    visitor._delegateParameter,
                    visitor._closureParameter);

            // The list order matches the indexes baked into the body, so it must be passed
            // unchanged when the compiled delegate is invoked.
            return (hoistedExpression, visitor._capturedConstants);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            // Check if we have already mapped this specific ConstantExpression instance
            if (_constantToParameterMap.TryGetValue(node, out _))
            {
                // Reading the slot already filled for this node keeps one list slot per
                // ConstantExpression instance. Equal values held in separate nodes still get
                // separate slots.
                var existingIndex = _capturedConstants.FindIndex(v => ReferenceEquals(v, node.Value));
                return Expression.Convert(Expression.Property(_closureParameter, "Item", Expression.Constant(existingIndex)), node.Type);
            }

            if (IsSafeToHoist(node))
            {
                // Check if this is a compiler-generated closure (display class)
                if (node.Value is not null && IsCompilerGeneratedClosure(node.Value.GetType()))
                {
                    // A closure node stays in the tree as it is. Its field values are added to the
                    // list, but no index in the body points at them.
                    var closureType = node.Value.GetType();
                    
                    // Extract individual fields from the closure
                    var fields = closureType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (var field in fields)
                    {
                        // Skip compiler-generated fields (they're usually named like <>4__this)
                        if (!field.Name.StartsWith("<>", StringComparison.Ordinal))
                        {
                            // Field values are read once, when the expression is rewritten, so
                            // later changes to the captured variables are not reflected in the
                            // list.
                            var fieldValue = field.GetValue(node.Value);
                            _capturedConstants.Add(fieldValue);
                        }
                    }
                    
                    // Return the original constant expression
                    return node;
                }
                
                // Not a closure - hoist normally
                _capturedConstants.Add(node.Value);
                // The index is zero-based. If two constants were added before this one, this value
                // is 2 and the body reads list[2].
                var memberIndexValue = _capturedConstants.Count - 1;

                // Create a unique parameter for this constant instance
                var parameter = Expression.Parameter(node.Type, node.Value?.ToString() ?? "null");
                // The parameter is only recorded in the map. The returned expression reads the
                // list slot directly.
                _constantToParameterMap[node] = parameter;

                // The list holds object, so the read is cast back to the constant's static type.
                // Value-type constants are boxed in the list and unboxed here.
                return Expression.Convert(Expression.Property(_closureParameter, "Item", Expression.Constant(memberIndexValue)), node.Type);
            }

            return node;
        }

        /// <summary>
        /// Checks if a type is a compiler-generated closure (display class).
        /// </summary>
        private static bool IsCompilerGeneratedClosure(Type type)
        {
            // Sealed and non-public are required, and then any of these name patterns is enough.
            if (type == null)
                return false;
                
            // Compiler-generated closures typically have names like:
            // <>c__DisplayClass, <>f__AnonStorey, <>1__DisplayClass, etc.
            // They are sealed, non-public classes
            return type.IsSealed && 
                   !type.IsPublic && 
                   (type.Name.Contains("DisplayClass") || 
                    type.Name.Contains("AnonStorey") ||
                    type.Name.Contains("Closure$") ||
                    type.Name.Contains("<>c__") ||
                    type.Name.StartsWith("<>", StringComparison.Ordinal));
        }

        /// <summary>
        /// Nulls, delegates and IQueryable sources stay inline as constants and take no slot in the
        /// list.
        /// </summary>
        private static bool IsSafeToHoist(ConstantExpression node)
        {
            // Cannot hoist null values
            if (node.Value is null)
                return false;

            // Cannot hoist delegates (lambdas)
            if (node.Value is Delegate)
                return false;

            // Cannot hoist queryables/LINQ sources
            if (node.Value is System.Linq.IQueryable)
                return false;

            return true;
        }
    }
}
