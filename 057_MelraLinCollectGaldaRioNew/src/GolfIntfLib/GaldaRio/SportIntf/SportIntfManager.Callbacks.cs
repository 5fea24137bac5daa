/*
 * Turns notifications from a native radar library into .NET events on SportIntfManager. Each
 * callback comes in pairs. A static handler receives a context pointer that wraps a GCHandle to
 * the manager, recovers the instance, converts native payloads (structs, UTF-8 byte buffers) into
 * managed values, and calls a protected instance method. That method raises the matching event
 * through Dispatcher.Invoke, passing the manager as sender followed by the payload. Nothing is
 * raised when Dispatcher or the event is null. Most static handlers also drop the notification
 * once the manager reports Disposing; the three discovery handlers do not check this.
 */
using MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.Sport;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelraLin.Collect.GaldaRioNew.GolfIntfLib.GaldaRio.SportIntf
{

    public partial class SportIntfManager
    {
        /// <summary>
        /// The context must be a pointer produced by GCHandle.ToIntPtr for this manager;
        /// GCHandle.FromIntPtr throws on a zero pointer. If the handle's target is not a
        /// SportIntfManager, the as-cast yields null and the ?. call drops the notification. This
        /// handler has no Disposing check, so it can forward while the manager is being torn down.
        /// </summary>
        private static void OnRadarDeviceDiscoveryStarted(UIntPtr context, int connectionType)
        {
            (GCHandle.FromIntPtr((IntPtr)context).Target as SportIntfManager)?.RadarDeviceDiscoveryStarted(connectionType);
        }

        /// <summary>
        /// Raises the event only when both Dispatcher and a subscriber list exist; otherwise the
        /// notification is silently lost. The arguments are passed positionally after the sender,
        /// so the event's delegate type must accept (sender, connectionType) in that order.
        /// </summary>
        protected void RadarDeviceDiscoveryStarted(int connectionType)
        {
            if (Dispatcher != null && OnRadarDeviceDiscoveryStartedEvent != null)
            {
                Dispatcher.Invoke(OnRadarDeviceDiscoveryStartedEvent, this, connectionType);
            }
        }

        /// <summary>
        /// Forwards connectionType and index unchanged; no range check is made on index at this
        /// layer. Like the started and finished handlers, it skips the Disposing check.
        /// </summary>
        private static void OnRadarDeviceDiscovered(UIntPtr context, int connectionType, int index)
        {
            (GCHandle.FromIntPtr((IntPtr)context).Target as SportIntfManager)?.RadarDeviceDiscovered(connectionType, index);
        }

        /// <summary>
        /// Subscribers receive (sender, connectionType, index); the dispatch pattern matches
        /// RadarDeviceDiscoveryStarted.
        /// </summary>
        protected void RadarDeviceDiscovered(int connectionType, int index)
        {
            if (Dispatcher != null && OnRadarDeviceDiscoveredEvent != null)
            {
                Dispatcher.Invoke(OnRadarDeviceDiscoveredEvent, this, connectionType, index);
            }
        }

        /// <summary>
        /// Third handler of the discovery set, and the last one here that forwards without looking
        /// at Disposing.
        /// </summary>
        private static void OnRadarDeviceDiscoveryFinished(UIntPtr context, int connectionType)
        {
            (GCHandle.FromIntPtr((IntPtr)context).Target as SportIntfManager)?.RadarDeviceDiscoveryFinished(connectionType);
        }

        /// <summary>
        /// Same null-guarded dispatch as the other discovery methods, with only the connection type
        /// as payload.
        /// </summary>
        protected void RadarDeviceDiscoveryFinished(int connectionType)
        {
            if (Dispatcher != null && OnRadarDeviceDiscoveryFinishedEvent != null)
            {
                Dispatcher.Invoke(OnRadarDeviceDiscoveryFinishedEvent, this, connectionType);
            }
        }

        /// <summary>
        /// The guard returns early while the manager is disposing, so no event fires during
        /// teardown. A null target passes the guard and is then skipped by the ?. call. Every
        /// handler from here down follows this guard-then-forward order.
        /// </summary>
        private static void OnRadarOperatorStatusChanged(UIntPtr context, OperatorStatus operatorStatus)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarOperatorStatusChanged(operatorStatus);
        }

        /// <summary>
        /// operatorStatus is passed exactly as the native side supplied it; no managed conversion
        /// happens for this type.
        /// </summary>
        protected void RadarOperatorStatusChanged(OperatorStatus operatorStatus)
        {
            if (Dispatcher != null && OnRadarOperatorStatusChangedEvent != null)
            {
                Dispatcher.Invoke(OnRadarOperatorStatusChangedEvent, this, operatorStatus);
            }
        }

        /// <summary>
        /// The uint count is forwarded untouched; this layer does not interpret or accumulate it.
        /// </summary>
        private static void OnRadarNotifyResetConnection(UIntPtr context, uint count)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotifyResetConnection(count);
        }

        /// <summary>
        /// Subscribers receive (sender, count), with count still typed as uint.
        /// </summary>
        protected void RadarNotifyResetConnection(uint count)
        {
            if (Dispatcher != null && OnRadarNotifyResetConnectionEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotifyResetConnectionEvent, this, count);
            }
        }

        /// <summary>
        /// Carries no payload besides the context; subscribers learn only that the notification
        /// happened.
        /// </summary>
        private static void OnRadarNotifyRearLegNotOpen(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotifyRearLegNotOpen();
        }

        /// <summary>
        /// Invoked with the sender as the only argument, so the event delegate must take a single
        /// parameter.
        /// </summary>
        protected void RadarNotifyRearLegNotOpen()
        {
            if (Dispatcher != null && OnRadarNotifyRearLegNotOpenEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotifyRearLegNotOpenEvent, this);
            }
        }

        /// <summary>
        /// Another payload-free notification. It uses the same handle recovery and Disposing guard
        /// as the handlers above.
        /// </summary>
        private static void OnRadarNotifyHardwareInitializationFail(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotifyHardwareInitializationFail();
        }

        /// <summary>
        /// Dispatches with only the sender, like RadarNotifyRearLegNotOpen.
        /// </summary>
        protected void RadarNotifyHardwareInitializationFail()
        {
            if (Dispatcher != null && OnRadarNotifyHardwareInitializationFailEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotifyHardwareInitializationFailEvent, this);
            }
        }

        /// <summary>
        /// Payload-free; the condition is reported only through the event firing, not through any
        /// stored state here.
        /// </summary>
        private static void OnRadarNotifyFirmwareIsEvaluationVersion(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotifyFirmwareIsEvaluationVersion();
        }

        /// <summary>
        /// Sender-only dispatch; nothing is recorded on the manager.
        /// </summary>
        protected void RadarNotifyFirmwareIsEvaluationVersion()
        {
            if (Dispatcher != null && OnRadarNotifyFirmwareIsEvaluationVersionEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotifyFirmwareIsEvaluationVersionEvent, this);
            }
        }

        /// <summary>
        /// The native-facing name uses AVR in upper case, while the managed method and event use
        /// Avr. Searches across both layers need both spellings.
        /// </summary>
        private static void OnRadarDidSynchronizeAVR(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarDidSynchronizeAvr();
        }

        /// <summary>
        /// Sender-only dispatch once the guard in the static handler has passed.
        /// </summary>
        protected void RadarDidSynchronizeAvr()
        {
            if (Dispatcher != null && OnRadarDidSynchronizeAvrEvent != null)
            {
                Dispatcher.Invoke(OnRadarDidSynchronizeAvrEvent, this);
            }
        }

        /// <summary>
        /// The same casing split as the AVR handler applies: the handler says DSP, while the method
        /// and event say Dsp.
        /// </summary>
        private static void OnRadarDidSynchronizeDSP(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarDidSynchronizeDsp();
        }

        /// <summary>
        /// Sender-only dispatch, with no payload.
        /// </summary>
        protected void RadarDidSynchronizeDsp()
        {
            if (Dispatcher != null && OnRadarDidSynchronizeDspEvent != null)
            {
                Dispatcher.Invoke(OnRadarDidSynchronizeDspEvent, this);
            }
        }

        /// <summary>
        /// The last of the three synchronization notifications. It has no payload and the same
        /// Disposing guard.
        /// </summary>
        private static void OnRadarDidSynchronizePi(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarDidSynchronizePi();
        }

        /// <summary>
        /// Sender-only dispatch.
        /// </summary>
        protected void RadarDidSynchronizePi()
        {
            if (Dispatcher != null && OnRadarDidSynchronizePiEvent != null)
            {
                Dispatcher.Invoke(OnRadarDidSynchronizePiEvent, this);
            }
        }

        /// <summary>
        /// Copies NativeStatus field by field into the managed Status before the manager is looked
        /// up, so the copy runs even when the result is then discarded for a disposing target.
        /// Because unmanagedStatus is declared without initialization, C# requires every field of
        /// Status to be assigned before it is passed on. If a field is added to Status, a line must
        /// be added here or this will not compile.
        /// </summary>
        private static void OnRadarStatusChanged(UIntPtr context, NativeStatus status)
        {
            GaldaRio.Sport.Status unmanagedStatus;

            unmanagedStatus.Active = status.Active;
            // An enum cast is unchecked in C#. A native value with no matching IoStatusEnum member
            // passes through as an undefined enum value rather than failing.
            unmanagedStatus.IoStatus = (GaldaRio.Sport.IoStatusEnum)status.IoStatus;
            unmanagedStatus.AvrConnected = status.AvrConnected;
            unmanagedStatus.DspPowerOff = status.DspPowerOff;
            unmanagedStatus.Leveling = status.Leveling;
            unmanagedStatus.DspConnected = status.DspConnected;
            unmanagedStatus.DspArming = status.DspArming;
            unmanagedStatus.DspArmed = status.DspArmed;
            unmanagedStatus.DspTracking = status.DspTracking;
            unmanagedStatus.DspTemperature = status.DspTemperature;
            unmanagedStatus.PowerSaveMode = status.PowerSaveMode;

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarStatusChanged(unmanagedStatus);
        }

        /// <summary>
        /// Subscribers receive the converted managed Status, not the native struct.
        /// </summary>
        protected void RadarStatusChanged(Status status)
        {
            if (Dispatcher != null && OnRadarStatusChangedEvent != null)
            {
                Dispatcher.Invoke(OnRadarStatusChangedEvent, this, status);
            }
        }

        /// <summary>
        /// TiltRollStatus arrives already in the type the event uses, so it is forwarded without
        /// conversion.
        /// </summary>
        private static void OnRadarTiltRollStatusChanged(UIntPtr context, TiltRollStatus tiltRollStatus)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarTiltRollStatusChanged(tiltRollStatus);
        }

        /// <summary>
        /// Dispatches (sender, tiltRollStatus) under the usual Dispatcher and subscriber null
        /// checks.
        /// </summary>
        protected void RadarTiltRollStatusChanged(TiltRollStatus tiltRollStatus)
        {
            if (Dispatcher != null && OnRadarTiltRollStatusChangedEvent != null)
            {
                Dispatcher.Invoke(OnRadarTiltRollStatusChangedEvent, this, tiltRollStatus);
            }
        }

        /// <summary>
        /// BatteryStatus is forwarded as received, with no copying into another type.
        /// </summary>
        private static void OnRadarBatteryStatusChanged(UIntPtr context, BatteryStatus batteryStatus)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarBatteryStatusChanged(batteryStatus);
        }

        /// <summary>
        /// Subscribers receive (sender, batteryStatus).
        /// </summary>
        protected void RadarBatteryStatusChanged(BatteryStatus batteryStatus)
        {
            if (Dispatcher != null && OnRadarBatteryStatusChangedEvent != null)
            {
                Dispatcher.Invoke(OnRadarBatteryStatusChangedEvent, this, batteryStatus);
            }
        }

        /// <summary>
        /// PeripheralStatus is forwarded unchanged, in the same way as the tilt/roll and battery
        /// handlers.
        /// </summary>
        private static void OnRadarPeripheralStatusChanged(UIntPtr context, PeripheralStatus peripheralStatus)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarPeripheralStatusChanged(peripheralStatus);
        }

        /// <summary>
        /// Subscribers receive (sender, peripheralStatus).
        /// </summary>
        protected void RadarPeripheralStatusChanged(PeripheralStatus peripheralStatus)
        {
            if (Dispatcher != null && OnRadarPeripheralStatusChangedEvent != null)
            {
                Dispatcher.Invoke(OnRadarPeripheralStatusChangedEvent, this, peripheralStatus);
            }
        }

        /// <summary>
        /// The byte code is passed raw; no lookup or validation of its meaning is done here.
        /// </summary>
        private static void OnRadarNotSupportedDSPFirmwareApplication(UIntPtr context, byte dspFirmwareApplication)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotSupportedDspFirmwareApplication(dspFirmwareApplication);
        }

        /// <summary>
        /// The native name keeps DSP in upper case; the method and event use Dsp.
        /// </summary>
        protected void RadarNotSupportedDspFirmwareApplication(byte dspFirmwareApplication)
        {
            if (Dispatcher != null && OnRadarNotSupportedDspFirmwareApplicationEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotSupportedDspFirmwareApplicationEvent, this, dspFirmwareApplication);
            }
        }

        /// <summary>
        /// The sensor model byte is forwarded raw, in the same pattern as the firmware-application
        /// handler.
        /// </summary>
        private static void OnRadarNotSupportedDSPSensorModel(UIntPtr context, byte dspSensorModel)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotSupportedDspSensorModel(dspSensorModel);
        }
        /// <summary>
        /// Subscribers receive (sender, dspSensorModel) as a byte.
        /// </summary>
        protected void RadarNotSupportedDspSensorModel(byte dspSensorModel)
        {
            if (Dispatcher != null && OnRadarNotSupportedDspSensorModelEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotSupportedDspSensorModelEvent, this, dspSensorModel);
            }
        }

        /// <summary>
        /// Payload-free notification, guarded against disposal like the rest.
        /// </summary>
        private static void OnRadarNotSupportedLicenseKey(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarNotSupportedLicenseKey();
        }

        /// <summary>
        /// Sender-only dispatch.
        /// </summary>
        protected void RadarNotSupportedLicenseKey()
        {
            if (Dispatcher != null && OnRadarNotSupportedLicenseKeyEvent != null)
            {
                Dispatcher.Invoke(OnRadarNotSupportedLicenseKeyEvent, this);
            }
        }

        /// <summary>
        /// Builds a managed TextMessage. Since it is an unassigned local struct, both Source and
        /// Msg must be set before use. Msg is decoded from the whole buffer, with no length
        /// argument.
        /// </summary>
        private static void OnRadarTextMessage(UIntPtr context, NativeTextMessage textMessage)
        {
            TextMessage unmanagedTextMessage;

            unmanagedTextMessage.Source = textMessage.Source;

            // The second constructor argument is false, so malformed UTF-8 bytes are replaced with
            // U+FFFD instead of throwing inside a native callback.
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            // Trim removes NULs only at the ends. A buffer of h, i, NUL, NUL gives "hi". A buffer
            // of h, i, NUL, x, NUL keeps the inner NUL and gives "hi\0x".
            unmanagedTextMessage.Msg = Utf8Encoding.GetString(textMessage.Msg).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarTextMessage(unmanagedTextMessage);
        }

        /// <summary>
        /// Subscribers receive the decoded TextMessage.
        /// </summary>
        protected void RadarTextMessage(TextMessage textMessage)
        {
            if (Dispatcher != null && OnRadarTextMessageEvent != null)
            {
                Dispatcher.Invoke(OnRadarTextMessageEvent, this, textMessage);
            }
        }

        /// <summary>
        /// Converts NativeBeginTracking into BeginTracking. Two byte buffers are decoded as UTF-8
        /// over their full length and stripped of end NULs, and the numeric fields are copied. As
        /// with Status, every field of the uninitialized struct must be assigned here.
        /// </summary>
        private static void OnRadarBeginTracking(UIntPtr context, GaldaRio.Sport.NativeBeginTracking beginTracking)
        {
            GaldaRio.Sport.BeginTracking unmanagedBeginTracking;

            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            unmanagedBeginTracking.Guid = Utf8Encoding.GetString(beginTracking.Guid).Trim('\0');
            unmanagedBeginTracking.TriggerDateTime = Utf8Encoding.GetString(beginTracking.TriggerDateTime).Trim('\0');
            unmanagedBeginTracking.SensorModel = beginTracking.SensorModel;
            // This cast is unchecked, so an unknown native trigger code becomes an undefined
            // TriggerTypesEnum value.
            unmanagedBeginTracking.TriggerType = (GaldaRio.Sport.TriggerTypesEnum)beginTracking.TriggerType;
            unmanagedBeginTracking.TriggerTimeDelayS = beginTracking.TriggerTimeDelayS;
            unmanagedBeginTracking.EpochTime = beginTracking.EpochTime;

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarBeginTracking(unmanagedBeginTracking);
        }

        /// <summary>
        /// Subscribers receive the managed BeginTracking built above.
        /// </summary>
        protected void RadarBeginTracking(BeginTracking beginTracking)
        {
            if (Dispatcher != null && OnRadarBeginTrackingEvent != null)
            {
                Dispatcher.Invoke(OnRadarBeginTrackingEvent, this, beginTracking);
            }
        }

        /// <summary>
        /// Each buffer arrives with an explicit byte count, and only that many bytes are decoded. A
        /// count larger than the array, or a negative count, makes GetString throw before the
        /// Disposing check is reached.
        /// </summary>
        private static void OnRadarCameraImagesAvailable(UIntPtr context, bool successful, 
            byte[] guid, int sizeOfGuid, 
            bool imagesAvailable, byte[] imagesPath, int sizeOfImagesPath, 
            bool videoAvailable, byte[] videoPath, int sizeOfVideoPath)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            // For example, a 40-byte guid array with sizeOfGuid 36 decodes only the first 36
            // bytes; any NULs at either end of those 36 bytes are then trimmed.
            var managedGuid = Utf8Encoding.GetString(guid, 0, sizeOfGuid).Trim('\0');
            var managedImagesPath = Utf8Encoding.GetString(imagesPath, 0, sizeOfImagesPath).Trim('\0');
            var managedVideoPath = Utf8Encoding.GetString(videoPath, 0, sizeOfVideoPath).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarCameraImagesAvailable(successful, managedGuid, imagesAvailable, managedImagesPath, videoAvailable, managedVideoPath);
        }

        /// <summary>
        /// Subscribers receive six arguments after the sender, in the order success, guid, images
        /// flag, images path, video flag, video path.
        /// </summary>
        protected void RadarCameraImagesAvailable(bool successful, string guid, 
            bool imagesAvailable, string imagesPath, 
            bool videoAvailable, string videoPath)
        {
            if (Dispatcher != null && OnRadarCameraImagesAvailableEvent != null)
            {
                Dispatcher.Invoke(OnRadarCameraImagesAvailableEvent, this, successful, guid, imagesAvailable, imagesPath, videoAvailable, videoPath);
            }
        }

        /// <summary>
        /// Decodes the first size bytes of fileName as UTF-8 and trims end NULs before forwarding
        /// with the success flag.
        /// </summary>
        private static void OnRadarPrcFileCreated(UIntPtr context, bool successful, byte[] fileName, int size)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            var managedFileName = Utf8Encoding.GetString(fileName, 0, size).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarPrcFileCreated(successful, managedFileName);
        }

        /// <summary>
        /// Subscribers receive (sender, successful, fileName).
        /// </summary>
        protected void RadarPrcFileCreated(bool successful, string fileName)
        {
            if (Dispatcher != null && OnRadarPrcFileCreatedEvent != null)
            {
                Dispatcher.Invoke(OnRadarPrcFileCreatedEvent, this, successful, fileName);
            }
        }

        /// <summary>
        /// Same decode-then-forward steps as the PRC file handler. The decoding still runs when the
        /// manager is disposing, because the guard comes after it.
        /// </summary>
        private static void OnRadarLogFileCreated(UIntPtr context, bool successful, byte[] fileName, int size)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            var managedFileName = Utf8Encoding.GetString(fileName, 0, size).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarLogFileCreated(successful, managedFileName);
        }

        /// <summary>
        /// Subscribers receive (sender, successful, fileName).
        /// </summary>
        protected void RadarLogFileCreated(bool successful, string fileName)
        {
            if (Dispatcher != null && OnRadarLogFileCreatedEvent != null)
            {
                Dispatcher.Invoke(OnRadarLogFileCreatedEvent, this, successful, fileName);
            }
        }

        /// <summary>
        /// Payload-free notification.
        /// </summary>
        private static void OnRadarSampleFileDownloadAvailable(UIntPtr context)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarSampleFileDownloadAvailable();
        }

        /// <summary>
        /// Sender-only dispatch.
        /// </summary>
        protected void RadarSampleFileDownloadAvailable()
        {
            if (Dispatcher != null && OnRadarSampleFileDownloadAvailableEvent != null)
            {
                Dispatcher.Invoke(OnRadarSampleFileDownloadAvailableEvent, this);
            }
        }

        /// <summary>
        /// All four counters are forwarded unchanged, and no ratio is computed here. A zero
        /// numChannels or numSamples therefore reaches subscribers as is, and any division is their
        /// concern.
        /// </summary>
        private static void OnRadarSampleFileDownloadProgress(UIntPtr context, uint channel, uint numChannels,
            uint samples, uint numSamples)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarSampleFileDownloadProgress(channel, numChannels, samples, numSamples);
        }

        /// <summary>
        /// Subscribers receive (sender, channel, numChannels, samples, numSamples) in that order.
        /// </summary>
        protected void RadarSampleFileDownloadProgress(uint channel, uint numChannels,
            uint samples, uint numSamples)
        {
            if (Dispatcher != null && OnRadarSampleFileDownloadProgressEvent != null)
            {
                Dispatcher.Invoke(OnRadarSampleFileDownloadProgressEvent, this, channel, numChannels, samples, numSamples);
            }
        }

        /// <summary>
        /// The file name is decoded from its first size bytes and trimmed of end NULs, then
        /// forwarded with the success flag.
        /// </summary>
        private static void OnRadarSampleFileDownloadComplete(UIntPtr context, bool successful, byte[] fileName, int size)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            var managedFileName = Utf8Encoding.GetString(fileName, 0, size).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarSampleFileDownloadComplete(successful, managedFileName);
        }

        /// <summary>
        /// Subscribers receive (sender, successful, fileName).
        /// </summary>
        protected void RadarSampleFileDownloadComplete(bool successful, string fileName)
        {
            if (Dispatcher != null && OnRadarSampleFileDownloadCompleteEvent != null)
            {
                Dispatcher.Invoke(OnRadarSampleFileDownloadCompleteEvent, this, successful, fileName);
            }
        }

        /// <summary>
        /// Upload progress carries the same four unsigned counters as download progress and
        /// forwards them unchanged.
        /// </summary>
        private static void OnRadarSampleFileUploadProgress(UIntPtr context, uint channel, uint numChannels,
            uint samples, uint numSamples)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarSampleFileUploadProgress(channel, numChannels, samples, numSamples);
        }

        /// <summary>
        /// Subscribers receive the same argument shape as RadarSampleFileDownloadProgress.
        /// </summary>
        protected void RadarSampleFileUploadProgress(uint channel, uint numChannels,
            uint samples, uint numSamples)
        {
            if (Dispatcher != null && OnRadarSampleFileUploadProgressEvent != null)
            {
                Dispatcher.Invoke(OnRadarSampleFileUploadProgressEvent, this, channel, numChannels, samples, numSamples);
            }
        }

        /// <summary>
        /// Forwards only the success flag; unlike the download completion, no file name is
        /// reported.
        /// </summary>
        private static void OnRadarSampleFileUploadComplete(UIntPtr context, bool successful)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarSampleFileUploadComplete(successful);
        }

        /// <summary>
        /// Subscribers receive (sender, successful).
        /// </summary>
        protected void RadarSampleFileUploadComplete(bool successful)
        {
            if (Dispatcher != null && OnRadarSampleFileUploadCompleteEvent != null)
            {
                Dispatcher.Invoke(OnRadarSampleFileUploadCompleteEvent, this, successful);
            }
        }

        /// <summary>
        /// Passes bytesWritten and totalBytes through as uint. A percentage would be bytesWritten *
        /// 100 / totalBytes, for example 512 of 2048 gives 25, but that is left to subscribers.
        /// </summary>
        private static void OnRadarWriteFirmwareProgress(UIntPtr context, uint bytesWritten, uint totalBytes)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarWriteFirmwareProgress(bytesWritten, totalBytes);
        }

        /// <summary>
        /// Subscribers receive (sender, bytesWritten, totalBytes).
        /// </summary>
        protected void RadarWriteFirmwareProgress(uint bytesWritten, uint totalBytes)
        {
            if (Dispatcher != null && OnRadarWriteFirmwareProgressEvent != null)
            {
                Dispatcher.Invoke(OnRadarWriteFirmwareProgressEvent, this, bytesWritten, totalBytes);
            }
        }

        /// <summary>
        /// Forwards only the success flag.
        /// </summary>
        private static void OnRadarWriteFirmwareComplete(UIntPtr context, bool successful)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarWriteFirmwareComplete(successful);
        }

        /// <summary>
        /// Subscribers receive (sender, successful).
        /// </summary>
        protected void RadarWriteFirmwareComplete(bool successful)
        {
            if (Dispatcher != null && OnRadarWriteFirmwareCompleteEvent != null)
            {
                Dispatcher.Invoke(OnRadarWriteFirmwareCompleteEvent, this, successful);
            }
        }

        /// <summary>
        /// Decodes two length-delimited UTF-8 buffers, the available version and the zip URL, and
        /// forwards them with two flags. The buffers are decoded even when successful or
        /// updateAvailable is false.
        /// </summary>
        private static void OnRadarFirmwarePackageUpdateAvailable(UIntPtr context, bool successful, bool updateAvailable,
            byte[] versionAvailable, int sizeOfVersionAvailable, byte[] zipUrl, int sizeOfZipUrl)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            var managedversionAvailable = Utf8Encoding.GetString(versionAvailable, 0, sizeOfVersionAvailable).Trim('\0');
            var managedZipUrl = Utf8Encoding.GetString(zipUrl, 0, sizeOfZipUrl).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarFirmwarePackageUpdateAvailable(successful, updateAvailable, managedversionAvailable, managedZipUrl);
        }

        /// <summary>
        /// Subscribers receive (sender, successful, updateAvailable, versionAvailable, zipUrl).
        /// </summary>
        protected void RadarFirmwarePackageUpdateAvailable(bool successful, bool updateAvailable,
            string versionAvailable, string zipUrl)
        {
            if (Dispatcher != null && OnRadarFirmwarePackageUpdateAvailableEvent != null)
            {
                Dispatcher.Invoke(OnRadarFirmwarePackageUpdateAvailableEvent, this, successful, updateAvailable, versionAvailable, zipUrl);
            }
        }

        /// <summary>
        /// Unlike the other progress callbacks, these counters are 64-bit ulong values, so sizes
        /// above 4 GiB are represented.
        /// </summary>
        private static void OnRadarFirmwarePackageDownloadProgress(UIntPtr context, ulong bytesRead, ulong totalBytes)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarFirmwarePackageDownloadProgress(bytesRead, totalBytes);
        }

        /// <summary>
        /// Subscribers receive ulong values and must not assume uint.
        /// </summary>
        protected void RadarFirmwarePackageDownloadProgress(ulong bytesRead, ulong totalBytes)
        {
            if (Dispatcher != null && OnRadarFirmwarePackageDownloadProgressEvent != null)
            {
                Dispatcher.Invoke(OnRadarFirmwarePackageDownloadProgressEvent, this, bytesRead, totalBytes);
            }
        }

        /// <summary>
        /// This handler is protected rather than private, so derived classes can reach it; its
        /// behavior matches the other completion handlers.
        /// </summary>
        protected static void OnRadarFirmwarePackageDownloadComplete(UIntPtr context, bool successful)
        {
            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarFirmwarePackageDownloadComplete(successful);
        }

        /// <summary>
        /// Subscribers receive (sender, successful).
        /// </summary>
        protected void RadarFirmwarePackageDownloadComplete(bool successful)
        {
            if (Dispatcher != null && OnRadarFirmwarePackageDownloadCompleteEvent != null)
            {
                Dispatcher.Invoke(OnRadarFirmwarePackageDownloadCompleteEvent, this, successful);
            }
        }

        /// <summary>
        /// processorID is forwarded as a raw byte. The two file names are each decoded from their
        /// stated byte counts and trimmed of end NULs.
        /// </summary>
        private static void OnRadarFirmwareUpdateAvailable(UIntPtr context, byte processorID,
            byte[] filenameA, int sizeOfFilenameA, byte[] filenameB, int sizeOfFilenameB)
        {
            UTF8Encoding Utf8Encoding = new UTF8Encoding(true, false);
            var managedfileNameA = Utf8Encoding.GetString(filenameA, 0, sizeOfFilenameA).Trim('\0');
            var managedfileNameB = Utf8Encoding.GetString(filenameB, 0, sizeOfFilenameB).Trim('\0');

            var handle = GCHandle.FromIntPtr((IntPtr)context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarFirmwareUpdateAvailable(processorID, managedfileNameA, managedfileNameB);
        }

        /// <summary>
        /// Subscribers receive (sender, processorID, filenameA, filenameB).
        /// </summary>
        protected void RadarFirmwareUpdateAvailable(byte processorID, string filenameA, string filenameB)
        {
            if (Dispatcher != null && OnRadarFirmwareUpdateAvailableEvent != null)
            {
                Dispatcher.Invoke(OnRadarFirmwareUpdateAvailableEvent, this, processorID, filenameA, filenameB);
            }
        }

        /// <summary>
        /// This is the only handler whose context is typed IntPtr instead of UIntPtr, so it goes to
        /// GCHandle.FromIntPtr without a cast.
        /// </summary>
        private static void OnRadarIsBlackListed(IntPtr context)
        {
            var handle = GCHandle.FromIntPtr(context);
            var target = handle.Target as SportIntfManager;

            if (target != null && target.Disposing)
                return;

            target?.RadarIsBlackListed();
        }

        /// <summary>
        /// Sender-only dispatch, under the same Dispatcher and subscriber checks as every other
        /// instance method here.
        /// </summary>
        protected void RadarIsBlackListed()
        {
            if (Dispatcher != null && OnRadarIsBlackListedEvent != null)
            {
                Dispatcher.Invoke(OnRadarIsBlackListedEvent, this);
            }
        }
    }
}
