namespace MelraLin.Collect.Core.ForcePlate {
    /// <summary>
    /// Size class of a plate, independent of SDK generation.
    /// </summary>
    public enum AxioForceBaseModel {
        Unknown = 0,
        Lite = 1,
        Standard = 2,
        XL = 3,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        AxioForceLaunchpadLite = Lite,
        AxioForceLaunchpadXL = XL,
    }
}
