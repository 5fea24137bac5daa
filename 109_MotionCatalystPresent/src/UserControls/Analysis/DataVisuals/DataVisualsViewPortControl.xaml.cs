/*
 * Hosts a HelixToolkit 3D viewport whose contents come from a data-visuals view model and its
 * child view models. When the DataContext changes, the control unbinds the previous view model and
 * clears the scene down to its lighting and coordinate system. It then binds the new view model.
 * Each child view model raises UpdateModelVisual3DVisibility with a visual and a flag, and one
 * handler adds that visual (with the video transform) or removes it. Mouse handlers are attached
 * only while a view model is bound. They hit-test the viewport to forward clicks, fire hover enter
 * and leave, and drive one shared tooltip. Bind requires _dataVisualVM to be null, so Unbind must
 * run before any rebind.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Extensions;
using MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals;

/// <summary>
/// Interaction logic for DataVisualsViewPortControl.xaml
/// </summary>
public sealed partial class DataVisualsViewPortControl : UserControl
{
    /// <summary>
    /// Hover state kept between MouseMove events, so enter and leave fire only when the provider
    /// changes; all three fields are reset in UnbindViewPortEvents.
    /// </summary>
    private IVisual3DMouseHoverEvents? _lastHoverProvider;
    private ModelVisual3D? _lastHitObject;
    private IVisual3DTooltip? _lastTooltipProvider;

    /// <summary>
    /// Set only between Bind and Unbind; the mouse handlers dereference it with ! because they are
    /// attached only while it is set.
    /// </summary>
    private IDataVisualsViewPortVM? _dataVisualVM;

    /// <summary>
    /// One tooltip is reused for every tooltip provider; it follows the mouse and is opened or
    /// closed by UpdateTooltipContent instead of being attached to a visual.
    /// </summary>
    private readonly ToolTip _forceVectorTooltip;

    public DataVisualsViewPortControl()
    {
        InitializeComponent();

        // The viewport contents depend entirely on the view model, so all binding runs from this
        // handler rather than from the constructor.
        DataContextChanged += OnDataContextChanged;
        
        _forceVectorTooltip = new ToolTip
        {
            Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
            PlacementTarget = this,
            IsOpen = false
        };
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        //ViewModel Changed, Dissolve previous VM and prepare to bind to new
        if (_dataVisualVM is not null)
        {
            // The events are detached and the hover cache is cleared before Unbind nulls the view
            // model, because the mouse handlers dereference it.
            UnbindViewPortEvents();
            Unbind();
        }

        //ALways clear visuals on datacontext change
        ClearVisuals();
            
        // Any other DataContext, null included, leaves the viewport empty and without mouse
        // handlers.
        if (e.NewValue is IDataVisualsViewPortVM newVM)
        {
            Bind( newVM);
            BindViewPortEvents();
        }
    }

    /// <summary>
    /// Sets the camera, subscribes to each view model's visibility event and pushes each visual's
    /// current visibility once, so the scene matches the state at bind time rather than waiting for
    /// the next event.
    /// </summary>
    private void Bind(IDataVisualsViewPortVM newVM)
    {
        if (_dataVisualVM is not null)
        {
            // Bind expects a clean state; Unbind resets the field to null, which lets this check
            // pass on the next bind.
            throw new ArgumentException("_vm is not null");
        }

        _dataVisualVM = newVM;
        
        // The camera comes from the view model, not the XAML, so the view model controls the
        // viewpoint.
        DataVisualsViewPort3D.Viewport.Camera = _dataVisualVM.HelixCamera;

        //Subscribe to visual3D updates that come from the VM. Video, Force Vectors, Moment arms belong to the vm. 
        _dataVisualVM!.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;

        //Main 3D coordinate system
        OnUpdateModelVisual3DVisibility(_dataVisualVM.CoordinateSystemVisual, _dataVisualVM.ForceVectorVM.ShowCoordinateSystem);
        
        //show debug setting geometry
        OnUpdateModelVisual3DVisibility(_dataVisualVM.DataVisualsDebugSettingsVM.DebugVisuals, true);

        //Mocap Visuals
        _dataVisualVM.MotionCaptureViewPortVM!.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;

        // Only the skeleton object follows IsSkeletonVisible; every other mocap object is shown.
        // For example, with IsSkeletonVisible false, the skeleton is left out while the rest are
        // added.
        foreach (var visual3D in _dataVisualVM.MotionCaptureViewPortVM.Objects)
        {
            var visual = visual3D == _dataVisualVM.MotionCaptureViewPortVM.SkeletonObjects ? _dataVisualVM.MotionCaptureViewPortVM.IsSkeletonVisible : true;
            OnUpdateModelVisual3DVisibility(visual3D,  visual);
        }

        //Force Decomposition Vectors
        if (_dataVisualVM.ForceVectorDecompositionVM is not null)
        {
            // This child view model is optional, so it is subscribed only when present; Unbind
            // repeats the same null check.
            _dataVisualVM.ForceVectorDecompositionVM!.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;
            OnUpdateModelVisual3DVisibility(_dataVisualVM.ForceVectorDecompositionVM.VectorComponents, _dataVisualVM.ForceVectorDecompositionVM.ShowForceVectorDecomposition);
        }
        
        //force vectors - vectors and CoP
        _dataVisualVM.ForceVectorVM.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;
        OnUpdateModelVisual3DVisibility(_dataVisualVM.ForceVectorVM.Vectors, _dataVisualVM.ForceVectorVM.ShowForceVectors);

        
        //pressure distribution
        _dataVisualVM.PressureDistributionVM.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;
        OnUpdateModelVisual3DVisibility(_dataVisualVM.PressureDistributionVM.PressureDistributionVisual, _dataVisualVM.PressureDistributionVM.ShowPressureDistribution);
        
        //frontal plane moment
        if (_dataVisualVM.FrontalPlaneMomentArmVM is not null)
        {
            _dataVisualVM.FrontalPlaneMomentArmVM.UpdateModelVisual3DVisibility += OnUpdateModelVisual3DVisibility;
            OnUpdateModelVisual3DVisibility(_dataVisualVM.FrontalPlaneMomentArmVM.MomentArmContainer, _dataVisualVM.FrontalPlaneMomentArmVM.IsVisible);
        }
    }

    

    /// <summary>
    /// Shared sink for every visibility event. Showing a visual first detaches it from whichever
    /// viewport holds it, since a WPF visual can have only one parent. It then sets the video
    /// transform and adds the visual. Hiding only removes it.
    /// </summary>
    private void OnUpdateModelVisual3DVisibility(ModelVisual3D visual3D, bool isVisible)
    {
        if (isVisible)
        {
            //if its currently attached remove
            if (visual3D.IsAttachedToViewport3D())
            {
                var viewport = Visual3DHelper.GetViewport(visual3D);
                viewport?.Children.Remove(visual3D);
            }

            //Apply video transform to visuals
            ApplyVideoTransform(visual3D);
            
            // AddIfNotExists stops repeated show events from adding duplicates.
            DataVisualsViewPort3D.Viewport.Children.AddIfNotExists(visual3D);
        }
        else
        {
            // Hiding a visual that is already absent does nothing.
            DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(visual3D);
        }
    }

    /// <summary>
    /// Removes each visual the view model contributed and detaches this control from each event
    /// source. The mocap objects are removed one by one because they form a collection.
    /// </summary>
    private void Unbind()
    {
        foreach (var visual3d in _dataVisualVM!.MotionCaptureViewPortVM.Objects)
        {
            DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(visual3d);
        }
        _dataVisualVM.MotionCaptureViewPortVM!.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;

        //force vectors handle specific visibility not full vm.
        DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.ForceVectorVM.Vectors);
         _dataVisualVM.ForceVectorVM.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;

        if (_dataVisualVM.ForceVectorDecompositionVM is not null)
        {
            DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.ForceVectorDecompositionVM!.VectorComponents);
             _dataVisualVM.ForceVectorDecompositionVM.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;
        }
        
         //pressure distribution
         DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.PressureDistributionVM.PressureDistributionVisual);
         _dataVisualVM.PressureDistributionVM.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;

        // The debug visuals have no event subscription, so they are only removed.
        DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.DataVisualsDebugSettingsVM.DebugVisuals);

        //datavisual data
        _dataVisualVM.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;

        DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.CoordinateSystemVisual);
        
         if (_dataVisualVM.FrontalPlaneMomentArmVM is not null)
         {
             DataVisualsViewPort3D.Viewport.Children.RemoveIfExists(_dataVisualVM.FrontalPlaneMomentArmVM.MomentArmContainer);
             _dataVisualVM.FrontalPlaneMomentArmVM.UpdateModelVisual3DVisibility -= OnUpdateModelVisual3DVisibility;
         }
         
        // Clearing the field lets the next Bind pass its guard.
        _dataVisualVM = null;
    }
    
    //MouseEvents

    private void BindViewPortEvents()
    {
        // Attached only after Bind, because both handlers need _dataVisualVM.
        DataVisualsViewPort3D.MouseDown += DataVisualsViewPort3DOnMouseDown;
        DataVisualsViewPort3D.MouseMove += DataVisualsViewPort3DOnMouseMove;
    }

    private void UnbindViewPortEvents()
    {
        DataVisualsViewPort3D.MouseDown -= DataVisualsViewPort3DOnMouseDown;
        DataVisualsViewPort3D.MouseMove -= DataVisualsViewPort3DOnMouseMove;

        // With the cache cleared, the next move does not call OnMouseLeave on a provider from the
        // previous view model.
        _lastHitObject = null;
        _lastTooltipProvider = null;
        _lastHoverProvider = null;
    }

    /// <summary>
    /// Calibration clicks are forwarded whatever was hit. Hit-testing for visuals is then gated by
    /// IsHitTestVisible.
    /// </summary>
    private void DataVisualsViewPort3DOnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_dataVisualVM!.CalibrationViewPortVM.CalibrationInProgress)
        {
            _dataVisualVM.CalibrationViewPortVM.CalibrationClickCommand.Execute(e);
        }

        // When hit testing is off, clicks still reach calibration but no visual sees them, and the
        // canvas is left as it is.
        if (!_dataVisualVM.MotionCaptureViewPortVM.IsHitTestVisible)
        {
            return;
        }


        var position = e.GetPosition(DataVisualsViewPort3D);
        var hitObject = GetHitObject(position);

        // Existing overlay tooltips are cleared on every accepted click, including clicks on empty
        // space, before a hit visual can add its own.
        CleanCanvas();

        if (hitObject is IVisual3DMouseDownEvent mouseDownEvent)
        {
            mouseDownEvent.OnMouseDown();
        }

        // A visual may implement both interfaces. The plain handler runs first, then the canvas
        // handler, which gets the position, the overlay canvas and the active tool.
        if (hitObject is IVisual3DMouseDownCanvasEvent mouseDownCanvasEvent)
        {
            mouseDownCanvasEvent.OnMouseDown(position, HelixExternalCanvas, _dataVisualVM.MotionCaptureViewPortVM.ActiveTool);
        }
    }

    private void DataVisualsViewPort3DOnMouseMove(object sender, MouseEventArgs e)
    {
        var position = e.GetPosition(DataVisualsViewPort3D);
        var hitObject = GetHitObject(position);

        // Same object as before: just refresh the tooltip and return
        if (ReferenceEquals(hitObject, _lastHitObject))
        {
            // Re-reads TooltipText on every move over the same visual, so changed text appears
            // without leaving the visual.
            UpdateTooltipContent(_lastTooltipProvider);
            return;
        }

        _lastHitObject = hitObject;

        // Different hit objects can resolve to the same ancestor provider. For example, moving
        // between two meshes under one hover-aware parent fires no leave or enter.
        var (hoverProvider, tooltipProvider) = FindProviders(hitObject);
        _lastTooltipProvider = tooltipProvider;

        // Handle enter/leave on a single hover provider
        if (!ReferenceEquals(hoverProvider, _lastHoverProvider))
        {
            // Leave is sent to the old provider before enter is sent to the new one; either may be
            // null when moving to or from empty space.
            _lastHoverProvider?.OnMouseLeave(this, _dataVisualVM!.MotionCaptureViewPortVM.ActiveTool);
            hoverProvider?.OnMouseEnter(this, _dataVisualVM!.MotionCaptureViewPortVM.ActiveTool);
            _lastHoverProvider = hoverProvider;
        }

        UpdateTooltipContent(tooltipProvider);
    }

    /// <summary>
    /// A null provider closes the shared tooltip.
    /// </summary>
    private void UpdateTooltipContent(IVisual3DTooltip? tooltipProvider)
    {
        if (tooltipProvider is not null)
        {
            _forceVectorTooltip.Content = tooltipProvider.TooltipText;
            _forceVectorTooltip.IsOpen = true;
        }
        else
        {
            _forceVectorTooltip.IsOpen = false;
        }
    }

    /// <summary>
    /// Single visual tree walk to find both hover events and tooltip providers
    /// in one pass.
    /// </summary>
    private static (IVisual3DMouseHoverEvents? HoverProvider, IVisual3DTooltip? TooltipProvider)
        FindProviders(ModelVisual3D? hitObject)
    {
        if (hitObject is null)
            return (null, null);

        IVisual3DMouseHoverEvents? hover = null;
        IVisual3DTooltip? tooltip = null;

        DependencyObject? current = hitObject;
        // Walks from the hit visual up through its parents, and the nearest match wins for each
        // interface. The walk stops early once both are found, or at the root.
        while (current is not null)
        {
            if (hover is null && current is IVisual3DMouseHoverEvents h)
                hover = h;
            if (tooltip is null && current is IVisual3DTooltip t)
                tooltip = t;

            if (hover is not null && tooltip is not null)
                break;

            current = System.Windows.Media.VisualTreeHelper.GetParent(current);
        }

        return (hover, tooltip);
    }

    /// <summary>
    /// Removes only Remove3DVisualTooltip elements from the overlay. The ToList snapshot avoids
    /// changing the collection while enumerating it.
    /// </summary>
    private void CleanCanvas()
    {
        var tooltips = HelixExternalCanvas.Children
            .OfType<Remove3DVisualTooltip>()
            .ToList();

        foreach (var tooltip in tooltips)
        {
            HelixExternalCanvas.Children.Remove(tooltip);
        }
    }

    private ModelVisual3D? GetHitObject(Point position)
    {
        // Only the first hit counts. A hit that is not a ModelVisual3D, or no hit at all, yields
        // null, which the callers treat as nothing under the mouse.
        var hitResult = System.Windows.Media.VisualTreeHelper.HitTest(DataVisualsViewPort3D.Viewport, position);

        return hitResult?.VisualHit as ModelVisual3D;
    }

    /// <summary>
    /// Applies the current video transform to a visual if transformation is enabled.
    /// </summary>
    /// <param name="visual3D">The visual to transform.</param>
    private void ApplyVideoTransform(ModelVisual3D visual3D)
    {
        //video transformation
        if (_dataVisualVM?.VideoTransform is not null)
        {
            // Each shown visual gets this same transform instance, replacing its own. When the
            // view model has none, the visual keeps its existing transform.
            visual3D.Transform = _dataVisualVM.VideoTransform;
        }
    }
    
    /// <summary>
    /// Walks backwards so RemoveAt does not shift unvisited indices. Lights (SunLight) and the
    /// CoordinateSystemVisual3D stay; every other child is removed.
    /// </summary>
    private void ClearVisuals()
    {
        for (var i = DataVisualsViewPort3D.Children.Count - 1; i >= 0; i--)
        {
            var child = DataVisualsViewPort3D.Children[i];
            if (child is not (SunLight or CoordinateSystemVisual3D))
            {
                DataVisualsViewPort3D.Children.RemoveAt(i);
            }
        }
    }
}
