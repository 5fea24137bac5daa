/*
 * Exposes the settings of an open acquisition scope until it is disposed; after Dispose, reading
 * Settings throws ObjectDisposedException.
 */
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon;

public sealed class HalconDeviceConfigurator : IDisposable
{
    private bool _isDisposed;
    private readonly HOpenScopeBase _openScope;

    public HalconDeviceConfigurator(HOpenScopeBase openScope)
    {
        _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
    }

    public IEnumerable<HSetting> Settings
    {
        get
        {
            CheckDisposed();
            return _openScope.Settings;
        }
    }

    private void CheckDisposed()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Only sets the flag; the scope itself is left as it is.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed) return;
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
