using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// 3D sphere visual representation for the person's center of mass.
/// Displays a small sphere at the calculated center of mass position with a black and white checkered pattern.
/// </summary>
public sealed class CenterOfMassVisual3D : SphereVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
   /// <summary>Checkered material - stored separately so highlight can layer an EmissiveMaterial on top.</summary>
   private readonly Material _checkeredMaterial;

   #region Constructors
   /// <summary>Creates a new center of mass visual with specified scaling</summary>
   public CenterOfMassVisual3D( float visualScale )
   {
      ThetaDiv = 10;
      PhiDiv = 6;
      // Radius is 1.3% of visualScale. For example, a scale of 100 gives a radius of 1.3.
      Radius = ( 0.010 * visualScale ) * 1.30;

      // The texture size is picked only once from the initial radius. UpdateVisualScale changes
      // the radius but keeps the same bitmap.
      var textureSize = GetOptimalTextureSize( Radius );
      _checkeredMaterial = CreateCheckeredMaterial( textureSize );
      Material = _checkeredMaterial;

      Center = new Point3D( 0, 0, 0 );
   }

   /// <summary>
   /// Updates the sphere radius when the visual scale changes.
   /// </summary>
   public void UpdateVisualScale( float visualScale )
   {
      Radius = ( 0.010 * visualScale ) * 1.30;
   }
   #endregion

   #region IVisual3DTooltip Implementation
   /// <summary>
   /// Gets the tooltip text to display when hovering over this visual
   /// </summary>
   public string TooltipText => "Center of Mass";

   /// <summary>
   /// Gets or sets the standard color for resetting highlights
   /// Center of mass typically uses white but now has checkered pattern
   /// </summary>
   public System.Windows.Media.Color DefaultColor { get; set; } = System.Windows.Media.Colors.White;
   #endregion

   #region IVisual3DInteraction Implementation
   /// <summary>
   /// Handles mouse enter events for center of mass hover highlighting.
   /// Layers an emissive overlay on top of the checkered pattern for a bright hover effect.
   /// </summary>
   public void OnMouseEnter( UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool )
   {
      // Layer an emissive material on top of the checkerboard for a bright hover effect
      var hoverMaterial = new MaterialGroup();
      hoverMaterial.Children.Add( _checkeredMaterial );
      // The alpha of 80 out of 255 adds a partial white glow over the diffuse checkerboard without
      // hiding it.
      hoverMaterial.Children.Add( new EmissiveMaterial( new SolidColorBrush( Color.FromArgb( 80, 255, 255, 255 ) ) ) );
      Material = hoverMaterial;
   }

   /// <summary>
   /// Handles mouse leave events, resetting the checkered appearance
   /// </summary>
   public void OnMouseLeave( UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool )
   {
      // The same stored instance is restored, so no new material is allocated on each hover.
      Material = _checkeredMaterial;
   }
   #endregion

   #region Private Methods
   /// <summary>
   /// Determines the texture size from the sphere radius
   /// </summary>
   private static int GetOptimalTextureSize( double radius )
   {
      return radius switch
      {
         < 0.5 => 64,   // Small spheres: 64x64 (16 squares = 16x16 pixels each)
         < 1.0 => 128,  // Medium spheres: 128x128 (16 squares = 32x32 pixels each)
         < 2.0 => 256,  // Large spheres: 256x256 (16 squares = 64x64 pixels each)
         _     => 512   // Very large spheres: 512x512 (16 squares = 128x128 pixels each)
      };
   }

   /// <summary>
   /// Creates a checkered texture of 4x4 black and white squares, written pixel by pixel into a bitmap.
   /// </summary>
   private static DiffuseMaterial CreateCheckeredMaterial( int size )
   {
      const int squaresPerAxis = 4;
      // Every size option divides evenly by 4. For example, 64 gives 16-pixel squares.
      var squareSize = size / squaresPerAxis;

      var bitmap = new WriteableBitmap( size, size, 96, 96, PixelFormats.Bgra32, null );
      var pixels = new int[size * size];

      for ( var y = 0; y < size; y++ )
      {
         for ( var x = 0; x < size; x++ )
         {
            var column  = x / squareSize % 2;
            var row     = y / squareSize % 2;
            // A pixel is black when the row and column parity match, so the top-left square is
            // black and colours alternate across 4x4 squares.
            var isBlack = column == row;
            pixels[y * size + x] = isBlack ? unchecked( (int)0xFF000000 ) : unchecked( (int)0xFFFFFFFF );
         }
      }

      // The stride is size * 4 because Bgra32 uses 4 bytes per pixel.
      bitmap.WritePixels( new Int32Rect( 0, 0, size, size ), pixels, size * 4, 0 );

      var imageBrush =
         new ImageBrush( bitmap )
         {
            TileMode        = TileMode.Tile,
            Viewport        = new Rect( 0, 0, 1, 1 ),
            ViewportUnits   = BrushMappingMode.RelativeToBoundingBox,
            Stretch         = Stretch.Fill
         };

      return new DiffuseMaterial( imageBrush );
   }
   #endregion
}
