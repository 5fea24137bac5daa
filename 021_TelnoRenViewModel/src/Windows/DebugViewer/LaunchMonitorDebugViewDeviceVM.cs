/*
 * Turns a launch monitor's receiver events into debug text for a viewer. The constructor
 * subscribes to six receiver events, and Dispose detaches them. Each handler formats what it
 * received and appends it to two builders: one holds the whole session and one holds only the
 * current stroke. Raw data feeds LiveFeed, while state, condition and stroke messages feed
 * ParsedData. When the tracker reports "TrackComplete", the per-stroke text is captured into a new
 * StrokeData entry, which the UI sees through a collection bound on the UI dispatcher, and the
 * per-stroke builders start empty again.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Xml.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using LaunchData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData;
using StrokeConditions = MelraLin.Collect.Core.LaunchMonitor.StrokeConditions;
using StrokeData = MelraLin.Collect.Core.LaunchMonitor.StrokeData;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Encapsulates logic for displaying debug data parsed from the underlying hardware.
/// </summary>
public sealed class LaunchMonitorDebugViewDeviceVM : ReactiveObject, ILaunchMonitorDebugDeviceVM
{
   /// <summary>
   /// Holds the enabled-state subscription and the StrokeData binding, both disposed together in
   /// Dispose.
   /// </summary>
   private readonly DisposableGroup _cd = new();

   /// <summary>
   /// With _currentStrokeParsedDataStringBuilder, this collects text only since the last
   /// "TrackComplete", when both are cleared; the session builders _liveFeedStringBuilder and
   /// _parsedDataStringBuilder are never cleared.
   /// </summary>
   private readonly StringBuilder _currentStrokeLiveFeedStringBuilder;
   private readonly StringBuilder _currentStrokeParsedDataStringBuilder;
   private readonly ILaunchMonitorDevice _device;
   private readonly StringBuilder _liveFeedStringBuilder;

   /// <summary>
   /// Written only by the tracker handler; its changes reach _strokeDataCollection through the
   /// binding set up in the constructor.
   /// </summary>
   private readonly SourceList<ILaunchMonitorDebugDataVM> _strokeData = new();

   private readonly ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM> _strokeDataCollection;
   private readonly StringBuilder _parsedDataStringBuilder;
   /// <summary>
   /// Holds the device's IsEnabled flag as text, such as "True" or "False".
   /// </summary>
   private string _enabled = string.Empty;
   /// <summary>
   /// Time of the most recent "ClubDetected" state. It is not reset after a stroke, so a stroke
   /// that never reports that state carries the earlier time, or DateTime.MinValue if none was
   /// seen.
   /// </summary>
   private DateTime _clubDetected;

   private bool _isDisposed;
   private string _liveFeed = string.Empty;
   private string _parsedData = string.Empty;
   private string _parsedDataForCurrentStroke = string.Empty;
   private string _rawDataForCurrentStroke = string.Empty;
   private ILaunchMonitorDebugDataVM? _selectedData;

   /// <summary>
   /// Ctor
   /// </summary>
   /// <param name="device">the device to observe</param>
   /// <param name="schedulers">schedulers</param>
   public LaunchMonitorDebugViewDeviceVM(ILaunchMonitorDevice device, ISchedulers schedulers)
   {
      _device = device;

      _liveFeedStringBuilder = new StringBuilder();
      _parsedDataStringBuilder = new StringBuilder();
      _currentStrokeLiveFeedStringBuilder = new StringBuilder();
      _currentStrokeParsedDataStringBuilder = new StringBuilder();

      // Enum.GetName gives the identifier's type as its enum member name.
      DeviceType = Enum.GetName(_device.Identifier.Type);

      // WhenAnyValue also emits the current value on subscribe, so Enabled follows IsEnabled from
      // the start and on every later change.
      _cd.Add(_device.WhenAnyValue(v => v.IsEnabled)
                     .Subscribe(OnEnabledChanged));
      Enabled = _device.IsEnabled.ToString();

      // Each handler added here must be removed in Dispose with the same method group; otherwise
      // the receiver keeps this instance alive and keeps feeding it.
      device.Receiver.OnRawDataReceived += DeviceOnOnRawDataReceived;
      device.Receiver.OnLaunchData += DeviceOnOnLaunchData;
      device.Receiver.OnSensorStateChanged += DeviceOnOnSensorStateChanged;
      device.Receiver.OnStrokeConditionsChanged += DeviceOnOnStrokeConditionsChanged;
      device.Receiver.OnStrokeData += DeviceOnOnStrokeData;
      device.Receiver.OnTrackerStateChanged += DeviceOnOnTrackerStateChanged;

      // Bind has to run in the constructor because it assigns the readonly _strokeDataCollection.
      // ObserveOn makes entries added from the receiver's event handler reach the bound collection
      // on the UI dispatcher.
      _cd.Add(_strokeData.Connect()
                         .ObserveOn(schedulers.UiDispatcher)
                         .Bind(out _strokeDataCollection)
                         .Subscribe());
   }

   /// <summary>
   /// The device type (uneekor/mevo/etc)
   /// </summary>
   public string DeviceType { get; }

   /// <summary>
   /// Whether the device is enabled
   /// </summary>
   public string Enabled
   {
      get => _enabled;
      set => this.RaiseAndSetIfChanged(ref _enabled, value);
   }

   /// <summary>
   /// The live feed data from the device (raw data)
   /// </summary>
   public string LiveFeed
   {
      get => _liveFeed;
      set => this.RaiseAndSetIfChanged(ref _liveFeed, value);
   }

   /// <summary>
   /// The data parsed out of devices raw live feed
   /// </summary>
   public string ParsedData
   {
      get => _parsedData;
      set => this.RaiseAndSetIfChanged(ref _parsedData, value);
   }

   /// <summary>
   /// The actively selected debug data set (previous stroke attempt/selections
   /// </summary>
   public ILaunchMonitorDebugDataVM? SelectedData
   {
      get => _selectedData;
      set => this.RaiseAndSetIfChanged(ref _selectedData, value);
   }

   /// <summary>
   /// The set of debug data collected thus far
   /// </summary>
   public ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM> StrokeData => _strokeDataCollection;

   /// <summary>
   /// Dispose all subscriptions and free resources.
   /// </summary>
   public void Dispose()
   {
      // Repeat calls return here. The flag is set in finally, so even if unsubscribing throws, a
      // later call does not try again.
      if (_isDisposed)
      {
         return;
      }

      try
      {
         _device.Receiver.OnRawDataReceived -= DeviceOnOnRawDataReceived;
         _device.Receiver.OnLaunchData -= DeviceOnOnLaunchData;
         _device.Receiver.OnSensorStateChanged -= DeviceOnOnSensorStateChanged;
         _device.Receiver.OnStrokeConditionsChanged -= DeviceOnOnStrokeConditionsChanged;
         _device.Receiver.OnStrokeData -= DeviceOnOnStrokeData;
         _device.Receiver.OnTrackerStateChanged -= DeviceOnOnTrackerStateChanged;
         _cd.Dispose();
         _strokeData.Dispose();
      }
      finally
      {
         _isDisposed = true;
      }
   }

   /// <summary>
   /// There has been parsed data added to the pre stroke live feed cache.  So update the parsed data observable.
   /// </summary>
   private void DeviceOnOnLaunchData()
   {
      // Appends nothing itself; it only republishes the session text built by the other handlers.
      ParsedData = _parsedDataStringBuilder.ToString();
   }

   /// <summary>
   /// Collect data from the device as it comes in.
   /// </summary>
   /// <param name="s">the raw data</param>
   private void DeviceOnOnRawDataReceived(string s)
   {
      // Each chunk goes to both the per-stroke and session builders, and LiveFeed is reassigned
      // the whole accumulated session text on every chunk.
      string formattedXml = FormatXml(s);
      _currentStrokeLiveFeedStringBuilder.AppendLine(formattedXml);
      _liveFeedStringBuilder.AppendLine(formattedXml);
      LiveFeed = _liveFeedStringBuilder.ToString();
   }

   /// <summary>
   /// The sensor state of the device has changed.
   /// </summary>
   private void DeviceOnOnSensorStateChanged()
   {
      StringBuilder sensorStateSb = new();
      sensorStateSb.AppendLine("");
      sensorStateSb.AppendLine("SENSOR STATE CHANGED:");
      sensorStateSb.AppendLine(_device.Receiver.SensorState.StateString);
      sensorStateSb.AppendLine("");

      // The same block goes to both builders, so the session view and the next stroke entry stay
      // in step.
      _parsedDataStringBuilder.Append(sensorStateSb);
      _currentStrokeParsedDataStringBuilder.Append(sensorStateSb);
      ParsedData = _parsedDataStringBuilder.ToString();
   }

   /// <summary>
   /// Given conditions changed.
   /// </summary>
   private void DeviceOnOnStrokeConditionsChanged()
   {
      StringBuilder sb = new();

      sb.AppendLine("");
      sb.AppendLine("STROKE CONDITIONS CHANGED:");
      sb.AppendLine("");

      StrokeConditions conditions = _device.Receiver.StrokeConditions;
      sb.AppendLine("Ball name: " + conditions.BallName);
      sb.AppendLine("Club name: " + conditions.ClubName);
      sb.AppendLine("Course name: " + conditions.CourseName);
      sb.AppendLine("Hole: " + conditions.Hole.ToString());
      sb.AppendLine("Player id: " + conditions.PlayerID.ToString());
      sb.AppendLine("Player name: " + conditions.PlayerName);

      _parsedDataStringBuilder.Append(sb);
      _currentStrokeParsedDataStringBuilder.Append(sb);
      ParsedData = _parsedDataStringBuilder.ToString();
   }

   private void DeviceOnOnStrokeData()
   {
      StringBuilder sb = new();

      // The embedded newlines plus AppendLine put a blank line before and after the header.
      sb.AppendLine("\nSTROKE DATA CHANGED:\n");

      // ToEntity may give null; then each helper returns early and only the header is appended.
      var strokeData = _device.Receiver.StrokeData
                                      .ToEntity();
      AppendLandingData(sb, "Landing data flat impact", strokeData?.LandingFlatImpact);
      AppendLandingData(sb, "Landing data total", strokeData?.LandingTotal);
      AppendLaunchData(sb, strokeData?.LaunchData);

      _parsedDataStringBuilder.Append(sb);
      _currentStrokeParsedDataStringBuilder.Append(sb);
      ParsedData = _parsedDataStringBuilder.ToString();
   }

   private void AppendLandingData(StringBuilder builder, string title, LandingData? landingData)
   {
      // A missing section adds no title either, so absent data leaves no trace in the text.
      if (landingData is null)
      {
         return;
      }

      builder.AppendLine($"{title}:\n");
      // Carry and Horizontal Angle use the invariant culture, so their decimal separator is always
      // "."; the remaining values are formatted with the current culture through interpolation.
      builder.AppendLine($"Carry: {landingData.Carry?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? null}");
      builder.AppendLine($"Horizontal Angle: {landingData.HorizontalAngle?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? null}");
      builder.AppendLine($"Side: {landingData.Side}");
      builder.AppendLine($"Speed: {landingData.Speed}");
      builder.AppendLine($"Time: {landingData.Time}");
      builder.AppendLine($"Valid: {landingData.Valid}");
      builder.AppendLine($"Vertical Angle: {landingData.VerticalAngle}\n");
   }

   private void AppendLaunchData(StringBuilder builder, LaunchData? launchData)
   {
      if (launchData is null)
      {
         return;
      }

      builder.AppendLine("Launch data:\n");
      builder.AppendLine($"Attack angle: {launchData.AttackAngle}");
      builder.AppendLine($"Backspin magnitude: {launchData.BackspinMagnitude}");
      builder.AppendLine($"Ball horizontal angle: {launchData.BallHorizontalAngle}");
      builder.AppendLine($"Ball speed: {launchData.BallSpeed}");
      builder.AppendLine($"Ball vertical angle: {launchData.BallVerticalAngle}");
      builder.AppendLine($"Club path: {launchData.ClubPath}");
      builder.AppendLine($"DCOR: {launchData.DCOR}");
      builder.AppendLine($"Dynamic loft: {launchData.DynamicLoft}");
      builder.AppendLine($"Face angle: {launchData.FaceAngle}");
      builder.AppendLine($"Impact elevation: {launchData.ImpactElevation}");
      builder.AppendLine($"Sidespin magnitude: {launchData.SidespinMagnitude}");
      builder.AppendLine($"Smash factor: {launchData.SmashFactor}");
      builder.AppendLine($"Spin axis horizontal: {launchData.SpinAxisHorizontal}");
      builder.AppendLine($"Spin axis vertical: {launchData.SpinAxisVertical}");
      builder.AppendLine($"Spin rate: {launchData.SpinRate}");
      builder.AppendLine($"Swing plane horizontal: {launchData.SwingPlaneHorizontal}");
      builder.AppendLine($"Swing plane vertical: {launchData.SwingPlaneVertical}\n");
   }

   private void DeviceOnOnTrackerStateChanged()
   {
      // The timestamp is taken before any snapshot, so the entry for a stroke records when its
      // club was detected.
      if (_device.Receiver.TrackerState.StateString == "ClubDetected")
      {
         _clubDetected = DateTime.Now;
      }

      StringBuilder trackerStateSb = new();
      trackerStateSb.AppendLine("");
      trackerStateSb.AppendLine("TRACKER STATE CHANGED:");
      trackerStateSb.AppendLine(_device.Receiver.TrackerState.StateString);
      trackerStateSb.AppendLine("");

      // The tracker message is appended before the TrackComplete check, so the completing state
      // appears in the stroke entry it closes.
      _parsedDataStringBuilder.Append(trackerStateSb);
      _currentStrokeParsedDataStringBuilder.Append(trackerStateSb);
      ParsedData = _parsedDataStringBuilder.ToString();

      if (_device.Receiver.TrackerState.StateString == "TrackComplete")
      {
         _rawDataForCurrentStroke = _currentStrokeLiveFeedStringBuilder.ToString();
         _parsedDataForCurrentStroke = _currentStrokeParsedDataStringBuilder.ToString();
         // Snapshots the per-stroke text into a new entry, then clears both per-stroke builders so
         // the next stroke starts empty; the session builders keep everything.
         _strokeData.Add(new LaunchMonitorDebugDataVM(_rawDataForCurrentStroke, _parsedDataForCurrentStroke,
                                                      _clubDetected));
         _currentStrokeLiveFeedStringBuilder.Clear();
         _currentStrokeParsedDataStringBuilder.Clear();
      }
   }

   private string FormatXml(string xml)
   {
      try
      {
         // XDocument.ToString indents the parsed tree, so "<a><b/></a>" becomes three lines with
         // <b /> indented under <a>.
         return XDocument.Parse(xml)
            .ToString();
      }
      catch (Exception)
      {
         // parse can cause an exception if the xml is invalid
         return xml;
      }
   }

   private void OnEnabledChanged(bool isEnabled)
   {
      // The pushed value is not used; Enabled is re-read from the device.
      Enabled = _device.IsEnabled.ToString();
   }
}
