/*
 * Animates list box containers during a downward thumb scroll by sliding items along the scrolling
 * axis. DetermineLayoutChangesCore first reduces the layout changes to one pixel offset in
 * m_scrollingOffsetInPixels. PrepareContainerCore then reads that offset to give each container a
 * position animation, plus a size animation for added or removed items. UpdateContainerCore
 * advances those animations by normalized elapsed time. The offset must be determined before
 * containers are prepared, since preparation copies its current value into each animation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
	internal class ScrollingDownTransitionAnimation : TransitionAnimation
	{
		/// <summary>
		/// Offset shared between layout detection and container preparation; the axis that is not
		/// scrolled is set to NaN.
		/// </summary>
		private Point m_scrollingOffsetInPixels = new Point( 0, 0 );
		private IEasingFunction m_opacityEasing;
		private IEasingFunction m_animatedItemsMovementEasing;

		/// <summary>
		/// The duration comes from the thumb scrolling setting. Position and size animations use
		/// the cubic ease-out, and the quadratic one is stored for opacity.
		/// </summary>
		public ScrollingDownTransitionAnimation( ListBoxAnimationSettings animationSettings )
			: base( animationSettings.GetThumbScrollingDuration() )
		{
			PowerEase oPowerEase1 = new PowerEase();
			oPowerEase1.EasingMode = EasingMode.EaseOut;
			oPowerEase1.Power = 2;

			PowerEase oPowerEase2 = new PowerEase();
			oPowerEase2.EasingMode = EasingMode.EaseOut;
			oPowerEase2.Power = 3;

			BackEase oBackEase = new BackEase();
			oBackEase.EasingMode = EasingMode.EaseIn;
			oBackEase.Amplitude = 0.5;

			m_opacityEasing = oPowerEase1;
			m_animatedItemsMovementEasing = oPowerEase2;
			this.Orientation = Orientation.Vertical;
		}

		internal Orientation Orientation { get; set; }

		internal override LayoutChangeInfo CreateLayoutChangeInfo()
		{
			return new LayoutChangeInfo();
		}

		internal override void AddContainer( ListBoxContainer container )
		{
			// Containers that arrive while the transition is idle get no animation.
			if( this.IsRunning == false )
				return;

			LayoutChangeInfo layoutChangeInfo = this.CreateLayoutChangeInfo();
			bool prepareHasSucceeded = this.PrepareContainer( container, layoutChangeInfo );
			// Short-circuiting skips the update at time 0 when preparation fails. A prepared
			// container whose update reports it is no longer in progress is recorded in
			// HandledItems.
			bool stillInProgress = prepareHasSucceeded && this.UpdateContainer( 0, container );

			if( prepareHasSucceeded && stillInProgress == false )
			{
				HandledItems.Add( container );
			}
		}

		internal override void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> affectedElement )
		{
			IEnumerable<LayoutChangeInfo> layoutChanges =
				from kvp in affectedElement
				select new { layoutChangeInfo = kvp.Value, container = kvp.Key } into zz
				where zz.layoutChangeInfo.ChangeType == ChangeType.ElementChanged
				select zz.layoutChangeInfo;

			// When an existing element moved, the offset is its change on the scrolling axis. Only
			// the first such change is used.
			if( layoutChanges.Count() > 0 )
			{
				if( this.Orientation == System.Windows.Controls.Orientation.Vertical )
				{
					m_scrollingOffsetInPixels.X = double.NaN;
					m_scrollingOffsetInPixels.Y = layoutChanges.First().YChange;
				}
				else
				{
					m_scrollingOffsetInPixels.X = layoutChanges.First().XChange;
					m_scrollingOffsetInPixels.Y = double.NaN;
				}
			}
			else
			{
				// With no moved element, the offset spans from the start of the added block to the
				// end of the removed block. For example, added items starting at Y 0 and removed
				// items at Y 200 with height 100 give an offset of 300.
				IEnumerable<ListBoxContainer> elementRemoved =
				from kvp in affectedElement
				select new { layoutChangeInfo = kvp.Value, container = kvp.Key } into zz
				where zz.layoutChangeInfo.ChangeType == ChangeType.ElementRemoved
				select zz.container;

				IEnumerable<ListBoxContainer> elementAdded =
					from kvp in affectedElement
					select new { layoutChangeInfo = kvp.Value, container = kvp.Key } into zz
					where zz.layoutChangeInfo.ChangeType == ChangeType.ElementAdded
					select zz.container;

				Rect addedRect = this.ComputeOperationsRect( elementAdded );
				Rect removedRect = this.ComputeOperationsRect( elementRemoved );

				if( this.Orientation == Orientation.Vertical )
				{
					var minY = addedRect.Y;
					var maxY = removedRect.Y + removedRect.Height;

					m_scrollingOffsetInPixels.X = double.NaN;
					m_scrollingOffsetInPixels.Y = maxY - minY;
				}
				else
				{
					var minX = addedRect.X;
					var maxX = removedRect.X + removedRect.Width;

					m_scrollingOffsetInPixels.X = maxX - minX;
					m_scrollingOffsetInPixels.Y = double.NaN;
				}
			}
		}

		internal override bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo )
		{
			if( changeInfo == null )
				throw new ListBoxInternalException();

			// Unchanged or moved items slide by the offset itself.
			if( ( changeInfo.ChangeType == ChangeType.None ) || ( changeInfo.ChangeType == ChangeType.ElementChanged ) )
			{
				PositionAnimation animation = new PositionAnimation();
				animation.ParentTransition = this;

				animation.EasingFunction = m_animatedItemsMovementEasing;
				animation.XChange = m_scrollingOffsetInPixels.X;
				animation.YChange = m_scrollingOffsetInPixels.Y;

				container.AddAnimation( animation );
				return true;
			}
			else
			{
				// Added and removed items animate from the reference position shifted by the
				// negated offset. Their size may change by at most the offset on the scrolling
				// axis.
				PositionAnimation animation = new PositionAnimation();
				animation.EasingFunction = m_animatedItemsMovementEasing;
				animation.ParentTransition = this;
				animation.AnimationDirection = AnimationDirection.FromReferencePosition;

				SizeAnimation sizeAnimation = new SizeAnimation();
				sizeAnimation.EasingFunction = m_animatedItemsMovementEasing;
				sizeAnimation.ParentTransition = this;

				animation.XChange = -m_scrollingOffsetInPixels.X;
				animation.YChange = -m_scrollingOffsetInPixels.Y;

				sizeAnimation.MaximumWidthChange = m_scrollingOffsetInPixels.X;
				sizeAnimation.MaximumHeightChange = m_scrollingOffsetInPixels.Y;

				sizeAnimation.WidthChange = double.NaN;
				sizeAnimation.HeightChange = double.NaN;

				container.AddAnimation( animation );
				container.AddAnimation( sizeAnimation );

				return true;

			}
		}

		internal override bool UpdateContainerCore( double normalizedElapsedTime, ListBoxContainer container )
		{
			if( container == null )
			{
				throw new ListBoxInternalException( "container cannot be null." );
			}

			// Returns false each time, after moving the container's animations to the given
			// normalized time.
			container.UpdateAnimations( normalizedElapsedTime );

			return false;
		}

		internal override void CleanContainerCore( ListBoxContainer container )
		{
			if( container == null )
				throw new ListBoxInternalException();
		}

		/// <summary>
		/// Builds the bounding box of the containers from their absolute offsets and extents, or
		/// returns Rect.Empty for an empty sequence. For example, containers at Y 0 and Y 50, each
		/// with AbsoluteElementHeight 50, give yMin 0 and yMax 100, so the height is 100.
		/// </summary>
		private Rect ComputeOperationsRect( IEnumerable<ListBoxContainer> elements )
		{
			bool hasItems = false;

			// Starting the minimums at MaxValue and the maximums at MinValue lets the first
			// container set all four bounds.
			double xMin = double.MaxValue;
			double yMin = double.MaxValue;
			double xMax = double.MinValue;
			double yMax = double.MinValue;

			foreach( ListBoxContainer container in elements )
			{
				Point offset = container.AbsoluteOffset;

				double width = container.AbsoluteElementHeight;
				double height = container.AbsoluteElementWidth;

				if( offset.X < xMin )
				{
					xMin = offset.X;
				}

				if( offset.Y < yMin )
				{
					yMin = offset.Y;
				}

				if( ( offset.X + height ) > xMax )
				{
					xMax = ( offset.X + height );
				}

				if( ( offset.Y + width ) > yMax )
				{
					yMax = ( offset.Y + width );
				}

				hasItems = true;
			}


			if( hasItems == true )
			{
				return new Rect( xMin, yMin, xMax - xMin, yMax - yMin );
			}
			else
			{
				return Rect.Empty;
			}
		}
	}
}
