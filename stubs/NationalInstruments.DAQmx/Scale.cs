// Stand-in for the National Instruments NI-DAQmx .NET API: a named custom scale, saved in and loaded from the local
// system (DaqSystem.SaveScale / LoadScale).
namespace NationalInstruments.DAQmx
{
    public class Scale
    {
        protected Scale(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ScalePreScaledUnits PreScaledUnits { get; set; }

        public string ScaledUnits { get; set; }
    }

    /// <summary>
    /// y = Slope * x + YIntercept, from the pre-scaled unit (x) to the scaled unit (y).
    /// </summary>
    public class LinearScale : Scale
    {
        public LinearScale(string name, double slope, double yIntercept) : base(name)
        {
            Slope = slope;
            YIntercept = yIntercept;
        }

        public double Slope { get; }

        public double YIntercept { get; }
    }
}
