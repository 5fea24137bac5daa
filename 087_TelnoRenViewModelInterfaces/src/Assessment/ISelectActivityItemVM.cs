/*
 * One entry in the activity picker: its description, group, favorite and help toggles, tooltip and
 * capture description. Because it implements IEquatable, list lookups such as Contains use the
 * implementer's equality rather than reference equality.
 */
using MelraLin.MotionCatalyst.DomainModel;

using ReactiveUI;

using Splat;

using System;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ISelectActivityItemVM : IReactiveObject, IEnableLogger, IEquatable<ISelectActivityItemVM>
{
    IActivityDescriptionVM Activity { get; }

    ActivityGroupEnum Group { get; }

    bool IsFavorite { get; set; }

    bool IsEnabled { get; }

    string ToolTipText { get; set; }

    bool ShowExtraInfo { get; }

    bool IsHelpButtonChecked { get; set; }

    IActivityCaptureDescriptionVM ActivityCaptureDescriptionVM { get; }
}
