// Stand-in for DirectShowLib (COM interop for DirectShow): the sample grabber filter (CLSID_SampleGrabber), the
// ISampleGrabber interface that configures it, the ISampleGrabberCB callback it calls for each sample and the
// IMediaSample a sample is read through. There is no DirectShow here: the grabber keeps its settings but has no
// pins, so nothing connects to it and it never calls its callback.
using System;

namespace DirectShowLib
{
    public interface IMediaSample
    {
        /// <summary>Reads the address of the sample's buffer; returns an HRESULT.</summary>
        int GetPointer(out IntPtr ppBuffer);

        /// <summary>The size of the sample's buffer in bytes.</summary>
        int GetSize();

        /// <summary>Reads the stream times of the sample (100 ns units); returns an HRESULT.</summary>
        int GetTime(out long pTimeStart, out long pTimeEnd);

        /// <summary>0 (S_OK) when the sample is a sync point, 1 (S_FALSE) when not.</summary>
        int IsSyncPoint();

        /// <summary>0 (S_OK) when the sample is a preroll sample, 1 (S_FALSE) when not.</summary>
        int IsPreroll();

        /// <summary>The number of valid bytes in the buffer.</summary>
        int GetActualDataLength();

        /// <summary>
        /// Reads the media type of the sample when it differs from the previous sample's (0, S_OK); 1 (S_FALSE)
        /// with no media type when it is unchanged.
        /// </summary>
        int GetMediaType(out AMMediaType ppMediaType);

        /// <summary>0 (S_OK) when the sample follows a break in the stream, 1 (S_FALSE) when not.</summary>
        int IsDiscontinuity();

        /// <summary>Sets the stream times of the sample (100 ns units); returns an HRESULT.</summary>
        int SetTime(DsLong pTimeStart, DsLong pTimeEnd);
    }

    public interface ISampleGrabberCB
    {
        /// <summary>Called with each sample (callback method 0); the sample is valid only during the call.</summary>
        int SampleCB(double SampleTime, IMediaSample pSample);

        /// <summary>Called with a copy of each sample's buffer (callback method 1).</summary>
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool OneShot);

        /// <summary>Sets the media type the grabber's input pin accepts (null fields accept any).</summary>
        int SetMediaType(AMMediaType pmt);

        /// <summary>Fills pmt with the media type of the input pin's connection; fails when it is not connected.</summary>
        int GetConnectedMediaType(AMMediaType pmt);

        int SetBufferSamples(bool BufferThem);

        /// <summary>Sets the callback and which of its methods to call (0 SampleCB, 1 BufferCB); null removes it.</summary>
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);

        /// <summary>
        /// Copies the last buffered sample into pBuffer (at most pBufferSize bytes; with a zero pBuffer only the
        /// size needed is returned in pBufferSize); returns an HRESULT.
        /// </summary>
        int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer);
    }

    public class SampleGrabber : IBaseFilter, ISampleGrabber
    {
        private const int S_OK = 0;
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int E_POINTER = unchecked((int)0x80004003);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

        private AMMediaType _acceptedMediaType;
        private ISampleGrabberCB _callback;
        private int _callbackMethod;
        private bool _oneShot;
        private bool _bufferSamples;

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new NoPins();
            return S_OK;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "SampleGrabber" };
            return S_OK;
        }

        public int QueryVendorInfo(out string pVendorInfo)
        {
            pVendorInfo = null;
            return E_NOTIMPL;
        }

        public int SetOneShot(bool OneShot)
        {
            _oneShot = OneShot;
            return S_OK;
        }

        public int SetMediaType(AMMediaType pmt)
        {
            if (pmt == null) return E_POINTER;
            _acceptedMediaType = new AMMediaType { majorType = pmt.majorType, subType = pmt.subType, formatType = pmt.formatType };
            return S_OK;
        }

        /// <summary>The grabber has no input pin to connect, so it is never connected.</summary>
        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (pmt == null) return E_POINTER;
            return VFW_E_NOT_CONNECTED;
        }

        public int SetBufferSamples(bool BufferThem)
        {
            _bufferSamples = BufferThem;
            return S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            if (WhichMethodToCallback != 0 && WhichMethodToCallback != 1) return E_INVALIDARG;
            _callback = pCallback;
            _callbackMethod = WhichMethodToCallback;
            return S_OK;
        }

        /// <summary>Samples are buffered only when asked for, and the grabber is never connected, so none is there to copy.</summary>
        public int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer)
        {
            if (!_bufferSamples) return E_INVALIDARG;
            return VFW_E_NOT_CONNECTED;
        }
    }

    /// <summary>The pin enumerator of a stand-in filter without pins: always at its end.</summary>
    internal sealed class NoPins : IEnumPins
    {
        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            if (pcFetched != IntPtr.Zero) System.Runtime.InteropServices.Marshal.WriteInt32(pcFetched, 0);
            return cPins == 0 ? 0 : 1;
        }

        public int Reset()
        {
            return 0;
        }
    }
}
