/*
 * Static helpers for DirectShow graphs: a Direct3D 9 availability probe and pin-level routines
 * that disconnect, connect or strip filters. Pins are chosen by a 1-based position in a filter's
 * pin enumeration, and enumerated pins, peer pins and enumerators are released with
 * Marshal.ReleaseComObject once used.
 */
using System;
using DirectShowLib;
using System.Runtime.InteropServices;
using WPFMediaKit.DirectX;

namespace TelnoRen.Video.DirectShow.Utilities
{
    public class DSUtilities
    {
        /// <summary>
        /// Only creation of the Direct3D 9 object is tested; it is released immediately and the
        /// result is whether it was non-null.
        /// </summary>
        public static bool CheckCanUseD3D()
        {
            bool bCanUseD3D = false;
            IDirect3D9 d3d = Direct3D.Direct3DCreate9(32);
            if (d3d != null)
            {
                bCanUseD3D = true;                
                Marshal.ReleaseComObject(d3d);
            }
            return bCanUseD3D;
        }

        /// <summary>
        /// pinNum is 1-based because it is decremented before each Next: pinNum 2 skips the first
        /// pin and disconnects the second pin and its peer. A value of 0 or less ends after one
        /// pass with nothing disconnected, and an unconnected target pin makes ConnectedTo throw.
        /// </summary>
        public static void DisconnectFilterByPin(IGraphBuilder graphBuilder, IBaseFilter filter, int pinNum)
        {
            IEnumPins pinEnum;
            int hr = filter.EnumPins(out pinEnum);
            pinEnum.Reset();
            if (hr == 0 && pinEnum != null)
            {
                IPin[] pin = new IPin[1];
                do
                {
                    pinNum--;
                    hr = pinEnum.Next(1, pin, IntPtr.Zero);
                    if (hr == 0 && pin[0] != null)
                    {
                        if (pinNum == 0)
                        {
                            IPin connectedPin;
                            hr = pin[0].ConnectedTo(out connectedPin);
                            DsError.ThrowExceptionForHR(hr);
                            hr = pin[0].Disconnect();
                            DsError.ThrowExceptionForHR(hr);
                            hr = connectedPin.Disconnect();
                            DsError.ThrowExceptionForHR(hr);
                            Marshal.ReleaseComObject(connectedPin);
                            Marshal.ReleaseComObject(pin[0]);
                            // The break skips the release after this block, which would otherwise
                            // release pin[0] a second time.
                            break;
                        }
                    }
                    if (pin[0] != null)
                        Marshal.ReleaseComObject(pin[0]);

                } while (hr == 0 && pinNum > 0);
                Marshal.ReleaseComObject(pinEnum);
                pinEnum = null;
            }
        }
        /// <summary>
        /// Removes all filters reachable downstream of the given one, depth first: for each pin
        /// whose peer is an input pin, the peer's filter is stripped recursively before both ends
        /// are disconnected and that filter removed; the given filter stays in the graph.
        /// </summary>
        public static void removeDownstream(IGraphBuilder graph, IBaseFilter filter)
        {
            IEnumPins pinEnum;
            int hr = filter.EnumPins(out pinEnum);
            pinEnum.Reset();
            if (hr == 0 && pinEnum != null)
            {
                IPin[] pin = new IPin[1];
                do
                {
                    hr = pinEnum.Next(1, pin, IntPtr.Zero);
                    if (hr == 0 && pin[0] != null)
                    {
                        IPin connectedPin = null;
                        pin[0].ConnectedTo(out connectedPin);
                        if (connectedPin != null)
                        {
                            PinInfo pinInfo = new PinInfo();

                            hr = connectedPin.QueryPinInfo(out pinInfo);
                            if (hr == 0 && pinInfo.dir == PinDirection.Input)
                            {
                                removeDownstream(graph, pinInfo.filter);
                                graph.Disconnect(connectedPin);
                                graph.Disconnect(pin[0]);
                                graph.RemoveFilter(pinInfo.filter);
                            }
                            Marshal.ReleaseComObject(pinInfo.filter);
                            Marshal.ReleaseComObject(connectedPin);
                        }
                        Marshal.ReleaseComObject(pin[0]);
                    }
                } while (hr == 0);
                Marshal.ReleaseComObject(pinEnum);
                pinEnum = null;
            }
        }
        /// <summary>
        /// Connects pinOut to the pinNumIn-th pin (1-based) of filterIn and returns the Connect
        /// result; if the index exceeds the pin count, the non-zero result of the exhausted Next
        /// (S_FALSE, 1) is returned instead.
        /// </summary>
        public static int ConnectFilterToPin(IGraphBuilder graphBuilder, IPin pinOut, IBaseFilter filterIn, int pinNumIn)
        {
            IEnumPins pinEnum;
            int hr = filterIn.EnumPins(out pinEnum);
            pinEnum.Reset();
            if (hr == 0 && pinEnum != null)
            {
                IPin[] pIn = new IPin[1];
                do
                {
                    pinNumIn--;
                    hr = pinEnum.Next(1, pIn, IntPtr.Zero);
                    if (hr == 0 && pIn[0] != null)
                    {
                        if (pinNumIn == 0)
                        {
                            hr = graphBuilder.Connect(pinOut, pIn[0]);
                        }
                    }
                    if (pIn[0] != null)
                        Marshal.ReleaseComObject(pIn[0]);
                } while (hr == 0 && pinNumIn > 0);
                Marshal.ReleaseComObject(pinEnum);
                pinEnum = null;                
            }
            return hr;
        }
        /// <summary>
        /// Picks the pinNumOut-th pin (1-based) of filterOut and delegates to ConnectFilterToPin; a
        /// failed connection ends the loop and its error is returned.
        /// </summary>
        public static int ConnectFilterByPinNum(IGraphBuilder graphBuilder, IBaseFilter filterOut, int pinNumOut, IBaseFilter filterIn, int pinNumIn)
        {
            IEnumPins pinEnum;
            int hr = filterOut.EnumPins(out pinEnum);
            pinEnum.Reset();
            if (hr == 0 && pinEnum != null)
            {
                IPin[] pOut = new IPin[1];
                do
                {
                    pinNumOut--;
                    hr = pinEnum.Next(1, pOut, IntPtr.Zero);
                    if (hr == 0 && pOut[0] != null)
                    {
                        if (pinNumOut == 0)
                        {
                            hr = ConnectFilterToPin(graphBuilder, pOut[0], filterIn, pinNumIn);
                        }
                    }
                    if (pOut[0] != null)
                        Marshal.ReleaseComObject(pOut[0]);
                } while (hr == 0 && pinNumOut > 0);
                Marshal.ReleaseComObject(pinEnum);
                pinEnum = null;
            }
            return hr;
        }
    }
}
