/*
 * Checks whether the physically detected devices fit a chosen sensor plate version, and whether a
 * device type may be calibrated alone. ValidateMotionPlate returns a pass/fail result and puts an
 * explanation in an out string. Composite devices, the two baseball versions and all other
 * versions each follow their own branch.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Model.Collect.SensorPlate;

namespace TelnoRen.ViewModel.Menu
{
    public static class SensorPlateSelectionBusinessLogic
    {
        private const string DefaultErrorMessage = "The selected sensor plate was not found on the system. Please select another";

        /// <summary>
        /// The message stays empty when the result is true, and also when a null device entry
        /// causes rejection.
        /// </summary>
        public static bool ValidateMotionPlate(IEnumerable<IDeviceDescription> physicalDevices, ISensorPlateVersion sensorPlateVersion, out string errorMessage)
        {
            errorMessage = "";
            // Any null entry rejects the whole set at once.
            if (physicalDevices.Contains(null))
            {
                return false;
            }

            // Materialised once so the several counts below do not enumerate the source again.
            var deviceDescriptions = physicalDevices as IDeviceDescription[] ?? physicalDevices.ToArray();

            // First throws InvalidOperationException if the version is not among AllKnownVersions;
            // ver is read only in the generic branch.
            var ver =
                SensorPlateVersions.AllKnownVersions.First(v => v.Equals(sensorPlateVersion));
            // If the first device is composite, only its own version is compared, and the rest of
            // the list is ignored.
            if (deviceDescriptions.FirstOrDefault() is DeviceDescriptionComposite singleDevice)
            {
                if (!Equals(singleDevice.SensorPlateVersion, sensorPlateVersion))
                {
                    errorMessage = "The selected sensor plate version does not match the connected devices";
                    return false;
                }

                return true;
            }

            var pressurePads = deviceDescriptions.Count(v => v is DeviceDescriptionPressurePad);
            var forcePlates = deviceDescriptions.Count(v => v is DeviceDescriptionForcePlate);

            // Version 18 needs exactly two force plates; pressure pads are not counted.
            if (sensorPlateVersion.Equals(new SensorPlateVersion18_Baseball()))
            {
                if (forcePlates == 2)
                {
                    return true;
                }
                if (forcePlates == 1)
                {
                    errorMessage = "One Force plate is not connected";
                }
                if (forcePlates == 0)
                {
                    errorMessage = "Two Force plates are not connected";
                }

                return false;
            }
            
            // Messages are joined: for instance, one force plate and no pad give "One Force plate
            // is not connected, Pressure pad is not connected".
            if (sensorPlateVersion.Equals(new SensorPlateVersion15_BaseballWithPressure()))
            {
                if (forcePlates == 2 && pressurePads == 1)
                {
                    return true;
                }
                if (forcePlates == 1)
                {
                    errorMessage = "One Force plate is not connected";
                }
                if (forcePlates == 0)
                {
                    errorMessage = "Two Force plates are not connected";
                }

                if (pressurePads < 1)
                {
                    errorMessage += (errorMessage != "" ? ", " : "") +  "Pressure pad is not connected";
                }
                return false;
            }

            // For other versions, each component the version declares needs at least one device,
            // and the result is valid only if no message was built.
            if (ver.ForcePlate != null && forcePlates < 1)
            {
                errorMessage = "Force plate is not connected";
            }

            if (ver.PressurePad != null && pressurePads < 1)
            {
                errorMessage += (errorMessage != "" ? ", " : "") + "Pressure pad is not connected";
            }

            return errorMessage == "";
        }

        /// <summary>
        /// A pressure pad is never valid on its own. A force plate is valid only if the version
        /// defines one, and every other device type passes.
        /// </summary>
        public static bool ValidateSinglePlateForCalibration(DeviceType deviceType, ISensorPlateVersion version)
        {
            if (deviceType == DeviceType.PressurePad)
            {
                return false;
            }

            if (deviceType == DeviceType.ForcePlate && version.ForcePlate == null)
            {
                return false;
            }

            return true;
        }
    }
}
