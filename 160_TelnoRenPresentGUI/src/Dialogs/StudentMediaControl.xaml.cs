/*
 * Code-behind for a control that follows its DataContext. When the DataContext is an
 * IStudentMediaVM, the control subscribes to that view model's StartExporting event, and removes
 * the subscription when the DataContext changes or Dispose is called. Bind throws unless nothing
 * is bound, and Unbind throws unless its argument matches the bound view model, so the two must
 * alternate. An export, whether started by the view model's event or by the click handler, asks
 * for a folder, opens an export session for it and shows a modal wait dialog over the main window.
 * The IsDragging property switches the control between the Glow and NoGlow visual states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.Dialogs
{
  /// <summary>
  /// Interaction logic for StudentMediaControl.xaml
  /// </summary>
  public partial class StudentMediaControl : UserControl
  {
    private IStudentMediaVM _vm;
    public static readonly DependencyProperty IsDraggingProperty =
      DependencyProperty.Register("IsDragging",  typeof(bool),  typeof(StudentMediaControl), 
      new PropertyMetadata(IsDraggingChanged));

    private bool _sendMailInProgress;

    private static void IsDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is StudentMediaControl))
        return;
      // The state change uses transitions, so the glow animates in and out rather than jumping.
      if ((bool)e.NewValue)
        VisualStateManager.GoToState(d as StudentMediaControl, "Glow", true);
      else
        VisualStateManager.GoToState(d as StudentMediaControl, "NoGlow", true);
    }

    #region IsDragging DP
    public bool IsDragging
    {
      get { return (bool)GetValue(IsDraggingProperty); }
      set { SetValue(IsDraggingProperty, value); }
    }
    #endregion IsDragging DP

    public StudentMediaControl()
    {
      InitializeComponent();

      DataContextChanged += HandleDataContextChanged;
      Bind(DataContext);
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      Unbind(e.OldValue);
      Bind(e.NewValue);
    }

    private void Bind(object newValue)
    {
      if (_vm != null)
        throw new ArgumentException("_vm is not null");
      _vm = newValue as IStudentMediaVM;
      if (_vm != null)
      {
        _vm.StartExporting += VMStartExporting;
      }
    }

    private void Unbind(object oldValue)
    {
      var prior = oldValue as IStudentMediaVM;
      if (_vm != prior)
        throw new ArgumentException("vm argument is not same as already bound vm");
      if (_vm != null)
      {
        _vm.StartExporting -= VMStartExporting;
      }
      _vm = null;
    }

    private void StartExportClick(object sender, RoutedEventArgs e)
    {
      if (!_vm.ExportAsMail)
      {
        var fdlg = new VistaFolderBrowserDialog();
        var dlgResult = fdlg.ShowDialog(Application.Current.MainWindow);
        // The export goes ahead only when the dialog returned true and a non-empty folder was
        // picked, so cancelling starts nothing.
        if (dlgResult.HasValue && dlgResult.Value && !string.IsNullOrEmpty(fdlg.SelectedPath))
        {
          // The session and the dialog are both disposed once ShowDialog returns, so the session
          // stays open only while the modal wait dialog is shown.
          using (var exportStatusVm = _vm.StartNewExportSession(fdlg.SelectedPath))
          using (var dlg = new ExportImportPleaseWaitDialog()
            {
              Owner = Application.Current.MainWindow,
              DataContext = exportStatusVm,
            })
            dlg.ShowDialog();
        }
      }
      else
      {
        #region Email version
        foreach (IExportTakeVM exportOptions in ExportList.Items)
        {
        }
        #endregion Email Version
      }
    }

    private void VMStartExporting()
    {
      // The sender and event arguments are passed as null because the handler reads neither.
      StartExportClick(null, null);
    }

    public void Dispose()
    {
      Unbind(_vm);
    }
  }
}
