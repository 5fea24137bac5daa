/*
 * Sets up a white-on-dark angle label whose font size tracks the image height.
 */
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using System.Windows.Media;
using HelixToolkit.Wpf;
using MelraLin.Utils.Types;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

public sealed class AngleBillboardTextVisual3D : CustomBillBoardTextVisual3D
{
    private const double DESIRED_WORLD_HEIGHT = 0.05;

    public AngleBillboardTextVisual3D(Size imageSize)
    {
        Background = BrushHelper.ChangeOpacity(Brushes.Black, opacity: 0.8);
        Foreground = Brushes.White;
        BackgroundCornerRadius = 5;
        Padding = 5;

        double halfWidth = imageSize.Width / 2;
        // Works out to 0.025 × height: a 1920×1080 image gives 0.05 × 960 × 0.5625 = 27.
        FontSize = DESIRED_WORLD_HEIGHT * halfWidth * ((float)imageSize.Height / (float)imageSize.Width);

        UpdateVisual();
    }
}
