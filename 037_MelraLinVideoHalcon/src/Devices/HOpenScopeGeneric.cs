/*
 * Opens a device through the generic frame-grabber path and registers driver callbacks on it. The
 * constructor passes the open settings as generic "key=value" strings, then hands the handle to
 * the base class. It defines no predefined settings, so each device parameter is built from a
 * stored value or from its name alone.
 */
using HalconDotNet;
using MelraLin.Video.Halcon.Devices.USB3Vision;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;

namespace MelraLin.Video.Halcon.Devices;

public sealed class HOpenScopeGeneric : HOpenScopeBase
{
    #region Constructor

    public HOpenScopeGeneric(HalconFrameGrabberGeneric frameGrabber, HalconDeviceIdentifier device, HImageFormat imageFormat, IEnumerable<HSettingOpenBase> genericSettings, IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings = null)
        : base(frameGrabber, imageFormat, serializedDeviceSettings)
    {
        HTuple tuple = ConstructGeneric(genericSettings);

        // Zeroes are passed for size and offset and "default" for field, trigger and camera type;
        // -1 is passed for port and input line.
        HOperatorSet.OpenFramegrabber(
            frameGrabber.InterfaceType.ToString(), 0, 0, 0, 0, 0, 0, // parameters are also overwriteable in genericSettings
            "default", 
            imageFormat.ColorBits, 
            imageFormat.ColorSpace.ToString(), 
            tuple,
            "default", 
            "default", 
            device.Identifier, 
            -1, -1, out var ahv);
        
        WhenOpened(ahv);
    }

    #endregion

    #region Properties

    public override ReadOnlyCollection<HSettingDef> SettingsPredefined { get; } = new ReadOnlyCollection<HSettingDef>([]);
    #endregion

    #region Methods

    public override string GetVideoSourceName()
    {
        // Reads the driver's "Device" parameter and casts it to a string.
        return (string)AcqHandle.GetParam("Device");
    }

    public override IDisposable RegisterCallbackType(HTuple acqHandle, HCallbackTypes callback, HalconAPI.HFramegrabberCallback callbackDelegate, HMutex mutex)
    {
        using Lock.Scope _ = SyncRoot.EnterScope();

        // The pointer does not keep the delegate alive, so the caller must hold a reference to
        // callbackDelegate until the returned disposable has run.
        nint pointerForDelegate = Marshal.GetFunctionPointerForDelegate(callbackDelegate);

        using (mutex.CreateDisposableLock())
        {
            // Registers on the handle passed in, not on AcqHandle, and uses the callback type name
            // as the context value.
            HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), pointerForDelegate, callback.ToString());
        }
        
        IDisposable disposable = Disposable.Create(() =>
        {
            using (mutex.CreateDisposableLock())
            {
                // Unregisters by passing a zero pointer and context, holding the same mutex as
                // during registration.
                HOperatorSet.SetFramegrabberCallback(acqHandle, callback.ToString(), 0, 0);
            }
        });

        return disposable;
    }
    
    #endregion

}
