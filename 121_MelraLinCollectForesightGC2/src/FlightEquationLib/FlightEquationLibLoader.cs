/*
 * Loads the Foresight flight-equation DLL and caches the outcome in a nullable flag that
 * IsAvailable reads, so Load must run first.
 */
using MelraLin.Win32;
using MotionCatalyst.Logging;
using System;

namespace MelraLin.Collect.ForesightGC2.FlightEquationLib
{
	public static class FlightEquationLibLoader
	{
		/// <summary>
		/// Null means Load has not been called yet, true means the DLL loaded, and false means the
		/// last attempt failed.
		/// </summary>
		private static bool? _isSdkAvailable;

		public static bool Load()
		{
			// Only a successful load short-circuits here; after a failure, the next call tries
			// loading again.
			if (_isSdkAvailable == true)
			{
				Log.Collect.Warn("Already initialized.");
				return true;
			}

			try
			{
				global::MelraLin.Win32.NativeLibLoader.LoadFromStandardPath("Foresight\\FlightEquation.dll", "dependencies");
				_isSdkAvailable = true;
				return true;
			}
			catch (Exception ex)
			{
				Log.Collect.Warn(ex, "Unable to load Foresight flight equation DLL.");
				_isSdkAvailable = false;
				return false;
			}
		}

		public static bool IsAvailable()
		{
			if (_isSdkAvailable == null)
				throw new InvalidOperationException("Call Load() first.");

			return _isSdkAvailable.Value;
		}
	}
}
