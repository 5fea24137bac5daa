/*
 * Internal animation contract with an easing function, a parent transition and a direction
 * relative to a reference position, advanced by elapsed time.
 */
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
  internal interface IAnimation
  {
    IEasingFunction EasingFunction { get; set; }
    TransitionAnimation ParentTransition { get; set; }
    AnimationDirection AnimationDirection { get; set; }

    void ComputeAnimationUpdate( double elapsedTime );
  }

  internal enum AnimationDirection
  {
    FromReferencePosition,
    ToReferencePosition
  }
}
