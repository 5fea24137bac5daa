/*
 * Enums that key the data box layout: the view mode, the data box mode and the kind of data a box
 * shows. Values are explicit, and zero is Undefined or None, which is what an unset field holds.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Gui
{
    public enum ViewMode
    {
        Undefined = 0,
        SingleSwing = 1,
        CompareTwoSwings = 2,
        DataCentric = 3,
        Overlay = 4,
        Detailed = 5,
    }

    public enum DataBoxMode
    {
        Undefined = 0,
        Playback = 1,
        Capture = 2,
    }

    public enum DataBoxType
    {
        None = 0,
        Empty = 1,
        COG = 2,
        COGLive = 3,
        SwingDynamics = 4,
        Launchmonitor = 5,
        Comments = 6,
        RotationalForce = 7,
        RotationalForceX = 8,
        RotationalForceY = 9,
        FreeMomentZ = 10,
        VerticalForce = 11,
        RawForceplate = 12,
        ForceX = 13,
        ForceY = 14,
        COPVelocity = 15,
        VerticalForceByPressure = 16,
        /// <summary>
        /// Still defined as 17, so that number stays taken.
        /// </summary>
        [Obsolete] Forces = 17,
        COPX = 18,
        COPY = 19,
        VerticalVelocity = 20,
        ForwardAngularMomentum = 21,


    }
}
