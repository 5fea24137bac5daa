/*
 * Draws one skeleton bone as a line between a parent and a child Halpe26 keypoint. It provides
 * tooltip text built from the spaced joint names and a hover highlight. On mouse enter it saves
 * the current material and applies a brightened diffuse and emissive layer; on mouse leave it
 * restores the saved material. SetPositions replaces the endpoints, and the thickness is always
 * 1.5 times the given scale.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Text;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals
{
    // The Material.Icons package (through 109) puts a root namespace Material that would hide WPF's type.
    using Material = System.Windows.Media.Media3D.Material;

    public sealed class SkeletonBoneVisual3D
        : LinesVisual3D, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
    {
        public Halpe26Keypoint Parent { get; }
        public Halpe26Keypoint Child => _child;

        private readonly Halpe26Keypoint _child;
        private Color _defaultColor;

        // Store original material for restoring on leave
        private Material _originalMaterial;

        public string TooltipText
        {
            get
            {
                return FormatJointName(Parent) + " – " + FormatJointName(_child);
            }
        }

        /// <summary>
        /// The setter also sets the line Color. The hover highlight is derived from this value.
        /// </summary>
        public Color DefaultColor
        {
            get => _defaultColor;
            set
            {
                _defaultColor = value;
                Color = value;
            }
        }

        /// <summary>
        /// The bone is 1.5 times aspectRatio thick (2 gives 3) and starts at 60% opacity. Two
        /// placeholder points at the origin exist until SetPositions is called.
        /// </summary>
        public SkeletonBoneVisual3D(
            Halpe26Keypoint parent,
            Halpe26Keypoint child,
            float aspectRatio)
        {
            Parent = parent;
            _child = child;
            Thickness = aspectRatio * 1.5;

            _defaultColor = SkeletonUtil.SkeletonColor.Adapt();
            Model.Material = new DiffuseMaterial(
                new SolidColorBrush(_defaultColor)
                { Opacity = 0.6 });

            Points = new Point3DCollection { new(), new() };
        }

        /// <summary>
        /// Assigns a new collection each time instead of modifying the existing one.
        /// </summary>
        public void SetPositions(Point3D origin, Point3D parentPoint)
        {
            Points = new Point3DCollection { origin, parentPoint };
        }

        public void UpdateVisualScale(float visualScale)
        {
            Thickness = visualScale * 1.5;
        }

        public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
        {
            // Saves the material in use at that moment so OnMouseLeave can restore it.
            _originalMaterial = Model.Material;

            var hoverColor = BrightenColor(_defaultColor, 60); // brighten by 60

            var hoverMaterial = new MaterialGroup(); // layered: diffuse + emissive
            hoverMaterial.Children.Add(new DiffuseMaterial(new SolidColorBrush(hoverColor)));
            // An alpha of 60 out of 255 adds a faint glow over the diffuse layer.
            hoverMaterial.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color.FromArgb(60, hoverColor.R, hoverColor.G, hoverColor.B))));

            Model.Material = hoverMaterial;
            // BackMaterial is also set, so the highlight shows from both sides of the line
            // geometry.
            Model.BackMaterial = hoverMaterial;
        }

        public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
        {
            // A leave that arrives with nothing saved leaves the material unchanged.
            if (_originalMaterial != null)
            {
                Model.Material = _originalMaterial;
                Model.BackMaterial = _originalMaterial;
            }
        }

        /// <summary>
        /// Each channel is raised and capped at 255, and alpha is forced to 255. For example, (200,
        /// 100, 250) plus 60 gives (255, 160, 255).
        /// </summary>
        private static Color BrightenColor(Color color, int amount)
        {
            return Color.FromArgb(
                255,
                (byte)Math.Min(255, color.R + amount),
                (byte)Math.Min(255, color.G + amount),
                (byte)Math.Min(255, color.B + amount)
            );
        }
        
        private static string FormatJointName(Halpe26Keypoint joint)
        {
            // Insert spaces before uppercase letters for readability
            string name = joint.ToString();
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                // Adds a space before every uppercase letter except the first, so "AbCd" becomes
                // "Ab Cd" and "ABc" becomes "A Bc".
                if (char.IsUpper(c) && sb.Length > 0)
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
