using MotionCatalyst.Settings;
using MotionCatalyst.Settings.ExpressionUtil;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnitsNet;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Defines the <see cref="SettingsFileExtensions" />.
	/// </summary>
	public static class SettingsFileExtensions
	{

		/// <summary>
		/// The UpdateAndSaveIfNeeded.
		/// </summary>
		/// <typeparam name="TProperty">The <see cref="TProperty"/>.</typeparam>
		/// <typeparam name="T">The <see cref="T"/>.</typeparam>
		/// <param name="t">The t<see cref="T"/>.</param>
		/// <param name="memberLambda">The memberLambda<see cref="System.Linq.Expressions.Expression{Func{T, TProperty}}"/>.</param>
		/// <param name="newValue">The newValue<see cref="TProperty"/>.</param>
		/// <param name="comparer">The comparer<see cref="IEqualityComparer{TProperty}"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		public static bool UpdateAndSaveIfNeeded<TProperty, T>(
			this T t,
			Expression<Func<T, TProperty>> memberLambda,
			TProperty newValue,
			IEqualityComparer<TProperty> comparer = default)
			where T : ISettingsSaveable<T>
		{
			// Reads the current value first, so an unchanged value costs neither a write nor a
			// save.
			var lookedUpValue = CachedExpressionCompiler.Process(memberLambda).Invoke(t);
			// A null comparer falls back to the default equality for TProperty.
			if ((comparer ?? EqualityComparer<TProperty>.Default).Equals(lookedUpValue, newValue))
			{
				return false;
			}

			// It's safe to actually do an assignment
			memberLambda.GetterToSetter().Invoke(t, newValue);
			// Saves only after the assignment, so the saved state includes the new value; the
			// return value tells callers whether a save happened.
			t.Save();
			return true;
		}
	}
}
