/*
 * Keeps the display preferences of a 2D frame view as plain fields behind get/set properties, none
 * of which checks or clamps its value. The constructor runs reset, so a new instance starts from
 * the defaults with a null palette, and Painter assigns the palette right after constructing it.
 * Properties not marked Browsable(false) are the ones the settings window lists when
 * Painter.editSettings passes this object to SettingsForm, and each change made there redraws the
 * last frame.
 */
using System;
using System.ComponentModel;

namespace MeXCore
{
    /// <summary>
    /// How a 2D painter shows frames. Geometry (zoom, rotation, aspect, flip) is changed through
    /// the painter's tool strip, so it is hidden from the settings grid.
    /// </summary>
    [Serializable]
    public class DrawPreferences2D
    {
        /// <summary>
        /// Protected rather than private, so subclasses can read and set the rotation directly.
        /// </summary>
        protected int rotateDegree;
        private double aspectX;
        private double aspectY;
        private double zoomCoef;
        private double zoomMinUnit;
        private bool flip;
        private bool useBlur;
        private double blurCoefficient;
        private bool useInterpolation;
        private bool drawGrid;
        private bool drawText;
        private bool drawCenterOfGravity;
        private bool drawPressureRatio;
        private int gravityHistoryLength;
        private int splitByHeight;
        private int splitByWidth;
        private int brushSize;
        /// <summary>
        /// Not touched by reset, so resetting keeps the colours the painter assigned.
        /// </summary>
        private ColorPalette palette;

        public DrawPreferences2D()
        {
            // reset is virtual and called here, so a subclass override runs after the subclass's
            // field initializers but before its constructor body; anything that body sets is not
            // yet in place during the override.
            reset();
        }

        /// <summary>
        /// Puts every preference except the palette back to its default.
        /// </summary>
        public virtual void reset()
        {
            // These assignments are the only defaults: changing one changes both what a new
            // instance starts with and what reset restores.
            rotateDegree = 0;
            aspectX = 1;
            aspectY = 1;
            zoomCoef = 1;
            zoomMinUnit = 0.25;
            flip = false;
            useBlur = false;
            blurCoefficient = 1;
            useInterpolation = false;
            drawGrid = false;
            drawText = false;
            drawCenterOfGravity = false;
            drawPressureRatio = false;
            // With a 1 x 2 split the frame is cut into one row of two parts, left and right, the
            // way Frame.getTotalPressure cuts it for those counts; 20 earlier centres are kept for
            // the track.
            gravityHistoryLength = 20;
            splitByHeight = 1;
            splitByWidth = 2;
            brushSize = 3;
        }

        /// <summary>
        /// Rotation in degrees: 0, 90, 180 or 270.
        /// </summary>
        [Browsable(false)]
        public int RotateDegree
        {
            get { return rotateDegree; }
            // Stored as given; values outside 0, 90, 180 and 270 are not normalised here.
            set { rotateDegree = value; }
        }

        [Browsable(false)]
        public double AspectX
        {
            get { return aspectX; }
            set { aspectX = value; }
        }

        [Browsable(false)]
        public double AspectY
        {
            get { return aspectY; }
            set { aspectY = value; }
        }

        [Browsable(false)]
        public double ZoomCoef
        {
            get { return zoomCoef; }
            set { zoomCoef = value; }
        }

        [Category("Appearance"), Description("Zoom step of the zoom buttons")]
        public double ZoomMinUnit
        {
            get { return zoomMinUnit; }
            set { zoomMinUnit = value; }
        }

        [Browsable(false)]
        public bool Flip
        {
            get { return flip; }
            set { flip = value; }
        }

        [Category("Appearance"), Description("Smooths the frame with a Gaussian blur")]
        public bool UseBlur
        {
            get { return useBlur; }
            set { useBlur = value; }
        }

        [Category("Appearance"), Description("Sigma of the Gaussian blur, in cells")]
        public double BlurCoefficient
        {
            get { return blurCoefficient; }
            set { blurCoefficient = value; }
        }

        [Category("Appearance"), Description("Blends neighbouring cells when zooming")]
        public bool UseInterpolation
        {
            get { return useInterpolation; }
            set { useInterpolation = value; }
        }

        [Category("Appearance")]
        public bool DrawGrid
        {
            get { return drawGrid; }
            set { drawGrid = value; }
        }

        [Category("Appearance"), Description("Writes each cell's value")]
        public bool DrawText
        {
            get { return drawText; }
            set { drawText = value; }
        }

        [Category("Center of gravity")]
        public bool DrawCenterOfGravity
        {
            get { return drawCenterOfGravity; }
            set { drawCenterOfGravity = value; }
        }

        [Category("Center of gravity"), Description("Shows the pressure split between the parts in percent")]
        public bool DrawPressureRatio
        {
            get { return drawPressureRatio; }
            set { drawPressureRatio = value; }
        }

        [Category("Center of gravity"), Description("Earlier centres shown as a track")]
        public int GravityHistoryLength
        {
            get { return gravityHistoryLength; }
            set { gravityHistoryLength = value; }
        }

        [Category("Center of gravity"), Description("Parts the frame is split into from top to bottom")]
        public int SplitByHeight
        {
            get { return splitByHeight; }
            // Stored as given; the splits are part counts, so a value below 1 leaves no part, and
            // Frame.getTotalPressure rejects such counts.
            set { splitByHeight = value; }
        }

        [Category("Center of gravity"), Description("Parts the frame is split into from left to right")]
        public int SplitByWidth
        {
            get { return splitByWidth; }
            set { splitByWidth = value; }
        }

        [Category("Center of gravity"), Description("Radius of a centre dot in pixels")]
        public int BrushSize
        {
            get { return brushSize; }
            set { brushSize = value; }
        }

        /// <summary>
        /// Hidden from the settings window because the painter supplies the palette in code.
        /// </summary>
        [Browsable(false)]
        public ColorPalette Palette
        {
            get { return palette; }
            set { palette = value; }
        }
    }
}
