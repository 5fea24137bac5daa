/*
 * Presents a wrapped force plate version as if it were turned counter-clockwise by a multiple of a
 * quarter turn, swapping width and length for 90 and 270 degrees and keeping them for 0 and 180.
 * The angle is checked and the dimensions are fixed once in the constructor, and every other
 * property is read straight from the wrapped version on each access.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using System;
using UnitsNet;

namespace MelraLin.Collect.Core.ForcePlate.Versions
{
    /// <summary>
    /// Versioned representation of a force plate.
    /// </summary>
    public class RotatedForcePlateVersion : IForcePlateVersion
    {
        public RotatedForcePlateVersion(IForcePlateVersion f, Angle rotateCcw)
        {
            _f = f;
            // The remainder keeps the sign of the input, so -90 gives -90 and is then shifted to
            // 270, while 450 gives 90.
            double deg = rotateCcw.Degrees % 360;
            if (deg < 0d)
                deg += 360;

            if (deg == 0 || deg == 180)
            {
                Width = _f.Width;
                Length = _f.Length;
            }
            else if (deg == 90 || deg == 270)
            {
                Width = _f.Length;
                Length = _f.Width;
            }
            else
            {
                // Any angle that does not normalize exactly to one of the four quarter turns, such
                // as 45, is rejected here.
                throw new ArgumentException($"Expected values 0, 90, 180 or 270, but was: {deg}", nameof(rotateCcw));
            }
            
            // These don't deal with rotation of the measurement device...
            TotalArea = new Length2d(Width, Length);
        }

        /// <summary>
        /// Holds the wrapped Length when the rotation is 90 or 270 degrees.
        /// </summary>
        public Length Width { get; }

        public Length Length { get; }

        /// <summary>
        /// Built from the rotated Width and Length, not from the wrapped TotalArea.
        /// </summary>
        public Length2d TotalArea { get; }
        
        public int Version { get { return _f.Version; } }
        
        public ForcePlateDeviceType MeasurementDeviceType { get { return _f.MeasurementDeviceType; } }
        
        public string MeasurementDeviceRevision { get { return _f.MeasurementDeviceRevision; } }
        
        public string MeasurementDeviceName { get { return _f.MeasurementDeviceName; } }
        
        public string MeasurementDeviceManufacturer { get { return _f.MeasurementDeviceManufacturer; } }
        
        public string ForcePlateName { get { return _f.ForcePlateName; } }
        
        public string ForcePlateManufacturer { get { return _f.ForcePlateManufacturer; } }
        
        public Length Height { get { return _f.Height; } }

        public ForcePlateDataVersion DataVersion => _f.DataVersion;
        
        private readonly IForcePlateVersion _f;
        }
}
