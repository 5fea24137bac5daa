/*
 * Base class for list box views. It holds an active flag, a positioning function with its
 * container layout mode, and virtual hooks that subclasses override to supply scaling, opacity and
 * z-index functions. IsActiveView and PositioningFunction changes raise internal events, but not
 * while an ISupportInitialize block is open. When initialization ends, EndInitCore raises
 * IsActiveViewChanged for a view that was marked active during it, so listeners such as
 * ViewCollection still learn of it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.ListBox.PositioningFunction;

namespace Xceed.Wpf.ListBox
{
  public abstract class View : ContainerConfigurationsBase, ISupportInitialize
  {
    public static readonly DependencyProperty IsActiveViewProperty =
      DependencyProperty.Register( "IsActiveView", typeof( bool ), typeof( View ),
      new PropertyMetadata( false, new PropertyChangedCallback( OnIsActiveViewChanged ) ) );

    public bool IsActiveView
    {
      get
      {
        return ( bool )GetValue( IsActiveViewProperty );
      }
      set
      {
        SetValue( IsActiveViewProperty, value );
      }
    }

    private static void OnIsActiveViewChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      View @this = sender as View;

      if( @this == null )
        return;

      // During initialization the change is not announced. EndInitCore raises it afterwards if the
      // view is still active.
      if( @this.IsInitializing )
        return;

      @this.RaiseIsActiveViewChanged();
    }

    private void RaiseIsActiveViewChanged()
    {
      if( this.IsActiveViewChanged != null )
      {
        this.IsActiveViewChanged( this, EventArgs.Empty );
      }
    }

    internal event EventHandler IsActiveViewChanged;

    /// <summary>
    /// The base view has no scaling function. PathView overrides this hook, and a null result means
    /// no function is supplied.
    /// </summary>
    internal virtual IScalingFunction GetScalingFunction()
    {
      return null;
    }

    internal virtual IOpacityFunction GetOpacityFunction()
    {
      return null;
    }

    internal virtual IZIndexFunction GetZIndexFunction()
    {
      return null;
    }

    internal PositioningFunctionBase PositioningFunction
    {
      get
      {
        return m_positioningFunction;
      }
      set
      {
        // Raises an event only for a different instance, and only outside initialization.
        if( m_positioningFunction != value )
        {
          m_positioningFunction = value;

          if( !this.IsInitializing )
          {
            this.RaisePositioningFunctionChanged();
          }
        }
      }
    }

    internal event EventHandler PositioningFunctionChanged;

    internal void RaisePositioningFunctionChanged()
    {
      if( this.PositioningFunctionChanged != null )
      {
        this.PositioningFunctionChanged( this, EventArgs.Empty );
      }
    }

    /// <summary>
    /// Starts at Floating. Subclasses such as StackView replace it with Vertical or Horizontal.
    /// </summary>
    private ContainerLayoutMode m_positioningContainerLayoutMode = ContainerLayoutMode.Floating;
    internal virtual bool BringLastItemToStartingPoint { get { return false; } }

    internal ContainerLayoutMode PositioningContainerLayoutMode
    {
      get
      {
        return m_positioningContainerLayoutMode;
      }
      set
      {
        if( value != m_positioningContainerLayoutMode )
        {
          // Default is refused only when it differs from the current mode, so the check is skipped
          // when the value is unchanged.
          if( value == ContainerLayoutMode.Default )
          {
            throw new InvalidOperationException( "An attempt was made to set the View's PositioningContainerLayoutMode to ContainerLayoutMode.Default." );
          }

          m_positioningContainerLayoutMode = value;
        }
      }
    }

    internal virtual bool AllowStickyHeaders
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// By default, a container's prepared height counts toward the extent. StackView uses the width
    /// when it is horizontal.
    /// </summary>
    internal virtual double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      return configuration.PrepareSize.Height;
    }

    protected View()
    {
    }
    private int m_initializingCount;
    private PositioningFunctionBase m_positioningFunction;

    void ISupportInitialize.BeginInit()
    {
      m_initializingCount++;
      this.BeginInitCore();
    }

    /// <summary>
    /// Only the call that brings the counter down to zero runs EndInitCore.
    /// </summary>
    void ISupportInitialize.EndInit()
    {
      m_initializingCount--;

      if( m_initializingCount == 0 )
      {
        this.EndInitCore();
      }
    }

    internal bool IsInitializing
    {
      get
      {
        return m_initializingCount > 0;
      }
    }

    internal virtual void BeginInitCore()
    {
    }

    /// <summary>
    /// Makes up for the change notice that OnIsActiveViewChanged held back during initialization.
    /// </summary>
    internal virtual void EndInitCore()
    {
      if( this.IsActiveView )
      {
        this.RaiseIsActiveViewChanged();
      }
    }
  }
}
