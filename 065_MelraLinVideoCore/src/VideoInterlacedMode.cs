/*
 * Interlace modes, each with a display label in its StringValue attribute and an explicit value
 * from 0 to 4.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MelraLin.Video.Core;

public enum VideoInterlacedMode
{
    [StringValue("No")]
    No = 0,
    
    [StringValue("Yes, (Field 1 First) (PAL)")]
    YesField1 = 1,
    
    [StringValue("Yes, (Field 2 First) (NTSC)")]
    YesField2 = 2,
    [StringValue("Yes, (Top Field First)")]
    TopFieldFirst = 3,
    [StringValue("Yes, (Bottom Field First)")]
    BottomFieldFirst = 4,
}
