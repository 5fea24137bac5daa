/*
 * Supplies the camera-side clock reading to the base timestamp strategy, which also holds the host
 * precision clock. The constructor hands the base a new PointGreyTimestampContext for the camera's
 * interface type, and that context is passed back to every read. IEEE1394 cameras read the cycle
 * time through the library. GigE cameras write one register and then read two 64-bit register
 * pairs. USB cameras read one register and unpack it. The IEEE1394 and USB paths go through the
 * context, which tracks counter wraparound; the GigE result is computed directly.
 */
using System.Timers;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PointGrey;

internal sealed class PointGreyReadTimeFromCameraTimestampStrategy : SimpleCameraSystemTimeOffsetTimestampStrategy<fc2TimeStamp>
{
    #region Fields

    private readonly fc2CameraInfo _cameraInfo;
    private readonly PointGreyContextHandle _pContext;
    private readonly PointGreyGigEContextHandle _pContextGigE;

    #endregion Fields

    #region Constructors

    public PointGreyReadTimeFromCameraTimestampStrategy(IPrecisionClock clock, PointGreyContextHandle pContext, PointGreyGigEContextHandle pContextGigE, fc2CameraInfo cameraInfo) : base(clock, new PointGreyTimestampContext(cameraInfo.interfaceType))
    {
        _pContext = pContext ?? throw new ArgumentNullException(nameof(pContext));
        _pContextGigE = pContextGigE ?? throw new ArgumentNullException(nameof(pContextGigE));
        _cameraInfo = cameraInfo;
    }

    #endregion Constructors

    #region Methods

    protected override unsafe TimeSpan ReadTimeStampFromCamera(ITimestampContext<fc2TimeStamp> pointGreyTimestampContext)
    {
        // Uses the interface type captured at construction, so it always matches the context that
        // was given to the base.
        var interfaceType = _cameraInfo.interfaceType;
        switch (interfaceType)
        {
            case fc2InterfaceType.FC2_INTERFACE_IEEE1394:
                {
                    fc2TimeStamp cycleTimeStamp;
                    PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCycleTime(_pContext, &cycleTimeStamp));
                    return pointGreyTimestampContext.ParseCameraTime(cycleTimeStamp);
                }
            case fc2InterfaceType.FC2_INTERFACE_GIGE:
                {
                    // The write comes before both block reads, and the three steps keep this
                    // order. Any failing call throws before a time is returned.
                    PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2WriteGVCPRegister(_pContextGigE, 0x944, 0x2));

                    uint[] cycleTimeRegValue = new uint[2];
                    fixed (uint* pCycleTimeRegValue = cycleTimeRegValue)
                    {
                        PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2ReadGVCPRegisterBlock(_pContextGigE, 0x948, pCycleTimeRegValue, (uint)cycleTimeRegValue.Length));
                    }
                    // The first word is the high half: the words [1, 5] give 0x1_0000_0005.
                    ulong cycleTimeRegValue64 = (((ulong)cycleTimeRegValue[0]) << 32) + cycleTimeRegValue[1]; // the reg is read as upper 32bit, lower 32bit

                    uint[] tigenTimeFromControllerRegValue = new uint[2];
                    fixed (uint* pTigenTimeFromControllerRegValue = tigenTimeFromControllerRegValue)
                    {
                        PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2ReadGVCPRegisterBlock(_pContextGigE, 0x93C, pTigenTimeFromControllerRegValue, (uint)tigenTimeFromControllerRegValue.Length));
                    }
                    ulong tigenTimeFromControllerRegValue64 = (((ulong)tigenTimeFromControllerRegValue[0]) << 32) + tigenTimeFromControllerRegValue[1]; // gige controller timestamp counter value, raw value

                    // Dividing the controller value by 10000 gives the divisor. With 20000 that is
                    // 2, so a cycle value of 5,000,000 gives 2,500,000, which times 1000 is
                    // 2,500,000,000 ticks, or 250 s. A controller value below 10000 makes the
                    // divisor zero and throws DivideByZeroException.
                    ulong timeStampCounterFrequency = 10000;
                    ulong secsFroTimeStampRegisterValue = tigenTimeFromControllerRegValue64 / timeStampCounterFrequency;
                    return TimeSpan.FromTicks(1000 * (long)(cycleTimeRegValue64 / secsFroTimeStampRegisterValue));
                }
            case fc2InterfaceType.FC2_INTERFACE_USB_2:
            case fc2InterfaceType.FC2_INTERFACE_USB_3:
                {
                    const int TimeStampAddress = 0x1EA8;
                    // A register value of zero is treated as a failed read and throws with the
                    // value attached; any other value is unpacked into seconds, cycle count and
                    // offset.
                    PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2ReadRegister(_pContext, TimeStampAddress, out uint timeStampReg));
                    if (timeStampReg == 0)
                    {
                        throw new VideoExceptionPointGrey("Failed to read timestamp register").AddData(timeStampReg, nameof(timeStampReg));
                    }
                    fc2TimeStamp pFrameTimeStamp = PointGreyUtils.InterpretTimeStamp(timeStampReg);
                    return pointGreyTimestampContext.ParseCameraTime(pFrameTimeStamp);
                }
            default:
                // Any interface type other than IEEE1394, GigE, USB 2 or USB 3 throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion Methods
}
