// Stand-in for KineticCore: isometric mid-thigh pull algorithm set. No pull is detected: every value 0.
using KineticCore.DataTypes;
using KineticCore.Models.Results;

namespace KineticCore.Models.Algorithms
{
    public class ImtpAlgorithms : Algorithms
    {
        public ImtpAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public ImtpIndexes Indexes { get; } = new ImtpIndexes();

        public float GetForce30() => 0f;
        public float GetForce50() => 0f;
        public float GetForce90() => 0f;
        public float GetForce100() => 0f;
        public float GetForce150() => 0f;
        public float GetForce200() => 0f;
        public float GetForce250() => 0f;
        public float GetRFDBand30() => 0f;
        public float GetRFDBand50() => 0f;
        public float GetRFDBand90() => 0f;
        public float GetRFDBand100() => 0f;
        public float GetRFDBand150() => 0f;
        public float GetRFDBand200() => 0f;
        public float GetRFDBand250() => 0f;
        public float GetTotalRFD() => 0f;
        public float GetPeakFzForce() => 0f;
        public float GetHoldVariability() => 0f;
        /// <summary>Seconds.</summary>
        public float GetLengthOfPull() => 0f;
        /// <summary>Seconds.</summary>
        public float GetTimeToPeakForce() => 0f;
        public float GetThighPullImpulse() => 0f;
    }
}
