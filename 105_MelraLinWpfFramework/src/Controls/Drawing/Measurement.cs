/*
 * Pairs a drawing element with its measurement label and records where the label sits on an
 * InkCanvas.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls.Drawing;

public sealed class Measurement : UIElement
{
    public readonly UIElement Drawing, MeasurementText;
    public Point MeasureTextPoint;

    public Measurement(UIElement drawing, UIElement measurementText)
    {
        Drawing = drawing;
        MeasurementText = measurementText;
        // Without a label, MeasureTextPoint stays at its default of (0,0).
        if (MeasurementText == null)
            return;

        MeasureTextPoint = new Point(
            (double)(MeasurementText.GetValue(InkCanvas.LeftProperty) ?? 0),
            (double)(MeasurementText.GetValue(InkCanvas.TopProperty) ?? 0));
    }
}
