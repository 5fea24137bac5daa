/*
 * Device status: working, or failed during init, read or shutdown.
 */
namespace MeXCore
{
  public enum DeviceState
  {
    OK,
    InitError,
    ReadError,
    ShutdownError
  }
}
