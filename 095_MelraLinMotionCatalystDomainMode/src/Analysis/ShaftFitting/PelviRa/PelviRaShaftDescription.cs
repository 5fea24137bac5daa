/*
 * Maps shaft enum values to fixed descriptions that hold text, mass and torque angle, and turns
 * free-text shaft names back into enum values. The constructor is private, so the static
 * ShaftDescriptions table holds every instance that is ever created. Equality, hashing and the ==
 * and != operators depend only on ShaftType, which keeps them consistent when instances are used
 * as keys or set members. GetShaftType is the way in from text, and its result can be used to look
 * up the table.
 */
using MelraLin.Utils.Extensions;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;

public sealed class PelviRaShaftDescription : IEquatable<PelviRaShaftDescription>
{
    /// <summary>
    /// Tipped variants reuse the text, mass and torque angle of their base colour but stay distinct
    /// entries, because equality uses ShaftType alone. Only White, Yellow and Red have tipped
    /// entries here. An enum value missing from the table throws KeyNotFoundException through the
    /// indexer, so TryGetValue suits values parsed from user text.
    /// </summary>
    public static readonly Dictionary<PelviRaShaftEnum, PelviRaShaftDescription> ShaftDescriptions = new()
    {
        [PelviRaShaftEnum.White] = new PelviRaShaftDescription(PelviRaShaftEnum.White,
            "Designed with a softer mid section and stronger tip section this shaft offers the player with a strong rotational movement both control and stability through the hitting area.",
            Mass.FromGrams(64),
            UnitsNet.Angle.FromDegrees(3.6)),
        [PelviRaShaftEnum.WhiteTipped] = new PelviRaShaftDescription(PelviRaShaftEnum.WhiteTipped,
            "Designed with a softer mid section and stronger tip section this shaft offers the player with a strong rotational movement both control and stability through the hitting area.",
            Mass.FromGrams(64),
            UnitsNet.Angle.FromDegrees(3.6)),

        [PelviRaShaftEnum.Yellow] = new PelviRaShaftDescription(PelviRaShaftEnum.Yellow,
            "Designed for one of the stronger movements, this shaft is all about tip stability. Relative, continual strength throughout the shaft enables the aggressive player to control loft and optimize ball flight.",
            Mass.FromGrams(68),
            UnitsNet.Angle.FromDegrees(3.4)),
        [PelviRaShaftEnum.YellowTipped] = new PelviRaShaftDescription(PelviRaShaftEnum.YellowTipped,
            "Designed for one of the stronger movements, this shaft is all about tip stability. Relative, continual strength throughout the shaft enables the aggressive player to control loft and optimize ball flight.",
            Mass.FromGrams(68),
            UnitsNet.Angle.FromDegrees(3.4)),

        [PelviRaShaftEnum.Red] = new PelviRaShaftDescription(PelviRaShaftEnum.Red,
            "Similar to PelviRa yellow, this shaft caters to a faster and more aggressive transition. Our most stable shaft ensures optimal energy transfer at impact for players with strong braking and release patterns, while not feeling too 'boardy' or harsh.",
            Mass.FromGrams(70),
            UnitsNet.Angle.FromDegrees(3.6)),
        [PelviRaShaftEnum.RedTipped] = new PelviRaShaftDescription(PelviRaShaftEnum.RedTipped,
            "Similar to PelviRa yellow, this shaft caters to a faster and more aggressive transition. Our most stable shaft ensures optimal energy transfer at impact for players with strong braking and release patterns, while not feeling too 'boardy' or harsh.",
            Mass.FromGrams(70),
            UnitsNet.Angle.FromDegrees(3.6)),

        [PelviRaShaftEnum.Orange] = new PelviRaShaftDescription(PelviRaShaftEnum.Orange,
            "Designed for a player with a more linear motion, this shaft allows the player with a larger lateral movement to control their launch. This shaft also caters to the player who has a stronger transition than green.",
            Mass.FromGrams(57), 
            UnitsNet.Angle.FromDegrees(4.7)),

        [PelviRaShaftEnum.Blue] = new PelviRaShaftDescription(PelviRaShaftEnum.Blue,
            "Designed for golfers with a strong transition paired with a strong rotational movement prior to impact. This shaft offers higher launch characteristics than our white offering yet low spin.",
            Mass.FromGrams(66), 
            UnitsNet.Angle.FromDegrees(3.1)),

        [PelviRaShaftEnum.Green] = new PelviRaShaftDescription(PelviRaShaftEnum.Green,
            "As the smoothest shaft in the PelviRa range, this shaft allows golfers with the easiest of transitions to optimize their club head speed while being able to maximize their pressure and forces.",
            Mass.FromGrams(49), 
            UnitsNet.Angle.FromDegrees(5.8))
    };

    /// <summary>
    /// Private, so only this class can create a description. Values are stored as given and cannot
    /// change afterwards, since every property is get-only.
    /// </summary>
    private PelviRaShaftDescription(
        PelviRaShaftEnum shaftType, string description, Mass mass, Angle torqueAngle
    )
    {
        ShaftType = shaftType;
        Description = description;
        Mass = mass;
        TorqueAngle = torqueAngle;
    }
    
    public PelviRaShaftEnum ShaftType { get; }

    /// <summary>
    /// Computed from the enum through the GetDescription extension on each read, not stored.
    /// </summary>
    public string ShaftTypeDescription => ShaftType.GetDescription();

    public string Description { get; }

    public Mass Mass { get; }

    public Angle TorqueAngle { get; }

    public bool Equals(PelviRaShaftDescription? other)
    {
        if (other is null) { return false; }

        if (ReferenceEquals(this, other)) { return true; }

        // Two instances with the same ShaftType are equal even if their text, mass or angle
        // differ.
        return ShaftType.Equals(other.ShaftType);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) { return false; }

        if (ReferenceEquals(this, obj)) { return true; }
        return obj is PelviRaShaftDescription other && Equals(other);
    }

    public override int GetHashCode()
    {
        // The enum's underlying integer follows the ShaftType-only equality, so equal descriptions
        // always share a hash.
        return (int)ShaftType;
    }

    public static bool operator ==(PelviRaShaftDescription left, PelviRaShaftDescription right)
    {
        // object.Equals(left, right) treats two nulls as equal and a single null as unequal before
        // it calls the overridden Equals.
        return Equals(left, right);
    }

    public static bool operator !=(PelviRaShaftDescription left, PelviRaShaftDescription right)
    {
        return !Equals(left, right);
    }

    public override string ToString()
    {
        return $"{ShaftType} - {Description}";
    }

    /// <summary>
    /// Returns null instead of throwing when the name matches no enum member.
    /// </summary>
    public static PelviRaShaftEnum? GetShaftType(string shaftName)
    {
        // Spaces are removed and '+' becomes 'Tipped', so "White +" becomes "WhiteTipped" and
        // "red+" becomes "redTipped".
        shaftName = shaftName
                   .Replace(" ", string.Empty)
                   .Replace("+", "Tipped");
        
        // The parse ignores case, so "redTipped" resolves to RedTipped. A name that matches no
        // member, such as "Purple", yields null.
        return Enum.TryParse(shaftName, ignoreCase:true, out PelviRaShaftEnum shaftType) ?
            shaftType :
            null;
    }
}
