namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Result of PreCovarianceFunction: the averages of X and Y and the count they were taken
	/// over, with the sums so that a parent can merge the results of its groups.
	/// </summary>
	internal class PreCovarianceResult : StatResult
	{
		public PreCovarianceResult( object avgX, object avgY, long count, object sumX, object sumY )
			: base( null )
		{
			this.AvgX = avgX;
			this.AvgY = avgY;
			this.Count = count;
			this.SumX = sumX;
			this.SumY = sumY;
		}

		public object AvgX { get; private set; }
		public object AvgY { get; private set; }
		public long Count { get; private set; }
		public object SumX { get; private set; }
		public object SumY { get; private set; }
	}
}
