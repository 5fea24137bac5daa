using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

namespace TelnoRen.Model.FeatureFlags.Categories;

/// <summary>
/// Default implementation of the <see cref="ILessonFlagsModel"/> interface that exposes the lesson related feature flags
/// read from the current license.
/// </summary>
public sealed class LessonFlagsModel : ILessonFlagsModel
{
    /// <summary>
    /// Backing field for the IsRecordVisible property; the record option is visible by default.
    /// </summary>
    private readonly ObservableProperty<bool> _isRecordVisible = new(true);

    /// <summary>
    /// Flags whether or not the model has been disposed of.
    /// </summary>
    private bool _isDisposed;
    
    /// <inheritdoc cref="ILessonFlagsModel.IsRecordVisible" />
    public IObservableProperty<bool> IsRecordVisible => _isRecordVisible;

    /// <inheritdoc />
    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Once disposed, the backing property is gone, so a late licence update is dropped here
        // instead of writing to a disposed property.
        if (_isDisposed) return;

        // A licence without this feature keeps lesson recording visible, matching the field's
        // initial value of true.
        _isRecordVisible.Value = license.Features.GetBooleanFeature(FlagLessonEnum.IsRecordVisible, defaultValue: true);
    }

    /// <summary>
    /// Clean up all resources claimed by the model.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            // The flag is set in finally so that a throw from Dispose still leaves the model
            // marked disposed and a second call does nothing.
            _isRecordVisible.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
