using System;
using System.Runtime.InteropServices;
using MediaFoundation;

namespace TelnoRen.Video.DirectShow.VideoAllocators.EVRPresenter
{
    public static class MFReplacements
    {
        /// <summary>
        /// Gets IMFGetService through punkObject's IUnknown and releases that wrapper afterwards; an
        /// object without it throws InvalidCastException. A failed lookup comes back as an HRESULT.
        /// </summary>
        public static int MyGetService(object punkObject, Guid guidService, Guid riid, out object ppvObject)
        {
            IMFGetService pService = null;
            try
            {
                IntPtr pUnk = Marshal.GetIUnknownForObject(punkObject);
                try
                {
                    pService = (IMFGetService)Marshal.GetUniqueObjectForIUnknown(pUnk);
                }
                finally
                {
                    Marshal.Release(pUnk);
                }
                return pService.GetService(guidService, riid, out ppvObject);
            }
            finally
            {
                if (pService != null)
                    Marshal.ReleaseComObject(pService);
            }
        }
    }
}
