namespace MotionCatalyst.Settings.Hardware
{
    public enum ForcePlateSimulationMode
    {
        /// <summary>
        /// New members should be appended, so stored values keep their meaning.
        /// </summary>
        NoLoad, //Producing a "no load" signal
        StaticStanding, //Producing a static standing signal
        Random, //Producing a random signal
        SinusoidalAllChannels, //Producing a sinusoidal signal on all channels
        SinusoidalZWithMass, //Producing a sinusoidal signal on Z channel with center of mass effect,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        RandomLegacy = 5,
    }
}
