/*
 * Attribute placed on classes that records each class's type, presentation modes and protocols. It
 * also holds restrictions on input data and optional lists of allowed pressure pad and force plate
 * types. Every value is set once in the constructor and exposed through read-only properties, so
 * it can be read back later through reflection.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings.Gui;
using System;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes
{
    /// <summary>
    /// Description for a DataBoxVM:
    /// Type: the DataBoxType this data box represents
    /// Usage: indicates if the data box is useful for playback or live data
    /// Protocols: Flags which list the protocols this DataBox works with
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataBoxAttribute : Attribute
    {
        /// <summary>
        /// Only the first three arguments are required. The boolean restrictions default to false
        /// and the device type lists default to null.
        /// </summary>
        public DataBoxAttribute(
            DataBoxType type,
            DataBoxPresentationMode usage,
            Protocols protocols,
            bool isExperimental = false,
            bool usesOnlyPressureData = false,
            bool usesOnlyForceData = false,
            bool usesPressureOrForceData = false,
            Type[] pressurePads = null,
            Type[] forcePlates = null
        )
        {
            this.Type = type;
            // Usage is a flags value, so Live | Playback marks the class for both modes.
            this.Usage = usage;
            this.Protocols = protocols;
            this.IsExperimental = isExperimental;
            this.UsesOnlyPressureData = usesOnlyPressureData;
            this.UsesOnlyForceData = usesOnlyForceData;
            this.UsesPressureOrForceData = usesPressureOrForceData;
            // A null list is replaced with an empty array. AllowedPressurePads and
            // AllowedForcePlates are therefore never null, and readers can enumerate them without
            // null checks.
            this.AllowedPressurePads = pressurePads ?? new Type[0];
            this.AllowedForcePlates = forcePlates ?? new Type[0];
            
        }

        public DataBoxType Type { get; }
        public DataBoxPresentationMode Usage { get; }
        public Protocols Protocols { get; }
        public bool IsExperimental { get; }
        public bool UsesOnlyPressureData { get; }
        public bool UsesOnlyForceData { get; }
        public bool UsesPressureOrForceData { get; }
        public Type[] AllowedPressurePads { get; }
        public Type[] AllowedForcePlates { get; }
    }
}
