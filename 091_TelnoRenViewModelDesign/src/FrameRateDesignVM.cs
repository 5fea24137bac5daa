/*
 * Fixed frame-rate figures for the designer. The device reports 24.99 fps and 25 fps are received,
 * with 50 frames received and 100 dropped.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class FrameRateDesignVM : ReactiveObject, IFrameRateVM
{
    public int FramesDropped => 100;
    public double? FramesPerSecondDevice => 24.99;
    public double? FramesPerSecondReceived => 25;
    public int         FramesReceived => 50;
    public void Dispose ()
    {

    }
}
