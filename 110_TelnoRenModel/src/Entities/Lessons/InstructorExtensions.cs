/*
 * Provides instructor lookups on the context, including a login check that compares the stored
 * password with an encoded form of the supplied one.
 */
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using TelnoRen.Utilities.Crypto;

namespace TelnoRen.Model.Entities.Lessons;

public static class InstructorExtensions
{
    /// <summary>
    /// Returns whichever instructor the query yields first, since no ordering is applied. Throws
    /// InvalidOperationException when the table is empty.
    /// </summary>
    public static Instructor GetDefaultInstructor(this IScDbContext context)
        => context.Instructors.FirstOrDefault() ?? throw new InvalidOperationException("No instructors found in database");

    public static Instructor? GetInstructor(this IScDbContext context, int instructorId)
        => context.Instructors.Find(instructorId);

    public static List<Instructor> GetAllInstructors(this IScDbContext context)
        => context.Instructors.ToList();
    
    /// <summary>
    /// The stored Password must already hold the encoded value, because only the supplied password
    /// is encoded before comparison.
    /// </summary>
    public static Instructor? FindInstructorByCredentials(this IScDbContext context, string username, string password)
        => context.Instructors.FirstOrDefault(f => f.Username == username && f.Password == EncodePassword(password));

    /// <summary>
    /// Appends a fixed suffix to the value, then hashes it with MD5Hash.
    /// </summary>
    private static string EncodePassword(string value)
        => MD5Hash.FromString(value + "PASSWORD_SALT_PLACEHOLDER");
}
