namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function that can be broken down into smaller calculation units.
	/// </summary>
	/// <remarks>
	/// Cumulative statistics functions are functions that can be calculated on the result of other instances of the same statistics function (child statistics functions) as opposed to being calculated on the data directly.
	/// </remarks>
	public abstract class CumulativeStatFunction : StatFunction
	{
		/// <summary>
		/// Accumulates a child result.
		/// </summary>
		/// <param name="childResult">The result from a child statistics function.</param>
		internal protected abstract void AccumulateChildResult( StatResult childResult );

		/// <summary>
		/// Initializes a new instance of <see cref="CumulativeStatFunction"/>.
		/// </summary>
		/// <remarks>
		/// This constructor is only used to support <see cref="StatFunction"/>s created in XAML.
		/// </remarks>
		protected CumulativeStatFunction()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="CumulativeStatFunction"/>.
		/// </summary>
		/// <param name="resultPropertyName">The name of the property on which to store the result.</param>
		/// <param name="sourcePropertyName">The source property on which to calculate.</param>
		protected CumulativeStatFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{
		}
	}
}
