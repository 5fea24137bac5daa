/*
 * Animates list box items when items are deleted. DetermineLayoutChangesCore first measures the
 * bounding box of every removed container and publishes it through the Remove* properties.
 * PrepareContainerCore then gives removed containers opacity, size and rotation animations. Added
 * and changed containers get maximum-size changes, plus position changes for added ones, taken
 * from the removed block's extent along Orientation. UpdateContainerCore steps each container's
 * animations by normalized elapsed time, so the Remove* values must be set before preparation
 * starts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.Controls;

namespace Xceed.Wpf.ListBox
{
  internal class RemovingItemTransitionAnimation : TransitionAnimation
  {
    /// <summary>
    /// Uses the removing-item duration. The EaseOut Power 6 curves move fast first: at t = 0.5 the
    /// eased value is 1 - 0.5^6, about 0.98.
    /// </summary>
    internal RemovingItemTransitionAnimation( ListBoxAnimationSettings animationSettings )
      : base( animationSettings.GetRemovingItemDuration() )
    {
      IEasingFunction opacityEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseOut,
        Power = 6
      };

      IEasingFunction removedItemsMovementEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseOut,
        Power = 6
      };

      IEasingFunction otherItemsMovementEasing = new PowerEase()
      {
        EasingMode = EasingMode.EaseInOut,
        Power = 6
      };

      m_opacityEasing = opacityEasing;
      m_removedItemsMovementEasing = removedItemsMovementEasing;
      m_otherItemsMovementEasing = otherItemsMovementEasing;
    }

    /// <summary>
    /// Left and top edges of the removed block; only DetermineLayoutChangesCore assigns them.
    /// </summary>
    internal Double RemovePositionX { get; private set; }

    internal Double RemovePositionY { get; private set; }

    /// <summary>
    /// Extent of the removed block. The Prepare methods pick one of these by Orientation and negate
    /// it as the maximum-size change.
    /// </summary>
    internal Double RemoveWidth { get; private set; }

    internal Double RemoveHeight { get; private set; }

    /// <summary>
    /// An unset value is Horizontal, the enum default, so RemoveWidth is used unless this is set to
    /// Vertical.
    /// </summary>
    internal Orientation Orientation { get; set; }

    /// <summary>
    /// Empty, so containers handed in during a run are not animated by this transition.
    /// </summary>
    internal override void AddContainer( ListBoxContainer container )
    {

    }

    internal override LayoutChangeInfo CreateLayoutChangeInfo()
    {
      return new LayoutChangeInfo();
    }

    internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> changedElements )
    {
      double minX = double.MaxValue;
      double minY = double.MaxValue;
      double maxX = double.MinValue;
      double maxY = double.MinValue;

      // Deferred query, enumerated once by the loop below.
      var removedElements =
       from kvp in changedElements
       let layoutChangeInfo = kvp.Value
       let removedContainer = kvp.Key
       where layoutChangeInfo.ChangeType == ChangeType.ElementRemoved
       select removedContainer;

      bool anyContainer = false;

      foreach( ListBoxContainer container in removedElements )
      {
        // Far edges use ActualElementHeight and AbsoluteElementWidth. Example: removed containers
        // at (0,100) and (0,130), each 200 wide and 30 high, give position (0,100), width 200,
        // height 60.
        Point position = container.ActualComputedPosition;

        double actualElementHeight = container.ActualElementHeight;
        double absoluteElementWidth = container.AbsoluteElementWidth;

        if( position.X < minX )
          minX = position.X;

        if( position.Y < minY )
          minY = position.Y;

        if( position.X + absoluteElementWidth > maxX )
          maxX = position.X + absoluteElementWidth;

        if( position.Y + actualElementHeight > maxY )
          maxY = position.Y + actualElementHeight;

        anyContainer = true;
      }

      // When no removed container is found, the Remove* properties keep their previous values,
      // which are zero on a new instance.
      if( anyContainer == true )
      {
        this.RemovePositionX = minX;
        this.RemovePositionY = minY;

        this.RemoveWidth = maxX - minX;
        this.RemoveHeight = maxY - minY;
      }
    }

    internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      // A change type with no case gets no animation, but true is still returned.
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
      }

      return true;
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

    private void PrepareAddedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
        throw new ListBoxInternalException();

      SizeAnimation sizeAnimation = new SizeAnimation();
      OpacityAnimation opacityAnimation = new OpacityAnimation();
      PositionAnimation positionAnimation = new PositionAnimation();

      opacityAnimation.AnimationDirection = AnimationDirection.ToReferencePosition;

      opacityAnimation.EasingFunction = m_opacityEasing;
      opacityAnimation.ParentTransition = this;

      sizeAnimation.EasingFunction = m_otherItemsMovementEasing;
      sizeAnimation.ParentTransition = this;

      positionAnimation.EasingFunction = m_otherItemsMovementEasing;
      positionAnimation.ParentTransition = this;

      // Vertical lists move added elements by the removed height on Y and leave X as NaN. A
      // 60-high block gives YChange 60 and MaximumHeightChange -60; horizontal lists do the same
      // with the width on X.
      if( this.Orientation == Orientation.Vertical )
      {
        positionAnimation.XChange = double.NaN;
        positionAnimation.YChange = this.RemoveHeight;

        sizeAnimation.MaximumHeightChange = -( this.RemoveHeight );
      }
      else
      {
        positionAnimation.XChange = this.RemoveWidth;
        positionAnimation.YChange = double.NaN;
        sizeAnimation.MaximumWidthChange = -( this.RemoveWidth );
      }

      // Explicit width and height changes are NaN, so only the maximum-size change on the
      // orientation axis carries a number.
      sizeAnimation.WidthChange = double.NaN;
      sizeAnimation.HeightChange = double.NaN;

      // Negated and paired with ToReferencePosition, unlike the removed path, which uses the
      // positive change with FromReferencePosition.
      opacityAnimation.OpacityChange = -( changeInfo.OpacityChange );

      container.AddAnimation( sizeAnimation );
      container.AddAnimation( opacityAnimation );
      container.AddAnimation( positionAnimation );
    }

    private void PrepareChangedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
        throw new ListBoxInternalException();

      PositionAnimation positionAnimation = new PositionAnimation();
      SizeAnimation sizeAnimation = new SizeAnimation();
      RotateAnimation rotateAnimation = new RotateAnimation();
      ScaleAnimation scaleAnimation = new ScaleAnimation();

      positionAnimation.EasingFunction = m_otherItemsMovementEasing;
      positionAnimation.ParentTransition = this;

      sizeAnimation.EasingFunction = m_otherItemsMovementEasing;
      sizeAnimation.ParentTransition = this;

      rotateAnimation.ParentTransition = this;
      rotateAnimation.EasingFunction = m_otherItemsMovementEasing;

      scaleAnimation.ParentTransition = this;
      scaleAnimation.EasingFunction = m_otherItemsMovementEasing;

      positionAnimation.XChange = changeInfo.XChange;
      positionAnimation.YChange = changeInfo.YChange;

      rotateAnimation.AngleChange = changeInfo.AngleChange;

      // Changed elements keep their own position, rotation and scale deltas from changeInfo, but
      // take the negated removed-block extent on the Orientation axis as their maximum-size
      // change.
      if( this.Orientation == Orientation.Vertical )
      {
        sizeAnimation.MaximumHeightChange = -RemoveHeight;
      }
      else
      {
        sizeAnimation.MaximumWidthChange = -RemoveWidth;
      }

      sizeAnimation.WidthChange = double.NaN;
      sizeAnimation.HeightChange = double.NaN;

      scaleAnimation.ScaleChange = changeInfo.ScaleChange;

      container.AddAnimation( rotateAnimation );
      container.AddAnimation( positionAnimation );
      container.AddAnimation( sizeAnimation );
      container.AddAnimation( scaleAnimation );
    }

    /// <summary>
    /// Removed elements use the EaseOut curves for size and rotation and fade FromReferencePosition
    /// with the positive OpacityChange. No position animation is attached to them.
    /// </summary>
    private void PrepareRemovedElement( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( changeInfo == null )
        throw new ListBoxInternalException();

      Point absoluteOffset = container.ActualComputedPosition;

      SizeAnimation sizeAnimation = new SizeAnimation();
      OpacityAnimation opacityAnimation = new OpacityAnimation();
      RotateAnimation rotateAnimation = new RotateAnimation();

      sizeAnimation.EasingFunction = m_removedItemsMovementEasing;
      sizeAnimation.ParentTransition = this;

      opacityAnimation.EasingFunction = m_opacityEasing;
      opacityAnimation.ParentTransition = this;
      opacityAnimation.AnimationDirection = AnimationDirection.FromReferencePosition;

      rotateAnimation.EasingFunction = m_removedItemsMovementEasing;
      rotateAnimation.ParentTransition = this;

      rotateAnimation.AngleChange = changeInfo.AngleChange;

      sizeAnimation.WidthChange = double.NaN;
      sizeAnimation.HeightChange = double.NaN;

      opacityAnimation.OpacityChange = changeInfo.OpacityChange;

      container.AddAnimation( rotateAnimation );
      container.AddAnimation( sizeAnimation );
      container.AddAnimation( opacityAnimation );
    }

    private IEasingFunction m_opacityEasing;
    private IEasingFunction m_removedItemsMovementEasing;
    private IEasingFunction m_otherItemsMovementEasing;
  }
}
