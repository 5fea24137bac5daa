/*
 * Answers the lesson sharing view model's requests for UI by subscribing to its branding image
 * picker and Google OAuth window events whenever the DataContext is an ILessonSharingSettingsVM.
 * The picker returns the chosen PNG or JPEG file, or null, and the OAuth request opens a modal
 * child window; both do nothing while the control is not visible.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Linq;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces.Settings;


namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Interaction logic for LessonSharingControl.xaml
/// </summary>
public sealed partial class LessonSharingControl : UserControl
{
     ILessonSharingSettingsVM _vm;
     
     public LessonSharingControl()
     {
          InitializeComponent();
          _vm = this.DataContext as ILessonSharingSettingsVM;
          this.DataContextChanged += OnDataContextChanged;
          // The handler ignores its arguments and reads DataContext itself, so calling it with
          // empty arguments subscribes to a view model set before the event was attached.
          OnDataContextChanged(this, new DependencyPropertyChangedEventArgs());
     }

     void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
     {
          _vm = this.DataContext as ILessonSharingSettingsVM;
          if (_vm is not null)
          {
               _vm.LessonBrandingSettings.ShowImageFilePicker += LessonBrandingSettingsOnShowImageFilePicker;
               _vm.GoogleSettings.ShowOAuthWindow += ShowOAuthWindow;
          }
     }


     void ShowOAuthWindow(MelraLin.Networking.OAuth.IOAuthBrowserParser vm)
     {
          if (!this.IsVisible)
          {
               return;
          }
          
          // The window receives the parser as its parameter, and the using declaration disposes
          // the manager after the modal dialog closes.
          using var winManager = WindowManager.Instance.CreateChildWindow<OAuthAuthenticationWindow,MelraLin.Networking.OAuth.IOAuthBrowserParser>(this, vm);
          winManager.ShowDialog();
     }
     
     /// <summary>
     /// Returns null when the control is hidden or the user cancels, otherwise a FileInfo for the
     /// selected file.
     /// </summary>
     FileInfo LessonBrandingSettingsOnShowImageFilePicker()
     {
          if (!this.IsVisible)
          {
               return null;
          }
          
          var filterList = new List<FileType>();

          filterList.Add(new FileType("Png Image", ".png"));
          filterList.Add(new FileType("Jpeg Image", ".jpg", ".jpeg"));
          // The filter covers two types: PNG files and JPEG files with either a .jpg or .jpeg
          // extension.
          var filter = ProductGlobals.GenerateFullFilter(filterList, true);

          var dlg = new VistaOpenFileDialog
          {
               Filter = filter,
               Title = "Select Image",
               Multiselect = false
          };
          // Passing the containing window makes the dialog modal to it.
          var result = dlg.ShowDialog( Window.GetWindow(this) );

          // ShowDialog returns a nullable bool, and only an explicit true counts as a selection.
          if (result.HasValue && result.Value == true)
          {
               return new FileInfo(dlg.FileName);
          }
          return null;
     }
}
