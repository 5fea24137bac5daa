/*
 * Hands out increasing integer IDs from one shared static counter.
 */
namespace TelnoRen.Model.Common
{
    public static class StreamIDs
    {
        static int nextAvailable = 1000;

        public static int NextId()
        {
            // Post-increment: the first call returns 1000, the next 1001.
            return nextAvailable++;
        }
    }
}
