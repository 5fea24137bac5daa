/*
 * Hosts the WPF Application on its own STA thread so the caller can await startup. StartAsync
 * builds the app on that thread, wires shared dispatcher-bound services and then blocks the thread
 * in Run. It completes the returned task only after the dispatcher is pumping. Dispose unwires
 * those services and marshals Shutdown onto the GUI thread, which ends Run and with it the thread.
 * Dispose acts only once.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelraLin.WPF;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.Utilities;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Utilities.Threads;
using Vanara.PInvoke;
using Uri = System.Uri;

namespace MotionCatalyst
{
	internal sealed class AsyncApp : IDisposable
	{
		public AsyncApp(SafeApplication safeApplication)
		{
			_safeApplication = safeApplication ?? throw new ArgumentNullException(nameof(safeApplication));
		}
		public void Dispose()
		{
			// The flag is set in finally, so a second Dispose does nothing even if the first one
			// hit a null app or a failing shutdown.
			if (_isDisposed) return;
			try
			{
				_safeApplication.BindToApp(null);
				MessageDialog.Current.SetDispatcher(null);
				var app = _app;
				if (app == null)
				{
					Log.App.Warn("App is null, unable to shutdown app");
					return;
				}

				var dispatcher = app.Dispatcher;
				if (dispatcher == null)
				{
					Log.App.Warn("App dispatcher is null, unable to shutdown app");
					return;
				}

				try
				{
					// Invoke blocks until Shutdown has run on the GUI thread; a cancelled invoke
					// is ignored so that Dispose still finishes.
					dispatcher.Invoke(() => app.Shutdown());
				}
				catch (OperationCanceledException)
				{
					// NOP
				}
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public Task<Application> StartAsync()
		{
			var tcs = new TaskCompletionSource<Application>();
			var thread = new Thread(() =>
			{
				Thread.CurrentThread.Name = "GUI Thread";

				try
				{
					// Explicit shutdown keeps Run alive when windows close; only the Shutdown call
					// in Dispose ends it.
					_app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    // These assemblies are loaded from the application folder before the theme in
                    // Present is loaded by its component URI.
                    Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xceed.Wpf.Toolkit.NET5.dll"));
                    Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MotionCatalyst.Present.dll"));
					// https://www.pinvoke.net/default.aspx/shcore.setprocessdpiawareness
					SHCore.SetProcessDpiAwareness(SHCore.PROCESS_DPI_AWARENESS.PROCESS_PER_MONITOR_DPI_AWARE);

					// Application.Current is the _app created above, so the theme loaded from
					// Present becomes app-wide resources.
					Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("MotionCatalyst.Present;component/themes/generic.xaml", UriKind.Relative)) as ResourceDictionary);
					ApplicationProperties.SetApplication(_app);
					ApplicationProperties.StartupArgs = Program.Args;

					_safeApplication.BindToApp(_app);
					MessageDialog.Current.SetDispatcher(_app.Dispatcher);

					var scheduler = new DispatcherScheduler(_app.Dispatcher);
					// Records the GUI thread's id and dispatcher scheduler, which Rx also uses as
					// its main-thread scheduler.
					ThreadingDiscipline.Initialize(_app.Dispatcher.Thread.ManagedThreadId, scheduler);
					RxApp.MainThreadScheduler = scheduler;

					ExternalLibrariesHelper.ActivateLicenses();

					// This is queued rather than set directly, so awaiting callers resume only
					// once Run is processing the dispatcher queue.
					_app.Dispatcher.BeginInvoke(new Action(() => tcs.SetResult(_app)));
					_app.Run();
				}
				catch (Exception ex)
				{
					// Any failure while setting up faults the task that StartAsync returned.
					tcs.SetException(ex);
				}
			})
			{ Name = "GUI Thread" };
			// WPF requires an STA thread, and this must be set before Start.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return tcs.Task;
		}

		private readonly SafeApplication _safeApplication;
		private Application _app;
		private bool _isDisposed;

	}
}
