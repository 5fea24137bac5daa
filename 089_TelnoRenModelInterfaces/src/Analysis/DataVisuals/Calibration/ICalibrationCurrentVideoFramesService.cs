/*
 * Asynchronously gathers calibration video frames as lists, either from the current capture or
 * from playback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationCurrentVideoFramesService
{
	Task<List<CalibrationVideoFrames>> GetImagesFromCaptureAsync();

	Task<List<CalibrationVideoFrames>> GetImagesFromPlaybackAsync();
}
