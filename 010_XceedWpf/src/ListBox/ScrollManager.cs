#pragma warning disable 414,67,169,628,108,1591,109,3021,114

using System;
using System.Windows;
using System.Windows.Media.Animation;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
    /// <summary>
    /// Animates the scroll position, counted in items and possibly fractional, toward TargetIndex
    /// by animating a private dependency property whose change callback copies each value into
    /// ActualScrollIndex.
    /// </summary>
    internal class ScrollManager : DependencyObject
    {
        #region Constants

        private const int KillSwitchThreshold = 25;
        /// <summary>
        /// Snap distance in pixels; RoundIndexToClosestItem divides it by AverageItemSize to get a
        /// fraction of an item.
        /// </summary>
        private const int RoundingThreshold = 6;

        #endregion 

        #region Private Members

        private MutableStoryboard m_scrollStoryboard;
        private double m_startIndex;
        private int m_animationDuration;
        private IEasingFunction m_animationEasingFunction;
        private PanelBase m_parentPanel;

        #endregion

        #region DPs

        /// <summary>
        /// Animation target only. Its callback mirrors each value into ActualScrollIndex and raises
        /// ActualScrollIndexChanged.
        /// </summary>
        private static readonly DependencyProperty AnimatedActualScrollIndexProperty = DependencyProperty.Register( "AnimatedActualScrollIndex", typeof( double ), typeof( ScrollManager ), new PropertyMetadata( (double)0, new PropertyChangedCallback( OnAnimatedActualScrollIndexChanged ) ) );

        #endregion

        #region Constructors

        internal ScrollManager( PanelBase parentPanel )
        {
            m_parentPanel = parentPanel;
        }

        #endregion

        #region Events

        internal event EventHandler ActualScrollIndexChanged;
        internal event EventHandler<ScrollCompletedEventArgs> ScrollCompleted;

        #endregion

        #region Public Properties

        // Indicates whether the ScrollManager is currently animating the
        // scroll offset.
        internal bool IsScrollManagerActive
        {
            get;
            private set;
        }

        // Represents the target scroll offset for the active animation.
        // Note that the actual target scroll offset can change during
        // an animation due to dynamic sizing.  For example, if the
        // actual scroll offset exceeds the scrollable area, due to the
        // scroll ranges changing, then the target scroll offset is updated
        // to be within the scrollable range to prevent virtualization and
        // scrolling artifacts.
        internal double TargetIndex
        {
            get;
            private set;
        }

        internal double ActualScrollIndex
        {
            get;
            set;
        }

        private double AnimatedActualScrollIndex
        {
            get
            {
                return ( double )this.GetValue( AnimatedActualScrollIndexProperty );
            }

            set
            {
                this.SetValue( AnimatedActualScrollIndexProperty, value );
            }
        }

        // Represents the probable item size that the ScrollManager expects.  This value is used to protect
        // the animation of the scrolling as the real item sizes are changing.  Note that this value must be set/
        // adjusted as regularly as possible as item sizes change.  For instance, if a panel as a fixed item size, 
        // this item size can be the value always, whereas a dynamic panel would try to approximate this value.
        internal double AverageItemSize
        {
            get;
            set;
        }

        internal PanelNavigationActionBase ActiveNavigationAction
        {
            get;
            private set;
        }

        #endregion

        #region Internal Methods

        // This method is only for use by DynamicPanelBase.EnsurePageState.
        internal void ForceScrollIndex( double originalIndex, double forcedIndex )
        {
            // All three indices move by the same delta so a running scroll keeps its distance to
            // the target, each clamped at 0. Example: original 10, forced 7 gives delta -3; actual
            // 12 becomes 9, target 20 becomes 17, start 2 becomes 0.
            double delta = forcedIndex - originalIndex;
            this.ActualScrollIndex = Math.Max( 0, ( this.ActualScrollIndex + delta ) );
            this.TargetIndex = Math.Max( 0, ( this.TargetIndex + delta ) );
            m_startIndex = Math.Max( 0, ( m_startIndex + delta ) );
        }

        internal double RoundIndexToClosestItem( double index )
        {
            // Indices within RoundingThreshold pixels of a whole item snap to it. With
            // AverageItemSize 60 the boundaries are 0.1 and 0.9, so 4.93 becomes 5, 4.05 becomes 4
            // and 4.5 is kept. A size of 0 or less leaves the index unchanged.
            if( this.AverageItemSize > 0 )
            {
                double lowBoundary = RoundingThreshold / this.AverageItemSize;
                double highBoundary = 1.0 - lowBoundary;

                double remainder = ( index % 1 );
                if( remainder != 0 )
                {
                    if( remainder > highBoundary )
                    {
                        index = Math.Ceiling( index );
                    }
                    else if( remainder < lowBoundary )
                    {
                        index = Math.Floor( index );
                    }
                }
            }

            return index;
        }

        internal void ScrollToIndex( double index, int duration, IEasingFunction easingFunction, PanelNavigationActionBase navigationAction )
        {
            var listBox = m_parentPanel.ParentListBox;
            // A locked listbox ignores the request: no target change and no events.
            if( ( listBox != null ) && ( listBox.IsLocked ) )
                return; // listbox is locked -- don't do anything

            if( this.IsScrollManagerActive )
            {
                // StartScrollStoryboard or StopScrollStoryboard below detaches the paused
                // storyboard, so its completion never reaches Shutdown.
                m_scrollStoryboard.Pause();
            }

            if( ( this.ActiveNavigationAction != navigationAction ) )
            {
                this.ActiveNavigationAction = navigationAction;
            }

            this.TargetIndex = index;
            // The new animation starts from wherever the previous one had reached.
            m_startIndex = this.ActualScrollIndex;

            m_animationDuration = duration;
            m_animationEasingFunction = easingFunction;

            // A zero or negative duration jumps straight to the target and raises both events
            // synchronously.
            if( duration > 0 )
            {
                StartScrollStoryboard();
                this.IsScrollManagerActive = true;
            }
            else
            {
                StopScrollStoryboard();

                this.ActualScrollIndex = this.TargetIndex;

                this.RaiseActualScrollIndexChanged();
                this.RaiseScrollingCompleted();
            }
        }

        /// <summary>
        /// Called as the scrollable range changes. A target past the range is pulled back to it;
        /// otherwise the target follows the navigation action's recalculated index as item sizes
        /// change. Does nothing when no animation runs.
        /// </summary>
        internal void UpdateAnimationSettings( double scrollableRange )
        {
            if( this.IsScrollManagerActive )
            {
                if( this.TargetIndex > scrollableRange )
                {
                    this.UpdateScrollAnimationTarget( scrollableRange );
                }
                else if( this.ActiveNavigationAction != null )
                {
                    double navigatonActionTargetScrollIndex = this.ActiveNavigationAction.CalculateTargetScrollIndex();

                    if( !LayoutUtils.AreClose( navigatonActionTargetScrollIndex, this.TargetIndex ) )
                    {
                        this.UpdateScrollAnimationTarget( navigatonActionTargetScrollIndex );
                    }
                }
            }
        }

        #endregion

        #region Internal Events

        /// <summary>
        /// Retargets the running animation without a visible jump in the current value.
        /// </summary>
        private void UpdateScrollAnimationTarget( double newTarget )
        {
            // Only reached while an animation is active, so the storyboard exists.
            MutableDoubleAnimation doubleAnimation = m_scrollStoryboard.Children[ 0 ] as MutableDoubleAnimation;

            if( ( doubleAnimation != null ) && ( doubleAnimation.From != null ) && ( doubleAnimation.To != null ) )
            {
                // When the target is changed repeatedly and very quickly via ensure visible's, the animation can degrade
                // due to the very fast changes in the target.  This disturbs the animation in an unpleasent way so we disable
                // and pre-assign it instead.  Normally this code would not be executed, but when it is, this is the appropriate way
                // to resolve the problem.

                double oldTarget = doubleAnimation.To.Value;
                double originalFrom = doubleAnimation.From.Value;
                // t is the fraction of the From-To distance already covered.
                double t = ( this.AnimatedActualScrollIndex - originalFrom ) / ( oldTarget - originalFrom );

                // If the animation is complete, then don't update the settings.
                if( t < 1 )
                {
                    doubleAnimation.To = newTarget;

                    // From is moved so that the same progress t still yields the current value.
                    // Example: From 0, To 10, current 5 gives t 0.5; new target 20 moves From to
                    // -10, and -10 + 0.5 * 30 = 5.
                    doubleAnimation.From = doubleAnimation.From - ( t * ( newTarget - oldTarget ) / ( 1 - t ) );
                }
            }

            // TargetIndex follows newTarget even when the animation itself was left alone.
            this.TargetIndex = newTarget;
        }

        /// <summary>
        /// Runs when the storyboard finishes by itself. Completion is raised only if the scroll is
        /// still marked active.
        /// </summary>
        private void Shutdown()
        {
            this.StopScrollStoryboard();

            if( !this.IsScrollManagerActive )
                return;

            this.RaiseScrollingCompleted();
        }

        #endregion

        #region Private Events

        //DependencyProperty specific event
        private static void OnAnimatedActualScrollIndexChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            ( ( ScrollManager )sender ).ActualScrollIndex = ( double )e.NewValue;
            ( ( ScrollManager )sender ).RaiseActualScrollIndexChanged();
        }

        private void RaiseActualScrollIndexChanged()
        {
            if( this.ActualScrollIndexChanged != null )
                this.ActualScrollIndexChanged( this, EventArgs.Empty );
        }

        private void RaiseScrollingCompleted()
        {
            // Cleared first so ScrollCompleted handlers see an idle manager.
            this.IsScrollManagerActive = false;

            double currentItemSize = this.m_parentPanel.GetAverageContainerSize();
            // Corrects the final position if the navigation action's target moved; compared in
            // pixels so the closeness tolerance applies to on-screen distance. Setting
            // AnimatedActualScrollIndex also updates ActualScrollIndex and raises
            // ActualScrollIndexChanged through the property callback.
            if( ( this.ActiveNavigationAction != null ) &&
                !LayoutUtils.AreClose( this.ActualScrollIndex * currentItemSize, this.ActiveNavigationAction.CalculateTargetScrollIndex() * currentItemSize ) )
            {
                this.AnimatedActualScrollIndex = this.ActiveNavigationAction.CalculateTargetScrollIndex();
            }

            if( this.ScrollCompleted != null )
                this.ScrollCompleted( this, new ScrollCompletedEventArgs( this.ActiveNavigationAction ) );

            // Cleared only after handlers have received the action in the event arguments.
            this.ActiveNavigationAction = null;
        }

        #endregion

        #region Private Methods

        private void StartScrollStoryboard()
        {
            // Only one storyboard may drive the property; the old one is paused and its Completed
            // handler detached.
            this.StopScrollStoryboard();

            MutableDoubleAnimation animation = new MutableDoubleAnimation();

            animation.From = m_startIndex;
            animation.To = this.TargetIndex;

            animation.Duration = new Duration( TimeSpan.FromMilliseconds( m_animationDuration ) );
            animation.EasingFunction = m_animationEasingFunction;

            animation.TargetObject = this;
            animation.TargetProperty = AnimatedActualScrollIndexProperty;

            m_scrollStoryboard = new MutableStoryboard();
            m_scrollStoryboard.Children.Add( animation );
            m_scrollStoryboard.Completed += new EventHandler( this.OnScrollStoryboardCompleted );

            m_scrollStoryboard.Begin();
        }

        private void StopScrollStoryboard()
        {
            if( m_scrollStoryboard == null )
                return;

            // Removing a new delegate instance works because delegates compare by target and
            // method.
            m_scrollStoryboard.Completed -= new EventHandler( this.OnScrollStoryboardCompleted );
            m_scrollStoryboard.Pause();
            m_scrollStoryboard = null;
        }

        private void OnScrollStoryboardCompleted( object sender, EventArgs e )
        {
            this.Shutdown();
        }

        #endregion

    }
}
