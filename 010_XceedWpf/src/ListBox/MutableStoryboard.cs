/*
 * Drives a set of MutableAnimation children from a per-frame clock. Begin hooks
 * CompositionTarget.Rendering, and each frame adds the wall-clock time since the previous frame to
 * the elapsed time and updates every child with it. When the total duration is reached, the
 * children get one last update, Completed fires and the hook is removed. Pause, Resume and Stop
 * add or remove the same handler, using m_hasBegun and m_isPaused to decide which. The total is
 * the locally set Duration or, without one, the latest child end time, recomputed when the
 * collection or Duration changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
  internal class MutableStoryboard : DependencyObject
  {
    internal MutableStoryboard()
    {
      // Assigning Children through the property runs OnChildrenChanged, which subscribes to the
      // collection. The total duration is then computed once.
      this.Children = new MutableAnimationCollection( this );
      this.ComputeTotalDuration();
    }

    public static readonly DependencyProperty ChildrenProperty =
      DependencyProperty.Register( "Children",
      typeof( MutableAnimationCollection ),
      typeof( MutableStoryboard ),
      new UIPropertyMetadata( null, new PropertyChangedCallback( OnChildrenChanged ) ) );
    public MutableAnimationCollection Children
    {
      get
      {
        return ( MutableAnimationCollection )this.GetValue( MutableStoryboard.ChildrenProperty );
      }
      private set
      {
        this.SetValue( MutableStoryboard.ChildrenProperty, value );
      }
    }

    private static void OnChildrenChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ( ( MutableStoryboard )sender ).Children.CollectionChanged += OnChildrenCollectionChanged;
    }

    /// <summary>
    /// Each change to the collection recomputes the total duration through the collection's
    /// ParentStoryboard.
    /// </summary>
    private static void OnChildrenCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      ( sender as MutableAnimationCollection ).ParentStoryboard.ComputeTotalDuration();
    }

    /// <summary>
    /// Defaults to zero. A locally set value replaces the computed total in ComputeTotalDuration.
    /// </summary>
    public static readonly DependencyProperty DurationProperty =
    DependencyProperty.Register( "Duration",
    typeof( Duration ),
    typeof( MutableStoryboard ),
    new UIPropertyMetadata( new Duration( new TimeSpan( 0 ) ),
    new PropertyChangedCallback( OnDurationChanged ) ) );
    public Duration Duration
    {
      get
      {
        return ( Duration )this.GetValue( MutableStoryboard.DurationProperty );
      }
      set
      {
        this.SetValue( MutableStoryboard.DurationProperty, value );
      }
    }

    private static void OnDurationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ( ( MutableStoryboard )sender ).ComputeTotalDuration();
    }

    internal event EventHandler Completed;

    internal void Begin()
    {
      if( !m_hasBegun )
      {
        m_hasBegun = true;
        m_isPaused = false;
        // Timing starts from now; m_elapsedTime is reset by Stop, not here.
        m_lastDateTime = DateTime.Now;
        CompositionTarget.Rendering += OnRendering;
      }
    }

    internal void Stop()
    {
      if( m_hasBegun )
      {
        m_hasBegun = false;
        m_elapsedTime = new TimeSpan( 0 );

        // A paused storyboard has already detached its handler, so only the flag is cleared;
        // otherwise the handler is removed here.
        if( m_isPaused )
        {
          m_isPaused = false;
        }
        else
        {
          CompositionTarget.Rendering -= OnRendering;
        }
      }
    }

    internal void Resume()
    {
      if( m_isPaused && m_hasBegun )
      {
        m_isPaused = false;
        // Resetting the last timestamp keeps the paused interval out of the elapsed time.
        m_lastDateTime = DateTime.Now;
        CompositionTarget.Rendering += OnRendering;
      }
    }

    internal void Pause()
    {
      if( m_hasBegun && ( !m_isPaused ) )
      {
        m_isPaused = true;
        CompositionTarget.Rendering -= OnRendering;
      }
    }

    /// <summary>
    /// Ignored unless begun; the next frame continues counting from the given offset.
    /// </summary>
    internal void Seek( TimeSpan offset )
    {
      if( m_hasBegun )
        m_elapsedTime = offset;
    }

    private void ComputeTotalDuration()
    {
      // An unset local value means the total is computed from the children. For example, one child
      // with BeginTime 1 s and Duration 2 s and another with no BeginTime and Duration 2.5 s give
      // a total of 3 s.
      if( this.ReadLocalValue( DurationProperty ) == DependencyProperty.UnsetValue )
      {
        m_totalDuration = new Duration( new TimeSpan( 0 ) );

        foreach( MutableAnimation animation in this.Children )
        {
          TimeSpan animationBeginTime = ( animation.BeginTime.HasValue ) ? animation.BeginTime.Value : new TimeSpan( 0 );
          Duration animationTotalDuration = animation.Duration + animationBeginTime;

          if( animationTotalDuration > m_totalDuration )
          {
            m_totalDuration = animationTotalDuration;
          }
        }
      }
      else
      {
        m_totalDuration = this.Duration;
      }
    }

    private void OnRendering( object sender, EventArgs e )
    {
      if( m_hasBegun && ( !m_isPaused ) )
      {
        DateTime now = DateTime.Now;
        m_elapsedTime += ( now - m_lastDateTime );
        m_lastDateTime = now;

        // Once the elapsed time reaches the total, the children are updated at exactly the total
        // when it is a time span, rather than at an overshooting frame time. Completed is then
        // raised and the frame handler detached.
        if( m_elapsedTime < m_totalDuration )
        {
          UpdateAllAnimations( m_elapsedTime );
        }
        else
        {
          if( m_totalDuration.HasTimeSpan )
            UpdateAllAnimations( m_totalDuration.TimeSpan );

          RaiseCompleted();

          CompositionTarget.Rendering -= OnRendering;
        }
      }
    }

    private void UpdateAllAnimations( TimeSpan elapsedTime )
    {
      foreach( MutableAnimation animation in this.Children )
      {
        animation.Update( elapsedTime );
      }
    }

    private void RaiseCompleted()
    {
      if( this.Completed != null )
        this.Completed( this, null );
    }

    private bool m_hasBegun = false;
    private bool m_isPaused = false;
    private Duration m_totalDuration;
    private TimeSpan m_elapsedTime = new TimeSpan( 0 );
    private DateTime m_lastDateTime;
  }
}
