// Stand-in for SwingAnalysisNet (the vendor's dual-plate swing analysis SDK): a plain stand-in. It hands the input samples
// back as the pivoted force data and gives every derived series (centres of pressure, rates of force development,
// stride, free moments, power) one zero entry per sample, so that the program's result mapping runs.
namespace SwingAnalysisNet
{
    /// <summary>One synchronized sample of the front and rear plates (newtons, newton metres).</summary>
    public class ForceData
    {
        public double FX_Front;
        public double FY_Front;
        public double FZ_Front;
        public double MX_Front;
        public double MY_Front;
        public double MZ_Front;
        public double FX_Rear;
        public double FY_Rear;
        public double FZ_Rear;
        public double MX_Rear;
        public double MY_Rear;
        public double MZ_Rear;
    }

    public struct Forces
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct COP
    {
        public double COPX;
        public double COPY;
    }

    /// <summary>The analysis output: one entry per input sample in every series.</summary>
    public class Results
    {
        public ForceData[] forceDataPivoted;
        public COP[] COP_total;
        public COP[] Rear_COP;
        public COP[] Front_COP;
        public double[] F_total;
        public Forces[] F_aggregate;
        public Forces[] M_aggregate;
        public Forces[] RFD_front;
        public Forces[] RFD_rear;
        public double[] RFD_total;
        public double[] stride_distance;
        public double[] stride_width;
        public double[] open_dist;
        public double[] stance_angle;
        public double[] free_moment_front;
        public double[] free_moment_rear;
        public double[] total_free_moment;
        public COP[] cop_vel;
        public double[] cop_vel_total;
        public double[] power;
    }

    public static class SwingAnalysis
    {
        public static Results ComputeResults(ForceData[] samples)
        {
            var n = samples?.Length ?? 0;
            return new Results
            {
                forceDataPivoted = samples ?? new ForceData[0],
                COP_total = new COP[n],
                Rear_COP = new COP[n],
                Front_COP = new COP[n],
                F_total = new double[n],
                F_aggregate = new Forces[n],
                M_aggregate = new Forces[n],
                RFD_front = new Forces[n],
                RFD_rear = new Forces[n],
                RFD_total = new double[n],
                stride_distance = new double[n],
                stride_width = new double[n],
                open_dist = new double[n],
                stance_angle = new double[n],
                free_moment_front = new double[n],
                free_moment_rear = new double[n],
                total_free_moment = new double[n],
                cop_vel = new COP[n],
                cop_vel_total = new double[n],
                power = new double[n],
            };
        }
    }
}
