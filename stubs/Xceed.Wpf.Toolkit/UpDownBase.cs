// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): plain numeric up/down controls.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
  /// <summary>
  /// Nothing here spins or parses text, so Value changes only when set or bound, unlike the
  /// toolkit, where spinner buttons and typed text change it.
  /// </summary>
  public abstract class UpDownBase<T> : Control
  {
    public static readonly DependencyProperty ShowButtonSpinnerProperty =
      DependencyProperty.Register( "ShowButtonSpinner", typeof( bool ), typeof( UpDownBase<T> ), new PropertyMetadata( true ) );

    public bool ShowButtonSpinner
    {
      get { return ( bool )this.GetValue( ShowButtonSpinnerProperty ); }
      set { this.SetValue( ShowButtonSpinnerProperty, value ); }
    }

    public static readonly DependencyProperty ValueProperty =
      DependencyProperty.Register( "Value", typeof( T ), typeof( UpDownBase<T> ), new FrameworkPropertyMetadata( default( T ), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

    public T Value
    {
      get { return ( T )this.GetValue( ValueProperty ); }
      set { this.SetValue( ValueProperty, value ); }
    }
  }
}

namespace Xceed.Wpf.Toolkit
{
  using Xceed.Wpf.Toolkit.Primitives;

  public class SByteUpDown : UpDownBase<sbyte?> { }
  public class UShortUpDown : UpDownBase<ushort?> { }
  public class UIntegerUpDown : UpDownBase<uint?> { }
  public class ULongUpDown : UpDownBase<ulong?> { }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
  public class PropertyGridEditorSByteUpDown : SByteUpDown { }
  public class PropertyGridEditorUShortUpDown : UShortUpDown { }
  public class PropertyGridEditorUIntegerUpDown : UIntegerUpDown { }
  public class PropertyGridEditorULongUpDown : ULongUpDown { }
}
