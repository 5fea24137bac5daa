// Stand-in for DirectShowLib (COM interop for DirectShow): the configuration interfaces of capture
// filters and pins the code calls (stream formats, crossbar routing, property pages, property bags).
// There is no DirectShow here, so no object implements them.
using System;

namespace DirectShowLib
{
    public interface IAMStreamConfig
    {
        int GetNumberOfCapabilities(out int piCount, out int piSize);

        /// <summary>Reads media type number iIndex and its capability block (written to pSCC); returns an HRESULT.</summary>
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);

        /// <summary>Sets the output format of the pin (null resets it to the pin's default); returns an HRESULT.</summary>
        int SetFormat(AMMediaType pmt);

        /// <summary>Reads the current output format of the pin; returns an HRESULT.</summary>
        int GetFormat(out AMMediaType pmt);
    }

    public interface IAMCrossbar
    {
        int get_PinCounts(out int OutputPinCount, out int InputPinCount);

        int get_IsRoutedTo(int OutputPinIndex, out int InputPinIndex);

        int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType);

        /// <summary>Routes input pin InputPinIndex to output pin OutputPinIndex; returns an HRESULT.</summary>
        int Route(int OutputPinIndex, int InputPinIndex);
    }

    /// <summary>CAUUID: a CoTaskMem array of GUIDs (cElems entries at pElems).</summary>
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    public interface IAMVfwCompressDialogs
    {
        int ShowDialog(VfwCompressDialogs iDialog, IntPtr hwnd);
    }

    public interface IPropertyBag
    {
        /// <summary>Reads a named property; returns an HRESULT.</summary>
        int Read(string pszPropName, out object pVar, object pErrorLog);
    }

    public interface ICreateDevEnum
    {
        /// <summary>
        /// Gives an enumerator of the monikers of one filter category; returns 1 (S_FALSE) with no enumerator
        /// when the category is empty.
        /// </summary>
        int CreateClassEnumerator(Guid pType, out System.Runtime.InteropServices.ComTypes.IEnumMoniker ppEnumMoniker, int dwFlags);
    }

    /// <summary>
    /// The system device enumerator. There are no DirectShow filters registered here, so every category is
    /// empty.
    /// </summary>
    public class CreateDevEnum : ICreateDevEnum
    {
        private const int S_FALSE = 1;

        public int CreateClassEnumerator(Guid pType, out System.Runtime.InteropServices.ComTypes.IEnumMoniker ppEnumMoniker, int dwFlags)
        {
            ppEnumMoniker = null;
            return S_FALSE;
        }
    }
}
