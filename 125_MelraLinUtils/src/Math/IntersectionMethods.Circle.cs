using System;

namespace MelraLin.Utils.Math {
    public static partial class IntersectionMethods {
        /// <summary>
        /// The infinite line through (x1_, y1_) and (x2_, y2_) against the circle at (cx_, cy_) with
        /// radius r_: two points when it cuts, one when it touches, none otherwise.
        /// </summary>
        public static IntersectionObject LineToCircleIntersection(double x1_, double y1_, double x2_, double y2_, double cx_, double cy_, double r_) {
            return CircleHits(x1_, y1_, x2_, y2_, cx_, cy_, r_, u => true);
        }

        /// <summary>
        /// As LineToCircleIntersection, keeping only points on the segment, endpoints included.
        /// </summary>
        public static IntersectionObject LineSegmentToCircleIntersection(double x1_, double y1_, double x2_, double y2_, double cx_, double cy_, double r_) {
            return CircleHits(x1_, y1_, x2_, y2_, cx_, cy_, r_, u => u >= 0 && u <= 1);
        }

        /// <summary>
        /// As LineToCircleIntersection, keeping only points on the ray that starts at (x1_, y1_)
        /// and passes through (x2_, y2_).
        /// </summary>
        public static IntersectionObject RayToCircleIntersection(double x1_, double y1_, double x2_, double y2_, double cx_, double cy_, double r_) {
            return CircleHits(x1_, y1_, x2_, y2_, cx_, cy_, r_, u => u >= 0);
        }

        /// <summary>
        /// Solves |P1 + u(P2 - P1) - C|² = r² for u and keeps the points whose u passes keep.
        /// </summary>
        private static IntersectionObject CircleHits(double x1_, double y1_, double x2_, double y2_, double cx_, double cy_, double r_, Func<double, bool> keep) {
            var intersectionObj = new IntersectionObject();

            double dx = x2_ - x1_;
            double dy = y2_ - y1_;
            double a = (dx * dx) + (dy * dy);
            // Two equal points define no line.
            if (a == 0) {
                return intersectionObj;
            }

            double fx = x1_ - cx_;
            double fy = y1_ - cy_;
            double b = 2 * ((fx * dx) + (fy * dy));
            double c = (fx * fx) + (fy * fy) - (r_ * r_);
            double discriminant = (b * b) - (4 * a * c);

            if (discriminant < 0) {
                return intersectionObj;
            }

            if (discriminant == 0) {
                double u = -b / (2 * a);
                if (keep(u)) intersectionObj.InsertSolution(x1_ + (u * dx), y1_ + (u * dy));
                return intersectionObj;
            }

            double root = System.Math.Sqrt(discriminant);
            double u1 = (-b - root) / (2 * a);
            double u2 = (-b + root) / (2 * a);
            if (keep(u1)) intersectionObj.InsertSolution(x1_ + (u1 * dx), y1_ + (u1 * dy));
            if (keep(u2)) intersectionObj.InsertSolution(x1_ + (u2 * dx), y1_ + (u2 * dy));

            return intersectionObj;
        }
    }
}
