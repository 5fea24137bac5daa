/*
 * Builds comparable fingerprints of expression nodes so that trees with the same structure can
 * share cache entries. Create records a node's kind and type, plus its member, parameter or
 * constant value depending on the node. It can turn closure objects and reference-typed constants
 * into holes that match any instance. Equals and GetHashCode compare these parts and let members
 * declared on compiler-generated closure classes match by name and kind.
 * ExpressionFingerprintChain holds an ordered list of fingerprints and compares them position by
 * position, which makes it usable as a dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MotionCatalyst.Settings.ExpressionUtil
{
    internal sealed class ExpressionFingerprint : IEquatable<ExpressionFingerprint>
    {
        // Supported node types: Add through TypeIs
        internal static bool IsTypeSupported(ExpressionType nodeType) =>
                    nodeType switch
                    {
                        >= ExpressionType.Add and <= ExpressionType.TypeIs => true,
                        _ => false
                    };

        
        // Common properties present on most expression types
        public ExpressionType NodeType { get; }
        public Type Type { get; }

        // Specific fields for common cases
        public MemberInfo Member { get; } // For MemberExpression
        /// <summary>
        /// Compared by reference in Equals, so only the very same ParameterExpression object
        /// matches.
        /// </summary>
        public ParameterExpression Parameter { get; } // For ParameterExpression

        // Constructor for various expression types
        public ExpressionFingerprint(
            ExpressionType nodeType,
            Type type,
            MemberInfo member = null,
            ParameterExpression parameter = null,
            object constantValue = null,
            bool hasConstantValue = false)
        {
            NodeType = nodeType;
            Type = type;
            Member = member;
            Parameter = parameter;
            // The value counts only when _hasConstantValue is true; a false flag marks a hole that
            // matches any value.
            _constantValue = constantValue;
            _hasConstantValue = hasConstantValue;
        }
        private readonly object _constantValue;
        private readonly bool _hasConstantValue;

        // Factory method to create a fingerprint from an Expression instance
        internal static ExpressionFingerprint Create(Expression expression, bool treatConstantClosureAsEquivalent)
        {
            MemberInfo memberInfo = null;
            ParameterExpression paramExpr = null;

            // Only member access, parameter and constant nodes record extra data. Every other node
            // is fingerprinted by kind and type alone, so all Add nodes of type int look the same
            // here.
            switch (expression.NodeType)
            {
                case ExpressionType.MemberAccess:
                    memberInfo = ((MemberExpression)expression).Member;
                    break;

                case ExpressionType.Parameter:
                    paramExpr = (ParameterExpression)expression;
                    break;

                case ExpressionType.Constant:
                    var constExpr = (ConstantExpression)expression;
                    // With the flag set, constants split three ways: closure objects and other
                    // non-null reference values become holes, non-null value types and strings
                    // keep their value, and null keeps a null value.
                    if (treatConstantClosureAsEquivalent)
                    {
                        // Checked before the value, so a closure object becomes a hole even though
                        // it is non-null.
                        if (IsCompilerGeneratedClosure(expression.Type))
                        {
                            // Closure field — treated as a hole so any closure instance matches
                            return new ExpressionFingerprint(expression.NodeType, expression.Type,
                                constantValue: null, hasConstantValue: false);
                        }

                        // IsPrimitive is a subset of IsValueType, so any non-null struct, any enum
                        // or any string keeps its value; the constants 1 and 2 therefore give
                        // unequal fingerprints.
                        if (constExpr.Value != null && (constExpr.Type.IsPrimitive || constExpr.Type == typeof(string) ||
                            constExpr.Type.IsValueType))
                        {
                            return new ExpressionFingerprint(expression.NodeType, expression.Type, constantValue: constExpr.Value, hasConstantValue: true);
                        }
                        if (constExpr.Value == null)
                        {
                            return new ExpressionFingerprint(expression.NodeType, expression.Type, constantValue: null, hasConstantValue: true);
                        }
                        // Any other non-null reference value, such as a list instance, becomes a
                        // hole, so two trees that differ only in which object they hold compare
                        // equal.
                        return new ExpressionFingerprint(expression.NodeType, expression.Type, constantValue: null, hasConstantValue: false);
                    }
                    else
                    {
                        // Default behavior: treat constants as equal only if their values are equal
                        return new ExpressionFingerprint(expression.NodeType, expression.Type, constantValue: constExpr.Value, hasConstantValue: true);
                    }

                default:
                    break;
            }
            // Member access and parameter nodes arrive here with their member or parameter set,
            // and no constant data is attached on this path.
            return new ExpressionFingerprint(expression.NodeType, expression.Type, memberInfo, paramExpr);

        }


        // Overrides for dictionary key usage
        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same parts that Equals compares, using a multiplier of 31 and wrapping
                // on overflow inside unchecked.
                int hash = 757602046;
                hash = hash * 31 + (int)NodeType;
                if (Type != null)
                    hash = hash * 31 + Type.GetHashCode();

                if (Member != null)
                {
                    hash = hash * 31 + (int)Member.MemberType;
                    hash = hash * 31 + Member.Name.GetHashCode();
                    // The declaring type is left out for closure classes because MemberEquals lets
                    // members of two different closure classes match; hashing it would put such
                    // equal fingerprints in different buckets.
                    if (Member.DeclaringType != null && !IsCompilerGeneratedClosure(Member.DeclaringType))
                        hash = hash * 31 + Member.DeclaringType.GetHashCode();
                }

                if (Parameter != null)
                    hash = hash * 31 + Parameter.GetHashCode();

                // A hole adds nothing, so all holes of a given kind and type hash alike.
                if (_hasConstantValue)
                    hash = hash * 31 + (_constantValue?.GetHashCode() ?? 0);

                return hash;
            }
        }

        public bool Equals(ExpressionFingerprint other)
        {
            // Holes match only holes: a fingerprint carrying a value never equals one without,
            // even when that value is null.
            if (other == null) return false;
            // Compare node type, type, member, parameter, constant flag, and constant value (if present)
            return NodeType == other.NodeType &&
                   Type == other.Type &&
                   MemberEquals(Member, other.Member) &&
                   ReferenceEquals(Parameter, other.Parameter) &&
                   _hasConstantValue == other._hasConstantValue &&
                   (!_hasConstantValue || Equals(_constantValue, other._constantValue));
        }

        public override bool Equals(object obj) => Equals(obj as ExpressionFingerprint);

        // Helper methods for subtype-specific checks
        private static bool MemberEquals(MemberInfo m1, MemberInfo m2)
        {
            // Also covers two null members, as on nodes other than member access.
            if (ReferenceEquals(m1, m2)) return true;
            if (m1 == null || m2 == null) return false;
            // Types (type-test operands) match only when they are the same type.
            if (m1 is Type || m2 is Type) return false;

            // Compare MemberType and Name for basic identity
            if (m1.MemberType != m2.MemberType || m1.Name != m2.Name)
                return false;

            // Allow methods from different compiler-generated closures to match
            if (m1.DeclaringType != m2.DeclaringType)
            {
                // Check if both are from compiler-generated closures (they have names like <>c__DisplayClass, <>c, etc.)
                if (IsCompilerGeneratedClosure(m1.DeclaringType) || IsCompilerGeneratedClosure(m2.DeclaringType))
                {
                    // Both are closures from different captures - allow them to match
                    return IsCompilerGeneratedClosure(m1.DeclaringType) && IsCompilerGeneratedClosure(m2.DeclaringType);
                }
                return false;
            }

            // For methods, check parameter types for overloading
            if (m1 is MethodBase mi1 && m2 is MethodBase mi2)
            {
                // Tells overloads and generic instantiations apart, so Foo<int> versus
                // Foo<string>, or Bar(int) versus Bar(long), count as different members.
                if (mi1.IsGenericMethod != mi2.IsGenericMethod) return false;
                if (mi1.IsGenericMethod && !mi1.GetGenericArguments().SequenceEqual(mi2.GetGenericArguments())) return false;
                var params1 = mi1.GetParameters();
                var params2 = mi2.GetParameters();
                if (params1.Length != params2.Length) return false;
                for (int i = 0; i < params1.Length; i++)
                {
                    if (params1[i].ParameterType != params2[i].ParameterType) return false;
                }
            }
            return true;
        }

        private static bool IsCompilerGeneratedClosure(Type type)
        {
            if (type == null) return false;
            // Compiler-generated closures typically have names starting with <> or containing DisplayClass/AnonStorey
            return type.IsSealed && !type.IsPublic && (
                type.Name.Contains("DisplayClass") ||
                type.Name.Contains("AnonStorey") ||
                type.Name.Contains("Closure$") ||
                type.Name.Contains("<>c__") ||
                type.Name.StartsWith("<>", StringComparison.Ordinal));
        }
    }

    // Ordered sequence of fingerprints describing an expression tree
    internal sealed class ExpressionFingerprintChain : IEquatable<ExpressionFingerprintChain>
    {
        /// <summary>
        /// Order is significant: two chains holding the same fingerprints in a different order are
        /// unequal.
        /// </summary>
        public readonly List<ExpressionFingerprint> Elements = new List<ExpressionFingerprint>();

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 798638451;
                foreach (var element in Elements)
                {
                    // A null element counts as 0, in line with Equals, which treats two nulls at
                    // the same position as equal.
                    hash = hash * 31 + (element != null ? element.GetHashCode() : 0);
                }
                return hash;
            }
        }

        public bool Equals(ExpressionFingerprintChain other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other == null) return false;
            if (Elements.Count != other.Elements.Count) return false;
            for (int i = 0; i < Elements.Count; i++)
            {
                // The static object.Equals handles nulls first and then calls
                // ExpressionFingerprint.Equals(object).
                if (!Equals((object)Elements[i], (object)other.Elements[i]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as ExpressionFingerprintChain);
    }
}
