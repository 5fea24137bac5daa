/*
 * Stands in for a data box that could not be built, holding the exception and a localized failure
 * message. Its option, sub-view and cards collections are empty. Its commands and layout-settings
 * members return null. It reports itself ready, with the classic layout and the Error type. The
 * message is set at construction and refreshed on each culture change, until Dispose unhooks that
 * handler and disposes the warnings stack.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.Utilities;
using Splat;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxErrorVM : ReactiveObject, IDataBoxErrorVM
{
    /// <summary>
    /// Kept as passed in; the displayed message does not include its text.
    /// </summary>
    public System.Exception Exception { get; }

    public bool EnablePopupButton => false;

    public bool HasHelp => false;

    public bool HasMultiPlateLayout => false;
    public bool HasSubViews => false;

    /// <summary>
    /// Created once and never filled, so bindings see one stable empty collection.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxOptionVM> Options { get; } = new(new ObservableCollection<IDataBoxOptionVM>());

    public ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; } = new(new ObservableCollection<IDataBoxSubViewVM>());
    public ICommand ExportKeyMetricsCommand => null;
    public bool HasCardsLayout => false;

    public bool IsReady => true;

    public DataBoxLayout LayoutMode => DataBoxLayout.Classic;

    public IMultiPlateLayoutVM MultiPlateLayout => null;

    public string Name => "Error";

    public ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout { get; } = new(new ObservableCollection<ICardsLayoutEntryVM>());

    public ICardsLayoutEntryVM SelectedCardsLayout { get; set; }

    public IDataBoxSubViewVM SelectedSubView { get; set; }

    public bool ShowOptions => false;

    public bool ShowPopupButton => false;

    public bool ShowInfoButton => true;

    public bool ShowSeriesFilter => true;

    public bool ShowBrandingTitle => false;

    public bool ShowExportKeyMetrics => false;

    public bool IsBodyWeightNormalized { get; set; }

    public bool CanNormalizeToBodyWeight => false;

    public bool ShowRerunButton => false;

    public ICommand RerunCommand => null;

    public BrandingEnum BrandingTitle => BrandingEnum.None;

    public bool HasOptionsOther => false;

    /// <summary>
    /// Unlike Options, this builds a new empty collection on every read, so each caller gets a
    /// different instance.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxOptionVM> OptionsOther => new(new ObservableCollection<IDataBoxOptionVM>());

    public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings => null;

    /// <summary>
    /// Nothing in this class assigns it, so it stays null.
    /// </summary>
    public ICommand SwitchCardsLayoutCommand { get; private set; }

    public ICommand SwitchSubViewCommand => null;

    public DataBoxType Type => DataBoxType.Error;

    /// <summary>
    /// Owned by this box and disposed in Dispose.
    /// </summary>
    public IDataBoxWarningsStackVM Warnings { get; } = new DataBoxWarningsStackVM();

    public DataBoxErrorVM(Exception exception)
    {
        Exception = exception;

        // Fills ErrorMessage before any view reads it.
        UpdateLocalizedStrings();
        // The handler keeps this object reachable from the localization service until Dispose
        // removes it.
        Loc.Service.CultureChanged += OnCultureChanged;
    }

    public void Dispose()
    {
        // Unhooked first, so no culture event reaches this object while the warnings stack is
        // being disposed.
        Loc.Service.CultureChanged -= OnCultureChanged;
        ((IDisposable) Warnings).Dispose();
    }

    private void OnCultureChanged(object sender, System.Globalization.CultureInfo cultureInfo)
    {
        UpdateLocalizedStrings();
    }

    private void UpdateLocalizedStrings()
    {
        ErrorMessage = Loc.Service.GetString("DataBox.Error.FailedToLoad");
    }

    private string _errorMessage;
    /// <summary>
    /// The private setter raises change notification, so a bound view updates when the culture
    /// changes.
    /// </summary>
    public string ErrorMessage
    {
        get => _errorMessage;
        private set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }
}
