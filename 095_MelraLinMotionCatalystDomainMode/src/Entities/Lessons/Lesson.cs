/*
 * Stores a lesson record owned by one instructor through a non-nullable InstructorId. The unmapped
 * VideoFilename and ThumbnailFilename are plain aliases of their Raw properties: reads and writes
 * pass straight through unchanged, and only the Raw columns are stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Lessons
{
    public class Lesson
    {
        [Key]
        public int Id { get; set; }

        public string Title { get; set; }

        public string Comment { get; set; }

        public DateTime CreationDate { get; set; }

        public string VideoFilenameRaw { get; set; } = string.Empty;

        [NotMapped]
        public string VideoFilename
        {
            get => VideoFilenameRaw;
            set => VideoFilenameRaw = value;
        }

        public string ThumbnailFilenameRaw { get; set; } = string.Empty;

        [NotMapped]
        public string ThumbnailFilename
        {
            get => ThumbnailFilenameRaw;
            set => ThumbnailFilenameRaw = value;
        }

        public bool Favorite { get; set; }

        public int OnlineID { get; set; }

        /// <summary>
        /// Non-nullable, so EF Core treats the instructor relationship as required.
        /// </summary>
        public int InstructorId { get; set; }

        [ForeignKey("InstructorId")]
        public virtual Instructor Instructor { get; set; }
    }
}
