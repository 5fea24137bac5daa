namespace MotionCatalyst.Settings.Hardware
{
    public enum PressurePadSimulationMode
    {
        /// <summary>
        /// NoLoad is value 0 and is the default.
        /// </summary>
        NoLoad, //Producing a "no load" signal
        Random, //Producing a random signal
        LeftFootOnly,
        RightFootOnly,
        BothFeet,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        None = NoLoad,
        LeftFoot = LeftFootOnly,
        RightFoot = RightFootOnly,
    }
}
