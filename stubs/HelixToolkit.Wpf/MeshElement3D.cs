// Stand-in for HelixToolkit.Wpf: base of the mesh shapes (sphere, torus, tube, arrow). A shape rebuilds its
// GeometryModel3D from Tessellate whenever one of its properties changes; while Visible is false it has no geometry.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public abstract class MeshElement3D : ModelVisual3D
{
    public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
        nameof(Material), typeof(Material), typeof(MeshElement3D),
        new UIPropertyMetadata(new DiffuseMaterial(Brushes.Blue), MaterialChanged));

    public static readonly DependencyProperty BackMaterialProperty = DependencyProperty.Register(
        nameof(BackMaterial), typeof(Material), typeof(MeshElement3D), new UIPropertyMetadata(null, MaterialChanged));

    public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
        nameof(Visible), typeof(bool), typeof(MeshElement3D), new UIPropertyMetadata(true, GeometryChanged));

    protected MeshElement3D()
    {
        Model = new GeometryModel3D { Material = Material, BackMaterial = BackMaterial };
        Content = Model;
        UpdateModel();
    }

    /// <summary>The model holding the shape's mesh and materials.</summary>
    public GeometryModel3D Model { get; }

    public Material Material
    {
        get => (Material)GetValue(MaterialProperty);
        set => SetValue(MaterialProperty, value);
    }

    public Material BackMaterial
    {
        get => (Material)GetValue(BackMaterialProperty);
        set => SetValue(BackMaterialProperty, value);
    }

    public bool Visible
    {
        get => (bool)GetValue(VisibleProperty);
        set => SetValue(VisibleProperty, value);
    }

    /// <summary>The mesh of the shape for the current property values (null for none).</summary>
    protected abstract MeshGeometry3D Tessellate();

    /// <summary>Rebuilds the mesh.</summary>
    protected void UpdateModel()
    {
        if (Model != null)
        {
            Model.Geometry = Visible ? Tessellate() : null;
        }
    }

    /// <summary>Property-changed callback for the properties that change the mesh.</summary>
    protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((MeshElement3D)d).UpdateModel();
    }

    private static void MaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var element = (MeshElement3D)d;
        if (element.Model != null)
        {
            element.Model.Material = element.Material;
            element.Model.BackMaterial = element.BackMaterial;
        }
    }
}
