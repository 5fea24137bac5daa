/*
 * Describes a recorded take as a database entity. It carries the sport, the activity and its
 * optional order, a rating, a comment and an online id. It also holds optional trigger durations
 * in ticks and an optional user weight, and it links the take to its session, hardware data and
 * shaft fitting.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Measurement;

public interface ITakeInfo : IDatabaseEntity, IEquatable<IDatabaseEntity>
{
    SportEnum SportID { get; set; }

    ActivityEnum Activity { get; set; }

    int? ActivityOrder { get; set; }

    int OnlineID { get; set; }

    RatingEnum Rating { get; set; }

    string Comment { get; set; }
    
    MovementVariationEnum? MovementVariation { get; set; }    
    
    long? AfterTriggerDurationTicks { get; set; }
    
    long? BeforeTriggerDurationTicks { get; set; }

    double? UserWeight { get; set; }

    StudentSession Session { get; set; }

    HardwareData Data { get; set; }
    
    ShaftFitting ShaftFitting { get; set; }
}
