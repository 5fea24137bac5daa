/*
 * Creates and owns the data box slot view models for every viewport, keyed by viewport and index,
 * giving each slot the window-order view model of its viewport. Six slots are exposed as fixed
 * properties, and Get looks up any slot by key. Dispose releases all slots once.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using Autofac;
using Autofac.Features.AttributeFilters;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Analysis;

public sealed class DataBoxesVM : ReactiveObject, IDataBoxesVM
{
    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();
    private readonly Dictionary<(ViewPort, int), DataBoxSlotVM> _dataBoxSlots = new();

    public DataBoxesVM(DataboxBusinessLogic businessLogic,
                       ISchedulers schedulers,
                       ViewModelLifeTimeScope viewModelLifeTimeScope,
                       IAnalysisViewModeModel analysisViewModeModel,
                       [KeyFilter(ViewPort.A)]IVideoViewWindowOrderVM windowOrderA,
                       [KeyFilter(ViewPort.B)]IVideoViewWindowOrderVM windowOrderB)
    {
        // Every ViewPort value enumerated below needs an entry here, or the lookup in the loop
        // throws KeyNotFoundException.
        var windowOrderByViewPort = new Dictionary<ViewPort, IVideoViewWindowOrderVM>
        {
            { ViewPort.A, windowOrderA },
            { ViewPort.B, windowOrderB },
        };

        foreach (var viewPort in Enum.GetValues<ViewPort>())
        {
            // The slot count comes from DataBoxSlots; a count of 4 for A yields keys (A,0) through
            // (A,3).
            var dataBoxesPerViewPort = DataBoxSlots.GetDataBoxesCountForViewPort(viewPort);
            for (var i = 0; i < dataBoxesPerViewPort; i++)
            {
                _dataBoxSlots[(viewPort, i)] = new DataBoxSlotVM(
                    schedulers,
                    viewPort,
                    i,
                    businessLogic,
                    windowOrderByViewPort[viewPort],
                    viewModelLifeTimeScope,
                    analysisViewModeModel
                );
            }
        }

        // These lookups require at least 4 slots for A and 2 for B; with fewer, the constructor
        // throws KeyNotFoundException.
        DataBoxA1 = _dataBoxSlots[(ViewPort.A, 0)];
        DataBoxA2 = _dataBoxSlots[(ViewPort.A, 1)];
        DataBoxA3 = _dataBoxSlots[(ViewPort.A, 2)];
        DataBoxA4 = _dataBoxSlots[(ViewPort.A, 3)];
        DataBoxB1 = _dataBoxSlots[(ViewPort.B, 0)];
        DataBoxB2 = _dataBoxSlots[(ViewPort.B, 1)];
    }

    public IDataBoxSlotVM DataBoxA1 { get; }
    public IDataBoxSlotVM DataBoxA2 { get; }
    public IDataBoxSlotVM DataBoxA3 { get; }
    public IDataBoxSlotVM DataBoxA4 { get; }
    public IDataBoxSlotVM DataBoxB1 { get; }
    public IDataBoxSlotVM DataBoxB2 { get; }

    public IDataBoxSlotVM Get(ViewPort viewPort, int index)
    {
        // Returns null for a key that was never created, e.g. (B,2) when B has two slots.
        return _dataBoxSlots.GetValueOrDefault((viewPort, index));
    }

    public void Dispose()
    {
        // A repeated call returns here without disposing anything again.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            foreach (var slot in _dataBoxSlots)
            {
                slot.Value.Dispose();
            }
            _cds.Dispose();
        }
        finally
        {
            // The flag is set even if a slot's Dispose throws. When that happens, the remaining
            // slots and _cds are skipped, and a later call does nothing.
            _isDisposed = true;
        }
    }
}
