/*
 * Connects requests raised by the general settings view model to dialogs shown by this control.
 * Whenever the data context is an IGeneralSettingsVM, the control subscribes to the branding
 * settings' image picker request and the Google settings' OAuth window request. Both handlers do
 * nothing while the control is hidden. The picker offers PNG and JPEG files and returns the chosen
 * file, or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UnitsNet;
using UnitsNet.Units;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.Managers;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Menu
{
   public partial class GeneralSettingsView
   {
      IGeneralSettingsVM _vm;

      public GeneralSettingsView()
      {
         InitializeComponent();

         _vm = DataContext as IGeneralSettingsVM;
         DataContextChanged += OnDataContextChanged;
         // Runs the handler once now, because a data context inherited before the subscription
         // raises no change event; the handler reads DataContext itself, so empty event args are
         // enough.
         OnDataContextChanged(this, new DependencyPropertyChangedEventArgs());
      }

      void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         _vm = DataContext as IGeneralSettingsVM;
         if (_vm != null)
         {
            _vm.LessonBrandingSettings.ShowImageFilePicker += LessonBrandingSettingsOnShowImageFilePicker;
            _vm.GoogleSettings.ShowOAuthWindow += ShowOAuthWindow;
         }
      }

      void ShowOAuthWindow(IOAuthBrowserParser vm)
      {
         // A hidden view opens no window, and the caller gets no sign of that.
         if (!IsVisible)
            return;

         // The child window is owned by this control and is disposed once the modal ShowDialog
         // returns.
         using (var newWindow = WindowManager.Instance.CreateChildWindow<OAuthAuthenticationWindow, IOAuthBrowserParser>(this, vm))
         {
            newWindow.ShowDialog();
         }
      }

      FileInfo LessonBrandingSettingsOnShowImageFilePicker()
      {
         // Returning null here looks the same to the caller as a cancelled dialog.
         if (!IsVisible)
            return null;

         var imageFileTypes = new List<FileType>
         {
            new FileType("Png Image", new[] { ".png" }),
            new FileType("Jpeg Image", new[] { ".jpg", ".jpeg" })
         };

         var imageFilter = ProductGlobals.GenerateFullFilter(imageFileTypes, true);

         VistaOpenFileDialog vistaDialog = new VistaOpenFileDialog
         {
            Filter = imageFilter, 
            Title = "Select Image", 
            Multiselect = false
         };

         // ShowDialog returns a nullable bool, and only an explicit true counts as a choice; null
         // or false falls through to return null.
         var showDialog = vistaDialog.ShowDialog(Window.GetWindow(this));
         if (showDialog != null && showDialog.Value)
         {
            return new FileInfo(vistaDialog.FileName);
         }

         return null;
      }
   }
}
