/*
 * Collects intersection points in a list. Each InsertSolution call appends one point, duplicates
 * included, so IsIntersecting and NumberOfSolutions both reflect how many points were inserted.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Utils.Math {
    public class IntersectionObject {
        public readonly List<MelraLin.Utils.Types.Vector2> Points = new List<MelraLin.Utils.Types.Vector2>();

        public Boolean IsIntersecting {
            get { return Points != null && Points.Count > 0; }
        }

        public void InsertSolution(Double x_, Double y_) {
            Points.Add( new MelraLin.Utils.Types.Vector2( x_, y_ ) );
        }

        public void InsertSolution(Types.Vector2 v_) {
            Points.Add( v_ );
        }

        public Int32 NumberOfSolutions() {
            return Points.Count;
        }
    }
}
