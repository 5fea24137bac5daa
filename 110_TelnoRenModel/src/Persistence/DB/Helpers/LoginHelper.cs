using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using TelnoRen.Model.Entities.Lessons;

namespace TelnoRen.Model.Persistence.DB.Helpers;

/// <summary>
/// Looks up instructors by username and password.
/// </summary>
public static class LoginHelper
{
    /// <summary>
    /// Performs login by validating credentials against the database.
    /// Returns the Instructor entity if credentials are valid, null otherwise.
    /// </summary>
    public static Instructor? Login(IScDbContext db, string username, string password)
    {
        // A null username or password fails without a database query.
        if (username is null || password is null)
        {
            return null;
        }

        var instructor = db.FindInstructorByCredentials(username, password);

        if (instructor is null)
        {
            return null;
        }

        // Loads the instructor again by id, so the caller gets the entity from GetInstructor and
        // not the credential match.
        return db.GetInstructor(instructor.Id);
    }

    /// <summary>
    /// Attempts to login. Returns the Instructor if successful, null otherwise.
    /// </summary>
    public static Instructor? TryLogin(IScDbContext db, string username, string password)
    {
        // Same as Login.
        return Login(db, username, password);
    }
}
