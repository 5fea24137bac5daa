/*
 * Animates list box items when items are inserted. Added containers fade in, and containers
 * flagged removed or changed get position, size, rotation, scale or opacity animations governed by
 * this transition. DetermineLayoutChangesCore runs over the whole set of affected containers first
 * and stores the added block's extent along the orientation axis in m_translation.
 * PrepareContainerCore then attaches per-container animations, and the removed-element path reads
 * m_translation, so the layout pass must come before preparation. UpdateContainerCore advances
 * each container's animations with the normalized elapsed time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Xceed.Wpf.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.ListBox
{
  internal class AddingItemTransitionAnimation : TransitionAnimation
  {
    /// <summary>
    /// Duration comes from the settings' adding-item value. The three PowerEase curves are built
    /// once and shared by reference among all animations this instance creates.
    /// </summary>
    internal AddingItemTransitionAnimation( ListBoxAnimationSettings animationSettings )
      : base( animationSettings.GetAddingItemDuration() )
    {
      // EaseIn with Power 9 maps progress t to t^9, so opacity barely moves early: at t = 0.5 the
      // eased value is about 0.002, and most of the fade happens near the end.
      IEasingFunction opacityEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseIn,
        Power = 9
      };

      IEasingFunction addedItemsMovementEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseIn,
        Power = 6
      };

      // EaseInOut with Power 6 is slow at both ends and symmetric, giving an eased value of 0.5 at
      // t = 0.5.
      IEasingFunction otherItemsMovementEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseInOut,
        Power = 6
      };

      m_opacityEasing = opacityEasing;
      m_addedItemsMovementEasing = addedItemsMovementEasing;
      m_otherItemsMovementEasing = otherItemsMovementEasing;
    }

    /// <summary>
    /// Chooses the axis along which DetermineLayoutChangesCore measures the added block; an unset
    /// Orientation is Horizontal, the enum's default.
    /// </summary>
    internal Orientation Orientation { get; set; }

    /// <summary>
    /// Left empty, so a container handed in while this transition runs receives no animations from
    /// it.
    /// </summary>
    internal override void AddContainer( ListBoxContainer container )
    {

    }

    internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> affectedElements )
    {
      // Deferred LINQ query: it is enumerated once by Count and again inside
      // ComputeOperationsRect, re-filtering the dictionary each time.
      var addedElements =
        from kvp in affectedElements
        let layoutChangeInfo = kvp.Value
        let addedContainer = kvp.Key
        where layoutChangeInfo.ChangeType == ChangeType.ElementAdded
        select addedContainer;

      int addedElementsCount = addedElements.Count();

      if( addedElementsCount > 0 )
      {
        Rect addedElementsRect = this.ComputeOperationsRect( addedElements );

        // Only the stacking axis receives the block's extent, and the other component is set to
        // NaN. For example, added containers spanning y = 40 to 90 in a vertical list give
        // m_translation = (NaN, 50). If no added container had a usable offset, the extent itself
        // is NaN.
        if( this.Orientation == Orientation.Vertical )
        {
          m_translation.X = double.NaN;
          m_translation.Y = addedElementsRect.Height;
        }
        else
        {
          m_translation.X = addedElementsRect.Width;
          m_translation.Y = double.NaN;
        }
      }
      else
      {
        // With nothing added, both components become NaN, replacing the initial (0, 0), so removed
        // elements then get NaN position and maximum-size changes.
        m_translation = new Point( double.NaN, double.NaN );
      }
    }

    /// <summary>
    /// Always returns true, including for change types matched by no case, which get no animations.
    /// </summary>
    internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      switch( changeInfo.ChangeType )
      {
        case ChangeType.ElementAdded:
          this.PrepareAddedElement( container, changeInfo );
          break;

        case ChangeType.ElementRemoved:
          this.PrepareRemovedElement( container, changeInfo );
          break;

        case ChangeType.ElementChanged:
          this.PrepareChangedElement( container, changeInfo );
          break;

        default:
          break;
      }

      return true;
    }

    /// <summary>
    /// Steps every animation on the container to the given normalized time, then returns false.
    /// </summary>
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

    private void PrepareChangedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      PositionAnimation positionAnimation = new PositionAnimation();
      RotateAnimation rotateAnimation = new RotateAnimation();
      ScaleAnimation scaleAnimation = new ScaleAnimation();

      positionAnimation.ParentTransition = this;
      positionAnimation.EasingFunction = m_otherItemsMovementEasing;

      rotateAnimation.ParentTransition = this;
      rotateAnimation.EasingFunction = m_otherItemsMovementEasing;

      scaleAnimation.ParentTransition = this;
      scaleAnimation.EasingFunction = m_otherItemsMovementEasing;

      positionAnimation.XChange = changeInfo.XChange;
      positionAnimation.YChange = changeInfo.YChange;

      rotateAnimation.AngleChange = changeInfo.AngleChange;

      scaleAnimation.ScaleChange = changeInfo.ScaleChange;

      container.AddAnimation( positionAnimation );
      container.AddAnimation( rotateAnimation );
      container.AddAnimation( scaleAnimation );
    }

    private void PrepareAddedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
        throw new ListBoxInternalException();

      Point absoluteOffset = container.ActualComputedPosition;

      OpacityAnimation opacityAnimation = new OpacityAnimation();

      opacityAnimation.EasingFunction = m_opacityEasing;
      opacityAnimation.ParentTransition = this;
      opacityAnimation.AnimationDirection = AnimationDirection.ToReferencePosition;
      // The change is negated and paired with ToReferencePosition, while PrepareRemovedElement
      // uses the positive change with FromReferencePosition; the direction and sign together
      // distinguish fade-in from fade-out.
      opacityAnimation.OpacityChange = -changeInfo.OpacityChange;

      container.AddAnimation( opacityAnimation );
    }


    private void PrepareRemovedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      Point absoluteOffset = container.ActualComputedPosition;

      SizeAnimation sizeAnimation = new SizeAnimation();
      OpacityAnimation opacityAnimation = new OpacityAnimation();
      RotateAnimation rotateAnimation = new RotateAnimation();
      PositionAnimation positionAnimation = new PositionAnimation();

      sizeAnimation.EasingFunction = m_otherItemsMovementEasing;
      sizeAnimation.ParentTransition = this;

      opacityAnimation.EasingFunction = m_otherItemsMovementEasing;
      opacityAnimation.ParentTransition = this;
      opacityAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;

      rotateAnimation.EasingFunction = m_otherItemsMovementEasing;
      rotateAnimation.ParentTransition = this;

      positionAnimation.EasingFunction = m_otherItemsMovementEasing;
      positionAnimation.ParentTransition = this;
      positionAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;

      // m_translation is written by DetermineLayoutChangesCore. The same values drive both the
      // position shift and the maximum-size change, on whichever axis is not NaN.
      positionAnimation.YChange = m_translation.Y;
      positionAnimation.XChange = m_translation.X;

      sizeAnimation.MaximumHeightChange = m_translation.Y;
      sizeAnimation.MaximumWidthChange = m_translation.X;

      rotateAnimation.AngleChange = changeInfo.AngleChange;

      opacityAnimation.OpacityChange = changeInfo.OpacityChange;

      container.AddAnimation( rotateAnimation );
      container.AddAnimation( opacityAnimation );

      container.AddAnimation( sizeAnimation );
      container.AddAnimation( positionAnimation );
    }

    /// <summary>
    /// Returns the bounding box of containers whose AbsoluteOffset has no NaN coordinate, using
    /// AbsoluteElementWidth and AbsoluteElementHeight for the far edges. Example: offsets (0,40)
    /// size 100x20 and (0,60) size 100x30 give X 0, Y 40, Width 100, Height 50. If no container
    /// qualifies, every field stays NaN.
    /// </summary>
    private Rect ComputeOperationsRect( IEnumerable<ListBoxContainer> elements )
    {
      Rect operationsRect = new Rect( double.NaN, double.NaN, double.NaN, double.NaN );
      bool anyContainer = false;
      // Min trackers start at MaxValue and max trackers at MinValue, so the first qualifying
      // container replaces all four.
      double minX = double.MaxValue;
      double minY = double.MaxValue;
      double maxX = double.MinValue;
      double maxY = double.MinValue;

      foreach( ListBoxContainer container in elements )
      {
        Point absoluteOffset = container.AbsoluteOffset;

        if( !double.IsNaN( absoluteOffset.X ) && !double.IsNaN( absoluteOffset.Y ) )
        {
          double absoluteElementHeight = container.AbsoluteElementHeight;
          double absoluteElementWidth = container.AbsoluteElementWidth;

          if( absoluteOffset.X < minX )
            minX = absoluteOffset.X;

          if( absoluteOffset.Y < minY )
            minY = absoluteOffset.Y;

          if( ( absoluteOffset.X + absoluteElementWidth ) > maxX )
            maxX = absoluteOffset.X + absoluteElementWidth;

          if( ( absoluteOffset.Y + absoluteElementHeight ) > maxY )
            maxY = absoluteOffset.Y + absoluteElementHeight;

          anyContainer = true;
        }
      }

      if( anyContainer == true )
      {
        operationsRect.X = ( minX );
        operationsRect.Y = ( minY );
        operationsRect.Width = ( maxX - minX );
        operationsRect.Height = ( maxY - minY );
      }

      return operationsRect;
    }

    private IEasingFunction m_opacityEasing;
    private IEasingFunction m_addedItemsMovementEasing;
    private IEasingFunction m_otherItemsMovementEasing;

    /// <summary>
    /// Written by DetermineLayoutChangesCore and read by PrepareRemovedElement. Point is a struct,
    /// so the X and Y assignments there change this field in place.
    /// </summary>
    private Point m_translation = new Point( 0, 0 );
  }
}
