using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis
{
    /// <summary>
    /// Represents a synchronized set of N force samples from N force plates at a given time point.
    /// Parallel arrays: Plates[i] corresponds to LayoutIds[i] (the layout device ID for that plate).
    /// </summary>
    public readonly struct SynchronizedNForceSample : IReadOnlyList<ForceSample>
    {
        /// <summary>
        /// Null only on a default instance; members below check for that and throw or return empty.
        /// </summary>
        private readonly ForceSample[] _plates;
        private readonly Guid[] _layoutIds;

        /// <summary>
        /// Creates a SynchronizedNForceSample with the given plate force samples and their layout device IDs.
        /// </summary>
        /// <param name="plates">Array of force samples, one per force plate. Order must match <paramref name="layoutIds"/>.</param>
        /// <param name="layoutIds">Array of layout device IDs corresponding to each force plate.</param>
        public SynchronizedNForceSample(ForceSample[] plates, Guid[] layoutIds)
        {
            // Null arrays are not checked here and fail on this access with
            // NullReferenceException.
            if (plates.Length != layoutIds.Length)
            {
                throw new ArgumentException($"Plate count ({plates.Length}) must match layout ID count ({layoutIds.Length})");
            }

            _plates = plates;
            _layoutIds = layoutIds;
            // Time is taken from the first plate; an empty sample gets zero.
            Time = plates.Length > 0 ? plates[0].Time : TimeSpan.Zero;
        }

        /// <summary>
        /// Gets the elapsed time of these samples.
        /// </summary>
        public TimeSpan Time { get; }

        /// <summary>
        /// Gets the number of force plates in this synchronized sample.
        /// </summary>
        public int Count => _plates?.Length ?? 0;

        /// <summary>
        /// Gets the force sample at the specified index.
        /// </summary>
        public ForceSample this[int index]
        {
            get
            {
                if (_plates is null)
                {
                    throw new InvalidOperationException("Default-constructed SynchronizedNForceSample has no data");
                }

                return _plates[index];
            }
        }

        /// <summary>
        /// Gets the layout device ID for the plate at the specified index.
        /// </summary>
        public Guid GetLayoutIdByIndex(int index)
        {
            if (_layoutIds is null)
            {
                throw new InvalidOperationException("Default-constructed SynchronizedNForceSample has no data");
            }

            return _layoutIds[index];
        }

        /// <summary>
        /// Gets the force sample for a specific force plate by its layout device ID.
        /// </summary>
        /// <param name="layoutDeviceId">The layout device ID of the force plate.</param>
        /// <returns>The force sample for that plate.</returns>
        /// <exception cref="InvalidOperationException">The struct was default-constructed with no data.</exception>
        /// <exception cref="KeyNotFoundException">No force plate was found with that layout device ID.</exception>
        public ForceSample GetPlateById(Guid layoutDeviceId)
        {
            if (_layoutIds is null)
            {
                throw new InvalidOperationException("Default-constructed SynchronizedNForceSample has no data");
            }

            // Linear search returning the first match, so a repeated ID always resolves to its
            // lowest index.
            for (int i = 0; i < _layoutIds.Length; i++)
            {
                if (_layoutIds[i] == layoutDeviceId)
                {
                    return _plates[i];
                }
            }

            throw new KeyNotFoundException($"No plate found with layout device ID {layoutDeviceId}");
        }

        /// <summary>
        /// Creates a SynchronizedNForceSample from a SynchronizedForceSamples instance using the provided multi-force-plate version.
        /// Iterates over the version's ForcePlates in order and looks up each layout device ID in the sample.
        /// </summary>
        /// <param name="sample">The synchronized force samples to extract from.</param>
        /// <param name="sensorPlateVersion">The multi-plate version describing which plates to extract.</param>
        /// <returns>A <see cref="SynchronizedNForceSample"/> in the same order as the version's ForcePlates collection.</returns>
        /// <exception cref="InvalidOperationException">A force plate from the version was not found in the sample.</exception>
        public static SynchronizedNForceSample FromSynchronizedSample(
            SynchronizedForceSamples sample,
            IMultiForceSensorPlateVersion sensorPlateVersion)
        {
            // Output order follows the version's plate list, not the order of readings in the
            // sample.
            IReadOnlyList<ForcePlateDescriptor> forcePlateDescriptors = sensorPlateVersion.ForcePlates;
            ForceSample[] plates = new ForceSample[forcePlateDescriptors.Count];
            Guid[] layoutIds = new Guid[forcePlateDescriptors.Count];

            for (int i = 0; i < forcePlateDescriptors.Count; i++)
            {
                Guid descriptorLayoutId = forcePlateDescriptors[i].LayoutDeviceId;
                layoutIds[i] = descriptorLayoutId;
                bool found = false;

                // Inner scan is plates times readings per call, and the first reading with a
                // matching ID wins.
                for (int j = 0; j < sample.Count; j++)
                {
                    if (sample[j].LayoutDeviceId == descriptorLayoutId)
                    {
                        plates[i] = sample[j].Force;
                        found = true;
                        break;
                    }
                }

                // Unlike the dual batch method, a missing plate throws rather than being skipped.
                if (!found)
                {
                    throw new InvalidOperationException(
                        $"Force plate {forcePlateDescriptors[i].Name} (ID={descriptorLayoutId}) not found in sample");
                }
            }

            return new SynchronizedNForceSample(plates, layoutIds);
        }

        /// <summary>
        /// Converts an enumerable of SynchronizedForceSamples into an enumerable of SynchronizedNForceSample.
        /// </summary>
        /// <param name="samples">The synchronized force samples to convert.</param>
        /// <param name="sensorPlateVersion">The multi-plate version describing which plates to extract.</param>
        /// <returns>An enumerable of <see cref="SynchronizedNForceSample"/> structs.</returns>
        /// <exception cref="InvalidOperationException">A force plate from the version was not found in a sample during enumeration.</exception>
        public static IEnumerable<SynchronizedNForceSample> FromSynchronizedSamples(
            IEnumerable<SynchronizedForceSamples> samples,
            IMultiForceSensorPlateVersion sensorPlateVersion)
        {
            // Lazy: a missing plate throws during enumeration, after earlier items have already
            // been yielded.
            foreach (SynchronizedForceSamples sample in samples)
            {
                yield return FromSynchronizedSample(sample, sensorPlateVersion);
            }
        }

        /// <summary>
        /// Enumerates the force samples in this synchronized sample.
        /// </summary>
        public IEnumerator<ForceSample> GetEnumerator()
        {
            // A default instance enumerates as empty instead of throwing, unlike the indexer.
            if (_plates is null)
            {
                return ((IEnumerable<ForceSample>)Array.Empty<ForceSample>()).GetEnumerator();
            }

            return ((IEnumerable<ForceSample>)_plates).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
