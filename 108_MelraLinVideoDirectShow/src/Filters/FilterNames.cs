namespace MelraLin.Video.DirectShow.Filters;

using System.Runtime.InteropServices;
using System.Security;
using Vanara.PInvoke;

/// <summary>
/// Names the custom filters this code can build; member order gives their numeric values.
/// </summary>
public enum ScDsFilters
{
    SC_SampleGrabber2, 
    SC_ScreenCapture
}



// Implement sample grabber
// http://forums.techie-buzz.com/c-firewire-streaming-help.33490.html

public static class DShowSampleGrabber2
{
    // Need to modify the interface so that it doesn't ref a buffer, but instead uses an IntPtr
    // Found this at http://www.codeproject.com/KB/directx/DShowNETCore.aspx

    [ComImport, SuppressUnmanagedCodeSecurity, Guid("A0D50924-879F-47DF-9A1F-2C3F9A0B6EC0"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber2
    {
        /// <summary>
        /// Only the callback setter is declared; the callback interface below passes the buffer as
        /// a raw pointer instead of a managed array.
        /// </summary>
        [PreserveSig]
        int SetCallback(ISampleGrabberCallbacks pCallbacks);
    }

    /// <summary>
    /// Sample times arrive by reference in 100 ns units; the flags follow the media sample's
    /// discontinuity, sync point and preroll bits.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity, Guid("025E97AD-9517-4DD5-8E92-9A4B9B2B30E0"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCallbacks
    {
        /// <summary>
        /// Method called when buffer has data
        /// </summary>
        /// <param name="ptr">IntPtr to buffer in memory</param>
        /// <param name="size">Size of buffer</param>
        /// <returns>0 if successful</returns>
        [PreserveSig]
        int SampleCallback(
            IntPtr ptr,
            int size,
            int usedSize,
            ref long startTime,
            ref long endTime,
            ref long mediaStartTime,
            ref long mediaEndTime,
            ref long pinStartTimeOffset,
            [MarshalAs(UnmanagedType.Bool)] bool isDisc,
            [MarshalAs(UnmanagedType.Bool)] bool isSync,
            [MarshalAs(UnmanagedType.Bool)] bool isPreroll,
            IntPtr mType,
            [MarshalAs(UnmanagedType.Bool)] ref bool typeChanged,
            IntPtr allocatorProperties
        );

        /// <summary>
        /// The media type arrives as a raw pointer to a native structure that the callee must read
        /// itself.
        /// </summary>
        [PreserveSig]
        int CheckMediaType(IntPtr pmt);

        /// <summary>
        /// pos is a zero-based index into the types this side offers.
        /// </summary>
        [PreserveSig]
        int GetMediaType(int pos, IntPtr pmt);

    }
}


/// <summary>
/// Declares the interface for configuring the screen capture filter; its interface id matches the
/// sample grabber one above, so a query for either interface succeeds on the same object.
/// </summary>
public static class DShowScreenCapture
{
    /// <summary>
    /// The Screen Capture Configuration interface
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity, Guid("A0D50924-879F-47DF-9A1F-2C3F9A0B6EC0"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScreenCapture
    {
        /// <summary>
        /// Set the handle of the window you want to track ;
        /// </summary>
        /// <param name="hwnd">The window handle</param>
        [PreserveSig]
        int SetHwndToTrack(IntPtr hwnd);


        /// <summary>
        /// Define the rectangle area to capture ;
        /// Set the Capture Area using built-in RECT structure by passing the coordinates as (Left, Top, Right, Bottom)
        /// rather than LEFT, TOP, WIDTH, HEIGHT Raw Coordinates Value
        /// </summary>
        /// <param name="rect">A RECT structure that contains the x and y coordinates for the top left and bottom right corners 
        /// of the rectangle to set as the capture area</param>
        [PreserveSig]
        int SetCaptureRect(RECT rect);


        /// <summary>
        /// Sets the capture size by passing raw coordinates as (Left, Top, Width, Height) rather 
        /// than built-in
        /// RECT structure.
        /// </summary>
        /// <param name="x">left coordinate</param>
        /// <param name="y">top coordixnate</param>
        /// <param name="width">width in pixels</param>
        /// <param name="height">height in pixels</param>
        [PreserveSig]
        int SetCaptureSize(int x, int y, int width, int height);


        /// <summary>
        /// This property allows you to stretch the content size of the window
        /// you want to track up to a constrained rectangle width and height ;
        /// </summary>
        /// <param name="width">The width in pixels</param>
        /// <param name="height">The height in pixels</param>
        /// <param name="stretchMode">The stretching mode can be either: Pixel the Pixel mode or Percentage the Percentage</param>
        [PreserveSig]
        int SetStretchSize(int width, int height, int stretchMode);


        /// <summary>
        /// Recommended option considered as an alternative method of GDI (Graphics Device Interface),
        /// CaptureBlt flag allows the Screen Capture Filter to include a window layer
        /// such as including a cursor into the captured buffer.
        /// While in GdiCapture mode, renderer compositing has problems - can alleviate it with captureBlt however
        /// It causes repaints to trail the cursor during a drag.
        /// </summary>
        /// <param name="useCaptureBlt"><b>true</b> to include the window layer in the captured buffer, otherwise <b>false</b></param>
        [PreserveSig]
        int SetUseCaptureBlt(bool useCaptureBlt);


        /// <summary>
        /// Sets the Target Maximum Frame Rate  ;
        /// Sets the maximum frame rate from capture for the output pin.
        /// </summary>
        /// <param name="maxFps">The maximum frame per second</param>
        [PreserveSig]
        int SetMaxFrameRate(double maxFps);
    }
}
