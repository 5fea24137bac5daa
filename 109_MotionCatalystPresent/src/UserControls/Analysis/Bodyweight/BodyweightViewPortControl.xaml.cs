using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis;
using MelraLin.WpfFramework.Managers;
using System.Globalization;

namespace MotionCatalyst.Present.UserControls.Analysis.Bodyweight;

/// <summary>
/// Interaction logic for BodyweightViewPortControl.xaml
/// </summary>
public sealed partial class BodyweightViewPortControl :
  IBindUserControl<IBodyweightViewPortVM>
{
  /// <summary>
  /// Instantiate the user control and DataContext bind if possible
  /// </summary>
  public BodyweightViewPortControl()
  {
    InitializeComponent();
    // Later DataContext changes go through the handler, and a DataContext already present is bound
    // directly below.
    DataContextChanged += HandleDataContextChanged;
    if(DataContext is IBodyweightViewPortVM vm)
    {
      Bind(vm);
    }
  }

  /// <summary>
  /// Unbind and bind the view based on changes to datacontext
  /// </summary>
  void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    // Unbind must run before Bind, because Bind throws while another view model is still held.
    if(e.OldValue is IBodyweightViewPortVM oldVm)
    {
      Unbind(oldVm);
    }
    if(e.NewValue is IBodyweightViewPortVM newVm)
    {
      Bind(newVm);
    }
  }

  IBodyweightViewPortVM? _vm;

  /// <summary>
  /// Bind the view (models not used)
  /// </summary>
  /// <exception cref="ArgumentException"></exception>
  public void Bind(IBodyweightViewPortVM viewModel)
  {
    // Only one view model may be held at a time, so callers must Unbind first.
    if(_vm != null)
    {
      throw new ArgumentException("_vm is not null");
    }
    _vm = viewModel;
  }

  /// <summary>
  /// Unbind the view (models not used)
  /// </summary>
  /// <exception cref="ArgumentException"></exception>
  public void Unbind(IBodyweightViewPortVM viewModel)
  {
    // Unbinding when nothing is bound just clears the field. Passing a different instance throws.
    if(_vm != null && !ReferenceEquals(_vm, viewModel))
    {
      throw new ArgumentException("vm argument is not same as already bound vm");
    }
    _vm = null;
  }

  /// <summary>
  /// Validate that Bodyweight viewbox (or textbox) only accepts numeric input
  /// </summary>
  /// <param name="sender">TextBox</param>
  /// <param name="e">Handle if not numeric</param>
  void NumberValidation(object sender, TextCompositionEventArgs e)
  {
    var ctl = sender as TextBox;
    // Recreate entire text as if gonna be there after if NOT handled
    var txtAfter = ctl!.Text.Insert(ctl.SelectionStart, e.Text);
    // Let us know if it IS handled
    e.Handled = !double.TryParse( txtAfter,
                                  NumberStyles.AllowDecimalPoint,
                                  CultureInfo.InvariantCulture,
                                  out _);
    
  }

  /// <summary>
  /// Validate that Bodyweight viewbox (or textbox) only accepts numeric input
  /// </summary>
  /// <param name="sender">TextBox</param>
  /// <param name="e">Handle if not numeric</param>
  void TextChangeValidation(object sender, TextChangedEventArgs e)
  {
    var ctl = sender as TextBox;
    if(ctl==null) return;

    // Marking TextChanged handled does not revert the text; it only stops the event routing
    // further. Text cleared to empty also fails to parse.
    e.Handled = !double.TryParse( ctl.Text,
                                  NumberStyles.AllowDecimalPoint,
                                  CultureInfo.InvariantCulture,
                                  out _);
  }
}
