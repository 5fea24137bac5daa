namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Values are single bits, so features combine with bitwise OR and None means no feature.
/// </summary>
[Flags]
public enum ActivityFeatureEnum
{
    None = 0,
    Listable = 1 << 0,
    Sport = 1 << 1,
    Assessment = 1 << 2,
    Core = 1 << 3,
    // 110 State/SportActivityModel: the activities offered for recording are the listed ones.
    Recordable = Listable,
    // 021 Analysis/ViewPortStatusPanelVM: activities a Kendo take does not offer in its activity list (besides the
    // take's own); set on no activity.
    Feat1 = 1 << 4,
    // Activities the capture program (Collect) and the viewer offer; 071 Assessment/SelectActivityVM promotes the
    // ones with both to an unlicensed product. New flag bits, set on no ActivityDescription.
    Collect = 1 << 5,
    Viewer = 1 << 6,
}
