// Stand-in for KineticCore: the plate recording handed to the analysis model (three force and three
// moment channels per plate, one float per sample) and the collection parameters. Plain data holders.
namespace KineticCore.DataTypes
{
    /// <summary>Three parallel channels, one entry per sample.</summary>
    public class XYZ
    {
        public XYZ(float[] x, float[] y, float[] z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float[] X { get; }
        public float[] Y { get; }
        public float[] Z { get; }
    }

    /// <summary>Rear plate and both plates summed, for a dual-plate recording.</summary>
    public interface IDualPlateData
    {
        XYZ ForceRear { get; }
        XYZ MomentRear { get; }
        XYZ ForceAggregate { get; }
        XYZ MomentAggregate { get; }
    }

    /// <summary>One plate (the front plate of a dual setup): forces and moments.</summary>
    public class SinglePlateStatic
    {
        public SinglePlateStatic(XYZ force, XYZ moment)
        {
            Force = force;
            Moment = moment;
        }

        public XYZ Force { get; }
        public XYZ Moment { get; }
    }

    /// <summary>Front and rear plate; Force/Moment are the front plate, the aggregates the sums.</summary>
    public class DualPlateStatic : SinglePlateStatic, IDualPlateData
    {
        public DualPlateStatic(XYZ forceFront, XYZ momentFront, XYZ forceRear, XYZ momentRear)
            : base(forceFront, momentFront)
        {
            ForceRear = forceRear;
            MomentRear = momentRear;
            ForceAggregate = Sum(forceFront, forceRear);
            MomentAggregate = Sum(momentFront, momentRear);
        }

        public XYZ ForceRear { get; }
        public XYZ MomentRear { get; }
        public XYZ ForceAggregate { get; }
        public XYZ MomentAggregate { get; }

        private static XYZ Sum(XYZ a, XYZ b) => new XYZ(Sum(a.X, b.X), Sum(a.Y, b.Y), Sum(a.Z, b.Z));

        private static float[] Sum(float[] a, float[] b)
        {
            var sum = new float[System.Math.Min(a.Length, b.Length)];
            for (var i = 0; i < sum.Length; i++)
            {
                sum[i] = a[i] + b[i];
            }
            return sum;
        }
    }

    /// <summary>Collection parameters: body weight as a force (N) and whether the model detects it itself.</summary>
    public class CollectionParams
    {
        public CollectionParams(float weight, float sampleRate, float diagnosticLevel, float value4, float value5, bool doAutodetectWeight)
            : this(weight, sampleRate, diagnosticLevel, value4, value5, 0f, doAutodetectWeight)
        {
        }

        public CollectionParams(float weight, float sampleRate, float diagnosticLevel, float value4, float value5, float value6, bool doAutodetectWeight)
        {
            Weight = weight;
            AutoDetectWeight = doAutodetectWeight;
        }

        public float Weight { get; set; }
        public bool AutoDetectWeight { get; set; }
    }
}
