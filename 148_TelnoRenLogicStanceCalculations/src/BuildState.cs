/*
 * Declares four int-numbered build states, from NoOutline at 0 to RightEdge at 3.
 */
using System.Windows;

using TelnoRen.Model.Interfaces;
using TelnoRen.Collect.Interfaces;

using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.StanceData;

using TelnoRen.Common;

using TelnoRen.Common.Units;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Logic.StanceCalculations
{
    internal enum BuildState : int
    {
        /// <summary>
        /// Zero value, so a default BuildState starts here.
        /// </summary>
        NoOutline,
        LeftEdge,
        ExpandingRight,
        RightEdge
    }
}
