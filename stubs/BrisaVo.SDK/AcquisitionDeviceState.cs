// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the states a device goes through.
namespace BrisaVo.SDK
{
    public enum AcquisitionDeviceState
    {
        NotInitialized,
        Initialized,
        OPENED,
        Running,
        Error,
        DisposingOrClosing
    }
}
