/*
 * Reads the value at a WPF property path from any object. It binds a private dependency property
 * one-way to that path, and GetValueFromItem sets the item as DataContext, reads the property,
 * then clears DataContext in a finally block. Clearing it means the element does not keep the item
 * after the call.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.ListBox
{
  internal class BindingPathValueExtractor : FrameworkElement
  {
    public BindingPathValueExtractor( PropertyPath propertyPath )
    {
      m_binding = new Binding();
      m_binding.Path = propertyPath;
      m_binding.Mode = BindingMode.OneWay;

      this.SetBinding( BindingPathValueExtractor.ValueProperty, m_binding );
    }

    private object Value
    {
      get
      {
        object value = this.GetValue( BindingPathValueExtractor.ValueProperty );

        // The private default value shows that the binding produced nothing, so it becomes null
        // just as UnsetValue does.
        if( value == BindingPathValueExtractor.UninitializedValueKey )
          value = null;

        return ( value == System.Windows.DependencyProperty.UnsetValue ) ? null : value;
      }
    }

    public object GetValueFromItem( object item )
    {
      object value = null;

      try
      {
        this.DataContext = item;

        value = this.Value;
      }
      finally
      {
        this.DataContext = null;
      }

      return value;
    }


    /// <summary>
    /// A fresh object, so no real bound value can be reference-equal to it.
    /// </summary>
    private static object UninitializedValueKey = new object();

    private static readonly DependencyProperty ValueProperty = DependencyProperty.Register( "Value",
                                                                                            typeof( object ),
                                                                                            typeof( BindingPathValueExtractor ),
                                                                                            new PropertyMetadata( BindingPathValueExtractor.UninitializedValueKey ) );

    private Binding m_binding;
  }
}
