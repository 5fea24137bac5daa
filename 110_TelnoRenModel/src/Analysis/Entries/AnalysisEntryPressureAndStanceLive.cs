/*
 * Supplies the pressure-and-stance data box during live capture. Its inputs are a sensor plate's
 * version and layout, a live centre-of-pressure analysis, a live stance analyser, an optional live
 * pressure view and the sport and activity model. Pressure frames arrive through an event that is
 * turned into a stream and drives the title branding, while data and enablement are always true.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Text;
using static MelraLin.Utils.Extensions.ObservableExtensions;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class
    AnalysisEntryPressureAndStanceLive : AnalysisEntryPressureAndStanceBase, IAnalysisEntryPressureAndStanceLive
{
    public const DataBoxType TypeStatic = DataBoxType.PressureAndStance;

    /// <summary>
    /// This level keeps its own group and flag. Dispose clears them first and then runs the base
    /// Dispose, which releases the base group.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    private bool _isDisposed;

    public AnalysisEntryPressureAndStanceLive(
        ISensorPlateVersionWithDeviceLayout versionWithLayout,
        ICenterOfPressureAnalysisLive centerOfPressureAnalysisLive,
        IStanceAnalyserLive stanceAnalyserLive,
        PressureDataViewLive? pressurePadView,
        ISportActivityModel sportActivityModel
    )
    {
        ArgumentNullException.ThrowIfNull(versionWithLayout);
        ArgumentNullException.ThrowIfNull(centerOfPressureAnalysisLive);
        ArgumentNullException.ThrowIfNull(stanceAnalyserLive);

        SensorPlateVersion = versionWithLayout.Version;
        ActiveLayout = versionWithLayout.DeviceLayout;
        CurrentPhaseStance = stanceAnalyserLive.CurrentPhaseStance;

        // When no pressure view is given, PressurePadView and BrandingTitle stay unassigned.
        if (pressurePadView is not null)
        {
            // Each subscriber attaches its own handler to the event and detaches it on
            // unsubscribe. The leading null gives every subscriber an immediate value, which
            // GetDeviceBranding maps to the default branding until the first frame arrives.
            PressurePadView = Observable.FromEvent<IPressurePadView>(h => pressurePadView.PressureView += h,
                    h => pressurePadView.PressureView -= h)
                .StartWith(default(IPressurePadView)!)
                .ToOptional();

            BrandingTitle = PressurePadView.Select(GetDeviceBranding);
        }

        // Replay(1).RefCount shares one upstream subscription among subscribers and hands the
        // latest value to late subscribers. It drops the upstream subscription once the last
        // subscriber leaves.
        CoPView = centerOfPressureAnalysisLive.CenterOfPressure
            .Replay(1).RefCount();

        ArgumentNullException.ThrowIfNull(sportActivityModel);
        // AsObservable exposes the model's streams without their source type, so callers cannot
        // cast back to the source to push values.
        Sport = sportActivityModel.Sport.AsObservable();
        Activity = sportActivityModel.Activity.AsObservable();

        HasData = Observable.Return(true);
    }

    public override DeviceLayoutSetting ActiveLayout { get; }

    public override IObservable<bool> HasData { get; }
    public override IObservable<Optional<ICenterOfPressureView>> CoPView { get; protected set; }
    public override IObservable<Optional<IPressurePadView>> PressurePadView { get; }
    public override IObservable<SportEnum> Sport { get; }
    public override IObservable<ActivityEnum> Activity { get; }

    public override IObservable<bool> IsEnabled { get; } = Observable.Return(true);

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cd.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override DataBoxType Type => TypeStatic;

    public override ISensorPlateVersion SensorPlateVersion { get; }
    public IObservable<Optional<IStanceSample>> CurrentPhaseStance { get; }
}
