namespace MotionCatalyst.Settings.Gui
{
    public enum ViewAnglesEnum
    {
        /// <summary>
        /// Value 0 is the default.
        /// </summary>
        None, //Cannot have no angles on screens, but may wish to support it?
        Single, //Full screen single angle
        Dual, //Comparing two angles etc
        Triple,
        Quadruple,
        // The face-on camera angle alone: default of a video view with no binding.
        FaceOn = 5
    }
}
