// Stand-in for DirectShowLib (COM interop for DirectShow): the null renderer (CLSID_NullRenderer), which
// discards every sample it gets. It has no pins here, so nothing connects to it.
namespace DirectShowLib
{
    public class NullRenderer : IBaseFilter
    {
        private const int S_OK = 0;
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new NoPins();
            return S_OK;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "Null Renderer" };
            return S_OK;
        }

        public int QueryVendorInfo(out string pVendorInfo)
        {
            pVendorInfo = null;
            return E_NOTIMPL;
        }
    }
}
