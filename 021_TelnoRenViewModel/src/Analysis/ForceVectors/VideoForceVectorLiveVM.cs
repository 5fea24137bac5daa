/*
 * Builds the live force vectors for one video source. The base receives an identifier built from
 * the source's identifier and camera angle, with viewport A and the Live state. The constructor
 * then registers three vectors: combined, front and back. Each is fed by its own live end position
 * stream plus the shared live COP sample stream. Each callback receives an end point, a possibly
 * missing COP sample and a behaviour, and sets the start and end of one vector through the base
 * scaling helpers.
 */
using System;
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using MelraLin.Utils.Rx;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataViews;

namespace TelnoRen.ViewModel.Analysis.ForceVectors
{
    /// <summary>
    /// VideoForceVectorLiveVM
    /// </summary>
    public sealed class VideoForceVectorLiveVM : VideoForceVectorVM
    {
        /// <summary>
        /// VideoForceVectorLiveVM
        /// </summary>
        /// <param name="forceVectorModel"></param>
        /// <param name="calibrationModel"></param>
        /// <param name="systemStateModel"></param>
        /// <param name="schedulers"></param>
        /// <param name="videoSource"></param>
        public VideoForceVectorLiveVM(IForceVectorModel forceVectorModel,
            IForceVectorCalibrationModel calibrationModel,
            ISystemStateModel systemStateModel,
            ISchedulers schedulers, IVideoSource videoSource) : base(forceVectorModel, calibrationModel, systemStateModel, schedulers, new ForceVectorIdentifier()
            {
                VideoSourceIdentifier = videoSource.Identifier,
                ViewPort = ViewPort.A,
                CameraAngle = videoSource.CameraAngle,
                State = SystemStateEnum.Live
            })
        {
            // Combined vector: in Normal mode it is anchored at the sample's combined COP point.
            InitializeVector(forceVectorModel.EndPositionCombinedLive,
                forceVectorModel.CopSampleLive,
                (Point3D pos, CopSample? cop, ForceVectorBehaviorEnum behavior) =>
                {
                    switch(behavior)
                    {
                        case ForceVectorBehaviorEnum.Normal:
                            // With no sample yet, the anchor falls back to the origin (0,0,0). The
                            // end position is computed against that same anchor, so start and end
                            // stay consistent.
                            VectorCombined.StartPosition = ScaleAndGetStartPosition(cop?.Cop ?? default, default(Vector3D));
                            VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, cop?.Cop ??default, default(Vector3D));
                            break;
                        case ForceVectorBehaviorEnum.JustLines:
                            // JustLines ignores the COP sample and draws from the origin. The
                            // combined vector uses the zero offset in both modes.
                            VectorCombined.StartPosition = ScaleAndGetStartPosition(default, default(Vector3D));
                            VectorCombined.EndPosition = ScaleAndGetEndPosition(pos, default, default(Vector3D));
                            break;
                        default:
                            // Any behaviour value other than the two handled ones throws, so a new
                            // enum member needs its own case here and in the other two callbacks.
                            throw new ArgumentOutOfRangeException(nameof(behavior));

                    }
                });

            // The front vector is anchored at the left foot centre of the sample's stance.
            InitializeVector(forceVectorModel.EndPositionFrontLive,
                forceVectorModel.CopSampleLive,
                (Point3D pos, CopSample? cop, ForceVectorBehaviorEnum behavior) =>
                {
                    switch(behavior)
                    {
                        case ForceVectorBehaviorEnum.Normal:
                            // Either the sample or its stance may be absent, and either case gives
                            // the origin as the anchor for both start and end.
                            VectorFront.StartPosition = ScaleAndGetStartPosition(cop?.Stance?.LeftFootCenter??default, default(Vector3D));
                            VectorFront.EndPosition = ScaleAndGetEndPosition(pos, cop?.Stance?.LeftFootCenter??default, default(Vector3D));
                            break;
                        case ForceVectorBehaviorEnum.JustLines:
                            // In JustLines the front vector starts at StartPositionVector and the
                            // back vector at its negation. For an offset v, the two lines sit at
                            // +v and -v around the origin.
                            VectorFront.StartPosition = ScaleAndGetStartPosition(default, StartPositionVector);
                            VectorFront.EndPosition = ScaleAndGetEndPosition(pos, default, StartPositionVector);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(behavior));

                    }
                });

            InitializeVector(forceVectorModel.EndPositionBackLive,
                forceVectorModel.CopSampleLive,
                (Point3D pos, CopSample? cop, ForceVectorBehaviorEnum behavior) =>
                {
                    switch(behavior)
                    {
                        case ForceVectorBehaviorEnum.Normal:
                            // Mirrors the front case, using the right foot centre with the same
                            // origin fallback.
                            VectorBack.StartPosition = ScaleAndGetStartPosition(cop?.Stance?.RightFootCenter ?? default, default(Vector3D));
                            VectorBack.EndPosition = ScaleAndGetEndPosition(pos, cop?.Stance?.RightFootCenter??default, default(Vector3D));
                            break;
                        case ForceVectorBehaviorEnum.JustLines:
                            VectorBack.StartPosition = ScaleAndGetStartPosition(default, -StartPositionVector);
                            VectorBack.EndPosition = ScaleAndGetEndPosition(pos, default, -StartPositionVector);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(behavior));
                    }
                });
        }
    }
}
