/*
 * Hosts the ListBox items panel and forwards scrolling to it. InitializeAndLoadItemsPanelTemplate
 * walks up the logical parents to the topmost one and treats that element's visual parent as the
 * ListBox. It then loads the ListBox's ItemsPanel, or a default vertical StackPanel template
 * parsed from XAML, and makes the resulting PanelBase its Content. Every IScrollInfo member then
 * delegates to the panel with no null check, so that method must run before a ScrollViewer uses
 * any of them. A panel that does not implement IScrollInfo makes each of those calls throw
 * NullReferenceException.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace Xceed.Wpf.ListBox
{
  public sealed class ItemsPresenter : ContentControl, IScrollInfo
  {
    static ItemsPresenter()
    {
      // Parsed only when no ListBox ItemsPanel is found. Its root must be sllb:ItemsPanelTemplate,
      // or the as-cast in InitializeAndLoadItemsPanelTemplate yields null.
      DefaultItemsPanelTemplateString =
@"<sllb:ItemsPanelTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:sllb=""http://schemas.xceed.com/wpf/xaml/listbox""><sllb:StackPanel Orientation=""Vertical""/></sllb:ItemsPanelTemplate>";
    }

    public ItemsPresenter()
    {
      // The presenter itself takes no focus, and with Once, Tab enters this subtree a single time
      // and the next Tab leaves it.
      this.IsTabStop = false;
      this.SetValue( KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Once );
    }


    internal void InitializeAndLoadItemsPanelTemplate()
    {
      // Stops at the topmost logical ancestor, whose Parent is null. If some ancestor's Parent is
      // not a FrameworkElement, the as-cast yields null and the exception below is thrown.
      FrameworkElement parent = this.Parent as FrameworkElement;

      while( parent != null )
      {
        if( parent.Parent == null )
          break;

        parent = parent.Parent as FrameworkElement;
      }

      if( parent == null )
        throw new ListBoxInternalException( "The ItemsPresenter has no parent." );

      // If the visual parent is not a ListBox, no error is raised; the default template is used
      // instead.
      ListBox listBox = VisualTreeHelper.GetParent( parent ) as ListBox;
      ItemsPanelTemplate itemsPanelTemplate = null;

      if( listBox != null )
        itemsPanelTemplate = listBox.ItemsPanel;

      if( itemsPanelTemplate == null )
        itemsPanelTemplate = XamlReader.Load( System.Xml.XmlReader.Create( new StringReader( DefaultItemsPanelTemplateString ) ) ) as ItemsPanelTemplate;

      // LoadContent builds a new element tree on each call, so calling this method again replaces
      // the hosted panel.
      this.m_panel = itemsPanelTemplate.LoadContent() as PanelBase;

      if( this.m_panel == null )
        throw new ListBoxException( "The ItemsPanelTemplate root element must be a class derived from PanelBase." );

      // This cast is what every IScrollInfo member below forwards to; it is null when the panel
      // lacks IScrollInfo.
      this.m_panelIScrollInfo = this.m_panel as IScrollInfo;

      this.Content = m_panel;
    }

    #region IScrollInfo Members

    /// <summary>
    /// Scroll capability flags are stored on the panel, so the ScrollViewer's settings reach it
    /// directly.
    /// </summary>
    bool IScrollInfo.CanHorizontallyScroll
    {
      get
      {
        return this.m_panelIScrollInfo.CanHorizontallyScroll;
      }
      set
      {
        this.m_panelIScrollInfo.CanHorizontallyScroll = value;
      }
    }

    bool IScrollInfo.CanVerticallyScroll
    {
      get
      {
        return this.m_panelIScrollInfo.CanVerticallyScroll;
      }
      set
      {
        this.m_panelIScrollInfo.CanVerticallyScroll = value;
      }
    }

    double IScrollInfo.ExtentHeight
    {
      get
      {
        return this.m_panelIScrollInfo.ExtentHeight;
      }
    }

    double IScrollInfo.ExtentWidth
    {
      get
      {
        return this.m_panelIScrollInfo.ExtentWidth;
      }
    }

    double IScrollInfo.HorizontalOffset
    {
      get
      {
        return this.m_panelIScrollInfo.HorizontalOffset;
      }
    }

    void IScrollInfo.LineDown()
    {
      this.m_panelIScrollInfo.LineDown();
    }

    void IScrollInfo.LineLeft()
    {
      this.m_panelIScrollInfo.LineLeft();
    }

    void IScrollInfo.LineRight()
    {
      this.m_panelIScrollInfo.LineRight();
    }

    void IScrollInfo.LineUp()
    {
      this.m_panelIScrollInfo.LineUp();
    }

    Rect IScrollInfo.MakeVisible( Visual visual, Rect rectangle )
    {
      return this.m_panelIScrollInfo.MakeVisible( visual, rectangle );
    }

    void IScrollInfo.MouseWheelDown()
    {
      this.m_panelIScrollInfo.MouseWheelDown();
    }

    void IScrollInfo.MouseWheelLeft()
    {
      this.m_panelIScrollInfo.MouseWheelLeft();
    }

    void IScrollInfo.MouseWheelRight()
    {
      this.m_panelIScrollInfo.MouseWheelRight();
    }

    void IScrollInfo.MouseWheelUp()
    {
      this.m_panelIScrollInfo.MouseWheelUp();
    }

    void IScrollInfo.PageDown()
    {
      this.m_panelIScrollInfo.PageDown();
    }

    void IScrollInfo.PageLeft()
    {
      this.m_panelIScrollInfo.PageLeft();
    }

    void IScrollInfo.PageRight()
    {
      this.m_panelIScrollInfo.PageRight();
    }

    void IScrollInfo.PageUp()
    {
      this.m_panelIScrollInfo.PageUp();
    }

    /// <summary>
    /// The owning ScrollViewer is handed to the panel, which is then the one to report extent and
    /// offset changes to it.
    /// </summary>
    ScrollViewer IScrollInfo.ScrollOwner
    {
      get
      {
        return this.m_panelIScrollInfo.ScrollOwner;
      }
      set
      {
        this.m_panelIScrollInfo.ScrollOwner = value;
      }
    }

    void IScrollInfo.SetHorizontalOffset( double offset )
    {
      this.m_panelIScrollInfo.SetHorizontalOffset( offset );
    }

    void IScrollInfo.SetVerticalOffset( double offset )
    {
      this.m_panelIScrollInfo.SetVerticalOffset( offset );
    }

    double IScrollInfo.VerticalOffset
    {
      get
      {
        return this.m_panelIScrollInfo.VerticalOffset;
      }
    }

    double IScrollInfo.ViewportHeight
    {
      get
      {
        return this.m_panelIScrollInfo.ViewportHeight;
      }
    }

    double IScrollInfo.ViewportWidth
    {
      get
      {
        return this.m_panelIScrollInfo.ViewportWidth;
      }
    }

    #endregion IScrollInfo Members


    /// <summary>
    /// Assigned once in the static constructor and only read when a ListBox supplies no ItemsPanel.
    /// </summary>
    private static string DefaultItemsPanelTemplateString;

    /// <summary>
    /// Both stay null until InitializeAndLoadItemsPanelTemplate runs.
    /// </summary>
    private PanelBase m_panel;
    private IScrollInfo m_panelIScrollInfo;
  }
}
