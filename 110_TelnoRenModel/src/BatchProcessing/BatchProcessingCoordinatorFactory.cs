using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.BatchProcessing;

namespace TelnoRen.Model.BatchProcessing;

/// <summary>
/// Factory implementation for creating BatchProcessingCoordinator instances
/// that share the given settings and optional batch size limit.
/// </summary>
public sealed class BatchProcessingCoordinatorFactory : IBatchProcessingCoordinatorFactory
{
    /// <summary>
    /// All coordinators made here read the same settings and share one limit instance, so they
    /// agree on batch size, but each has its own lock and does not block the others.
    /// </summary>
    private readonly ISettingsModel settingsModel;
    private readonly IBatchSizeLimit? batchSizeLimit;

    /// <summary>
    /// Initializes the factory with application settings and optional batch size limit.
    /// </summary>
    /// <param name="settingsModel">Application settings model for reading initial configuration</param>
    /// <param name="batchSizeLimit">Optional limit on batch size (null = no limit)</param>
    public BatchProcessingCoordinatorFactory(ISettingsModel settingsModel, IBatchSizeLimit? batchSizeLimit = null)
    {
        this.settingsModel = settingsModel;
        this.batchSizeLimit = batchSizeLimit;
    }

    /// <summary>
    /// Every call builds a new coordinator with its own settings subscription; the caller owns it
    /// and must dispose it.
    /// </summary>
    public IBatchProcessingCoordinator Create() => new BatchProcessingCoordinator(settingsModel, batchSizeLimit);
}
