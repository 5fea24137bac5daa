using System.Linq.Expressions;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Take;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect;

public sealed class HardwareSystemTakes : IHardwareSystemForcePlate, IHardwareSystemPressurePad, IHardwareSystemTakes, IHardwareSystemVideo, IDisposable
{
    private readonly DebugSettings _debugSettings;
    private readonly string? _takeDrivenFilePath;
    private readonly HardwareSystemTakesConnectivityService _connectivityService;

    public HardwareSystemTakes(
        HardwareSettings hwSettings,
        DebugSettings debugSettings,
        DeviceLayoutSettings deviceLayoutSettings,
        IFileDeleteHelper fileDeleteHelper,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IFileStorageService fileStorageService,
        ITakeDataFilesService takeDataFilesService,
        ISchedulers schedulers,
        IApplicationPaths applicationPaths,
        string? takeDrivenFilePath = null)
    {
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(hwSettings);
        ArgumentNullException.ThrowIfNull(deviceLayoutSettings);
        ArgumentNullException.ThrowIfNull(fileDeleteHelper);
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(fileStorageService);
        ArgumentNullException.ThrowIfNull(takeDataFilesService);

        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        _takeDrivenFilePath = takeDrivenFilePath;
        _connectivityService = new(
            debugSettings,
            fileDeleteHelper,
            clockFactory,
            timerFactory,
            fileStorageService,
            takeDataFilesService,
            hwSettings,
            deviceLayoutSettings,
            schedulers,
            applicationPaths);

        _streamerFactoryForcePlate = new HardwareSystemStreamerFactoryGeneric<ForcePlateIdentifier, IForcePlateStreamer>((id) => { return _connectivityService.TryCreateStreamer(id); });
        _streamerFactoryPressurePad = new HardwareSystemStreamerFactoryGeneric<PressurePadIdentifier, IPressurePadStreamer>((id) => { return _connectivityService.TryCreateStreamer(id); });

        LoadTakes();
    }

    TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType[] IHardwareSystem<TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>.Types => _typesForcePlate;
    TelnoRen.Collect.HardwareVersions.PressurePadDeviceType[] IHardwareSystem<TelnoRen.Collect.HardwareVersions.PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.Types => _typesPressurePad;
    public VideoSourceTypeEnum[] Types { get; } = [VideoSourceTypeEnum.Virtual
        
#if EXPERIMENTAL
            , VideoSourceTypeEnum.Flir
#endif
    ];

    private readonly TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType[] _typesForcePlate = EnumExtensions.GetValues<TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType>().ToArray();
    private readonly TelnoRen.Collect.HardwareVersions.PressurePadDeviceType[] _typesPressurePad = EnumExtensions.GetValues<TelnoRen.Collect.HardwareVersions.PressurePadDeviceType>().ToArray();

    public IHardwareSystemInitializer Initializer { get; } = new DummyInitializer();

    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);
    private bool _isDisposed;

    public void StartInitialization()
    {
        Initializer.Initialize();
    }

    private readonly IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> _streamerFactoryPressurePad;
    private readonly IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> _streamerFactoryForcePlate;
    IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> IHardwareSystem<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>.ConnectivityService => _connectivityService;
    IHardwareSystemConnectivityService<TelnoRen.Collect.HardwareVersions.PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress> IHardwareSystem<TelnoRen.Collect.HardwareVersions.PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>.ConnectivityService => _connectivityService;
    public IHardwareSystemConnectivityService<TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService => _connectivityService;
    IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> IHardwareSystemStreamer<TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress, IForcePlateStreamer>.StreamerFactory => _streamerFactoryForcePlate;
    IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> IHardwareSystemStreamer<TelnoRen.Collect.HardwareVersions.PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress, IPressurePadStreamer>.StreamerFactory => _streamerFactoryPressurePad;
    IHardwareSystemTakesConnectivityService IHardwareSystemTakes.ConnectivityService => _connectivityService;
    public IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _connectivityService;

    private void LoadTakes()
    {
        DirectoryInfo? takesDirectory = null;

        string? possibleTakesFolder = new[]
        {
            @"..\..\..\TestData",
            @"C:\ProgramData\TelnoRen\TestData",
            AppDomain.CurrentDomain.BaseDirectory + @"\..\..\..\..\TestData",
            AppDomain.CurrentDomain.BaseDirectory + @"\..\..\..\TestData"
        }.FirstOrDefault(Directory.Exists);

        if (possibleTakesFolder == null)
        {
            var executingDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            if (executingDir.Exists)
            {
                takesDirectory = executingDir;
                Log.Collect.Debug("Using executing folder:\n" + takesDirectory);
            }
        }
        else
        {
            takesDirectory = new DirectoryInfo(possibleTakesFolder);
            Log.Collect.Debug("Using found test resources at" + takesDirectory.FullName);
        }

        if (takesDirectory == null || !takesDirectory.Exists)
        {
            Log.Collect.Warn("No takes found for fake motion plate devices.");
            return;
        }

        var takesFakeMp4 = new[] {
            new TestTakeInfo(null, "MP4 - No person", TestTakeSwingType.NoPerson, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\MP4 - No person (no video).take"))),
            new TestTakeInfo(null, "MP4 - Standing still", TestTakeSwingType.StandingStill, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\MP4 - Standing still (no video).take"))),
            new TestTakeInfo(null, "MP4 - Side stepping", TestTakeSwingType.IrregularMotion, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\MP4 - Side stepping (no video).take"))),
            new TestTakeInfo(null, "MP4 - Normal golf swing", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\MP4 - Normal swing (no video).take")))
        };

        var takesFakeMp5 = new[] {
            new TestTakeInfo(null, "MP5 - Normal golf swing", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\MP5 - Normal swing (no video).take")))
        };

        var takesFakeBalancePlate = new[] {
            new TestTakeInfo(null, "BP1 - No person", TestTakeSwingType.NoPerson, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\BP1 - No person (no video).take"))),
            new TestTakeInfo(null, "BP1 - Standing still", TestTakeSwingType.StandingStill, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\BP1 - Standing still (no video).take"))),
            new TestTakeInfo(null, "BP1 - Golf swing (Golfer Three)", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\BP1 - Normal swing (no video).take"))),
            new TestTakeInfo(null, "Jumper One - 2016-05-06 - 35 (no video)", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Fake device takes\Jumper One - 2016-05-06 - 35 (no video).take")))
        };

        var takesBaseball = new[]
        {
            new TestTakeInfo(null, "Baseball - Normal", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Baseball\Batter One - 2018-03-13 - 262 (no video -recompressed).take"))),
            new TestTakeInfo(null, "Baseball w/Pressure - Normal", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Baseball\ABCA Day 2 - 2018-01-05 - 173 (no video - recompressed).take")))
        };
        var dualPlateTake = new[]
        {
            new TestTakeInfo(null, "Dual 50x60 Golf Swing", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\golf dual plate 5060\Golfer One - 2020-10-07 - 13000.take"))),
        };
        var takesSkijump = new[]
        {
            new TestTakeInfo(null, "Skijump - Normal", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Skijump\Jumper Two - 2016-05-06 - 43 (no video).take"))),
        };
        var takesDualMetricMotionPlate = new[]
        {
            new TestTakeInfo(null, "Dual motion plate 5060", TestTakeSwingType.Normal, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Dual motion plate\Golfer Two - 2021-06-14 - 14161.take"))),
        };

        var takesNBA = new[]
        {
            new TestTakeInfo(null, "IMTP - Fail", TestTakeSwingType.Undefined, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Assessment Testing\IMTP Failure\Athlete One - 2022-09-02 - 794 (no video).take"))),
            new TestTakeInfo(null, "IMTP - Success", TestTakeSwingType.Undefined, new FileInfo(Path.Combine(takesDirectory.FullName, @"Takes\Assessment Testing\IMTP\Athlete Two - 2022-09-02 - 795 (no video).take"))),
        };

        var takesFakeBalancePlateV2 = takesFakeMp4.Select(t => new TestTakeInfo(new SensorPlateVersion06_BalancePlate2().Version, t.Name.Replace("MP4", "BP2 (fake)"), t.TakeSwingType, t.TakeFilepath));
        var takesFakeMp5v2 = takesFakeMp4.Select(t => new TestTakeInfo(new SensorPlateVersion08_MotionPlate5().Version, t.Name.Replace("MP4", "MP5 (fake)"), t.TakeSwingType, t.TakeFilepath));
        var takesFakeMp6 = takesFakeMp5.Select(t => new TestTakeInfo(new SensorPlateVersion14_MotionPlate6().Version, t.Name.Replace("MP5", "MP6 (fake)"), t.TakeSwingType, t.TakeFilepath));
        var takes = new List<TestTakeInfo>();
        takes.AddRange(takesFakeMp4);
        takes.AddRange(takesFakeMp5);
        takes.AddRange(dualPlateTake);
        takes.AddRange(takesFakeMp5v2);
        takes.AddRange(takesFakeMp6);
        takes.AddRange(takesFakeBalancePlate);
        takes.AddRange(takesFakeBalancePlateV2);
        takes.AddRange(takesBaseball);
        takes.AddRange(takesSkijump);
        takes.AddRange(takesDualMetricMotionPlate);
        takes.AddRange(takesNBA);

        var miscVideoFile = new FileInfo(Path.Combine(takesDirectory.FullName, @"MiscVideo\Test User - 2023 0608 135908 Flir Blackfly S Bfs-U3-16S2c Face On Left.mp4"));
        takes.Add(new TestTakeInfo(null, "video test", TestTakeSwingType.Undefined, miscVideoFile));

        takes.Add(new TestTakeInfo(null, "tester4", TestTakeSwingType.Undefined, new FileInfo(Path.Combine(takesDirectory.FullName, @"TakesV1\tester4.take"))));

        takes.Add(new TestTakeInfo(
            null, 
            "Dual Pressure Plate (2023) - Fixed thumbs in the middle", 
            TestTakeSwingType.Undefined, 
            new FileInfo(Path.Combine(takesDirectory.FullName, @"Dual Pressure Plate\fixed thumbs in the middle.take"))));

        foreach (var takeInfo in takes)
        {
            if(!takeInfo.TakeFilepath.Exists)
            {
                Log.Collect.Warn($"Take file does not exist: {takeInfo.TakeFilepath.FullName}");
                continue;
            }
            _connectivityService.AddTake(takeInfo);
        }
        
        if (!string.IsNullOrEmpty(_takeDrivenFilePath))
        {
            var cliTakeFile = new FileInfo(_takeDrivenFilePath);
            if (cliTakeFile.Exists)
            {
                var cliTakeInfo = new TestTakeInfo(
                    null,
                    "CLI: " + cliTakeFile.Name,
                    TestTakeSwingType.Normal,
                    cliTakeFile);
                _connectivityService.AddTake(cliTakeInfo);

                _debugSettings.EnableTakeBasedHardwareSystem = true;
                _debugSettings.TakeDrivenCliFilePath = _takeDrivenFilePath;
                var takeIndex = _connectivityService.Takes.Count - 1;
                _connectivityService.SetTake(takeIndex);
                Log.Collect.Info($"CLI take-driven hardware enabled with: {_takeDrivenFilePath}");
                return;
            }
            else
            {
                Log.Collect.Warn($"CLI take-driven file does not exist: {_takeDrivenFilePath}");
            }
        }

        _connectivityService.SetTake(_debugSettings.TestDeviceTakeIndex);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public sealed class DummyInitializer : ReactiveObject, IHardwareSystemInitializer
    {
        public string? Error { get; set; }
        public string? Warning { get; set; }
        private bool _initialized;

        public bool Initialized
        {
            get => _initialized;
            set => this.RaiseAndSetIfChanged(ref _initialized, value);
        }

        public bool Initialize()
        {
            Initialized = true;
            return true;
        }
    }
}
