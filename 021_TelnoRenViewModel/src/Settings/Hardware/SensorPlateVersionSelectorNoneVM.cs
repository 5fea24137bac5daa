/*
 * Represents the "None" entry in the sensor plate version selector: it carries no version, is
 * never a test version, and matches only an absent version.
 */
using System;
using ReactiveUI;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class SensorPlateVersionSelectorNoneVM : ReactiveObject, ISensorPlateVersionSelectorVM
{
    public string FriendlyName { get; } = "None";

    public ISensorPlateVersion Version => null;

    public bool IsTestVersion => false;

    /// <summary>
    /// A null selector, or one whose Version is null, compares equal.
    /// </summary>
    public bool Equals(ISensorPlateVersionSelectorVM other) => other?.Version?.Equals((ISensorPlateVersion)null) ?? true;

    public bool Equals(ISensorPlateVersion other) => other == null;
}
