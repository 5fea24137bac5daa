/*
 * Draws one 3D arrow from Point1 to Point2 as a cylinder shaft and a cone head. Both are built
 * once as unit meshes along +Z and then placed by scale, rotation and translation transforms that
 * are changed in place. Changes to Diameter, HeadLength and ThetaDiv rebuild the meshes and the
 * transforms, endpoint changes only re-place the arrow, and material changes only reassign
 * materials. Between BeginEdit and EndEdit the change handlers only set dirty flags, and EndEdit
 * then runs each pending update once. Mouse hover swaps in a lighter diffuse-plus-emissive
 * material and puts the stored one back on leave, and TooltipText reports the arrow's length as a
 * force.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Geometry;
using HelixToolkit.Wpf;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

public sealed class FastArrowVisual3D : ModelVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
{
	/// <summary>
	/// Shaft diameter. The head's width (1.5 times this) and its height (HeadLength times this)
	/// come from it, so a change rebuilds the meshes, and zero or a negative value removes both
	/// meshes.
	/// </summary>
	public static readonly DependencyProperty DiameterProperty =
		For<FastArrowVisual3D>.Register(v => v.Diameter, 1.0, UpdateTransformAndGeometry);

	/// <summary>
	/// Head height as a multiple of Diameter: the defaults give a cone 2.5 units high on a shaft 1
	/// unit across.
	/// </summary>
	public static readonly DependencyProperty HeadLengthProperty =
		For<FastArrowVisual3D>.Register(v => v.HeadLength, 2.5, UpdateTransformAndGeometry);

	/// <summary>
	/// Endpoints only move the existing meshes and never rebuild geometry; the defaults make an
	/// arrow 10 units long along +Z.
	/// </summary>
	public static readonly DependencyProperty Point1Property =
		For<FastArrowVisual3D>.Register(v => v.Point1, new Point3D(0, 0, 0), UpdateTransform);

	public static readonly DependencyProperty Point2Property =
		For<FastArrowVisual3D>.Register(v => v.Point2, new Point3D(0, 0, 10), UpdateTransform);

	/// <summary>
	/// Number of segments around the cylinder and cone; it affects the meshes only, not their
	/// placement.
	/// </summary>
	public static readonly DependencyProperty ThetaDivProperty =
		For<FastArrowVisual3D>.Register(v => v.ThetaDiv, 36, UpdateTransformAndGeometry);

	public static readonly DependencyProperty MaterialProperty =
		For<FastArrowVisual3D>.Register<Material>(v => v.Material, default, UpdateMaterial);

	/// <summary>
	/// When this is null, both parts also use Material for their back faces.
	/// </summary>
	public static readonly DependencyProperty BackMaterialProperty =
		For<FastArrowVisual3D>.Register<Material>(v => v.BackMaterial, default, UpdateMaterial);
	
	/// <summary>
	/// Material captured on mouse enter so OnMouseLeave can restore it; it is reset to null on
	/// leave.
	/// </summary>
	private Material? _originalMaterial;
	private bool _isHovered;
	/// <summary>
	/// The transforms are kept as fields and changed in place by UpdateTransform, so moving the
	/// arrow never rebuilds the model tree.
	/// </summary>
	private readonly ScaleTransform3D _shaftScaleTransform;
	private readonly MatrixTransform3D _shaftRotationTransform;
	private readonly TranslateTransform3D _shaftTranslateTransform;
	private readonly ScaleTransform3D _headScaleTransform;
	private readonly MatrixTransform3D _headRotationTransform;
	private readonly TranslateTransform3D _headTranslateTransform;
	/// <summary>
	/// True between BeginEdit and EndEdit; the three flags that follow record which updates were
	/// put off during that time.
	/// </summary>
	private bool _isEditing;
	private bool _geometryChanged;
	private bool _transformChanged;
	private bool _materialChanged;
	private Color _defaultColor = Colors.Gray;

	/// <summary>
	/// Each part gets its own Transform3DGroup, applied in child order scale, then rotate, then
	/// translate. The final Update calls draw the arrow with the default property values, because
	/// WPF does not call change handlers for defaults.
	/// </summary>
	public FastArrowVisual3D()
	{
		// Create shaft geometry model (cylinder)
		ShaftModel = new GeometryModel3D();
		
		// Create shaft cylinder transforms
		var shaftTransformGroup = new Transform3DGroup();
		_shaftScaleTransform = new ScaleTransform3D(1.0, 1.0, 1.0);
		_shaftRotationTransform = new MatrixTransform3D(Matrix3D.Identity);
		_shaftTranslateTransform = new TranslateTransform3D(0.0, 0.0, 0.0);
		
		// Order: scale -> rotate -> translate
		shaftTransformGroup.Children.Add(_shaftScaleTransform);
		shaftTransformGroup.Children.Add(_shaftRotationTransform);
		shaftTransformGroup.Children.Add(_shaftTranslateTransform);
		ShaftModel.Transform = shaftTransformGroup;

		// Create head geometry model (cone)
		HeadModel = new GeometryModel3D();
		
		// Create head cone transforms
		var headTransformGroup = new Transform3DGroup();
		_headScaleTransform = new ScaleTransform3D(1.0, 1.0, 1.0);
		_headRotationTransform = new MatrixTransform3D(Matrix3D.Identity);
		_headTranslateTransform = new TranslateTransform3D(0.0, 0.0, 0.0);
		
		// Order: scale -> rotate -> translate
		headTransformGroup.Children.Add(_headScaleTransform);
		headTransformGroup.Children.Add(_headRotationTransform);
		headTransformGroup.Children.Add(_headTranslateTransform);
		HeadModel.Transform = headTransformGroup;

		// Create a Model3DGroup to combine shaft and head
		var modelGroup = new Model3DGroup();
		modelGroup.Children.Add(ShaftModel);
		modelGroup.Children.Add(HeadModel);
		Content = modelGroup;

		UpdateGeometry();
		UpdateTransform();
		UpdateMaterial();
	}

	public double Diameter
	{
		get => (double)GetValue(DiameterProperty);
		set => SetValue(DiameterProperty, value);
	}

	public double HeadLength
	{
		get => (double)GetValue(HeadLengthProperty);
		set => SetValue(HeadLengthProperty, value);
	}

	public Point3D Point1
	{
		get => (Point3D)GetValue(Point1Property);
		set => SetValue(Point1Property, value);
	}

	public Point3D Point2
	{
		get => (Point3D)GetValue(Point2Property);
		set => SetValue(Point2Property, value);
	}

	public int ThetaDiv
	{
		get => (int)GetValue(ThetaDivProperty);
		set => SetValue(ThetaDivProperty, value);
	}

	public Material? Material
	{
		get => (Material?)GetValue(MaterialProperty);
		set => SetValue(MaterialProperty, value);
	}

	public Material? BackMaterial
	{
		get => (Material?)GetValue(BackMaterialProperty);
		set => SetValue(BackMaterialProperty, value);
	}

	/// <summary>
	/// Vector from Point1 to Point2, not normalized; its length sets both the drawn size and the
	/// force shown in the tooltip.
	/// </summary>
	public Vector3D Direction => Point2 - Point1;

	/// <summary>
	/// Tooltip description
	/// </summary>
	public string? TooltipDescription { get; set; }

	/// <summary>
	/// Total force magnitude for percentage calculation
	/// </summary>
	public double TotalForceMagnitude { get; set; }

	/// <summary>
	/// Formatted tooltip text with percentage of total force and force magnitude
	/// </summary>
	public string TooltipText
	{
		// The length times 1000 gives the newton figure, so with TotalForceMagnitude 1000 an arrow
		// 0.25 long reads "25% of total force (250 N)". When the total is zero or negative, the
		// percentage is dropped and the label falls back to "Force".
		get
		{
			var forceMagnitude = Direction.Length * 1000;
			if (TotalForceMagnitude > 0)
			{
				var percentage = (forceMagnitude / TotalForceMagnitude) * 100;
				var desc = string.IsNullOrEmpty(TooltipDescription) ? "" : $"{TooltipDescription}: ";
				return $"{desc}{percentage:F0}% of total force ({forceMagnitude:F0} N)";
			}
			
			var label = string.IsNullOrEmpty(TooltipDescription) ? "Force" : TooltipDescription;
			return $"{label}: {forceMagnitude:F0} N";
		}
	}

	private GeometryModel3D ShaftModel { get; }
	private GeometryModel3D HeadModel { get; }

	/// <summary>
	/// Starts a batch and clears the dirty flags, so EndEdit applies only the changes made during
	/// this batch.
	/// </summary>
	public void BeginEdit()
	{
		_isEditing = true;
		_geometryChanged = false;
		_transformChanged = false;
		_materialChanged = false;
	}

	/// <summary>
	/// Editing is cleared first so later property changes apply at once again; pending updates then
	/// run in the order geometry, transform, material.
	/// </summary>
	public void EndEdit()
	{
		_isEditing = false;
		if (_geometryChanged)
		{
			UpdateGeometry();
		}
		if (_transformChanged)
		{
			UpdateTransform();
		}
		if (_materialChanged)
		{
			UpdateMaterial();
		}
	}

	/// <summary>
	/// Handler for the size properties: the head height feeds both the mesh and the shaft length,
	/// so both updates are either put off together or run together.
	/// </summary>
	private static void UpdateTransformAndGeometry<T>(FastArrowVisual3D arrow, DependencyPropertyChangedEventArgs<T> e)
	{
		if (arrow._isEditing)
		{
			arrow._geometryChanged = true;
			arrow._transformChanged = true;
			return;
		}
		arrow.UpdateGeometry();
		arrow.UpdateTransform();
	}

	private static void UpdateTransform<T>(FastArrowVisual3D arrow, DependencyPropertyChangedEventArgs<T> e)
	{
		if (arrow._isEditing)
		{
			arrow._transformChanged = true;
			return;
		}
		arrow.UpdateTransform();
	}

	private static void UpdateMaterial<T>(FastArrowVisual3D arrow, DependencyPropertyChangedEventArgs<T> e)
	{
		if (arrow._isEditing)
		{
			arrow._materialChanged = true;
			return;
		}
		arrow.UpdateMaterial();
	}

	/// <summary>
	/// Overwrites whatever the models currently show, including a hover material, with the current
	/// Material and BackMaterial.
	/// </summary>
	private void UpdateMaterial()
	{
		ShaftModel.Material = Material;
		ShaftModel.BackMaterial = BackMaterial ?? Material;
		HeadModel.Material = Material;
		HeadModel.BackMaterial = BackMaterial ?? Material;
	}

	private void UpdateGeometry()
	{
		// A non-positive diameter clears both meshes instead of building degenerate ones.
		if (Diameter <= 0)
		{
			ShaftModel.Geometry = null;
			HeadModel.Geometry = null;
			return;
		}

		// Example: Diameter 1 and HeadLength 2.5 give a cone 1.5 across and 2.5 high.
		var headDiameter = Diameter * 1.5;
		var headHeight = Diameter * HeadLength;

		// Create shaft cylinder (straight, aligned to Z)
		var shaftMeshBuilder = new MeshBuilder();
		// Cylinder of unit length from z=0 to z=1; UpdateTransform stretches it along Z to the
		// shaft length, so endpoint changes need no new mesh.
		shaftMeshBuilder.AddCylinder(
			new Point3D(0, 0, 0).ToVector3(),
			new Point3D(0, 0, 1).ToVector3(),
			(float)Diameter,
			ThetaDiv);

		// Create head cone (straight, aligned to Z, positioned at end)
		// We'll position it after the shaft in the transform
		var headMeshBuilder = new MeshBuilder();
		// Cone with its base at the origin, a tip radius of 0 and the full head height along +Z,
		// with only the top cap requested. Its real size is built into the mesh, so
		// UpdateTransform scales it by 1.
		headMeshBuilder.AddCone(
			new Point3D(0, 0, 0).ToVector3(),
			new Vector3D(0, 0, 1).ToVector3(),
			(float)headDiameter,
			0,
			(float)headHeight,
			baseCap: false,
			topCap: true,
			ThetaDiv);

		var shaftMesh = shaftMeshBuilder.ToMesh();
		var headMesh = headMeshBuilder.ToMesh();

		ShaftModel.Geometry = shaftMesh.ToWndMeshGeometry3D(freeze: false);
		HeadModel.Geometry = headMesh.ToWndMeshGeometry3D(freeze: false);
	}

	/// <summary>
	/// Places both parts along the line from Point1 to Point2, or hides them by setting every scale
	/// factor to zero. Hiding leaves the meshes untouched, so a later valid update shows the arrow
	/// again.
	/// </summary>
	private void UpdateTransform()
	{
		var direction = Direction;
		var totalLength = direction.Length;
		
		// Hide the arrow for zero-length vectors or invalid positions
		if (totalLength < 0.000001 || !GeometryUtils.IsValidPosition(Point1) || !GeometryUtils.IsValidPosition(Point2))
		{
			_shaftScaleTransform.ScaleX = 0;
			_shaftScaleTransform.ScaleY = 0;
			_shaftScaleTransform.ScaleZ = 0;
			_headScaleTransform.ScaleX = 0;
			_headScaleTransform.ScaleY = 0;
			_headScaleTransform.ScaleZ = 0;
			return;
		}

		direction.Normalize();
		var headHeight = Diameter * HeadLength;
		
		// Hide the arrow when length is very short (< half head length)
		if (totalLength < headHeight * 0.5)
		{
			_shaftScaleTransform.ScaleX = 0;
			_shaftScaleTransform.ScaleY = 0;
			_shaftScaleTransform.ScaleZ = 0;
			_headScaleTransform.ScaleX = 0;
			_headScaleTransform.ScaleY = 0;
			_headScaleTransform.ScaleZ = 0;
			return;
		}

		// Calculate shaft length (total length minus head)
		var shaftLength = Math.Max(0, totalLength - headHeight);
		if (shaftLength <= 0)
		{
			shaftLength = 0;
		}

		// Create rotation matrix
		var rotationMatrix = Matrix3DUtils.CreateRotationMatrix(new Vector3D(0, 0, 1), direction);

		// Apply transforms to shaft cylinder (unit length along Z, stretched to shaft length)
		_shaftScaleTransform.ScaleX = 1.0;
		_shaftScaleTransform.ScaleY = 1.0;
		// Only Z is scaled, because the cylinder was built at its full diameter and at unit
		// length.
		_shaftScaleTransform.ScaleZ = shaftLength;
		_shaftRotationTransform.Matrix = rotationMatrix;
		_shaftTranslateTransform.OffsetX = Point1.X;
		_shaftTranslateTransform.OffsetY = Point1.Y;
		_shaftTranslateTransform.OffsetZ = Point1.Z;
		
		// Apply transforms to head cone (starts at shaft end)
		_headScaleTransform.ScaleX = 1.0;
		_headScaleTransform.ScaleY = 1.0;
		_headScaleTransform.ScaleZ = 1.0;
		// The head's rotation slot holds translate-then-rotate, because Append multiplies on the
		// right. The cone first slides shaftLength along its local Z, then turns, then moves to
		// Point1, which puts its tip at shaftLength plus headHeight along the arrow, that is at
		// Point2 whenever the shaft is longer than zero.
		var translationMatrix = Matrix3D.Identity;
		translationMatrix.OffsetZ = shaftLength;
		var combined = translationMatrix;
		combined.Append(rotationMatrix); // translate then rotate
		_headRotationTransform.Matrix = combined;
		_headTranslateTransform.OffsetX = Point1.X;
		_headTranslateTransform.OffsetY = Point1.Y;
		_headTranslateTransform.OffsetZ = Point1.Z;
	}

	/// <summary>
	/// Default color for this arrow
	/// </summary>
	public Color DefaultColor
	{
		// Fallback for the hover tint when Material is not a DiffuseMaterial with a
		// SolidColorBrush.
		get => _defaultColor;
		set => _defaultColor = value;
	}

	public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
	{
		// The hovered flag makes repeated enters do nothing; hover changes only the models'
		// materials, and the Material property keeps its value.
		if (_isHovered) return;
		
		_isHovered = true;
		// Store original material
		_originalMaterial = Material;
		
		// Create a lighter version of the material for hover
		var hoverMaterial = CreateHoverMaterial();
		ShaftModel.Material = hoverMaterial;
		ShaftModel.BackMaterial = hoverMaterial;
		HeadModel.Material = hoverMaterial;
		HeadModel.BackMaterial = hoverMaterial;
	}

	public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
	{
		if (!_isHovered) return;
		
		_isHovered = false;
		// Restore original material
		if (_originalMaterial != null)
		{
			ShaftModel.Material = _originalMaterial;
			// Back faces go back to BackMaterial when it is set, the same fallback that
			// UpdateMaterial uses.
			ShaftModel.BackMaterial = BackMaterial ?? _originalMaterial;
			HeadModel.Material = _originalMaterial;
			HeadModel.BackMaterial = BackMaterial ?? _originalMaterial;
		}
		_originalMaterial = null;
	}

	/// <summary>
	/// Lightens each channel by 60, clamping with Math.Min before the byte cast, so (200,100,0)
	/// becomes (255,160,60) instead of 260 wrapping to 4. The emissive layer reuses that colour at
	/// alpha 80, so the tint shows whatever the lighting.
	/// </summary>
	private MaterialGroup CreateHoverMaterial()
	{
		// Get original color
		var originalColor = _defaultColor;
		// Only a solid-colour diffuse material supplies a colour; any other material, or null,
		// falls back to DefaultColor.
		if (Material is DiffuseMaterial dm && dm.Brush is SolidColorBrush brush)
		{
			originalColor = brush.Color;
		}
		
		// Create lighter color (lighten by 60)
		var hoverColor = Color.FromArgb(
			originalColor.A,
			(byte)Math.Min(255, originalColor.R + 60),
			(byte)Math.Min(255, originalColor.G + 60),
			(byte)Math.Min(255, originalColor.B + 60));
		
		var hoverBrush = new SolidColorBrush(hoverColor);
		hoverBrush.Freeze();
		
		var diffuse = new DiffuseMaterial(hoverBrush);
		var emissive = new EmissiveMaterial(new SolidColorBrush(Color.FromArgb(80, hoverColor.R, hoverColor.G, hoverColor.B)));
		
		var group = new MaterialGroup();
		group.Children.Add(diffuse);
		group.Children.Add(emissive);
		
		return group;
	}
}
