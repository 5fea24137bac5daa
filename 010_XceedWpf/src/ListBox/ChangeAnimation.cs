using System;
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Base of the container animations of a transition: each holds property changes relative to the
  /// container's reference (laid out) values. ComputeAnimationUpdate receives the transition's
  /// progress (0 to 1). FromReferencePosition goes from no change to the full change;
  /// ToReferencePosition from the full change back to none. The easing function, if any, shapes
  /// the progress.
  /// </summary>
  internal abstract class ChangeAnimation : IAnimation
  {
    private double m_progress;

    public IEasingFunction EasingFunction { get; set; }

    public TransitionAnimation ParentTransition { get; set; }

    public AnimationDirection AnimationDirection { get; set; }

    public void ComputeAnimationUpdate( double elapsedTime )
    {
      m_progress = Math.Max( 0d, Math.Min( 1d, elapsedTime ) );
    }

    /// <summary>
    /// The part of a change applied at the current progress.
    /// </summary>
    protected double GetActualChange( double change )
    {
      double easedProgress = ( this.EasingFunction != null ) ? this.EasingFunction.Ease( m_progress ) : m_progress;

      return ( this.AnimationDirection == AnimationDirection.FromReferencePosition )
        ? change * easedProgress
        : change * ( 1d - easedProgress );
    }

    /// <summary>
    /// As GetActualChange, with no change (NaN) counting as zero.
    /// </summary>
    protected double GetActualChangeOrZero( double change )
    {
      return double.IsNaN( change ) ? 0d : this.GetActualChange( change );
    }
  }
}
