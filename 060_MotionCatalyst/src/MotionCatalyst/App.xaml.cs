/*
 * Configures the WPF application: explicit shutdown, two extra assemblies loaded from the base
 * directory, then XAML initialization.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MotionCatalyst {
   /// <summary>
   ///     Interaction logic for App.xaml
   /// </summary>
   public partial class App {
      public App() {
         // Closing the last window does not end the process, so Shutdown must be called
         // explicitly.
         this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

         Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Xceed.Wpf.Toolkit.dll"));
         Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"MotionCatalyst.Present.dll"));

         this.InitializeComponent();
      }
   }
}
