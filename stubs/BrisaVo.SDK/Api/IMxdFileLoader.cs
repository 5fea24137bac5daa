// Stand-in for the BrisaVo SDK (pressure-mat device SDK): loads a device from its driver file.
namespace BrisaVo.SDK.Api
{
    public interface IMxdFileLoader
    {
        T Load<T>(MxdFileSource source) where T : class;
    }

    public interface IBinarySerializer
    {
        void Serialize(System.IO.Stream stream, object value);
    }
}
