using System;
using System.Collections.Generic;

namespace TelnoRen.Common
{
    /// <summary>
    ///     The cumsum class of the zonic. Normal vectors contain the crude values, cumsums hold the integration of those
    ///     values.
    /// </summary>
    public class DataVectorCS : DataVector
    {
        /// <summary>
        ///     The DataVector that represents the integration of the base class.
        /// </summary>
        public DataVector CumSum1 { get; private set; } = new DataVector();

        /// <summary>
        ///     The second order DataVector that represents the second order integration of the base class.
        /// </summary>
        public DataVector CumSum2 { get; private set; } = new DataVector();

        /// <summary>
        ///     Add a DataInfo element to both the underlying base class, and the cumsums.
        /// </summary>
        /// <param name="element"></param>
        public override void Add(DataInfo element)
        {
            // The element goes into the main list first, then into CumSum1, then into CumSum2,
            // because the CumSum2 step reads CumSum1's newest total. Example: values 1, 2, 3 give
            // CumSum1 1, 3, 6 and CumSum2 1, 4, 10.
            base.Add(element);

            if (CumSum1.Count > 0)
            {
                var value = element.Value + CumSum1.LastElement.Value;
                CumSum1.Add(new DataInfo(element.Unit, value, element.Time));
            }
            else
            {
                // For the first element the running total is the value itself, so the element
                // passed in is stored as is.
                CumSum1.Add(element);
            }

            if (CumSum2.Count > 0)
            {
                var value = CumSum1.LastElement.Value + CumSum2.LastElement.Value;
                CumSum2.Add(new DataInfo(element.Unit, value, element.Time));
            }
            else
            {
                CumSum2.Add(element);
            }
        }

        /// <summary>
        ///     Add all the data elements from another vector to the end of this vector, updating cumsums as well.
        /// </summary>
        /// <param name="otherVector">Any valid I data vector to copy the elements from.</param>
        public override void AddRange(IDataVector otherVector)
        {
            // Each element goes through Add, so both sums advance one step per element.
            if (otherVector == null) return;

            foreach (var info in otherVector)
            {
                Add(info);
            }
        }

        /// <summary>
        ///     Calls base method and recalculates underlying cumsums.
        /// </summary>
        /// <param name="index"></param>
        public override void Remove(int index)
        {
            base.Remove(index);
            // Removing from the middle changes every later total, so both sums are rebuilt from
            // scratch with a pass over the whole vector.
            RecalculateCumsumBuffers();
        }

        /// <summary>
        ///     Calls base method, and then recalculates the underlying cumsums.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        public override void RemoveRange(int startIndex, int count)
        {
            base.RemoveRange(startIndex, count);
            // The sums are rebuilt once after the whole range is gone, not once per element.
            RecalculateCumsumBuffers();
        }

        /// <summary>
        ///     Calls base then recalculates the cumsum buffers internally.
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        public override IDataVector AddElementwiseBy(double term)
        {
            base.AddElementwiseBy(term);
            // RecalculateCumsumBuffers rebuilds both sums from the elements this vector currently
            // holds.
            RecalculateCumsumBuffers();
            return this;
        }

        /// <summary>
        ///     Calls the base method and then clears out the cumsums as well.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Both sums must be emptied too, or the next Add would continue from the old totals
            // through LastElement.
            CumSum1.Clear();
            CumSum2.Clear();
        }

        /// <summary>
        ///     Internal method to reset the cumsum buffers.
        /// </summary>
        private void RecalculateCumsumBuffers()
        {
            // CumSum1 must be rebuilt before CumSum2, which is computed from it. Both properties
            // receive new DataVector objects, so references taken earlier keep the old sums.
            CumSum1 = CumSum(this);
            CumSum2 = CumSum(CumSum1);
        }

        /// <summary>
        ///     A static private method to calculate a cumsum from some other returned data vector.
        /// </summary>
        /// <param name="source">Must be some numeric returning collection, cumsum cannot work otherwise.</param>
        /// <returns>A DataVector that contains properly cumsum'd values from the values in the source.</returns>
        /// <exception cref="Exception">Some element was not a numeric.</exception>
        private static DataVector CumSum(IEnumerable<DataInfo> source)
        {
            var cs = new DataVector();
            var sum = 0.0;

            foreach (var val in source)
            {
                // This throws on the first non-numeric element. The exception leaves before the
                // property assignment, so the previous sums stay in place.
                if (!val.IsNumeric)
                {
                    throw new Exception(
                        $"Can't run cumsum if not all elements of the source are numeric. Element [{val.Value}] was of unit [{val.Unit}].");
                }

                var temp = sum + val.Value;
                // Each entry keeps the unit and time of its source element. An empty source gives
                // an empty vector.
                cs.Add(new DataInfo(val.Unit, temp, val.Time));
                sum = temp;
            }

            return cs;
        }
    }
}
