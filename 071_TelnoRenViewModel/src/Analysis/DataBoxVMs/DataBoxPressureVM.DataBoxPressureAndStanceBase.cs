/*
 * Base view model for pressure-and-stance data boxes; derived classes fill LayoutEntriesSource
 * with plate layout entries. The constructor projects that list into LayoutEntries sorted by
 * ZIndex. IsBusy is true while any entry's Bounds is still default. Rotation is derived from the
 * selected perspective subview, the video camera angle and handedness. The title is localized and
 * refreshed when the culture changes, and Dispose detaches that handler and releases the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal abstract class
    DataBoxPressureAndStanceBaseVM
    : BaseDataBoxVM,
        IDataBoxPressureAndStanceVM
{
    private string _title;

    /// <summary>
    /// Layer order for plate entries; LayoutEntries is sorted ascending on these, so lower values
    /// come earlier in the collection.
    /// </summary>
    protected const int ZIndexPlateOverlay = 10;
    protected const int ZIndexPressureMap = 20;
    protected const int ZIndexPlateOutline = 30;
    protected const int ZIndexPhaseStance = 40;
    protected const int ZIndexLeftFootTrace = 50;
    protected const int ZIndexRightFootTrace = 60;
    protected const int ZIndexCenterTrace = 70;
    protected const int ZIndexCopDots = 100;

    /// <summary>
    /// Both LayoutEntries and IsBusy observe this list, so entries added or removed by derived
    /// classes show up in both.
    /// </summary>
    protected readonly SourceList<IPlateLayoutEntryVM> LayoutEntriesSource;

    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;
    private readonly ObservableAsPropertyHelper<bool> _isBusyProp;
    private readonly ObservableAsPropertyHelper<double> _rotationProp;
    private IDataBoxSubViewVM _selectedSubView;

    public abstract IStanceDetailsVM StanceDetails { get; }

    public abstract StanceDetailsDisplayMode StanceDetailsDisplayMode { get; set; }

    public abstract ICommand ChangeStanceDetailsDisplayModeCommand { get; set; }

    public override bool ShowPopupButton { get; set; } = true;

    public override bool EnablePopupButton { get; set; } = true;

    protected DataBoxPressureAndStanceBaseVM(
        Ref<IAnalysisEntryPressureAndStanceBase> analysisEntry,
        IObservable<DataBoxLayout> layoutObs,
        IObservable<CameraAngleEnum> videoViewCameraAngleObs,
        ISchedulers schedulers)
        : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        LayoutEntriesSource = new SourceList<IPlateLayoutEntryVM>();

        // Sort LayoutEntries by ZIndex
        _cds.Add(LayoutEntriesSource.Connect()
            .Sort(SortExpressionComparer<IPlateLayoutEntryVM>.Ascending(vm => vm.ZIndex))
            .Bind(out _layoutEntries)
            .Subscribe());

        // Each change to the list builds a new combined stream over the current entries' Bounds,
        // and Switch drops the previous one, so removed entries no longer count toward IsBusy.
        _isBusyProp = LayoutEntriesSource.Connect()
            .ToCollection()
            .Select(allLayoutEntries => allLayoutEntries
                .Select(x => x.WhenAnyValue(z => z.Bounds))
                .CombineLatest(z => z.Any(x => x.IsDefault())))
            .Switch()
            .ToProperty(this, vm => vm.IsBusy, scheduler: schedulers.UiDispatcher);

        // Only the subject perspective is marked default, so the Single call below finds exactly
        // one match; a second default would make it throw.
        var subViewSubject = new PerspectiveSubView("Subject perspective", isDefaultSelection: true);
        var subViewCamera = new PerspectiveSubView("Camera perspective");
        SubViews = new ReadOnlyObservableCollection<IDataBoxSubViewVM>(
            new ObservableCollection<IDataBoxSubViewVM> { subViewSubject, subViewCamera });
        _selectedSubView = SubViews.Single(v => v.IsDefaultSelection);
        // SelectedSubView must hold a PerspectiveSubView, or this cast fails inside the rotation
        // stream.
        var subViewObs = this.WhenAnyValue(vm => vm.SelectedSubView).Cast<PerspectiveSubView>();

        // Read once from the entry at construction, defaulting to false when the entry has no CoP
        // view.
        var isLeftHanded = analysisEntry.Value.CoPView.SelectOpt(v => v.IsLeftHanded).ValueOr(false);
        double rotationFromLayout = 0;

        var rotationFromSelectedSubView = subViewObs
            .CombineLatest(videoViewCameraAngleObs, isLeftHanded, (subView, cameraAngle, isLeftHanded) =>
            {
                // Subviews are matched by reference. The subject view turns 180 degrees for
                // left-handed data and 0 otherwise.
                if (ReferenceEquals(subView, subViewSubject))
                {
                    return isLeftHanded ? 180 : 0;
                }

                if (ReferenceEquals(subView, subViewCamera))
                {
                    // In the camera view, FrontLeft gives 90 and FrontRight gives 180, while the
                    // other listed angles give 0; any unlisted value throws.
                    return cameraAngle switch
                    {
                        CameraAngleEnum.FrontLeft => 90,
                        CameraAngleEnum.FrontCenter => 0,
                        CameraAngleEnum.FrontRight => 180,
                        CameraAngleEnum.SideLeft => 0,
                        CameraAngleEnum.SideRight => 0,
                        CameraAngleEnum.BackLeft => 0,
                        CameraAngleEnum.BackRight => 0,
                        _ => throw new ArgumentOutOfRangeException(nameof(cameraAngle), cameraAngle, null)
                    };
                }

                return 0;
            });
        // The layout offset is added to the subview rotation, and the result is published on the
        // UI dispatcher. For example, camera view with FrontLeft gives 90 + 0 = 90.
        _rotationProp = rotationFromSelectedSubView
            .Select(rotationFromSelectedSubView => rotationFromSelectedSubView + rotationFromLayout)
            .ToProperty(this, vm => vm.Rotation, scheduler: schedulers.UiDispatcher);

        // Run once here so Name has a value before any culture change is raised.
        UpdateLocalizedStrings();
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object sender, CultureInfo cultureInfo)
    {
        UpdateLocalizedStrings();
    }

    private void UpdateLocalizedStrings()
    {
        _title = Loc.Service.GetString("DataBox.Title.PressureAndStance");
        // Name returns _title, so listeners are told about Name rather than the private field.
        this.RaisePropertyChanged(nameof(Name));
    }

    public virtual ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; }

    public override IDataBoxSubViewVM SelectedSubView
    {
        get => _selectedSubView;
        set => this.RaiseAndSetIfChanged(ref _selectedSubView, value);
    }

    public override bool HasSubViews => false;

    public bool IsBusy => _isBusyProp.Value;

    public double Rotation => _rotationProp.Value;

    public override bool HasHelp => true;

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;

    /// <summary>
    /// The _isDisposed flag makes repeated calls do nothing. base.Dispose sits in finally, so it
    /// still runs if releasing one of the resources above throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Loc.Service.CultureChanged -= OnCultureChanged;
            _rotationProp.Dispose();
            _isBusyProp.Dispose();
            LayoutEntriesSource.Dispose();
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override string Name => _title;

    /// <summary>
    /// Rotation picks its value by instance identity, so Name only labels the subview and
    /// IsDefaultSelection only chooses the initial selection.
    /// </summary>
    public sealed class PerspectiveSubView : IDataBoxSubViewVM
    {
        public PerspectiveSubView(string name, bool isDefaultSelection = false)
        {
            Name = name;
            IsDefaultSelection = isDefaultSelection;
        }

        public string Name { get; }

        public bool IsDefaultSelection { get; }
    }
}
