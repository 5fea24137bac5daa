/*
 * Two view models give a data box fixed values, so the data-box interfaces can be bound without
 * live data. BaseDataBoxDesignVM covers the general data-box members. BaseDataBoxGraphDesignVM
 * extends it with graph, playback and chart members. Option entries go into a protected collection
 * that the public read-only Options view wraps. Because of that, entries a derived constructor
 * adds after the base constructor runs show up in Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types.Extensions;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ViewportManagers;
using SciChart.Data.Model;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using System.Collections.ObjectModel;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design;

/// <summary>
/// Most members return constants or plain auto-property values. The auto-properties do not raise
/// PropertyChanged even though the class derives from ReactiveObject.
/// </summary>
public class BaseDataBoxDesignVM : ReactiveObject, IDataBoxVM
{
    #region IDataBoxVM Members

    public bool HasHelp { get => true; }
    public bool ShowOptions { get; } = true;
    public bool ShowInfoButton { get; } = true;
    public bool ShowSeriesFilter { get; } = true;
    /// <summary>
    /// Wraps a new empty collection that nothing else holds a reference to, so no entries can be
    /// added later.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxSubViewVM> SubViews { get; } = new(new ObservableCollection<IDataBoxSubViewVM>());
    public bool HasSubViews { get; } = true;
    public bool ShowPopupButton { get; } = true;
    public bool EnablePopupButton { get; } = true;
    public bool HasCardsLayout { get; } = true;

    /// <summary>
    /// DataBoxOptionVms must be created before Options, because the read-only wrapper keeps a
    /// reference to that exact collection and reflects later additions to it.
    /// </summary>
    public BaseDataBoxDesignVM()
    {
        LayoutMode = DataBoxLayout.Default;
        IsReady = true;
        DataBoxOptionVms = new ObservableCollection<IDataBoxOptionVM>();
        Options = new ReadOnlyObservableCollection<IDataBoxOptionVM>(DataBoxOptionVms);
        // Warnings has a public setter, so this default can be replaced after construction.
        Warnings = new DataBoxWarningsStackDesignVM();
    }

    /// <summary>
    /// Holds no subscriptions or unmanaged resources, so there is nothing to release.
    /// </summary>
    public void Dispose() { }

    /// <summary>
    /// Uses the runtime type, so an instance of the graph subclass reports
    /// "BaseDataBoxGraphDesignVM".
    /// </summary>
    public string Name => GetType().Name;
    /// <summary>
    /// Nothing here assigns the private setter, so the value is the enum default unless a subclass
    /// overrides the property.
    /// </summary>
    public virtual DataBoxType Type { get; private set; }
    /// <summary>
    /// Getter-only, so it can be set only in the constructor, which sets it to true.
    /// </summary>
    public bool IsReady { get; }
    public ReadOnlyObservableCollection<IDataBoxOptionVM> Options { get; }

    public IDataBoxSubViewVM SelectedSubView { get; set; }
    public IDataBoxWarningsStackVM Warnings { get; set; }

    public bool HasMultiPlateLayout { get; set; }
    public IMultiPlateLayoutVM MultiPlateLayout { get; set; }
    public ICommand SwitchSubViewCommand { get; set; }
    public ICommand ExportKeyMetricsCommand { get; set; }


    /// <summary>
    /// Protected so subclasses can add option entries that then appear through Options.
    /// </summary>
    protected ObservableCollection<IDataBoxOptionVM> DataBoxOptionVms { get; }
    #endregion

    #region Layout Modes

    /// <inheritdoc/>
    public DataBoxLayout LayoutMode { get; set; }

    #endregion

    /// <inheritdoc />
    public ICommand ToggleSeriesFilterCommand { get => ReactiveCommand.Create(() => { }); }
    /// <inheritdoc />
    public ICommand RefreshScaleAndRangeCommand { get => ReactiveCommand.Create(() => { }); }

    /// <inheritdoc/>
    public ICardsLayoutEntryVM SelectedCardsLayout { get; set; }
    /// <inheritdoc/>
    public ReadOnlyObservableCollection<ICardsLayoutEntryVM> CardsLayout => null;
    /// <inheritdoc/>
    public ICommand SwitchCardsLayoutCommand { get; set; }

    #region Unused settings and commands
    /// <inheritdoc/>
    public bool ShowBrandingTitle => false;
    /// <inheritdoc/>
    public bool ShowExportKeyMetrics => false;
    /// <inheritdoc/>
    public bool IsBodyWeightNormalized => false;
    /// <inheritdoc/>
    public bool CanNormalizeToBodyWeight => false;
    /// <inheritdoc/>
    public bool ShowRerunButton => false;
    /// <inheritdoc/>
    public ICommand RerunCommand => ReactiveCommand.Create(() => { });
    /// <inheritdoc/>
    public BrandingEnum BrandingTitle => BrandingEnum.None;
    /// <inheritdoc/>
    public bool HasOptionsOther => false; 
    /// <inheritdoc/>
    public ReadOnlyObservableCollection<IDataBoxOptionVM> OptionsOther => new(new ObservableCollection<IDataBoxOptionVM>());
    /// <inheritdoc/>
    public ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings => null;

    #endregion
}

/// <summary>
/// Adds two named graph entries, selects the first one, and adds two option entries on top of the
/// base setup.
/// </summary>
public class BaseDataBoxGraphDesignVM : BaseDataBoxDesignVM, IDataBoxGraphVM
{
    /// <inheritdoc />
    public event EventHandler ToggleSeriesFilterEvent;

    public TimeSpan PlaybackDuration { get; set; } = TimeSpan.FromSeconds(5);
    /// <summary>
    /// 3000 ms lies inside the 5 s PlaybackDuration, so a bound playback cursor sits at 60% of the
    /// timeline.
    /// </summary>
    public TimeSpan PlaybackPosition { get; set; } = TimeSpan.FromMilliseconds(3000);
    /// <summary>
    /// Getter-only, so it is assigned once in the constructor.
    /// </summary>
    public ReadOnlyObservableCollection<IDataBoxGraphEntryVM> AvailableGraphs { get; }
    public IDataBoxGraphEntryVM SelectedGraphEntry { get; set; }

    /// <summary>
    /// A constant, so it cannot be switched off per instance.
    /// </summary>
    public bool SupportsTwoPlots => true;

    /// <inheritdoc/>
    public bool IsBookmarksNotSet { get; set; }
    /// <inheritdoc/>
    public ReadOnlyObservableCollection<UnitValuePercentageAbsoluteVM> KeyMetrics { get; set; } = new(new ObservableCollection<UnitValuePercentageAbsoluteVM>());

    /// <inheritdoc/>
    public ReadOnlyObservableCollection<IAnnotationViewModel> Annotations { get; set; }

    /// <inheritdoc/>
    public ReadOnlyObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; set; }

    /// <inheritdoc/>
    public ReadOnlyObservableCollection<IAxisViewModel> YAxes { get; set; }

    /// <inheritdoc/>
    public IEnumerable<TimeSample<double>> Samples { get; set; }

    /// <inheritdoc/>
    public TimeSpanRange VisibleRangeX { get; set; }

    /// <inheritdoc/>
    public TimeSpanRange VisibleRangeLimitX { get; set; }

    /// <inheritdoc/>
    public ReadOnlyObservableCollection<ISeriesGraphFilterVM> SeriesFilter { get; } = new(new ObservableCollection<ISeriesGraphFilterVM>());

    /// <inheritdoc/>
    public double Position { get; set; }

    /// <inheritdoc/>
    public bool IsGridLineVisible { get; set; }

    /// <inheritdoc/>
    public bool ArePhasesHighlighted { get; set; }

    /// <inheritdoc/>
    public AutoRange AutoRangeX { get; set; }

    /// <inheritdoc/>
    public IViewportManager ViewportManager { get; set; }

    /// <inheritdoc/>
    public bool IsBusy => false;

    /// <summary>
    /// The base constructor runs first and creates DataBoxOptionVms, which the Add calls below
    /// depend on.
    /// </summary>
    public BaseDataBoxGraphDesignVM()
    {
        AvailableGraphs = new ReadOnlyObservableCollection<IDataBoxGraphEntryVM>(new ObservableCollection<IDataBoxGraphEntryVM>{new DataBoxGraphEntryDesignVM { Name = "Graph A" }, new DataBoxGraphEntryDesignVM { Name = "Graph B" }});
        // Picks "Graph A". First() would throw if the collection were empty, so this must stay
        // after the collection is filled.
        SelectedGraphEntry = AvailableGraphs.First();
        // Added to the collection the base Options wrapper observes, so Options ends with two
        // entries: "Show %" and "Show Newton".
        DataBoxOptionVms.Add(new DataBoxOptionDesignVM("Show %"));
        DataBoxOptionVms.Add(new DataBoxOptionDesignVM("Show Newton"));
    }
}
