using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using System.Text.Json.Serialization;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class MocapBenchmarkCache
    {
        /// <summary>
        /// Separator between the enum name and the batch size in a dictionary key.
        /// The unit-separator character (0x1F) cannot appear in either side, so
        /// the compound key is always unambiguous on both serialize and parse paths.
        /// </summary>
        private const char KeySeparator = '\x1F';

        [JsonPropertyName("tested_at")]
        public DateTime TestedAt { get; set; }

        /// <summary>
        /// Builds the dictionary key for a (provider, batchSize) pair in the new
        /// multi-EP format, e.g. "Cuda{KeySeparator}2".
        /// </summary>
        public static string MakeKey(ExecutionProviderEnum provider, int batchSize) =>
            $"{provider}{KeySeparator}{batchSize}";

        /// <summary>
        /// Attempts to parse a dictionary key into its (provider, batchSize) components.
        /// Handles both the new format ("Cuda{KeySeparator}2") and the legacy format ("2"),
        /// returning <c>null</c> for <paramref name="provider"/> when the legacy format
        /// is encountered so the caller knows to apply the caller's default provider.
        /// </summary>
        /// <param name="key">The raw dictionary key to parse.</param>
        /// <param name="provider">
        /// Resolved provider, or <c>null</c> for legacy keys where no provider is embedded.
        /// </param>
        /// <param name="batchSize">Resolved batch size.</param>
        /// <returns><c>true</c> if parsing succeeded; <c>false</c> if the key is unrecognizable.</returns>
        public static bool TryParseKey(string key, out ExecutionProviderEnum? provider, out int batchSize)
        {
            // Provider is reset first so every return path, including failures, leaves it null
            // unless a new-format key parses fully.
            provider = null;

            // Splitting on the separator alone decides the format: no separator means one part,
            // which is treated as a bare batch size such as "2".
            var parts = key.Split(KeySeparator);

            if (parts.Length == 1)
            {
                // Legacy format: key is a plain integer with no EP enum name.
                return int.TryParse(parts[0], out batchSize);
            }

            // New format: "<EnumName><Sep><BatchSize>"
            batchSize = 0;

            // Keys with more than one separator, an unknown enum name or a non-integer batch size
            // are rejected; batchSize may still hold a partial value, so callers should check the
            // result.
            if (parts.Length != 2 ||
                !Enum.TryParse<ExecutionProviderEnum>(parts[0], out var parsedProvider) ||
                !int.TryParse(parts[1], out batchSize))
            {
                return false;
            }

            // Only reached when both parts parsed, e.g. "Cuda" plus "2" gives provider Cuda and
            // batch size 2.
            provider = parsedProvider;
            return true;
        }

        [JsonPropertyName("gpu_id")]
        public string GpuId { get; set; } = string.Empty;

        [JsonPropertyName("gpu_name")]
        public string GpuName { get; set; } = string.Empty;

        [JsonPropertyName("driver_version")]
        public string DriverVersion { get; set; } = string.Empty;

        [JsonPropertyName("ort_version")]
        public string OrtVersion { get; set; } = string.Empty;

        /// <summary>
        /// Per-(provider, batch size) benchmark results.
        /// Keys use the compound format produced by <see cref="MakeKey"/>,
        /// e.g. "Cuda{Sep}2", "DirectML{Sep}2". The bare integer keys produced
        /// by earlier serializer versions are recognised by <see cref="TryParseKey"/>.
        /// </summary>
        [JsonPropertyName("results")]
        public Dictionary<string, MocapBenchmarkCacheEntry> Results { get; set; } = [];

        /// <summary>
        /// Returns the <c>Winner</c> strategy from the results for the given
        /// provider and batch size, or <c>null</c> if that entry is not present.
        /// </summary>
        public string? GetBestStrategy(ExecutionProviderEnum provider, int batchSize)
        {
            // Looks up only the compound key, so entries stored under bare integer keys are never
            // found here even though TryParseKey accepts them.
            if (Results.TryGetValue(MakeKey(provider, batchSize), out var entry))
                return entry.Winner;

            return null;
        }
    }

    /// <summary>
    /// One result per (provider, batch size) key; Winner names the strategy and FPS holds its rate.
    /// </summary>
    public sealed class MocapBenchmarkCacheEntry
    {
        [JsonPropertyName("fps")]
        public double FPS { get; set; }

        [JsonPropertyName("winner")]
        public string Winner { get; set; } = string.Empty;

        /// <summary>
        /// Per-strategy FPS values for every strategy measured in this batch-size
        /// run. Keys are strategy names; values are the FPS for that strategy.
        /// </summary>
        [JsonPropertyName("all_results")]
        public Dictionary<string, double> AllResults { get; set; } = [];
    }
}
