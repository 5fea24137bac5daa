/*
 * Checks that a calibration with all of its corner clicks already present when the view port VM is
 * built becomes markers at once. The progress list holds one entry with four points, the
 * calibration model asks for four clicks, and status and layout each emit a single value. The
 * immediate schedulers are what let the marker count be read right after the constructor returns.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using Xunit;
using SystemStateEnum = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>The clicked calibration corners of one video view port.</summary>
public sealed class CalibrationViewPortVMTests
{
    [Fact]
    public void A_Completed_Calibration_Present_At_Start_Is_Handled_On_An_Immediate_Scheduler()
    {
        VmTestEnvironment.Init();
        // The progress entry and the VM are given this same identifier: view port A, capture
        // state, face-on angle.
        var id = new DataVisualViewIdentifier { ViewPort = ViewPort.A, State = SystemStateEnum.Capture, CameraAngle = CameraAngleEnum.FaceOn };
        var progress = new SourceList<ViewCalibrationProgress>();
        // Four points, matching the four clicks the model reports as needed.
        progress.Add(new ViewCalibrationProgress { Identifier = id, Points = [new(1, 1), new(2, 1), new(2, 2), new(1, 2)], Origin = new PointF(50, 50) });
        var model = Fake.Of<ICalibrationModel>(("ClicksNeededForCalibration", 4), ("CalibrationProgressViewPortA", progress),
            ("CalibrationStatus", Observable.Return(CalibrationStatusEnum.ManualCalibrationInProgress)));
        // The layout stream emits one null layout.
        var layout = Fake.Of<IActiveSensorPlateLayoutModel>(
            ("SensorPlateVersionWithLayoutLive", Observable.Return<ISensorPlateVersionWithDeviceLayout>(null!).CastToNonBlocking()));

        using var vm = new CalibrationViewPortVM(layout, model, id, Fake.Of<IPlaybackSensorPlateLayoutModel>(), new ImmediateSchedulers());

        // One marker for each of the four clicked points.
        Assert.Equal(4, vm.Markers.Count);
    }
}
