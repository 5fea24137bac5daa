namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// The result of a statistics function: its value, or the exception that stopped the
	/// calculation.
	/// </summary>
	public class StatResult
	{
		public StatResult( object value )
			: this( value, false )
		{
		}

		/// <param name="value">The result value.</param>
		/// <param name="isUnloaded">True for a placeholder whose value is not loaded yet.</param>
		internal StatResult( object value, bool isUnloaded )
		{
			this.Value = value;
			this.IsUnloaded = isUnloaded;
		}

		public object Value { get; private set; }

		internal bool IsUnloaded { get; private set; }

		/// <summary>
		/// True when the value was calculated over other items than the ones shown (for example
		/// before a local filter), so it may differ from the exact result.
		/// </summary>
		internal bool IsEstimate { get; set; }

		/// <summary>
		/// The same value, marked as an estimate.
		/// </summary>
		internal StatResult ToEstimate()
		{
			return new StatResult( this.Value, this.IsUnloaded ) { IsEstimate = true };
		}
	}
}
