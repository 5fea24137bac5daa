namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Body segments for centre-of-mass lines. Values are implicit, from HeadNeck = 0 to Foot = 7.
    /// </summary>
    public enum MotionCaptureCenterOfMassBodyLines
    {
        HeadNeck,
        Trunk,
        UpperArm,
        ForeArm,
        Hand,
        Thigh,
        LowerLeg,
        Foot,

        // Names 110 MotionCaptureCenterOfMassModel uses for the same segments (LinksCoMInfo keys).
        StickNeck = HeadNeck,
        StickShoulders = Trunk,
        StickLeftArm = UpperArm,
        StickLeftArmantebrachium = ForeArm,
        StickLeftLeg = Thigh,
        StickLeftShank = LowerLeg,
        StickLeftFoot = Foot,
        /// <summary>Right foot line; LinksCoMInfo has none (Foot holds both feet).</summary>
        StickRightFoot = 8
    }
}
