/*
 * Turns selection requests on a ListBox into edits of its SelectedRanges list, an ordered log of
 * SelectionRange entries, each marking a span of data paths as selected or unselected.
 * UpdateSelectionHelper routes each SelectionAction (code-behind, navigation, mouse down, mouse
 * up, keyboard) to a handler for the current SelectionMode, and the handlers read the Ctrl and
 * Shift modifiers to choose between replacing, toggling, or extending the selection. Two pieces of
 * state connect calls: an anchor path that range selections grow from, and a weakly held container
 * pressed on mouse down so the following mouse up can act on it. Every change raises
 * UpdateSelectionProperties and/or SelectionChanged, and the entry points hold an update counter
 * raised while they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Data;
using Xceed.Wpf.Toolkit;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Keeps no selection of its own: the log lives in the owning ListBox's SelectedRanges, and
  /// containers are told their new state through SetIsSelectedInternal.
  /// </summary>
  internal class SelectionManager
  {
    #region Private Fields

    private readonly ListBox m_listBox;

    private SelectionMode m_selectionMode;
    /// <summary>
    /// Nesting depth of DeferNotifySelectionChanged scopes; a counter rather than a bool, so nested
    /// scopes leave IsUpdatingSelection true until the outermost one is disposed.
    /// </summary>
    private int m_isUpdatingSelection;

    #endregion Private Fields

    #region Constructor

    /// <summary>
    /// Start point and selection type for Shift range selection; set by plain clicks, navigation
    /// and keyboard toggles, and read by DoRangeSelection.
    /// </summary>
    private readonly AnchorPath m_startAnchor = new AnchorPath();
    /// <summary>
    /// Remembers the container pressed on mouse down when the change is postponed to mouse up, e.g.
    /// when an already selected item is clicked.
    /// </summary>
    private readonly SelectionFlag m_mouseUpSelection = new SelectionFlag();

    internal SelectionManager( ListBox listBox )
    {
      if( listBox == null )
        throw new ArgumentNullException( "listBox" );

      m_listBox = listBox;
    }

    #endregion Constructor

    #region SelectionMode Property

    internal SelectionMode SelectionMode
    {
      get
      {
        return m_selectionMode;
      }
      set
      {
        // Assigning the same mode does nothing; a real change drops the whole selection, because
        // ranges built under one mode are not reinterpreted under another.
        if( m_selectionMode != value )
        {
          m_selectionMode = value;
          this.OnSelectionModeChanged();
        }
      }
    }

    private void OnSelectionModeChanged()
    {
      using( this.DeferNotifySelectionChanged() )
      {
        // Notifies, so listeners see the selection cleared by the mode switch.
        this.UnselectAll( true );
      }
    }

    #endregion SelectionMode Property

    #region IsUpdatingSelection Property

    internal bool IsUpdatingSelection
    {
      get
      {
        // True while any entry point of this manager is inside a DeferNotifySelectionChanged
        // scope.
        return ( m_isUpdatingSelection > 0 );
      }
    }

    private IDisposable DeferNotifySelectionChanged()
    {
      return new DeferNotifySelectionChangedDisposable( this );
    }

    /// <summary>
    /// Raises the manager's update counter in its constructor and lowers it in Dispose, for use in
    /// a using block.
    /// </summary>
    private class DeferNotifySelectionChangedDisposable : IDisposable
    {
      private SelectionManager m_manager;

      public DeferNotifySelectionChangedDisposable( SelectionManager manager )
      {
        if( manager == null )
          throw new ArgumentNullException( "manager" );

        m_manager = manager;

        m_manager.m_isUpdatingSelection++;
      }

      public void Dispose()
      {
        // A second Dispose is a no-op because the manager reference is cleared after the first, so
        // the counter is lowered only once per scope.
        if( m_manager == null )
          return;


        m_manager.m_isUpdatingSelection--;

        m_manager = null;
      }   
    }

    #endregion IsUpdatingSelection Property

    #region StartAnchor Property

    private AnchorPath StartAnchor
    {
      get
      {
        return m_startAnchor;
      }
    }

    #endregion StartAnchor Property

    #region UpdateSelectionOnNextMouseUp Property

    private SelectionFlag UpdateSelectionOnNextMouseUp
    {
      get
      {
        return m_mouseUpSelection;
      }
    }

    #endregion UpdateSelectionOnNextMouseUp Property

    #region DataSource Property

    /// <summary>
    /// Taken from the ListBox on every access, so a replaced wrapper is picked up without resetting
    /// this manager.
    /// </summary>
    private DataSourceWrapper DataSource
    {
      get
      {
        return m_listBox.DataSourceWrapper;
      }
    }

    #endregion

    #region DataHelper Property

    private IDataSourceWrapperHelper DataHelper
    {
      get
      {
        return this.DataSource.DataHelper;
      }
    }

    #endregion DataHelper Property

    #region SelectionEvents and Raise Methods

    #region SelectionChanged Event

    internal event EventHandler SelectionChanged;

    /// <summary>
    /// Raised by the private selection helpers right after SelectedRanges changes, often just after
    /// RaiseUpdateSelectionProperties.
    /// </summary>
    private void RaiseSelectionChanged()
    {
      if( this.SelectionChanged != null )
      {
        this.SelectionChanged( this, EventArgs.Empty );
      }
    }

    #endregion SelectionChanged Event

    #region UpdateSelection Event

    internal event EventHandler UpdateSelectionProperties;

    /// <summary>
    /// Raised when SelectedRanges has changed, including a clear that does not also raise
    /// SelectionChanged (UnselectAll with notify false).
    /// </summary>
    private void RaiseUpdateSelectionProperties()
    {
      if( this.UpdateSelectionProperties != null )
      {
        this.UpdateSelectionProperties( this, EventArgs.Empty );
      }
    }

    #endregion UpdateSelection Event

    #endregion SelectionEvents and Raise Methods

    #region Internal UpdateSelection Methods

    #region UpdateSingleSelection Method

    /// <summary>
    /// Replaces the whole selection with one item regardless of SelectionMode; the container may be
    /// null, in which case only the range is added.
    /// </summary>
    internal void UpdateSingleSelectionHelper( ListBoxContainer container, DataPath dataPath )
    {
      using( this.DeferNotifySelectionChanged() )
      {
        SelectJustThisItem( container, dataPath );
      }
    }


    #endregion UpdateSingleSelection Method

    #region UpdateSelection Method

    /// <summary>
    /// Same action means different things per mode; e.g. a plain MouseDown on an unselected item
    /// replaces the selection in Extended and Single mode but adds to it in Multiple mode.
    /// </summary>
    internal void UpdateSelectionHelper( ListBoxContainer container, SelectionAction action )
    {
      using( this.DeferNotifySelectionChanged() )
      {
        switch( this.SelectionMode )
        {
          case SelectionMode.Extended:
            this.UpdateExtendedSelection( container, action );
            break;

          case SelectionMode.Multiple:
            this.UpdateMultipleSelection( container, action );
            break;

          case SelectionMode.Single:
            this.UpdateSingleSelection( container, action );
            break;

          default:
            // Reached only for a SelectionMode value outside the three handled above.
            throw new ListBoxInternalException( "Unknown SelectionMode" );
        }
      }
    }

    #endregion UpdateSelection Method

    #region SelectAll Methods
    /// <summary>
    /// Single mode ignores select-all. Otherwise SelectionRange.All replaces every entry, unless it
    /// already sits in the trailing run of Selection entries, where nothing after it can unselect
    /// anything.
    /// </summary>
    internal void SelectAllHelper()
    {
      using( this.DeferNotifySelectionChanged() )
      {
        if( this.SelectionMode == SelectionMode.Single )
          return;

        SelectionRange ranges = SelectionRange.All;
        IList<SelectionRange> selectedRanges = m_listBox.SelectedRanges;

        // Walks backward only through the trailing Selection entries: for [All, X] with X a
        // Selection entry it finds All and returns; for [All, U] with U an Unselection entry it
        // stops at U, then clears and re-adds All.
        for( int i = selectedRanges.Count - 1; i >= 0; i-- )
        {
          SelectionRange range = selectedRanges[ i ];

          //If SelectionRange.All was found and is at the end of selectedRanges,
          //then do nothing
          if( range.SelectionType != SelectionType.Selection )
            break;

          if( object.Equals( ranges, range ) )
            return;
        }

        //If SelectionRange.All was not found or is not the last thing in selectedRanges,
        //then clear and add it 
        selectedRanges.Clear();
        // After the clear, the log holds just this one entry.
        selectedRanges.Add( ranges );
        this.RaiseUpdateSelectionProperties();
        this.RaiseSelectionChanged();
      }
    }

    #endregion SelectAll Methods
    #endregion Internal UpdateSelection Methods

    #region SelectedExtended Handling
    #region UpdateExtendedSelection Method

    /// <summary>
    /// Any action other than MouseUp drops a pending mouse-up target, so a stale press cannot be
    /// completed by a later mouse up.
    /// </summary>
    private void UpdateExtendedSelection( ListBoxContainer container, SelectionAction action )
    {
      // Clear empties the target and turns the pending flag off.
      if( action != SelectionAction.MouseUp )
        this.UpdateSelectionOnNextMouseUp.Clear();

      switch( action )
      {
        case SelectionAction.CodeBehind:
          this.UpdateExtendedSelectionForCodeBehind( container );
          break;

        case SelectionAction.Navigation:
          this.UpdateExtendedSelectionForNavigation( container );
          break;

        case SelectionAction.MouseDown:
          this.UpdateExtendedSelectionForMouseDown( container );
          break;

        case SelectionAction.MouseUp:
          this.UpdateExtendedSelectionForMouseUp( container );
          break;

        case SelectionAction.Keyboard:
          this.UpdateExtendedSelectionForKeyboard( container );
          break;
      }
    }

    #endregion UpdateExtendedSelection Method

    #region UpdateExtendedSelectionForAction Methods

    /// <summary>
    /// Code-behind requests toggle the item without touching the anchor or other entries.
    /// </summary>
    private void UpdateExtendedSelectionForCodeBehind( ListBoxContainer container )
    {
      if( container != null && container.IsSelectable )
      {
        this.ToggleItemSelection( container);
      }
    }

    /// <summary>
    /// Navigation moves focus; whether it changes the selection depends on the modifiers:
    /// Ctrl+Shift extends from the anchor, Ctrl alone selects only on paging/home/end keys, Shift
    /// alone reselects the range from the anchor, and no modifier selects just the focused item.
    /// </summary>
    private void UpdateExtendedSelectionForNavigation( ListBoxContainer container )
    {

      bool ctrlPressed = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;
      bool shiftPressed = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;


      if( ctrlPressed )
      {
        if( shiftPressed )
        {
          DoRangeSelection( container );
        }
        else
        {
          //since this is a navigation key, we only select items when one of the PageUp, PageDown, End or Home keys is pressed in conjunction with CTRL key, (not on all keyboard actions)
          Key lastNavigationKey = m_listBox.Panel.LastNavigationKey;
          // Ctrl with arrow keys only moves focus and leaves the selection as it is.
          if( lastNavigationKey == Key.PageUp || lastNavigationKey == Key.PageDown || lastNavigationKey == Key.End || lastNavigationKey == Key.Home )
          {
            if( container == null || ( !container.IsSelectable ) )
            {
              //we are on no item at all, or it is not selectable
              this.UnselectAll();
              return;
            }

            // Adds the item without clearing (unselect false), so Ctrl+PageDown etc. adds to the
            // existing selection; the anchor keeps its path and only its type becomes Selection.
            SelectJustThisItem( container, container.DataPath, false );
            this.StartAnchor.Set( SelectionType.Selection );
          }
        }
      }
      else
      {
        if( shiftPressed )
        {
          if( !container.IsSelectable )
            return;

          // Clearing first makes the new range the only entry, so Shift+navigation shows exactly
          // anchor to target; Set(type) keeps the anchor path, and if none is set DoRangeSelection
          // anchors at this container.
          this.UnselectAll( false ); //Notify = false because we're about to do something which needs it
          this.StartAnchor.Set( SelectionType.Selection );
          this.DoRangeSelection( container );
        }
        else
        {
          if( container == null || ( !container.IsSelectable ) )
          {
            this.StartAnchor.Clear();
            this.UnselectAll();
            return;
          }

          // A plain move anchors at the new item so a later Shift move extends from it.
          this.StartAnchor.Set( container.DataPath, SelectionType.Selection );
          SelectJustThisItem( container, container.DataPath );
        }
      }
    }

    /// <summary>
    /// Ctrl toggles, Shift replaces with a range, Ctrl+Shift appends a range, and a plain click
    /// selects only the item; clicks on already selected items are postponed to mouse up via
    /// UpdateSelectionOnNextMouseUp.
    /// </summary>
    private void UpdateExtendedSelectionForMouseDown( ListBoxContainer container )
    {
      bool ctrlPressed = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;
      bool shiftPressed = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;


      if( ctrlPressed )
      {
        if( shiftPressed )
        {
          this.DoRangeSelection( container );
        }
        else
        {
          if( container != null && container.IsSelectable )
          {
            // The anchor becomes an Unselection anchor, so a following Ctrl+Shift range removes
            // items; the toggle itself waits for mouse up over the same container.
            if( container.IsSelected )
            {
              this.StartAnchor.Set( container.DataPath, SelectionType.Unselection );
              this.UpdateSelectionOnNextMouseUp.Target = container;
            }
            else
            {
              this.StartAnchor.Set( container.DataPath, SelectionType.Selection );
              // Adds without clearing others, which is Ctrl+click's additive behaviour.
              SelectJustThisItem( container, container.DataPath, false );
            }
          }
          else
          {
            this.StartAnchor.Clear();
          }
        }
      }
      else if( shiftPressed ) //Shift Pressed ?
      {
        // Same Shift handling as in navigation: clear, keep the anchor path, force Selection type,
        // then select the range.
        if( !container.IsSelectable )
          return;

        this.UnselectAll( false ); //Notify = false because we're about to do something which needs it
        this.StartAnchor.Set( SelectionType.Selection );
        this.DoRangeSelection( container );
      }
      else
      {
        if( container == null || ( !container.IsSelectable ) )
        {
          this.StartAnchor.Clear();
          this.UnselectAll();
          return;
        }

        // A plain press on a selected item leaves the current selection until mouse up, where it
        // is replaced by this item alone.
        if( container.IsSelected )
        {
          this.StartAnchor.Set( container.DataPath, SelectionType.Unselection );
          this.UpdateSelectionOnNextMouseUp.Target = container;
        }
        else
        {
          this.StartAnchor.Set( container.DataPath, SelectionType.Selection );
          SelectJustThisItem( container, container.DataPath );
        }
      }
    }

    /// <summary>
    /// Completes a postponed press: acts only if UpdateSelectionOnNextMouseUp holds a pending
    /// target equal to the container under the mouse, using the modifiers current at release time.
    /// </summary>
    private void UpdateExtendedSelectionForMouseUp( ListBoxContainer container )
    {
      SelectionFlag startPath = this.UpdateSelectionOnNextMouseUp;

      // False when the press did not postpone anything, e.g. a plain click on an unselected item,
      // which already selected on mouse down.
      if( startPath.UpdateSelection )
      {
        //Only select if the mouse is up over the same item as when we went down

        if( ( startPath.Target == container ) &&
            ( container != null ) &&
            ( container.IsSelectable ) )
        {
          bool ctrlPressed = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;
          bool shiftPressed = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;


          if( ctrlPressed )
          {
            if( shiftPressed )
            {
              this.DoRangeSelection( container );
            }
            else
            {
              this.ToggleItemSelection( container );
            }
          }
          else
          {
            SelectJustThisItem( container, container.DataPath );
          }
        }

      }

      // Always cleared, so one press yields at most one mouse-up action.
      startPath.Clear();
    }

    /// <summary>
    /// Shift+Ctrl extends from the anchor, Shift alone replaces with anchor-to-item, and no Shift
    /// toggles the item and re-anchors on it.
    /// </summary>
    private void UpdateExtendedSelectionForKeyboard( ListBoxContainer container )
    {
      // Records the container as pending target after the dispatcher cleared it; a null container
      // simply clears it.
      this.UpdateSelectionOnNextMouseUp.Target = container;

      bool ctrlPressed = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;
      bool shiftPressed = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;


      if( shiftPressed )
      {
        if( ctrlPressed )
        {
          //Extend range selection

          DoRangeSelection( container );
        }
        else
        {
          //Shift only

          if( !container.IsSelectable )
            return;

          this.UnselectAll( false ); //Notify = false because we're about to do something which needs it
          this.StartAnchor.Set( SelectionType.Selection );
          this.DoRangeSelection( container );
        }
      }
      else
      {
        //No shift

        if( container != null && container.IsSelectable )
        {
          this.ToggleItemSelection( container );
          // Read after the toggle: if the item became selected, IsSelected == false is false and
          // the anchor type is Selection; if it became unselected the type is Unselection.
          this.StartAnchor.Set( container.DataPath, GetSelectionType( container.IsSelected == false ) );
        }
      }
    }

    #endregion UpdateExtendedSelectionForAction Methods
    #endregion SelectedExtended Handling

    #region SelectionMultiple Handling
    #region UpdateMultipleSelection Method

    /// <summary>
    /// Multiple mode has no Navigation case, so navigation never changes the selection here; each
    /// other action toggles single items only.
    /// </summary>
    private void UpdateMultipleSelection( ListBoxContainer container, SelectionAction action )
    {
      if( action != SelectionAction.MouseUp )
        this.UpdateSelectionOnNextMouseUp.Clear();

      switch( action )
      {
        case SelectionAction.CodeBehind:
          this.UpdateMultipleSelectionForCodeBehind( container );
          break;

        case SelectionAction.MouseDown:
          this.UpdateMultipleSelectionForMouseDown( container );
          break;

        case SelectionAction.MouseUp:
          this.UpdateMultipleSelectionForMouseUp( container );
          break;

        case SelectionAction.Keyboard:
          this.UpdateMultipleSelectionForKeyboard( container );
          break;
      }
    }

    #endregion UpdateMultipleSelection Method

    #region UpdateMultipleSelectionForAction Methods

    private void UpdateMultipleSelectionForCodeBehind( ListBoxContainer container)
    {
        if (container != null && container.IsSelectable)
        {
          ToggleItemSelection(container);
        }
    }

    /// <summary>
    /// A press on an unselected item adds it immediately without clearing others; a press on a
    /// selected item waits for mouse up to unselect it.
    /// </summary>
    private void UpdateMultipleSelectionForMouseDown( ListBoxContainer container )
    {
      if( container != null && container.IsSelectable )
      {
        if( container.IsSelected )
        {
          this.UpdateSelectionOnNextMouseUp.Target = container;
        }
        else
        {
          SelectJustThisItem( container, container.DataPath, false );
        }
      }
    }

    /// <summary>
    /// Toggles only when the release happens over the same container that was pressed; the pending
    /// state is then cleared unconditionally.
    /// </summary>
    private void UpdateMultipleSelectionForMouseUp( ListBoxContainer container )
    {
      SelectionFlag startPath = this.UpdateSelectionOnNextMouseUp;

      if( startPath.UpdateSelection )
      {
        //Only select if the mouse is up over the same item as when we went down

        if( container == startPath.Target &&
            container != null &&
            container.IsSelectable )
        {
          this.ToggleItemSelection( container );
        }
      }

      startPath.Clear();
    }

    /// <summary>
    /// Toggles the focused item; no anchor is kept in Multiple mode.
    /// </summary>
    private void UpdateMultipleSelectionForKeyboard( ListBoxContainer container )
    {
      if( container != null && container.IsSelectable )
      {
        this.ToggleItemSelection( container );
      }
    }

    #endregion UpdateMultipleSelectionForAction Methods
    #endregion SelectionMultiple Handling

    #region SelectSingle Handling
    #region UpdateSingleSelection Method

    /// <summary>
    /// Single mode keeps at most one selected item: it decides first whether the action asks for
    /// selection at all, then either selects the item, unselects all, or, with Ctrl or code-behind,
    /// toggles between the item and nothing.
    /// </summary>
    private void UpdateSingleSelection( ListBoxContainer container, SelectionAction action )
    {
      if( action != SelectionAction.MouseUp )
        this.UpdateSelectionOnNextMouseUp.Clear();

      //only select if this action should change the selection and not if someone is just clicking in blank space inside or outside the listbox.
      bool selectionRequested = false;

      //In SelectionMode.Single, CTRL+Click unselects the actual item and Shift+Click is to be ignored.
      bool ctrlPressed = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;

      // E.g. Ctrl+Down only moves focus, while Ctrl+Home selects the first reached item.
      if( action == SelectionAction.Navigation )
      {
        //ONLY select when CTRL is not down   
        if( ctrlPressed == false )
        {
          selectionRequested = true;
        }
        else
        {
          //since this is a navigation key, we only select items when one of the PageUp, PageDown, End or Home keys is pressed in conjunction with CTRL key, (not on all keyboard actions)
          Key lastNavigationKey = m_listBox.Panel.LastNavigationKey;
          if( lastNavigationKey == Key.PageUp || lastNavigationKey == Key.PageDown || lastNavigationKey == Key.End || lastNavigationKey == Key.Home )
          {
            selectionRequested = true;
          }
        }
      }
      else if( action == SelectionAction.MouseUp )
      {
        // Single mode completes everything on mouse down, so mouse up never changes the selection.
        return;
      }
      else
      {
        selectionRequested = true;
      }


      //At this point, if no selection is requested, exit the function
      if( selectionRequested == false )
      {
        return;
      }

      //-------
      //at this point no matter why this function is called : in encapsulated case, the user is asking for selection and we must comply.

      if( container != null && container.IsSelectable )
      {
        //force deselect if CTRL is hold down. This is to be compatible with the WPF.
        if( ctrlPressed || action == SelectionAction.CodeBehind) 
        {
          // Ctrl+click on the selected item leaves nothing selected; on another item it makes that
          // item the only selection.
          if( container.IsSelected == false )
            this.SelectJustThisItem( container, container.DataPath );
          else
            this.UnselectAll();
        }
        else
        {
          this.SelectJustThisItem( container, container.DataPath );
        }
      }
      else
      {
        //If the container is not selectable force deselect all
        this.UnselectAll();
      }
    }

    #endregion UpdateSingleSelection Method
    #endregion SelectSingle Handling

    #region UnselectAll Methods
    /// <summary>
    /// Public-facing clear; notifies only if anything was actually selected.
    /// </summary>
    internal void UnselectAllHelper()
    {
      using( this.DeferNotifySelectionChanged() )
      {
        this.UnselectAll( true );
      }
    }

    private void UnselectAll()
    {
      this.UnselectAll( true );
    }

    /// <summary>
    /// Empty SelectedRanges is a no-op with no events. A non-empty list raises
    /// UpdateSelectionProperties even when notify is false; notify only controls SelectionChanged,
    /// so callers that follow with their own change avoid raising it twice.
    /// </summary>
    private void UnselectAll( bool notify )
    {
      bool selectionWasCleared = false;


      if( m_listBox.SelectedRanges.Count > 0 )
      {
        m_listBox.SelectedRanges.Clear();
        selectionWasCleared = true;
      }

      if( selectionWasCleared )
      {
        this.RaiseUpdateSelectionProperties();
      }

      if( ( notify ) && ( selectionWasCleared ) )
      {
        this.RaiseSelectionChanged();
      }
    }

    /// <summary>
    /// Raises both events unconditionally, for changes made to SelectedRanges outside this manager.
    /// </summary>
    internal void NotifySelectionChanged()
    {
      using( this.DeferNotifySelectionChanged() )
      {
        this.RaiseUpdateSelectionProperties();
        this.RaiseSelectionChanged();
      }
    }

    #endregion UnselectAll Methods

    #region Private Methods

    #region SelectionRange Management
    private void SelectJustThisItem( ListBoxContainer container, DataPath dataPath )
    {
      this.SelectJustThisItem( container, dataPath, true );
    }
    /// <summary>
    /// With unselect true the log is cleared and the new one-item range becomes its only entry;
    /// with false the range is appended to existing entries.
    /// </summary>
    private void SelectJustThisItem( ListBoxContainer container, DataPath dataPath, bool unselect )
    {
      IList<SelectionRange> ranges = m_listBox.SelectedRanges;
      SelectionRange singleRange = null;
      if( unselect == true )
      {
        if( ranges.Count == 1 )
        {
          // Remembered so that reselecting the item that was already the sole selection raises no
          // SelectionChanged.
          singleRange = ranges.Single();
        }

        this.UnselectAll( false ); //Notify later so we don't cause multiple events
      }

      // Start and end are the same reference, so SelectionRangeHelper builds a one-item range.
      SelectionRange newRange = SelectionManager.SelectionRangeHelper( this.DataHelper, dataPath, true, dataPath, true, SelectionType.Selection );
      ranges.Add( newRange );

      if( container != null )
      {
        // The container keeps the range that selected it, which ToggleItemSelection later uses to
        // decide whether it can flip the last entry in place.
        container.SelectionRange = newRange;

        //ensures that the ISelected property is set to true when needed. When the InitializeContainerForItem is called, it is not all set yet
        container.SetIsSelectedInternal( true );
      }

      // E.g. clicking the only selected item again produces an equal range and raises nothing;
      // with unselect false singleRange stays null and the event is always raised.
      if( singleRange == null || !object.Equals( singleRange, newRange ) )
      {
        this.RaiseSelectionChanged();
      }
    }

    /// <summary>
    /// Flips one container's state by editing the log: if the container's own range is the last
    /// entry it is replaced by a copy with the opposite type, otherwise a new one-item entry
    /// opposite to the current state is appended. Both events are raised afterwards.
    /// </summary>
    private void ToggleItemSelection( ListBoxContainer container )
    {
      SelectionRange selectionRange = container.SelectionRange;

      if( ( selectionRange != null ) &&
          ( selectionRange.IsSingleItem ) &&
          ( m_listBox.SelectedRanges.Any() ) &&
          ( m_listBox.SelectedRanges.Last() == selectionRange ) )
      {
        //Update Last Element
        SelectionRange newSelectionRange = new SelectionRange( selectionRange );
        // Replacing the last entry instead of appending keeps repeated toggles of one item from
        // growing the list.
        newSelectionRange.SelectionType = ToggleSelectionType( selectionRange.SelectionType );

        m_listBox.SelectedRanges[ m_listBox.SelectedRanges.Count - 1 ] = newSelectionRange;
      }
      else
      {
        //Create new element

        DataPath dataPath = container.DataPath;

        // GetSelectionType(IsSelected): a selected item gets an Unselection entry, an unselected
        // item a Selection entry.
        SelectionRange newSelectionRange =
          SelectionManager.SelectionRangeHelper( this.DataHelper, dataPath, true, dataPath, true, SelectionManager.GetSelectionType( container.IsSelected ) );

        m_listBox.SelectedRanges.Add( newSelectionRange );

        container.SelectionRange = newSelectionRange;
      }

      //ensures that the ISelected property is set to true when needed. When the InitializeContainerForItem is called, it is not all set yet
      container.SetIsSelectedInternal( !container.IsSelected );

      this.RaiseUpdateSelectionProperties();
      this.RaiseSelectionChanged();
    }
    #endregion

    /// <summary>
    /// Appends one range from the anchor to the container, with the anchor's type, on top of
    /// existing entries; callers wanting a fresh range clear first. Throws for a null container.
    /// </summary>
    private void DoRangeSelection( ListBoxContainer container )
    {
      if( container == null )
        throw new ArgumentNullException( "container cannot be null." );

      if( !container.IsSelectable )
        return;

      // No anchor yet: the item becomes the anchor and is added on its own, without clearing.
      if( !StartAnchor.IsSet )
      {
        UpdateStartAnchorPath( container );
        SelectJustThisItem( container, container.DataPath, false );
        return;
      }

      DataPath rangeStart = StartAnchor.Path;

      DataPath rangeEnd = container.DataPath;

      // Orders the ends by the data helper's comparison, e.g. anchor at row 7 and click at row 3
      // compares greater than zero, so the range becomes 3 to 7.
      if( Compare( rangeStart, rangeEnd ) > 0 )
      {
        Swap( ref rangeStart, ref rangeEnd );
      }

      // With an Unselection anchor the range removes items, so Ctrl+Shift from a Ctrl-clicked
      // selected item unselects the span.
      SelectionRange newSelectionRange =
        SelectionManager.SelectionRangeHelper( this.DataHelper, rangeStart, true, rangeEnd, true, this.StartAnchor.Type );

      m_listBox.SelectedRanges.Add( newSelectionRange );

      this.RaiseUpdateSelectionProperties();
      this.RaiseSelectionChanged();
    }

    /// <summary>
    /// True maps to Unselection; callers pass the item's current IsSelected to get the type that
    /// would flip it.
    /// </summary>
    private static SelectionType GetSelectionType( bool unselect )
    {
      if( unselect )
      {
        return SelectionType.Unselection;
      }

      return SelectionType.Selection;
    }

    /// <summary>
    /// Anchors on a selectable container with the type that flips its current state; otherwise the
    /// anchor is cleared.
    /// </summary>
    private void UpdateStartAnchorPath( ListBoxContainer container )
    {
      if( container != null && container.IsSelectable )
      {
        SelectionType type = GetSelectionType( container.IsSelected );
        this.StartAnchor.Set( container.DataPath, type );
      }
      else
      {
        this.StartAnchor.Clear();
      }
    }

    /// <summary>
    /// Optional anchor: IsSet depends only on the path, so the type can be changed or stale while
    /// no path is set, and reading Path or Type then throws.
    /// </summary>
    private sealed class AnchorPath
    {
      #region Private Fields

      private DataPath m_path;
      private SelectionType m_selectionType;

      #endregion

      #region Constructors

      internal AnchorPath()
      {
      }

      #endregion

      #region Public Properties

      public bool IsSet
      {
        get
        {
          return ( m_path != null );
        }
      }

      public DataPath Path
      {
        get
        {
          if( !this.IsSet )
            throw new InvalidOperationException();

          return m_path;
        }
      }

      public SelectionType Type
      {
        get
        {
          if( !this.IsSet )
            throw new InvalidOperationException();

          return m_selectionType;
        }
      }

      #endregion

      #region Public Methods

      public void Set( DataPath path, SelectionType selectionType )
      {
        if( path == null )
          throw new ArgumentNullException( "path" );

        m_path = path;
        m_selectionType = selectionType;
      }

      /// <summary>
      /// Changes only the type and keeps the current path, which may be unset.
      /// </summary>
      public void Set( SelectionType selectionType )
      {
        m_selectionType = selectionType;
      }

      /// <summary>
      /// Resets only the path; the type is left as it was and becomes readable again after the next
      /// Set.
      /// </summary>
      public void Clear()
      {
        m_path = null;
      }

      #endregion
    }

    /// <summary>
    /// Pending mouse-up state: a flag plus a weak reference to the pressed container, so a
    /// container that goes away between press and release is not kept alive.
    /// </summary>
    private sealed class SelectionFlag
    {
      #region Private Fields

      private bool m_updateSelection;
      private WeakReference m_target;

      #endregion

      #region Constructors

      internal SelectionFlag()
      {
      }

      #endregion

      #region Public Properties

      public bool UpdateSelection
      {
        get
        {
          return m_updateSelection;
        }
      }

      /// <summary>
      /// Null when nothing is pending or the referenced container was collected.
      /// </summary>
      public ListBoxContainer Target
      {
        get
        {
          if( ( m_updateSelection == false ) || ( m_target == null ) )
            return null;

          return m_target.Target as ListBoxContainer;
        }

        // Assigning null clears; assigning the container already held keeps the existing
        // reference; any other container replaces it and turns the flag on.
        set
        {
          if( value == null )
          {
            this.Clear();
          }
          else
          {
            if( m_target == null )
            {
              m_target = new WeakReference( value );
              m_updateSelection = true;
            }
            else if( m_target.Target as ListBoxContainer != value )
            {
              m_target = new WeakReference( value );
              m_updateSelection = true;
            }
          }
        }
      }

      #endregion

      #region Public Methods

      public void Clear()
      {
        m_target = null;
        m_updateSelection = false;
      }

      #endregion
    }

    #endregion Private Methods
    #region Static Methods

    /// <summary>
    /// Builds a detached SelectionRange between two data paths of equal depth, with the given
    /// inclusivity and type; it does not add it to any list.
    /// </summary>
    internal static SelectionRange SelectionRangeHelper( IDataSourceWrapperHelper dataHelper, DataPath rangeStart, bool startInclusive, DataPath rangeEnd, bool endInclusive, SelectionType selectionType )
    {
      // Paths of different depth, such as a group header and an item, cannot bound one range.
      if( rangeStart.Depth != rangeEnd.Depth )
        throw new InvalidOperationException( "rangeStart is not consistent with rangeEnd. DataPaths do not have same size." );

      // Resolving both paths back to data items checks that they still point at existing data; a
      // null result throws ArgumentException.
      object startData = dataHelper.ConvertBack( rangeStart );
      object endData = dataHelper.ConvertBack( rangeEnd );

      if( startData == null )
        throw new ArgumentException( "rangeStart contains invalid data. ", "rangeStart" );

      if( endData == null )
        throw new ArgumentException( "rangeEnd contains invalid data. ", "rangeEnd" );

      SelectionRange newRange;

      // Same path object for both ends means a one-item range; distinct objects, even with equal
      // contents, take the start/end form.
      if( object.ReferenceEquals( rangeStart, rangeEnd ) )
      {
        newRange = new SelectionRange( rangeStart );
      }
      else
      {
        newRange = new SelectionRange();

        newRange.StartRangeInfos.FromPath( rangeStart );
        newRange.EndRangeInfos.ToPath( rangeEnd );
      }

      // Applied after either construction, so the inclusivity arguments override the defaults of
      // both forms.
      newRange.SelectionType = selectionType;
      newRange.StartRangeInfos.IsInclusive = startInclusive;
      newRange.EndRangeInfos.IsInclusive = endInclusive;

      return newRange;
    }

    private static void Swap<T>( ref T x, ref T y )
    {
      T z = x;

      x = y;
      y = z;
    }

    /// <summary>
    /// Only Selection and Unselection can be flipped; any other value throws NotSupportedException.
    /// </summary>
    private static SelectionType ToggleSelectionType( SelectionType selectionType )
    {
      switch( selectionType )
      {
        case SelectionType.Selection:
          return SelectionType.Unselection;

        case SelectionType.Unselection:
          return SelectionType.Selection;

        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Orders paths through the current data helper; DoRangeSelection swaps the ends when the
    /// result is positive.
    /// </summary>
    int Compare( DataPath x, DataPath y )
    {
      return this.DataHelper.Compare( x, y );
    }

    #endregion Static
  }
}
