/*
 * Draws one skeleton bone between two keypoints as a cylinder from the allocation-free base, with
 * a thickness of 0.006 times the visual scale and the adapted skeleton color. On hover,
 * OnMouseEnter saves the current material and swaps in a brightened diffuse-plus-emissive group,
 * and OnMouseLeave puts the saved one back, so the two are meant to run in enter-then-leave order.
 * The tooltip joins both joint names, split into words at capital letters. UpdateVisualScale later
 * rescales the thickness with the same factor the constructor uses.
 */
namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
///     Extends AllocationFreeBoneVisual3D to visualize a bone in a human-like skeleton.
///     It stores references to parent and child joints, shows a tooltip with their names
///     and highlights itself while hovered.
/// </summary>
public sealed class SkeletonBoneVisual3D(MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint parent, MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint child, float visualScale) :
    AllocationFreeBoneVisual3D(0.006 * visualScale, TelnoRen.ViewModel.Extensions.ColorExtensions.Adapt(MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.SkeletonUtil.SkeletonColor), 0.6),
    TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.IVisual3DTooltip,
    TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IVisual3DMouseHoverEvents,
    TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture.IVisual3DDefaultColor {

    /// <summary>
    /// This is the same 0.006 factor the constructor passes to the base, so UpdateVisualScale gives
    /// the construction thickness for an equal scale.
    /// </summary>
    private const double WorldSpaceBoneThickness = 0.006; // meters

    public MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint Parent { get; } = parent;
    private readonly MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint _child = child;

    public MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint Child => _child;

    #region IVisual3DTooltip Implementation

    public string TooltipText => $"{FormatJointName(Parent)} – {FormatJointName(_child)}";

    #endregion

    #region IVisual3DMouseHoverEvents Implementation

    /// <summary>
    /// This color is only the source for the hover highlight; setting DefaultColor changes the next
    /// highlight but does not repaint the material currently shown.
    /// </summary>
    private System.Windows.Media.Color _defaultColor = TelnoRen.ViewModel.Extensions.ColorExtensions.Adapt(MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.SkeletonUtil.SkeletonColor);
    private System.Windows.Media.Media3D.Material? _originalMaterial;

    public System.Windows.Media.Color DefaultColor {
        get => _defaultColor;
        set => _defaultColor = value;
    }

    public void OnMouseEnter(System.Windows.Controls.UserControl viewPortUserControl, TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.MotionCaptureToolsEnum activeTool) {
        // The current material is captured before it is replaced so that OnMouseLeave can restore
        // it.
        _originalMaterial = this.Model.Material;
        System.Windows.Media.Color highlightColor = BrightenColor(_defaultColor, 60);
        System.Windows.Media.Media3D.MaterialGroup highlightMaterial = new System.Windows.Media.Media3D.MaterialGroup();
        highlightMaterial.Children.Add(new System.Windows.Media.Media3D.DiffuseMaterial(new System.Windows.Media.SolidColorBrush(highlightColor)));
        // The emissive layer reuses the highlight color at alpha 60; emissive light ignores scene
        // lighting, so the bone still brightens on its dark side.
        highlightMaterial.Children.Add(new System.Windows.Media.Media3D.EmissiveMaterial(
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, highlightColor.R, highlightColor.G, highlightColor.B))));
        this.Model.Material = highlightMaterial;
        // Back faces get the same material so the highlight shows from either side of the mesh.
        this.Model.BackMaterial = highlightMaterial;
    }

    public void OnMouseLeave(System.Windows.Controls.UserControl viewPortUserControl, TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture.MotionCaptureToolsEnum activeTool) {
        // If no enter has happened yet, there is nothing saved and the material is left as it is.
        if (_originalMaterial != null) {
            this.Model.Material = _originalMaterial;
            this.Model.BackMaterial = _originalMaterial;
        }
    }

    private static System.Windows.Media.Color BrightenColor(System.Windows.Media.Color color, int amount) {
        // Each channel is raised and capped at 255 and alpha is forced opaque; for example (200,
        // 100, 30) plus 60 gives (255, 160, 90).
        return System.Windows.Media.Color.FromArgb(255,
            (byte) System.Math.Min(255, color.R + amount),
            (byte) System.Math.Min(255, color.G + amount),
            (byte) System.Math.Min(255, color.B + amount));
    }

    #endregion

    /// <summary>Updates the bone cylinder thickness when the visual scale changes.</summary>
    public void UpdateVisualScale(float visualScale) {
        UpdateThickness(WorldSpaceBoneThickness * visualScale);
    }

    #region Utilities

    private static string FormatJointName(MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint joint) {
        string name = joint.ToString();
        var result = new System.Text.StringBuilder();
        foreach (char c in name) {
            // A space goes before every capital except the first character, so LeftShoulder
            // becomes Left Shoulder, and each capital in a run of capitals gets its own space.
            if (char.IsUpper(c) && result.Length > 0) {
                result.Append(' ');
            }

            result.Append(c);
        }

        return result.ToString();
    }

    #endregion
}
