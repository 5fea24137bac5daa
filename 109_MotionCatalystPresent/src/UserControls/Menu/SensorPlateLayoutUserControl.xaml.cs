using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.Menu;

/// <summary>
///     Displays the sensor plate layout.
/// </summary>
public sealed partial class SensorPlateLayoutUserControl
{
    /// <summary>
    ///     The layout entries for the plate.
    /// </summary>
    public static readonly DependencyProperty LayoutEntriesProperty =
        MelraLin.WpfFramework.Helpers.For<SensorPlateLayoutUserControl>.Register(v => v.LayoutEntries);

    /// <summary>
    ///     The layout entries for the plate.
    /// </summary>
    public ReadOnlyObservableCollection<IPlateLayoutEntryVM> LayoutEntries
    {
        // Returns null until a collection is assigned or bound, so readers must allow for a
        // missing collection.
        get => (ReadOnlyObservableCollection<IPlateLayoutEntryVM>) GetValue(LayoutEntriesProperty);
        // Only a ReadOnlyObservableCollection is accepted, so the entry list can't be changed
        // through this control.
        set => SetValue(LayoutEntriesProperty, value);
    }

    /// <summary>
    ///     The data template used for layout entries.
    /// </summary>
    public static readonly DependencyProperty LayoutEntryDataTemplateProperty =
        MelraLin.WpfFramework.Helpers.For<SensorPlateLayoutUserControl>.Register<DataTemplate?>(v =>
            v.LayoutEntryDataTemplate);

    /// <summary>
    ///     The data template used for layout entries.
    /// </summary>
    public DataTemplate? LayoutEntryDataTemplate
    {
        // A plain cast is enough here: GetValue returns null until a template is set, and casting
        // null to a reference type gives null rather than throwing, which matches the nullable
        // property type.
        get => (DataTemplate) GetValue(LayoutEntryDataTemplateProperty);
        set => SetValue(LayoutEntryDataTemplateProperty, value);
    }

    /// <summary>
    ///     The data template used to choose between data templates for binding to <see cref="LayoutEntries" />.
    /// </summary>
    public static readonly DependencyProperty LayoutEntryDataTemplateSelectorProperty =
        MelraLin.WpfFramework.Helpers.For<SensorPlateLayoutUserControl>.Register(v => v.LayoutEntryDataTemplateSelector);

    /// <summary>
    ///     The data template used to choose between data templates for binding to <see cref="LayoutEntries" />.
    /// </summary>
    public DataTemplateSelector? LayoutEntryDataTemplateSelector
    {
        // Same null handling as LayoutEntryDataTemplate: with no selector set, this returns null
        // rather than throwing.
        get => (DataTemplateSelector) GetValue(LayoutEntryDataTemplateSelectorProperty);
        set => SetValue(LayoutEntryDataTemplateSelectorProperty, value);
    }

    /// <summary>
    ///     The control template used for layout entries.
    /// </summary>
    public static readonly DependencyProperty LayoutEntryTemplateProperty =
        MelraLin.WpfFramework.Helpers.For<SensorPlateLayoutUserControl>.Register<ControlTemplate?>(v =>
            v.LayoutEntryTemplate);

    /// <summary>
    ///     The control template used for layout entries.
    /// </summary>
    public ControlTemplate? LayoutEntryTemplate
    {
        // With no control template set, this returns null; the cast accepts that.
        get => (ControlTemplate) GetValue(LayoutEntryTemplateProperty);
        set => SetValue(LayoutEntryTemplateProperty, value);
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    public SensorPlateLayoutUserControl() => InitializeComponent();
}
