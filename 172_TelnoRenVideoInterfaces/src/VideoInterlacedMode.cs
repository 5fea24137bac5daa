using TelnoRen.Common.Interfaces;

namespace TelnoRen.Video.Interfaces
{
    public enum VideoInterlacedMode
    {
        /// <summary>
        /// StringValue gives the text shown to the user; the field order marks PAL or NTSC.
        /// </summary>
        [StringValue("No")]
        No,
        [StringValue("Yes, (Field 1 First) (PAL)")]
        YesField1,
        [StringValue("Yes, (Field 2 First) (NTSC)")]
        YesField2,
        /// <summary>
        /// Interlaced input of which only the first field of each frame is kept (the other is
        /// masked); set by the DirectShow playback graph for DV and field-1-first files.
        /// </summary>
        [StringValue("Yes, (First Field Only)")]
        MaskOnlyFields,
        /// <summary>
        /// Interlaced input whose two fields are woven into one frame as they are.
        /// </summary>
        [StringValue("Yes, (Weave Fields)")]
        WeaveFields
    }
}
