/*
 * Golf clubs grouped by hundreds: 1 driver, 100s woods, 200s irons (Iron1 = 200 to Iron9 = 208),
 * 300s wedges, 400 putter, 500 other.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{ 
    public enum ClubType
    {
        Unknown = 0,

        Driver = 1,

        Wood3 = 100,
        Wood5 = 101,

        Iron1 = 200,
        Iron2 = 201,
        Iron3 = 202,
        Iron4 = 203,
        Iron5 = 204,
        Iron6 = 205,
        Iron7 = 206,
        Iron8 = 207,
        Iron9 = 208,

        PitchWedge = 300,
        GapWedge = 301,
        SandWedge = 302,
        LobWedge = 303,

        Putter = 400,

        Other = 500,
    }
}
