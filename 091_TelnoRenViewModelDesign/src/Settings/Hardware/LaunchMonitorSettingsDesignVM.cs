/*
 * Provides launch monitor settings with fixed values: licensing, trigger use and options are on,
 * BriteTixKit is the selected device, and its location, ball types, normalization and trigger
 * delay are preset. Device entries go into a DynamicData SourceList, and a subscription binds that
 * list to the read-only Devices collection. Dispose tears down the subscription and then the
 * source list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using ReactiveUI;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   /// <summary>
   /// Design-time launch monitor settings with one entry for every device type and BriteTixKit
   /// preselected, so its configuration panel is shown.
   /// </summary>
   public sealed class LaunchMonitorSettingsDesignVM : ReactiveObject, ILaunchMonitorSettingsVM
   {
      private readonly ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> _launchMonitorsList;
      /// <summary>
      /// Items added here reach Devices only through the Connect/Bind subscription made in the
      /// constructor.
      /// </summary>
      private readonly SourceList<ILaunchMonitorSettingsEntryVM> _launchMonitorsSource = new();
      private readonly DisposableGroup _subscriptions = new();

      public ICommand SearchCommand { get; set; } = ReactiveCommand.Create(() => { });

      public LaunchMonitorSettingsDesignVM()
      {
         this.LicenseLaunchMonitorEnabled = true;
         this.IsUseAsTriggerChecked = true;
         this.ShowLaunchMonitorOptions = true;
         // This is a new entry of its own, not one of the items added to Devices below.
         // ShowBriteTixKitConfiguration compares only its Type, so the BriteTixKit panel still
         // shows.
         this.SelectedDevice = new LaunchMonitorSettingsDesignEntryVM(LaunchMonitorTypeEnum.BriteTixKit);
         this.BriteTixKitLocation = BriteTixKitLocationSetting.OutdoorRange;
         this.BriteTixKitNormalizationEnabled = true;
         this.BriteTixKitIndoorBallType = BriteTixKitBallTypeSetting.Premium;
         this.BriteTixKitOutdoorBallType = BriteTixKitBallTypeSetting.Premium;
         this.TriggerDelayMs = 1500;
         // Every enum member except None gets one entry, so the device list follows the enum with
         // no further edits here.
         foreach (var enumValue in Enum.GetValues<LaunchMonitorTypeEnum>().Where(v => v != LaunchMonitorTypeEnum.None))
            this._launchMonitorsSource.Add(new LaunchMonitorSettingsDesignEntryVM(enumValue));

         // Bind assigns _launchMonitorsList when it is called, which is allowed for a readonly
         // field inside the constructor. Because the source already holds every entry, the first
         // change set fills the collection at once. Dropping the subscription would stop Devices
         // from following later source changes.
         this._subscriptions.Add(this._launchMonitorsSource.Connect()
                                                           .Bind(out this._launchMonitorsList)
                                                           .Subscribe());
      }

      public ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> Devices => this._launchMonitorsList;
      public ILaunchMonitorSettingsEntryVM SelectedDevice { get; set; }
      public bool LicenseLaunchMonitorEnabled { get; set; }
      public bool IsLaunchMonitorEnabled { get; set; }
      public bool IsUseAsTriggerChecked { get; set; }
      public bool ShowLaunchMonitorOptions { get; set; }
      public string Warning => "Example warning";
      public bool ShowWarning => true;

      /// <summary>
      /// True only when the selected device's type is BriteTixKit; a null selection gives false.
      /// </summary>
      public bool ShowBriteTixKitConfiguration
      {
         get => this.SelectedDevice?.Type == LaunchMonitorTypeEnum.BriteTixKit;
      }

      public bool BriteTixKitNormalizationEnabled { get; set; }
      public BriteTixKitLocationSetting BriteTixKitLocation { get; set; }
      public BriteTixKitBallTypeSetting BriteTixKitIndoorBallType { get; set; }
      public BriteTixKitBallTypeSetting BriteTixKitOutdoorBallType { get; set; }
      public int TriggerDelayMs { get; set; }
      public bool IsSearching { get; set; }

      /// <summary>
      /// The subscription is disposed before the source list it listens to.
      /// </summary>
      public void Dispose()
      {
         this._subscriptions.Dispose();
         this._launchMonitorsSource.Dispose();
      }

      public sealed class LaunchMonitorSettingsDesignEntryVM : ReactiveObject, ILaunchMonitorSettingsEntryVM
      {
         public LaunchMonitorSettingsDesignEntryVM(LaunchMonitorTypeEnum type)
         {
            this.Type = type;
            this.IsSelectable = true;
            this.IsVisible = true;
            // Each entry takes its display name from its own type, while Identifier, Error and
            // HasError get the same fixed values in every entry.
            this.Name = type.GetDescription();
            this.Identifier = new LaunchMonitorIdentifier("Test", LaunchMonitorTypeEnum.UltimateByte);
            this.Error = "Test error";
         }

         public string Name { get; set; }
         public bool IsSelectable { get; set; }
         public LaunchMonitorTypeEnum Type { get; }
         public bool IsVisible { get; set; }
         public bool IsChecked { get; set; }
         public LaunchMonitorIdentifier Identifier { get; set; }
         public string Error { get; set; }
         public bool HasError { get; set; } = true;

         public void Dispose()
         {
         }
      }
   }
}
