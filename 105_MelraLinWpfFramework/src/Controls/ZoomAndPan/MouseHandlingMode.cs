/*
 * Enum of mouse modes; None is zero and so the default value.
 */
namespace MelraLin.WpfFramework.Controls.ZoomAndPan;

public enum MouseHandlingMode
{
    None,

    Panning,

    Zooming,
}
