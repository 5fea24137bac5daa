namespace MelraLin.Collect.Core.PressurePad.Versions;

public enum InternalPadLayoutType
{
    /// <summary>
    /// Default value; dual side-by-side layouts must be set explicitly.
    /// </summary>
    SinglePad,

    // This is used by the Meteor4 and Meteor5, which are two Meteor3 balance plates side by side.
    DualSideBySidePads
}
