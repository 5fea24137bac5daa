using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// An animation of a MutableStoryboard: from BeginTime it runs for Duration; Update moves it to
  /// the storyboard's elapsed time. Its properties may change while it runs.
  /// </summary>
  internal abstract class MutableAnimation
  {
    protected MutableAnimation()
    {
      this.Duration = new Duration( TimeSpan.Zero );
    }

    internal TimeSpan? BeginTime { get; set; }

    internal Duration Duration { get; set; }

    internal IEasingFunction EasingFunction { get; set; }

    internal void Update( TimeSpan elapsedTime )
    {
      TimeSpan localTime = elapsedTime - ( this.BeginTime ?? TimeSpan.Zero );
      if( localTime < TimeSpan.Zero )
        return;

      double progress = 1d;
      if( this.Duration.HasTimeSpan && this.Duration.TimeSpan > TimeSpan.Zero )
      {
        progress = Math.Min( 1d, localTime.TotalMilliseconds / this.Duration.TimeSpan.TotalMilliseconds );
      }

      if( this.EasingFunction != null )
        progress = this.EasingFunction.Ease( progress );

      this.Apply( progress );
    }

    /// <summary>
    /// Sets the animated value for the (eased) progress, from 0 to 1.
    /// </summary>
    protected abstract void Apply( double progress );
  }
}
