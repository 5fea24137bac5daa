/*
 * One recorded take: its hardware data and analysis, the session and group session that own it,
 * plus a rating, type, date, comment and club.
 */
using TelnoRen.Common;
using System;

namespace TelnoRen.Model.Interfaces
{
    public interface ITake
    {
        int id { get; }
        IAnalysisData Analysis { get; }
        IHardwareData Data { get; }
        ISession Session { get; }
        ISession GroupSession { get; }
        RatingEnum Rating { get; set; }
        DateTime Date { get; }
        TakeTypeEnum TakeType { get; set; }
        string Comment { get; set; }
        IClub Club { get; set; }
    }
}
