/*
 * Runs the startup gates for a single-instance WPF app: a blocking duplicate-instance check with
 * an async variant that first tries to hand a take file to the running instance, and an
 * operating-system check. Each gate returns quietly when it passes. When it fails, it shows an
 * error dialog to the user and then throws AppStartupBlockedException, so the caller's startup
 * path must catch that exception to stop cleanly. EnsureOperatingSystemIsSupported runs the
 * version check before the Windows feature check, and the first failure stops the sequence.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using MelraLin.Win32.SystemEnvironment;
using MelraLin.App.Exceptions;
using MelraLin.WpfFramework.Dialogs;
using MotionCatalyst.Logging;
using OsInfo.Extensions;
using TelnoRen.Installation.Info;

namespace MotionCatalyst
{
	internal static class AppStartupChecker
	{
		/// <summary>
		/// Shared title for the error dialogs of both operating-system checks.
		/// </summary>
		private static readonly string CannotRunHeader = ProductInformation.ProductName + " can't run";

        internal static void EnsureAppIsNotAlreadyRunning(SingleInstanceProcess singleInstanceApp)
        {
	        if (singleInstanceApp == null) throw new ArgumentNullException(nameof(singleInstanceApp));

	        // When this process is the only instance, nothing is shown and startup continues.
	        if (singleInstanceApp.IsOnlyInstance)
		        return;

	        // The user sees the message first; the other instance is raised next, and the
	        // exception last, which stops this one.
	        MessageDialog.Current.ShowErrorDialog("Already running", $"{ProductInformation.ProductName} is already running.");
	        singleInstanceApp.BringOtherInstancesToForeground();
	        throw new AppStartupBlockedException("Application is already running.");
        }

        /// <summary>
        /// A second instance hands its take file to the running one over the instance pipe (named
        /// from the product and <paramref name="dataDir"/>, as the running one listens), raises it
        /// and throws AppStartupBlockedException; without a take file, or when the running one does
        /// not take it, it reports "already running" as EnsureAppIsNotAlreadyRunning does.
        /// </summary>
        internal static async Task EnsureAppIsNotAlreadyRunningAsync(SingleInstanceProcess singleInstanceApp, string dataDir, string importTakeFilePath)
        {
	        if (singleInstanceApp == null) throw new ArgumentNullException(nameof(singleInstanceApp));

	        if (singleInstanceApp.IsOnlyInstance)
		        return;

	        // A null or empty path skips the handoff and goes straight to the plain "already
	        // running" report.
	        if (!string.IsNullOrEmpty(importTakeFilePath))
	        {
		        // The using declaration disposes the channel when this if block ends, so it is
		        // closed before the fallback call below runs.
		        using var instanceCommunication = new InstanceCommunicationService(ProductInformation.OldInstallProductName + dataDir);
		        // ConfigureAwait(false) lets the rest of the method, including the fallback
		        // dialog, run off the caller's synchronization context.
		        if (await instanceCommunication.SendTakeFilePathAsync(importTakeFilePath).ConfigureAwait(false))
		        {
			        singleInstanceApp.BringOtherInstancesToForeground();
			        throw new AppStartupBlockedException("Application is already running; the take file was handed to it.");
		        }
	        }

	        // Reached when there is no take file or the running instance reported that it did not
	        // accept it.
	        EnsureAppIsNotAlreadyRunning(singleInstanceApp);
        }

		internal static void EnsureOperatingSystemIsSupported()
		{
			// The order matters: a failed version check throws, so the feature check never runs on
			// an unsupported system.
			EnsureOperatingSystemIsVistaOrNewer();
			EnsureWindowsHasRequiredFeaturesAndPatches();
		}

		private static void EnsureWindowsHasRequiredFeaturesAndPatches()
		{
			Log.App.Trace("Checking Windows features and patches.");

			var checker = new NativeMethodsAvailabilityChecker();
			// When the checker reports that LoadLibraryEx lacks the search-flag support, the user
			// is asked to run Windows Update.
			if (!checker.LoadLibraryExSupportsLoadLibrarySearchFlags)
			{
				MessageDialog.Current.ShowErrorDialogWithLink(
					CannotRunHeader, "It seems your Windows is missing some updates.\n\n" +
					"Please run Windows Update, then retry. You may have to restart the computer.",
					"https://www.windowsupdate.com");
				// AddData attaches a reference link to the exception for whoever logs or reports
				// it.
				throw new AppStartupBlockedException("LoadLibraryEx is not up to date.")
					.AddData(new KV("MoreInfo",
						"https://msdn.microsoft.com/en-us/library/ms684179%28v=vs.85%29.aspx"));
			}
			Log.App.Trace("Windows features and patches are OK.");
		}

		private static void EnsureOperatingSystemIsVistaOrNewer()
		{
			Log.App.Trace("Checking operating system version.");

			var osVersion = Environment.OSVersion;
			// Any version below Vista is rejected, and the detected version string goes into the
			// exception data.
			if (osVersion.IsLessThan(OsVersion.WindowsVista))
			{
				MessageDialog.Current.ShowErrorDialogWithLink(
					CannotRunHeader, $@"{ProductInformation.ProductName} can only run on Windows Vista or newer. You need to upgrade your Windows.",
					"https://windows.microsoft.com/en-us/windows/buy");
				var data = new KV("OSVersion", osVersion.ToString());
				throw new AppStartupBlockedException("Operating system less than Vista not supported.")
					.AddData(data);
			}
			Log.App.Trace("Operating system version is OK.");
		}
	}
}
