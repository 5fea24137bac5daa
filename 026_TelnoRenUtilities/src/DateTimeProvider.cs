/*
 * Implements IDateTimeProvider by returning DateTime.Now, the local system time.
 */
namespace TelnoRen.Utilities;

public sealed class DateTimeProvider : IDateTimeProvider
{
    public DateTime GetNow()
    {
        return DateTime.Now;
    }
}
