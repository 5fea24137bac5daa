/*
 * Internal enum of five selection actions: mouse down, mouse up, keyboard, navigation or
 * code-behind.
 */
namespace Xceed.Wpf.ListBox
{
  internal enum SelectionAction
  {
    MouseDown,
    MouseUp,
    Keyboard,
    Navigation,
    CodeBehind
  }
}
