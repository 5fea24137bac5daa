/*
 * Data box shown when loading a real data box view model failed; it keeps the exception and a
 * fixed message. It derives straight from ReactiveObject instead of the data box base classes, so
 * every interface member is answered here with a constant, null or an empty collection. Only the
 * info button and the series filter report true. Disposal only releases the warnings stack.
 */
using ReactiveUI;
using MotionCatalyst.Settings.General;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxErrorVM : ReactiveObject, IDataBoxErrorVM
{
    /// <summary>
    /// Each collection wraps its own new empty list, so these read-only views stay empty for the
    /// object's lifetime.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxOptionVM> Options { get; } 
        = new(new());
    public ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; } 
        = new(new());
    public ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout { get; } 
        = new(new());
    public IDataBoxWarningsStackVM Warnings { get; } = new DataBoxWarningsStackVM();

    /// <summary>
    /// The message is the same for any exception; details are only available through Exception.
    /// </summary>
    public DataBoxErrorVM(Exception exception)
    {
        Exception = exception;
        ErrorMessage = "Failed to load databox VM";
    }

    public bool EnablePopupButton => false;
    public Exception Exception { get; }
    public bool HasHelp => false;
    public bool HasMultiPlateLayout => false;
    public bool HasSubViews => false;
    public ICommand ExportKeyMetricsCommand => null;
    public bool HasCardsLayout => false;
    public bool IsReady => true;
    public DataBoxLayout LayoutMode => DataBoxLayout.CardGrid;
    public IMultiPlateLayoutVM MultiPlateLayout => null;
    public string Name => "Error";
    /// <summary>
    /// Plain auto properties: setting them raises no change notification and has no other effect.
    /// </summary>
    public ICardsLayoutEntryVM SelectedCardsLayout { get; set; }
    public IDataBoxSubViewVM SelectedSubView { get; set; }
    public bool ShowOptions => false;
    public bool ShowPopupButton => false;
    public bool ShowInfoButton => true;
    public bool ShowSeriesFilter => true;
    public bool ShowBrandingTitle => false;
    public bool ShowExportKeyMetrics => false;
    public bool IsBodyWeightNormalized => false;
    public bool CanNormalizeToBodyWeight => false;
    public bool ShowRerunButton => false;
    public ICommand RerunCommand => null;
    public MelraLin.MotionCatalyst.DomainModel.BrandingEnum BrandingTitle => MelraLin.MotionCatalyst.DomainModel.BrandingEnum.None;
    public bool HasOptionsOther => false;
    /// <summary>
    /// Unlike Options, a new empty collection is built on every read.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxOptionVM> OptionsOther => new(new());
    public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings => null;
    public ICommand SwitchCardsLayoutCommand { get; private set; }
    public ICommand SwitchSubViewCommand => null;
    public DataBoxType Type => DataBoxType.Error;
    public string ErrorMessage { get; }

    public void Dispose()
    {
        Warnings.Dispose();
    }
}
