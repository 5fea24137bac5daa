/*
 * Starts /bin/echo over and over through the Rx process extension and checks that no run loses its
 * one line of output. The ToList subscription is made before Connect, so output that arrives as
 * soon as the process starts is not missed.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using TelnoRen.Utilities.ProcessHelpers.RxProcessExtensions;
using Xunit;

namespace MotionCatalyst.Tests.Utilities
{
    public class ProcessExtensionsTests
    {
        private static async Task<bool> EchoReportsItsOutput()
        {
            var source = new Process { StartInfo = new ProcessStartInfo("/bin/echo", "out") }.CreateConnectableObservable();
            var lines = source.Select(o => o.Data).ToList().ToTask();
            source.Connect();
            return (await lines).Contains("out");
        }

        // Ten at a time, so that some of the quick commands exit before reading begins.
        [Fact]
        public async Task Every_start_of_a_quick_command_reports_its_output()
        {
            var lost = 0;
            for (var i = 0; i < 100; i++)
            {
                // 100 rounds of 10 parallel runs: 1000 starts in all, and every run whose list
                // lacks "out" adds one to the lost count.
                lost += (await Task.WhenAll(Enumerable.Range(0, 10).Select(_ => Task.Run(EchoReportsItsOutput)))).Count(ok => !ok);
            }
            Assert.Equal(0, lost);
        }
    }
}
