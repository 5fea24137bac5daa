/*
 * Typed base for container configurations. The sealed CreateContainer and PrepareContainerForItem
 * forward to CreateContainerCore and PrepareContainerForItemCore with the container typed as T,
 * after recording this configuration on the container. The default preparation copies LayoutMode,
 * ContainerStyle and ContentTemplate onto the container.
 */
namespace Xceed.Wpf.ListBox
{
  public abstract class ListBoxContainerConfiguration<T> : ListBoxContainerConfigurationBase
    where T : ListBoxContainer
  {
    internal sealed override ListBoxContainer CreateContainer()
    {
      return this.CreateContainerCore();
    }

    protected abstract T CreateContainerCore();

    internal sealed override void PrepareContainerForItem( ListBoxContainer container, object item )
    {
      container.Configuration = this;
      // The container is cast with "as", so a container that is not a T reaches the core method as
      // null.
      this.PrepareContainerForItemCore( container as T, item );
    }

    protected virtual void PrepareContainerForItemCore( T container, object item )
    {
      var layoutMode = this.LayoutMode;
      // A Default layout mode leaves the container's current layout mode untouched instead of
      // resetting it.
      if( layoutMode != ContainerLayoutMode.Default )
        ListBoxContainer.SetLayoutMode( container, layoutMode );

      var containerStyle = this.ContainerStyle;
      // A non-null style is applied. A null one clears the local value, so a container prepared
      // earlier does not keep a style from another configuration.
      if( containerStyle != null )
        container.Style = containerStyle;
      else
        container.ClearValue( System.Windows.FrameworkElement.StyleProperty );

      var contentTemplate = this.ContentTemplate;
      if( contentTemplate != null )
        container.ContentTemplate = contentTemplate;
      else
        container.ClearValue( ListBoxContainer.ContentTemplateProperty );
    }

    #region PROTECTED CONSTRUCTORS
    protected ListBoxContainerConfiguration()
    {
    }

    /// <summary>
    /// Copy constructor; the base copies the sticky flag, cached size, container style, content
    /// template and layout mode from the template.
    /// </summary>
    protected ListBoxContainerConfiguration( ListBoxContainerConfiguration<T> template )
      : base( template )
    {
    }
    #endregion
  }
}
