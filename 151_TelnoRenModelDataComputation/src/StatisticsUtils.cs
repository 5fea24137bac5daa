/*
 * Declares a static sequence of double values shared across the program.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.DataComputation
{
    public static class StatisticsUtils
    { 
        public static IEnumerable<double> FirstOrderDerivative;
    }
}
