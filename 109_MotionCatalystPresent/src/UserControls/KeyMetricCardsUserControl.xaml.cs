/*
 * Exposes bindable key metric card view models together with a row count and a column count, both
 * 2 by default, for the control's XAML content to arrange.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class KeyMetricCardsUserControl : UserControl
{
  #region Dependency Properties

  /// <summary>
  /// Each of these callbacks only invalidates rendering. The CLR properties below are
  /// wrappers backed by these dependency properties.
  /// </summary>
  public static readonly DependencyProperty ItemsSourceProperty =
      For<KeyMetricCardsUserControl>.Register(x => x.ItemsSource, null,
        (d, _) => d.InvalidateVisual());

  /// <summary>
  /// Rows and Columns accept any int, and these registrations give no validation or coercion of
  /// zero or negative counts.
  /// </summary>
  public static readonly DependencyProperty RowsProperty =
      For<KeyMetricCardsUserControl>.Register(x => x.Rows, 2,
        (d, _) => d.InvalidateVisual());

  public static readonly DependencyProperty ColumnsProperty =
      For<KeyMetricCardsUserControl>.Register(x => x.Columns, 2,
        (d, _) => d.InvalidateVisual());

  #endregion Dependency Properties

  public KeyMetricCardsUserControl()
  {
    InitializeComponent();
  }

  #region Properties

  /// <summary>
  /// The getter casts whatever value is stored, which stays null until a source is set or bound.
  /// </summary>
  public IEnumerable<IKeyMetricCardItemVM> ItemsSource
  {
    get => (IEnumerable<IKeyMetricCardItemVM>)GetValue(ItemsSourceProperty);
    set => SetValue(ItemsSourceProperty, value);
  }

  public int Rows
  {
    get => (int)GetValue(RowsProperty);
    set => SetValue(RowsProperty, value);
  }

  public int Columns
  {
    get => (int)GetValue(ColumnsProperty);
    set => SetValue(ColumnsProperty, value);
  }

  #endregion Properties
}
