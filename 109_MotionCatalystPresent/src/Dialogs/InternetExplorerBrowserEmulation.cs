using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace MotionCatalyst.Present.Dialogs
{
	/// <summary>
	/// Per-user browser emulation entry for this program, so the WebBrowser control of the sign-in
	/// window renders in IE11 edge mode instead of the IE7 default.
	/// </summary>
	public static class InternetExplorerBrowserEmulation
	{
		private const string FeatureKeyPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

		// IE11 edge mode.
		private const int BrowserEmulationVersion = 11001;

		/// <summary>
		/// True when an emulation value for this program's executable name is present.
		/// </summary>
		public static bool IsBrowserEmulationSet()
		{
			using var key = Registry.CurrentUser.OpenSubKey(FeatureKeyPath);
			return key?.GetValue(ExecutableName) != null;
		}

		/// <summary>
		/// Writes the emulation value for this program's executable name, creating the key if needed.
		/// </summary>
		public static void SetBrowserEmulationVersion()
		{
			using var key = Registry.CurrentUser.CreateSubKey(FeatureKeyPath);
			key.SetValue(ExecutableName, BrowserEmulationVersion, RegistryValueKind.DWord);
		}

		// The value name is the executable's file name, e.g. "Program.exe".
		private static string ExecutableName => Path.GetFileName(Process.GetCurrentProcess().MainModule!.FileName);
	}
}
