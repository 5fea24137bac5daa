using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.T7;
using MelraLin.Utils.Rx;
using MelraLin.Win32;
using MelraLin.Win32.DeviceManagement;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.Collect.T7
{
    public class BodiTrakPadTests
    {
        public BodiTrakPadTests()
        {
            // The pad system logs through the Collect logger; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        private sealed class ImmediateSchedulers : ISchedulers
        {
            public IScheduler CurrentThread => Scheduler.CurrentThread;
            public IScheduler Dispatcher => Scheduler.Immediate;
            public IScheduler UiDispatcher => Scheduler.Immediate;
            public IScheduler Immediate => Scheduler.Immediate;
            public IScheduler NewThread => Scheduler.Immediate;
            public TaskScheduler TaskScheduler => TaskScheduler.Default;
            public IScheduler Default => Scheduler.Immediate;
        }

        private sealed class NoUsbDevices : IWindowsDeviceModel
        {
            public IDisposable AddDeviceCallback(DeviceClassInfo deviceClass, Action<DeviceInfo, DeviceEventTypeEnum> callback,
                Func<DeviceInfo, bool> filter = null) => Disposable.Empty;

            public IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(DeviceClassInfo deviceClass,
                Func<DeviceInfo, bool> filter = null) => Observable.Never<IChangeSet<DeviceInfo>>();

            public void Dispose() { }
        }

        private sealed class ClockFactory : IPrecisionClockFactory
        {
            public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
            public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
            public IPrecisionClock CreateClock(bool highPrecision) => throw new InvalidOperationException("no clock before a pad streams");
            public void Dispose() { }
        }

        [Fact]
        public void Without_the_T7_SDK_library_no_pad_system_is_made_and_the_error_names_the_library()
        {
            // The SDK (dependencies\<bitness>\T7\fsa.dll) is not shipped here, so its first use fails before any device is opened.
            var error = Assert.Throws<TypeInitializationException>(() =>
                new HardwareSystemBodiTrak(new NoUsbDevices(), new ClockFactory(), new HardwareSettings(), new ImmediateSchedulers()));

            var loaderError = Assert.IsType<NativeLibLoaderException>(error.InnerException);
            var missing = Assert.IsType<FileNotFoundException>(loaderError.InnerException);
            Assert.EndsWith("fsa.dll", missing.FileName);
        }
    }
}
