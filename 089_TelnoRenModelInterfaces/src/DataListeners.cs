/*
 * Declares a value type pairing pressure data with toe and heel centre positions, and a disposable
 * contract for receiving force-plate data.
 */
using System;

using TelnoRen.Common.Units;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public struct FootprintUnderlyingData
    {
        public PressureIsland PressureData { get; set; }
        public SIDistance2D ToeCenter { get; set; }
        public SIDistance2D HeelCenter { get; set; }
    }

    public interface IFPDataListener : IDisposable
    {
        /// <summary>
        /// Each data item arrives with a flag that the caller sets.
        /// </summary>
        void ForcePlateDataArrived(IForcePlateData data, bool IsLinks);
    }
}
