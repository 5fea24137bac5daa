/*
 * Declares the contract for turning recorded force plate playback into AnalysisResults. A single
 * call gets everything the analysis needs: the plate views, the device layout, the sensor plate
 * version, the synchronized view of the plates and the user settings.
 */
using System.Collections.Generic;
using KineticCore;
using KineticCore.Math;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public interface IKcsAnalysisProvider
    {
        AnalysisResults AnalyzePlayback(IEnumerable<IForcePlateView> forcePlateViews, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion, ISynchronizedForcePlatesView synchronizedForcePlatesView, ISettingsModel settingsModel);
    }
}
