// Stand-in for SciChart: the mouse event data handed to chart modifiers.
using System;
using System.Windows;

namespace SciChart.Core.Utility.Mouse
{
    [Flags]
    public enum MouseModifier
    {
        None = 0,
        Shift = 1,
        Ctrl = 2,
        Alt = 4,
    }

    public class ModifierMouseArgs : EventArgs
    {
        public ModifierMouseArgs()
        {
        }

        public ModifierMouseArgs(Point mousePoint, MouseModifier modifier, int delta)
        {
            MousePoint = mousePoint;
            Modifier = modifier;
            Delta = delta;
        }

        public Point MousePoint { get; set; }

        public MouseModifier Modifier { get; set; }

        /// <summary>Wheel delta; one notch is 120.</summary>
        public int Delta { get; set; }

        public bool Handled { get; set; }
    }
}
