using System;
using System.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Utils;
using System.Windows;
using System.Windows.Controls;
using MelraLin.MotionCatalyst.DomainModel.Takes.VideoInfos.MotionCaptures.Cache.PreprocessorV2.DataTypes;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using Vector3 = MelraLin.Utils.Types.Vector3;
using Size = MelraLin.Utils.Types.Size;
using Matrix = System.Windows.Media.Matrix;
using MelraLin.MotionCatalyst.DomainModel.Takes.VideoInfos.MotionCaptures.Cache.PreprocessorV2.DataImport;
using MelraLin.Utils.Rx;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture
{
    #region ISkeletonDataVisualsVM
    /// <summary>
    /// An interface representing a view model for skeleton data visuals in a 3D representation of a skeleton structure.
    /// </summary>
    public interface ISkeletonDataVisualsVM : IDisposable
    {
        /// <summary>
        /// Represents the 3D visual model for displaying a skeleton within the 3D environment of the viewport.
        /// </summary>
        ModelVisual3D Visual { get; }

        /// <summary>
        /// Enables interactivity for the skeleton visualization elements, allowing user interaction with bones and joints
        /// through mouse-down events within the 3D visualization.
        /// </summary>
        void AttachMouseDownEvents();

        /// <summary>
        /// Detach the mouse events from the skeleton kinematic visuals avoiding the interactions with different logic.
        /// </summary>
        void DetachMouseDownEvents();

        /// <summary>
        /// Clears the skeleton visuals
        /// </summary>
        void Clear();

        /// <summary>
        /// Updates the visual scale of the Visual to adjust the visual size based in the height.
        /// </summary>
        void UpdateVisuals();
    }
    #endregion

    #region IVisual3DDefaultColor

    /// <summary>
    /// An interface for 3D visuals that maintain a default color which is useful in udpate visual.
    /// normally the update service will update the color according to certain rules, such as filtering,
    /// but after it, the visual remember the default color to update the color again according to changes.
    /// </summary>
    public interface IVisual3DDefaultColor
    {
        /// <summary>
        /// The default color this visual element
        /// </summary>
        System.Windows.Media.Color DefaultColor { get; set; }
    }
    #endregion

    #region IVisual3DMouseDownCanvasEvent
    /// <summary>
    /// A 3D visual element in model view with on mouse down event that uses a 2D canvas to draw the debug 3D shape
    /// in the view port.
    /// </summary>
    public interface IVisual3DMouseDownCanvasEvent
    {
        /// <summary>
        /// Handles the logic of the mouse down and draws the shape in the canvas.
        /// </summary>
        /// <param name="hitPoint">The point where the mouse down happened.</param>
        /// <param name="canvas">The canvas used to draw the debug 3D shape.</param>
        /// <param name="p2">The tool select by the mouse down.</param>
        void OnMouseDown(Point hitPoint, Canvas canvas, MotionCaptureToolsEnum p2);
    }
    #endregion


    #region IVisual3DMouseHoverEvents
    /// <summary>
    /// View model that handles the mouse hover events such enter and leave of a 3D visual in a view port.
    /// </summary>
    public interface IVisual3DMouseHoverEvents : IVisual3DDefaultColor
    {
        /// <summary>
        /// Handles the logic behind the mouse enter event of a 3D visual.
        /// </summary>
        /// <param name="viewPortUserControl">The user control of the view port.</param>
        /// <param name="activeTool">The tool to be used in the 3D visual.</param>
        void OnMouseEnter(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool);

        /// <summary>
        ///  Handles the logic behind the mouse leave event of a 3D visual.
        /// </summary>
        /// <param name="viewPortUserControl">The user control of the view port.</param>
        /// <param name="activeTool">The tool to be used in the 3D visual.</param>
        void OnMouseLeave(UserControl viewPortUserControl, MotionCaptureToolsEnum activeTool);
    }
    #endregion

    #region IVisual3DTransparancyRender
    /// <summary>
    /// Represents a 3D visual element that maintains the default color which is useful to update the visual.
    /// normally the update service will update the color according to certain rules, such as filtering,
    /// but after it, the visual remember the default color to update the color again according to changes.
    /// Also, it can change the transparency.
    /// </summary>
    public interface IVisual3DTransparencyRender : IVisual3DDefaultColor
    {
        /// <summary>
        /// This method will update the alpha component of the color alpha to a 
        /// transparent level.
        /// </summary>
        /// <param name="isEnabled">If it is enabled it will enable the transparency in the visual</param>
        void EnableTransparency(bool isEnabled);
    }
    #endregion
}
