/*
 * Records the outcome of one encoder benchmark for a category and profile. It holds either a
 * measured frame rate or, when the run failed, the exception, with FPS set to NaN.
 */
using TelnoRen.Model.Interfaces;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class VideoEncodingBenchmarkResult
    {
        public VideoEncodingBenchmarkResult(string category, IVideoEncoderProfile profile, double fps)
        {
            this.Category = category;
            this.Profile = profile;
            this.FPS = fps;
        }

        public VideoEncodingBenchmarkResult(string category, IVideoEncoderProfile profile, Exception e)
        {
            this.Category = category;
            this.Profile = profile;
            this.Exception = e;
            // NaN marks a failed run. Check it with double.IsNaN, because NaN never compares equal
            // to itself.
            this.FPS = double.NaN;
        }

        public string Category { get; }

        public IVideoEncoderProfile Profile { get; }

        public Exception? Exception { get; }

        public double FPS { get; }
    }
}
