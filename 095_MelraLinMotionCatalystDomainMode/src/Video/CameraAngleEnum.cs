/*
 * Camera viewpoints for a video, each with a Display name for its user-facing text. Values from
 * Rear onward are written explicitly. They run 0 to 14 in order, 18 to 24 for positions around the
 * plate and 25 for Main, leaving 15 to 17 unused. A new member needs a free number, or it becomes
 * an alias of an existing one.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    public enum CameraAngleEnum
    {
        /// <summary>
        /// NotSet is 0, the value of an unset field, and its Display name reads "Select angle".
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Select angle")]
        NotSet,
        [System.ComponentModel.DataAnnotations.Display(Name = "Unknown")]
        Unknown,
        [System.ComponentModel.DataAnnotations.Display(Name = "Down the line")]
        DownTheLine,
        [System.ComponentModel.DataAnnotations.Display(Name = "Top down")]
        TopDown,
        /// <summary>
        /// FaceOnRight (4), FaceOnLeft (5) and FaceOn (7) are distinct values, not aliases, so
        /// which one was chosen is kept.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Face on right")]
        FaceOnRight,
        [System.ComponentModel.DataAnnotations.Display(Name = "Face on left")]
        FaceOnLeft,
        [System.ComponentModel.DataAnnotations.Display(Name = "Freehand")]
        Freehand,
        [System.ComponentModel.DataAnnotations.Display(Name = "Face on")]
        FaceOn,
        [System.ComponentModel.DataAnnotations.Display(Name = "Up the line")]
        UpTheLine,
        [System.ComponentModel.DataAnnotations.Display(Name = "Straight on")]
        StraightOn,
        [System.ComponentModel.DataAnnotations.Display(Name = "Putting green")]
        PuttingGreen,
        // Force plate calibration views (110 CalibrationHelper, FrontalPlaneTorqueView).
        [System.ComponentModel.DataAnnotations.Display(Name = "Rear")]
        Rear = 11,
        [System.ComponentModel.DataAnnotations.Display(Name = "Left 3D rear")]
        Left3dRear = 12,
        [System.ComponentModel.DataAnnotations.Display(Name = "Right 3D rear")]
        Right3dRear = 13,
        [System.ComponentModel.DataAnnotations.Display(Name = "Mirror")]
        Mirror = 14,
        // The main (default) camera view the sensor plate configuration preview uses (021
        // SensorPlateConfigurationDialogVM); 25, clear of the 064 twin's 15-17, which 071
        // VideoViewVM casts to this enum by number.
        [System.ComponentModel.DataAnnotations.Display(Name = "Main")]
        Main = 25,
        // Camera positions around the plate that 071 DataBoxPressureAndStanceBase turns the
        // pressure view by (front left 90, front right 180, others 0). 18 on, clear of the 064
        // twin's 15-17.
        [System.ComponentModel.DataAnnotations.Display(Name = "Front left")]
        FrontLeft = 18,
        [System.ComponentModel.DataAnnotations.Display(Name = "Front center")]
        FrontCenter = 19,
        [System.ComponentModel.DataAnnotations.Display(Name = "Front right")]
        FrontRight = 20,
        [System.ComponentModel.DataAnnotations.Display(Name = "Side left")]
        SideLeft = 21,
        [System.ComponentModel.DataAnnotations.Display(Name = "Side right")]
        SideRight = 22,
        [System.ComponentModel.DataAnnotations.Display(Name = "Back left")]
        BackLeft = 23,
        /// <summary>
        /// BackRight (24) is the highest position value. Enum.GetValues orders by value, so Main
        /// (25) comes after it even though it is declared earlier.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Back right")]
        BackRight = 24
    }
}
