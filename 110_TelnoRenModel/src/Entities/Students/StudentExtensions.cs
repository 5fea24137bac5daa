/*
 * Extension methods on IScDbContext that manage students: they attach students to instructors and
 * groups, replace group membership and sport lists, save or delete students, and query them by
 * instructor, group, name, text or take type. Most writers return silently when an id is not
 * positive or Find matches no row. When a relation changes, they update both sides of it. Some
 * writers end with UpdateAndSaveChanges, UpsertAndSaveChanges or RemoveAndSaveChanges. Others stop
 * at Update or Add, which in Entity Framework Core only mark entities for a later save. Readers
 * use Include where callers need sports or the instructor loaded.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using UnitsNet;

namespace TelnoRen.Model.Entities.Students;

public static class StudentExtensions
{
    /// <summary>
    /// Links only students whose Id is not yet in the group, adding each side of the many-to-many
    /// link, then saves the group once. For example, if the group holds ids 1 and 2 and the list
    /// holds 2 and 3, only student 3 is added and the log reports 1.
    /// </summary>
    public static void AddStudentsToGroup(this IScDbContext context, int groupId, IList<Student> students)
    {
        if (groupId <= 0)
            return;

        var group = context.StudentGroups.Find(groupId);

        if (group == null)
            return;

        // The existing ids are captured before the loop, so the check compares against the group's
        // original members only.
        var existingIds = group.Students.Select(s => s.Id).ToList();
        var newStudents = students.Where(s => !existingIds.Contains(s.Id)).ToList();

        foreach (var student in newStudents)
        {
            student.Groups.Add(group);
            group.Students.Add(student);
            context.Students.Update(student);
        }

        context.StudentGroups.UpdateAndSaveChanges(group);

        Log.Model.Debug($"Added {newStudents.Count} students to group #{groupId}");
    }

    /// <summary>
    /// Student names are trimmed, and null names are replaced, before the instructor lookup. So the
    /// passed object is changed even when the instructor is not found and nothing is stored.
    /// </summary>
    public static void AddStudentToInstructor(this IScDbContext context, int instructorId, Student student)
    {
        if (instructorId <= 0)
            return;

        if (student == null)
            return;

        student.FirstName = student.FirstName?.Trim() ?? "No Name";
        student.LastName  = student.LastName?.Trim()  ?? "No LastName";

        var instructor = context.Instructors.Find(instructorId);
        if (instructor == null)
            return;

        student.InstructorId = instructor.Id;

        // The student is saved first, and the instructor is marked updated only afterwards.
        instructor.Students.Add(student);

        context.Students.UpsertAndSaveChanges(student);
        context.Instructors.Update(instructor);
    }

    /// <summary>
    /// Creates a student only when the Students set is completely empty; otherwise it returns null.
    /// </summary>
    public static Student? AddDefaultStudentIfNotExists(this IScDbContext context, int instructorId,
        string firstName, string lastName)
    {
        if (context.Students.Any())
            return null;

        var student = new Student {FirstName = firstName, LastName = lastName};

        context.AddStudentToInstructor(instructorId, student);

        // The new object is returned even if AddStudentToInstructor returned early, for example
        // for instructor id 0. In that case the student was not stored.
        return student;
    }

    /// <summary>
    /// Detaches the student from its instructor and from every group before removing the row, then
    /// saves.
    /// </summary>
    public static void DeleteStudent(this IScDbContext context, int studentId, IProgress<double>? progress = null,
        CancellationToken ct = default
    )
    {
        if (studentId <= 0)
            return;

        var student = context.Students.Find(studentId);
        if (student == null)
            return;

        // Remove from instructor
        var instructor = student.Instructor;
        if (instructor != null)
        {
            instructor.Students.Remove(student);
            context.Instructors.Update(instructor);
        }

        // Remove from groups
        foreach (var group in student.Groups.ToList())
        {
            // The loop runs over a ToList copy of student.Groups, so that collection may change
            // while each group drops the student.
            group.Students.Remove(student);
            context.StudentGroups.Update(group);
        }
        
        context.Students.RemoveAndSaveChanges(student);
    }

    /// <summary>
    /// Throws InvalidOperationException for an unknown id instead of returning null; TryGetStudent
    /// is the nullable form. Sports are loaded eagerly.
    /// </summary>
    public static Student GetStudent(this IScDbContext context, int studentId)
    {
        Student? student = context.Students
            .Include(i => i.Sports)
            .FirstOrDefault(f => f.Id == studentId);

        if (student == null)
            throw new InvalidOperationException("Student not found");

        return student;
    }

    /// <summary>
    /// Matches on the Instructor navigation's Id and loads sports and the instructor with each
    /// student.
    /// </summary>
    public static List<Student> GetStudents(this IScDbContext context, int instructorId)
    {
        if (instructorId <= 0)
            return [];

        return context.Students
            .Where(s => s.Instructor != null && s.Instructor.Id == instructorId)
            .Include(i => i.Sports)
            .Include(i => i.Instructor)
            .ToList();
    }

    public static List<Student> GetAllStudents(this IScDbContext context)
    {
        return context.Students.ToList();
    }

    public static int GetStudentsCount(this IScDbContext context)
    {
        return context.Students.Count();
    }

    /// <summary>
    /// Loads the group, its students and each student's sports in one query. An unknown group gives
    /// an empty list.
    /// </summary>
    public static List<Student> GetStudentsInGroup(this IScDbContext context, int groupId)
    {
        if (groupId <= 0)
            return [];

        StudentGroup? takeGroup = context.StudentGroups
            .Include(i => i.Students)
            .ThenInclude(i => i.Sports)
            .FirstOrDefault(f => f.Id == groupId);

        if (takeGroup != null)
            return takeGroup.Students.ToList();

        return [];
    }

    public static int GetStudentsInGroupCount(this IScDbContext context, int groupId)
    {
        if (groupId <= 0)
            return 0;

        // Find loads the group without an Include, so the count is whatever its Students
        // collection holds once accessed.
        var group = context.StudentGroups.Find(groupId);

        return group?.Students.Count ?? 0;
    }

    /// <summary>
    /// Returns the instructor's students who have at least one take of type ImportedFromTake in any
    /// of their sessions.
    /// </summary>
    public static List<Student> GetStudentsWithImportedTakes(this IScDbContext context, int instructorId)
    {
        Instructor? instructor = context.Instructors.Find(instructorId);
        if (instructor == null)
            return [];

        return context.Students
              .Where(s => s.Instructor != null && s.Instructor.Id == instructorId)
              .Where(s => s.Sessions.Any(sess => sess.Takes.Any(t => t.Type == MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum.ImportedFromTake)))
              .ToList();
    }

    public static IEnumerable<Student> GetStudentsWithImportedTakes(this IScDbContext context,
        Instructor instructor
    )
    {
        return context.GetStudentsWithImportedTakes(instructor.Id);
    }

    /// <summary>
    /// Returns students who have no sessions, or who have at least one take of any other type. A
    /// student with both imported and other takes appears here and in GetStudentsWithImportedTakes.
    /// A student whose sessions hold no takes appears in neither list.
    /// </summary>
    public static List<Student> GetStudentsWithNotImportedTakes(this IScDbContext context, int instructorId)
    {
        Instructor? instructor = context.Instructors.Find(instructorId);
        if (instructor == null)
            return [];

        return context.Students
              .Where(s => s.Instructor != null && s.Instructor.Id == instructorId)
              .Where(s => !s.Sessions.Any() || s.Sessions.Any(sess => sess.Takes.Any(t => t.Type != MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum.ImportedFromTake)))
              .ToList();
    }

    public static IEnumerable<Student> GetStudentsWithNotImportedTakes(this IScDbContext context,
        Instructor instructor
    )
    {
        return context.GetStudentsWithNotImportedTakes(instructor.Id);
    }

    public static int GetTakesCountForStudent(this IScDbContext context, int studentId)
    {
        if (studentId <= 0)
            return 0;

        // Takes without a session or without a student are excluded by the null checks.
        return context.Takes.Count(t => t.Session != null && t.Session.Student != null && t.Session.Student.Id == studentId);
    }

    /// <summary>
    /// Inserts the student when Find(student.Id) misses; otherwise it copies a fixed set of fields
    /// onto the tracked entity. Nothing is saved here.
    /// </summary>
    public static void SaveStudent(this IScDbContext context, Student student)
    {
        if (student == null)
            return;

        student.FirstName = student.FirstName?.Trim() ?? "No Name";
        student.LastName = student.LastName?.Trim() ?? "No LastName";

        var existing = context.Students.Find(student.Id);

        if (existing == null)
        {
            context.Students.Add(student);
        }
        else
        {
            // Only the fields listed below are copied. Others, such as InstructorId, Groups,
            // Sports and ReadOnly, keep their stored values.
            existing.Gender = student.Gender;
            existing.Address = student.Address;
            existing.Address2 = student.Address2;
            existing.Address3 = student.Address3;
            existing.BirthYear = student.BirthYear;
            existing.Email = student.Email;
            existing.FirstName = student.FirstName;
            existing.Handicap = student.Handicap;
            existing.Handedness = student.Handedness;
            existing.LastName = student.LastName;
            existing.Phone = student.Phone;
            existing.FootLength = student.FootLength;
            existing.UserWeight = student.UserWeight;
            existing.CenterOfMass = student.CenterOfMass;

            context.Students.Update(existing);
        }
    }

    /// <summary>
    /// Every word must be the start of the first or last name. For example, "  Ann SM" becomes the
    /// words "ann" and "sm". Ann Smith matches, while Ann Jones does not.
    /// </summary>
    public static List<Student> SearchStudents(this IScDbContext context, int instructorId, string text)
    {
        if (instructorId <= 0)
            return [];

        text = text.ToLower(System.Globalization.CultureInfo.CurrentCulture).Trim();

        if (string.IsNullOrEmpty(text))
            return [];

        // RemoveEmptyEntries drops runs of spaces, so "ann  sm" still gives two words.
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        IQueryable<Student> queryable = context.Students
                                               .Where(s => s.Instructor != null && s.Instructor.Id == instructorId);

        // Each pass adds another Where, so the word filters combine with AND.
        foreach (string w in words)
        {
            // The word is held in a fresh local for each pass, so each deferred filter keeps its
            // own word.
            string lowerW = w.ToLowerInvariant();
            queryable = queryable.Where(s => s.FirstName.ToLower().StartsWith(lowerW)
                                             || s.LastName.ToLower().StartsWith(lowerW));
        }

        queryable = queryable.OrderBy(s => s.LastName.ToLower()); // also ignore case

        return queryable.ToList();
    }

    public static IEnumerable<Student> SearchStudents(this IScDbContext context, Instructor instructor, string text)
    {
        return context.SearchStudents(instructor.Id, text);
    }

    /// <summary>
    /// Replaces the group's membership with exactly the listed ids. Ids with no matching student
    /// are ignored, and an empty list leaves the group with no students. Changes are made on the
    /// student side, then the group is saved.
    /// </summary>
    public static void SetStudentsInGroup(this IScDbContext context, int groupId, List<int> studentIds)
    {
        if (groupId <= 0)
            return;

        var group = context.StudentGroups.Find(groupId);

        if (group == null)
            return;

        // remove old students
        foreach (var student in group.Students.ToList())
        {
            student.Groups.Remove(group);
            context.Students.Update(student);
        }

        // The Contains test on the id list selects all requested students in one query.
        foreach (var student in context.Students.Where(s => studentIds.Contains(s.Id)).ToList())
        {
            student.Groups.Add(group);
            context.Students.Update(student);
        }

        context.StudentGroups.UpdateAndSaveChanges(group);

        Log.Model.Debug("Updated list of students in group #" + groupId);
    }

    /// <summary>
    /// Removes every StudentSport of the student, then adds one new entry per listed sport. A sport
    /// listed twice yields two entries. Nothing is saved here.
    /// </summary>
    public static void SetSportsIntoStudents(this IScDbContext context, int studentId, List<SportEnum> sports)
    {
        if (studentId <= 0)
            return;

        var student = context.Students.Find(studentId);

        if (student == null)
            return;

        foreach (var sport in student.Sports.ToList())
        {
            student.Sports.Remove(sport);
        }
        context.Students.Update(student);

        foreach (var sport in sports)
        {
            var studentSport = new StudentSport {Sport = sport, Student = student};
            student.Sports.Add(studentSport);
        }
        context.Students.Update(student);

        Log.Model.Debug("Updated list of Sports in Student #" + studentId);
    }

    /// <summary>
    /// The nullable counterpart of GetStudent. It returns null for non-positive ids and does not
    /// include Sports.
    /// </summary>
    public static Student? TryGetStudent(this IScDbContext context, int studentId)
    {
        if (studentId <= 0)
            return null;

        return context.Students.Find(studentId);
    }

    /// <summary>
    /// The student with this first and last name and ReadOnly flag (the lowest Id if several
    /// match), or null.
    /// </summary>
    public static Student? TryGetStudentByName(this IScDbContext context, string firstName, string lastName, bool readOnly = false)
    {
        return context.Students
            .Where(s => s.FirstName == firstName && s.LastName == lastName && s.ReadOnly == readOnly)
            .OrderBy(s => s.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// A null weight or an unknown student leaves data unchanged. Otherwise the weight is saved
    /// immediately.
    /// </summary>
    public static void UpdateUserWeight(this IScDbContext context, int studentId, Mass? weight)
    {
        if (!weight.HasValue)
            return;
        
        if (studentId <= 0)
            return;

        var student = context.Students.Find(studentId);

        if (student == null)
            return;

        student.UserWeight = weight.Value;

        context.Students.UpdateAndSaveChanges(student);
    }

    /// <summary>
    /// Ids come back in the database's order, since no OrderBy is applied.
    /// </summary>
    public static List<int> GetTakeIdsForStudent(this IScDbContext context, int studentId)
    {
        // that should not load entities into context, just fetch IDs
        var ids = context.Takes.Where(t => t.Session != null && t.Session.Student.Id == studentId)
                          .Select(t => t.Id)
                          .ToList();

        return ids;
    }
}
