using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    public static class MotionCaptureDataExtensions
    {
        /// <summary>
        /// The timestamp is the start time of the frame, not the moment of detection.
        /// </summary>
        public static Position ToPosition(this Vector3 vector, float confidence, TimeSpan videoFrameTimeStart) => 
            new Position
            {
                X = vector.X,
                Y = vector.Y,
                Z = vector.Z,
                Confidence = confidence,
                TimestampTicks = videoFrameTimeStart.Ticks
            };

        /// <summary>
        /// Converts a <see cref="Position"/> into an <see cref="Vector3"/> in 3D space.
        /// </summary>
        public static Vector3 ToVector3(this Position position) 
            => new Vector3(position.X, position.Y, position.Z);

        /// <summary>
        /// Determines whether the specified <see cref="Position"/> is zero.
        /// </summary>
        public static bool IsZero(this Position position) => (position.X == 0 && position.Y == 0 && position.Z == 0);

        /// <summary>
        /// Gets the <see cref="KeypointData"/> corresponding to the specified <see cref="Halpe26Keypoint"/> 
        /// from the given collection of <see cref="KeypointData"/>. Returns null if the keypoint ID is not found.
        /// </summary>
        public static KeypointData? GetKeypointDataFromHalpe26(this IEnumerable<KeypointData> keypoints, Halpe26Keypoint halpe26Keypoint) =>
            keypoints.FirstOrDefault(v => v.Id == (int)halpe26Keypoint);

        public static ImageSize ToImageSize(this MelraLin.Utils.Types.Size size) => new ImageSize
        {
            Width = size.Width,
            Height = size.Height
        };

        public static MelraLin.Utils.Types.Size ToSize(this ImageSize imageSize) => new MelraLin.Utils.Types.Size(imageSize.Width, imageSize.Height);

        /// <summary>
        /// Normalizes the position based on the image size and camera angle.
        /// </summary>
        public static Position NormalizePosition(this Position position, MelraLin.Utils.Types.Size imageSize, CameraAngleEnum angle)
        {
            // An all-zero point stays zero so it still reads as missing. This also means a zero
            // image size does not throw for such points.
            if (position.IsZero())
                return position;

            (double x, double y) = NormalizePosition(position.X, position.Y, imageSize);
            // The value is a struct copy, so Confidence and TimestampTicks carry over unchanged.
            var pos = DataVisualUtils.AdjustForCameraAngle(angle, x, y);
            position.X = pos.X;
            position.Y = pos.Y;
            position.Z = pos.Z;

            return position;
        }

        /// <summary>
        /// Normalizes the position based on the image size and camera angle.
        /// </summary>
        public static Vector3 NormalizePosition(this Vector3 vector, MelraLin.Utils.Types.Size imageSize, CameraAngleEnum angle)
        {
            (double x, double y) = NormalizePosition(vector.X, vector.Y, imageSize);
            // Unlike the Position overload, this does not skip all-zero input, so the origin pixel
            // gets normalized too.
            return DataVisualUtils.AdjustForCameraAngle(angle, x, y);
        }

        /// <summary>
        /// Normalizes the given pixel coordinates to a standard coordinate system based on the provided image dimensions.
        /// </summary>
        private static (double xCoord, double yCoord) NormalizePosition(double x, double y, MelraLin.Utils.Types.Size imageSize)
        {
            // A zero dimension would divide by zero below.
            if (imageSize.Width == 0 || imageSize.Height == 0)
                throw new ArgumentException("Cannot normalize to when image size is 0.");

            // For 1920x1080 the ratio is about 1.7778, so the normalized canvas width is 2 /
            // 1.7778 = 1.125.
            var ratio = (imageSize.Width / (double)imageSize.Height);
            var normalizedCanvasHeight = 2;
            // This comes to 0.5. Subtracting it centres the coordinates on the middle of the
            // image.
            var halfHeight = normalizedCanvasHeight / 4.0;
            var normalizedCanvasWidth = normalizedCanvasHeight / ratio;

            // Normalized coordinates
            var normalizedX = (x / imageSize.Width - halfHeight) * normalizedCanvasHeight;
            // X spans -1 to 1. Y is scaled by 2 / ratio and flipped so that up is positive. For
            // example, pixel (1440, 270) on 1920x1080 gives x = 0.5 and y = 0.28125.
            var normalizedY = (y / imageSize.Height - halfHeight) * normalizedCanvasWidth * -1; // Y-axis inversion

            // Rounding to 5 decimals keeps output stable against tiny floating-point differences.
            var xCoord = Math.Round(normalizedX, 5);
            var yCoord = Math.Round(normalizedY, 5);

            return (xCoord, yCoord);
        }
    }
}
