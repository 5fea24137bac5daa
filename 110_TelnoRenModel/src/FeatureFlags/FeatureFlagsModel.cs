/*
 * Gathers the thirteen category flag models behind one object and keeps a flat DynamicData list of
 * every feature entry in the current licence. UpdateFeatures rebuilds that list from the licence
 * and then hands the same licence to each category, which updates its own observable switches;
 * Dispose tears down the list and all categories once. Consumers can watch Flags for the raw
 * entries or the category properties for typed switches.
 */
using System.Threading;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.FeatureFlags;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags;

public sealed class FeatureFlagsModel(
    IDrawingToolFlagsModel drawingToolFlagsModel,
    ILicenseFlagsModel licenseFlagsModel,
    ILessonFlagsModel lessonFlagsModel,
    IHardwareFlagsModel hardwareFlagsModel,
    IUsersFlagsModel usersFlagsModel,
    IBrandingFlagsModel brandingFlagsModel,
    ILaunchMonitorFlagsModel launchMonitorFlagsModel,
    IKeyMetricsFlagsModel keyMetricsFlagsModel,
    IAnalysisFlagsModel analysisFlagsModel,
    IActivityFlagsModel activityFlagsModel,
    IDataBoxLayoutFlagsModel dataBoxLayoutFlagsModel,
    IDataSharingFlagsModel dataSharingFlagsModel,
    IComponentFlagsModel componentFlagsModel) : IFeatureFlagsModel
{
    private readonly SourceList<FeatureFlagItem> _flagsList = new();
    private readonly Lock _syncRoot = new();

    private bool _isDisposed;
    public IDrawingToolFlagsModel DrawingTools { get; } = drawingToolFlagsModel;

    public ILicenseFlagsModel Licenses { get; } = licenseFlagsModel;

    public ILessonFlagsModel Lessons { get; } = lessonFlagsModel;

    public IHardwareFlagsModel Hardware { get; } = hardwareFlagsModel;

    public IUsersFlagsModel Users { get; } = usersFlagsModel;

    public IBrandingFlagsModel Branding { get; } = brandingFlagsModel;

    public ILaunchMonitorFlagsModel LaunchMonitors { get; } = launchMonitorFlagsModel;

    public IKeyMetricsFlagsModel KeyMetrics { get; } = keyMetricsFlagsModel;

    public IAnalysisFlagsModel Analysis { get; } = analysisFlagsModel;

    public IActivityFlagsModel Activities { get; } = activityFlagsModel;

    public IDataBoxLayoutFlagsModel DataBoxLayout { get; } = dataBoxLayoutFlagsModel;

    public IDataSharingFlagsModel DataSharing { get; } = dataSharingFlagsModel;

    public IComponentFlagsModel ComponentFlagsModel { get; } = componentFlagsModel;

    public IObservableList<FeatureFlagItem> Flags => _flagsList;

    public void UpdateFeatures(MotionCatalystLicense license)
    {
        // After Dispose the list and categories are released, so an update is ignored.
        if (_isDisposed)
        {
            return;
        }

        // Replaces a missing feature list with an empty one on the licence object itself, so
        // TransformFlags and every category below can read Features without a null check; a
        // licence with no features clears Flags.
        license.Features ??= [];

        // Clear and refill inside one Edit, so subscribers to Flags receive a single change set
        // per licence rather than seeing an empty list in between.
        _flagsList.Edit(flags =>
        {
            flags.Clear();
            flags.AddRange(TransformFlags(license.Features));
        });

        ((IFlagsModel)DrawingTools).SubscribeFlags(license);
        ((IFlagsModel)Licenses).SubscribeFlags(license);
        ((IFlagsModel)Lessons).SubscribeFlags(license);
        ((IFlagsModel)Hardware).SubscribeFlags(license);
        ((IFlagsModel)Users).SubscribeFlags(license);
        ((IFlagsModel)Branding).SubscribeFlags(license);
        ((IFlagsModel)LaunchMonitors).SubscribeFlags(license);
        ((IFlagsModel)KeyMetrics).SubscribeFlags(license);
        ((IFlagsModel)Analysis).SubscribeFlags(license);
        ((IFlagsModel)Activities).SubscribeFlags(license);
        ((IFlagsModel)DataBoxLayout).SubscribeFlags(license);
        ((IFlagsModel)DataSharing).SubscribeFlags(license);
        ((IFlagsModel)ComponentFlagsModel).SubscribeFlags(license);
    }

    /// <summary>
    /// Copies Name, Type and Value of each DTO into a FeatureFlagItem in input order, keeping
    /// duplicates; the Select is lazy and runs when AddRange enumerates it inside Edit.
    /// </summary>
    private static IEnumerable<FeatureFlagItem> TransformFlags(List<Licensing.Core.Api.v3.Dto.FeatureFlagDto> licenseFeatures) =>
        licenseFeatures.Select(flag => new FeatureFlagItem(flag.Name, flag.Type, flag.Value));

    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();

        if (_isDisposed)
        {
            return;
        }

        // Disposes the list first and then each category; the flag is set in finally, so if one
        // category's Dispose throws, the later ones are skipped and further calls return at once.
        try
        {
            _flagsList.Dispose();
            ComponentFlagsModel.Dispose();
            DrawingTools.Dispose();
            Licenses.Dispose();
            Lessons.Dispose();
            Hardware.Dispose();
            Users.Dispose();
            Branding.Dispose();
            LaunchMonitors.Dispose();
            KeyMetrics.Dispose();
            Analysis.Dispose();
            Activities.Dispose();
            DataBoxLayout.Dispose();
            DataSharing.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
