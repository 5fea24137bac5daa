using System;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Utilities.Math
{
    /// <summary>
    /// Static helpers that intersect circles, infinite lines, segments and rays in the plane; every
    /// method returns an IntersectionObject holding zero, one or two points.
    /// </summary>
    public static class IntersectionMethods
    {
        #region Intersection Methods

        /// <summary>
        /// Touching counts as intersecting: centers 5 apart with radii 2 and 3 return true. One
        /// circle wholly inside the other also returns true, since only the outer bound is tested.
        /// </summary>
        public static bool IsCircleToCircleIntersecting(Double x0_, Double y0_, Double r0_, Double x1_, Double y1_, Double r1_)
        {
            var d = new Vector2(x1_ - x0_, y1_ - y0_);
            var dLength = d.Length();

            return dLength <= (r0_ + r1_);
        }

        /// <summary>
        /// Coincident circles, separate circles and one circle nested inside the other all return
        /// an empty result; tangent circles give one point, crossing circles give two.
        /// </summary>
        public static IntersectionObject CircleToCircleIntersection(Double x0_, Double y0_, Double r0_, Double x1_, Double y1_, Double r1_)
        {
            var intersection = new IntersectionObject();

            //d is the distance between the two circle centers
            var d = new Vector2(x1_ - x0_, y1_ - y0_);
            var dLength = d.Length();

            var a = new Vector2();
            var h = new Vector2();

            if (dLength == 0 && r0_ == r1_)
            {
                //The circles are exactly on top of each other, will return
                //no solutions since each has an infinite amount of solutions
            }
            else if (dLength > (r0_ + r1_))
            {
                //The distance is greater than the sum of the radii
                //will return no solutions as the circles do not touch each
                //other.
            }
            else if (dLength < System.Math.Abs(r0_ - r1_))
            {
                //If the distance plus the smaller radius is less than the
                //other radius then there are no collisions since one circle
                //lies inside the other without intersecting it
            }
            else if (dLength == (r0_ + r1_))
            {
                //If the distance is equal to the combined radii then there is 
                //one solution

                intersection.InsertSolution(((x0_ - x1_) / (r0_ + r1_)) * r1_ + x1_,
                    ((y0_ - y1_) / (r0_ + r1_)) * r1_ + y1_);
            }
            else
            {
                // Standard Algorithm
                var a_ = (r0_ * r0_ - r1_ * r1_ + dLength * dLength) / (2 * dLength);
                // H is the foot of the common chord on the center line, a_ along d from center 0.
                // Centers (0,0) and (6,0) with radii 5 give a_ = 3 and H = (3,0).
                h = new Vector2(x0_ + d.X * a_ / dLength, y0_ + d.Y * a_ / dLength);

                // Half the chord length; for the example above sqrt(25 - 9) = 4, so the points are
                // (3,4) and (3,-4).
                var topRight = (double)System.Math.Sqrt(r0_ * r0_ - a_ * a_);

                // Perpendicular to d, scaled to the half chord length, so H plus and minus it
                // lands on both circles.
                a = new Vector2(-d.Y * (topRight / dLength), d.X * (topRight / dLength));

                intersection.InsertSolution(h + a);
                intersection.InsertSolution(h - a);
            }

            return intersection;
        }

        /// <summary>
        /// Argument order is swapped so the single implementation takes the line first and the
        /// circle last.
        /// </summary>
        public static IntersectionObject CircleToLineIntersection(Double x1_, Double y1_, Double r1_,
            Double x2_, Double y2_, Double x3_, Double y3_)
        {
            return LineToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }

        /// <summary>
        /// (x1,y1)-(x2,y2) defines an infinite line; the two points must differ or the projection
        /// divides by zero.
        /// </summary>
        public static IntersectionObject LineToCircleIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double r3_)
        {
            var intersection = new IntersectionObject();

            //AB is the direction of the line
            var ab = new Vector2(x2_ - x1_, y2_ - y1_);
            //AC is the line from the start of the line to the point
            var ac = new Vector2(x3_ - x1_, y3_ - y1_);

            //AD is the Projection of AC onto AB
            var ab_ac = ab.X * ac.X + ab.Y * ac.Y;
            // Projection factor ab·ac / |ab|²; with ab = (4,0) and ac = (2,3) the factor is 0.5
            // and ad = (2,0).
            var ad = new Vector2((ab_ac / ab.LengthSquared()) * ab.X, (ab_ac / ab.LengthSquared()) * ab.Y);

            //D is the point of the projected AC onto AB
            var d = new Vector2(x1_ + ad.X, y1_ + ad.Y);
            // This is the squared distance from the circle center to its foot on the line,
            // compared against r² so no square root is needed for the early exits.
            var dLengthSquared = (d.X - x3_) * (d.X - x3_) + (d.Y - y3_) * (d.Y - y3_);

            if (dLengthSquared > r3_ * r3_)
            {
                return intersection;
            }

            if (dLengthSquared == r3_ * r3_)
            {
                //This means that the projected point meets exactly on the circumference of the
                //circle, there is one intersect point, which is D;
                intersection.InsertSolution(d);
                return intersection;
            }

            //AE is the vector of the intersection from D, ie it's the projection from
            //D to the circle along the direction AB
            double r33;
            // A line through the center needs no square root; the half chord is the radius itself.
            if (dLengthSquared == 0)
            {
                r33 = r3_;
            }
            else
            {
                // Variable is reused to hold the plain distance here, so it is no longer a squared
                // value after this line.
                dLengthSquared = (double)System.Math.Sqrt(dLengthSquared);
                r33 = (double)System.Math.Sqrt(r3_ * r3_ - dLengthSquared * dLengthSquared);
            }

            // Unit direction times the half chord length gives the offset from D to each crossing
            // point.
            var normal = 1d / ab.Length();
            ab *= normal;
            ab *= r33;
            intersection.InsertSolution(d + ab);
            intersection.InsertSolution(d - ab);

            return intersection;
        }

        public static IntersectionObject CircleToLineSegmentIntersection(Double x1_, Double y1_, Double r1_,
            Double x2_, Double y2_, Double x3_, Double y3_)
        {
            return LineSegmentToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }

        /// <summary>
        /// Same construction as the infinite line, then each candidate is kept only if it lies
        /// strictly between the two endpoints.
        /// </summary>
        public static IntersectionObject LineSegmentToCircleIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double r3_)
        {
            var intersection = new IntersectionObject();

            //AB is the direction of the line
            var ab = new Vector2(x2_ - x1_, y2_ - y1_);
            //AC is the line from the start of the line to the point
            var ac = new Vector2(x3_ - x1_, y3_ - y1_);

            //AD is the Projection of AC onto AB
            var ab_ac = ab.X * ac.X + ab.Y * ac.Y;
            var ad = new Vector2((ab_ac / ab.LengthSquared()) * ab.X, (ab_ac / ab.LengthSquared()) * ab.Y);

            //D is the point of the projected AC onto AB
            var d = new Vector2(x1_ + ad.X, y1_ + ad.Y);
            var dLengthSquared = (d.X - x3_) * (d.X - x3_) + (d.Y - y3_) * (d.Y - y3_);

            if (dLengthSquared > r3_ * r3_)
            {
                //No intersecting point as the projection is outside the circle
                return intersection;
            }

            if (dLengthSquared == r3_ * r3_)
            {
                //This means that the projected point meets exactly on the circumference of the
                //circle, there is one intersect point, which is D;
                if (ab_ac > 0 && ab_ac < ab.LengthSquared())
                    intersection.InsertSolution(d);
                return intersection;
            }

            //AE is the vector of the intersection from D, ie it's the projection from
            //D to the circle along the direction AB
            double r33;
            if (dLengthSquared == 0)
            {
                r33 = r3_;
            }
            else
            {
                dLengthSquared = (double)System.Math.Sqrt(dLengthSquared);
                r33 = (double)System.Math.Sqrt(r3_ * r3_ - dLengthSquared * dLengthSquared);
            }

            // After these two lines ab points along the segment only when r33 is positive; in the
            // tangent-through-center case that still holds because r33 equals the radius.
            var normal = 1d / ab.Length();
            ab *= normal;
            ab *= r33;

            //F is the intersection point that is closer to the line start
            var F = d + ab;

            //if the both sides are positive this is the right one (AD and AE, AD.AE)
            if ((F.X - x1_) * ab.X + (F.Y - y1_) * ab.Y > 0 && (F.X - x2_) * ab.X + (F.Y - y2_) * ab.Y < 0)
            {
                intersection.InsertSolution(F);
            }

            //G is the intersection point that is furhter away from the line start
            var G = d - ab;

            //if the both sides are positive this is the right one (AD and AE, AD.AE)
            if ((G.X - x1_) * ab.X + (G.Y - y1_) * ab.Y > 0 && (G.X - x2_) * ab.X + (G.Y - y2_) * ab.Y < 0)
            {
                intersection.InsertSolution(G);
            }
            return intersection;
        }

        public static IntersectionObject CircleToRayIntersection(Double x1_, Double y1_, Double r1_, Double x2_, Double y2_, Double x3_, Double y3_)
        {
            return RayToCircleIntersection(x2_, y2_, x3_, y3_, x1_, y1_, r1_);
        }

        /// <summary>
        /// (x1,y1) is the ray origin and (x2,y2) a point the ray passes through; only crossings
        /// ahead of the origin are kept.
        /// </summary>
        public static IntersectionObject RayToCircleIntersection(Double x1_, Double y1_, Double x2_, Double y2_, Double x3_, Double y3_, Double r3_)
        {
            var intersection = new IntersectionObject();

            //AB is the direction of the line
            var ab = new Vector2(x2_ - x1_, y2_ - y1_);
            //AC is the line from the start of the line to the point
            var ac = new Vector2(x3_ - x1_, y3_ - y1_);

            //AD is the Projection of AC onto AB
            var ab_ac = ab.X * ac.X + ab.Y * ac.Y;
            var ad = new Vector2((ab_ac / ab.LengthSquared()) * ab.X, (ab_ac / ab.LengthSquared()) * ab.Y);

            //D is the point of the projected AC onto AB
            var d = new Vector2(x1_ + ad.X, y1_ + ad.Y);
            var dLengthSquared = (d.X - x3_) * (d.X - x3_) + (d.Y - y3_) * (d.Y - y3_);

            if (dLengthSquared > r3_ * r3_)
            {
                //No intersecting point as the projection is outside the circle
                return intersection;
            }

            if (dLengthSquared == r3_ * r3_)
            {
                //This means that the projected point meets exactly on the circumference of the
                //circle, there is one intersect point, which is D;
                if (ab_ac > 0)
                    intersection.InsertSolution(d);
                return intersection;
            }

            //AE is the vector of the intersection from D, ie it's the projection from
            //D to the circle along the direction AB
            double r33;
            if (dLengthSquared == 0)
            {
                r33 = r3_;
            }
            else
            {
                dLengthSquared = (double)System.Math.Sqrt(dLengthSquared);
                r33 = (double)System.Math.Sqrt(r3_ * r3_ - dLengthSquared * dLengthSquared);
            }

            var normal = 1d / ab.Length();
            ab *= normal;
            ab *= r33;

            //F is the intersection point that is closer to the line start
            var F = d + ab;

            //if the both sides are positive this is the right one (AD and AE, AD.AE)
            if ((F.X - x1_) * ab.X + (F.Y - y1_) * ab.Y > 0)
            {
                intersection.InsertSolution(F);
            }

            //G is the intersection point that is furhter away from the line start
            var G = d - ab;

            //if the both sides are positive this is the right one (AD and AE, AD.AE)
            if ((G.X - x1_) * ab.X + (G.Y - y1_) * ab.Y > 0)
            {
                intersection.InsertSolution(G);
            }
            return intersection;
        }

        /// <summary>
        /// Both lines are infinite; parallel or coincident lines give an empty result.
        /// </summary>
        public static IntersectionObject LineToLineIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();
            //check for parallel
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                //Denominator = (x2-x1)*(y4-y3) - (y2-y1)*(x4-x3)
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    //if the denominator is 0, then the lines are parallel or equal
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;

                    intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                }
            }

            return intersection;
        }

        /// <summary>
        /// Each segment parameter must lie in [0,1], so touching at an endpoint counts as an
        /// intersection.
        /// </summary>
        public static IntersectionObject LineSegmentToLineSegmentIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();
            //check for parallel
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;
                    //Both of these must be between 0 and 1
                    if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
                    {
                        intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                    }
                }
            }

            return intersection;
        }

        /// <summary>
        /// Arguments swapped so the segment is always the first pair passed on.
        /// </summary>
        public static IntersectionObject LineToLineSegmentIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            return LineSegmentToLineIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }


        /// <summary>
        /// Only the first pair, the segment, is bounded; the second pair is an infinite line.
        /// </summary>
        public static IntersectionObject LineSegmentToLineIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();
            //check for parallel
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                //Denominator = (x2-x1)*(y4-y3) - (y2-y1)*(x4-x3)
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    //if the denominator is 0, then the lines are parallel or equal
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;
                    //The first of the two values needs to be between 0 and 1
                    if (ua >= 0 && ua <= 1)
                    {
                        intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                    }
                }
            }
            return intersection;
        }

        /// <summary>
        /// Arguments swapped so the ray becomes the first pair.
        /// </summary>
        public static IntersectionObject LineSegmentToRayIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            return RayToLineSegmentIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }

        /// <summary>
        /// First pair is the ray from (x1,y1) through (x2,y2); second pair is a segment bounded by
        /// ub in [0,1].
        /// </summary>
        public static IntersectionObject RayToLineSegmentIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();
            //check for parallel
            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                //Denominator = (x2-x1)*(y4-y3) - (y2-y1)*(x4-x3)
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    //if the denominator is 0, then the lines are parallel or equal
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;
                    //for a ray first must be bigger than 0, second must be between 1 and 0
                    if (ua >= 0 && ub >= 0 && ub <= 1)
                    {
                        intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                    }
                }
            }

            return intersection;
        }

        public static IntersectionObject LineToRayIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            return RayToLineIntersection(x3_, y3_, x4_, y4_, x1_, y1_, x2_, y2_);
        }

        /// <summary>
        /// Only ua is bounded, keeping points on or ahead of the ray origin; the second pair is an
        /// infinite line.
        /// </summary>
        public static IntersectionObject RayToLineIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();

            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;
                    if (ua >= 0)
                    {
                        intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                    }
                }
            }

            return intersection;
        }

        /// <summary>
        /// Both parameters must be non-negative, so the point must lie ahead of both origins; a
        /// shared origin counts.
        /// </summary>
        public static IntersectionObject RayToRayIntersection(Double x1_, Double y1_, Double x2_, Double y2_,
            Double x3_, Double y3_, Double x4_, Double y4_)
        {
            var intersection = new IntersectionObject();

            if ((y2_ - y1_) / (x2_ - x1_) != (y4_ - y3_) / (x4_ - x3_))
            {
                var Denominator = (x2_ - x1_) * (y4_ - y3_) - (y2_ - y1_) * (x4_ - x3_);
                if (Denominator != 0)
                {
                    var ua = ((y1_ - y3_) * (x4_ - x3_) - (x1_ - x3_) * (y4_ - y3_)) / Denominator;
                    var ub = ((y1_ - y3_) * (x2_ - x1_) - (x1_ - x3_) * (y2_ - y1_)) / Denominator;
                    if (ua >= 0 && ub >= 0)
                    {
                        intersection.InsertSolution(x1_ + ua * (x2_ - x1_), y1_ + ua * (y2_ - y1_));
                    }
                }
            }

            return intersection;
        }

        #endregion
    }
}
