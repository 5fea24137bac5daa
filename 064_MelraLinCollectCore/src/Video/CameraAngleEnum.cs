/*
 * Camera angles a video can be tagged with; each Display attribute holds the name shown for its
 * value.
 */
using System.ComponentModel.DataAnnotations;

namespace MelraLin.Collect.Core.Video
{
        public enum CameraAngleEnum
        {
            /// <summary>
            /// NotSet is 0, so a default-initialised angle reads as not set and shows the prompt
            /// text as its name.
            /// </summary>
            [Display(Name = "Select angle")]
            NotSet = 0,
            [Display(Name = "Unknown")]
            Unknown = 1,
            [Display(Name = "Down the line")]
            DownTheLine = 2,
            [Display(Name = "Top down")]
            TopDown = 3,
            [Display(Name = "Face on right")]
            FaceOnRight = 4,
            [Display(Name = "Face on left")]
            FaceOnLeft = 5,
            [Display(Name = "Freehand")]
            Freehand = 6,
            // 110 TakeAnalysis (frontal plane views); FaceOn has 095's value.
            [Display(Name = "Face on")]
            FaceOn = 7,
            /// <summary>
            /// Values 8 to 14 are skipped, and every value is written out, so reordering members
            /// leaves each value unchanged.
            /// </summary>
            [Display(Name = "Three facing")]
            ThreeFacing = 15,
            // 077 Capture/CaptureModelSourceVideo: phone and plain USB (UVC) cameras, which have no angle.
            [Display(Name = "Mobile")]
            Mobile = 16,
            [Display(Name = "UVC")]
            UVC = 17,
        }
}
