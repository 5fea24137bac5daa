using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Effectively provides a common base class for ListBoxContainerConfiguration&lt;T&gt;.
  /// </summary>
  public abstract class ListBoxContainerConfigurationBase : DependencyObject, ISupportInitialize
  {
    /// <summary>
    /// Largest size measured for containers of this configuration; Size.Empty until the first
    /// measurement.
    /// </summary>
    private Size m_cachedSize = Size.Empty;
    /// <summary>
    /// Used for items whose data is not loaded, and as PrepareSize before anything has been
    /// measured.
    /// </summary>
    private static readonly Size EstimatedSize = new Size( 20d, 20d );

    #region Public properties

    /// <summary>
    /// Gets a new instance that is a duplicate of this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="ListBoxContainerConfigurationBase"/>.
    /// </returns>
    protected internal abstract ListBoxContainerConfigurationBase CreateInstance();

    /// <summary>
    /// Gets the <see cref="ConfigurationType"/> of this instance.
    /// </summary>
    public ConfigurationType ConfigurationType
    {
      get
      {
        return this.GetConfigurationType();
      }
    }

    /// <summary>
    /// Subclasses return false to forbid dragging their containers.
    /// </summary>
    internal virtual bool CanDrag
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this ContainerConfiguration class can be configured to stick to the top of the ListBox.
    /// </summary>
    public virtual bool CanStick
    {
      get { return false; }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating whether the ContainerConfiguration should stick to the top of the control.
    /// </summary>
    /// <value>◦true◦ to make the ContainerConfiguration to stick to the top of the control; otherwise, ◦false◦.</value>
    public bool IsSticky
    {
      get
      {
        return this.CanStick && ( bool )this.GetValue( IsStickyProperty );
      }
      set
      {
        this.SetValue( IsStickyProperty, value );
      }
    }

    #region ContentTemplate Property

    /// <summary>
    /// Gets or sets the <see cref="DataTemplate"/> used to display the content of the control's header.
    /// </summary>
    public DataTemplate ContentTemplate
    {
      get
      {
        return ( DataTemplate )this.GetValue( ContentTemplateProperty );
      }
      set
      {
        this.SetValue( ContentTemplateProperty, value );
      }
    }

    #endregion ContentTemplate Property

    #region ContainerStyle Property

    /// <summary>
    /// Gets or sets the <see cref="Style"/> that is applied to the container element generated for the <see cref="ListBoxContainerConfigurationBase"/>
    /// </summary>
    /// <value>The <see cref="Style"/> that is applied to the container element generated for the <see cref="ListBoxContainerConfigurationBase" /></value>
    public Style ContainerStyle
    {
      get
      {
        return ( Style )this.GetValue( ContainerStyleProperty );
      }
      set
      {
        this.SetValue( ContainerStyleProperty, value );
      }
    }

    #endregion ContainerStyle Property

    #region PrepareWidth Property

    /// <summary>
    /// Returns 20x20 until a size has been cached, then the cached size.
    /// </summary>
    internal Size PrepareSize
    {
      get
      {
        if( Size.Equals( Size.Empty, m_cachedSize ) )
          return EstimatedSize;

        return m_cachedSize;
      }
    }

    #endregion PrepareSize Property

    #region LayoutMode Property

    /// <summary>
    /// Gets or sets the layout mode to be used with this ContainerConfiguration.
    /// </summary>
    /// <value>The layout mode to be used with this ContainerConfiguration. The default is <see ref="ContainerLayoutMode.Default" />.</value>
    public ContainerLayoutMode LayoutMode
    {
      get
      {
        return ( ContainerLayoutMode )this.GetValue( LayoutModeProperty );
      }

      set
      {
        this.SetValue( LayoutModeProperty, value );
      }
    }

    #endregion LayoutMode Property

    #endregion Public properties

    #region INTERNAL PROPERTIES

    internal Size CachedSize
    {
      get
      {
        return m_cachedSize;
      }
    }

    /// <summary>
    /// Grows the cached size to cover the container and returns true only when it changed, raising
    /// CachedSizeChanged. Each dimension only grows: old 100x20 and measured 80x30 give 100x30.
    /// Size.Empty has negative infinite width and height, so the first measurement is taken as is.
    /// </summary>
    internal bool UpdateCachedSize( ListBoxContainer container )
    {
      if( container == null )
        throw new ArgumentNullException( "container" );

      DataPath dataPath = container.DataPath;

      Size oldSize = this.CachedSize;
      Size estimatedSize = oldSize;


      //if the data is not loaded yet, use the estimated size unless the container is a group header.
      if( dataPath != null && !dataPath.LastChild.IsLoaded )
      {
        // Exact type check: a subclass of ListBoxGroupHeader gets the 20x20 estimate like an item.
        // Group headers use their measured size even while unloaded.
        if( container.GetType() == typeof( ListBoxGroupHeader ) )
        {
          estimatedSize = container.DesiredSize;
        }
        else
        {
          estimatedSize = ListBoxContainerConfigurationBase.EstimatedSize;
        }
      }
      else
      {
        estimatedSize = container.DesiredSize;
      }

      Size newSize = new Size( Math.Max( oldSize.Width, estimatedSize.Width ),
                               Math.Max( oldSize.Height, estimatedSize.Height ) );

      if( Size.Equals( oldSize, newSize ) )
        return false;

      m_cachedSize = newSize;

      // Raised after the field is updated, so handlers reading CachedSize see the new value.
      this.OnCachedSizeChanged( new CachedSizeChangedEventArgs( oldSize, newSize ) );

      return true;
    }

    internal void OnCachedSizeChanged( CachedSizeChangedEventArgs e )
    {
      if( this.CachedSizeChanged != null )
        this.CachedSizeChanged( this, e );
    }

    #endregion INTERNAL PROPERTIES

    #region INTERNAL METHODS

    internal abstract ListBoxContainer CreateContainer();

    /// <summary>
    /// Gets the <see cref="ConfigurationType"/> of this instance. 
    /// </summary>
    internal abstract ConfigurationType GetConfigurationType();

    internal abstract void PrepareContainerForItem( ListBoxContainer container, object item );

    #endregion

    #region PROTECTED CONSTRUCTORS

    internal ListBoxContainerConfigurationBase()
    {
    }

    /// <summary>
    /// Copies the measured size as well, so a copy starts from what the template has already
    /// learned.
    /// </summary>
    internal ListBoxContainerConfigurationBase( ListBoxContainerConfigurationBase template )
    {
      this.IsSticky = template.IsSticky;
      m_cachedSize = template.CachedSize;
      this.ContainerStyle = template.ContainerStyle;
      this.ContentTemplate = template.ContentTemplate;
      this.LayoutMode = template.LayoutMode;
    }

    #endregion PROTECTED CONSTRUCTORS

    #region PRIVATE METHODS

    /// <summary>
    /// Setting true on a configuration whose CanStick is false resets the value to false and then
    /// throws ArgumentException, so the property does not stay true after the failed set.
    /// </summary>
    private static void OnIsStickyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBoxContainerConfigurationBase configuration = ( ListBoxContainerConfigurationBase )sender;

      if( ( bool )e.NewValue == true )
      {
        if( configuration.CanStick == false )
        {
          configuration.IsSticky = false;
          throw new ArgumentException( "An attempt was made to set as sticky a ContainerConfiguration that does not support it." );
        }
      }
    }

    /// <summary>
    /// ContentTemplateChanged and ContainerStyleChanged tell internal listeners about any change,
    /// including a change to null.
    /// </summary>
    private static void OnContentTemplateChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ListBoxContainerConfigurationBase listBoxItemConfiguration = ( ListBoxContainerConfigurationBase )sender;

      if( listBoxItemConfiguration.ContentTemplateChanged != null )
        listBoxItemConfiguration.ContentTemplateChanged( listBoxItemConfiguration, EventArgs.Empty );
    }

    internal event EventHandler ContentTemplateChanged;

    private static void OnContainerStyleChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      Style newContainerStyle = ( Style )e.NewValue;
      ListBoxContainerConfigurationBase listBoxItemConfiguration = ( ListBoxContainerConfigurationBase )sender;

      if( listBoxItemConfiguration.ContainerStyleChanged != null )
        listBoxItemConfiguration.ContainerStyleChanged( listBoxItemConfiguration, EventArgs.Empty );
    }

    internal event EventHandler ContainerStyleChanged;

    internal event EventHandler<CachedSizeChangedEventArgs> CachedSizeChanged;

    #endregion PRIVATE METHODS

    #region DEPENDENCY PROPERTIES

    public static readonly DependencyProperty IsStickyProperty =
        DependencyProperty.Register( "IsSticky",
                                        typeof( bool ),
                                        typeof( ListBoxContainerConfigurationBase ),
                                        new PropertyMetadata( true, OnIsStickyChanged ) );// true is the default value.

    public static readonly DependencyProperty ContentTemplateProperty =
        DependencyProperty.Register( "ContentTemplate",
                                        typeof( DataTemplate ),
                                        typeof( ListBoxContainerConfigurationBase ),
                                        new PropertyMetadata( null, OnContentTemplateChanged ) );

    public static readonly DependencyProperty ContainerStyleProperty =
        DependencyProperty.Register( "ContainerStyle",
                                        typeof( Style ),
                                        typeof( ListBoxContainerConfigurationBase ),
                                        new PropertyMetadata( null, OnContainerStyleChanged ) );

    public static readonly DependencyProperty LayoutModeProperty =
        DependencyProperty.Register( "LayoutMode",
                                        typeof( ContainerLayoutMode ),
                                        typeof( ListBoxContainerConfigurationBase ),
                                        new PropertyMetadata( ContainerLayoutMode.Default ) );

    #endregion DEPENDENCY PROPERTIES

    #region ISupportInitialize

    /// <summary>
    /// XAML loading calls BeginInit and EndInit around property assignment. Subclasses override the
    /// Core hooks, as ListBoxGroupHeaderConfiguration does to validate in EndInitCore.
    /// </summary>
    protected virtual void BeginInitCore()
    {
    }

    void ISupportInitialize.BeginInit()
    {
      this.BeginInitCore();
    }

    protected virtual void EndInitCore()
    {
    }

    void ISupportInitialize.EndInit()
    {
      this.EndInitCore();
    }

    #endregion ISupportInitialize
  }
}
