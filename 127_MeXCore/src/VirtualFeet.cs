/*
 * Supplies frames without hardware, either from a fixed 32 by 32 sample pressure map with noise
 * added or by replaying a binary-serialized session file padded with empty frames. Each read waits
 * one read period, uses the static map when no session was loaded, and otherwise hands out the
 * next replay frame until the session runs out; init rewinds the replay.
 */
using System;
using System.Threading;

namespace MeXCore
{
 [Serializable()]  
 public class VirtualFeet : DeviceReader
 {
  public VirtualFeet(string name, DeviceSettings settings)
   : base(name, settings)
  {
  }

  public VirtualFeet(string name, DeviceSettings settings, string sessionName)
   : base(name, settings){     
   System.IO.Stream s = System.IO.File.OpenRead(sessionName);
   System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
   sessionData = (SessionData)formatter.Deserialize(s);
   // Drops the first frame, then pads the session with twenty empty frames at index 32, at the
   // start and at the end.
   sessionData.deleteFrame(0);
   for (int i = 0; i < 20; i++)
   {
    sessionData.insertFrame(32, Frame.getEmptyFrame(sessionData.getFramesHeight(), sessionData.getFramesWidth()), sessionData.getTimestamp(33).Subtract(new TimeSpan(1)));
   }
   for (int i = 0; i < 20; i++)
   {
    // Each prepended frame is stamped one tick before the current first frame, so timestamps keep
    // rising.
    sessionData.insertFrame(0, Frame.getEmptyFrame(sessionData.getFramesHeight(), sessionData.getFramesWidth()), sessionData.getTimestamp(0).Subtract(new TimeSpan(1)));
   }
   // Each appended frame is stamped one tick after the current last frame.
   for (int i = 0; i < 20; i++) { sessionData.addFrame(Frame.getEmptyFrame(sessionData.getFramesHeight(), sessionData.getFramesWidth()), sessionData.getTimestamp(sessionData.FramesCount - 1).Add(new TimeSpan(1))); } 
   sessionData.Name = "Virtual Feet";
   Settings.MaxPressure = sessionData.getMaxPressure();
   firstframe = 0;
  }

  int firstframe = 0;
  SessionData sessionData;

  protected override void init()
  {
   firstframe = 0;
   base.init();
  }

  protected Frame readStaticFrameFromDevice(out DateTime timestamp)
  {
   Frame result = new Frame(settings.FrameSize.Height, settings.FrameSize.Width);
   for (int i = 0; i < settings.FrameSize.Height; i++)
    for (int j = 0; j < settings.FrameSize.Width; j++)
     result.setData(result.Height - i - 1, j, exampleData.getData(j + settings.FrameLocation.X, i + settings.FrameLocation.Y));
   result.LowerBound = 0;
   result.UpperBound = settings.MaxPressure;
   SampleData.addNoise(result, settings.MaxPressure / 7);
   timestamp = DateTime.Now;
   return result;
  }

  static Frame exampleData = new Frame(32, 32, SampleData.feet2);
  protected override Frame readFrameFromDevice(out DateTime timestamp)
  {
   Thread.Sleep(settings.ReadPeriod);
   if (sessionData == null) return readStaticFrameFromDevice(out timestamp);
   timestamp = DateTime.Now;
   // Past the last frame the replay yields null instead of wrapping around.
   if (firstframe >= sessionData.FramesCount) return null;
   // Returns a clone, so callers cannot alter the stored session frame.
   return sessionData.getFrame(firstframe++).cloneFrame();
  }
 }
}
