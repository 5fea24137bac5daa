/*
 * Declares the contracts between the collection layer and its hardware in two layers: devices
 * (IDataAgnosticDevice, IDataDevice and their force plate, pressure pad, launch monitor and test
 * forms) that report status and read data, and models (IDataAgnosticDeviceModel,
 * IDataDeviceModel<TDataFrame> and their specialisations) that each wrap one device. A model
 * exposes its device through Device and a narrower typed property, and raises DataReceived with
 * frames of its type parameter between Started and Stopped. Launch monitor devices raise
 * parameterless Action events, so a handler reads the matching property to get the new value. The
 * other interfaces describe the data carried: pressure samples as integer grids, and golf launch,
 * landing, trajectory and stroke records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using TelnoRen.Common;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common.Units;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Audio;
using TelnoRen.Collect.Interfaces.Structures;

namespace TelnoRen.Collect.Interfaces
{
    /// <summary>
    /// Audio model whose frames are short samples; it adds trigger events and a trigger percentage
    /// on top of the generic model members.
    /// </summary>
    public interface IAudioDeviceModel : IDataDeviceModel<short>
    {
        event Action<double> AudioValueChanged;

        /// <summary>
        /// AudioTriggered carries a double and a TimeSpan; AudioUnTriggered pairs with it, and
        /// IsTriggered exposes the state between the two events.
        /// </summary>
        event Action<double, TimeSpan> AudioTriggered;

        event Action AudioUnTriggered;

        double AudioTriggerPercent { get; set; }

        bool IsTriggered { get; }

        void SetDevice(AudioDevice audioDevice);

        AudioDevice AudioDevice { get; set; }
        
        /// <summary>
        /// Start and Stop share their signatures with the inherited IDataDeviceModel members, so
        /// one public implementation satisfies both.
        /// </summary>
        void Start();

        void Stop();
    }

    /// <summary>
    /// One sampled ball position on three axes with its time; the interface fixes no units.
    /// </summary>
    public interface IBallTrajectoryPoint
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double Time { get; set; }
    }

    /// <summary>
    /// Club trajectory split at impact into pre- and post-impact point lists, each with a nullable
    /// time that is null when not reported.
    /// </summary>
    public interface IClubData
    {
        double? PreClubTime { get; set; }
        double? PostClubTime { get; set; }
        IList<IClubTrajectoryPoint> PreImpactClubTrajectoryPoints { get; set; }
        IList<IClubTrajectoryPoint> PostImpactClubTrajectoryPoints { get; set; }
    }

    /// <summary>
    /// Same shape as a ball trajectory point, plus a Speed and an Offset value.
    /// </summary>
    public interface IClubTrajectoryPoint
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double Speed { get; set; }
        double Time { get; set; }
        double Offset { get; set; }
    }

    /// <summary>
    /// Base for every device: three status flags that callers can check before use, and IDisposable
    /// so the owner disposes the device when done.
    /// </summary>
    public interface IDataAgnosticDevice : IDisposable
    {
        bool IsDeviceConnected { get; }
        bool IsDriverInstalled { get; }
        bool IsLibraryInstalled { get; }
    }

    /// <summary>
    /// Base for every model, independent of frame type: application start and exit hooks,
    /// connectivity and enabled state, and the wrapped device.
    /// </summary>
    public interface IDataAgnosticDeviceModel : IDisposable
    {
        void OnApplicationStartup();
        void OnApplicationExiting();
        void UpdateConnectivity();

        /// <summary>
        /// IsConnected and IsEnabled each have a matching change event below, and IsEnabled is also
        /// settable by callers.
        /// </summary>
        bool IsConnected { get; }
        bool IsEnabled { get; set; }
        string DeviceTypeName { get; }
        TelnoRen.Common.DeviceType DeviceType { get; }
        bool PollConnectivity { get; set; }
        object SyncRoot { get; }
        /// <summary>
        /// Typed at the base level; derived models also expose the same role through narrower
        /// properties such as DataDevice, ForcePlateDevice or PressurePadDevice.
        /// </summary>
        IDataAgnosticDevice Device { get; }

        event EventHandler ConnectedChanged;
        event EventHandler EnabledChanged;
    }

    /// <summary>
    /// Device that produces data; it adds Initialize, Start and Stop to the status flags of
    /// IDataAgnosticDevice.
    /// </summary>
    public interface IDataDevice : IDataAgnosticDevice
    {
        void Initialize();
        void Start();
        void Stop();
    }

    /// <summary>
    /// Generic model whose DataReceived event carries a list of TDataFrame frames in
    /// DataReceivedEventArgs2; Started and Stopped are the events paired with Start and Stop.
    /// </summary>
    public interface IDataDeviceModel<TDataFrame> : IDataAgnosticDeviceModel
    {
        event DataReceivedEventHandler2<TDataFrame> DataReceived;
        event EventHandler Started;
        event EventHandler Stopped;

        void Start();
        void Stop();

        IDataDevice DataDevice { get; }
    }

    public interface IDataDeviceSample
    {
        TimeSpan TimeStamp { get; set; }
    }

    /// <summary>
    /// Lists IDataAgnosticDevice again even though IDataDevice already inherits it; C# allows this
    /// and it adds no members.
    /// </summary>
    public interface IForcePlateDevice : IDataDevice, IDataAgnosticDevice
    {
        int SampleRate { get; }
        bool Measuring { get; }

        bool Ready { get; }
        /// <summary>
        /// State uses ForcePlateDeviceState with its values Idle, Measuring and Error, and sits
        /// alongside the separate Measuring and Ready flags.
        /// </summary>
        ForcePlateDeviceState State { get; }
        bool IsZeroSet { get; }

        /// <summary>
        /// Raised through the parameterless DeviceEventHandler, so a handler reads IsZeroSet or
        /// GetZeroSetData to learn the result.
        /// </summary>
        event DeviceEventHandler ZeroSetPerformed;

        /// <summary>
        /// GetSerialNumber selects one physical plate through FPPhysicalDevice, which has the
        /// values Vertical and Horizontal.
        /// </summary>
        int NumPhysicalDevices { get; }

        /// <summary>
        /// Resets the hardware
        /// </summary>
        void Reset();

        /// <summary>
        /// Made this function non-blocking. It will internally read data and find the average.
        /// </summary>
        void ZeroSet();

        /// <summary>
        /// Reads frames of data from the device synchronously.
        /// </summary>
        /// <param name="timeout">The timeout value of how long to wait for the frames of data.</param>
        IDataVector[] Read(TimeSpan timeout);

        SIMass[] GetZeroSetData();

        string GetSerialNumber(FPPhysicalDevice physicalDevice);
    }

    /// <summary>
    /// Callback contract receiving the same IDataVector arrays that DataReceivedEventArgs carries,
    /// plus measure start and stop notifications.
    /// </summary>
    public interface IForcePlateListener
    {
        void OnDataReceived(IDataVector[] data);
        void OnMeasureStart();
        void OnMeasureStop();
    }

    public interface IForcePlateModel : IDataDeviceModel<TODOForcePlateFrame>
    {
        /// <summary>
        /// Carries ZeroSetEvents values (ZeroSetting, ZeroSettingOK or ZeroSettingFailed), whereas
        /// the device signals zero set only through a parameterless event.
        /// </summary>
        event Action<ZeroSetEvents> ZeroSetStateChanged;
        event Action<DeviceState> StateChanged;
        event EventHandler<DataReceivedEventArgs> DataReceived;

        IForcePlateDevice ForcePlateDevice { get; }
        bool Measuring { get; }
        bool IsZeroSet { get; }
        /// <summary>
        /// Model state is typed DeviceState, a different type from the device's
        /// ForcePlateDeviceState.
        /// </summary>
        DeviceState State { get; }

        int SampleRate { get; }
        int NumPhysicalDevices { get; }

        void ZeroSet();
        /// <summary>
        /// The model-level counterpart of the device's Reset method.
        /// </summary>
        void ResetDevice();

        bool Ready { get; }
        
        SIMass[] GetZeroSetData();
        SIMass GetZeroSetWeight();
        void SwapVerticalAndHorizontalChannels();
        string GetSerialNumber(FPPhysicalDevice device);
        ICollection<ForcePlateDeviceType> GetConnectedDevices();
    }

    /// <summary>
    /// The numeric fields are not nullable, so Valid is the only way a landing record marks itself
    /// unusable.
    /// </summary>
    public interface ILandingData
    {
        bool Valid { get; set; }
        double Time { get; set; }
        double Carry { get; set; }
        double Side { get; set; }
        double HorizontalAngle { get; set; }
        double VerticalAngle { get; set; }
        double Speed { get; set; }
    }

    /// <summary>
    /// Every measurement is nullable, so a monitor can leave any value it does not report as null.
    /// </summary>
    public interface ILaunchData
    {
        double? ClubSpeed { get; set; }
        double? BallSpeed { get; set; }
        double? SmashFactor { get; set; }

        double? BallHorizontalAngle { get; set; }
        double? BallVerticalAngle { get; set; }

        double? DynamicLoft { get; set; }
        double? FaceAngle { get; set; }

        double? SpinRate { get; set; }
        double? SpinAxisHorizontal { get; set; }
        double? SpinAxisVertical { get; set; }

        double? ClubPath { get; set; }
        double? AttackAngle { get; set; }
        double? SwingPlaneHorizontal { get; set; }
        double? SwingPlaneVertical { get; set; }

        double? ClubStrikeDirection { get; set; }
        double? ClubStrikeDirectionVertical { get; set; }

        double? DCOR { get; set; }
        double? BackspinMagnitude { get; set; }
        double? SidespinMagnitude { get; set; }
        double? SidespinMod { get; set; }

        double? ImpactElevation { get; set; }
    }

    /// <summary>
    /// Turns one raw string message into each of six result types, with one method per type; the
    /// caller chooses which method fits a message.
    /// </summary>
    public interface ILaunchMonitorDataParser
    {
        SensorState ParseSensorState(string message);
        TrackerState ParseTrackerState(string message);
        LaunchData ParseLaunchData(string message);
        LandingData ParseLandingData(string message);
        StrokeData ParseStrokeData(string message);
        Structures.StrokeConditions ParseStrokeConditions(string message);
    }

    /// <summary>
    /// Each parameterless On event pairs with a property (OnLaunchData with LaunchData,
    /// OnStrokeData with StrokeData, and so on), so a handler reads that property; this
    /// ConnectedChanged is an Action, unlike the model's EventHandler.
    /// </summary>
    public interface ILaunchMonitorDevice : IDataAgnosticDevice
    {
        event Action ConnectedChanged;
        event Action OnSensorStateChanged;
        event Action OnTrackerStateChanged;
        event Action OnLaunchData;
        event Action OnStrokeData;
        event Action OnStrokeConditionsChanged;

        SensorState SensorState { get; }
        TrackerState TrackerState { get; }
        LaunchData LaunchData { get; }
        StrokeData StrokeData { get; }
        Structures.StrokeConditions StrokeConditions { get; }
        LaunchMonitorType LaunchMonitorType { get; }

        event Action OnClientClosed;

        /// <summary>
        /// IsAvailable is a query method, separate from the inherited IsDeviceConnected flag.
        /// </summary>
        bool IsAvailable();

        void Connect();
    }

    /// <summary>
    /// Not an IDataDeviceModel: it has no frame type, Start or Stop, its device is settable, and
    /// DeviceTypeChanged passes the model itself.
    /// </summary>
    public interface ILaunchMonitorModel : IDataAgnosticDeviceModel
    {
        event Action<ILaunchMonitorModel> DeviceTypeChanged;

        ILaunchMonitorDevice LaunchMonitorDevice { get; set; }
        /// <summary>
        /// Takes a USB device model and returns the LaunchMonitorType values it yields; the current
        /// type is set through LaunchMonitorType.
        /// </summary>
        IList<LaunchMonitorType> GetAvailableDevices(TelnoRen.Utilities.SystemEnvironment.UsbDeviceModel usbDeviceModel);

        LaunchMonitorType LaunchMonitorType { get; set; }

    }

    /// <summary>
    /// Source of test takes; SetTake selects one either by index or by version and swing type, and
    /// the two change events report selection and list changes.
    /// </summary>
    public interface IMotionPlateTestDevices
    {
        event EventHandler SelectedTakeChanged;

        TestTakeInfo SelectedTake { get; }
        TestTakeInfo[] Takes { get; }
        int SelectedTakeIndex { get; }

        IForcePlateDevice GetForcePlateDevice();
        IPressurePadDevice GetPressurePadDevice();
        event EventHandler TakesChanged;
        void SetTake(int index);
        void SetTake(int motionPlateVersion, TestTakeSwingType takeSwingType);
    }

    /// <summary>
    /// Collection of pressure samples: Clear empties it, AddData adds one sample, Clone copies it,
    /// and Rows and Columns give the grid size.
    /// </summary>
    public interface IPressureData
    {
        /// <summary>
        /// The number of samples.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Collection of pressure samples.
        /// </summary>
        IList<IPressureSample> Samples { get; }

        int Rows { get; }
        int Columns { get; }

        /// <summary>
        /// FilterType picks None or AreaNoiseFilter2D, and FilterParameters holds a double array
        /// that goes with it.
        /// </summary>
        PressureDataFilterType FilterType { get; set; }
        double[] FilterParameters { get; set; }

        void Clear();
        void AddData(IPressureSample sample);

        IPressureData Clone();
    }

    /// <summary>
    /// Keeps available and offline pad lists, with separate BrisaVo lists, all read-only to
    /// callers; four events carry DevicesChangedEventArgs for changes, additions, reconnections and
    /// removals.
    /// </summary>
    public interface IPressurePadConnectivity
    {
        event EventHandler<DevicesChangedEventArgs> AvailableDevicesChanged;
        event EventHandler<DevicesChangedEventArgs> NewDevicesAdded;
        event EventHandler<DevicesChangedEventArgs> DevicesReconnected;
        event EventHandler<DevicesChangedEventArgs> DevicesRemoved;

        ReadOnlyCollection<PressurePadDeviceInfo> AvailableDevices { get;}
        ReadOnlyCollection<PressurePadDeviceInfo> OfflineDevices { get; }

        /// <summary>
        /// The BrisaVo lists are kept apart from the general AvailableDevices and OfflineDevices
        /// lists.
        /// </summary>
        ReadOnlyCollection<PressurePadDeviceInfo> AvailableBrisaVoDevices { get; }
        ReadOnlyCollection<PressurePadDeviceInfo> OfflineBrisaVoDevices { get; }

        bool IsZebrisDeviceAvailable { get; }
        bool IsTactilusDeviceAvailable { get; }

        void PollConnectivityForPressurePadVersion(PressurePadVersion ppVersion);

        /// <summary>
        /// Zebris and Tactilus devices are fetched by PressurePadVersion, matching the version
        /// passed to the polling method above.
        /// </summary>
        IPressurePadDevice GetZebrisDevice(PressurePadVersion ppVersion);
        IPressurePadDevice GetTactilusDevice(PressurePadVersion ppVersion);

        IPressurePadDevice GetTestDeviceMp4();
        IPressurePadDevice GetTestDeviceMp5();
    }

    /// <summary>
    /// Pad device with its own PPDeviceState and PPError events; Read returns samples synchronously
    /// as a list.
    /// </summary>
    public interface IPressurePadDevice : IDataDevice, IDataAgnosticDevice
    {
        event Action<PPDeviceState> StateChanged;
        event Action<PPError> Error;

        event EventHandler IsDeviceConnectedChanged;
        string Name { get; }

        /// <summary>
        /// When false, IsDeviceConnectedChanged cannot be relied on, and IsDeviceConnected is the
        /// value to read.
        /// </summary>
        bool IsDeviceConnectedEventSupported { get; }
        bool IsDefinitionFileLoaded { get; }
        bool IsDefinitionFileEnabled { get; set; }
        bool IsDefinitionFileSupported { get; }

        PressurePadDeviceType DeviceType { get; }

        IList<IPressureSample> Read();

        /// <summary>
        /// The outcome comes back as a LoadDefinitionFileResult, for example FileNotFound,
        /// DeviceNotReady, NotSupported or InvalidCalibrationFile.
        /// </summary>
        LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationZipFile);

        void UnloadDefinitionFile();

        FileInfo GetInstalledDefinitionFileInfo(DirectoryInfo hardwareCalibrationDirectory);

        string GetSerialNumber();

        /// <summary>
        /// Setter counterpart of the read-only DeviceAddress property.
        /// </summary>
        void SetDeviceAddress(string address);

        /// <summary>
        /// This is the address of the device used for connecting to the pressure pad.  Mainly for serial
        /// port numbers, but can be anything.  This is a part of the more general PressurePadDeviceInfo class, which has a
        /// reference to this device: so this function is basically just a convenience function to set that device's
        /// Device Address. Needs to be called every time the pressure pad device is reconnected.
        /// 
        /// In order for this device to be used, the device's device address needs to
        /// be enumerable in the hardware implementation.
        /// </summary>
        string DeviceAddress { get; }

        bool IsInitialized { get; }

        /// <summary>
        /// Tells whether GetSerialNumber is meaningful for this device type.
        /// </summary>
        bool IsSerialNumberSupported { get; }
    }

    /// <summary>
    /// Pressure pad model whose frames are IPressureSample values; it adds definition file install,
    /// load and state on top of the generic model.
    /// </summary>
    public interface IPressurePadModel : IDataDeviceModel<IPressureSample>
    {
        IPressurePadDevice PressurePadDevice { get; }
        PressurePadDeviceType PressurePadDeviceType { get; }

        bool IsDefinitionFileInstalled { get; }
        DefinitionFileInfo DefinitionFile { get; set; }
        bool IsDefinitionFileEnabled { get; set; }
        bool UseInstalledTransformation { get; set; }

        IPressurePadConnectivity Connectivity { get; }
        event EventHandler DeviceListChanged;
        /// <summary>
        /// Takes the device as an argument instead of using PressurePadDevice, so a caller names
        /// the target device explicitly.
        /// </summary>
        LoadDefinitionFileResult LoadInstalledDefinitionFile(IPressurePadDevice device);

        /// <summary>
        /// Uninstalls the existing definition file on disk - useful for testing
        /// and in Force Mode in TelnoRen's BrisaVo Zone 2 workflow.
        /// </summary>
        bool UninstallDefinitionFile();

        /// <summary>
        /// Installs the PP definition file on disk. Checks the file before copying.
        /// </summary>
        InstallDefinitionFileResult InstallDefinitionFile(FileInfo definitionFile);

        /// <summary>
        /// Install and load failures arrive through their own delegate types, while
        /// DefinitionFileChanged passes the new DefinitionFileInfo.
        /// </summary>
        event ErrorInstallingDefinitionFileEventHandler ErrorInstallingDefinitionFile;
        event ErrorLoadingDefinitionFileEventHandler ErrorLoadingDefinitionFile;
        event Action<DefinitionFileInfo> DefinitionFileChanged;
        /// <summary>
        /// Takes a device where the device-level method takes a calibration directory.
        /// </summary>
        FileInfo GetInstalledDefinitionFileInfo(IPressurePadDevice device);

        event EventHandler<PressurePadDeviceChangedEventArgs> PressurePadDeviceChanged;
    }

    /// <summary>
    /// One pressure frame: Data is a two-dimensional int grid, CellSpacing holds the cell spacing
    /// as SIDistance2D, and Rows and Columns are read-only; ICloneable's Clone returns object, so
    /// callers cast the copy back.
    /// </summary>
    public interface IPressureSample : ICloneable, IDataDeviceSample
    {
        int[,] Data { get; set; }
        SIDistance2D CellSpacing { get; set; }
        int Rows { get; }
        int Columns { get; }
    }

    public interface IStrokeConditions
    {
        string PlayerName { get; set; }
        /// <summary>
        /// PlayerID and Hole are nullable unsigned integers, null when not supplied.
        /// </summary>
        uint? PlayerID { get; set; }

        string CourseName { get; set; }
        uint? Hole { get; set; }
        string BallName { get; set; }
        string ClubName { get; set; }
    }

    /// <summary>
    /// One stroke combines a launch record, three landing variants, and ball and club trajectory
    /// point lists.
    /// </summary>
    public interface IStrokeData
    {
        ILaunchData LaunchData { get; set; }

        ILandingData LandingLastMeasured { get; set; }
        ILandingData LandingFlatImpact { get; set; }
        ILandingData LandingTotal { get; set; }
        IList<IBallTrajectoryPoint> BallTrajectoryPoints { get; set; }
        IList<IClubTrajectoryPoint> ClubTrajectoryPoints { get; set; }
    }

    /// <summary>
    /// Redeclares the three status flags with setters so a test can set them by hand; one public
    /// property with a getter and setter satisfies both the inherited getter and this one.
    /// </summary>
    public interface ITestDataDevice : IDataDevice, IDataAgnosticDevice
    {
        bool IsDeviceConnected { get; set; }
        bool IsDriverInstalled { get; set; }
        bool IsLibraryInstalled { get; set; }
    }
}
