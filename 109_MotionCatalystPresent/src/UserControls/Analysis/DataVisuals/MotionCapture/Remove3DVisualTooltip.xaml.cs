/*
 * Turns a click on the XAML-defined RemoveButton into a RemoveRequested event, raised with this
 * control as sender and empty event arguments.
 */
using System.Windows.Controls;
using System;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

public sealed partial class Remove3DVisualTooltip : UserControl
{
    public event EventHandler? RemoveRequested;

    public Remove3DVisualTooltip()
    {
        InitializeComponent();

        RemoveButton.Click += (_, _) => RemoveRequested?.Invoke(this, EventArgs.Empty);
    }
}
