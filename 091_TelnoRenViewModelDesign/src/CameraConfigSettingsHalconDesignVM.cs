/*
 * Builds a Halcon camera-config view model filled with fixed sample content for design views. The
 * constructor fills two read-only lists, four override entries and twelve device setting entries
 * of differing value kinds, and a three-level visibility list whose first level starts selected.
 * Dispose and Save are empty, so nothing is stored or released.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design;

public sealed class CameraConfigSettingsHalconDesignVM : ICameraSettingsEntryHalconConfigVM, IDisposable
{
   public CameraConfigSettingsHalconDesignVM()
   {
      // Only the read-only wrapper is kept; nothing else refers to the inner ObservableCollection,
      // so the list cannot change after construction.
      OpenSettings =
         new ReadOnlyObservableCollection<ISettingOverrideVM>(new ObservableCollection<ISettingOverrideVM>
         {
            new SettingOpenLongDesignVM(),
            new SettingOpenDoubleDesignVM(),
            new SettingOpenBoolDesignVM(),
            new SettingOpenStringDesignVM(),
         });
      DeviceSettings =
         new ReadOnlyObservableCollection<ISettingExVM>(new ObservableCollection<ISettingExVM>
         {
            new SettingLongDesignVM(),
            new SettingLongRangeDesignVM(),
            new SettingDoubleDesignVM(),
            new SettingDoubleRangeDesignVM(),
            new SettingArrayStringDesignVM(),
            new SettingArrayDoubleDesignVM(),
            new SettingArrayLongDesignVM(),
            new SettingStringValuesDesignVM(),
            new SettingStringDesignVM(),
            new SettingBoolDesignVM(),
            new SettingActionDesignVM(),
            new SettingUnknownDesignVM(),
         });
      DeviceSettingsVisibility = new ObservableCollection<string>
      {
         "Beginner",
         "Expert",
         "Guru"
      };
      // First() yields "Beginner"; it throws on an empty list, so it must run after the list is
      // filled.
      DeviceSettingsVisibilitySelected = DeviceSettingsVisibility.First();
   }

   public void Dispose()
   {
   }

   public ReadOnlyObservableCollection<ISettingOverrideVM> OpenSettings { get; }
   public ReadOnlyObservableCollection<ISettingExVM> DeviceSettings { get; }
   public string DeviceSettingsVisibilitySelected { get; set; }
   public ObservableCollection<string> DeviceSettingsVisibility { get; }
   public bool ShowOnlyEnabled { get; set; }

   public void Save()
   {
   }
}
