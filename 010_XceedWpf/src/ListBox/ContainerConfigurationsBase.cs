/*
 * Holds one list's configuration objects for item containers, group header containers and the
 * dragged element, and reports changes through the ContainerConfigurationsInvalidated event.
 * Replacing the item or group header configuration moves the weak listeners for content template
 * and item container style changes from the old object to the new one, then raises a full
 * invalidation. A weak event from a listened configuration invalidates only that object's
 * ConfigurationType. GetContainerConfiguration falls back to shared static defaults when no custom
 * Item or GroupHeader configuration is set.
 */
using System;
using System.Linq;
using System.Windows;
using Xceed.Wpf.DragDrop;
using Xceed.Wpf.ListBox.Utils;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Base class that encapsulate all the configuration related to item (container) disposition.
  /// </summary>
  public abstract class ContainerConfigurationsBase : DependencyObject, IWeakEventListener
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerConfigurationsBase()
      : base()
    {
      // Assigning here runs the change callback, but no handler can be attached yet, so that
      // Invalidate raises nothing.
      this.DraggedElementConfiguration = new DraggedElementConfiguration();
    }

    /// <summary>
    /// The defaults are created once and shared by every instance. GetContainerConfiguration
    /// returns them when the matching property is null.
    /// </summary>
    static ContainerConfigurationsBase()
    {
      ContainerConfigurationsBase.DefaultListBoxItemConfiguration = new ListBoxItemConfiguration();
      ContainerConfigurationsBase.DefaultListBoxGroupHeaderConfiguration = new ListBoxGroupHeaderConfiguration();
    }

    /// <summary>
    /// The DraggedElementConfiguration DependencyProperty.
    /// </summary>
    public static readonly DependencyProperty DraggedElementConfigurationProperty = DependencyProperty.Register(
      "DraggedElementConfiguration",
      typeof( DraggedElementConfiguration ),
      typeof( ContainerConfigurationsBase ),
      new PropertyMetadata( null, ContainerConfigurationsBase.OnDraggedElementConfigurationChanged ) );

    /// <summary>
    /// Gets/Sets the DraggedElementConfiguration object of this ContainerConfigurationsBase instance.
    /// </summary>
    public DraggedElementConfiguration DraggedElementConfiguration
    {
      get
      {
        return ( ( DraggedElementConfiguration )this.GetValue( ContainerConfigurationsBase.DraggedElementConfigurationProperty ) );
      }
      set
      {
        base.SetValue( ContainerConfigurationsBase.DraggedElementConfigurationProperty, value );
      }
    }

    /// <summary>
    /// Any change, including setting null, raises a full invalidation with ConfigurationType.All.
    /// Unlike the other two callbacks, this one attaches no weak listeners to the dragged element
    /// configuration.
    /// </summary>
    private static void OnDraggedElementConfigurationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ContainerConfigurationsBase containerConfigurations = ( ContainerConfigurationsBase )sender;
      object newValue = e.NewValue;
      object oldValue = e.OldValue;

      containerConfigurations.Invalidate();
    }

    /// <summary>
    /// The ListBoxItemConfigurationProperty DependencyProperty.
    /// </summary>
    public static readonly DependencyProperty ListBoxItemConfigurationProperty = DependencyProperty.Register(
      "ListBoxItemConfiguration",
      typeof( ListBoxItemConfiguration ),
      typeof( ContainerConfigurationsBase ),
      new PropertyMetadata( null, ContainerConfigurationsBase.OnListBoxItemConfigurationChanged ) );

    /// <summary>
    /// Gets/Sets the ListBoxItemConfiguration object of this ContainerConfigurationsBase instance.
    /// </summary>
    public ListBoxItemConfiguration ListBoxItemConfiguration
    {
      get
      {
        return ( ( ListBoxItemConfiguration )this.GetValue( ContainerConfigurationsBase.ListBoxItemConfigurationProperty ) );
      }
      set
      {
        base.SetValue( ContainerConfigurationsBase.ListBoxItemConfigurationProperty, value );
      }
    }

    /// <summary>
    /// Moves the weak listeners from the old configuration to the new one, so a template or style
    /// change on an object that is no longer assigned stops invalidating this instance. It then
    /// raises a full invalidation.
    /// </summary>
    private static void OnListBoxItemConfigurationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ContainerConfigurationsBase containerConfigurations = ( ContainerConfigurationsBase )sender;
      ListBoxItemConfiguration oldItemConfiguration = e.OldValue as ListBoxItemConfiguration;
      ListBoxItemConfiguration newItemConfiguration = e.NewValue as ListBoxItemConfiguration;

      // A null old value, as on the first assignment, skips the removal.
      if( oldItemConfiguration != null )
      {
        ContentTemplateChangedManager.RemoveListener( oldItemConfiguration, containerConfigurations );
        ItemContainerStyleChangedManager.RemoveListener( oldItemConfiguration, containerConfigurations );
      }

      // Null clears the custom configuration. GetContainerConfiguration then returns the static
      // default, which has no listener attached.
      if( newItemConfiguration != null )
      {
        ContentTemplateChangedManager.AddListener( newItemConfiguration, containerConfigurations );
        ItemContainerStyleChangedManager.AddListener( newItemConfiguration, containerConfigurations );
      }

      containerConfigurations.Invalidate();
    }

    /// <summary>
    /// The ListBoxGroupHeaderConfigurationProperty DependencyProperty.
    /// </summary>
    public static readonly DependencyProperty ListBoxGroupHeaderConfigurationProperty = DependencyProperty.Register(
      "ListBoxGroupHeaderConfiguration",
      typeof( ListBoxGroupHeaderConfiguration ),
      typeof( ContainerConfigurationsBase ),
      new PropertyMetadata( null, ContainerConfigurationsBase.OnListBoxGroupHeaderConfigurationChanged ) );

    /// <summary>
    /// Gets/Sets the ListBoxGroupHeaderConfiguration object of this ContainerConfigurationsBase instance.
    /// </summary>
    public ListBoxGroupHeaderConfiguration ListBoxGroupHeaderConfiguration
    {
      get
      {
        return ( ( ListBoxGroupHeaderConfiguration )this.GetValue( ContainerConfigurationsBase.ListBoxGroupHeaderConfigurationProperty ) );
      }
      set
      {
        base.SetValue( ContainerConfigurationsBase.ListBoxGroupHeaderConfigurationProperty, value );
      }
    }

    /// <summary>
    /// Performs the same listener hand-over as the item callback, applied to the group header
    /// configuration.
    /// </summary>
    private static void OnListBoxGroupHeaderConfigurationChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      ContainerConfigurationsBase containerConfigurations = ( ContainerConfigurationsBase )sender;
      ListBoxGroupHeaderConfiguration oldItemConfiguration = e.OldValue as ListBoxGroupHeaderConfiguration;
      ListBoxGroupHeaderConfiguration newItemConfiguration = e.NewValue as ListBoxGroupHeaderConfiguration;

      if( oldItemConfiguration != null )
      {
        ContentTemplateChangedManager.RemoveListener( oldItemConfiguration, containerConfigurations );
        ItemContainerStyleChangedManager.RemoveListener( oldItemConfiguration, containerConfigurations );
      }

      if( newItemConfiguration != null )
      {
        ContentTemplateChangedManager.AddListener( newItemConfiguration, containerConfigurations );
        ItemContainerStyleChangedManager.AddListener( newItemConfiguration, containerConfigurations );
      }

      containerConfigurations.Invalidate();
    }

    /// <summary>
    /// Invalidates the whole configuration.
    /// </summary>
    public void Invalidate()
    {
      // All asks subscribers to refresh every kind of container at once.
      this.Invalidate( ConfigurationType.All );
    }

    /// <summary>
    /// Raises ContainerConfigurationsInvalidated synchronously on the calling thread. With no
    /// subscribers the call does nothing.
    /// </summary>
    internal void Invalidate( ConfigurationType configurationType )
    {
      if( ContainerConfigurationsInvalidated != null )
      {
        ContainerConfigurationsInvalidated( this, new ConfigurationChangedEventArgs( configurationType ) );
      }
    }

    /// <summary>
    /// Resolves the effective configuration for one type: the custom property value if it is set,
    /// otherwise the static default. All is rejected with ArgumentException because it names no
    /// single configuration. GetContainerConfigurationCore throws InvalidOperationException for any
    /// value other than Item or GroupHeader.
    /// </summary>
    internal ListBoxContainerConfigurationBase GetContainerConfiguration( ConfigurationType configurationType )
    {
      if( configurationType == ConfigurationType.All )
        throw new ArgumentException( "Any not a valid ConfigurationType value", "configurationType" );

      ListBoxContainerConfigurationBase configuration = this.GetContainerConfigurationCore( configurationType );

      // Check if a DefaultConfiguration exists if no custom configuration exists.
      if( configuration == null )
      {
        // Example: if ListBoxItemConfiguration is left null, asking for Item returns the shared
        // DefaultListBoxItemConfiguration instance.
        if( configurationType == ConfigurationType.Item )
        {
          configuration = ContainerConfigurationsBase.DefaultListBoxItemConfiguration;
        }
        else if( configurationType == ConfigurationType.GroupHeader )
        {
          configuration = ContainerConfigurationsBase.DefaultListBoxGroupHeaderConfiguration;
        }
      }

      return configuration;
    }

    /// <summary>
    /// Returns the raw property value, possibly null, with no default fallback. It throws
    /// InvalidOperationException for every type except Item and GroupHeader, All included.
    /// </summary>
    internal ListBoxContainerConfigurationBase GetContainerConfigurationCore( ConfigurationType configurationType )
    {
      ListBoxContainerConfigurationBase containerConfiguration = null;

      if( configurationType == ConfigurationType.Item )
      {
        containerConfiguration = this.ListBoxItemConfiguration;
      }
      else if( configurationType == ConfigurationType.GroupHeader )
      {
        containerConfiguration = this.ListBoxGroupHeaderConfiguration;
      }
      else
      {
        throw new InvalidOperationException( "An error occured trying to fetch a ListBoxContainerConfigurationBase instance for the specified configuration type " + configurationType.ToString() + "." );
      }

      return containerConfiguration;
    }

    /// <summary>
    /// Raised by both Invalidate overloads. The event args carry either All or the single type
    /// whose configuration changed.
    /// </summary>
    internal event EventHandler<ConfigurationChangedEventArgs> ContainerConfigurationsInvalidated;

    /// <summary>
    /// Returning true tells the weak event manager that the event was handled. The method returns
    /// false for any manager type other than the two it listens to.
    /// </summary>
    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      bool value = false;

      if( ( managerType == typeof( ContentTemplateChangedManager ) )
        || ( managerType == typeof( ItemContainerStyleChangedManager ) ) )
      {
        value = true;

        // The cast relies on the senders being the configuration objects registered in the
        // property callbacks, all of them ListBoxContainerConfigurationBase instances.
        ListBoxContainerConfigurationBase configuration = ( ListBoxContainerConfigurationBase )sender;
        // Invalidate only the configuration that has changed, to avoid useless updates.
        this.Invalidate( configuration.ConfigurationType );
      }
      return value;
    }

    /// <summary>
    /// Assigned only in the static constructor and never listened to, so a change made to a default
    /// raises no invalidation.
    /// </summary>
    private static ListBoxItemConfiguration DefaultListBoxItemConfiguration;
    private static ListBoxGroupHeaderConfiguration DefaultListBoxGroupHeaderConfiguration;
  }
}
