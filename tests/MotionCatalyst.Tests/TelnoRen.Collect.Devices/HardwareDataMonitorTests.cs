/*
 * Drives HardwareDataMonitor by hand, feeding timestamp batches through OnBatchReceived and
 * restarting it with OnStarted. It checks the duplicate reports, the averaged batch size and that
 * a null batch is dropped.
 */
using TelnoRen.Collect.Devices;
using Xunit;

namespace MotionCatalyst.Tests.CollectDevices
{
    /// <summary>
    /// The sample batch monitor: repeated timestamps within a batch or against the batch just before are reported,
    /// and the samples per batch are averaged since the last start.
    /// </summary>
    public sealed class HardwareDataMonitorTests
    {
        private static List<TimeSpan> Batch(params int[] ms) => ms.Select(m => TimeSpan.FromMilliseconds(m)).ToList();

        /// <summary>
        /// Subscribes before feeding the batches, so every report from this monitor is counted.
        /// Batches go in the order given, which matters because each one is compared with the one
        /// before it.
        /// </summary>
        private static int Duplicates(HardwareDataMonitor monitor, params List<TimeSpan>[] batches)
        {
            int count = 0;
            monitor.DuplicateTimestampsDetected += (s, e) => count++;
            foreach (var batch in batches)
                monitor.OnBatchReceived(batch);
            return count;
        }

        [Fact]
        public void A_timestamp_repeated_within_a_batch_is_reported()
        {
            Assert.Equal(1, Duplicates(new HardwareDataMonitor(), Batch(0, 10, 10, 20)));
        }

        [Fact]
        public void A_timestamp_repeated_from_the_batch_just_before_is_reported()
        {
            // The second batch starts at 10, which is the first batch's last timestamp.
            Assert.Equal(1, Duplicates(new HardwareDataMonitor(), Batch(0, 10), Batch(10, 20)));
        }

        [Fact]
        public void Only_the_batch_just_before_is_compared()
        {
            // The third batch repeats the first, but (20, 30) lies between them, so nothing
            // matches and nothing is reported.
            Assert.Equal(0, Duplicates(new HardwareDataMonitor(), Batch(0, 10), Batch(20, 30), Batch(0, 10)));
        }

        [Fact]
        public void Samples_per_batch_are_averaged_since_the_last_start_and_truncated()
        {
            var monitor = new HardwareDataMonitor();
            // OnStarted begins a new averaging window; 20 samples over 2 batches give 10.
            monitor.OnStarted();
            monitor.OnBatchReceived(Batch(0, 1, 2, 3, 4, 5, 6, 7, 8, 9));
            monitor.OnBatchReceived(Batch(10, 11, 12, 13, 14, 15, 16, 17, 18, 19));
            Assert.Equal(10u, monitor.AverageSamplesPerBatch);

            // Restarting drops the two earlier batches. Then 3 + 3 + 4 = 10 samples over 3 batches
            // give 3.33, kept as 3 in the unsigned result.
            monitor.OnStarted();
            monitor.OnBatchReceived(Batch(20, 21, 22));
            monitor.OnBatchReceived(Batch(23, 24, 25));
            monitor.OnBatchReceived(Batch(26, 27, 28, 29));
            Assert.Equal(3u, monitor.AverageSamplesPerBatch); // 10 samples over 3 batches
        }

        [Fact]
        public void A_missing_batch_is_ignored()
        {
            var monitor = new HardwareDataMonitor();
            int received = 0;
            monitor.SampleBatchReceived += (s, e) => received++;

            // A null batch raises no SampleBatchReceived and leaves the average at 0.
            monitor.OnBatchReceived(null);

            Assert.Equal(0, received);
            Assert.Equal(0u, monitor.AverageSamplesPerBatch);
        }
    }
}
