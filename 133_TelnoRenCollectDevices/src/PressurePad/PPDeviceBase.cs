/*
 * Base class for pressure-pad devices that holds the state common to all of them: the device type
 * fixed at construction, the last sample, the last error and a lock object. Subclasses do the
 * hardware work through the abstract members and report back through the protected raise methods
 * and NotifySampleReceived. These update LastSample or LastError before raising the matching
 * event. Exceptions thrown by subscribers are logged and not passed back to the device code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Collect.Devices.PressurePad
{
  public abstract class PPDeviceBase : IPressurePadDevice
  {

    #region fields and properties


    /// <summary>
    /// Updated by NotifySampleReceived to the final sample of each batch, before subscribers are
    /// called.
    /// </summary>
    public IPressureSample LastSample { get; private set; }

    public bool Measuring { get; protected set; }

    public PPError LastError { get; private set; }

    public PressurePadDeviceType PressurePadDeviceType { get; private set; }
    #endregion


    #region Events

    public event EventHandler IsDeviceConnectedChanged;

    /// <summary>
    /// Copying the event to a local first means an unsubscribe between the null check and the call
    /// cannot make the call hit null; the event arguments passed are null.
    /// </summary>
    protected void RaiseIsDeviceConnectedChanged()
    {
      var onIsDeviceConnectedChanged = this.IsDeviceConnectedChanged;
      if (onIsDeviceConnectedChanged != null)
      {
        onIsDeviceConnectedChanged(this, null);
      }
    }
    public event Action<PPDeviceState> StateChanged;

    protected void FireStateChanged(PPDeviceState state)
    {
      var onStateChanged = this.StateChanged;
      if (onStateChanged != null)
      {
        onStateChanged(state);
      }
    }

    public event Action<PPError> Error;

    /// <summary>
    /// Logs first with the device's runtime type, then stores LastError before raising, so the
    /// error is logged even if building or delivering it fails, and subscribers reading LastError
    /// see the new value.
    /// </summary>
    protected void FireError(PPErrorType errorType, string message = "", Exception e = null)
    {
      var exceptionMessage = (e != null) ? e.ToString() : string.Empty;
      Log.Collect.ErrorFormat("PPDeviceBase.FireError: {3} error [{0}]: {1}.\n{2}", errorType, message, exceptionMessage, this.GetType());
      try
      {
        var newError = new PPError(errorType, message, e);
        LastError = newError;
        var onError = this.Error;
        if (onError != null)
        {
         onError(newError);
        }
      }
      catch (Exception exception)
      {
        Log.Collect.Error("BrisaVoDevice2.FireError: Error firing Error event in BrisaVoDevice2.\n" + exception);
      }
    }

    public event Action<IList<IPressureSample>> DataReceived;

    /// <summary>
    /// The batch must be non-null and non-empty: Last() runs outside the try block, so an empty
    /// list throws to the caller and no event is raised.
    /// </summary>
    public void NotifySampleReceived(IList<IPressureSample> samples)
    {
      LastSample = samples.Last();
      try
      {
        var dataReceived = this.DataReceived;
        if (dataReceived != null)
        {
          dataReceived(samples);
        }
      }
      catch (Exception e)
      {
        Log.Collect.Error("PPDeviceBase.NotifySampleReceived(): " + e);
      }
    }

    #endregion


    #region protected fields and properties

    protected IWatchdog Watchdog { get; set; }

    /// <summary>
    /// Nothing here locks on this object; it is there for subclasses to use.
    /// </summary>
    protected readonly object _lockObject = new object();

    #endregion


    protected PPDeviceBase(PressurePadDeviceType type)
    {
      PressurePadDeviceType = type;
    }

    #region public abstract methods and properties

    public abstract bool IsDefinitionFileSupported { get; }

    public abstract PressurePadDeviceType DeviceType { get; }

    public abstract IList<IPressureSample> Read();

    /// <summary>
    /// Reads the data from the specified zip file 
    /// </summary>
    /// <param name="calibrationZipFile">A BrisaVoSensor Calibration Zip file</param>
    public abstract LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationZipFile);

    public abstract void UnloadDefinitionFile();

    public abstract FileInfo GetInstalledDefinitionFileInfo(DirectoryInfo hardwareCalibrationDirectory);

    public abstract string GetSerialNumber();
    public abstract void SetDeviceAddress(string address);
    public abstract string DeviceAddress { get; }

    public abstract bool IsInitialized { get; }

    public abstract void Dispose();

    public abstract void ResetDevice();
    public abstract void Initialize();
    public abstract void Start();


    public abstract void Stop();

    public abstract bool IsDriverInstalled { get; }
    public abstract bool IsDeviceConnectedEventSupported { get; }

    public abstract bool IsSerialNumberSupported { get; }

    public abstract bool IsDefinitionFileLoaded { get; protected set; }

    public abstract bool IsDefinitionFileEnabled { get; set; }

    public abstract bool IsDeviceConnected { get; }

    public abstract bool IsLibraryInstalled { get; }

    public abstract string Name { get; }

    #endregion
  }
}
