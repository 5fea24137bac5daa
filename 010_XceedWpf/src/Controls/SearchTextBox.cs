/*
 * Turns typed text into a filter expression over the names in FilteredFieldNames, and shows an
 * expression set from outside as text when it has a matching shape. Text is split into search
 * values (quoted runs kept whole, the rest split on SearchValueDelimiters), cached, and combined
 * into Contains tests joined by OR expressions. Nothing is built and the box stays disabled until
 * the outermost ISupportInitialize.EndInit; after that, changes to the text or to the field-name
 * collection rebuild FilterExpression. Two flags keep local writes to FilterExpression out of its
 * change handler, and the last locally built expression lets the visual states tell local values
 * from outside ones.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Compatibility;
using Xceed.Wpf.Controls.Utils;
using Xceed.Wpf.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.Controls
{
  [TemplateVisualState( GroupName = "FilterStates", Name = "NoFilter" )]
  [TemplateVisualState( GroupName = "FilterStates", Name = "HasFilter" )]
  [TemplateVisualState( GroupName = "FilterStates", Name = "TooComplex" )]
  public class SearchTextBox : WatermarkTextBox, IFilterExpressionProvider, IWeakEventListener, ISupportInitialize
  {
    /// <summary>
    /// Both output and input: values built from the text are written here, and an outside value is
    /// shown as text when possible, or else puts the control in the TooComplex state.
    /// </summary>
    public static readonly DependencyProperty FilterExpressionProperty = DependencyProperty.Register( "FilterExpression", typeof( FilterExpressionBase ), typeof( SearchTextBox ), new PropertyMetadata( null, OnFilterExpressionChanged ) );
    /// <summary>
    /// Registered as attached, but its change callback only acts when the target is a
    /// SearchTextBox; other objects just store the value.
    /// </summary>
    public static readonly DependencyProperty FilteredFieldNamesProperty = DependencyProperty.RegisterAttached( "FilteredFieldNames", typeof( FieldNameList ), typeof( SearchTextBox ), new PropertyMetadata( null, OnFilteredFieldNamesChanged ) );
    public static readonly DependencyProperty IsCaseSensitiveProperty = DependencyProperty.RegisterAttached( "IsCaseSensitive", typeof( bool ), typeof( SearchTextBox ), new PropertyMetadata( false ) );
    /// <summary>
    /// The default array is computed once, when the type's static fields are initialized, from the
    /// culture current at that moment.
    /// </summary>
    public static readonly DependencyProperty SearchValueDelimitersProperty = DependencyProperty.Register( "SearchValueDelimiters", typeof( char[] ), typeof( SearchTextBox ), new PropertyMetadata( GenerateSearchValueDelimitersDefaultValue() ) );
    public static readonly DependencyProperty TooComplexTextProperty = DependencyProperty.RegisterAttached( "TooComplexText", typeof( string ), typeof( SearchTextBox ), new PropertyMetadata( "#######" ) );

    private Command m_clearFilterCommand;
    /// <summary>
    /// Compared by reference with FilterExpression in UpdateFilterStates to decide whether the
    /// current value was set from outside.
    /// </summary>
    private FilterExpressionBase m_lastLocallyCreatedFilterExpression;
    /// <summary>
    /// True only inside ClearFilterExpression, so the null written by ClearFilterExpressionCore
    /// does not call ClearFilterExpression again through the change handler.
    /// </summary>
    private bool m_clearingFilterExpression;
    /// <summary>
    /// Array snapshot of FilteredFieldNames; null when the property is null.
    /// </summary>
    private string[] m_cachedFilterFieldNames;
    /// <summary>
    /// Values parsed from Text; null when the text is null or whitespace, which makes
    /// CreateFilterExpressionCore return null.
    /// </summary>
    private string[] m_cachedSearchedValues;
    /// <summary>
    /// True while UpdateFilterExpression writes FilterExpression, so the change handler ignores
    /// local writes.
    /// </summary>
    private bool m_explicitlyUpdatingFilterExpression;
    /// <summary>
    /// Nesting depth of BeginInit calls; initialization completes when it drops back to zero.
    /// </summary>
    private int m_iSupportInitializeCount;

    #region STATIC CONSTRUCTOR
    static SearchTextBox()
    {
    }
    #endregion

    public SearchTextBox()
    {
      this.DefaultStyleKey = typeof( SearchTextBox );
      // Stays disabled until UpdateIsEnabled, run after initialization, finds at least one field
      // name.
      this.IsEnabled = false;
    }

    #region ClearFilterCommand Property
    public ICommand ClearFilterCommand
    {
      get
      {
        if( m_clearFilterCommand == null )
        {
          m_clearFilterCommand = new Command(
              new Action<object>( this.ClearFilterExcecute ),
              new Func<object, bool>( this.ClearFilterCanExecute ) );
        }

        return m_clearFilterCommand;
      }
    }

    protected virtual bool ClearFilterCanExecute( object parameter )
    {
      // True for any non-null expression, whether built here or set from outside.
      return this.FilterExpression != null;
    }

    protected virtual void ClearFilterExcecute( object parameter )
    {
      this.ClearFilterExpression();
    }
    #endregion

    #region FilterExpression Dependency Property

    public FilterExpressionBase FilterExpression
    {
      get
      {
        return ( FilterExpressionBase )this.GetValue( FilterExpressionProperty );
      }
      set
      {
        this.SetValue( FilterExpressionProperty, value );
      }
    }

    private static void OnFilterExpressionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      SearchTextBox searchTextBox = sender as SearchTextBox;
      if( searchTextBox == null )
        return;

      searchTextBox.OnFilterExpressionChanged( e.OldValue as FilterExpressionBase, e.NewValue as FilterExpressionBase );
    }

    internal void OnFilterExpressionChanged( FilterExpressionBase oldValue, FilterExpressionBase newValue )
    {
      // Local writes are fully handled by their callers, which update visual state and the command
      // themselves.
      if( m_explicitlyUpdatingFilterExpression )
        return;

      if( m_clearingFilterExpression )
        return;

      // An outside null clears the text, so the box stops showing values that no longer filter
      // anything.
      if( newValue == null )
      {
        this.ClearFilterExpression();
      }

      this.ChangeVisualState();
      this.RaiseClearFilterCanExecute();
    }

    #endregion

    #region FilteredFieldNames Dependency Property

    public static FieldNameList GetFilteredFieldNames( DependencyObject obj )
    {
      return ( FieldNameList )obj.GetValue( FilteredFieldNamesProperty );
    }

    public static void SetFilteredFieldNames( DependencyObject obj, FieldNameList value )
    {
      obj.SetValue( FilteredFieldNamesProperty, value );
    }

    public FieldNameList FilteredFieldNames
    {
      get
      {
        return ( FieldNameList )this.GetValue( FilteredFieldNamesProperty );
      }
      set
      {
        this.SetValue( FilteredFieldNamesProperty, value );
      }
    }

    private static void OnFilteredFieldNamesChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      SearchTextBox searchTextBox = sender as SearchTextBox;
      if( searchTextBox == null )
        return;

      FieldNameList oldFilteredFieldNames = e.OldValue as FieldNameList;
      FieldNameList newFilteredFieldNames = e.NewValue as FieldNameList;

      // Moves the weak collection listener from the old list to the new one, then treats the swap
      // as a Reset so caches, IsEnabled and FilterExpression follow the new list.
      if( oldFilteredFieldNames != null )
        NotifyCollectionChangedManager.RemoveListener( oldFilteredFieldNames, searchTextBox );

      if( newFilteredFieldNames != null )
        NotifyCollectionChangedManager.AddListener( newFilteredFieldNames, searchTextBox );

      searchTextBox.OnFilteredFieldNamesCollectionChanged( newFilteredFieldNames, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
    }

    private void OnFilteredFieldNamesCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      // Changes before the outermost EndInit are ignored; EndInitCore performs the same updates
      // once initialization completes.
      if( !this.IsControlInitialized )
        return;

      // The cache must be refreshed before UpdateFilterExpression reads it.
      this.UpdateCachedFilteredFieldNames();
      this.UpdateIsEnabled();
      this.UpdateFilterExpression();
    }

    #endregion

    #region IsCaseSensitive Dependency Property
    public static bool GetIsCaseSensitive( DependencyObject obj )
    {
      return ( bool )obj.GetValue( IsCaseSensitiveProperty );
    }

    public static void SetIsCaseSensitive( DependencyObject obj, bool value )
    {
      obj.SetValue( IsCaseSensitiveProperty, value );
    }

    public bool IsCaseSensitive
    {
      get
      {
        return ( bool )this.GetValue( IsCaseSensitiveProperty );
      }
      set
      {
        this.SetValue( IsCaseSensitiveProperty, value );
      }
    }

    #endregion

    #region SearchValueDelimiters Dependency Property
    public char[] SearchValueDelimiters
    {
      get
      {
        return ( char[] )this.GetValue( SearchValueDelimitersProperty );
      }
      set
      {
        this.SetValue( SearchValueDelimitersProperty, value );
      }
    }
    #endregion

    #region TooComplexText Dependency Property
    public static string GetTooComplexText( DependencyObject obj )
    {
      return ( string )obj.GetValue( TooComplexTextProperty );
    }

    public static void SetTooComplexText( DependencyObject obj, string value )
    {
      obj.SetValue( TooComplexTextProperty, value );
    }

    public string TooComplexText
    {
      get
      {
        return ( string )this.GetValue( TooComplexTextProperty );
      }
      set
      {
        this.SetValue( TooComplexTextProperty, value );
      }
    }

    #endregion

    public void ClearFilterExpression()
    {
      try
      {
        // The finally block lowers the flag even if ClearFilterExpressionCore throws, so later
        // outside changes are still handled.
        m_clearingFilterExpression = true;
        this.ClearFilterExpressionCore();
      }
      finally
      {
        m_clearingFilterExpression = false;
      }

      // With the local expression reset to null, ChangeVisualState compares null with null and
      // takes the local branch, giving NoFilter.
      m_lastLocallyCreatedFilterExpression = null;

      this.RaiseClearFilterCanExecute();
      this.ChangeVisualState();
    }

    #region OVERRIDES
    protected sealed override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged( e );

      if( !this.IsControlInitialized )
        return;

      // Values are cached before building, because CreateFilterExpressionCore reads only the
      // caches.
      this.UpdateCachedSearchedValues();
      this.UpdateFilterExpression();
      this.ChangeVisualState();
      this.RaiseClearFilterCanExecute();
    }
    #endregion

    #region PROTECTED METHODS
    protected virtual void ClearFilterExpressionCore()
    {
      // Setting Text runs OnTextChanged, which after initialization caches no values and writes a
      // null expression; the next line then sets null explicitly.
      this.Text = string.Empty;

      this.FilterExpression = null;
      m_lastLocallyCreatedFilterExpression = null;
    }

    protected FilterExpressionBase CreateFilterExpression()
    {
      // Recording the result lets UpdateFilterStates recognize it as local, including a null
      // result.
      m_lastLocallyCreatedFilterExpression = this.CreateFilterExpressionCore();

      return m_lastLocallyCreatedFilterExpression;
    }

    protected virtual FilterExpressionBase CreateFilterExpressionCore()
    {
      string searchedText = this.Text;

      // Returns null when there is nothing to search for or no field to search in, so empty text
      // gives a null FilterExpression.
      if( m_cachedSearchedValues == null )
        return null;

      int searchedValuesCount = m_cachedSearchedValues.Length;

      if( searchedValuesCount == 0 )
        return null;

      if( m_cachedFilterFieldNames == null )
        return null;

      int fieldNamesCount = m_cachedFilterFieldNames.Length;

      if( fieldNamesCount == 0 )
        return null;

      // Example: fields Name and City with values a and b give OR(OR(Name contains a, Name
      // contains b), OR(City contains a, City contains b)); with one value, each field adds a
      // single Contains test.
      if( fieldNamesCount > 1 )
      {
        FilterExpressionOperator topLevelOperatorExpression = new OrFilterExpression();

        foreach( string fieldName in m_cachedFilterFieldNames )
        {
          FilterExpressionBase filterExpressionBase = null;

          if( searchedValuesCount > 1 )
          {
            FilterExpressionOperator sublevelOperatorExpression = new OrFilterExpression();

            foreach( string searchedValue in m_cachedSearchedValues )
            {
              // Field names are trimmed here; search values are used as cached, trimmed when split
              // and verbatim when quoted.
              sublevelOperatorExpression.Add( new FilterExpression( fieldName.Trim(), FilterOperator.Contains, searchedValue, IsCaseSensitive ) );
            }

            filterExpressionBase = sublevelOperatorExpression;
          }
          else
          {
            filterExpressionBase = new FilterExpression( fieldName.Trim(), FilterOperator.Contains, m_cachedSearchedValues[ 0 ], IsCaseSensitive );
          }

          topLevelOperatorExpression.Add( filterExpressionBase );
        }

        return topLevelOperatorExpression;
      }

      // Example: field Name with values a and b gives OR(Name contains a, Name contains b); one
      // value gives a lone FilterExpression with no OR around it.
      string uniqueFieldName = m_cachedFilterFieldNames[ 0 ].Trim();
      if( searchedValuesCount > 1 )
      {
        FilterExpressionOperator orFilterExpression = new OrFilterExpression();

        foreach( string field in m_cachedSearchedValues )
        {
          orFilterExpression.Add( new FilterExpression( uniqueFieldName, FilterOperator.Contains, field, IsCaseSensitive ) );
        }

        return orFilterExpression;
      }

      return new FilterExpression( uniqueFieldName, FilterOperator.Contains, m_cachedSearchedValues[ 0 ], IsCaseSensitive );
    }
    #endregion

    #region PRIVATE METHODS
    private void ChangeVisualState()
    {
      this.UpdateFilterStates( true );
    }


    private void RaiseClearFilterCanExecute()
    {
      Command command = this.ClearFilterCommand as Command;
      if( command != null )
      {
        command.RaiseCanExecuteChanged();
      }
    }

    private void UpdateCachedFilteredFieldNames()
    {
      FieldNameList filteredFieldNames = this.FilteredFieldNames;

      if( filteredFieldNames == null )
      {
        m_cachedFilterFieldNames = null;
        return;
      }

      // A new array filled by CopyTo, so editing the list changes the cache only at the next
      // collection notification.
      m_cachedFilterFieldNames = new string[ filteredFieldNames.Count ];
      filteredFieldNames.CopyTo( m_cachedFilterFieldNames, 0 );
    }

    private void UpdateCachedSearchedValues()
    {
      m_cachedSearchedValues = null;

      string searchText = this.Text;

      // Whitespace-only text leaves the cache null rather than an empty array.
      if( StringHelper.IsNullOrWhiteSpace( searchText ) )
        return;

      List<string> valuesCollection = ProvideSearchValues( searchText );

      m_cachedSearchedValues = valuesCollection.ToArray();
    }

    /// <summary>
    /// Example: text a "b c" d has quotes at 2 and 6; the text before index 2 gives a, the quoted
    /// run gives b c whole, and the text after index 6 gives d, so the result is a, b c, d.
    /// </summary>
    private List<string> ProvideSearchValues( string searchedText )
    {
      List<string> searchedValues = new List<string>();

      List<int> indexOfQuoteMarkCollection = new List<int>();

      int iteratorCounter = 0;

      foreach( char currentChar in searchedText )
      {
        if( currentChar == '"')
        {
          indexOfQuoteMarkCollection.Add( iteratorCounter );
        }

        iteratorCounter++;
      }

      // With no quotes, the whole text is split on the delimiters.
      if( indexOfQuoteMarkCollection.Count == 0 )
      {
        AddSeparatedValuesToSearchedValues( searchedText, searchedValues );
        return searchedValues;
      }

      // Text before the first quote is split normally; when the text starts with a quote, there is
      // nothing before it.
      if( indexOfQuoteMarkCollection[ 0 ] != 0 )
      {
        AddSeparatedValuesToSearchedValues( searchedText.Substring( 0, indexOfQuoteMarkCollection[ 0 ] ), searchedValues );
      }

      int counter = 0;

      foreach( int index in indexOfQuoteMarkCollection )
      {
        // Quotes at even positions in the list open a quoted run, kept as one value; quotes at odd
        // positions close one, and the text up to the next quote is split normally.
        if( counter % 2 == 0 )
        {
          // Indices are ascending and unique, so comparing the value with the last entry finds the
          // last quote.
          if( index != indexOfQuoteMarkCollection[ indexOfQuoteMarkCollection.Count - 1 ] )
          {
            int lengthOfSubstring = indexOfQuoteMarkCollection[ counter + 1 ] - ( index + 1 );
            string quotedOffString = searchedText.Substring( index + 1, lengthOfSubstring );

            // Empty or whitespace-only runs such as "" are dropped; other quoted values are kept
            // untrimmed.
            if( !StringHelper.IsNullOrWhiteSpace( quotedOffString ) && !string.IsNullOrEmpty( quotedOffString ) )
            {
              searchedValues.Add( quotedOffString );
            }
          }
          else
          {
            // An unmatched opening quote: the rest of the text is split normally instead of being
            // kept whole.
            int lengthOfSubstring = searchedText.Length - ( index + 1 );

            if( lengthOfSubstring > 0 )
            {
              AddSeparatedValuesToSearchedValues( searchedText.Substring( index + 1, lengthOfSubstring ), searchedValues );
            }
          }
        }
        else
        {
          if( index != indexOfQuoteMarkCollection[ indexOfQuoteMarkCollection.Count - 1 ] )
          {
            int lengthOfSubstring = indexOfQuoteMarkCollection[ counter + 1 ] - ( index + 1 );
            string subString = searchedText.Substring( index + 1, lengthOfSubstring );
            AddSeparatedValuesToSearchedValues( subString, searchedValues );
          }
          else
          {
            int lengthOfSubstring = searchedText.Length - ( index + 1 );

            if( lengthOfSubstring > 0 )
            {
              AddSeparatedValuesToSearchedValues( searchedText.Substring( index + 1, lengthOfSubstring ), searchedValues );
            }
          }
        }

        counter++;
      }

      return searchedValues;
    }

    private void AddSeparatedValuesToSearchedValues( string stringToSeparate, List<string> searchedValues )
    {
      // RemoveEmptyEntries drops the gaps between adjacent delimiters; whitespace-only pieces can
      // still appear when space is not a delimiter, and the check below skips them.
      string[] separatedValues = stringToSeparate.Split( this.SearchValueDelimiters, StringSplitOptions.RemoveEmptyEntries );

      foreach( string separatedValue in separatedValues )
      {
        if( !StringHelper.IsNullOrWhiteSpace( separatedValue ) && !string.IsNullOrEmpty( separatedValue ) )
        {
          searchedValues.Add( separatedValue.Trim() );
        }
      }
    }

    private void UpdateIsEnabled()
    {
      if( !this.IsControlInitialized )
        return;

      FieldNameList filteredFields = this.FilteredFieldNames;
      // Enabled only when the list exists and has at least one entry.
      bool fieldProvided = ( filteredFields != null ) && ( filteredFields.Count > 0 );

      this.IsEnabled = fieldProvided;
    }

    private void UpdateFilterExpression()
    {
      if( !this.IsControlInitialized )
        return;

      try
      {
        // The flag keeps the change handler from treating this write as an outside value.
        m_explicitlyUpdatingFilterExpression = true;

        this.FilterExpression = this.CreateFilterExpression();
      }
      finally
      {
        m_explicitlyUpdatingFilterExpression = false;
      }
    }

    private void UpdateFilterStates( bool useTransitions )
    {
      // An outside value differs from the last local one: it is shown as text when it has a
      // displayable shape.
      if( this.FilterExpression != m_lastLocallyCreatedFilterExpression )
      {
        if( this.CanDisplayFilterExpression( this.FilterExpression ) )
        {
          // Setting Text re-enters OnTextChanged, which after initialization re-parses the text
          // and replaces FilterExpression with a locally built equivalent, so the cache checked
          // next matches the shown text.
          this.Text = this.GetFilterExpressionValues( this.FilterExpression );

          if( m_cachedSearchedValues != null && m_cachedSearchedValues.Length > 0 )
          {
            VisualStateManager.GoToState( this, "HasFilter", useTransitions );
          }
          else
          {
            VisualStateManager.GoToState( this, "NoFilter", useTransitions );
          }
        }
        else
        {
          // Text is left unchanged, because the expression cannot be turned back into search
          // values.
          VisualStateManager.GoToState( this, "TooComplex", useTransitions );
        }
      }
      else
      {
        if( m_cachedSearchedValues != null && m_cachedSearchedValues.Length > 0 )
        {
          VisualStateManager.GoToState( this, "HasFilter", useTransitions );
        }
        else
        {
          VisualStateManager.GoToState( this, "NoFilter", useTransitions );
        }
      }
    }

    private bool CanDisplayFilterExpression( FilterExpressionBase filterExpression )
    {
      // Each OR child must be a displayable single test; a nested OR, as built for several fields
      // with several values, fails because it is not a FilterExpression.
      OrFilterExpression orFilterExpression = filterExpression as OrFilterExpression;
      if( orFilterExpression != null )
      {
        foreach( FilterExpressionBase childExpression in orFilterExpression.ChildExpressions )
        {
          if( !this.CanDisplayFilterExpressionCore( childExpression as FilterExpression ) )
            return false;
        }

        return true;
      }

      return this.CanDisplayFilterExpressionCore( filterExpression as FilterExpression );
    }

    private bool CanDisplayFilterExpressionCore( FilterExpression filterExpression )
    {
      // Displayable only as a Contains test on a cached field name with the same case sensitivity,
      // which is the form this control builds.
      return ( ( filterExpression != null )
          && ( filterExpression.FilterOperator == FilterOperator.Contains )
          && ( m_cachedFilterFieldNames != null )
          && ( m_cachedFilterFieldNames.Contains( filterExpression.MemberName ) )
          && ( filterExpression.IsCaseSensitive == this.IsCaseSensitive ) );
    }

    /// <summary>
    /// Called only after CanDisplayFilterExpression returned true, so each OR child is a
    /// FilterExpression and the loop's cast holds. Example: OR(Name contains a, City contains b)
    /// gives "a b " with a trailing space.
    /// </summary>
    private string GetFilterExpressionValues( FilterExpressionBase filterExpression )
    {
      string returnString = string.Empty;

      OrFilterExpression orFilterExpression = filterExpression as OrFilterExpression;

      if( orFilterExpression != null )
      {
        foreach( FilterExpression childExpression in orFilterExpression.ChildExpressions )
        {
          returnString += childExpression.Value.ToString() + " ";
        }

        return returnString;
      }

      FilterExpression expression = filterExpression as FilterExpression;

      if( expression != null )
      {
        returnString = expression.Value.ToString();
      }

      return returnString;
    }
    #endregion

    #region IFilterExpressionProvider Members
    ICommand IFilterExpressionProvider.ClearFilterCommand
    {
      get
      {
        return this.ClearFilterCommand;
      }
    }

    FilterExpressionBase IFilterExpressionProvider.FilterExpression
    {
      get
      {
        return this.FilterExpression;
      }

      set
      {
        this.FilterExpression = value;
      }
    }

    FieldNameList IFilterExpressionProvider.FilteredFieldNames
    {
      get
      {
        return this.FilteredFieldNames;
      }
    }

    void IFilterExpressionProvider.ClearFilterExpression()
    {
      // Does nothing while FilterExpression is null, matching the command's CanExecute.
      if( !this.ClearFilterCanExecute( null ) )
        return;

      this.ClearFilterExcecute( null );
    }
    #endregion

    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      bool received = false;

      // Handles only collection changes from the FilteredFieldNames list and returns false for any
      // other manager type.
      if( managerType == typeof( NotifyCollectionChangedManager ) )
      {
        NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs = ( NotifyCollectionChangedEventArgs )e;

        this.OnFilteredFieldNamesCollectionChanged( sender, notifyCollectionChangedEventArgs );
        received = true;
      }

      return received;
    }

    #region ISupportInitialize Members

    void ISupportInitialize.BeginInit()
    {
      // Only the outermost BeginInit calls BeginInitCore; nested pairs only change the count.
      m_iSupportInitializeCount++;

      if( m_iSupportInitializeCount == 1 )
      {
        this.BeginInitCore();
      }
    }

    void ISupportInitialize.EndInit()
    {
      // An EndInit with no matching BeginInit is ignored, so the count never goes below zero.
      if( m_iSupportInitializeCount == 0 )
        return;

      m_iSupportInitializeCount--;

      if( m_iSupportInitializeCount == 0 )
      {
        // Set before EndInitCore because each update it calls returns early while this is false;
        // nothing in this class sets it back to false.
        this.IsControlInitialized = true;
        this.EndInitCore();
      }
    }


    protected bool IsControlInitialized
    {
      get;
      private set;
    }
    #endregion

    #region ISupportInitialize-RELATED PROTECTED METHODS
    protected virtual void BeginInitCore()
    {
    }

    protected virtual void EndInitCore()
    {
      // Order matters: both caches first, then IsEnabled, then the expression built from the
      // caches, then the visual state that compares the result with the last local expression.
      this.UpdateCachedFilteredFieldNames();
      this.UpdateCachedSearchedValues();
      this.UpdateIsEnabled();
      this.UpdateFilterExpression();
      this.ChangeVisualState();
      this.RaiseClearFilterCanExecute();
    }
    #endregion

    #region PRIVATE STATIC METHODS
    private static char[] GenerateSearchValueDelimitersDefaultValue()
    {
      // Example: a culture list separator of ";" gives space, comma and semicolon; "," is already
      // present and adds nothing, and separators longer than one character are ignored.
      char[] defaultValue = new char[]{ ' ', ',' };

      string currentCultureListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

      if( currentCultureListSeparator.Length == 1 )
      {
        char currentCultureListChar = currentCultureListSeparator[ 0 ];

        bool newSeparatorNeedsToBeAdded = true;

        for( int i = 0; i < defaultValue.Length; i++ )
        {
          if( defaultValue[ i ] == currentCultureListChar )
          {
            newSeparatorNeedsToBeAdded = false;
            break;
          }
        }

        if( newSeparatorNeedsToBeAdded )
        {
          char[] newArray = new char[ defaultValue.Length + 1 ];
          defaultValue.CopyTo( newArray, 0 );
          newArray[ newArray.Length - 1 ] = currentCultureListChar;
          defaultValue = newArray;
        }
      }

      return defaultValue;
    }
    #endregion
  }
}
