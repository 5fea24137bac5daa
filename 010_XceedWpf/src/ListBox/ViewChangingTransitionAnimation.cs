/*
 * Animates containers over the view changing duration from the animation settings. Unlike the
 * scrolling transition, it derives no shared state in DetermineLayoutChangesCore. Each container's
 * own LayoutChangeInfo supplies its deltas. Added containers fade toward their reference position
 * and removed ones fade away from it. All other containers get scale, rotation, size, position and
 * opacity animations built from their recorded changes. UpdateContainerCore then steps each
 * container's animations by normalized elapsed time.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox
{
  internal class ViewChangingTransitionAnimation : TransitionAnimation
  {

    internal ViewChangingTransitionAnimation( ListBoxAnimationSettings animationSettings )
      : base( animationSettings.GetViewChangingDuration() )
    {
      // Added and changed items ease in with a slow start, and removed items ease out with a slow
      // end. All three curves are quadratic.
      this.m_addededItemsOpacityEasing = new PowerEase() { EasingMode = EasingMode.EaseIn, Power = 2 };
      this.m_removedItemsOpacityEasing = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 2 };
      this.m_changedItemsMovementEasing = new PowerEase() { EasingMode = EasingMode.EaseIn, Power = 2 };
    }

    /// <summary>
    /// A late-arriving container is prepared with a fresh LayoutChangeInfo, so its branch in
    /// PrepareContainerCore depends on the ChangeType that the new object carries by default.
    /// </summary>
    internal override void AddContainer( ListBoxContainer container )
    {
      if( !this.IsRunning )
      {
        return;
      }

      LayoutChangeInfo layoutChangeInfo = this.CreateLayoutChangeInfo();
      bool had2Phases = this.PrepareContainer( container, layoutChangeInfo );

      if( had2Phases )
      {
        if( !this.UpdateContainer( 0, container ) )
          this.HandledItems.Add( container );

        return;
      }
    }

    /// <summary>
    /// Nothing is computed here, because PrepareContainerCore reads every delta from each
    /// container's own LayoutChangeInfo.
    /// </summary>
    internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> changedElements )
    {

    }

    internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
      {
        throw new ListBoxInternalException();
      }

      switch( changeInfo.ChangeType )
      {
        case ChangeType.ElementAdded:
          {
            OpacityAnimation addAnimation = new OpacityAnimation();
            addAnimation.AnimationDirection = AnimationDirection.ToReferencePosition;
            addAnimation.EasingFunction = m_addededItemsOpacityEasing;
            addAnimation.ParentTransition = this;

            // The removal branch keeps the value as it is, while this branch negates it. For
            // example, an OpacityChange of 1 is passed here as -1.
            addAnimation.OpacityChange = -changeInfo.OpacityChange;

            container.AddAnimation( addAnimation );
            return true;
          }
        case ChangeType.ElementRemoved:
          {
            OpacityAnimation removeAnimation = new OpacityAnimation();
            removeAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;
            removeAnimation.EasingFunction = m_removedItemsOpacityEasing;
            removeAnimation.ParentTransition = this;
            removeAnimation.OpacityChange = changeInfo.OpacityChange;

            container.AddAnimation( removeAnimation );
            return true;
          }
        // Every other change type, ElementChanged included, gets five animations, all on quadratic
        // ease-in curves, so scale, angle, size, position and opacity progress together.
        default:
          {
            ScaleAnimation scaleAnimation = new ScaleAnimation();
            scaleAnimation.EasingFunction = m_changedItemsMovementEasing;
            scaleAnimation.ParentTransition = this;
            scaleAnimation.ScaleChange = changeInfo.ScaleChange;
            container.AddAnimation( scaleAnimation );

            RotateAnimation rotationAnimation = new RotateAnimation();
            rotationAnimation.EasingFunction = m_changedItemsMovementEasing;
            rotationAnimation.ParentTransition = this;
            rotationAnimation.AngleChange = changeInfo.AngleChange;
            container.AddAnimation( rotationAnimation );

            SizeAnimation sizeAnimation = new SizeAnimation();
            sizeAnimation.EasingFunction = m_changedItemsMovementEasing;
            sizeAnimation.ParentTransition = this;
            sizeAnimation.WidthChange = changeInfo.WidthChange;
            sizeAnimation.HeightChange = changeInfo.HeightChange;
            sizeAnimation.MaximumWidthChange = changeInfo.MaximumWidthChange;
            sizeAnimation.MaximumHeightChange = changeInfo.MaximumHeightChange;
            container.AddAnimation( sizeAnimation );

            PositionAnimation movementAnimation = new PositionAnimation();
            movementAnimation.EasingFunction = m_changedItemsMovementEasing;
            movementAnimation.ParentTransition = this;
            movementAnimation.XChange = changeInfo.XChange;
            movementAnimation.YChange = changeInfo.YChange;
            container.AddAnimation( movementAnimation );

            OpacityAnimation opacityAnimation = new OpacityAnimation();
            opacityAnimation.EasingFunction = m_addededItemsOpacityEasing;
            opacityAnimation.ParentTransition = this;
            // The opacity change is fixed at 0 here rather than taken from changeInfo.
            opacityAnimation.OpacityChange = 0;
            container.AddAnimation( opacityAnimation );

            return true;
          }
      }
    }

    /// <summary>
    /// Steps every animation attached to the container to the normalized time and always returns
    /// false.
    /// </summary>
    internal override bool UpdateContainerCore( double normalizedElapsedTime, ListBoxContainer container )
    {
      if( container == null )
      {
        throw new ListBoxInternalException();
      }
      container.UpdateAnimations( normalizedElapsedTime );

      return false;
    }

    /// <summary>
    /// Only checks the argument. The animations attached in PrepareContainerCore stay on the
    /// container.
    /// </summary>
    internal override void CleanContainerCore( ListBoxContainer container )
    {
      if( container == null )
      {
        throw new ListBoxInternalException();
      }
    }


    internal override LayoutChangeInfo CreateLayoutChangeInfo()
    {
      return new LayoutChangeInfo();
    }

    /// <summary>
    /// Set once in the constructor and shared by every animation this transition creates.
    /// </summary>
    private IEasingFunction m_removedItemsOpacityEasing;
    private IEasingFunction m_changedItemsMovementEasing;
    private IEasingFunction m_addededItemsOpacityEasing;
  }
}
