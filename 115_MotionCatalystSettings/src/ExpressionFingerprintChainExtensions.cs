/*
 * Lets a SetterKey or an ExpressionFingerprintChain compile a setter from a getter lambda; both
 * hand only the getter to FluentTools.CompileSetterDelegate, so each call compiles anew, bypassing
 * the GetterToSetter cache.
 */
using System;
using System.Linq.Expressions;
using MotionCatalyst.Settings.ExpressionUtil;

namespace MotionCatalyst.Settings;
internal static class ExpressionFingerprintChainExtensions
{
	internal static System.Action<T, TValue> CompileSetterDelegate<T, TValue>(
		this FluentTools.SetterKey key,
	   Expression<System.Func<T, TValue>> getter)
	{
		return MotionCatalyst.Settings.FluentTools.CompileSetterDelegate<T, TValue>(getter);
	}

	internal static System.Action<T, TValue> CompileSetterDelegate<T, TValue>(
		this ExpressionFingerprintChain key,
	   Expression<System.Func<T, TValue>> getter)
	{
		return MotionCatalyst.Settings.FluentTools.CompileSetterDelegate<T, TValue>(getter);
	}
}
