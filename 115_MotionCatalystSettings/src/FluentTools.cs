using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MotionCatalyst.Settings
{

	/// <summary>
	/// Turns getter expressions into setter delegates and caches them by the type of the lambda
	/// parameter plus the ordered members reached from it.
	/// </summary>
	public static class FluentTools
	{
		/// <summary>
		/// Represents a strongly typed cache key for compiled setter delegates.
		/// </summary>
		public readonly struct SetterKey : IEquatable<SetterKey>
		{
			/// <summary>
			/// Gets the type of the root model.
			/// </summary>
			public readonly Type ModelType;

			/// <summary>
			/// Gets the ordered member access chain starting from the root model.
			/// </summary>
			/// <remarks>
			/// Inclusion of this value prevents collisions between structurally similar
			/// expressions belonging to different member paths.
			/// For example:
			/// m => m.Iteration.Value
			/// m => m.TrialNumber.Value
			/// </remarks>
			public readonly IReadOnlyList<MemberInfo> MemberPath;


			/// <summary>
			/// Initializes a new structural setter cache key.
			/// </summary>
			/// <param name="modelType">Root model type.</param>
			/// <param name="memberPath">Ordered member access chain.</param>
			public SetterKey(Type modelType, IReadOnlyList<MemberInfo> memberPath)
			{
				// A null type or path would make Equals and GetHashCode throw later, so both are
				// rejected here at construction.
				ModelType = modelType ?? throw new ArgumentNullException(nameof(modelType));
				MemberPath = memberPath ?? throw new ArgumentNullException(nameof(memberPath));
			}

			/// <summary>
			/// Determines structural equality.
			/// </summary>
			public bool Equals(SetterKey other)
			{
				// The Count check is a cheap early exit; SequenceEqual alone would also catch a
				// length difference.
				return ModelType == other.ModelType
					&& MemberPath.Count == other.MemberPath.Count
					&& MemberPath.SequenceEqual(other.MemberPath);
			}

			/// <summary>
			/// Determines structural equality.
			/// </summary>
			public override bool Equals(object? obj)
			{
				// Boxed keys and objects of any other type fall through to false rather than
				// throwing.
				return obj is SetterKey other
					&& Equals(other);
			}

			/// <summary>
			/// Computes a structural hash incorporating
			/// model type and member path.
			/// </summary>
			public override int GetHashCode()
			{
				// Folds each member into the type's hash, multiplying by 397 before each XOR so
				// that order matters: A then B and B then A usually hash differently.
				return MemberPath
					.Aggregate(
						ModelType.GetHashCode(),
						(current, member)
							=> current * 397 ^ member.GetHashCode());
			}
		}


		/// <summary>
		/// Shared by all callers and threads; entries stay until ClearCache is called.
		/// </summary>
		private static readonly ConcurrentDictionary<SetterKey, Delegate> CompiledSetterCache = new();


		/// <summary>
		/// Produces an <see cref="Action{T1, T2}"/> from a getter
		/// <see langword="lambda"/> which accepts the same inputs
		/// and types, which when evaluated will set the corresponding
		/// property or field.
		/// </summary>
		/// <typeparam name="T">The input parameter type
		/// for both the getter and setter.</typeparam>
		/// <typeparam name="TValue">The value of the resulting property
		/// or field.</typeparam>
		/// <param name="getter"><see cref="Expression{TDelegate}"/> which
		/// given an instance returns the property
		/// or field value.</param>
		/// <returns><see cref="Action{T1, T2}"/> which will set
		/// the property or field value.</returns>
		/// <remarks>This implementation caches the compiled setter delegate
		/// by the <b>structural identity</b> of the supplied getter expression.
		/// 
		/// Subsequent invocations with structurally equivalent expressions reuse
		/// the compiled delegate instead of performing repeated runtime expression compilation.
		/// 
		/// Example:
		/// 
		/// m => m.Iteration.Value
		/// 
		/// Generates:
		/// 
		/// (model, value) => model.Iteration.Value = value</remarks>
		/// <example>This sample shows how to use the <see cref="GetterToSetter{T,TValue}"/> 
		/// method to swap from a getter lambda to a setter lambda.
		/// <code>
		/// Expression&lt;Func&lt;Foo, int&gt;&gt; getIntPropertyExpr =
		///   m => m.IntProperty;
		/// /***************
		///  * m =&gt;
		///  *   return m.IntProperty;
		///  ***************/
		/// 
		/// Expression&lt;Action&lt;Foo, int&gt;&gt; setIntPropertyAction =
		///   getIntPropertyExpr.GetterToSetter();
		/// /***************
		///  * (m, val) =&gt;
		///  *  m.IntProperty = val;
		///  ***************/
		/// </code></example>

		public static Action<T, TValue> GetterToSetter<T, TValue>(
			this Expression<Func<T, TValue>> getter)
		{
			// Caching happens only when the body is a plain chain of member accesses ending at the
			// lambda parameter; a Convert or TypeAs node anywhere in the chain sends it to the
			// uncached path.
			if (TryGetMemberAccessPath(
				getter.Body,
				getter.Parameters[0],
				out var path)
				&& path is not null
				&& path.Count > 0)
			{
				// The key holds typeof(T) but not TValue, so it relies on the member path itself
				// deciding the value type.
				var key = new SetterKey(typeof(T), path);

				// GetOrAdd may run the factory more than once when threads race; only one result
				// is kept, so the extra compile is wasted, not harmful.
				return (Action<T, TValue>)CompiledSetterCache.GetOrAdd(
					key,
					_ => CompileSetterDelegate(getter));
			}

			// Fallback to compiling without caching
			return CompileSetterDelegate(getter);
		}


		/// <summary>
		/// Works for either field or property access, directly on the parameter or through nested
		/// members.
		/// </summary>
		internal static Action<T, TValue> CompileSetterDelegate<T, TValue>(
			Expression<Func<T, TValue>> getter)
		{
			// Removes outer Convert and TypeAs wrappers and finds the last member accessed plus
			// the parameter at the root of the chain.
			GetMemberExpression<T, TValue>(
				getter,
				out var ctxParameterExpression,
				out var instanceExpression,
				out var memberExpression);

			// Direct access on the parameter, as in m => m.X, is handled without building an
			// assignment over the original lambda.
			if (ctxParameterExpression == instanceExpression
				&& memberExpression.Type == typeof(TValue))
			{
				switch (memberExpression.Member.MemberType)
				{
					// Builds (target, value) => target.field = value from fresh parameters, since
					// the original getter's parameter is not needed here.
					case MemberTypes.Field:
						var field = (FieldInfo)memberExpression.Member;
						var target = Expression.Parameter(typeof(T), "target");
						var value = Expression.Parameter(typeof(TValue), "value");

						var fieldSetExpr = Expression.Lambda<Action<T, TValue>>(
							Expression.Assign(Expression.Field(target, field), value),
							target, value);

						return fieldSetExpr.Compile();

					// Binds the public setter directly; GetSetMethod() returns null for a private
					// or missing setter, so those are rejected below.
					case MemberTypes.Property:
						var propertyInfo = (PropertyInfo)memberExpression.Member;
						MethodInfo? setMethod = propertyInfo.GetSetMethod();
						if (setMethod == null)
						{
							throw new ArgumentException(
								$"Unable to get the set method for property");
						}

						// An open delegate over an instance setter takes the target as its first
						// argument, which matches Action<T, TValue>.
						return (Action<T, TValue>)Delegate.CreateDelegate(
							typeof(Action<T, TValue>),
							setMethod);

					// A member access can only be a field or property here; any other kind is
					// rejected.
					default:
						throw new ArgumentOutOfRangeException(
							nameof(memberExpression.Member.MemberType));
				}
			}

			// For nested paths the original member expression is reused as the assignment target,
			// so the original parameter must be one of the new lambda's parameters.
			var inputParameter = Expression.Parameter(typeof(TValue), "val");

			var outputLambda = Expression.Lambda<Action<T, TValue>>(
				Expression.Assign(
					memberExpression,
					memberExpression.Type == typeof(TValue)
						? (Expression)inputParameter
						: Expression.Convert(inputParameter, memberExpression.Type)),
				ctxParameterExpression, inputParameter);

			return outputLambda.Compile();
		}

		/// <summary>
		/// Throws ArgumentException when the body, once unwrapped, is not a member access, or when
		/// the chain contains a node other than member access or a cast.
		/// </summary>
		private static void GetMemberExpression<T, TU>(
			Expression<Func<T, TU>> expression,
			out ParameterExpression parameter,
			out Expression instance,
			out MemberExpression propertyOrField)
		{
			// Casts such as the boxing added for object-returning getters are skipped so the
			// member under them is found.
			var expr = expression.Body;
			while (expr.NodeType == ExpressionType.Convert ||
				expr.NodeType == ExpressionType.TypeAs)
			{
				expr = ((UnaryExpression)expr).Operand;
			}

			// This is the lambda we started with
			if (expr.NodeType == ExpressionType.MemberAccess)
			{
				propertyOrField = (MemberExpression)expr;
				// instance is the expression the final member is read from; it equals the
				// parameter only for single-level access.
				expr = propertyOrField.Expression;
				instance = expr;

				// A null expression means the root is a static member; the loop then stops and
				// parameter comes out null.
				while (expr != null && expr.NodeType != ExpressionType.Parameter)
				{
					switch (expr.NodeType)
					{
						case ExpressionType.MemberAccess:
							expr = ((MemberExpression)expr).Expression;
							break;

						case ExpressionType.Convert:
						case ExpressionType.TypeAs:
							expr = ((UnaryExpression)expr).Operand;
							break;
						default:
							throw new ArgumentException();
					}
				}

				parameter = (expr) as ParameterExpression;
			}
			else
			{
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Returns false when the chain does not end exactly at the given parameter, including when
		/// any cast or method call breaks it.
		/// </summary>
		private static bool TryGetMemberAccessPath(
			Expression expression,
			ParameterExpression parameter,
			out List<MemberInfo>? path)
		{
			path = null;
			Expression? current = expression;

			var members = new List<MemberInfo>();

			// Collects members from the outermost access inward: m.A.B adds B, then A.
			while (current is MemberExpression memberExpression)
			{
				members.Add(memberExpression.Member);
				current = memberExpression.Expression;
			}

			// Ensure the traversal reached the root parameter
			if (current != parameter)
			{
				return false;
			}

			// Traversal was built bottom-up, reverse to top-down order
			members.Reverse();

			path = members;

			return true;
		}


		/// <summary>
		/// Drops every cached setter; later calls compile again on first use.
		/// </summary>
		public static void ClearCache()
		{
			CompiledSetterCache.Clear();
		}


	}
}
