/*
 * Holds its IScreenSettingsVM with the same Bind and Unbind rules as the hardware view. After the
 * control loads, the Identify Display button shows one topmost IdentifierWindow per monitor, in
 * MonitorModel order. Each window sits at its monitor's top-left corner and is numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Present.StudentWindow;
using MelraLin.Win32.Windowing;
using Monitor = MelraLin.Win32.Windowing.Monitor;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Menu
{
   public partial class ScreenSettingsView : IBindUserControl<IScreenSettingsVM>
   {
      /// <summary>
      /// Holds the most recently created identifier window; while it is non-null, a click shows no
      /// new windows.
      /// </summary>
      private IdentifierWindow _identifierWindow;
      private readonly MonitorModel _mm;

      IScreenSettingsVM _vm;

      public ScreenSettingsView()
      {
         InitializeComponent();

         DataContextChanged += HandleDataContextChanged;

         var vm = DataContext as IScreenSettingsVM;
         if (vm != null)
            Bind(vm);

         Loaded += ScreenSettings_Loaded;

         // Monitors are read from this model on each identify, so the windows follow the current
         // monitor set rather than a set captured here.
         _mm = new MonitorModel();
      }

      public void Bind(IScreenSettingsVM vm)
      {
         if (_vm != null)
            throw new ArgumentException("_vm is not null");

         _vm = vm;
      }

      public void Unbind(IScreenSettingsVM vm)
      {
         if (_vm != null && _vm != vm)
            throw new ArgumentException("vm argument is not same as already bound vm");

         _vm = null;
      }

      void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         var oldVm = e.OldValue as IScreenSettingsVM;
         if (oldVm != null)
            Unbind(oldVm);

         var newVm = e.NewValue as IScreenSettingsVM;
         if (newVm != null)
            Bind(newVm);
      }

      void ScreenSettings_Loaded(object sender, RoutedEventArgs e)
      {
         IdentifyDisplayButton.Click += IdentifyDisplayButton_Click;
      }

      void IdentifyDisplayButton_Click(object sender, RoutedEventArgs e)
      {
         IdentifyMonitors();
      }

      void IdentifyMonitors()
      {
         if (_identifierWindow == null)
         {
            // The monitor list is copied so that the index gives both the monitor's position and
            // its number.
            List<Monitor> monitors = _mm.Monitors.Items.ToList();

            for (int i = 0; i < monitors.Count; i++)
            {
               // For example, with two monitors the windows get Id 1 and Id 2, each placed at its
               // monitor's FullArea X and Y. The field ends up pointing at the window for monitor
               // 2.
               _identifierWindow = new IdentifierWindow
               {
                  WindowStartupLocation = WindowStartupLocation.Manual,
                  Topmost = true,
                  Left = monitors[i].FullArea.X,
                  Top = monitors[i].FullArea.Y,
                  Id = i + 1,
               };
               // Each window clears the field when it closes, which re-enables the button's
               // effect.
               _identifierWindow.Closed += IdentifierWindowClosed;
               _identifierWindow.Show();
            }
         }
      }

      /// <summary>
      /// Closing any one identifier window clears the field, so the next click shows a full new set
      /// even if other windows are still open.
      /// </summary>
      void IdentifierWindowClosed(object sender, EventArgs e)
      {
         _identifierWindow = null;
      }
   }
}
