namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// Immutable warning about a GPU execution provider issue. Returned by <see cref="GpuInfo.FirstBlockingWarning"/>
/// and <see cref="GpuInfo.BenchmarkWarning"/> so the UI can display a localized notice
/// when the selected ExecutionProvider is not supported by the detected hardware.
/// </summary>
/// <param name="Message">Human-readable warning text.</param>
/// <param name="IsWarning">When <c>true</c> the UI should show a highlighted warning banner.</param>
public readonly record struct ExecutionProviderWarning(string Message, bool IsWarning);
