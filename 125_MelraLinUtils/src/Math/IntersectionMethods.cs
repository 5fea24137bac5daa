/*
 * Finds where 2D lines, segments, rays and circles meet, each given as coordinate pairs, and
 * collects the hit points in an IntersectionObject. The straight-line cases share one parametric
 * solve: the first shape runs from (x1,y1) toward (x2,y2) with parameter uA, the second from
 * (x3,y3) toward (x4,y4) with uB, and the variants differ only in which ranges of uA and uB they
 * accept. Mixed-order overloads swap the argument groups and forward to their counterpart.
 */
using System;

using MelraLin.Utils.Types;

using MelraLin.Utils.Types.Extensions;

namespace MelraLin.Utils.Math {
    public static partial class IntersectionMethods {
        /// <summary>
        /// Circles meet when the distance between centres is at most the sum of the radii, so
        /// touching and one circle inside the other both count; centres (0,0) and (3,4) with radii
        /// 2 and 3 give d = 5 &lt;= 5, true.
        /// </summary>
        public static bool IsCircleToCircleIntersecting(double x0_, double y0_, double r0_, double x1_, double y1_, double r1_) {
            var vec = new Vector2(x1_ - x0_, y1_ - y0_);
            double d = vec.Length();
            double r = r0_ + r1_; //total radius combined.
            return d <= r;
        }

        /// <summary>
        /// Like the two methods below, moves the circle arguments after the line's and forwards, so
        /// both argument orders give the same result.
        /// </summary>
        public static IntersectionObject CircleToLineIntersection(double x1_, double y1_, double r1_, double x2_, double y2_, double x3_, double y3_) {
            return IntersectionMethods.LineToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }

        public static IntersectionObject CircleToLineSegmentIntersection(double x1_, double y1_, double r1_, double x2_, double y2_, double x3_, double y3_) {
            return IntersectionMethods.LineSegmentToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }

        public static IntersectionObject CircleToRayIntersection(double x1_, double y1_, double r1_, double x2_, double y2_, double x3_, double y3_) {
            return IntersectionMethods.RayToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }
        public static IntersectionObject LineToLineIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            //Only if not parallel
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                // d, the cross product of the two directions, is zero when they are parallel or
                // one has zero length; it catches cases the slope ratios let through, such as a
                // zero-length shape whose NaN slope compares unequal.
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));
                if (d != 0) {
                    // uA is the fraction along the first shape and uB along the second;
                    // (0,0)-(2,2) against (0,2)-(2,0) gives d = -8 and uA = uB = 0.5, meeting at
                    // (1,1).
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // The point is rebuilt from the first shape's start plus uA times its
                    // direction.
                    intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                }
            }

            return intersectionObj;
        }

        public static IntersectionObject LineSegmentToLineSegmentIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));

                // ReSharper disable once CompareOfFloatsByEqualityOperator
                if (d != 0) {
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // Both parameters must lie in [0,1], endpoints included; shortening the second
                    // segment of the example above to (0,2)-(0.5,1.5) keeps uA = 0.5 but gives uB
                    // = 2, so nothing is inserted.
                    if (uA >= 0 && uA <= 1 && uB >= 0 && uB <= 1) {
                        intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                    }
                }
            }

            return intersectionObj;
        }

        /// <summary>
        /// Swaps the argument groups so the segment comes first and forwards.
        /// </summary>
        public static IntersectionObject LineToLineSegmentIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            return LineSegmentToLineIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }

        public static IntersectionObject LineSegmentToLineIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            //Only if not parallel
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));
                if (d != 0) {
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // Only uA is bounded: the first point pair is the segment and the second an
                    // unbounded line.
                    if (uA >= 0 && uA <= 1) {
                        intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                    }
                }
            }

            return intersectionObj;
        }

        /// <summary>
        /// Swaps the argument groups so the ray comes first and forwards.
        /// </summary>
        public static IntersectionObject LineSegmentToRayIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            return RayToLineSegmentIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }


        public static IntersectionObject RayToLineSegmentIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            //Only if not parallel
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));

                // ReSharper disable once CompareOfFloatsByEqualityOperator
                if (d != 0) {
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // The first shape is the ray, open past (x2,y2) but not behind (x1,y1), and
                    // the second is the segment between its two points.
                    if (uA >= 0 && uB >= 0 && uB <= 1) {
                        intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                    }
                }
            }

            return intersectionObj;
        }

        /// <summary>
        /// Swaps the argument groups so the ray comes first and forwards.
        /// </summary>
        public static IntersectionObject LineToRayIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            return RayToLineIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }


        public static IntersectionObject RayToLineIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            //Only if not parallel
            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));

                // ReSharper disable once CompareOfFloatsByEqualityOperator
                if (d != 0) {
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // Only the ray side is bounded, keeping hits from (x1,y1) onward.
                    if (uA >= 0) {
                        intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                    }
                }
            }

            return intersectionObj;
        }

        public static IntersectionObject RayToRayIntersection(double x1_, double y1_, double x2_, double y2_, double x3_, double y3_, double x4_, double y4_) {
            var intersectionObj = new IntersectionObject();

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_)) {
                double d = ((x2_ - x1_) * (y4_ - y3_)) - ((y2_ - y1_) * (x4_ - x3_));

                // ReSharper disable once CompareOfFloatsByEqualityOperator
                if (d != 0) {
                    double uA = (((y1_ - y3_) * (x4_ - x3_)) - ((x1_ - x3_) * (y4_ - y3_))) / d;
                    double uB = (((y1_ - y3_) * (x2_ - x1_)) - ((x1_ - x3_) * (y2_ - y1_))) / d;

                    // Both rays must reach the point from their starts: a ray (0,0) to (2,2) and a
                    // ray from (3,-1) toward (4,-2) line up at (1,1) with uA = 0.5 but uB = -2,
                    // behind the second start, so nothing is returned.
                    if (uA >= 0 && uB >= 0) {
                        intersectionObj.InsertSolution(x1_ + (uA * (x2_ - x1_)), y1_ + (uA * (y2_ - y1_)));
                    }
                }
            }

            return intersectionObj;
        }
    }
}
