/*
 * Club record with an editable name and an editable club type.
 */
using TelnoRen.Common;

namespace TelnoRen.Model.Interfaces
{
    public interface IClub
    {
        string Name { get; set; }

        ClubType Type { get; set; }
    }
}
