/*
 * Encoding progress; NotStarted (0) is also what an unset field holds.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum EncodingStatus
    {
        NotStarted = 0,
        Encoding = 1,
        Done = 2,
        Failed = 3,
    }
}
