/*
 * Three line widths for the drawing tools; Thin is the default value.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum DrawingToolsLineThicknessEnum
{
    Thin,
    Medium,
    Fat
}
