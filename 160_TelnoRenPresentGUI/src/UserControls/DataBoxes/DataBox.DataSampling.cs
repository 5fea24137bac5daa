using System.Windows;
using TelnoRen.Common.Units;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Data Box Rendering Mode
    /// </summary>
    public enum DataBoxPresentationMode
    {
        /// <summary>
        /// Shows data as it arrives.
        /// </summary>
        Live,

        /// <summary>
        /// Shows recorded data replayed.
        /// </summary>
        Playback,
    }
}
