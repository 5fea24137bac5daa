/*
 * Contract for a stored take. It holds sport and activity with an optional order, plus rating,
 * comment, movement variation, trigger durations as nullable longs and user weight. It links to
 * its session, hardware data and shaft fitting. Bookmarks come from the GetBookmarks method, not
 * from a property.
 */
using MelraLin.DomainModel.Core;
using MelraLin.VelsaNo.DomainModel.Entities;


using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Entities;

public interface ITakeInfo : IDatabaseEntity
{
    public SportEnum SportID { get; set; }
    public ActivityEnum Activity { get; set; }
    public int? ActivityOrder { get; set; }

    public int OnlineID { get; set; }
    public RatingEnum Rating { get; set; }
    public string Comment { get; set; }
    public MovementVariationEnum? MovementVariation { get; set; }
    public long? AfterTriggerDurationTicks { get; set; }
    public long? BeforeTriggerDurationTicks { get; set; }
    public double? UserWeight { get; set; }
    public BookmarkList GetBookmarks();

    //### RELATIONS ###
    public StudentSession? Session { get; set; }
    public HardwareData? Data { get; set; }
    public ShaftFitting ShaftFitting { get; set; }
}
