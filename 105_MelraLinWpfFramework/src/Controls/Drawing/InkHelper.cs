/*
 * Holds the ink drawing settings: editing mode, stroke size, a red stroke brush and a transparent
 * fill brush. On construction it ensures that an InkSample folder under the application data
 * folder holds a Drawing.ink file.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Controls.Drawing;

public sealed class InkHelper
{
    public InkHelper()
    {
        EditingMode = InkCanvasEditingMode.Ink;

        StrokeBrush = new SolidColorBrush(Colors.Red);
        // Alpha 0 makes the fill fully transparent.
        FillBrush = new SolidColorBrush(new Color { A = 0 });
        StrokeSize = 2.5;

        string enc = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string devenc = System.IO.Path.Combine(enc, "InkSample");
        ProcessDirectory(devenc);
    }

    public double StrokeSize { get; set; }

    public Color StrokeColor
    {
        get => StrokeBrush.Color;
        set => StrokeBrush.Color = value;
    }

    public InkCanvasEditingMode EditingMode { get; set; }

    private SolidColorBrush StrokeBrush { get; }
    private SolidColorBrush FillBrush { get; }

    /// <summary>
    /// Returns a new brush with the current color, so callers cannot change the shared StrokeBrush
    /// that StrokeColor edits.
    /// </summary>
    public SolidColorBrush CloneStrokeBrush()
        => new (StrokeBrush.Color);

    public SolidColorBrush CloneFillBrush()
        => new (FillBrush.Color);

    private string SaveFile { get; set; } = null!;

    /// <summary>
    /// Creates only what is missing. An existing Drawing.ink keeps its contents, and a newly
    /// created file is empty and closed at once by the using declaration.
    /// </summary>
    private void ProcessDirectory(string p)
    {
        SaveFile = System.IO.Path.Combine(p, "Drawing.ink");

        if (System.IO.Directory.Exists(p))
        {
            if (System.IO.File.Exists(SaveFile) == false)
            {
                using var _ = System.IO.File.Create(SaveFile);
            }
        }
        else
        {
            System.IO.Directory.CreateDirectory(p);
            using var _ = System.IO.File.Create(SaveFile);
        }
    }
}
