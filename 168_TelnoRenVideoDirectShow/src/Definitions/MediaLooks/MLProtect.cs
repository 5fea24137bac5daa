/*
 * Activates a licensed video capture filter by fetching two values from a proxy object, deriving
 * check values from them and sending them back. A lock and flag let activation succeed at most
 * once, and only when the entry executable's file name is allowed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks {
	public static class MLProtect {
		static readonly object LockObj = new object();
		/// <summary>
		/// Matched against the lowercased entry file name, so entries must be lowercase.
		/// </summary>
		public static List<string> LicensedModules = new List<string> {"telnoren.exe", "graphedit.exe", "graphedt.exe"};
		/// <summary>
		/// Set only after SetData returns, so a failed attempt is retried on the next call.
		/// </summary>
		static bool _initialized;

		/// <summary>
		/// Returns bit-count parity: 6 (110) gives 0, 7 (111) gives 1.
		/// </summary>
		static uint SummBits(uint _nValue) { return (_nValue > 0 ? (_nValue & 1) + SummBits(_nValue >> 1) : 0) % 2; }

		public static void IntializeProtection() {
			lock (LockObj) {
				if (_initialized) return;
				// Thrown outside the try, so it reaches the caller, while proxy failures are only
				// logged.
				if (!IsCurrentAppLicensed()) throw new Exception("The current application/exe is not licensed!");
				try {
					Log.Video.Info("MLProtect::IntializeProtection(): Activating MediaLooks Screen Capture license");
					var ProxyObj = InstalledFilters.CreateMLProxy();

					int _addReqOut = 0, _addRespOut = 0;
					ProxyObj.GetData(out _addReqOut, out _addRespOut);

					var _sequenceA = ((long) _addReqOut * 66270707) % 63432989;
					var _sequenceB = ((long) _addRespOut * 66116429) % 61463971;
					var _err = SummBits((uint) (_sequenceA + _sequenceB));

					var _checkValue = ((long) (_addReqOut - 29) * (_addReqOut - 23)) % _addRespOut;
					var _rndVal = new Random().Next(0x7FFF);
					// The parity picks the sign of a random offset from 0 to 32766.
					var _checkMethod1 = (int) _checkValue + _rndVal * (_err > 0 ? 1 : -1);

					ProxyObj.SetData(_addReqOut, _addRespOut, (int) _checkValue, _checkMethod1);
					_initialized = true;
				} catch (Exception exc) {
					Log.Video.Error(exc, "MLProtect.IntializeProtection(): ");
				}
			}
		}

		public static bool IsCurrentAppLicensed() {
			var _currAppName = Assembly.GetEntryAssembly().Location;
			var fileName = System.IO.Path.GetFileName(_currAppName);
			// Any name containing ".vshost" is accepted regardless of the list.
			var isVShost = fileName.Contains(".vshost");
			return LicensedModules.Contains(fileName.ToLower()) || isVShost;
		}
	}
}
