/*
 * Size helpers that work on width and height separately: Min and Max pick the smaller or larger of
 * each, and Clamp bounds each one between the matching min and max.
 */
using System;
using MelraLin.Utils.Extensions;
using System.Windows;

namespace MelraLin.WpfFramework.Extensions
{
    public static class SizeExtensions
    {
        /// <summary>
        /// Example: (10,50) with (20,30) gives (10,30).
        /// </summary>
        public static Size Min(this Size s, Size min) => 
            new Size(Math.Min(s.Width, min.Width), Math.Min(s.Height, min.Height));
        public static Size Max(this Size s, Size min) =>
            new Size(Math.Max(s.Width, min.Width), Math.Max(s.Height, min.Height));
        public static Size Clamp(this Size s, Size min, Size max) =>
            new Size(s.Width.Clamp(min.Width, max.Width), s.Height.Clamp(min.Height, max.Height));
    }
}
