namespace TelnoRen.Common.Units
{
    /// <summary>
    /// A noise filter over a grid of readings, such as one pressure pad frame.
    /// </summary>
    public interface IFilter2D
    {
        /// <summary>
        /// The filter's settings as a flat array. A setter that gets an invalid array keeps the
        /// old settings, so read it back to see whether it changed.
        /// </summary>
        double[] Parameters { get; set; }

        /// <summary>
        /// Returns a filtered copy; the input is not changed.
        /// </summary>
        int[,] FilterNoise(int[,] data);
    }
}
