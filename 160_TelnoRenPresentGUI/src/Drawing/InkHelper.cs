/*
 * Holds shared ink-drawing settings in static properties and makes sure the ink save file exists,
 * creating its directory and an empty file when either is missing.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.IO;

namespace TelnoRen.Present.GUI.Drawing
{
    public class InkHelper
    {
        public static double StrokeSize { get; set; }
        public static SolidColorBrush StrokeBrush { get; set; }
        public static Brush FillBrush { get; set; }
        public static InkCanvasEditingMode EditingMode { get; set; }
        public static string SaveFile { get; set; }
        
        public static void ProcessDirectory(string p)
        {
            // With p = "C:\Data" this gives "C:\Data\Drawing.ink"; when that file already exists
            // the method returns early, so it is never truncated.
            SaveFile = p + "\\Drawing.ink";
            if (Directory.Exists(p))
            {
                if (File.Exists(SaveFile))
                    return;
                File.Create(SaveFile).Dispose();
            }
            else
            {
                Directory.CreateDirectory(p);
                File.Create(SaveFile).Dispose();
            }
        }
    }
}
