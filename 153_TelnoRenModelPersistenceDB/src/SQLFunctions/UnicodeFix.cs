using System.Data.SQLite;
using Castle.ActiveRecord;
using System;

namespace TelnoRen.Model.Persistence.DB.SQLFunctions
{
	/// <summary>
	/// Support for unicode string sorting.
	/// </summary>
	[SQLiteFunction(Name = "unicodelower", FuncType = FunctionType.Scalar, Arguments = 1)]
	public class UnicodeFix : SQLiteFunction
	{

		/// <summary>
		/// Verify type and call ToLower().
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public override object Invoke(object[] args)
		{
			object arg = args[0];
			// Nulls and non-strings are returned unchanged, so they keep their default order.
			if (arg == null || args[0].GetType() != typeof (string))
			{
                // Protect from non-strings or nulls.
				// The default sorting should be just fine, just no unicode.
				return arg;
			}
			// Uses the current culture's lowercase rules, so the sort order can change with the
			// machine's culture setting.
			return ((string)arg).ToLower();
		}
	}
}
