namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents the statistical method used to calculate the zero-balance baseline from an array of samples.
/// </summary>
public enum BaselineCalculationMethod
{
    /// <summary>
    /// Uses the middle value of the sorted data. This is highly resistant to massive spikes (noise) 
    /// and ensures the mat returns to a true zero state when unloaded.
    /// </summary>
    Median,

    /// <summary>
    /// Uses the average (arithmetic mean) of all values in the same column within a row, including values that are zero.
    /// </summary>
    Mean,

    /// <summary>
    /// Uses the value that falls exactly at the 25th percentile (the boundary of the lightweight floor).
    /// This is highly resistant to both upper noise spikes and dual-activation weighting artifacts.
    /// </summary>
    Percentile25,

    /// <summary>
    /// Uses the value that falls exactly at the 10% mark of the sorted distribution.
    /// </summary>
    Percentile10
}
