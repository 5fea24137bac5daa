/*
 * Code-behind for a view that holds its DataContext when that value is an IHardwareSettingsVM, and
 * holds null otherwise. On each DataContext change it releases the old value before binding the
 * new one. Bind throws if a view model is still held, and Unbind throws if the old value does not
 * match the one held.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
  /// <summary>
  /// Interaction logic for HardwareSettingsView.xaml
  /// </summary>
  public partial class HardwareSettingsView : UserControl
  {
    private IHardwareSettingsVM _vm;

    public HardwareSettingsView()
    {
      InitializeComponent();

      this.DataContextChanged += HandleDataContextChanged;
      Bind(DataContext);
    }

    void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      Unbind(e.OldValue);
      Bind(e.NewValue);
    }

    void Bind(object newValue)
    {
      if (_vm != null)
        throw new ArgumentException("_vm is not null");
      _vm = newValue as IHardwareSettingsVM;
    }

    void Unbind(object oldValue)
    {
      var prior = oldValue as IHardwareSettingsVM;
      if (_vm != prior)
        throw new ArgumentException("vm argument is not same as already bound vm");
      _vm = null;
    }
  }
}
