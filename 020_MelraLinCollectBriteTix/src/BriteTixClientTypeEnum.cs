/*
 * Names the client kinds, pairing each real kind with a fake kind that shares its Description
 * text.
 */
using System.ComponentModel;

namespace MelraLin.Collect.BriteTix;

public enum BriteTixClientTypeEnum
{
    [Description("Unknown")] Unknown,
    [Description("E6")] TrueGolfE6,
    [Description("E6")] FakeTrueGolfE6,
    [Description("Pro Studio")] ProStudio,
    [Description("Pro Studio")] FakeProStudio,
}
