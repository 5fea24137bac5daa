/*
 * Links a DataTemplate to a set of field names, so that a group value whose group description
 * property name appears in FieldNames can be displayed with Template. FieldNames is a read-only
 * collection created per instance and filled in place. Template is a dependency property, so it
 * supports binding and styling.
 */
using System.Windows;
using Xceed.Wpf.Controls;

namespace Xceed.Wpf.ListBox
{
  public class GroupValueDataTemplate : DependencyObject
  {
    public FieldNameList FieldNames
    {
      get
      {
        return m_fieldNames;
      }
    }

    public DataTemplate Template
    {
      get
      {
        return ( DataTemplate )this.GetValue( TemplateProperty );
      }
      set
      {
        this.SetValue( TemplateProperty, value );
      }
    }

    #region dependency property

    public static readonly DependencyProperty TemplateProperty =
        DependencyProperty.Register( "Template",
                                        typeof( DataTemplate ),
                                        typeof( GroupValueDataTemplate ),
                                        new PropertyMetadata( null ) );

    #endregion dependency property

    #region private field

    private FieldNameList m_fieldNames = new FieldNameList();

    #endregion private field
  }
}
