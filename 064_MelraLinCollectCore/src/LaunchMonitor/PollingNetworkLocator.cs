namespace MelraLin.Collect.Core.LaunchMonitor;

using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;

/// <summary>
/// Performs a continue conection check between the local computer and a <br />
/// you must dispose this class
/// </summary>
public sealed class PollingNetworkLocator
    : IDisposable
{
    private readonly IPingService _pingService;
    private readonly IObservableList<IPEndPoint> _availableLocations;
    private bool _isDisposed;
    private readonly ITcpConnectionTester _tcpConnectionTester;

    /// <summary>
    /// Initializes a new instance of the <see cref="PollingNetworkLocator"/> class.
    /// </summary>
    /// <param name="possibleEndPoints">The possible end points.</param>
    /// <param name="enablePolling">The enable polling.</param>
    /// <param name="schedulers">The schedulers.</param>
    /// <param name="pingService">The ping service.</param>
    /// <param name="tcpConnectionTester">The TCP connection tester.</param>
    public PollingNetworkLocator(
        IObservableList<IPEndPoint> possibleEndPoints,
        IObservable<bool> enablePolling,
        ISchedulers schedulers,
        IPingService? pingService = null,
        ITcpConnectionTester? tcpConnectionTester = null)
    {
        ArgumentNullException.ThrowIfNull(enablePolling);
        ArgumentNullException.ThrowIfNull(schedulers);

        _pingService = pingService ?? new PingService();
        _tcpConnectionTester = tcpConnectionTester ?? new TcpConnectionTester();

        // Every 5 seconds while enablePolling is true, each possible end point is re-evaluated.
        // Switching to false stops the timer, so the list keeps its last result.
        _availableLocations = possibleEndPoints
            .Connect()
            .AutoRefreshOnObservable(_ => Observable
                .Timer(5.s(), 5.s(), schedulers.Default)
                .SwitchWithEmpty(enablePolling))
            .ObserveOn(schedulers.Default)
            .Filter(v => _pingService.TryPing(v))
            .Filter(v => _tcpConnectionTester.TryConnect(v))
            .DistinctValues(v => v)
            .AsObservableList();
    }

    public IObservableList<IPEndPoint> AvailableLocations => _availableLocations;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _availableLocations.Dispose();
            // The services are disposed even when they were injected, so callers must not share
            // them elsewhere.
            _pingService.Dispose();
            _tcpConnectionTester.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
