/*
 * Enum naming no end, the start, the end, or both ends.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Controls.Drawing;

public enum ArrowEnds { None, Start, End, Both }
