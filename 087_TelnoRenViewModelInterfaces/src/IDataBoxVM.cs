using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using ReactiveUI;

using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings.Gui;

using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Common contract for every data box: name, type, options, sub views, warnings, layouts and
    /// the buttons the header shows.
    /// </summary>
    public interface IDataBoxVM
        : IReactiveObject
        , IDisposable
    {
        bool HasHelp { get; }

        DataBoxLayout LayoutMode { get; }

        string Name { get; }

        DataBoxType Type { get; }

        bool IsReady { get; }

        ReadOnlyObservableCollection<IDataBoxOptionVM> Options { get; }

        bool ShowOptions { get; }

        ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; }

        IDataBoxSubViewVM SelectedSubView { get; set; }

        bool HasSubViews { get; }

        bool ShowPopupButton { get; }

        bool EnablePopupButton { get; }

        bool ShowInfoButton { get; }

        bool ShowSeriesFilter { get; }

        IDataBoxWarningsStackVM Warnings { get; }

        /// <summary>
        /// Determines if the data box has a multi plate layout
        /// </summary>
        bool HasMultiPlateLayout { get; }

        IMultiPlateLayoutVM MultiPlateLayout { get; }

        ICommand SwitchSubViewCommand { get; }

        ICommand ExportKeyMetricsCommand { get; }

        /// <summary>
        /// Determines if the data box has a cards layout
        /// </summary>
        bool HasCardsLayout { get; }

        /// <summary>
        /// Currently selected layout of the data box
        /// </summary>
        ICardsLayoutEntryVM SelectedCardsLayout { get; set; }

        /// <summary>
        /// Available cards layout of the data box
        /// </summary>
        ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout { get; }

        ICommand SwitchCardsLayoutCommand { get; }

        /// <summary>
        /// Determines if a branding title should be shown
        /// </summary>
        bool ShowBrandingTitle { get; }

        bool ShowExportKeyMetrics { get; }

        /// <summary>
        /// Read-only here; only the key metrics data box exposes a setter and a toggle command.
        /// </summary>
        bool IsBodyWeightNormalized { get; }

        bool CanNormalizeToBodyWeight { get; }

        BrandingEnum BrandingTitle { get; }

        /// <summary>
        /// The rerun button is shown only when this is true and runs RerunCommand.
        /// </summary>
        bool ShowRerunButton { get; }
        ICommand RerunCommand { get; }

        /// <summary>
        /// Determines if the data box has additional options.
        /// </summary>
        bool HasOptionsOther { get; }

        /// <summary>
        /// Additoinal Options associated with the data box.
        /// </summary>
        ReadOnlyObservableCollection<IDataBoxOptionVM> OptionsOther { get; }
        /// <summary>
        /// Sensor plate layout settings used by this data box.
        /// </summary>
        ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings { get; }
    }
}
