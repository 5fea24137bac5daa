using System.Linq;
using MelraLin.Collect.Core.ForcePlate;

namespace MotionCatalyst.Settings.Program
{
   public static class DeviceLayoutSettingExtensionMethods
   {
      /// <summary>
      /// Sentinel meaning no identifier is assigned. The != comparisons below are ordinal, so case
      /// matters.
      /// </summary>
      private const string NotSetIdentifier = "ForcePlateIdentifier-NotSet";

      /// <summary>
      /// Adds or replaces the <see cref="PressurePadSettings"/> in the <see cref="DeviceLayoutSetting"/> based on the <see cref="PressurePadSettings"/> <see cref="Guid"/>
      /// </summary>
      /// <param name="deviceLayout"></param>
      /// <param name="pressurePad"></param>
      public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, PressurePadSettings pressurePad)
      {
         // Builds a new list instead of editing in place, so code enumerating the old PressurePads
         // list is not disturbed. The replacing pad ends up last.
         List<PressurePadSettings> newPads = new();
         newPads.AddRange(deviceLayout.PressurePads.Where(pad => pad.LayoutDeviceId != pressurePad.LayoutDeviceId));
         newPads.Add(pressurePad);
         deviceLayout.PressurePads = newPads;
      }

      /// <summary>
      /// Adds or replaces the <see cref="ForcePlateSettings"/> in the <see cref="DeviceLayoutSetting"/> based on the <see cref="ForcePlateSettings"/> <see cref="Guid"/>
      /// </summary>
      /// <param name="deviceLayout"></param>
      /// <param name="forcePlate"></param>
      public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, ForcePlateSettings forcePlate)
      {
         // Same rule as the pressure-pad overload: any plate with this LayoutDeviceId is dropped
         // and the new one appended last, so duplicates by id collapse to one.
         List<ForcePlateSettings> newPads = new();
         newPads.AddRange(deviceLayout.ForcePlates.Where(pad => pad.LayoutDeviceId != forcePlate.LayoutDeviceId));
         newPads.Add(forcePlate);
         deviceLayout.ForcePlates = newPads;
      }

      /// <summary>
      /// Sets the <see cref="ForcePlateIdentifier"/> for the <see cref="ForcePlateSettings"/> whose
      /// <see cref="DeviceSettings.LayoutDeviceId"/> matches <paramref name="layoutDeviceId"/>.
      /// If <paramref name="identifier"/> is set (not "not set"), every other plate in <see cref="DeviceLayoutSetting.ForcePlates"/>
      /// with the same identifier and <see cref="ForcePlateSettings.DeviceType"/> is reset to "not set"
      /// so at most one plate holds a given identifier.
      /// </summary>
      /// <param name="deviceLayout"></param>
      /// <param name="layoutDeviceId">Matches <see cref="DeviceSettings.LayoutDeviceId"/> for the force plate slot we are updating.</param>
      /// <param name="identifier">New identifier.</param>
      /// <returns><c>true</c> if a matching force plate was found and updated.</returns>
      public static bool SetForcePlateIdentifier(this DeviceLayoutSetting deviceLayout, Guid layoutDeviceId, ForcePlateIdentifier identifier)
      {
         // A null identifier throws before any plate is touched. An unknown layoutDeviceId returns
         // false and changes nothing.
         ArgumentNullException.ThrowIfNull(identifier);
         ForcePlateSettings? target = deviceLayout.ForcePlates.FirstOrDefault(f => f.LayoutDeviceId == layoutDeviceId);
         if (target == null)
            return false;

         // At most one plate per layout may use a given non-"not set" id (case-sensitive).
         if (identifier.Identifier != NotSetIdentifier)
         {
            foreach (ForcePlateSettings plate in deviceLayout.ForcePlates)
            {
               if (ReferenceEquals(plate, target))
                  continue;
               // A clash needs both the same identifier string and the same DeviceType, so the
               // same serial on different device types may coexist.
               if (plate.IdentifierInternal != identifier.Identifier || plate.DeviceType != identifier.Type)
                  continue;

               // Each cleared plate keeps its DeviceType; only the identifier string becomes the
               // sentinel.
               plate.Identifier = new ForcePlateIdentifier(NotSetIdentifier, plate.DeviceType);
            }
         }

         // Assigned after the clearing loop. The target was skipped by reference, so its previous
         // value never causes a clash.
         target.Identifier = identifier;
         return true;
      }
   }
}
