/*
 * Wraps one HALCON USB3Vision acquisition device: it declares the device's setting descriptors,
 * opens the frame grabber in the constructor and hands the new acquisition handle to the base
 * class through WhenOpened. When the loaded settings list arrives in WhenSettingsLoaded, four
 * entries are picked out and exposed as typed properties for buffer underrun, frame timestamp,
 * incomplete-buffer and volatile features. RegisterCallbackType installs a native HALCON
 * frame-grabber callback while holding the given mutex. It returns a disposable that removes the
 * callback again under the same mutex.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reactive.Disposables;
using System.Linq;
using HalconDotNet;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MelraLin.Video.Halcon.Standards;

namespace MelraLin.Video.Halcon.Devices.USB3Vision
{
	/// <summary>
	/// Sealed device class that adds the underrun, incomplete-buffer, timestamping and volatile
	/// capabilities to the shared HOpenScopeBase behaviour by exposing the matching settings as
	/// properties.
	/// </summary>
	public sealed
	class HOpenScopeUSB3Vision
		:
		HOpenScopeBase,
        IHalconReportBufferUnderrun ,
     IHalconBufferIncomplete ,
     IHalconFrameTimestamping ,
     IHalconVolatile
    {
		//##################################################################################################################
		//#### Factory Settings
		//##################################################################################################################

		public static readonly HSettingDef<string[]> available_callback_types
				= HSettingDef<string[]>.Create("available_callback_types", GetKindEnum.Dynamic, false, null, false);
        /// <summary>
        /// Each descriptor passes its HALCON parameter name as the first argument to Create. The
        /// fourth argument, when not null, lists the values the setting accepts.
        /// </summary>
        public static readonly HSettingDef<string[]> available_param_names
				= HSettingDef<string[]>.Create("available_param_names", GetKindEnum.Dynamic, false, null, false);
        /// <summary>
        /// Uses the HSettingDef.ZeroOne value set, so the value is read as a 0/1 flag;
        /// WhenSettingsLoaded binds it to IsBufferIncomplete.
        /// </summary>
        public static readonly HSettingDef<long> buffer_is_incomplete
				= HSettingDef<long>.Create("buffer_is_incomplete", GetKindEnum.Dynamic, false, HSettingDef.ZeroOne, false);
        /// <summary>
        /// WhenSettingsLoaded binds this entry to FrameTimeStamp.
        /// </summary>
        public static readonly HSettingDef<long> buffer_timestamp
				= HSettingDef<long>.Create("buffer_timestamp", GetKindEnum.Dynamic, false, null, false);
        /// <summary>
        /// Only -1, 8, 10, 12, 14 and 16 are listed as accepted values.
        /// </summary>
        public static readonly HSettingDef<long> bits_per_channel
				= HSettingDef<long>.Create("bits_per_channel", GetKindEnum.PreDefined, true, [-1, 8, 10, 12, 14, 16], false);
        public static readonly HSettingDef<string> camera_type
				= HSettingDef<string>.Create("camera_type", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string> clear_buffer
				= HSettingDef<string>.Create("clear_buffer", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable, false);
        /// <summary>
        /// Only "gray", "raw", "rgb" and "yuv" are listed. The constructor passes
        /// imageFormat.ColorSpace.ToString() for this parameter, so that text has to match one of
        /// these.
        /// </summary>
        public static readonly HSettingDef<string> color_space
				= HSettingDef<string>.Create("color_space", GetKindEnum.PreDefined, true, ["gray", "raw", "rgb", "yuv"], false);
        public static readonly HSettingDef<long> delay_after_stop
				= HSettingDef<long>.Create("delay_after_stop", GetKindEnum.PreDefined, true, null, false);
        public static readonly HSettingDef<string> device
				= HSettingDef<string>.Create("device", GetKindEnum.Dynamic, false, null, false);
        public static readonly HSettingDef<string> external_trigger
				= HSettingDef<string>.Create("external_trigger", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string> @field
				= HSettingDef<string>.Create("field", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string[]> generic
				= HSettingDef<string[]>.Create("generic", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> do_abort_grab
				= HSettingDef<long>.Create("do_abort_grab", GetKindEnum.No, true, null, false);
        public static readonly HSettingDef<string> do_write_configuration
				= HSettingDef<string>.Create("do_write_configuration", GetKindEnum.No, true, null, false);
        public static readonly HSettingDef<long> grab_timeout
				= HSettingDef<long>.Create("grab_timeout", GetKindEnum.PreDefined, true, null, false);
        public static readonly HSettingDef<long> horizontal_resolution
				= HSettingDef<long>.Create("horizontal_resolution", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> image_available
				= HSettingDef<long>.Create("image_available", GetKindEnum.Dynamic, false, HSettingDef.ZeroOne, false);
        public static readonly HSettingDef<long> image_height
				= HSettingDef<long>.Create("image_height", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> image_width
				= HSettingDef<long>.Create("image_width", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> line_in
				= HSettingDef<long>.Create("line_in", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string> name
				= HSettingDef<string>.Create("name", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> num_buffers
				= HSettingDef<long>.Create("num_buffers", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> num_buffers_await_delivery
				= HSettingDef<long>.Create("num_buffers_await_delivery", GetKindEnum.Dynamic, false, null, false);
        /// <summary>
        /// WhenSettingsLoaded binds this entry to TotalBufferUnderrun.
        /// </summary>
        public static readonly HSettingDef<long> num_buffers_underrun
				= HSettingDef<long>.Create("num_buffers_underrun", GetKindEnum.Dynamic, false, null, false);
        public static readonly HSettingDef<long> port
				= HSettingDef<long>.Create("port", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> raw_buffer_padding_bytes
				= HSettingDef<long>.Create("raw_buffer_padding_bytes", GetKindEnum.PreDefined, false, null, false);
        /// <summary>
        /// Only "image" or "blob" are listed as accepted values.
        /// </summary>
        public static readonly HSettingDef<string> raw_buffer_type
				= HSettingDef<string>.Create("raw_buffer_type", GetKindEnum.PreDefined, false, ["image", "blob"], false);
        public static readonly HSettingDef<string> revision
				= HSettingDef<string>.Create("revision", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string> split_param_values_into_dwords
				= HSettingDef<string>.Create("split_param_values_into_dwords", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable, false);
        public static readonly HSettingDef<string> start_async_after_grab_async
				= HSettingDef<string>.Create("start_async_after_grab_async", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable, false);
        public static readonly HSettingDef<long> start_column
				= HSettingDef<long>.Create("start_column", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> start_row
				= HSettingDef<long>.Create("start_row", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<long> streaming_mode
				= HSettingDef<long>.Create("streaming_mode", GetKindEnum.PreDefined, false, HSettingDef.ZeroOne, false);
        public static readonly HSettingDef<long> vertical_resolution
				= HSettingDef<long>.Create("vertical_resolution", GetKindEnum.PreDefined, false, null, false);
        public static readonly HSettingDef<string> @volatile
				= HSettingDef<string>.Create("volatile", GetKindEnum.PreDefined, true, HSettingDef.DisableEnable, false);
        public static readonly HSettingDef<string[]> workarounds
				= HSettingDef<string[]>.Create("workarounds", GetKindEnum.PreDefined, false, null, false);

		//##################################################################################################################
		//#### Device Settings
		//##################################################################################################################

		public override 		System.Collections.ObjectModel.ReadOnlyCollection<HSettingDef>
			SettingsPredefined { get; }
			=
				new (
					new List<HSettingDef>
						{
							available_callback_types,
							available_param_names,
							bits_per_channel,
							buffer_is_incomplete,
							buffer_timestamp,
							camera_type,
							clear_buffer,
							color_space,
							device,
							@field,
							generic,
							grab_timeout,
							horizontal_resolution,
							image_available,
							image_height,
							image_width,
							line_in,
							name,
							num_buffers,
							num_buffers_await_delivery,
							num_buffers_underrun,
							port,
							raw_buffer_padding_bytes,
							external_trigger,
							raw_buffer_type,
							revision,
							split_param_values_into_dwords,
							start_async_after_grab_async,
							start_column,
							start_row,
							streaming_mode,
							vertical_resolution,
							delay_after_stop,
							do_abort_grab,
							do_write_configuration,
							workarounds,
							@volatile
						}
				);

        /// <summary>
        /// Opens the device straight away, so a constructed instance already holds an open
        /// acquisition handle. If OpenFramegrabber throws, the constructor throws too and
        /// WhenOpened is never reached.
        /// </summary>
        public
	    HOpenScopeUSB3Vision(
			HalconFrameGrabberUSB3Vision frameGrabber,
			HalconDeviceIdentifier device,
		    HImageFormat imageFormat,
			IEnumerable<HSettingOpenBase> genericSettings,
		    IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings
		)
	        :
	        base(frameGrabber, imageFormat, serializedDeviceSettings)
        {
			// The generic settings are turned into one value that is passed as the Generic
			// argument of OpenFramegrabber below.
			var genericSettingsTuple = ConstructGeneric(genericSettings);

	        // Only the interface name, colour bits, colour space, generic tuple and device
	        // identifier come from the arguments. Sizes and offsets are passed as 0, field,
	        // trigger and camera type as "default", and port and line-in as -1.
	        HOperatorSet.OpenFramegrabber(
				// "Name",
				frameGrabber.InterfaceType.ToString(),
				// "HorizontalResolution", "VerticalResolution", "ImageWidth", "ImageHeight",
				0, 0, 0, 0,
				// "StartRow", "StartColumn", "Field", "BitsPerChannel", "ColorSpace", "Generic",
				0, 0, "default", imageFormat.ColorBits, imageFormat.ColorSpace.ToString(), genericSettingsTuple,
				// "ExternalTrigger", "CameraType",
				"default", "default",
				// "Device", "Port", "LineIn", "AcqHandle"
				device.Identifier, -1, -1, out var acqHandle);

			// Has to run after OpenFramegrabber, because the handle exists only once that call has
			// returned.
			WhenOpened(acqHandle);
		}

        /// <summary>
        /// Receives the loaded settings and keeps typed references to the four feature settings.
        /// </summary>
        protected override void
		WhenSettingsLoaded(List<HSetting> settings)
        {
			// Runs the base handling first, so the base class has processed the list before the
			// entries are picked out here.
			base.WhenSettingsLoaded(settings);

			// FirstOrDefault gives null when no entry matches, and casting null leaves the
			// property null. An entry whose type is not HSettingNumeric<long> makes the cast throw
			// InvalidCastException.
			TotalBufferUnderrun = (HSettingNumeric<long>)
			settings.FirstOrDefault(v => v.Def.Equals(num_buffers_underrun));

			// Same lookup and cast rules as above, for the buffer_timestamp descriptor.
			FrameTimeStamp = (HSettingNumeric<long>)
			settings.FirstOrDefault(v => v.Def.Equals(buffer_timestamp));

			// Same lookup for buffer_is_incomplete. The descriptor declares 0/1 values, so a value
			// of 1 marks the buffer as incomplete.
			IsBufferIncomplete = (HSettingNumeric<long>)
			settings.FirstOrDefault(v => v.Def.Equals(buffer_is_incomplete));

			// Cast to HSetting<string>, because the volatile descriptor holds string values.
			Volatile = (HSetting<string>)
			settings.FirstOrDefault(v => v.Def.Equals(@volatile));
		}

		//##################################################################################################################
		//#### Feasures
		//##################################################################################################################

        public HSettingNumeric<long> TotalBufferUnderrun { get; private set; }

        /// <summary>
        /// Like the other feature properties, this is set only in WhenSettingsLoaded and stays null
        /// until then.
        /// </summary>
        public HSettingNumeric<long> FrameTimeStamp { get; private set; }

        /// <summary>
        /// Holds the buffer_is_incomplete setting, or null if the loaded list has no such entry.
        /// </summary>
        public HSettingNumeric<long> IsBufferIncomplete { get; private set; }

        //##### HVolatile

        public HSetting<string> Volatile { get; private set; }

		//#############################################################################################################
		//#### IRegisterCallback
		//#############################################################################################################

		public override
		string GetVideoSourceName()
			=>  (string)(AcqHandle.GetParam(GenApiSFNC.DeviceVendorName.ToString()) + " " + AcqHandle.GetParam(GenApiSFNC.DeviceModelName.ToString()));

        /// <summary>
        /// Takes the SyncRoot lock for the whole registration and the HALCON mutex only around the
        /// native call. The returned IDisposable has to be disposed to unregister the callback.
        /// </summary>
        public override
	    IDisposable RegisterCallbackType(
		    HTuple acqHandle,
		    HCallbackTypes callback,
		    HalconAPI.HFramegrabberCallback callbackDelegate,
		    HMutex mutex)
        {
			// EnterScope releases SyncRoot when the method returns, after the disposable has been
			// created.
			using var o = SyncRoot.EnterScope();
			// The native pointer does not keep callbackDelegate alive. The caller has to keep the
			// delegate reachable for as long as the callback stays registered.
			var callbackPointer = Marshal.GetFunctionPointerForDelegate(callbackDelegate);
			// The callback type's integer value is passed as the user context argument of
			// SetFramegrabberCallback.
			var type = callback;

			// Register the callback
			using (mutex.CreateDisposableLock())
				HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), callbackPointer, (int)type);

	        // Unregistering passes a null pointer (0) and a zero context for the same callback
	        // type. It takes only the HALCON mutex, not SyncRoot. A Reactive Disposable.Create
	        // action runs only on the first Dispose, so a second Dispose does nothing.
	        var d = Disposable.Create(
		        () =>
			        {
				        // Holds the same mutex as registration, so removing the callback cannot
				        // overlap other HALCON calls that use this mutex.
				        using (mutex.CreateDisposableLock())
							HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), 0, 0);
			        }
			);

	        // After this returns, SyncRoot is released. The caller then owns the only way to
	        // remove the callback.
	        return d;
        }
	}
}
