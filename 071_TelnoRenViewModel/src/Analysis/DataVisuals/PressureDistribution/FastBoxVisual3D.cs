using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Geometry;
using HelixToolkit.Wpf;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Point3D = System.Windows.Media.Media3D.Point3D;
using UserControl = System.Windows.Controls.UserControl;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

/// <summary>
/// High-performance 3D box visual with tooltip and mouse interaction support.
/// </summary>
public class FastBoxVisual3D : ModelVisual3D, IDisposable, IVisual3DTooltip,
    IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
    #region Dependency Properties

    /// <summary>
    /// Each size and position property only rescales or moves one shared unit-cube mesh, so
    /// changing them never rebuilds geometry.
    /// </summary>
    public static readonly DependencyProperty LengthProperty =
        For<FastBoxVisual3D>.Register(v => v.Length, 1.0, (v, _) => v.OnLengthChanged());

    public static readonly DependencyProperty WidthProperty =
        For<FastBoxVisual3D>.Register(v => v.Width, 1.0, (v, _) => v.OnWidthChanged());

    public static readonly DependencyProperty HeightProperty =
        For<FastBoxVisual3D>.Register(v => v.Height, 1.0, (v, _) => v.OnHeightChanged());

    public static readonly DependencyProperty CenterProperty =
        For<FastBoxVisual3D>.Register(v => v.Center, new Point3D(0, 0, 0), (v, _) => v.OnCenterChanged());

    public static readonly DependencyProperty MaterialProperty =
        For<FastBoxVisual3D>.Register(v => v.Material, null, (v, _) => v.OnMaterialChanged());

    public static readonly DependencyProperty BackMaterialProperty =
        For<FastBoxVisual3D>.Register(v => v.BackMaterial, null, (v, _) => v.OnBackMaterialChanged());

    #endregion

    #region Properties

    /// <summary>
    /// Length along X axis.
    /// </summary>
    public double Length
    {
        get => (double)GetValue(LengthProperty);
        set => SetValue(LengthProperty, value);
    }

    /// <summary>
    /// Width along Y axis.
    /// </summary>
    public double Width
    {
        get => (double)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    /// <summary>
    /// Height along Z axis.
    /// </summary>
    public double Height
    {
        get => (double)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    /// <summary>
    /// Center position of the box.
    /// </summary>
    public Point3D Center
    {
        get => (Point3D)GetValue(CenterProperty);
        set => SetValue(CenterProperty, value);
    }

    /// <summary>
    /// Front material.
    /// </summary>
    public Material? Material
    {
        get => (Material)GetValue(MaterialProperty);
        set => SetValue(MaterialProperty, value);
    }

    /// <summary>
    /// Back material (defaults to Material if null).
    /// </summary>
    public Material? BackMaterial
    {
        get => (Material)GetValue(BackMaterialProperty);
        set => SetValue(BackMaterialProperty, value);
    }

    /// <summary>
    /// The single rendered model. Hover swaps its materials directly without touching the Material
    /// property, so the dependency properties still hold the non-hover values.
    /// </summary>
    private GeometryModel3D BoxModel { get; }

    #endregion

    #region IVisual3DTooltip

    private string? _tooltipLabel;
    private double _percentageValue;

    public string? TooltipLabel
    {
        get => _tooltipLabel;
        set => _tooltipLabel = value;
    }

    public double PercentageValue
    {
        get => _percentageValue;
        set => _percentageValue = value;
    }

    /// <summary>
    /// The percentage is rounded to whole numbers, e.g. 42.6 with label "Left" gives "Left: 43%",
    /// and 42.6 with no label gives "43%".
    /// </summary>
    public string TooltipText
    {
        get
        {
            if (string.IsNullOrEmpty(_tooltipLabel))
            {
                return $"{_percentageValue:F0}%";
            }
            return $"{_tooltipLabel}: {_percentageValue:F0}%";
        }
    }

    #endregion

    #region IVisual3DDefaultColor

    /// <summary>
    /// Used as the base hover colour only when Material is not a DiffuseMaterial with a
    /// SolidColorBrush.
    /// </summary>
    private Color _defaultColor = Colors.Gray;

    public Color DefaultColor
    {
        get => _defaultColor;
        set => _defaultColor = value;
    }

    #endregion

    #region IVisual3DMouseHoverEvents

    private bool _isHovered;
    private Material? _originalMaterial;

    /// <summary>
    /// The _isHovered guard makes repeated enter calls harmless; without it a second call would
    /// store the highlight as the original material.
    /// </summary>
    public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        if (_isHovered)
        {
            return;
        }

        _isHovered = true;

        // Store original material
        _originalMaterial = Material;

        // Create highlight material (brighter version of current color)
        var highlightMaterial = CreateHoverMaterial();
        BoxModel.Material = highlightMaterial;
        BoxModel.BackMaterial = highlightMaterial;
    }

    public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        if (!_isHovered)
        {
            return;
        }

        _isHovered = false;

        // Put back the current Material/BackMaterial (they may have changed while hovered)
        if (_originalMaterial != null)
        {
            UpdateMaterial();
        }

        _originalMaterial = null;
    }

    /// <summary>
    /// Each channel is raised by 60 and capped at 255, e.g. (200,100,30) becomes (255,160,90).
    /// Alpha is kept, and the emissive layer uses alpha 80 so the box glows without going fully
    /// bright.
    /// </summary>
    private MaterialGroup CreateHoverMaterial()
    {
        // Get current color from material
        var currentColor = _defaultColor;
        if (Material is DiffuseMaterial diffuseMat &&
            diffuseMat.Brush is SolidColorBrush brush)
        {
            currentColor = brush.Color;
        }

        // Create brighter version for hover
        var hoverColor = Color.FromArgb(
            currentColor.A,
            (byte)Math.Min(255, currentColor.R + 60),
            (byte)Math.Min(255, currentColor.G + 60),
            (byte)Math.Min(255, currentColor.B + 60));

        var hoverBrush = new SolidColorBrush(hoverColor);
        // A frozen brush is read-only and can be shared without change notifications.
        hoverBrush.Freeze();

        // Create material group with diffuse + emissive for glow effect
        var materialGroup = new MaterialGroup();
        materialGroup.Children.Add(new DiffuseMaterial(hoverBrush));
        materialGroup.Children.Add(new EmissiveMaterial(
            new SolidColorBrush(Color.FromArgb(80, hoverColor.R, hoverColor.G, hoverColor.B))));

        return materialGroup;
    }

    #endregion

    #region Fields

    private readonly Transform3DGroup _transformGroup;
    private readonly ScaleTransform3D _scaleTransform;
    private readonly TranslateTransform3D _translateTransform;
    private bool _isDisposed;
    private bool _isEditing;
    private bool _transformChanged;
    private bool _materialChanged;

    #endregion

    #region Constructor

    public FastBoxVisual3D()
    {
        // Create box model
        BoxModel = new GeometryModel3D();

        // Create reusable transform objects
        _transformGroup = new Transform3DGroup();
        // Scale must come before translate in the group so Center stays the box's geometric
        // center. The other order would scale the offset too.
        _scaleTransform = new ScaleTransform3D(1, 1, 1);
        _translateTransform = new TranslateTransform3D(0, 0, 0);

        _transformGroup.Children.Add(_scaleTransform);
        _transformGroup.Children.Add(_translateTransform);

        // Wire up transform
        BoxModel.Transform = _transformGroup;

        // Wrap in Model3DGroup for Content
        var modelGroup = new Model3DGroup();
        modelGroup.Children.Add(BoxModel);
        Content = modelGroup;

        // Create initial geometry
        CreateGeometry();

        // Set initial transform and materials
        UpdateTransform();
        UpdateMaterial();
    }

    #endregion

    #region Property Change Handlers

    /// <summary>
    /// While a batch edit is open, each change only sets a flag, so several property sets lead to
    /// one transform update at EndEdit.
    /// </summary>
    private void OnLengthChanged()
    {
        if (_isEditing)
        {
            _transformChanged = true;
            return;
        }
        UpdateTransform();
    }

    private void OnWidthChanged()
    {
        if (_isEditing)
        {
            _transformChanged = true;
            return;
        }
        UpdateTransform();
    }

    private void OnHeightChanged()
    {
        if (_isEditing)
        {
            _transformChanged = true;
            return;
        }
        UpdateTransform();
    }

    private void OnCenterChanged()
    {
        if (_isEditing)
        {
            _transformChanged = true;
            return;
        }
        UpdateTransform();
    }

    private void OnMaterialChanged()
    {
        if (_isEditing)
        {
            _materialChanged = true;
            return;
        }
        UpdateMaterial();
    }

    private void OnBackMaterialChanged()
    {
        if (_isEditing)
        {
            _materialChanged = true;
            return;
        }
        UpdateMaterial();
    }

    /// <summary>
    /// Begin batch edit mode. Changes are deferred until EndEdit() is called.
    /// </summary>
    public void BeginEdit()
    {
        _isEditing = true;
        _transformChanged = false;
        _materialChanged = false;
    }

    /// <summary>
    /// End batch edit mode and apply all pending changes.
    /// </summary>
    public void EndEdit()
    {
        _isEditing = false;
        if (_transformChanged)
        {
            UpdateTransform();
        }
        if (_materialChanged)
        {
            UpdateMaterial();
        }
    }

    #endregion

    #region Geometry and Material Methods

    /// <summary>
    /// The mesh is a unit cube centered on the origin, so ScaleX/Y/Z equal Length/Width/Height and
    /// the translation equals Center.
    /// </summary>
    private void CreateGeometry()
    {
        // Create unit cube mesh (centered at origin)
        var meshBuilder = new MeshBuilder(true, true, false);

        // Add box centered at origin with unit dimensions
        // The transform will handle sizing and positioning
        meshBuilder.AddBox(new Point3D(0, 0, 0).ToVector3(), 1f, 1f, 1f);

        BoxModel.Geometry = meshBuilder.ToMesh().ToWndMeshGeometry3D(false);
    }

    private void UpdateMaterial()
    {
        BoxModel.Material = Material;
        BoxModel.BackMaterial = BackMaterial ?? Material;
    }

    /// <summary>
    /// Updates the transform group to scale and position the box
    /// </summary>
    private void UpdateTransform()
    {
        // Validate values per project convention (finite + magnitude < 1e6)
        if (!IsValidValue(Length) || !IsValidValue(Width) || !IsValidValue(Height) || !IsValidPosition(Center))
        {
            _scaleTransform.ScaleX = 0;
            _scaleTransform.ScaleY = 0;
            _scaleTransform.ScaleZ = 0;
            return;
        }

        // Update scale (reusing transform objects)
        _scaleTransform.ScaleX = Length;
        _scaleTransform.ScaleY = Width;
        _scaleTransform.ScaleZ = Height;

        // Update translate (reusing transform objects, position is geometric center)
        _translateTransform.OffsetX = Center.X;
        _translateTransform.OffsetY = Center.Y;
        _translateTransform.OffsetZ = Center.Z;
    }

    private static bool IsValidValue(double value) =>
        !double.IsInfinity(value) && !double.IsNaN(value) && value > 0 && value < 1e6;

    private static bool IsValidPosition(Point3D point) =>
        !double.IsInfinity(point.X) && !double.IsNaN(point.X) &&
        !double.IsInfinity(point.Y) && !double.IsNaN(point.Y) &&
        !double.IsInfinity(point.Z) && !double.IsNaN(point.Z) &&
        Math.Abs(point.X) < 1e6 && Math.Abs(point.Y) < 1e6 && Math.Abs(point.Z) < 1e6;


    #endregion

    #region IDisposable

    /// <summary>
    /// Dispose of resources.
    /// </summary>
    /// <remarks>
    /// WPF visuals have thread affinity - Dispose() is marshaled to UI thread if needed.
    /// </remarks>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _isDisposed is set even when cleanup is only queued, so a second Dispose never queues
    /// cleanup twice.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            // Marshal to UI thread if needed (WPF thread affinity)
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    CleanUpUiResources();
                }
                else
                {
                    // Cleanup runs later on the owning thread, so the visual stays intact until
                    // that dispatcher processes it.
                    Dispatcher.BeginInvoke(new Action(CleanUpUiResources));
                }
            }
            catch (ObjectDisposedException)
            {
                // Visual was removed from its dispatcher before Dispose ran.
            }
        }

        _isDisposed = true;
    }

    private void CleanUpUiResources()
    {
        // Clean up transform group
        _transformGroup.Children.Clear();

        // Clean up geometry
        if (BoxModel.Geometry != null)
        {
            BoxModel.Geometry = null;
        }

        // Clear materials
        BoxModel.Material = null;
        BoxModel.BackMaterial = null;

        // Clear content
        Content = null;
    }

    #endregion
}
