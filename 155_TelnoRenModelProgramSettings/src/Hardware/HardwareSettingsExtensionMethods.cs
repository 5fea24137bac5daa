/*
 * Extension methods that look up, add and remove per-device settings in a HardwareSettings
 * instance's ForcePlates and PressurePads lists. Each entry is matched to a device identifier
 * through the entry's Equals overload. The getters throw ArgumentException when more than one
 * entry matches. When none matches, the GetOrCreate variants append a new default entry to the
 * live list, while the Get variants throw. AddIfNotExists instead builds and assigns a fresh list,
 * so a caller still holding the old list reference does not see the addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public static class HardwareSettingsExtensionMethods
    {
        /// <summary>
        /// Existence is tested through the identifier the settings convert to. When absent, any
        /// entry whose raw Id string equals the new one is dropped before the new settings are
        /// appended.
        /// </summary>
        public static void AddIfNotExists(this HardwareSettings hwSettings, PressurePadDeviceSettings pressurePad)
        {
            if (PressurePadSettingsExists(hwSettings, pressurePad))
                return;

            var pressurePadsList = new List<PressurePadDeviceSettings>();
            pressurePadsList.AddRange(hwSettings.PressurePads.Where(pad => !pad.Id.Equals(pressurePad.Id)));
            pressurePadsList.Add(pressurePad);

            // Assigns a new list rather than adding to the current one.
            hwSettings.PressurePads = pressurePadsList;
        }

        public static void AddIfNotExists(this HardwareSettings hwSettings, ForcePlateDeviceSettings forcePlate)
        {
            if (ForcePlateSettingsExists(hwSettings, forcePlate))
                return;

            var forcePlatesList = new List<ForcePlateDeviceSettings>();
            forcePlatesList.AddRange(hwSettings.ForcePlates.Where(pad => !pad.Id.Equals(forcePlate.Id)));
            forcePlatesList.Add(forcePlate);

            hwSettings.ForcePlates = forcePlatesList;
        }

        /// <summary>
        /// Removes every matching entry, so duplicates all go, and no match leaves the list
        /// unchanged.
        /// </summary>
        public static void Remove(this HardwareSettings hwSettings, ForcePlateIdentifier forcePlateIdentifier)
        {
            hwSettings.ForcePlates.RemoveAll(item => item.Equals(forcePlateIdentifier));
        }

        public static void Remove(this HardwareSettings hwSettings, PressurePadIdentifier pressurePadIdentifier)
        {
            hwSettings.PressurePads.RemoveAll(item => item.Equals(pressurePadIdentifier));
        }

        public static ForcePlateDeviceSettings
            GetOrCreateForcePlateSettings(this HardwareSettings hwSettings, ForcePlateIdentifier forcePlateId)
        {
            // This is a lazy query, so each of Any, Count and First below re-runs the filter over
            // the list.
            var settings = hwSettings.ForcePlates
                .Where(plate => plate.Equals(forcePlateId));

            // The new entry is added to the existing list in place, unlike in AddIfNotExists.
            if (!settings.Any())
            {
                var newSettings = new ForcePlateDeviceSettings(forcePlateId);
                hwSettings.ForcePlates.Add(newSettings);
                return newSettings;
            }
            if (settings.Count() != 1)
            {
                throw new System.ArgumentException(string.Format("there are multiple force plate in HardwareSettings with the same ID {0}", forcePlateId));
            }
            return settings.First();
        }

        public static ForcePlateDeviceSettings
            GetForcePlateSettings(this HardwareSettings hwSettings, ForcePlateIdentifier forcePlateId)
        {
            var settings = hwSettings.ForcePlates
                .Where(plate => plate.Equals(forcePlateId));

            // Materialises the matches once so the checks below reuse one array instead of
            // re-filtering.
            var settingsArray = settings as ForcePlateDeviceSettings[] ?? settings.ToArray();

            if (!settingsArray.Any())
                throw new System.ArgumentException(string.Format("No force plate found in HardwareSettings with ID {0}", forcePlateId));

            if (settingsArray.Count() != 1)
                throw new System.ArgumentException(string.Format("there are multiple force plate in HardwareSettings with the same ID {0}", forcePlateId));

            return settingsArray.First();
        }

        public static PressurePadDeviceSettings
            GetOrCreatePressurePadSettings(this HardwareSettings hwSettings, PressurePadIdentifier pressurePadId)
        {
            // ToList snapshots the matches, so the later checks do not re-run the filter.
            var settings = hwSettings.PressurePads
                .Where(plate => plate.Equals(pressurePadId))
                .ToList();

            if (!settings.Any())
            {
                var newSettings = new PressurePadDeviceSettings(pressurePadId);
                hwSettings.PressurePads.Add(newSettings);
                return newSettings;
            }
            if (settings.Count() != 1)
            {
                throw new System.ArgumentException(string.Format("there are multiple pressure pads in HardwareSettings with the same ID {0}", pressurePadId));
            }
            return settings.First();
        }

        public static PressurePadDeviceSettings
            GetPressurePadSettings(this HardwareSettings hwSettings, PressurePadIdentifier pressurePadId)
        {
            var settings = hwSettings.PressurePads
                .Where(plate => plate.Equals(pressurePadId));

            var settingsArray = settings as PressurePadDeviceSettings[] ?? settings.ToArray();

            if (!settingsArray.Any())
                throw new System.ArgumentException(string.Format("No pressure pad found in HardwareSettings with ID {0}", pressurePadId));

            if (settingsArray.Count() != 1)
                throw new System.ArgumentException(string.Format("there are multiple pressure pads in HardwareSettings with the same ID {0}", pressurePadId));

            return settingsArray.First();
        }

        /// <summary>
        /// Both Exists helpers stop at the first match, so they report true even when duplicates
        /// exist.
        /// </summary>
        private static bool ForcePlateSettingsExists(this HardwareSettings hwSettings, ForcePlateIdentifier forcePlateId)
        {
            return hwSettings.ForcePlates
                .Any(forcePlateSettings => forcePlateSettings.Equals(forcePlateId));
        }

        private static bool PressurePadSettingsExists(this HardwareSettings hwSettings, PressurePadIdentifier pressurePadId)
        {
            return hwSettings.PressurePads
                .Any(pressurePadSettings => pressurePadSettings.Equals(pressurePadId));
        }
    }
}
