/*
 * Wraps a sensor plate version so that its force plate appears rotated counter-clockwise by a
 * multiple of a quarter turn, while the other descriptive values are read from the wrapped
 * version. The constructor normalizes the angle, picks the force plate once, copies the virtual
 * dimensions and takes the obsolete flag from its own argument. Equality compares the wrapped
 * version number, the virtual dimensions and the obsolete flag, and the wrapped version stays
 * reachable through OriginalSensorPlateVersion.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.Core;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using UnitsNet;
using UnitsNet.Extensions.NumberToAngle;
using Length2d = MelraLin.MotionCatalyst.DomainModel.Types.Length2d;
using PressurePadVersion = MelraLin.Collect.Core.PressurePad.Versions.PressurePadVersion;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public class RotatedSensorPlateVersion : ISensorPlateVersion, IEquatable<ISensorPlateVersion>
    {
        /// <summary>
        /// Rotated force plate version. This applies to forces plate data only, and does not currently support pressure pad data.
        /// </summary>
        public RotatedSensorPlateVersion(ISensorPlateVersion v, Angle rotateForcePlateCcw, bool obsolete = false)
        {
            _v = v;
            var deg = rotateForcePlateCcw.Degrees;
            // Normalized the same way as in RotatedForcePlateVersion: -90 becomes 270 after the
            // shift below, and 360 becomes 0.
            deg %= 360d;

            if (deg < 0d)
                deg += 360d;

            if (deg == 0 || deg == 180)
            {
                // A half turn leaves width and length unchanged, so the wrapped force plate is
                // used without a wrapper.
                ForcePlate = v.ForcePlate;
            }
            else if (deg == 90 || deg == 270)
            {
                // PressurePad reads from _v, which is already set above, so this check sees the
                // wrapped version's pad.
                if (this.PressurePad != null)
                    throw new NotImplementedException("Rotation of force plate not supported for SensorPlateVersion with PressurePad != null. Either implement rotation of force data with pressure sensor present (calculate dimensions) or avoid using a SensorPlateVersion with pressure pad sensor.");

                // The normalized angle is passed on, so the force plate wrapper gets 90 or 270
                // rather than the caller's raw value; a missing force plate stays null.
                ForcePlate = v.ForcePlate != null
                    ? new RotatedForcePlateVersion(v.ForcePlate, deg.Degrees())
                    : null;
            }
            else
            {
                throw new NotSupportedException("Only 0, 90, 180 and 270 degrees rotation of force plate is supported.");
            }

            // Taken unchanged from the wrapped version, without swapping for a quarter turn.
            VirtualDimensions = v.VirtualDimensions;
            Obsolete = obsolete;
        }

        public IForcePlateVersion ForcePlate { get; }
        public int NumForcePlates => _v.NumForcePlates;
        public Length2d VirtualDimensions { get; }
        public bool Obsolete { get; }
        public string Name => _v.Name;
        public DateTime ReleaseDate => _v.ReleaseDate;
        public int Version => _v.Version;
        public PressurePadVersion PressurePad => _v.PressurePad;
        public int NumPressurePads => _v.NumPressurePads;
        public bool IsAvailableToUser => _v.IsAvailableToUser;
        public string LayoutIdSeed => _v.LayoutIdSeed;
        public HashSet<ActivityEnum> UnsupportedActivities => _v.UnsupportedActivities;
        public bool HasIndependentDeviceClocks => _v.HasIndependentDeviceClocks;
        public ISensorPlateVersion OriginalSensorPlateVersion => _v;

        private readonly ISensorPlateVersion _v;

        public bool Equals(ISensorPlateVersion other)
        {
            // Only the version number, virtual dimensions and obsolete flag are compared, so two
            // wrappers of the same version with different rotations count as equal.
            return other != null
                && Equals(_v.Version, other.Version)
                && VirtualDimensions.Equals(other.VirtualDimensions)
                && Obsolete == other.Obsolete;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RotatedSensorPlateVersion)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (_v != null ? _v.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ VirtualDimensions.GetHashCode();
                hashCode = (hashCode * 397) ^ Obsolete.GetHashCode();
                return hashCode;
            }
        }
    }
}
