using SpinnakerNET;
using SpinnakerNET.GenApi;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// GigE address handling over a Spinnaker camera. Wraps
/// <c>GevDeviceIsWrongSubnet</c> and <c>GevDeviceAutoForceIP</c>. See
/// <see cref="IGigEAddressNodes"/>.
/// </summary>
internal sealed class SpinnakerGigEAddressNodes : IGigEAddressNodes
{
    private readonly IManagedCamera _camera;

    public SpinnakerGigEAddressNodes(IManagedCamera camera)
    {
        _camera = camera;
    }

    public bool IsWrongSubnet
    {
        get
        {
            var node = _camera.TLDevice?.GevDeviceIsWrongSubnet;
            // A missing or unreadable node reads as not on the wrong subnet, so no IP change is
            // attempted.
            return node is not null && node.IsReadable && node.Value;
        }
    }

    public void AutoForceIp()
    {
        // AutoForceIP: camera retargets itself to a network-compatible IP.
        _camera.TLDevice?.GevDeviceAutoForceIP.Execute();
    }
}
