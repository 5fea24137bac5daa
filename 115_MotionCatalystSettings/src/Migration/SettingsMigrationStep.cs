namespace MotionCatalyst.Settings.Migration;

/// <summary>
/// Marks a failure reported by the settings-migration pipeline
/// (<see cref="SettingsMigrationManager"/> or one of its steps), carrying the version of
/// the step that failed.
/// </summary>
public sealed class SettingsMigrationException(int version, string message, Exception? innerException)
    : MelraLin.MotionCatalyst.DomainModel.BaseCustomException(message, innerException)
{
    /// <summary>
    /// Holds the version of the step that failed, for callers that catch this exception.
    /// </summary>
    public int Version { get; } = version;

    public SettingsMigrationException(int version, string message)
        : this(version, message, null) { }

    public override string Prefix => ""; // No prefix, as the message is already formatted with context.
}

public abstract class SettingsMigrationStep
{
    public int Version { get; }

    protected SettingsMigrationStep()
    {
        // Version has no setter outside this constructor, so it is always 0 here and this branch
        // never returns.
        if (Version > 0)
        {
            return;
        }

        var className = GetType().Name;

        // The rest of the name must parse fully as an integer. "SettingsMigrationStepTo12" gives
        // 12; any other suffix throws below.
        if (
            className.StartsWith("SettingsMigrationStepTo", StringComparison.Ordinal)
            && int.TryParse(className.AsSpan("SettingsMigrationStepTo".Length), out int parsedVersion)
        )
        {
            Version = parsedVersion;
            return;
        }

        throw new InvalidOperationException(
            "Migration step class name must follow the format 'SettingsMigrationStepTo{VERSION}' where {VERSION} is an integer."
        );
    }

    /// <summary>
    /// Example:
    /// settingsMigrationManager.UpdateSettingIfNeeded(
    ///     // The property selector below ensures compile-time safety (no plain strings for property names)
    ///     s => s.OperatorSettings.ShowLastMovementDirectionIndicator,
    ///     true,
    ///     // Additional predicate that has to be true (so the new value is applied to the current one)
    ///     // e.g. if the old setting was explicitly set to 'false'.
    ///     // You can use expressions for more complex conditions
    ///     currentValue => currentValue == false
    /// );
    /// </summary>
    public void Migrate(ISettingsModel settingsModel)
    {
        ArgumentNullException.ThrowIfNull(settingsModel);

        Execute(settingsModel);
    }

    /// <summary>
    /// Concrete implementations should should use this method opportunity to directly
    /// modify settings (e.g. via UpdateSettingIfNeeded / UpdateAndSaveIfNeeded).
    /// </summary>
    protected abstract void Execute(ISettingsModel settingsModel);
}
