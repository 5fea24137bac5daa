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
        
        
    }
}
