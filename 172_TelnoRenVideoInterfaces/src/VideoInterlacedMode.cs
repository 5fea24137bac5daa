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
        YesField2
    }
}
