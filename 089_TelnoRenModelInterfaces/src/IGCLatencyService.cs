/*
 * Sets a GCLatencyMode and hands back an IDisposable scope for that setting.
 */
namespace TelnoRen.Model.Interfaces;

public interface IGCLatencyService
{
    IDisposable SetLatencyMode(System.Runtime.GCLatencyMode mode);
}
