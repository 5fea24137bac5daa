/*
 * Extension methods on IScDbContext create, read, update and delete student groups and link them
 * to instructors, students, group sessions and takes. Each method looks up entities by id, and ids
 * of zero or less return early with null, an empty list, 0 or no action. Adding sets both sides of
 * the instructor–group link before saving. Deleting first clears every reference to the group,
 * then removes it with a single save call at the end.
 */
#region Using Directives

using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Logging;

#endregion // using

namespace TelnoRen.Model.Entities.Students;

public static class StudentGroupExtensions
{
    public static StudentGroup? AddGroupToInstructor(this IScDbContext context, int instructorId, StudentGroup? studentGroup)
    {
        if (instructorId <= 0)
        {
            return null;
        } //if

        if (studentGroup == null)
        {
            return null;
        } //if

        var instructor = context.Instructors.Find(instructorId);
        if (instructor == null)
        {
            return null;
        } //if

        // Duplicates are detected only by Id among this instructor's groups, so a group already
        // owned by another instructor is not caught here.
        var existingGroup = instructor.Groups.FirstOrDefault(x => x.Id == studentGroup.Id);
        if (existingGroup != null)
        {
            Log.Model.Warn("Already added.");
            return existingGroup;
        } //if

        // Both navigation sides are set, so the instructor's Groups and the group's Instructor
        // agree before AddAndSaveChanges runs.
        studentGroup.Instructor = instructor;
        instructor.Groups.Add(studentGroup);
        context.StudentGroups.AddAndSaveChanges(studentGroup);
        return studentGroup;
    } //AddGroupToInstructor

    public static void DeleteStudentGroup(this IScDbContext context, int studentGroupId)
    {
        if (studentGroupId <= 0)
        {
            return;
        } //if

        var group = context.StudentGroups.Find(studentGroupId);
        if (group == null)
        {
            return;
        } //if

        // Delete related groupSessions after detaching their Takes
        foreach (var groupSession in context.SessionGroups.Where(gs => gs.StudentGroup.Id == studentGroupId).ToList())
        {
            foreach (var take in context.Takes.Where(t => t.GroupSession != null && t.GroupSession.Id == groupSession.Id).ToList())
            {
                take.GroupSession = null;
                context.Takes.Update(take);
            } //foreach

            // The Remove and Update calls in this method are followed by one RemoveAndSaveChanges
            // at the end.
            context.SessionGroups.Remove(groupSession);
        } //foreach

        // Remove references from students
        foreach (var student in group.Students.ToList())
        {
            student.Groups.Remove(group);
            context.Students.Update(student);
        } //foreach

        var instructor = group.Instructor;
        if (instructor != null)
        {
            instructor.Groups.Remove(group);
            context.Instructors.Update(instructor);
        } //if

        context.StudentGroups.RemoveAndSaveChanges(group);
    } //DeleteStudentGroup

    public static StudentGroup? GetStudentGroup(this IScDbContext context, int studentGroupId)
    {
        if (studentGroupId <= 0)
        {
            return null;
        } //if

        return context.StudentGroups.Find(studentGroupId);
    } //GetStudentGroup

    public static List<StudentGroup> GetStudentGroupsForInstructor(this IScDbContext context, int instructorId)
    {
        if (instructorId <= 0)
        {
            return new List<StudentGroup>();
        } //if

        // Groups with no instructor are filtered out by the null check before the Id comparison.
        return context.StudentGroups
            .Where(sg => sg.Instructor != null && sg.Instructor.Id == instructorId)
            .ToList();
    } //GetStudentGroupsForInstructor

    public static int GetTakesCountForGroup(this IScDbContext context, int groupId)
    {
        if (groupId <= 0)
        {
            return 0;
        } //if

        // Takes without a GroupSession are excluded, so the count covers only takes linked to this
        // group through one of its sessions.
        return context.Takes.Count(t => t.GroupSession != null && t.GroupSession.StudentGroup.Id == groupId);
    } //GetTakesCountForGroup

    public static List<StudentGroup> GetAllStudentGroups(this IScDbContext context)
    {
        return context.StudentGroups.ToList();
    } //GetAllStudentGroups

    public static StudentGroup? TryGetGroupByName(this IScDbContext context, string? groupName, bool caseSensitive = false)
    {
        // A null name is treated as an empty string, so it matches only groups whose Name is
        // empty.
        if (groupName == null)
        {
            groupName = String.Empty;
        } //if

        var query = context.StudentGroups.AsQueryable();
        // Without caseSensitive, both sides are lowercased, so "Team A" matches a stored "team a".
        // When several groups match, the first result is returned.
        query = caseSensitive ? query.Where(sg => sg.Name == groupName) : query.Where(sg => sg.Name.ToLower() == groupName.ToLower());
        return query.FirstOrDefault();
    } //TryGetGroupByName

    public static StudentGroup? TryGetGroupWithStudents(this IScDbContext context, int studentGroupId)
    {
        if (studentGroupId <= 0)
        {
            return null;
        } //if

        var studentGroup = context.StudentGroups.Find(studentGroupId);
        if (studentGroup == null)
        {
            return null;
        } //if

        var students = studentGroup.Students.ToList();
        return studentGroup;
    } //TryGetGroupWithStudents

    public static void UpdateGroup(this IScDbContext context, int studentGroupId, Action<StudentGroup> updateFunc)
    {
        if (studentGroupId <= 0)
        {
            return;
        } //if

        if (updateFunc == null)
        {
            return;
        } //if

        var studentGroup = context.StudentGroups.Find(studentGroupId);
        if (studentGroup == null)
        {
            return;
        } //if

        // The callback changes the tracked group in place, and UpdateAndSaveChanges then receives
        // that same instance.
        updateFunc.Invoke(studentGroup);

        context.StudentGroups.UpdateAndSaveChanges(studentGroup);
        Log.Model.Debug($"Group #{studentGroupId} updated.");
    } //UpdateGroup
} //StudentGroupExtensions
