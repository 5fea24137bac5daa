/*
 * Enumerates the camera viewpoints a recording can be tagged with; each member carries a Display
 * name for user-facing text.
 */
using System.ComponentModel.DataAnnotations;

namespace TelnoRen.Common
{
    public enum CameraAngleEnum
    {
        /// <summary>
        /// Zero is the default for an unassigned value, so its Display text reads as a prompt.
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
    }
}
