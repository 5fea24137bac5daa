/*
 * Builds LINQ expression trees that read a named member from an expression and compare it with a
 * constant or with another expression. The six comparison helpers only choose an Expression
 * factory method and pass it to BinaryComparison, which aligns the two operand types before
 * calling it. CompareTo instead builds a call to a CompareTo(object) method, giving an int
 * expression that is negative, zero or positive.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Xceed.Wpf.Data
{
  internal static class ExpressionExtensions
  {
    internal static MemberExpression GetMember(this Expression source, string propertyName)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      if (string.IsNullOrEmpty(propertyName))
        throw new ArgumentException("propertyName cannot be null or empty.", "propertyName");

      bool unused;

      // The result is cast to MemberExpression, so a property string that resolves to any other
      // kind of expression throws InvalidCastException.
      return (MemberExpression)ComplexStringHelper.GetExpressionFromString(
        propertyName,
        source.Type,
        source,
        false,
        out unused );
    }

    internal static BinaryExpression GreaterThan(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.GreaterThan );
    }

    internal static BinaryExpression GreaterThanOrEqual(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.GreaterThanOrEqual );
    }

    internal static BinaryExpression LessThan(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.LessThan );
    }

    internal static BinaryExpression LessThanOrEqual(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.LessThanOrEqual );
    }

    internal static BinaryExpression Equal(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.Equal );
    }

    internal static BinaryExpression NotEqual(this Expression source, object value)
    {
      return source.BinaryComparison(
        value,
        Expression.NotEqual );
    }

    /// <summary>
    /// The factory methods need operands of matching types, so either the constant or the source is
    /// converted; Expression.Convert throws InvalidOperationException when no conversion between
    /// the two types exists.
    /// </summary>
    internal static BinaryExpression BinaryComparison(this Expression source, object value, Func<Expression, Expression, BinaryExpression> compareFunction)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      if (compareFunction == null)
        throw new ArgumentNullException("compareFunction");

      // The constant takes the runtime type of value, or object when value is null.
      Expression constant = Expression.Constant(value);

      Type operand1Type = source.Type;
      Type operand2Type = constant.Type;

      if (operand1Type == operand2Type)
        return compareFunction(source, constant);

      // A null constant is typed object, so it is retyped to the source type when the source
      // accepts null. Otherwise the source is lifted, for example int to int?, so it can be
      // compared with null.
      if (value == null)
      {
        if (DataUtils.IsNullableType(operand1Type) || !operand1Type.IsValueType)
          return compareFunction(source, Expression.Constant(null, operand1Type));

        // For example, an int source compared with null becomes Convert(source, int?) compared
        // with a null constant typed int?.
        Type nullableOperand1Type = typeof(Nullable<>).MakeGenericType(operand1Type);
        return compareFunction(Expression.Convert(source, nullableOperand1Type), Expression.Constant(null, nullableOperand1Type));
      }

      // For example, an object source compared with 5 becomes Convert(source, int), which unboxes
      // when the tree runs, while an int? source compared with 5 takes the else branch and becomes
      // source compared with Convert(5, int?).
      if (operand1Type == typeof(object))
      {
        // If the property type is "object", cast the property to the type of the constant argument.
        return compareFunction(Expression.Convert(source, operand2Type), constant);
      }
      else
      {
        // Otherwise try to cast the constant argument to the type of
        // property that is being evaluated.
        return compareFunction(source, Expression.Convert(constant, operand1Type));
      }
    }

    internal static Expression CompareTo(this Expression source, object value)
    {
      return source.CompareTo(Expression.Constant(value));
    }

    internal static Expression CompareTo(this Expression source, Expression value)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      if (value == null)
        throw new ArgumentNullException("value");

      Type valueType = source.Type;

      Expression convertedArgument = value;

      // The argument is boxed to object because the method looked up takes a single object
      // parameter.
      if (convertedArgument.Type != typeof(object))
      {
        convertedArgument = Expression.Convert(value, typeof(object));
      }

      // Type.GetMethod finds only public methods, so a type whose CompareTo(object) is an explicit
      // interface implementation, or that has none, falls back to IComparable.CompareTo.
      MethodInfo compareToMethod = valueType.GetMethod("CompareTo", new Type[] { typeof(object) });

      if (compareToMethod == null)
      {
        Type typeOfIComparable = typeof(IComparable);

        compareToMethod = typeOfIComparable.GetMethod("CompareTo", new Type[] { typeof(object) });

        // Source types not assignable to IComparable are converted to it so that the interface
        // method can be called on them.
        if (!typeOfIComparable.IsAssignableFrom(valueType))
        {
          source = Expression.Convert(source, typeOfIComparable);
        }
      }

      return Expression.Call(source, compareToMethod, convertedArgument);
    }
  }
}
