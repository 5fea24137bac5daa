using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

/// <summary>
/// A checkered sphere whose material is brightened with an emissive overlay while the pointer is
/// over it.
/// </summary>
public sealed class CenterOfMassVisual3D : SphereVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
    private Color _defaultColor = Colors.White;
    public string TooltipText => "Center of Mass";
    
    // Default color property implementation
    public Color DefaultColor
    {
        get => _defaultColor;
        set => _defaultColor = value;
    }

    // Save the original material so we can restore it on mouse leave
    private readonly Material _checkeredMaterial;

    public CenterOfMassVisual3D(float visualScale)
    {
        ThetaDiv = 10;
        PhiDiv = 6;
        // For example, a visualScale of 1 gives a radius of 0.013.
        Radius = 0.01 * visualScale * 1.3;
        
        // Create optimal texture once based on radius
        int textureSize = GetOptimalTextureSize(Radius);
        _checkeredMaterial = CreateCheckeredMaterial(textureSize);
        Material = _checkeredMaterial;

        Center = new Point3D(0, 0, 0);
    }

    public void UpdateVisualScale(float visualScale)
    {
        Radius = 0.01 * visualScale * 1.3;
    }
    
    public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        // The cast holds because CreateCheckeredMaterial always returns a DiffuseMaterial.
        var originalDiffuse = (DiffuseMaterial)_checkeredMaterial;
        var transparentWhite = Color.FromArgb(80, 255, 255, 255); // Semi-transparent white
        var emissive = new EmissiveMaterial(new SolidColorBrush(transparentWhite));

        // Each hover builds a new group that stacks an 80/255-alpha white emissive layer over the
        // unchanged checkered diffuse.
        var materials = new MaterialGroup();
        materials.Children.Add(originalDiffuse);
        materials.Children.Add(emissive);
        
        Material = materials;
    }

    public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        // Restores the same instance that was stored, so repeated hovers never stack overlays.
        Material = _checkeredMaterial;
    }

    // Determine texture size based on visual size
    private static int GetOptimalTextureSize(double radius)
    {
        if (radius < 0.5) return 64;       // Tiny object
        if (radius < 1.0) return 128;      // Small object
        if (radius < 2.0) return 256;      // Medium object
        return 512;                         // Large object
    }
    
    // Create checkered material with configurable size
    private static DiffuseMaterial CreateCheckeredMaterial(int size)
    {
        // Create optimized bitmap
        var bitmap = new WriteableBitmap(
            size, size, 96, 96,
            PixelFormats.Bgra32, null);

        // Generate checker pattern efficiently
        int[] pixels = new int[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Each tile is size/4 pixels, which makes a 4×4 grid. Sizes are at least 64, so
                // the divisor is never zero.
                int q = (x / (size / 4)) % 2;
                int p = (y / (size / 4)) % 2;
                bool isBlackSquare = (q == 0 && p == 0) || (q == 1 && p == 1);
                // The pixels are whole Bgra32 words, fully opaque black or fully opaque white.
                pixels[y * size + x] = isBlackSquare ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF);
            }
        }
        
        // Write all pixels at once
        bitmap.WritePixels(
            new Int32Rect(0, 0, size, size),
            pixels, size * 4, 0);

        // Create and configure brush
        var brush = new ImageBrush(bitmap)
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, 1, 1),
            ViewportUnits = BrushMappingMode.RelativeToBoundingBox,
            Stretch = Stretch.Fill
        };
        
        return new DiffuseMaterial(brush);
    }
}
