/*
 * Design-time force plate debug view model built on the device status design class. It generates
 * 100 synthetic force samples and turns the last one into the live frame strings. It also
 * overrides the sample rate and monitor brush set by the base class.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class ForcePlateDebugDesignVM : DeviceStatusDebugViewDesignVM, IForcePlateDebugVM
{
    public ForcePlateDebugDesignVM()
        : base()
    {
        HistoryInterval = TimeSpan.FromSeconds(10);

        var list = new List<ForceSample>();
        // This gives 100 samples spaced 10 ms apart, covering 0 to 990 ms.
        for ( int i = 0; i < 100; i++ )
        {
            var time = TimeSpan.FromMilliseconds(i * 10);
            // The cast to double avoids integer division: i/100*10*2π gives 10 full sine cycles
            // over the 100 samples. For example, i=3 gives 0.6π, whose sine is about 0.95.
            var osc = Math.Sin((double)i / 100 * 10 * 2 * Math.PI);
            // Only Fy and Mz oscillate: Fy ranges over 1 to 3 kgf (2 ± 1) and Mz over 4 to 8 N·m
            // (6 ± 2). The other components stay constant.
            list.Add(new ForceSample(
                UnitsNet.Force.FromKilogramsForce(1),
                UnitsNet.Force.FromKilogramsForce(2 + 1 * osc),
                UnitsNet.Force.FromKilogramsForce(3),
                UnitsNet.Torque.FromNewtonMeters(4),
                UnitsNet.Torque.FromNewtonMeters(5),
                UnitsNet.Torque.FromNewtonMeters(6 + 2 * osc),
                time
                ));
        }

        // The last sample is i=99, at 990 ms, so its time formats as "00.990". Its phase is 19.8π,
        // giving an oscillation of about -0.59 and an Fy of about 1.41 kgf.
        var last = list.Last();
        LiveFrame = new ForceDataFrameV2VM(
           last.Fx.ToString(),
           last.Fy.ToString(),
           last.Fz.ToString(),
           last.Mx.ToString(),
           last.My.ToString(),
           last.Mz.ToString(),
           last.Time.ToString( @"ss\.fff" ) );

        // This overrides the rate of 120 set by the base constructor.
        AverageSamplesPerSecond = 5;

        DataMonitorColorBrush = new System.Windows.Media.BitmapCacheBrush(); // make cache brush not null
    }

    public TimeSpan HistoryInterval { get; set; }

    public System.Windows.Input.ICommand ClearZeroCommand { get; set; }

    public int InvalidateFlag { get; set; }

    public int InvalidateFlagCoP { get; set; }

    public ForceDataFrameV2VM LiveFrame { get; }

    public uint MaxGraphSampleRate { get; set; }

    public System.Windows.Input.ICommand StartCommand { get; set; }

    public System.Windows.Input.ICommand StopCommand { get; set; }

    public System.Windows.Input.ICommand ZeroSetCommand { get; set; }
}
