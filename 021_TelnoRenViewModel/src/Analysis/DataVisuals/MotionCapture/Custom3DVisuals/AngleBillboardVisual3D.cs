using System;
using System.Windows;
using MelraLin.WPF.Helpers;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Billboarded numeric label that shows an angle in whole degrees, followed by a degree sign.
/// </summary>
public sealed class AngleBillboardVisual3D : NumericBillboardVisual3D
{
   #region Constants
   /// <summary>Lowest degree value held in the label cache</summary>
   private const int MinAngle = 0;

   /// <summary>Highest degree value held in the label cache</summary>
   private const int MaxAngle = 359;
   #endregion

   #region Dependency Properties
   /// <summary>
   /// The coerce callback wraps every assigned value into 0-359 before it is stored, so the cache
   /// keys always land inside the pre-generated range.
   /// </summary>
   public static readonly DependencyProperty ValueProperty =
      For<AngleBillboardVisual3D>.Register<int>( x => x.Value, 0,
                                                 ( s, _ ) => s.OnValueChanged(),
                                                 ( s, value ) => s.CoerceValue( value ) );
   #endregion

   #region Properties
   /// <summary>The integer value displayed as the text, wrapped into the range 0-359</summary>
   public int Value
   {
      get => (int)GetValue( ValueProperty );
      set => SetValue( ValueProperty, value );
   }
   #endregion

   #region Overridden Properties
   /// <inheritdoc />
   protected override int NumericValue => Value;

   /// <inheritdoc />
   protected override string ValueSuffix => "°";
   #endregion

   #region Constructors
   /// <summary>Builds the visual with 0 as the default value.
   /// <see cref="BillboardVisualCache" /> is constructed with the angle's natural [0, 359]
   /// value range so <see cref="PreGenerateCache" /> can populate every label it might
   /// ever need.</summary>
   public AngleBillboardVisual3D() : base( new BillboardVisualCache( MinAngle, MaxAngle ) )
   {
      // Styling is set before the first UpdateVisual so the initial label is built with the final
      // background and padding.
      Background = Analysis.DataVisuals.Common.LabelStyling.TransparentBlackBackground;
      BackgroundCornerRadius = 5;
      Padding = 5;
      UpdateVisual();
   }

   /// <summary>Builds the visual with <paramref name="initialValue" /> as its starting value.</summary>
   public AngleBillboardVisual3D( int initialValue ) : base( new BillboardVisualCache( MinAngle, MaxAngle ) )
   {
      Background = Analysis.DataVisuals.Common.LabelStyling.TransparentBlackBackground;
      BackgroundCornerRadius = 5;
      Padding = 5;
      // Assigning through the property runs coercion and the change callback, which redraws the
      // label. If the value equals the default 0, no change fires, so the visual may not be
      // refreshed here.
      Value = initialValue;
   }
   #endregion

   /// <summary>Sets <see cref="Value" /> from an angle in radians, rounded to whole degrees.</summary>
   public void UpdateFromRadians( double radians )
   {
      // Example: 1.5708 radians gives 90.0002 degrees, which rounds to 90. Negative or multi-turn
      // results are wrapped later by the coerce callback.
      var degrees = radians * ( 180.0 / Math.PI );
      Value = (int)Math.Round( degrees );
   }

   /// <summary>Eagerly generates and caches materials for all integer degree values
   /// (0-359), so the per-frame update never has to synthesize a label.</summary>
   public void PreGenerateCache()
   {
      // Every degree 0-359 is built with the same suffix, so later lookups for any coerced Value
      // hit the cache.
      MaterialCache.PreGenerateCache( ValueSuffix, CreateMaterialForValue );
   }

   #region Private Methods
   /// <summary>Refreshes the rendered label after the value changed</summary>
   private void OnValueChanged()
   {
      UpdateVisual();
   }

   /// <summary>Wraps any integer angle into the range 0-359</summary>
   private int CoerceValue( int value )
   {
      // The extra +360 is needed because C# remainder keeps the sign of the dividend: -30 % 360 is
      // -30, and (-30 + 360) % 360 is 330. Likewise 725 gives 5.
      return ( value % 360 + 360 ) % 360;
   }
   #endregion
}
