/*
 * Gathers graph parameter sets for an analysis entry through a chain of calls. Init stores the
 * force plate view, the optional CoP, angular momentum and vertical velocity views, the person-Z
 * torque samples, sport, activity, person weight and chart preferences. Each TryCreate method
 * checks whether its graph entry type is listed in the Playback entry types. If it is, the method
 * asks that entry type's static TryGetGraphParams for parameters and appends any result to one
 * shared list. Every TryCreate method returns the same builder so the calls chain, and BuildParams
 * is called last to flatten what was gathered in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Gui;
using UnitsNet;

using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class GraphParamsBuilder
{
    /// <summary>
    /// Results from the TryCreate methods, kept in call order. Entries are only ever appended, so
    /// calling the same TryCreate method twice adds its graphs twice, and BuildParams reads the
    /// list without clearing it.
    /// </summary>
    private readonly List<Optional<GraphParams[]>> _graphParams = [];

    /// <summary>
    /// Gate for every TryCreate method: a graph is built only when its entry type appears in this
    /// value's Playback collection.
    /// </summary>
    private readonly AnalysisEntryTypes _availableEntryTypes;

    private readonly IForcePlateViewBase _forcePlateView;
    private readonly Optional<ICenterOfPressureView> _copViewOpt;
    private readonly Optional<AngularMomentumView> _angularMomentumOpt;
    private readonly Optional<IVerticalVelocityView> _vertVelocityOpt;

    private readonly ActivityEnum _activity;
    private readonly Optional<Mass> _personWeight;

    /// <summary>
    /// Passed with _preferredChartType to ChartStyleHelper.GetChartType in each TryCreate method to
    /// choose that graph's chart type.
    /// </summary>
    private readonly DataBoxType _currentEntryType;
    private readonly Optional<ChartTypeEnum> _preferredChartType;

    /// <summary>
    /// Data source for the torque-about-person-Z graph only; the other graphs take their data from
    /// the views above.
    /// </summary>
    private readonly Optional<IReadOnlyList<TimeSample<Torque>>> _torquePersonZSamples;
    private readonly SportEnum _sport;

    /// <summary>
    /// Private, so instances come only from Init; it stores the arguments and computes nothing.
    /// </summary>
    private GraphParamsBuilder(
        DataBoxType currentEntryType,
        AnalysisEntryTypes availableEntryTypes,
        IForcePlateViewBase forcePlateView,
        Optional<ICenterOfPressureView> copViewOpt,
        Optional<AngularMomentumView> angularMomentumOpt,
        Optional<IVerticalVelocityView> vertVelocityOpt,
        Optional<IReadOnlyList<TimeSample<Torque>>> torquePersonZSamples,
        SportEnum sport,
        ActivityEnum activity,
        Optional<Mass> personWeight,
        Optional<ChartTypeEnum> preferredChartType = default)
    {
        _currentEntryType = currentEntryType;
        _availableEntryTypes = availableEntryTypes;
        _forcePlateView = forcePlateView;
        _copViewOpt = copViewOpt;
        _angularMomentumOpt = angularMomentumOpt;
        _vertVelocityOpt = vertVelocityOpt;
        _torquePersonZSamples = torquePersonZSamples;
        _sport = sport;
        _activity = activity;
        _personWeight = personWeight;
        _preferredChartType = preferredChartType;
    }

    /// <summary>
    /// Starts the chain. When preferredChartType is omitted it is an empty Optional.
    /// </summary>
    public static GraphParamsBuilder Init(
        DataBoxType mainDataboxType,
        AnalysisEntryTypes availableEntryTypes,
        IForcePlateViewBase forcePlateView,
        Optional<ICenterOfPressureView> copViewOpt,
        Optional<AngularMomentumView> angularMomentumOpt,
        Optional<IVerticalVelocityView> vertVelocityOpt,
        Optional<IReadOnlyList<TimeSample<Torque>>> torquePersonZSamples,
        SportEnum sport,
        ActivityEnum activity,
        Optional<Mass> personWeight,
        Optional<ChartTypeEnum> preferredChartType = default)
    {
        return new GraphParamsBuilder(mainDataboxType, 
                                      availableEntryTypes, 
                                      forcePlateView, 
                                      copViewOpt, 
                                      angularMomentumOpt, 
                                      vertVelocityOpt, 
                                      torquePersonZSamples, 
                                      sport, 
                                      activity, 
                                      personWeight, 
                                      preferredChartType);
    }
    
    /// <summary>
    /// Pattern shared by all TryCreate methods: return unchanged if the entry type is not offered
    /// for playback; otherwise request parameters from the entry type and keep them if any are
    /// returned.
    /// </summary>
    public GraphParamsBuilder TryCreateForceX()
    {
        // The early return keeps the builder chainable and does no work when this graph is not
        // offered.
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceX)))
        {
            return this;
        }

        // Force graphs take the force plate view with sport, activity and person weight. The chart
        // type is recomputed on each call from the same two stored fields.
        var param = AnalysisEntryGraphForceX.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        // Nothing is added when no parameters come back, so this call then has no effect on what
        // BuildParams returns.
        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateForceY()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceY)))
        {
            return this;
        }

        var param = AnalysisEntryGraphForceY.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight,
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateForceZ()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphForceZ)))
        {
            return this;
        }

        var param = AnalysisEntryGraphForceZ.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    /// <summary>
    /// Plate torque graphs receive the same inputs as the force graphs.
    /// </summary>
    public GraphParamsBuilder TryCreateTorquePlateX()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateX)))
        {
            return this;
        }

        var param = AnalysisEntryGraphTorquePlateX.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateTorquePlateY()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateY)))
        {
            return this;
        }

        var param = AnalysisEntryGraphTorquePlateY.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateTorquePlateZ()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePlateZ)))
        {
            return this;
        }

        var param = AnalysisEntryGraphTorquePlateZ.TryGetGraphParams(
            _forcePlateView, 
            _sport, 
            _activity, 
            _personWeight,
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateTorquePersonZ()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphTorquePersonZ)))
        {
            return this;
        }

        // Unlike the plate torques, this graph is built from the stored person-Z torque samples.
        // It takes handedness from the force plate view and does not use the sport.
        var param = AnalysisEntryGraphTorquePersonZ.TryGetGraphParams(
            _torquePersonZSamples,
            _personWeight,
            _forcePlateView.IsLeftHanded,
            _activity,
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    /// <summary>
    /// CoP graphs depend only on the optional CoP view, the activity and the chart type.
    /// </summary>
    public GraphParamsBuilder TryCreateCopX()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPX)))
        {
            return this;
        }

        var param = AnalysisEntryGraphCoPX.TryGetGraphParams(
            _copViewOpt, 
            _activity, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateCopY()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPY)))
        {
            return this;
        }

        var param = AnalysisEntryGraphCoPY.TryGetGraphParams(
            _copViewOpt, 
            _activity, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    /// <summary>
    /// Availability is checked against the CoPVelocityX entry type, and parameters come from that
    /// same type.
    /// </summary>
    public GraphParamsBuilder TryCreateCopVelocity()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphCoPVelocityX)))
        {
            return this;
        }

        // Convert maps the CoP view to its DistributionAnalysis. When no CoP view was supplied, an
        // empty Optional is passed on instead.
        var param = AnalysisEntryGraphCoPVelocityX.TryGetGraphParams(
    _copViewOpt.Convert(copView => copView.DistributionAnalysis), 
            _activity, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateAngularMomentum()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphAngMom)))
        {
            return this;
        }

        // The optional angular momentum view is passed through unchanged, so TryGetGraphParams
        // receives it whether or not it holds a value.
        var param = AnalysisEntryGraphAngMom.TryGetGraphParams(
            _angularMomentumOpt, 
            _activity, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    public GraphParamsBuilder TryCreateVerticalVelocity()
    {
        if (!_availableEntryTypes.Playback.Contains(typeof(AnalysisEntryGraphVerticalVelocity)))
        {
            return this;
        }

        // The optional vertical velocity view is passed through unchanged, in the same way as the
        // angular momentum view.
        var param = AnalysisEntryGraphVerticalVelocity.TryGetGraphParams(
            _vertVelocityOpt, 
            _activity, 
            ChartStyleHelper.GetChartType(_currentEntryType, _preferredChartType));

        param.IfHasValue(gp =>
        {
            _graphParams.Add(gp);
        });
        
        return this;
    }
    
    /// <summary>
    /// Call this after the chain. It merges all gathered parameter arrays into one, in the order
    /// the TryCreate calls added them. For example, if ForceX yields two graphs and then CopX
    /// yields one, the result is a three-element array with the two force graphs first.
    /// </summary>
    public Optional<GraphParams[]> BuildParams()
    {
        // Entries without a value are skipped, each remaining array is flattened with SelectMany,
        // and the resulting array converts implicitly to the Optional return type.
        return _graphParams
            .Where(item => item.HasValue)
            .SelectMany(item => item.Value)
            .ToArray();
    }
}
