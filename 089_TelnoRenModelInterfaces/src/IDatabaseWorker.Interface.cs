using MelraLin.Utils.Rx;
using ReactiveUI;
using UnitsNet;

namespace TelnoRen.Model.Interfaces {
    /// <summary>
    /// Reports every completed output along with the final progress ratio.
    /// </summary>
    public delegate void DatabaseWorkerCompletedEventHandler<TOutput>(IList<TOutput> completedItems, Ratio progress);
    /// <summary>
    /// Counts are reported alongside a Ratio, for example 3 of 12 items gives 0.25.
    /// </summary>
    public delegate void DatabaseWorkerItemCompleteEventHandler<in TOutput>(int completedItemCount, int itemCount, TOutput completedItem, Ratio progress);
    public delegate void DatabaseWorkerStartedEventHandler(int itemCount, Ratio progress);
    public delegate void DatabaseWorkerItemStartedEventHandler(int completedItemCount, int itemCount, Ratio progress);
    public delegate void DatabaseWorkerFailedEventHandler(Exception error);

    /// <summary>
    /// Component that manages the processing and saving of a Take to the database.
    /// </summary>
    /// <typeparam name="TOutput">The type of object processed and saved.</typeparam>
    public interface IDatabaseWorker<TOutput>: IDisposable {
        /// <summary>
        /// Event raised before work has started.
        /// </summary>
        event DatabaseWorkerStartedEventHandler? Started;

        /// <summary>
        /// Event raised periodically while the work is running to keep all the UI updated.
        /// </summary>
        event DatabaseWorkerItemStartedEventHandler? ItemStarted;

        /// <summary>
        /// Event raised when the work has complete. It is is after the Database has
        /// been updated, so this is a good point to update the UI.
        /// </summary>
        event DatabaseWorkerItemCompleteEventHandler<TOutput>? ItemComplete;

        /// <summary>
        /// Event raised after each chunk of work is complete.
        /// </summary>
        event Action<double>? ItemProgressChanged;

        /// <summary>
        /// Event raised if the work did not complete because it was canceled.
        /// </summary>
        event Action? CancelStarted;

        /// <summary>
        /// Event raised when the work actually ends due to cancellation.
        /// </summary>
        event Action? CancelCompleted;

        /// <summary>
        /// Event raised if an error occurs while performing the work.
        /// </summary>
        event Action<object, Exception>? ItemFailed;

        /// <summary>
        /// Completed fires once with all outputs, after the per-item events.
        /// </summary>
        event DatabaseWorkerCompletedEventHandler<TOutput>? Completed;

        /// <summary>
        /// Failed reports an error for the whole run, while ItemFailed reports a single item with
        /// its source object.
        /// </summary>
        event DatabaseWorkerFailedEventHandler? Failed;

        event Action<string>? NotifyError;

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsInitialized { get; set; }

        /// <summary>
        /// Starts initialization and runs the work in a background thread.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Occurs when initialize was called.
        /// </summary>
        event Action Initialized;


        /// <summary>
        /// Cancels the pending worker thread.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Runs the worker asynchronously.
        /// </summary>
        Task RunAsync();

        /// <summary>
        /// NumWorkItems is the item total used as the denominator in the progress events.
        /// </summary>
        int NumWorkItems { get; }

        /// <summary>
        /// When AbortOnFail is true, one failed item ends the whole run instead of skipping to the
        /// next item.
        /// </summary>
        bool AbortOnFail { get; }
    }

    public enum EncoderUnavailabilityReason {
        NvidiaDriverOutdated,
        HardwareNotPresent,
        SelfTestInterrupted,
        // Names the TelnoRen.Model code uses (new values).
        CodecNotSupportedByHardware = 3,
        Other = 4,
        // 071 Menu/VideoEncoderSettingsVM (HasNvidiaDriverWarning): the NVIDIA hardware encoder is busy with other
        // sessions; set by no model.
        NvidiaHardwareEncodeInUse = 5,
    }
}
