/*
 * Builds fixed golf club-path angles and derives two kinds of view data from them. Rotate
 * transforms turn the drawn lines. Text labels round each angle to whole degrees using
 * GetAngleText. Update and Dispose do nothing, so the values set in the constructor stay as built.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class ClubPathDesignVM : IClubPathVM, IDisposable
    {
        /// <summary>
        /// A fixed en-US culture keeps the number text independent of the current thread culture.
        /// </summary>
        private readonly IFormatProvider _culture = new CultureInfo("en-US");

        public ClubPathDesignVM()
        {
            DynamicLoftDegrees = 10;
            AttackAngleDegrees = -5;
            HorizontalSwingPlaneDegrees = 7;
            VerticalSwingPlaneDegrees = 55;
            FaceAngleDegrees = -6;

            // Value is safe here because the angles were assigned just above. Face angle and loft
            // are negated: -6 turns into a 6° rotation and 10 into -10°. The swing planes pass
            // through unchanged at 7° and 55°.
            FaceAngleLineTransform = new RotateTransform(-FaceAngleDegrees.Value);
            DynamicLoftAngleLineTransform = new RotateTransform(-DynamicLoftDegrees.Value);
            HorizontalSwingPlaneLineTransform = new RotateTransform(HorizontalSwingPlaneDegrees.Value);
            VerticalSwingPlaneLineTransform = new RotateTransform(VerticalSwingPlaneDegrees.Value);

            HasData = true;
            // The club path text comes from the literal 4 rather than a stored angle, giving "4°".
            ClubPathValueText = GetAngleText(4);
            FaceAngleValueText = GetAngleText(FaceAngleDegrees);
            DynamicLoftValueText = GetAngleText(DynamicLoftDegrees);
            AttackAngleValueText = GetAngleText(AttackAngleDegrees);
            HorizontalSwingPlaneValueText = GetAngleText(HorizontalSwingPlaneDegrees);
            VerticalSwingPlaneValueText = GetAngleText(VerticalSwingPlaneDegrees);
        }

        public Transform DynamicLoftAngleLineTransform { get; set; }
        public string DynamicLoftValueText { get; set; }
        public string AttackAngleValueText { get; }
        public double? AttackAngleDegrees { get; set; }
        public double? DynamicLoftDegrees { get; set; }
        public double? FaceAngleDegrees { get; set; }
        public Transform FaceAngleLineTransform { get; }
        public string FaceAngleValueText { get; }
        public double? HorizontalSwingPlaneDegrees { get; set; }
        public Transform HorizontalSwingPlaneLineTransform { get; }
        public string HorizontalSwingPlaneValueText { get; }
        public double? VerticalSwingPlaneDegrees { get; set; }
        public Transform VerticalSwingPlaneLineTransform { get; }
        public string VerticalSwingPlaneValueText { get; }
        public bool HasData { get; }
        public string ClubPathValueText { get; set; }

        public void Update()
        {
        }

        /// <summary>
        /// Returns "-" for a missing angle. Otherwise it rounds to zero decimals with Math.Round
        /// and appends a degree sign. Math.Round uses round-half-to-even by default, so 2.5 gives
        /// "2°" and -6 gives "-6°".
        /// </summary>
        private string GetAngleText(double? angleDegrees)
        {
            if (!angleDegrees.HasValue)
            {
                return "-";
            }

            return Convert.ToString(Math.Round(angleDegrees.Value, 0), _culture) + "°" ;
        }

        public void Dispose()
        {
        }
    }
}
