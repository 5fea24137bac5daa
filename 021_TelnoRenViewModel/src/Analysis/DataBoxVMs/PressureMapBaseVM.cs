/*
 * Shared base for the pressure map view models. It turns an optional bounds stream and a timeline
 * state stream into the Bounds and PlaybackPosition properties, and exposes the colour snapping
 * settings from GuiSettings. PressureData and InterFrameData are left to derived types. Derived
 * constructors pass their bounds stream up through this constructor, and their Dispose overrides
 * call this Dispose last, after releasing their own helpers.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using System.Linq;
using System.Reactive.Disposables;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public abstract class PressureMapBaseVM : ReactiveObject, IPressureMapVM, IPlateLayoutEntryVM
{
    private readonly GuiSettings _guiSettings;

    private readonly DisposableGroup _cd = new();

    private readonly ObservableAsPropertyHelper<TelnoRen.Utilities.Geometry.RectWithUnits> _boundsProp;
    private readonly ObservableAsPropertyHelper<TimeSpan>? _positionProp;
    
    private bool _isDisposed;

    public abstract PressureVisualHostData? PressureData { get; }
    public abstract PressureDataVisualInterframeData? InterFrameData { get; }

    /// <summary>
    /// Context menu items resulting from external context providers
    /// </summary>
    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());

    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = [];

    /// <summary>
    /// Identifies the actual device, to distinguish between several devices of the same type
    /// </summary>
    public string IdentifierText { get; } = string.Empty;
    public string Label { get; } = "Pressure";
    public Guid[] LayoutDeviceIds { get; } = [];

    protected PressureMapBaseVM(
        GuiSettings guiSettings,
        IObservable<MelraLin.TimeLine.TimeLineState> stateObs,
        IObservable<Optional<RectWithUnits>> boundsObs)
    {
        ArgumentNullException.ThrowIfNull(boundsObs);
        // Empty optionals are dropped, so Bounds keeps its last bounds when the source switches to
        // None, and it holds default(RectWithUnits) until the first value arrives.
        var boundsInSlotsObs = boundsObs.WhereHasValue();
            
        _boundsProp = boundsInSlotsObs.ToProperty(
            this,
            vm => vm.Bounds,
            scheduler: null);

        _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));

        // stateObs may be null; then no helper is created and PlaybackPosition reads as
        // TimeSpan.Zero. On an error the stream logs it and completes instead of faulting, so
        // PlaybackPosition keeps its last position.
        _positionProp = stateObs?.Select(v => v.Pos).Catch<TimeSpan, Exception>(e =>
        {
            Log.VM.Error(e, "Error when getting the playback position");
            return Observable.Empty<TimeSpan>();

        }).ToProperty(
            this,
            vm => vm.PlaybackPosition,
            scheduler: null);
    }
        
    public int ZIndex { get; set; }
    
    public bool IsAssignedDeviceConnected => true;
    public bool IsHighlighted {get;set;}

    /// <summary>
    /// The assignment of the pressure plate to a pressure plate slot.
    /// The <see cref="PlateSlotBaseAssignment.Bounds"/> contains the
    /// true bounds of the pressure plate, in units of measured (at the plate) pressure sensors.
    /// </summary>
    public PlateSlotAssignment SlotAssignment { get; set; }

    /// <summary>
    /// Bounds of the viewbox in world coordinates (same units as SlotLocations)
    /// </summary>
    public RectWithUnits Bounds => _boundsProp.Value;
    public TimeSpan PlaybackPosition => _positionProp?.Value ?? default;

    /// <summary>
    /// Both colour values are read from the settings on every access rather than cached, so a
    /// settings change shows up on the next read.
    /// </summary>
    public int SnapColorLevels => _guiSettings.WeightShiftDataBox.SnapColorLevels;
    public float UseColorSnapping => _guiSettings.WeightShiftDataBox.UseColorSnapping;

    /// <summary>
    /// Repeat calls return at once. The flag is set in finally, so a disposal that throws still
    /// marks the object disposed, and a later call does not retry.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _cd.Dispose();
            _boundsProp.Dispose();
            _positionProp?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
