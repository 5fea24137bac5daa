/*
 * Renders one pose keypoint as a small sphere with a torus border as its child; a hover circle and
 * a glow ring are added as children the first time they are needed. On hover, brighter materials
 * replace the sphere and border materials after the originals are saved, and on leave the saved
 * ones come back. Selection recolours the sphere through DefaultColor and recolours the hover
 * circle, while a click raises MouseDownTriggered with the keypoint. Cursor changes and the hover
 * circle take effect only when a tool other than None is active.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
// The Material.Icons package puts a root namespace Material that would hide WPF's type.
using Material = System.Windows.Media.Media3D.Material;

public sealed class SkeletonJointVisual3D
    : SphereVisual3D, IVisual3DMouseDownEvent, IVisual3DMouseHoverEvents, IVisual3DDefaultColor,
        IVisual3DTooltip
{
    /// <summary>
    /// Defaults to false, and the recolouring happens in the CLR setter rather than in metadata, so
    /// it runs only when the value is set through IsSelected.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected),
        typeof(bool),
        typeof(SkeletonJointVisual3D),
        new UIPropertyMetadata(false));

    private readonly TorusVisual3D _borderVisual;
    private readonly Halpe26Keypoint _joint;

    /// <summary>
    /// The base size for the sphere and every ring; a visualScale of 2 gives a radius of 0.02.
    /// </summary>
    private double _scaledJointRadius;
    private Color _defaultColor;
    /// <summary>
    /// Read by the DefaultColor setter to decide whether a new colour goes to the live material or
    /// to the saved one.
    /// </summary>
    private bool _isHovered;
    /// <summary>
    /// Filled on mouse enter and restored on mouse leave; these stay null until the first hover.
    /// </summary>
    private Material? _originalMaterial;
    private Material? _originalBorderMaterial;

    /// <summary>
    /// These are created on first use by EnsureHoverCircle and EnsureGlowRing, and remain null
    /// until then.
    /// </summary>
    private TorusVisual3D? _hoverCircleVisual;
    private TorusVisual3D? _glowRing;

    public SkeletonJointVisual3D(Halpe26Keypoint joint, float visualScale)
    {
        _scaledJointRadius = visualScale * 0.01;

        _joint = joint;

        Center = new Point3D(0, 0, 0);
        Radius = _scaledJointRadius;
        _defaultColor = SkeletonUtil.JointNotSelectedCenterColor.Adapt();
        ThetaDiv = 10;
        PhiDiv = 6;

        Material = new DiffuseMaterial(
            new SolidColorBrush(SkeletonUtil.JointNotSelectedCenterColor.Adapt()));

        // The border ring's diameter is 1.8 times the joint radius, but its tube thickness is
        // fixed and does not follow visualScale.
        _borderVisual = new TorusVisual3D
        {
            ThetaDiv = 12, PhiDiv = 6, TubeDiameter = GetBorderThickness(),
            TorusDiameter = _scaledJointRadius * 1.8,
            Material = new DiffuseMaterial(
                new SolidColorBrush(SkeletonUtil.JointBorderColor.Adapt())), Visible = true
        };
        Children.Add(_borderVisual);
    }

    /// <summary>
    ///     Gets the joint name (formatted from ToString)
    /// </summary>
    public string JointName => FormatJointName(_joint);

    /// <summary>
    ///     Gets or sets the default color of the sphere (IVisual3DDefaultColor implementation)
    /// </summary>
    public Color DefaultColor
    {
        get => _defaultColor;
        set
        {
            // An unchanged colour returns early, so no new material is built.
            if (_defaultColor == value)
            {
                return;
            }

            _defaultColor = value;

            // While hovered, the new colour is written into the saved material so mouse leave
            // restores it, and the hover look is rebuilt from the new colour.
            if (_isHovered)
            {
                _originalMaterial = new DiffuseMaterial(new SolidColorBrush(value));
                ApplyHoverEffect();
            }
            else
            {
                Material = new DiffuseMaterial(new SolidColorBrush(value));
            }
        }
    }

    /// <summary>
    ///     Gets or sets whether this joint is currently selected/active
    /// </summary>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set
        {
            // SetValue runs first because UpdateCenterVisual and UpdateCircleVisual read
            // IsSelected back.
            SetValue(IsSelectedProperty, value);
            UpdateCenterVisual();
            // Passing false hides the hover circle if it exists, even while the pointer is still
            // over the joint.
            UpdateCircleVisual(false);
        }
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    /// <summary>
    ///     Gets the tooltip text (typically displayed on hover)
    /// </summary>
    public string TooltipText => JointName;

    /// <summary>
    ///     Gets or sets the event handler for handling mouse down events
    /// </summary>
    public event Action<Halpe26Keypoint>? MouseDownTriggered;

    /// <summary>
    ///     Handles mouse down events
    /// </summary>
    public void OnMouseDown()
    {
        MouseDownTriggered?.Invoke(_joint);
    }

    /// <summary>
    /// A space goes before every uppercase letter except the first, so a name like LeftKnee becomes
    /// "Left Knee" and consecutive capitals are split apart.
    /// </summary>
    internal static string FormatJointName(Halpe26Keypoint joint)
    {
        var name = joint.ToString();
        var result = new System.Text.StringBuilder();

        foreach (var ch in name)
        {
            if (char.IsUpper(ch) && result.Length > 0)
            {
                result.Append(' ');
            }

            result.Append(ch);
        }

        return result.ToString();
    }

    /// <summary>
    ///     Handles mouse enter events
    /// </summary>
    public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        // Both materials are captured before ApplyHoverEffect overwrites them.
        _originalMaterial = Material;
        _originalBorderMaterial = _borderVisual.Material;

        ApplyHoverEffect();

        // The brightening happens for every tool, but the hand cursor and hover circle appear only
        // when a tool is active.
        if (activeTool != MotionCaptureToolsEnum.None)
        {
            viewPortUserControl.Cursor = Cursors.Hand;
            UpdateCircleVisual(true);
            // UpdateModel is called after the hover circle has changed.
            UpdateModel();
        }
    }

    /// <summary>
    ///     Handles mouse leave events
    /// </summary>
    public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
    {
        // Materials are restored whatever tool is active, which matches OnMouseEnter applying the
        // hover look in every case.
        RemoveHoverEffect();

        if (activeTool != MotionCaptureToolsEnum.None)
        {
            viewPortUserControl.Cursor = Cursors.Arrow;
            UpdateCircleVisual(false);
            UpdateModel();
        }
    }

    private void ApplyHoverEffect()
    {
        _isHovered = true;

        // The hover look is built from _defaultColor rather than the saved material, so it follows
        // the latest default colour.
        Material = CreateJointHoverMaterial(_defaultColor);
        _borderVisual.Material = CreateBorderHoverMaterial();

        EnsureGlowRing();
        var borderThickness = GetBorderThickness();
        // The glow ring sits at 2.2 times the radius, between the border at 1.8 and the hover
        // circle at 2.8, with a tube that is 0.6 times the border thickness.
        _glowRing!.TubeDiameter = borderThickness * 0.6;
        _glowRing.TorusDiameter = _scaledJointRadius * 2.2;
        _glowRing.Material = CreateGlowRingMaterial(_defaultColor);
        _glowRing.Visible = true;
    }

    private void RemoveHoverEffect()
    {
        _isHovered = false;

        // The null checks cover a leave that arrives before any enter, in which case the current
        // materials are kept.
        if (_originalMaterial is not null)
        {
            Material = _originalMaterial;
        }

        if (_originalBorderMaterial is not null)
        {
            _borderVisual.Material = _originalBorderMaterial;
        }

        if (_glowRing is not null)
        {
            _glowRing.Visible = false;
        }
    }

    private static MaterialGroup CreateJointHoverMaterial(Color baseColor)
    {
        // A colour brightened by 45 is layered with a faint emissive copy (alpha 60) and a white
        // specular highlight of power 85.
        var brightenedColor = BrightenColor(baseColor, 45);

        return new MaterialGroup
        {
            Children =
            {
                new DiffuseMaterial(new SolidColorBrush(brightenedColor)),
                new EmissiveMaterial(
                    new SolidColorBrush(Color.FromArgb(60, brightenedColor.R, brightenedColor.G,
                        brightenedColor.B))
                ),
                new SpecularMaterial(new SolidColorBrush(Colors.White), 85)
            }
        };
    }

    private static MaterialGroup CreateBorderHoverMaterial()
    {
        var brightenedColor = BrightenColor(SkeletonUtil.JointBorderColor.Adapt(), 60);

        return new MaterialGroup
        {
            Children =
            {
                new DiffuseMaterial(new SolidColorBrush(brightenedColor)),
                new EmissiveMaterial(
                    new SolidColorBrush(Color.FromArgb(50, brightenedColor.R, brightenedColor.G,
                        brightenedColor.B))
                )
            }
        };
    }

    private static MaterialGroup CreateGlowRingMaterial(Color baseColor)
    {
        var glowColor = BrightenColor(baseColor, 80);

        return new MaterialGroup
        {
            Children =
            {
                new DiffuseMaterial(new SolidColorBrush(glowColor)),
                new EmissiveMaterial(
                    new SolidColorBrush(Color.FromArgb(80, glowColor.R, glowColor.G, glowColor.B))
                )
            }
        };
    }

    /// <summary>
    /// Each channel is capped at 255, so 230 plus 45 gives 255 rather than wrapping around to 19.
    /// </summary>
    private static Color BrightenColor(Color color, int amount)
    {
        return Color.FromArgb(
            color.A,
            (byte)Math.Min(255, color.R + amount),
            (byte)Math.Min(255, color.G + amount),
            (byte)Math.Min(255, color.B + amount));
    }

    private double GetBorderThickness()
    {
        // This is about 0.00357, a constant that does not scale with the joint radius.
        var tholdFactor = 0.0125 / 3.5d;

        return tholdFactor;
    }

    private void UpdateCenterVisual()
    {
        var colorRgb = IsSelected
            ? SkeletonUtil.JointSelectedCenterColor
            : SkeletonUtil.JointNotSelectedCenterColor;

        DefaultColor = colorRgb.Adapt();
    }

    private void UpdateCircleVisual(bool isHovered)
    {
        // When not hovering and no circle exists yet, there is nothing to hide, so no circle is
        // created.
        if (!isHovered && _hoverCircleVisual is null)
        {
            return;
        }

        EnsureHoverCircle();

        var circleColorRgb = IsSelected
            ? SkeletonUtil.JointSelectedHoverCircleColor
            : SkeletonUtil.JointNotSelectedHoverCircleColor;

        // The size is set only when showing the circle; hiding it changes only its material and
        // visibility.
        if (isHovered)
        {
            var borderThickness = GetBorderThickness();
            _hoverCircleVisual!.TubeDiameter = borderThickness;
            _hoverCircleVisual.TorusDiameter = _scaledJointRadius * 2.8;
        }

        _hoverCircleVisual!.Material = new DiffuseMaterial(new SolidColorBrush(circleColorRgb.Adapt()));
        _hoverCircleVisual.Visible = isHovered;
    }

    /// <summary>
    /// The circle is created once, hidden, and added as a child; later calls reuse it.
    /// </summary>
    private void EnsureHoverCircle()
    {
        if (_hoverCircleVisual is not null)
        {
            return;
        }

        _hoverCircleVisual = new TorusVisual3D
        {
            ThetaDiv = 12, PhiDiv = 6, TubeDiameter = GetBorderThickness(),
            TorusDiameter = _scaledJointRadius * 2.8,
            Material = new DiffuseMaterial(
                new SolidColorBrush(SkeletonUtil.JointNotSelectedHoverCircleColor.Adapt())),
            Visible = false
        };
        Children.Add(_hoverCircleVisual);
    }

    /// <summary>
    /// The ring is created once, hidden and without a material; ApplyHoverEffect sets its material
    /// before showing it.
    /// </summary>
    private void EnsureGlowRing()
    {
        if (_glowRing is not null)
        {
            return;
        }

        _glowRing = new TorusVisual3D
        {
            ThetaDiv = 12,
            PhiDiv = 6,
            TubeDiameter = GetBorderThickness() * 0.6,
            TorusDiameter = _scaledJointRadius * 2.2,
            Visible = false
        };
        Children.Add(_glowRing);
    }
}
