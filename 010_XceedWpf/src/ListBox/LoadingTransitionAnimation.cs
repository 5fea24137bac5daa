/*
 * Runs the loading transition. Containers arriving as added fade in, and those leaving as removed
 * fade out, each also rotating by the change's angle. There is no layout pass, since
 * DetermineLayoutChangesCore is empty. Instead, AddContainer prepares a late container on the spot
 * while the transition runs and evaluates it at elapsed time 0.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit.Core;
using Xceed.Wpf.Controls;

namespace Xceed.Wpf.ListBox
{
  internal class LoadingTransitionAnimation : TransitionAnimation
  {
    internal LoadingTransitionAnimation( ListBoxAnimationSettings animationSettings )
      : base( animationSettings.GetLoadingDuration() )
    {
      // EaseIn with Power 2 is t squared, giving 0.25 at t = 0.5. The EaseOut curve below mirrors
      // it, reaching 0.75 at t = 0.5.
      m_fadeInEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseIn,
        Power = 2
      };
      m_fadeOutEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseOut,
        Power = 2
      };
    }

    internal override void AddContainer( ListBoxContainer container )
    {
      // Outside a running transition, the container is left untouched.
      if( !this.IsRunning )
        return;

      // A freshly created LayoutChangeInfo carries only default values, and the container is
      // prepared from those.
      LayoutChangeInfo layoutChangeInfo = this.CreateLayoutChangeInfo();

      if( this.PrepareContainer( container, layoutChangeInfo ) == true )
      {
        // Evaluated at time 0 to put the container in its starting state. When the update reports
        // false, the container joins HandledItems.
        if( this.UpdateContainer( 0, container ) == false )
          this.HandledItems.Add( container );
      }
    }

    internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> changedElements )
    {

    }

    internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
        throw new ListBoxInternalException();

      // Any other change type returns false, so AddContainer skips the update for it.
      switch( changeInfo.ChangeType )
      {
        case ( ChangeType.ElementAdded ):
          {
            OpacityAnimation opacityAnimation = new OpacityAnimation();

            // Both branches negate OpacityChange. The AnimationDirection and the easing curve are
            // what set fade-in apart from fade-out.
            opacityAnimation.OpacityChange = -changeInfo.OpacityChange;

            opacityAnimation.AnimationDirection = AnimationDirection.ToReferencePosition;
            opacityAnimation.EasingFunction = m_fadeInEasing;
            opacityAnimation.ParentTransition = this;

            container.AddAnimation( opacityAnimation );

            RotateAnimation rotateAnimation = new RotateAnimation();

            rotateAnimation.AngleChange = changeInfo.AngleChange;
            rotateAnimation.EasingFunction = m_fadeInEasing;
            rotateAnimation.ParentTransition = this;

            container.AddAnimation( rotateAnimation );

            return true;
          }

        case ( ChangeType.ElementRemoved ):
          {
            OpacityAnimation opacityAnimation = new OpacityAnimation();

            opacityAnimation.OpacityChange = -changeInfo.OpacityChange;

            opacityAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;
            opacityAnimation.EasingFunction = m_fadeOutEasing;
            opacityAnimation.ParentTransition = this;

            container.AddAnimation( opacityAnimation );

            RotateAnimation rotateAnimation = new RotateAnimation();

            rotateAnimation.AngleChange = changeInfo.AngleChange;
            rotateAnimation.EasingFunction = m_fadeInEasing;
            rotateAnimation.ParentTransition = this;

            container.AddAnimation( rotateAnimation );

            return true;
          }

        default:
          return false;
      }
    }

    internal override bool UpdateContainerCore( double normalizedElapsedTime, ListBoxContainer container )
    {
      if( container == null )
        throw new ListBoxInternalException();

      container.UpdateAnimations( normalizedElapsedTime );

      return false;
    }

    internal override void CleanContainerCore( ListBoxContainer container )
    {
      if( container == null )
        throw new ListBoxInternalException();
    }

    internal override LayoutChangeInfo CreateLayoutChangeInfo()
    {
      return new LayoutChangeInfo();
    }

    private IEasingFunction m_fadeOutEasing;
    private IEasingFunction m_fadeInEasing;
  }
}
