using System;

namespace MotionCatalyst.Settings.Gui
{
    public enum DataBoxType
    {
        /// <summary>
        /// None and Empty are separate members. Members are not numbered explicitly, so any new
        /// ones should be appended at the end.
        /// </summary>
        None,
        Empty,
        COG,
        COGLive,
        SwingDynamics,
        Launchmonitor,
        Comments,
        RotationalForce, //Automatically sets Y and Z if installed
        RotationalForceX,
        RotationalForceY,
        FreeMomentZ,
        VerticalForce,
        RawForceplate,
        ForceX,
        ForceY,
        COPVelocity,
        VerticalForceByPressure,
        InternalKeyMetricsTable,
        KeyMetrics,
        
        /// <summary>
        /// This member is obsolete but stays here to keep the numbering of the members after it.
        /// </summary>
        [Obsolete]
        Forces,
        COPX,
        COPY,
        VerticalVelocity,
        ForwardAngularMomentum,
        Error,
        MultipleForces,
        ShaftFitting,
        FrontalPlaneTorque,
        // Members used by the current analysis entries, view models and layouts (appended, so the numbers above stay).
        Assessment,
        AssessmentControlLocationCumulative,
        Balance,
        Biomechanics,
        COP_VelocityX,
        GraphForceZ,
        Heatmap,
        HeatmapCumulative,
        Image,
        ImageCumulative,
        InternalKeyMetrics,
        JointsScatter,
        JointsScatterCumulative,
        KinematicSequence,
        LaunchMonitor,
        LaunchMonitorV2Box,
        LowBackStabilityFixed,
        MetricsScatter,
        MetricsScatterPlot,
        MetricsStreamPlot,
        MetricsSurfacePlot,
        MotionPath,
        MotionPathCumulative,
        MotionPathHeatmap,
        MultipleForce,
        PelviRa,
        PressureAndStance,
        PressureSurface,
        TorquePerson,
        TorquePlateZ,
        TorquePlate_X,
        TorquePlate_Y,

        // Graph series 021 BaseDataBoxGraphVM keeps out of the absolute key metrics (percentage
        // only); no model entry reports it.
        Pedometry,
    }
}
