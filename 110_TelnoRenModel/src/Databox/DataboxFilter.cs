/*
 * Decides which data-box view models to offer by reading the DataBoxAttribute on each view model's
 * runtime type and matching it against the connected device types and the kinds of data present.
 * Each public Get method runs one private attribute filter. If that finds nothing, it loads extra
 * assemblies from the executable's folder and runs the same filter once more. FilterOnDevice and
 * FilterOnAvailableData chain these lookups to narrow a list in steps. DataboxMetaInfo carries the
 * pressure pad and force plate versions and the two data flags that drive both filters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Extensions;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;

namespace TelnoRen.Model.Databox
{
    /// <summary>
    /// Stateless helpers. The only side effect is loading assemblies into the current AppDomain,
    /// which persists for later calls.
    /// </summary>
    public static class DataboxFilter
    {
        /// <summary>
        /// Returns non-experimental databoxes whose attribute marks them as force-only. If the
        /// first pass is empty, assemblies are loaded and the second pass is returned as is, even
        /// when it is also empty; every public Get method below follows this pattern.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetForceOnlyDataDataboxes(
            IEnumerable<IDataBoxVM> databoxes)
        {
            var forceOnlyDataDataboxes = GetForceOnlyDataboxesInternal(databoxes);

            // The private filters already return a materialized list, so Any() does not
            // re-enumerate the caller's sequence.
            if (forceOnlyDataDataboxes.Any())
                return forceOnlyDataDataboxes.ToList();

            // Can throw ProtocolException when the executable's folder cannot be resolved, so an
            // empty first pass may surface that exception to the caller.
            LoadAdditionalAssemblies();

            return GetForceOnlyDataboxesInternal(databoxes);
        }

        /// <summary>
        /// Same two-pass lookup as the force-only case, but keeps databoxes flagged as
        /// pressure-only.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetPressureOnlyDataDataboxes(
            IEnumerable<IDataBoxVM> databoxes)
        {
            var pressureOnlyDataDataboxes = GetPressureOnlyDataboxesInternal(databoxes);

            if (pressureOnlyDataDataboxes.Any())
                return pressureOnlyDataDataboxes.ToList();

            LoadAdditionalAssemblies();

            return GetPressureOnlyDataboxesInternal(databoxes);
        }

        /// <summary>
        /// Same two-pass lookup, keeping databoxes flagged as needing force or pressure data.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetForceOrPressureDataDataboxes(
            IEnumerable<IDataBoxVM> databoxes)
        {
            var forcePressureDataDataboxes = GetForceOrPressureDataboxesInternal(
                databoxes);

            if (forcePressureDataDataboxes.Any())
                return forcePressureDataDataboxes.ToList();

            LoadAdditionalAssemblies();

            return GetForceOrPressureDataboxesInternal(databoxes);
        }

        /// <summary>
        /// Keeps databoxes that accept any pad (empty AllowedPressurePads) plus those listing
        /// pressurePadType. Contains uses Type equality, so for a pad of type B an attribute
        /// listing only A excludes the databox, even if B derives from A.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetPressurePadDataboxes(
            IEnumerable<IDataBoxVM> databoxes, Type pressurePadType)
        {
            var pressurePadDataboxes = GetPressurePadDataboxesInternal(databoxes,
                pressurePadType);

            if (pressurePadDataboxes.Any())
                return pressurePadDataboxes.ToList();

            LoadAdditionalAssemblies();

            return GetPressurePadDataboxesInternal(databoxes, pressurePadType);
        }

        /// <summary>
        /// Mirrors the pressure pad lookup for force plates: an empty AllowedForcePlates accepts
        /// every plate, otherwise the exact type must be listed.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetForcePlateDataboxes(
            IEnumerable<IDataBoxVM> databoxes, Type forcePlateType)
        {
            var forcePlateDataboxes = GetForcePlateDataboxesInternal(databoxes, forcePlateType);

            if (forcePlateDataboxes.Any())
                return forcePlateDataboxes.ToList();

            LoadAdditionalAssemblies();

            return GetForcePlateDataboxesInternal(databoxes, forcePlateType);
        }

        /// <summary>
        /// Returns databoxes restricted to at least one force plate type; FilterOnDevice removes
        /// these when no force plate is present.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetAllForcePlateSpecificDataboxes(
            IEnumerable<IDataBoxVM> databoxes)
        {
            var databoxesWithForcePlateSpecificAttributes =
                GetAllForcePlateSpecificDataBoxesInternal(databoxes);

            if (databoxesWithForcePlateSpecificAttributes.Any())
                return databoxesWithForcePlateSpecificAttributes.ToList();

            LoadAdditionalAssemblies();

            return GetAllForcePlateSpecificDataBoxesInternal(databoxes);
        }

        /// <summary>
        /// Returns databoxes restricted to at least one pressure pad type, used to drop them when
        /// no pad is present.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> GetAllPressurePadSpecificDataboxes(
            IEnumerable<IDataBoxVM> databoxes)
        {
            var databoxesWithPressurePlateSpecificAttributes =
                GetAllPressurePadSpecificDataBoxesInternal(databoxes);

            if (databoxesWithPressurePlateSpecificAttributes.Any())
                return databoxesWithPressurePlateSpecificAttributes.ToList();

            LoadAdditionalAssemblies();

            return GetAllPressurePadSpecificDataBoxesInternal(databoxes);
        }

        /// <summary>
        /// Loads top-level DLLs from this assembly's folder whose names start with MelraLin,
        /// TelnoRen or MotionCatalyst, compared case-insensitively. Throws ProtocolException if the
        /// folder cannot be found.
        /// </summary>
        public static void LoadAdditionalAssemblies()
        {
            // Timing feeds only the performance log and does not affect which assemblies load.
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // CodeBase is a file URI, so it is parsed and LocalPath gives a file system path whose
            // Parent is the folder holding this assembly.
            var ownLocation = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            var assemblyDir = new DirectoryInfo(ownLocation.LocalPath).Parent?.FullName;

            if (string.IsNullOrWhiteSpace(assemblyDir))
                throw new ProtocolException("Cannot get parent folder of current executable file: " + ownLocation.LocalPath);

            stopWatch.Stop();

            Log.PerfProfile.Debug($"DataBoxFilter.LoadAdditionalAssemblies(): Get localdir: {stopWatch.ElapsedMilliseconds}ms");

            stopWatch.Restart();

            // GetFiles is eager, but Where is deferred, so the prefix checks actually run inside
            // the foreach and fall under the third timing. Only the file name is tested, so
            // "telnoren.core.dll" matches while a folder name does not count.
            var allFiles = Directory.GetFiles(assemblyDir, "*.dll", SearchOption.TopDirectoryOnly)
                .Where(
                    f =>
                        (new FileInfo(f)).Name.StartsWith("MelraLin", StringComparison.OrdinalIgnoreCase) ||
                        (new FileInfo(f)).Name.StartsWith("TelnoRen", StringComparison.OrdinalIgnoreCase) ||
                        (new FileInfo(f)).Name.StartsWith("MotionCatalyst", StringComparison.OrdinalIgnoreCase));

            stopWatch.Stop();

            Log.PerfProfile.Debug($"DataBoxFilter.LoadAdditionalAssemblies(): Get all files: {stopWatch.ElapsedMilliseconds}ms");

            stopWatch.Restart();

            foreach (var file in allFiles)
            {
                try
                {
                    // Each file is loaded by path, then loaded again by its AssemblyName. Files
                    // that are not valid managed assemblies throw BadImageFormatException and are
                    // skipped, while any other load exception propagates and stops the loop.
                    var assembly = Assembly.LoadFrom(file);
                    AppDomain.CurrentDomain.Load(assembly.GetName());
                }
                catch (BadImageFormatException) { }
            }

            stopWatch.Stop();

            Log.PerfProfile.Debug($"DataBoxFilter.LoadAdditionalAssemblies(): Add assemblies to AppDomain: {stopWatch.ElapsedMilliseconds}ms");

            stopWatch.Start();
        }

        /// <summary>
        /// With no meta info, the input is copied unchanged. Otherwise the pad step runs first and
        /// the force plate step runs on its output. Example: pad of type P and no force plate keeps
        /// databoxes whose pad list is empty or contains P, then drops any with a non-empty force
        /// plate list.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> FilterOnDevice(DataboxMetaInfo databoxMetainfo,
            IEnumerable<IDataBoxVM> databoxes)
        {
            if (databoxMetainfo == null)
                return databoxes.ToList();

            if (databoxMetainfo.PressurePadVersion != null)
            {
                Log.Model.Debug(
                    $"DataboxFilter.FilterOnDevice(): Filtering on pressure pad: {databoxMetainfo.PressurePadVersion.GetType()}");

                // When a pad is present, databoxes whose type lacks DataBoxAttribute are dropped,
                // because the attribute filter never matches them. In the Except branches such
                // databoxes survive.
                databoxes =
                    GetPressurePadDataboxes(databoxes, databoxMetainfo.PressurePadVersion.GetType()).ToList();
            }
            else
            {
                var databoxesWithPressurePlateSpecificAttributes = GetAllPressurePadSpecificDataboxes(databoxes);

                // Except uses the default equality of IDataBoxVM and also removes duplicates from
                // the list.
                databoxes = databoxes.Except(databoxesWithPressurePlateSpecificAttributes).ToList();
            }

            if (databoxMetainfo.ForceplateVersion == null)
            {
                var databoxesWithForcePlateSpecificAttributes = GetAllForcePlateSpecificDataboxes(databoxes);

                return databoxes.Except(databoxesWithForcePlateSpecificAttributes).ToList();
            }
            else
            {
                // The runtime type of the version object is what gets compared against
                // AllowedForcePlates.
                Log.Model.Debug($"DataboxFilter.FilterOnDevice(): Filtering on force plate: {databoxMetainfo.ForceplateVersion.GetType()}");

                return GetForcePlateDataboxes(databoxes, databoxMetainfo.ForceplateVersion.GetType()).ToList();
            }
        }

        /// <summary>
        /// Starts from a copy of every input databox and adjusts three categories in turn:
        /// force-only, pressure-only, then force-or-pressure. Example: hasForceData true and
        /// hasPressureData false removes pressure-only databoxes and keeps the other two
        /// categories. With both false, all three categories are removed, and databoxes in none of
        /// them remain.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> FilterOnAvailableData(
            IEnumerable<IDataBoxVM> initialDataboxes, bool hasForceData, bool hasPressureData)
        {
            var filteredDataboxes = initialDataboxes.ToList();

            // Each of these three lookups may trigger LoadAdditionalAssemblies, and each
            // enumerates initialDataboxes again.
            var forceOnlyDataDataboxes = GetForceOnlyDataDataboxes(initialDataboxes).ToList();

            var pressureOnlyDataDataboxes = GetPressureOnlyDataDataboxes(initialDataboxes).ToList();

            var forceOrPressureDataDataboxes =
                GetForceOrPressureDataDataboxes(initialDataboxes).ToList();

            if (hasForceData)
                filteredDataboxes.AddIfNotExists(forceOnlyDataDataboxes);
            else
                filteredDataboxes = filteredDataboxes.Except(forceOnlyDataDataboxes).ToList();

            if (hasPressureData)
                filteredDataboxes.AddIfNotExists(pressureOnlyDataDataboxes);
            else
                filteredDataboxes = filteredDataboxes.Except(pressureOnlyDataDataboxes).ToList();

            // This step runs last, so its add-or-remove decision applies after the two single-kind
            // steps for any databox that also belongs to this category.
            if (hasForceData || hasPressureData)
                filteredDataboxes.AddIfNotExists(forceOrPressureDataDataboxes);
            else
                filteredDataboxes = filteredDataboxes.Except(forceOrPressureDataDataboxes).ToList();

            Log.Model.Debug($"DataboxFilter.FilterOnAvailableData(): # of available databoxes after filtering on available force and pressure data: {filteredDataboxes.Count}");

            foreach(var databox in filteredDataboxes)
                Log.Model.Debug($"DataboxFilter.FilterOnAvailableData(): Available databox: {databox.Name}");

            return filteredDataboxes;
        }

        /// <summary>
        /// A null meta info means no filtering: a copy of the input is returned.
        /// </summary>
        public static IReadOnlyList<IDataBoxVM> FilterOnAvailableData(
            IEnumerable<IDataBoxVM> initialDataboxes, DataboxMetaInfo databoxMetainfo)
        {
            if (databoxMetainfo == null)
                return initialDataboxes.ToList();
            else
                return FilterOnAvailableData(initialDataboxes, databoxMetainfo.HasForceData,
                            databoxMetainfo.HasPressureData);
        }

        /// <summary>
        ///     Filter a list of databoxes based on whether the corresponding DataBox class contains the
        ///     DataBoxAttribute attribute and the result of the provided filter method being executed on the attribute instance.
        /// </summary>
        private static IReadOnlyList<IDataBoxVM> FilterDataBoxesByAttribute(
            IEnumerable<IDataBoxVM> databoxes, Func<DataBoxAttribute, bool> filter)
        {
            // The attribute is read with inherit set to true, so an attribute on a base class
            // counts. A type carrying several DataBoxAttribute instances passes if any one of them
            // passes, and input order is kept.
            var filtered = databoxes
                .Select(t => new
                {
                    t,
                    attributes = t.GetType().GetCustomAttributes(typeof(DataBoxAttribute), true)
                })
                .Where(a => a.attributes != null && a.attributes.Length > 0 &&
                            a.attributes.Cast<DataBoxAttribute>().Any(filter))
                .Select(a => a.t);

            return filtered.ToList();
        }

        private static IReadOnlyList<IDataBoxVM> GetForceOnlyDataboxesInternal(
            IEnumerable<IDataBoxVM> databoxes)
        {
            // The data-kind filters exclude experimental databoxes; the device filters below do
            // not check IsExperimental.
            return FilterDataBoxesByAttribute(databoxes, s => s.UsesOnlyForceData && !s.IsExperimental);
        }

        private static IReadOnlyList<IDataBoxVM> GetPressureOnlyDataboxesInternal(
            IEnumerable<IDataBoxVM> databoxes)
        {
            return FilterDataBoxesByAttribute(databoxes, s => s.UsesOnlyPressureData && !s.IsExperimental);
        }

        private static IReadOnlyList<IDataBoxVM> GetForceOrPressureDataboxesInternal(
            IEnumerable<IDataBoxVM> databoxes)
        {
            return FilterDataBoxesByAttribute(databoxes,
                s => s.UsesPressureOrForceData && !s.IsExperimental);
        }

        private static IReadOnlyList<IDataBoxVM> GetPressurePadDataboxesInternal(
            IEnumerable<IDataBoxVM> databoxes, Type pressurePadType)
        {
            return FilterDataBoxesByAttribute(databoxes,
                s => s.AllowedPressurePads.Length == 0 || s.AllowedPressurePads.Contains(pressurePadType));
        }

        private static IReadOnlyList<IDataBoxVM> GetAllPressurePadSpecificDataBoxesInternal(
            IEnumerable<IDataBoxVM> databoxes)
        {
            // A non-empty list marks a databox as tied to specific pads; FilterOnDevice subtracts
            // these when no pad version is set.
            return FilterDataBoxesByAttribute(databoxes, s => s.AllowedPressurePads.Length > 0);
        }

        private static IReadOnlyList<IDataBoxVM> GetForcePlateDataboxesInternal(
            IEnumerable<IDataBoxVM> databoxes, Type forcePlateType)
        {
            return FilterDataBoxesByAttribute(databoxes,
                s => s.AllowedForcePlates.Length == 0 || s.AllowedForcePlates.Contains(forcePlateType));
        }

        private static IReadOnlyList<IDataBoxVM> GetAllForcePlateSpecificDataBoxesInternal(
            IEnumerable<IDataBoxVM> databoxes)
        {
            return FilterDataBoxesByAttribute(databoxes, s => s.AllowedForcePlates.Length > 0);
        }
    }

    /// <summary>
    /// Immutable snapshot set once in the constructor. Either version may be null, which
    /// FilterOnDevice reads as that device being absent.
    /// </summary>
    public class DataboxMetaInfo
    {
        public DataboxMetaInfo(PressurePadVersion pressurePadVersion, IForcePlateVersion forcePlateVersion, bool hasPressureData, bool hasForceData)
        {
            PressurePadVersion = pressurePadVersion;
            ForceplateVersion = forcePlateVersion;
            HasPressureData = hasPressureData;
            HasForceData = hasForceData;
        }

        public IForcePlateVersion ForceplateVersion { get; }
        public bool HasForceData { get; }
        public bool HasPressureData { get; }
        public PressurePadVersion PressurePadVersion { get; }

        /// <summary>
        /// The data flags compare by value and the versions by reference. Two infos holding
        /// distinct but identical version objects are therefore unequal.
        /// </summary>
        private bool Equals(DataboxMetaInfo other)
        {
            return HasForceData == other.HasForceData && HasPressureData == other.HasPressureData &&
                   ReferenceEquals(ForceplateVersion, other.ForceplateVersion) &&
                   ReferenceEquals(PressurePadVersion, other.PressurePadVersion);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The runtime type must match exactly, so a subclass instance never equals a base
            // instance, even with the same values.
            if (obj.GetType() != GetType())
                return false;

            return Equals((DataboxMetaInfo)obj);
        }
    }
}
