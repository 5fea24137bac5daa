/*
 * Immutable name-and-message pair describing a refused calibration request.
 */
namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed class RequestToCalibrateDenied
  {
    public readonly string Message;
    public readonly string Name;

    public RequestToCalibrateDenied(string name, string message)
    {
      this.Message = message;
      this.Name = name;
    }
  }
}
