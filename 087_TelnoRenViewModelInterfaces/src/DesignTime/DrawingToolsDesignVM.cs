/*
 * Provides a fixed drawing-tools view model whose only setup is choosing the pencil as the current
 * tool. Colour and thickness keep their default values, and the viewport and clearing methods do
 * nothing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiveSharp.Binding;
using TelnoRen.Common;
using TelnoRen.Present.MyControls.Drawing;


namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class DrawingToolsDesignVM : IDrawingToolsVM
    {
        public DrawingToolsDesignVM()
        {
            // The pencil is written straight into the auto-property, and nothing in this class
            // raises DrawingToolChanged. Setting DrawingTool here or later therefore notifies no
            // handler.
            DrawingTool = DrawingController.Tool.Pencil;
        }

        #region IDrawingToolsVM Members

        public ICommand ClearDrawingsCommand
        {
            get;
            private set;
        }

        public Color DrawingColor
        {
            get;
            set;
        }

        public DrawingToolsLineThicknessEnum DrawingThickness
        {
            get;
            set;
        }

        public DrawingController.Tool DrawingTool
        {
            get;
            set;
        }

        public event Action<DrawingController.Tool> DrawingToolChanged;

        public void AddViewPort(ViewPort viewPort, IVideoViewVM videoViewA)
        {
            // no implementation
        }

        public void ClearDrawing(ViewPort viewport)
        {
            // no implementation
        }

        public void ClearDrawings()
        {
            // no implementation
        }

        #endregion
    }
}
