/*
 * Drawing tools whose visibility a license flag controls; the descriptions say false hides a tool
 * and true shows it. The 17 members have no aliases, so values run from 0 to 16 in declaration
 * order. Enum.GetName returns the one name AsFlag needs to find the key.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagDrawingToolEnum
    {
        /// <summary>
        /// Eraser is 0. Inserting a member here or anywhere in the list shifts the numbers of all
        /// later members, which matters wherever the numeric value is kept.
        /// </summary>
        [Flag("DRAWING_TOOL_ERASER", "Turn invisible the 'eraser' drawing tool when set to false, and visible on set to true.")]
        Eraser,
        [Flag("DRAWING_TOOL_TRASH", "Turn invisible the 'trash' drawing tool when set to false, and visible on set to true.")]
        Trash,
        [Flag("DRAWING_TOOL_COLOR", "Turn invisible the 'color' drawing tool when set to false, and visible on set to true.")]
        Color,
        [Flag("DRAWING_TOOL_LINE_THICKNESS", "Turn invisible the 'line thickness' drawing tool when set to false, and visible on set to true.")]
        LineThickness,
        [Flag("DRAWING_TOOL_LINE", "Turn invisible the 'line' drawing tool when set to false, and visible on set to true.")]
        Line,
        [Flag("DRAWING_TOOL_ARROWS", "Turn invisible the 'arrows' drawing tool when set to false, and visible on set to true.")]
        Arrows,
        [Flag("DRAWING_TOOL_FREE_HAND", "Turn invisible the 'free hand' drawing tool when set to false, and visible on set to true.")]
        FreeHand,
        [Flag("DRAWING_TOOL_CIRCLE", "Turn invisible the 'circle' drawing tool when set to false, and visible on set to true.")]
        Circle,
        [Flag("DRAWING_TOOL_RECTANGLE", "Turn invisible the 'rectangle' drawing tool when set to false, and visible on set to true.")]
        Rectangle,
        [Flag("DRAWING_TOOL_ANGLE", "Turn invisible the 'angle' drawing tool when set to false, and visible on set to true.")]
        Angle,
        [Flag("DRAWING_TOOL_TEXT", "Turn invisible the 'text' drawing tool when set to false, and visible on set to true.")]
        Text,
        [Flag("DRAWING_TOOL_MEASURE", "Turn invisible the 'measure' drawing tool when set to false, and visible on set to true.")]
        Measure,
        [Flag("DRAWING_TOOL_ZOOM", "Turn invisible the 'zoom' drawing tool when set to false, and visible on set to true.")]
        Zoom,
        /// <summary>
        /// ZoomAll (13) has its own key, separate from DRAWING_TOOL_ZOOM, so the two tools are
        /// switched separately.
        /// </summary>
        [Flag("DRAWING_TOOL_ZOOM_ALL", "Turn invisible the 'zoom all' drawing tool when set to false, and visible on set to true.")]
        ZoomAll,
        [Flag("DRAWING_TOOL_SWAY_FIGURE", "Turn invisible the 'sway figure' drawing tool when set to false, and visible on set to true.")]
        SwayFigure,
        [Flag("DRAWING_TOOL_SELECT", "Turn invisible the 'select' drawing tool when set to false, and visible on set to true.")]
        Select,
        /// <summary>
        /// Undo is last at 16, so a member appended after it without an explicit value takes 17.
        /// </summary>
        [Flag("DRAWING_TOOL_UNDO", "Turn invisible the 'undo' drawing tool when set to false, and visible on set to true.")]
        Undo
    };
}
