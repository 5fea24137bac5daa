/*
 * Contract for a comparable image source that draws into a rectangle and reports device loss.
 */
using System.Windows;
using System.Windows.Media;

namespace MelraLin.Video.GUI.WPF;

public interface IRenderSource : IEquatable<IRenderSource>
{
  ImageSource? Source { get; }
  Size Size { get; }
  
  void Draw(DrawingContext dc, Rect rect);

  event Action? DeviceLost;
}
