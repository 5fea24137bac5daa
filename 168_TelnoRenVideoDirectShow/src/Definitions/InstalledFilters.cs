/*
 * Creates DirectShow filters and helper COM objects from library files kept under the
 * platform-specific native library folder. Each factory builds a file path and checks that the
 * file exists. It then has ComHelper instantiate the class whose GUID comes from the C type
 * argument, returned as interface I. Some filters need dependent native DLLs, and those are loaded
 * before the filter file. Creation failures are logged and rethrown as
 * MissingDShowFilterException, while an unrecognized filter value is logged and yields null.
 */
using System;
using System.IO;
using DirectShowLib;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Audio;
using static TelnoRen.Video.DirectShow.Definitions.FFDShow.FFDShowFilters;
using TelnoRen.Video.DirectShow.Definitions.MediaLooks;
using static TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowCsSource;
using static TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowDeflicker;
using static TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowDeinterlace;
using static TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowPushSource;
using static TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowSampleGrabber2;
using TelnoRen.Video.DirectShow.Misc;
using MiscFilters = TelnoRen.Video.DirectShow.Definitions.Misc;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Definitions
{
	public static class InstalledFilters
	{
		/// <summary>
		/// Tries constructing CoMLProxy directly first and falls back to loading it from the
		/// bundled MediaLooks file. If both attempts fail, the outer catch logs the error and
		/// throws MissingDShowFilterException.
		/// </summary>
		public static IMLProxy CreateMLProxy()
		{
			try
			{
				try
				{
					return (IMLProxy)new CoMLProxy();
				}
				catch (Exception)
				{
					return CreateInstanceFromLibsDll<IMLProxy, CoMLProxy>(@"MediaLooks\MLProxy.dll");
				}
			}
			catch (Exception ex)
			{
				Log.Video.ErrorFormat("InstalledFilters.CreateDirectshowFilter failed to create filter {0} : {1}", ScDsFilters.MLProxy, ex);
				throw new MissingDShowFilterException(ScDsFilters.MLProxy);
			}
		}

		public static IDShowStreamGMFBridgeController2 CreateGMFController()
		{
			try
			{
				// Only the bundled file is tried here, with no attempt to construct the class
				// directly.
				return CreateInstanceFromLibsDll<IDShowStreamGMFBridgeController2, DShowStreamGMFBridgeControllerClass>("DShowStreamGMFBridge.ax");
			}
			catch (Exception ex)
			{
				Log.Video.ErrorFormat("InstalledFilters.CreateDirectshowFilter failed to create filter {0} : {1}", ScDsFilters.MLProxy, ex);
				throw new MissingDShowFilterException(ScDsFilters.MLProxy);
			}
		}

		/// <summary>
		/// Extension method on ScDsFilters. The three FFDShow cases load the same ffdshow.ax and
		/// differ only in the class GUID taken from the type argument.
		/// </summary>
		public static IBaseFilter CreateDirectshowFilter(this ScDsFilters filter)
		{
			try
			{
				switch (filter)
				{
					case ScDsFilters.FFDShowEncoder:
						return CreateInstanceFromLibsDll<IBaseFilter, FFDShowEnc>(@"FFDShow\ffdshow.ax");
					case ScDsFilters.FFDShowDecoder:
						return CreateInstanceFromLibsDll<IBaseFilter, FFDShowDec>(@"FFDShow\ffdshow.ax");
					case ScDsFilters.FFDShowDecoderDXVA:
						return CreateInstanceFromLibsDll<IBaseFilter, FFDShowDecDXVA>(@"FFDShow\ffdshow.ax");
					case ScDsFilters.SC_Deinterlace:
						return CreateInstanceFromLibsDll<IBaseFilter, DShowDeinterlaceFilter>("DShowDeinterlaceFilter.ax");
					case ScDsFilters.SC_Deflicker:
						return CreateInstanceFromLibsDll<IBaseFilter, DShowDeflickerFilter>("DshowDeflickerFilter.ax");
					case ScDsFilters.SC_CsSource:
						return CreateInstanceFromLibsDll<IBaseFilter, DshowCsSourceFilter>("DShowCsSourceFilter.ax");
					case ScDsFilters.SC_PushSource:
						return CreateInstanceFromLibsDll<IBaseFilter, DShowPushSourceFilter>("DShowPushSourceFilter.ax");
					case ScDsFilters.SC_SampleGrabber2:
						return CreateInstanceFromLibsDll<IBaseFilter, DShowSampleGrabberFilter2>("DShowSampleGrabberFilter2.ax");

					// =============== FILTERS MEDIALOOKS

					case ScDsFilters.MLScreenCapture:
						// The dependent DLLs are loaded from the standard path first, so they are
						// already in the process when the filter DLL is loaded.
						NativeLibLoader.LoadFromStandardPath(@"MediaLooks\vcomp100.dll");
						NativeLibLoader.LoadFromStandardPath(@"MediaLooks\MLProxy.dll");
						return CreateInstanceFromLibsDll<IBaseFilter, CoMLScreenCapClass>(@"MediaLooks\MLScreenCapturePXT.dll");
					case ScDsFilters.MLVidConverter:
						NativeLibLoader.LoadFromStandardPath(@"MediaLooks\vcomp100.dll");
						NativeLibLoader.LoadFromStandardPath(@"MediaLooks\MLProxy.dll");
						// The converter DLL is also preloaded here before being loaded again
						// through CreateInstanceFromLibsDll.
						NativeLibLoader.LoadFromStandardPath(@"MediaLooks\VideoConverterPXT.dll");
						return CreateInstanceFromLibsDll<IBaseFilter, CoVidConverterClass>(@"MediaLooks\VideoConverterPXT.dll");
					// ===============
					// =============== FILTERS HAALI
					case ScDsFilters.HaaliMediaSplitter:
						// Haali splitter dependencies are preloaded in the same way before the
						// splitter file is loaded.
						NativeLibLoader.LoadFromStandardPath(@"Haali\mkzlib.dll");
						NativeLibLoader.LoadFromStandardPath(@"Haali\mkunicode.dll");
						return CreateInstanceFromLibsDll<IBaseFilter, MiscFilters.HaaliMediaSplitter>(@"Haali\splitter.ax");

					default:
						// This exception is caught just below, so callers never see it for an
						// unknown value.
						throw new ArgumentOutOfRangeException("InstalledFilters.CreateDirectshowFilter: Unknown/unused/unsupported filter: " + filter);
				}
			}
			catch (ArgumentOutOfRangeException ex)
			{
				// This catch comes before the general one, so any ArgumentOutOfRangeException is
				// only logged and the method falls through to return null.
				Log.Video.ErrorFormat("InstalledFilters.CreateDirectshowFilter tried to create unknown filter {0} : {1}", filter, ex);
			}
			catch (Exception ex)
			{
				Log.Video.ErrorFormat("InstalledFilters.CreateDirectshowFilter failed to create filter {0} : {1}", filter, ex);
				// Logs the process's private memory size in bytes next to the failure to help
				// diagnose load errors.
				Log.Video.Info("VideoCaptureService.FireError, memory use: " + System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64);
				throw new MissingDShowFilterException(filter);
			}
			return null;
		}

		#region CreateInstance

		/// <summary>
		/// Resolves dllFileName against the platform lib folder, so @"FFDShow\ffdshow.ax" becomes
		/// &lt;lib folder&gt;\FFDShow\ffdshow.ax. A missing file raises FileNotFoundException,
		/// which the public callers convert into MissingDShowFilterException.
		/// </summary>
		private static I CreateInstanceFromLibsDll<I, C>(string dllFileName) where I : class
		{
			FileInfo filterFile = new FileInfo(Path.Combine(NativeLibLoader.PlatformSpecificRelativeLibPath.FullName, dllFileName));
			if (!filterFile.Exists)
			{
				throw new FileNotFoundException("filter file not found", filterFile.FullName);
			}
			return ComHelper.CreateInstanceFromDll<I>(filterFile.FullName, typeof(C).GUID);
		}

		/// <summary>
		/// Same as CreateInstanceFromLibsDll, except the given path is used exactly as passed, with
		/// no lib-folder prefix.
		/// </summary>
		private static I CreateInstanceFromDll<I, C>(string dllFileFullpath) where I : class
		{
			FileInfo filterFile = new FileInfo(dllFileFullpath);
			if (!filterFile.Exists)
			{
				throw new FileNotFoundException("filter file not found", filterFile.FullName);
			}
			return ComHelper.CreateInstanceFromDll<I>(filterFile.FullName, typeof(C).GUID);
		}

		#endregion

	}
}
