/*
 * Version contract for dual pressure pads that adds separate sensitive-area margins for the left
 * and right pad to the base version members.
 */
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Linq.Expressions;

namespace MelraLin.Collect.Core.PressurePad;

public interface IDualPressurePadVersion : IPressurePadVersion
{
    SIMargins LeftPadSensitiveAreaMargins { get; }
    SIMargins RightPadSensitiveAreaMargins { get; }
}
