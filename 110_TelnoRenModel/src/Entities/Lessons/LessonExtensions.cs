/*
 * Manages lessons on the context. It adds lessons to an instructor, keeping both sides of the link
 * in step, and it looks lessons up by Id or online ID. It also returns a paged, optionally
 * title-filtered page of an instructor's lessons, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;

namespace TelnoRen.Model.Entities.Lessons;

public static class LessonExtensions
{
    /// <summary>
    /// Throws when the instructor id is unknown. If the instructor already holds a lesson with the
    /// same Id, that lesson is returned and nothing is saved.
    /// </summary>
    public static Lesson AddLessonToInstructor(this IScDbContext context, int instructorId, Lesson lesson)
    {
        var instructor = context.Instructors.Find(instructorId);
        if (instructor == null)
        {
            throw new InvalidOperationException("Instructor not found");
        }

        var existing = instructor.Lessons
            .FirstOrDefault(x => x.Id == lesson.Id);
        if (existing != null) return existing;

        // Sets both sides of the relationship before saving, so the instructor's in-memory
        // collection matches the stored row.
        lesson.Instructor = instructor;
        instructor.Lessons.Add(lesson);
        context.Lessons.AddAndSaveChanges(lesson);
        
        return lesson;
    }

    public static void DeleteLesson(this IScDbContext context, int lessonId)
    {
        context.Lessons.Remove(lessonId);
    }

    public static Lesson? GetLessonFromId(this IScDbContext context, int id)
        => context.Lessons.Find(id);

    /// <summary>
    /// page is zero-based. For example, page 2 with pageSize 20 skips 40 rows and returns rows 41
    /// to 60. A null, empty or whitespace title applies no title filter.
    /// </summary>
    public static List<Lesson> GetLessonsForInstructor(this IScDbContext context, int instructorId, out int totalCount, int page = 0, int pageSize = 20, string title = "")
    {
        var query = context.Lessons.Where(l => l.Instructor.Id == instructorId);
        
        if (!string.IsNullOrWhiteSpace(title))
        {
            query = query.Where(l => l.Title != null && l.Title.Contains(title));
        }
        
        var lessons = query
            .OrderByDescending(l => l.CreationDate)
            .Skip(page * pageSize)
            .Take(pageSize)
            .ToList();
        
        // The count runs on the filtered query without Skip and Take, so it gives the total across
        // all pages, not the size of this page.
        totalCount = query.Count();
        return lessons;
    }

    public static bool LessonWithOnlineIdExists(this IScDbContext context, int onlineID)
    {
        return context.Lessons.Any(l => l.OnlineID == onlineID);
    }

    /// <summary>
    /// lesson.Instructor must be set. Adding the lesson to the instructor's collection first keeps
    /// the relationship consistent before the upsert saves.
    /// </summary>
    public static void SaveLesson(this ICustomDbSet<Lesson> dbSet, Lesson lesson)
    {
        // Ensure the lesson is associated with its instructor
        if (!lesson.Instructor.Lessons.Contains(lesson))
        {
            lesson.Instructor.Lessons.Add(lesson);
        }

        dbSet.UpsertAndSaveChanges(lesson);
    }

    /// <summary>
    /// Returns the first lesson with this online ID, or null when none has it.
    /// </summary>
    public static Lesson? TryGetLessonFromOnlineId(this ICustomDbSet<Lesson> dbSet, int lessonOnlineId)
        => dbSet.FirstOrDefault(l => l.OnlineID == lessonOnlineId);
}
