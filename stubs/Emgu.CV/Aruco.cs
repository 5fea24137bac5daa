// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): ArUco/ChArUco marker boards. Marker detection needs
// OpenCV's detector, which is not here: it finds no markers, like a camera image without a board.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV.Aruco
{
    public class Dictionary : IDisposable
    {
        public enum PredefinedDictionaryName
        {
            Dict4X4_50 = 0,
            Dict4X4_100 = 1,
            Dict4X4_250 = 2,
            Dict4X4_1000 = 3,
            Dict5X5_50 = 4,
            Dict5X5_100 = 5,
            Dict5X5_250 = 6,
            Dict5X5_1000 = 7,
            Dict6X6_50 = 8,
            Dict6X6_100 = 9,
            Dict6X6_250 = 10,
            Dict6X6_1000 = 11,
        }

        public Dictionary(PredefinedDictionaryName name)
        {
            Name = name;
        }

        public PredefinedDictionaryName Name { get; }

        public void Dispose()
        {
        }
    }

    public interface IBoard
    {
    }

    public class GridBoard : IBoard, IDisposable
    {
        /// <summary>
        /// firstMarker is not kept here, whereas Emgu passes it to OpenCV, so that the board's
        /// marker ids start at that value.
        /// </summary>
        public GridBoard(int markersX, int markersY, float markerLength, float markerSeparation, Dictionary dictionary, int firstMarker = 0)
        {
            MarkersX = markersX;
            MarkersY = markersY;
            MarkerLength = markerLength;
            MarkerSeparation = markerSeparation;
            Dictionary = dictionary;
        }

        public int MarkersX { get; }
        public int MarkersY { get; }
        public float MarkerLength { get; }
        public float MarkerSeparation { get; }
        public Dictionary Dictionary { get; }

        public void Dispose()
        {
        }
    }

    public class CharucoBoard : IBoard, IDisposable
    {
        public CharucoBoard(int squaresX, int squaresY, float squareLength, float markerLength, Dictionary dictionary)
        {
            SquaresX = squaresX;
            SquaresY = squaresY;
            SquareLength = squareLength;
            MarkerLength = markerLength;
            Dictionary = dictionary;
        }

        public int SquaresX { get; }
        public int SquaresY { get; }
        public float SquareLength { get; }
        public float MarkerLength { get; }
        public Dictionary Dictionary { get; }

        public void Dispose()
        {
        }
    }

    public struct DetectorParameters
    {
        public enum RefinementMethod
        {
            None = 0,
            Subpix = 1,
            Contour = 2,
        }

        public RefinementMethod CornerRefinementMethod;
        public int MarkerBorderBits;

        public static DetectorParameters GetDefault() => new DetectorParameters { CornerRefinementMethod = RefinementMethod.None, MarkerBorderBits = 1 };
    }

    public static class ArucoInvoke
    {
        public static void DetectMarkers(IInputArray image, Dictionary dict, IOutputArray corners, IOutputArray ids,
            DetectorParameters parameters, IOutputArray rejectedImgPoints = null)
        {
            Clear(corners);
            Clear(ids);
            Clear(rejectedImgPoints);
        }

        public static void RefineDetectedMarkers(IInputArray image, IBoard board, IInputOutputArray detectedCorners, IInputOutputArray detectedIds,
            IInputOutputArray rejectedCorners, IInputArray cameraMatrix, IInputArray distCoeffs, float minRepDistance, float errorCorrectionRate,
            bool checkAllOrders, IOutputArray recoveredIdx, DetectorParameters parameters)
        {
            // Nothing was rejected by DetectMarkers, so there is nothing to recover.
        }

        /// <summary>
        /// This always returns 0 and empties both outputs, whereas Emgu returns the number of
        /// ChArUco corners that OpenCV interpolated from the markers.
        /// </summary>
        public static int InterpolateCornersCharuco(IInputArray markerCorners, IInputArray markerIds, IInputArray image, CharucoBoard board,
            IOutputArray charucoCorners, IOutputArray charucoIds, IInputArray cameraMatrix = null, IInputArray distCoeffs = null, int minMarkers = 2)
        {
            Clear(charucoCorners);
            Clear(charucoIds);
            return 0;
        }

        public static void GetBoardObjectAndImagePoints(IBoard board, IInputArray detectedCorners, IInputArray detectedIds,
            IOutputArray objPoints, IOutputArray imgPoints)
        {
            Clear(objPoints);
            Clear(imgPoints);
        }

        /// <summary>
        /// Both calibration methods always throw here, whereas Emgu runs OpenCV's calibration,
        /// fills the camera matrix, distortion and pose outputs, and returns the reprojection
        /// error.
        /// </summary>
        public static double CalibrateCameraAruco(IInputArray corners, IInputArray ids, IInputArray counter, IBoard board, Size imageSize,
            IInputOutputArray cameraMatrix, IInputOutputArray distCoeffs, IOutputArray rvecs, IOutputArray tvecs, CalibType flags, MCvTermCriteria criteria) =>
            throw new CvException("Camera calibration needs OpenCV (cvextern), which is not available.");

        public static double CalibrateCameraCharuco(IInputArray charucoCorners, IInputArray charucoIds, CharucoBoard board, Size imageSize,
            IInputOutputArray cameraMatrix, IInputOutputArray distCoeffs, IOutputArray rvecs, IOutputArray tvecs, CalibType flags, MCvTermCriteria criteria) =>
            throw new CvException("Camera calibration needs OpenCV (cvextern), which is not available.");

        /// <summary>
        /// Only these four array types are emptied; an output of any other type, or null, is left
        /// exactly as it was.
        /// </summary>
        private static void Clear(IInputArray array)
        {
            switch (array)
            {
                case VectorOfMat v: v.Clear(); break;
                case VectorOfInt v: v.Clear(); break;
                case VectorOfVectorOfPointF v: v.Clear(); break;
                case Mat m: m.Create(0, 0, m.Depth == 0 ? DepthType.Cv32F : m.Depth, Math.Max(1, m.NumberOfChannels)); break;
            }
        }
    }
}

namespace Emgu.CV.Util
{
    public class CvException : Exception
    {
        public CvException(string message) : base(message)
        {
        }
    }
}

namespace Emgu.CV.Dnn
{
    public static class DnnInvoke
    {
        /// <summary>One image as a 1×C×H×W blob (channel planes), each value scaled after subtracting the mean.</summary>
        public static void BlobFromImage(IInputArray image, IOutputArray blob, double scaleFactor = 1.0, Size size = default,
            MCvScalar mean = default, bool swapRB = false, bool crop = false, DepthType ddepth = DepthType.Cv32F)
        {
            using var images = new VectorOfMat(CvInvoke.AsMat(image));
            BlobFromImages(images, blob, scaleFactor, size, mean, swapRB, crop, ddepth);
        }

        /// <summary>N images as an N×C×H×W blob; all images must have the first image's size (resizing is not done here).</summary>
        public static void BlobFromImages(VectorOfMat images, IOutputArray blob, double scaleFactor = 1.0, Size size = default,
            MCvScalar mean = default, bool swapRB = false, bool crop = false, DepthType ddepth = DepthType.Cv32F)
        {
            var target = CvInvoke.AsMat((IInputArray)blob);
            Mat first = images[0];
            int n = images.Size, c = first.NumberOfChannels, h = first.Rows, w = first.Cols;
            if (!size.IsEmpty && (size.Width != w || size.Height != h))
                throw new CvException("Resizing in BlobFromImages needs OpenCV (cvextern), which is not available.");
            target.CreateDims(new[] { n, c, h, w }, ddepth, 1);
            int index = 0;
            for (int i = 0; i < n; i++)
            {
                Mat img = images[i];
                for (int ch = 0; ch < c; ch++)
                {
                    int source = swapRB && c >= 3 && ch < 3 ? 2 - ch : ch;
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                            target.SetFlat(index++, (img.Get(y, x, source) - mean[Math.Min(source, 3)]) * scaleFactor);
                }
            }
        }
    }
}
