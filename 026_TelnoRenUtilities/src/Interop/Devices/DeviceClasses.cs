using System;

namespace TelnoRen.Utilities.Interop.Devices
{
    /// <summary>
    /// Device classes used with Win32 APIs.
    /// </summary>
    public static class DeviceClasses
    {
        /// <summary>
        /// Device interface classes.
        /// </summary>
        public static class DeviceInterfaceClasses
        {
            /// <summary>
            /// HID devices used by input applications, such as mice.
            /// </summary>
            public static readonly DeviceClassInfo Hid
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_HID",
                    "HID collections.",
                    new Guid("{4d1e55b2-f16f-11cf-88cb-001111000030}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Mouse devices.
            /// </summary>
            public static readonly DeviceClassInfo Mouse
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_MOUSE",
                    "Mouse devices.",
                    new Guid("{378DE44C-56EF-11D1-BC8C-00A0C91405DD}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Keyboard devices.
            /// </summary>
            public static readonly DeviceClassInfo Keyboard
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_KEYBOARD",
                    "Keyboard devices.",
                    new Guid("{884b96c3-56ef-11d1-bc8c-00a0c91405dd}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Advanced Configuration and Power Interface (ACPI) memory devices.
            /// </summary>		
            public static readonly DeviceClassInfo Memory
                = new DeviceClassInfo(
                    "GUID_DEVICE_MEMORY",
                    "Advanced Configuration and Power Interface (ACPI) memory devices.",
                    new Guid("{3FD0F03D-92E0-45FB-B75C-5ED8FFB01021}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Advanced Configuration and Power Interface (ACPI) processor devices.
            /// </summary>
            public static readonly DeviceClassInfo Processor
                = new DeviceClassInfo(
                    "GUID_DEVICE_PROCESSOR",
                    "Advanced Configuration and Power Interface (ACPI) processor devices.",
                    new Guid("{97FADB10-4E33-40AE-359C-8BEF029DBDD0}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Com ports.
            /// </summary>
            public static readonly DeviceClassInfo ComPort
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_COMPORT",
                    "Com ports",
                    new Guid("{86E0D1E0-8089-11D0-9CE4-08003E301F73}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Plug and Play (PnP) serial ports.
            /// </summary>
            public static readonly DeviceClassInfo SerialPort
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_SERENUM_BUS_ENUMERATOR",
                    "Plug and Play (PnP) serial ports.",
                    new Guid("{4D36E978-E325-11CE-BFC1-08002BE10318}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// USB devices.
            /// </summary>
            public static readonly DeviceClassInfo UsbDevice
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_USB_DEVICE",
                    "USB devices",
                    new Guid("{A5DCBF10-6530-11D2-901F-00C04FB951ED}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// USB host controllers
            /// </summary>
            public static readonly DeviceClassInfo UsbHost
             = new DeviceClassInfo(
                "GUID_DEVINTERFACE_USB_HOST_CONTROLLER",
                "USB host controllers",
                new Guid("{3ABF6F2D-71C4-462A-8A92-1E6861E6AF27}"),
                DeviceClassType.Interface);
            /// <summary>
            /// USB hubs.
            /// </summary>
            public static readonly DeviceClassInfo UsbHub
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_USB_HUB",
                    "USB hubs",
                    new Guid("{F18A0E88-C30C-11D0-8815-00A0C906BED8}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Volume devices.
            /// </summary>
            public static readonly DeviceClassInfo Volume
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_VOLUME ",
                    "Volume devices",
                    new Guid("{53F5630D-B6BF-11D0-94F2-00A0C91EFB8B}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Hard disk storage devices.
            /// </summary>
            public static readonly DeviceClassInfo Disk
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_DISK ",
                    "Hard disk storage devices.",
                    new Guid("{53F56307-B6BF-11D0-94F2-00A0C91EFB8B}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Partition devices.
            /// </summary>
            public static readonly DeviceClassInfo Partition
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_PARTITION ",
                    "Partition devices.",
                    new Guid("{53F5630A-B6BF-11D0-94F2-00A0C91EFB8B}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Bluetooth radios.
            /// 
            /// Device setup class: Bluetooth (HCI) radio
            /// </summary>
            public static readonly DeviceClassInfo Bluetooth
                = new DeviceClassInfo(
                    "GUID_BTHPORT_DEVICE_INTERFACE",
                    "Bluetooth radios.",
                    new Guid("{0850302A-B344-4fda-9BE9-90576B8D46F0}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Display views that are supported by display adapters.
            /// </summary>
            public static readonly DeviceClassInfo DisplayAdapter
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_DISPLAY_ADAPTER",
                    "Display views that are supported by display adapters.",
                    new Guid("{5B45201D-F2F2-4F3B-85BB-30FF1F953599}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Display monitors.
            /// </summary>
            public static readonly DeviceClassInfo Monitor
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_MONITOR",
                    "Display monitors.",
                    new Guid("{E6F07B5F-EE97-4a90-B076-33F57BF4EAA7}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Child devices of display devices.
            /// </summary>
            public static readonly DeviceClassInfo VideoOutputArrival
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_VIDEO_OUTPUT_ARRIVAL",
                    "Child devices of display devices.",
                    new Guid("{1AD9E4F0-F88D-4360-BAB9-4C2D55E564CD}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// Network devices.
            /// </summary>	
            public static readonly DeviceClassInfo Net
                = new DeviceClassInfo(
                    "GUID_DEVINTERFACE_NET",
                    "Network devices.",
                    new Guid("{CAC88484-7515-4C03-82E6-71A87ABAC361}"),
                    DeviceClassType.Interface);
            /// <summary>
            /// 1394 bus devices.
            /// </summary>	
            public static readonly DeviceClassInfo Ieee1394
                = new DeviceClassInfo(
                    "BUS1394_CLASS_GUID",
                    "1394 bus devices.",
                    new Guid("{6BDD1FC1-810F-11d0-BEC7-08002BE2092F}"),
                    DeviceClassType.Interface);
            /// <summary>			
            /// IEC-61883 devices.
            /// </summary>
            public static readonly DeviceClassInfo Iec61883
                = new DeviceClassInfo(
                    "GUID_61883_CLASS",
                    "IEC-61883 devices.",
                    new Guid("{7EBEFBC0-3200-11d2-B4C2-00A0C9697D07}"),
                    DeviceClassType.Interface);
        }

        /// <summary>
        /// Device classes used during device setup.
        /// </summary>
        public static class DeviceSetupClasses
        {
            /// <summary>
            /// Mice and other pointing devices
            /// </summary>
            public static readonly DeviceClassInfo Mouse
                = new DeviceClassInfo("Mouse", "Mice and other pointing devices", new Guid("{4d36e96f-e325-11ce-bfc1-08002be10318}"), DeviceClassType.Setup);
            /// <summary>
            /// DVD/CD-ROM drives
            /// </summary>
            public static readonly DeviceClassInfo CDROM
                = new DeviceClassInfo("CDROM", "DVD/CD-ROM drives", new Guid("{4D36E965-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Disk drives
            /// </summary>
            public static readonly DeviceClassInfo DiskDrive
                = new DeviceClassInfo("DiskDrive", "Disk drives", new Guid("{4D36E967-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Display adapters
            /// </summary>
            public static readonly DeviceClassInfo Display
                = new DeviceClassInfo("Display", "Display adapters", new Guid("{4D36E968-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Floppy controllers
            /// </summary>
            public static readonly DeviceClassInfo FDC
                = new DeviceClassInfo("FDC", "Floppy controllers", new Guid("{4D36E969-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Floppy drives
            /// </summary>
            public static readonly DeviceClassInfo FloppyDisk
                = new DeviceClassInfo("FloppyDisk", "Floppy drives", new Guid("{4D36E980-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Hard drive controllers
            /// </summary>
            public static readonly DeviceClassInfo HDC
                = new DeviceClassInfo("HDC", "Hard drive controllers", new Guid("{4D36E96A-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Input devices
            /// </summary>
            public static readonly DeviceClassInfo HIDClass
                = new DeviceClassInfo("HIDClass", "Input devices", new Guid("{745A17A0-74D3-11D0-B6FE-00A0C90F57DA}"), DeviceClassType.Setup);
            /// <summary>
            /// IEEE 1394 Bus host controllers
            /// </summary>
            public static readonly DeviceClassInfo IEEE1394
                = new DeviceClassInfo("1394", "IEEE 1394 Bus host controllers", new Guid("{6BDD1FC1-810F-11D0-BEC7-08002BE2092F}"), DeviceClassType.Setup);
            /// <summary>
            /// Imaging devices
            /// </summary>
            public static readonly DeviceClassInfo Image
                = new DeviceClassInfo("Image", "Imaging devices", new Guid("{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}"), DeviceClassType.Setup);
            /// <summary>
            /// Keyboards
            /// </summary>
            public static readonly DeviceClassInfo Keyboard
                = new DeviceClassInfo("Keyboard", "Keyboards", new Guid("{4D36E96B-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Modems
            /// </summary>
            public static readonly DeviceClassInfo Modem
                = new DeviceClassInfo("Modem", "Modems", new Guid("{4D36E96D-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Monitors
            /// </summary>
            public static readonly DeviceClassInfo Monitor
                = new DeviceClassInfo("Monitor", "Monitors", new Guid("{4d36e96e-e325-11ce-bfc1-08002be10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Network adapters
            /// </summary>
            public static readonly DeviceClassInfo Net
                = new DeviceClassInfo("Net", "Network adapters", new Guid("{4D36E972-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Storage controllers
            /// </summary>
            public static readonly DeviceClassInfo SCSIAdapter
                = new DeviceClassInfo("SCSIAdapter", "Storage controllers", new Guid("{4D36E97B-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// System devices
            /// </summary>
            public static readonly DeviceClassInfo System
                = new DeviceClassInfo("System", "System devices", new Guid("{4D36E97D-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Universal Serial Bus controllers
            /// 
            /// Relevant to HID as HID directly uses USB.
            /// </summary>
            public static readonly DeviceClassInfo UsbControllers
                = new DeviceClassInfo("USB", "Universal Serial Bus controllers", new Guid("{36FC9E60-C465-11CF-8056-444553540000}"), DeviceClassType.Setup);
            /// <summary>
            /// Com ports
            /// </summary>
            public static readonly DeviceClassInfo Ports
                = new DeviceClassInfo("Ports", "Ports (COM & LPT)", new Guid("{4D36E978-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Sound, video and game controllers
            /// </summary>
            public static readonly DeviceClassInfo Media
                = new DeviceClassInfo("Media", "Sound, video and game controllers", new Guid("{4D36E96C-E325-11CE-BFC1-08002BE10318}"), DeviceClassType.Setup);
            /// <summary>
            /// Other devices
            /// </summary>
            public static readonly DeviceClassInfo OtherDevices
                = new DeviceClassInfo("Unknown", "Other devices", new Guid("{4d36e97e-e325-11ce-bfc1-08002be10318}"), DeviceClassType.Setup);
        }

    }
}
