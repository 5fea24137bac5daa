/*
 * Holds debug camera options: a count that defaults to two, and an enabled flag that defaults to
 * off.
 */
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program
{
   public class DebugCamerasSettings
   {
      public DebugCamerasSettings()
      {
         NumCameras = 2;
      }

      public int NumCameras { get; set; }
      public bool IsEnabled { get; set; }
   }
}
