/*
 * Reads a tab-separated flight path file into a list of 3D points and projects them onto 2D top
 * and side views. The file constructor skips five header lines, then keeps each row whose first
 * field parses as a double, taking fields 2, 3 and 4 as X, Y and Z. Both views use Z as the
 * horizontal axis. The top view plots negated X and reports the last point's X as offCenter, while
 * the side view plots Y. Each view fills a FlightRange with the min and max of its axes and throws
 * on an empty path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    class FlightPathParser
    {
        public List<Point3D> FlightPathPoints;

        public FlightPathParser()
        {
            FlightPathPoints = new List<Point3D>();
        }
        public FlightPathParser(string fileName)
        {
            FlightPathPoints = new List<Point3D>();
            // The reader is disposed by the using block even when parsing throws partway.
            using (TextReader tr = new StreamReader(fileName))
            {
                //Discard first 5 lines
                for (int i = 0; i < 5; i++)
                {
                    tr.ReadLine();
                }

                string currentLine;
                while ((currentLine = tr.ReadLine()) != null)
                {
                    string[] strArray = currentLine.Split('\t');
                    // Rows with a non-numeric first field are skipped, but a numeric row with
                    // fewer than five fields throws. Both parses use the current culture.
                    if (IsANumber(strArray[0]))
                    {
                        Point3D tempPoint = new Point3D(
                            Double.Parse(strArray[2]), Double.Parse(strArray[3]), Double.Parse(strArray[4]));

                        FlightPathPoints.Add(tempPoint);
                    }
                }
            }
        }

        internal List<Point> GetTopView(out FlightRange range, out double offCenter)
        {
            // Min and Max would also throw on an empty sequence; checking first gives a clear
            // message.
            if (FlightPathPoints.Count == 0) throw new InvalidOperationException("Flight path is empty");
            range.MinX = FlightPathPoints.Min(tsai => tsai.Z);
            range.MaxX = FlightPathPoints.Max(tsai => tsai.Z);
            // The Y range bounds X before negation, so it is not the range of the plotted -X
            // values.
            range.MinY = FlightPathPoints.Min(tsai => tsai.X);
            range.MaxY = FlightPathPoints.Max(tsai => tsai.X);
            offCenter = FlightPathPoints.Last().X;
            // Example: the sample (X=2, Y=5, Z=100) becomes the top-view point (100, -2).
            return FlightPathPoints.Select(sample3D => new Point(sample3D.Z, -sample3D.X)).ToList();
        }

        internal List<Point> GetSideView(out FlightRange range)
        {
            if (FlightPathPoints.Count == 0) throw new InvalidOperationException("Flight path is empty");
            range.MinX = FlightPathPoints.Min(tsai => tsai.Z);
            range.MaxX = FlightPathPoints.Max(tsai => tsai.Z);
            range.MinY = FlightPathPoints.Min(tsai => tsai.Y);
            range.MaxY = FlightPathPoints.Max(tsai => tsai.Y);
            // The same sample (X=2, Y=5, Z=100) becomes the side-view point (100, 5).
            return FlightPathPoints.Select(sample3D => new Point(sample3D.Z, sample3D.Y)).ToList();
        }

        private static bool IsANumber(string n)
        {
            double d;
            return double.TryParse(n, out d);
        }
    }
}
