/*
 * Exposes the devices a capture can use as observable lists. It also turns raw force plate and
 * pressure pad devices into pairs of device plus setup info. Derived classes supply the audio and
 * video lists and push the paired results into the protected source lists, which this base class
 * disposes. Matching against the setup happens in two static helpers, which drop any device the
 * setup does not describe.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using AudioDevice = MelraLin.Collect.Core.Audio.IAudioDevice;
using TelnoRen.Model.Interfaces;
using MelraLin.Collect.Core.ForcePlate;
using System;

namespace TelnoRen.Model.Capture.BusinessLogic
{
    public abstract class DevicesToCapture : IDisposable
    {
        /// <summary>
        /// These are the writable lists behind the read-only public properties. Derived classes
        /// fill them, and Dispose releases them.
        /// </summary>
        protected readonly SourceList<ForcePlateDeviceWithInfo> ForcePlatesList = new SourceList<ForcePlateDeviceWithInfo>();
        protected readonly SourceList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorModel> LaunchMonitorsList = new SourceList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorModel>();
        protected readonly SourceList<PressurePadDeviceWithInfo> PressurePadsList = new SourceList<PressurePadDeviceWithInfo>();

        protected DevicesToCapture()
        {
        }

        protected abstract IObservableList<AudioDevice> AudioDevicesList { get; }
        public abstract IObservableList<IVideoDeviceModelDevice> VideoDevices { get; }

        public IObservableList<AudioDevice> AudioDevices => AudioDevicesList;

        public IObservableList<ForcePlateDeviceWithInfo> ForcePlates => ForcePlatesList;

        public IObservableList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorModel> LaunchMonitors => LaunchMonitorsList;

        public IObservableList<PressurePadDeviceWithInfo> PressurePads => PressurePadsList;

        /// <summary>
        /// Pairs each device with the first setup entry that has the same identifier type and whose
        /// identifier is either the not-set placeholder or equal to the device's. If the layout
        /// lists this device, that entry's LayoutDeviceId must match too. Because the first match
        /// wins, the order of setup.ForcePlates decides between candidates, and a device with no
        /// match is skipped. Results are produced lazily on enumeration.
        /// </summary>
        internal static IEnumerable<ForcePlateDeviceWithInfo> TransformFp(Setup.DeviceSetup setup,
            IEnumerable<IForcePlateDevice> devices)
        {
            foreach (var device in devices)
            {
                // The is var pattern always succeeds, so setting may be null, which means the
                // layout has no entry for the device and any LayoutDeviceId is accepted. It is
                // looked up again for every candidate v.
                var info =
                    setup.ForcePlates.FirstOrDefault(v => (setup.DeviceLayout?.ForcePlates.FirstOrDefault(s => s.Equals(device.Identifier)))
                                                          is var setting 
                                                          && v.Identifier.Type.Equals(device.Identifier.Type)
                                                          && (v.Identifier.Identifier == "ForcePlateIdentifier-NotSet" 
                                                              || v.Identifier.Identifier == device.Identifier.Identifier) 
                                                          && (setting is null || setting.LayoutDeviceId == v.LayoutDeviceId));
                if (info != null)
                    yield return new ForcePlateDeviceWithInfo(device,
                        new Setup.ForcePlateInfo(device.Identifier, device.Address, info.Version, info.CenterPosition,
                            info.Anchor, info.RotationCcw, info.Orientation, info.Name, info.Id, info.LayoutDeviceId));
            }
        }

        /// <summary>
        /// Uses the same matching as TransformFp, but passes the setup entry on unchanged instead
        /// of rebuilding it with the device's identity.
        /// </summary>
        internal static IEnumerable<PressurePadDeviceWithInfo> TransformPp(Setup.DeviceSetup setup,
                               IEnumerable<MelraLin.Collect.Core.PressurePad.IPressurePadDevice> devices)
        {
            foreach (var device in devices)
            {
                var info =
                    setup.PressurePads.FirstOrDefault(v => (setup.DeviceLayout?.PressurePads.FirstOrDefault(s => s.Equals(device.Identifier)))
                       is var setting
                                                          && v.Identifier.Type.Equals(device.Identifier.Type)
                                                          && (v.Identifier.Identifier == "PressurePadIdentifier-NotSet" 
                                                              || v.Identifier.Identifier == device.Identifier.Identifier)
                                                              && (setting is null || setting.LayoutDeviceId == v.LayoutDeviceId));
                if (info != null)
                    yield return new PressurePadDeviceWithInfo(device, info);
            }
        }

        public virtual void Dispose()
        {
            ForcePlatesList.Dispose();
            PressurePadsList.Dispose();
            LaunchMonitorsList.Dispose();
        }
    }
}
