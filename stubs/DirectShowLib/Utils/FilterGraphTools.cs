// Stand-in for DirectShowLib.Utils (helpers over the DirectShow interfaces): disconnecting the pins of a
// filter. It works through the stand-in IBaseFilter/IPin interfaces.
using System;

namespace DirectShowLib.Utils
{
    public static class FilterGraphTools
    {
        /// <summary>
        /// Disconnects every connected pin of the filter and the pin it is connected to; throws on a
        /// failed HRESULT.
        /// </summary>
        public static void DisconnectPins(IBaseFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");
            IEnumPins enumPins;
            var hr = filter.EnumPins(out enumPins);
            DsError.ThrowExceptionForHR(hr);
            if (enumPins == null)
                return;
            try
            {
                var pins = new IPin[1];
                while (enumPins.Next(1, pins, IntPtr.Zero) == 0)
                {
                    var pin = pins[0];
                    try
                    {
                        IPin other;
                        if (pin.ConnectedTo(out other) == 0 && other != null)
                        {
                            hr = other.Disconnect();
                            DsError.ThrowExceptionForHR(hr);
                            hr = pin.Disconnect();
                            DsError.ThrowExceptionForHR(hr);
                            ComUtils.ReleaseComObject(ref other);
                        }
                    }
                    finally
                    {
                        ComUtils.ReleaseComObject(ref pin);
                    }
                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref enumPins);
            }
        }
    }
}
