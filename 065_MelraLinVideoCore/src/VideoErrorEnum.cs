namespace MelraLin.Video.Core
{
	public enum VideoErrorEnum
	{
		/// <summary>
		/// Unknown is value 0, the value an unset ErrorType holds.
		/// </summary>
		Unknown,

		NotEnoughSystemResources,

		//couldn't connect to device, file, etc
		CouldNotConnectToVideoSource,
		CouldNotConnectToAudioSource,

		//couldn't find the screen-cap module for some reason
		CouldNotFindMediaLooksScreenCaptureFilter,
		CouldNotFindADirectshowFilter,

		//because of framerate variability (camera needs to do better job or we need buffers)
		LargeFPSFluctuation,

		OutOfMemory,

		PointGreyMissingSDK,

		DeviceLost,
		DriverProblem,
		DeviceNeedsUpdate,
		FailedToReadParameterFromDevice,
		FailedToWriteParameterToDevice,
		/// <summary>
		/// Values are implicit ordinals; inserting a member earlier renumbers every later one.
		/// </summary>
		FailedToRunCommandOnDevice,
		None,
		CameraControlledElsewhere,
		CameraResetting,
		/// <summary>
		/// A video exception with no more specific reason (message only, or wrapping a non-video error).
		/// </summary>
		VideoError,
		/// <summary>
		/// The capture worker could not open or start the source.
		/// </summary>
		TriggerError,
		// Reasons the camera parts (024, 037, 043, 048, 051, 103) raise.
		Other,
		Error,
		InvalidOperation,
		ConfigurationError,
		ConfigurationQueryError,
		CameraApiPropertyError,
		CameraNotFound,
		CameraError,
		LostConnection,
		BufferFull,
		CouldNotCreateVideoInstance,
		CouldNotStartCapture,
		FailedStartAcquisition,
		FailedStopAcquisition,
		AcquisitionStopFailed,
		VideoNotCompatible,
		SpinnakerError,
		InternalError_GetValueFailed,
		InvalidOperation_DeviceNotOpen,
		InvalidOperation_DeviceIsCapturingImages,
		ACCESS_DENIED,
		UnknownError = Unknown,
		// Reasons the DirectShow part (108) raises.
		// (explicit value: after the alias above it would otherwise repeat Unknown + 1)
		MissingFilter = ACCESS_DENIED + 1,
		UnsupportedSetting,
		VideoInputInUse,
		UnsupportedVideoFormat,
		// Reasons the device layer of 120 (VideoDevice, Capture/AcquisitionScope) and 061 raise.
		StreamerOpenFailedException,
		StreamerStartFailedException,
		StreamerStopFailedException,
		StreamerCloseFailedException,
		NoWiFiException,
		HistoricalBufferUnderrun,
		RealTimeFrameMissed,
		CaptureFailure,
		BufferOverrun,
		NoError = None,
		// Reasons the mobile-camera part (061) raises.
		// (explicit value: after the alias above it would otherwise repeat None + 1)
		GatheringFailed = BufferOverrun + 1,
		DeviceOpen,
		DeviceClose,
		DeviceStart,
		DeviceStop,
		// Reasons the frame gathering of a take reports (077 TakeCaptureSourceVideo/MotionCapture).
		NotValidDevice,
		RequestedInsufficientData,
		NoFramesInInterval,
		CouldNotPrepareBuffers,
		HolderDisposedTimeout,
		CaptureFailed = CaptureFailure,
		// Reasons of the lesson screen capture (077 LessonScreenCaptureModel, 071 AnalysisLessonRecordingVM).
		// (explicit value: after the alias above it would otherwise repeat CaptureFailure + 1)
		AudioSourceNotFound = HolderDisposedTimeout + 1,
		VideoSourceNotFound,
		ArgumentOutOfRange,
		AudioSourceDeviceConnectionFailed = CouldNotConnectToAudioSource,
		AudioCaptureDeviceNotFoundError = AudioSourceNotFound,
		// Names 071 VideoDeviceConfigDialogVM and Settings/Camera/CameraConfigSettings{DirectShow,UEye}VM catch
		// (aliases of the reasons the device layer raises), then two reasons no part raises (new).
		ConnectionFailed = CouldNotConnectToVideoSource,
		CannotOpen = StreamerOpenFailedException,
		StartFailed = StreamerStartFailedException,
		Disconnected = LostConnection,
		// (explicit value: after the aliases above it would otherwise repeat LostConnection + 1)
		ApplicationRestartRequired = ArgumentOutOfRange + 1,
		CouldNotChangeSource,
	}
}
