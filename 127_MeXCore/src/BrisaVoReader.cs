/*
 * Reads frames from a sensor device over a serial port. init derives frame and buffer sizes from
 * Settings, reopens the port, sends setup commands, then sends one request and flushes the reply.
 * readFrameFromDevice sends a request per frame, waits until one full frame is buffered, and wraps
 * readBuffer in a Frame starting at the FrameLocation offset. testSpeed reruns shutdown and init
 * with a different FramesPerRequest and counts frames per second. Port, buffers and sync object
 * are NonSerialized, so init must run before any read to rebuild them.
 */
namespace MeXCore {
  using System;
  using System.IO.Ports;
  using System.Threading;
  using System.Drawing;

  [Serializable]
  public class BrisaVoReader : DeviceReader {
    [NonSerialized]
    private SerialPort port;
    [NonSerialized]
    private object syncRoot;
    [NonSerialized]
    private byte[] readBuffer;
    [NonSerialized]
    private byte[] writeBuffer;
    private int readPosition;
    private int writePosition;
    private byte[][] frames;
    private int frameCount;
    private int frameIndex;
    private DateTime lastReadTime;
    [NonSerialized]
    private Thread clearThread;

  public BrisaVoReader(string name, BrisaVoSettings settings)
    : base(name, settings) {
  }

  protected override void init() {
    base.init();

    // Bytes per frame are height times width times bytes per sensor, so a 16x16 device at 2 bytes
    // per sensor gives 512 bytes; with 4 frames per request the read buffer is 2048 bytes.
    Settings.BytesInFrame = Settings.DeviceSize.Height * Settings.DeviceSize.Width
      * Settings.BytesPerSensor;
    Settings.ReadBufferSize = Settings.BytesInFrame * Settings.FramesPerRequest;

    syncRoot = new object();

    // Closes a port left open by an earlier init so the port can be opened again.
    if (port != null && port.IsOpen) {
      port.Close();
    }

    port = new SerialPort(Settings.PortName, Settings.BaudRate,
            Settings.ParityType, Settings.DataBits, Settings.StopBitsType);
    port.ReadBufferSize = Settings.ReadBufferSize;
    port.WriteBufferSize = Settings.WriteBufferSize;
    port.Open();

    // Text commands: a FramesPerRequest of 4 sends "N4\n", and the delay goes out the same way
    // with a "D" prefix.
    port.Write("N" + Settings.FramesPerRequest + "\n");
    port.Write("D" + Settings.Delay + "\n");

    // Runs once: it requests data, waits, discards both buffers, and throws if bytes are still
    // arriving 100 ms later.
    for (int i = 0; i < 1; i++) {
      dataRequest();
      Thread.Sleep(100);

      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      Thread.Sleep(100);

      if (port.BytesToRead > 0) {
        throw new Exception("Still not empty");
      }
    }

    // Buffers are built here because they are not serialized.
    readBuffer = new byte[Settings.ReadBufferSize];
    writeBuffer = new byte[Settings.WriteBufferSize];

    readPosition = 0;
    writePosition = 0;
    frameCount = 0;
    frameIndex = 0;
    frames = null;
    }

  public int testSpeed(int framesPerRequest, int framesToRead,
	  int maxReadPeriodSec) {
    int oldFramesPerRequest = Settings.FramesPerRequest;

    // Scratch buffer only; the bytes read are counted, never parsed.
    byte[] buf = new byte[100000];

    Settings.FramesPerRequest = framesPerRequest;
    shutdown();
    init();

    int rb = 0;
    int fullReadLength = Settings.BytesInFrame * framesToRead;
    int req = 1;
    // Integer division, so 100 frames at 30 per request allows 3 requests.
    int totalRequests = framesToRead / framesPerRequest;
    DateTime start = DateTime.Now;
    int lastReceivedFrames = 0;

    dataRequest();

    while (rb < fullReadLength) {
      TimeSpan timeSpent = DateTime.Now - start;

      if (timeSpent.TotalSeconds >= maxReadPeriodSec) {
        break;
      }

      // Issues another request once most of the earlier ones have arrived: with 10 frames per
      // request, request 2 needs more than 6 frames received, and request 3 more than 16.
      if (req < totalRequests
	  && (req - 1) * Settings.FramesPerRequest < lastReceivedFrames - 0.6
	  * Settings.FramesPerRequest) {
        dataRequest();
        req++;
      }

      // Drains the port, then stops once nothing new arrives during a 15 ms pause.
      while (true) {
        if (port.BytesToRead > 0) {
          rb += port.Read(buf, 0, buf.Length);
        }

        Thread.Sleep(15);

        if (port.BytesToRead <= 0) {
          break;
        }
      }

      lastReceivedFrames = rb / Settings.BytesInFrame;
    }

    shutdown();

    DateTime end = DateTime.Now;

    Settings.FramesPerRequest = oldFramesPerRequest;

    // At least one second avoids dividing by zero; 300 frames in 2.7 s counts as 2 s and returns
    // 150.
    int seconds = Math.Max(1, (int)(end - start).TotalSeconds);
    return lastReceivedFrames / seconds;
  }

  protected override void shutdown() {
    base.shutdown();

    if (port != null && port.IsOpen) {
      port.Close();
    }
  }

  private void dataRequest() {
    port.Write(" ");
  }

  protected override Frame readFrameFromDevice(out DateTime timestamp) {
    int framePosition;

    timestamp = DateTime.Now;

    // Stale bytes are discarded so the frame read belongs to this request.
    if (port.BytesToRead > 0) {
      port.DiscardInBuffer();
    }
    if (port.BytesToRead > 0) {
      throw new Exception("Buffer is still not empty!");
    }

    dataRequest();

    Thread.Sleep(settings.ReadPeriod);

    // After ReadPeriod, polls up to AttemptsToRead minus one more times; 5 attempts at 20 ms add
    // at most 80 ms.
    for (int cycle = 1; port.BytesToRead < Settings.BytesInFrame
	&& cycle < Settings.AttemptsToRead; cycle++) {
      Thread.Sleep(Settings.MsToWait);
    }

    // On timeout the partial data is dropped and a service frame of FrameSize is returned.
    if (port.BytesToRead < Settings.BytesInFrame) {
      port.DiscardInBuffer();
      Size s = Settings.FrameSize;
      return Frame.getServiceFrame(
    s.Height, Settings.FrameSize.Width);
    }

    // Only one frame is taken; later frames of a multi-frame reply are discarded by the next call.
    port.Read(readBuffer, 0, Settings.BytesInFrame);

    // Byte offset of FrameLocation: 2 bytes per sensor at (3,1) with a width of 10 gives
    // 2*(10+3)=26.
    framePosition = Settings.BytesPerSensor
	* (Settings.FrameLocation.Y * Settings.FrameSize.Width + Settings.FrameLocation.X);

    {
      var s = Settings.FrameSize;
      return new Frame(s.Height, Settings.FrameSize.Width, readBuffer, framePosition,
    Settings.BytesPerSensor, true);
    }
  }

  /// <summary>
  /// Clearing runs on a background thread, so the caller does not block.
  /// </summary>
  public virtual void clearPort() {
    clearThread = new Thread(new ThreadStart(clearPortInThread));
    clearThread.IsBackground = true;
    clearThread.Start();
  }

  private void clearPortInThread() {
    if (port == null || !port.IsOpen) {
      return;
    }

    port.DiscardInBuffer();
    port.DiscardOutBuffer();
    Thread.Sleep(Settings.MsToWait);

    // Repeats until no data arrives during a MsToWait pause.
    while (port.BytesToRead > 0) {
      port.DiscardInBuffer();
      port.DiscardOutBuffer();
      Thread.Sleep(Settings.MsToWait);
    }
  }

  public BrisaVoSettings Settings {
	  get {
      return (BrisaVoSettings)settings;
	  }
	  set {
      // Only exactly BrisaVoSettings is accepted; subclasses and other types are ignored
      // silently.
      if (value.GetType().Equals(typeof(BrisaVoSettings))) {
		    settings = value;
      }
	  }
  }
  }
}
