/*
 * Captures a window's resize mode, state and style, then writes them back onto a CustomWindow.
 * Call StoreState before RestoreState, or the enums' default values are applied.
 */
using System.Windows;

namespace MelraLin.WpfFramework.Controls
{
    internal sealed class WindowStateInfo
    {
        ResizeMode ResizeMode { get; set; } 
        WindowState WindowState { get; set; }
        WindowStyle WindowStyle { get; set; } 

        public void RestoreState(CustomWindow customWindow)
        {
            customWindow.ResizeMode = ResizeMode;
            customWindow.WindowStyle = WindowStyle;
            // WindowState is written after resize mode and style have been restored.
            customWindow.WindowState = WindowState;
        }

        public void StoreState(Window window)
        {
            ResizeMode = window.ResizeMode;
            WindowState = window.WindowState;
            WindowStyle = window.WindowStyle;
        }
    }
}
