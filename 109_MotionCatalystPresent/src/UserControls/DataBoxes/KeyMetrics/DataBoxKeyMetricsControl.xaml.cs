/*
 * Groups a key-metrics list by category. Whenever the data context becomes an
 * IDataBoxKeyMetricsVM, the default collection view over its AllMetrics gets a single grouping on
 * the Category property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls.DataBoxes.KeyMetrics;

public sealed partial class DataBoxKeyMetricsControl : UserControl
{
    public DataBoxKeyMetricsControl()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is IDataBoxKeyMetricsVM vm)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(vm.AllMetrics);
            // The default view is shared by everything bound to the same collection, so clearing
            // first stops repeated data-context changes from stacking duplicate groupings.
            view.GroupDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        }
    }
}
