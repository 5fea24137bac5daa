namespace TelnoRen.Utilities.Sampling.Muxing
{
    /// <summary>
    /// Chooses how Mux handles time slots where some channels have no sample.
    /// </summary>
    public enum MissingFrameMuxStrategy
    {
        Skip,               //exclude frames where some channels lack data
        DuplicatePrevious   //repeat the last frame if some channels are missing in a row
    }
}
