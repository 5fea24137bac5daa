/*
 * A ComboBox whose template may hold a filter ComboBox, a search TextBox and a ListBox of items,
 * which OnApplyTemplate looks up by part name and exposes as properties. The filter-option,
 * search-text and visibility settings are dependency properties for the template to bind to, but
 * the class itself reacts only to SearchText. Whenever SearchText changes or the drop-down opens,
 * the ListBox's selected item is scrolled into view. The DropDownOpened handler attached in the
 * constructor stays until Dispose detaches it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls;

[TemplatePart(Name = Part_Filter, Type = typeof(ComboBox))]
[TemplatePart(Name = Part_FilterTextBox, Type = typeof(TextBox))]
[TemplatePart(Name = Part_Items, Type = typeof(ListBox))]
public class ComboBoxWithSearchField : ComboBox, IDisposable {
    /// <summary>
    /// Registered as SearchText's change callback, so every change of the search string scrolls the
    /// list's selected item back into view; arg1 is the control whose text changed.
    /// </summary>
    private static void OnSearchTextChanged(
        ComboBoxWithSearchField arg1,
        DependencyPropertyChangedEventArgs<string> arg2
    ) {
        arg1.ScrollSelectedItemIntoView();
    }

    /// <summary>
    /// These are the names the template must give its elements for OnApplyTemplate to find them; a
    /// part under any other name is replaced by a detached default control.
    /// </summary>
    private const string Part_Filter = "PART_Filter";

    private const string Part_FilterTextBox = "PART_TextBox";

    private const string Part_Items = "Part_Items";

    public ComboBoxWithSearchField() {
        DropDownOpened += OnDropDownOpened;
    }

    private void OnDropDownOpened(object sender, EventArgs eventArgs) {
        ScrollSelectedItemIntoView();
    }

    /// <summary>
    /// Does nothing before OnApplyTemplate has run, while ItemsListBox is still null, or when the
    /// list has no selection.
    /// </summary>
    private void ScrollSelectedItemIntoView() {
        var selectedItem = ItemsListBox?.SelectedItem;
        if (selectedItem != null)
            ItemsListBox?.ScrollIntoView(selectedItem);
    }

    /// <summary>
    ///
    /// This is 'same' as SelectedItem except when SearchText is set which results in Items being filtered.
    /// So when you initialize using Loaded, make sure you use this property instead of SelectedItem.
    ///
    /// </summary>
    public static readonly DependencyProperty RealSelectedItemProperty = For<ComboBoxWithSearchField>.Register(
        o => o.RealSelectedItem,
        null
    );

    /// <summary>
    /// Nothing in this class writes this property, so it holds null until a binding or caller sets
    /// it.
    /// </summary>
    public object RealSelectedItem {
        get => GetValue(RealSelectedItemProperty);
        set => SetValue(RealSelectedItemProperty, value);
    }

    private static readonly DependencyProperty SearchTextProperty = For<ComboBoxWithSearchField>.Register(
        o => o.SearchText,
        string.Empty,
        OnSearchTextChanged
    );

    private static readonly DependencyProperty ShowFilterOptionsProperty = For<ComboBoxWithSearchField>.Register(
        o => o.ShowFilterOptions,
        true,
        FrameworkPropertyMetadataOptions.None
    );

    private static readonly DependencyProperty ShowSearchTextBoxProperty = For<ComboBoxWithSearchField>.Register(
        o => o.ShowSearchTextBox,
        true,
        FrameworkPropertyMetadataOptions.None
    );

    private static readonly DependencyProperty FilterOptionsItemsSourceProperty = For<ComboBoxWithSearchField>.Register(
        o => o.FilterOptionsItemsSource,
        null,
        FrameworkPropertyMetadataOptions.None
    );

    private static readonly DependencyProperty FilterOptionsItemTemplateProperty = For<ComboBoxWithSearchField>
        .Register(o => o.FilterOptionsItemTemplate, null, FrameworkPropertyMetadataOptions.None);

    private static readonly DependencyProperty FilterOptionsItemContainerStyleProperty = For<ComboBoxWithSearchField>
        .Register(o => o.FilterOptionsItemContainerStyle, null, FrameworkPropertyMetadataOptions.None);

    private static readonly DependencyProperty SelectedFilterOptionProperty = For<ComboBoxWithSearchField>.Register(
        o => o.SelectedFilterOption,
        null,
        FrameworkPropertyMetadataOptions.None
    );

    public object SelectedFilterOption {
        get => GetValue(SelectedFilterOptionProperty);
        set => SetValue(SelectedFilterOptionProperty, value);
    }

    public System.Collections.IEnumerable FilterOptionsItemsSource {
        get => (System.Collections.IEnumerable)GetValue(FilterOptionsItemsSourceProperty);
        set => SetValue(FilterOptionsItemsSourceProperty, value);
    }

    public DataTemplate FilterOptionsItemTemplate {
        get => (DataTemplate)GetValue(FilterOptionsItemTemplateProperty);
        set => SetValue(FilterOptionsItemTemplateProperty, value);
    }

    public Style FilterOptionsItemContainerStyle {
        get => (Style)GetValue(FilterOptionsItemContainerStyleProperty);
        set => SetValue(FilterOptionsItemContainerStyleProperty, value);
    }

    /// <summary>
    /// A null stored value reads as false here, while the registered default is true.
    /// </summary>
    public bool ShowFilterOptions {
        get => (bool?)GetValue(ShowFilterOptionsProperty) ?? false;
        set => SetValue(ShowFilterOptionsProperty, value);
    }

    public bool ShowSearchTextBox {
        get => (bool?)GetValue(ShowSearchTextBoxProperty) ?? false;
        set => SetValue(ShowSearchTextBoxProperty, value);
    }

    public string SearchText {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    /// <summary>
    /// Set by OnApplyTemplate and null until then.
    /// </summary>
    public TextBox SearchTextBox { get; set; }
    public ComboBox FilterComboBox { get; set; }

    public ListBox ItemsListBox { get; set; }

    public override void OnApplyTemplate() {
        base.OnApplyTemplate();
        // When the template lacks a part, a new control that is not in the visual tree is used
        // instead, so these properties are non-null after the template is applied, but scrolling a
        // fallback ListBox has no visible effect. If a part exists with a different type, the cast
        // throws.
        FilterComboBox = (ComboBox)GetTemplateChild(Part_Filter) ?? new ComboBox();
        SearchTextBox = (TextBox)GetTemplateChild(Part_FilterTextBox) ?? new TextBox();
        ItemsListBox = (ListBox)GetTemplateChild(Part_Items) ?? new ListBox();
    }

    /// <summary>
    /// Detaches only the DropDownOpened handler added in the constructor.
    /// </summary>
    public void Dispose() {
        DropDownOpened -= OnDropDownOpened;
    }
}
