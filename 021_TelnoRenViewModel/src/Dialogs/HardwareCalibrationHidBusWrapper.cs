/*
 * Declares enums for hardware calibration: an item's visual state, request return codes, the
 * hardware type and what to do with swings when saving.
 */
using TelnoRen.Common.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Video;
using TelnoRen.Model.State;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{      
    public enum CurrentVisualState
    {
        Active,
        Deleting
    }       

    public enum HardwareCalibrationRequestReturnCode
    {
        /// <summary>
        /// The codes have explicit numbers, so an integer code of 200 casts to OK and 101 casts to
        /// ErrorInvalidParameters.
        /// </summary>
        OK = 200,
        Error = 100,
        ErrorInvalidParameters = 101
    }

    public enum HardwareType
    {
        MotionPlate = 1
    }

    public enum SaveContent
    {
        KeepAllSwings,
        DeleteAllSwings,
        KeepTouchedSwings
    }

}
