/*
 * Declares a one-argument SQLite scalar function, unicodelower, that lowercases string values with
 * the culture-aware .NET ToLower.
 */
using System.Data.SQLite;

namespace TelnoRen.Model.Persistence.DB.SQLFunctions
{
	[SQLiteFunction(Name = "unicodelower", Arguments = 1, FuncType = FunctionType.Scalar)]
	public class UnicodeFix : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			// Only values of exact type string are converted, so "ÄRA" becomes "ära"; numbers,
			// blobs and other non-strings come back unchanged.
			if (args[0] != null && args[0].GetType() == typeof(string))
			{
				return ((string)args[0]).ToLower();
			}
			return args[0];
		}
	}
}
