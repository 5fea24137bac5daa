/*
 * Describes each supported activity with a long and a short label, a group and a set of feature
 * flags, and keeps every instance in the static Activities table keyed by ActivityEnum. The
 * constructor is private, so callers cannot build new descriptions; they look one up in Activities
 * and get the shared instance stored there. Identity rests on the Activity value alone: Equals,
 * the equality operators and GetHashCode read only that property, so instances can serve as
 * dictionary keys or set members whatever their labels. ShortDescription and Favorite are settable
 * on these shared instances, so a change made through one lookup is seen by every later lookup of
 * the same activity.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Sealed, so the exact-type check in Equals(object) can only match another ActivityDescription.
/// With no public constructor, every instance comes from the Activities initializer at the end of
/// the class.
/// </summary>
public sealed class ActivityDescription : IEquatable<ActivityDescription>
{
    /// <summary>
    /// Group is optional and falls back to ActivityGroupEnum.Other when a table entry leaves it
    /// out. Features arrive already combined with the | operator, for example Listable | Assessment
    /// | Core for the counter movement jump entry.
    /// </summary>
    private ActivityDescription(
        ActivityEnum activity,
        string description,
        string shortDescription,
        ActivityFeatureEnum features,
        ActivityGroupEnum group = ActivityGroupEnum.Other
    )
    {
        Activity = activity;
        Description = description;

        if (shortDescription is null && activity is not ActivityEnum.Unknown)
            ShortDescription = description;
        ShortDescription = shortDescription;
        // Stored exactly as passed; the Unknown entry passes ActivityFeatureEnum.None rather than
        // a combination of features.
        Features = features;
        // Unknown is the only table entry that omits the group argument, so it gets Other from the
        // default; FreeMovement passes Other explicitly.
        Group = group;
    }

    /// <summary>
    /// Short description of the activity like 'CMJ'
    /// </summary>
    public string ShortDescription { get; set; }

    /// <summary>
    /// A longer more detailed description of the activity like 'Counter Movement Jump'
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Group the activity belongs to, like jumps or strength.
    /// </summary>
    public ActivityGroupEnum Group { get; }
    /// <summary>
    /// Bitwise combination of feature values chosen per entry in the table, such as Listable |
    /// Sport for Swing or Listable | Assessment for Squat; test for a single feature with a bitwise
    /// check rather than comparing the whole value.
    /// </summary>
    public ActivityFeatureEnum Features { get; }
    /// <summary>
    /// Not set by the constructor, so it starts false for every entry. Because the entries are
    /// static shared instances, setting it changes what every caller reading Activities sees for
    /// that activity.
    /// </summary>
    public bool Favorite { get; set; }
    /// <summary>
    /// The only value that Equals and GetHashCode look at; it is also the key under which the
    /// instance sits in Activities.
    /// </summary>
    public ActivityEnum Activity { get; }


    /// <summary>
    /// Compares only Activity, ignoring Description, ShortDescription, Features, Group and
    /// Favorite. For example, the Batting and SoftballBatting entries both carry the text "Batting"
    /// yet are unequal, while two objects with the same Activity but different Favorite values are
    /// equal.
    /// </summary>
    public bool Equals(ActivityDescription other)
    {
        // A null argument is never equal, so calling Equals(null) returns false instead of
        // throwing.
        if (other is null)
            return false;

        // Same object: the case when two lookups in Activities return the one shared instance, so
        // no field comparison is needed.
        if (ReferenceEquals(this, other))
            return true;

        // Enum comparison, e.g. CounterMovementJump against SquatJump gives false even though both
        // belong to the Jumps group and have the same features.
        return Activity == other.Activity;
    }

    /// <summary>
    /// Entry point for non-generic callers such as object.Equals; it filters out null, other types
    /// and the same reference before handing over to the typed overload.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // The runtime type check runs first, so the cast after && cannot fail; an object of any
        // other type simply yields false.
        return obj.GetType() == GetType() && Equals((ActivityDescription)obj);
    }

    /// <summary>
    /// Must agree with Equals: equal descriptions share the same Activity and therefore the same
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        // The enum's underlying integer value is used directly as the hash, so distinct activities
        // hash differently as long as their enum values differ.
        return (int)Activity;
    }


    /// <summary>
    /// Calls the static object.Equals, which returns true for two nulls, false when only one side
    /// is null, and otherwise defers to the overridden Equals(object). Using it instead of ==
    /// inside the operator avoids the operator calling itself.
    /// </summary>
    public static bool operator ==(ActivityDescription left, ActivityDescription right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(ActivityDescription left, ActivityDescription right)
    {
        // Exact negation of ==, so the two operators never disagree, including when one or both
        // sides are null.
        return !Equals(left, right);
    }

    public override string ToString()
    {
        // Joins the enum name and the long label, e.g. the CounterMovementJump entry prints as
        // "CounterMovementJump - Counter Movement Jump".
        return $"{Activity} - {Description}";
    }

    /// <summary>
    /// Dictionary of all ActivityType with their description
    /// </summary>
    public static readonly Dictionary<ActivityEnum, ActivityDescription> Activities = new()
    {
        {
            ActivityEnum.Unknown, new ActivityDescription(
                ActivityEnum.Unknown,
                "Unknown",
                string.Empty,
                ActivityFeatureEnum.None
            )
        },
        {
            ActivityEnum.Swing, new ActivityDescription(
                ActivityEnum.Swing,
                "Swing",
                "Shot",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Golf
            )
        },
        {
            ActivityEnum.Batting, new ActivityDescription(
                ActivityEnum.Batting,
                "Batting",
                "Batting",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Baseball
            )
        },
        {
            ActivityEnum.CounterMovementJump, new ActivityDescription(
                ActivityEnum.CounterMovementJump,
                "Counter Movement Jump",
                "CMJ",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.SquatJump, new ActivityDescription(
                ActivityEnum.SquatJump,
                "Squat Jump",
                "SJ",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.IsometricMidThighPull, new ActivityDescription(
                ActivityEnum.IsometricMidThighPull,
                "Isometric Mid-Thigh Pull",
                "IMTP",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.RepeatedHops, new ActivityDescription(
                ActivityEnum.RepeatedHops,
                "Repeated Hops",
                "RSI",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.StaticBalance, new ActivityDescription(
                ActivityEnum.StaticBalance,
                "Static Balance",
                "SB",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Balance
            )
        },
        {
            ActivityEnum.DynamicBalance, new ActivityDescription(
                ActivityEnum.DynamicBalance,
                "Dynamic Balance",
                "DB",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Balance
            )
        },
        {
            ActivityEnum.UpperBodyPlank, new ActivityDescription(
                ActivityEnum.UpperBodyPlank,
                "Upper Body Plank",
                "UBP",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.PushUp, new ActivityDescription(
                ActivityEnum.PushUp,
                "Push Up",
                "Push Up",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.Plyo_PushUp, new ActivityDescription(
                ActivityEnum.Plyo_PushUp,
                "Plyo-Push Up",
                string.Empty,
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment
                | ActivityFeatureEnum.Core,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.FreeMovement, new ActivityDescription(
                ActivityEnum.FreeMovement,
                "Free Movement",
                "FM",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Other
            )
        },
        {
            ActivityEnum.SkiJump, new ActivityDescription(
                ActivityEnum.SkiJump,
                "Ski Jump",
                "Ski Jump",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.Squat, new ActivityDescription(
                ActivityEnum.Squat,
                "Squat",
                "Squat",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.DeadLift, new ActivityDescription(
                ActivityEnum.DeadLift,
                "Deadlift",
                "DL",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.Clean, new ActivityDescription(
                ActivityEnum.Clean,
                "Clean",
                "Clean",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Strength
            )
        },
        {
            ActivityEnum.Snatch, new ActivityDescription(
                ActivityEnum.Snatch,
                "Snatch",
                "Snatch",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Strength
            )
        },

        {
            ActivityEnum.LoadedJumps, new ActivityDescription(
                ActivityEnum.LoadedJumps,
                "Loaded Jumps",
                "LJ",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.DropLanding, new ActivityDescription(
                ActivityEnum.DropLanding,
                "Drop Landing",
                "DL",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.DropJump, new ActivityDescription(
                ActivityEnum.DropJump,
                "Drop Jump",
                "DJ",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.LateralOn, new ActivityDescription(
                ActivityEnum.LateralOn,
                "Lateral bound (on, off)",
                "OnOff",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.LateralOnOff,
            new ActivityDescription(
                ActivityEnum.LateralOnOff,
                "Lateral bound (on, off, on)",
                "OnOffOn",
                ActivityFeatureEnum.Listable | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.LateralOff,
            new ActivityDescription(
                ActivityEnum.LateralOff,
                "Lateral bound (off, on, off)",
                "OffOnOff",
                ActivityFeatureEnum.Listable | ActivityFeatureEnum.Assessment,
                ActivityGroupEnum.Jumps
            )
        },
        {
            ActivityEnum.Pitching, new ActivityDescription(
                ActivityEnum.Pitching,
                "Pitching",
                "Pitching",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Baseball
            )
        },
        {
            ActivityEnum.SoftballBatting, new ActivityDescription(
                ActivityEnum.SoftballBatting,
                "Batting",
                "Batting",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Softball
            )
        },
        {
            ActivityEnum.SoftballPitching, new ActivityDescription(
                ActivityEnum.SoftballPitching,
                "Pitching",
                "Pitching",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Softball
            )
        },
        {
            ActivityEnum.Putt, new ActivityDescription(
                ActivityEnum.Putt,
                "Putt",
                "Putt",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Golf
            )
        },
        {
            ActivityEnum.Drill, new ActivityDescription(
                ActivityEnum.Drill,
                "Drill",
                "Drill",
                ActivityFeatureEnum.Listable
                | ActivityFeatureEnum.Sport,
                ActivityGroupEnum.Golf
            )
        }
    };
}
