/*
 * Provides club lookups and seeding over the context's Clubs set. LoadClubs fills the table from a
 * built-in catalog of names grouped by club type, adding only the (type, name) pairs not already
 * stored, so it can run on every start-up. GetDefaultClub returns a club of type Unknown, creating
 * one when none exists. The TryGetClub overloads return null rather than throwing when nothing
 * matches. ChosenClubId turns a club into an optional id that is set only for choosable types.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using System.Linq;
using System.Linq.Expressions;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Entities.Golf;

public static class ClubExtensions
{
    public static List<Club> GetAllClubs(this IScDbContext context)
        => context.Clubs.ToList();
    
    /// <summary>
    /// Returns the first stored club of type Unknown. When none exists, it builds one with
    /// SetAsDefault and passes it to Clubs.Add before returning it.
    /// </summary>
    public static Club GetDefaultClub(this IScDbContext context)
    {
        // GetClubsFromType loads every matching club into a list, and only the first is used.
        var clubs = context.Clubs.GetClubsFromType(ClubTypeEnum.Unknown);
        if (clubs.Count > 0) return clubs.First();
        
        var defaultClub = new Club().SetAsDefault();
        context.Clubs.Add(defaultClub);

        return defaultClub;
    }

    /// <summary>
    /// Returns null for a null club or for a type that the choosability check rejects; otherwise
    /// returns the club's Id.
    /// </summary>
    public static int? ChosenClubId(this Club club)
    {
        // The full namespace is required because this class is also named ClubExtensions, so an
        // unqualified call would bind here.
        if (club == null || !TelnoRen.Model.Interfaces.Entities.Extensions.ClubExtensions.IsChoosableClubType(club.Type))
        {
            return null;
        }

        return club.Id;
    }

    /// <summary>
    /// Matches both type and name exactly, so the same name under another type is a different club.
    /// </summary>
    public static Club? TryGetClub(this IScDbContext context, ClubTypeEnum type, string name)
        => context.Clubs.FirstOrDefault(club => club.Type == type &&  club.Name == name);
    
    public static Club? TryGetClub (this IScDbContext context, int clubId)
        => context.Clubs.FirstOrDefault(club => club.Id == clubId);
    
    public static void LoadClubs(this IScDbContext context)
    {
        Log.Model.Info("Loading club data.");
        
        // Seed catalog: 15 drivers, 9 fairway woods, 9 hybrids, 10 irons, 17 wedges and 5 putters,
        // 65 in all. On an empty table every entry is inserted.
        var clubsTypeList = new Dictionary<ClubTypeEnum, List<string>> 
        {
            { ClubTypeEnum.Driver, new List<string> 
                { 
                    "Driver",
                    "8.0° Driver",
                    "8.5° Driver", 
                    "9.0° Driver",
                    "9.5° Driver",
                    "10.0° Driver",
                    "10.5° Driver",
                    "11.0° Driver",
                    "11.5° Driver",
                    "12.0° Driver",
                    "12.5° Driver",
                    "13.0° Driver",
                    "13.5° Driver",
                    "14.0° Driver",
                    "16.0° Driver"
                } 
            },
            { ClubTypeEnum.FairwayWood, new List < string> 
               { 
                   "Fairway Wood",
                   "2 Wood",
                   "3 Wood",
                   "4 Wood",
                   "5 Wood",
                   "6 Wood",
                   "7 Wood",
                   "8 Wood",
                   "9 Wood",
               } 
            },
            { ClubTypeEnum.Hybrid, new List < string> 
               { 
                   "1 Hybrid",
                   "2 Hybrid",
                   "3 Hybrid",
                   "4 Hybrid",
                   "5 Hybrid",
                   "6 Hybrid",
                   "7 Hybrid",
                   "8 Hybrid",
                   "9 Hybrid",
               } 
            },
            { ClubTypeEnum.Iron, new List < string> 
               { 
                   "Iron",
                   "1 Iron",
                   "2 Iron",
                   "3 Iron",
                   "4 Iron",
                   "5 Iron",
                   "6 Iron",
                   "7 Iron",
                   "8 Iron",
                   "9 Iron",
               } 
            },
            { ClubTypeEnum.Wedge, new List < string> 
               { 
                   "Wedge",
                   "PW",
                   "LW",
                   "GW",
                   "44.0° Wedge",
                   "45.0° Wedge",
                   "46.0° Wedge",
                   "47.0° Wedge",
                   "48.0° Wedge",
                   "50.0° Wedge",
                   "52.0° Wedge",
                   "54.0° Wedge",
                   "56.0° Wedge",
                   "58.0° Wedge",
                   "60.0° Wedge",
                   "62.0° Wedge",
                   "64.0° Wedge",
               } 
            },
            { ClubTypeEnum.Putter, new List < string> 
               { 
                   "Putter",
                   "Blade Putter",
                   "Mallet Putter",
                   "Centre Shaft",
                   "Face balanced",
               } 
            },
        };

        // Anonymous types compare by value, so the set matches stored clubs on Type and Name
        // together rather than on reference.
        var existing = context.Clubs
            .Select(c => new { c.Type, c.Name })
            .ToHashSet();
        
        // Flattens each type's name list into new Club objects and drops the ones already stored.
        // For example, if FairwayWood "3 Wood" exists, only that entry is skipped.
        var items = clubsTypeList
            .SelectMany(
                pair => pair.Value,
                (pair, name) => new Club
                {
                    Type = pair.Key,
                    Name = name,
                }
            )
            .Where(club => !existing.Contains(new { club.Type, club.Name }))
            .ToList();
        
        // A second run finds every pair present and produces an empty list, so no save call is
        // made.
        if (items.Count > 0)
        {
            context.Clubs.AddRangeAndSaveChanges(items);
        }
    }

    /// <summary>
    /// Filters by type and materializes the result so callers can use Count and First on it.
    /// </summary>
    private static List<Club> GetClubsFromType(this ICustomDbSet<Club> dbSet, ClubTypeEnum type)
        => dbSet.Where(c => c.Type == type).ToList();
}
