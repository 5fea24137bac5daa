/*
 * Draws a box as a shared unit-cube mesh that a scale transform sizes and a translate transform
 * moves, so changing dimensions or position only edits transform values and never rebuilds
 * geometry. Each dependency property change either applies at once or, between BeginEdit and
 * EndEdit, only sets a dirty flag that EndEdit acts on. Hover swaps in a brightened material on
 * the inner model without touching the public Material property, and leaving restores it from the
 * current properties. Tooltip text combines an optional label with a whole-number percentage, and
 * disposal clears the model on the dispatcher thread when called from another thread.
 */
using HelixToolkit.Geometry;
using HelixToolkit.Wpf;
using MelraLin.WPF.Helpers;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution
{
    public class FastBoxVisual3D : ModelVisual3D, IDisposable, IVisual3DTooltip, IVisual3DMouseHoverEvents, IVisual3DDefaultColor
    {
        /// <summary>
        /// Optional prefix for TooltipText; a null or empty value leaves only the percentage.
        /// </summary>
        private string _tooltipLabel;
        private double _percentageValue;
        /// <summary>
        /// Fallback base color for the hover highlight when Material is not a solid-color
        /// DiffuseMaterial.
        /// </summary>
        private System.Windows.Media.Color _defaultColor = Colors.Gray;
        /// <summary>
        /// Set on mouse enter and cleared on leave; OnMouseLeave restores materials only if this is
        /// non-null.
        /// </summary>
        private Material _originalMaterial;
        /// <summary>
        /// Guards against repeated enter or leave calls, so a second OnMouseEnter cannot overwrite
        /// the stored material.
        /// </summary>
        private bool _isHovered;

        /// <summary>
        /// Length, Width and Height become the X, Y and Z scale factors of the unit cube, so the
        /// default of 1.0 gives a 1x1x1 box.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = For<FastBoxVisual3D>.Register(
            v => v.Length, 1.0,
            (v, args) => v.OnLengthChanged());

        public static readonly DependencyProperty WidthProperty = For<FastBoxVisual3D>.Register(
            v => v.Width, 1.0,
            (v, args) => v.OnWidthChanged());

        public static readonly DependencyProperty HeightProperty = For<FastBoxVisual3D>.Register(
            v => v.Height, 1.0,
            (v, args) => v.OnHeightChanged());

        /// <summary>
        /// Center is the translate offset applied after scaling, so it is the box's center in the
        /// parent space.
        /// </summary>
        public static readonly DependencyProperty CenterProperty = For<FastBoxVisual3D>.Register(
            v => v.Center, new System.Windows.Media.Media3D.Point3D(0, 0, 0),
            (v, args) => v.OnCenterChanged());

        public static readonly DependencyProperty MaterialProperty = For<FastBoxVisual3D>.Register(
            v => v.Material, null,
            (v, args) => v.OnMaterialChanged());

        public static readonly DependencyProperty BackMaterialProperty = For<FastBoxVisual3D>.Register(
            v => v.BackMaterial, null,
            (v, args) => v.OnBackMaterialChanged());

        #region Properties
        public double Length
        {
            get => (double)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public System.Windows.Media.Media3D.Point3D Center
        {
            get => (System.Windows.Media.Media3D.Point3D)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public Material? Material
        {
            get => (Material)GetValue(MaterialProperty);
            set => SetValue(MaterialProperty, value);
        }

        public Material? BackMaterial
        {
            get => (Material)GetValue(BackMaterialProperty);
            set => SetValue(BackMaterialProperty, value);
        }
        #endregion

        // Core components
        private GeometryModel3D BoxModel { get; }
        /// <summary>
        /// These three transforms are created once and only have their values changed afterwards.
        /// </summary>
        private Transform3DGroup _transformGroup;
        private ScaleTransform3D _scaleTransform;
        private TranslateTransform3D _translateTransform;

        // Disposal tracking
        private bool _isDisposed = false;

        // Editing state
        private bool _isEditing = false;
        /// <summary>
        /// Dirty flags that are only read by EndEdit; BeginEdit resets them so changes from before
        /// the edit are not counted.
        /// </summary>
        private bool _transformChanged = false;
        private bool _materialChanged = false;

        public FastBoxVisual3D()
        {
            BoxModel = new GeometryModel3D();

            // Pre-allocate and cache transforms for performance
            _transformGroup = new Transform3DGroup();
            _scaleTransform = new ScaleTransform3D(1, 1, 1);
            _translateTransform = new TranslateTransform3D(0, 0, 0);

            // Transform stored in BoxModel still applies to the box geometry
            _transformGroup.Children.Add(_scaleTransform);
            // Children are applied in order, so the cube is scaled about the origin first and then
            // moved; with Length 2 and Center.X 5 the box spans X from 4 to 6.
            _transformGroup.Children.Add(_translateTransform);
            BoxModel.Transform = _transformGroup;

            Model3DGroup rootContent = new Model3DGroup();
            rootContent.Children.Add(BoxModel);
            // Content must hold the group for the box to be rendered; Dispose sets it back to
            // null.
            Content = rootContent;

            // Pre-create geometry mesh (only once for caching)
            CreateGeometry();

            // Initial transform and material settings
            UpdateTransform();
            // Material defaults to null, so the box has no material until one is assigned.
            UpdateMaterial();
        }

        private void OnLengthChanged()
        {
            // The four geometry handlers share one pattern: while editing they only mark the
            // transform dirty, otherwise they apply it at once.
            if (_isEditing)
                _transformChanged = true;
            else
                UpdateTransform();
        }

        private void OnWidthChanged()
        {
            if (_isEditing)
                _transformChanged = true;
            else
                UpdateTransform();
        }

        private void OnHeightChanged()
        {
            if (_isEditing)
                _transformChanged = true;
            else
                UpdateTransform();
        }

        private void OnCenterChanged()
        {
            if (_isEditing)
                _transformChanged = true;
            else
                UpdateTransform();
        }

        /// <summary>
        /// Material and BackMaterial share one flag because UpdateMaterial always sets both faces
        /// together.
        /// </summary>
        private void OnMaterialChanged()
        {
            if (_isEditing)
                _materialChanged = true;
            else
                UpdateMaterial();
        }

        private void OnBackMaterialChanged()
        {
            if (_isEditing)
                _materialChanged = true;
            else
                UpdateMaterial();
        }

        /// <summary>
        /// Begin editing mode - batches property changes
        /// </summary>
        public void BeginEdit()
        {
            // Calls do not nest: a second BeginEdit resets the flags, and the first EndEdit ends
            // the batch.
            _isEditing = true;
            _transformChanged = false;
            _materialChanged = false;
        }

        /// <summary>
        /// End editing mode - apply batched changes
        /// </summary>
        public void EndEdit()
        {
            _isEditing = false;

            // Each pending update runs once, however many properties changed during the edit.
            if (_transformChanged)
                UpdateTransform();

            if (_materialChanged)
                UpdateMaterial();
        }

        private void CreateGeometry()
        {
            // Create a unit cube geometry (1x1x1) centered at origin
            var builder = new MeshBuilder(true, true, false);

            var center = new System.Windows.Media.Media3D.Point3D(0, 0, 0);
            // A 1x1x1 cube centered at the origin, so the scale factors equal the final edge
            // lengths.
            builder.AddBox(center.ToVector3(), 1, 1, 1);

            BoxModel.Geometry = builder.ToMesh().ToWndMeshGeometry3D(false);
        }

        private void UpdateMaterial()
        {
            BoxModel.Material = Material;
            // A null BackMaterial falls back to the front material so both faces look the same.
            BoxModel.BackMaterial = BackMaterial ?? Material;
        }

        private void UpdateTransform()
        {
            // Validate values to prevent extreme values that cause rendering problems
            if (!IsValidValue(Length) || !IsValidValue(Width) || !IsValidValue(Height) || !IsValidPosition(Center))
            {
                // Set transform to zero scale for invalid values to hide the box
                _scaleTransform.ScaleX = 0;
                // Zero scale collapses the box to a point, which hides it, while the translate
                // offsets keep their last valid values; the next call with valid values restores
                // the scale.
                _scaleTransform.ScaleY = 0;
                _scaleTransform.ScaleZ = 0;
                return;
            }

            // Update transform values directly - much faster than recreating
            _scaleTransform.ScaleX = Length;
            _scaleTransform.ScaleY = Width;
            _scaleTransform.ScaleZ = Height;
            // Values are read from the dependency properties at call time, so in batched mode the
            // latest values win.
            _translateTransform.OffsetX = Center.X;
            _translateTransform.OffsetY = Center.Y;
            _translateTransform.OffsetZ = Center.Z;
        }
        private static bool IsValidValue(double value)
        {
            // Sizes must be finite and strictly between 0 and 1,000,000; for example, a Height of
            // 0 or a NaN Width hides the box.
            return !double.IsInfinity(value) && !double.IsNaN(value) &&
                   value > 0 && value < 1000000; // Reasonable bounds
        }

        private static bool IsValidPosition(System.Windows.Media.Media3D.Point3D point)
        {
            // Positions may be negative, but each coordinate must be finite with an absolute value
            // below 1,000,000.
            return !double.IsInfinity(point.X) && !double.IsNaN(point.X) &&
                   !double.IsInfinity(point.Y) && !double.IsNaN(point.Y) &&
                   !double.IsInfinity(point.Z) && !double.IsNaN(point.Z) &&
                   Math.Abs(point.X) < 1000000 && Math.Abs(point.Y) < 1000000 && Math.Abs(point.Z) < 1000000;
        }

        #region IVisual3DTooltip Implementation
        public string TooltipLabel
        {
            get => _tooltipLabel;
            set => _tooltipLabel = value;
        }

        public double PercentageValue
        {
            get => _percentageValue;
            set => _percentageValue = value;
        }

        public string TooltipText
        {
            get
            {
                // F0 rounds to a whole number, so 42.6 with label "Left" gives "Left: 43%", and
                // with no label gives "43%".
                if (string.IsNullOrEmpty(_tooltipLabel))
                    return $"{_percentageValue:F0}%";
                else
                    return $"{_tooltipLabel}: {_percentageValue:F0}%";
            }
        }
        #endregion

        #region IVisual3DDefaultColor Implementation
        public System.Windows.Media.Color DefaultColor
        {
            get => _defaultColor;
            set => _defaultColor = value;
        }
        #endregion

        #region IVisual3DMouseHoverEvents Implementation
        public void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
        {
            if (_isHovered)
                return;

            _isHovered = true;

            // Store the original material
            _originalMaterial = Material;

            // Create hover material
            var hoverMaterial = CreateHoverMaterial();

            // Apply hover material to the BoxModel
            BoxModel.Material = hoverMaterial;
            // Only the inner model changes, so the Material dependency property keeps its value
            // and OnMaterialChanged does not fire.
            BoxModel.BackMaterial = hoverMaterial;
        }

        public void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool)
        {
            if (!_isHovered)
                return;

            _isHovered = false;

            // Restore the current (non-hover) material
            if (_originalMaterial != null)
            {
                // Restores from the current properties rather than from _originalMaterial, so a
                // Material assigned during hover is what shows afterwards.
                BoxModel.Material = Material;
                BoxModel.BackMaterial = BackMaterial ?? Material;
            }

            _originalMaterial = null;
        }

        private MaterialGroup CreateHoverMaterial()
        {
            // Get the base color from the current material or use the default
            System.Windows.Media.Color baseColor = _defaultColor;

            // Try to extract color from current material if possible
            if (Material is DiffuseMaterial diffuseMaterial &&
                diffuseMaterial.Brush is System.Windows.Media.SolidColorBrush solidBrush)
            {
                // Only a DiffuseMaterial with a SolidColorBrush supplies a color; groups,
                // gradients or a null Material use _defaultColor.
                baseColor = solidBrush.Color;
            }

            // Create a brighter version for hover
            var hoverColor = System.Windows.Media.Color.FromArgb(
                baseColor.A,
                (byte)Math.Min(255, baseColor.R + 60),
                (byte)Math.Min(255, baseColor.G + 60),
                (byte)Math.Min(255, baseColor.B + 60)
            );

            var hoverBrush = new System.Windows.Media.SolidColorBrush(hoverColor);
            hoverBrush.Freeze();

            var hoverMaterial = new MaterialGroup();
            hoverMaterial.Children.Add(new DiffuseMaterial(hoverBrush));
            // The emissive layer uses the same color at alpha 80, so the box glows slightly no
            // matter how it is lit.
            hoverMaterial.Children.Add(new EmissiveMaterial(new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(80, hoverColor.R, hoverColor.G, hoverColor.B))));

            return hoverMaterial;
        }
        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Dispose(true) releases the model; SuppressFinalize keeps the GC from finalizing the
            // object as well.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                var dispatcher = Application.Current?.Dispatcher;
                // WPF 3D objects belong to the thread that created them, so cleanup is marshalled
                // to the application dispatcher when the caller is on another thread.
                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    try
                    {
                        dispatcher.Invoke(() =>
                        {
                            // Checked again inside the invoked delegate because it runs later on
                            // the UI thread.
                            if (!_isDisposed)
                            {
                                // Clearing the group detaches the scale and translate transforms;
                                // later UpdateTransform calls still set their values, but nothing
                                // renders because Content is null.
                                _transformGroup.Children.Clear();

                                if (BoxModel.Geometry != null)
                                    BoxModel.Geometry = null;

                                BoxModel.Material = null;
                                BoxModel.BackMaterial = null;
                                Content = null;
                            }
                        });
                    }
                    catch (ThreadAbortException) { }
                    catch (ObjectDisposedException) { }
                }
                else
                {
                    try
                    {
                        _transformGroup.Children.Clear();

                        if (BoxModel.Geometry != null)
                            BoxModel.Geometry = null;

                        BoxModel.Material = null;
                        BoxModel.BackMaterial = null;
                        Content = null;
                    }
                    catch (ObjectDisposedException) { }
                }
            }

            // Set even when disposing is false or an exception was swallowed, so any later call
            // returns at once.
            _isDisposed = true;
        }
        #endregion
    }
}
