/*
 * Builds one force-plate view from two or more plates whose samples are already time-aligned. The
 * static Create returns null instead of throwing when any precondition fails. When they all pass,
 * it turns each synchronized entry into one total force sample, so Data and SynchronizedData have
 * the same length and Data[i] comes from SynchronizedData[i]. The area rectangle is taken from the
 * device layout for the given plate version.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.CenterOfPressure;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.Model.Analysis.DataViews;
public sealed class CombinedForcePlateView : ICombinedForcePlateView
{
    public const string CombinedPlateName = "Combined Plate";
    public const string CombinedPlateNameTorbetro = "Combined Plate";
    /// <summary>
    /// Throws on a null data list and on a null or empty synchronized list, but accepts an empty
    /// data list; the Required and MinLength attributes on Data take effect only when a validator
    /// checks them.
    /// </summary>
    public CombinedForcePlateView(IReadOnlyList<ForceSample> data, bool isLeftHanded, RectWithUnits totalAreaRect, IReadOnlyList<SynchronizedForceSamples> synchronizedData)
    {
        ArgumentNullException.ThrowIfNull(synchronizedData);
        if (synchronizedData.Count == 0)
        {
            throw new ArgumentException("Value cannot be an empty collection.", nameof(synchronizedData));
        }

        Data = data ?? throw new ArgumentNullException(nameof(data));
        IsLeftHanded = isLeftHanded;
        TotalAreaRect = totalAreaRect;
        SynchronizedData = synchronizedData;
    }

    [Required]
    [MinLength(1)]
    public IReadOnlyList<ForceSample> Data { get; }

    public bool IsLeftHanded { get; }
    public BodyMeasurementTypeEnum BodyMeasurementType => BodyMeasurementTypeEnum.ForcePlate;

    /// <summary>
    /// ForcePlateView.BodyMeasurementType compares layout names against this constant to report
    /// ForcePlate.
    /// </summary>
    public string LayoutName => CombinedPlateName;
    public RectWithUnits TotalAreaRect { get; }
    public IReadOnlyList<SynchronizedForceSamples> SynchronizedData { get; }

    public static ICombinedForcePlateView? Create(
        bool isLeftHanded,
        IReadOnlyList<IForcePlateView> fpData,
        DeviceLayoutSetting deviceLayoutSetting,
        ISensorPlateVersion sensorPlateVersion,
        ISynchronizedForcePlatesView? synchronizedForcePlatesView)
    {
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);

        // Combined view only makes sense with 2+ plates
        if (fpData.Count <= 1) return null;

        // Need the per-plate forceplate metadata from the version
        if (sensorPlateVersion.ForcePlate == null) return null;

        // A plate version that is not a multi-force version returns null, even when several plate
        // views were given.
        if (sensorPlateVersion is not IMultiForceSensorPlateVersion) return null;

        // A missing or empty synchronized view returns null here, so this path never reaches the
        // constructor's empty-collection exception.
        if (synchronizedForcePlatesView is null) return null;
        if (synchronizedForcePlatesView.Samples.Count == 0) return null;

        var synchronizedData = synchronizedForcePlatesView.Samples;
        var combinedForceSamples = new ForceSample[synchronizedData.Count];

        // Example: 500 synchronized entries give a 500-element Data array in the same order.
        for (var i = 0; i < synchronizedData.Count; i++)
        {
            combinedForceSamples[i] = CenterOfPressureAnalysisDualForce.TotalForceSampleFromSynchronizedSamples(synchronizedData[i]);
        }

        var rectGlobal = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);

        // The same Samples list is kept as SynchronizedData, so each Data[i] can be matched with
        // the entry it was built from.
        return new CombinedForcePlateView(combinedForceSamples, isLeftHanded, rectGlobal, synchronizedForcePlatesView.Samples);
    }
}
