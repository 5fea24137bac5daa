/*
 * Exposes the force plate layout of an analysis entry as a bound list of plate entries, filled
 * only while the entry has more than one graph. A SourceList feeds both the bound LayoutEntries
 * collection and the snapshot stream. The constructor wires the graph count to that list and
 * rebuilds it on each count change, and all subscriptions go into one group released by Dispose.
 */
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.SensorPlate.Versions;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Settings.Program;
using static TelnoRen.Utilities.DisposableExtensions;
using static TelnoRen.Utilities.ObservableExtensions;
using static System.Reactive.Linq.Observable;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class MultiPlateLayoutVM : ReactiveObject, IMultiPlateLayoutVM
{
    private readonly Ref<IAnalysisEntryGraphBase> _analysisEntry;
    private readonly SourceList<IPlateLayoutEntryVM> _layoutEntriesSource = new();
    private readonly ReadOnlyObservableCollection<IPlateLayoutEntryVM> _layoutEntries;
    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;

    public MultiPlateLayoutVM(Ref<IAnalysisEntryGraphBase> analysisEntry)
    {
        _analysisEntry = analysisEntry;
        // Negated layout rotation in degrees, read once here; a layout rotated 90 gives -90, and
        // with no active layout the value is 0.
        Rotation = -(analysisEntry.Value.ActiveLayout?.Rotation.Value.Degrees ?? 0);
        _layoutEntriesSource.Connect().Bind(out _layoutEntries).Subscribe().AddTo(_cds);
        // The graph collection is taken from the entry at construction, while the layout and plate
        // version inside the lambda are read from the Ref at each count change.
        analysisEntry.Value.Graphs
            .CountChanged
            .Select(count =>
                count > 1
                    ? CreateLayoutEntries(analysisEntry.Value.ActiveLayout, analysisEntry.Value.SensorPlateVersion)
                    : [])
            .SubCatchLog(entries => _layoutEntriesSource.Edit(list =>
            {
                // Clear and add inside one Edit so that subscribers see a single change set
                // instead of an empty list in between.
                list.Clear();
                list.AddRange(entries);
            })).AddTo(_cds);
    }

    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries => _layoutEntries;
    /// <summary>
    /// Each subscriber gets its own connection to the source list and receives a fresh collection
    /// after each change.
    /// </summary>
    public IObservable<IReadOnlyCollection<IPlateLayoutEntryVM>> LayoutEntriesSnapshots =>
        _layoutEntriesSource.Connect().ToCollection();

    public double Rotation { get; }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        // The flag is set first so repeat calls return before disposing the subscriptions and then
        // the source list they observe.
        _isDisposed = true;
        _cds.Dispose();
        _layoutEntriesSource.Dispose();
    }

    private IEnumerable<IPlateLayoutEntryVM> CreateLayoutEntries(DeviceLayoutSetting? layout, ISensorPlateVersion sensorPlateVersion)
    {
        foreach (var plate in layout.ForcePlates)
        {
            yield return new PlateLayoutEntryVM(
                plate.Name,
                plate.GetRectLocalForce(sensorPlateVersion, layout.ForcePlateLayout),
                [plate.LayoutDeviceId]
            );
        }
    }
}
