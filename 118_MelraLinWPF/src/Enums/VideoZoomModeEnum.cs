/*
 * Enumerates four zoom modes, implicitly numbered 0 through 3 in declaration order.
 */
namespace MelraLin.WPF.Enums {
    public enum VideoZoomModeEnum {
        ZoomFill,
        ZoomFit,
        ZoomFree,
        ZoomMouse,
    }
}
