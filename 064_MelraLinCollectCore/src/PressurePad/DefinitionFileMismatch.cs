/*
 * Keeps the serial lists from the file and from the device as two separate read-only lists.
 */
using System.Collections.Generic;

namespace MelraLin.Collect.Core.PressurePad;

public sealed record DefinitionFileMismatch(
    IReadOnlyList<int> FileSerials,
    IReadOnlyList<int> DeviceSerials
);
