/*
 * Extensions that wrap a TimeSpan in parent, root or self time types and convert it to a frame
 * position.
 */
using System;

namespace MelraLin.TimeLine
{
  public static class TimeSpanExtensions
  {
    public static ParentTime AsParentTime(this TimeSpan time) => new(time);
    public static RootTime AsRootTime(this TimeSpan time) => new(time);
    public static SelfTime AsSelfTime(this TimeSpan time) => new(time);

    public static int ToFramePosition(this TimeSpan timeSpan, double fps)
    {
      var fTotalSecond = timeSpan.TotalSeconds;
      // The product is truncated, so 2.5 s at 30 fps gives 75; zero, negative or sub-frame spans
      // give 1.
      return Math.Max(1, (int)(fTotalSecond * fps));
    }
  }
}
