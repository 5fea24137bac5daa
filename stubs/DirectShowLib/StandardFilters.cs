// Stand-in for DirectShowLib (COM interop for DirectShow): the standard filters the code creates by class
// (infinite tee, file readers, AVI splitter, file writer, Video Mixing Renderer 9). There is no DirectShow
// here: each filter has no pins, so nothing connects to it; the file readers keep the file they are given.
using System;

namespace DirectShowLib
{
    /// <summary>Base of the stand-in filters: a named filter without pins.</summary>
    public abstract class PinlessFilter : IBaseFilter
    {
        private const int S_OK = 0;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private readonly string _name;

        protected PinlessFilter(string name)
        {
            _name = name;
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new NoPins();
            return S_OK;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = _name };
            return S_OK;
        }

        public int QueryVendorInfo(out string pVendorInfo)
        {
            pVendorInfo = null;
            return E_NOTIMPL;
        }
    }

    /// <summary>A pinless source filter that keeps the file it is told to read.</summary>
    public abstract class PinlessFileSource : PinlessFilter, IFileSourceFilter
    {
        private const int S_OK = 0;
        private const int E_POINTER = unchecked((int)0x80004003);

        protected PinlessFileSource(string name)
            : base(name)
        {
        }

        /// <summary>The file given to Load, or null.</summary>
        public string FileName { get; private set; }

        public int Load(string pszFileName, AMMediaType pmt)
        {
            if (pszFileName == null) return E_POINTER;
            FileName = pszFileName;
            return S_OK;
        }
    }

    public class InfTee : PinlessFilter
    {
        public InfTee() : base("Infinite Pin Tee Filter") { }
    }

    public class AsyncReader : PinlessFileSource
    {
        public AsyncReader() : base("File Source (Async.)") { }
    }

    public class WMAsfReader : PinlessFileSource
    {
        public WMAsfReader() : base("WM ASF Reader") { }
    }

    public class AviSplitter : PinlessFilter
    {
        public AviSplitter() : base("AVI Splitter") { }
    }

    public class FileWriter : PinlessFilter, IFileSinkFilter
    {
        private const int S_OK = 0;
        private const int E_POINTER = unchecked((int)0x80004003);

        public FileWriter() : base("File writer") { }

        /// <summary>The file given to SetFileName, or null.</summary>
        public string FileName { get; private set; }

        public int SetFileName(string pszFileName, AMMediaType pmt)
        {
            if (pszFileName == null) return E_POINTER;
            FileName = pszFileName;
            return S_OK;
        }
    }

    public class VideoMixingRenderer9 : PinlessFilter
    {
        public VideoMixingRenderer9() : base("Video Mixing Renderer 9") { }
    }
}
