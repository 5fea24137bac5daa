/*
 * Shows a view model's 3D objects in an orthographic Helix viewport and sends mouse hover and
 * click hits on those objects to the interfaces they implement. A data-context change unbinds the
 * old view model and then binds the new one. Binding sets the camera, moves every object into this
 * viewport and subscribes to visibility requests. Unbinding removes the objects and the
 * subscription. Hit testing turns each mouse position into the ModelVisual3D under it, and hover
 * state is kept in _lastVisual3DHovered.
 */
namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;



public sealed partial class MotionCaptureViewPortControl : IBindUserControl<IMotionCaptureViewPortVM>
{
    /// <summary>
    /// Holds the object hovered on the last mouse move, or null, so enter and leave fire only when
    /// the hit object changes.
    /// </summary>
    private ModelVisual3D? _lastVisual3DHovered;
    private IMotionCaptureViewPortVM? _vm;

    public MotionCaptureViewPortControl()
    {
        this.InitializeComponent();
        DataContextChanged += HandleDataContextChanged;
        if (this.DataContext is IMotionCaptureViewPortVM vm)
        {
            Bind(vm);
        }
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // The old view model must be released first, because Bind throws while _vm is still set.
        if (e.OldValue is IMotionCaptureViewPortVM oldViewModel)
        {
            UnbindViewPortEvents();
            Unbind(oldViewModel);
        }
        if (e.NewValue is IMotionCaptureViewPortVM newViewModel)
        {
            Bind(newViewModel);
            BindViewPortEvents();
        }
    }

    public void Bind(IMotionCaptureViewPortVM viewModel)
    {
        // A second Bind without an Unbind in between is rejected, so only one view model drives
        // the viewport at a time.
        if (_vm is not null) throw new ArgumentException("_vm is not null");
        _vm = viewModel;
        _vm.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;

        this.HelixViewPortOrthographic.Viewport.Camera = viewModel.DefaultCamera;
        foreach (var visual3D in viewModel.Objects)
        {
            // A WPF visual can have only one parent, so an object still attached to another
            // viewport is detached there before it is added here.
            if (visual3D.IsAttachedToViewport3D())
            {
                visual3D.GetViewport().Children.Remove(visual3D);
            }

            HelixViewPortOrthographic.Viewport.Children.AddIfNotExists<Visual3D>(visual3D);
        }

        viewModel.RefreshSkeletonVisibility();
    }

    private void OnUpdateModelVisual3DVisibility(ModelVisual3D visual3D, bool isVisible)
    {
        // Showing an object uses the same detach-then-add step as Bind, and hiding it only removes
        // it from this viewport.
        if (isVisible)
        {
            if (visual3D.IsAttachedToViewport3D())
            {
                visual3D.GetViewport().Children.Remove(visual3D);
            }
            HelixViewPortOrthographic.Viewport.Children.AddIfNotExists<Visual3D>(visual3D);
        }
        else
        {
            HelixViewPortOrthographic.Viewport.Children.RemoveIfExists<Visual3D>(visual3D);
        }
    }

    public void Unbind(IMotionCaptureViewPortVM viewModel)
    {
        // Objects are taken from the bound _vm, and clearing _vm at the end allows the next Bind
        // to succeed.
        foreach (var visual3D in _vm.Objects)
        {
            HelixViewPortOrthographic.Viewport.Children.RemoveIfExists<Visual3D>(visual3D);
        }
        _vm.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;
        _vm = null;
    }

    private void BindViewPortEvents()
    {
        this.HelixViewPortOrthographic.MouseDown += HelixViewPortOrthographicOnMouseDown;
        this.HelixViewPortOrthographic.MouseMove += HelixViewPortOrthographicOnMouseMove;
    }

    private void UnbindViewPortEvents()
    {
        this.HelixViewPortOrthographic.MouseDown -= HelixViewPortOrthographicOnMouseDown;
        this.HelixViewPortOrthographic.MouseMove -= HelixViewPortOrthographicOnMouseMove;
    }

    private void HelixViewPortOrthographicOnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var position = e.GetPosition(this.HelixViewPortOrthographic);
        var visual = GetHitObject(position);
        // Existing Remove3DVisualTooltip elements are cleared before the hit object is notified,
        // so a tooltip it adds now is kept.
        CleanCanvas();

        // An object that implements both click interfaces gets the plain OnMouseDown first and
        // then the canvas variant.
        if (visual is IVisual3DMouseDownEvent visual3DMouseClickEvent)
        {
            visual3DMouseClickEvent.OnMouseDown();
        }

        if (visual is IVisual3DMouseDownCanvasEvent visual3DMouseDownCanvas)
        {
            visual3DMouseDownCanvas.OnMouseDown(position, this.HelixExternalCanvas, _vm.ActiveTool);
        }
    }

    private void HelixViewPortOrthographicOnMouseMove(object sender, MouseEventArgs e)
    {
        var position = e.GetPosition(this.HelixViewPortOrthographic);
        var visual = GetHitObject(position);
        if (visual == _lastVisual3DHovered) return;

        // Moving from an object to empty space gives a null hit, which fires OnMouseLeave on the
        // previous object and stores null.
        if (_lastVisual3DHovered is IVisual3DMouseHoverEvents visual3DMouseHoverEvents)
        {
            visual3DMouseHoverEvents.OnMouseLeave(this, _vm.ActiveTool);
        }

        if (visual is IVisual3DMouseHoverEvents visual3DMouseEvents)
        {
            visual3DMouseEvents.OnMouseEnter(this, _vm.ActiveTool);
        }

        _lastVisual3DHovered = visual;
    }

    private void CleanCanvas()
    {
        foreach (var visual in this.HelixExternalCanvas.Children.OfType<Remove3DVisualTooltip>().ToList())
        {
            this.HelixExternalCanvas.Children.Remove(visual);
        }
    }

    private ModelVisual3D GetHitObject(Point position)
    {
        // VisualTreeHelper.HitTest reports the topmost visual at the point, and any hit that is
        // not a ModelVisual3D, or no hit at all, yields null.
        var result = VisualTreeHelper.HitTest(HelixViewPortOrthographic.Viewport, position);
        if (result?.VisualHit is ModelVisual3D hitObject)
        {
            return hitObject;
        }
        return null;
    }
}
