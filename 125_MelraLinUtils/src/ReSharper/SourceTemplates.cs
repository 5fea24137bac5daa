using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace MelraLin.Utils.ReSharper
{
    /// <summary>
    /// These methods are only compiled for the sole sake of having ReSharper convert text to language constructs. 
    /// When you edit this file, the changes will be propagated into the live templates configuration file in 
    /// %APPDATA%JetBrains/Installations/&lt;IDE&gt;&lt;version&gt;/resharper-host/SourceTemplates/&lt;language&gt;.xml
    /// </summary>
    /// <remarks>
    /// -   C# : %APPDATA\JetBrains\Installations\ReSharperPlatformVs14\resharper-host\SourceTemplates\CSharp\CSharp.xml
    /// -   F# : %APPDATA%JetBrains\Installations\JetBrainsReSharper.NET.v2.2.2\resharper-host\SourceTemplates\FSharp\FSharp.xml
    /// </remarks>
    public static class SourceTemplates
    {
        // -----------------------------------------
        // Common Code templates
        // -----------------------------------------

        public static void caf(this Task task) => task.ConfigureAwait(false);
        /// <summary>
        /// Returns void, so the caller cannot await it or observe its completion or its exceptions.
        /// </summary>
        public static async void awaitf(this Task task) => await task.ConfigureAwait(false);

        /// <summary>
        /// Queues a pool task that awaits the given task and returns at once. The queued task is
        /// not kept, so its failures never reach the caller.
        /// </summary>
        public static void run(this Task task) => Task.Run(async () => await task.ConfigureAwait(false));
        public static void run(this System.Runtime.CompilerServices.ConfiguredTaskAwaitable awaitable) => Task.Run(async () => { });
    }
}
