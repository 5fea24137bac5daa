using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TelnoRen.Present.MyControls.Drawing
{
    /// <summary>
    /// Flattens geometries into polyline figures and keeps the PathGeometry, PathFigure and
    /// PolyLineSegment objects of geometries that are no longer used, so that a shape rebuilt on
    /// every property change reuses them instead of allocating new ones.
    /// </summary>
    public class PathGeometryHelper
    {
        private readonly Stack<PathGeometry> pathGeometries = new Stack<PathGeometry>();
        private readonly Stack<PathFigure> pathFigures = new Stack<PathFigure>();
        private readonly Stack<PolyLineSegment> polyLineSegments = new Stack<PolyLineSegment>();

        /// <summary>
        /// Takes the geometry, its figures and their polyline segments apart and keeps them for
        /// reuse. The geometry must not be used afterwards. Null is ignored.
        /// </summary>
        public void CacheAll(PathGeometry pathGeometry)
        {
            if (pathGeometry == null || pathGeometry.IsFrozen)
                return;

            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                if (pathFigure.IsFrozen)
                    continue;

                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                    if (polyLineSegment != null && !polyLineSegment.IsFrozen)
                    {
                        polyLineSegment.Points.Clear();
                        polyLineSegments.Push(polyLineSegment);
                    }
                }
                pathFigure.Segments.Clear();
                pathFigures.Push(pathFigure);
            }
            pathGeometry.Figures.Clear();
            pathGeometries.Push(pathGeometry);
        }

        /// <summary>
        /// An empty geometry, a kept one if there is one.
        /// </summary>
        public PathGeometry GetPathGeometry()
        {
            return pathGeometries.Count > 0 ? pathGeometries.Pop() : new PathGeometry();
        }

        /// <summary>
        /// An empty figure at (0,0), open, a kept one if there is one.
        /// </summary>
        public PathFigure GetPathFigure()
        {
            if (pathFigures.Count == 0)
                return new PathFigure();

            PathFigure pathFigure = pathFigures.Pop();
            pathFigure.StartPoint = new Point();
            pathFigure.IsClosed = false;
            pathFigure.IsFilled = true;
            return pathFigure;
        }

        /// <summary>
        /// An empty polyline segment, a kept one if there is one.
        /// </summary>
        public PolyLineSegment GetPolyLineSegment()
        {
            return polyLineSegments.Count > 0 ? polyLineSegments.Pop() : new PolyLineSegment();
        }

        /// <summary>
        /// The geometry as straight lines only, within the given tolerance: each figure becomes a
        /// start point and one polyline segment. Null gives null.
        /// </summary>
        public PathGeometry FlattenGeometry(Geometry geometry, double tolerance)
        {
            if (geometry == null)
                return null;

            PathGeometry flattened = geometry.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
            PathGeometry result = GetPathGeometry();
            List<Point> points = new List<Point>();

            foreach (PathFigure pathFigureSrc in flattened.Figures)
            {
                DumpFigureToList(points, pathFigureSrc);

                PathFigure pathFigure = GetPathFigure();
                pathFigure.StartPoint = pathFigureSrc.StartPoint;
                pathFigure.IsClosed = pathFigureSrc.IsClosed;
                pathFigure.IsFilled = pathFigureSrc.IsFilled;

                PolyLineSegment polyLineSegment = GetPolyLineSegment();
                for (int i = 1; i < points.Count; i++)
                    polyLineSegment.Points.Add(points[i]);

                pathFigure.Segments.Add(polyLineSegment);
                result.Figures.Add(pathFigure);
            }
            return result;
        }

        /// <summary>
        /// Replaces the list's content with the figure's start point followed by the end points of
        /// its line and polyline segments. Curved segments are skipped: flatten the geometry first.
        /// </summary>
        public void DumpFigureToList(List<Point> points, PathFigure pathFigure)
        {
            points.Clear();
            points.Add(pathFigure.StartPoint);

            foreach (PathSegment pathSegment in pathFigure.Segments)
            {
                LineSegment lineSegment = pathSegment as LineSegment;
                if (lineSegment != null)
                {
                    points.Add(lineSegment.Point);
                    continue;
                }

                PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                if (polyLineSegment != null)
                    points.AddRange(polyLineSegment.Points);
            }
        }
    }
}
