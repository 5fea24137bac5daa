/*
 * Slides list containers along one axis by a single scroll offset shared by all of them, over the
 * thumb scrolling duration from the animation settings. DetermineLayoutChangesCore computes that
 * offset once per layout change. It takes the offset from the first moved container if there is
 * one, otherwise from the bounds of the removed versus the added containers, and sets the other
 * axis to NaN. PrepareContainerCore then attaches position animations, plus a size animation for
 * non-moved, non-added containers, using that offset. UpdateContainerCore advances each
 * container's animations on every tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox
{
  internal class ScrollingUpTransitionAnimation : TransitionAnimation
  {
    public ScrollingUpTransitionAnimation( ListBoxAnimationSettings animationSettings )
      : base( animationSettings.GetThumbScrollingDuration() )
    {
      // Both easings slow down toward the end. The cubic one drives every position and size
      // animation built here.
      PowerEase firstPhaseEasing = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 2 };
      PowerEase secondPhaseEasing = new PowerEase() { EasingMode = EasingMode.EaseOut, Power = 3 };

      m_opacityEasing = firstPhaseEasing;
      m_animatedItemsMovementEasing = secondPhaseEasing;

      // Set Orientation to Horizontal before layout changes are determined to slide along X
      // instead of Y.
      Orientation = Orientation.Vertical;
    }

    internal Orientation Orientation
    {
      get;
      set;
    }

    internal override LayoutChangeInfo CreateLayoutChangeInfo()
    {
      return new LayoutChangeInfo();
    }

    /// <summary>
    /// A container that arrives while no transition is running gets no animation. Otherwise it is
    /// prepared with a fresh LayoutChangeInfo and brought to elapsed time 0, and it is added to
    /// HandledItems when that update returns false.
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

    internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> affectedElement )
    {
      // If any container merely moved, the first one's change on the scroll axis becomes the
      // offset for all containers. Which container is first follows dictionary enumeration order.
      IEnumerable<LayoutChangeInfo> movedItems = from kvp in affectedElement
                                                 let layoutChangeInfo = kvp.Value
                                                 let container = kvp.Key
                                                 where layoutChangeInfo.ChangeType == ChangeType.ElementChanged
                                                 select layoutChangeInfo;

      // A non-empty result skips the add/remove bounds computation entirely.
      if( movedItems.Count() > 0 )
      {
        if( Orientation == Orientation.Vertical )
        {
          m_scrollingOffsetInPixels.X = double.NaN;
          m_scrollingOffsetInPixels.Y = movedItems.First().YChange;
        }
        else
        {
          m_scrollingOffsetInPixels.X = movedItems.First().XChange;
          m_scrollingOffsetInPixels.Y = double.NaN;
        }

        return;
      }


      IEnumerable<ListBoxContainer> removedElements = from kvp in affectedElement
                                                      let layoutChangeInfo = kvp.Value
                                                      let container = kvp.Key
                                                      where layoutChangeInfo.ChangeType == ChangeType.ElementRemoved
                                                      select container;

      IEnumerable<ListBoxContainer> addedElements = from kvp in affectedElement
                                                    let layoutChangeInfo = kvp.Value
                                                    let container = kvp.Key
                                                    where layoutChangeInfo.ChangeType == ChangeType.ElementAdded
                                                    select container;
      Rect addedElementsRect = this.ComputeOperationsRect( addedElements );
      Rect removedElementsRect = this.ComputeOperationsRect( removedElements );

      // Example, vertical: removed containers start at Y 0 and added ones span Y 300 with height
      // 100, so the offset is 0 - (100 + 300) = -400. With no added containers, Rect.Empty's
      // infinities make the offset NaN. With only the removed set empty, the offset is positive
      // infinity.
      if( Orientation == Orientation.Vertical )
      {
        m_scrollingOffsetInPixels.X = double.NaN;
        m_scrollingOffsetInPixels.Y = removedElementsRect.Y - ( addedElementsRect.Height + addedElementsRect.Y );
      }
      else
      {
        m_scrollingOffsetInPixels.X = removedElementsRect.X - ( addedElementsRect.Width + addedElementsRect.X );
        m_scrollingOffsetInPixels.Y = double.NaN;
      }
    }

    /// <summary>
    /// Moved and added containers travel by the shared offset. Every other change type moves by the
    /// negated offset away from its reference position. It also gets a size animation whose maximum
    /// width and height changes are the negated offset and whose width and height changes are NaN.
    /// Both branches return true, which AddContainer treats as having two phases.
    /// </summary>
    internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
      {
        throw new ListBoxInternalException();
      }

      switch( changeInfo.ChangeType )
      {
        case ChangeType.ElementChanged:
        case ChangeType.ElementAdded:
          {
            PositionAnimation movementAnimation = new PositionAnimation();
            movementAnimation.EasingFunction = m_animatedItemsMovementEasing;
            movementAnimation.ParentTransition = this;

            movementAnimation.XChange = m_scrollingOffsetInPixels.X;
            movementAnimation.YChange = m_scrollingOffsetInPixels.Y;

            container.AddAnimation( movementAnimation );

            return true;
          }
        default:
          {
            PositionAnimation moveAnimation = new PositionAnimation();
            moveAnimation.EasingFunction = m_animatedItemsMovementEasing;
            moveAnimation.ParentTransition = this;
            moveAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;

            SizeAnimation sizeAnimation = new SizeAnimation();
            sizeAnimation.EasingFunction = m_animatedItemsMovementEasing;
            sizeAnimation.ParentTransition = this;

            moveAnimation.XChange = -m_scrollingOffsetInPixels.X;
            moveAnimation.YChange = -m_scrollingOffsetInPixels.Y;

            sizeAnimation.MaximumWidthChange = -m_scrollingOffsetInPixels.X;
            sizeAnimation.MaximumHeightChange = -m_scrollingOffsetInPixels.Y;

            sizeAnimation.WidthChange = double.NaN;
            sizeAnimation.HeightChange = double.NaN;

            container.AddAnimation( moveAnimation );
            container.AddAnimation( sizeAnimation );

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
        throw new ListBoxInternalException(
          "container cannot be null." );

      container.UpdateAnimations( normalizedElapsedTime );

      return false;
    }

    /// <summary>
    /// Only validates the argument. The animations added in PrepareContainerCore are not removed
    /// here.
    /// </summary>
    internal override void CleanContainerCore( ListBoxContainer container )
    {
      if( container == null )
      {
        throw new ListBoxInternalException();
      }
    }

    /// <summary>
    /// Returns the bounding box of the containers' absolute rectangles, or Rect.Empty for an empty
    /// sequence. Example: containers at (0,0) sized 100x20 and at (0,20) sized 100x30 give Rect(0,
    /// 0, 100, 50).
    /// </summary>
    private Rect ComputeOperationsRect( IEnumerable<ListBoxContainer> elements )
    {
      bool hadAddedItem = false;

      double left = double.MaxValue;
      double top = double.MaxValue;
      double right = double.MinValue;
      double bottom = double.MinValue;

      foreach( ListBoxContainer container in elements )
      {
        Point start = container.AbsoluteOffset;

        double height = container.AbsoluteElementHeight;
        double width = container.AbsoluteElementWidth;

        if( start.X < left )
          left = start.X;

        if( start.Y < top )
          top = start.Y;

        if( start.X + width > right )
          right = start.X + width;

        if( start.Y + height > bottom )
          bottom = start.Y + height;

        hadAddedItem = true;
      }

      if( hadAddedItem )
      {
        return new Rect( left, top, right - left, bottom - top );
      }

      return Rect.Empty;
    }

    private IEasingFunction m_opacityEasing;
    private IEasingFunction m_animatedItemsMovementEasing;

    /// <summary>
    /// Written by DetermineLayoutChangesCore and read by every PrepareContainerCore call, so the
    /// layout changes must be determined before containers are prepared. The axis that is not
    /// animated holds NaN.
    /// </summary>
    private Point m_scrollingOffsetInPixels = new Point( 0.0, 0.0 );
  }
}
