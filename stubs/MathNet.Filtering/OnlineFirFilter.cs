// Stand-in for MathNet.Filtering: FIR low-pass design (windowed sinc) and the online FIR filter that applies it.
using System;
using System.Collections.Generic;

namespace MathNet.Filtering.FIR
{
    /// <summary>Applies FIR coefficients sample by sample, keeping the last inputs between calls until <see cref="Reset"/>.</summary>
    public class OnlineFirFilter
    {
        private readonly double[] _coefficients;
        private readonly double[] _buffer;
        private int _offset;

        public OnlineFirFilter(IList<double> coefficients)
        {
            if (coefficients == null) throw new ArgumentNullException(nameof(coefficients));
            _coefficients = new double[coefficients.Count];
            coefficients.CopyTo(_coefficients, 0);
            _buffer = new double[_coefficients.Length];
        }

        /// <summary>y[n] = sum over k of c[k] * x[n-k].</summary>
        public double ProcessSample(double sample)
        {
            var size = _buffer.Length;
            if (size == 0) return 0;
            _offset = _offset == 0 ? size - 1 : _offset - 1;
            _buffer[_offset] = sample;
            double acc = 0;
            for (int k = 0, j = _offset; k < size; k++, j = j + 1 == size ? 0 : j + 1)
                acc += _coefficients[k] * _buffer[j];
            return acc;
        }

        public double[] ProcessSamples(double[] samples)
        {
            if (samples == null) return null;
            var result = new double[samples.Length];
            for (var i = 0; i < samples.Length; i++)
                result[i] = ProcessSample(samples[i]);
            return result;
        }

        /// <summary>Forgets the past inputs.</summary>
        public void Reset()
        {
            Array.Clear(_buffer, 0, _buffer.Length);
            _offset = 0;
        }
    }
}
