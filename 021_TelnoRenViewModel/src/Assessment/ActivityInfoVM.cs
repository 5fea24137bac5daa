/*
 * Follows the take selected in report mode and turns it into a title, highlighted plate layout
 * rectangles and a cycle of sub-views. Each non-null take goes through HandleTakeOpened, which
 * builds a TakeDataView and rebuilds the SourceList of layout entries, bound to LayoutEntries. It
 * also rebuilds the parallel list of sub-views, then selects the "All" sub-view when one exists.
 * SwitchSubViewCommand moves SelectedSubView round-robin and re-highlights the plates whose label
 * occurs in the sub-view name. Subscriptions collect in _cds and are released by Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Utils;
using TelnoRen.ViewModel.Interfaces.Assessment;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Assessment;

public class ActivityInfoVM : ReactiveObject, IActivityInfoVM
{
    private readonly DebugSettings _debugSettings;
    private readonly DisposableGroup _cds = new();
    private readonly SourceList<IPlateLayoutEntryVM> _layoutEntriesSource = new();
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;
    private readonly List<IAssessmentDataBoxSubViewVM> _availableSubViews = new ();
    private string _activityTitle;

    public ActivityInfoVM(ITestReportModeModel reportModeModel, DebugSettings debugSettings)
    {
        _debugSettings = debugSettings;
        // Null selections are filtered out, so clearing the selection leaves the previous title
        // and layout in place.
        reportModeModel.SelectedTake.Where(s => s != null).Subscribe(HandleTakeOpened).AddTo(_cds);

        _layoutEntriesSource.Connect()
            .Bind(out _layoutEntries)
            .Subscribe()
            .AddTo(_cds);

        SwitchSubViewCommand = ReactiveCommand.Create(UpdateLayoutIcon);
    }

    private void HandleTakeOpened(ITakeWithData take)
    {
        var dataView = new TakeDataView(_debugSettings, take);

        // The title is updated before the force-plate check, so it changes even when the layout
        // below is kept.
        ActivityTitle = GetActivityDescription(take);

        // Without force plates this returns before anything is cleared, so the previous entries,
        // sub-views, selection and rotation stay.
        if (dataView.DeviceLayout?.ForcePlates == null)
            return;

        _layoutEntriesSource.Clear();
        _availableSubViews.Clear();

        var sensorPlateVersion = dataView.SensorPlateVersion;
        foreach (var plate in dataView.DeviceLayout.ForcePlates)
        {
            // Each plate contributes one highlighted entry and one sub-view with the same name
            // that does not highlight all.
            _layoutEntriesSource.Add(
                new PlateLayoutEntryVM(
                    ((DeviceSettings)plate).Name,
                    plate.GetRectLocalForce(sensorPlateVersion, dataView.DeviceLayout.ForcePlateLayout), new Guid[]{((DeviceSettings)plate).LayoutDeviceId},0,null )
                {IsHighlighted = true});
            _availableSubViews.Add(new AssessmentDataBoxSubViewVM(((DeviceSettings)plate).Name, false));
        }
           

        // With two plates A and B and a combined layout L, the sub-views become [A, B, All, L],
        // and the selection below starts at All.
        if (dataView.CombinedForce != null)
        {
            _layoutEntriesSource.Add(
                new PlateLayoutEntryVM(
                    dataView.CombinedForce.LayoutName,
                    dataView.CombinedForce.TotalAreaRect, new Guid[]{dataView.DeviceLayout.DeviceLayoutId},0,null)
                {IsHighlighted = true});
            _availableSubViews.Add(new AssessmentDataBoxSubViewVM("All", true));
            _availableSubViews.Add(new AssessmentDataBoxSubViewVM(dataView.CombinedForce.LayoutName, false));
        }

        // This falls back to the first sub-view, or to null when no sub-views were added.
        SelectedSubView = _availableSubViews.FirstOrDefault(s => s.HighLightAll)??_availableSubViews.FirstOrDefault();
        // Rotation is assigned without raising PropertyChanged.
        Rotation = dataView.DeviceLayout?.Rotation.Value.Degrees??0;
    }

    private string GetActivityDescription(ITakeWithData take)
    {
        // Example: description "Squat", ActivityOrder 2 and a non-None variation give "Squat (2):
        // " followed by the variation's description.
        var description = ActivityDescription.Activities[take.Entity.Activity].Description??"";
        if (take.Entity.ActivityOrder > 0)
        {
            description = $"{description} ({take.Entity.ActivityOrder})";
        }

        if (take.Entity.MovementVariation is not null and not MovementVariationEnum.None)
        {
            description += ": " + take.Entity.MovementVariation?.GetDescription();
        }

        return description;
    }

    private void UpdateLayoutIcon()
    {
        // This guards the modulo below against division by zero.
        if (_availableSubViews.Count == 0)
            return;

        // IndexOf returns -1 when the current selection is not in the list, so index+1 wraps to
        // the first entry; from All (index 2) in [A, B, All, L] the next is L, then A.
        var index = _availableSubViews.IndexOf(SelectedSubView);
        SelectedSubView = _availableSubViews[((index+1) % _availableSubViews.Count)];

        foreach (var plate in LayoutEntries)
        {
            // The match is by substring, so a sub-view name containing a plate's label highlights
            // that plate. A null label becomes empty, which every name contains, so such a plate
            // is always highlighted.
            if (SelectedSubView.Name.Contains(plate.Label??string.Empty) || SelectedSubView.HighLightAll)
            {
                plate.IsHighlighted = true;
            }
            else
            {
                plate.IsHighlighted = false;
            }
        }
    }

    public string ActivityTitle
    {
        get => _activityTitle;
        private set => this.RaiseAndSetIfChanged(ref _activityTitle, value);
    }

    public IAssessmentDataBoxSubViewVM? SelectedSubView
    {
        get => _selectedSubView;
        set => this.RaiseAndSetIfChanged(ref _selectedSubView, value);
    }

    public double Rotation { get; private set; }
    public ICommand SwitchSubViewCommand { get; protected set; }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;
    private IAssessmentDataBoxSubViewVM? _selectedSubView;

    public void Dispose()
    {
        _cds.Dispose();
    }
}
