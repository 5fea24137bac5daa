/*
 * Checks that the DirectShow connectivity service builds its device list from an
 * IDSFilterEnumerator and turns a listed identifier into a video source. Each test builds the
 * service over three test doubles: a device model whose change set never emits, graph settings
 * left at their defaults, and an enumeration whose Current array can be swapped between updates.
 * The test enumeration reports filters only after its own Update has run, so the expected device
 * lists hold only if UpdateAsync triggers that Update. The second test swaps Current and updates
 * again to show that a device is removed.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.VideoDirectShow
{
    /// <summary>
    /// The DirectShow connectivity service lists what the filter enumeration of the video input category finds,
    /// each device identified by its moniker display name.
    /// </summary>
    public class HardwareSystemConnectivityServiceVideoDirectShowTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so logging is set up with a broker-type
        /// service before every test body.
        /// </summary>
        public HardwareSystemConnectivityServiceVideoDirectShowTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        [Fact]
        public async Task Devices_IsEmpty_WhenTheEnumerationFindsNone()
        {
            // With an empty enumeration there is nothing to match, so CreateVideoSource returns
            // null instead of throwing for an unknown identifier.
            using var service = new HardwareSystemConnectivityServiceVideoDirectShow(new NoDevices(), new GraphSettings(), null, new Enumeration());
            await service.UpdateAsync();

            Assert.Empty(service.Devices.Items);
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("@device:pnp:cam", VideoSourceTypeEnum.DirectShow)));
        }

        [Fact]
        public async Task Devices_FollowTheEnumeration_AndCreateSourcesNamedAfterTheFilter()
        {
            // The moniker string becomes the device Identifier, and the filter name becomes the
            // Name of the created source.
            var filters = new Enumeration(new Filter("@device:pnp:a", "Cam A"), new Filter("@device:pnp:b", "Cam B"));
            using var service = new HardwareSystemConnectivityServiceVideoDirectShow(new NoDevices(), new GraphSettings(), null, filters);
            await service.UpdateAsync();

            // The identifiers are sorted before comparing, so the test does not depend on the
            // order in which the service stores devices.
            Assert.Equal(
                new[] { "@device:pnp:a", "@device:pnp:b" },
                service.Devices.Items.Select(i => i.Identifier).OrderBy(i => i));
            // IsType checks the concrete type and returns the source typed, so its Name can be
            // read next.
            var source = Assert.IsType<MelraLin.Video.DirectShow.VideoSourceDirectShow>(service.CreateVideoSource(new VideoSourceIdentifier("@device:pnp:b", VideoSourceTypeEnum.DirectShow)));
            Assert.Equal("Cam B", source.Name);
            // Other source types are left to their own connectivity services.
            Assert.Null(service.CreateVideoSource(new VideoSourceIdentifier("@device:pnp:b", VideoSourceTypeEnum.MVS)));

            // A device that no longer enumerates drops out on the next update.
            filters.Current = new[] { new Filter("@device:pnp:b", "Cam B") };
            // The enumeration now reports only Cam B after its Update, so Cam A must disappear
            // from Devices.
            await service.UpdateAsync();
            Assert.Equal("@device:pnp:b", Assert.Single(service.Devices.Items).Identifier);
        }

        /// <summary>
        /// Only the moniker and the name carry data; description and file name are empty strings.
        /// </summary>
        private sealed record Filter(string MonikerString, string Name) : IDSFilter
        {
            public string Description => "";
            public string FileName => "";
        }

        /// <summary>
        /// Current is what a scan would find now; Update copies it into _listed and Filters reads
        /// _listed, so a change to Current is visible only after the next Update.
        /// </summary>
        private sealed class Enumeration(params IDSFilter[] filters) : IDSFilterEnumerator
        {
            public IDSFilter[] Current { get; set; } = filters;
            private IDSFilter[] _listed = Array.Empty<IDSFilter>();
            public void Update() => _listed = Current;
            public IEnumerable<IDSFilter> Filters => _listed;
        }

        /// <summary>
        /// AddDeviceCallback throws NotSupportedException if it is called, and the change set never
        /// emits, so no device event reaches the service.
        /// </summary>
        private sealed class NoDevices : IWindowsDeviceModel
        {
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback, Func<DeviceInfo, bool> filter = null)
                => throw new NotSupportedException();

            public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass, Func<DeviceInfo, bool> filter = null)
                => Observable.Never<IChangeSet<DeviceInfo>>();

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Every property keeps its default: the debug switches are off, DVDelay is zero, and the
        /// directory and profile are null.
        /// </summary>
        private sealed class GraphSettings : IDSGraphSettings
        {
            public bool DebugDirectshowGraphLogging { get; set; }
            public DirectoryInfo DebugDirectshowGraphLoggingDirectory { get; set; }
            public bool DebugDirectshowGraphROT { get; set; }
            public bool DebugDirectshowVerboseIC { get; set; }
            public TimeSpan DVDelay { get; set; }
            public string OverrideScreenCaptureWmEncProfile { get; set; }
        }
    }
}
