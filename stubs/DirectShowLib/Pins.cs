// Stand-in for DirectShowLib (COM interop for DirectShow): pins, their enumerators and the media types
// they offer. There is no DirectShow here, so no object implements them.
using System;

namespace DirectShowLib
{
    public enum PinDirection
    {
        Input = 0,
        Output = 1
    }

    /// <summary>PIN_INFO: the filter that owns the pin, its direction and name.</summary>
    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        public string name;
    }

    public interface IPin
    {
        int Connect(IPin pReceivePin, AMMediaType pmt);

        int Disconnect();

        int ConnectedTo(out IPin ppPin);

        int ConnectionMediaType(AMMediaType pmt);

        int QueryPinInfo(out PinInfo pInfo);

        int QueryDirection(out PinDirection pPinDir);

        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IEnumPins
    {
        /// <summary>Fetches up to cPins pins; returns 0 (S_OK) when all were fetched, 1 (S_FALSE) at the end.</summary>
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);

        int Reset();
    }

    public interface IEnumMediaTypes
    {
        /// <summary>Fetches up to cMediaTypes media types; returns 0 (S_OK) when all were fetched, 1 (S_FALSE) at the end.</summary>
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);

        int Reset();
    }

    /// <summary>
    /// The property set a pin answers its category through (AMPROPSETID_Pin, AMPROPERTY_PIN_CATEGORY).
    /// </summary>
    public interface IKsPropertySet
    {
        int Get(Guid guidPropSet, int dwPropID, IntPtr pInstanceData, int cbInstanceData, IntPtr pPropData, int cbPropData, out int pcbReturned);
    }

    public static class DsFindPin
    {
        private static readonly Guid AmPropSetIdPin = new Guid("9b00f101-1567-11d1-b3f1-00aa003761c5");
        private const int AmPropertyPinCategory = 0;

        /// <summary>
        /// Returns the index-th (from 0) pin of the filter with the given direction, or null when the filter has
        /// fewer such pins. The pins that are skipped are released.
        /// </summary>
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return Find(vSource, iIndex, pin => pin.QueryDirection(out var dir) == 0 && dir == vDir);
        }

        /// <summary>
        /// Returns the index-th (from 0) pin of the filter whose pin category (read through IKsPropertySet) is
        /// the given one, or null when there is none.
        /// </summary>
        public static IPin ByCategory(IBaseFilter vSource, Guid pinCategory, int iIndex)
        {
            return Find(vSource, iIndex, pin => GetPinCategory(pin) == pinCategory);
        }

        private static IPin Find(IBaseFilter vSource, int iIndex, Func<IPin, bool> matches)
        {
            if (vSource == null || vSource.EnumPins(out var enumPins) < 0 || enumPins == null)
            {
                return null;
            }

            try
            {
                var pins = new IPin[1];
                while (enumPins.Next(1, pins, IntPtr.Zero) == 0)
                {
                    var pin = pins[0];
                    if (matches(pin))
                    {
                        if (iIndex == 0)
                        {
                            return pin;
                        }
                        iIndex--;
                    }
                    ComUtils.ReleaseComObject(ref pin);
                }
                return null;
            }
            finally
            {
                ComUtils.ReleaseComObject(ref enumPins);
            }
        }

        private static Guid? GetPinCategory(IPin pin)
        {
            if (pin is not IKsPropertySet propertySet)
            {
                return null;
            }

            var size = 16;
            var buffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
            try
            {
                var hr = propertySet.Get(AmPropSetIdPin, AmPropertyPinCategory, IntPtr.Zero, 0, buffer, size, out var returned);
                if (hr < 0 || returned != size)
                {
                    return null;
                }
                return System.Runtime.InteropServices.Marshal.PtrToStructure<Guid>(buffer);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
            }
        }
    }
}
