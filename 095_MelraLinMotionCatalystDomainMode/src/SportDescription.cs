/*
 * Pairs each SportEnum value with a readable name and keeps all of them in the static Sports list,
 * built through the private constructor, so callers use the listed instances rather than creating
 * their own. Equality and hashing depend on the Sport value only, and ToString joins the enum name
 * with the text. The list is not keyed, so finding the entry for a given sport means searching it.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Sealed, so the GetType check in Equals(object) can only match another SportDescription.
/// </summary>
public sealed class SportDescription : IEquatable<SportDescription>
{
    /// <summary>
    /// Private, so the only instances are the entries of Sports, starting with Other.
    /// </summary>
    private SportDescription(SportEnum sport, string description)
    {
        Sport = sport;
        Description = description;
    }

    /// <summary>
    /// A description of the sport like 'Figure skating'
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// The sole input to Equals and GetHashCode; Description plays no part in identity.
    /// </summary>
    public SportEnum Sport { get; }


    /// <summary>
    /// Two descriptions are equal when their Sport values match, even if their Description text
    /// differs.
    /// </summary>
    public bool Equals(SportDescription other)
    {
        // A null argument is never equal, so the call returns false instead of throwing.
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return Sport == other.Sport;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // Checking the runtime type first means the cast below cannot fail; any other type returns
        // false.
        return obj.GetType() == GetType() && Equals((SportDescription)obj);
    }

    /// <summary>
    /// The enum's integer value, so descriptions that are equal by Sport always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)Sport;
    }


    /// <summary>
    /// Calls the static object.Equals, which returns true for two nulls, false when only one side
    /// is null, and otherwise defers to the overridden Equals(object). Using it instead of ==
    /// avoids the operator calling itself.
    /// </summary>
    public static bool operator ==(SportDescription left, SportDescription right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(SportDescription left, SportDescription right)
    {
        return !Equals(left, right);
    }

    /// <summary>
    /// For example, the FigureSkating entry prints as "FigureSkating - Figure skating".
    /// </summary>
    public override string ToString()
    {
        return $"{Sport} - {Description}";
    }


    /// <summary>
    /// List of all sports with their description
    /// </summary>
    public static readonly List<SportDescription> Sports = new()
    {
        new SportDescription(
            SportEnum.Other, "Other"
        ),
        new SportDescription(
            SportEnum.Golf, "Golf"
        ),
        new SportDescription(
            SportEnum.Archery, "Archery"
        ),
        new SportDescription(
            SportEnum.Badminton, "Badminton"
        ),
        new SportDescription(
            SportEnum.Baseball, "Baseball"
        ),
        new SportDescription(
            SportEnum.Basketball, "Basketball"
        ),
        new SportDescription(
            SportEnum.Bowling, "Bowling"
        ),
        new SportDescription(
            SportEnum.Cheerleading, "Cheerleading"
        ),
        new SportDescription(
            SportEnum.Cricket, "Cricket"
        ),
        new SportDescription(
            SportEnum.Crossfit, "Crossfit"
        ),
        new SportDescription(
            SportEnum.Cycling, "Cycling"
        ),
        new SportDescription(
            SportEnum.DanceArtPerforming, "Dance and performance arts"
        ),
        new SportDescription(
            SportEnum.Diving, "Diving"
        ),
        new SportDescription(
            SportEnum.FigureSkating, "Figure skating"
        ),
        new SportDescription(
            SportEnum.Football, "Football"
        ),
        new SportDescription(
            SportEnum.Gymnastics, "Gymnastics"
        ),
        new SportDescription(
            SportEnum.IceHockey, "Ice hockey"
        ),
        new SportDescription(
            SportEnum.Lacrosse, "Lacrosse"
        ),
        new SportDescription(
            SportEnum.Rowing, "Rowing"
        ),
        new SportDescription(
            SportEnum.Rugby, "Rugby"
        ),
        new SportDescription(
            SportEnum.Running, "Running"
        ),
        new SportDescription(
            SportEnum.Skiing, "Skiing"
        ),
        new SportDescription(
            SportEnum.AmericanFootball, "American football"
        ),
        new SportDescription(
            SportEnum.Softball, "Softball"
        ),
        new SportDescription(
            SportEnum.Swimming, "Swimming"
        ),
        new SportDescription(
            SportEnum.Tennis, "Tennis"
        ),
        new SportDescription(
            SportEnum.HighJump, "High jump"
        ),
        new SportDescription(
            SportEnum.LongJump, "Long jump"
        ),
        new SportDescription(
            SportEnum.TripleJump, "Triple jump"
        ),
        new SportDescription(
            SportEnum.VerticalJump, "Vertical jump"
        ),
        new SportDescription(
            SportEnum.Javelin, "Javelin"
        ),
        new SportDescription(
            SportEnum.DiscusThrow, "Discus throw"
        ),
        new SportDescription(
            SportEnum.Dart, "Dart"
        ),
        new SportDescription(
            SportEnum.HammerThrow, "Hammer throw"
        ),
        new SportDescription(
            SportEnum.Hurdles, "Hurdles"
        ),
        new SportDescription(
            SportEnum.VolleyBall, "Volleyball"
        ),
        new SportDescription(
            SportEnum.Weightlifting, "Weightlifting"
        ),
        new SportDescription(
            SportEnum.Snowboard, "Snowboard"
        ),
        new SportDescription(
            SportEnum.Skateboard, "Skateboard"
        ),
        new SportDescription(
            SportEnum.SkiJump, "Ski jump"
        ), new SportDescription(
            SportEnum.Fitness, "Fitness"
        ),
    };
}
