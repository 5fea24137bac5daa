/*
 * Immutable inputs for a calibration: camera angle, origin, sensor plate layout, the picked points
 * and a cap on how many of them to use.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;

namespace TelnoRen.Model.Analysis.ForceVectors;

public sealed record CalibrationResultsParams (CameraAngleEnum CameraAngle, PointF Origin, ISensorPlateVersionWithDeviceLayout SensorPlateVersionWithLayout, ICollection<PointF> Points, int MaxPointsForCalibration);
