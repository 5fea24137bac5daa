using System;
using System.IO.Ports;
using System.Threading;

namespace EltaZa.LightingControl
{
  public class LightingControl : ILightingControl
  {
    /// <summary>
    /// Empty default handlers let the events be raised without a null check.
    /// </summary>
    public event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged = (sender, args) => { };

    public event EventHandler<LightingControlErrorEventArgs> Error = (sender, args) => { };

    public event EventHandler<TriggerEnabledChangedEventArgs> TriggerEnabledChanged = (sender, args) => { };

    private bool _isConnected = false;
    private DateTime? _lastCommandTime = null;
    private SerialPort _probePort = null;

    // 20 milliseconds is way too fast.  Must have at least 50
    private TimeSpan CommandMinimumTimePeriod = TimeSpan.FromMilliseconds(50);

    public LightingControl() { }

    public string ComPort { get; private set; }

    public bool IsConnected
    {
      get
      {
        return this._isConnected;
      }
      private set
      {
        // Raises IsConnectedChanged only on an actual change. Unlike NotifyError, it does not
        // catch exceptions thrown by handlers.
        if (this._isConnected == value)
        {
          return;
        }

        this._isConnected = value;
        this.IsConnectedChanged(this, new IsConnectedChangedEventArgs(value));
      }
    }

    /// <summary>
    /// Turns the lights on with the specified transition type.
    /// </summary>
    /// <param name="transition"></param>
    /// <returns>
    /// Returns true if the command is received.
    /// </returns>
    public bool LightsOn(LightingTransition transition)
    {
      bool sendSuccessful;

      switch (transition)
      {
        case LightingTransition.LinearDim:
          sendSuccessful = this.SendString('\u0014' + "8704020BFF2049" + '\r');
          break;
        case LightingTransition.Instant:
          sendSuccessful = this.SendString('\u0014' + "87040201FF2053" + '\r');
          break;
        // Transitions other than LinearDim and Instant throw before anything is sent.
        default:
          throw new NotImplementedException("Transition " + transition + " is not implemented.");
      }

      if (sendSuccessful)
      {
        ClearError();
      }

      return sendSuccessful;
    }

    /// <summary>
    /// Turns the lights off with the specified transition type.
    /// </summary>
    /// <param name="transition"></param>
    /// <returns>
    /// Returns true if the command is received.
    /// </returns>
    public bool LightsOff(LightingTransition transition)
    {
      bool sendSuccessful;

      switch (transition)
      {
        case LightingTransition.LinearDim:
          sendSuccessful = this.SendString('\u0014' + "8704020CFF2048" + '\r');
          break;
        case LightingTransition.Instant:
          sendSuccessful = this.SendString('\u0014' + "87040202FF2052" + '\r');
          break;
        default:
          throw new NotImplementedException("Transition not implemented.");
      }

      if (sendSuccessful)
      {
        ClearError();
      }

      return sendSuccessful;
    }

    /// <summary>
    /// Adjust the lights to a specified percentage.
    /// </summary>
    /// <param name="dimPercentage"></param>
    /// <returns>
    /// True, if the communication with the flare was successful. 
    /// Returns false otherwise.
    /// </returns>
    public bool LightsDimToPercentage(uint dimPercentage)
    {
      var targetString = this.GetDimCommandString(dimPercentage);

      bool result = this.SendString(targetString);

      if (result)
      {
        ClearError();
      }

      return result;
    }

    public bool ToggleTrigger1(bool enabled)
    {
      bool result;

      if (enabled)
      { // Address = 0x03
        result = this.SendString('\u0014' + "87040203FF2051" + '\r');
      }
      else
      { // Address = 0x03
        result = this.SendString('\u0014' + "87040203FF2150" + '\r');
      }

      // Raised only after a successful write, and before ClearError.
      if (result)
        this.TriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, enabled));

      if (result)
      {
        ClearError();
      }

      return result;

    }

    public bool ToggleTrigger2(bool enabled)
    {
      bool result;

      if (enabled)
      { // Address = 0x04
        result = this.SendString('\u0014' + "87040204FF2050" + '\r');
      }
      else
      { // Address = 0x04
        result = this.SendString('\u0014' + "87040204FF214F" + '\r');
      }
      if (result)
      {
        this.TriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, enabled));
      }

      if (result)
      {
        ClearError();
      }

      return result;
    }

    /// <summary>
    /// The result arrives later on the serial port's DataReceived thread. If the device never
    /// replies, IsConnected is left unchanged.
    /// </summary>
    public void UpdateIsConnectedAsync()
    {
      SerialPort port = null;
      try
      {
        this.ReleaseProbePort();
        port = CreateSerialPort(this.ComPort);
        this._probePort = port;

        port.Open();
        port.DataReceived += TestConnectionDataReceived;
        // The probe writes the same command as ToggleTrigger1(true) but raises no
        // TriggerEnabledChanged event.
        port.Write('\u0014' + "87040203FF2051" + '\r');
      }
      catch (Exception)
      {
        // A port that fails to open sets IsConnected false here without raising Error.
        this.ReleasePort(port);
        this.IsConnected = false;
      }
    }

    private void ReleaseProbePort()
    {
      this.ReleasePort(Interlocked.Exchange(ref this._probePort, null));
    }

    private void ReleasePort(SerialPort port)
    {
      if (port != null)
      {
        port.DataReceived -= TestConnectionDataReceived;
        port.Dispose();
      }
    }

    public void PIM_Sleep()
    {
      Thread.Sleep(50);
    }

    public void Connect(string comPortName)
    {
      // Null or empty names are rejected before ComPort is changed.
      if (string.IsNullOrEmpty(comPortName))
      {
        throw new ArgumentException(
          string.Format("Must specify a valid com port: '{0}'", comPortName),
          "comPortName");
      }

      this.ComPort = comPortName;
      // Returns before the probe result is known.
      this.UpdateIsConnectedAsync();
    }

    /// <summary>
    /// Only 0, 5, 10, 15, 20, 25 and 50 are recognised. Any other value sends the same command as
    /// 10, and 0 sends the same command as LightsOff(LinearDim).
    /// </summary>
    private string GetDimCommandString(uint dimPercentage)
    {
      switch (dimPercentage)
      {
        case 0:
          return '\u0014' + "8704020CFF2048" + '\r';
        case 5:
          return '\u0014' + "87040205FF204F" + '\r';
        case 10:
          return '\u0014' + "87040206FF204E" + '\r';
        case 15:
          return '\u0014' + "87040207FF204D" + '\r';
        case 20:
          return '\u0014' + "87040208FF204C" + '\r';
        case 25:
          return '\u0014' + "87040209FF204B" + '\r';
        case 50:
          return '\u0014' + "8704020AFF204A" + '\r';
        default:
          return '\u0014' + "87040206FF204E" + '\r';
      }
    }

    /// <summary>
    /// Forwards the string data to the serial port.
    /// </summary>
    /// <param name="data"></param>
    /// <returns>
    /// Returns true if the serialport could be aquired.
    /// </returns>
    private bool SendString(string data)
    {
      // Enforces at least CommandMinimumTimePeriod between sends by blocking the calling thread.
      // Example: if the last send was at t=0 ms and this one starts at t=20 ms, it sleeps 30 ms.
      var sendAttemptDate = DateTime.Now;

      if (_lastCommandTime != null)
      {
        var diffBetweenRuns = sendAttemptDate - _lastCommandTime.Value;

        if (diffBetweenRuns < CommandMinimumTimePeriod)
        {
          Thread.Sleep(
            CommandMinimumTimePeriod - diffBetweenRuns);
        }
      }

      try
      {
        // Each send opens a new port and closes it again. True means the write completed, not that
        // the device acknowledged it.
        this.ReleaseProbePort();
        var port = CreateSerialPort(this.ComPort);

        port.Open();
        port.Write(data);
        port.Close();
        // Records the time after the write, and only after a successful write, so
        // failed sends do not reset the spacing.
        _lastCommandTime = DateTime.Now;
        return true;
      }
      catch (Exception ex)
      {
        // Failures are reported through IsConnected and the Error event and are never thrown to
        // the caller.
        this.IsConnected = false;
        this.NotifyError("Flare™ not connected, please check your COM port.", ex);
        return false;
      }
    }

    private void NotifyError(string errorMessage, Exception e = null)
    {
      // Exceptions thrown by handlers are swallowed so that a faulty subscriber cannot break a
      // send or a probe.
      try
      {
        this.Error(this,
          new LightingControlErrorEventArgs(
            isError: true,
            portName: this.ComPort,
            errorMessage: errorMessage,
            exception: e));
      }
      catch (Exception) { }
    }

    private void ClearError()
    {
      try
      {
        this.Error(this,
          new LightingControlErrorEventArgs(
            isError: false,
            portName: this.ComPort,
            errorMessage: "No error.",
            exception: null));
      }
      catch (Exception) { }
    }

    private void NotifyIsConnectedChanged(bool isConnected)
    {
      try
      {
        this.IsConnectedChanged(
          this,
          new IsConnectedChangedEventArgs(isConnected));
      }
      catch (Exception) { }
    }

    private void TestConnectionDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      try
      {
        var sendingPort = sender as SerialPort;

        if (sendingPort == null)
          return;

        if (!sendingPort.IsOpen)
          sendingPort.Open();

        // Gives the rest of the reply time to arrive before it is read.
        Thread.Sleep(100);

        var readExisting = sendingPort.ReadExisting();

        // NOTE: I don't know why, but reopening the com port
        // and disposing of the port here fixes the problem of rapidly cycling
        // com ports and having invisible lighting devices connected.
        // If you remove this, then when two data packets are returned from the device
        // it may cause the application to assume that communication is working.
        sendingPort.Dispose();

        // A reply containing "PA" counts as connected. Any other reply counts as disconnected.
        if (readExisting.Contains("PA"))
        {
          this.IsConnected = true;
          ClearError();
        }
        else
        {
          this.IsConnected = false;
        }
      }
      catch (Exception ex)
      {
        this.IsConnected = false;
        this.NotifyError("The Flare™ connection was lost on " + ComPort + ". Please make sure the device has power,\r\n" +
          "is plugged into your computer, and your com port settings are correct.   \r\n" +
          "\r\n" +
          "If you still receive this error, please contact technical support.", ex);
      }
    }

    private static SerialPort CreateSerialPort(string portName)
    {
      // These settings must match the controller. The 500 ms timeouts bound how long each read or
      // write can block.
      var port = new SerialPort(portName)
      {
        BaudRate = 4800,
        Parity = Parity.None,
        StopBits = StopBits.One,
        DataBits = 8,
        Handshake = Handshake.None,
        DtrEnable = true,
        ReadTimeout = 500,
        WriteTimeout = 500
      };

      return port;
    }
  }
}
