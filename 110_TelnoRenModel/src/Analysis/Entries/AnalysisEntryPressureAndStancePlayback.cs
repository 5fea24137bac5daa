/*
 * Builds a playback pressure-and-stance entry by wiring the take's data view, centre-of-pressure
 * analysis, phase-stance playback, bookmarks and timeline streams into read-only properties at
 * construction. Pressure-pad and branding streams exist only when the take has a pressure pad.
 * HasData follows whether a centre-of-pressure view is present, and a subject holds the sensor
 * plate gap pushed in through UpdateSensorPlateGap.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using DynamicData.Kernel;

using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.TimeLine;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;

using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Stance;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryPressureAndStancePlayback : AnalysisEntryPressureAndStanceBase, IAnalysisEntryPressureAndStancePlayback
{
    public new const DataBoxType TypeStatic = DataBoxType.PressureAndStance;
    public new const string TitleStatic = "Pressure and Stance";
    public new const string ShortTitleStatic = "Pressure and Stance";
    public new const DataBoxGroup GroupStatic = DataBoxGroup.Stance;
    public new const string OrientationTitleStatic = "";

    public override DataBoxType Type => TypeStatic;

    /// <summary>
    /// Constant true: this entry is always reported as enabled, whatever its data.
    /// </summary>
    public override IObservable<bool> IsEnabled { get; } = Observable.Return(true);

    public AnalysisEntryPressureAndStancePlayback(
        ViewPort viewPort,
        ITakeDataView takeDataView,
        ICenterOfPressureAnalysis centerOfPressureAnalysis,
        IPhaseStanceAnalysisPlayback phaseStanceAnalysisPlayback,
        IBookmarksModel bookmarksObs,
        IObservable<TimeLineState> playbackState,
        IObservable<TimeSpan> durationObs)
    {
        if (centerOfPressureAnalysis == null) throw new ArgumentNullException(nameof(centerOfPressureAnalysis));
        if (bookmarksObs == null) throw new ArgumentNullException(nameof(bookmarksObs));

        TakeId = takeDataView.TakeId;
        ViewPort = viewPort;
        // The playback state and duration streams are required; a null for either throws, like the
        // two checks above.
        State = playbackState ?? throw new ArgumentNullException(nameof(playbackState));
        Duration = durationObs ?? throw new ArgumentNullException(nameof(durationObs));

        ActiveLayout = takeDataView.DeviceLayout;
        SensorPlateVersion = takeDataView.SensorPlateVersion;

        CoPView = centerOfPressureAnalysis.CenterOfPressure;
        PhaseStanceResults = phaseStanceAnalysisPlayback.PhaseStances;

        Bookmarks = bookmarksObs.Bookmarks;

        // Without a pressure pad, this constructor leaves PressurePadView and BrandingTitle
        // unassigned.
        if (takeDataView.PressurePad != null)
        {
            PressurePadView = Observable.Return(Optional<IPressurePadView>.Create(takeDataView.PressurePad));

            BrandingTitle = PressurePadView.Select(GetDeviceBranding);
        }

        Sport = takeDataView.Sport.AsObservable();
        Activity = takeDataView.Activity.AsObservable();

        // Emits true whenever the current centre-of-pressure value is present and false when it is
        // empty.
        HasData = CoPView
            .Select(v => v.HasValue);
    }

    /// <summary>
    /// Replaces the value held by the sensor plate subject, so current subscribers get the new gap
    /// immediately.
    /// </summary>
    public void UpdateSensorPlateGap(double gap)
    {
        _sensorPlateSubject.OnNext(gap);
    }

    public int TakeId { get; set; }
    public ViewPort ViewPort { get; set; }
    public IObservable<BookmarkList> Bookmarks { get; }
    public IObservable<Optional<IPhaseStanceAnalysisResult>> PhaseStanceResults { get; }
    public IObservable<TimeLineState> State { get; }
    public IObservable<TimeSpan> Duration { get; }
    public override IObservable<Optional<IPressurePadView>> PressurePadView { get; }
    public override DeviceLayoutSetting ActiveLayout { get; }

    /// <summary>
    /// Starts at 1.0, so a subscriber gets a gap value before any call to UpdateSensorPlateGap.
    /// </summary>
    private readonly BehaviorSubject<Optional<double>> _sensorPlateSubject =
        new(1.0);

    public override IObservable<bool> HasData { get; }
    public override ISensorPlateVersion SensorPlateVersion { get; }
    public override IObservable<Optional<ICenterOfPressureView>> CoPView { get; protected set; }
    public override IObservable<SportEnum> Sport { get; }
    public override IObservable<ActivityEnum> Activity { get; }

    /// <summary>
    /// Base resources are released first, then the gap subject.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
        _sensorPlateSubject.Dispose();
    }
}
