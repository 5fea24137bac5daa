/*
 * A non-selectable list box container for group headers. When it receives a DataPath, it builds a
 * GroupDataContext from that path and the parent list box's group descriptions, uses it as both
 * DataContext and Content, then refreshes its navigation commands and visual state. The next-group
 * and previous-group commands are created lazily and pass the header's DataContext to the parent
 * list box. Both commands can run only when the parent has group descriptions and the path's last
 * item is loaded. ListBoxGroupHeaderConfiguration sets GroupValueDataTemplates during preparation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Data;
using Xceed.Wpf.Toolkit.Core.UIAutomation;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  public class ListBoxGroupHeader : ListBoxContainer
  {
    #region constructors

    public ListBoxGroupHeader()
    {
      this.DefaultStyleKey = typeof( ListBoxGroupHeader );
    }

    #endregion

    #region internal properties
    internal override bool IsSelectable
    {
      get
      {
        return false;
      }
    }

    public ICommand NavigateToNextGroupCommand
    {
      get
      {
        // The command is created once and then reused, so subscribers to CanExecuteChanged stay
        // attached to the same instance.
        if( m_navigateToNextGroupCommandCache == null )
          m_navigateToNextGroupCommandCache = new Command( new Action<object>( this.OnNavigateToNextGroupExecuted ), new Func<object, bool>( this.OnNavigateToNextGroupCanExecute ) );

        return m_navigateToNextGroupCommandCache;
      }
    }

    public ICommand NavigateToPreviousGroupCommand
    {
      get
      {
        if( m_navigateToPreviousGroupCommandCache == null )
          m_navigateToPreviousGroupCommandCache = new Command( new Action<object>( this.OnNavigateToPreviousGroupExecuted ), new Func<object, bool>( this.OnNavigateToPreviousGroupCanExecute ) );

        return m_navigateToPreviousGroupCommandCache;
      }
    }

    #endregion

    #region internal properties

    public List<GroupValueDataTemplate> GroupValueDataTemplates
    {
      get
      {
        return ( List<GroupValueDataTemplate> )this.GetValue( GroupValueDataTemplatesProperty );
      }
      internal set
      {
        this.SetValue( GroupValueDataTemplatesProperty, value );
      }
    } 
    #endregion

    #region internal overrides

    internal override bool DefaultRecycleEvenIfFocused
    {
      get
      {
        return true;
      }
    }

    #endregion

    #region dependency property

    public static readonly DependencyProperty GroupValueDataTemplatesProperty =
        DependencyProperty.Register( "GroupValueDataTemplates",
                                        typeof( List<GroupValueDataTemplate> ),
                                        typeof( ListBoxGroupHeader ),
                                        new PropertyMetadata( null ) );

    #endregion

    #region protected overrides

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
      return new GenericAutomationPeer( this );
    }

    #endregion protected overrides

    #region INTERNAL METHODS

    internal override void SetDataContextFromDataPath( DataPath dataPath )
    {
      // ParentListBox must be set by now. The GroupDataContext constructor throws
      // ArgumentNullException for a null path or a null GroupDescriptions.
      this.DataContext = new GroupDataContext( dataPath, this.ParentListBox.GroupDescriptions );
      this.Content = this.DataContext;

      // A new path can change whether the last item is loaded, so both commands re-check
      // CanExecute. Only commands that have already been created are notified.
      this.RaiseExecuteChangedOnAllNavigationCommand();
      this.ChangeVisualState( true );
    }

    #endregion

    #region private methods

    bool OnNavigateToPreviousGroupCanExecute( object parameter )
    {
      return this.CanNavigateAcrossGroups();
    }

    bool OnNavigateToNextGroupCanExecute( object parameter )
    {
      return this.CanNavigateAcrossGroups();
    }

    void OnNavigateToNextGroupExecuted( object parameter )
    {
      if( this.ParentListBox == null )
        return;

      this.ParentListBox.NavigateToNextGroup( this.DataContext );
      // Only the command that just ran is refreshed after navigation.
      m_navigateToNextGroupCommandCache.RaiseCanExecuteChanged();
    }

    void OnNavigateToPreviousGroupExecuted( object parameter )
    {
      if( this.ParentListBox == null )
        return;

      this.ParentListBox.NavigateToPreviousGroup( this.DataContext );
      m_navigateToPreviousGroupCommandCache.RaiseCanExecuteChanged();
    }

    void RaiseExecuteChangedOnAllNavigationCommand()
    {
      if( m_navigateToNextGroupCommandCache != null )
        m_navigateToNextGroupCommandCache.RaiseCanExecuteChanged();

      if( m_navigateToPreviousGroupCommandCache != null )
        m_navigateToPreviousGroupCommandCache.RaiseCanExecuteChanged();
    }

    bool CanNavigateAcrossGroups()
    {
      if( this.ParentListBox == null )
        return false;

      if( this.DataPath == null )
        return false;

      // For example, both commands are disabled when there are no group descriptions or while the
      // last path item is still loading.
      return ( ( this.ParentListBox.GroupDescriptions.Count > 0 ) && ( this.DataPath.LastChild.IsLoaded ) );
    }
    #endregion private methods

    #region private fields

    private Command m_navigateToNextGroupCommandCache;
    private Command m_navigateToPreviousGroupCommandCache;

    #endregion private fields
  }
}
