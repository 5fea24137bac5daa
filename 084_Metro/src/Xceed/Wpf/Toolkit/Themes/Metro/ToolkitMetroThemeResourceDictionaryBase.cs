/*
 * Shared base of the light and dark toolkit theme dictionaries. One LicenseKey feeds three
 * licensers, and the style chains start at ImplicitStyles and ExplicitStyles. Styles for the
 * unsigned and signed-byte up-down controls are added on top of the MetroPropertyGridNumericUpDown
 * resource. UpdateResources copies the toolkit key into the Metro licenser when that one has none,
 * runs the license check, then lets the base rebuild resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Themes;
using Xceed.Wpf.Themes.Metro;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  public class ToolkitMetroThemeResourceDictionaryBase : MetroThemeResourceDictionaryBase
  {
    protected ToolkitMetroThemeResourceDictionaryBase() : base()
    {
    }

    protected ToolkitMetroThemeResourceDictionaryBase( ColorModeEnum colorMode ) : base( colorMode )
    {
    }

    protected ToolkitMetroThemeResourceDictionaryBase( Brush accentBrush, ColorModeEnum colorMode ) : base( accentBrush, colorMode )
    {
    }

    /// <summary>
    /// Reads from the toolkit theme Licenser only, while the setter writes the value to all three
    /// licensers.
    /// </summary>
    public override string LicenseKey
    {
      get
      {
        return Xceed.Wpf.Toolkit.Themes.Metro.Licenser.LicenseKey;
      }
      // The toolkit theme Licenser goes first and rejects null with ArgumentNullException before
      // the others are touched. If any setter throws, the earlier ones keep the new key and
      // UpdateResources is skipped.
      set
      {
        // Toolkit Metro LicenseKey
        Xceed.Wpf.Toolkit.Themes.Metro.Licenser.LicenseKey = value;

        // Metro LicenseKey
        Xceed.Wpf.Themes.Metro.Licenser.LicenseKey = value;

        // Toolkit LicenseKey
        Xceed.Wpf.Toolkit.Licenser.LicenseKey = value;

        // Reapplies resources, which runs the license check in the override below.
        this.UpdateResources();
      }
    }

    /// <summary>
    /// Returns a new list on each call, so callers may change it without affecting later calls.
    /// </summary>
    protected override List<Type> GetInitialImplicitTypes()
    {
      return new List<Type>() { typeof( ImplicitStyles ) };
    }

    protected override List<Type> GetInitialExplicitTypes()
    {
      return new List<Type>() { typeof( ExplicitStyles ) };
    }

    protected override void AddMiscStyles()
    {
      // Indexer lookup; the as-cast gives null when the entry is missing or not a Style, and that
      // null then becomes the base style of every added style.
      var propertyGridNumericUpDownStyle = this[ "MetroPropertyGridNumericUpDown" ] as Style;

      this.AddInternalNumericUpDownStyles( propertyGridNumericUpDownStyle );
    }

    protected override void UpdateResources()
    {
      // Must run first so the Metro licenser holds a key before the check.
      this.SetMetroLicenseFromToolkit();

      // At this point the Licenser.LicenseKey is stored in Metro Licenser,
      // We call Licenser.VerifyLicense to check it and throw if it is not valid
      Licenser.VerifyLicense();

      // Reached only if nothing above throws.
      base.UpdateResources();
    }

    /// <summary>
    /// Adds four plain styles for the standalone controls, then four with a focus and hover trigger
    /// for the property-grid editors. Each style is keyed by its target type, so it acts as that
    /// type's implicit style in this dictionary.
    /// </summary>
    private void AddInternalNumericUpDownStyles( Style baseStyle )
    {
      this.AddInternalNumericUpDownStyle( typeof( UShortUpDown ), baseStyle );
      this.AddInternalNumericUpDownStyle( typeof( ULongUpDown ), baseStyle );
      this.AddInternalNumericUpDownStyle( typeof( UIntegerUpDown ), baseStyle );
      this.AddInternalNumericUpDownStyle( typeof( SByteUpDown ), baseStyle );

      this.AddInternalPropertyGridNumericUpDownStyle( typeof( PropertyGridEditorSByteUpDown ), baseStyle );
      this.AddInternalPropertyGridNumericUpDownStyle( typeof( PropertyGridEditorUIntegerUpDown ), baseStyle );
      this.AddInternalPropertyGridNumericUpDownStyle( typeof( PropertyGridEditorULongUpDown ), baseStyle );
      this.AddInternalPropertyGridNumericUpDownStyle( typeof( PropertyGridEditorUShortUpDown ), baseStyle );
    }

    private void AddInternalNumericUpDownStyle( Type type, Style baseStyle )
    {
      var style = new Style( type, baseStyle );

      // Keyed by type; the dictionary rejects a duplicate key with ArgumentException.
      this.Add( style.TargetType, style );
    }

    private void AddInternalPropertyGridNumericUpDownStyle( Type type, Style baseStyle )
    {
      var style = new Style( type, baseStyle );

      // Fires only while keyboard focus is not within the editor and the mouse is not over it. In
      // that state the border is transparent and the spinner buttons are hidden; focusing or
      // hovering lifts the trigger and restores the based-on values.
      var multiTrigger = new MultiTrigger();

      var keyboardFocusTriggerCondition = new Condition( UIElement.IsKeyboardFocusWithinProperty, false );
      var mouseOverTriggerCondition = new Condition( UIElement.IsMouseOverProperty, false );

      multiTrigger.Conditions.Add( keyboardFocusTriggerCondition );
      multiTrigger.Conditions.Add( mouseOverTriggerCondition );

      var borderBrushSetter = new Setter( Control.BorderBrushProperty, new SolidColorBrush( Colors.Transparent ) );
      // For a type outside the four cases of GetShowButtonSpinnerProperty, the property is null
      // and the Setter constructor throws.
      var showButtonSpinnerSetter = new Setter( this.GetShowButtonSpinnerProperty( type ), false );

      multiTrigger.Setters.Add( borderBrushSetter );
      multiTrigger.Setters.Add( showButtonSpinnerSetter );

      style.Triggers.Add( multiTrigger );

      this.Add( style.TargetType, style );
    }

    /// <summary>
    /// Maps each property-grid editor to the ShowButtonSpinner property of UpDownBase closed over
    /// its nullable value type, for example PropertyGridEditorUShortUpDown to
    /// UpDownBase&lt;UInt16?&gt;.
    /// </summary>
    private DependencyProperty GetShowButtonSpinnerProperty( Type type )
    {
      if( Object.Equals( type, typeof( PropertyGridEditorSByteUpDown ) ) )
      {
        return UpDownBase<SByte?>.ShowButtonSpinnerProperty;
      }
      if( Object.Equals( type, typeof( PropertyGridEditorUIntegerUpDown ) ) )
      {
        return UpDownBase<UInt32?>.ShowButtonSpinnerProperty;
      }
      if( Object.Equals( type, typeof( PropertyGridEditorULongUpDown ) ) )
      {
        return UpDownBase<UInt64?>.ShowButtonSpinnerProperty;
      }
      if( Object.Equals( type, typeof( PropertyGridEditorUShortUpDown ) ) )
      {
        return UpDownBase<UInt16?>.ShowButtonSpinnerProperty;
      }

      // Any other type ends here.
      return null;
    }

    private void SetMetroLicenseFromToolkit()
    {
      // We use the toolkit license unless toolkit is not set.
      // This allows to choose one or the other parameter (i.e. license or toolkit) and
      // to avoid setting the two.
      // Note: Setting and getting the license can be done from Metro or Toolkit ResourceDictionary.
      if( string.IsNullOrEmpty( Xceed.Wpf.Themes.Metro.Licenser.LicenseKey ) && !string.IsNullOrEmpty( Xceed.Wpf.Toolkit.Licenser.LicenseKey ) )
      {
        // Runs only when the Metro key is null or empty and the toolkit key is not. For example,
        // an empty Metro key with a set toolkit key copies the toolkit key over, while a non-empty
        // Metro key is never replaced.
        Xceed.Wpf.Themes.Metro.Licenser.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }
    }
  }
}
