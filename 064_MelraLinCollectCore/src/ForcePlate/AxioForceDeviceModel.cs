namespace MelraLin.Collect.Core.ForcePlate {
    /// <summary>
    /// Device model enum for AxioForce devices.
    /// V1.9 devices use single-digit values (6, 7, 8).
    /// V1.2 devices use values 16+ to avoid collision.
    /// </summary>
    public enum AxioForceDeviceModel {
        Unknown = 0,

        // V1.9 models (legacy, single-digit)
        LaunchPadLite = 6,
        LaunchPad = 7,
        LaunchPadXL = 8,

        // V1.2 models (16+ to avoid collision)
        LaunchPadLiteV12 = 16,
        LaunchPadV12 = 17,
        LaunchPadXLV12 = 18,
    }
}
