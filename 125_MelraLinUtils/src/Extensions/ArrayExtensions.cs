using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace MelraLin.Utils.Extensions {
    public static class ArrayExtensions {
#pragma warning disable 1574
        /// <summary>Converts all array members to something else .</summary>
        /// <exception cref="System.ArgumentNullException">converter</exception>
        [PublicAPI]
        public static TOutput[,] ConvertAll<TInput, TOutput>(this TInput[,] array, Func<TInput, TOutput> converter) {
            if (array == null) {
                throw new ArgumentNullException(nameof(array));
            }

            if (converter == null) {
                throw new ArgumentNullException(nameof(converter));
            }

            var width = array.GetLength(1);
            var height = array.GetLength(0);
            var output = new TOutput[height, width];

            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++) {
                output[y, x] = converter(array[y, x]);
            }

            return output;
        }

        /// <summary>Enumerates the given two-dimensional array elements, going down each row then ortho.</summary>
        public static IEnumerable<T> ToEnumerable<T>(this T[,] target) {
            // Cast on a rectangular array yields elements in row-major order, finishing each row
            // before starting the next.
            return target.Cast<T>().Select(item => item);
        }

        /// <summary>Multiplies all members together, e.g. a tensor shape {1,3,4,4} gives its element count 48; an empty array gives 1.</summary>
        public static long ReduceProduct(this long[] values) {
            long product = 1;
            foreach (var value in values) {
                product *= value;
            }

            return product;
        }
    }
}
