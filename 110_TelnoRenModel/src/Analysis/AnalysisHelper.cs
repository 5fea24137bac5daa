using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis
{
    public static class AnalysisHelper
    {
        public static IList<AnalyzeInfo1D> CalculateAnalysisData(IList<TimeSample<double>> data)
        {
            var analyzeData = new List<AnalyzeInfo1D>();

            // Each interior sample is built from its neighbours, so a series of n samples yields
            // n-2 trios here; fewer than three samples leaves the list empty, and it is returned
            // as it is.
            for(var x = 1; x < data.Count - 1; x++)
            {
                TimeSample<double> prevFrame = data[x-1];
                TimeSample<double> currFrame = data[x];
                TimeSample<double> nextFrame = data[x+1];

                var trioSample = new AnalyzeInfo1D(currFrame, prevFrame, nextFrame);
                analyzeData.Add(trioSample);
            }
            if(analyzeData.Count == 0) return analyzeData;

            var firstSample = analyzeData[0].Clone();
            var lastSample = analyzeData[analyzeData.Count - 1].Clone();

            // The ends have no neighbour on one side, so they copy the nearest trio's analysis but
            // take their own value and time, keeping one entry per input sample.
            firstSample.Element = data.First().Data;
            lastSample.Element = data.Last().Data;

            firstSample.Time = data.First().Time;
            lastSample.Time = data.Last().Time;

            analyzeData.Insert(0,firstSample);
            analyzeData.Add(lastSample);

            return analyzeData;
        }
    }
}
