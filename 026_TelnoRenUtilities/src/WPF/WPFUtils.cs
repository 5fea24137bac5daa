/*
 * Helpers for blending colours across a palette and for reading window screen geometry through
 * Win32 calls. LerpColor maps a 0-to-1 amount onto a position between two neighbouring palette
 * entries and blends each ARGB channel. GetWindowPos hides failures and falls back to the origin.
 * The Window overload of GetWindowRect takes the window's handle and hands it to the handle
 * overload, which tries DWM first and then User32, and throws if neither call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Win32 = TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.SystemEnvironment;
using TelnoRen.Utilities.Math;
using System.Windows.Media;
using TelnoRen.Services.Logging;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.WPF
{
    public static class WPFUtils
    {
        public static System.Windows.Media.Color LerpColor(List<System.Windows.Media.Color> palette, double amount)
        {
            // The amount is spread over the Count-1 gaps between entries, so with three colours an
            // amount of 0.25 gives position 0.5, halfway between entries 0 and 1.
            var preClampPaletteIndex = (amount * (palette.Count - 1));

            var leftPaletteIndex = (int)System.Math.Floor(preClampPaletteIndex);
            var rightPaletteIndex = (int)System.Math.Ceiling(preClampPaletteIndex);
            
            rightPaletteIndex = (int)MathUtils.Clamp(0, rightPaletteIndex, palette.Count - 1);
            leftPaletteIndex = (int)MathUtils.Clamp(0, leftPaletteIndex, palette.Count - 1);

            // A whole-number position such as 1.0 (three colours, amount 0.5) lands exactly on one
            // entry, which is returned as it is, with no blending.
            if (leftPaletteIndex == rightPaletteIndex)
                return palette[leftPaletteIndex];

            // The fraction comes from the unclamped position, while only the indices used to pick
            // the two colours are clamped.
            var frac = MathUtils.InvLerp(preClampPaletteIndex, leftPaletteIndex, rightPaletteIndex);
            return System.Windows.Media.Color.FromArgb( 
                Convert.ToByte(MathUtils.Lerp(palette[leftPaletteIndex].A, palette[rightPaletteIndex].A, frac)),
                Convert.ToByte(MathUtils.Lerp(palette[leftPaletteIndex].R, palette[rightPaletteIndex].R, frac)),
                Convert.ToByte(MathUtils.Lerp(palette[leftPaletteIndex].G, palette[rightPaletteIndex].G, frac)),
                Convert.ToByte(MathUtils.Lerp(palette[leftPaletteIndex].B, palette[rightPaletteIndex].B, frac)));
        }

        /// <summary>
        /// Get the poisition of the given window
        /// </summary>
        public static Point GetWindowPos(Window window)
        {
            // The handle is IntPtr.Zero until the window's native window has been created.
            IntPtr handle = new WindowInteropHelper(window).Handle;

            // Big try/catch, failure is irrelevant
            var pos = new Point();
            try
            {
                Win32.RECT rct;

                if (Win32.User32.GetWindowRect(handle, out rct))
                {
                    pos = new Point(rct.left, rct.top);
                }
                else
                {
                    Log.General.Debug("WPFUtils.GetWindowPos(): GetWindowRect returned zero from its pInvoke...");
                }
            }
            catch
            {
                // Leave these be...
                Log.General.Debug("WPFUtils.GetWindowPos(): Someone tried to GetWindowPos and failed...");
            }

            // When the call fails or throws, the point stays at its default of (0,0).
            return pos;
        }

        /// <summary>
        /// Gets the coordinates (top, left, bottom, right) of the given window
        /// </summary>
        public static Win32.RECT GetWindowRect(IntPtr windowHandle)
        {
            // On Vista and later with composition enabled, the extended frame bounds leave out the
            // invisible resize borders that GetWindowRect includes.
            if (OS.IsVistaOrLater && Win32.DwmApi.DwmIsCompositionEnabled())
            {
                Win32.RECT rct;
                int result = Win32.DwmApi.DwmGetWindowAttribute(
                        windowHandle,
                        Win32.DwmApi.DwmWindowAttribute.EXTENDED_FRAME_BOUNDS,
                        out rct,
                        Marshal.SizeOf(typeof(Win32.RECT)));
                
                // A negative HRESULT means failure, and control then falls through to
                // User32.GetWindowRect.
                if (result >= 0)
                {
                    return rct;
                }
            }

            Win32.RECT rect;
            if (Win32.User32.GetWindowRect(windowHandle, out rect))
            {
                return rect;
            }
            
            // A plain Exception is thrown, so callers cannot single out this failure by its type.
            throw new Exception("GetWindowRect returned zero from its pInvoke...");
        }

        /// <summary>
        /// Gets the coordinates (top, left, bottom, right) of the given window
        /// </summary>
        public static Win32.RECT GetWindowRect(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;

            return GetWindowRect(handle);
        }
    }
}
