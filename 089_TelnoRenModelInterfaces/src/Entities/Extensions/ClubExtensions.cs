/*
 * Club-type helpers: individual and custom types are not choosable. SetAsDefault changes the
 * passed club itself into the custom type named Default and returns that same instance.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;

namespace TelnoRen.Model.Interfaces.Entities.Extensions;

public static class ClubExtensions
{
    public static bool IsChoosableClubType(this ClubTypeEnum type)
    {
        return type switch
        {
            ClubTypeEnum.individual => false,
            ClubTypeEnum.custom => false,
            _ => true
        };
    }
    
    public static Club SetAsDefault(this Club club)
    {
        club.Type = ClubTypeEnum.custom;
        club.Name = "Default";
        return club;
    }
}
