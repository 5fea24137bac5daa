/*
 * Builds a performance tester from a frame rate, a length in seconds and a frame size.
 */
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces;

public interface IVideoEncoderPerformanceTesterFactory
{
    IVideoEncoderPerformanceTester Create(int fps, int seconds, in Size size);
}
