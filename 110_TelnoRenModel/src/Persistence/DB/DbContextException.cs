namespace TelnoRen.Model.Persistence.DB;

/// <summary>
/// Exception for DbContext/Repository errors.
/// </summary>
public sealed class DbContextException : Exception
{
    public DbContextException(string message)
        : base(message) { }
}
