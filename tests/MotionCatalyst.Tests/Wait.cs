using Xunit;

namespace MotionCatalyst.Tests
{
    internal static class Wait
    {
        /// <summary>Polls the condition for up to five seconds and fails the test if it does not hold by then.</summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++) await Task.Delay(10);
            Assert.True(condition());
        }
    }
}
